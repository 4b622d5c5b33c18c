/*
 * Warehouse document header with its product lines and a list of state changes.
 * DescargarColaConcesionario builds these documents and Kardex_BL reads and saves them.
 * Idkardex_origen and Idkardex_destino link documents to each other. Kardex_BL.Nuevo sets the
 * first document's destination to the second document's new id.
 */
using System;
using System.Collections.Generic;

namespace SoluPos.BusinessEntities
{
    public class Kardex_BE
    {
        public int IdKardex { get; set; }
        public int idempresa { get; set; }
        public int IdAlmacen { get; set; }
        public int IdMovimiento { get; set; }
        public DateTime Fecha { get; set; }
        public DateTime Fecha_traslado { get; set; }
        public int Idkardex_origen { get; set; }
        public int Idalmacen_destino { get; set; }
        public int Idkardex_destino { get; set; }
        public int idkardex_origen_transito { get; set; }
        public int idkardex_origen_transito_idkardex_origen { get; set; }
        public string Codigo_Estado { get; set; }
        public string IDECOMMERCE { get; set; }
        public string IDORDER { get; set; }
        public int IdPersona { get; set; }
        public int Idvendedor { get; set; }
        public List<DetalleBE> Detalles { get; set; }
        /// <summary>
        /// Each entry names its own idkardex, and Kardex_BL applies the state to that document,
        /// which need not be this one.
        /// </summary>
        public List<DetalleIdKardexEstadosBE> kardexEstados { get; set; }

        public class DetalleBE
        {
            public string Codigo_Producto { get; set; }
            public decimal Cantidad { get; set; }
        }

        public class DetalleIdKardexEstadosBE
        {
            public int idkardex { get; set; }
            public string glosa { get; set; }
            public string codigo_estado { get; set; }
        }
    }
}
