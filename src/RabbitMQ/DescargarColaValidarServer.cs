/*
 * Consumes messages from a server queue and records each one in the QUEUE_MQ table. It then checks
 * whether the matching sale was already queued and whether its sales document exists, and sends
 * the result to a reply queue. downQueue must run first: it stores the queue name, connection
 * string, machine name, brand code and suffix in fields, and attaches handleMessage to the
 * consumer, so each later message reuses those stored values. handleMessage decodes the bytes and
 * passes them to Nuevo, which does the database work only for the two validation queue names and
 * hands the entity, with both flags set, to EnviarColaRespuestaMQ.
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
using Notificaciones;

namespace RabbitMQ
{
    public class DescargarColaValidarServer
    {
        public ConsumerServer consumer;
        public Producer producer;
        /// <summary>
        /// Assigned by downQueue and read by handleMessage for each incoming message; they start
        /// empty.
        /// </summary>
        string nombrecola = "";
        String Conex = "";
        String Maqui = "";
        string cCod_Marca = "";
        string vprefix = "";
        /// <summary>
        /// Last known connection state, starting true; EstadoConexion returns it unchanged when the
        /// check throws a SqlException.
        /// </summary>
        Boolean EstadoConex = true;
        /// <summary>
        /// The fields are assigned before the consumer is created, and handleMessage is attached
        /// before StartConsuming, so every delivered message sees the stored settings. Returns
        /// false on every path; a failure surfaces only as a new Exception carrying the original
        /// message text.
        /// </summary>
        public bool downQueue(string cola, string Cod_Marca, string Conexion, string Maquina, string prefix, bool estado)
        {
            bool Estado = false;
            try
            {

                nombrecola = cola;
                Conex = Conexion;
                Maqui = Maquina;
                cCod_Marca = Cod_Marca;
                vprefix = prefix;
                consumer = new ConsumerServer(cola, Cod_Marca, estado);
                consumer.onMessageReceived += new ConsumerServer.onReceiveMessage(handleMessage);
                consumer.StartConsuming();

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return Estado;
        }

        /// <summary>
        /// Requires downQueue to have created the consumer first. Caches the consumer's answer, so
        /// a later SqlException yields the previous result instead of failing.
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

        public bool salir(string cola, string Cod_Marca)
        {

            bool Estado = false;
            consumer = new ConsumerServer(cola, Cod_Marca, true);
            return Estado;


        }

        /// <summary>
        /// Single quotes are removed from the decoded UTF-8 text before it is parsed, hashed and
        /// stored, e.g. {"A":"x'y"} becomes {"A":"xy"}.
        /// </summary>
        public void handleMessage(byte[] message)
        {
            Nuevo(Encoding.UTF8.GetString(message).Replace("'", ""), nombrecola, Conex, vprefix,Maqui);
        }

        /// <summary>
        /// Parses the message before the try, so malformed JSON throws before any connection opens.
        /// For the two validation queue names it runs four steps, each on its own connection: store
        /// the incoming text, set FLAG_QUEUE, set FLAG_VALIDA, then store and send the updated
        /// entity. For any other queue name it does nothing after parsing.
        /// </summary>
        public void Nuevo(string cadena, string nombrecola, string Conexion, string prefix, string Maquina)
        {
            String idorden = "";
            int vidsucursal = 0;
            string query = "";
            SqlCommand command;

            string Connexion = Conexion;


            int vnumero_serie = 0;
            int vnumero_doc = 0;
            string vcodigo_documento = "";

            DocumentoVentaAsincrono_BE.VALIDA_DOC_VTA_UPBE BE = new DocumentoVentaAsincrono_BE.VALIDA_DOC_VTA_UPBE();
            // &nbsp; becomes a space only for deserialization; the stored txt and its hash use
            // cadena as received.
            BE = JsonConvert.DeserializeObject<DocumentoVentaAsincrono_BE.VALIDA_DOC_VTA_UPBE>(cadena.Replace("&nbsp;", " "));
            idorden = BE.IDORDER;
            vidsucursal = BE.IDSUCURSAL;

            vnumero_serie = BE.NUMERO_SERIE;
            vnumero_doc = BE.NUMERO_DOCUMENTO;
            vcodigo_documento = BE.CODIGO_DOCUMENTO;

            SqlConnection SqlConnex = null, SqlConnex2 = null, SqlConnex3 = null, SqlConnex4 = null;
            try
            {
                if (nombrecola == "valida_doc_vta_up_slx" || nombrecola == "valida_doc_vta_up_slx_dev")
                {
                    MD5 md5Hash = MD5.Create();

                    // Lowercase hex MD5 of the raw message text, stored in IDHASH to identify this
                    // exact payload.
                    string CadenaIdHash = GetMd5Hash(md5Hash, cadena);

                    SqlConnex = new SqlConnection(Connexion);
                    // Records the incoming message under its own queue name; idpersona carries the
                    // branch id.
                    query = " INSERT INTO QUEUE_MQ([queue],fecha,txt,idqueue,estado,IDECOMMERCE,IDORDER,tipo,idpersona,fechaproceso,MAQUINA,[IDHASH],IDMESSAGE,destination) VALUES(@queue ,getdate() , @txt,'1','42','0',@idorder,'3',@idpersona,GETDATE(),@maquina,@idhash,NULL,'NULL') ";
                    SqlConnex.Open();
                    command = new SqlCommand(query, SqlConnex);
                    command.Parameters.AddWithValue("@queue", nombrecola);
                    command.Parameters.AddWithValue("@txt", cadena);
                    command.Parameters.AddWithValue("@idorder", idorden ?? "");
                    command.Parameters.AddWithValue("@idpersona", vidsucursal);
                    command.Parameters.AddWithValue("@maquina", Maquina ?? "");
                    command.Parameters.AddWithValue("@idhash", CadenaIdHash);
                    command.ExecuteNonQuery();
                    SqlConnex.Close();


              

                    SqlConnex3 = new SqlConnection(Connexion);

                    // COUNT returns 0 rather than null when no rows match, so the scalar is 'S'
                    // when QUEUE_MQ holds at least one row for this order under the sale queue
                    // name built from the prefix, and 'N' otherwise. With prefix "_dev" the queue
                    // checked is venta_asincrona_slx_dev.
                    query = " SELECT CASE WHEN ISNULL(COUNT(IDORDER),0) = 0 THEN 'N' ELSE 'S' END  AS FLAG_QUEUE" +
                    " FROM QUEUE_MQ WITH(NOLOCK) WHERE IDORDER = @idorder and [queue]=@queue";
                    SqlConnex3.Open();
                    command = new SqlCommand(query, SqlConnex3);
                    command.Parameters.AddWithValue("@idorder", idorden ?? "");
                    command.Parameters.AddWithValue("@queue", "venta_asincrona_slx" + prefix);
                    string RESPUESTA_QUEUE = command.ExecuteScalar().ToString();
                    SqlConnex3.Close();
                    BE.FLAG_QUEUE = RESPUESTA_QUEUE;

                    SqlConnex4 = new SqlConnection(Connexion);

                    // 'S' when the sales header table holds a document with the same branch,
                    // document code, series and number, otherwise 'N'.
                    query = " SELECT CASE WHEN ISNULL(COUNT(NUMERO_DOCUMENTO),0) = 0 THEN 'N' ELSE 'S' END  AS FLAG_VALIDA" +
                  " FROM torberio_faro.[dbo].CABECERA_DOCUMENTO WITH(NOLOCK) WHERE IDSUCURSAL = @idsucursal AND CODIGO_DOCUMENTO = @codigo_documento AND NUMERO_SERIE = @numero_serie AND NUMERO_DOCUMENTO = @numero_documento";
                    SqlConnex4.Open();
                    command = new SqlCommand(query, SqlConnex4);
                    command.Parameters.AddWithValue("@idsucursal", vidsucursal);
                    command.Parameters.AddWithValue("@codigo_documento", vcodigo_documento ?? "");
                    command.Parameters.AddWithValue("@numero_serie", vnumero_serie);
                    command.Parameters.AddWithValue("@numero_documento", vnumero_doc);
                    string RESPUESTA_VALIDA = command.ExecuteScalar().ToString();
                    SqlConnex4.Close();
                    BE.FLAG_VALIDA = RESPUESTA_VALIDA;

                    EnviarColaRespuestaMQ envia = new EnviarColaRespuestaMQ();
                    // The reply queue name takes the same prefix as the sale queue checked above.
                    string vnombrecola = "confirma_doc_vta_down_slx" + prefix;

                    SqlConnex2 = new SqlConnection(Connexion);

                    // The entity, now carrying both flags, is serialized, and that JSON is hashed
                    // and stored before the entity itself is handed to sendQueueRpta.
                    string json_COLA = new JavaScriptSerializer().Serialize(BE);

                    md5Hash = MD5.Create();

                    CadenaIdHash = GetMd5Hash(md5Hash, json_COLA);

                    query = " INSERT INTO QUEUE_MQ([queue],fecha,txt,idqueue,estado,IDECOMMERCE,IDORDER,tipo,idpersona,fechaproceso,MAQUINA,[IDHASH],IDMESSAGE,destination) VALUES(@queue ,getdate() , @txt,'1','42','0',@idorder,'3',@idpersona,GETDATE(),@maquina,@idhash,NULL,'NULL') ";
                    SqlConnex2.Open();
                    command = new SqlCommand(query, SqlConnex2);
                    command.Parameters.AddWithValue("@queue", vnombrecola);
                    command.Parameters.AddWithValue("@txt", json_COLA);
                    command.Parameters.AddWithValue("@idorder", idorden ?? "");
                    command.Parameters.AddWithValue("@idpersona", vidsucursal);
                    command.Parameters.AddWithValue("@maquina", Maquina ?? "");
                    command.Parameters.AddWithValue("@idhash", CadenaIdHash);
                    command.ExecuteNonQuery();
                    SqlConnex2.Close();
                    // Runs only after the reply row is inserted; if any earlier step throws,
                    // nothing is sent.
                    envia.sendQueueRpta(vnombrecola, BE.COD_MARCA, BE, BE.IDSUCURSAL);
                }
            }
            catch (SqlException e)
            {
                // Rethrows with the original stack; the finally block still releases the
                // connections.
                throw;
            }
            finally
            {
                // Each connection is disposed only if it was created, which covers an exception at
                // any of the four steps.
                if (SqlConnex != null) SqlConnex.Dispose();
                if (SqlConnex2 != null) SqlConnex2.Dispose();
                if (SqlConnex3 != null) SqlConnex3.Dispose();
                if (SqlConnex4 != null) SqlConnex4.Dispose();
            }
        }
            /// <summary>
            /// Returns 32 lowercase hex characters, two per hash byte; for example, byte 0x0A
            /// becomes "0a".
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
