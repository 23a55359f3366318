/*
 * Handles sign-in for the client web portal in three modes chosen from the request: a standard
 * page, an embedded mode (query key EmbeddedMode) that hides the header and takes captions from
 * the query string, and a custom-form mode (posted field CustomFormMode) that reads UserName and
 * Password from the form. Page_Init first sends any other request to a configured custom login
 * page, if one is set. Both the Login controls' Authenticate event and custom-form mode go through
 * LoginCheck, which checks versions, prepares the password, asks the security service to log in,
 * updates attempt counts and history, checks module licensing and sets a ticket cookie. The
 * _customLoginPage and _embeddedLoginPage flags and _thisVersion are set in Page_Load, and
 * LoginCheck uses them to choose how to report errors and what version to send, so Page_Load must
 * run before any login check.
 */
using System;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Linq;
using System.Web.Configuration;
using System.Web.UI.HtmlControls;
using SolriVex.Common;
using SolriVex.DocumentManagement;
using SolriVex.PracticeManagement.ApplicationService.Systems;
using SolriVex.PracticeManagement.ApplicationService.Resources;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Protect;

namespace ClientWebAccess
{
    public partial class Login : BasePage
    {
        /// <summary>
        /// Replaced in Page_Load with the assembly's full four-part version, which is then sent to
        /// the version check, login and login-history calls.
        /// </summary>
        private string _thisVersion = "Dev";
        private string _thisVersionDisplay = "Dev";
        /// <summary>
        /// Set for custom-form posts; makes LoginCheck report errors by redirecting to the login
        /// URL with a message parameter.
        /// </summary>
        private bool _customLoginPage;
        /// <summary>
        /// Set in embedded mode; makes LoginCheck report errors through a script alert instead of
        /// the master page's error list.
        /// </summary>
        private bool _embeddedLoginPage;
        /// <summary>
        /// Typed access to the master page so this page can set HideHeader and add errors; the cast
        /// throws if the page runs under a different master type.
        /// </summary>
        public new CWAMaster Master
        {
            get
            {
                return (CWAMaster)base.Master;
            }
        }
        /// <summary>
        /// Runs after a successful embedded login and sends the user to Redirect.aspx, which moves
        /// the top-level window.
        /// </summary>
        protected void EmbeddedLogin_LoggedIn(object sender, EventArgs e)
        {
            //Go to the Dashboard
            Response.Redirect("~/Redirect.aspx");
        }
        /// <summary>
        /// Only requests that are neither embedded nor custom-form posts are sent away, and only
        /// when a custom login page is configured; otherwise the standard page renders.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            if ((Request.QueryString.AllKeys.Contains("EmbeddedMode") == false) && (Request.Form.AllKeys.Contains("CustomFormMode") == false))
            {
                if (Global.ApplicationVariables.CustomLoginPage.Length > 0)
                {
                    string customLoginPage = Global.ApplicationVariables.CustomLoginPage;
                    if (Request.QueryString.HasKeys())
                    {
                        string queryString = "";
                        // Carries the whole query string over: the first key gets "?", later keys
                        // get "&", and each value is URL-encoded, so keys a and b with values 1
                        // and 2 give "?a=1&b=2".
                        foreach (string queryStringName in Request.QueryString.AllKeys)
                        {
                            if (queryString.Length == 0)
                            {
                                queryString += "?";
                            }
                            else
                            {
                                queryString += "&";
                            }
                            queryString += queryStringName + "=" + Server.UrlEncode(Request.QueryString[queryStringName]);
                        }
                        customLoginPage += queryString;
                    }
                    // Response.Redirect ends the request by default, so Page_Load does not run for
                    // a redirected request.
                    Response.Redirect(customLoginPage);
                }
            }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            Title = Global.ApplicationVariables.ApplicationTitle + " - Login";

            Assembly thisAssembly = Assembly.GetExecutingAssembly();

            System.Version version = AssemblyName.GetAssemblyName(thisAssembly.Location).Version;
            _thisVersion = version.ToString();
            // If in debugging mode, don't show this, as build and revision are to be ignored then
            if (((CompilationSection)WebConfigurationManager.GetWebApplicationSection("system.web/compilation")).Debug == false)
            {
                _thisVersionDisplay = version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString() + " Revision " + version.Revision.ToString();
            }
            ShowCopyright("2010");

