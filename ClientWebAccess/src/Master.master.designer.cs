namespace ClientWebAccess
{
    public partial class CWAMaster
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder HeadPlaceHolder;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::DevExpress.Web.ASPxCallback sessionKeepAliveCallback;
        protected global::DevExpress.Web.ASPxImage FooterImage;
        protected global::DevExpress.Web.ASPxLabel FooterLabel;
        protected global::DevExpress.Web.ASPxHyperLink FooterLink;
        protected global::DevExpress.Web.ASPxLabel loggedInLabel;
        protected global::DevExpress.Web.ASPxHyperLink LogoutLink;
        protected global::System.Web.UI.WebControls.Table headerInfoTable;
        protected global::DevExpress.Web.ASPxRoundPanel infoPanel;
        protected global::DevExpress.Web.PanelContent PanelContent1;
        protected global::System.Web.UI.WebControls.Table Foo;
        protected global::DevExpress.Web.ASPxImage infoPanelImage;
        protected global::DevExpress.Web.ASPxLabel infoPanelLabel;
        protected global::DevExpress.Web.ASPxPopupControl infoPopup;
        protected global::System.Web.UI.WebControls.Table infoTable;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolder1;
    }
}
