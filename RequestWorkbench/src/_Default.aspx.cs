/*
 * Login page with two paths. On load it tries a web-key login from the query value "k"; on success
 * it redirects to Workbench.aspx, otherwise it calls RedirectToLogin. The login button runs a
 * version check, then WebLogin with the typed credentials. Both paths fill the session keys that
 * Globals.ValidLogin, MasterPage and Session_End read. Errors are shown through the master page's
 * message panel.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Security;
using System.Reflection;
using System.Web.Configuration;
using SolriVex.PracticeManagement.ApplicationService.ClientAccess;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.PracticeManagement.DataSets;
using System.Net.Sockets;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Systems;

public class _Default : System.Web.UI.Page
{
    protected System.Web.UI.ScriptManager ScriptManager1;
    protected System.Web.UI.WebControls.Table LoginTable;
    protected System.Web.UI.WebControls.Table LoginDetailsTable;
    protected DevExpress.Web.ASPxLabel userIDLabel;
    protected DevExpress.Web.ASPxTextBox UserIDTextBox;
    protected DevExpress.Web.ASPxLabel passwordLabel;
    protected DevExpress.Web.ASPxTextBox PasswordTextBox;
    protected DevExpress.Web.ASPxButton LoginButton;
    protected DevExpress.Web.ASPxLabel LabelCopyright;

    /// <summary>
    /// Both start as "Dev". _thisVersion is replaced by the assembly version on every load; the
    /// display string changes only when debug compilation is off.
    /// </summary>
    private string _thisVersion = "Dev";
    private string _thisVersionDisplay = "Dev";

    protected void Page_Load(object sender, EventArgs e)
    {
        var currentVersion = System.Reflection.AssemblyName.GetAssemblyName((System.Reflection.Assembly.GetExecutingAssembly().Location)).Version;
        _thisVersion = currentVersion.ToString();

        // Runs on every load, postbacks included. Without a "k" value it returns false at once,
        // and RedirectToLogin then does nothing while this page is the login page.
        if (AuthenticateWebKey())
        {
            Response.Redirect("Workbench.aspx");
        }
        else
        {
            Globals.RedirectToLogin();
        }

        if (!((CompilationSection)WebConfigurationManager.GetWebApplicationSection("system.web/compilation")).Debug)
            _thisVersionDisplay = $"{currentVersion.Major}.{currentVersion.Minor}.{currentVersion.Build} Revision {currentVersion.Revision}";

        Master.MenuVisible = false;

        UserIDTextBox.Focus();

        Page.Title = "SolriVex Request Workbench Login";
        
        ShowCopyright("1990");
    }

    protected void OnLoginClicked(object sender, EventArgs e)
    {
        if (Login())
        {
            Response.Redirect("Workbench.aspx");
        }
    }

    /// <summary>
    /// Sends this assembly's version as both client and business-layer version in a one-row
    /// dataset. The service rejects a mismatch by throwing. Socket and service errors become
    /// messages and return false; any other exception propagates to the caller's catch.
    /// </summary>
    private bool CheckVersions()
    {
        ZVersionDataSet version = new ZVersionDataSet();

        ZVersionDataSet.ZVersion_ClientMinRow aversion = version.ZVersion_ClientMin.NewZVersion_ClientMinRow();
        aversion.ver_client = _thisVersion;
        aversion.ver_bus_layer = _thisVersion;

        version.ZVersion_ClientMin.AddZVersion_ClientMinRow(aversion);

        try
        {
            new SystemManager().CheckVersions(version);
            return true;
        }
        catch (SocketException)
        {
            Master.AddError("Unable to connect to Application Service. If problem persists contact SolriVex on 1300 555 010.");
            return false;
        }
        catch (ServiceException ex)
        {
            // Shows the whole inner-exception chain, each level as its own error line.
            for (Exception iex = ex; iex != null; iex = iex.InnerException)
            {
                Master.AddError(iex.Message);
            }
            return false;
        }
    }

    private bool AuthenticateWebKey()
    {
        bool isValidLogin = false;

        try
        {

            string webKey = string.Empty;

            webKey = System.Convert.ToString(Request.QueryString["k"]);

            // The && short-circuits, so the version check, and its error messages, happen only
            // when a key is present.
            if (!string.IsNullOrEmpty(webKey) && CheckVersions())
            {
                SecurityManager sm = new SecurityManager();
                SecurityManager.MembersSiteLoginResult result = sm.MembersSiteLogin("Web Request", "", _thisVersion, webKey, "", "");

                if (result.LoginOK)
                {
                    //login completed successfully
                    Session["userid"] = result.UserName;
                    // client_id is always the upper-cased user name.
                    Session["client_id"] = result.UserName.ToUpper();

                    ClientAccessManager clientAccessManager = new ClientAccessManager();

                    LoginInfoDataSet loginInfo = new LoginInfoDataSet();
                    loginInfo = clientAccessManager.LoadSessionData(result.UserName);

                    // Only the first row is used. An empty table throws here and is reported by
                    // the catch below.
                    LoginInfoDataSet.WebLoginInfoRow logintable = loginInfo.WebLoginInfo[0];

                    Session["w_client_name"] = logintable.w_client_name;
                    // "T" is the exact value Globals.ValidLogin checks for.
                    Session["isclientuser"] = "T";

                    // The referrer is kept only when its URL contains "memberswp", compared
                    // case-insensitively.
                    if ((Request.UrlReferrer != null) &&
                        (Request.UrlReferrer.AbsoluteUri.ToString().ToLower().Contains("memberswp")))
                    {
                        Session["MembersWebSiteReferringUrl"] = Request.UrlReferrer.AbsoluteUri.ToString();
                    }

                    isValidLogin = true;
                }
            }

        }
        catch (Exception e)
        {
            for (Exception iex = e; iex != null; iex = iex.InnerException)
            {
                Master.AddError(iex.Message);
            }
        }

        return isValidLogin;
    }

    /// <summary>
    /// Manual login: version check, then credential check, then the same session setup as the
    /// web-key path. Failures are shown on the page and return false, so the caller does not
    /// redirect.
    /// </summary>
    private bool Login()
    {
      try
        {
          if (!CheckVersions())
          {
              return false;
          }

          SecurityManager securityManager = new SecurityManager();
          // The client's IP address is passed as the workstation ID.
          string WorkStationID = Request.UserHostAddress;
          // The trimmed ID sent for checking is the same one stored in the session below.
          if (securityManager.WebLogin(UserIDTextBox.Text.Trim(), PasswordTextBox.Text.Trim(), WorkStationID, string.Empty, _thisVersion))
          {


              Session["userid"] = UserIDTextBox.Text.Trim();
              Session["client_id"] = UserIDTextBox.Text.Trim().ToUpper();


              ClientAccessManager clientMan = new ClientAccessManager();
              LoginInfoDataSet clientInfo = new LoginInfoDataSet();

              clientInfo = clientMan.LoadSessionData(UserIDTextBox.Text.Trim());

              LoginInfoDataSet.WebLoginInfoRow logintable = clientInfo.WebLoginInfo[0];

              Session["w_client_name"] = logintable.w_client_name;
              Session["isclientuser"] = "T";

              return true;
              


          }
          else
          {
              Master.AddInfoMessage("Login Failed: Incorrect user ID and / or password.");
              // The password is cleared so it is not sent back to the browser; the user ID is
              // kept.
              PasswordTextBox.Text = "";
                return false;
          }
      }
      catch (System.Net.Sockets.SocketException)
      {
            Master.AddError("Unable to connect to Application Service. If problem persists contact SolriVex on 1300 555 010.");
            return false;
      }
      catch (Exception ex)
      {
          // The first message is prefixed with "Login Failed:", and each inner exception is added
          // plainly after it.
          Master.AddError("Login Failed: " + ex.Message );

          while (ex.InnerException != null)
          {
                ex = ex.InnerException;
                Master.AddError(ex.Message);
          }

          return false;
      }
        
    }
    /// <summary>
    /// Shows a single year when firstYear equals the current year, otherwise a range such as
    /// "1990-Y" with Y the current year, followed by the notice and the version display.
    /// </summary>
    private void ShowCopyright(string firstYear)
    {
        string ct="";
        if (firstYear != DateTime.Today.Year.ToString())
        {
            ct = "Copyright © " + firstYear + "-" + DateTime.Today.Year.ToString();
        }
        else
        {
            ct = "Copyright © " + firstYear;
        }

        ct += " SolriVex Pty Ltd. All rights reserved. \n\nWarning: This computer program is protected by copyright law. Unauthorised reproduction or distribution of this program or any portion of it may result in severe civil and criminal penalties.";

        LabelCopyright.Text = $"{ct}\n\n{_thisVersionDisplay}";
    }

    /// <summary>
    /// Hides the base Master property to return the concrete MasterPage, so AddError and
    /// MenuVisible can be called. The cast throws if the page uses a different master.
    /// </summary>
    public new MasterPage Master
    {
        get
        {
            return (MasterPage)base.Master;
        }
    }
}
