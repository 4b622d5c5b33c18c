using System;
using System.Configuration;
using System.Data.SqlClient;
using SoluPos.BusinessEntities;

namespace SoluPos.BusinessLogic
{
    public class Kardex_BL
    {
        private static string Conexion = ConfigurationManager.ConnectionStrings["Conexion"].ConnectionString;

        // Graba los dos documentos con sus lineas (el segundo con origen en el primero) y sus cambios de estado.
        // Con conexion y transaccion nulas abre y confirma las suyas. Devuelve el id del primero.
        public static int Nuevo(Kardex_BE BE, Kardex_BE BE2, SqlConnection conexion, SqlTransaction transaccion, string usuario)
        {
            SqlConnection cn = conexion ?? new SqlConnection(Conexion);
            if (conexion == null)
                cn.Open();
            SqlTransaction tr = transaccion ?? cn.BeginTransaction();
            try
            {
                BE.IdKardex = Grabar(BE, cn, tr, usuario);
                BE2.Idkardex_origen = BE.IdKardex;
                BE2.IdKardex = Grabar(BE2, cn, tr, usuario);
                Estados(BE, cn, tr);
                Estados(BE2, cn, tr);
                if (transaccion == null)
                    tr.Commit();
            }
            catch (Exception ex)
            {
                if (transaccion == null)
                    tr.Rollback();
                throw new Exception(ex.Message);
            }
            finally
            {
                if (conexion == null)
                    cn.Dispose();
            }
            return BE.IdKardex;
        }

        private static int Grabar(Kardex_BE BE, SqlConnection cn, SqlTransaction tr, string usuario)
        {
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
                SqlCommand cmd = new SqlCommand(" UPDATE KARDEX SET codigo_estado = @codigo_estado WHERE idkardex = @idkardex; INSERT INTO KARDEX_ESTADOS(idkardex,codigo_estado,glosa,fecha) VALUES(@idkardex,@codigo_estado,@glosa,GETDATE()) ", cn, tr);
                cmd.Parameters.AddWithValue("@idkardex", estado.idkardex);
                cmd.Parameters.AddWithValue("@codigo_estado", estado.codigo_estado ?? "");
                cmd.Parameters.AddWithValue("@glosa", estado.glosa ?? "");
                cmd.ExecuteNonQuery();
            }
        }
    }
}
