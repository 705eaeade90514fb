namespace ExlViewer
{
    public partial class RptConfig
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.ListBox tagsLeftList;

        protected global::System.Web.UI.WebControls.ListBox tagsRightList;

        protected global::System.Web.UI.WebControls.Button cfgSubmit;

        protected global::System.Web.UI.WebControls.HiddenField buttonParameter;
    }
}
