/*
 * Returns the name of the machine this process runs on.
 */
using System;

namespace SoluPos.BusinessEntities
{
    public class Definiciones
    {
        public static string Maquina()
        {
            return Environment.MachineName;
        }
    }
}
