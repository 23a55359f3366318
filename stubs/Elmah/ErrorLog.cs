// Stand-in for ELMAH's Elmah.ErrorLog (ELMAH is not served by NuGet): the default log keeps each
// error as one XML file in a folder, as ELMAH's XML file log does. The folder is the appSettings key
// "Elmah.LogPath" ("~/" meaning the application's folder), by default ~/App_Data/Elmah.
using System;
using System.Configuration;
using System.IO;
using System.Web;
using System.Xml.Linq;

namespace Elmah
{
    public class ErrorLog
    {
        private ErrorLog(string logPath)
        {
            LogPath = logPath;
        }

        public string LogPath { get; }

        public static ErrorLog GetDefault(HttpContext context)
        {
            var path = ConfigurationManager.AppSettings["Elmah.LogPath"];
            if (string.IsNullOrWhiteSpace(path))
                path = "~/App_Data/Elmah";
            if (path.StartsWith("~/"))
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.Substring(2));
            return new ErrorLog(path);
        }

        public void Log(Error error)
        {
            Directory.CreateDirectory(LogPath);
            var id = Guid.NewGuid().ToString();
            var time = error.Time.ToUniversalTime();
            new XElement("error",
                new XAttribute("errorId", id),
                new XAttribute("host", error.HostName),
                new XAttribute("type", error.Type),
                new XAttribute("message", error.Message),
                new XAttribute("source", error.Source ?? ""),
                new XAttribute("detail", error.Detail),
                new XAttribute("user", error.User),
                new XAttribute("time", time.ToString("o")))
                .Save(Path.Combine(LogPath, $"error-{time:yyyy-MM-ddHHmmssZ}-{id}.xml"));
        }
    }
}
