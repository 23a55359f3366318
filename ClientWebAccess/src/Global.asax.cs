/*
 * Application lifecycle for the site. At start it configures remoting when enabled, loads the
 * site-wide settings into a static CWAStorage, and sets the blacklist data source used by
 * FileHelper. Each request gets standard security headers. An unhandled error whose inner chain
 * contains a CustomSinkConnectionResetException signs the user out and redirects to the login
 * page, leaving the message in the session for the master page to show. Ending a session empties
 * that session's temporary directory. Pages read title, welcome, logo and theme settings through
 * ApplicationVariables.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.ClientAccess;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using System.IO;
using System.Runtime.Remoting;
using SolriVex.PracticeManagement.ApplicationService;
using SolriVex.Common;
using SolriVex.Sinks.CustomSinks;
using SolriVex.Web.Helpers;
using SolriVex.Web.Config;
using SolriVex.Web;

namespace ClientWebAccess
{
    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// Holds the settings for the whole process and all requests. Application_Start or
        /// LoadApplicationVariables replace the whole object rather than changing it field by
        /// field.
        /// </summary>
        private static CWAStorage _initStorage;

        // this class contains the variables we need to store in the application.
        public class CWAStorage
        {
            // constructor for initialising all the variables
            public CWAStorage( string userDirectoryBase, string docDirectory, string tempDocDirectory, string precDirectory, string saveName
                , string databaseName, string applicationTitle, string welcomeMessage, string logoURL, string themeName, string customLoginPage)
            {
                // Values are set only in this constructor and exposed through getters alone, so
                // changing a setting means building a new CWAStorage.
                _userDirectoryBase = userDirectoryBase;
                _docDirectory = docDirectory;
                _tempDocDirectory = tempDocDirectory;
                _precDirectory = precDirectory;
                _saveName = saveName;
                _databaseName = databaseName;
                _applicationTitle = applicationTitle;
                _welcomeMessage = welcomeMessage;
                _logoURL = logoURL;
                _themeName = themeName;
                _customLoginPage = customLoginPage;
            }

            // directory where the user files may be found.
            private string _userDirectoryBase;
            public string UserDirectoryBase
            {
                get
                {
                    return _userDirectoryBase;
                }
            }

            // directory where the client documents may be found.
            private string _docDirectory;
                public string DocDirectory
                {
                    get
                    {
                        return _docDirectory;
                    }
                }

            // the directory to store the temporary docs
            private string _tempDocDirectory;
            public string TempDocDirectory
            {
                get
                {
                    return _tempDocDirectory;
                }
            }

            // directory where the precedents may be found.
            private string _precDirectory;
            public string PrecDirectory
            {
                get
                {
                    return _precDirectory;
                }
            }

            // The save name setting.
            private string _saveName;
            public string SaveName
            {
                get
                {
                    return _saveName;
                }
            }
            
            // The name of the database.
            private string _databaseName;
            public string DatabaseName
            {
                get
                {
                    return _databaseName;
                }
            }

            // Application title eg "Client Web Access".
            private string _applicationTitle;
            public string ApplicationTitle
            {
                get
                {
                    return _applicationTitle;
                }
            }

            // Message welcoming the user
            private string _welcomeMessage;
            public string WelcomeMessage
            {
                get
                {
                    return _welcomeMessage;
                }
            }

            // URL to the logo image
            private string _logoURL;
            public string LogoURL
            {
                get
                {
                    return _logoURL;
                }
            }

            // Overall theme name (from the WEB parameter)
            private string _themeName;
            public string ThemeName
            {
                get
                {
                    return _themeName;
                }
            }

            // Custom login page made available via WEB parameter type
            private string _customLoginPage;
            public string CustomLoginPage
            {
                get
                {
                    return _customLoginPage;
                }
            }
        }

        protected void Application_Start(object sender, EventArgs e)
        {
            // Remoting is configured only when it is enabled and a URL is given. This happens
            // ahead of GetInitData's manager calls below.
            if (AppConfigHelper.UseRemoting && !string.IsNullOrWhiteSpace(AppConfigHelper.RemotingUrl))
	        {
		        RemotingHelper.ConfigureRemoting(AppConfigHelper.RemotingUrl);
                RemotingHelper.ConfigureLoginTokensForAppService("ClientWebAccess");
	        }
            
            // Server.MapPath("~") gives the site's physical root, under which GetInitData creates
            // the temporary document folder.
            _initStorage = GetInitData(Server.MapPath("~"));

            // BlacklistedFilesDataSource is a static member, so this one assignment applies to
            // every later request.
            FileHelper.BlacklistedFilesDataSource = FolioHelper.FilterFolioBlacklistedFiles;
        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            // Runs at the start of every request, before any handler or page executes.
            SolriVex.Web.Helpers.SecurityHelper.AddStandardSecurityHeaders(Response, Request);
        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Walks the last error's inner chain. On the first CustomSinkConnectionResetException it
        /// signs out, resets the session with the message, clears the error so default error
        /// handling does not run, and redirects to the login page. Any exception thrown during
        /// those steps is swallowed. Setting exc to null ends the loop after the first match, and
        /// errors without such an exception are left untouched.
        /// </summary>
        protected void Application_Error(object sender, EventArgs e)
        {
            // Get the last error
            Exception exc = Server.GetLastError();
            while (exc != null)
            {
                if (exc is CustomSinkConnectionResetException)
                {
                    try
                    {
                        FormsAuthentication.SignOut();
                        // A read-only session is left as is, so in that case no message is stored
                        // for the login page.
                        if (Session.IsReadOnly == false)
                        {
                            Session.Clear();
                            Session["ErrorMessage"] = exc.Message;
                        }
                        // Clear the global error object
                        Server.ClearError();
                        Response.Redirect(FormsAuthentication.LoginUrl);
                    }
                    catch (Exception)
                    {
                    }
                    exc = null;
                }
                else
                {
                    exc = exc.InnerException;
                }
            }
        }

        protected void Session_End(object sender, EventArgs e)
        {
            // Deletes files first, then subdirectories recursively, each in its own try so one
            // item that cannot be deleted does not stop the rest. The temporary directory itself
            // is kept.
            SessionHelper sHelper = new SessionHelper(Session);

            if (Directory.Exists(sHelper.TempDirectory))
            {
                foreach (String file in Directory.GetFiles(sHelper.TempDirectory))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch(Exception)
                    {
                    }
                }
                foreach (String dir in Directory.GetDirectories(sHelper.TempDirectory))
                {
                    try
                    {
                        Directory.Delete(dir, true);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        protected void Application_End(object sender, EventArgs e)
        {

        }

        // Property for the init data class
        public static CWAStorage ApplicationVariables
       {
           get
           {
               return _initStorage;
           }
       }

        /// <summary>
        /// Rebuilds the settings from the given root and replaces the shared instance that all
        /// pages read.
        /// </summary>
        public static void LoadApplicationVariables(string applicationRootDir)
        {
            _initStorage = GetInitData(applicationRootDir);
        }

        // and this bit actually gets the data - using CTOR we return the storage object
        private static CWAStorage GetInitData(string applicationRootDir)
       {
            ParametersManager paramMan = new ParametersManager();
            ParametersDataSet ds = paramMan.SearchByParTypeAndCode("00", "WEB");

            string applicationTitle = "Client Web Access";
            string welcomeMessage = "";
            string logoURL = "";
            string themeName = "";
            string customLoginPage = "";
            if (ds.Parameters.Count == 1)
            {
                applicationTitle = ds.Parameters[0].par_details_1;
                welcomeMessage = ds.Parameters[0].par_details7;
                logoURL = ds.Parameters[0].Par_parent;
                themeName = ds.Parameters[0].par_details_2;
                customLoginPage = ds.Parameters[0].par_details_3;
            }
            ClientAccessManager clientManager = new ClientAccessManager();
            LoginInfoDataSet db = clientManager.LoadSessionData("");
            LoginInfoDataSet.WebLoginInfoRow row = db.WebLoginInfo[0];

            string userDirectoryBase = row.w_user_directory;
            string docDirectory = row.w_doc_directory;
            // The temporary folder sits under the site root: a root R gives
            // R\app_data\temp_doc_dir. It is created below if missing.
            string tempDocDirectory = Path.Combine(applicationRootDir, "app_data\\temp_doc_dir");
            string precDirectory = row.w_prec_directory;
            string saveName = row.w_save_name;
            // This column is read through the indexer, and a DBNull value becomes an empty string
            // through ToString.
            string databaseName = row["w_database_name"].ToString();

            if(!Directory.Exists(tempDocDirectory))
                Directory.CreateDirectory(tempDocDirectory);

           return new CWAStorage(userDirectoryBase
               , docDirectory, tempDocDirectory, precDirectory, saveName, databaseName, applicationTitle, welcomeMessage, logoURL, themeName, customLoginPage);
       }
    }
}
