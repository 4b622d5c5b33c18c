/*
 * Reads one decimal setting from the PARAMETRO table by year, month and variable name, and opens a
 * new connection on each call.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace SoluPos.BusinessLogic
{
    public class Parametro_BL
    {
        private static string Conexion = ConfigurationManager.ConnectionStrings["Conexion"].ConnectionString;

        // valor de la variable para el anio y mes; 0 si no esta
        public static decimal Obtener_Variable(int anio, int mes, string variable)
        {
            using (SqlConnection cn = new SqlConnection(Conexion))
            using (SqlCommand cmd = new SqlCommand(" SELECT valor FROM PARAMETRO WITH(NOLOCK) WHERE anio = @anio AND mes = @mes AND variable = @variable ", cn))
            {
                cmd.Parameters.AddWithValue("@anio", anio);
                cmd.Parameters.AddWithValue("@mes", mes);
                cmd.Parameters.AddWithValue("@variable", variable ?? "");
                cn.Open();
                object valor = cmd.ExecuteScalar();
                // ExecuteScalar gives null when no row matches and DBNull when valor is NULL, and
                // both return 0, so a stored 0 and a missing setting look the same. With several
                // matching rows, the first one returned wins.
                return valor == null || valor == DBNull.Value ? 0 : Convert.ToDecimal(valor);
            }
        }
    }
}
