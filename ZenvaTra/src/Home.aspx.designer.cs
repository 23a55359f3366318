namespace ZenvaTra
{
    public partial class home
    {
        protected global::System.Web.UI.HtmlControls.HtmlAnchor membersUrl;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl systemInfoDiv;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden userId;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden time_unit;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden trunc_flag;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden lwbPromptFolios;
    }
}
