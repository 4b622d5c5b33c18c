using System;
using System.Data;
using System.Threading;
using Xunit;

namespace RabbitMQ.Tests
{
    public class DescargadoresTests
    {
        /// <summary>
        /// Builds the 16 message fields, each in double quotes, "v1" to "v16", except field 1,
        /// which holds the run's unique id. Fields the tests set later replace these whole and
        /// carry no quotes.
        /// </summary>
        static string[] Dieciseis(string unico)
        {
            string[] v = new string[16];
            for (int i = 0; i < 16; i++) v[i] = "\"v" + (i + 1) + "\"";
            v[0] = "\"" + unico + "\"";
            return v;
        }

        /// <summary>
        /// Shared by the guias and parte de entrada downloaders. Fields 13, 14 and 15 carry group,
        /// ecommerce id and order id. A repeated message is still stored, but with estado 26, tipo
        /// 2 and the IDHASH of its first copy. After salir nothing more is consumed.
        /// </summary>
        private void GuiasOPartes(string cola, Func<string, string, string, bool> downQueue, Func<string, bool> salir)
        {
            Ayuda.Vaciar(cola);
            string unico = Guid.NewGuid().ToString("N");
            string[] v = Dieciseis(unico);
            v[12] = "G" + unico; v[13] = "E" + unico; v[14] = "O" + unico;
            string mensaje = Ayuda.Campos(v);
            v[14] = "P" + unico;
            // Differs from mensaje only in field 15, so it is a new message, not a repeat.
            string otro = Ayuda.Campos(v);

            downQueue(cola, Ayuda.Conexion, "PC-PRUEBA");
            Ayuda.Publicar(cola, mensaje);
            Ayuda.Publicar(cola, otro);
            Ayuda.Publicar(cola, mensaje);
            // ORDER BY id keeps rows in publish order, which the index-based asserts rely on.
            DataTable dt = Ayuda.Esperar(3, "SELECT * FROM QUEUE_MQ WHERE [group] = @p0 ORDER BY id", "G" + unico);

            Assert.Equal(3, dt.Rows.Count);
            Assert.Equal(new[] { "09", "09", "26" }, new[] { dt.Rows[0]["estado"], dt.Rows[1]["estado"], dt.Rows[2]["estado"] });
            Assert.Equal(new[] { "3", "3", "2" }, new[] { dt.Rows[0]["tipo"], dt.Rows[1]["tipo"], dt.Rows[2]["tipo"] });
            Assert.Equal("E" + unico, dt.Rows[0]["IDECOMMERCE"]);
            Assert.Equal("O" + unico, dt.Rows[0]["IDORDER"]);
            Assert.Equal("P" + unico, dt.Rows[1]["IDORDER"]);
            Assert.Equal(cola, dt.Rows[0]["queue"]);
            Assert.Equal("PC-PRUEBA", dt.Rows[0]["MAQUINA"]);
            Assert.Equal(mensaje, dt.Rows[0]["txt"]);
            Assert.Equal(dt.Rows[0]["IDHASH"], dt.Rows[2]["IDHASH"]);

            Thread.Sleep(500); // el ack sigue a la grabacion
            salir(cola);
            // The trailing space keeps this text apart from mensaje. Sent after salir, it must
            // stay pending and add no row.
            Ayuda.Publicar(cola, mensaje + " ");
            // Gives a consumer that is still attached time to take the message, so a pass shows
            // salir stopped it.
            Thread.Sleep(1500);
            Assert.Equal(1u, Ayuda.Pendientes(cola));
            Assert.Equal(3, Ayuda.Filas("SELECT * FROM QUEUE_MQ WHERE [group] = @p0", "G" + unico).Rows.Count);
            Ayuda.Vaciar(cola);
        }

        [Fact]
        public void Guias_graba_cada_mensaje_y_marca_el_repetido()
        {
            DescargarColaMQGuias d = new DescargarColaMQGuias();
            // The lambda fixes the fourth argument to false so the four-argument downQueue fits
            // the shared delegate.
            GuiasOPartes("guias_slx", (c, cn, m) => d.downQueue(c, cn, m, false), d.salir);
        }

