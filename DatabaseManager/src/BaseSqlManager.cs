/*
 * Defines the DbType tags and the ISqlManager contract. BaseSqlManager implements that contract
 * over one connection and one shared command, which subclasses supply through the abstract factory
 * methods. Open must run first: it builds the connection and command when they are missing and
 * opens the connection. Each query method resets the shared command's text and refills its
 * parameters, so calls are strictly one after another. A transaction rides on that command until
 * Commit or Rollback detaches it. QueryBindToDataAdapter caches one adapter on the shared command,
 * while NewDataAdapter builds a separate connection that lives until the adapter is disposed.
 * Close, also reached through Dispose, releases all of these so Open can start again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Data.Odbc;
using System.Data.OleDb;
using ADODB;
using System.Dynamic;

namespace DatabaseManager
{
    /// <summary>
    /// EscapeString and EscapeStrings use these values to pick a quoting style. DBTYPE_NONE and
    /// DBTYPE_MONGODB have no case there, so their names pass through unquoted.
    /// </summary>
    public enum DbType
    {
        DBTYPE_NONE = -1,
        DBTYPE_ACCESS = 0,
        DBTYPE_SQL = 1,
        DBTYPE_MYSQL = 12,
        DBTYPE_ORACLE = 13,
        DBTYPE_POSTGRESQL = 14,
        DBTYPE_MONGODB = 15,
    }

    /// <summary>
    /// Implemented by BaseSqlManager. Open must be called before the query, schema and transaction
    /// members, which all use the open connection.
    /// </summary>
    public interface ISqlManager : IDisposable
    {
        /******************** connectino ******************************/
        bool beConnected { get; }
        void Open();
        void Close();
        void BeginTransaction();
        void Commit();
        void Rollback();

        /// <summary>
        /// 未知 欄位名稱的 object 
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        Object ExecuteScalar(String sql);


        /// <summary>
        /// 當用到 parameter 需要做 inverter 轉換成  下面的欄位名稱
        /// 為了 地方分行的需要 ， 將欄位值 轉換
        /// </summary>
        /// <param name="converter"></param>
        void ApplyParameterValueConverter(Func<Object, Object> converter);

        /******************** select ******************************/
        /// <summary>
        /// Return affectedd row count
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        Int32 ExecuteNonQuery(String sql, Dictionary<String, Object> param = null);
        Dictionary<String, Object> ExecuteQuerySingleResult(String sql, Dictionary<String, Object> param = null);
        List<Dictionary<String, Object>> ExecuteQueryMultiResult(String sql, Dictionary<String, Object> param = null);
        Dictionary<String, Type> GetTableColumn(String TableName, out List<String> AutoIncrementColumn);

        /// <summary>
        /// Get What kind of DBMS behind this connection
        /// from https://social.msdn.microsoft.com/Forums/zh-TW/f8af591c-cd78-467e-9701-165b7b504eaf/is-the-optional-ltfieldgtvaluetype-in-schema-listmetadata-to-get-the-original-definition-of-a?forum=adodotnetdataproviders
        /// </summary>
        /// <returns></returns>
        String DBMSName(out bool result);
        /// <summary>
        /// 顯示名稱加上 跳脫符號
        /// </summary>
        /// <param name="dbType"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        String EscapeString(DbType dbType, String col);
        /// <summary>
        /// 顯示名稱加上 跳脫符號
        /// </summary>
        /// <param name="dbType"></param>
        /// <param name="cols"></param>
        /// <returns></returns>
        String[] EscapeStrings(DbType dbType, String[] cols);

        DataTable GetSchemaTable();
        DataTable GetSchema();
        Boolean IsTableExist(String tableName);

        Boolean IsTableColumnExist(String tableName, String column);

        DbDataAdapter QueryBindToDataAdapter(String sql, Dictionary<String, Object> param = null);
        /// <summary>
        /// 因為 用了 using 要找到 另一份 cmd 類型 執行 ， 不會影響 原來的 connection cmd  值
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        DbDataAdapter NewDataAdapter(String sql, Dictionary<String, Object> param = null);

        void Insert<T>(String tableName, T vo) where T : class;

        // 特別ODBC 
        bool CheckIsMongo();
    }


    /// <summary>
    ///    BaseSql DB connection & DB typ in Namespace  DatabaseManager
    /// </summary>
    public abstract class BaseSqlManager : ISqlManager
    {
        // 這是 mariaDB 特別的驅動模式 機制 ODBC 習慣上  DLL 稱為 Mongo , 就沿用自己在習慣的命名
        public Boolean IsMongo = false;
        /// <summary>
        /// Null until Open calls _Init, and set back to null by Close.
        /// </summary>
        private DbConnection _conn;
        /// <summary>
        /// The single command reused by every query method on this object; it also carries the
        /// current transaction.
        /// </summary>
        private DbCommand _cmd;
        /// <summary>
        /// Set through ApplyParameterValueConverter and applied only to non-null parameter values.
        /// </summary>
        private Func<Object, Object> _converter;

        #region abstract methods

        // T AS IDbConnection
        protected abstract DbConnection MakeConnection();

        // T AS IDataParameter
        protected abstract DbParameter MakeParameter(String key, Object value);

        /// <summary>
        /// When do Database connection , Return
        ///        for OleDB type ,   Format : Provider=Microsoft.Jet.OLEDB.4.0;Data Source=testDB.mdb
        ///        for ODBC  type ,   Format : DSN=testDB;uid=;pwd=;
        /// </summary>
        /// <returns></returns>
        protected abstract string GetDSNConnectionString();

        // T AS IDataAdapter
        protected abstract DbDataAdapter MakeDataAdapter(DbCommand cmd);

        // T As IDbCommandBuilder
        protected abstract DbCommandBuilder MakeCommandBuilder(DbDataAdapter adapter);
        #endregion

        public BaseSqlManager()
        {
            _conn = null;
            _cmd = null;
            _converter = null;
            _dbDataAdapter = null;
        }

        //ETC  Tool methods

        /// <summary>
        /// check database type , ref to https://social.msdn.microsoft.com/Forums/zh-TW/f8af591c-cd78-467e-9701-165b7b504eaf/is-the-optional-ltfieldgtvaluetype-in-schema-listmetadata-to-get-the-original-definition-of-a?forum=adodotnetdataproviders
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public String DBMSName(out bool result)
        {
            // Probes the database through a separate ADO COM connection, not _conn, so it works
            // without Open. The return value is only a DBMS name when result is true: with no
            // connection string it returns "" and false, and on any exception it returns the
            // exception message and false.
            try
            {
                result = false;
                String constr = GetDSNConnectionString();
                if (String.IsNullOrEmpty(constr) || constr.Trim().Length == 0)
                {
                    return "";
                }
                ConnectionClass conn = new ConnectionClass();
                // Empty user id, empty password and option 0; the credentials come from the
                // connection string itself.
                conn.Open(constr, "", "", 0);
                String res = conn.Properties["DBMS Name"].Value.ToString();
                conn.Close();
                result = true;
                return res;
            }
            catch (Exception ex)
            {
                result = false;
                return ex.Message;
            }            
        }


        /// <summary>
        /// The command is created from the connection, so the two stay paired until Close drops
        /// both.
        /// </summary>
        private void _Init()
        {
            _conn = MakeConnection();
            _cmd = _conn.CreateCommand();
        }




        /******************** connectino ******************************/

        public Boolean beConnected   { get { return _conn != null && _conn.State == System.Data.ConnectionState.Open; } }

        public void BeginTransaction()
        {
            // Needs an open connection. Because the transaction is attached to the shared command,
            // every later call that uses that command runs inside it. NewDataAdapter and Insert
            // work on their own connection and stay outside it.
            _cmd.Transaction = _conn.BeginTransaction();
        }

        public void Close()
        {
            // Disposes the adapter and command builder before the command, and the command before
            // the connection they depend on.
            if (_dbDataAdapter != null) _dbDataAdapter.Dispose();
            if (_commandBuilder != null) _commandBuilder.Dispose();
            if (_cmd != null) _cmd.Dispose();
            if (_conn != null)
            {
                _conn.Close();                
                _conn.Dispose();
            }
            // Clearing the references lets a later Open rebuild everything through _Init.
            _cmd = null ; _conn = null; _dbDataAdapter = null; _commandBuilder = null;
        }

        public void Commit()
        {
            // The finished transaction is disposed and taken off the command, so later commands
            // run outside it.
            if (_cmd.Transaction != null)
            {
                DbTransaction transaction = _cmd.Transaction;
                transaction.Commit();
                transaction.Dispose();
                _cmd.Transaction = null;
            }
        }

        // Need to dispose managed resources here .
        public void Dispose()
        {
            // Dispose of the managed and unmanaged resources.
            Dispose(true);

            // Tell the garbage collector that the object doesn't require any
            // cleanup when collected since Dispose was called explicitly.
            GC.SuppressFinalize(this);
        }

        // Track whether Dispose has been called.
        private bool disposed = false;


        /// <summary>
        /// Calls Dispose(false), which skips Close, so the connection and command are left to their
        /// own finalization.
        /// </summary>
        ~BaseSqlManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Close runs only on the first explicit Dispose; the flag is set on every path, so later
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.                
                    Close();
                }

                // Note that this is not thread safe.
                // Another thread could start disposing the object
                // after the managed resources are disposed,
                // but before the disposed flag is set to true.
                // If thread safety is necessary, it must be
                // implemented by the client.
            }
            disposed = true;
        }



        /******************** select ******************************/
        // Parameter Converter
        public void ApplyParameterValueConverter(Func<Object, Object> converter)
        {
            _converter = converter;
        }
        /// <summary>
        /// With no converter set, the value passes through unchanged.
        /// </summary>
        private Object convertParameterValue(Object src)
        {
            if (_converter != null)
            {
                return _converter(src);
            }
            else return src;
        }

        /// <summary>
        ///  Return AFFECTED ROWS of executed query
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public Int32 ExecuteNonQuery(String sql, Dictionary<String, Object> param = null)
        {
            // Clearing is needed because the command is shared; otherwise the previous call's
            // parameters would still be bound.
            _cmd.Parameters.Clear();
            _cmd.CommandText = sql;
            // 600 seconds, i.e. ten minutes, before the provider gives up.
            _cmd.CommandTimeout = 600;
            // Parameters are added in the order the dictionary yields them. OLE DB and ODBC text
            // commands bind by position, so that order must match the "?" markers. A null value
            // becomes DBNull.Value and is never passed to the converter.
            if (param != null)
            {
                foreach (KeyValuePair<String, Object> item in param)
                {
                    if (item.Value == null)
                    {
                        _cmd.Parameters.Add(MakeParameter(item.Key, DBNull.Value));
                    }
                    else
                    {
                        _cmd.Parameters.Add(MakeParameter(item.Key, convertParameterValue(item.Value)));
                    }
                }
            }
            return _cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 取得  DataReader 多筆資料
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public List<Dictionary<String, Object>> ExecuteQueryMultiResult(String sql, Dictionary<String, Object> param = null)
        {
            // Each row becomes a dictionary keyed by column name, with DBNull turned into null. A
            // result with two columns of the same name makes row.Add throw.
            List<Dictionary<String, Object>> res = new List<Dictionary<String, Object>>();
            _cmd.Parameters.Clear();
            _cmd.CommandText = sql;
            _cmd.CommandTimeout = 600;

            if (param != null)
            {
                foreach (KeyValuePair<String, Object> item in param)
                {
                    if (item.Value == null)
                    {
                        _cmd.Parameters.Add(MakeParameter(item.Key, DBNull.Value));
                    }
                    else
                    {
                        _cmd.Parameters.Add(MakeParameter(item.Key, convertParameterValue(item.Value)));
                    }
                }
            }

            // The reader is closed also when reading throws, so the shared connection stays usable.
            using (DbDataReader dr = _cmd.ExecuteReader())
            {
                // No rows gives an empty list, not null.
                while (dr.Read())
                {
                    Dictionary<String, Object> row = new Dictionary<String, Object>();
                    for (int i = 0; i < dr.FieldCount; ++i)
                    {
                        if (dr[i] == DBNull.Value)
                        {
                            row.Add(dr.GetName(i), null);
                        }
                        else
                        {
                            row.Add(dr.GetName(i), dr[i]);
                        }
                    }
                    res.Add(row);
                }
                dr.Close();
            }
            return res;
        }
         
        /// <summary>
        /// 取得  DataReader 一筆資料
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public Dictionary<String, Object> ExecuteQuerySingleResult(String sql, Dictionary<String, Object> param = null)
        {
            // Only the first row is read; any further rows are ignored. With no rows, the empty
            // dictionary is returned rather than null.
            var row = new Dictionary<String, Object>();
            _cmd.Parameters.Clear();
            _cmd.CommandText = sql;
            _cmd.CommandTimeout = 600;

            if (param != null)
            {
                foreach (KeyValuePair<String, Object> item in param)
                {
                    if (item.Value == null)
                    {
                        _cmd.Parameters.Add(MakeParameter(item.Key, DBNull.Value));
                    }
                    else
                    {
                        _cmd.Parameters.Add(MakeParameter(item.Key, convertParameterValue(item.Value)));
                    }
                }
            }

            using (DbDataReader dr = _cmd.ExecuteReader())
            {
                if (dr.Read())
                {
                    for (int i = 0; i < dr.FieldCount; ++i)
                    {
                        if (dr[i] == DBNull.Value)
                        {
                            row.Add(dr.GetName(i), null);
                        }
                        else
                        {
                            row.Add(dr.GetName(i), dr[i]);
                        }
                    }
                }
                dr.Close();
            }
            return row;
        }

        /// <summary>
        /// "where 1 = 0" returns no rows, but the reader still describes every column. KeyInfo asks
        /// the provider to fill key and IsAutoIncrement details in the schema table. TableName is
        /// inserted as given, so quoting is up to the caller, e.g. via EscapeString.
        /// </summary>
        public Dictionary<String, Type> GetTableColumn(String TableName, out List<String> AutoIncrementColumn)
        {
            
            AutoIncrementColumn = new List<string>();
            
            String SqlCmd = String.Format("select * from {0} where 1 = 0", TableName);
            _cmd.CommandText = SqlCmd;
            _cmd.CommandTimeout = 600;

            DbDataReader reader = _cmd.ExecuteReader(System.Data.CommandBehavior.KeyInfo);
            DataTable schemaTable = reader.GetSchemaTable();
            reader.Close();
            Dictionary<String, Type> ColumnNameType = new Dictionary<string, Type>();
            // Each schema row describes one column: its name maps to its .NET type, and
            // auto-increment columns are also listed in the out parameter.
            foreach (DataRow row in schemaTable.Rows)
            {
                Boolean isAI = row.Field<Boolean>("IsAutoIncrement");
                ColumnNameType.Add(row.Field<String>("ColumnName"), row.Field<Type>("DataType"));
                if (isAI)
                {
                    AutoIncrementColumn.Add(row.Field<String>("ColumnName"));
                }
            }

            return ColumnNameType;
        }

        public void Open()
        {
            // Rebuilds the connection and command only when Close has cleared them, so an earlier
            // Open's objects are reused otherwise.
            if( _conn == null  ||  _cmd == null ){ _Init(); }
           if (_conn != null) { _conn.Open(); }
        }

        public void Rollback()
        {
            // Like Commit, it does nothing without a transaction and detaches the finished one
            // from the shared command.
            if (_cmd.Transaction != null)
            {
                DbTransaction transaction = _cmd.Transaction;
                transaction.Rollback();
                transaction.Dispose();
                _cmd.Transaction = null;
            }
        }

        public Object ExecuteScalar(String sql)
        {
            // Returns the first column of the first row, taking whatever parameters are already on
            // the shared command.
            _cmd.CommandText = sql;
            return _cmd.ExecuteScalar();
        }

        public String EscapeString(DbType dbType, String col)
        {
            // Null throws. Any other string is wrapped without inspection, e.g. "name" becomes
            // "[name]" for Access and SQL Server, "`name`" for MySQL, "\"name\"" for PostgreSQL
            // and "\"NAME\"" for Oracle, which is also upper-cased.
            if (col == null)
            {
                throw new Exception("OdbcUtil.Escape col is null");
            }
            String res = "";
            switch (dbType)
            {

                case DbType.DBTYPE_ACCESS: res = "[" + col + "]"; break;
                case DbType.DBTYPE_MYSQL: res = "`" + col + "`"; break;
                case DbType.DBTYPE_POSTGRESQL: res = "\"" + col + "\""; break;
                case DbType.DBTYPE_ORACLE: res = "\"" + (col.ToUpper()) + "\""; break;
                case DbType.DBTYPE_SQL: res = "[" + col + "]"; break;
                default: res = col; break;
            }
            return res;
        }

        public String[] EscapeStrings(DbType dbType, String[] cols)
        {
            if (cols == null)
            {
                throw new Exception("OdbcUtil.Escape cols is null");
            }

            // Same quoting as EscapeString, applied per element into a new array of equal length.
            // The input array is left untouched, and for Oracle a null element throws from
            // ToUpper.
            String[] res = new String[cols.Length];
            switch (dbType)
            {
                case DbType.DBTYPE_ACCESS:
                    for (int i = 0; i < cols.Length; i++)
                        res[i] = "[" + cols[i] + "]";
                    break;
                case DbType.DBTYPE_MYSQL:
                    for (int i = 0; i < cols.Length; i++)
                        res[i] = "`" + cols[i] + "`";
                    break;
                case DbType.DBTYPE_POSTGRESQL:
                    for (int i = 0; i < cols.Length; i++)
                        res[i] = "\"" + cols[i] + "\"";
                    break;
                case DbType.DBTYPE_ORACLE:
                    for (int i = 0; i < cols.Length; i++)
                        res[i] = "\"" + (cols[i].ToUpper()) + "\"";
                    break;
                case DbType.DBTYPE_SQL:
                    for (int i = 0; i < cols.Length; i++)
                        res[i] = "[" + cols[i] + "]";
                    break;
                default:
                    Array.Copy(cols, res, cols.Length);
                    break;
            }
            return res;
        }


        /// <summary>
        /// Cached by QueryBindToDataAdapter and released by Close or by disposing the adapter.
        /// </summary>
        private DbDataAdapter _dbDataAdapter;
        /// <summary>
        /// Builds from the cached adapter's select, and is always replaced together with that
        /// adapter.
        /// </summary>
        private DbCommandBuilder _commandBuilder;

        /// <summary>
        /// Query 取得的DataAdapter 不釋放，接下來的  再做 QueryBindToDataAdapter 時，就需要用同一份，否則取TABLE會失敗的問題
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public DbDataAdapter QueryBindToDataAdapter(String sql, Dictionary<String, Object> param = null)
        {
            _cmd.Parameters.Clear();
            _cmd.CommandText = sql;
            if (param != null)
            {
                foreach (KeyValuePair<String, Object> item in param)
                {
                    if (item.Value == null)
                    {
                        _cmd.Parameters.Add(MakeParameter(item.Key, DBNull.Value));
                    }
                    else
                    {
                        _cmd.Parameters.Add(MakeParameter(item.Key, convertParameterValue(item.Value)));
                    }
                }
            }

            // The adapter wraps the shared command itself, so later calls that change _cmd also
            // change the cached adapter's select command.
            if (_dbDataAdapter == null)
            {
                    _dbDataAdapter = MakeDataAdapter(_cmd);
                    if (_commandBuilder != null) { _commandBuilder.Dispose(); };
                    // The builder derives insert, update and delete commands from the adapter's
                    // select, which lets Update write back changes.
                    _commandBuilder = MakeCommandBuilder(_dbDataAdapter);
            }

            // When the caller disposes the adapter, the cache is cleared so the next call builds a
            // fresh adapter and builder.
            _dbDataAdapter.Disposed += (sender , args ) => {

                if (_commandBuilder != null) { _commandBuilder.Dispose(); };                
                _dbDataAdapter = null;
                _commandBuilder = null;
            };
            return _dbDataAdapter;
       }

        /// <summary>
        ///  Execute Query and get table object , will "USE NEW CONNECTION & Command" and Release after End 
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public DbDataAdapter NewDataAdapter(String sql, Dictionary<String, Object> param = null)
        {
            // Fill opens and closes this closed connection itself, so the query runs apart from
            // the shared connection and any transaction on it.
            DbConnection NewConn = MakeConnection();
            DbCommand  NewCmd = NewConn.CreateCommand();

            NewCmd.Parameters.Clear();
            NewCmd.CommandText = sql;

            if (param != null)
            {
                foreach (KeyValuePair<String, Object> item in param)
                {
                    if (item.Value == null)
                    {
                        NewCmd.Parameters.Add(MakeParameter(item.Key, DBNull.Value));
                    }
                    else
                    {
                        NewCmd.Parameters.Add(MakeParameter(item.Key, convertParameterValue(item.Value)));
                    }
                }
            }

            DbDataAdapter NewDataAdapter = MakeDataAdapter(NewCmd);
            DbCommandBuilder NewCommandBuilder = MakeCommandBuilder(NewDataAdapter);

            // Disposing the returned adapter, e.g. with using, is what closes and releases this
            // extra connection, command and builder.
            NewDataAdapter.Disposed += (sender, args) => {
                if (NewCommandBuilder != null) { NewCommandBuilder.Dispose(); }
                if (NewCmd != null)  NewCmd.Dispose(); 

                if (NewConn != null)
                {
                    NewConn.Close();
                    NewConn.Dispose();
                }
                NewCmd = null; NewConn = null; NewDataAdapter = null; NewCommandBuilder = null;
            };
            return NewDataAdapter;
        }

        public DataTable GetSchemaTable()
        {
            // Needs Open first, since _conn is null before it.
            return _conn.GetSchema("Tables");
        }
        public DataTable GetSchema()
        {
            return _conn.GetSchema();
        }

        public Boolean IsTableExist(String tableName)
        {
            // The restriction array is catalog, schema, table name; null entries match anything,
            // so any table with that name in any schema counts.
            return _conn.GetSchema("Tables", new String[] { null, null, tableName }).Rows.Count > 0;
        }

        public Boolean IsTableColumnExist(String tableName , String column)
        {
            // Fetches the whole column collection, then filters it in memory by table and column
            // name.
            return _conn.GetSchema("COLUMNS").Select("TABLE_NAME='" + tableName + "' AND COLUMN_NAME='" + column + "'").Length > 0;
        }

        public void Insert<T>(String tableName, T vo) where T : class
        {
            HashSet<String> columnsName = new HashSet<String>();
            // Needs an open shared connection for the schema read; the insert itself goes through
            // NewDataAdapter's own connection.
            DataTable metaInfoColumn = _conn.GetSchema("COLUMNS");
            var rows = metaInfoColumn.Select("TABLE_NAME='" + tableName + "'");
            foreach (DataRow row in rows)
            {
                // Column 3 of the COLUMNS schema is the column name, after catalog, schema and
                // table name.
                columnsName.Add(row[3].ToString());
            }
            // 20181123  放這個目的是  http://dotnet.mykb.cn/question/1332143.html
            using (DbDataAdapter da = NewDataAdapter("SELECT * FROM " + tableName, null))
            {
                // This null check comes after the schema read and the adapter creation, and the
                // using block still releases the adapter's connection when it throws.
                if (vo == null) throw new Exception("[BaseSqlManager.Insert] object vo cannot be null");
                DataTable dt = new DataTable();
                // Loads every existing row of the table, since the select has no filter.
                da.Fill(dt);
                DataRow dr = dt.NewRow();
                // Only properties whose names exactly match a column name are copied; other
                // columns keep their default in the new row.
                vo.GetPropertiesName().ToList().ForEach(propName =>
                {
                    if (columnsName.Contains(propName))
                    {
                        // DataRow takes no null, so a null property is stored as DBNull.Value.
                        dr[propName] = vo.GetPropertyValue(propName) ?? DBNull.Value;
                    }
                });
                dt.Rows.Add(dr);
                // Update sends only the added row, using the insert command derived by the
                // adapter's command builder.
                da.Update(dt);
            }
        }


        public Boolean CheckIsMongo()
        {
            // Reads the public IsMongo field, which nothing in this class sets.
            return this.IsMongo;
        }
    }
}
