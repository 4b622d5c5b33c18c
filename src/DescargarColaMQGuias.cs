/*
 * Takes messages from a named queue and records each one as a row in QUEUE_MQ. downQueue saves the
 * queue name, connection string and machine name in fields, then attaches handleMessage to a
 * Consumer and starts it. Each message body is decoded as UTF-8 and handed to Nuevo. For the two
 * guias_slx queues, Nuevo reads three values from fixed comma positions and uses an MD5 of the
 * body to tell new bodies from repeated ones before inserting.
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
    public class DescargarColaMQGuias
    {
        public Consumer consumer;
        public Producer producer;

        /// <summary>
        /// Set by downQueue and read by handleMessage for every message. They stay empty until
        /// downQueue has run.
        /// </summary>
        private string nombrecola = "";
        private string Conex = "";
        private string Maqui = "";
        /// <summary>
        /// The fields are filled before the handler is attached and consumption starts, so the
        /// first message already sees them. Returns false. A failure is rethrown as a plain
        /// Exception that holds only the original message text.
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
        /// Replaces the consumer field with a new Consumer for the queue, passing true.
        /// handleMessage is not attached to it and it is not started here. Returns false.
        /// </summary>
        public bool salir(string cola)
        {
            bool Estado = false;

            consumer = new Consumer(cola, true);

            return Estado;
        }

        public void handleMessage(byte[] message)
        {
            Nuevo(Encoding.UTF8.GetString(message), nombrecola, Conex, Maqui);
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
            string groupid = "";
           

            // token is the lowercase hex MD5 of the whole body. It is stored as IDHASH and used to
            // detect repeated bodies.
            MD5 md5Hash = MD5.Create();
            string token=GetMd5Hash(md5Hash, cadena);
      

            /*se coloca aqui porque solo sacan para SLX*/
            if (nombrecola == "guias_slx" || nombrecola == "guias_slx_dev")
            {
                // One pass over the text: a colon records its index and a comma raises the count.
                // At commas 13, 14 and 15, the text between the latest colon and that comma
                // becomes groupid, ECOMMERCE and ORDEN, and the scan ends. Example: a colon at 40
                // and the 13th comma at 44 give Substring(41, 3). Quotes around a value are kept.
                // With fewer than 15 commas, the missing values stay empty.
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

                            if (comas == 13)
                            {
                                groupid = cadena.Substring(posDosPuntos + 1, posComa - posDosPuntos - 1);
                            }
                            else if (comas == 14)
                            {
                                ECOMMERCE = cadena.Substring(posDosPuntos + 1, posComa - posDosPuntos - 1);
                            }
                            else if (comas == 15)
                            {
                                ORDEN = cadena.Substring(posDosPuntos + 1, posComa - posDosPuntos - 1);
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
                    if (nombrecola == "guias_slx" || nombrecola == "guias_slx_dev")
                    {
                        
                        // ExisteLlaveHash opens a second connection while this one is open, and
                        // returns true when no stored row has this hash. A new body gets estado
                        // '09' and tipo '3'; a repeated one gets estado '26' and tipo '2'. A row
                        // is inserted in both cases.
                        if (ExisteLlaveHash(token,Conexion))
                        {
                            cmn = " INSERT INTO QUEUE_MQ([queue],fecha,txt,idqueue,estado,IDECOMMERCE,IDORDER,tipo,fechaproceso,[group], MAQUINA,[IDHASH]) VALUES(@queue ,getdate() , @txt,'1','09',@ecommerce,@order,'3',GETDATE(),@group,@maquina,@hash) ";
                        }
                        else
                        {
                            cmn = " INSERT INTO QUEUE_MQ([queue],fecha,txt,idqueue,estado,IDECOMMERCE,IDORDER,tipo,fechaproceso,[group], MAQUINA,[IDHASH]) VALUES(@queue ,getdate() , @txt,'1','26',@ecommerce,@order,'2',GETDATE(),@group,@maquina,@hash) ";
                        }

                        
                    } 
                   
                    Cmn = new SqlCommand(cmn, connection);
                    Cmn.Parameters.AddWithValue("@queue", nombrecola);
                    Cmn.Parameters.AddWithValue("@txt", cadena);
                    Cmn.Parameters.AddWithValue("@ecommerce", ECOMMERCE);
                    Cmn.Parameters.AddWithValue("@order", ORDEN);
                    Cmn.Parameters.AddWithValue("@group", groupid);
                    // A null machine name is stored as an empty string.
                    Cmn.Parameters.AddWithValue("@maquina", Maquina ?? "");
                    Cmn.Parameters.AddWithValue("@hash", token);
                    Cmn.ExecuteScalar();
                    connection.Close();


                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught, and it is shown in a message box instead of
                    // propagating. Any other exception leaves Nuevo.
                    MessageBox.Show(ex.Message);

                }
            }
        }


        /// <summary>
        /// Hashes the UTF-8 bytes of input and writes each of the 16 hash bytes as two lowercase
        /// hex digits, so the result is always 32 characters.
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
        /// Counts QUEUE_MQ rows whose IDHASH equals Llave, on its own connection. Returns true only
        /// when that count is 0, that is, when the hash is not stored yet. A null Llave is searched
        /// as an empty string.
        /// </summary>
        public bool ExisteLlaveHash(string Llave, string Conexion)
        {
            bool Estado = false;

            string connetionString = Conexion;

            using (SqlConnection cnn = new SqlConnection(connetionString))
            {
                using (SqlCommand cmd = new SqlCommand("SELECT count(*) as cantidad FROM QUEUE_MQ where IDHASH=@hash", cnn))
                {
                    cmd.Parameters.AddWithValue("@hash", Llave ?? "");
                    cnn.Open();
                    using (SqlDataReader oReader = cmd.ExecuteReader())
                    {
                        if (oReader.HasRows)
                        {


                            while (oReader.Read())
                            {
                                if (Convert.ToInt32(oReader["cantidad"]) == 0)
                                {
                                    Estado = true;
                                }
                                else
                                {
                                    Estado = false;
                                }

                            }
                        }

                    }
                }
            }

            return Estado;
        }
    }
}
