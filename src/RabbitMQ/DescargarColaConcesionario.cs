/*
 * Builds Kardex_BE warehouse documents in memory from a DataTable of lines, without touching the
 * database. Grabar_Parte fills company 1, the given warehouse and movement, and the current time
 * for both dates. movimientoInverso reuses it and adds the source kardex id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SoluPos.BusinessEntities;

namespace RabbitMQ
{
    public class DescargarColaConcesionario
    {
        // parte de recepcion del almacen con las lineas de la tabla (codigo_producto, cantidad)
        public Kardex_BE Grabar_Parte(int idalmacen, int idmovimiento, DataTable detalle)
        {
            Kardex_BE BE = new Kardex_BE();
            BE.idempresa = 1;
            BE.IdAlmacen = idalmacen;
            BE.IdMovimiento = idmovimiento;
            BE.Fecha = DateTime.Now;
            BE.Fecha_traslado = DateTime.Now;
            BE.Detalles = Detalles(detalle);
            return BE;
        }

        // movimiento inverso en el almacen, con origen en el kardex dado y las mismas lineas
        public Kardex_BE movimientoInverso(int idalmacen, int idmovimiento, int idkardex, DataTable detalle)
        {
            Kardex_BE BE = Grabar_Parte(idalmacen, idmovimiento, detalle);
            BE.Idkardex_origen = idkardex;
            return BE;
        }

        /// <summary>
        /// A missing column throws ArgumentException, a NULL cantidad throws InvalidCastException,
        /// a NULL codigo_producto becomes "", and an empty table gives an empty list.
        /// </summary>
        private static List<Kardex_BE.DetalleBE> Detalles(DataTable detalle)
        {
            List<Kardex_BE.DetalleBE> lista = new List<Kardex_BE.DetalleBE>();
            foreach (DataRow fila in detalle.Rows)
            {
                Kardex_BE.DetalleBE item = new Kardex_BE.DetalleBE();
                item.Codigo_Producto = fila["codigo_producto"].ToString();
                item.Cantidad = Convert.ToDecimal(fila["cantidad"]);
                lista.Add(item);
            }
            return lista;
        }
    }
}
