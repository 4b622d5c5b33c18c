// Stand-in for Enterprise Library Data (Microsoft.Practices.EnterpriseLibrary.Data), which is not served.
// Only the members the senders call: Database and Sql.SqlDatabase with GetSqlStringCommand,
// AddInParameter and ExecuteNonQuery (alone or in the caller's transaction), doing the work through System.Data.SqlClient.
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public abstract class Database
    {
        private readonly string connectionString;

        protected Database(string connectionString)
        {
            this.connectionString = connectionString;
        }

        protected abstract DbConnection CreateConnection(string connectionString);

        public DbCommand GetSqlStringCommand(string query)
        {
            // This stub builds the command from a new SqlConnection that is never opened or
            // disposed. Enterprise Library builds it from the provider factory with no connection.
            DbCommand command = CreateConnection(connectionString).CreateCommand();
            command.CommandText = query;
            command.CommandType = CommandType.Text;
            return command;
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = dbType;
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            using (DbConnection connection = CreateConnection(connectionString))
            {
                connection.Open();
                command.Connection = connection;
                return command.ExecuteNonQuery();
            }
        }

        // dentro de la transaccion del llamador, en su conexion
        public int ExecuteNonQuery(DbCommand command, DbTransaction transaction)
        {
            command.Connection = transaction.Connection;
            command.Transaction = transaction;
            return command.ExecuteNonQuery();
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Data.Sql
{
    public class SqlDatabase : Database
    {
        public SqlDatabase(string connectionString) : base(connectionString)
        {
        }

        protected override DbConnection CreateConnection(string connectionString)
        {
            return new SqlConnection(connectionString);
        }
    }
}
