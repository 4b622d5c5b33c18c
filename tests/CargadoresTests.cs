using System;
using System.Data;
using System.Text;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using Xunit;

namespace RabbitMQ.Tests
{
    public class CargadoresTests
    {
        /// <summary>
        /// Random is not thread-safe, hence the lock; ids fall in [1000, 100000000) to keep rows
        /// from different runs apart.
        /// </summary>
        static readonly Random azar = new Random();
        static int Id() { lock (azar) return azar.Next(1000, 100000000); }
        /// <summary>
        /// Throws when the query returns no rows, which makes a missing insert fail the test.
        /// </summary>
        static DataRow Fila(string sql, params object[] valores) { return Ayuda.Filas(sql, valores).Rows[0]; }
        /// <summary>
        /// Computed amounts are compared at two decimals, e.g. 16.9491 becomes 16.95.
        /// </summary>
        static decimal Dec(object valor) { return Math.Round(Convert.ToDecimal(valor), 2); }

        [Fact]
        public void Pedidos_graba_cabecera_y_lineas()
        {
            string orden = Guid.NewGuid().ToString("N");
            Assert.True(new CargarDataTorbeRioMQ().CargarDataPedidos("{\"IDORDER\":\"" + orden + "\",\"IDALMACEN\":3,\"IDPERSONA\":8,\"NOM_CONTACTO\":\"Luis&nbsp;Paz\",\"IMPORTE_TOTAL\":30.5,\"Detalles\":[{\"CODIGO_PRODUCTO\":\"A1\",\"CANTIDAD\":1,\"PRECIO_PUBLICO\":10.5},{\"CODIGO_PRODUCTO\":\"B2\",\"CANTIDAD\":2,\"PRECIO_PUBLICO\":10}]}"));
            DataRow p = Fila("SELECT * FROM PEDIDOS WHERE IDORDER = @p0", orden);
            // Boxed values compare by type as well, so these columns must come back as int and the
            // name with &nbsp; turned into a space.
            Assert.Equal(new object[] { 3, 8, "Luis Paz", 30.5m }, new[] { p["IDALMACEN"], p["IDPERSONA"], p["NOM_CONTACTO"], Dec(p["IMPORTE_TOTAL"]) });
            DataTable d = Ayuda.Filas("SELECT * FROM PEDIDOS_DETALLE WHERE IDPEDIDO = @p0 ORDER BY CODIGO_PRODUCTO", p["IDPEDIDO"]);
            // 30.5 is 1 × 10.5 plus 2 × 10.
            Assert.Equal(new object[] { "A1", 10.5m, "B2", 2m }, new object[] { d.Rows[0]["CODIGO_PRODUCTO"], Dec(d.Rows[0]["PRECIO_PUBLICO"]), d.Rows[1]["CODIGO_PRODUCTO"], Dec(d.Rows[1]["CANTIDAD"]) });
        }

        static string PedidoEC(string documento, string whitelabel, string extra)
        {
            return "{\"IDORDER\":\"" + Guid.NewGuid().ToString("N") + "\",\"whitelabel\":\"" + whitelabel + "\",\"numero_identidad\":\"" + documento + "\",\"Numero_Identidad\":\"" + documento +
                   "\",\"persona\":\"Mar\\u00d1a Quispe\",\"movil\":\"988777666\",\"email1\":\"mq@correo.pe\",\"Direccion_entrega\":\"Av. Larco 100\",\"departamento\":\"LIMA\",\"ciudad\":\"LIMA\"," + extra + "}";
        }

        /// <summary>
        /// Highest IDPEDIDO, so after a second load it returns the newer order.
        /// </summary>
        static DataRow UltimoPedido(string documento)
        {
            return Fila("SELECT * FROM PEDIDOS WHERE DNI_CONTACTO = @p0 ORDER BY IDPEDIDO DESC", documento);
        }

