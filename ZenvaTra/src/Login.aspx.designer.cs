namespace ZenvaTra
{
    public partial class Login
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl versionDiv;

        protected global::System.Web.UI.WebControls.Literal litMessage;
    }
}
