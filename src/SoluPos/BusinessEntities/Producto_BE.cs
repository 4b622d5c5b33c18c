namespace SoluPos.BusinessEntities
{
    public class Producto_BE
    {
        public class HijosBE
        {
        }
    }
}
