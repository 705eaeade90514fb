/*
 * Runs SQL through one provider-neutral connection and one reused command, with subclasses
 * supplying the provider objects through the four factory methods. Open must come first: it lazily
 * builds the connection and command and opens them. Every execute method then rewrites the text,
 * parameters and timeout of that single command, so calls run one after another and all share any
 * transaction that BeginTransaction attached. Close releases the cached adapter, the builder, the
 * command and the connection in that order, and Open can build them again afterward.
 * NewDataAdapter is the exception: it builds its own connection and command and frees them when
 * its adapter is disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;

namespace DatabaseManager {

  public abstract class BaseSqlManager : ISqlManager, IDisposable {
    private DbConnection _conn;
    private DbCommand _cmd;
    /// <summary>
    /// When set, this is applied to every non-null parameter value before binding. Null values skip
    /// it and are bound as DBNull.
    /// </summary>
    private Func<object, object> _converter;

    protected abstract DbConnection MakeConnection();

    protected abstract DbParameter MakeParameter(string key, object value);

    protected abstract DbDataAdapter MakeDataAdapter(DbCommand cmd);

    protected abstract DbCommandBuilder MakeCommandBuilder(DbDataAdapter adapter);

    public BaseSqlManager() {
      _conn = null;
      _cmd = null;
      _converter = null;
      _dbDataAdapter = null;
    }

    /// <summary>
    /// Called only from Open, when either object is missing: before the first Open, or after Close
    /// has nulled both.
    /// </summary>
    void _Init() {
      _conn = MakeConnection();
      _cmd = _conn.CreateCommand();
    }

    /// <summary>
    /// _conn is null before Open and after Close, so reading this property then throws.
    /// </summary>
    public bool beConnected {
      get {
        return _conn.State == ConnectionState.Open;
      }
    }

    /// <summary>
    /// Because every execute method reuses _cmd, all statements run inside this transaction until
    /// Commit or Rollback removes it.
    /// </summary>
    public void BeginTransaction() {
      _cmd.Transaction = _conn.BeginTransaction();
    }

    /// <summary>
    /// The adapter and builder are released before the command they wrap, and the command before
    /// its connection. Disposing the cached adapter fires its Disposed handler, which already
    /// disposes and nulls _commandBuilder, so the check below then skips it. The fields are nulled
    /// so that the next Open rebuilds them.
    /// </summary>
    public void Close() {
      //關閉DataAdapter
      if (_dbDataAdapter != null) {
        _dbDataAdapter.Dispose();
      }
      //關閉 CommandBuilder
      if (_commandBuilder != null) {
        _commandBuilder.Dispose();
      }

      if (_cmd != null) {
        _cmd.Dispose();
      }
      if (_conn != null) {
        _conn.Close();
        _conn.Dispose();
      }
      _cmd = null;
      _conn = null;
      _dbDataAdapter = null;
      _commandBuilder = null;
    }

    public void Commit() {
      // Without a transaction this does nothing. The finished transaction is disposed and taken
      // off the command.
      if (_cmd.Transaction != null) {
        DbTransaction transaction = _cmd.Transaction;
        transaction.Commit();
        transaction.Dispose();
        _cmd.Transaction = null;
      }
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private bool disposed = false;
    /// <summary>
    /// The disposed flag makes repeated calls do nothing. The finalizer passes false, so Close runs
    /// only on an explicit Dispose and managed objects are not touched during finalization.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      if (!disposed) {
        if (disposing) {
          Close();
        }

        disposed = true;
      }
    }

    ~BaseSqlManager() {
      Dispose(false);
    }

    /// <summary>
    /// A later call replaces the earlier converter, and passing null turns conversion off.
    /// </summary>
    public void ApplyParameterValueConverter(Func<object, object> converter) {
      _converter = converter;
    }

    object convertParameterValue(object src) {
      if (_converter != null) {
        return _converter(src);
      }
      return src;
    }

    /// <summary>
    /// Parameters are cleared first because the command is shared, so nothing from the previous
    /// call is sent again. The timeout is 600 seconds. The return value is the provider's
    /// affected-row count.
    /// </summary>
    public int ExecuteNonQuery(string sql, Dictionary<string, object> param = null) {

      _cmd.Parameters.Clear();
      _cmd.CommandText = sql;
      _cmd.CommandTimeout = 600;

      if (param != null) {

        foreach (var kp in param) {
          if (kp.Value == null) {
            _cmd.Parameters.Add(MakeParameter(kp.Key, DBNull.Value));
          }
          else {
            _cmd.Parameters.Add(MakeParameter(kp.Key, convertParameterValue(kp.Value)));
          }
        }

      }
      return _cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Each row becomes a dictionary keyed by column name, with DBNull turned into null. No rows
    /// gives an empty list. Two result columns with the same name make Dictionary.Add throw.
    /// </summary>
    public List<Dictionary<string, object>> ExecuteQueryMultiResult(string sql, Dictionary<string, object> param = null) {
      List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();

      _cmd.Parameters.Clear();
      _cmd.CommandText = sql;
      _cmd.CommandTimeout = 600;
      if (param != null) {
        foreach (var kp in param) {

          if (kp.Value == null) {
            _cmd.Parameters.Add(MakeParameter(kp.Key, DBNull.Value));
          }
          else {
            _cmd.Parameters.Add(MakeParameter(kp.Key, convertParameterValue(kp.Value)));
          }
        }
      }
      using (DbDataReader r = _cmd.ExecuteReader()) {
        while (r.Read()) {
          Dictionary<string, object> data = new Dictionary<string, object>();
          for (int i = 0; i < r.FieldCount; ++i) {

            if (r[i] == DBNull.Value) {
              data.Add(r.GetName(i), null);
            }
            else {
              data.Add(r.GetName(i), r[i]);
            }

          }

          result.Add(data);
        }
        r.Close();
      }
      return result;
    }
    /// <summary>
    /// Only the first row is read and the rest are discarded. No rows gives an empty dictionary, so
    /// callers cannot tell "no row" from a row that has no columns.
    /// </summary>
    public Dictionary<string, object> ExecuteQuerySingleResult(string sql, Dictionary<string, object> param = null) {
      Dictionary<string, object> result = new Dictionary<string, object>();

      _cmd.Parameters.Clear();
      _cmd.CommandText = sql;
      _cmd.CommandTimeout = 600;
      if (param != null) {
        foreach (var kp in param) {

          if (kp.Value == null) {
            _cmd.Parameters.Add(MakeParameter(kp.Key, DBNull.Value));
          } else {
            _cmd.Parameters.Add(MakeParameter(kp.Key, convertParameterValue(kp.Value)));
          }
        }
      }
      using (DbDataReader r = _cmd.ExecuteReader()) {
        if (r.Read()) {
          for (int i = 0; i < r.FieldCount; ++i) {

            if (r[i] == DBNull.Value) {
              result.Add(r.GetName(i), null);
            } else {
              result.Add(r.GetName(i), r[i]);
            }

          }
        }
        r.Close();
      }
      return result;
    }

    /// <summary>
    /// Calling this after Close rebuilds the connection and command, because Close nulled them.
    /// </summary>
    public void Open() {
      if (_conn == null || _cmd == null) {
        _Init();
      }

      if (_conn != null) {
        _conn.Open();
      }
    }

    public void Rollback() {
      if (_cmd.Transaction != null) {
        DbTransaction transaction = _cmd.Transaction;
        transaction.Rollback();
        transaction.Dispose();
        _cmd.Transaction = null;
      }
    }

    /// <summary>
    /// Unlike the other execute methods, this sets neither parameters nor timeout, so the command
    /// keeps those left by the previous call. It returns the first column of the first row.
    /// </summary>
    public object ExecuteScalar(string sql) {
      _cmd.CommandText = sql;
      return _cmd.ExecuteScalar();
    }

    /// <summary>
    /// For example, "OrderId" becomes "[OrderId]" for Access and SQL, "`OrderId`" for MySQL,
    /// "\"OrderId\"" for PostgreSQL and "\"ORDERID\"" for Oracle. Any other type returns it
    /// unchanged.
    /// </summary>
    public string EscapeString(DbType dbType, string col) {

      if (col == null) {
        throw new Exception("OdbcUtil.Escape col is null");
      }

      string r = "";
      switch (dbType) {
        case DbType.DBTYPE_ACCESS:
          r = "[" + col + "]";
          break;
        case DbType.DBTYPE_MYSQL:
          r = "`" + col + "`";
          break;
        case DbType.DBTYPE_POSTGRESQL:
          r = "\"" + col + "\"";
          break;
        case DbType.DBTYPE_ORACLE:
          r = "\"" + col.ToUpper() + "\"";
          break;
        case DbType.DBTYPE_SQL:
          r = "[" + col + "]";
          break;
        default:
          r = col;
          break;
      }
      return r;
    }
    /// <summary>
    /// This quotes each element by the same rules as EscapeString and returns a new array the same
    /// length. A null element gives "[]" or similar under most types, but throws under Oracle
    /// because of ToUpper.
    /// </summary>
    public string[] EscapeStrings(DbType dbType, string[] cols) {
      if (cols == null) {
        throw new Exception("OdbcUtil.Escape cols is null");
      }

      string[] r = new string[cols.Length];

      switch (dbType) {
        case DbType.DBTYPE_ACCESS:

          for (int i = 0; i < cols.Length; ++i) {
            r[i] = "[" + cols[i] + "]";
          }
          break;
        case DbType.DBTYPE_MYSQL:
          for (int i = 0; i < cols.Length; ++i) {
            r[i] = "`" + cols[i] + "`";
          }
          break;
        case DbType.DBTYPE_POSTGRESQL:
          for (int i = 0; i < cols.Length; ++i) {
            r[i] = "\"" + cols[i] + "\"";
          }
          break;
        case DbType.DBTYPE_ORACLE:
          for (int i = 0; i < cols.Length; ++i) {
            r[i] = "\"" + cols[i].ToUpper() + "\"";
          }
          break;
        case DbType.DBTYPE_SQL:

          for (int i = 0; i < cols.Length; ++i) {
            r[i] = "[" + cols[i] + "]";
          }
          break;
        default:
          Array.Copy(cols, r, cols.Length);
          break;
      }
      return r;
    }
    /// <summary>
    /// The cached adapter is built around _cmd and is held until Close or until the caller disposes
    /// it.
    /// </summary>
    private DbDataAdapter _dbDataAdapter;
    private DbCommandBuilder _commandBuilder;

    /// <summary>
    /// The adapter is built only once, but it wraps the shared _cmd, so later calls just rewrite
    /// that command's text and parameters and return the same adapter running the new query. The
    /// command builder generates update statements from that query, and any leftover builder is
    /// disposed before it is replaced.
    /// </summary>
    public DbDataAdapter QueryBindToDataAdapter(string sql, Dictionary<string, object> param = null) {

      _cmd.Parameters.Clear();
      _cmd.CommandText = sql;
      _cmd.CommandTimeout = 600;
      if (param != null) {

        foreach (var kp in param) {
          if (kp.Value == null) {
            _cmd.Parameters.Add(MakeParameter(kp.Key, DBNull.Value));
          }
          else {
            _cmd.Parameters.Add(MakeParameter(kp.Key, convertParameterValue(kp.Value)));
          }
        }

      }
      if (_dbDataAdapter == null) {
        _dbDataAdapter = MakeDataAdapter(_cmd);
        if (_commandBuilder != null) {
          _commandBuilder.Dispose();
        }
        _commandBuilder = MakeCommandBuilder(_dbDataAdapter);
        // This handler clears the cached adapter once the caller disposes it, so the next call
        // builds a new one. It is added once, to the adapter just made.
        _dbDataAdapter.Disposed += (object sender, EventArgs args) => {
          //關閉 CommandBuilder
          if (_commandBuilder != null) {
            _commandBuilder.Dispose();
          }
          _dbDataAdapter = null;
          _commandBuilder = null;
        };
      }
      return _dbDataAdapter;
    }

    /// <summary>
    /// Each call gets its own connection and command, so the adapter does not depend on Open or on
    /// the shared command. The caller owns it: only disposing the adapter releases the builder,
    /// command and connection. No timeout is set here.
    /// </summary>
    public DbDataAdapter NewDataAdapter(string sql, Dictionary<string, object> param = null) {
      DbConnection conn = MakeConnection();
      DbCommand cmd = conn.CreateCommand();
      
      cmd.Parameters.Clear();
      cmd.CommandText = sql;

      if (param != null) {
        foreach (var kp in param) {
          if (kp.Value == null) {
            cmd.Parameters.Add(MakeParameter(kp.Key, DBNull.Value));
          }
          else {
            cmd.Parameters.Add(MakeParameter(kp.Key, convertParameterValue(kp.Value)));
          }
        }
      }
      DbDataAdapter DBDataAdpter = MakeDataAdapter(cmd);
      DbCommandBuilder commandBuilder = MakeCommandBuilder(DBDataAdpter);
      DBDataAdpter.Disposed += (object sender, EventArgs args) => {
        //關閉 CommandBuilder
        if (commandBuilder != null) {
          commandBuilder.Dispose();
        }
        if (cmd != null) {
          cmd.Dispose();
        }
        if (conn != null) {
          conn.Close();
          conn.Dispose();
        }
        cmd = null;
        conn = null;
        DBDataAdpter = null;
        commandBuilder = null;
      };
      return DBDataAdpter;
    }

    /// <summary>
    /// This and the schema checks below use the shared connection, so Open must have been called.
    /// </summary>
    public DataTable GetSchemaTable() {
      return _conn.GetSchema("Tables");
    }
    public DataTable GetSchema() {
      return _conn.GetSchema();
    }
    /// <summary>
    /// The restriction array is catalog, schema and table name in that order, so only the name is
    /// filtered.
    /// </summary>
    public bool IsTableExist(string tableName) {
      return _conn.GetSchema("Tables", new string[] { null, null, tableName }).Rows.Count > 0;
    }

    /// <summary>
    /// This loads the whole COLUMNS schema and then filters the rows in memory with
    /// DataTable.Select.
    /// </summary>
    public bool IsTableColumnExist(string tableName, string column) {
      return _conn.GetSchema("COLUMNS").Select("TABLE_NAME='" + tableName + "' AND COLUMN_NAME='" + column + "'").Length > 0;
    }
  }

}
