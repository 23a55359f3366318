// Stand-in for Microsoft.Web.Administration's Site, Application, VirtualDirectory and Binding (see ServerManager.cs),
// kept as <site>, <application>, <virtualDirectory> and <binding> elements of the XML store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class SiteCollection : ConfigurationElementCollectionBase<Site>
    {
        internal SiteCollection(XElement sites) : base(sites, "site")
        {
        }

        internal override Site Wrap(XElement element)
        {
            return new Site(element);
        }

        public Site this[string name] { get { return Named(name); } }

        public Site Add(string name, string bindingProtocol, string bindingInformation, string physicalPath)
        {
            var id = this.Select(s => s.Id).DefaultIfEmpty(0).Max() + 1;
            return Add(NewSite(name, id, bindingProtocol, bindingInformation, physicalPath));
        }

        internal static XElement NewSite(string name, long id, string bindingProtocol, string bindingInformation, string physicalPath)
        {
            return new XElement("site", new XAttribute("name", name), new XAttribute("id", id),
                ApplicationCollection.NewApplication("/", physicalPath),
                new XElement("bindings", new XElement("binding",
                    new XAttribute("protocol", bindingProtocol), new XAttribute("bindingInformation", bindingInformation))));
        }
    }

    public sealed class Site : ConfigurationElement
    {
        internal Site(XElement element) : base(element, "name", "", "id", 0L)
        {
        }

        public string Name { get { return Get<string>("name"); } }

        public long Id { get { return Get<long>("id"); } }

        public ApplicationCollection Applications { get { return new ApplicationCollection(Element); } }

        public IEnumerable<Binding> Bindings
        {
            get { return Child("bindings").Elements("binding").Select(b => new Binding(b)).ToList(); }
        }
    }

    public sealed class ApplicationCollection : ConfigurationElementCollectionBase<Application>
    {
        internal ApplicationCollection(XElement site) : base(site, "application")
        {
        }

        internal override Application Wrap(XElement element)
        {
            return new Application(element);
        }

        public Application Add(string path, string physicalPath)
        {
            return Add(NewApplication(path, physicalPath));
        }

        internal static XElement NewApplication(string path, string physicalPath)
        {
            return new XElement("application", new XAttribute("path", path),
                new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", physicalPath)));
        }
    }

    public sealed class Application : ConfigurationElement
    {
        internal Application(XElement element) : base(element, "path", "/", "applicationPool", "DefaultAppPool", "preloadEnabled", false)
        {
        }

        public string Path { get { return Get<string>("path"); } }

        public string ApplicationPoolName
        {
            get { return Get<string>("applicationPool"); }
            set { SetAttributeValue("applicationPool", value); }
        }

        public IEnumerable<VirtualDirectory> VirtualDirectories
        {
            get { return Element.Elements("virtualDirectory").Select(v => new VirtualDirectory(v)).ToList(); }
        }

        public override string ToString()
        {
            return Path;
        }
    }

    public sealed class VirtualDirectory : ConfigurationElement
    {
        internal VirtualDirectory(XElement element) : base(element, "path", "/", "physicalPath", "")
        {
        }

        public string PhysicalPath { get { return Get<string>("physicalPath"); } }
    }

    public sealed class Binding : ConfigurationElement
    {
        internal Binding(XElement element) : base(element, "protocol", "http", "bindingInformation", "*:80:")
        {
        }

        public string Protocol { get { return Get<string>("protocol"); } }

        /// <summary>From bindingInformation "address:port:host"; "*" is any address.</summary>
        public IPEndPoint EndPoint
        {
            get
            {
                var info = Get<string>("bindingInformation");
                var portEnd = info.LastIndexOf(':');
                var portStart = info.LastIndexOf(':', portEnd - 1);
                var address = info.Substring(0, portStart);
                return new IPEndPoint(address == "*" ? IPAddress.Any : IPAddress.Parse(address.Trim('[', ']')),
                    int.Parse(info.Substring(portStart + 1, portEnd - portStart - 1), CultureInfo.InvariantCulture));
            }
        }
    }
}
