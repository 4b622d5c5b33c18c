namespace RabbitMQ
{
    // consumidor del servidor central sobre el exchange de la marca
    public class ConsumerServer : ConsumerExchange
    {
        public ConsumerServer(string cola, string Cod_Marca, bool estado) : base(cola, Cod_Marca, estado)
        {
        }
    }
}
