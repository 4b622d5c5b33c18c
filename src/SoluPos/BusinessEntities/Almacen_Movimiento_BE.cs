/*
 * Warehouse movement type, as read by Almacen_Movimiento_BL: id and description.
 */
namespace SoluPos.BusinessEntities
{
    public class Almacen_Movimiento_BE
    {
        public int IdMovimiento { get; set; }
        public string Descripcion { get; set; }
    }
}
