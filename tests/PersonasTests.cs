using System;
using System.Data;
using Xunit;

namespace RabbitMQ.Tests
{
    public class PersonasTests
    {
        [Fact]
        public void PersonasRs_crea_la_persona_y_la_actualiza_con_el_mismo_documento()
        {
            // Eight digits, 10000000 to 99999998. A new document each run means the first call
            // creates the person.
            string documento = new Random().Next(10000000, 99999999).ToString();
            CargarDataPersonasRs carga = new CargarDataPersonasRs();

            // "&nbsp;" is stored as a plain space. idempresa 2, flag_multiple N and codigo_estado
            // 01 do not come from the JSON.
            Assert.True(carga.CargarDataPersonasRS("{\"persona\":\"Ana&nbsp;Rojas\",\"Tipo_Identidad\":\"01\",\"Numero_Identidad\":\"" + documento + "\",\"email1\":\"ana@correo.pe\",\"Movil\":\"999111222\"}"));
            DataTable dt = Ayuda.Filas("SELECT * FROM PERSONA WHERE numero_identidad = @p0", documento);
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal(new object[] { 2, "Ana Rojas", "01", "ana@correo.pe", "999111222", "N", "01" }, new[] { dt.Rows[0]["idempresa"], dt.Rows[0]["persona"], dt.Rows[0]["tipo_identidad"], dt.Rows[0]["email1"], dt.Rows[0]["movil"], dt.Rows[0]["flag_multiple"], dt.Rows[0]["codigo_estado"] });

            // The same document updates the person instead of adding one, while PERSONA_RS gets a
            // row per call.
            Assert.True(carga.CargarDataPersonasRS("{\"persona\":\"Ana Rojas\",\"Tipo_Identidad\":\"01\",\"Numero_Identidad\":\"" + documento + "\",\"email1\":\"ana@nuevo.pe\",\"Movil\":\"999111222\"}"));
            dt = Ayuda.Filas("SELECT * FROM PERSONA WHERE numero_identidad = @p0", documento);
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal("ana@nuevo.pe", dt.Rows[0]["email1"]);
            Assert.Equal(2, Ayuda.Filas("SELECT * FROM PERSONA_RS WHERE idpersona = @p0", dt.Rows[0]["idpersona"]).Rows.Count);
        }

        [Fact]
        public void PersonasRs_sin_documento_no_graba_y_un_json_roto_lanza()
        {
            Assert.False(new CargarDataPersonasRs().CargarDataPersonasRS("{\"persona\":\"Sin Documento\",\"email1\":\"sd@correo.pe\"}"));
            Assert.Equal(0, Ayuda.Filas("SELECT * FROM PERSONA WHERE email1 = 'sd@correo.pe'").Rows.Count);
            // Truncated JSON must throw exactly Exception.
            Assert.Throws<Exception>(() => new CargarDataPersonasRs().CargarDataPersonasRS("{\"persona\":"));
        }
    }
}
