/*
 * Connects the shared SQL manager to Access databases through OLE DB. The constructor treats the
 * source as an ODBC DSN name and looks up its DBQ file path in the registry; if none is found, it
 * uses the source as the file path. From that path it builds a Jet connection string, which
 * UseAceConnection can switch to the ACE provider. The overrides supply the OleDb connection,
 * parameter, adapter and command-builder objects that the base class builds everything from.
 */
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using Microsoft.Win32;

namespace DatabaseManager {
  public class AccessSqlManager : BaseSqlManager {

    private string _mdbFile;
    private string _connectionStr;

    /// <summary>
    /// For example, a DSN whose registry entry has a DBQ value resolves to that file path, while a
    /// name with no DSN key yields "" and is then used unchanged as the path.
    /// </summary>
    public AccessSqlManager(string source) {

      _mdbFile = GetOdbcDBQ(source);
      if (string.IsNullOrEmpty(_mdbFile)) {
        _mdbFile = source;
      }
      _connectionStr = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};", _mdbFile);
    }

    /// <summary>
    /// The path goes straight into the connection string without any registry lookup.
    /// </summary>
    public AccessSqlManager(string FilePath, bool ForRestore) {
      if (ForRestore) {
        _mdbFile = FilePath;
        _connectionStr = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};", _mdbFile);
      }
    }

    /// <summary>
    /// MakeConnection reads _connectionStr only when the base class builds a connection, so this
    /// takes effect only if called before Open, or after Close and before the next Open.
    /// </summary>
    public void UseAceConnection() {
      if (!string.IsNullOrEmpty(_mdbFile)) {
        _connectionStr = string.Format("Provider=Microsoft.ACE.Oledb.12.0;Data Source={0};", _mdbFile);
      }
    }

    /// <summary>
    /// The native key is tried first, then the Wow6432Node key where 32-bit DSNs are registered.
    /// Only machine-wide DSNs are searched. A missing key or a missing DBQ value gives "".
    /// </summary>
    public string GetOdbcDBQ(string dsnName) {
      string regPath = @"SOFTWARE\ODBC\ODBC.INI\" + dsnName;
      string regPath64 = @"SOFTWARE\Wow6432Node\ODBC\ODBC.INI\" + dsnName;
      RegistryKey dsnKey = Registry.LocalMachine.OpenSubKey(regPath);
      if (dsnKey == null) {
        dsnKey = Registry.LocalMachine.OpenSubKey(regPath64);
      }
      if (dsnKey == null) {
        return "";
      }
      object dbq = dsnKey.GetValue("DBQ");
      dsnKey.Close();
      if (dbq == null) {
        return "";
      }
      return dbq.ToString();
    }

    protected override DbCommandBuilder MakeCommandBuilder(DbDataAdapter adapter) {
      return new OleDbCommandBuilder((OleDbDataAdapter)adapter);
    }

    protected override DbDataAdapter MakeDataAdapter(DbCommand cmd) {
      return new OleDbDataAdapter((OleDbCommand)cmd);
    }

    protected override DbConnection MakeConnection() {
      return new OleDbConnection(_connectionStr);
    }

    protected override DbParameter MakeParameter(string key, object value) {
      return new OleDbParameter(key, value);
    }
  }

}
