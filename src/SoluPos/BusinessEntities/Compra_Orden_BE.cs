/*
 * Purchase order saved by Compra_Orden_BL.Nuevo: header fields, lines, each line's cost-centre
 * distributions and foreign-purchase criteria. Nuevo reads Detalles and each line's
 * Distribuciones, and reads criterios only for foreign orders, then fills IdOrden with the
 * generated id.
 */
using System;
using System.Collections.Generic;

namespace SoluPos.BusinessEntities
{
    public class Compra_Orden_BE
    {
        /// <summary>
        /// Overwritten by Compra_Orden_BL.Nuevo with the identity of the inserted header, even if
        /// the rows are later rolled back.
        /// </summary>
        public int IdOrden { get; set; }
        public int IdAuditoria { get; set; }
        public string Codigo_Estado { get; set; }
        public string Codigo_documento { get; set; }
        public DateTime Fecha_Emision { get; set; }
        public DateTime Fecha_Entrega { get; set; }
        public DateTime Fecha_Vencimiento { get; set; }
        public int IdPersona { get; set; }
        /// <summary>
        /// Nuevo saves criterios only when this is exactly "E".
        /// </summary>
        public string Local_Exterior { get; set; }
        public string Codigo_Moneda { get; set; }
        public string flag_sin_interface { get; set; }
        public string area_trabajo { get; set; }
        public string Codigo_ForPag { get; set; }
        public string Direccion_Entrega { get; set; }
        public string Incluye_Impuesto { get; set; }
        public string Solicitante { get; set; }
        public decimal Tipo_Cambio { get; set; }
        public decimal Porc_Impuesto { get; set; }
        public decimal importe_percepcion { get; set; }
        public string titulo_uso { get; set; }
        public string referencia { get; set; }
        public decimal Importe_descuento_global { get; set; }
        public string Flag_PreDistribuida { get; set; }
        public string Flag_comparativo { get; set; }
        public decimal Porcentaje { get; set; }
        public int IdTipo_Costeo_Importacion { get; set; }
        public int IdTipo_Embarque { get; set; }
        public decimal Importe_SubTotal { get; set; }
        public decimal Importe_Inafecto { get; set; }
        public decimal Importe_Descuento { get; set; }
        public decimal Importe_Impuesto { get; set; }
        public decimal Importe_Total { get; set; }
        /// <summary>
        /// Must not be null for Nuevo, which iterates it; an empty list saves the header and, for
        /// foreign orders, the criteria only.
        /// </summary>
        public List<DetalleBE> Detalles { get; set; }
        /// <summary>
        /// May be null; Nuevo reads it only when Local_Exterior is "E".
        /// </summary>
        public List<CriteriosExterior_BE> criterios { get; set; }

        public class DetalleBE
        {
            public string Codigo_Producto { get; set; }
            public string Descripcion_Articulo { get; set; }
            public string Marca { get; set; }
            public string Flag_Inafecto { get; set; }
            public string Flag_acuerdo { get; set; }
            public decimal Cantidad { get; set; }
            public decimal Precio_Unitario { get; set; }
            public decimal Porc_Descuento { get; set; }
            public decimal Precio_Total { get; set; }
            public string Codigo_UniMed { get; set; }
            public string Obs { get; set; }
            public int idalmacen { get; set; }
            public string Flag_complementario { get; set; }
            public decimal Cantidad_Atendida { get; set; }
            public DateTime fecha_entrega { get; set; }
            /// <summary>
            /// Must not be null for Nuevo, though it may be empty. Rows are stored under the order
            /// with their own product code and warehouse, not linked to this line.
            /// </summary>
            public List<DetalleDistribucionBE> Distribuciones { get; set; }

            public class DetalleDistribucionBE
            {
                public string Codigo_producto { get; set; }
                public int IdAlmacen { get; set; }
                public string Centro_Costo { get; set; }
                public decimal Cantidad_Solicitada { get; set; }
                public int Porcentaje { get; set; }
                public decimal Importe { get; set; }
            }
        }

        public class CriteriosExterior_BE
        {
            /// <summary>
            /// Nuevo stores the new order's id instead of this value.
            /// </summary>
            public int idorden { get; set; }
            public int idcriterio { get; set; }
            public string observacion { get; set; }
            public string flag_impresion { get; set; }
        }
    }
}
