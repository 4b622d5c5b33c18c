/*
 * Loads the purchase settings from PARAMETROS_COMPRAS into a ParametrosCompras_BE, reading four
 * integer columns on a new connection.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using SoluPos.BusinessEntities;

namespace SoluPos.BusinessLogic
{
    public class ParametrosCompras_BL
    {
        private static string Conexion = ConfigurationManager.ConnectionStrings["Conexion"].ConnectionString;

        public static ParametrosCompras_BE Obtener()
        {
            ParametrosCompras_BE BE = new ParametrosCompras_BE();
            using (SqlConnection cn = new SqlConnection(Conexion))
            using (SqlCommand cmd = new SqlCommand(" SELECT * FROM PARAMETROS_COMPRAS WITH(NOLOCK) ", cn))
            {
                cn.Open();
                using (SqlDataReader oReader = cmd.ExecuteReader())
                {
                    // Every row overwrites the same object, so with several rows the last one read
                    // wins; with none, the entity keeps the values a new ParametrosCompras_BE has.
                    // A NULL in any of the four columns makes Convert.ToInt32 throw
                    // InvalidCastException.
                    while (oReader.Read())
                    {
                        BE.dias_vencimiento_local = Convert.ToInt32(oReader["dias_vencimiento_local"]);
                        BE.dias_vencimiento_exterior = Convert.ToInt32(oReader["dias_vencimiento_exterior"]);
                        BE.idTipo_Costeo_importacion = Convert.ToInt32(oReader["idtipo_costeo_importacion"]);
                        BE.idtipo_embarque = Convert.ToInt32(oReader["idtipo_embarque"]);
                    }
                }
            }
            return BE;
        }
    }
}