        [Fact]
        public void PartesEntrada_graba_cada_mensaje_y_marca_el_repetido()
        {
            DescargarColaMQParteEntrada d = new DescargarColaMQParteEntrada();
            GuiasOPartes("parte_entrada_slx_dev", (c, cn, m) => d.downQueue(c, cn, m, false), d.salir);
        }

        /// <summary>
        /// Fields 1, 2 and 12 map to IDECOMMERCE, IDORDER and idpersona. Field 16 is the seller: 0
        /// gives estado 26, tipo 5 and a fechaproceso; any other value gives 09, tipo 3 and no
        /// fechaproceso.
        /// </summary>
        [Fact]
        public void Pedidos_toma_ecommerce_orden_persona_y_estado_del_campo_16()
        {
            string cola = "pedidos_down";
            Ayuda.Vaciar(cola);
            string unico = Guid.NewGuid().ToString("N");
            string[] v = Dieciseis(unico);
            v[0] = "E" + unico; v[1] = "O" + unico; v[11] = "77"; v[15] = "0";
            string sinVendedor = Ayuda.Campos(v);
            v[1] = "Q" + unico; v[15] = "5";
            string conVendedor = Ayuda.Campos(v);

            DescargarColaMQPedidos d = new DescargarColaMQPedidos();
            d.downQueue(cola, Ayuda.Conexion, "PC-PRUEBA", false);
            Assert.True(d.EstadoConexion());
            Ayuda.Publicar(cola, sinVendedor);
            Ayuda.Publicar(cola, conVendedor);
            DataTable dt = Ayuda.Esperar(2, "SELECT * FROM QUEUE_MQ WHERE IDECOMMERCE = @p0 ORDER BY id", "E" + unico);

            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("O" + unico, dt.Rows[0]["IDORDER"]);
            Assert.Equal("77", dt.Rows[0]["idpersona"]);
            Assert.Equal("26", dt.Rows[0]["estado"]);
            Assert.Equal("5", dt.Rows[0]["tipo"]);
            Assert.NotEqual(DBNull.Value, dt.Rows[0]["fechaproceso"]);
            Assert.Equal("Q" + unico, dt.Rows[1]["IDORDER"]);
            Assert.Equal("09", dt.Rows[1]["estado"]);
            Assert.Equal("3", dt.Rows[1]["tipo"]);
            Assert.Equal(DBNull.Value, dt.Rows[1]["fechaproceso"]);

            d.salir(cola);
            Assert.False(d.EstadoConexion());
            Ayuda.SinBase(cola, sinVendedor, cn => d.downQueue(cola, cn, "PC-PRUEBA", false), () => d.salir(cola));
        }

        /// <summary>
        /// No IDORDER is stored, so rows are found by the unique id inside txt. Field 16 maps as
        /// for pedidos: 0 gives 26 and 5, 3 gives 09 and 3.
        /// </summary>
        [Fact]
        public void Leads_graba_sin_orden_y_estado_del_campo_16()
        {
            string cola = "facebook_leads_down_dev";
            Ayuda.Vaciar(cola);
            string unico = Guid.NewGuid().ToString("N");
            string[] v = Dieciseis(unico);
            v[15] = "0";
            string sinVendedor = Ayuda.Campos(v);
            v[15] = "3";
            string conVendedor = Ayuda.Campos(v);

            DescargarColaPeronaRs d = new DescargarColaPeronaRs();
            d.downQueue(cola, Ayuda.Conexion, "PC-PRUEBA", false);
            Ayuda.Publicar(cola, sinVendedor);
            Ayuda.Publicar(cola, conVendedor);
            DataTable dt = Ayuda.Esperar(2, "SELECT * FROM QUEUE_MQ WHERE txt LIKE @p0 ORDER BY id", "%" + unico + "%");
            // Stopped before the asserts so a failure does not leave the consumer attached.
            d.salir(cola);

            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(new object[] { "26", "5", DBNull.Value }, new[] { dt.Rows[0]["estado"], dt.Rows[0]["tipo"], dt.Rows[0]["IDORDER"] });
            Assert.Equal(new object[] { "09", "3", DBNull.Value }, new[] { dt.Rows[1]["estado"], dt.Rows[1]["tipo"], dt.Rows[1]["idpersona"] });
        }
    }
}
