/*
 * Reads one warehouse movement type by id from the database named by the "Conexion" connection
 * string.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using SoluPos.BusinessEntities;

namespace SoluPos.BusinessLogic
{
    public class Almacen_Movimiento_BL
    {
        /// <summary>
        /// Read once, on first use of the class; a missing "Conexion" entry makes that first use
        /// throw TypeInitializationException.
        /// </summary>
        private static string Conexion = ConfigurationManager.ConnectionStrings["Conexion"].ConnectionString;

        public static Almacen_Movimiento_BE Obtener(int idmovimiento)
        {
            Almacen_Movimiento_BE BE = new Almacen_Movimiento_BE();
            using (SqlConnection cn = new SqlConnection(Conexion))
            using (SqlCommand cmd = new SqlCommand(" SELECT idmovimiento, descripcion FROM ALMACEN_MOVIMIENTO WITH(NOLOCK) WHERE idmovimiento = @idmovimiento ", cn))
            {
                cmd.Parameters.AddWithValue("@idmovimiento", idmovimiento);
                cn.Open();
                using (SqlDataReader oReader = cmd.ExecuteReader())
                {
                    // With no matching row the loop never runs, and the result has IdMovimiento 0
                    // and a null Descripcion.
                    while (oReader.Read())
                    {
                        BE.IdMovimiento = Convert.ToInt32(oReader["idmovimiento"]);
                        BE.Descripcion = oReader["descripcion"].ToString();
                    }
                }
            }
            return BE;
        }
    }
}
