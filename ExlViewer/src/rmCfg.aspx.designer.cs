namespace ExlViewer
{
    public partial class rmCfg
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
