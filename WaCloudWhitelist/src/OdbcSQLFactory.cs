/*
 * Supplies two ISQLFactory implementations, one over System.Data.Odbc and one over
 * System.Data.OleDb, that build the connection, command and parameter objects SQLCommand<T> works
 * with. SQLCommand<T> creates a factory with new T() for each call and keeps only the connection
 * string itself.
 */
using System.Data.OleDb;
using System.Data.Common;

namespace WaCloudWhitelist
{
    public class OdbcSQLFactory : ISQLFactory
    {
        public DbCommand CreateCommand(string sqlScript, DbConnection connection)
        {
            // The connection must be one made by this factory; an OleDbConnection passed here
            // would throw InvalidCastException.
            return new System.Data.Odbc.OdbcCommand(sqlScript, (System.Data.Odbc.OdbcConnection)connection);
        }
        public DbConnection CreateConnection(string connectionString)
        {
            return new System.Data.Odbc.OdbcConnection(connectionString);
        }
        public DbParameter CreateParameter(string parameterName, int dbType)
        {
            // dbType is cast straight to OdbcType, so callers must pass that enum's values; the
            // same number means a different type under the OLE DB factory.
            return new System.Data.Odbc.OdbcParameter(parameterName, (System.Data.Odbc.OdbcType)dbType);
        }
        public DbParameter CreateParameter(string parameterName, int dbType, int size)
        {
            return new System.Data.Odbc.OdbcParameter(parameterName, (System.Data.Odbc.OdbcType)dbType, size);
        }
        /// <summary>
        /// Query appends this after a semicolon when the last insert identity is asked for, so the
        /// insert and this select go out as one command.
        /// </summary>
        public string QueryLastInsertID()
        {
            return "SELECT @@IDENTITY";
        }
    }
    public class OleSQLFactory : ISQLFactory
    {
        public DbConnection CreateConnection(string connectionString)
        {
            return new OleDbConnection(connectionString);
        }
        public DbCommand CreateCommand(string sqlScript, DbConnection connection)
        {
            return new System.Data.OleDb.OleDbCommand(sqlScript, (System.Data.OleDb.OleDbConnection)connection);
        }
        public DbParameter CreateParameter(string parameterName, int dbType)
        {
            // Here dbType is read as an OleDbType value, not an OdbcType one.
            return new System.Data.OleDb.OleDbParameter(parameterName, (System.Data.OleDb.OleDbType)dbType);
        }
        public DbParameter CreateParameter(string parameterName, int dbType, int size)
        {
            return new System.Data.OleDb.OleDbParameter(parameterName, (System.Data.OleDb.OleDbType)dbType, size);
        }
        public string QueryLastInsertID()
        {
            return "SELECT @@IDENTITY";
        }

    }
}
