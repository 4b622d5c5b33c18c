using System;
using System.Text;
using System.Web.Script.Serialization;

namespace RabbitMQ
{
    public class EnviarColaRespuestaMQ
    {
        public ProducerTda producertda;

        public bool sendQueueRpta(string cola, string Cod_Marca, Object BE, int idsucursal)
        {
            bool eDownload = false;
            try
            {
                string eJson = new JavaScriptSerializer().Serialize(BE);
                producertda = new ProducerTda(cola, Cod_Marca);
                producertda.SendMessage(Encoding.UTF8.GetBytes(eJson));
                eDownload = true;
            }
            catch (Exception eDownload2)
            {
                throw new Exception(eDownload2.Message);
            }
            finally
            {
                if (producertda != null)
                    producertda.Dispose();
            }
            return eDownload;
        }
    }
}
