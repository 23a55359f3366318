using System;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Net;
using NLog;

namespace SolriVex.PracticeManagement.OutlookAddIn.Common
{
    public class ClientInstanceBroker : MarshalByRefObject, IDisposable
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private bool _disposed;
        private AppDomain _appDomain;

        private bool _loginCancelled = false;

        public string SolriVexClientDirectory { get; private set; }
        public string ServerUrl { get; private set; }
        public string UserID { get; private set; }
        public string AppServiceName { get; private set; }

        /// <summary>
        /// A reference to the AddInEntryPoint object in the SolriVex.PracticeManagement.Client assembly instance
        /// </summary>
        public IOutlookAddIn AddInEntryPoint { get; private set; }

        /// <summary>
        /// Creates an instance of the client using an existing SolriVex authentication token
        /// </summary>
        /// <param name="appServiceName"></param>
        /// <param name="solriVexClientDir"></param>
        /// <param name="serverUrl"></param>
        /// <param name="userId">The user id with which to connect</param>
        /// <param name="authTokenId">The authentication token in SolriVex</param>
        public ClientInstanceBroker(string appServiceName, string solriVexClientDir, string serverUrl, string userId, string authTokenId)
        {
            // Ensure TLS 1.2 is enabled.
            ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12;

            AppServiceName = appServiceName;
            SolriVexClientDirectory = solriVexClientDir;
            ServerUrl = serverUrl;
            try
            {
                AddInEntryPoint = GetAddInEntryPoint();
                Authenticate(userId, authTokenId);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Creates an authenticated instance of the client.
        /// Will prompt for a password if required.
        /// </summary>
        /// <param name="appServiceName"></param>
        /// <param name="solriVexClientDir"></param>
        /// <param name="serverUrl"></param>
        public ClientInstanceBroker(string appServiceName, string solriVexClientDir, string serverUrl)
            : this(appServiceName, solriVexClientDir, serverUrl, "", "")
        {
        }

        /// <summary>
        /// Instantiates an instance of the SolriVex client in an isolated application domain
        /// and returns a reference to the proxy object
        /// </summary>
        private IOutlookAddIn GetAddInEntryPoint()
        {
            // Ensure that SolriVex client is in the SolriVexClientDirectory
            var dirInfo = new DirectoryInfo(SolriVexClientDirectory);
            var fileInfo =
                new FileInfo(dirInfo.FullName + @"\" + "SolriVex.PracticeManagement.Client.dll");
            if (fileInfo.Exists)
            {
                // Reading the assembly name throws if the file is not a valid .NET assembly, so a
                // bad file fails here, before any domain is created.
                AssemblyName.GetAssemblyName(fileInfo.FullName);
            }
            else
                throw new ApplicationException("Could not find SolriVex installation in path: " + dirInfo.FullName);

            var domainConfig = new AppDomainSetup
            {
                ApplicationBase = SolriVexClientDirectory,
                ConfigurationFile = Path.Combine(SolriVexClientDirectory, "PracticeManagement.exe.config")
            };
            var permissionSet = new PermissionSet(PermissionState.Unrestricted);
            _appDomain = AppDomain.CreateDomain("OutlookAddIn_" + AppServiceName, null, domainConfig, permissionSet, null);
            // The type name must match the class in the client assembly. The cast works because
            // the returned object is a cross-domain proxy.
            var addInEntryPoint = (IOutlookAddIn)_appDomain.CreateInstanceAndUnwrap("SolriVex.PracticeManagement.Client", "SolriVex.PracticeManagement.OutlookAddIn.Client.AddInEntryPoint");
            addInEntryPoint.Configure(ServerUrl);
            return addInEntryPoint;
        }

        private void Authenticate(string userId, string authTokenId)
        {
            bool loginRequired = true;
            if (!string.IsNullOrEmpty(authTokenId))
            {
                // A token the client accepts skips the login prompt. A rejected token falls
                // through to the interactive login.
                loginRequired = !AddInEntryPoint.InitialiseFromAuthToken(userId, authTokenId, AppServiceName);
            }
            _logger.Debug($"loginRequired is {loginRequired}");
            bool loginSucceeded = false;
            if (loginRequired)
            {
                // Login sets _loginCancelled through the out parameter. It stays false when the
                // token path succeeded.
                loginSucceeded = AddInEntryPoint.Login(userId, AppServiceName, out _loginCancelled);
            }

            // Cancellation is checked before failure so that a user cancel gets its own message
            // rather than "could not authenticate".
            if (loginRequired && _loginCancelled)
            {
                _logger.Error("Login cancelled by user.");
                throw new ApplicationException("Login cancelled by user.");
            }
            if (loginRequired && !loginSucceeded)
            {
                _logger.Error("Authentication failed");
                throw new ApplicationException("Could not authenticate SolriVex session");
            }

            // UserID comes from the client rather than the userId argument, so it reflects the
            // account that actually signed in.
            UserID = AddInEntryPoint.Username;
        }

        /// <summary>
        /// Files the mail to a folio of the given file through the client.
        /// </summary>
        public void SaveEmailToFolio(Microsoft.Office.Interop.Outlook.MailItem mail, string fileInd, string fileNo)
        {
            AddInEntryPoint.SaveEmailToFolio(mail, fileInd, fileNo);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            // Only an explicit Dispose calls into the other domain. The finalizer path just marks
            // the object disposed.
            if (disposing)
            {
                // Suppress exceptions during logout
                try
                {
                    // Logging out must happen before the unload, because calls on the proxy fail
                    // once its domain is gone.
                    AddInEntryPoint?.LogOut();
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Error during AddInEntryPoint.LogOut");
                }

                if (_appDomain != null)
                {
                    try
                    {
                        AppDomain.Unload(_appDomain);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(ex, "Error unloading AppDomain");
                    }
                    _appDomain = null;
                }
            }
            _disposed = true;
        }

        ~ClientInstanceBroker()
        {
            Dispose(false);
        }
    }
}