        /// <summary>
        /// Runs once before the first test here. UBIGEO is emptied down to MIRAFLORES, so any other
        /// district takes the Lima fallback; tasa_igv is set to 18 for the current year and month.
        /// </summary>
        static CargadoresTests()
        {
            Ayuda.Filas("DELETE FROM PARAMETRO WHERE variable = 'tasa_igv'; INSERT INTO PARAMETRO VALUES(@p0, @p1, 'tasa_igv', 18); DELETE FROM SUCURSAL WHERE idsucursal = 307; INSERT INTO SUCURSAL VALUES(307, 27, 3)", DateTime.Now.Year, DateTime.Now.Month);
            Ayuda.Filas("DELETE FROM UBIGEO; INSERT INTO UBIGEO VALUES('PERU', 'LIMA', 'LIMA', 'MIRAFLORES', '150122')");
        }

        [Fact]
        public void PedidosEC_crea_el_cliente_y_calcula_el_impuesto_sobre_el_total()
        {
            string documento = Id().ToString();
            Assert.True(new CargarDataTorbeRioMQ().CargarDataPedidosEC(PedidoEC(documento, "jallatix", "\"distrito\":\"MIRAFLORES\",\"CODIGO_DOCUMENTO_GENERAR\":\"068\",\"FLAG_PRECIO_IMPONIBLE\":\"N\",\"Detalles\":[{\"CODIGO_PRODUCTO\":\"P1\",\"CANTIDAD\":2,\"PRECIO_PUBLICO\":64,\"DESCUENTO\":10}]")));

            DataRow c = Fila("SELECT * FROM PERSONA WHERE numero_identidad = @p0", documento);
            Assert.Equal(new object[] { "02", "MarÑa Quispe", "150122", 1 }, new[] { c["tipo_identidad"], c["persona"], c["ubigeo"], c["idempresa"] });
            DataRow canal = Fila("SELECT * FROM PERSONA_CANAL_VENTA WHERE idpersona = @p0", c["idpersona"]);
            Assert.Equal(new object[] { 1, 27, 3 }, new[] { canal["idcanal"], canal["idlista"], canal["idprecio"] });
            Assert.Equal("988777666", Fila("SELECT * FROM PERSONA_CONTACTO WHERE idpersona = @p0", c["idpersona"])["celular"]);

            DataRow p = UltimoPedido(documento);
            Assert.Equal(new object[] { 116, 307, 7, 39, c["idpersona"], "988777666", "mq@correo.pe", 18m }, new[] { p["IDALMACEN"], p["IDSUCURSAL"], p["IDPEDIDO_TIPO"], p["IDVENDEDOR"], p["IDPERSONA"], p["NRO_TELEFONO"], p["EMAIL_CONTACTO"], Dec(p["PORCENTAJE_IMPUESTO"]) });
            DataRow d = Fila("SELECT * FROM PEDIDOS_DETALLE WHERE IDPEDIDO = @p0", p["IDPEDIDO"]);
            // Prices include tax when FLAG_PRECIO_IMPONIBLE is N: 2 × 64 less the discount of 10
            // is 118, and 118 / 1.18 gives 100 net plus 18 tax.
            Assert.Equal(new[] { 118m, 100m, 18m }, new[] { Dec(d["IMPORTE_TOTAL"]), Dec(d["IMPORTE_NETO"]), Dec(d["IMPORTE_IMPUESTO"]) });
        }

