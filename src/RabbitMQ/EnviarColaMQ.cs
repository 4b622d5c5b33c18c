/*
 * Logs outgoing entities in a QUEUE_MQ table and publishes them through Producer. Four listed
 * queue names take a SQL Server Compact path instead, which logs without publishing. sendQueueNew
 * logs through an Enterprise Library Database, optionally inside the caller's transaction, before
 * publishing. The resend methods publish already-serialized text without logging. Shared helpers
 * parse the comma-separated order and group value and build the MD5 hex hash stored in IDHASH.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using System.Data.Common;
using System.Data.SqlServerCe;



namespace RabbitMQ
{    
    public class EnviarColaMQ
    {
        public Consumer consumer;
        public Producer producer;
        /// <summary>
        /// Returns true only after a publish; the local Compact branch returns false even when its
        /// row is stored. Logging happens before publishing, so a failed insert on the main
        /// connection throws before anything is sent.
        /// </summary>
        public bool sendQueue(string cola, Object BE, string valor, string Conexion, string ConexionMQSQLCompact, string Maquina)
        {
             bool Estado = false;
            try
            {

                string eJson = new JavaScriptSerializer().Serialize(BE);
                if (cola == "guias_slx" || cola == "parte_entrada_slx"||cola== "guias_slx_dev" || cola == "parte_entrada_slx_dev")
                {
                    NuevoSqlCompact(eJson, cola, valor, ConexionMQSQLCompact, Maquina);
                }
                else
                {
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
                // Every failure is rethrown as a new Exception carrying only the message text.
                throw new Exception(ex.Message);
            }
            finally
            {
                // Releases any producer held in the field, whether sending succeeded or failed.
                if (producer != null)
                {
                    producer.Dispose();
                }
            }
           
            

            return Estado;
        }

        /// <summary>
        /// The insert joins the caller's transaction when one is given. The publish follows
        /// immediately and does not depend on that transaction's later commit or rollback.
        /// </summary>
        public bool sendQueueNew(string cola, Object BE, string Conexion, DbTransaction transaction)
        {
            bool Estado = false;
            try
            {
                string eJson = new JavaScriptSerializer().Serialize(BE);
                NewQueue(eJson, cola, Conexion,transaction);
                producer = new Producer(cola);
                if (producer != null)
                {
                    producer.SendMessage(Encoding.UTF8.GetBytes(eJson));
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
                {
                    producer.Dispose();
                }
            }



            return Estado;
        }

        /// <summary>
        /// The producer is created before the try, so a constructor failure propagates unwrapped
        /// and skips the finally block. Only cola and BE are read.
        /// </summary>
        public bool sendQueueReenvio(string cola, string BE, string valor, string Conexion, string ConexionSqlLite, string Maquina)
        {
            bool Estado = false;

            producer = new Producer(cola);
            try
            {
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
                producer.Dispose();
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
        /// Takes the machine name from Definiciones.Maquina rather than from a parameter, and
        /// writes the same fixed column values as Nuevo.
        /// </summary>
        public void NewQueue(string cadena, string nombrecola, string Conexion, DbTransaction transaction)
        {
            string Maquina= SoluPos.BusinessEntities.Definiciones.Maquina();
            string query;
            MD5 md5Hash = MD5.Create();

            string CadenaIdHash = GetMd5Hash(md5Hash, cadena);

            query = " INSERT INTO QUEUE_MQ([queue],fecha,txt,idqueue,estado,IDECOMMERCE,tipo,MAQUINA,[IDHASH]) VALUES(@queue ,getdate() , @txt,'2','24','1','1',@maquina,@idhash) ";

            Database db = new SqlDatabase(Conexion);


            DbCommand sql = db.GetSqlStringCommand(query);
            db.AddInParameter(sql, "@queue", DbType.String, nombrecola ?? "");
            db.AddInParameter(sql, "@txt", DbType.String, cadena);
            db.AddInParameter(sql, "@maquina", DbType.String, Maquina ?? "");
            db.AddInParameter(sql, "@idhash", DbType.String, CadenaIdHash);
            try
            {
                // With a transaction, the command runs on that transaction's connection; without
                // one, the Database object opens and closes its own connection.
                if (transaction != null)
                    db.ExecuteNonQuery(sql, transaction);
                else
                    db.ExecuteNonQuery(sql);
                sql.Dispose();
            }
            catch (Exception e)
            {
                // Rewraps every failure in a new Exception carrying only the message text.
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Logs on the main connection; a SqlException is shown in a dialog and then rethrown, so
        /// sendQueue publishes nothing.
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
                if (SqlConnex != null) SqlConnex.Dispose();
            }
        }

        /// <summary>
        /// Used by sendQueue for the four local queue names. A SqlCeException is shown and
        /// swallowed, but an ArgumentException from a malformed valor propagates.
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
                // Parsed after Open; finally disposes the connection if parsing throws.
                string[] partesValor = SplitValor(valor);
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
        /// Writes the row with idorder and group taken from valor and no validado column; a
        /// SqlException is shown and swallowed rather than rethrown.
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
        /// Overwrites or creates a file named from NombreCola and valor, with commas in valor
        /// turned into dashes, and writes Cola as its single line. For example, parte_entrada_slx
        /// with 7,2 gives parte_entrada_slx-7-2.txt.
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
        /// Requires exactly two comma-separated parts; each is trimmed and, if quoted, unwrapped
        /// with doubled quotes collapsed, e.g. " '7' , 'A''B' " gives 7 and A'B. Any other count,
        /// including a null valor, throws ArgumentException.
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
        /// Returns 32 lowercase hex characters, two per MD5 byte, e.g. byte 0xFF becomes "ff".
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
