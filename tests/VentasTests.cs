using System;
using System.Data;
using System.Text;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using Xunit;

namespace RabbitMQ.Tests
{
    public class VentasTests
    {
        /// <summary>
        /// Idvendedor 0 gives estado 26 and tipo 5, a nonzero seller gives 09 and 3. IdPersona is
        /// stored as text.
        /// </summary>
        [Fact]
        public void PedidosEC_lee_el_kardex_y_estado_segun_vendedor()
        {
            string cola = "pedidos_ec_down";
            Ayuda.Vaciar(cola);
            string unico = Guid.NewGuid().ToString("N");
            DescargarColaMQPedidosEC d = new DescargarColaMQPedidosEC();
            d.downQueue(cola, Ayuda.Conexion, "PC-PRUEBA", false);
            Assert.True(d.EstadoConexion());
            Ayuda.Publicar(cola, "{\"IDECOMMERCE\":\"E" + unico + "\",\"IDORDER\":\"1001\",\"IdPersona\":21,\"Idvendedor\":0}");
            Ayuda.Publicar(cola, "{\"IDECOMMERCE\":\"E" + unico + "\",\"IDORDER\":\"1002\",\"IdPersona\":22,\"Idvendedor\":7}");
            DataTable dt = Ayuda.Esperar(2, "SELECT * FROM QUEUE_MQ WHERE IDECOMMERCE = @p0 ORDER BY id", "E" + unico);
            // Stopped before the asserts so a failure does not leave the consumer attached.
            d.salir(cola);
            Ayuda.SinBase(cola, "{\"IDECOMMERCE\":\"E" + unico + "\",\"IDORDER\":\"1003\",\"IdPersona\":23,\"Idvendedor\":0}", cn => d.downQueue(cola, cn, "PC-PRUEBA", false), () => d.salir(cola));

            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(new object[] { "1001", "21", "26", "5" }, new[] { dt.Rows[0]["IDORDER"], dt.Rows[0]["idpersona"], dt.Rows[0]["estado"], dt.Rows[0]["tipo"] });
            Assert.Equal(new object[] { "1002", "22", "09", "3" }, new[] { dt.Rows[1]["IDORDER"], dt.Rows[1]["idpersona"], dt.Rows[1]["estado"], dt.Rows[1]["tipo"] });
        }

        [Fact]
        public void PedidosEC_avisa_por_whatsapp_si_no_puede_consumir()
        {
            // RabbitMQ reserves names starting with "amq.", so this downQueue fails. The error
            // text must also go out as a WhatsApp notice with the fixed prefix.
            Exception ex = Assert.ThrowsAny<Exception>(() => new DescargarColaMQPedidosEC().downQueue("amq.pedidos_ec", Ayuda.Conexion, "PC-PRUEBA", false));
            Assert.Contains("Torberio Online | Error : " + ex.Message, Ayuda.WhatsApp());
        }

        [Fact]
        public void ValidarServer_responde_los_flags_por_el_exchange_de_la_marca()
        {
            string marca = "marca_" + Guid.NewGuid().ToString("N");
            string cola = "valida_doc_vta_up_slx_dev", respuesta = "confirma_doc_vta_down_slx_dev";
            string unico = Guid.NewGuid().ToString("N");
            int numero = new Random().Next(1, 1000000);
            Ayuda.Vaciar(cola);
            // Order A gets a prior venta_asincrona row and a matching document header, so both its
            // flags come back S.
            Ayuda.Filas("INSERT INTO QUEUE_MQ([queue], IDORDER) VALUES('venta_asincrona_slx_dev', @p0)", "A" + unico);
            Ayuda.FilasEn(Ayuda.Base("torberio_faro"), "INSERT INTO CABECERA_DOCUMENTO VALUES(5, '01', 3, @p0)", numero);
            using (IConnection cn = Consumer.Fabrica().CreateConnection())
            using (IModel m = cn.CreateModel())
            {
                m.ExchangeDeclare(marca, "topic");
                // Durable reply queue, purged of earlier runs and bound with its own name as
                // routing key.
                m.QueueDeclare(respuesta, true, false, false, null);
                m.QueuePurge(respuesta);
                m.QueueBind(respuesta, marca, respuesta);

                DescargarColaValidarServer d = new DescargarColaValidarServer();
                d.downQueue(cola, marca, Ayuda.Conexion, "PC-PRUEBA", "_dev", false);
                Assert.True(d.EstadoConexion());
                using (ProducerTda p = new ProducerTda(cola, marca))
                {
                    p.SendMessage(Encoding.UTF8.GetBytes("{\"IDORDER\":\"A" + unico + "\",\"IDSUCURSAL\":5,\"CODIGO_DOCUMENTO\":\"01\",\"NUMERO_SERIE\":3,\"NUMERO_DOCUMENTO\":" + numero + ",\"COD_MARCA\":\"" + marca + "\"}"));
                    // numero is at most 999999, so numero + 1000000 is at least 1000001 and never
                    // matches the inserted header. Both flags for B are N.
                    p.SendMessage(Encoding.UTF8.GetBytes("{\"IDORDER\":\"B" + unico + "\",\"IDSUCURSAL\":5,\"CODIGO_DOCUMENTO\":\"01\",\"NUMERO_SERIE\":3,\"NUMERO_DOCUMENTO\":" + (numero + 1000000) + ",\"COD_MARCA\":\"" + marca + "\"}"));
                }
                // Four rows with estado 42, alternating between the request in cola and its reply
                // in respuesta, for A and then B.
                DataTable dt = Ayuda.Esperar(4, "SELECT * FROM QUEUE_MQ WHERE IDORDER IN (@p0, @p1) AND estado = '42' ORDER BY id", "A" + unico, "B" + unico);
                d.salir(cola, marca);
                Assert.False(d.EstadoConexion());

                Assert.Equal(new object[] { cola, respuesta, cola, respuesta }, new[] { dt.Rows[0]["queue"], dt.Rows[1]["queue"], dt.Rows[2]["queue"], dt.Rows[3]["queue"] });
                Assert.Equal("5", dt.Rows[0]["idpersona"]);
                JObject a = JObject.Parse((string)dt.Rows[1]["txt"]), b = JObject.Parse((string)dt.Rows[3]["txt"]);
                Assert.Equal(new[] { "S", "S", "N", "N" }, new[] { (string)a["FLAG_QUEUE"], (string)a["FLAG_VALIDA"], (string)b["FLAG_QUEUE"], (string)b["FLAG_VALIDA"] });

                // The replies were also published in the same order, with the stored text as body.
                BasicGetResult r1 = m.BasicGet(respuesta, true), r2 = m.BasicGet(respuesta, true);
                Assert.Equal(dt.Rows[1]["txt"], Encoding.UTF8.GetString(r1.Body));
                Assert.Equal(dt.Rows[3]["txt"], Encoding.UTF8.GetString(r2.Body));
                Ayuda.SinBase(cola, "{\"IDORDER\":\"C" + unico + "\",\"COD_MARCA\":\"" + marca + "\"}", c => d.downQueue(cola, marca, c, "PC-PRUEBA", "_dev", false), () => d.salir(cola, marca));
            }
        }

