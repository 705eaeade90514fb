/*
 * Binds BaseSqlManager to ODBC. The connection string given to the constructor is used unchanged
 * for every connection and for the DBMSName probe, and the factory methods create matching ODBC
 * builders, adapters and parameters.
 */
using System;
using System.Data.Common;
using System.Data.Odbc;

namespace DatabaseManager
{
    public class OdbcSqlManager : BaseSqlManager
    {
        private string _connStr;

        public OdbcSqlManager(String odbcConnectStr)
        {
            _connStr = odbcConnectStr;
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
            // The cast holds because MakeDataAdapter builds OdbcDataAdapter objects.
            return new OdbcCommandBuilder((OdbcDataAdapter)adapter);
        }


        protected override DbDataAdapter MakeDataAdapter(DbCommand cmd)
        {
            return new OdbcDataAdapter((OdbcCommand)cmd);
        }

        protected override DbConnection MakeConnection()
        {
            return new OdbcConnection(_connStr);
        }

        protected override DbParameter MakeParameter(string key, object value)
        {
            return new OdbcParameter(key, value);
        }
        #endregion
    }
}
