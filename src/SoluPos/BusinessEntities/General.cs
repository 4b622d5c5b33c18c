/*
 * Static configuration lookups: two MQ connection strings, which throw NullReferenceException when
 * their entry is missing, and the queue prefix, which falls back to "".
 */
using System.Configuration;

namespace SoluPos.BusinessEntities
{
    public class General
    {
        public static string ConexionMQ()
        {
            return ConfigurationManager.ConnectionStrings["ConexionMQ"].ConnectionString;
        }

        public static string ConexionMQSQLCompact()
        {
            return ConfigurationManager.ConnectionStrings["ConexionMQSQLCompact"].ConnectionString;
        }

        public static string PrefijoColas
        {
            get { return ConfigurationManager.AppSettings["PrefijoColas"] ?? ""; }
        }
    }
}
