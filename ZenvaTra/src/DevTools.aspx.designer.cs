namespace ZenvaTra
{
    public partial class Devtools
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.DataGrid settingsGrid;

        protected global::System.Web.UI.WebControls.Label userNameLabel;

        protected global::System.Web.UI.WebControls.TextBox userNameText;

        protected global::System.Web.UI.WebControls.Label passwordLabel;

        protected global::System.Web.UI.WebControls.TextBox passwordText;

        protected global::System.Web.UI.WebControls.Button btnTestLogin;

        protected global::System.Web.UI.WebControls.Label Label1;

        protected global::System.Web.UI.WebControls.TextBox txtPath;

        protected global::System.Web.UI.WebControls.Button btnTestFileWrite;

        protected global::System.Web.UI.WebControls.Label Label2;

        protected global::System.Web.UI.WebControls.TextBox txtFolioNo;

        protected global::System.Web.UI.WebControls.Label Label3;

        protected global::System.Web.UI.WebControls.TextBox txtFsId;

        protected global::System.Web.UI.WebControls.Button btnTestDMS;

        protected global::System.Web.UI.HtmlControls.HtmlAnchor arefLink;

        protected global::System.Web.UI.WebControls.Label ResultLabel;
    }
}
