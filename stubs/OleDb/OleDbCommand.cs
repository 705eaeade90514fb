// Stand-in for the Jet OLE DB provider's command, parameters, data adapter and command builder
// (see OleDbConnection.cs): each hands on to its System.Data.Odbc counterpart.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Odbc;

namespace System.Data.OleDb
{
    internal sealed class OleDbCommand : DbCommand
    {
        internal readonly OdbcCommand Odbc = new OdbcCommand();
        private readonly OleDbParameterCollection _parameters = new OleDbParameterCollection();
        private OleDbConnection _connection;
        private OleDbTransaction _transaction;

        public OleDbCommand() { }

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            _connection = connection;
        }

        public new OleDbParameterCollection Parameters { get { return _parameters; } }

        public new OleDbDataReader ExecuteReader() { return new OleDbDataReader(Bind().ExecuteReader()); }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get { return Odbc.CommandTimeout; } set { Odbc.CommandTimeout = value; } }
        /// <summary>
        /// CommandType is stored but never handed to the ODBC command, so every command runs as
        /// text; the provider's command honours StoredProcedure and TableDirect.
        /// </summary>
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get { return _connection; } set { _connection = (OleDbConnection)value; } }
        protected override DbParameterCollection DbParameterCollection { get { return _parameters; } }
        protected override DbTransaction DbTransaction { get { return _transaction; } set { _transaction = (OleDbTransaction)value; } }

        public override void Cancel() { Odbc.Cancel(); }
        /// <summary>
        /// Does nothing here, where the provider's Prepare prepares the statement on the data
        /// source.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new OleDbParameter(); }

        /// <summary>
        /// The ODBC command as this command stands now: SQLite's SQL, the parameters in their
        /// order (Jet binds by position), the connection, and the transaction while it is open.
        /// </summary>
        internal OdbcCommand Bind()
        {
            Odbc.Connection = _connection == null ? null : _connection.Odbc;
            Odbc.Transaction = _transaction == null || _transaction.Connection == null ? null : _transaction.Odbc;
            Odbc.CommandText = JetSql.ToSqlite(CommandText, Odbc);
            Odbc.Parameters.Clear();
            foreach (OleDbParameter parameter in _parameters)
                Odbc.Parameters.Add(new OdbcParameter(parameter.ParameterName, parameter.Value ?? DBNull.Value));
            return Odbc;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return new OleDbDataReader(Bind().ExecuteReader(behavior)); }
        public override int ExecuteNonQuery() { return Bind().ExecuteNonQuery(); }
        public override object ExecuteScalar() { return Bind().ExecuteScalar(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Odbc.Dispose();
            base.Dispose(disposing);
        }
    }

    internal sealed class OleDbParameter : DbParameter
    {
        public OleDbParameter() { }

        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public OleDbParameter(string name, OleDbType dataType)
        {
            ParameterName = name;
            OleDbType = dataType;
        }

        public OleDbParameter(string name, OleDbType dataType, int size) : this(name, dataType)
        {
            Size = size;
        }

        // Kept as given; the value's own type decides how it binds.
        public OleDbType OleDbType { get; set; }

        /// <summary>
        /// DbType only stores its value and ResetDbType does nothing, whereas on the provider's
        /// parameter DbType and OleDbType change together.
        /// </summary>
        public override DbType DbType { get; set; }
        /// <summary>
        /// Direction and Size are stored, but Bind passes on only the name and value, so output
        /// parameters never receive values here, unlike the provider's.
        /// </summary>
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }
        public override void ResetDbType() { }
    }

    // The numbers are OLE DB's; code casts them from int.
    internal enum OleDbType
    {
        Integer = 3,
        WChar = 130,
        DBTimeStamp = 135,
        VarChar = 200,
        VarWChar = 202
    }

    internal sealed class OleDbParameterCollection : DbParameterCollection
    {
        private readonly List<OleDbParameter> _items = new List<OleDbParameter>();

        public override int Count { get { return _items.Count; } }
        public override object SyncRoot { get { return ((ICollection)_items).SyncRoot; } }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }

        public override int Add(object value) { _items.Add((OleDbParameter)value); return _items.Count - 1; }
        public OleDbParameter Add(OleDbParameter value) { _items.Add(value); return value; }
        public OleDbParameter Add(string name, OleDbType dataType) { return Add(new OleDbParameter(name, dataType)); }
        public OleDbParameter AddWithValue(string name, object value) { return Add(new OleDbParameter(name, value)); }
        public override void AddRange(Array values) { foreach (var value in values) Add(value); }
        public override void Clear() { _items.Clear(); }
        public override bool Contains(object value) { return _items.Contains(value as OleDbParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)_items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
        public override int IndexOf(object value) { return _items.IndexOf(value as OleDbParameter); }
        /// <summary>
        /// Names compare case-sensitively here, whereas the provider's collection also finds a name
        /// that differs only in case.
        /// </summary>
        public override int IndexOf(string parameterName) { return _items.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { _items.Insert(index, (OleDbParameter)value); }
        public override void Remove(object value) { _items.Remove(value as OleDbParameter); }
        public override void RemoveAt(int index) { _items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return _items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return _items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { _items[index] = (OleDbParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { _items[IndexOf(parameterName)] = (OleDbParameter)value; }
    }

    internal sealed class OleDbDataReader : DbDataReader
    {
        private readonly OdbcDataReader _odbc;

        internal OleDbDataReader(OdbcDataReader odbc)
        {
            _odbc = odbc;
        }

        public override object this[int ordinal] { get { return _odbc[ordinal]; } }
        public override object this[string name] { get { return _odbc[name]; } }
        public override int Depth { get { return _odbc.Depth; } }
        public override int FieldCount { get { return _odbc.FieldCount; } }
        public override bool HasRows { get { return _odbc.HasRows; } }
        public override bool IsClosed { get { return _odbc.IsClosed; } }
        public override int RecordsAffected { get { return _odbc.RecordsAffected; } }
        public override void Close() { _odbc.Close(); }
        public override bool GetBoolean(int ordinal) { return _odbc.GetBoolean(ordinal); }
        public override byte GetByte(int ordinal) { return _odbc.GetByte(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return _odbc.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return _odbc.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return _odbc.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override string GetDataTypeName(int ordinal) { return _odbc.GetDataTypeName(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return _odbc.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return _odbc.GetDecimal(ordinal); }
        public override double GetDouble(int ordinal) { return _odbc.GetDouble(ordinal); }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
        public override Type GetFieldType(int ordinal) { return _odbc.GetFieldType(ordinal); }
        public override float GetFloat(int ordinal) { return _odbc.GetFloat(ordinal); }
        public override Guid GetGuid(int ordinal) { return _odbc.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return _odbc.GetInt16(ordinal); }
        public override int GetInt32(int ordinal) { return _odbc.GetInt32(ordinal); }
        public override long GetInt64(int ordinal) { return _odbc.GetInt64(ordinal); }
        public override string GetName(int ordinal) { return _odbc.GetName(ordinal); }
        public override int GetOrdinal(string name) { return _odbc.GetOrdinal(name); }
        public override DataTable GetSchemaTable() { return _odbc.GetSchemaTable(); }
        public override string GetString(int ordinal) { return _odbc.GetString(ordinal); }
        public override object GetValue(int ordinal) { return _odbc.GetValue(ordinal); }
        public override int GetValues(object[] values) { return _odbc.GetValues(values); }
        public override bool IsDBNull(int ordinal) { return _odbc.IsDBNull(ordinal); }
        public override bool NextResult() { return _odbc.NextResult(); }
        public override bool Read() { return _odbc.Read(); }
    }

    /// <summary>
    /// Fills through the OleDbCommand; Update hands the rows to an ODBC adapter on the bound
    /// select command, whose commands the OleDbCommandBuilder's ODBC builder makes.
    /// </summary>
    internal sealed class OleDbDataAdapter : DbDataAdapter
    {
        internal readonly OdbcDataAdapter Odbc = new OdbcDataAdapter();

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        /// <summary>
        /// The table mapping and any insert, update or delete commands set on this adapter are
        /// ignored, and the ODBC adapter's own commands apply the rows, whereas the provider's
        /// adapter uses the mapping and its own commands.
        /// </summary>
        protected override int Update(DataRow[] dataRows, DataTableMapping tableMapping)
        {
            Odbc.SelectCommand = ((OleDbCommand)SelectCommand).Bind();
            return Odbc.Update(dataRows);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Odbc.Dispose();
            base.Dispose(disposing);
        }
    }

    internal sealed class OleDbCommandBuilder : DbCommandBuilder
    {
        private readonly OdbcCommandBuilder _odbc;

        public OleDbCommandBuilder(OleDbDataAdapter adapter)
        {
            _odbc = new OdbcCommandBuilder(adapter.Odbc);
        }

        // The commands are made by the ODBC builder; this one is never attached to an adapter.
        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) { }
        protected override string GetParameterName(int parameterOrdinal) { return "?"; }
        protected override string GetParameterName(string parameterName) { return "?"; }
        protected override string GetParameterPlaceholder(int parameterOrdinal) { return "?"; }
        protected override void SetRowUpdatingHandler(DbDataAdapter adapter) { }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _odbc.Dispose();
            base.Dispose(disposing);
        }
    }
}
