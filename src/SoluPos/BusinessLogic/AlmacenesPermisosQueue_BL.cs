/*
 * Looks up the queue name stored for a company, warehouse and queue type.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace SoluPos.BusinessLogic
{
    public class AlmacenesPermisosQueue_BL
    {
        private static string Conexion = ConfigurationManager.ConnectionStrings["Conexion"].ConnectionString;

        // nombre de la cola si el almacen tiene el permiso para ese tipo de cola; "" si no
        public static string VerificarPermisoCola(int idempresa, int idalmacen, int tipo, string filtro)
        {
            // filtro is appended verbatim after the tipo condition, so it must be empty or start
            // with a connector such as AND.
            using (SqlConnection cn = new SqlConnection(Conexion))
            using (SqlCommand cmd = new SqlCommand(" SELECT cola FROM ALMACENES_PERMISOS_QUEUE WITH(NOLOCK) WHERE idempresa = @idempresa AND idalmacen = @idalmacen AND tipo = @tipo " + filtro, cn))
            {
                cmd.Parameters.AddWithValue("@idempresa", idempresa);
                cmd.Parameters.AddWithValue("@idalmacen", idalmacen);
                cmd.Parameters.AddWithValue("@tipo", tipo);
                cn.Open();
                object cola = cmd.ExecuteScalar();
                // No row gives null, and a NULL cola becomes "" through DBNull.ToString, so both
                // read as no permission. With several rows the first one is used.
                return cola == null ? "" : cola.ToString();
            }
        }
    }
}
