/*
 * Keeps one RabbitMQ connection per queue name in a shared static table. Each connection declares
 * the durable queue and, when a brand code is given, a topic exchange bound to that queue.
 * Creating a consumer for a queue first closes any connection that queue already had, which also
 * ends an earlier consumer's read loop. StartConsuming then reads deliveries on a background
 * thread, raises onMessageReceived for each one and acks it only when the handlers return without
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using RabbitMQ.Client.MessagePatterns;

namespace RabbitMQ
{
    public class Consumer
    {
        // una conexion por cola: new Consumer(cola, true) cierra la de esa cola y su consumo
        private static Dictionary<string, IConnection> conexiones = new Dictionary<string, IConnection>();

        protected string nombrecola;
        protected IConnection connection;
        protected IModel model;
        protected Subscription subscription;

        public delegate void onReceiveMessage(byte[] message);
        public event onReceiveMessage onMessageReceived;

        public Consumer(string cola, bool estado) : this(cola, "", estado)
        {
        }

        /// <summary>
        /// With estado true the constructor only closes the queue's old connection: connection and
        /// model stay null, so Conexion() returns false and StartConsuming must not be called on
        /// that instance.
        /// </summary>
        protected Consumer(string cola, string Cod_Marca, bool estado)
        {
            nombrecola = cola;
            // The lock is held while the new connection is opened and the queue declared, so
            // constructors for any queue run one at a time.
            lock (conexiones)
            {
                IConnection anterior;
                if (conexiones.TryGetValue(cola, out anterior))
                {
                    conexiones.Remove(cola);
                    if (anterior.IsOpen)
                        anterior.Close();
                }
                if (estado)
                    return;

                connection = Fabrica().CreateConnection();
                try
                {
                    model = connection.CreateModel();
                    model.QueueDeclare(cola, true, false, false, null);
                    if (Cod_Marca != "")
                    {
                        model.ExchangeDeclare(Cod_Marca, "topic");
                        model.QueueBind(cola, Cod_Marca, cola);
                    }
                }
                catch (Exception)
                {
                    // A failure after the connection opened closes it and rethrows; nothing is
                    // stored, so the queue is left with no entry in conexiones.
                    connection.Close();
                    throw;
                }
                conexiones[cola] = connection;
            }
        }

        public static ConnectionFactory Fabrica()
        {
            ConnectionFactory factory = new ConnectionFactory();
            factory.HostName = ConfigurationManager.AppSettings["MQHost"];
            factory.UserName = ConfigurationManager.AppSettings["MQUsuario"];
            factory.Password = ConfigurationManager.AppSettings["MQClave"];
            // Convert.ToInt32 gives 0 for a missing MQPuerto and throws FormatException for
            // non-numeric text.
            factory.Port = Convert.ToInt32(ConfigurationManager.AppSettings["MQPuerto"]);
            return factory;
        }

        public void StartConsuming()
        {
            // noAck false: each delivery stays unacknowledged until subscription.Ack below.
            subscription = new Subscription(model, nombrecola, false);
            Thread hilo = new Thread(Consumir);
            hilo.IsBackground = true;
            hilo.Start();
        }

        private void Consumir()
        {
            try
            {
                while (connection.IsOpen)
                {
                    BasicDeliverEventArgs e;
                    // The 500 ms timeout returns false and loops back to the IsOpen test, so
                    // closing the connection stops this loop within about half a second.
                    if (!subscription.Next(500, out e))
                        continue;
                    if (e == null)
                        break;
                    try
                    {
                        if (onMessageReceived != null)
                            onMessageReceived(e.Body);
                        // The ack comes only after the handlers return; with no handler attached,
                        // the message is acked without being read.
                        subscription.Ack(e);
                    }
                    catch (Exception)
                    {
                        // sin ack: vuelve a la cola al cerrar la conexion
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// False for an instance built with estado true, and false once its connection closes,
        /// including when a later constructor for the same queue closes it.
        /// </summary>
        public bool Conexion()
        {
            return connection != null && connection.IsOpen;
        }
    }
}
