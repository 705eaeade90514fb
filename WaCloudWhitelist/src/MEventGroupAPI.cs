/*
 * Manages event groups for one project node. An event group is a row in the event table with
 * trigger-tag and send-tag link rows in two other tables. Table names come from WhitelistTableMgt,
 * chosen by the isWisePaas flag, and every statement is scoped by the project id and node id fixed
 * in the constructor. Tags that can be linked come from the whitelist table: cloud-upload tags
 * with scan type 1 or 2. GetTagList groups them by type, and DeleteInvalidTags drops links to tags
 * no longer in that set. Create, Update and Delete build SQL text and send several statements as
 * one batch. The buffers _tmps, _lstwData and _lstEventObj are instance state that each method
 * clears before use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.Common;
using WaCloudWhitelist.EventGoup;

namespace WaCloudWhitelist
{
    public class MEventGroupAPI
    {
        private Int32 _pid;
        private Int32 _nid;
        private Boolean _isWisePaas;
        /// <summary>
        /// These are six buckets indexed by category: 0 accumulated, 1 calculated, 2 constant, 3
        /// system, 4 I/O tags, 5 I/O blocks. _AddToListWData and GetTagList rely on this order.
        /// </summary>
        private List<List<String>> _lstwData;
        private List<EventObject> _lstEventObj;
        /// <summary>
        /// This scratch list is shared by Get, Create and Update, and each clears it first. Its
        /// contents belong only to the call in progress.
        /// </summary>
        private List<String> _tmps;
        private WhitelistTableMgt _tbl;

        public MEventGroupAPI(int pid, int nid, bool isWisePaas)
        {
            _pid = pid;
            _nid = nid;
            _isWisePaas = isWisePaas;
            _tmps = new List<string>();
            _lstEventObj = new List<EventObject>();
            _lstwData = new List<List<string>>();
            // Exactly six lists must be added, because _AddToListWData indexes up to [5].
            _lstwData.Add(new List<string>());
            _lstwData.Add(new List<string>());
            _lstwData.Add(new List<string>());
            _lstwData.Add(new List<string>());
            _lstwData.Add(new List<string>());
            _lstwData.Add(new List<string>());
            _tbl = new WhitelistTableMgt(_isWisePaas);
        }

        /// <summary>
        /// Doubles single quotes so the value fits inside a '...' SQL literal. For example, O'Neil
        /// becomes O''Neil. A null result concatenates as empty, so a null name is stored as ''.
        /// </summary>
        private static String _SqlText(String value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private void _ClearListWData()
        {
            foreach (var lst in _lstwData) lst.Clear();

        }

        /// <summary>
        /// Maps the whitelist's TagTypeWA code to a bucket, for example "4" to constants and "10"
        /// to system. Any code not listed, including null, is skipped here, but GetTagList still
        /// puts that tag in AllTags.
        /// </summary>
        private void _AddToListWData(String tagname, String tagtypewa)
        {
            switch (tagtypewa)
            {
                case "0":
                    _lstwData[0].Add(tagname);
                    break;

                case "1":
                case "2":
                    _lstwData[1].Add(tagname);
                    break;

                case "3":
                case "4":
                case "5":
                    _lstwData[2].Add(tagname);
                    break;

                case "9":
                case "10":
                case "11":
                case "12":
                    _lstwData[3].Add(tagname);
                    break;

                case "6":
                case "7":
                case "8":
                    _lstwData[4].Add(tagname);
                    break;

                case "b":
                    _lstwData[5].Add(tagname);
                    break;
            }
        }

        public EventTags GetTagList()
        {
            // The buckets persist between calls, so they are emptied first. The arrays below are
            // copies, so later calls do not change an EventTags already returned.
            this._ClearListWData();
            HashSet<string> all = new HashSet<string>();
            // DeleteInvalidTags repeats this filter to decide which links are still valid, so the
            // two must change together.
            var strwhere = "ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid + " and BeUploadCloud=true and ScanType in (1,2)";//RT, Poll
            var strTagSQL = "select TagName, TagTypeWA from " + _tbl.Whitelist + " where " + strwhere;
            SQLCommand<OleSQLFactory>.Instance.FetchRow(strTagSQL, dr => {
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        var tagname = Convert.ToString(dr.GetValue(0));
                        var tagtypewa = Convert.ToString(dr.GetValue(1));
                        this._AddToListWData(tagname, tagtypewa);
                        // The HashSet makes AllTags hold each name once. A name repeated in the
                        // whitelist can still appear twice in its category array.
                        all.Add(tagname);
                    }
                }
            });
            return new EventTags()
            {
                Accumu = _lstwData[0].ToArray(),
                Calcu = _lstwData[1].ToArray(),
                Const = _lstwData[2].ToArray(),
                System = _lstwData[3].ToArray(),
                IOTags = _lstwData[4].ToArray(),
                IOBlocks = _lstwData[5].ToArray(),
                AllTags = all.ToArray()
            };
        }

        /// <summary>
        /// Counts link rows for the event in the trigger-tag table. A failed query is logged and
        /// reported as 0.
        /// </summary>
        public Int32 CountTriggers(Int32 eventId)
        {
            var strSQL = "select count(EventId) from " + _tbl.EventTriggerTags + " where ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid + " and EventId=" + eventId;
            int retCount = 0;
            object retData;
            if (SQLCommand<OleSQLFactory>.Instance.Query(strSQL, out retData) == true) {
                retCount = Convert.ToInt32(retData);
            }
            else
            {
                WaLogger.Instance.Error("[MEventGroup.CountTriggers] Failure to get count of trigger tags");
            }
            return retCount;
        }

        /// <summary>
        /// Works like CountTriggers but on the send-tag table.
        /// </summary>
        public Int32 CountTags(Int32 eventId)
        {
            var strSQL = "select count(EventId) from " + _tbl.EventTags + " where ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid + " and EventId=" + eventId;
            int retCount = 0;
            object retData;
            if (SQLCommand<OleSQLFactory>.Instance.Query(strSQL, out retData) == true) {
                retCount = Convert.ToInt32(retData);
            }
            else
            {
                WaLogger.Instance.Error("[MEventGroup.CountTags] Failure to get count of tags");
            }
            return retCount;
        }

        public EventObject[] GetEventListAll()
        {
            // _lstEventObj is reused across calls and returned as a copy, so clearing it does not
            // affect earlier results.
            _lstEventObj.Clear();
            var strSQL = "select * from " + _tbl.Event + " where ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid;
            SQLCommand<OleSQLFactory>.Instance.FetchRow(strSQL, dr => {
                if (dr.HasRows)
                {
                    // Each EventObject property name is read as a column of the same name, so the
                    // event table must have a column for every property.
                    var pns = new EventObject().GetPropertiesName();
                    while (dr.Read())
                    {
                        var tgt = new EventObject();
                        foreach (var pn in pns)
                        {
                            if (pn == "EventType")
                            {
                                var et = EventType.dbandOr;
                                // EventType is stored as the enum name text and is parsed back by
                                // name.
                                Enum.TryParse<EventType>((String)dr.GetValue("EventType"), out et);
                                tgt.EventType = et;
                            }
                            else
                            {
                                tgt.SetPropertyValue(pn, dr.GetValue(pn));
                            }
                        }
                        _lstEventObj.Add(tgt);
                    }
                }
            });
            return _lstEventObj.ToArray();
        }

        /// <summary>
        /// Removes send-tag and trigger-tag links whose TagName no longer passes the whitelist
        /// filter. Event rows are kept even if they lose all their links.
        /// </summary>
        public void DeleteInvalidTags()
        {
            var whitelist = "ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid + " and BeUploadCloud=true and ScanType in (1,2)";
            var whitelistdata = "select TagName from " + _tbl.Whitelist + " where " + whitelist;
            var strDel = new string[] {
          "delete * from "+ this._tbl.EventTags +" where ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid + " and TagName not in (" + whitelistdata + ")", //delete eventtag
          "delete * from "+ this._tbl.EventTriggerTags +" where ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid + " and TagName not in (" + whitelistdata + ")"//delete eventtag
         };
            if (SQLCommand<OleSQLFactory>.Instance.Query(strDel) == false)
            {
                WaLogger.Instance.Error("[MEventGroup.Delete] failed.");
            }

        }

        public void Delete(Int32 eventId)
        {
            // Deletes the event row and both kinds of link rows for one id in a single batch. A
            // failure is only logged.
            var strDel = new string[] {
          "delete * from "+ this._tbl.Event +" where ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid +" and EventId=" + eventId, //delete event
          "delete * from "+ this._tbl.EventTags +" where ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid +" and EventId=" + eventId, //delete eventtag
          "delete * from "+ this._tbl.EventTriggerTags +" where ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid +" and EventId=" + eventId//delete eventtag
         };
            if (SQLCommand<OleSQLFactory>.Instance.Query(strDel) == false)
            {
                WaLogger.Instance.Error("[MEventGroup.Delete] failed.");
            }
        }


        //EventID são Integers serializados em um string
        public void Delete(string eventIds)
        {
            // Returns without SQL for null, empty or all-whitespace input.
            if (string.IsNullOrEmpty(eventIds) || eventIds.Trim().Length == 0) return;
            var ids = new List<string>();
            foreach (var part in eventIds.Split(','))
            {
                int id;
                // Parts that are not integers are dropped, so "3, x ,5" becomes "3,5". The IN list
                // is rebuilt from the parsed ints.
                if (int.TryParse(part.Trim(), out id)) ids.Add(id.ToString());
            }
            // If no part parsed, nothing is deleted.
            if (ids.Count == 0) return;
            eventIds = string.Join(",", ids);
            var strDel = new string[] {
          "delete * from "+ this._tbl.Event +" where ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid +" and EventId in (" + eventIds + ")", //delete event
          "delete * from "+ this._tbl.EventTags +" where ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid +" and EventId in (" + eventIds + ")", //delete eventtag
          "delete * from "+ this._tbl.EventTriggerTags +" where ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid +" and EventId in (" + eventIds + ")"//delete eventtag
         };
            if (SQLCommand<OleSQLFactory>.Instance.Query(strDel) == false)
            {
                WaLogger.Instance.Error("[MEventGroup.Delete] failed.");
            }

        }

        public EventObjectMore Get(Int32 eventId)
        {
            // If no event row matches, eventObj stays default-constructed, but both tag queries
            // still run and usually give empty arrays.
            EventObjectMore eventObj = new EventObjectMore();
            var strSQL = "select * from " + _tbl.Event + " where ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid + " and EventId=" + eventId;
            SQLCommand<OleSQLFactory>.Instance.FetchRow(strSQL, dr => {
                // Only the first matching row is read.
                if (dr.HasRows && dr.Read() == true)
                {
                    var pns = new EventObject().GetPropertiesName();
                    foreach (var pn in pns)
                    {
                        if (pn == "EventType")
                        {
                            var et = EventType.dbandOr;
                            Enum.TryParse<EventType>((String)dr.GetValue("EventType"), out et);
                            eventObj.EventType = et;
                        }
                        else
                        {
                            eventObj.SetPropertyValue(pn, dr.GetValue(pn));
                        }
                    }
                }
            });

            // The same scratch list collects send tags first and then trigger tags. ToArray copies
            // each set before the next Clear.
            _tmps.Clear();
            strSQL = "select TagName from " + _tbl.EventTags + " where ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid + " and EventId=" + eventId;
            SQLCommand<OleSQLFactory>.Instance.FetchRow(strSQL, dr => {
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        _tmps.Add(dr.GetValue(0).ToString());
                    }
                }
            });
            eventObj.SendTags = _tmps.ToArray();

            _tmps.Clear();
            strSQL = "select TagName from " + _tbl.EventTriggerTags + " where ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid + " and EventId=" + eventId;
            SQLCommand<OleSQLFactory>.Instance.FetchRow(strSQL, dr => {
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        _tmps.Add(dr.GetValue(0).ToString());
                    }
                }
            });
            eventObj.TriggerTags = _tmps.ToArray();
            return eventObj;
        }

        /// <summary>
        /// Returns the new EventId, or -1 when the insert or the id lookup fails. The id is
        /// returned even if the tag inserts then fail, because that failure is only logged.
        /// </summary>
        public Int32 Create(EventObjectMore newobj)
        {
            object newId = null;
            Int32 newEventId = -1;

            // Both tag arrays must be non-null and non-empty. Otherwise this throws before any SQL
            // runs.
            if (newobj.TriggerTags == null || newobj.SendTags == null || newobj.TriggerTags.Length == 0 || newobj.SendTags.Length == 0)
            {
                throw new Exception("[MEventGroup.Delete] The field of trigger tags or send tags cannot be empty.");
            }

            _tmps.Clear();
            //Insert event and get eventId
            var insertEventSql = "insert into " + this._tbl.Event + " ([ProjIdbw], [ProjNodeIdbw], [EventName], [Descript], [EventType]) values(" + _pid + ", " + _nid + ", '" + _SqlText(newobj.EventName) + "', '" + _SqlText(newobj.Descript) + "', '" + newobj.EventType.ToString() + "')";
            // The new id is found by EventName within the node, so this relies on the name
            // identifying only the new row.
            var selectEventIdSql = "select EventId from " + _tbl.Event + " where ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid + " and EventName='" + _SqlText(newobj.EventName) + "'";
            //Insert Event
            if (SQLCommand<OleSQLFactory>.Instance.Query(insertEventSql, null, true) && SQLCommand<OleSQLFactory>.Instance.Query(selectEventIdSql, out newId) && newId != null)
            {
                newEventId = Convert.ToInt32(newId);
                // An id of 0 or below is logged and returned unchanged, with no tag rows written.
                if (newEventId > 0)
                {
                    //Prepare the insert data
                    for (var i = 0; i < newobj.TriggerTags.Length; i++)
                    {
                        // Trigger-tag inserts are queued before send-tag inserts, and the whole
                        // list goes to the database as one batch.
                        _tmps.Add("insert into " + _tbl.EventTriggerTags + " ([ProjIdbw], [ProjNodeIdbw], [EventId], [TagName]) values(" + _pid + "," + _nid + "," + newEventId + ",'" + _SqlText(newobj.TriggerTags[i]) + "')");
                    }
                    for (var i = 0; i < newobj.SendTags.Length; i++)
                    {
                        _tmps.Add("insert into " + _tbl.EventTags + " ([ProjIdbw], [ProjNodeIdbw], [EventId], [TagName]) values(" + _pid + "," + _nid + "," + newEventId + ",'" + _SqlText(newobj.SendTags[i]) + "')");

                    }
                    if (SQLCommand<OleSQLFactory>.Instance.Query(_tmps.ToArray()) == false)
                    {
                        WaLogger.Instance.Error("[MEventGroup.Create] failed to insert trigger tags and send tags");
                    }
                }
                else
                {
                    WaLogger.Instance.Error("[MEventGroup.Create] invalid newId:" + newEventId);
                }
            }
            else
            {
                WaLogger.Instance.Error("[MEventGroup.Create] failed");
            }
            return newEventId;
        }

        /// <summary>
        /// The batch deletes the old tag links, updates the name, description and type, and then
        /// reinserts the tags. Null tag arrays throw before anything runs.
        /// </summary>
        public void Update(EventObjectMore obj)
        {
            // The batch order matters. Old links are deleted, the event row is updated, and then
            // the links are reinserted, so the new tag arrays fully replace the old ones.
            _tmps.Clear();
            _tmps.Add("delete * from " + _tbl.EventTags + " where ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid + " and EventId=" + obj.EventId.ToString());
            _tmps.Add("delete * from " + _tbl.EventTriggerTags + " where ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid + " and EventId=" + obj.EventId.ToString());
            //update name and descript
            _tmps.Add("update " + _tbl.Event + " set [EventName]='" + _SqlText(obj.EventName) + "', [Descript]='" + _SqlText(obj.Descript) + "', [EventType]='" + obj.EventType.ToString() + "' where ProjIdbw=" + _pid + " and ProjNodeIdbw=" + _nid + " and EventId=" + obj.EventId.ToString());
            // Unlike Create, empty tag arrays are accepted here, which leaves the event with no
            // links.
            for (var i = 0; i < obj.TriggerTags.Length; i++)
            {
                _tmps.Add("insert into " + _tbl.EventTriggerTags + " ([ProjIdbw], [ProjNodeIdbw], [EventId], [TagName]) values(" + _pid + "," + _nid + "," + obj.EventId + ",'" + _SqlText(obj.TriggerTags[i]) + "')");
            }
            for (var i = 0; i < obj.SendTags.Length; i++)
            {
                _tmps.Add("insert into " + _tbl.EventTags + " ([ProjIdbw], [ProjNodeIdbw], [EventId], [TagName]) values(" + _pid + "," + _nid + "," + obj.EventId + ",'" + _SqlText(obj.SendTags[i]) + "')");
            }
            // A failure is only logged, and the caller is not told.
            if (SQLCommand<OleSQLFactory>.Instance.Query(_tmps.ToArray()) == false)
            {
                WaLogger.Instance.Error("[MEventGroup.Update] failed to update event");
            }
        }
    }
}
