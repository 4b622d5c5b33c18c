using System.Collections.Generic;

namespace SoluPos.BusinessEntities
{
    /// <summary>
    /// Plain data carrier with no checks. Contactos and CanalVenta stay null, not empty, until they
    /// are set.
    /// </summary>
    public class Persona_BE
    {
        public int IdPersona { get; set; }
        public string persona { get; set; }
        public string Tipo_Identidad { get; set; }
        public string Numero_Identidad { get; set; }
        public string email1 { get; set; }
        public string Movil { get; set; }
        public string Direccion_entrega { get; set; }
        public string departamento { get; set; }
        public string ciudad { get; set; }
        public string distrito { get; set; }
        public string Ubigeo { get; set; }
        public string observacion { get; set; }
        public string Flag_Multiple { get; set; }
        public string Codigo_Estado { get; set; }
        public string Codigo_forpag { get; set; }
        public List<ContactoBE> Contactos { get; set; }
        public List<ClienteCanalVenta> CanalVenta { get; set; }

        public class ContactoBE
        {
            public string persona { get; set; }
            public string email1 { get; set; }
            public string Celular { get; set; }
        }

        public class ClienteCanalVenta
        {
            public int Idcanal { get; set; }
            public int Idlista { get; set; }
            public int Idprecio { get; set; }
        }
    }
}
