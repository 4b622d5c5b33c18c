namespace RabbitMQ
{
    // consume la cola enlazada al exchange topic de la marca, con la cola como routing key
    public class ConsumerExchange : Consumer
    {
        public ConsumerExchange(string cola, string Cod_Marca, bool estado) : base(cola, Cod_Marca, estado)
        {
        }
    }
}
