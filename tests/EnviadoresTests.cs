using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using Xunit;

namespace RabbitMQ.Tests
{
    public class EnviadoresTests
    {
        /// <summary>
        /// If the name is missing, ConnectionStrings returns null and this throws
        /// NullReferenceException.
        /// </summary>
        static string Compact { get { return ConfigurationManager.ConnectionStrings["ConexionMQSQLCompact"].ConnectionString; } }
        static string Local { get { return ConfigurationManager.ConnectionStrings["ConexionLocal"].ConnectionString; } }

        /// <summary>
        /// Runs once, before the first test in the class. File.Delete does not throw when the file
        /// is absent.
        /// </summary>
        static EnviadoresTests()
        {
            // la base local se crea con db/schema_compact.sql
            File.Delete("local.sdf");
            using (SqlCeConnection cn = new SqlCeConnection(Compact))
            {
                cn.Open();
                new SqlCeCommand(File.ReadAllText("schema_compact.sql"), cn).ExecuteScalar();
            }
        }

        /// <summary>
        /// Counts rows left in the compact database with validado NO, estado 24 and a fecha.
        /// </summary>
        static long EnCompact(string txt, string idorder, string group)
        {
            using (SqlCeConnection cn = new SqlCeConnection(Compact))
            {
                cn.Open();
                SqlCeCommand cmd = new SqlCeCommand("SELECT count(*) FROM QUEUE_MQ WHERE txt = @txt AND idorder = @idorder AND [group] = @group AND validado = 'NO' AND estado = '24' AND fecha IS NOT NULL", cn);
                cmd.Parameters.AddWithValue("@txt", txt);
                cmd.Parameters.AddWithValue("@idorder", idorder);
                cmd.Parameters.AddWithValue("@group", group);
                return (long)cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// With autoAck true the read removes the message. Returns null when the queue is empty.
        /// </summary>
        static string Recibir(IModel m, string cola)
        {
            BasicGetResult r = m.BasicGet(cola, true);
            return r == null ? null : Encoding.UTF8.GetString(r.Body);
        }

        /// <summary>
        /// The connection and channel are disposed even when the action throws.
        /// </summary>
        static void ConCanal(Action<IModel> accion)
        {
            using (IConnection cn = Consumer.Fabrica().CreateConnection())
            using (IModel m = cn.CreateModel())
                accion(m);
        }

        [Fact]
        public void SendQueue_guias_a_la_base_local_y_otras_a_la_cola()
        {
            string unico = Guid.NewGuid().ToString("N");
            var BE = new { IDORDER = unico, Cantidad = 2 };
            string json = "{\"IDORDER\":\"" + unico + "\",\"Cantidad\":2}";
            EnviarColaMQ envio = new EnviarColaMQ();

            // For guias_slx nothing is returned as sent. The row goes to the compact database, and
            // "'O<id>','G1'" yields idorder O<id> and group G1, without the quotes.
            Assert.False(envio.sendQueue("guias_slx", BE, "'O" + unico + "','G1'", Ayuda.Conexion, Compact, "PC-PRUEBA"));
            Assert.Equal(1, EnCompact(json, "O" + unico, "G1"));
            // Assert.Throws matches the exact type, so this needs a plain Exception, not a
            // subclass.
            Exception ex = Assert.Throws<Exception>(() => envio.sendQueue("parte_entrada_slx", BE, "sin-coma", Ayuda.Conexion, Compact, "PC-PRUEBA"));
            Assert.Equal("valor", ex.Message);

            ConCanal(m =>
            {
                // Emptied first so Recibir reads this message and not a leftover.
                Ayuda.Vaciar("stock_prueba");
                Assert.True(envio.sendQueue("stock_prueba", BE, "", Ayuda.Conexion, Compact, "PC-PRUEBA"));
                // Compared as text, so the JSON must keep property order and carry no spaces.
                Assert.Equal(json, Recibir(m, "stock_prueba"));
            });
            DataTable dt = Ayuda.Filas("SELECT * FROM QUEUE_MQ WHERE txt = @p0", json);
            // Other queues are also logged in the main database with estado 24, idqueue 2 and tipo
            // 1.
            Assert.Equal(new object[] { "stock_prueba", "24", "2", "1", "PC-PRUEBA" }, new[] { dt.Rows[0]["queue"], dt.Rows[0]["estado"], dt.Rows[0]["idqueue"], dt.Rows[0]["tipo"], dt.Rows[0]["MAQUINA"] });
        }

        [Fact]
        public void SendQueueNew_graba_con_enterprise_library_y_publica()
        {
            string unico = Guid.NewGuid().ToString("N");
            ConCanal(m =>
            {
                Ayuda.Vaciar("stock_prueba_new");
                // With no machine argument, MAQUINA takes Environment.MachineName.
                Assert.True(new EnviarColaMQ().sendQueueNew("stock_prueba_new", new { IDORDER = unico }, Ayuda.Conexion, null));
                Assert.Equal("{\"IDORDER\":\"" + unico + "\"}", Recibir(m, "stock_prueba_new"));
            });
            DataTable dt = Ayuda.Filas("SELECT * FROM QUEUE_MQ WHERE txt LIKE @p0", "%" + unico + "%");
            Assert.Equal(new object[] { "stock_prueba_new", "24", Environment.MachineName }, new[] { dt.Rows[0]["queue"], dt.Rows[0]["estado"], dt.Rows[0]["MAQUINA"] });

            // en la transaccion del llamador: se deshace con ella
            using (SqlConnection cn = new SqlConnection(Ayuda.Conexion))
            {
                cn.Open();
                SqlTransaction tr = cn.BeginTransaction();
                // The row vanishing on rollback shows the insert joined tr, even though a
                // connection string is also passed.
                Assert.True(new EnviarColaMQ().sendQueueNew("stock_prueba_new", new { IDORDER = "T" + unico }, Ayuda.Conexion, tr));
                tr.Rollback();
            }
            Assert.Empty(Ayuda.Filas("SELECT * FROM QUEUE_MQ WHERE txt LIKE @p0", "%T" + unico + "%").Rows);
        }

        [Fact]
        public void Reenvios_publican_el_json_dado()
        {
            ConCanal(m =>
            {
                Ayuda.Vaciar("reenvio_prueba");
                // Each resend publishes the given JSON unchanged, and the three arrive in call
                // order.
                Assert.True(new EnviarColaMQ().sendQueueReenvio("reenvio_prueba", "{\"a\":1}", "", Ayuda.Conexion, Compact, "PC"));
                Assert.True(new EnviarColaMQ().sendQueueReenvioTransferencias("reenvio_prueba", "{\"a\":2}", "", Ayuda.Conexion, "PC"));
                Assert.True(new EnviarColaExchange().sendQueueReenvioTransferencias("reenvio_prueba", "{\"a\":3}", "", Ayuda.Conexion, "PC"));
                Assert.Equal(new[] { "{\"a\":1}", "{\"a\":2}", "{\"a\":3}" }, new[] { Recibir(m, "reenvio_prueba"), Recibir(m, "reenvio_prueba"), Recibir(m, "reenvio_prueba") });
            });
        }

        [Fact]
        public void Txt_crear_escribe_el_archivo_de_transferencia()
        {
            string archivo = @"C:\Torberio-Data\Transferencias\guias_slx-O1-G1.txt";
            // The file name joins the queue and the second argument with dashes: "guias_slx" and
            // "O1,G1" give guias_slx-O1-G1.txt. The file holds the JSON plus a newline.
            Assert.True(new EnviarColaMQ().txt_crear("guias_slx", "O1,G1", "{\"a\":1}"));
            Assert.Equal("{\"a\":1}" + Environment.NewLine, File.ReadAllText(archivo));
            // Same name again: the file is overwritten, not appended to.
            Assert.True(new EnviarColaExchange().txt_crear("guias_slx", "O1,G1", "{\"a\":2}"));
            Assert.Equal("{\"a\":2}" + Environment.NewLine, File.ReadAllText(archivo));
            File.Delete(archivo);
        }

        [Fact]
        public void SendQueueExchange_guias_local_ventas_a_sql_express_y_otras_a_la_cola()
        {
            string unico = Guid.NewGuid().ToString("N");
            var BE = new { IDORDER = unico };
            string json = "{\"IDORDER\":\"" + unico + "\"}";
            EnviarColaExchange envio = new EnviarColaExchange();

            // guias_slx_dev goes to the compact database like guias_slx.
            envio.sendQueueExchange("guias_slx_dev", BE, "'O1','G2'", Ayuda.Conexion, Compact, "PC-PRUEBA");
            Assert.Equal(1, EnCompact(json, "O1", "G2"));

            // venta_asincrona_slx_dev is stored through the fifth argument, here Local, with
            // validado NO and estado 24.
            envio.sendQueueExchange("venta_asincrona_slx_dev", BE, "'V" + unico + "','G3'", Ayuda.Conexion, Local, "PC-PRUEBA");
            DataTable dt = Ayuda.FilasEn(Local, "SELECT * FROM QUEUE_MQ WHERE txt = @p0", json);
            Assert.Equal(new object[] { "V" + unico, "G3", "NO", "24", "PC-PRUEBA" }, new[] { dt.Rows[0]["IDORDER"], dt.Rows[0]["group"], dt.Rows[0]["validado"], dt.Rows[0]["estado"], dt.Rows[0]["MAQUINA"] });

            ConCanal(m =>
            {
                Ayuda.Vaciar("stock_prueba_ex");
                // Other queues ignore the fifth argument, and their row lands in the main
                // database.
                Assert.True(envio.sendQueueExchange("stock_prueba_ex", BE, "", Ayuda.Conexion, Local, "PC-PRUEBA"));
                Assert.Equal(json, Recibir(m, "stock_prueba_ex"));
            });
            Assert.Equal(1, Ayuda.Filas("SELECT * FROM QUEUE_MQ WHERE txt = @p0 AND [queue] = 'stock_prueba_ex'", json).Rows.Count);
        }

        [Fact]
        public void Reenvios_a_la_marca_van_por_su_exchange_con_la_cola_de_routing_key()
        {
            // A unique topic exchange keeps runs apart. QueueDeclare() with no arguments gives a
            // server-named, exclusive, auto-delete queue.
            string marca = "marca_" + Guid.NewGuid().ToString("N");
            ConCanal(m =>
            {
                m.ExchangeDeclare(marca, "topic");
                string cola = m.QueueDeclare().QueueName;
                m.QueueBind(cola, marca, "transferencia_tda");

                Assert.True(new EnviarColaExchange().sendQueueReenviov2("transferencia_tda", "{\"a\":1}", marca));
                Assert.True(new EnviarColaExchange().sendQueueReenvioExchange("transferencia_tda", marca, new { a = 2 }));
                // Its routing key matches no binding, so the third read finds nothing. The return
                // value is not checked.
                new EnviarColaExchange().sendQueueReenvioExchange("otra_tda", marca, new { a = 3 });
                Assert.Equal(new[] { "{\"a\":1}", "{\"a\":2}", null }, new[] { Recibir(m, cola), Recibir(m, cola), Recibir(m, cola) });
            });
        }
    }
}
