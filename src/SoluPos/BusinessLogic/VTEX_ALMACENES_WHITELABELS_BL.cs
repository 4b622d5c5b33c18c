/*
 * Looks up one column of the VTEX_ALMACENES_WHITELABELS row for a whitelabel and returns it as an
 * integer.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace SoluPos.BusinessLogic
{
    public class VTEX_ALMACENES_WHITELABELS_BL
    {
        private static string Conexion = ConfigurationManager.ConnectionStrings["Conexion"].ConnectionString;

        // la columna pedida (IDALMACEN, IDSUCURSAL) de la fila del whitelabel; 0 si no esta
        public static int Listar_ID_Almacenes_WhiteLabels(string columna, string whitelabel, string filtro)
        {
            using (SqlConnection cn = new SqlConnection(Conexion))
            using (SqlCommand cmd = new SqlCommand(" SELECT " + columna + " FROM VTEX_ALMACENES_WHITELABELS WITH(NOLOCK) WHERE WHITELABEL = @whitelabel " + filtro, cn))
            {
                cmd.Parameters.AddWithValue("@whitelabel", whitelabel ?? "");
                cn.Open();
                object valor = cmd.ExecuteScalar();
                return valor == null || valor == DBNull.Value ? 0 : Convert.ToInt32(valor);
            }
        }
    }
}
