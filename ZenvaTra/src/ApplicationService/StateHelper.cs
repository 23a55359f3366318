/*
 * Keeps the signed-in user's details for an ASP.NET session and handles sign-in, sign-out and
 * start-up checks. LoginInfo loads a login row from SecurityManager into Session once, and most
 * properties read single fields from that row, while a few parameter lookups are cached in Session
 * the first time they are read. Login first clears any previous sign-in through LogOut, hashes the
 * password via GetHashPassword and verifies it, then records history and sets the
 * document-management cookie. Failures from Login and CheckVersions are stored in LoginException
 * rather than thrown.
 */
using System;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using SolriVex.Common;
using SolriVex.DocumentManagement.Client.Http;
using SolriVex.PracticeManagement.ApplicationService;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Resources;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.PracticeManagement.ApplicationService.Systems;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Protect;
using SolriVex.Sinks.CustomSinks;

namespace ZenvaTra.ApplicationService
{
    [Serializable]
    class StateHelper : IRequiresSessionState
    {
        #region Properties
        internal const string DMS_COOKIE_NAME = "iBenchDMSCookie";

        /// <summary>
        /// Loads the row only when the user is authenticated and nothing is cached yet, and then
        /// reuses it for the rest of the session. Any exception, such as a missing HttpContext or
        /// an empty result from GetLoginInfo, makes this return null. An unauthenticated user with
        /// no cached row also gets null.
        /// </summary>
        internal static LoginInfoDataSet.LoginInfoRow LoginInfo
        {
            get
            {
                try
                {
                    if (HttpContext.Current.User.Identity.IsAuthenticated && HttpContext.Current.Session["LoginInfo"] == null)
                    {
                        HttpContext.Current.Session["LoginInfo"] = GetLoginInfo();
                    }

                    return (LoginInfoDataSet.LoginInfoRow)HttpContext.Current.Session["LoginInfo"];
                }
                catch
                {
                    return null;
                }
            }
        }

        internal static string UserId
        {
            get
            {
                return HttpContext.Current.User.Identity.Name;
            }
        }

        /// <summary>
        /// If LoginInfo is null, the dereference throws and the value falls back to 50. LogOut
        /// relies on this fallback when no row was ever loaded.
        /// </summary>
        internal static int SessionMaxRecords
        {
            get
            {
                try
                {
                    return StateHelper.LoginInfo.w_session_max;
                }
                catch (Exception)
                {
                    return 50;
                }
            }
        }

        /// <summary>
        /// Unlike SessionMaxRecords, this and the next few getters have no fallback, so they throw
        /// when LoginInfo is null.
        /// </summary>
        internal static string SecurityClass
        {
            get
            {
                return StateHelper.LoginInfo.w_sec_class;
            }
        }

        internal static int time_unit
        {
            get
            {
                return StateHelper.LoginInfo.w_time_unit;
            }
        }

        internal static string trunc_flag
        {
            get
            {
                return StateHelper.LoginInfo.w_trunc_flag;
            }
        }

        /// <summary>
        /// The value is cached on first read. If the parameter service returns null, nothing is
        /// cached, the next read asks again, and ToString throws.
        /// </summary>
        internal static string lwbPromptFolios
        {
            get
            {
                if (HttpContext.Current.Session["lwbPromptFolios"] == null)
                {
                    HttpContext.Current.Session["lwbPromptFolios"] = ParameterService.GetParameterValue("00", "LWB");
                }

                return HttpContext.Current.Session["lwbPromptFolios"].ToString();
            }
        }

        /// <summary>
        /// Uses the same caching as lwbPromptFolios, but reads the parameter's parent value.
        /// </summary>
        internal static string SMSGateway
        {
            get
            {
                if (HttpContext.Current.Session["SMSGateway"] == null)
                {
                    HttpContext.Current.Session["SMSGateway"] = ParameterService.GetParameterParentValue("00", "SMS");
                }

                return HttpContext.Current.Session["SMSGateway"].ToString();
            }
        }

