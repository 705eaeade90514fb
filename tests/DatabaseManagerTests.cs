/*
 * Tests the DatabaseManager SQL managers against a fresh SQLite file made through the
 * SQLite3Access ODBC driver. Each Theory runs twice through Managers: once with AccessSqlManager
 * given the bare file path, and once with OdbcSqlManager given an ODBC string to its own new file.
 * Each Fact covers paths that exist only on one manager or need no database. NewDatabase creates
 * the Item table that Item and ItemWithExtra map onto. Open hands the caller an already opened
 * manager, which each test disposes. Count reads the table's row count, which the tests use to
 * check state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using DatabaseManager;
using Xunit;
using DbType = DatabaseManager.DbType;

namespace Tests
{
    /// <summary>
    /// Row shape of the Item table, filled by ToValueObjectList. Val is nullable so that a NULL in
    /// the column can be held.
    /// </summary>
    public class Item
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public double? Val { get; set; }
    }

    /// <summary>
    /// Extra has no matching column, and the Insert test expects it to be skipped rather than cause
    /// a failure.
    /// </summary>
    public class ItemWithExtra
    {
        public string Name { get; set; }
        public double Val { get; set; }
        public string Extra { get; set; }
    }

    // Each job through AccessSqlManager (the Jet stand-in) and OdbcSqlManager, on a database that
    // the test makes.
    public class DatabaseManagerTests
    {
        /// <summary>
        /// Each inner array is the single argument of one theory run; the strings pick the branch
        /// taken in Open.
        /// </summary>
        public static IEnumerable<object[]> Managers
        {
            get { return new[] { new object[] { "access" }, new object[] { "odbc" } }; }
        }

        /// <summary>
        /// A GUID name in the temp folder gives every test its own database. The .mdb extension
        /// only names the file; the driver opens it as SQLite. This string has no NoCreat, so
        /// opening creates the file.
        /// </summary>
        private static string NewDatabase()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mdb");
            using (var con = new OdbcConnection("Driver=SQLite3Access;Database=" + file))
            {
                con.Open();
                // The autoincrement key is what GetTableColumn is later expected to report. The
                // declared text and double types are expected back as string and double.
                new OdbcCommand("create table Item (ID integer primary key autoincrement, Name text, Val double)", con).ExecuteNonQuery();
            }
            return file;
        }

        /// <summary>
        /// The access kind gets just the file path and the odbc kind a full ODBC string. Both are
        /// opened before return, so the caller owns an open connection and must dispose it.
        /// </summary>
        private static BaseSqlManager Open(string kind)
        {
            var file = NewDatabase();
            BaseSqlManager manager = kind == "access"
                ? (BaseSqlManager)new AccessSqlManager(file)
                : new OdbcSqlManager("Driver=SQLite3Access;Database=" + file);
            manager.Open();
            return manager;
        }

        private static Dictionary<string, object> Values(string name, object val)
        {
            return new Dictionary<string, object> { { "name", name }, { "val", val } };
        }

        /// <summary>
        /// Converted so that the comparison holds whatever integer type the driver boxes for
        /// count(*).
        /// </summary>
        private static long Count(ISqlManager manager)
        {
            return Convert.ToInt64(manager.ExecuteScalar("select count(*) from Item"));
        }

        /// <summary>
        /// Reopening the same manager object must reach the same file, which is still empty.
        /// </summary>
        [Theory, MemberData(nameof(Managers))]
        public void OpensClosesAndReopens(string kind)
        {
            using (var manager = Open(kind))
            {
                Assert.True(manager.beConnected);
                manager.Close();
                Assert.False(manager.beConnected);
                manager.Open();
                Assert.True(manager.beConnected);
                Assert.Equal(0, Count(manager));
            }
        }

        /// <summary>
        /// The second insert lists Val before Name, and its dictionary gives val then b in that
        /// same order. The test expects values bound by position in the dictionary, not matched by
        /// key. The null in the first insert is read back as null.
        /// </summary>
        [Theory, MemberData(nameof(Managers))]
        public void ExecuteNonQueryBindsByPositionAndNullAsDbNull(string kind)
        {
            using (var manager = Open(kind))
            {
                Assert.Equal(1, manager.ExecuteNonQuery("insert into Item (Name, Val) values (?, ?)", Values("a", null)));
                Assert.Equal(1, manager.ExecuteNonQuery("insert into Item (Val, Name) values (?, ?)", new Dictionary<string, object> { { "val", 2.5 }, { "name", "b" } }));

                Assert.Equal(2, Count(manager));
                var rows = manager.ExecuteQueryMultiResult("select Name, Val from Item order by ID");
                Assert.Equal(new object[] { "a", null, "b", 2.5 }, rows.SelectMany(r => new[] { r["Name"], r["Val"] }));
            }
        }

        [Fact]
        public void AccessNamedParametersBindInTheirOrder()
        {
            using (var manager = Open("access"))
            {
                manager.ExecuteNonQuery("insert into Item (Name, Val) values (@name, @val)", Values("x", 1.0));

                var row = manager.ExecuteQuerySingleResult("select Name from Item where Val = @val and Name = @name",
                    new Dictionary<string, object> { { "val", 1.0 }, { "name", "x" } });
                Assert.Equal("x", row["Name"]);
            }
        }

        /// <summary>
        /// The converter upper-cases every string parameter before binding. So "b" is stored as
        /// "B", the filter "c" becomes "C" (no row equals it), and Name = "b" still finds "B".
        /// Order by Name then gives A before B. A query with no rows is expected to give an empty
        /// row, not null.
        /// </summary>
        [Theory, MemberData(nameof(Managers))]
        public void QueriesConvertParametersAndReturnNullForDbNull(string kind)
        {
            using (var manager = Open(kind))
            {
                manager.ApplyParameterValueConverter(v => v is string ? ((string)v).ToUpper() : v);
                manager.ExecuteNonQuery("insert into Item (Name, Val) values (?, ?)", Values("b", null));
                manager.ExecuteNonQuery("insert into Item (Name, Val) values (?, ?)", Values("a", 1.5));

                var rows = manager.ExecuteQueryMultiResult("select Name, Val from Item where Name <> ? order by Name", new Dictionary<string, object> { { "name", "c" } });
                Assert.Equal(new object[] { "A", 1.5, "B", null }, rows.SelectMany(r => new[] { r["Name"], r["Val"] }));

                var single = manager.ExecuteQuerySingleResult("select Name, Val from Item where Name = ?", new Dictionary<string, object> { { "name", "b" } });
                Assert.Equal("B", single["Name"]);
                Assert.Null(single["Val"]);
                Assert.Empty(manager.ExecuteQuerySingleResult("select Name from Item where Name = 'none'"));
            }
        }

        /// <summary>
        /// Selecting Name twice yields two columns with the same name, which the managers are
        /// expected to reject with ArgumentException. The Count afterwards checks that the failed
        /// reader did not leave the connection unusable.
        /// </summary>
        [Theory, MemberData(nameof(Managers))]
        public void AQueryThatFailsWhileReadingLeavesTheConnectionUsable(string kind)
        {
            using (var manager = Open(kind))
            {
                manager.ExecuteNonQuery("insert into Item (Name) values ('a')");
                Assert.Throws<ArgumentException>(() => manager.ExecuteQueryMultiResult("select Name, Name from Item"));
                Assert.Throws<ArgumentException>(() => manager.ExecuteQuerySingleResult("select Name, Name from Item"));
                Assert.Equal(1, Count(manager));
            }
        }

        /// <summary>
        /// Closing and reopening after Commit makes the count come from a new connection. This
        /// shows the row was written to the file, not only seen inside the session.
        /// </summary>
        [Theory, MemberData(nameof(Managers))]
        public void RollbackDropsTheRowsAndCommitKeepsThem(string kind)
        {
            using (var manager = Open(kind))
            {
                manager.BeginTransaction();
                manager.ExecuteNonQuery("insert into Item (Name) values ('rolled back')");
                manager.Rollback();
                Assert.Equal(0, Count(manager));

                manager.BeginTransaction();
                manager.ExecuteNonQuery("insert into Item (Name) values ('kept')");
                manager.Commit();
                manager.Close();
                manager.Open();
                Assert.Equal(1, Count(manager));
            }
        }

        /// <summary>
        /// QueryBindToDataAdapter is expected to hand back the same adapter object on a later call.
        /// Update writes the edited Val of row a back to the file. NewDataAdapter's adapter has its
        /// own connection, and disposing the adapter is expected to dispose that connection too.
        /// The final count of 2 is row a plus row b, added by own.Update.
        /// </summary>
        [Theory, MemberData(nameof(Managers))]
        public void DataAdaptersFillAndWriteChangesBack(string kind)
        {
            using (var manager = Open(kind))
            {
                manager.ExecuteNonQuery("insert into Item (Name, Val) values ('a', 1)");
                var bound = manager.QueryBindToDataAdapter("select * from Item where Name = ?", new Dictionary<string, object> { { "name", "a" } });
                var table = new DataTable();
                bound.Fill(table);
                table.Rows[0]["Val"] = 2.5;
                bound.Update(table);
                Assert.Same(bound, manager.QueryBindToDataAdapter("select * from Item"));
                Assert.Equal(2.5, Convert.ToDouble(manager.ExecuteScalar("select Val from Item where Name = 'a'")));

                var own = manager.NewDataAdapter("select * from Item");
                var ownTable = new DataTable();
                own.Fill(ownTable);
                var row = ownTable.NewRow();
                row["Name"] = "b";
                ownTable.Rows.Add(row);
                own.Update(ownTable);
                // Set through the connection's Disposed event, which fires only if disposing the
                // adapter also disposes its connection.
                var freed = false;
                ((System.ComponentModel.Component)own.SelectCommand.Connection).Disposed += (sender, args) => freed = true;
                own.Dispose();
                Assert.True(freed);
                Assert.Equal(2, Count(manager));
            }
        }

        /// <summary>
        /// Only Item is listed even though autoincrement makes SQLite add sqlite_sequence, because
        /// the catalogue query skips names starting with sqlite_. GetTableColumn's keys come in
        /// column order, and asking for a table that does not exist is expected to throw.
        /// </summary>
        [Fact]
        public void SchemaListsTablesColumnsAndAutoIncrement()
        {
            using (var manager = Open("access"))
            {
                Assert.Contains("Tables", manager.GetSchema().Rows.Cast<DataRow>().Select(r => r["CollectionName"]));
                Assert.Equal(new object[] { "Item" }, manager.GetSchemaTable().Rows.Cast<DataRow>().Select(r => r["TABLE_NAME"]));
                Assert.True(manager.IsTableExist("Item"));
                Assert.False(manager.IsTableExist("Missing"));
                Assert.True(manager.IsTableColumnExist("Item", "Val"));
                Assert.False(manager.IsTableColumnExist("Item", "Missing"));

                List<string> autoIncrement;
                var columns = manager.GetTableColumn("Item", out autoIncrement);
                Assert.Equal(new[] { "ID", "Name", "Val" }, columns.Keys);
                Assert.Equal(typeof(string), columns["Name"]);
                Assert.Equal(typeof(double), columns["Val"]);
                Assert.Equal(new[] { "ID" }, autoIncrement);
                Assert.ThrowsAny<Exception>(() => manager.GetTableColumn("Missing", out autoIncrement));
            }
        }

        /// <summary>
        /// On an empty table the autoincrement key starts at 1, so the single row read back has ID
        /// 1.
        /// </summary>
        [Fact]
        public void InsertWritesThePropertiesThatMatchColumns()
        {
            using (var manager = Open("access"))
            {
                manager.Insert("Item", new ItemWithExtra { Name = "n", Val = 3, Extra = "not a column" });

                var items = manager.ExecuteQueryMultiResult("select * from Item").ToValueObjectList<Item>();
                var item = Assert.Single(items);
                Assert.Equal(1, item.ID);
                Assert.Equal("n", item.Name);
                Assert.Equal(3, item.Val);
            }
        }

        /// <summary>
        /// A null property is expected to be stored as DBNull and read back as null.
        /// </summary>
        [Fact]
        public void InsertStoresANullPropertyAsDbNull()
        {
            using (var manager = Open("access"))
            {
                manager.Insert("Item", new Item { Name = "n", Val = null });

                Assert.Null(manager.ExecuteQuerySingleResult("select Val from Item")["Val"]);
            }
        }

        /// <summary>
        /// bwdb_Access is a DSN name. For it the access manager is expected to report the
        /// underlying driver's name, SQLite. An unknown DSN gives result false and the driver
        /// manager's error text instead of an exception.
        /// </summary>
        [Fact]
        public void DbmsNameIsTheDriversOrTheFailureMessage()
        {
            bool result;
            Assert.Equal("SQLite", new AccessSqlManager("bwdb_Access").DBMSName(out result));
            Assert.True(result);

            var message = new OdbcSqlManager("DSN=NoSuchSource").DBMSName(out result);
            Assert.False(result);
            Assert.Contains("Data source name not found", message);
        }

        /// <summary>
        /// The manager is built with an empty string and never opened, so escaping needs no
        /// connection. Oracle upper-cases the name as well as quoting it, while MongoDB and None
        /// leave it unchanged. A null name or list is expected to throw.
        /// </summary>
        [Fact]
        public void EscapeQuotesNamesForEachDbType()
        {
            var manager = new OdbcSqlManager("");
            var expected = new Dictionary<DbType, string>
            {
                { DbType.DBTYPE_ACCESS, "[a b]" }, { DbType.DBTYPE_SQL, "[a b]" }, { DbType.DBTYPE_MYSQL, "`a b`" },
                { DbType.DBTYPE_POSTGRESQL, "\"a b\"" }, { DbType.DBTYPE_ORACLE, "\"A B\"" },
                { DbType.DBTYPE_MONGODB, "a b" }, { DbType.DBTYPE_NONE, "a b" }
            };
            foreach (var pair in expected)
            {
                Assert.Equal(pair.Value, manager.EscapeString(pair.Key, "a b"));
                Assert.Equal(new[] { pair.Value, pair.Value }, manager.EscapeStrings(pair.Key, new[] { "a b", "a b" }));
            }
            Assert.ThrowsAny<Exception>(() => manager.EscapeString(DbType.DBTYPE_ACCESS, null));
            Assert.ThrowsAny<Exception>(() => manager.EscapeStrings(DbType.DBTYPE_ACCESS, null));
        }

        /// <summary>
        /// GetOdbcDBQ maps a DSN name to its database file and gives "" for an unknown one; the
        /// expected path is fixed under /opt/bwhost. With true the restore constructor opens the
        /// file, while with false Open throws InvalidOperationException. A path that does not exist
        /// is expected to fail to open rather than be created.
        /// </summary>
        [Fact]
        public void AccessManagerFindsTheDsnFileAndOpensAceAndRestoreFiles()
        {
            var sample = new AccessSqlManager("bwdb_Access");
            Assert.Equal("/opt/bwhost/config/bwCfg.mdb", sample.GetOdbcDBQ("bwdb_Access"));
            Assert.Equal("", sample.GetOdbcDBQ("NoSuchSource"));
            using (sample)
            {
                sample.Open();
                Assert.True(sample.IsTableExist("pDevice"));
            }

            var file = NewDatabase();
            using (var ace = new AccessSqlManager(file))
            {
                ace.UseAceConnection();
                ace.Open();
                Assert.Equal(0, Count(ace));
            }
            using (var restore = new AccessSqlManager(file, true))
            {
                restore.Open();
                Assert.Equal(0, Count(restore));
            }
            using (var notRestore = new AccessSqlManager(file, false))
                Assert.Throws<InvalidOperationException>(() => notRestore.Open());
            using (var missing = new AccessSqlManager(file + ".missing"))
                Assert.ThrowsAny<Exception>(() => missing.Open());
        }
    }
}
