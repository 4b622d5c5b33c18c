namespace SoluPos.BusinessEntities
{
    public class ValesConsumo_BE
    {
    }
}
