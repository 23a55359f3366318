/*
 * Code behind the login page. Each load shows the version text, then logs out any already
 * authenticated user and returns early. Otherwise it clears the logged-out flag and shows a
 * processed message for any login exception stored in StateHelper. CheckVersions is a page method
 * that returns StateHelper's version check result.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using System.Web.Services;

using ZenvaTra.ApplicationService;


namespace ZenvaTra
{
    public partial class Login : System.Web.UI.Page
    {
        [WebMethod]
        public static string CheckVersions()
        {
            string retValue = String.Empty;

            try
            {
                retValue = StateHelper.CheckVersions();
            }
            catch (Exception ex)
            {
                // On failure the method returns an empty string. Only in debug or development mode
                // is the exception message also written straight into the response.
                if (Config.IsDebugMode || Config.IsDevelopmentServer)
                {
                    HttpContext.Current.Response.Write(ex.Message);
                }
            }

            return retValue;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            litMessage.Text = "";

            //Log out anyone who lands on the login page cause they are clearly fed up!
            try
            {
                // Any exception in this block, from reading the version or from logging out, is
                // swallowed, and the page carries on to the login-error handling below.
                string versionText = Config.Version; ;
                if (Config.IsDevelopmentServer || Config.IsDebugMode)
                {
                    versionText += ", App.ServiceUrl: " + Config.ApplicationServiceUrl;
                }

                versionDiv.InnerText = "Version " + versionText;

                // An authenticated visitor is logged out and the method returns. On that request
                // LoggedOut is not reset and no login error is shown.
                if (HttpContext.Current.User.Identity.IsAuthenticated)
                {
                    StateHelper.LogOut();
                    return;
                }
            }
            catch { }

            StateHelper.LoggedOut = false;

            if (StateHelper.LoginException != null)
            {

                if (litMessage.Text.Length > 0)
                {
                    litMessage.Text += "<br/>";
                }

                // The fallback wording is passed to ProcessException, and whatever it returns
                // becomes the message. Nothing here clears LoginException, so the same error shows
                // on later loads until other code resets it.
                litMessage.Text += ExceptionHelper.ProcessException(StateHelper.LoginException, "Login failed, please check your username and password and try again.") + "<br /><br />";
                if (Config.IsDebugMode)
                {
                    litMessage.Text += "<br/>ApplicationServerUrl: " + Config.ApplicationServiceUrl + "<br/>";
                }
            }
        }
    }
}
