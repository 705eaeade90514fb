/*
 * Binds BaseSqlManager to OLE DB. The constructor's connection string is used unchanged for every
 * connection and for the DBMSName probe, and the factory methods create matching OLE DB builders,
 * adapters and parameters.
 */
using System;
using System.Data.Common;
using System.Data.OleDb;

namespace DatabaseManager
{
    public class OleDbSqlManager : BaseSqlManager
    {
        private string _connStr;


        public OleDbSqlManager(string oleDbConnectStr)
        {
            _connStr = oleDbConnectStr;
        }

        #region implement BaseSqlManager
        protected override string GetDSNConnectionString()
        {
            // A blank string makes DBMSName return "" without connecting.
            if (string.IsNullOrEmpty(_connStr) || _connStr.Trim().Length == 0)
            {
                return "";
            }
            else
            {
                return _connStr;
            }
        }

        protected override DbCommandBuilder MakeCommandBuilder(DbDataAdapter adapter)
        {
            // The cast holds because MakeDataAdapter builds OleDbDataAdapter objects.
            return new OleDbCommandBuilder((OleDbDataAdapter)adapter);
        }


        protected override DbDataAdapter MakeDataAdapter(DbCommand cmd)
        {
            return new OleDbDataAdapter((OleDbCommand)cmd);
        }

        protected override DbConnection MakeConnection()
        {
            return new OleDbConnection(_connStr);
        }

        protected override DbParameter MakeParameter(string key, object value)
        {
            return new OleDbParameter(key, value);
        }
        #endregion


    }
}
