/*
 * Purchase settings: due days for local and foreign orders, plus import costing and shipment type
 * ids.
 */
namespace SoluPos.BusinessEntities
{
    public class ParametrosCompras_BE
    {
        public int dias_vencimiento_local { get; set; }
        public int dias_vencimiento_exterior { get; set; }
        public int idTipo_Costeo_importacion { get; set; }
        public int idtipo_embarque { get; set; }
    }
}
