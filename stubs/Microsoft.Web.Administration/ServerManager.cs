// Stand-in for Microsoft.Web.Administration.ServerManager (IIS is the host and can't run here): only the members
// SolriVex.Admin.Core calls. Sites, applications, pools and per-location sections are kept in an XML file shaped
// like IIS's applicationHost.config, named by the environment variable APPLICATIONHOST_CONFIG (else
// applicationHost.config beside the program). A missing file starts as a fresh IIS install does: DefaultAppPool and
// "Default Web Site" (http *:80) at %SystemDrive%\inetpub\wwwroot.
using System;
using System.IO;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ServerManager : IDisposable
    {
        private readonly string _path = StorePath;
        private readonly XDocument _doc;

        public ServerManager()
        {
            _doc = File.Exists(_path) ? XDocument.Load(_path) : FreshInstall();
        }

        internal static string StorePath
        {
            get
            {
                return Environment.GetEnvironmentVariable("APPLICATIONHOST_CONFIG")
                    ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "applicationHost.config");
            }
        }

        private XElement Host { get { return _doc.Root.Element("system.applicationHost"); } }

        public SiteCollection Sites { get { return new SiteCollection(Host.Element("sites")); } }

        public ApplicationPoolCollection ApplicationPools { get { return new ApplicationPoolCollection(Host.Element("applicationPools")); } }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(_doc.Root);
        }

        public void CommitChanges()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            _doc.Save(_path);
        }

        public void Dispose()
        {
        }

        private static XDocument FreshInstall()
        {
            return new XDocument(new XElement("configuration",
                new XElement("system.applicationHost",
                    new XElement("applicationPools", new XElement("add", new XAttribute("name", "DefaultAppPool"))),
                    new XElement("sites", SiteCollection.NewSite("Default Web Site", 1, "http", "*:80:",
                        Path.Combine("%SystemDrive%", "inetpub", "wwwroot"))))));
        }
    }

    public sealed class Configuration
    {
        private readonly XElement _root;

        internal Configuration(XElement root)
        {
            _root = root;
        }

        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            return new ConfigurationSection(_root, sectionPath, locationPath);
        }

        public string[] GetLocationPaths()
        {
            var paths = new System.Collections.Generic.List<string>();
            foreach (var location in _root.Elements("location"))
                paths.Add((string)location.Attribute("path"));
            return paths.ToArray();
        }

        public void RemoveLocationPath(string locationPath)
        {
            ConfigurationSection.Locations(_root, locationPath).Remove();
        }
    }
}
