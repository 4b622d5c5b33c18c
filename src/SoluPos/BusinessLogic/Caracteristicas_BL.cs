/*
 * Lists the items of one characteristic into a DataTable.
 */
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace SoluPos.BusinessLogic
{
    public class Caracteristicas_BL
    {
        private static string Conexion = ConfigurationManager.ConnectionStrings["Conexion"].ConnectionString;

        // items (iditem, item, abreviado) de una caracteristica, como las tallas (18)
        public DataTable traerItemsPorCaracteristica(int idcaracteristica)
        {
            DataTable dt = new DataTable();
            using (SqlConnection cn = new SqlConnection(Conexion))
            using (SqlCommand cmd = new SqlCommand(" SELECT iditem, item, abreviado FROM CARACTERISTICA_ITEM WITH(NOLOCK) WHERE idcaracteristica = @idcaracteristica ", cn))
            {
                cmd.Parameters.AddWithValue("@idcaracteristica", idcaracteristica);
                // Fill opens and closes the connection itself; an unknown id gives the three
                // columns with no rows.
                new SqlDataAdapter(cmd).Fill(dt);
            }
            return dt;
        }
    }
}
