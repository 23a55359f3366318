/*
 * Handles the login form post. It passes the upper-cased user name, the password, client details
 * and the full assembly version to StateHelper.Login. Then it either issues a persistent forms
 * authentication cookie and redirects onward, or sends the browser back to the login page.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Reflection;
using System.Web.Security;
using ZenvaTra.ApplicationService;


namespace ZenvaTra.FormActions
{
    public class Login : IHttpHandler, IRequiresSessionState
    {

        public void ProcessRequest(HttpContext context)
        {
            // Cleared before each attempt so that an exception from an earlier failure does not
            // carry over into this one.
            StateHelper.LoginException = null;
            string userName = context.Request.Form["username"].ToString().ToUpper();
            string password = context.Request.Form["password"].ToString();
            string version = System.Reflection.AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location).Version.ToString();

            if (StateHelper.Login(userName, password, context.Request.UserHostAddress, context.Request.UserAgent, context.Request.UserHostName, version))
            {
                FormsAuthentication.RedirectFromLoginPage(userName, true);
            }
            else
            {
                // Passing false keeps the response from being ended with a thread abort.
                context.Response.Redirect("~/Login.aspx", false);
            }
            
        }

        public bool IsReusable
        {
            get
            {
                // Returning false makes ASP.NET create a new handler instance for every request.
                return false;
            }
        }
    }
}
