using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Security;

namespace SolriVex.DMS.HttpModules
{
    /// <summary>
    /// Signs requests in from a forms-authentication ticket in the SolriVexAuth header or query
    /// string, and turns login redirects into a 401 for clients not on the browser list.
    /// </summary>
    public class CombinedAuthenticationModule : IHttpModule
    {
        public void Dispose()
        {
        }

        public void Init(HttpApplication context)
        {
            context.AuthenticateRequest += context_AuthenticateRequest;
            context.EndRequest += context_EndRequest;
        }

        private void context_AuthenticateRequest(object sender, EventArgs e)
        {
            var r = HttpContext.Current.Request;
            if (r.IsAuthenticated) return;

            //Only attempt to authenticate if they haven't been authenticated yet. 
            //This would stop some basic attempts to send an empty Authorization header 
            
            var smTicket = r.Headers["SolriVexAuth"] ?? r.QueryString["SolriVexAuth"];
            // When both are present, the header is used and the query string is ignored.
            if (smTicket != null)
            {
                try
                {
                    // A ticket that cannot be decrypted throws and is ignored; an expired one is
                    // skipped. In both cases the request stays anonymous.
                    var ticket = FormsAuthentication.Decrypt(smTicket);
                    if (!ticket.Expired)
                    {                        
                        var id = new GenericIdentity(ticket.Name);
                        // No roles are attached, so the user is known only by the ticket name.
                        HttpContext.Current.User = new GenericPrincipal(id, null);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

   
        /// <summary>
        /// Each entry must exactly equal an item in Request.Browser.Browsers; any match keeps the
        /// 302 redirect to the login page.
        /// </summary>
        static Lazy<List<string>> BrowsersToNot401 = new Lazy<List<string>>(() => new List<string>()
        {
            "mozilla",
            "webkit",
            "chrome",
            "ie",
            "firefox",
            "safari"
        });


        void context_EndRequest(object sender, EventArgs e)
        {
            // The request's own context: an asynchronous request can end on a thread without context.
            var context = ((HttpApplication)sender).Context;
            //if we are blocked and it was intended for the browser:
            if (context.Response.StatusCode == (int)System.Net.HttpStatusCode.Redirect &&
            context.Response.RedirectLocation.ToUpper().Contains("/LOGIN?RETURNURL="))
            {
                // Do not change this status code
                // The reason the status is set to this code is due to STAS
                if (!BrowsersToNot401.Value.Any(s => context.Request.Browser.Browsers.Contains(s)))
                {
                    // Clients that are not listed get a 401 with a short HTML body instead of the
                    // redirect; Clear drops anything already written.
                    context.Response.StatusCode = 401;
                    context.Response.StatusDescription = "Access Denied";
                    context.Response.RedirectLocation = null;
                    context.Response.Clear();
                    context.Response.ContentType = "text/html";
                    context.Response.Write("<html><body><h1>401 Authorization Required</h1></body></html>");
                }
            }
        }

        public void OnLogRequest(Object source, EventArgs e)
        {
        }
    }
}
