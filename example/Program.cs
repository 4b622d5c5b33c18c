/*
 * Console example that starts consumption of one queue through DescargarColaMQPedidos, then
 * publishes each typed line to that same queue, and stops consumption when input ends. The queue
 * name comes from the first argument or a default name. The connection string comes from the
 * "Conexion" configuration entry.
 */
using System;
using System.Configuration;
using System.Text;
using System.Threading;
using RabbitMQ;

namespace Ejemplo
{
    // Consume la cola de pedidos indicada en QUEUE_MQ y publica en ella cada linea que se escribe.
    class Program
    {
        static void Main(string[] args)
        {
            string cola = args.Length > 0 ? args[0] : "pedidos_down_dev";
            string conexion = ConfigurationManager.ConnectionStrings["Conexion"].ConnectionString;

            DescargarColaMQPedidos descarga = new DescargarColaMQPedidos();
            descarga.downQueue(cola, conexion, Environment.MachineName, false);
            Console.WriteLine("Consumiendo " + cola + " (conexion abierta: " + descarga.EstadoConexion() + "). Escriba mensajes; fin de entrada para salir.");

            string linea;
            // ReadLine returns null at end of input, which ends the loop; an empty line is still
            // sent, as an empty message.
            while ((linea = Console.ReadLine()) != null)
            {
                using (Producer producer = new Producer(cola))
                    producer.SendMessage(Encoding.UTF8.GetBytes(linea));
            }
            Thread.Sleep(1000);
            descarga.salir(cola);
            Console.WriteLine("Consumo detenido (conexion abierta: " + descarga.EstadoConexion() + ").");
        }
    }
}