        [Fact]
        public void PedidosEC_cliente_existente_neto_imponible_vales_y_tarjeta_regalo()
        {
            string documento = Id().ToString(), whitelabel = "wl" + documento;
            // This whitelabel maps to almacen 50 and sucursal 307, checked below.
            Ayuda.Filas("INSERT INTO VTEX_ALMACENES_WHITELABELS VALUES(@p0, 50, 307)", whitelabel);
            CargarDataTorbeRioMQ carga = new CargarDataTorbeRioMQ();

            // cliente nuevo sin ubigeo conocido: Lima; tarjeta de regalo sin impuesto
            carga.CargarDataPedidosEC(PedidoEC(documento, whitelabel, "\"distrito\":\"NINGUNO\",\"flag_tarjeta_regalo\":\"S\",\"Detalles\":[{\"CANTIDAD\":2,\"PRECIO_PUBLICO\":50}]"));
            DataRow c = Fila("SELECT * FROM PERSONA WHERE numero_identidad = @p0", documento);
            Assert.Equal(new object[] { "01", "150101", "No se encontro el Ubigeo y se le coloco el ubigeo de Lima" }, new[] { c["tipo_identidad"], c["ubigeo"], c["observacion"] });
            DataRow p = UltimoPedido(documento);
            Assert.Equal(new object[] { 50, 307, 0 }, new[] { p["IDALMACEN"], p["IDSUCURSAL"], p["IDVENDEDOR"] });
            DataRow d = Fila("SELECT * FROM PEDIDOS_DETALLE WHERE IDPEDIDO = @p0", p["IDPEDIDO"]);
            // A gift card line carries no tax, so total and net are both 2 × 50.
            Assert.Equal(new[] { 100m, 100m, 0m, 0m }, new[] { Dec(d["IMPORTE_TOTAL"]), Dec(d["IMPORTE_NETO"]), Dec(d["IMPORTE_IMPUESTO"]), Dec(d["PORCENTAJE_IMPUESTO"]) });

            // el mismo cliente se encuentra y se actualiza su direccion; impuesto sobre el neto y vales
            carga.CargarDataPedidosEC(PedidoEC(documento, whitelabel, "\"distrito\":\"NINGUNO\",\"Direccion_entrega\":\"Jr. Nuevo 5\",\"FLAG_PRECIO_IMPONIBLE\":\"S\",\"VALES_APLICADOS\":\"[{\\\"importe_aplicado\\\":\\\"20\\\"}]\",\"Detalles\":[{\"CANTIDAD\":2,\"PRECIO_PUBLICO\":50}]"));
            // The second load must find the existing person by document, not insert another.
            Assert.Equal(1, Ayuda.Filas("SELECT * FROM PERSONA WHERE numero_identidad = @p0", documento).Rows.Count);
            Assert.Equal("Jr. Nuevo 5", Fila("SELECT * FROM PERSONA WHERE numero_identidad = @p0", documento)["direccion_entrega"]);
            p = UltimoPedido(documento);
            Assert.Equal(c["idpersona"], p["IDPERSONA"]);
            // The line total is 118 (below); the vale of 20 leaves 98. 20 / 118 is 16.95%, and 98
            // / 1.18 gives 83.05 net and 14.95 tax.
            Assert.Equal(new[] { 98m, 20m, 16.95m, 83.05m, 14.95m }, new[] { Dec(p["IMPORTE_TOTAL"]), Dec(p["IMPORTE_DESCUENTO"]), Dec(p["PORC_DESCUENTO"]), Dec(p["IMPORTE_NETO"]), Dec(p["IMPORTE_IMPUESTO"]) });
            d = Fila("SELECT * FROM PEDIDOS_DETALLE WHERE IDPEDIDO = @p0", p["IDPEDIDO"]);
            // With FLAG_PRECIO_IMPONIBLE S the price is net: 2 × 50 = 100, plus 18% gives 118.
            Assert.Equal(new[] { 118m, 100m, 18m }, new[] { Dec(d["IMPORTE_TOTAL"]), Dec(d["IMPORTE_NETO"]), Dec(d["IMPORTE_IMPUESTO"]) });
        }

