/*
 * Consumes sale messages from a queue and records each one as a row in the QUEUE_MQ table.
 * downQueue stores the queue name, connection string and machine name, attaches handleMessage and
 * starts consuming. handleMessage decodes each message and passes it, together with those stored
 * values, to Nuevo. Nuevo parses the sale, builds an order key, and inserts the row with an MD5
 * hash of the text.
 */
using SoluPos.BusinessEntities;
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Web;
using System.Web.Script.Serialization;


namespace RabbitMQ
{
    public class DescargarColaVentas
    {
        public Consumer consumer;
        public Producer producer;
        string nombrecola = "";
        String Conex = "";
        String Maqui = "";
        /// <summary>
        /// Returns false on every path; errors are rethrown as a new Exception carrying only the
        /// message text.
        /// </summary>
        public bool downQueue(string cola, string Conexion, string Maquina, bool estado)
        {
            bool Estado = false;
            try
            {
                nombrecola = cola;
                Conex = Conexion;
                Maqui = Maquina;
                consumer = new Consumer(cola, estado);
                consumer.onMessageReceived += new Consumer.onReceiveMessage(handleMessage);
                consumer.StartConsuming();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return Estado;
        }

        public bool salir(string cola)
        {

            bool Estado = false;
            consumer = new Consumer(cola, true);
            return Estado;
        }

        public void handleMessage(byte[] message)
        {
            // Single quotes are removed from the decoded UTF-8 text before parsing and storage.
            Nuevo(Encoding.UTF8.GetString(message).Replace("'", ""), nombrecola, Conex, Maqui);
        }

        /// <summary>
        /// Parsing happens before the try, so invalid JSON throws before the connection opens.
        /// </summary>
        public void Nuevo(string cadena, string nombrecola, string Conexion, string Maquina)
        {
            String idecommerce = "";
            string idorden = "";
            int vidpersona = 0;
            int vidsucursal = 0;
            string query = "";
            SqlCommand command;

            string Connexion = Conexion;

            string identidad = "";
            DocumentoVentaAsincrono_BE BE = new DocumentoVentaAsincrono_BE();
            BE = JsonConvert.DeserializeObject<DocumentoVentaAsincrono_BE>(cadena.Replace("&nbsp;", " "));

            // The order key joins document code, series and number with no separator, e.g. values
            // 01, F001 and 120 give 01F001120.
            idorden = BE.Codigo_Documento + BE.Numero_Serie + BE.Numero_Documento;

            vidpersona = BE.Idpersona;
            // Overwrites the Maquina argument, so the stored machine is the one recorded in the
            // message, not the consumer's.
            Maquina = BE.Maquina_creacion;
            vidsucursal = BE.idSucursal;
            identidad = BE.Identidad;

            MD5 md5Hash = MD5.Create();

            string CadenaIdHash = GetMd5Hash(md5Hash, cadena);

            SqlConnection SqlConnex = new SqlConnection(Connexion);
            try
            {
                SqlConnex.Open();
                // The insert text is assigned only for the two sale queue names.
                if (nombrecola == "venta_asincrona_slx_dev" || nombrecola == "venta_asincrona_slx")
                {
                    query = " INSERT INTO QUEUE_MQ([queue],fecha,txt,idqueue,estado,IDECOMMERCE,IDORDER,tipo,idpersona,fechaproceso,MAQUINA,[IDHASH],IDMESSAGE,destination) VALUES(@queue ,getdate() , @txt,'1','09',@idecommerce,@idorder,'3',@idpersona,GETDATE(),@maquina,@idhash,@idmessage,@destination) ";
                }

                command = new SqlCommand(query, SqlConnex);
                command.Parameters.AddWithValue("@queue", nombrecola ?? "");
                command.Parameters.AddWithValue("@txt", cadena);
                // idecommerce is never reassigned, so IDECOMMERCE is stored as an empty string.
                command.Parameters.AddWithValue("@idecommerce", idecommerce);
                command.Parameters.AddWithValue("@idorder", idorden);
                command.Parameters.AddWithValue("@idpersona", vidpersona);
                command.Parameters.AddWithValue("@maquina", Maquina ?? "");
                command.Parameters.AddWithValue("@idhash", CadenaIdHash);
                // IDMESSAGE carries the branch id and destination carries Identidad.
                command.Parameters.AddWithValue("@idmessage", vidsucursal);
                command.Parameters.AddWithValue("@destination", identidad ?? "");
                command.ExecuteScalar();
                SqlConnex.Close();
            }
            catch (SqlException)
            {
                // Rethrows with the original stack; finally still disposes the connection.
                throw;
            }
            finally
            {
                if (SqlConnex != null) SqlConnex.Dispose();
            }
        }
        /// <summary>
        /// Returns the 16 MD5 bytes as 32 lowercase hex characters.
        /// </summary>
        static string GetMd5Hash(MD5 md5Hash, string input)
        {
            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }


    }
}
