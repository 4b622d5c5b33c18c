/*
 * Takes order messages from a set of named queues and records each as a row in QUEUE_MQ. downQueue
 * stores the queue name, connection string and machine name in fields and starts a Consumer. Each
 * body is decoded, stripped of single quotes and passed to Nuevo. For the thirteen listed queues,
 * Nuevo deserializes the body as JSON into a Kardex_BE and takes four ids from it; the seller id
 * selects estado, tipo and fechaproceso. A failure to start consuming sends a notification before
 * the error is rethrown.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Data;
using System.Security.Cryptography;
using System.Text;

using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.MessagePatterns;
using SoluPos.BusinessEntities;

namespace RabbitMQ
{
    public class DescargarColaMQPedidosEC
    {
        public Consumer consumer;
        public Producer producer;
        /// <summary>
        /// Text built when downQueue fails. Spaces are turned into '+' before it is passed to
        /// Notificaciones.Enviar.
        /// </summary>
        private string MensajeWhatsApp = "";
        private string nombrecola = "";
        private string Conex = "";
        private string Maqui = "";
        /// <summary>
        /// Last value returned by consumer.Conexion(). It starts true and is reused when that call
        /// throws a SqlException.
        /// </summary>
        private bool EstadoConex = true;


        /// <summary>
        /// The fields are set before the handler is attached, so the first message sees them.
        /// Returns false.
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
                consumer.onMessageReceived += new RabbitMQ.Consumer.onReceiveMessage(handleMessage);
                consumer.StartConsuming();

            }
            catch (Exception ex)
            {
                // The notification goes out first, then the caller still receives a plain
                // Exception with the original message text.
                MensajeWhatsApp = "Torberio Online | Error : " + ex.Message;
                Notificaciones.Notificaciones.Enviar(MensajeWhatsApp.Replace(" ", "+"));
                throw new Exception(ex.Message);
            }

            return Estado;
        }

        /// <summary>
        /// Needs consumer to have been set by downQueue. On a SqlException it returns the cached
        /// previous state.
        /// </summary>
        public bool EstadoConexion()
        {
            
            
            try
            {
                EstadoConex= consumer.Conexion();
                return EstadoConex;
            }
            catch (SqlException ex)
            {
                return EstadoConex;
            }
        }
        /// <summary>
        /// Assigns a new Consumer for the queue, built with true, to the consumer field without
        /// attaching handleMessage or starting it. Returns false.
        /// </summary>
        public bool salir(string cola)
        {
            bool Estado = false;

            consumer = new Consumer(cola, true);

            return Estado;
        }


        public void handleMessage(byte[] message)
        {
            // Single quotes are stripped here, so neither the stored txt nor the hash contains
            // them.
            Nuevo(Encoding.UTF8.GetString(message).Replace("'", ""), nombrecola, Conex, Maqui);
        }

        public void Nuevo(string JsonCadena, string nombrecola, string Conexion, string Maquina)
        {

            SqlCommand Cmn;
            string cmn = "";
            string CONEC = Conexion;
            string ECOMMERCE = "";
            string ORDEN = "";
            string IDPersona = "";
            string IDVendedor = "";
            // cadena is hashed and stored as txt. The &nbsp; replacement below only affects the
            // text given to the JSON parser.
            string cadena = ConversionUTF8(JsonCadena);

            MD5 md5Hash = MD5.Create();
            string token = GetMd5Hash(md5Hash, cadena);
            Kardex_BE item;
            // The same thirteen queue names are checked again before the insert. Both lists must
            // match, since this one decides whether the ids are read and the second decides which
            // statement runs.
            if (nombrecola == "pedidos_ec_down_dev" || nombrecola == "pedidos_ec_down" || nombrecola == "eco_shopify.12.pedidos_down_test" || nombrecola == "eco_shopify.9.pedidos_down_test" || nombrecola == "eco_shopify.16.pedidos_down"|| nombrecola == "eco_shopify.1.pedidos_down" || nombrecola == "eco_shopify.9.pedidos_down" || nombrecola == "eco_shopify.12.pedidos_down" || nombrecola == "eco_shopify.14.pedidos_down" || nombrecola == "eco_shopify.25.pedidos_down" || nombrecola == "eco_shopify.8.pedidos_down" || nombrecola == "eco_shopify.26.pedidos_down" || nombrecola == "eco_linio.12.pedidos_down")
            {

                item = new Kardex_BE();

                
                // Malformed JSON throws here, before any connection opens and outside the
                // SqlException handler.
                item = JsonConvert.DeserializeObject<Kardex_BE>(cadena.Replace("&nbsp;", " "));

                // Each id is stored as its text form, so a seller id of 0 becomes "0" and matches
                // the check below.
                ECOMMERCE = item.IDECOMMERCE.ToString();
                ORDEN = item.IDORDER.ToString();
                IDPersona = item.IdPersona.ToString();
                IDVendedor = item.Idvendedor.ToString();
            }

            using (SqlConnection connection = new SqlConnection(CONEC))
            {
                try
                {

                    connection.Open();
                    if (nombrecola == "pedidos_ec_down_dev" || nombrecola == "pedidos_ec_down" || nombrecola == "eco_shopify.12.pedidos_down_test" || nombrecola == "eco_shopify.9.pedidos_down_test" || nombrecola == "eco_shopify.16.pedidos_down" || nombrecola == "eco_shopify.1.pedidos_down" || nombrecola == "eco_shopify.9.pedidos_down" || nombrecola == "eco_shopify.12.pedidos_down" || nombrecola == "eco_shopify.14.pedidos_down" || nombrecola == "eco_shopify.25.pedidos_down" || nombrecola == "eco_shopify.8.pedidos_down" || nombrecola == "eco_shopify.26.pedidos_down" || nombrecola == "eco_linio.12.pedidos_down")
                    {

                        // Seller "0" gives estado '26', tipo '5' and fechaproceso set to now. Any
                        // other seller gives estado '09' and tipo '3', with no fechaproceso
                        // column.
                        if (IDVendedor == "0")
                        {
                            cmn = " INSERT INTO QUEUE_MQ([queue],fecha,txt,idqueue,estado,IDECOMMERCE,IDORDER,tipo,idpersona,fechaproceso,MAQUINA,[IDHASH]) VALUES(@queue ,getdate() , @txt,'1','26',@ecommerce,@order,'5',@persona,GETDATE(),@maquina,@hash) ";
                        }
                        else
                        {
                            cmn = " INSERT INTO QUEUE_MQ([queue],fecha,txt,idqueue,estado,IDECOMMERCE,IDORDER,tipo,idpersona,MAQUINA,[IDHASH]) VALUES(@queue ,getdate() , @txt,'1','09',@ecommerce,@order,'3',@persona,@maquina,@hash) ";
                        }
                       
                    }
                    Cmn = new SqlCommand(cmn, connection);
                    Cmn.Parameters.AddWithValue("@queue", nombrecola);
                    Cmn.Parameters.AddWithValue("@txt", cadena);
                    Cmn.Parameters.AddWithValue("@ecommerce", ECOMMERCE);
                    Cmn.Parameters.AddWithValue("@order", ORDEN);
                    Cmn.Parameters.AddWithValue("@persona", IDPersona);
                    Cmn.Parameters.AddWithValue("@maquina", Maquina ?? "");
                    Cmn.Parameters.AddWithValue("@hash", token);
                    Cmn.ExecuteScalar();
                    connection.Close();


                }
                catch (SqlException ex)
                {
                    // Rethrows the original SqlException with its stack, so the failed insert
                    // reaches the code that raised the message event.
                    throw;
                }
            }

        }


        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes of input as 32 lowercase hex characters, two per
        /// byte.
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

        /// <summary>
        /// Encodes to UTF-8 and decodes straight back. A well-formed string comes back unchanged,
        /// while an unpaired surrogate becomes the replacement character U+FFFD.
        /// </summary>
        private static string ConversionUTF8(string cadena)
        {
            byte[] bytes = Encoding.GetEncoding("utf-8").GetBytes(cadena);
            string Cadenafinal = Encoding.UTF8.GetString(bytes);
            return Cadenafinal;
        }




    }
}