        [Fact]
        public void Guias_graba_los_dos_kardex_cinco_horas_antes()
        {
            string producto = Guid.NewGuid().ToString("N");
            Assert.True(new CargarDataTorbeRioMQ().CargarDataGuias(
                "{\"IdAlmacen\":4,\"IdMovimiento\":11,\"Fecha\":\"2026-03-10T15:00:00\",\"Fecha_traslado\":\"2026-03-11T08:30:00\",\"Detalles\":[{\"Codigo_Producto\":\"" + producto + "\",\"Cantidad\":6}]}",
                "{\"IdAlmacen\":9,\"IdMovimiento\":12,\"Fecha\":\"2026-03-10T15:00:00\",\"Fecha_traslado\":\"2026-03-11T04:00:00\",\"Detalles\":[{\"Codigo_Producto\":\"" + producto + "\",\"Cantidad\":6}]}"));
            // Ordered by idkardex so the origin movement comes first.
            DataTable k = Ayuda.Filas("SELECT k.* FROM KARDEX k INNER JOIN KARDEX_DETALLE d ON d.idkardex = k.idkardex WHERE d.codigo_producto = @p0 ORDER BY k.idkardex", producto);
            Assert.Equal(2, k.Rows.Count);
            // Both times are moved back five hours: 15:00 becomes 10:00 and 08:30 becomes 03:30.
            // The origin must point to the second kardex through idkardex_destino.
            Assert.Equal(new object[] { 4, new DateTime(2026, 3, 10, 10, 0, 0), new DateTime(2026, 3, 11, 3, 30, 0), k.Rows[1]["idkardex"] }, new[] { k.Rows[0]["idalmacen"], k.Rows[0]["fecha"], k.Rows[0]["fecha_traslado"], k.Rows[0]["idkardex_destino"] });
            // 04:00 less five hours falls on the previous day at 23:00.
            Assert.Equal(new object[] { 9, new DateTime(2026, 3, 10, 23, 0, 0) }, new[] { k.Rows[1]["idalmacen"], k.Rows[1]["fecha_traslado"] });
        }

        // transito hacia el almacen destino y recepcion pendiente con dos lineas; devuelve {recepcion, transito}
        static int[] Despacho(int destino, string p1, string p2)
        {
            // Both rows start in estado '05'. SCOPE_IDENTITY returns a decimal, hence
            // Convert.ToInt32.
            const string kardex = "INSERT INTO KARDEX(idempresa,idalmacen,idmovimiento,fecha,fecha_traslado,idkardex_origen,idalmacen_destino,idkardex_destino,codigo_estado) VALUES(1, @p0, @p1, GETDATE(), GETDATE(), @p2, @p3, @p4, '05'); SELECT SCOPE_IDENTITY() AS id";
            // The 777 on the transit row has to come back as idkardex_origen of the reverse part.
            int transito = Convert.ToInt32(Fila(kardex, 10, 15, 0, destino, 777)["id"]);
            int recepcion = Convert.ToInt32(Fila(kardex, destino, 16, transito, 0, 0)["id"]);
            // Only the reception row gets lines: p1 with 3 units and p2 with 1.
            Ayuda.Filas("INSERT INTO KARDEX_DETALLE VALUES(@p0, @p1, 3); INSERT INTO KARDEX_DETALLE VALUES(@p0, @p2, 1); INSERT INTO PRODUCTO(codigo_producto, descripcion) VALUES(@p1, 'POLO'); INSERT INTO PRODUCTO(codigo_producto, descripcion) VALUES(@p2, 'JEAN')", recepcion, p1, p2);
            Ayuda.Filas("INSERT INTO ALMACEN VALUES(@p0, 'S')", destino);
            return new[] { recepcion, transito };
        }

