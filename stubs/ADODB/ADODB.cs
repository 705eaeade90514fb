// Stand-in for the ADODB COM library (Microsoft ActiveX Data Objects), which Linux lacks.
// Compiled as source into each project that uses it. A connection hands on to System.Data.Odbc:
// ODBC and DSN strings as they are, Jet and ACE OLE DB strings through the Jet OLE DB stand-in
// (stubs/OleDb) to the same SQLite file. Only the members that the project's code calls.
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Reflection;

namespace ADODB
{
    internal class ConnectionClass
    {
        private OdbcConnection _odbc;

        public Properties Properties { get; private set; }

        public void Open(string ConnectionString, string UserID, string Password, int Options)
        {
            var builder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = ConnectionString };
            _odbc = new OdbcConnection(builder.ContainsKey("Provider") ? OleDbConnection.ToOdbc(ConnectionString) : ConnectionString);
            _odbc.Open();
            Properties = new Properties(new Dictionary<string, object> { { "DBMS Name", DbmsName(_odbc) } });
        }

        public void Close()
        {
            _odbc.Close();
        }

        // The driver's SQL_DBMS_NAME; System.Data.Odbc asks for it only internally.
        private static string DbmsName(OdbcConnection connection)
        {
            var infoType = typeof(OdbcConnection).Assembly.GetType("System.Data.Odbc.ODBC32+SQL_INFO");
            var getInfo = typeof(OdbcConnection).GetMethod("GetInfoStringUnhandled", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { infoType }, null);
            return (string)getInfo.Invoke(connection, new[] { Enum.Parse(infoType, "DBMS_NAME") });
        }
    }

    internal class Properties
    {
        private readonly Dictionary<string, object> _values;

        internal Properties(Dictionary<string, object> values)
        {
            _values = values;
        }

        public Property this[object Index] { get { return new Property { Value = _values[(string)Index] }; } }
    }

    internal class Property
    {
        public object Value { get; set; }
    }
}
