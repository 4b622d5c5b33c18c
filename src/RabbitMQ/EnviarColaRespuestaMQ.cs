using System;
using System.Text;
using System.Web.Script.Serialization;

namespace RabbitMQ
{
    public class EnviarColaRespuestaMQ
    {
        public ProducerTda producertda;

        /// <summary>
        /// Publishes BE as UTF-8 JSON on a connection opened for this call and closed in finally.
        /// It returns true or throws, never false.
        /// </summary>
        public bool sendQueueRpta(string cola, string Cod_Marca, Object BE, int idsucursal)
        {
            bool Estado = false;
            try
            {
                string eJson = new JavaScriptSerializer().Serialize(BE);
                producertda = new ProducerTda(cola, Cod_Marca);
                producertda.SendMessage(Encoding.UTF8.GetBytes(eJson));
                Estado = true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                if (producertda != null)
                    producertda.Dispose();
            }
            return Estado;
        }
    }
}
