/*
 * Serves a page that creates or edits one event group of a project node. It checks the signed-in
 * session, loads tag and event-type choices from EventGroupAPI, and fills the form from an
 * existing group when an event id is given. On submit it creates or updates the group, then
 * redirects to the event group grid. Page_Load must run first on every request, because it sets
 * api, eventId and originEventName, which the duplicate-name validator and the submit handler
 * read. The query values pid, nid, tb and eid pick the project, node, table type and event.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using WaCloudWhitelist.EventGoup;

namespace WaCloudWhitelist
{
    public partial class EventGroupForm : System.Web.UI.Page
    {
		#region Public Properties
        public ProjScadaInfo ProjInfo;
        public WaMessage msgOBj;
        /// <summary>
        /// Set from the tb query value. 1 selects the WISE-PaaS whitelist table and Log styling;
        /// any other value selects the cloud table and RTDB styling.
        /// </summary>
        public int tbtype = 0;
        public string TBName;
        public string RTDBCss;
        public WaCloudWhitelist.EventGoup.EventTags EventTags;
        public string[] EventTypes;

        /// <summary>
        /// Collects the value of every selected trigger tag item in list order; the list is empty
        /// when nothing is selected.
        /// </summary>
        public List<string> TriggerTagsSelected
        {
            get
            {
                var items = new List<string>();
                foreach (ListItem item in TriggerTags.Items)
                {
                    if (item.Selected)
                    {
                        items.Add(item.Value);
                    }
                } 
                return items;
            }
        }

        /// <summary>
        /// Same as TriggerTagsSelected, but for the send tags list box.
        /// </summary>
        public List<string> SendTagsSelected
        {
            get
            {
                var items = new List<string>();
                foreach (ListItem item in SendTags.Items)
                {
                    if (item.Selected)
                    {
                        items.Add(item.Value);
                    }
                }
                return items;
            }
        }

		#endregion

		#region Private Properties

		private EventGroupAPI api;
		/// <summary>
		/// Zero means a new event group; any other value is the id of the group being edited.
		/// </summary>
		private int eventId;
        /// <summary>
        /// Name the edited group had when it was loaded, so the duplicate check lets the group keep
        /// its own name.
        /// </summary>
        private string originEventName;

        /// <summary>
        /// Flattens every tag category of EventTags into one list in a fixed category order. It
        /// reads EventTags, so initialSelectDataSource must have set it first.
        /// </summary>
        private List<string> eventTagList
        {
            get
            {
                var eventTags = new List<string>();
                eventTags.AddRange(EventTags.Accumu);
                eventTags.AddRange(EventTags.Calcu);
                eventTags.AddRange(EventTags.Const);
                eventTags.AddRange(EventTags.System);
                eventTags.AddRange(EventTags.IOTags);
                eventTags.AddRange(EventTags.IOBlocks);
                return eventTags;
            }
        }
		#endregion


		/// <summary>
		/// Constructor
		/// </summary>
		public EventGroupForm()
		{
			this.msgOBj = new WaMessage();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Convert.ToInt32 turns a missing query value into 0, so a missing eid later means a
            // new group.
            int projId = Convert.ToInt32(Request.QueryString["pid"]);
            int nodeId = Convert.ToInt32(Request.QueryString["nid"]);
            tbtype = Convert.ToInt32(Request.QueryString["tb"]);
            TBName = (tbtype == 1) ? "pWSCloudWhitelist" : "pCloudWhitelist";
            RTDBCss = (tbtype == 1) ? "Log" : "RTDB";

            string getMapKey = ServerConfig.GetTagNamesDeviceKey(projId, nodeId);


            // Three checks follow. The session needs a user id, its stored password must equal
            // element 0 of ChkUserInfo's result, and the tag map stored under GetTagNamesDeviceKey
            // for this project and node must exist. Any failure logs and redirects to sign-in.
            if (this.Session[ServerConfig.UsrIdKey] == null)
            {
                WaLogger.Instance.Error("[EventGroupForm] Cannot Get UsrIdKey.");
                Response.Redirect(ServerConfig.Instance.SigninPage);
                return;
            }
            
            string loginName = Convert.ToString(this.Session[ServerConfig.UsrIdKey]);
            string loginPassWord = Convert.ToString(this.Session[ServerConfig.PwKey]);

            if (!String.IsNullOrEmpty(loginName))
            {
                string[] strPara = WaTool.getValidPara(loginName);
                WEBDOBJLib.webdraw drawObj = new WEBDOBJLib.webdraw();
                dynamic Setinfo = drawObj.ChkUserInfo(loginName, strPara[1], strPara[2], strPara[3], int.Parse(strPara[4]));
                if (Convert.ToString(Setinfo[0]) != loginPassWord)
                {
                    WaLogger.Instance.Error("[EventGroupForm] Wrong Password.");
                    Response.Redirect(ServerConfig.Instance.SigninPage);
                    return;
                }
            }
            else
            {
                WaLogger.Instance.Error("[EventGroupForm] username is null.");
                Response.Redirect(ServerConfig.Instance.SigninPage);
                return;
            }

            // index stores this map when it opens the node, so this page opens only after that.
            if (this.Session[getMapKey] == null)
            {
                WaLogger.Instance.Error("[EventGroupForm] Cannot Get Project Info.");
                Response.Redirect(ServerConfig.Instance.SigninPage);
                return;
            }

            ServerConfig.Instance.TryGetProjScadaInfo(projId, nodeId, out ProjInfo);

            api = new EventGroupAPI(projId, nodeId, tbtype == 1);

            eventId = Convert.ToInt32(Request.QueryString["eid"]);

            // Binds the choice lists before the early return, so a new-group request also gets its
            // tag and type lists.
            initialSelectDataSource();

            if (eventId == 0)
            {
                return;
            }

            // Loads the stored group on postbacks too, so originEventName is set before the
            // duplicate validator runs on submit.
            var eventGroup = api.Get(eventId);

            originEventName = eventGroup.EventName;

            // On postback the controls keep the user's posted values, so they are not overwritten
            // from the stored group.
            if (this.Page.IsPostBack)
            {
                return;
            }

            EventName.Value = eventGroup.EventName;
            Description.Value = eventGroup.Descript;
            EventType.Items.FindByValue(eventGroup.EventType.ToString()).Selected = true;

            setMultiListBoxValue(TriggerTags, eventGroup.TriggerTags);
            setMultiListBoxValue(SendTags, eventGroup.SendTags);
            
        }

        /// <summary>
        /// Rejects a name that another group already uses. For a new group any exact match fails.
        /// When editing, groups named like the original are skipped. Example: editing "A" while "B"
        /// exists, entering "A" passes and "B" fails.
        /// </summary>
        protected void EventName_DuplicateValidate(object source, ServerValidateEventArgs args)
        {
            args.IsValid = true;

            if (eventId == 0)
            {
                args.IsValid = !api.GetEventList().Any(eventGroup => eventGroup.EventName == EventName.Value);
                return;
            }

            args.IsValid = !api.GetEventList().Any(eventGroup =>
                originEventName != eventGroup.EventName &&
                eventGroup.EventName == EventName.Value
            );
        }

        protected void FormSubmit_Click(object sender, EventArgs e)
        {
            // Stops when any validator, the duplicate name check included, failed.
            if (!Page.IsValid) return;

            EventType eventType;
            // When the selected value doesn't parse, eventType keeps the enum's default value.
            Enum.TryParse(EventType.SelectedItem.Value, out eventType);
            var eventObj = new EventObjectMore
            {
                ProjIdbw = this.ProjInfo.ProjID,
                ProjNodeIdbw = this.ProjInfo.ScadaID,
                EventId = this.eventId,
                EventName = this.EventName.Value,
                Descript = this.Description.Value,
                EventType = eventType,
                TriggerTags = this.TriggerTagsSelected.ToArray(),
                SendTags = this.SendTagsSelected.ToArray()
            };


            // EventId 0 means create, anything else means update. Both paths redirect to
            // EventGroup.aspx with this node's ids, names and table type.
            if (eventObj.EventId == 0)
            {
                this.api.Create(eventObj);
                string afterCreateUri = String.Format("{0}?{1}", "EventGroup.aspx", eventGroupGridUriQueryString());
                this.Response.Redirect(afterCreateUri);
                return;
            }

            this.api.Update(eventObj);
            string afterUpdateUri = String.Format("{0}?{1}", "EventGroup.aspx", eventGroupGridUriQueryString());
            this.Response.Redirect(afterUpdateUri);
        }

        /// <summary>
        /// Selects the items whose value appears in selectedItems. Other items keep their current
        /// state, and a null array selects nothing.
        /// </summary>
        private void setMultiListBoxValue(ListBox listBox, string[] selectedItems)
        {
            foreach (ListItem item in listBox.Items)
            {
                if (selectedItems != null && selectedItems.Contains(item.Value))
                {
                    item.Selected = true;
                }
            }
        }

        /// <summary>
        /// Builds the URL-encoded grid query from ProjInfo. Example: ScadaID 3, ProjID 1 and tb 1
        /// give nid=3&amp;name=…&amp;pid=1&amp;pname=…&amp;tb=1.
        /// </summary>
        private String eventGroupGridUriQueryString()
        {
            var queryString = HttpUtility.ParseQueryString(String.Empty);
            queryString["nid"] = ProjInfo.ScadaID.ToString();
            queryString["name"] = ProjInfo.ScadaName;
            queryString["pid"] = ProjInfo.ProjID.ToString();
            queryString["pname"] = ProjInfo.ProjName;
            queryString["tb"] = tbtype.ToString();
            return queryString.ToString();
        }

        /// <summary>
        /// Fetches tags and event types on every request, so EventTags and EventTypes are always
        /// set. It binds the three lists only when the event type list holds exactly one item, and
        /// both tag list boxes get the same flattened tag list.
        /// </summary>
        private void initialSelectDataSource()
        {
            EventTags = api.GetTagList();
            EventTypes = api.GetEventType();

            if (EventType.Items.Count == 1)
            {
                TriggerTags.DataSource = eventTagList;
                TriggerTags.DataBind();

                SendTags.DataSource = eventTagList;
                SendTags.DataBind();

                EventType.DataSource = EventTypes;
                EventType.DataBind();
            }
        }
    }
}
