namespace ClientWebAccess
{
    public partial class Login
    {
        protected global::System.Web.UI.WebControls.HiddenField ShowErrorMessage;
        protected global::System.Web.UI.WebControls.Panel LoginStandard;
        protected global::DevExpress.Web.ASPxRoundPanel ASPxRoundPanel3;
        protected global::System.Web.UI.WebControls.Login MainLogin;
        protected global::DevExpress.Web.ASPxLabel LabelCopyright;
        protected global::System.Web.UI.WebControls.Panel LoginEmbedded;
        protected global::System.Web.UI.WebControls.LoginView LoginView1;
    }
}