        /// <summary>
        /// Returns an empty string instead of throwing when the default DMS column is null.
        /// </summary>
        private static string DMS
        {
            get
            {
                if (!StateHelper.LoginInfo.Isw_default_dmsNull())
                    return StateHelper.LoginInfo.w_default_dms;
                else
                    return "";
            }
        }

        /// <summary>
        /// Only an exact "Y" counts as true; a null column, "y" or any other value gives false.
        /// </summary>
        internal static bool ShowAllActivities
        {
            get
            {
                if (StateHelper.LoginInfo.Isw_show_all_activitiesNull())
                {
                    return false;
                }
                else
                {
                    return StateHelper.LoginInfo.w_show_all_activities == "Y";
                }
            }
        }

        /// <summary>
        /// The table is fetched once and the same instance is shared by every later read in the
        /// session.
        /// </summary>
        internal static ParametersDataSet.ParametersDataTable ActivityCodes
        {
            get
            {
                if (HttpContext.Current.Session["ActivityCodes"] == null)
                {
                    HttpContext.Current.Session["ActivityCodes"] = ParameterService.GetParameters("AC");
                }

                return (ParametersDataSet.ParametersDataTable)HttpContext.Current.Session["ActivityCodes"];
            }
        }

        internal static string UserEmail
        {
            get
            {
                return StateHelper.LoginInfo.w_email_address;
            }
        }

        /// <summary>
        /// Every read creates a new client web key, which is appended as the k query parameter
        /// as-is.
        /// </summary>
        internal static string MembersUrl
        {
            get
            {
                string members = "http://www.practice-portal.example/memberswp";
                string key = new SecurityManager().CreateClientWebKey();

                return members + "?k=" + key;
            }
        }

        /// <summary>
        /// Static, so one value is shared by every request and user in the application domain
        /// rather than kept per session.
        /// </summary>
        internal static Exception LoginException { get; set; }

        #endregion

        /// <summary>
        /// Returns false and leaves the client untouched when the request has no cookie. Otherwise
        /// it replaces the client's token with the cookie value that Login set.
        /// </summary>
        public static bool SetDmsClientAuthTokenFromCookie(DmsClient client)
        {
            // Get cookie value to set/replace the DMS authentication token within the client instance
            var authCookie = HttpContext.Current.Request.Cookies[StateHelper.DMS_COOKIE_NAME];
            if (authCookie == null)
            {
                return false;
            }

            client.SetAuthenticationToken(authCookie.Value);
            return true;
        }

