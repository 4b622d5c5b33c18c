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
            bool s = false;
            int retorno = 0;
            try
            {
                Persona_BE LBE = new Persona_BE();
                LBE = JsonConvert.DeserializeObject<Persona_BE>(Cadena.Replace("&nbsp;"," "));
                retorno = Persona_BL.ProcesoPersonasRs(LBE,2,Cadena);
                if (retorno == 0)
                    s = false;
                else
                    s = true;				
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return s;
        }
    }
}
