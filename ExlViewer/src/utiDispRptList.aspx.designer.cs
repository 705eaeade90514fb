namespace ExlViewer
{

    public partial class utiDispRptList
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
