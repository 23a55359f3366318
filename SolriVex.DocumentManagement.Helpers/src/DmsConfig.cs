using System.Configuration;
using SolriVex.Sql;

namespace SolriVex.DocumentManagement.Helpers
{
    /// <summary>
    /// The DMS service's settings: the documents folder from web.config (appSettings key DocsDirectory),
    /// the database name from the connection string SqlManager uses.
    /// </summary>
    public static class DmsConfig
    {
        public static string DocsDirectory => ConfigurationManager.AppSettings["DocsDirectory"] ?? "";

        public static string DatabaseName => SqlManager.Database;
    }
}
