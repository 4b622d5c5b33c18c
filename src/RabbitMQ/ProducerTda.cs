namespace RabbitMQ
{
    // publica en el exchange topic de la marca, con la cola como routing key
    public class ProducerTda : Producer
    {
        public ProducerTda(string cola, string Cod_Marca) : base(cola, Cod_Marca)
        {
        }
    }
}
