// Stand-in for the Jet (Access) OLE DB provider, which Linux lacks and Mono's System.Data.OleDb
// does not implement. Compiled as source into each project that uses it, it takes the place of
// the framework's types (warning CS0436). A connection string's Data Source file is opened as a
// SQLite database through System.Data.Odbc and the driver SQLite3Access that setup.sh defines,
// with the Access functions of stubs/access_ext.c loaded; JetSql turns the Jet-only syntax into
// SQLite's. Only the members that the project's code calls.
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Odbc;

namespace System.Data.OleDb
{
    internal sealed class OleDbConnection : DbConnection
    {
        // Where setup.sh puts the sample host folder and the SQLite extension.
        private static readonly string HostDir = Environment.GetEnvironmentVariable("BW_HOST_DIR") ?? "/opt/bwhost";

        internal readonly OdbcConnection Odbc = new OdbcConnection();
        private string _connectionString;

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// The ODBC string for the file named by an OLE DB string's Data Source (Jet or ACE); the
        /// file must exist, as with Jet.
        /// </summary>
        internal static string ToOdbc(string oleDbConnectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = oleDbConnectionString };
            object file;
            builder.TryGetValue("Data Source", out file);
            return "Driver=SQLite3Access;NoCreat=1;Database=" + Convert.ToString(file).Replace('\\', '/')
                + ";LoadExt=" + HostDir + "/bin/access_ext.so";
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                _connectionString = value;
                Odbc.ConnectionString = string.IsNullOrEmpty(value) ? "" : ToOdbc(value);
            }
        }

        public override string Database { get { return Odbc.Database; } }
        public override string DataSource { get { return Odbc.DataSource; } }
        public override string ServerVersion { get { return Odbc.ServerVersion; } }
        public override ConnectionState State { get { return Odbc.State; } }

        public override void Open() { Odbc.Open(); }
        public override void Close() { Odbc.Close(); }
        public override void ChangeDatabase(string databaseName) { Odbc.ChangeDatabase(databaseName); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new OleDbTransaction(this, Odbc.BeginTransaction());
        }

        protected override DbCommand CreateDbCommand()
        {
            return new OleDbCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Odbc.Dispose();
            base.Dispose(disposing);
        }

        // Mono's OdbcConnection.GetSchema fails, so the collections that the code reads are
        // answered from SQLite's catalogue, in the standard layout.
        public override DataTable GetSchema()
        {
            var table = new DataTable("MetaDataCollections");
            table.Columns.Add("CollectionName");
            table.Columns.Add("NumberOfRestrictions", typeof(int));
            table.Columns.Add("NumberOfIdentifierParts", typeof(int));
            table.Rows.Add("MetaDataCollections", 0, 0);
            table.Rows.Add("Tables", 4, 3);
            table.Rows.Add("Columns", 4, 4);
            return table;
        }

        public override DataTable GetSchema(string collectionName)
        {
            return GetSchema(collectionName, new string[0]);
        }

        /// <summary>
        /// Tables (restrictions: catalog, schema, table, type) and Columns (catalog, schema,
        /// table, column).
        /// </summary>
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            Func<int, string> restriction = i => restrictionValues != null && restrictionValues.Length > i ? restrictionValues[i] : null;
            var tables = new List<object[]>();
            using (var reader = new OdbcCommand("select name, upper(type) from sqlite_master where type in ('table', 'view') and name not like 'sqlite_%' order by name", Odbc).ExecuteReader())
                while (reader.Read())
                    if ((restriction(2) == null || string.Equals(restriction(2), reader.GetString(0), StringComparison.OrdinalIgnoreCase))
                        && (restriction(3) == null || restriction(3) == reader.GetString(1)))
                        tables.Add(new object[] { null, null, reader.GetString(0), reader.GetString(1) });

            var result = new DataTable(collectionName);
            foreach (var name in new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME" })
                result.Columns.Add(name);
            if (string.Equals(collectionName, "Tables", StringComparison.OrdinalIgnoreCase))
            {
                result.Columns.Add("TABLE_TYPE");
                foreach (var table in tables)
                    result.Rows.Add(table);
                return result;
            }
            if (!string.Equals(collectionName, "Columns", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The requested collection (" + collectionName + ") is not defined.");

            result.Columns.Add("COLUMN_NAME");
            result.Columns.Add("ORDINAL_POSITION", typeof(long));
            result.Columns.Add("IS_NULLABLE", typeof(bool));
            result.Columns.Add("DATA_TYPE");
            foreach (var table in tables)
            {
                var command = new OdbcCommand("select name, cid + 1, \"notnull\" = 0, type from pragma_table_info(?)", Odbc);
                command.Parameters.AddWithValue("table", table[2]);
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        if (restriction(3) == null || string.Equals(restriction(3), reader.GetString(0), StringComparison.OrdinalIgnoreCase))
                            result.Rows.Add(null, null, table[2], reader.GetString(0), reader.GetInt64(1), reader.GetInt64(2) != 0, reader.GetString(3));
            }
            return result;
        }
    }

    internal sealed class OleDbTransaction : DbTransaction
    {
        internal readonly OdbcTransaction Odbc;
        private readonly OleDbConnection _connection;

        internal OleDbTransaction(OleDbConnection connection, OdbcTransaction odbc)
        {
            _connection = connection;
            Odbc = odbc;
        }

        // Null once committed or rolled back, as the providers report a finished transaction.
        protected override DbConnection DbConnection { get { return Odbc.Connection == null ? null : _connection; } }
        public override IsolationLevel IsolationLevel { get { return Odbc.IsolationLevel; } }
        public override void Commit() { Odbc.Commit(); }
        public override void Rollback() { Odbc.Rollback(); }
    }
}
