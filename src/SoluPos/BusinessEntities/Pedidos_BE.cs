/*
 * Order with its header ids (e-commerce and order codes, warehouse, branch, order type, seller,
 * person), the document code to generate, contact fields, string flags, amounts and product lines.
 * Nothing here computes the totals. The header and each line carry their own tax rate and net, tax
 * and total amounts.
 */
using System.Collections.Generic;

namespace SoluPos.BusinessEntities
{
    public class Pedidos_BE
    {
        public int IDPEDIDO { get; set; }
        public string IDECOMMERCE { get; set; }
        public string IDORDER { get; set; }
        public int IDALMACEN { get; set; }
        public int IDSUCURSAL { get; set; }
        public int IDPEDIDO_TIPO { get; set; }
        public int IDVENDEDOR { get; set; }
        public int IDPERSONA { get; set; }
        public string CODIGO_DOCUMENTO_GENERAR { get; set; }
        public string whitelabel { get; set; }
        public string codUbigeoDinet { get; set; }
        public string UBIGEO_DINET { get; set; }
        public string movil { get; set; }
        public string NRO_TELEFONO { get; set; }
        public string email1 { get; set; }
        public string EMAIL_CONTACTO { get; set; }
        public string numero_identidad { get; set; }
        public string DNI_CONTACTO { get; set; }
        public string persona { get; set; }
        public string NOM_CONTACTO { get; set; }
        public string flag_tarjeta_regalo { get; set; }
        public string FLAG_PRECIO_IMPONIBLE { get; set; }
        /// <summary>
        /// Kept as one string; Documento_Transaccion_BE.Vales_AplicadosBE also holds its amount as
        /// a string.
        /// </summary>
        public string VALES_APLICADOS { get; set; }
        public decimal PORCENTAJE_IMPUESTO { get; set; }
        public decimal IMPORTE_NETO { get; set; }
        public decimal IMPORTE_IMPUESTO { get; set; }
        public decimal IMPORTE_TOTAL { get; set; }
        public decimal IMPORTE_DESCUENTO { get; set; }
        public decimal PORC_DESCUENTO { get; set; }
        public decimal DESCUENTO_IMPORTE { get; set; }
        public List<DetalleBE> Detalles { get; set; }

        /// <summary>
        /// One product line: quantity, public price, discount, its own tax rate, and decimal net,
        /// tax and total amounts.
        /// </summary>
        public class DetalleBE
        {
            public string CODIGO_PRODUCTO { get; set; }
            public decimal CANTIDAD { get; set; }
            public decimal PRECIO_PUBLICO { get; set; }
            public decimal DESCUENTO { get; set; }
            public decimal PORCENTAJE_IMPUESTO { get; set; }
            public decimal IMPORTE_NETO { get; set; }
            public decimal IMPORTE_IMPUESTO { get; set; }
            public decimal IMPORTE_TOTAL { get; set; }
        }
    }
}
