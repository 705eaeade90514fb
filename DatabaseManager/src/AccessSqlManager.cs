/*
 * Wraps an Access database file for BaseSqlManager over OLE DB. The main constructor treats its
 * argument as an ODBC DSN name and reads the DSN's DBQ value from the local-machine registry to
 * find the file; if that fails, it uses the argument itself as the file path. It then builds a Jet
 * provider connection string. UseAceConnection points the same file at the ACE provider instead.
 * The stored DSN name is what GetDSNConnectionString hands to the base class for DBMSName.
 */
using Microsoft.Win32;
using System;
using System.Data.Common;
using System.Data.OleDb;

namespace DatabaseManager
{
    /// <summary>
    /// MakeConnection reads _connectionStr each time it runs, so a provider change only reaches
    /// connections created afterwards.
    /// </summary>
    public class AccessSqlManager : BaseSqlManager
    {
        private string _mdbFile;
        private string _connectionStr;
        private string _dsnName;

        /// <summary>
        /// Constructor
        /// source = ODBC DSN Name , not file name
        /// </summary>
        /// <param name="source"></param>
        public AccessSqlManager(String source)
        {
            // The argument is kept as the DSN name even when it later turns out to be a plain file
            // path.
            _dsnName = source;
            _mdbFile = GetOdbcDBQ(source);
            // Empty means no DSN key or no DBQ value was found, e.g. "a.mdb" has no registry key,
            // so "a.mdb" itself becomes the Data Source.
            if (string.IsNullOrEmpty(_mdbFile))
            {
                _mdbFile = source;
            }

            _connectionStr = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};", _mdbFile);
        }

        /// <summary>
        /// _dsnName is empty, so DBMSName returns "" without connecting. When ForRestore is false,
        /// neither the file nor the connection string is set.
        /// </summary>
        public AccessSqlManager(String FilePath , bool ForRestore)
        {
                _dsnName = "";
                if (ForRestore)
                {
                    _mdbFile = FilePath;
                    _connectionStr = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};", _mdbFile);
                }
        }

        public void UseAceConnection()
        {
            // With no known file, the current connection string is kept unchanged.
            if (!string.IsNullOrEmpty(_mdbFile))
            {                
                _connectionStr = string.Format("Provider=Microsoft.ACE.Oledb.12.0;Data Source={0};", _mdbFile);
            }
        }

        public String GetOdbcDBQ(String dsnName)
        {
            const String OdbcIniFileKeyName = @"SOFTWARE\ODBC\ODBC.INI\";
            const String OdbcIniFileKeyName_x64 = @"SOFTWARE\Wow6432Node\ODBC\ODBC.INI\";

            // Looks under ODBC.INI first, then under the Wow6432Node copy of it. It returns ""
            // when neither key exists or the key has no DBQ value.
            RegistryKey dsnKey = Registry.LocalMachine.OpenSubKey(OdbcIniFileKeyName + dsnName);
            if (dsnKey == null)
            {
                // try Wow6432Node non-system DSN
                dsnKey = Registry.LocalMachine.OpenSubKey(OdbcIniFileKeyName_x64 + dsnName);
            }
            if (dsnKey == null)
            {
                return "";
            }
            object dbq = dsnKey.GetValue("DBQ");
            dsnKey.Close();
            return dbq == null ? "" : dbq.ToString();
        }

        #region implement BaseSqlManager
        protected override string GetDSNConnectionString()
        {
            if (String.IsNullOrEmpty(_dsnName) || _dsnName.Trim().Length == 0)
            {
                return "";
            }
            else
            {
                return "DSN=" + _dsnName + ";uid=;pwd=";
            }
        }

        /// <summary>
        /// The cast holds because MakeDataAdapter below builds OleDbDataAdapter objects.
        /// </summary>
        protected override DbCommandBuilder MakeCommandBuilder(DbDataAdapter adapter)
        {
            return new OleDbCommandBuilder((OleDbDataAdapter)adapter);
            
        }

        /// <summary>
        /// Commands come from an OleDbConnection made by MakeConnection, so they are OleDbCommand.
        /// </summary>
        protected override DbDataAdapter MakeDataAdapter(DbCommand cmd)
        {
            return new OleDbDataAdapter((OleDbCommand)cmd);
        }

        protected override DbConnection MakeConnection()
        {
            return new OleDbConnection(_connectionStr);
        }

        protected override DbParameter MakeParameter(string key, object value)
        {
            return new OleDbParameter(key, value);
        }
        #endregion
    }
}
