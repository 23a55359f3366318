using System;
using System.Web;
using SolriVex.PracticeManagement.ApplicationService;
using SolriVex.PracticeManagement.ApplicationService.DMS;
using SolriVex.PracticeManagement.ApplicationService.Resources;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.PracticeManagement.ApplicationService.Systems;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Protect;
using SolriVex.Web.Config;

namespace SolriVex.Web
{
    public class LoginHelper
    {
        public static string GetLoginCopyrightText(int copyrightYear)
        {
            string copyrightText = "";

            if (copyrightYear < DateTime.Today.Year)
            {
                copyrightText =  "Copyright © " + copyrightYear + "-" + DateTime.Today.Year;
            }
            else
            {
                copyrightText =  "Copyright © " + copyrightYear ;
            }

            copyrightText = copyrightText + " SolriVex Pty Ltd. All rights reserved. " + Environment.NewLine + Environment.NewLine + "Warning: This computer program is protected by copyright law. Unauthorised reproduction or distribution of this program or any portion of it may result in severe civil and criminal penalties.";

            copyrightText += Environment.NewLine + Environment.NewLine + "Version: " + AppConfigHelper.AppVersionForDisplay;

            return copyrightText;
        }

        /// <summary>
        /// Returns true only when the service accepts the login and the local password check
        /// passes; securityRow is set whenever the service returns exactly one Login row, even if a
        /// later check fails.
        /// </summary>
        public static bool Login(string username, string password, SecurityManager.LoginSystem loginType,
            out string errorMessage, out SecurityDataSet.LoginRow securityRow)
        {
            bool isValidLogin = false;

            // Both outputs are cleared first so every return path leaves them set. CheckVersions
            // runs outside the try, so its exceptions reach the caller instead of errorMessage.
            securityRow = null;
            errorMessage = null;

            //check versions
            if (!CheckVersions())
            {
                isValidLogin = false;
                return isValidLogin;
            }

            int passwordMethod;
            //get and check password
            ResourcesDataSet.ResourcesDataTable resources;
            String machine, browser, host;

            if (HttpContext.Current != null)
            {
                machine = HttpContext.Current.Request.UserHostAddress;
                browser = HttpContext.Current.Request.UserAgent;
                host = HttpContext.Current.Request.UserHostName;
            }
            else
            {
                machine = Environment.MachineName;
                browser = Environment.UserName;
                // With USERDOMAIN unset, host becomes empty rather than null.
                host = Environment.GetEnvironmentVariable("USERDOMAIN") != null ? Environment.GetEnvironmentVariable("USERDOMAIN") : string.Empty;
            }

            // Each value keeps at most 30 characters, so a 45-character user agent keeps its first
            // 30; the same cut values go to both Login and UpdateLoginHistory.
            machine = machine.Length > 30 ? machine.Substring(0, 30) : machine;
            browser = browser.Length > 30 ? browser.Substring(0, 30) : browser;
            host = host.Length > 30 ? host.Substring(0, 30) : host;

            SecurityManager securityManager = new SecurityManager();

            try
            {
                //hashedPassword may be actually hashedUserNamePassword (SolriVex Security Service)
                string hashedPassword = GetHashPassword(username, password, out resources, out passwordMethod);

                // The service receives the value from GetHashPassword, not the raw password.
                SecurityDataSet result = securityManager.Login(username.Trim(), hashedPassword, machine,
                    browser, host, AppConfigHelper.AppVersion, loginType);

                if (result.Login.Count == 1)
                {
                    securityRow = result.Login[0];

                    // A severity of 9 returns false at once, with securityRow still set so the
                    // caller can inspect the row.
                    if (result.Login[0].w_error_severity != 9)//9 for expired password
                    {
                        isValidLogin = true;
                    }

                    if (!isValidLogin)
                    {
                        return isValidLogin;
                    }

                    //now check password
                    if (passwordMethod == 1)
                    {
                        // Method 1 compares the freshly computed hash with the stored re_password,
                        // and the resources table must hold exactly one row.
                        if (resources == null || resources.Rows.Count != 1)
                        {
                            isValidLogin = false;
                        }
                        else
                        {
                            isValidLogin = hashedPassword == resources[0].re_password;
                        }
                    }
                    else
                    {
                        // For other methods hashedPassword is the stored value, so the uppercased
                        // username plus password is checked against it with VerifyHash.
                        isValidLogin = ProtectLibrary.VerifyHash(username.ToUpper() + password, hashedPassword);
                    }

                    if (!isValidLogin)
                    {
                        // The failure count is read, incremented and written back, so 2 earlier
                        // failures become 3. Either thrown message is caught below and becomes
                        // errorMessage.
                        int failedAttempts = securityManager.GetLoginAttemptFromResources(username);
                        securityManager.UpdateInvalidLoginAttempts(username, ++failedAttempts); //add 1 failures

                        string errorMsg;
                        if(securityManager.TooManyFailedLogins(username, out errorMsg))
                        {
                            throw new Exception(errorMsg);
                        }
                        else
                        {
                            throw new Exception("Username/Password incorrect. Please contact System Administrator.");
                        }
                    }

                    // History is recorded only after both the service check and the local check
                    // succeed.
                    securityManager.UpdateLoginHistory(username.Trim(), machine, browser, host, AppConfigHelper.AppVersion, loginType);

                    // The throw above means isValidLogin is true here; method-1 accounts are
                    // rehashed with ProtectLibrary.HashPassword and saved through UpdatePassword.
                    if (passwordMethod == 1 && isValidLogin)
                    {
                        //convert to rsa
                        hashedPassword = ProtectLibrary.HashPassword(username.ToUpper() + password);
                        (new ResourcesManager()).UpdatePassword(username, hashedPassword, username);
                    }
                }
            }
            catch (Exception ex)
            {
                // GetBaseException gives the innermost message, for example "Invalid Username..."
                // from GetHashPassword.
                errorMessage = ex.GetBaseException().Message;
            }

            return isValidLogin;
        }

