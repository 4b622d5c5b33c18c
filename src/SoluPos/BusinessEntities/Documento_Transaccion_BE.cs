/*
 * Holds only a nested record whose applied amount is a string.
 */
namespace SoluPos.BusinessEntities
{
    public class Documento_Transaccion_BE
    {
        public class Vales_AplicadosBE
        {
            public string importe_aplicado { get; set; }
        }
    }
}
