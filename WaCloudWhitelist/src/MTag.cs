/*
 * Reads the tags of one device from the pTag table and turns them into TagData records, with
 * descriptions and type codes taken from the per-type tag tables. The tag names come either from
 * an in-memory cache keyed by a 64-bit id or from a paged SQL query. Get parses its argument
 * dictionary and fills the name lists for one page, from the cache when the uid is present and
 * from pTag otherwise. It then hands those lists to the static GetTagList, which runs one union
 * query for plain tags and one more for each block tag. The public allTagData field is replaced on
 * a cache hit and then read by Get, so it carries state between calls on one instance. None of the
 * six Create, Update and Delete overloads has a body.
 */
using System;
using System.Linq;
using System.Data.Common;
using System.Collections.Generic;
using System.Text;
using static WaCloudWhitelist.Model.Enumeration;

namespace WaCloudWhitelist
{
    public class MTag : IOperation<TagData>
    {
        /// <summary>
        /// Holds the names of every tag in the cached list for the last uid found in the cache, not
        /// just the current page. It is empty until a cache hit and keeps its old value after a
        /// miss. GetTagList skips block members whose names appear in it.
        /// </summary>
        public List<string> allTagData = new List<string>();

        /// <summary>
        /// Leaves _cacheTagNames null, so _GetFromCache always misses and every Get reads from
        /// pTag.
        /// </summary>
        public MTag()
        { }

        /// <summary>
        /// Dictionary is a reference type, so the field points at the caller's instance and sees
        /// later changes the caller makes to it.
        /// </summary>
        public MTag(ref Dictionary<long, List<TagData>> cacheTagNames)
        {
            _cacheTagNames = cacheTagNames;
        }

        /// <summary>
        /// Puts comportID in the high 32 bits and ORs deviceID into the low bits. For example,
        /// comport 1 and device 5 give 4294967296 | 5 = 4294967301.
        /// </summary>
        public long GetUid(int comportID, int deviceID)
        {
            return (long)comportID << 32 | deviceID;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, for example
        /// it's becomes it''s. Null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated list into quoted SQL literals. Each item is trimmed, one pair of
        /// surrounding quotes is removed and the rest is escaped, so "'a', b" becomes 'a','b'.
        /// </summary>
        private static string ToSqlInList(string values)
        {
            // Splitting null or an empty string yields one empty item, which gives the single
            // literal '' and so matches no ordinary tag type.
            var items = (values ?? string.Empty).Split(',')
                .Select(v => v.Trim())
                .Select(v => v.Length >= 2 && v.StartsWith("'") && v.EndsWith("'") ? v.Substring(1, v.Length - 2) : v)
                .Select(v => "'" + EscapeSql(v) + "'");
            return string.Join(",", items);
        }

        /// <summary>
        /// sqlCondi is appended directly after the table name, so the caller must include the where
        /// keyword and any ordering itself.
        /// </summary>
        private List<TagData> _GetTagData(string sqlCondi)
        {
            const string col = "TagName, TagType, DeviceIdbw, ComportIdbw";
            string sql = string.Format("select {0} from pTag {1}",
                col, sqlCondi);
            var tagInfos = new List<TagData>();
            SQLCommand<OleSQLFactory>.Instance.FetchRow(sql, (dr) =>
            {
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        var tag = new TagData();
                        tag.Name = Convert.ToString(dr.GetValue(0));
                        tag.TypeWA = Convert.ToString(dr.GetValue(1));
                        tag.DeviceIdbw = Convert.ToInt32(dr.GetValue(2));
                        tag.ComportIdbw = Convert.ToInt32(dr.GetValue(3));
                        tagInfos.Add(tag);
                    }
                }
            });
            return tagInfos;
        }

        /// <summary>
        /// 获取标签数据
        /// </summary>
        /// <param name="projID"></param>
        /// <param name="scadaID"></param>
        /// <returns></returns>
        public TagData[] GetTagData(int projID, int scadaID)
        {
            // The where keyword is part of the condition because _GetTagData places it straight
            // after "from pTag"; rows come back sorted by name.
            var condi = string.Format("where ProjIdbw={0} and ProjNodeIdbw={1} order by TagName", projID, scadaID);
            return _GetTagData(condi).ToArray();
        }

