/*
 * Provides per-session login details to the pages and handler, and sets up the application.
 * GetLoginInfo loads the signed-in user's login row from SecurityManager once and then caches it
 * in session. Application_Start sets up remoting only when it is enabled and a URL is configured.
 * Every request gets the standard security headers.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using SolriVex.PracticeManagement.ApplicationService;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.PracticeManagement.DataSets;

namespace BringUpWebBench
{
    public class Global : System.Web.HttpApplication
    {
        #region Properties

        /// <summary>
        /// Returns null for unauthenticated users, or when loading does not yield exactly one row.
        /// A null is stored in that case, and the next call queries again because the cached value
        /// fails the check.
        /// </summary>
        public static LoginInfoDataSet.LoginInfoRow GetLoginInfo()
        {
            LoginInfoDataSet.LoginInfoRow ret = null;

            if (HttpContext.Current.User.Identity.IsAuthenticated)
            {
                object loginInfo = HttpContext.Current.Session["LoginInfo"];
                // The type test alone also rejects null.
                if (loginInfo != null && loginInfo is LoginInfoDataSet.LoginInfoRow)
                {
                    ret = (LoginInfoDataSet.LoginInfoRow) loginInfo;
                }
                else
                {
                    SecurityManager sm = new SecurityManager();
                    LoginInfoDataSet liDs = sm.LoadSessionData(HttpContext.Current.User.Identity.Name);
                    if (liDs.LoginInfo.Count == 1)
                    {
                        ret = liDs.LoginInfo[0];
                    }
                    HttpContext.Current.Session["LoginInfo"] = ret;
                }
            }
            
            return ret;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Remoting is configured only when the setting is on and the URL is not blank. Login
        /// tokens are tied to the BringUpWebBench name.
        /// </summary>
        protected void Application_Start(object sender, EventArgs e)
        {
            // configure remoting
            if (SolriVex.Web.Config.AppConfigHelper.UseRemoting &&
                !string.IsNullOrWhiteSpace(SolriVex.Web.Config.AppConfigHelper.RemotingUrl))
            {
                RemotingHelper.ConfigureRemoting(SolriVex.Web.Config.AppConfigHelper.RemotingUrl);
                RemotingHelper.ConfigureLoginTokensForAppService("BringUpWebBench");
            }
        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs before any page or handler, so every response carries the headers.
        /// </summary>
        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
            // add security headers
            SolriVex.Web.Helpers.SecurityHelper.AddStandardSecurityHeaders(Response, Request);
        }

        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
            
          
        }

        protected void Application_Error(Object sender, EventArgs e)
        {

        }

        protected void Session_End(Object sender, EventArgs e)
        {

            
        }

        protected void Application_End(Object sender, EventArgs e)
        {
            
        }
        #endregion

    }
    
}
