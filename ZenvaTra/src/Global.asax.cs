/*
 * Application-level hooks. On start, remoting to the application service is set up when it is
 * enabled and a non-blank URL is configured, and any failure is passed to ExceptionHelper. On
 * start the DMS client's read-only path is also set. On every request, standard security headers
 * are added to the response.
 */
using System;

using System.Web;
using System.Web.SessionState;

using System.Web.Security;
using System.Web.UI;
using System.IO;

using SolriVex.PracticeManagement.ApplicationService;

using ZenvaTra.ApplicationService;

namespace ZenvaTra
{
    public class Global : System.Web.HttpApplication
    {
        void Application_Start(object sender, EventArgs e)
        {
            // Startup the remoting object
            if (SolriVex.Web.Config.AppConfigHelper.UseRemoting && !string.IsNullOrWhiteSpace(SolriVex.Web.Config.AppConfigHelper.RemotingUrl))
            {
                try
                {
                    RemotingHelper.ConfigureRemoting(SolriVex.Web.Config.AppConfigHelper.RemotingUrl);
                    // Login tokens are set up only after ConfigureRemoting succeeds. If
                    // ConfigureRemoting throws, this step is skipped.
                    RemotingHelper.ConfigureLoginTokensForAppService("iBenchApp");
                }
                catch (Exception err)
                {
                    // Bad url not be accessable.
                    ExceptionHelper.ProcessException(err, "Unable to start application.  Please consult support.");
                }
            }

            // Set the read-only path for DMS temp files
            var pathA = Path.Combine(HttpContext.Current.Server.MapPath("~"), ZenvaTra.ApplicationService.Config.DMSTempRelativePath); // get main path
            // This runs whether or not remoting was set up. It joins the site's root folder with
            // the configured relative DMS temp folder.
            SolriVex.DocumentManagement.Client.Http.DmsClient.Globals.ReadOnlyPath = pathA;
        }
        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            SolriVex.Web.Helpers.SecurityHelper.AddStandardSecurityHeaders(Response, Request);
        }
    }
}
