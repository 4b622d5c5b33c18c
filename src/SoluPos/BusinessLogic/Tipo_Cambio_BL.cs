using System;
using System.Configuration;
using System.Data.SqlClient;

namespace SoluPos.BusinessLogic
{
    public class Tipo_Cambio_BL
    {
        private static string Conexion = ConfigurationManager.ConnectionStrings["Conexion"].ConnectionString;

        // tipo de cambio de venta de la moneda vigente en la fecha (el ultimo hasta ese dia); 1 si no hay
        public static decimal Obtener_TC_Venta(string codigo_moneda, DateTime fecha)
        {
            using (SqlConnection cn = new SqlConnection(Conexion))
            using (SqlCommand cmd = new SqlCommand(" SELECT venta FROM TIPO_CAMBIO WITH(NOLOCK) WHERE codigo_moneda = @codigo_moneda AND fecha <= @fecha ORDER BY fecha DESC ", cn))
            {
                cmd.Parameters.AddWithValue("@codigo_moneda", codigo_moneda ?? "");
                cmd.Parameters.AddWithValue("@fecha", fecha);
                cn.Open();
                object venta = cmd.ExecuteScalar();
                // The first row is the latest rate whose fecha is not after the given moment, time
                // of day included. No row, or a NULL venta, gives 1.
                return venta == null || venta == DBNull.Value ? 1 : Convert.ToDecimal(venta);
            }
        }
    }
}
