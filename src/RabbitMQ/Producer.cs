using System;
using RabbitMQ.Client;

namespace RabbitMQ
{
    public class Producer : IDisposable
    {
        protected string nombrecola;
        protected string exchange;
        protected IConnection connection;
        protected IModel model;

        public Producer(string cola) : this(cola, "")
        {
        }

        /// <summary>
        /// An empty Cod_Marca declares the durable queue cola and publishes to it through the
        /// default exchange. Otherwise it declares the topic exchange Cod_Marca, and cola becomes
        /// the routing key.
        /// </summary>
        protected Producer(string cola, string Cod_Marca)
        {
            nombrecola = cola;
            exchange = Cod_Marca;
            connection = Consumer.Fabrica().CreateConnection();
            try
            {
                model = connection.CreateModel();
                if (Cod_Marca == "")
                    model.QueueDeclare(cola, true, false, false, null);
                else
                    model.ExchangeDeclare(Cod_Marca, "topic");
            }
            catch (Exception)
            {
                // The caller never gets an object to Dispose when the constructor throws, so the
                // connection is closed here.
                connection.Close();
                throw;
            }
        }

        public void SendMessage(byte[] message)
        {
            IBasicProperties propiedades = model.CreateBasicProperties();
            propiedades.Persistent = true;
            model.BasicPublish(exchange, nombrecola, propiedades, message);
        }

        public void Dispose()
        {
            if (connection.IsOpen)
                connection.Close();
        }
    }
}
