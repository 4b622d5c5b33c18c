using SoluPos.BusinessEntities;
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Web;
using System.Web.Script.Serialization;
using Notificaciones;

namespace RabbitMQ
{
    /// <summary>
    /// Exchange-bound consumer that stores each sales message as one QUEUE_MQ row. A notification
    /// is sent if subscribing fails.
    /// </summary>
    public class DescargarColaVentasExchange
    {
        public ConsumerExchange consumer;
        public Producer producer;
        string MensajeWhatsApp = "";
        string nombrecola = "";

        String Conex = "";
        String Maqui = "";
        string _cod_marca = "";
        Boolean EstadoConex = true;
        /// <summary>
        /// The brand code is kept so that salir can rebuild the consumer. Always returns false.
        /// </summary>
        public bool downQueue(string cola, string Conexion, string Maquina, string Cod_Marca, bool estado)
        {
            bool Estado = false;
            try
            {
                nombrecola = cola;
                Conex = Conexion;
                Maqui = Maquina;
                _cod_marca = Cod_Marca;
                consumer = new ConsumerExchange(cola, Cod_Marca, estado);
                consumer.onMessageReceived += new ConsumerExchange.onReceiveMessage(handleMessage);
                consumer.StartConsuming();
            }
            catch (Exception ex)
            {
                // The notification carries the error text with spaces turned into '+', and is sent
                // before the rethrow.
                MensajeWhatsApp = "Torberio Online | Error : " + ex.Message;
                Notificaciones.Notificaciones.Enviar(MensajeWhatsApp.Replace(" ", "+"));
                throw new Exception(ex.Message);
            }
            return Estado;
        }

        /// <summary>
        /// When the probe throws SqlException, the previous value is returned. Throws if called
        /// before downQueue.
        /// </summary>
        public Boolean EstadoConexion()
        {
            try
            {
                EstadoConex = consumer.Conexion();
                return EstadoConex;
            }
            catch (SqlException)
            {
                return EstadoConex;
            }

        }
        public bool salir(string cola)
        {

            bool Estado = false;
            // Uses the brand code from the last downQueue call, or "" if there was none.
            consumer = new ConsumerExchange(cola, _cod_marca, true);
            return Estado;
        }

        public void handleMessage(byte[] message)
        {
            Nuevo(Encoding.UTF8.GetString(message).Replace("'", ""), nombrecola, Conex, Maqui);
        }

        public void Nuevo(string cadena, string nombrecola, string Conexion, string Maquina)
        {
            String idecommerce = "";
            string idorden = "";
            int vidpersona = 0;
            int vidsucursal = 0;
            string query = "";

            string Connexion = Conexion;

            string identidad = "";
            DocumentoVentaAsincrono_BE BE = new DocumentoVentaAsincrono_BE();
            BE = JsonConvert.DeserializeObject<DocumentoVentaAsincrono_BE>(cadena.Replace("&nbsp;", " "));


            // Code, series and number are joined with no separator: "F", "001" and "250" give
            // "F001250".
            idorden = BE.Codigo_Documento + BE.Numero_Serie + BE.Numero_Documento;
            vidpersona = BE.Idpersona;
            // The machine argument is replaced by the value carried in the message.
            Maquina = BE.Maquina_creacion;
            vidsucursal = BE.idSucursal;
            identidad = BE.Identidad;

            MD5 md5Hash = MD5.Create();

            string CadenaIdHash = GetMd5Hash(md5Hash, cadena);

            SqlConnection SqlConnex = new SqlConnection(Connexion);
            try
            {
                SqlConnex.Open();
                // Other queue names leave the command text empty.
                if (nombrecola == "venta_asincrona_slx_dev" || nombrecola == "venta_asincrona_slx")
                {
                    query = "     INSERT INTO QUEUE_MQ([queue],fecha,txt,idqueue,estado,IDECOMMERCE,IDORDER,tipo,idpersona,fechaproceso,MAQUINA,[IDHASH],IDMESSAGE,destination) VALUES(@queue ,getdate() , @txt,'1','09',@idecommerce,@idorder,'3',@idpersona,GETDATE(),@maquina,@idhash,@idmessage,@destination) ";
                }
                // CommandTimeout is in seconds, so this wait is effectively unbounded.
                SqlCommand command = new SqlCommand(query, SqlConnex) { CommandTimeout = 100000000 };
                command.Parameters.AddWithValue("@queue", nombrecola ?? "");
                command.Parameters.AddWithValue("@txt", cadena);
                command.Parameters.AddWithValue("@idecommerce", idecommerce);
                command.Parameters.AddWithValue("@idorder", idorden);
                command.Parameters.AddWithValue("@idpersona", vidpersona);
                command.Parameters.AddWithValue("@maquina", Maquina ?? "");
                command.Parameters.AddWithValue("@idhash", CadenaIdHash);
                command.Parameters.AddWithValue("@idmessage", vidsucursal);
                command.Parameters.AddWithValue("@destination", identidad ?? "");
                command.ExecuteScalar();
                SqlConnex.Close();
            }
            catch (SqlException)
            {
                throw;
            }
            finally
            {
                if (SqlConnex != null) SqlConnex.Dispose();
            }
        }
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
