namespace SoluPos.BusinessEntities
{
    public class Plan_Contable_BE
    {
    }
}
