/*
 * Saves an order with its lines. One transaction on one connection inserts the PEDIDOS header,
 * reads back the new identity, then inserts one PEDIDOS_DETALLE row per line carrying that id. The
 * order is committed only if every insert succeeds, so no header is left without its lines. The
 * new id is both returned and written into the passed entity.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using SoluPos.BusinessEntities;

namespace SoluPos.BusinessLogic
{
    public class Pedidos_BL
    {
        private static string Conexion = ConfigurationManager.ConnectionStrings["Conexion"].ConnectionString;

        /// <summary>
        /// Returns the generated IDPEDIDO and also stores it in BE.IDPEDIDO. On any database error
        /// nothing is kept, and the caller gets a plain Exception carrying only the original
        /// message, without its type or stack trace.
        /// </summary>
        public int nuevo(Pedidos_BE BE)
        {
            using (SqlConnection cn = new SqlConnection(Conexion))
            {
                cn.Open();
                SqlTransaction tr = cn.BeginTransaction();
                try
                {
                    // SCOPE_IDENTITY returns the identity created by this batch's INSERT, so
                    // concurrent inserts from other sessions do not change the id read here. FECHA
                    // comes from the database server's clock, not the client's.
                    string query = " INSERT INTO PEDIDOS(IDECOMMERCE,IDORDER,IDALMACEN,IDSUCURSAL,IDPEDIDO_TIPO,IDVENDEDOR,IDPERSONA,CODIGO_DOCUMENTO_GENERAR,UBIGEO_DINET,NRO_TELEFONO,EMAIL_CONTACTO,DNI_CONTACTO,NOM_CONTACTO,VALES_APLICADOS,PORCENTAJE_IMPUESTO,IMPORTE_NETO,IMPORTE_IMPUESTO,IMPORTE_TOTAL,IMPORTE_DESCUENTO,PORC_DESCUENTO,DESCUENTO_IMPORTE,FECHA) " +
                                   " VALUES(@idecommerce,@idorder,@idalmacen,@idsucursal,@idpedido_tipo,@idvendedor,@idpersona,@codigo_documento,@ubigeo,@telefono,@email,@dni,@nombre,@vales,@porcentaje,@neto,@impuesto,@total,@descuento,@porc_descuento,@descuento_importe,GETDATE()); SELECT SCOPE_IDENTITY() ";
                    // Once BeginTransaction is open, SqlClient requires every command on the
                    // connection to carry that transaction; without it, ExecuteScalar throws
                    // InvalidOperationException.
                    SqlCommand cmd = new SqlCommand(query, cn, tr);
                    // Null strings become "" because a parameter whose value is null is not sent,
                    // and SQL Server then fails the statement for a missing parameter.
                    cmd.Parameters.AddWithValue("@idecommerce", BE.IDECOMMERCE ?? "");
                    cmd.Parameters.AddWithValue("@idorder", BE.IDORDER ?? "");
                    cmd.Parameters.AddWithValue("@idalmacen", BE.IDALMACEN);
                    cmd.Parameters.AddWithValue("@idsucursal", BE.IDSUCURSAL);
                    cmd.Parameters.AddWithValue("@idpedido_tipo", BE.IDPEDIDO_TIPO);
                    cmd.Parameters.AddWithValue("@idvendedor", BE.IDVENDEDOR);
                    cmd.Parameters.AddWithValue("@idpersona", BE.IDPERSONA);
                    cmd.Parameters.AddWithValue("@codigo_documento", BE.CODIGO_DOCUMENTO_GENERAR ?? "");
                    cmd.Parameters.AddWithValue("@ubigeo", BE.UBIGEO_DINET ?? "");
                    cmd.Parameters.AddWithValue("@telefono", BE.NRO_TELEFONO ?? "");
                    cmd.Parameters.AddWithValue("@email", BE.EMAIL_CONTACTO ?? "");
                    cmd.Parameters.AddWithValue("@dni", BE.DNI_CONTACTO ?? "");
                    cmd.Parameters.AddWithValue("@nombre", BE.NOM_CONTACTO ?? "");
                    cmd.Parameters.AddWithValue("@vales", BE.VALES_APLICADOS ?? "");
                    cmd.Parameters.AddWithValue("@porcentaje", BE.PORCENTAJE_IMPUESTO);
                    cmd.Parameters.AddWithValue("@neto", BE.IMPORTE_NETO);
                    cmd.Parameters.AddWithValue("@impuesto", BE.IMPORTE_IMPUESTO);
                    cmd.Parameters.AddWithValue("@total", BE.IMPORTE_TOTAL);
                    cmd.Parameters.AddWithValue("@descuento", BE.IMPORTE_DESCUENTO);
                    cmd.Parameters.AddWithValue("@porc_descuento", BE.PORC_DESCUENTO);
                    cmd.Parameters.AddWithValue("@descuento_importe", BE.DESCUENTO_IMPORTE);
                    // SCOPE_IDENTITY comes back as a decimal, e.g. 1532.0, which is converted here
                    // to 1532.
                    BE.IDPEDIDO = Convert.ToInt32(cmd.ExecuteScalar());

                    // A null Detalles list saves only the header; an empty list does the same.
                    if (BE.Detalles != null)
                    {
                        foreach (Pedidos_BE.DetalleBE detalle in BE.Detalles)
                        {
                            cmd = new SqlCommand(" INSERT INTO PEDIDOS_DETALLE(IDPEDIDO,CODIGO_PRODUCTO,CANTIDAD,PRECIO_PUBLICO,DESCUENTO,PORCENTAJE_IMPUESTO,IMPORTE_NETO,IMPORTE_IMPUESTO,IMPORTE_TOTAL) VALUES(@idpedido,@codigo_producto,@cantidad,@precio,@descuento,@porcentaje,@neto,@impuesto,@total) ", cn, tr);
                            // Every line uses the id just read, so the header insert has to run
                            // first.
                            cmd.Parameters.AddWithValue("@idpedido", BE.IDPEDIDO);
                            cmd.Parameters.AddWithValue("@codigo_producto", detalle.CODIGO_PRODUCTO ?? "");
                            cmd.Parameters.AddWithValue("@cantidad", detalle.CANTIDAD);
                            cmd.Parameters.AddWithValue("@precio", detalle.PRECIO_PUBLICO);
                            cmd.Parameters.AddWithValue("@descuento", detalle.DESCUENTO);
                            cmd.Parameters.AddWithValue("@porcentaje", detalle.PORCENTAJE_IMPUESTO);
                            cmd.Parameters.AddWithValue("@neto", detalle.IMPORTE_NETO);
                            cmd.Parameters.AddWithValue("@impuesto", detalle.IMPORTE_IMPUESTO);
                            cmd.Parameters.AddWithValue("@total", detalle.IMPORTE_TOTAL);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // Reached only after all line inserts succeed; the commit makes the header and
                    // its lines visible together.
                    tr.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback undoes the header and any lines already inserted before the
                    // failure.
                    tr.Rollback();
                    throw new Exception(ex.Message);
                }
            }
            return BE.IDPEDIDO;
        }
    }
}