        [Fact]
        public void RecepcionDespacho_graba_parte_inverso_estados_y_envia_la_cola()
        {
            int destino = Id();
            string p1 = "R" + Guid.NewGuid().ToString("N"), p2 = "S" + Guid.NewGuid().ToString("N");
            int[] ids = Despacho(destino, p1, p2);
            // Permission of type 5 for the destination; the message is expected on the queue name
            // with _dev appended.
            Ayuda.Filas("INSERT INTO ALMACENES_PERMISOS_QUEUE VALUES(1, @p0, 5, 'recepcion_tda')", destino);
            // Emptied so BasicGet below reads this test's message.
            Ayuda.Vaciar("recepcion_tda_dev");

            Assert.True(new CargarDataTorbeRioMQ().RecepcionDespachoTDA("{\"IdKardex\":" + ids[0] + "}"));

            DataTable k = Ayuda.Filas("SELECT * FROM KARDEX WHERE idalmacen = @p0 AND idkardex > @p1 ORDER BY idkardex", destino, ids[0]);
            // The new movement 16 points to the reverse part (17) through idkardex_destino.
            Assert.Equal(new object[] { 16, 17, 777, k.Rows[1]["idkardex"] }, new[] { k.Rows[0]["idmovimiento"], k.Rows[1]["idmovimiento"], k.Rows[1]["idkardex_origen"], k.Rows[0]["idkardex_destino"] });
            Assert.Equal(2, Ayuda.Filas("SELECT * FROM KARDEX_DETALLE WHERE idkardex = @p0", k.Rows[1]["idkardex"]).Rows.Count);
            Assert.Equal(2, Ayuda.Filas("SELECT * FROM KARDEX WHERE idkardex IN (@p0, @p1) AND codigo_estado = '10'", ids[0], ids[1]).Rows.Count);
            // The glosa must match character for character.
            Assert.Equal(2, Ayuda.Filas("SELECT * FROM KARDEX_ESTADOS WHERE idkardex IN (@p0, @p1) AND glosa = 'CAMBIO AL ESTADO ATENTIDO'", ids[0], ids[1]).Rows.Count);

            using (IConnection cn = Consumer.Fabrica().CreateConnection())
            using (IModel m = cn.CreateModel())
            {
                // BasicGet returns null on an empty queue, so a missing message fails here;
                // auto-ack removes it.
                JArray lineas = JArray.Parse(Encoding.UTF8.GetString(m.BasicGet("recepcion_tda_dev", true).Body));
                // Tipo is sent as the string "5" while IdAlmacen is a number.
                Assert.Equal(new object[] { p1, "POLO", 3, destino, "5" }, new object[] { (string)lineas[0]["Codigo_Producto"], (string)lineas[0]["Descripcion"], (int)lineas[0]["Cantidad"], (int)lineas[0]["IdAlmacen"], (string)lineas[0]["Tipo"] });
                Assert.Equal(p2, (string)lineas[1]["Codigo_Producto"]);
                Assert.Equal(1, Ayuda.Filas("SELECT * FROM QUEUE_MQ WHERE [queue] = 'recepcion_tda_dev' AND txt LIKE @p0", "%" + p1 + "%").Rows.Count);
            }
        }

        [Fact]
        public void RecepcionDespacho_sin_permiso_no_envia_cola()
        {
            int destino = Id();
            string p1 = "R" + Guid.NewGuid().ToString("N");
            // The second code contains the first, so the LIKE below covers both lines.
            int[] ids = Despacho(destino, p1, p1 + "2");
            Assert.True(new CargarDataTorbeRioMQ().RecepcionDespachoTDA("{\"IdKardex\":" + ids[0] + "}"));
            Assert.Equal(2, Ayuda.Filas("SELECT * FROM KARDEX WHERE idalmacen = @p0 AND idkardex > @p1", destino, ids[0]).Rows.Count);
            Assert.Equal(0, Ayuda.Filas("SELECT * FROM QUEUE_MQ WHERE txt LIKE @p0", "%" + p1 + "%").Rows.Count);
        }

