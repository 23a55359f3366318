namespace ClientWebAccess
{
    public partial class Redirect
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
