/*
 * Application-wide ASP.NET lifecycle hooks. At start, remoting is set up when configured and the
 * folio blacklist filter is registered. Each request then gets standard security headers. An
 * unhandled error chain containing a CustomSinkConnectionResetException signs the user out and
 * sends them to the login page with the error message. When a session ends, the user stored in it
 * is logged out of the application service.
 */
using System;
using System.Web;
using System.Web.Security;
using SolriVex.PracticeManagement.ApplicationService;
using SolriVex.Web.Config;
using SolriVex.Web.Helpers;
using SolriVex.Sinks.CustomSinks;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.Web;
using SolriVex.Common;

public class Global : HttpApplication
{

    protected void Application_Start(object sender, EventArgs e)
    {
        if (AppConfigHelper.UseRemoting && !string.IsNullOrWhiteSpace(AppConfigHelper.RemotingUrl))
        {
            //Configure and register remoting channels
            RemotingHelper.ConfigureRemoting(AppConfigHelper.RemotingUrl);

            //Configure and register auth token
            RemotingHelper.ConfigureLoginTokensForAppService("WebRequestApp");
        }

	    // Hands FileHelper a method group, not data, so the blacklist is evaluated by FolioHelper
	    // each time FileHelper uses it.
	    FileHelper.BlacklistedFilesDataSource = FolioHelper.FilterFolioBlacklistedFiles;
	}

    protected void Session_Start(object sender, EventArgs e)
    {

    }

    protected void Application_BeginRequest(object sender, EventArgs e)
    {
        SecurityHelper.AddStandardSecurityHeaders(Response, Request);
    }

    protected void Application_EndRequest(object sender, EventArgs e)
    {

    }

    protected void Application_AuthenticateRequest(object sender, EventArgs e)
    {
    }

    protected void Application_Error(object sender, EventArgs e)
    {
        Exception err = Server.GetLastError();

        // Walks the inner-exception chain, so a matching exception is found even when it is
        // wrapped several levels deep.
        while (err != null)
        {
            if (err is CustomSinkConnectionResetException)
            {
                {
                    try
                    {
                        FormsAuthentication.SignOut();
                        if (!Session.IsReadOnly)
                        {
                            Session.Clear();
                            // MasterPage.Page_Load reads this key on the next page and shows it as
                            // an error, then clears it.
                            Session["ErrorMessage"] = err.Message;
                        }
                        // Clearing the error before redirecting keeps ASP.NET from rendering its
                        // own error page.
                        Server.ClearError();
                        // Any failure while signing out or redirecting is swallowed, so the error
                        // handler itself never throws.
                        Response.Redirect("default.aspx");
                    }
                    catch (Exception)
                    {
                        //ignore
                    }
                }
                // Ends the walk once the matching exception has been handled.
                err = null;
            }
            else
            {
                err = err.InnerException;
            }
        }
    }

    protected void Session_End(object sender, EventArgs e)
    {//This document will be called after session timeout
        try
        {
            // "userid" is set by the login page only after a successful login, so anonymous
            // sessions skip the logout.
            if (Session["userid"] != null)
            {
                SecurityManager securityManager = new SecurityManager();
                securityManager.WebLogout(Session["userid"].ToString());
            }
        }
        catch
        {
            // If logout fails, the timeout is set to one minute, and any error from that step is
            // ignored too.
            try { Session.Timeout = 1; } catch { }
        }
    }

    protected void Application_End(object sender, EventArgs e)
    {

    }

}