        /// <summary>
        /// IDORDER joins document code, series and number: "03", 12 and 345 give "0312345".
        /// Identidad goes to destination and idSucursal to IDMESSAGE.
        /// </summary>
        static string Venta(string unico, int documento)
        {
            return "{\"Codigo_Documento\":\"03\",\"Numero_Serie\":12,\"Numero_Documento\":" + documento + ",\"Idpersona\":9,\"Maquina_creacion\":\"CAJA1\",\"idSucursal\":4,\"Identidad\":\"" + unico + "\"}";
        }

        static void RevisarVentas(string unico)
        {
            DataTable dt = Ayuda.Esperar(2, "SELECT * FROM QUEUE_MQ WHERE destination = @p0 ORDER BY id", unico);
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(new object[] { "0312345", "9", "CAJA1", "4", "09", "3" }, new[] { dt.Rows[0]["IDORDER"], dt.Rows[0]["idpersona"], dt.Rows[0]["MAQUINA"], dt.Rows[0]["IDMESSAGE"], dt.Rows[0]["estado"], dt.Rows[0]["tipo"] });
            Assert.Equal("0312346", dt.Rows[1]["IDORDER"]);
        }

        [Fact]
        public void Ventas_graba_la_venta_asincrona()
        {
            string cola = "venta_asincrona_slx", unico = Guid.NewGuid().ToString("N");
            Ayuda.Vaciar(cola);
            DescargarColaVentas d = new DescargarColaVentas();
            d.downQueue(cola, Ayuda.Conexion, "PC-PRUEBA", false);
            Ayuda.Publicar(cola, Venta(unico, 345));
            Ayuda.Publicar(cola, Venta(unico, 346));
            RevisarVentas(unico);
            d.salir(cola);
            Ayuda.SinBase(cola, Venta(unico, 347), cn => d.downQueue(cola, cn, "PC-PRUEBA", false), () => d.salir(cola));
        }

        [Fact]
        public void VentasExchange_graba_lo_del_exchange_y_avisa_si_no_puede_consumir()
        {
            string cola = "venta_asincrona_slx_dev", unico = Guid.NewGuid().ToString("N");
            string marca = "marca_" + unico;
            Ayuda.Vaciar(cola);
            DescargarColaVentasExchange d = new DescargarColaVentasExchange();
            d.downQueue(cola, Ayuda.Conexion, "PC-PRUEBA", marca, false);
            Assert.True(d.EstadoConexion());
            using (ProducerTda p = new ProducerTda(cola, marca))
            {
                p.SendMessage(Encoding.UTF8.GetBytes(Venta(unico, 345)));
                p.SendMessage(Encoding.UTF8.GetBytes(Venta(unico, 346)));
            }
            RevisarVentas(unico);
            d.salir(cola);
            Assert.False(d.EstadoConexion());
            Ayuda.SinBase(cola, Venta(unico, 347), cn => d.downQueue(cola, cn, "PC-PRUEBA", marca, false), () => d.salir(cola));

            // With amq.direct as the brand exchange, downQueue must throw and send the notice.
            Exception ex = Assert.ThrowsAny<Exception>(() => new DescargarColaVentasExchange().downQueue(cola, Ayuda.Conexion, "PC-PRUEBA", "amq.direct", false));
            Assert.Contains("Torberio Online | Error : " + ex.Message, Ayuda.WhatsApp());
        }
    }
}
