/*
 * Static helpers for a tag configuration tool: page-window calculation, MD5 hashing, user record
 * lookup, table and column upkeep, and paged tag queries against the Jet configuration database.
 * Every database helper goes through the shared SQLCommand<OleSQLFactory> instance. getValidPara
 * and CheckAndCreateTable call Init themselves, but SearchTag, GetSettedTag and
 * SetDefauktScanTypeColumnIfNotExist use whatever connection the instance already holds. The tag
 * queries count the matches first and return early on zero. They then select the TOP pageSize rows
 * whose names are not among the first offset names of the same ordered filter. GetSettedTag then
 * fills in description, value type and array size from the tag definition tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.UI.WebControls;
using WaCloudWhitelist.Model;

namespace WaCloudWhitelist
{
    public class WaTool
    {
        /// <param name="DispSize">The number of pages to display</param>
        /// <param name="CurPage">The current page number</param> 
        /// <param name="TotalPages">The total number of pages</param>
        public static void CalPages(int DispSize, int CurPage, int TotalPages, out int DispStart, out int DispEnd)
        {
            DispStart = DispEnd = 0;

            // Half of the window, rounded up. A DispSize of 5 gives 3, and a DispSize of 4 gives
            // 2.
            int HalfOfSize = Convert.ToInt32(Math.Ceiling((decimal)DispSize / 2));

            // Puts the current page at the end of the first half and clamps the start to page 1.
            // With DispSize 5, CurPage 6 and TotalPages 8, DispStart is 4, CountBefore 3,
            // CountAfter 2 and DispEnd 8, so pages 4 to 8 are shown.
            DispStart = Math.Max(1, CurPage - HalfOfSize + 1);
            int CountBefore = CurPage - DispStart + 1;

            int CountAfter = DispSize - CountBefore;
            DispEnd = Math.Min(TotalPages, CurPage + CountAfter);

            // Counts the window slots left unused when the end is clamped by TotalPages. With
            // DispSize 5, CurPage 8 and TotalPages 8, DispStart is 6, DispEnd 8 and NumMore 2, so
            // the loop moves DispStart down to 4.
            int NumMore = DispSize - (DispEnd - DispStart + 1);
            // Handles cases where we can't display all page number(s) before current page number. Ex: 2 3 [4]  6 7 8 9 10
            while (NumMore > 0 && DispStart > 1)
            {
                DispStart--;
                NumMore--;
            }
        }

        public static string MD5(string original)
        {
            // Hashes the UTF-8 bytes and removes BitConverter's dashes, giving a 32-character
            // uppercase hex string.
            return BitConverter.ToString(new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(original))).Replace("-", String.Empty);
        }

        public static string[] getValidPara(string user)
        {
            // Returns five fields in order: user name, Password, Password2, the level string and
            // crc as text. If no row matches, the text fields stay empty and crc is "0".
            string[] par = new string[5];
            SQLCommand<OleSQLFactory>.Instance.Init(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + ServerConfig.Instance.bwCfgMdb);
            // The trimmed name admin reads from pUserPassword, and every other name reads from
            // pAdmin. Only the comparison uses the trimmed name; the query uses the untrimmed name
            // with its quotes doubled.
            string table = user.Trim() == "admin" ? "pUserPassword" : "pAdmin";
            string sql = string.Format("select * from {0} where UserName= '{1}'", table, user.Replace("'", "''"));

            string usr = string.Empty;
            string pw = string.Empty;
            string key = string.Empty;
            string level = string.Empty;
            int crc = 0;

            // If several rows match, each row overwrites the user fields and appends another 128
            // entries to level.
            SQLCommand<OleSQLFactory>.Instance.FetchRow(sql, dr =>
            {
                if (dr.HasRows)
                    while (dr.Read())
                    {
                        usr = Convert.ToString(dr["UserName"]);
                        pw = Convert.ToString(dr["Password"]);
                        key = Convert.ToString(dr["Password2"]);
                        crc = Convert.ToInt32(dr["crc"]);

                        string fieldName = string.Empty;
                        // Reads columns Area000 to Area127, padding the index to three digits. For
                        // example, 7 becomes Area007 and 42 becomes Area042.
                        for (int i = 0; i < 128; i++)
                        {
                            if (i < 10)
                                fieldName = "Area00" + i.ToString();
                            else if (i < 100)
                                fieldName = "Area0" + i.ToString();
                            else
                                fieldName = "Area" + i.ToString();
                            int areaValue = Convert.ToInt32(dr[fieldName]);
                            // Each value is cast to a byte and written as two hex digits, so 10
                            // gives "0A". One row therefore adds 256 characters to level.
                            string hexLevel = BitConverter.ToString(new byte[] { (byte)areaValue });
                            if (areaValue <= 15)
                                level += hexLevel;
                            else
                                level += hexLevel;
                        }
                    }
            });

            par[0] = usr;
            par[1] = pw;
            par[2] = key;
            par[3] = level;
            par[4] = crc.ToString();
            return par;
        }

        /// <summary>
        /// Creates the table when it is missing. If it exists but lacks any listed column, the
        /// table is dropped and created again, which discards its existing rows.
        /// </summary>
        public static void CheckAndCreateTable(string tableName, string[] necessaryCol, string[] createSqls)
        {
            bool isCreateNeeded = false;
            SQLCommand<OleSQLFactory>.Instance.Init(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + ServerConfig.Instance.bwCfgMdb);
            if (!isTableExist(tableName))
                isCreateNeeded = true;
            else if (necessaryCol != null)
            {
                for (int i = 0; i < necessaryCol.Length; i++)
                {
                    if (!SQLCommand<OleSQLFactory>.Instance.IsColumnExist(tableName, necessaryCol[i]))
                    {
                        // The loop stops at the first missing column. If the drop fails,
                        // isCreateNeeded stays false and the create scripts do not run.
                        bool result = SQLCommand<OleSQLFactory>.Instance.Query("drop table " + tableName, null, true);
                        if (result)
                        {
                            isCreateNeeded = true;
                        }

                        break;
                    }
                }
            }

            if (isCreateNeeded)
            {
                // Runs all create scripts through the array overload of Query. A failure is only
                // logged, not thrown.
                if (!SQLCommand<OleSQLFactory>.Instance.Query(createSqls))
                {
                    WaLogger.Instance.Error("[WaTool.CheckAndCreateTable] failed.");
                }
            }
        }

        /// <summary>
        /// Check whether the field ScanType exists in the designated table
        /// if not, create the filed and update the data to 0;
        /// </summary>
        public static void SetDefauktScanTypeColumnIfNotExist(string tableName)
        {
            // Returns without any change when the table is missing or already has a ScanType
            // column.
            if (!isTableExist(tableName))
            {
                return;
            }

            if (SQLCommand<OleSQLFactory>.Instance.IsColumnExist(tableName, "ScanType"))
            {
                return;
            }

            string strAddScanType = string.Format("ALTER TABLE {0} ADD COLUMN {1} INTEGER", tableName, "ScanType");
            string strUpdateScanType = string.Format("UPDATE {0} SET {1} = 0", tableName, "ScanType");
            string strScanTypeIsNotNULL = string.Format("ALTER TABLE {0} ALTER COLUMN {1} INTEGER NOT NULL", tableName, "ScanType");
            // The order matters: the column is added as nullable, existing rows are set to 0
            // (Normal), and only then is NOT NULL applied, so every existing row already has a
            // value.
            SQLCommand<OleSQLFactory>.Instance.Query(strAddScanType, null, true);
            SQLCommand<OleSQLFactory>.Instance.Query(strUpdateScanType, null, true);
            SQLCommand<OleSQLFactory>.Instance.Query(strScanTypeIsNotNULL, null, true);
        }

        private static bool isTableExist(string tableName)
        {
            // Existence is inferred from whether a query with an always-false WHERE clause
            // succeeds. The query returns no rows either way.
            return SQLCommand<OleSQLFactory>.Instance.Query("select * from " + tableName + " where 1=0", null, false);
        }

        /// <summary>
        /// Returns one page of tags whose names contain search, and sets totalCount from a count
        /// over all tag types. Types 6, 7, 8, 12 and b are joined to pDevice to get a device name
        /// and port number. The other types take their device name from getDBTypeName and port 0.
        /// All the collected maps go to MTag.GetTagList, which fills listData.
        /// </summary>
        public static IList<TagData> SearchTag(string search, int projID, int scadaID, int curPage, int pageSize, double defaultDeadband, string deviceName, out int totalCount)
        {
            totalCount = 0;
            int DeviceIdbw = 0;
            int ComportIdbw = 0;

            string[] searchParts;

            search = search.Replace("'", "''");
            string orPrefixLike = ")";
            // If search contains a colon, names that contain the text before the first colon also
            // match, so "AI:1" matches names containing "AI:1" or "AI". Without a colon,
            // orPrefixLike only closes the parenthesis opened in the WHERE clause.
            if (search.IndexOf(':') > -1)
            {
                searchParts = search.Split(':');
                orPrefixLike = "or a.TagName like '%" + searchParts[0] + "%' )";
            }
            List<string> tagNames = new List<string>();
            Dictionary<string, string> dicDeviceNames = new Dictionary<string, string>();
            Dictionary<string, int> dicComportNums = new Dictionary<string, int>();
            Dictionary<string, int> dicDeviceIds = new Dictionary<string, int>();
            Dictionary<string, int> dicComportIds = new Dictionary<string, int>();
            List<TagData> listData = new List<TagData>();
            List<BlockTagInfo> blockTags = new List<BlockTagInfo>();
            Dictionary<string, string> dicTagTypesWA = new Dictionary<string, string>();
            // The number of rows to skip. curPage starts at 1, so page 3 with a pageSize of 20
            // skips 40 rows.
            int currentPos = pageSize * (curPage - 1);
            // The count filter covers types 0 to 12 and b. The two page queries below split that
            // set into 6, 7, 8, 12 and b, and 0 to 5, 9, 10 and 11.
            string strWhereTemp = "a.ProjIdbw=" + projID + " and a.ProjNodeIdbw=" + scadaID + " and (a.TagName like '%" + search.Trim() + "%'" + orPrefixLike + " and a.TagType in ('0','1','2','3','4','5','6','7','8','9','10','11','12','b')";
            string strWhereTempTypeCanBeWhitelist = "a.ProjIdbw=" + projID + " and a.ProjNodeIdbw=" + scadaID + " and (a.TagName like '%" + search.Trim() + "%'" + orPrefixLike + " and a.TagType in ('6','7','8','b','12')";
            string strWhereTempTypeCanNotBeWhitelist = "a.ProjIdbw=" + projID + " and a.ProjNodeIdbw=" + scadaID + " and (a.TagName like '%" + search.Trim() + "%'" + orPrefixLike + " and a.TagType in ('0','1','2','3','4','5','9','10','11')";
            object count = null;
            string sql1 = "select count(a.TagName) from pTag a where " + strWhereTemp;
            if (SQLCommand<OleSQLFactory>.Instance.Query(sql1, out count, false))
            {
                totalCount = Convert.ToInt32(count);
            }
            else
            {
                WaLogger.Instance.Error("[WaTool.SearchTag] sql(count) failed.");
            }
            if (totalCount == 0)
            {
                // With no matches, an empty list is returned and neither page query runs.
                return listData;
            }
            string strWhereCanBeWhitelist = " and a.ComportIdbw=b.ComportIdbw  and  a.ProjNodeIdbw= b.ProjNodeIdbw and a.DeviceIdbw=b.DeviceIdbw";
            // Earlier pages are skipped by excluding the first currentPos names of the full
            // filtered list, ordered by name. This clause is dropped on page 1.
            string excludePrevPages = "a.TagName not in (select top " + currentPos + " TagName from pTag a where " + strWhereTemp + " order by TagName) and ";
            if (currentPos == 0)
                excludePrevPages = "";
            int comportNum = 0;
            // The join on port, node and device ids gives each tag row its device name and port
            // number.
            string sql2 = "select top " + pageSize + " a.TagName, a.TagType, a.DeviceIdbw, a.ComportIdbw ,b.DeviceName , b.ComportNbr " + "from pTag a, pDevice b where " + excludePrevPages + strWhereTempTypeCanBeWhitelist + strWhereCanBeWhitelist + " order by TagName";
            SQLCommand<OleSQLFactory>.Instance.FetchRow(sql2, dr =>
            {
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        try
                        {
                            string tagName = dr.GetString(0);
                            string tagTypeWA = dr.GetString(1);
                            int deviceId = dr.GetInt32(2);
                            // DeviceIdbw and ComportIdbw end up holding the last row read across
                            // both queries, and those are the values GetTagList receives as its
                            // single device and port arguments.
                            DeviceIdbw = deviceId;
                            ComportIdbw = dr.GetInt32(3);
                            deviceName = dr.GetString(4);
                            // The port number is parsed from the column's string form. If any read
                            // in this row fails, the catch logs it and moves to the next row, so
                            // later rows are still read.
                            comportNum = int.Parse(dr["ComportNbr"].ToString());
                            tagNames.Add(tagName);
                            dicDeviceNames[tagName] = deviceName;
                            dicComportNums[tagName] = comportNum;
                            dicTagTypesWA[tagName] = tagTypeWA;
                            dicDeviceIds[tagName] = DeviceIdbw;
                            dicComportIds[tagName] = ComportIdbw;
                            // Type b tags are added both to tagNames and to blockTags, with an
                            // empty TagName.
                            if (tagTypeWA == "b")
                            {
                                blockTags.Add(new BlockTagInfo
                                {
                                    BlockName = tagName,
                                    TagName = "",
                                    DeviceID = deviceId
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            WaLogger.Instance.Error("[error]" + ex.Message);
                        }
                    }
                }
            });

            string sqlNotCanBeWhitelist = "select top " + pageSize + " a.TagName, a.TagType, a.DeviceIdbw, a.ComportIdbw from pTag a where " + excludePrevPages + strWhereTempTypeCanNotBeWhitelist + " order by TagName";
            SQLCommand<OleSQLFactory>.Instance.FetchRow(sqlNotCanBeWhitelist, dr =>
            {
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        string tagName = dr.GetString(0);
                        string tagTypeWA = dr.GetString(1);
                        int deviceId = dr.GetInt32(2);
                        DeviceIdbw = deviceId;
                        ComportIdbw = dr.GetInt32(3);

                        if (tagTypeWA == "b")
                        {
                            blockTags.Add(new BlockTagInfo
                            {
                                BlockName = tagName,
                                TagName = "",
                                DeviceID = deviceId
                            });
                        }
                        else
                        {
                            ActionWhitelist action = new ActionWhitelist();
                            Dictionary<int, string> dicAttribute = action.getDBTypeName();
                            // The type code is parsed as an int and used as a key into
                            // getDBTypeName, and the name found is stored as the device name. A
                            // code missing from that dictionary throws KeyNotFoundException, and
                            // this loop has no catch.
                            deviceName = dicAttribute[int.Parse(tagTypeWA)];
                            comportNum = 0;
                            tagNames.Add(tagName);
                            dicTagTypesWA[tagName] = tagTypeWA;
                            dicDeviceNames[tagName] = deviceName;
                            dicComportNums[tagName] = comportNum;
                            dicDeviceIds[tagName] = DeviceIdbw;
                            dicComportIds[tagName] = ComportIdbw;
                        }
                    }
                }
            });
            // Hands all the maps, keyed by tag name, to MTag.GetTagList, which adds the resulting
            // TagData items to listData through the ref argument.
            MTag.GetTagList(tagNames, blockTags, dicTagTypesWA, defaultDeadband, DeviceIdbw, ComportIdbw, scadaID, dicDeviceIds,
                dicComportIds, dicDeviceNames, dicComportNums, tagNames, ref listData);

            return listData;
        }

        /// <summary>
        /// Returns one page of rows from table tb that are marked BeUploadCloud for this project
        /// and node, ordered by name. It then overlays description, value type and array size from
        /// the tag definition tables.
        /// </summary>
        public static IList<TagData> GetSettedTag(int projID, int scadaID, int curPage, int pageSize, out int totalCount, string tb)
        {
            totalCount = 0;

            List<string> tagNames = new List<string>();
            List<TagData> listData = new List<TagData>();

            int currentPos = pageSize * (curPage - 1);

            string strWhere = "ProjIdbw=" + projID + " and ProjNodeIdbw=" + scadaID + " and BeUploadCloud=True";
            object count = null;
            string sql1 = "select count(TagName) from " + tb + " where " + strWhere;
            if (SQLCommand<OleSQLFactory>.Instance.Query(sql1, out count, false))
            {
                totalCount = Convert.ToInt32(count);
            }
            else
            {
                WaLogger.Instance.Error("[WaTool.SearchTag] sql(count) failed.");
            }
            if (totalCount == 0)
            {
                return listData;
            }

            // Uses the same paging scheme as SearchTag. For example, curPage 2 with a pageSize of
            // 10 excludes the first 10 names.
            string excludePrevPages = "TagName not in (select top " + currentPos + " TagName from " + tb + " where " + strWhere + " order by TagName) and ";
            if (currentPos == 0)
                excludePrevPages = "";

            string sql2 = "select top " + pageSize + " TagName, Deadband, TagTypeWA ,DeviceIdbw, ComportIdbw,CloudDataLog, ArraySize, DeviceName,ScanType  from " + tb + " where " + excludePrevPages + strWhere + " order by TagName";
            SQLCommand<OleSQLFactory>.Instance.FetchRow(sql2, dr =>
            {
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        TagData data = new TagData();
                        data.Name = Convert.ToString(dr.GetValue(0));
                        data.Description = "";
                        // Type and Description start as defaults. The lookup below overwrites
                        // them, together with ArraySize, for each name it finds in the tag tables.
                        data.Type = 0;
                        data.ArraySize = 0;
                        data.BeUploadCloud = true;
                        data.Deadband = Convert.ToDouble(dr.GetValue(1));
                        data.TypeWA = dr.GetValue(2).ToString();
                        data.DeviceIdbw = Convert.ToInt32(dr.GetValue(3));
                        data.ComportIdbw = Convert.ToInt32(dr.GetValue(4));
                        data.CloudDataLog = Convert.ToBoolean(dr.GetValue(5));
                        // The array size stored in tb is kept only when the name is not found by
                        // the lookup below.
                        data.ArraySize = Convert.ToInt32(dr.GetValue(6));
                        data.DeviceName = dr.GetValue(7).ToString();
                        // ScanType is parsed from its text form. If parsing fails, TryParse sets
                        // the field to Normal (0).
                        Enum.TryParse<Enumeration.ScanType>(Convert.ToString(dr.GetValue(8)), out data.ScanType);
                        listData.Add(data);
                        tagNames.Add(data.Name);
                    }
                }
            });

            // Quotes in names are doubled before the IN list is built. If the page is empty, the
            // list becomes a single empty string and no row matches.
            string tagNameList = string.Join("','", tagNames.Select(n => n.Replace("'", "''")));
            // Combines six tag tables. tAnalog and tAcc give type 1 with their array item count,
            // tCalcAnalog gives 1 with size 0, tDiscrete gives 2 with its count, tCalcDiscrete
            // gives 2 with 0, and tText gives 3 with 0.
            string sql3 = "select TagName, Description, 1 ," + "ArrayItemNumber from tAnalog where TagName in ('" + tagNameList + "')  and ProjNodeIdbw = " + scadaID + " order by TagName union " + "select TagName, Description, 1," + "ArrayItemNumber from tAcc where TagName in ('" + tagNameList + "') and ProjNodeIdbw = " + scadaID + " order by TagName union  " + "select TagName, Description, 1,0 from tCalcAnalog where TagName in ('" + tagNameList + "') and ProjNodeIdbw = " + scadaID + " order by TagName union " + "select TagName, Description, 2,ArrayItemNumber from tDiscrete where TagName in ('" + tagNameList + "') and ProjNodeIdbw = " + scadaID + " order by TagName union " + "select TagName, Description, 2,0 from tCalcDiscrete where TagName in ('" + tagNameList + "') and ProjNodeIdbw = " + scadaID + " order by TagName union " + "select TagName, Description, 3,0 from tText where TagName in ('" + tagNameList + "') and ProjNodeIdbw = " + scadaID + " order by TagName";
            SQLCommand<OleSQLFactory>.Instance.FetchRow(sql3, dr =>
            {
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        string tName = Convert.ToString(dr.GetValue(0));
                        string tDesc = Convert.ToString(dr.GetValue(1));
                        int tType = Convert.ToInt32(dr.GetValue(2));
                        int tArraySize = Convert.ToInt32(dr.GetValue(3));
                        // Each result row is matched by a linear search that updates the first
                        // list entry with that name. A name found in several tables keeps the
                        // values from the last row read.
                        for (int i = 0; i < listData.Count; i++)
                        {
                            if (listData[i].Name == tName)
                            {
                                listData[i].Description = tDesc;
                                listData[i].Type = tType;
                                listData[i].ArraySize = tArraySize;
                                break;
                            }
                        }
                    }
                }
            });

            return listData;
        }
    }
}