        /// <summary>
        /// Throws when no resource row exists for userId, and pMethod comes from the first row.
        /// Method 1 hashes the uppercased id followed by the password, so "abc" with "pw" hashes
        /// "ABCpw"; other methods return the stored re_password unchanged.
        /// </summary>
        private static string GetHashPassword(string userId, string password,
            out ResourcesDataSet.ResourcesDataTable resources, out int pMethod)
        {
            ResourcesManager rm = new ResourcesManager();
            resources = rm.GetResourceByResourceNo(userId).Resources;

            if (resources == null || resources.Rows.Count == 0)
            {
                throw new Exception("Invalid Username. Please refer System Administrator.");
            }

            pMethod = resources[0].re_p_method;

            string hashedPassword;

            if (pMethod == 1)
            {
                hashedPassword = ProtectLibrary.HashPasswordForStoringInConfigFile(userId.ToUpper() + password);
            }
            else
            {
                hashedPassword = resources[0].re_password;
            }

            return hashedPassword;
        }

        /// <summary>
        /// Ensure the client compatiable with the current server
        /// </summary>
        /// <returns></returns>
        private static bool CheckVersions()
        {
            // Development servers skip the compatibility check.
            if (AppConfigHelper.IsDevelopmentServer)
            {
                return true;
            }

            // A one-row dataset reports this application's version as both the client and the
            // business-layer version for SystemManager to validate.
            ZVersionDataSet zVersionDataSet = new ZVersionDataSet();
            ZVersionDataSet.ZVersion_ClientMinRow zVersionClientMin = zVersionDataSet.ZVersion_ClientMin.NewZVersion_ClientMinRow();
            zVersionClientMin.ver_client = AppConfigHelper.AppVersion;
            zVersionClientMin.ver_bus_layer = AppConfigHelper.AppVersion;
            zVersionDataSet.ZVersion_ClientMin.AddZVersion_ClientMinRow(zVersionClientMin);

            try
            {
                SystemManager systemManager = new SystemManager();
                // True is returned only when CheckVersions does not throw. A SocketException is
                // wrapped in an ApplicationException; any other exception passes through
                // unchanged.
                systemManager.CheckVersions(zVersionDataSet); //if not pass then throw exception
                return true;
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                throw new ApplicationException("Cannot find Application Service. If problem persists contact your System Administrator.", ex);
            }
        }
    }
}
