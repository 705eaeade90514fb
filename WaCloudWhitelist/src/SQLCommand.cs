/*
 * Runs SQL through whichever ISQLFactory T names: each SQLCommand<T> is a per-type singleton
 * holding one connection string set by Init, and every call opens its own connection, runs, and
 * disposes it. FetchRow hands a reader to a callback, the Query overloads run scalar or batched
 * statements, and Call and CallMultiRows run stored procedures whose parameters come from a
 * SQLContractBase. A contract fills its SQLContractInfoImp through AddInfo, SQLCommand turns those
 * entries into input and output parameters, and Call copies output values back so GetResultByKey
 * can read them. Most database errors are logged and reported by a false return or an untouched
 * result instead of being thrown.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Data.Common;

namespace WaCloudWhitelist
{
    /// <summary>
    /// Each closed type, such as SQLCommand&lt;OdbcSQLFactory&gt;, has its own Instance and its own
    /// connection string, so Init has to be called once for each factory type used.
    /// </summary>
    public class SQLCommand<T> where T : ISQLFactory, new()
    {
        private bool _beSetConnectionStr = false;
        private string _dbConnectionStr = "";
        static public SQLCommand<T> Instance { get; private set; }
        public bool beInit { get { return _beSetConnectionStr; } }
        /// <summary>
        /// The static constructor runs once per closed generic type, before Instance is first read,
        /// and is the only place the private constructor is called.
        /// </summary>
        static SQLCommand()
        {
            Instance = new SQLCommand<T>();
        }
        private SQLCommand()
        {
            _beSetConnectionStr = false;
            _dbConnectionStr = "";
        }
        /// <summary>
        /// Init may be called again; a later call replaces the connection string for every user of
        /// this Instance.
        /// </summary>
        public void Init(string dbConnectionStr)
        {
            _dbConnectionStr = dbConnectionStr;
            _beSetConnectionStr = true;
        }
        /// <summary>
        /// Returns false both when the column is absent and when the connection cannot be opened,
        /// so false alone does not prove the column is missing.
        /// </summary>
        public bool IsColumnExist(string tableName, string colName)
        {
            _AssertAreadySetConnectionStr();
            T factory = new T();
            DbConnection connection = factory.CreateConnection(_dbConnectionStr);
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                Singleton<WaLogger>.Instance.Warn("[SQLCommand.EachData] connection.Open() fail!");
                Singleton<WaLogger>.Instance.Warn("[SQLCommand.EachData] " + ex.Message);
                connection.Dispose();

                return false;
            }
            try
            {
                // GetSchema("COLUMNS") returns one row per column of every table the provider
                // reports; DataTable.Select filters it by an expression built from the two names,
                // and any matching row gives true.
                System.Data.DataTable COLUMNS = connection.GetSchema("COLUMNS");
                return COLUMNS.Select("TABLE_NAME='" + tableName + "' AND COLUMN_NAME='" + colName + "'").Length != 0;
            }
            finally
            {
                connection.Dispose();
            }
        }

        #region fech result callback function
        /// <summary>
        /// The callback gets the reader once, before any row is read, and must call Read itself;
        /// the reader is disposed as soon as the callback returns, so it must not be kept.
        /// </summary>
        public void FetchRow(string sqlScript, DbParameter[] param, Action<DbDataReader> eachCallback)
        {
            _AssertAreadySetConnectionStr();
            // An empty script, like a failed open or a failed command, returns without any error
            // reaching the caller; only the log shows it.
            if (sqlScript.Length == 0)
                return;

            T factory = new T();
            DbConnection connection = factory.CreateConnection(_dbConnectionStr);
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                Singleton<WaLogger>.Instance.Error("[SQLCommand.EachData] connection.Open() fail!");
                Singleton<WaLogger>.Instance.Error("[SQLCommand.EachData] " + ex.Message);
                connection.Dispose();

                return;
            }
            DbCommand dbCommand = factory.CreateCommand(sqlScript, connection);
            try
            {
                // Null entries in param are skipped, so callers can pass an array with optional
                // slots left empty.
                if (param != null && param.Length != 0)
                {
                    for (int i = 0; i < param.Length; i++)
                    {
                        if (param[i] != null)
                            dbCommand.Parameters.Add(param[i]);
                    }
                }
                using (DbDataReader reader = dbCommand.ExecuteReader())
                {
                    eachCallback.Invoke(reader);
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the callback also land here and are logged with the
                // script instead of being passed to the caller.
                Singleton<WaLogger>.Instance.Error("[SQLCommand.EachData] " + ex.Message + "_" + sqlScript);
            }
            finally
            {
                dbCommand.Dispose();
                connection.Dispose();
            }
        }
        /// <summary>
        /// Same flow as the overload above, without parameters.
        /// </summary>
        public void FetchRow(string sqlScript, Action<DbDataReader> eachCallback)
        {
            _AssertAreadySetConnectionStr();
            if (sqlScript.Length == 0)
                return;

            T factory = new T();
            DbConnection connection = factory.CreateConnection(_dbConnectionStr);
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                Singleton<WaLogger>.Instance.Error("[SQLCommand.EachData] connection.Open() fail!");
                Singleton<WaLogger>.Instance.Error("[SQLCommand.EachData] " + ex.Message);
                connection.Dispose();

                return;
            }
            DbCommand dbCommand = factory.CreateCommand(sqlScript, connection);
            try
            {
                using (DbDataReader reader = dbCommand.ExecuteReader())
                {
                    eachCallback.Invoke(reader);
                }
            }
            catch (Exception ex)
            {
                Singleton<WaLogger>.Instance.Error("[SQLCommand.EachData] " + ex.Message + "_" + sqlScript);
            }
            finally
            {
                dbCommand.Dispose();
                connection.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// query method for NO DATA answer
        /// result == null means query fail, result is NULLABLE
        /// </summary>
        /// <param name="sqlScript"></param>
        /// <param name="result"></param>
        /// <param name="beLastInsertID"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public bool Query(string sqlScript, out object result, bool beLastInsertID = false, DbParameter[] param = null)
        {
            // result is cleared first, so every false return leaves it null; true with a null
            // result means the command ran but produced no value.
            _AssertAreadySetConnectionStr();
            result = null;
            if (sqlScript.Length == 0)
                return false;

            T factory = new T();
            DbConnection connection = factory.CreateConnection(_dbConnectionStr);
            Boolean beSuccess = false;
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                Singleton<WaLogger>.Instance.Warn("[SQLCommand.Query] connection.Open() fail!");
                Singleton<WaLogger>.Instance.Warn("[SQLCommand.Query] " + ex.Message);
                connection.Dispose();

                return beSuccess;
            }
            // Example: "INSERT INTO t(a) VALUES(?)" with beLastInsertID becomes "INSERT INTO t(a)
            // VALUES(?);SELECT @@IDENTITY"; where the provider runs both as one batch, the insert
            // yields no rows, so ExecuteScalar returns the new identity.
            sqlScript += (beLastInsertID ? ";" + factory.QueryLastInsertID() : "");
            DbCommand dbCommand = factory.CreateCommand(sqlScript, connection);
            if (param != null && param.Length != 0)
            {
                for (int i = 0; i < param.Length; i++)
                {
                    if (param[i] != null)
                        dbCommand.Parameters.Add(param[i]);
                }
            }

            try
            {
                result = dbCommand.ExecuteScalar();
                beSuccess = true;
            }
            catch (Exception ex)
            {
                Singleton<WaLogger>.Instance.Error("[SQLCommand.Query] " + ex.Message);
                Singleton<WaLogger>.Instance.Error("[SQLCommand.Query] cmdString=\"" + sqlScript + "\"");
            }
            finally
            {
                dbCommand.Dispose();
                connection.Dispose();
            }
            return beSuccess;
        }
        /// <summary>
        /// Runs the script and discards any scalar; only success or failure comes back.
        /// </summary>
        public bool Query(string sqlScript, DbParameter[] param = null, bool printError = true)
        {
            _AssertAreadySetConnectionStr();
            if (sqlScript.Length == 0)
                return false;

            T factory = new T();
            DbConnection connection = factory.CreateConnection(_dbConnectionStr);
            Boolean beSuccess = false;
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                Singleton<WaLogger>.Instance.Error("[SQLCommand.Query] connection.Open() fail!");
                Singleton<WaLogger>.Instance.Error("[SQLCommand.Query] " + ex.Message);
                connection.Dispose();

                return beSuccess;
            }
            DbCommand dbCommand = factory.CreateCommand(sqlScript, connection);
            if (param != null && param.Length != 0)
            {
                for (int i = 0; i < param.Length; i++)
                {
                    if (param[i] != null)
                        dbCommand.Parameters.Add(param[i]);
                }
            }
            try
            {
                dbCommand.ExecuteScalar();
                beSuccess = true;
            }
            catch (Exception ex)
            {
                // printError only silences failures of the command itself; a failed open is still
                // logged.
                if (printError)
                {
                    Singleton<WaLogger>.Instance.Error("[SQLCommand.Query] " + ex.Message);
                    Singleton<WaLogger>.Instance.Error("[SQLCommand.Query] cmdString=\"" + sqlScript + "\"");
                }
            }
            finally
            {
                dbCommand.Dispose();
                connection.Dispose();
            }
            return beSuccess;
        }

        /// <summary>
        /// Runs all non-empty scripts in one transaction on one connection: either every statement
        /// is committed or, at the first exception, the transaction is rolled back and false is
        /// returned.
        /// </summary>
        public bool Query(string[] sqlScript)
        {
            _AssertAreadySetConnectionStr();
            if (sqlScript == null || sqlScript.Length == 0)
                return false;
            T factory = new T();
            DbConnection connection = factory.CreateConnection(_dbConnectionStr);
            Boolean beSuccess = false;
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                Singleton<WaLogger>.Instance.Warn("[SQLCommand.Query] connection.Open() fail!");
                Singleton<WaLogger>.Instance.Warn("[SQLCommand.Query] " + ex.Message);
                connection.Dispose();

                return beSuccess;
            }
            // i is declared outside the loop so the catch block can name the statement that
            // failed.
            int i = 0;

            DbTransaction transaction = connection.BeginTransaction();
            try
            {
                for (i = 0; i < sqlScript.Length; i++)
                {
                    // Empty strings are skipped, so they count neither as statements nor as
                    // failures.
                    if (sqlScript[i].Length == 0)
                        continue;
                    using (DbCommand dbCommand = factory.CreateCommand(sqlScript[i], connection))
                    {
                        dbCommand.Transaction = transaction;
                        dbCommand.ExecuteScalar();
                    }

                }

                transaction.Commit();
                beSuccess = true;
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                // After the loop i equals the array length, so a failure in Commit is logged as
                // "commit"; with three scripts, i=3 for a commit error and i=1 when the second
                // statement fails.
                Singleton<WaLogger>.Instance.Error("[SQLCommand.Query] error:" + ex.Message + " cmdString=\"" + (i < sqlScript.Length ? sqlScript[i] : "commit") + "\"");
            }
            finally
            {
                connection.Dispose();
            }
            return beSuccess;
        }

        /// <summary>
        /// Runs methodName as a stored procedure with only the contract's input parameters and
        /// passes the open reader to the callback; output parameters are neither added nor read
        /// back.
        /// </summary>
        public void CallMultiRows(string methodName, SQLContractBase contract, Action<DbDataReader> getResultCallback)
        {
            _AssertAreadySetConnectionStr();
            if (contract == null)
                Singleton<WaLogger>.Instance.Error("[SQLCommand::CallMultiRows] the argument 'SQLContractBase contract' cannot be null");
            if (getResultCallback == null)
                Singleton<WaLogger>.Instance.Error("[SQLCommand::CallMultiRows] the argument 'getResultCallback' cannot be null");

            T factory = new T();
            // AddInfo lets the concrete contract register its parameters into its own
            // SQLContractInfoImp before they become DbParameters; if it uses AddParamInput or
            // AddParamOutput, a second call on the same contract needs ClearData first, or the
            // repeated name throws here, outside the try.
            contract.AddInfo(contract.sqlInfo);
            DbConnection connection = factory.CreateConnection(_dbConnectionStr);

            DbCommand cmd = factory.CreateCommand(methodName, connection);
            cmd.CommandType = CommandType.StoredProcedure;
            _AddInputParams(cmd, contract);
            // Open is inside the try, so a connection failure is logged the same way as a failing
            // procedure and the callback is not invoked.
            try
            {
                // Open connection and execute.
                connection.Open();
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    getResultCallback.Invoke(reader);
                    reader.Close();
                    reader.Dispose();
                }

            }
            catch (Exception ex)
            {
                Singleton<WaLogger>.Instance.Error("[SQLCommand::Call] Failed to ExecuteNonQuery (Command: " + cmd.CommandText + ", exception: " + ex.Message + ").");
            }
            finally
            {
                cmd.Dispose();
                connection.Close();
                connection.Dispose();
            }


        }
        /// <summary>
        /// Runs a stored procedure for its output parameters: the contract's inputs and outputs are
        /// attached, the command runs with ExecuteNonQuery, and output values are copied back into
        /// the contract's result dictionary.
        /// </summary>
        public void Call(string methodName, SQLContractBase contract)
        {
            _AssertAreadySetConnectionStr();
            if (contract == null)
                Singleton<WaLogger>.Instance.Error("[SQLCommand::Call] the argument  'SQLContractBase contract' cannot be null");

            T factory = new T();
            contract.AddInfo(contract.sqlInfo);
            DbConnection connection = factory.CreateConnection(_dbConnectionStr);

            DbCommand cmd = factory.CreateCommand(methodName, connection);
            cmd.CommandType = CommandType.StoredProcedure;
            _AddInputParams(cmd, contract);
            _AddOutputParams(cmd, contract);
            try
            {
                // Open connection and execute.
                connection.Open();
                cmd.ExecuteNonQuery(); //方法無回傳值
                // Reached only after a successful execute; if the procedure fails, the result
                // dictionary keeps the values given to AddParamOutput.
                _UpdateOutputResult(cmd, contract);
            }
            catch (Exception ex)
            {
                Singleton<WaLogger>.Instance.Error("[SQLCommand::Call] Failed to ExecuteNonQuery (Command: " + cmd.CommandText + ", exception: " + ex.Message + ").");
            }
            finally
            {
                cmd.Dispose();
                connection.Close();
                connection.Dispose();
            }

        }
        /// <summary>
        /// Each input entry becomes a parameter typed and sized from the contract, carrying its
        /// stored value.
        /// </summary>
        private void _AddInputParams(DbCommand sqlCommand, SQLContractBase contract)
        {
            SQLContractInfoImp _contractInfo = (SQLContractInfoImp)contract.sqlInfo;

            foreach (KeyValuePair<string, object> pair in _contractInfo.InputData)
            {
                DbParameter param = _CreateSqlParameters(_contractInfo, pair);
                param.Value = pair.Value;
                param.Direction = ParameterDirection.Input;
                sqlCommand.Parameters.Add(param);
            }

        }
        /// <summary>
        /// Output parameters get no Value, so the value stored by AddParamOutput stays only in the
        /// dictionary and is not sent to the database.
        /// </summary>
        private void _AddOutputParams(DbCommand sqlCommand, SQLContractBase contract)
        {
            SQLContractInfoImp _contractInfo = (SQLContractInfoImp)contract.sqlInfo;
            foreach (KeyValuePair<string, object> pair in _contractInfo.GetResult)
            {
                DbParameter param = _CreateSqlParameters(_contractInfo, pair);
                param.Direction = ParameterDirection.Output;
                sqlCommand.Parameters.Add(param);
            }
        }
        /// <summary>
        /// A registered size of 0 means no size: AddParamInput's default 0 picks the two-argument
        /// overload, while a size of 50 picks the overload that sets Size to 50. Both lookups throw
        /// for a name that was never registered.
        /// </summary>
        private DbParameter _CreateSqlParameters(SQLContractInfoImp sqlInfoImp, KeyValuePair<string, object> pair)
        {
            DbParameter param;
            T factory = new T();
            //Check string size in SQL
            if (sqlInfoImp.GetSqlTypeSize(pair.Key) == 0)
                param = factory.CreateParameter(pair.Key, sqlInfoImp.GetSqlType(pair.Key));
            else
                param = factory.CreateParameter(pair.Key, sqlInfoImp.GetSqlType(pair.Key), sqlInfoImp.GetSqlTypeSize(pair.Key));
            return param;
        }
        /// <summary>
        /// Keys are copied into a queue first because writing to GetResult while a foreach walks it
        /// would change the dictionary during enumeration, which throws InvalidOperationException.
        /// </summary>
        private void _UpdateOutputResult(DbCommand sqlCommand, SQLContractBase contract)
        {
            SQLContractInfoImp _contractInfo = (SQLContractInfoImp)contract.sqlInfo;

            Queue<KeyValuePair<string, object>> outputQueue = new Queue<KeyValuePair<string, object>>();
            foreach (KeyValuePair<string, object> pair in _contractInfo.GetResult)
            {
                outputQueue.Enqueue(pair);
            }

            while (outputQueue.Count > 0)
            {
                KeyValuePair<string, object> pair = outputQueue.Dequeue();
                // Each output is read back by the parameter name it was created with in
                // _AddOutputParams.
                _contractInfo.GetResult[pair.Key] = sqlCommand.Parameters[pair.Key].Value;
            }
        }
        /// <summary>
        /// Only logs; it neither throws nor returns early, so the calling method goes on with
        /// whatever connection string is currently set.
        /// </summary>
        private void _AssertAreadySetConnectionStr()
        {
            if (!_beSetConnectionStr || _dbConnectionStr.Length == 0)
            {
                Singleton<WaLogger>.Instance.Error("[SQLCommand]should not execute Init");
            }
        }

    }

    #region sqlcontract

    /// <summary>
    /// Concrete contracts implement AddInfo to register their parameters; after Call, outputs are
    /// read by name through GetResultByKey.
    /// </summary>
    public abstract class SQLContractBase
    {
        private ISQLContractHandle _sqlInfo;
        public SQLContractBase()
        {
            _sqlInfo = new SQLContractInfoImp();
        }
        public abstract void AddInfo(ISQLContractInfo sqlInfo);
        internal Dictionary<string, object> GetResult() { return _sqlInfo.GetResult; }
        public void ClearData()
        {
            _sqlInfo.ClearData();
        }
        /// <summary>
        /// Returns null both for an unknown key and for an output whose value is null.
        /// </summary>
        public object GetResultByKey(string key)
        {
            object val = null;
            GetResult().TryGetValue(key, out val);
            return val;
        }
        /// <summary>
        /// Converts only when the stored value already is a T, so no widening happens: an Int32
        /// output read as GetResultByKey&lt;long&gt; logs a wrong-type warning and returns 0. A
        /// DBNull output also takes the warning path and returns default(T).
        /// </summary>
        public T GetResultByKey<T>(string key)
        {
            object val;
            bool success = GetResult().TryGetValue(key, out val);
            if (success && val is T)
                return (T)Convert.ChangeType(val, typeof(T));
            else if (success)
                Singleton<WaLogger>.Instance.Warn("[SQLContractBase.GetResultByKey<" + typeof(T).Name + ">] wrong type! val.GetType()=" + val.GetType().Name);
            else
                Singleton<WaLogger>.Instance.Warn("[SQLContractBase.GetResultByKey<" + typeof(T).Name + ">] GetResult().TryGetValue fail!");
            return default(T);
        }
        /// <summary>
        /// Exposes the same SQLContractInfoImp the constructor created, so AddInfo and SQLCommand
        /// both work on the contract's single parameter store.
        /// </summary>
        internal ISQLContractInfo sqlInfo { get { return (SQLContractInfoImp)_sqlInfo; } }
    }
    /// <summary>
    /// Keeps input values, output values, and per-name SQL type and size in four dictionaries keyed
    /// by parameter name; type and size entries are shared between inputs and outputs.
    /// </summary>
    public class SQLContractInfoImp : ISQLContractInfo, ISQLContractHandle
    {
        private Dictionary<string, object> _inputData; //dictionary of input parameters
        private Dictionary<string, object> _outputData; //dictionary of output parameters
        private Dictionary<string, int> _sqlTypes; //dictionary of input parameters SQL type    
        private Dictionary<string, int> _sqlTypesSize; //dictionary of input parameters SQL type size
        public SQLContractInfoImp()
        {
            _inputData = new Dictionary<string, object>();
            _outputData = new Dictionary<string, object>();
            _sqlTypes = new Dictionary<string, int>();
            _sqlTypesSize = new Dictionary<string, int>();
        }
        /// <summary>
        /// sqlType is the provider enum value the factory will cast (OdbcType or OleDbType); a
        /// sqlTypeSize of 0 means no size is set.
        /// </summary>
        public void AddParamInput(string name, object value, int sqlType, int sqlTypeSize = 0)
        {
            _AssertColNameSuccess(name);
            _inputData[name] = value;
            _sqlTypes[name] = sqlType;
            _sqlTypesSize[name] = sqlTypeSize;
        }
        public void AddParamOutput(string name, object value, int sqlType, int sqlTypeSize = 0)
        {
            _AssertColNameSuccess(name);
            _outputData[name] = value;
            _sqlTypes[name] = sqlType;
            _sqlTypesSize[name] = sqlTypeSize;
        }
        /// <summary>
        /// A name may be in only one of the two sets, and only once; adding it again throws until
        /// ClearData empties them.
        /// </summary>
        private void _AssertColNameSuccess(string name)
        {
            if (_inputData.ContainsKey(name) || _outputData.ContainsKey(name))
            {
                throw new Exception("[SQLContractBase::AddParam] already have the same parameter name " + name + " in contract dictionary.");
            }
        }
        internal int GetSqlTypeSize(string name)
        {
            if (!_sqlTypesSize.ContainsKey(name))
                throw new Exception("[SQLContractInfo::GetSqlTypeSize] Unknow sql type size name = " + name);
            return _sqlTypesSize[name];
        }
        internal Dictionary<string, object> InputData { get { return _inputData; } }
        /// <summary>
        /// Clears all four dictionaries together so no type or size entry outlives its parameter,
        /// which lets the same contract be filled again.
        /// </summary>
        public void ClearData()
        {
            _inputData.Clear();
            _outputData.Clear();
            _sqlTypes.Clear();
            _sqlTypesSize.Clear();
        }
        public int GetSqlType(string name)
        {
            if (!_sqlTypes.ContainsKey(name))
                throw new Exception("[SQLContractInfo::GetSqlType] Unknow sql type name = " + name);
            return _sqlTypes[name];
        }
        /// <summary>
        /// Holds the output dictionary: AddParamOutput's values before a Call, and the procedure's
        /// output values after a successful one.
        /// </summary>
        public Dictionary<string, object> GetResult { get { return _outputData; } }
    }
    #endregion
}
