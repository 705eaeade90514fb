/*
 * Implements the table-operation contract for pSystem rows in the configured Jet database. Only
 * bulk delete and bulk update do any work; every other member throws NotSupportedException. Bulk
 * delete takes the project, node and section from the first item and removes all of the listed
 * keys under them in one statement. Bulk update first deletes every listed key and then inserts
 * one row per item except CLOUD_PASSWORD, so a CLOUD_PASSWORD item's existing row is removed and
 * not written again. Each database call first re-initialises the shared SQLCommand<OleSQLFactory>
 * instance with the Jet connection string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;

namespace WaCloudWhitelist.Model
{
    public class MSystem : IOperation<SystemData>
    {
        public void Create(SystemData item, string tb)
        {
            throw new NotSupportedException();
        }

        public void Create(SystemData[] item, string tb)
        {
            throw new NotSupportedException();
        }

        public void Delete(SystemData item, string tb)
        {
            throw new NotSupportedException();
        }

        public void Delete(SystemData[] item, string tb)
        {
            // Needs a non-empty array, because First throws InvalidOperationException on empty
            // input. Every item is assumed to share the first item's project, node and section;
            // those values in later items are ignored.
            var s = item.First();
            var projIdbw = s.ProjIdbw;
            var projNodeIdbw = s.ProjNodeIdbw;
            var section = s.Section;
            var keys = item.Select(x => x.Key).ToArray();
            Delete(projIdbw, projNodeIdbw, section, keys);
        }

        public void Delete(int projIdbw, int projNodeIdbw, string section, string[] keys)
        {
            // Builds a quoted, comma-separated IN list and doubles any single quote inside a key.
            // For example, keys a and O'b give 'a', 'O''b'. A null key stays null, and Join writes
            // it as nothing between its quotes.
            var delKeysInSqlInString = string.Format("'{0}'", string.Join("', '", keys.Select(k => k == null ? k : k.Replace("'", "''"))));

            var projIdbwParam = new OleDbParameter("@ProjIdbw", OleDbType.Integer) { Value = projIdbw };
            var projNodeIdbwParam = new OleDbParameter("@ProjNodeIdbw", OleDbType.Integer) { Value = projNodeIdbw };
            var sectionParam = new OleDbParameter("@Section", OleDbType.WChar) { Value = section };

            var deleteSql = string.Format(@"
                DELETE FROM pSystem 
                WHERE ProjIdbw=@ProjIdbw
                    AND ProjNodeIdbw=@ProjNodeIdbw
                    AND Section=@Section
                    AND [Key] in ({0})
            ", delKeysInSqlInString);

            // The parameter order matches the order of the placeholders in the statement, because
            // OLE DB binds parameters by position rather than by name.
            var allParams = new OleDbParameter[] { projIdbwParam, projNodeIdbwParam, sectionParam };
            // Init runs before every Query on the shared instance, pointing it at the
            // configuration database path from ServerConfig.
            SQLCommand<OleSQLFactory>.Instance.Init(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + ServerConfig.Instance.bwCfgMdb);
            SQLCommand<OleSQLFactory>.Instance.Query(deleteSql, allParams, true);
        }

        public IEnumerable<SystemData> Get(Dictionary<string, object> args, string tb, string device)
        {
            throw new NotSupportedException();
        }

        public int GetCount(Dictionary<string, object> args, string tb)
        {
            throw new NotSupportedException();
        }

        public void Update(SystemData item, string tb)
        {
            throw new NotSupportedException();
        }

        public void Update(SystemData[] item, string tb)
        {
            // Removes the existing rows for every key in the batch; the table argument is ignored
            // by the array Delete, so null is passed. The loop below then inserts the rows again.
            Delete(item, null);

            foreach (var i in item)
            {
                // This check comes after the delete, so a CLOUD_PASSWORD item in the batch is left
                // with no row.
                if (i.Key == "CLOUD_PASSWORD")
                {
                    continue;
                }

                var projIdbwParam = new OleDbParameter("@ProjIdbw", OleDbType.Integer) { Value = i.ProjIdbw };
                var projNodeIdbwParam = new OleDbParameter("@ProjNodeIdbw", OleDbType.Integer) { Value = i.ProjNodeIdbw };
                var sectionParam = new OleDbParameter("@Section", OleDbType.WChar) { Value = i.Section };
                var keyParam = new OleDbParameter("@Key", OleDbType.WChar) { Value = i.Key };
                var valueParam = new OleDbParameter("@Value", OleDbType.WChar) { Value = i.Value };

                string insertSql = @"
                    INSERT INTO pSystem(ProjIdbw, ProjNodeIdbw, [Section], [Key], [Value])
                    VALUES(@ProjIdbw, @ProjNodeIdbw, @Section, @Key, @Value)
                ";

                // The order must follow the column list in the INSERT, because the parameters are
                // bound by position.
                var allParams = new OleDbParameter[]{
                    projIdbwParam,
                    projNodeIdbwParam,
                    sectionParam,
                    keyParam, 
                    valueParam
                };

                // Init and a single-row INSERT run once for each item that is kept, so a batch of
                // n kept items issues n statements.
                SQLCommand<OleSQLFactory>.Instance.Init(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + ServerConfig.Instance.bwCfgMdb);
                SQLCommand<OleSQLFactory>.Instance.Query(insertSql, allParams, true);
            }
        }
    }
}
