// Stand-in for System.Data.SqlServerCe (SQL Server Compact), which is not served and doesn't run here.
// Only the members the senders call: SqlCeConnection, SqlCeCommand (Parameters.AddWithValue,
// ExecuteScalar) and SqlCeException, handing the SQL on to SQLite through Mono's Mono.Data.Sqlite.
// The connection string is SQLite's ("Data Source=<file>"); getdate() is available.
using System;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection conexion;

        static SqlCeConnection()
        {
            SqliteFunction.RegisterFunction(typeof(GetDate));
        }

        public SqlCeConnection(string connectionString)
        {
            conexion = new SqliteConnection(connectionString);
        }

        public void Open()
        {
            try
            {
                conexion.Open();
            }
            catch (SqliteException ex)
            {
                throw new SqlCeException(ex.Message);
            }
        }

        public void Close()
        {
            conexion.Close();
        }

        public void Dispose()
        {
            conexion.Dispose();
        }

        [SqliteFunction(Name = "getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
        private sealed class GetDate : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // Returns local time as text in "yyyy-MM-dd HH:mm:ss.fff" form, whereas SQL Server
                // Compact's GETDATE returns a datetime value.
                return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            }
        }
    }

    public sealed class SqlCeCommand : IDisposable
    {
        private readonly SqliteCommand comando;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            comando = new SqliteCommand(commandText, connection.conexion);
            Parameters = new SqlCeParameterCollection(comando);
        }

        public SqlCeParameterCollection Parameters { get; private set; }

        public object ExecuteScalar()
        {
            try
            {
                return comando.ExecuteScalar();
            }
            catch (SqliteException ex)
            {
                throw new SqlCeException(ex.Message);
            }
        }

        public void Dispose()
        {
            comando.Dispose();
        }
    }

    public sealed class SqlCeParameterCollection
    {
        private readonly SqliteCommand comando;

        internal SqlCeParameterCollection(SqliteCommand comando)
        {
            this.comando = comando;
        }

        /// <summary>
        /// Returns nothing here, while the library's AddWithValue returns the added SqlCeParameter.
        /// </summary>
        public void AddWithValue(string parameterName, object value)
        {
            comando.Parameters.AddWithValue(parameterName, value);
        }
    }

    public sealed class SqlCeException : DbException
    {
        public SqlCeException(string message) : base(message)
        {
        }
    }
}
