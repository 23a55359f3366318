/*
 * Error page: sets its title from the application title and, when the session holds a string under
 * ErrorReturnURL, shows a link back to it. It then removes that value so the link appears only
 * once.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DevExpress.Web;

namespace ClientWebAccess
{
    public partial class Error : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Title = Global.ApplicationVariables.ApplicationTitle + " - Error";

            object returnURLvalue = Session["ErrorReturnURL"];
            if (returnURLvalue is string)
            {
                ReturnURLHyperLink.NavigateUrl = returnURLvalue.ToString();
                ReturnURLDiv.Visible = true;

                Session.Remove("ErrorReturnURL");
            }
            else
            {
                ReturnURLDiv.Visible = false;
            }
        }

    }
}
