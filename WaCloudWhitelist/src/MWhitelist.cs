/*
 * Reads, counts, inserts and deletes whitelist rows in a table whose name is passed in tb. Each
 * statement is built by formatting values into SQL text, with quotes in string values doubled by
 * EscapeSql, and is run through SQLCommand<OleSQLFactory>. Get returns the stored settings of
 * named tags for one project and node. The single-item Create inserts only when no row with the
 * same name, project and node exists. The array Create replaces rows by deleting their names first
 * and then inserting the new rows in one batch. The array Delete removes rows by name alone.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using static WaCloudWhitelist.Model.Enumeration;

namespace WaCloudWhitelist
{
    public class MWhitelist : IOperation<WhitelistData>
    {
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Because this is an iterator, the query runs only when the result is first enumerated,
        /// and all rows are read before the first item is yielded.
        /// </summary>
        public IEnumerable<WhitelistData> Get(Dictionary<string, object> args, string tb, string device)
        {
            int projID = Convert.ToInt32(args["projID"]);
            int scadaID = Convert.ToInt32(args["scadaID"]);
            var listData = new List<WhitelistData>();
            string tags = Convert.ToString(args["tags"]);
            string delim = "";
            string condi = "";
            // Empty entries are dropped but the rest are not trimmed, so "A,,B" gives ('A','B')
            // while "A, B" keeps the space before B. An empty string gives ('').
            string[] tagList = tags.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string tag = "";
            for (int i = 0; i < tagList.Length; i++)
            {
                tag = tag + delim + EscapeSql(tagList[i]);
                delim = "','";
            }
            condi = string.Format("select TagName, Deadband, BeUploadCloud, TagType,CloudDataLog, DeviceName,ArraySize,ScanType  from {0} where ProjIdbw={1} and ProjNodeIdbw={2} and TagName in ('{3}')",
                tb, projID, scadaID, tag);
            Singleton<WaLogger>.Instance.Debug("[MWhitelist.Get] " + condi +" s");

            SQLCommand<OleSQLFactory>.Instance.FetchRow(condi, (dr) =>
            {
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        WhitelistData item = new WhitelistData();
                        item.ProjID = projID;
                        item.ScadaID = scadaID;
                        item.TagName = Convert.ToString(dr.GetValue(0));
                        item.Deadband = Convert.ToDouble(dr.GetValue(1));
                        item.BeUploadCloud = Convert.ToBoolean(dr.GetValue(2));
                        item.TagType = Convert.ToInt32(dr.GetValue(3));
                        item.CloudDataLog = Convert.ToBoolean(dr.GetValue(4));
                        item.DeviceName = Convert.ToString(dr.GetValue(5));
                        item.ArraySize = Convert.ToInt32(dr.GetValue(6));
                        // When the stored text does not parse as a ScanType member, TryParse
                        // leaves item.ScanType at the enum's default value.
                        Enum.TryParse(Convert.ToString(dr.GetValue(7)), out item.ScanType);
                        listData.Add(item);
                    }
                }
            });
            
            for (int i = 0; i < listData.Count; i++)
            {
                yield return listData[i];
            }
        }

        /// <summary>
        /// 获取Whitelist数量
        /// </summary>
        /// <param name="args">查询参数</param>
        /// <param name="tb">数据表名</param>
        /// <returns></returns>
        public int GetCount(Dictionary<string, object> args, string tb)
        {
            int projID = Convert.ToInt32(args["projID"]);
            int scadaID = Convert.ToInt32(args["scadaID"]);
            // Counts every row for the project and node, regardless of tag names.
            string condi = string.Format("select Count(TagName) from {0} where ProjIdbw={1} and ProjNodeIdbw={2}",
                tb, projID, scadaID);

            object count = null;
            int ret = 0;
            // A failed query is logged and returns 0.
            if (SQLCommand<OleSQLFactory>.Instance.Query(condi, out count))
            {
                ret = Convert.ToInt32(count);
            }
            else
            {
                Singleton<WaLogger>.Instance.Error("[MComport.GetCount] Failure to get count of comport");
            }
            return ret;
        }

        /// <summary>
        /// 创建Whitelist数据
        /// </summary>
        /// <param name="item">Whitelist数据</param>
        /// <param name="tb">数据表名</param>
        public void Create(WhitelistData item, string tb)
        {
            // Selecting from a one-row derived table yields exactly one row to insert. The not
            // exists filter drops that row when the same TagName, project and node are already
            // stored, so a duplicate Create silently inserts nothing.
            string condi = string.Format(
                "insert into {0} (`ProjIdbw`, `ProjNodeIdbw`, `TagName`, `Deadband`, `BeUploadCloud`, `TagType`, `DeviceIdbw`, `ComportIdbw`, `CloudDataLog`,`DeviceName`,`TagTypeWA`,`ArraySize`,`ScanType`) " +
              "select {1}, {2},'{3}',{4},{5},{6}, {7}, {8}, {9}, '{10}', '{11}', {12}, {13} from (select count(*) from {0}) as one_row" +
                " where not exists (select 1 from {0} WHERE TagName = '{3}' and ProjIdbw={1} and ProjNodeIdbw={2}) ",
                tb, item.ProjID, item.ScadaID, EscapeSql(item.TagName), item.Deadband, item.BeUploadCloud.ToString(), item.TagType
                ,item.DeviceIdbw, item.ComportIdbw,item.CloudDataLog.ToString(), EscapeSql(item.DeviceName), EscapeSql(item.TagTypeWA), item.ArraySize, (int)item.ScanType);

            SQLCommand<OleSQLFactory>.Instance.Query(condi, null, true);
        }


        /// <summary>
        /// 不具体实现，Whitelist不修改信息
        /// </summary>
        /// <param name="item">Whitelist数据</param>
        /// <param name="tb">数据表名</param>
        public void Update(WhitelistData item, string tb)
        {
        }

        /// <summary>
        /// 不具体实现，Whitelist是直接删除Whitelist表
        /// </summary>
        /// <param name="item">Whitelist数据</param>
        /// <param name="tb">数据表名</param>
        public void Delete(WhitelistData item, string tb)
        {
        }

        /// <summary>
        /// Builds one delete at index 0 followed by one insert per item at indexes 1 to n, where
        /// insert i uses item i-1, and sends them as one batch.
        /// </summary>
        public void Create(WhitelistData[] item, string tb)
        {
            //delete the data which had added the table
            string[] arrCondi = new string[item.Length + 1];
            // The loop overwrites these on each pass, so the delete uses the ProjID and ScadaID of
            // the last item for every listed name. An empty array leaves them 0 and deletes with
            // in ('').
            int projID = 0; int scadaID = 0;
            arrCondi[0] = "";
            string delim = "";
            for (int i = 0; i < item.Length; i++)
            {
                arrCondi[0] = arrCondi[0] + delim + EscapeSql(item[i].TagName) ;
                projID = item[i].ProjID;
                scadaID = item[i].ScadaID;
                delim = "','";
            }
            arrCondi[0] = string.Format("delete * from {0} where TagName in ('{1}') and ProjIdbw={2} and ProjNodeIdbw={3}", tb, arrCondi[0], projID, scadaID);

            //insert new tags to the project
            for (int i = 1, x = 0; i < arrCondi.Length; i++, x++)
            {
                // The column order differs from the single-item Create, so each placeholder must
                // keep its position; for example {7} here is TagTypeWA.
                arrCondi[i] = string.Format(
                    "insert into {0} (`ProjIdbw`, `ProjNodeIdbw`, `TagName`, `Deadband`, `BeUploadCloud`, `TagType`, `TagTypeWA`, `DeviceIdbw`,`ComportIdbw`,`CloudDataLog`,`ArraySize`,`DeviceName`,`ScanType`) VALUES (" +
                    "{1},{2},'{3}',{4},{5},{6},'{7}',{8},{9},{10},{11},'{12}',{13})",
                    tb, item[x].ProjID, item[x].ScadaID, EscapeSql(item[x].TagName), item[x].Deadband, item[x].BeUploadCloud.ToString(), item[x].TagType,
                    EscapeSql(item[x].TagTypeWA), item[x].DeviceIdbw,item[x].ComportIdbw, item[x].CloudDataLog.ToString(), item[x].ArraySize, EscapeSql(item[x].DeviceName), (int)item[x].ScanType);
            }
            // Every statement is written to the log before the batch runs.
            foreach (var sql in arrCondi)
            {
                Singleton<WaLogger>.Instance.Error("[MWhitelist.Create().insert] sql:"+ sql);
            }
            if (!SQLCommand<OleSQLFactory>.Instance.Query(arrCondi))
            {
                Singleton<WaLogger>.Instance.Error("[MWhitelist.Create().insert] sql failed.");
            }
        }

        public void Update(WhitelistData[] item, string tb)
        {
        }

        /// <summary>
        /// Deletes by name across every project and node in tb; for example names A and B give in
        /// ('A','B'), and an empty array gives in ('').
        /// </summary>
        public void Delete(WhitelistData[] item, string tb)
        {
            string sqlCondi = "";
            string delim = "";
            for (int i = 0; i < item.Length; i++)
            {
                sqlCondi = sqlCondi + delim + EscapeSql(item[i].TagName) ;
                delim = "','";
            }
            var condi = string.Format("delete * from " + tb + " where TagName in ('{0}')", sqlCondi);
            if (!SQLCommand<OleSQLFactory>.Instance.Query(condi, null, true))
            {
                Singleton<WaLogger>.Instance.Error("[MWhitelist.Create(WhitelistData item)] sql failed.");
            }
        }
    }
}