            if (Request.QueryString.AllKeys.Contains("EmbeddedMode"))
            {
                _embeddedLoginPage = true;
                // Embedded mode hides the master header and swaps the standard panel for the
                // embedded one.
                Master.HideHeader = true;
                LoginStandard.Visible = false;
                LoginEmbedded.Visible = true;
                if (User.Identity.IsAuthenticated == false)
                {
                    // The embedded Login control is looked up only in the not-signed-in branch,
                    // matching which LoginView content is shown to the user.
                    System.Web.UI.WebControls.Login EmbeddedLogin = (System.Web.UI.WebControls.Login)LoginView1.FindControl("EmbeddedLogin");
                    // Each caption override is optional; the label and failure texts are
                    // HTML-encoded before display.
                    if (Request.QueryString.AllKeys.Contains("UserNameLabel"))
                    {
                        Label UserNameLabel = (Label)EmbeddedLogin.FindControl("UserNameLabel");
                        UserNameLabel.Text = Server.HtmlEncode(Request.QueryString["UserNameLabel"]);
                    }
                    if (Request.QueryString.AllKeys.Contains("PasswordLabel"))
                    {
                        Label PasswordLabel = (Label)EmbeddedLogin.FindControl("PasswordLabel");
                        PasswordLabel.Text = Server.HtmlEncode(Request.QueryString["PasswordLabel"]);
                    }
                    if (Request.QueryString.AllKeys.Contains("LoginButtonText"))
                    {
                        Button LoginButton = (Button)EmbeddedLogin.FindControl("LoginButton");
                        LoginButton.Text = Request.QueryString["LoginButtonText"];
                    }
                    if (Request.QueryString.AllKeys.Contains("FailureText"))
                    {
                        EmbeddedLogin.FailureText = Server.HtmlEncode(Request.QueryString["FailureText"]);
                    }                
                }
                else
                {
                    // For a user who is already signed in, the query string can replace the
                    // logged-in text and the link caption.
                    if (Request.QueryString.AllKeys.Contains("LoggedInText"))
                    {
                        Label LoggedInLabel = (Label)LoginView1.FindControl("LoggedInLabel");
                        LoggedInLabel.Text = Server.HtmlEncode(Request.QueryString["LoggedInText"]);
                    }
                    if (Request.QueryString.AllKeys.Contains("LoggedInLink"))
                    {
                        HyperLink CWALink = (HyperLink)LoginView1.FindControl("CWALink");
                        CWALink.Text = Server.HtmlEncode(Request.QueryString["LoggedInLink"]);
                    }
                }
            }
            else if (Request.Form.AllKeys.Contains("CustomFormMode"))
            {
                // Custom-form mode: a missing UserName or Password field becomes an empty string
                // rather than null.
                _customLoginPage = true;
                string m = "";
                bool authenticated = false;
                try
                {
                    string lgnUsername = Request.Form.AllKeys.Contains("UserName") ? Request.Form["UserName"] : "";
                    string LgnPassword = Request.Form.AllKeys.Contains("Password") ? Request.Form["Password"] : "";
                    // On most errors LoginCheck redirects to the login URL itself, because
                    // _customLoginPage is already set, so the code below does not run in that
                    // case.
                    authenticated = LoginCheck(lgnUsername, LgnPassword);
                    if (authenticated)
                    {
                        // Issues a non-persistent forms authentication cookie for the username and
                        // redirects to the requested or default page.
                        System.Web.Security.FormsAuthentication.RedirectFromLoginPage(lgnUsername, false);
                    }
                    else
                    {
                        // Default message, replaced by the caller's FailureText from the query
                        // string if one is given.
                        m = "Your login attempt was not successful. Please try again.";
                        if (Request.QueryString.AllKeys.Contains("FailureText"))
                        {
                            m = Request.QueryString["FailureText"];
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception's own message becomes the message shown on the login page.
                    m = ex.Message;
                }
                if (!authenticated)
                {
                    // A failed attempt returns to the configured login URL, with the message
                    // URL-encoded in the "message" parameter.
                    Response.Redirect(System.Web.Security.FormsAuthentication.LoginUrl + "?message=" + Server.UrlEncode(m));
                }
            }
        }

        /// <summary>
        /// Authenticate handler for the Login controls; a sender that is not a Login control is
        /// rejected without checking anything.
        /// </summary>
        protected void Login_Authenticate(object sender, AuthenticateEventArgs e)
        {
            System.Web.UI.WebControls.Login login = sender as System.Web.UI.WebControls.Login;
            if (login != null)
            {
                e.Authenticated = LoginCheck(login.UserName, login.Password);
            }
            else
            {
                e.Authenticated = false;
            }
        }
        /// <summary>
        /// Sends this build's version as both the client and the business-layer version. Returns
        /// true when the service call does not throw; socket failures and service exceptions become
        /// page errors and return false, and any other exception goes on to LoginCheck's catch.
        /// </summary>
        private bool CheckVersions()
        {
            ZVersionDataSet checkVersionsDataSet = new ZVersionDataSet();
            ZVersionDataSet.ZVersion_ClientMinRow resource = checkVersionsDataSet.ZVersion_ClientMin.NewZVersion_ClientMinRow();
            resource.ver_client = _thisVersion;
            resource.ver_bus_layer = _thisVersion;
            checkVersionsDataSet.ZVersion_ClientMin.AddZVersion_ClientMinRow(resource);
            try
            {
                SystemManager systemManager = new SystemManager();
                systemManager.CheckVersions(checkVersionsDataSet);
                return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
                Master.AddError("Cannot find Application Service. If problem persists contact your System Administrator.");
                return false;
            }
            catch (SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException ex)
            {
                Master.AddError(ex, true);
                return false;
            }
        }
        /// <summary>
        /// Loads the user's resource row and decides which password value to send. With re_p_method
        /// 1 the typed password, prefixed with the upper-cased user ID, is hashed (user "abc" with
        /// password "pw" hashes "ABCpw"); otherwise the stored re_password is returned as it is. If
        /// no row is found, it throws with the generic incorrect-credentials message.
        /// </summary>
        private static string GetHashPassword(string userId, string password, out ResourcesDataSet.ResourcesDataTable resources, out int pMethod)
        {
            ResourcesManager resourcesManager = new ResourcesManager();
            resources = resourcesManager.GetResourceByResourceNo(userId).Resources;
            if (resources == null || resources.Rows.Count == 0)
            {
                throw new Exception("Username/Password incorrect. Please refer System Administrator.");
            }
            pMethod = resources[0].re_p_method;
            string hashPassword;
            if (pMethod == 1)
            {
                hashPassword = ProtectLibrary.HashPasswordForStoringInConfigFile(userId.ToUpper() + password);
            }
            else
            {
                hashPassword = resources[0].re_password;
            }
            return hashPassword;
        }

        /// <summary>
        /// Returns true only when every step passes. On an exception it returns false and, unless
        /// the failure is the service's incorrect-password message, reports the error in the form
        /// the current mode needs.
        /// </summary>
        private bool LoginCheck(string username, string password)
        {
            bool authenticated = false;
            try
            {
                // A version mismatch or an unreachable service stops the login before any
                // credential lookup.
                if (!CheckVersions())
                {
                    authenticated = false;
                    return authenticated;
                }
                int pMethod;
                ResourcesDataSet.ResourcesDataTable resources;
                string hashPassword = GetHashPassword(username, password, out resources, out pMethod);
                string hostAddress = Request.UserHostAddress;
                string hostAgent = Request.UserAgent;
                string hostName = Request.UserHostName;
                // The user agent and host name are cut to 30 characters before they go to the
                // login and history calls.
                if (hostAgent.Length > 30)
                {
                    hostAgent = hostAgent.Substring(0, 30);
                }
                if (hostName.Length > 30)
                {
                    hostName = hostName.Substring(0, 30);
                }
                // call Practice Management Engine Security to determine if the user is allowed to access the base app
                SecurityManager securityManager = new SecurityManager();
                SecurityDataSet securityDataSet = securityManager.Login(username.Trim(), hashPassword, hostAddress, hostAgent, hostName, _thisVersion, SecurityManager.LoginSystem.ClientWebAccess);
                // A missing login row, or one with error severity 9, counts as a failure without
                // touching the attempt count.
                if (securityDataSet.Login.Count == 0 || securityDataSet.Login[0].w_error_severity == 9)
                {
                    authenticated = false;
                }
                else
                {
                    // The local check depends on the method: method 1 compares the freshly
                    // computed hash with the stored password, and other methods verify the
                    // upper-cased user ID plus the typed password against the stored hash.
                    if (pMethod == 1)
                    {
                        if (resources == null || resources.Rows.Count != 1)
                        {
                            authenticated = false;
                        }
                        else
                        {
                            authenticated = hashPassword == resources[0].re_password;
                        }
                    }
                    else
                    {
                        authenticated = ProtectLibrary.VerifyHash(username.ToUpper() + password, hashPassword);
                    }
                    if (!authenticated)
                    {
                        // Need to increment failed login attempts.
                        int currAttempts = securityManager.GetLoginAttemptFromResources(username) + 1;
                        securityManager.UpdateInvalidLoginAttempts(username, currAttempts);
                        string message;
                        if (securityManager.TooManyFailedLogins(username, out message))
                        {
                            throw new Exception(message);
                        }
                        throw new Exception("Username/Password incorrect. Please refer System Administrator.");
                    }
                    else
                    {
                        // A success is recorded in login history with the same truncated host
                        // details.
                        securityManager.UpdateLoginHistory(username.Trim(), hostAddress, hostAgent, hostName, _thisVersion, SecurityManager.LoginSystem.ClientWebAccess);
                    }
                    // If it was a plain password, set it to be hashed if everything is ok.
                    if ((pMethod == 1) & authenticated)
                    {
                        // Re-hashes the same upper-cased ID plus password with HashPassword and
                        // stores the result for the user.
                        hashPassword = ProtectLibrary.HashPassword(username.ToUpper() + password);
                        ResourcesManager resourcesManager = new ResourcesManager();
                        resourcesManager.UpdatePassword(username, hashPassword, username);
                    }
                    // w_modules is a comma-separated list, and entries are matched exactly without
                    // trimming, so "ALL,CWG" grants access but "ALL, CWG" only passes through
                    // "ALL".
                    List<string> modules = new List<string>(securityDataSet.Login[0].w_modules.Split(new char[] { ',' }));
                    if (modules.Contains("ALL") || modules.Contains("CWG") || modules.Contains("CWG -"))
                    {
                        authenticated = true;
                        // refresh Web.config application variables from database
                        string physicalPath = Server.MapPath("~");
                        // This reload runs on every successful licensed login, not only when the
                        // application starts.
                        Global.LoadApplicationVariables(physicalPath);
                    }
                    else
                    {
                        // Thrown after the login has been recorded and any password rewrite is
                        // done; the catch turns it into an error message and a false result.
                        throw new ApplicationException("Client Web Access Module licensing information incorrect, contact support.");
                    }
                    // Stores the service's ticket in an HttpOnly cookie that expires at midnight
                    // ending today, whatever time the login happens.
                    HttpCookie ticketCookie = new HttpCookie("cwaDMScookie", securityDataSet.Login[0].w_forms_auth_ticket)
                    {
                        Expires = System.DateTime.Today.AddDays(1),
                        HttpOnly = true,
                    };
                    HttpContext.Current.Response.SetCookie(ticketCookie);
                }
            }
            catch (Exception ex)
            {
                authenticated = false;
                Exception foundError = ex;
                bool authenticationFailure = false;
                // Walks the exception and its inner exceptions. A message starting with the
                // service's incorrect-password text anywhere in the chain marks an authentication
                // failure, which is not reported here, so the caller's normal failure handling
                // shows its message.
                do
                {
                    if (foundError.Message.StartsWith("Internal USERID /password is incorrect"))
                    {
                        authenticationFailure = true;
                        foundError = null;
                    }
                    else
                    {
                        foundError = foundError.InnerException;
                    }
                }
                while (foundError != null);

                if (!authenticationFailure)
                {
                    // Uses the innermost exception's message. Custom-form mode redirects with it,
                    // embedded mode shows it in a script alert with single quotes escaped, and the
                    // standard page adds it to the master page's error list.
                    string message = ex.GetBaseException().Message;
                    if (_customLoginPage)
                    {
                        Response.Redirect(System.Web.Security.FormsAuthentication.LoginUrl + "?message=" + Server.UrlEncode(message));                    
                    }
                    else if (_embeddedLoginPage)
                    {
                        this.ClientScript.RegisterStartupScript(this.GetType(), "LoginErrorMessage", "alert('" + message.Replace("'", "\\'") + "');", true);
                    }
                    else
                    {
                        // Not-authorised messages are shown as plain text; other errors are passed
                        // to AddError together with the exception.
                        if (message.StartsWith("Your login is not authorised to use this product"))
                        {
                            Master.AddError(message);
                        }
                        else
                        {
                            Master.AddError(ex, true);
                        }
                    }
                }
            }
            return authenticated;
        }
        /// <summary>
        /// Builds a year range from firstYear to the current year, or just the single year when
        /// they are the same, then adds the fixed notice and the display version.
        /// </summary>
        private void ShowCopyright(string firstYear)
        {
            string copyrighttext = "";
            if (firstYear != DateTime.Today.Year.ToString())
            {
                copyrighttext = "Copyright © " + firstYear + "-" + DateTime.Today.Year.ToString();
            }
            else
            {
                copyrighttext = "Copyright © " + firstYear;
            }
            copyrighttext += " SolriVex Pty Ltd. All rights reserved. \n\nWarning: This computer program is protected by copyright law. Unauthorised reproduction or distribution of this program or any portion of it may result in severe civil and criminal penalties.";

            LabelCopyright.Text = copyrighttext + "\n\n" + _thisVersionDisplay;
        }
    }
}
