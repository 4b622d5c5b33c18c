namespace SoluPos.BusinessEntities.RabbitMQ_BE
{
    // linea de un item para las colas de la tienda
    public class DetalleColaBE
    {
        public int IdAlmacen { get; set; }
        public int IdEmpresa { get; set; }
        public string Tipo { get; set; }
        public string Codigo_Producto { get; set; }
        public string Descripcion { get; set; }
        public int Cantidad { get; set; }
    }
}
