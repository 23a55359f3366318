using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Security;

namespace SolriVex.DMS.HttpModules
{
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
            if (smTicket != null)
            {
                try
                {
                    var ticket = FormsAuthentication.Decrypt(smTicket);
                    if (!ticket.Expired)
                    {                        
                        var id = new GenericIdentity(ticket.Name);
                        HttpContext.Current.User = new GenericPrincipal(id, null);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

   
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
            //if we are blocked and it was intended for the browser:
            if (HttpContext.Current.Response.StatusCode == (int)System.Net.HttpStatusCode.Redirect &&
            HttpContext.Current.Response.RedirectLocation.ToUpper().Contains("/LOGIN?RETURNURL="))
            {
                // Do not change this status code
                // The reason the status is set to this code is due to STAS
                if (!BrowsersToNot401.Value.Any(s => HttpContext.Current.Request.Browser.Browsers.Contains(s)))
                {
                    HttpContext.Current.Response.StatusCode = 401;
                    HttpContext.Current.Response.StatusDescription = "Access Denied";
                    HttpContext.Current.Response.RedirectLocation = null;
                    HttpContext.Current.Response.Clear();
                    HttpContext.Current.Response.ContentType = "text/html";
                    HttpContext.Current.Response.Write("<html><body><h1>401 Authorization Required</h1></body></html>");
                }
            }
        }

        public void OnLogRequest(Object source, EventArgs e)
        {
        }
    }
}
