using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace SoluPos.BusinessLogic
{
    public class FactorImportacionProveedor_BL
    {
        private static string Conexion = ConfigurationManager.ConnectionStrings["Conexion"].ConnectionString;

        // factores de importacion por proveedor; filtro es la condicion (" and a.idpersona = ...") que da quien llama
        public DataTable traerTodos(string filtro)
        {
            DataTable dt = new DataTable();
            using (SqlConnection cn = new SqlConnection(Conexion))
                new SqlDataAdapter(" SELECT a.* FROM FACTOR_IMPORTACION_PROVEEDOR a WITH(NOLOCK) WHERE 1 = 1 " + filtro, cn).Fill(dt);
            return dt;
        }
    }
}
