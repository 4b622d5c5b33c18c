/*
 * Sales document identified by document code, series and number, with person, branch, creating
 * machine and Identidad. The nested record links an IDORDER and brand code to such a document and
 * carries FLAG_QUEUE and FLAG_VALIDA as strings.
 */
namespace SoluPos.BusinessEntities
{
    public class DocumentoVentaAsincrono_BE
    {
        public string Codigo_Documento { get; set; }
        public int Numero_Serie { get; set; }
        public int Numero_Documento { get; set; }
        public int Idpersona { get; set; }
        public string Maquina_creacion { get; set; }
        public int idSucursal { get; set; }
        public string Identidad { get; set; }

        public class VALIDA_DOC_VTA_UPBE
        {
            public string IDORDER { get; set; }
            public int IDSUCURSAL { get; set; }
            public string CODIGO_DOCUMENTO { get; set; }
            public int NUMERO_SERIE { get; set; }
            public int NUMERO_DOCUMENTO { get; set; }
            public string COD_MARCA { get; set; }
            public string FLAG_QUEUE { get; set; }
            public string FLAG_VALIDA { get; set; }
        }
    }
}
