/*
 * Sends the browser's top window to a page after login. It uses the forms authentication default
 * URL unless a RedirectURL query value resolves to a page on the same host. The move is made by a
 * startup script setting top.location, so it also leaves any frame the page was loaded in.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Linq;
using System.Xml.Serialization;
using SolriVex.DocumentManagement;

namespace ClientWebAccess
{
    public partial class Redirect : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string url = FormsAuthentication.DefaultUrl;
            if (Request.QueryString.AllKeys.Contains("RedirectURL") && Request.QueryString["RedirectURL"].Length > 0)
            {
                Uri target = GetLocalTarget(Request.QueryString["RedirectURL"]);
                if (target != null)
                {
                    url = target.AbsoluteUri;
                }
            }
            ClientScript.RegisterStartupScript(this.GetType(), "redirect", "top.location = '" + HttpUtility.JavaScriptStringEncode(url) + "'", true);
        }

        /// <summary>
        /// Resolves url against the request URL, so relative paths work; returns null for
        /// unparsable input, a scheme other than HTTP or HTTPS, or a different host and port.
        /// </summary>
        private Uri GetLocalTarget(string url)
        {
            Uri target;
            if (!Uri.TryCreate(Request.Url, url, out target))
            {
                return null;
            }
            bool webScheme = target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps;
            if (!webScheme || !string.Equals(target.Authority, Request.Url.Authority, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return target;
        }
    }
}
