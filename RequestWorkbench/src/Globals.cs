/*
 * Helpers for the login flow: checking whether the session holds a logged-in client user, and
 * redirecting to the configured login page unless the current page already is that page.
 */
using System;
using System.Web.SessionState;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using System.Web.Configuration;
using SolriVex.Common;

public class Globals
{

    public Globals()
    {
    }

    public static bool ValidLogin(HttpSessionState sessionState)
    {
        bool success = false;      
        
        // Only the exact string "T" counts as logged in. A missing or non-string value returns
        // false.
        string isclientuser= sessionState["isclientuser"] as string;
        if (isclientuser != null)
        {
            if (isclientuser == "T")
            {
                success = true;
            }
        }

        return success;
    }


    public static string GetCurrentPageName()
    {
        // FileInfo is used only to pull out the last path segment; "/app/Workbench.aspx" gives
        // "Workbench.aspx".
        FileInfo oInfo = new FileInfo(HttpContext.Current.Request.Url.AbsolutePath);
        return (oInfo.Name);
    }

    private static string GetLoginUrl()
    {
        string url = WebConfigurationManager.AppSettings.Get("LoginUrl");       // Get the URL for the login page;
        if (string.IsNullOrEmpty(url))
            url = "Default.aspx";

        return url;
    }

    public static void RedirectToLogin()
    {
        string url = GetLoginUrl();
        string currentPage = GetCurrentPageName();

        // The case-insensitive compare stops the login page from redirecting to itself in a loop.
        if (!string.IsNullOrEmpty(url) && currentPage.ToLower() != url.ToLower())
            HttpContext.Current.Response.Redirect(url);
    }
}
