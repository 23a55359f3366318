namespace BringUpWebBench
{
    public partial class Site1
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder head;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::DevExpress.Web.ASPxImage SolriVexHeaderLogo;

        protected global::DevExpress.Web.ASPxLabel SolriVexHeaderText;

        protected global::DevExpress.Web.ASPxHyperLink SolriVexHeaderLink;

        protected global::System.Web.UI.WebControls.LoginView LoginView1;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolder1;
    }
}
