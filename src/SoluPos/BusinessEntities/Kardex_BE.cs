namespace SoluPos.BusinessEntities
{
    public class Kardex_BE
    {
        public string IDECOMMERCE { get; set; }
        public string IDORDER { get; set; }
        public int IdPersona { get; set; }
        public int Idvendedor { get; set; }
    }
}