        public static bool Login(string userName, string password, string computerName, string computerUserName, string computerDomain, string version)
        {
            try
            {
                try
                {
                    // Clears any earlier sign-in first. Errors are ignored so that login can still
                    // go ahead.
                    StateHelper.LogOut();
                }
                catch
                {
                }

                try
                {
                    // Temp-file cleanup is best effort, and a failure never blocks login.
                    DMSService.PurgeOldFiles(Common.TempPath);
                }
                catch
                {
                }

                // Caps the machine fields at 30 characters, so a 35-character name keeps its first
                // 30. A null argument throws here and ends in the outer catch, which returns
                // false.
                if (computerName.Length > 30)
                {
                    computerName = computerName.Substring(0, 30);
                }

                if (computerUserName.Length > 30)
                {
                    computerUserName = computerUserName.Substring(0, 30);
                }

                if (computerDomain.Length > 30)
                {
                    computerDomain = computerDomain.Substring(0, 30);
                }

                // The password is capped at 128 characters before hashing, so both hash methods
                // and the rehash below see the same value.
                if (password.Length > 128)
                {
                    password = password.Substring(0, 128);
                }

                SolriVex.PracticeManagement.ApplicationService.Security.SecurityManager securityManager = new SecurityManager();
                ResourcesDataSet.ResourcesDataTable resources;
                int pMethod;
                // Throws for an unknown user; the outer catch turns this into a false result.
                // pMethod selects how the check below works.
                var pHashPassword = GetHashPassword(userName, password, out resources, out pMethod);
                // Runs before the password check below; its result is only used afterwards to set
                // the cookie.
                var dataSet = securityManager.Login(userName, pHashPassword, computerName, computerUserName, computerDomain, version, SecurityManager.LoginSystem.iBench);

                // Verify user password
                bool pVerified = true;
                // Method 1: GetHashPassword has already hashed the entered password, so it is
                // compared directly with the stored value, and exactly one resource row is
                // required.
                if (pMethod == 1)
                {
                    if (resources == null || resources.Rows.Count != 1)
                    {
                        pVerified = false;
                    }
                    else
                    {
                        pVerified = pHashPassword == resources[0].re_password;
                    }
                }
                else
                {
                    // Other methods: pHashPassword holds the stored hash, which is checked against
                    // the upper-cased user name followed by the password.
                    pVerified = ProtectLibrary.VerifyHash(userName.ToUpper() + password, pHashPassword);
                }

                if (!pVerified)
                {
                    // Adds one to the stored failure count before asking whether the limit is
                    // reached. Both thrown messages are caught below and end up in LoginException.
                    var failCount = securityManager.GetLoginAttemptFromResources(userName) + 1;
                    securityManager.UpdateInvalidLoginAttempts(userName, failCount);

                    string message;
                    if (securityManager.TooManyFailedLogins(userName, out message))
                    {
                        throw new Exception(message);
                    }
                    throw new Exception("Username/Password incorrect. Please contact System Administrator.");
                }

                securityManager.UpdateLoginHistory(userName, computerName, computerUserName, computerDomain, version,
                    SecurityManager.LoginSystem.iBench);

                // Re-hash and store the password with the current method if the old method was used
                if (pMethod == 1 & pVerified)
                {
                    // Verification succeeded with method 1, so the password is stored again using
                    // the current hashing. Later logins then take the VerifyHash path.
                    pHashPassword = ProtectLibrary.HashPassword(userName.ToUpper() + password);
                    var rs = new ResourcesManager();
                    rs.UpdatePassword(userName, pHashPassword, userName);
                }

                // Set DMS authentication cookie for a day
                if (dataSet.Login.Count > 0)
                {
                    // DateTime.Today.AddDays(1) is the coming local midnight, so the cookie lasts
                    // until then rather than for 24 hours.
                    HttpContext.Current.Response.SetCookie(new HttpCookie(DMS_COOKIE_NAME, dataSet.Login[0].w_forms_auth_ticket) { Expires = DateTime.Today.AddDays(1), HttpOnly = true });
                }

                dataSet = null;
                securityManager = null;
                // pVerified is always true here, because a failed check has already thrown.
                return pVerified;
            }
            catch (Exception exception)
            {
                try
                {
                    // Undoes any partial sign-in before the exception is recorded for the caller.
                    StateHelper.LogOut();
                }
                catch
                {
                }

                LoginException = exception;
                return false;
            }
        }

        public static bool LoggedOut { get; set; }

        public static void LogOut()
        {
            // Each step swallows its own errors, so forms sign-out still runs if the service
            // logout fails, and LoggedOut is always set.
            SecurityManager securityManager = new SecurityManager();

            try
            {
                // When no login row was loaded, SessionMaxRecords supplies its fallback of 50.
                securityManager.LogOut(StateHelper.UserId, StateHelper.SessionMaxRecords, SecurityManager.LoginSystem.iBench);
            }
            catch
            {
            }

            // Log out the user from the web application
            try
            {
                FormsAuthentication.SignOut();
            }
            catch
            {
            }

            LoggedOut = true;
        }

