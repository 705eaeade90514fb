/*
 * Exposes the event groups of one project and node by handing every storage call to an
 * MEventGroupAPI built from the same three constructor values. The listing calls run Arrange
 * first. Arrange asks the delegate to delete invalid tags, then removes every event that has no
 * tags or no triggers, so listed events always have both. The single-event calls (Get, Create,
 * Update and Delete) go straight to the delegate with no cleanup. EventObject holds an event's
 * ids, name, description and and/or combination type, and EventObjectMore adds the trigger tag
 * names and send tag names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WaCloudWhitelist.EventGoup
{
    /// <summary>
    /// How an event combines its triggers. GetEventType returns these member names as strings, so
    /// renaming a member changes the strings that callers receive.
    /// </summary>
    public enum EventType
    {
        dbandAnd = 0,
        dbandOr = 1,
    }

    public class EventGroupAPI
    {
        int _pid;
        int _nid;
        bool _isWisePaas;
        string _tableName;
        /// <summary>
        /// Performs all storage work for this class and is built once in the constructor with the
        /// same pid, nid and isWisePaas values.
        /// </summary>
        MEventGroupAPI _mevtapi;

        public EventGroupAPI(int pid, int nid, bool isWisePaas)
        {
            _pid = pid;
            _nid = nid;
            _isWisePaas = isWisePaas;
            // Picks one of two table names from the isWisePaas flag.
            _tableName = _isWisePaas ? "pWSCloudWhitelist" : "pCloudWhitelist";
            _mevtapi = new MEventGroupAPI(pid, nid, isWisePaas);
        }

        void _SyncWhitelistTags()
        {
            _mevtapi.DeleteInvalidTags();
        }

        void _ArrangeEvent()
        {
            // Event ids are collected first and deleted only after the loop, so nothing is removed
            // from the delegate's list while it is being enumerated.
            var rm_evt_id = new Queue<int>();
            foreach (var evt in _mevtapi.GetEventListAll())
            {
                var tcnt = _mevtapi.CountTags(evt.EventId);
                var trig = _mevtapi.CountTriggers(evt.EventId);
                // An event is removed when either count is zero. For example, 2 tags with 0
                // triggers is enough to remove it.
                if (tcnt == 0 || trig == 0)
                {
                    rm_evt_id.Enqueue(evt.EventId);
                }
            }

            // The delete call is skipped when no event qualifies, so an empty id string is never
            // passed.
            if (rm_evt_id.Count > 0)
            {
                var idlist = "";
                var spt = "";
                while (rm_evt_id.Count > 0)
                {
                    // Ids are joined with commas, and spt is empty only before the first id. For
                    // example, queued ids 3, 7 and 9 give "3,7,9".
                    idlist += spt + rm_evt_id.Dequeue();
                    spt = ",";
                }

                // This uses the delegate's string overload, which takes every collected id in one
                // call, unlike the public Delete(int), which passes one id.
                _mevtapi.Delete(idlist);
            }
        }

        /// <summary>
        /// 回傳下一組事件組合
        /// </summary>
        public IEnumerable<EventObject> ForEachEventList()
        {
            // The cleanup runs before the sequence is fetched, so the result reflects this call's
            // deletions.
            Arrange();
            return _mevtapi.GetEventListAll();
        }

        /// <summary>
        /// 整理事件列表
        /// </summary>
        public void Arrange()
        {
            // Tags are synced first, so an event that has just lost its last tag reaches a tag
            // count of zero and is removed in the same pass.
            _SyncWhitelistTags();
            _ArrangeEvent();
        }

        /// <summary>
        /// 取得事件組合列表
        /// </summary>
        public List<EventObject> GetEventList()
        {
            Arrange();
            // The delegate's sequence is copied into a new list, so callers get a materialised
            // snapshot instead of a live enumerable.
            return new List<EventObject>(_mevtapi.GetEventListAll());
        }

        /// <summary>
        /// 取得可以使用的 TAG 名稱列表
        /// </summary>
        public EventTags GetTagList()
        {
            return _mevtapi.GetTagList();
        }

        /// <summary>
        /// 取得可以使用的 事件類型字串列表  
        /// </summary>
        public string[] GetEventType()
        {
            // Names come out in enum value order, giving { "dbandAnd", "dbandOr" }.
            return Enum.GetValues(typeof(EventType)).Cast<EventType>().ToArray().Select(x => x.ToString()).ToArray();
        }

        /// <summary>
        /// 存取特定事件名稱
        /// </summary>
        public EventObjectMore Get(int eventId)
        {
            return _mevtapi.Get(eventId);
        }

        /// <summary>
        /// 建立一個新事件
        /// </summary>
        public int Create(EventObjectMore obj)
        {
            return _mevtapi.Create(obj);
        }

        /// <summary>
        /// 變更既有事件
        /// </summary>
        public void Update(EventObjectMore obj)
        {
            _mevtapi.Update(obj);
        }

        /// <summary>
        /// 刪除特定事件
        /// </summary>
        public void Delete(int eventId)
        {
            _mevtapi.Delete(eventId);
        }
    }
    public class EventObject
    {
        public int ProjIdbw { get; set; }
        public int ProjNodeIdbw { get; set; }
        public int EventId { get; set; }
        public string EventName { get; set; }
        public string Descript { get; set; }
        public EventType EventType { get; set; }
    }

    /// <summary>
    /// The fuller event form used by Get, Create and Update, adding tag name arrays to the base
    /// fields.
    /// </summary>
    public class EventObjectMore : EventObject
    {
        /// <summary>
        /// 觸發事件需要的 TAG 清單
        /// </summary>
        public string[] TriggerTags { get; set; }

        /// <summary>
        /// 同步上傳的 TAG 清單,可以是空陣列或是 null
        /// </summary>
        public string[] SendTags { get; set; }
    }

    public class EventTags
    {
        /// <summary>
        /// 累積量 TAG
        /// </summary>
        public string[] Accumu { get; set; }
        /// <summary>
        /// 計算量 TAG
        /// </summary>
        public string[] Calcu { get; set; }
        /// <summary>
        /// 常數 TAG
        /// </summary>
        public string[] Const { get; set; }

        /// <summary>
        /// 系統訊息 TAG
        /// </summary>
        public string[] System { get; set; }
        /// <summary>
        /// IO TAG
        /// </summary>
        public string[] IOTags { get; set; }
        /// <summary>
        /// IO TAG BLOCKS
        /// </summary>
        public string[] IOBlocks { get; set; }

        public string[] AllTags { get; set; }        
    }
}
