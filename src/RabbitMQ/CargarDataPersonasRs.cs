using SoluPos.BusinessLogic;
using SoluPos.BusinessEntities;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;

namespace RabbitMQ
{
    public class CargarDataPersonasRs
    {
        public bool CargarDataPersonasRS(string Cadena)
        {
            bool resultado = false;
            int retorno = 0;
            try
            {
                Persona_BE BE = new Persona_BE();
                // Turns "&nbsp;" into spaces before parsing; ProcesoPersonasRs still receives the
                // raw, unreplaced string.
                BE = JsonConvert.DeserializeObject<Persona_BE>(Cadena.Replace("&nbsp;"," "));
                retorno = Persona_BL.ProcesoPersonasRs(BE,2,Cadena);
                // Any nonzero return from ProcesoPersonasRs counts as success; only zero yields
                // false.
                if (retorno == 0)
                    resultado = false;
                else
                    resultado = true;				
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return resultado;
        }
    }
}
