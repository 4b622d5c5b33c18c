/*
 * Reads and writes purchase orders. The listing method returns an order's cost-centre distribution
 * rows. Nuevo saves a whole Compra_Orden_BE in one transaction on a new connection: the header
 * first, to get its identity, then each line followed by its distributions, then the foreign
 * criteria. It commits only after every insert succeeds, and any failure rolls all of them back
 * and rethrows.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using SoluPos.BusinessEntities;

namespace SoluPos.BusinessLogic
{
    public class Compra_Orden_BL
    {
        /// <summary>
        /// Read once, on first use of the class; a missing "Conexion" entry makes that first use
        /// throw TypeInitializationException.
        /// </summary>
        private static string Conexion = ConfigurationManager.ConnectionStrings["Conexion"].ConnectionString;

        // distribuciones por centro de costo de la orden (0: las de partida, por producto y almacen)
        public static DataTable Listar_Todos_Detalles_Distribuciones_centrocosto(int idorden)
        {
            DataTable dt = new DataTable();
            using (SqlConnection cn = new SqlConnection(Conexion))
            using (SqlCommand cmd = new SqlCommand(" SELECT codigo_producto, idalmacen, centro_costo, porcentaje, importe FROM COMPRA_ORDEN_DISTRIBUCION WITH(NOLOCK) WHERE idorden = @idorden ", cn))
            {
                cmd.Parameters.AddWithValue("@idorden", idorden);
                // Fill opens and closes the connection; an order without distributions gives the
                // five columns with no rows.
                new SqlDataAdapter(cmd).Fill(dt);
            }
            return dt;
        }

        // Graba la cabecera, sus lineas con las distribuciones que cada una lleva y los criterios del exterior,
        // en una transaccion propia (quien llama pasa transaccion nula). Devuelve el id de la orden.
        public static int Nuevo(Compra_Orden_BE BE, DataTable distribuciones, SqlTransaction transaccion)
        {
            using (SqlConnection cn = new SqlConnection(Conexion))
            {
                cn.Open();
                // Every command below is given tr, because a command on cn without it throws
                // InvalidOperationException while the transaction is pending.
                SqlTransaction tr = cn.BeginTransaction();
                try
                {
                    // SELECT SCOPE_IDENTITY() in the same batch returns the identity of this
                    // insert as a decimal, which Convert.ToInt32 turns into IdOrden.
                    SqlCommand cmd = new SqlCommand(" INSERT INTO COMPRA_ORDEN(codigo_estado,codigo_documento,fecha_emision,fecha_entrega,fecha_vencimiento,idpersona,local_exterior,codigo_moneda,flag_sin_interface,area_trabajo,codigo_forpag,direccion_entrega,incluye_impuesto,solicitante,tipo_cambio,porc_impuesto,titulo_uso,porcentaje,idtipo_costeo_importacion,idtipo_embarque,importe_subtotal,importe_descuento,importe_impuesto,importe_total) " +
                                                    " VALUES(@codigo_estado,@codigo_documento,@fecha_emision,@fecha_entrega,@fecha_vencimiento,@idpersona,@local_exterior,@codigo_moneda,@flag_sin_interface,@area_trabajo,@codigo_forpag,@direccion_entrega,@incluye_impuesto,@solicitante,@tipo_cambio,@porc_impuesto,@titulo_uso,@porcentaje,@idtipo_costeo_importacion,@idtipo_embarque,@importe_subtotal,@importe_descuento,@importe_impuesto,@importe_total); SELECT SCOPE_IDENTITY() ", cn, tr);
                    // Null strings become "" because a parameter added with a null value is sent
                    // without a value and the command fails.
                    cmd.Parameters.AddWithValue("@codigo_estado", BE.Codigo_Estado ?? "");
                    cmd.Parameters.AddWithValue("@codigo_documento", BE.Codigo_documento ?? "");
                    // The three dates must be set; an unset DateTime is year 1, outside the SQL
                    // datetime range, and the insert would fail.
                    cmd.Parameters.AddWithValue("@fecha_emision", BE.Fecha_Emision);
                    cmd.Parameters.AddWithValue("@fecha_entrega", BE.Fecha_Entrega);
                    cmd.Parameters.AddWithValue("@fecha_vencimiento", BE.Fecha_Vencimiento);
                    cmd.Parameters.AddWithValue("@idpersona", BE.IdPersona);
                    cmd.Parameters.AddWithValue("@local_exterior", BE.Local_Exterior ?? "");
                    cmd.Parameters.AddWithValue("@codigo_moneda", BE.Codigo_Moneda ?? "");
                    cmd.Parameters.AddWithValue("@flag_sin_interface", BE.flag_sin_interface ?? "");
                    cmd.Parameters.AddWithValue("@area_trabajo", BE.area_trabajo ?? "");
                    cmd.Parameters.AddWithValue("@codigo_forpag", BE.Codigo_ForPag ?? "");
                    cmd.Parameters.AddWithValue("@direccion_entrega", BE.Direccion_Entrega ?? "");
                    cmd.Parameters.AddWithValue("@incluye_impuesto", BE.Incluye_Impuesto ?? "");
                    cmd.Parameters.AddWithValue("@solicitante", BE.Solicitante ?? "");
                    cmd.Parameters.AddWithValue("@tipo_cambio", BE.Tipo_Cambio);
                    cmd.Parameters.AddWithValue("@porc_impuesto", BE.Porc_Impuesto);
                    cmd.Parameters.AddWithValue("@titulo_uso", BE.titulo_uso ?? "");
                    cmd.Parameters.AddWithValue("@porcentaje", BE.Porcentaje);
                    cmd.Parameters.AddWithValue("@idtipo_costeo_importacion", BE.IdTipo_Costeo_Importacion);
                    cmd.Parameters.AddWithValue("@idtipo_embarque", BE.IdTipo_Embarque);
                    cmd.Parameters.AddWithValue("@importe_subtotal", BE.Importe_SubTotal);
                    cmd.Parameters.AddWithValue("@importe_descuento", BE.Importe_Descuento);
                    cmd.Parameters.AddWithValue("@importe_impuesto", BE.Importe_Impuesto);
                    cmd.Parameters.AddWithValue("@importe_total", BE.Importe_Total);
                    // IdOrden is written into BE before the children, so every line, distribution
                    // and criterion row below uses it, and it is also the return value.
                    BE.IdOrden = Convert.ToInt32(cmd.ExecuteScalar());

                    foreach (Compra_Orden_BE.DetalleBE detalle in BE.Detalles)
                    {
                        // A fresh command per row, because adding the same parameter names again
                        // to one command would fail; idalmacen and fecha_entrega come from the
                        // line, not the header.
                        cmd = new SqlCommand(" INSERT INTO COMPRA_ORDEN_DETALLE(idorden,codigo_producto,descripcion_articulo,marca,cantidad,precio_unitario,porc_descuento,precio_total,codigo_unimed,obs,idalmacen,fecha_entrega) VALUES(@idorden,@codigo_producto,@descripcion,@marca,@cantidad,@precio_unitario,@porc_descuento,@precio_total,@codigo_unimed,@obs,@idalmacen,@fecha_entrega) ", cn, tr);
                        cmd.Parameters.AddWithValue("@idorden", BE.IdOrden);
                        cmd.Parameters.AddWithValue("@codigo_producto", detalle.Codigo_Producto ?? "");
                        cmd.Parameters.AddWithValue("@descripcion", detalle.Descripcion_Articulo ?? "");
                        cmd.Parameters.AddWithValue("@marca", detalle.Marca ?? "");
                        cmd.Parameters.AddWithValue("@cantidad", detalle.Cantidad);
                        cmd.Parameters.AddWithValue("@precio_unitario", detalle.Precio_Unitario);
                        cmd.Parameters.AddWithValue("@porc_descuento", detalle.Porc_Descuento);
                        cmd.Parameters.AddWithValue("@precio_total", detalle.Precio_Total);
                        cmd.Parameters.AddWithValue("@codigo_unimed", detalle.Codigo_UniMed ?? "");
                        cmd.Parameters.AddWithValue("@obs", detalle.Obs ?? "");
                        cmd.Parameters.AddWithValue("@idalmacen", detalle.idalmacen);
                        cmd.Parameters.AddWithValue("@fecha_entrega", detalle.fecha_entrega);
                        cmd.ExecuteNonQuery();

                        // A null Distribuciones throws and rolls back the whole order; an empty
                        // list adds nothing.
                        foreach (Compra_Orden_BE.DetalleBE.DetalleDistribucionBE distribucion in detalle.Distribuciones)
                        {
                            cmd = new SqlCommand(" INSERT INTO COMPRA_ORDEN_DISTRIBUCION(idorden,codigo_producto,idalmacen,centro_costo,cantidad_solicitada,porcentaje,importe) VALUES(@idorden,@codigo_producto,@idalmacen,@centro_costo,@cantidad_solicitada,@porcentaje,@importe) ", cn, tr);
                            cmd.Parameters.AddWithValue("@idorden", BE.IdOrden);
                            cmd.Parameters.AddWithValue("@codigo_producto", distribucion.Codigo_producto ?? "");
                            cmd.Parameters.AddWithValue("@idalmacen", distribucion.IdAlmacen);
                            cmd.Parameters.AddWithValue("@centro_costo", distribucion.Centro_Costo ?? "");
                            cmd.Parameters.AddWithValue("@cantidad_solicitada", distribucion.Cantidad_Solicitada);
                            cmd.Parameters.AddWithValue("@porcentaje", distribucion.Porcentaje);
                            cmd.Parameters.AddWithValue("@importe", distribucion.Importe);
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // The comparison is case-sensitive, so "e" or a local order skips the criteria
                    // even when the list has items.
                    if (BE.Local_Exterior == "E" && BE.criterios != null)
                    {
                        foreach (Compra_Orden_BE.CriteriosExterior_BE criterio in BE.criterios)
                        {
                            cmd = new SqlCommand(" INSERT INTO COMPRA_ORDEN_CRITERIOS(idorden,idcriterio,observacion,flag_impresion) VALUES(@idorden,@idcriterio,@observacion,@flag_impresion) ", cn, tr);
                            cmd.Parameters.AddWithValue("@idorden", BE.IdOrden);
                            cmd.Parameters.AddWithValue("@idcriterio", criterio.idcriterio);
                            cmd.Parameters.AddWithValue("@observacion", criterio.observacion ?? "");
                            cmd.Parameters.AddWithValue("@flag_impresion", criterio.flag_impresion ?? "");
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // Until this commit, readers using NOLOCK, as the listing above does, can
                    // already see the uncommitted rows.
                    tr.Commit();
                }
                catch (Exception ex)
                {
                    // Undoes the header, lines, distributions and criteria together; BE.IdOrden
                    // may still hold the discarded id, and the new exception carries the original
                    // message.
                    tr.Rollback();
                    throw new Exception(ex.Message);
                }
            }
            return BE.IdOrden;
        }
    }
}
