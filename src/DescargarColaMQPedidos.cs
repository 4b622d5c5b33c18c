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
        private string MensajeWhatsApp = "";
        private string nombrecola = "";
        private string Conex = "";
        private string Maqui = "";
        private bool EstadoConex = true;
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
        public bool salir(string cola)
        {
            bool Estado = false;

            consumer = new Consumer(cola, true);

            return Estado;
        }


        public void handleMessage(byte[] message)
        {
            Nuevo(Encoding.UTF8.GetString(message).Replace("'",""), nombrecola, Conex, Maqui);
        }

        public void Nuevo(string cadena, string nombrecola, string Conexion, string Maquina)
        {

            SqlCommand Cmn;
            string cmn = "";
            string CONEC = Conexion;
            int valor = 0;
            int valor2 = 0;
            int c = 0;
            int valor3 = 0;
            int valor4 = 0;
            int valorJ = 0;
            string paso = "";
            string paso2 = "";
            string paso3 = "";
            string paso4 = "";
            string paso5 = "";
            string paso6 = "";
            string groupid = "";

            MD5 md5Hash = MD5.Create();
            string token = GetMd5Hash(md5Hash, cadena);

            if (nombrecola == "pedidos_down_dev" || nombrecola == "pedidos_down")
            {
                for (int i = 0; i < cadena.Length; i++)
                {

                    if (cadena.Substring(i, 1) == ":")
                    {
                        valor = i;
                    }
                    else
                    {
                        if (cadena.Substring(i, 1) == ",")
                        {
                            valor2 = i;
                            valor4 = valor4 + 1;

                            if (valor4 == 1)
                            {
                                paso6 = cadena.Substring(valor + 1, valor2 - valor - 1);
                            }
                            else if (valor4 == 2)
                            {
                                paso4 = cadena.Substring(valor + 1, valor2 - valor - 1);
                            }
                            else if (valor4 == 12)
                            {
                                paso = cadena.Substring(valor + 1, valor2 - valor - 1);
                            }
                            else if (valor4 == 16)
                            {
                                paso2 = cadena.Substring(valor + 1, valor2 - valor - 1);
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

                        if (paso2 == "0")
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
                    Cmn.Parameters.AddWithValue("@ecommerce", paso6);
                    Cmn.Parameters.AddWithValue("@order", paso4);
                    Cmn.Parameters.AddWithValue("@persona", paso);
                    Cmn.Parameters.AddWithValue("@maquina", Maquina ?? "");
                    Cmn.Parameters.AddWithValue("@hash", token);
                    Cmn.ExecuteScalar();
                    connection.Close();


                }
                catch (SqlException ex)
                {
                    throw;
                }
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