        /// <summary>
        /// Reflection reads every static non-public property, including the private DMS property,
        /// but leaves out the public LoggedOut. Reading StateHelper's properties runs their
        /// getters, which can load LoginInfo, fill the session caches and create a new MembersUrl
        /// key. A getter that throws makes this method throw. Values are inserted into the HTML
        /// without encoding.
        /// </summary>
        internal static string GetConfigSettingsHtml()
        {
            var message = new StringBuilder("<div><h1>System Info:</h1><br/>");
            var configType = typeof(Config);
            foreach (var p in configType.GetProperties(BindingFlags.Static | BindingFlags.NonPublic))
            {
                message.AppendLine("<b>" + p.Name + ":</b> " + p.GetValue(configType, null) + "<br/>");
            }

            var myType = typeof(StateHelper);
            foreach (var p in myType.GetProperties(BindingFlags.Static | BindingFlags.NonPublic))
            {
                message.AppendLine("<b>" + p.Name + ":</b> " + p.GetValue(myType, null) + "<br/>");
            }

            message.AppendLine("</div>");
            return message.ToString();
        }

        #region Internal Functions
        /// <summary>
        /// pMethod starts at 2 so it is assigned even when the lookup throws. Only the first
        /// resource row is used.
        /// </summary>
        private static string GetHashPassword(string userId, string password, out ResourcesDataSet.ResourcesDataTable resources, out int pMethod)
        {
            pMethod = 2;
            var r = new ResourcesManager();
            resources = r.GetResourceByResourceNo(userId).Resources;
            if (resources == null || resources.Rows.Count == 0)
            {
                throw new Exception("Invalid Username. Please refer System Administrator.");
            }

            pMethod = resources[0].re_p_method;
            string pHashPassword;
            if (pMethod == 1)
            {
                // Method 1 hashes the upper-cased user id followed by the password so that Login
                // can compare it with the stored value.
                pHashPassword = ProtectLibrary.HashPasswordForStoringInConfigFile(userId.ToUpper() + password);
            }
            else
            {
                // For other methods the stored hash is returned unchanged, and Login verifies the
                // entered password against it.
                pHashPassword = resources[0].re_password;
            }

            return pHashPassword;
        }

        /// <summary>
        /// Returns an empty string when version checking is off or the check passes. Otherwise it
        /// returns an HTML message and records the exception. Exception types other than the three
        /// caught here propagate to the caller.
        /// </summary>
        internal static string CheckVersions()
        {
            var message = string.Empty;
            if (Config.VersionCheck)
            {
                var verDs = new ZVersionDataSet();
                var rowVersionClientMin = verDs.ZVersion_ClientMin.NewZVersion_ClientMinRow();
                // The executing assembly's version is sent as both the client version and the
                // business-layer version.
                var version = AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location).Version;
                rowVersionClientMin.ver_client = version.ToString();
                rowVersionClientMin.ver_bus_layer = version.ToString();
                verDs.ZVersion_ClientMin.AddZVersion_ClientMinRow(rowVersionClientMin);
                try
                {
                    SystemManager mgr = new SystemManager();
                    mgr.CheckVersions(verDs);
                }
                catch (SocketException socketException)
                {
                    StateHelper.LoginException = socketException;
                    message = socketException.Message;
                }
                catch (CustomSinkConnectionResetException connectException)
                {
                    StateHelper.LoginException = connectException;
                    message = "<b>iBench encountered a service login error. Please ask your administrator to check the iBench configuration</b>";
                }
                catch (ServiceException serviceException)
                {
                    StateHelper.LoginException = serviceException;
                    message = "<b>iBench encountered a version conflict.  Please provide the following details to your administrator:</b> <p>" + serviceException.Message + "</p>";
                }
            }

            return message;
        }

        /// <summary>
        /// First throws when the dataset has no rows, and LoginInfo turns that into null. The
        /// returned row is still used after its dataset is disposed.
        /// </summary>
        private static LoginInfoDataSet.LoginInfoRow GetLoginInfo()
        {
            var dataSet = new SecurityManager().LoadSessionData(UserId);
            var row = dataSet.LoginInfo.First();
            dataSet.Dispose();
            return row;
        }
        #endregion
    }
}
