public partial class PrintRequests
{
    protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl loggedOutDiv;
    protected global::System.Web.UI.WebControls.Label loggedOutLabel;
    protected global::System.Web.UI.WebControls.Repeater requestsRepeater;
}
