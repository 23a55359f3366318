namespace BringUpWebBench
{
    public partial class Login
    {
        protected global::DevExpress.Web.ASPxRoundPanel ASPxRoundPanel1;

        protected global::System.Web.UI.WebControls.Login MainLogin;

        protected global::DevExpress.Web.ASPxLabel LabelCopyright;
    }
}
