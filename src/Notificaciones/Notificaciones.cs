using System;
using System.Configuration;
using System.Net;

namespace Notificaciones
{
    public class Notificaciones
    {
        // Envia el texto (espacios ya como '+') a la pasarela de WhatsApp de la configuracion
        public static bool Enviar(string Mensaje)
        {
            try
            {
                using (WebClient cliente = new WebClient())
                {
                    cliente.DownloadString(ConfigurationManager.AppSettings["WhatsAppUrl"] + Mensaje);
                }
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }
    }
}
