/*
 * Reads and writes warehouse documents. Nuevo saves a pair of documents in one transaction. Grabar
 * inserts each header with its lines, the first header is updated to point at the second, and
 * Estados applies every listed state change. All of it commits or rolls back together. The read
 * methods return a header, the lines of a document in one warehouse, and a queue line for one
 * item.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using SoluPos.BusinessEntities;
using SoluPos.BusinessEntities.RabbitMQ_BE;

namespace SoluPos.BusinessLogic
{
    public class Kardex_BL
    {
        /// <summary>
        /// Read once, on first use of the class; a missing "Conexion" entry throws
        /// TypeInitializationException.
        /// </summary>
        private static string Conexion = ConfigurationManager.ConnectionStrings["Conexion"].ConnectionString;

        // Graba los dos documentos con sus lineas (el segundo como destino del primero) y sus cambios de estado,
        // en una transaccion propia (quienes llaman pasan conexion y transaccion nulas). Devuelve el id del primero.
        public static int Nuevo(Kardex_BE BE, Kardex_BE BE2, SqlConnection conexion, SqlTransaction transaccion, string usuario)
        {
            using (SqlConnection cn = new SqlConnection(Conexion))
            {
                cn.Open();
                SqlTransaction tr = cn.BeginTransaction();
                try
                {
                    // The second id exists only after its insert, so the first header is saved
                    // with the destination it came with and corrected by the update below. For
                    // example, if BE gets 501 and BE2 gets 502, kardex 501 ends with
                    // idkardex_destino 502.
                    BE.IdKardex = Grabar(BE, cn, tr, usuario);
                    BE2.IdKardex = Grabar(BE2, cn, tr, usuario);
                    BE.Idkardex_destino = BE2.IdKardex;
                    SqlCommand cmd = new SqlCommand(" UPDATE KARDEX SET idkardex_destino = @idkardex_destino WHERE idkardex = @idkardex ", cn, tr);
                    cmd.Parameters.AddWithValue("@idkardex_destino", BE2.IdKardex);
                    cmd.Parameters.AddWithValue("@idkardex", BE.IdKardex);
                    cmd.ExecuteNonQuery();
                    // State changes run last, so a failure in any of them also rolls back both
                    // documents and the link.
                    Estados(BE, cn, tr);
                    Estados(BE2, cn, tr);
                    tr.Commit();
                }
                catch (Exception ex)
                {
                    // BE.IdKardex and BE2.IdKardex may still hold the discarded ids after the
                    // rollback.
                    tr.Rollback();
                    throw new Exception(ex.Message);
                }
            }
            return BE.IdKardex;
        }

        public static Kardex_BE Obtener_Cabecera(int idkardex)
        {
            Kardex_BE BE = new Kardex_BE();
            using (SqlConnection cn = new SqlConnection(Conexion))
            using (SqlCommand cmd = new SqlCommand(" SELECT * FROM KARDEX WITH(NOLOCK) WHERE idkardex = @idkardex ", cn))
            {
                cmd.Parameters.AddWithValue("@idkardex", idkardex);
                cn.Open();
                using (SqlDataReader oReader = cmd.ExecuteReader())
                {
                    // No row leaves every field at its default, with IdKardex 0. Each column read
                    // must be non-null, because Convert of DBNull throws InvalidCastException.
                    // Detalles and the other uncopied properties stay at their defaults.
                    while (oReader.Read())
                    {
                        BE.IdKardex = Convert.ToInt32(oReader["idkardex"]);
                        BE.idempresa = Convert.ToInt32(oReader["idempresa"]);
                        BE.IdAlmacen = Convert.ToInt32(oReader["idalmacen"]);
                        BE.IdMovimiento = Convert.ToInt32(oReader["idmovimiento"]);
                        BE.Fecha = Convert.ToDateTime(oReader["fecha"]);
                        BE.Fecha_traslado = Convert.ToDateTime(oReader["fecha_traslado"]);
                        BE.Idkardex_origen = Convert.ToInt32(oReader["idkardex_origen"]);
                        BE.Idalmacen_destino = Convert.ToInt32(oReader["idalmacen_destino"]);
                        BE.Idkardex_destino = Convert.ToInt32(oReader["idkardex_destino"]);
                        BE.Codigo_Estado = oReader["codigo_estado"].ToString();
                    }
                }
            }
            return BE;
        }

        public static DataTable Listar_Todos_Detalles(int idkardex, int idalmacen)
        {
            DataTable dt = new DataTable();
            using (SqlConnection cn = new SqlConnection(Conexion))
            using (SqlCommand cmd = new SqlCommand(" SELECT d.codigo_producto, d.cantidad FROM KARDEX_DETALLE d WITH(NOLOCK) INNER JOIN KARDEX k WITH(NOLOCK) ON k.idkardex = d.idkardex WHERE d.idkardex = @idkardex AND k.idalmacen = @idalmacen ", cn))
            {
                // The join returns nothing when idkardex belongs to another warehouse, even if it
                // has lines.
                cmd.Parameters.AddWithValue("@idkardex", idkardex);
                cmd.Parameters.AddWithValue("@idalmacen", idalmacen);
                new SqlDataAdapter(cmd).Fill(dt);
            }
            return dt;
        }

        // linea de cola del item en el almacen; null si el filtro lo excluye
        public static DetalleColaBE EnviarColasRabbitItem(string idalmacen, string idempresa, string tipo, string codigo_producto, int cantidad, string filtro)
        {
            // The ALMACEN join only checks b.idalmacen, so an unknown warehouse yields no row and
            // null. filtro follows AND, so it must be a complete, non-empty condition.
            using (SqlConnection cn = new SqlConnection(Conexion))
            using (SqlCommand cmd = new SqlCommand(" SELECT a.descripcion FROM PRODUCTO a WITH(NOLOCK) INNER JOIN ALMACEN b WITH(NOLOCK) ON b.idalmacen = @idalmacen WHERE a.codigo_producto = @codigo_producto AND " + filtro, cn))
            {
                // Convert.ToInt32 of a null string gives 0, and non-numeric text throws
                // FormatException before the connection opens.
                cmd.Parameters.AddWithValue("@idalmacen", Convert.ToInt32(idalmacen));
                cmd.Parameters.AddWithValue("@codigo_producto", codigo_producto ?? "");
                cn.Open();
                object descripcion = cmd.ExecuteScalar();
                // A NULL description comes back as DBNull, passes this test and becomes "".
                if (descripcion == null)
                    return null;

                DetalleColaBE BE = new DetalleColaBE();
                BE.IdAlmacen = Convert.ToInt32(idalmacen);
                BE.IdEmpresa = Convert.ToInt32(idempresa);
                BE.Tipo = tipo;
                BE.Codigo_Producto = codigo_producto;
                BE.Descripcion = descripcion.ToString();
                BE.Cantidad = cantidad;
                return BE;
            }
        }

        private static int Grabar(Kardex_BE BE, SqlConnection cn, SqlTransaction tr, string usuario)
        {
            // SCOPE_IDENTITY returns this insert's identity, not one made by a trigger.
            SqlCommand cmd = new SqlCommand(" INSERT INTO KARDEX(idempresa,idalmacen,idmovimiento,fecha,fecha_traslado,idkardex_origen,idalmacen_destino,idkardex_destino,idkardex_origen_transito,idkardex_origen_transito_idkardex_origen,codigo_estado,usuario_creacion,fecha_creacion) VALUES(@idempresa,@idalmacen,@idmovimiento,@fecha,@fecha_traslado,@idkardex_origen,@idalmacen_destino,@idkardex_destino,@transito,@transito_origen,@codigo_estado,@usuario,GETDATE()); SELECT SCOPE_IDENTITY() ", cn, tr);
            cmd.Parameters.AddWithValue("@idempresa", BE.idempresa);
            cmd.Parameters.AddWithValue("@idalmacen", BE.IdAlmacen);
            cmd.Parameters.AddWithValue("@idmovimiento", BE.IdMovimiento);
            cmd.Parameters.AddWithValue("@fecha", BE.Fecha);
            cmd.Parameters.AddWithValue("@fecha_traslado", BE.Fecha_traslado);
            cmd.Parameters.AddWithValue("@idkardex_origen", BE.Idkardex_origen);
            cmd.Parameters.AddWithValue("@idalmacen_destino", BE.Idalmacen_destino);
            cmd.Parameters.AddWithValue("@idkardex_destino", BE.Idkardex_destino);
            cmd.Parameters.AddWithValue("@transito", BE.idkardex_origen_transito);
            cmd.Parameters.AddWithValue("@transito_origen", BE.idkardex_origen_transito_idkardex_origen);
            cmd.Parameters.AddWithValue("@codigo_estado", BE.Codigo_Estado ?? "");
            cmd.Parameters.AddWithValue("@usuario", usuario ?? "");
            int IdKardex = Convert.ToInt32(cmd.ExecuteScalar());

            // A null or empty Detalles saves the header without lines.
            if (BE.Detalles != null)
            {
                foreach (Kardex_BE.DetalleBE detalle in BE.Detalles)
                {
                    cmd = new SqlCommand(" INSERT INTO KARDEX_DETALLE(idkardex,codigo_producto,cantidad) VALUES(@idkardex,@codigo_producto,@cantidad) ", cn, tr);
                    cmd.Parameters.AddWithValue("@idkardex", IdKardex);
                    cmd.Parameters.AddWithValue("@codigo_producto", detalle.Codigo_Producto ?? "");
                    cmd.Parameters.AddWithValue("@cantidad", detalle.Cantidad);
                    cmd.ExecuteNonQuery();
                }
            }
            return IdKardex;
        }

        private static void Estados(Kardex_BE BE, SqlConnection cn, SqlTransaction tr)
        {
            if (BE.kardexEstados == null)
                return;
            foreach (Kardex_BE.DetalleIdKardexEstadosBE estado in BE.kardexEstados)
            {
                // Each entry sets the state of the kardex it names, replacing the one Grabar
                // inserted, and logs the change with the server time. Several entries for one
                // idkardex leave the last one's state.
                SqlCommand cmd = new SqlCommand(" UPDATE KARDEX SET codigo_estado = @codigo_estado WHERE idkardex = @idkardex; INSERT INTO KARDEX_ESTADOS(idkardex,codigo_estado,glosa,fecha) VALUES(@idkardex,@codigo_estado,@glosa,GETDATE()) ", cn, tr);
                cmd.Parameters.AddWithValue("@idkardex", estado.idkardex);
                cmd.Parameters.AddWithValue("@codigo_estado", estado.codigo_estado ?? "");
                cmd.Parameters.AddWithValue("@glosa", estado.glosa ?? "");
                cmd.ExecuteNonQuery();
            }
        }
    }
}
