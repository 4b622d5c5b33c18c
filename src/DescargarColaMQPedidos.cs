/*
 * Takes messages from a named queue and inserts each into QUEUE_MQ, letting database errors
 * propagate. downQueue stores the queue name, connection string and machine name in fields and
 * starts a Consumer whose messages go through handleMessage to Nuevo. For the pedidos_down queues,
 * Nuevo reads four values from fixed comma positions, and the seller value selects the estado,
 * tipo and fechaproceso columns. EstadoConexion reports the consumer's connection state and keeps
 * the last answer it got.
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

namespace RabbitMQ
{
    public class DescargarColaMQPedidos
    {
        public Consumer consumer;
        public Producer producer;
        private string nombrecola = "";
        private string Conex = "";
        private string Maqui = "";
        /// <summary>
        /// Last value read from consumer.Conexion(). It starts as true and is returned when that
        /// call throws a SqlException.
        /// </summary>
        private bool EstadoConex = true;
        /// <summary>
        /// The fields are assigned before the handler is attached, so the first message sees them.
        /// Returns false. Any failure becomes a plain Exception with only the original message
        /// text.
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
                throw new Exception(ex.Message);
            }

            return Estado;
        }


        /// <summary>
        /// Relies on downQueue having set consumer. Only SqlException is caught; in that case the
        /// previously cached value is returned.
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
        /// Stores a new Consumer for the queue, built with true, in the consumer field. It is
        /// neither subscribed nor started. Returns false.
        /// </summary>
        public bool salir(string cola)
        {
            bool Estado = false;

            consumer = new Consumer(cola, true);

            return Estado;
        }


        public void handleMessage(byte[] message)
        {
            // Single quotes are removed before Nuevo, so the stored txt and the hash are both
            // computed from the stripped text.
            Nuevo(Encoding.UTF8.GetString(message).Replace("'",""), nombrecola, Conex, Maqui);
        }

        public void Nuevo(string cadena, string nombrecola, string Conexion, string Maquina)
        {

            SqlCommand Cmn;
            string cmn = "";
            string CONEC = Conexion;
            int posDosPuntos = 0;
            int posComa = 0;
            int comas = 0;
            string ECOMMERCE = "";
            string ORDEN = "";
            string IDPersona = "";
            string IDVendedor = "";

            MD5 md5Hash = MD5.Create();
            // No lookup against stored hashes happens for these queues; the token is only written
            // to IDHASH.
            string token = GetMd5Hash(md5Hash, cadena);

            if (nombrecola == "pedidos_down_dev" || nombrecola == "pedidos_down")
            {
                // Commas 1, 2, 12 and 16 fill ECOMMERCE, ORDEN, IDPersona and IDVendedor with the
                // text between the latest colon and that comma, and the scan stops at 16. Example:
                // in {"a":7,"b":9, the colon at 4 and the comma at 6 give Substring(5, 1) = "7".
                // The colon at 10 and the comma at 12 give "9".
                for (int i = 0; i < cadena.Length; i++)
                {

                    if (cadena.Substring(i, 1) == ":")
                    {
                        posDosPuntos = i;
                    }
                    else
                    {
                        if (cadena.Substring(i, 1) == ",")
                        {
                            posComa = i;
                            comas = comas + 1;

                            if (comas == 1)
                            {
                                ECOMMERCE = cadena.Substring(posDosPuntos + 1, posComa - posDosPuntos - 1);
                            }
                            else if (comas == 2)
                            {
                                ORDEN = cadena.Substring(posDosPuntos + 1, posComa - posDosPuntos - 1);
                            }
                            else if (comas == 12)
                            {
                                IDPersona = cadena.Substring(posDosPuntos + 1, posComa - posDosPuntos - 1);
                            }
                            else if (comas == 16)
                            {
                                IDVendedor = cadena.Substring(posDosPuntos + 1, posComa - posDosPuntos - 1);
                                break;
                            }

                        }
                    }
                }
            }

            using (SqlConnection connection = new SqlConnection(CONEC))
            {
                try
                {

                    connection.Open();
                    if (nombrecola == "pedidos_down_dev" || nombrecola == "pedidos_down")
                    {

                        // A seller value of exactly "0" gives estado '26', tipo '5' and
                        // fechaproceso set to now. Any other value, including an empty one when
                        // the 16th comma was never reached, gives estado '09' and tipo '3', and
                        // leaves fechaproceso out.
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
                    // Rethrows the same SqlException with its stack intact, so a failed insert
                    // surfaces to whatever raised the message event.
                    throw;
                }
            }
        }


        /// <summary>
        /// Hashes the UTF-8 bytes of input and renders each of the 16 bytes as two lowercase hex
        /// digits, giving 32 characters.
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
