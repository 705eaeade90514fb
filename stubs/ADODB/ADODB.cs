// Stand-in for the ADODB COM library (Microsoft ActiveX Data Objects), which Linux lacks.
// Compiled as source into each project that uses it. A connection hands on to System.Data.Odbc:
// ODBC and DSN strings as they are, Jet and ACE OLE DB strings through the Jet OLE DB stand-in
// (stubs/OleDb) to the same SQLite file; SQL goes through the Jet stand-in's JetSql. The text
// driver and the ACE Excel target are in stubs/ADODB/Files/ (compiled only where a project names
// them). A recordset reads its rows at Open. Only the members that the project's code calls.
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Reflection;

namespace ADODB
{
    public enum CursorTypeEnum { adOpenUnspecified = -1, adOpenForwardOnly = 0 }

    public enum LockTypeEnum { adLockUnspecified = -1, adLockReadOnly = 1, adLockOptimistic = 3 }

    public enum ObjectStateEnum { adStateClosed = 0, adStateOpen = 1 }

    public enum CommandTypeEnum { adCmdText = 1, adCmdTable = 2 }

    public partial class Connection
    {
        private OdbcConnection _odbc;

        public Properties Properties { get; private set; }

        public int CommandTimeout { get; set; } = 30;

        public int State { get; private set; }

        /// <summary>
        /// UserID, Password and Options are ignored here, whereas ADO's Open passes the user and
        /// password to the provider.
        /// </summary>
        public void Open(string ConnectionString, string UserID = "", string Password = "", int Options = -1)
        {
            bool done = false;
            OpenFiles(ConnectionString, ref done);
            if (!done)
            {
                var builder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = ConnectionString };
                object provider;
                builder.TryGetValue("Provider", out provider);
                if (provider != null && !"MSDASQL".Equals(provider as string, StringComparison.OrdinalIgnoreCase))
                    _odbc = new OdbcConnection(OleDbConnection.ToOdbc(ConnectionString));
                else
                {
                    builder.Remove("Provider");
                    _odbc = new OdbcConnection(builder.ConnectionString);
                }
                _odbc.Open();
                // Properties holds only DBMS Name, whereas ADO's collection lists every dynamic
                // property of the provider.
                Properties = new Properties(new Dictionary<string, object> { { "DBMS Name", DbmsName(_odbc) } });
            }
            State = (int)ObjectStateEnum.adStateOpen;
        }

        public void Close()
        {
            if (_odbc != null) _odbc.Close();
            CloseFiles();
            State = (int)ObjectStateEnum.adStateClosed;
        }

        /// <summary>
        /// Options is ignored here and CommandText always runs as text, whereas ADO uses Options to
        /// decide how to read CommandText.
        /// </summary>
        public Recordset Execute(string CommandText, out object RecordsAffected, int Options = -1)
        {
            var rs = new Recordset();
            RecordsAffected = rs.Run(CommandText, this, (int)CommandTypeEnum.adCmdText);
            return rs;
        }

