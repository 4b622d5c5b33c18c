using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Threading;
using RabbitMQ;
using RabbitMQ.Client;

namespace RabbitMQ.Tests
{
    /// <summary>
    /// Shared helpers for the loader tests; all of them run against the database and broker named
    /// in the configuration.
    /// </summary>
    static class Ayuda
    {
        public static string Conexion { get { return ConfigurationManager.ConnectionStrings["Conexion"].ConnectionString; } }

        public static void Publicar(string cola, string texto)
        {
            using (Producer p = new Producer(cola))
                p.SendMessage(Encoding.UTF8.GetBytes(texto));
        }

        public static DataTable Filas(string sql, params object[] valores)
        {
            return FilasEn(Conexion, sql, valores);
        }

        public static string Base(string nombre)
        {
            return new SqlConnectionStringBuilder(Conexion) { InitialCatalog = nombre }.ConnectionString;
        }

        public static DataTable FilasEn(string conexion, string sql, params object[] valores)
        {
            using (SqlConnection cn = new SqlConnection(conexion))
            using (SqlCommand cmd = new SqlCommand(sql, cn))
            {
                for (int i = 0; i < valores.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        /// <summary>
        /// Polls every 100 ms, at most 100 times (about ten seconds). The last table is returned
        /// even if it still has fewer than cuantas rows, so callers must check the count.
        /// </summary>
        public static DataTable Esperar(int cuantas, string sql, params object[] valores)
        {
            DataTable dt = null;
            for (int i = 0; i < 100; i++)
            {
                dt = Filas(sql, valores);
                if (dt.Rows.Count >= cuantas) break;
                Thread.Sleep(100);
            }
            return dt;
        }

        // textos que recibio la pasarela de WhatsApp
        public static string WhatsApp()
        {
            using (System.Net.WebClient cliente = new System.Net.WebClient())
                return cliente.DownloadString(new Uri(new Uri(ConfigurationManager.AppSettings["WhatsAppUrl"]), "/recibidos"));
        }

        public static uint Pendientes(string cola)
        {
            using (IConnection cn = Consumer.Fabrica().CreateConnection())
            using (IModel m = cn.CreateModel())
                return m.QueueDeclarePassive(cola).MessageCount;
        }

        // con la base caida el mensaje no se pierde: sin ack, vuelve a la cola al salir
        public static void SinBase(string cola, string mensaje, Action<string> downQueue, Action salir)
        {
            // Purged first so the final count of 1 can only be this message.
            Vaciar(cola);
            downQueue(ConfigurationManager.ConnectionStrings["SinServidor"].ConnectionString);
            Publicar(cola, mensaje);
            // The waits give the consumer time to take the message and, after salir, to have it
            // requeued.
            Thread.Sleep(4000);
            salir();
            Thread.Sleep(500);
            Xunit.Assert.Equal(1u, Pendientes(cola));
            Vaciar(cola);
        }

        public static void Vaciar(string cola)
        {
            using (IConnection cn = Consumer.Fabrica().CreateConnection())
            using (IModel m = cn.CreateModel())
            {
                // Declared durable before purging so a missing queue does not make the purge fail;
                // these flags must match an existing queue or the declare is refused.
                m.QueueDeclare(cola, true, false, false, null);
                m.QueuePurge(cola);
            }
        }

        // texto con los campos separados por comas, cada valor tras sus dos puntos
        public static string Campos(params string[] valores)
        {
            // Values go in unquoted, so text must bring its own quotes; the closing fin field
            // keeps the trailing comma valid. Campos("1", "\"a\"") gives
            // {"c1":1,"c2":"a","fin":0}.
            StringBuilder sb = new StringBuilder("{");
            for (int i = 0; i < valores.Length; i++)
                sb.Append("\"c" + (i + 1) + "\":" + valores[i] + ",");
            return sb.Append("\"fin\":0}").ToString();
        }
    }
}
