using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Configuration;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SolriVex.Web.Config
{
    /// <summary>
    /// The web sites' application settings: the version of the web assemblies, and keys of the
    /// solriVex/settings section of the site's web.config (read as SqlManager reads DatabaseConnection).
    /// </summary>
    public static class AppConfigHelper
    {
        /// <summary>
        /// All four parts of the version, as sent in the version check and with each login.
        /// </summary>
        public static string AppVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// "Major.Minor.Build Revision N"; "Dev" while the site compiles in debug mode, where build and
        /// revision mean nothing.
        /// </summary>
        public static string AppVersionForDisplay
        {
            get
            {
                if (((CompilationSection)WebConfigurationManager.GetWebApplicationSection("system.web/compilation")).Debug)
                {
                    return "Dev";
                }

                var version = Assembly.GetExecutingAssembly().GetName().Version;
                return version.Major + "." + version.Minor + "." + version.Build + " Revision " + version.Revision;
            }
        }

        /// <summary>
        /// Setting IsDevelopmentServer = "true": the version check is skipped.
        /// </summary>
        public static bool IsDevelopmentServer
        {
            get { return GetSetting("IsDevelopmentServer").ToLower() == "true"; }
        }

        /// <summary>
        /// Setting UseRemoting = "true": the site reaches the application service at RemotingUrl.
        /// </summary>
        public static bool UseRemoting
        {
            get { return GetSetting("UseRemoting").ToLower() == "true"; }
        }

        /// <summary>
        /// Setting ApplicationServiceUrl: the remoting address of the application service.
        /// </summary>
        public static string RemotingUrl
        {
            get { return GetSetting("ApplicationServiceUrl"); }
        }

        private static string GetSetting(string key)
        {
            if (string.IsNullOrEmpty(HttpRuntime.AppDomainAppId))
            {
                return string.Empty;
            }

            string configFilePath = Path.Combine(HttpRuntime.AppDomainAppPath, "web.config");
            if (!File.Exists(configFilePath))
            {
                return string.Empty;
            }

            var element = XDocument.Load(configFilePath)
                .XPathSelectElement("/configuration/solriVex/settings/add[@key='" + key + "'][@value]");
            return element == null ? string.Empty : element.Attribute("value").Value;
        }
    }
}
