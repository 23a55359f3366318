/*
 * Sends every visit to this page straight on to Forms/Default.aspx through a redirect.
 */
using System;

using System.Web;
using System.Web.Security;


namespace ZenvaTra
{
    public partial class _default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Redirect("Forms/Default.aspx");
        }
    }
}
