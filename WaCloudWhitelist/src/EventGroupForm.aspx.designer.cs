namespace WaCloudWhitelist
{
    public partial class EventGroupForm
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.ListBox TriggerTags;

        protected global::System.Web.UI.WebControls.ListBox SendTags;

        protected global::System.Web.UI.HtmlControls.HtmlInputText EventName;

        protected global::System.Web.UI.WebControls.CustomValidator EventNameDuplicateValidate;

        protected global::System.Web.UI.HtmlControls.HtmlInputText Description;

        protected global::System.Web.UI.WebControls.DropDownList EventType;

        protected global::System.Web.UI.WebControls.Button FormSubmit;
    }
}
