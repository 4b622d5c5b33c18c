/*
 * Loads the whole CRITERIOS_EXTERIOR table, unfiltered, into a DataTable.
 */
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace SoluPos.BusinessLogic
{
    public class CriteriosExterior_BL
    {
        private static string Conexion = ConfigurationManager.ConnectionStrings["Conexion"].ConnectionString;

        // criterios que llevan las ordenes de compra del exterior
        public DataTable exportarCriterios()
        {
            DataTable dt = new DataTable();
            using (SqlConnection cn = new SqlConnection(Conexion))
                new SqlDataAdapter(" SELECT idcriterio, observacion, flag_impresion FROM CRITERIOS_EXTERIOR WITH(NOLOCK) ", cn).Fill(dt);
            return dt;
        }
    }
}