        // Reads every row of the command's result, or runs a statement; gives the rows affected.
        internal int Query(string sql, List<string> names, List<object[]> rows)
        {
            using (var cmd = new OdbcCommand(JetSql.ToSqlite(sql), _odbc))
            {
                cmd.CommandTimeout = CommandTimeout;
                using (var reader = cmd.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++) names.Add(reader.GetName(i));
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    return reader.RecordsAffected;
                }
            }
        }

        partial void OpenFiles(string connectionString, ref bool done);
        partial void CloseFiles();
        partial void QueryFiles(string source, int options, List<string> names, List<object[]> rows, ref Recordset.Target target);

        internal bool Files(string source, int options, List<string> names, List<object[]> rows, ref Recordset.Target target)
        {
            if (_odbc != null) return false;
            QueryFiles(source, options, names, rows, ref target);
            return true;
        }

        // The driver's SQL_DBMS_NAME; System.Data.Odbc asks for it only internally.
        private static string DbmsName(OdbcConnection connection)
        {
            var infoType = typeof(OdbcConnection).Assembly.GetType("System.Data.Odbc.ODBC32+SQL_INFO");
            var getInfo = typeof(OdbcConnection).GetMethod("GetInfoStringUnhandled", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { infoType }, null);
            return (string)getInfo.Invoke(connection, new[] { Enum.Parse(infoType, "DBMS_NAME") });
        }
    }

    public class ConnectionClass : Connection
    {
    }

    public class Recordset
    {
        // Where AddNew/Update put new rows (a table of the ACE Excel target).
        internal interface Target
        {
            void Append(object[] row);
            void Save();
        }

        private List<object[]> _rows = new List<object[]>();
        private int _pos;
        private Target _target;
        private object[] _pending;

        public Fields Fields { get; private set; }

        public int State { get; private set; }

        public bool EOF { get { return _pending == null && _pos >= _rows.Count; } }

        /// <summary>
        /// CursorType and LockType are ignored and every row is read at once, whereas ADO opens the
        /// cursor and lock that are asked for.
        /// </summary>
        public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType = CursorTypeEnum.adOpenUnspecified,
            LockTypeEnum LockType = LockTypeEnum.adLockUnspecified, int Options = -1)
        {
            if (State != (int)ObjectStateEnum.adStateClosed)
                throw new InvalidOperationException("Operation is not allowed when the object is open.");
            Run((string)Source, (Connection)ActiveConnection, Options);
        }

        internal int Run(string source, Connection connection, int options)
        {
            var names = new List<string>();
            _rows = new List<object[]>();
            _pos = 0;
            _target = null;
            int affected = -1;
            if (!connection.Files(source, options, names, _rows, ref _target))
                affected = connection.Query(source, names, _rows);
            Fields = new Fields(this, names);
            // A command that returns no rows (CREATE, INSERT, ...) leaves the recordset closed.
            State = names.Count > 0 ? (int)ObjectStateEnum.adStateOpen : (int)ObjectStateEnum.adStateClosed;
            return affected;
        }

        internal object[] Current { get { return _pending ?? _rows[_pos]; } }

        /// <summary>
        /// Moving past the end only advances the position, whereas ADO raises an error when
        /// MoveNext is called with EOF already true.
        /// </summary>
        public void MoveNext()
        {
            _pos++;
        }

        public void AddNew()
        {
            Flush();
            _pending = new object[Fields.Count];
        }

        public void Update()
        {
            Flush();
            _target.Save();
        }

        private void Flush()
        {
            if (_pending == null) return;
            _target.Append(_pending);
            _pending = null;
        }

        public void Close()
        {
            Flush();
            State = (int)ObjectStateEnum.adStateClosed;
        }
    }

    public class Fields
    {
        private readonly Recordset _rs;
        private readonly List<string> _names;

        internal Fields(Recordset rs, List<string> names)
        {
            _rs = rs;
            _names = names;
        }

        public int Count { get { return _names.Count; } }

        public Field this[object Index]
        {
            get
            {
                int i = Index is string ? _names.FindIndex(n => string.Equals(n, (string)Index, StringComparison.OrdinalIgnoreCase)) : Convert.ToInt32(Index);
                // A wrong name or ordinal throws IndexOutOfRangeException here; ADO through COM
                // interop throws a COMException with this message.
                if (i < 0 || i >= _names.Count)
                    throw new IndexOutOfRangeException("Item cannot be found in the collection corresponding to the requested name or ordinal.");
                return new Field(_rs, i, _names[i]);
            }
        }
    }

    public class Field
    {
        private readonly Recordset _rs;
        private readonly int _index;

        internal Field(Recordset rs, int index, string name)
        {
            _rs = rs;
            _index = index;
            Name = name;
        }

        public string Name { get; private set; }

        public dynamic Value
        {
            get { return _rs.Current[_index]; }
            set { _rs.Current[_index] = (object)value; }
        }
    }

    public class Properties
    {
        private readonly Dictionary<string, object> _values;

        internal Properties(Dictionary<string, object> values)
        {
            _values = values;
        }

        public Property this[object Index] { get { return new Property { Value = _values[(string)Index] }; } }
    }

    public class Property
    {
        public object Value { get; set; }
    }
}
