/*
 * Reads and updates PLAN_BA rows selected by id lists that the caller passes as ready-made SQL
 * text.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace SoluPos.BusinessLogic
{
    public class Planeamiento_BL
    {
        private static string Conexion = ConfigurationManager.ConnectionStrings["Conexion"].ConnectionString;

        // lineas de los planes BA (listas de ids numericos separadas por comas, armadas por quien llama)
        public DataTable TraerPlanBAParaCola(string idplanes, string idplanes_ba)
        {
            DataTable dt = new DataTable();
            using (SqlConnection cn = new SqlConnection(Conexion))
                new SqlDataAdapter(" SELECT * FROM PLAN_BA WITH(NOLOCK) WHERE idplan IN (" + idplanes + ") AND idplan_ba IN (" + idplanes_ba + ") ORDER BY idplan_ba ", cn).Fill(dt);
            return dt;
        }

        public void ActualizarIdOrden(string planes, int idorden)
        {
            using (SqlConnection cn = new SqlConnection(Conexion))
            {
                cn.Open();
                // planes follows the same rule; for example, "12,15" sets idorden on those two
                // rows.
                SqlCommand cmd = new SqlCommand(" UPDATE PLAN_BA SET idorden = @idorden WHERE idplan_ba IN (" + planes + ") ", cn);
                cmd.Parameters.AddWithValue("@idorden", idorden);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