        /// <summary>
        /// Fetches one page of pTag rows matching condi and sorts each row into the caller's lists:
        /// block tags go to blockTags, all others go to tagNames plus tagTypesWA.
        /// </summary>
        private void _GetFromDb(int curPage, int pageSize, string condi, List<string> tagNames, List<BlockTagInfo> blockTags, Dictionary<string, string> tagTypesWA)
        {
            // Counts the rows on earlier pages. For example, curPage 3 with pageSize 20 gives
            // start 40, so the first 40 names under the same condition are excluded and the next
            // 20 are taken.
            var start = pageSize * (curPage - 1);
            // The subquery reuses condi, including its order by TagName, so it selects the same
            // leading names that the outer query would otherwise return first.
            string excludePrevPages = "TagName not in (select top " + start + " TagName from pTag where " + condi + ") and ";
            // On page 1 nothing precedes the page, so the exclusion clause is dropped entirely.
            if (start == 0)
            {
                excludePrevPages = "";
            }
            // excludePrevPages ends with "and", so it must come before condi to join both filters
            // into one where clause.
            string sql = string.Format("select top {0} TagName, TagType, DeviceIdbw, ComportIdbw from pTag where {1} {2}", pageSize, excludePrevPages, condi);
            SQLCommand<OleSQLFactory>.Instance.FetchRow(sql, (dr) =>
            {
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        var tagName = dr.GetString(0);
                        var tagType = dr.GetString(1);
                        var deviceID = dr.GetInt32(2);
                        var comportID = dr.GetInt32(3);
                        // A TagType of "b" marks a block; its member tags are not listed here and
                        // are fetched by name prefix later in GetTagList.
                        if (tagType == "b")
                        {
                            // Only the block name and device are kept; TagName stays empty because
                            // members are resolved in GetTagList.
                            blockTags.Add( new BlockTagInfo{BlockName = tagName, TagName = "", DeviceID = deviceID});
                        }
                        else
                        {
                            // GetTagList reads this map for every plain tag it returns, so each
                            // name added to tagNames needs an entry here.
                            tagTypesWA[tagName] = tagType;
                            tagNames.Add(tagName);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Cache of tag lists keyed by uid. It is null when the parameterless constructor was used.
        /// </summary>
        Dictionary<long, List<TagData>> _cacheTagNames;
        /// <summary>
        /// Returns false on a null cache or an unknown uid, leaving the lists and allTagData
        /// untouched so the caller can fall back to the database. On a hit it fills the lists with
        /// one page, using the same block and plain split as _GetFromDb.
        /// </summary>
        bool _GetFromCache(long uid, int curPage, int pageSize,List<string> tagNames, List<BlockTagInfo> blockTags, Dictionary<string, string> tagTypesWA)
        {
            List<TagData> listTags = null;
            if (_cacheTagNames == null || !_cacheTagNames.TryGetValue(uid, out listTags))
            {
                return false;
            }

            // Takes the names from the whole cached list, not the page, so GetTagList can check
            // block members against every tag of the device.
            allTagData = listTags.Select(a => a.Name).ToList();
            // With 45 cached tags, page 3 and size 20, start is 40 and end is min(45, 60) = 45,
            // giving 5 tags. A start past the end runs no iterations.
            var start = pageSize * (curPage - 1);
            var end = Math.Min(listTags.Count, start+pageSize);
            for (int i = start; i < end; i++)
            {
                var tagData = listTags[i];
                var tagName = tagData.Name;
                var tagType = tagData.TypeWA;
                var deviceID = tagData.DeviceIdbw;
                var comportID = tagData.ComportIdbw;
                if (tagType == "b")
                {
                    blockTags.Add(new BlockTagInfo { BlockName = tagName, TagName = "", DeviceID = deviceID });
                }
                else
                {
                    tagTypesWA[tagName] = tagType;
                    tagNames.Add(tagName);
                }
            }
            return true;
        }

        /// <summary>
        /// Because this is an iterator, nothing below runs until the result is first enumerated.
        /// Argument parsing errors, queries and the update of allTagData all happen then.
        /// </summary>
        public IEnumerable<TagData> Get(Dictionary<string, object> args, string tb, string deviceName)
        {
            var tagNames = new List<string>();
            var listData = new List<TagData>();
            var blockTags = new List<BlockTagInfo>();
            var tagTypesWA = new Dictionary<string, string>();
            var paramDict = new Dictionary<string, string>();
            paramDict["device"] = deviceName;

            // The Dictionary indexer throws KeyNotFoundException if any of these keys is missing
            // from args.
            long uid = Convert.ToInt64(args["uid"]);
            var projID = Convert.ToInt32(args["projID"]);
            var scadaID = Convert.ToInt32(args["scadaID"]);
            var comportID = Convert.ToInt32(args["comportID"]);
            var deviceID = Convert.ToInt32(args["deviceID"]);
            var tagType = Convert.ToString(args["tagType"]);
            var curPage = Convert.ToInt32(args["curPage"]);
            var pageSize = Convert.ToInt32(args["pageSize"]);
            var defDeadband = Convert.ToDouble(args["defaultDeadband"]);

            // The trailing order by TagName gives both the page query and its exclusion subquery
            // in _GetFromDb a stable name order.
            var condi = string.Format("ProjIdbw={0} and ProjNodeIdbw={1} and ComportIdbw={2} and DeviceIdbw={3} and TagType in ({4}) order by TagName", projID, scadaID, comportID, deviceID, ToSqlInList(tagType));

            // The cache is tried first; pTag is only queried on a miss.
            if (!_GetFromCache(uid,curPage, pageSize, tagNames, blockTags, tagTypesWA))
            {
                _GetFromDb(curPage, pageSize, condi, tagNames, blockTags, tagTypesWA);
            }

            // The override maps and the name/number maps are passed as null, so every tag gets
            // this deviceID and comportID, ComportNbr stays 0 and DeviceName is not set.
            MTag.GetTagList(tagNames, blockTags, tagTypesWA, defDeadband, deviceID,
                comportID, scadaID, null, null, allTagData, ref listData);
            // The whole list is built before the first item is yielded.
            foreach (var item in listData)
            {
                yield return item;
            }
        }

        /// <summary>
        /// 获取 Analog、Discrete 以及 Text 类型的数据
        /// </summary>
        /// <param name="tagNames"></param>
        /// <param name="blockTags"></param>
        /// <param name="tagTypesWA"></param>
        /// <param name="defaultDeadband"></param>
        /// <param name="deviceIdbw"></param>
        /// <param name="comportIdbw"></param>
        /// <param name="scadaId"></param>
        /// <param name="deviceName"></param>
        /// <param name="comportNbr"></param>
        /// <param name="allTags"></param>
        /// <param name="listData"></param>
        public static void GetTagList(List<string> tagNames, List<BlockTagInfo> blockTags, Dictionary<string, string> tagTypesWA,
            double defaultDeadband, int deviceIdbw, int comportIdbw, int scadaId, Dictionary<string, string> deviceName,
            Dictionary<string,int> comportNbr, List<string> allTags, ref List<TagData> listData)
        {
            // Forwards with null per-tag device and comport maps, so every tag receives the
            // deviceIdbw and comportIdbw passed in.
            GetTagList(tagNames, blockTags, tagTypesWA, defaultDeadband, deviceIdbw, comportIdbw,scadaId, null,null,deviceName, comportNbr, allTags, ref listData);
        }


        /// <summary>
        /// 获取 Analog、Discrete 以及 Text 类型的数据
        /// </summary>
        /// <param name="tagNames"></param>
        /// <param name="blockTags"></param>
        /// <param name="tagTypesWA"></param>
        /// <param name="defaultDeadband"></param>
        /// <param name="deviceIdbw"></param>
        /// <param name="comportIdbw"></param>
        /// <param name="scadaId"></param>
        /// <param name="deviceName"></param>
        /// <param name="comportNbr"></param>
        /// <param name="allTags"></param>
        /// <param name="listData"></param>

        public static void GetTagList(List<string> tagNames, List<BlockTagInfo> blockTags, Dictionary<string, string> tagTypesWA, 
            double defaultDeadband, int deviceIdbw, int comportIdbw, int scadaId, Dictionary<string, int> deviceIdbws,
            Dictionary<string, int> comportIdbws,Dictionary<string, string> deviceName,
            Dictionary<string, int> comportNbr, List<string> allTags, ref List<TagData> listData)
        {
            // With a null allTags the method returns before any query and listData is left as it
            // was.
            if (allTags == null)
            {
                return;
            }
            // A ref parameter cannot be used inside a lambda, so the callbacks add to this local
            // copy of the same list reference.
            var tmpListData = listData;
            // Joins the escaped names with ',' so the outer quotes complete the list; for example
            // A and B give 'A','B'. An empty tagNames yields ('').
            string condi = string.Join("','", tagNames.Select(n => EscapeSql(n)));
            // Unions the six tag tables. The third column is a constant per source table: 1 for
            // tAnalog, tAcc and tCalcAnalog, 2 for tDiscrete and tCalcDiscrete, 3 for tText. The
            // fourth column is the array item count, or 0 for the two calc tables.
            string sql = @"select TagName, Description, 1, ArrayItemNumber from tAnalog where TagName in ('" + condi
                          + "') and ProjNodeIdbw=" + scadaId + " order by TagName union " +
                          "select TagName, Description, 1, ArrayItemNumber from tAcc where TagName in ('" + condi + "') and ProjNodeIdbw=" + scadaId + " order by TagName union" +
                          " select TagName, Description, 1, 0 from tCalcAnalog where TagName in ('" + condi + "')  and ProjNodeIdbw=" + scadaId + " order by TagName union" +
                          " select TagName, Description, 2, ArrayItemNumber from tDiscrete where TagName in ('" + condi + "')  and ProjNodeIdbw=" + scadaId + " order by TagName union" +
                          " select TagName, Description, 2, 0  from tCalcDiscrete where TagName in ('" + condi + "') and ProjNodeIdbw=" + scadaId + "  order by TagName union" +
                          " select TagName, Description, 3, ArrayItemNumber from tText where TagName in ('" + condi + "')  and ProjNodeIdbw=" + scadaId + " order by TagName";
            SQLCommand<OleSQLFactory>.Instance.FetchRow(sql, (dr) =>
            {
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        TagData tag = new TagData();
                        tag.ComportNbr = 0;
                        tag.Name = Convert.ToString(dr.GetValue(0));
                        var tmpDevice = deviceIdbw;
                        var tmpComport = comportIdbw;
                        // A per-tag map entry replaces the default device or comport only when it
                        // is non-zero. When a map is given, every returned name must be a key, or
                        // the indexer throws.
                        if (deviceIdbws != null && deviceIdbws[tag.Name] != 0)
                        {
                            tmpDevice = deviceIdbws[tag.Name];
                        }
                        if (comportIdbws != null && comportIdbws[tag.Name] != 0)
                        {
                            tmpComport = comportIdbws[tag.Name];
                        }
                        tag.Description = Convert.ToString(dr.GetValue(1));
                        tag.Type = Convert.ToInt32(dr.GetValue(2));
                        tag.BeUploadCloud = false;
                        tag.Deadband = defaultDeadband;
                        // Every name returned by the query must be a key in tagTypesWA, otherwise
                        // KeyNotFoundException stops the read.
                        tag.TypeWA = tagTypesWA[tag.Name];
                        tag.DeviceIdbw = tmpDevice;
                        tag.ComportIdbw = tmpComport;
                        tag.CloudDataLog = false;
                        tag.ArraySize = Convert.ToInt32(dr.GetValue(3));
                        // ComportNbr and DeviceName come from the maps only when both are
                        // supplied; otherwise ComportNbr keeps 0.
                        if (deviceName != null && comportNbr != null)
                        {
                            tag.ComportNbr = comportNbr[tag.Name];
                            tag.DeviceName = deviceName[tag.Name];
                        }
                        tmpListData.Add(tag);
                    }
                }
            });

            string strTemp = string.Empty;
            // Runs one query per block tag, so N blocks cost N extra round trips to the database.
            for (int i = 0; i < blockTags.Count; i++)
            {
                var block = blockTags[i];

                // Matches members named with the block name followed by a colon, restricted to the
                // block's own DeviceID and the node. strTemp is empty, so the {4} slot adds no
                // condition.
                var blockSql = string.Format("select TagName, Description, 1,ArrayItemNumber from tAnalog where TagName like '{0}:%' and DeviceIdbw={1} and ProjNodeIdbw = {2} {4} order by TagName union " +
                    "select TagName, Description, 1,ArrayItemNumber from tAcc where TagName like '{0}:%' and DeviceIdbw={1} and ProjNodeIdbw = {2} {4} order by TagName union " +
                    "select TagName, Description, 1,0 from tCalcAnalog where TagName like '{0}:%' and DeviceIdbw={1} and ProjNodeIdbw = {2} {4} order by TagName union " +
                    "select TagName, Description, 2,ArrayItemNumber from tDiscrete where TagName like '{0}:%' and DeviceIdbw={1} and ProjNodeIdbw = {2} {4} order by TagName union " +
                    "select TagName, Description, 2,0 from tCalcDiscrete where TagName like '{0}:%' and DeviceIdbw={1} and ProjNodeIdbw = {2} {4} order by TagName union " +
                    "select TagName, Description, 3,0 from tText where TagName like '{0}:%' and DeviceIdbw={1} and ProjNodeIdbw = {2} {4} order by TagName",
                    EscapeSql(block.BlockName), block.DeviceID, scadaId, comportIdbw, strTemp);
                SQLCommand<OleSQLFactory>.Instance.FetchRow(blockSql, (dr) =>
                {
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            TagData tag = new TagData();
                            var name = Convert.ToString(dr.GetValue(0));
                            // Skips members whose name is already in allTags, so a tag listed
                            // there is not added a second time as a block member.
                            if (!allTags.Exists(a => a.ToString() == name))
                            {
                                tag.Name = name;
                                tag.Description = Convert.ToString(dr.GetValue(1));
                                tag.Type = Convert.ToInt32(dr.GetValue(2));
                                tag.BeUploadCloud = false;
                                tag.Deadband = defaultDeadband;
                                // Members are marked with type "b" regardless of the table they
                                // came from.
                                tag.TypeWA = "b";
                                var tmpDevice = deviceIdbw;
                                var tmpComport = comportIdbw;
                                // Overrides for members are looked up by the block's name, not by
                                // the member's name, so the maps need block names as keys.
                                if (deviceIdbws != null && deviceIdbws[block.BlockName] != 0)
                                {
                                    tmpDevice = deviceIdbws[block.BlockName];
                                }
                                if (comportIdbws != null && comportIdbws[block.BlockName] != 0)
                                {
                                    tmpComport = comportIdbws[block.BlockName];
                                }
                                tag.DeviceIdbw = tmpDevice;
                                tag.ArraySize = Convert.ToInt32(dr.GetValue(3));
                                tag.ComportIdbw = tmpComport;
                                if (deviceName != null && comportNbr != null)
                                {
                                    tag.ComportNbr = comportNbr[block.BlockName];
                                    tag.DeviceName = deviceName[block.BlockName];
                                }
                                tag.CloudDataLog = false;
                                tmpListData.Add(tag);
                            }
                        }
                    }
                });
            }
            // Assigns back the same list the caller passed in; items were already added to it in
            // place.
            listData = tmpListData;
        }
        /// <summary>
        /// 获取标签数量
        /// </summary>
        /// <param name="args">查询参数</param>
        /// <param name="tb">数据表名</param>
        /// <returns></returns>
        public int GetCount(Dictionary<string, object> args, string tb)
        {
            var projID = Convert.ToInt32(args["projID"]);
            var scadaID = Convert.ToInt32(args["scadaID"]);
            var comportID = Convert.ToInt32(args["comportID"]);
            var deviceID = Convert.ToInt32(args["deviceID"]);
            var tagType = Convert.ToString(args["tagType"]);
            // Uses the same filter as Get but without ordering, so the count covers all pages of
            // that query.
            var condi = string.Format("ProjIdbw={0} and ProjNodeIdbw={1} and ComportIdbw={2} and DeviceIdbw={3} and TagType in ({4})", projID, scadaID, comportID, deviceID, ToSqlInList(tagType));
            var sql = string.Format("select COUNT(TagName) from pTag where {0}", condi);
            object count = null;
            var ret = 0;
            // On a failed query the error is logged and 0 is returned, which callers cannot tell
            // apart from an empty result.
            if (SQLCommand<OleSQLFactory>.Instance.Query(sql, out count))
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
        /// 插入标签数据
        /// </summary>
        /// <param name="item">标签数据</param>
        /// <param name="tb">数据表名</param>
        public void Create(TagData item, string tb)
        {
        }

        /// <summary>
        /// 不具体实现, 标签不修改信息
        /// </summary>
        /// <param name="item">标签数据</param>
        /// <param name="tb">数据表名</param>
        public void Update(TagData item, string tb)
        {
        }

        /// <summary>
        /// 不具体实现，标签不删除
        /// </summary>
        /// <param name="item">标签数据</param>
        /// <param name="tb">数据表名</param>
        public void Delete(TagData item, string tb)
        {
        }

        /// <summary>
        /// The body is empty, so calling this leaves pTag unchanged, as do the other array
        /// overloads below.
        /// </summary>
        public void Create(TagData[] item, string tb)
        {
        }

        public void Update(TagData[] item, string tb)
        {
        }

        public void Delete(TagData[] item, string tb)
        {
        }
    }
}
