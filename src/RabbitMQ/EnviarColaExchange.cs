/*
 * Routes outgoing entities to queues. Each entity is serialized to JSON and then, depending on the
 * queue name, is either only logged into a QUEUE_MQ table on a local connection, or logged in the
 * main database and then published through Producer. Other methods resend text that is already
 * serialized, through Producer or ProducerTda, or publish directly to a RabbitMQ topic exchange
 * named by the brand code, using broker settings from the application configuration. The local log
 * rows also carry an order id and group parsed from a comma-separated valor. txt_crear writes a
 * payload to a text file.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using RabbitMQ.Client;
using Notificaciones;

namespace RabbitMQ
{
    public class EnviarColaExchange
    {
        public ConsumerExchange consumer;
        public Producer producer;
        public ProducerTda producertda;
        /// <summary>
        /// Returns true only on the publish branch, after SendMessage returns; the two local
        /// logging branches return false even when the row is stored. Both local branches receive
        /// ConexionMQSQLCompact as their connection string, one through SQL Server Compact and one
        /// through SqlConnection.
        /// </summary>
        public bool sendQueueExchange(string cola, Object BE, string valor, string Conexion, string ConexionMQSQLCompact, string Maquina)
        {
            bool Estado = false;
            try
            {
                string eJson = new JavaScriptSerializer().Serialize(BE);

                if (cola == "guias_slx" || cola == "parte_entrada_slx" || cola == "guias_slx_dev" || cola == "parte_entrada_slx_dev")
                {
                    NuevoSqlCompact(eJson, cola, valor, ConexionMQSQLCompact, Maquina);
                }
                else if (cola == "venta_asincrona_slx" || cola == "venta_asincrona_slx_dev")
                {
                    NuevoSqlExpress(eJson, cola, valor, ConexionMQSQLCompact, Maquina);

                }
                else
                {
                    // The row is written before publishing, so a failed insert throws before
                    // anything is sent.
                    Nuevo(eJson, cola, Conexion, Maquina);
                    producer = new Producer(cola);
                    if (producer != null)
                    {
                        producer.SendMessage(Encoding.UTF8.GetBytes(eJson));
                        Estado = true;
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Any failure, including one from the logging steps, is rethrown as a new
                // Exception carrying only the message text.
                throw new Exception(ex.Message);
            }
            finally
            {
                // Runs on every path, so a producer assigned to the field is released after
                // sending or failing.
                if (producer != null)
                {
                    producer.Dispose();
                }
            }
            
            return Estado;
        }


        /// <summary>
        /// Resends already-serialized text through ProducerTda for the given brand code. The
        /// producer is created outside the try, so a constructor failure propagates unwrapped and
        /// the finally block is not reached.
        /// </summary>
        public bool sendQueueReenviov2(string cola, string json,string Cod_Marca)
        {
            bool Estado = false;
            producertda = new ProducerTda(cola, Cod_Marca);
            try
            {
                if (producertda != null)
                {
                    producertda.SendMessage(Encoding.UTF8.GetBytes(json));
                    Estado = true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                producertda.Dispose();
            }

            return Estado;
        }


        /// <summary>
        /// Opens its own broker connection using the MQHost, MQUsuario, MQClave and MQPuerto app
        /// settings. A missing MQPuerto converts to port 0, and a non-numeric one throws. Every
        /// exception is swallowed, so failure shows only as a false return.
        /// </summary>
        public bool sendQueueReenvioExchange(string cola, string Cod_Marca, Object BE)
        {
            bool Estado = false;
            try
            {

                ConnectionFactory factory = new ConnectionFactory();

                factory.HostName = System.Configuration.ConfigurationManager.AppSettings["MQHost"];     // host name detail
                factory.UserName = System.Configuration.ConfigurationManager.AppSettings["MQUsuario"];                   // username
                factory.Password = System.Configuration.ConfigurationManager.AppSettings["MQClave"];               // password
                factory.Port = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["MQPuerto"]);

                using (IConnection conn = factory.CreateConnection())
                {
                    using (IModel channel = conn.CreateModel())
                    {

                        // Declares a topic exchange named by the brand code, then publishes with
                        // the queue name as routing key. Delivery therefore depends on queue
                        // bindings whose pattern matches that key. Declaring an exchange that
                        // already exists with another type fails and returns false.
                        channel.ExchangeDeclare(Cod_Marca, "topic");
                        string vmessage = new JavaScriptSerializer().Serialize(BE);

                        var body = Encoding.UTF8.GetBytes(vmessage);
                        channel.BasicPublish(Cod_Marca, cola, null, body);
                        Estado = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return Estado;
        }

        /// <summary>
        /// Publishes the given text unchanged; only cola and BE are read.
        /// </summary>
        public bool sendQueueReenvioTransferencias(string cola, string BE, string valor, string Conexion, string Maquina)
        {
            bool Estado = false;
            try
            {
                producer = new Producer(cola);
                if (producer != null)
                {
                    producer.SendMessage(Encoding.UTF8.GetBytes(BE));
                    Estado = true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                if (producer != null)
                    producer.Dispose();
            }
            return Estado;
        }

        /// <summary>
        /// Logs an outgoing message in QUEUE_MQ on the main connection with fixed idqueue, estado,
        /// IDECOMMERCE and tipo values. A SqlException is shown in a dialog and then rethrown, so
        /// the caller's publish step never runs.
        /// </summary>
        public void Nuevo(string cadena, string nombrecola, string Conexion, string Maquina)
        {
            string Connexion = Conexion;

            SqlConnection SqlConnex = new SqlConnection(Connexion);

            try
            {
                MD5 md5Hash = MD5.Create();

                string CadenaIdHash = GetMd5Hash(md5Hash, cadena);
                SqlConnex.Open();

                string query = " INSERT INTO QUEUE_MQ([queue],fecha,txt,idqueue,estado,IDECOMMERCE,tipo,MAQUINA,[IDHASH]) VALUES(@queue ,getdate() , @txt,'2','24','1','1',@maquina,@idhash) ";
                SqlCommand command = new SqlCommand(query, SqlConnex);
                command.Parameters.AddWithValue("@queue", nombrecola ?? "");
                command.Parameters.AddWithValue("@txt", cadena);
                command.Parameters.AddWithValue("@maquina", Maquina ?? "");
                command.Parameters.AddWithValue("@idhash", CadenaIdHash);
                command.ExecuteScalar();
                SqlConnex.Close();
            }
            catch (SqlException ex)
            {
                MessageBox.Show(ex.Message);
                throw;
            }
            finally
            {
                SqlConnex.Dispose();
            }

            

        }

        /// <summary>
        /// Writes the same row as NuevoSqlExpress, but through SQL Server Compact. A SqlCeException
        /// is shown and swallowed, so the caller continues as if the row were stored. An
        /// ArgumentException from SplitValor is not caught and propagates.
        /// </summary>
        public void NuevoSqlCompact(string cadena, string nombrecola, string valor, string Conexion, string Maquina)
        {
            


            string Connexion = Conexion;

            SqlCeConnection SqlConnex = new SqlCeConnection(Connexion);

            try
            {
                MD5 md5Hash = MD5.Create();
                string CadenaIdHash = GetMd5Hash(md5Hash, cadena);

                SqlConnex.Open();


                // SplitValor runs after Open, so a malformed valor throws with the connection
                // already open; the finally block still disposes it.
                string[] partesValor = SplitValor(valor);
                // validado starts as 'NO', and idorder and group come from the two parts of valor.
                string query = " INSERT INTO QUEUE_MQ([queue],fecha,txt,MAQUINA,idqueue,estado,IDECOMMERCE,tipo,idorder,[group],validado,[IDHASH]) VALUES(@queue ,getdate() , @txt,@maquina,'2','24','0','1',@idorder,@group,'NO',@idhash) ";
                SqlCeCommand command = new SqlCeCommand(query, SqlConnex);
                command.Parameters.AddWithValue("@idorder", partesValor[0]);
                command.Parameters.AddWithValue("@group", partesValor[1]);
                command.Parameters.AddWithValue("@queue", nombrecola ?? "");
                command.Parameters.AddWithValue("@txt", cadena);
                command.Parameters.AddWithValue("@maquina", Maquina ?? "");
                command.Parameters.AddWithValue("@idhash", CadenaIdHash);
                command.ExecuteScalar();
                SqlConnex.Close();
            }
            catch (SqlCeException ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (SqlConnex != null) SqlConnex.Dispose();
            }
        }

        /// <summary>
        /// Writes the same row as NuevoSqlCompact on a SqlConnection. A SqlException is shown and
        /// swallowed rather than rethrown.
        /// </summary>
        public void NuevoSqlExpress(string cadena, string nombrecola, string valor, string Conexion, string Maquina)
        {


            string Connexion = Conexion;

            SqlConnection SqlConnex = new SqlConnection(Connexion);

            try
            {
                MD5 md5Hash = MD5.Create();
                string CadenaIdHash = GetMd5Hash(md5Hash, cadena);

                SqlConnex.Open();


                string[] partesValor = SplitValor(valor);
                string query = " INSERT INTO QUEUE_MQ([queue],fecha,txt,MAQUINA,idqueue,estado,IDECOMMERCE,tipo,idorder,[group],validado,[IDHASH]) VALUES(@queue ,getdate() , @txt,@maquina,'2','24','0','1',@idorder,@group,'NO',@idhash)";
                SqlCommand command = new SqlCommand(query, SqlConnex);
                command.Parameters.AddWithValue("@idorder", partesValor[0]);
                command.Parameters.AddWithValue("@group", partesValor[1]);
                command.Parameters.AddWithValue("@queue", nombrecola ?? "");
                command.Parameters.AddWithValue("@txt", cadena);
                command.Parameters.AddWithValue("@maquina", Maquina ?? "");
                command.Parameters.AddWithValue("@idhash", CadenaIdHash);
                command.ExecuteScalar();
                SqlConnex.Close();
            }
            catch (SqlException ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (SqlConnex != null) SqlConnex.Dispose();
            }
        }

        /// <summary>
        /// Writes the same row as NuevoSqlExpress without the validado column; a SqlException is
        /// shown and swallowed.
        /// </summary>
        public void Nuevo(string cadena, string nombrecola, string valor, string Conexion, string Maquina, string creartxt)
        {
            
           
            string Connexion = Conexion;

            SqlConnection SqlConnex = new SqlConnection(Connexion);

            try
            {

                MD5 md5Hash = MD5.Create();

                string CadenaIdHash = GetMd5Hash(md5Hash, cadena);
                SqlConnex.Open();
                string[] partesValor = SplitValor(valor);
                string query = " INSERT INTO QUEUE_MQ([queue],fecha,txt,MAQUINA,idqueue,estado,IDECOMMERCE,tipo,idorder,[group],[IDHASH]) VALUES(@queue ,getdate() , @txt,@maquina,'2','24','0','1',@idorder,@group,@idhash) ";
                SqlCommand command = new SqlCommand(query, SqlConnex);
                command.Parameters.AddWithValue("@idorder", partesValor[0]);
                command.Parameters.AddWithValue("@group", partesValor[1]);
                command.Parameters.AddWithValue("@queue", nombrecola ?? "");
                command.Parameters.AddWithValue("@txt", cadena);
                command.Parameters.AddWithValue("@maquina", Maquina ?? "");
                command.Parameters.AddWithValue("@idhash", CadenaIdHash);
                command.ExecuteScalar();
                SqlConnex.Close();
            }
            catch (SqlException ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (SqlConnex != null) SqlConnex.Dispose();
            }


           

        }

        /// <summary>
        /// Writes Cola as one line to a file in the transfers folder, named from NombreCola and
        /// valor joined by dashes, with commas in valor also turned into dashes. For example,
        /// guias_slx with 12,3 gives guias_slx-12-3.txt. An existing file is overwritten, and a
        /// null valor throws.
        /// </summary>
        public bool txt_crear(string NombreCola, string valor, string Cola)
        {
           
            try
            {
                string direccionTxt = @"C:\Torberio-Data\Transferencias\" + NombreCola + "-" + valor.Replace(",", "-") + ".txt";
                System.IO.StreamWriter sw = new System.IO.StreamWriter(direccionTxt);
                sw.WriteLine(Cola);
                sw.Close();


                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
           
        }
        /// <summary>
        /// Requires exactly two comma-separated parts and throws ArgumentException otherwise; a
        /// null or empty valor counts as one part. Each part is trimmed and, if it is wrapped in
        /// single quotes, unwrapped with doubled quotes collapsed. For example, " '12' , 'A''B' "
        /// gives 12 and A'B.
        /// </summary>
        private static string[] SplitValor(string valor)
        {
            string[] partes = (valor ?? "").Split(',');
            if (partes.Length != 2)
                throw new ArgumentException("valor");
            for (int i = 0; i < partes.Length; i++)
            {
                string p = partes[i].Trim();
                if (p.Length >= 2 && p[0] == '\'' && p[p.Length - 1] == '\'')
                    p = p.Substring(1, p.Length - 2).Replace("''", "'");
                partes[i] = p;
            }
            return partes;
        }

        /// <summary>
        /// Returns the 16 MD5 bytes as 32 lowercase hex characters; this value is stored in IDHASH.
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
