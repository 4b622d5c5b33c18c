/*
 * Fetches a branch's idsucursal, idlista and idprecio from SUCURSAL by id into a Sucursal_BE,
 * using a new connection.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using SoluPos.BusinessEntities;

namespace SoluPos.BusinessLogic
{
    public class Sucursal_BL
    {
        private static string Conexion = ConfigurationManager.ConnectionStrings["Conexion"].ConnectionString;

        public static Sucursal_BE traerSucursalPorID(int idsucursal)
        {
            Sucursal_BE BE = new Sucursal_BE();
            using (SqlConnection cn = new SqlConnection(Conexion))
            using (SqlCommand cmd = new SqlCommand(" SELECT idsucursal, idlista, idprecio FROM SUCURSAL WITH(NOLOCK) WHERE idsucursal = @idsucursal ", cn))
            {
                cmd.Parameters.AddWithValue("@idsucursal", idsucursal);
                cn.Open();
                using (SqlDataReader oReader = cmd.ExecuteReader())
                {
                    // When the id is not found the loop does not run, and the entity keeps the
                    // values a new Sucursal_BE has. A NULL idlista or idprecio makes
                    // Convert.ToInt32 throw.
                    while (oReader.Read())
                    {
                        BE.idsucursal = Convert.ToInt32(oReader["idsucursal"]);
                        BE.idlista = Convert.ToInt32(oReader["idlista"]);
                        BE.idprecio = Convert.ToInt32(oReader["idprecio"]);
                    }
                }
            }
            return BE;
        }
    }
}
