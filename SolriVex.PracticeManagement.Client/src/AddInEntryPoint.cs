using System;
using System.IO;
using System.Web.Security;
using System.Windows.Forms;
using SolriVex.DocumentManagement.Client.Http;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.PracticeManagement.OutlookAddIn.Common;

namespace SolriVex.PracticeManagement.OutlookAddIn.Client
{
    /// <summary>
    /// The desktop client's side of the Outlook add-in: what the add-in asks of SolriVex, done in-process over the
    /// application service's managers. 023's ClientInstanceBroker creates it in an application domain of its own
    /// and reaches it as IOutlookAddIn; a session begins with a login token or a login.
    /// </summary>
    public partial class AddInEntryPoint : MarshalByRefObject, IOutlookAddIn
    {
        private string _appServiceName;
        private string _secLevels = "";
        private int _sessionMax;

        /// <summary>The user of the session; empty before one begins.</summary>
        public string Username { get; private set; } = "";

        /// <summary>Lives as long as its application domain: the broker holds it for the add-in's whole run.</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// The managers run in this application domain, so the server's address is not needed; as the DMS client's host,
        /// the client names the folder its documents are downloaded to, to be read.
        /// </summary>
        public void Configure(string serverUrl)
        {
            DmsClient.Globals.ReadOnlyPath = Path.Combine(Path.GetTempPath(), "SolriVex", "ReadOnly");
        }

        /// <summary>
        /// Begins the session of the user whose login token the application service made (the desktop client's): the
        /// token must be current and the user's own.
        /// </summary>
        public bool InitialiseFromAuthToken(string userId, string authTokenId, string appServiceName)
        {
            // FormsAuthentication (the login tokens) needs the application's virtual path, which only ASP.NET sets.
            if (AppDomain.CurrentDomain.GetData(".appVPath") == null)
            {
                AppDomain.CurrentDomain.SetData(".appVPath", "/");
            }

            FormsAuthenticationTicket ticket;
            if (!new LoginTokens().IsValid(authTokenId, out ticket) || !string.Equals(ticket.Name, userId, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            StartSession(ticket.Name, authTokenId, appServiceName);
            return true;
        }

        /// <summary>
        /// Asks the user for the password and logs in through the security manager; a refused login is shown and
        /// returns false.
        /// </summary>
        public bool Login(string userId, string appServiceName, out bool loginCancelled)
        {
            using (var form = new LoginForm(userId, appServiceName))
            {
                loginCancelled = form.ShowDialog() != DialogResult.OK;
                if (loginCancelled)
                {
                    return false;
                }

                try
                {
                    var login = new SecurityManager().Login(form.UserId, form.Password, Environment.MachineName, Environment.UserName,
                        Environment.UserDomainName, Version, SecurityManager.LoginSystem.Outlook);
                    StartSession(form.UserId.ToUpper(), login.Login[0].w_forms_auth_ticket, appServiceName);
                    return true;
                }
                catch (ServiceException ex)
                {
                    Globals.ShowError(ex.Message);
                    return false;
                }
            }
        }

        public void LogOut()
        {
            if (Username.Length > 0)
            {
                new SecurityManager().LogOut(Username, _sessionMax, SecurityManager.LoginSystem.Outlook);
                Username = "";
            }
        }

        private static string Version
        {
            get { return typeof(AddInEntryPoint).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>The user's security levels and session limit, the login recorded, the DMS calls made as the user.</summary>
        private void StartSession(string userId, string authToken, string appServiceName)
        {
            var security = new SecurityManager();
            var session = security.LoadSessionData(userId).LoginInfo[0];
            _secLevels = session.Isw_sec_classNull() ? "" : session.w_sec_class;
            _sessionMax = session.Isw_session_maxNull() ? 0 : session.w_session_max;
            security.UpdateLoginHistory(userId, Environment.MachineName, Environment.UserName, Environment.UserDomainName, Version,
                SecurityManager.LoginSystem.Outlook);
            DmsClient.SetSessionToken(authToken);
            _appServiceName = appServiceName;
            Username = userId;
        }
    }
}
