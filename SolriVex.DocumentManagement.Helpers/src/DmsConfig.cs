using System.IO;
using System.Web;
using System.Xml.Linq;
using System.Xml.XPath;
using SolriVex.Sql;

namespace SolriVex.DocumentManagement.Helpers
{
    /// <summary>
    /// The DMS service's settings: the documents folder from the solriVex/settings section of the site's
    /// web.config (key DocsDirectory, read as SqlManager reads DatabaseConnection), the database name from
    /// the connection string SqlManager uses.
    /// </summary>
    public static class DmsConfig
    {
        public static string DocsDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(HttpRuntime.AppDomainAppId)) return string.Empty;
                string configFilePath = Path.Combine(HttpRuntime.AppDomainAppPath, "web.config");
                if (!File.Exists(configFilePath)) return string.Empty;
                var element = XDocument.Load(configFilePath).XPathSelectElement("/configuration/solriVex/settings/add[@key='DocsDirectory'][@value]");
                return element == null ? string.Empty : element.Attribute("value").Value;
            }
        }

        public static string DatabaseName => SqlManager.Database;
    }
}