        [Fact]
        public void PlanBA_crea_productos_por_talla_y_una_orden_por_proveedor_almacen_y_fecha()
        {
            int plan = Id(), local = Id(), exterior = Id();
            string padre = "CP" + plan;
            // Codes are codigo_padre + color_abreviado + the size abbreviation: padre1 with S-M
            // gives padre1NES and padre1NEM, ESTANDAR gives ES.
            Ayuda.Filas("DELETE FROM CARACTERISTICA_ITEM; INSERT INTO CARACTERISTICA_ITEM VALUES(18, 1, 'SMALL', 'S'); INSERT INTO CARACTERISTICA_ITEM VALUES(18, 2, 'MEDIUM', 'M'); INSERT INTO CARACTERISTICA_ITEM VALUES(18, 3, 'ESTANDAR', 'ES')");
            Ayuda.Filas("DELETE FROM PARAMETROS_COMPRAS; INSERT INTO PARAMETROS_COMPRAS VALUES(30, 60, 2, 4); DELETE FROM CRITERIOS_EXTERIOR; INSERT INTO CRITERIOS_EXTERIOR VALUES(1, 'Embalaje', 'S'); INSERT INTO CRITERIOS_EXTERIOR VALUES(2, 'Rotulado', 'N'); INSERT INTO TIPO_CAMBIO VALUES('02', '2020-01-01', 3.75)");
            Ayuda.Filas("INSERT INTO PERSONA(idpersona, idempresa, persona, codigo_forpag, direccion_entrega) VALUES(@p0, 1, 'Textil SAC', 'F30', 'Av. Argentina 1'); INSERT INTO PERSONA(idpersona, idempresa, persona, codigo_forpag, direccion_entrega) VALUES(@p1, 1, 'Import Co', '', 'Shanghai')", local, exterior);
            // The OTRA row must survive the load. The distribution row for padre1NES carries
            // centro_costo CC01 onto the order.
            Ayuda.Filas("INSERT INTO FACTOR_IMPORTACION_PROVEEDOR VALUES(@p0, 'S', 1.25, 0, 0, 0); INSERT INTO FACTOR_IMPORTACION_PROVEEDOR VALUES(@p2, 'N', 0, 60, 1.4, 1.1); INSERT INTO PRODUCTO_MASIVO(codigo_producto, idempresa) VALUES(@p3, 2); INSERT INTO COMPRA_ORDEN_DISTRIBUCION VALUES(0, @p1, 1, 'CC01', 0, 100, 50)", exterior, padre + "1NES", local, "OTRA" + plan);
            const string linea = "INSERT INTO PLAN_BA(idplan, idplan_ba, titulo, codigo_solicitante, idproveedor, idalmacen, fecha_compra_oc, origen, codigo_padre, nombre_estilo, tallas, marca, color, color_abreviado, idcolor, pvp, costo_unit_me_ajus, unds1, unds2, unds_totales, idsubcategoria, idMaterial, porcentaje_dscto) VALUES(@p0, @p1, 'Plan ', 'S01', @p2, @p3, '2026-12-20', @p4, @p5, 'Polo', @p6, 'MARCA', 'NEGRO', 'NE', 5, 49.9, 10, 2, 3, @p7, 0, 0, @p8)";
            Ayuda.Filas(linea, plan, 1, local, 1, "LOCAL", padre + "1", "S-M", 5, 10);
            Ayuda.Filas(linea, plan, 2, local, 1, "LOCAL", padre + "2", "ESTANDAR", 2, DBNull.Value);
            Ayuda.Filas(linea, plan, 3, exterior, 2, "IMPORTADO", padre + "3", "M", 2, DBNull.Value);

            Assert.True(new CargarDataTorbeRioMQ().CargarDataPlanBA("[{\"idplan\":" + plan + ",\"idplan_ba\":1},{\"idplan\":" + plan + ",\"idplan_ba\":2},{\"idplan\":" + plan + ",\"idplan_ba\":3}]"));

            DataTable productos = Ayuda.Filas("SELECT * FROM PRODUCTO WHERE codigo_padre LIKE @p0 ORDER BY codigo_producto", padre + "%");
            Assert.Equal(new object[] { padre + "1NEM", padre + "1NES", padre + "2NEES", padre + "3NEM" }, new[] { productos.Rows[0]["codigo_producto"], productos.Rows[1]["codigo_producto"], productos.Rows[2]["codigo_producto"], productos.Rows[3]["codigo_producto"] });
            Assert.Equal(2, productos.Rows[0]["idtalla"]);

            DataTable planes = Ayuda.Filas("SELECT * FROM PLAN_BA WHERE idplan = @p0 ORDER BY idplan_ba", plan);
            Assert.Equal(planes.Rows[0]["idorden"], planes.Rows[1]["idorden"]);
            Assert.NotEqual(planes.Rows[0]["idorden"], planes.Rows[2]["idorden"]);
            DataRow ol = Fila("SELECT * FROM COMPRA_ORDEN WHERE idorden = @p0", planes.Rows[0]["idorden"]);
            DataRow oe = Fila("SELECT * FROM COMPRA_ORDEN WHERE idorden = @p0", planes.Rows[2]["idorden"]);
            // Due dates are fecha_compra_oc plus 30 days for local and 60 for exterior, the first
            // two PARAMETROS_COMPRAS values.
            Assert.Equal(new object[] { local, "L", "01", "F30", new DateTime(2027, 1, 19), 1.4m }, new[] { ol["idpersona"], ol["local_exterior"], ol["codigo_moneda"], ol["codigo_forpag"], ol["fecha_vencimiento"], Dec(ol["porcentaje"]) });
            Assert.Equal(new[] { 70m, 5m, 12.6m, 70m }, new[] { Dec(ol["importe_subtotal"]), Dec(ol["importe_descuento"]), Dec(ol["importe_impuesto"]), Dec(ol["importe_total"]) });
            Assert.Equal("", oe["codigo_forpag"]);
            Assert.Equal(1, Ayuda.Filas("SELECT * FROM PRODUCTO_MASIVO WHERE codigo_producto = @p0", "OTRA" + plan).Rows.Count);
            // The exchange rate comes from TIPO_CAMBIO for currency '02'.
            Assert.Equal(new object[] { exterior, "E", "02", 3.75m, new DateTime(2027, 2, 18), 1.25m }, new[] { oe["idpersona"], oe["local_exterior"], oe["codigo_moneda"], Dec(oe["tipo_cambio"]), oe["fecha_vencimiento"], Dec(oe["porcentaje"]) });

            DataTable dl = Ayuda.Filas("SELECT * FROM COMPRA_ORDEN_DETALLE WHERE idorden = @p0 ORDER BY codigo_producto", ol["idorden"]);
            // Quantities follow unds1 and unds2 per size (S 2, M 3); ESTANDAR takes unds_totales.
            Assert.Equal(new object[] { padre + "1NEM", 3m, padre + "1NES", 2m, padre + "2NEES", 2m }, new object[] { dl.Rows[0]["codigo_producto"], Dec(dl.Rows[0]["cantidad"]), dl.Rows[1]["codigo_producto"], Dec(dl.Rows[1]["cantidad"]), dl.Rows[2]["codigo_producto"], Dec(dl.Rows[2]["cantidad"]) });
            // precio_total is quantity × the unit cost of 10.
            Assert.Equal(new[] { 30m, 20m, 20m }, new[] { Dec(dl.Rows[0]["precio_total"]), Dec(dl.Rows[1]["precio_total"]), Dec(dl.Rows[2]["precio_total"]) });
            Assert.Equal("CC01", Fila("SELECT * FROM COMPRA_ORDEN_DISTRIBUCION WHERE idorden = @p0", ol["idorden"])["centro_costo"]);
            Assert.Equal(0, Ayuda.Filas("SELECT * FROM COMPRA_ORDEN_CRITERIOS WHERE idorden = @p0", ol["idorden"]).Rows.Count);
            // Both CRITERIOS_EXTERIOR rows are copied onto the exterior order whatever their flag;
            // the local order gets none.
            Assert.Equal(2, Ayuda.Filas("SELECT * FROM COMPRA_ORDEN_CRITERIOS WHERE idorden = @p0", oe["idorden"]).Rows.Count);
        }
    }
}
