/*
 * Pair of integer plan ids, idplan and idplan_ba.
 */
namespace SoluPos.BusinessEntities.RabbitMQ_BE
{
    public class DetalleColaPlanBA
    {
        public int idplan { get; set; }
        public int idplan_ba { get; set; }
    }
}
