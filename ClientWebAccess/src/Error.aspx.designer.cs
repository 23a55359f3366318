namespace ClientWebAccess
{
    public partial class Error
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl ReturnURLDiv;
        protected global::DevExpress.Web.ASPxHyperLink ReturnURLHyperLink;
    }
}
