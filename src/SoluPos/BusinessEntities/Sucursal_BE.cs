/*
 * Branch id with its list id and price id.
 */
namespace SoluPos.BusinessEntities
{
    public class Sucursal_BE
    {
        public int idsucursal { get; set; }
        public int idlista { get; set; }
        public int idprecio { get; set; }
    }
}
