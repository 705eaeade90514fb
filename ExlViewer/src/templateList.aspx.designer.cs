namespace ExlViewer
{
    public partial class templateList
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
