namespace ExlViewer
{
    public partial class rmTemplate
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
