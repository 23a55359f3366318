using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web.Script.Serialization;
using System.Web.Security;
using SolriVex.DocumentManagement.Client.Http;
using SolriVex.DocumentManagement.Models;
using SolriVex.PracticeManagement.ApplicationService.Security;

namespace SolriVex.Tests
{
    /// <summary>
    /// A served site whose tests begin behind its login (which the product licence check refuses), beside a copy of the document
    /// service (016) served over the same database, as the site's DMS (parameter DS/the machine's name). A signed-in user has
    /// the cookies the login gives: the forms ticket, made as FormsAuthentication.SetAuthCookie makes it in the site, and the
    /// DMS ticket, made as the login makes it (LoginTokens); both in an application domain set up as the hosting one is over the
    /// served site's web.config (its machineKey, which the document service shares).
    /// </summary>
    public abstract class SignedInSiteFixture : ServedSiteFixture, IDisposable
    {
        private static readonly string Repo = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(SignedInSiteFixture).Assembly.CodeBase).LocalPath), "../../../.."));
        private readonly string _dmsCookie;
        private readonly string _dms = Path.Combine(Path.GetTempPath(), "dms-" + Guid.NewGuid().ToString("N"));
        public string DmsUrl { get; }

        protected SignedInSiteFixture(string part, string envPrefix, string loginPage, string dmsCookie, Action<string> prepareSite = null)
            : base(part, envPrefix, loginPage, prepareSite)
        {
            _dmsCookie = dmsCookie;
            var src = Path.Combine(Repo, "016_SolriVexDMS", "src");
            foreach (var file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(_dms, "site") + file.Substring(src.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            var config = Path.Combine(_dms, "site", "web.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("/tmp/solrivex-dms/docs", Path.Combine(_dms, "docs")));
            var listeners = new[] { new TcpListener(IPAddress.Loopback, 0), new TcpListener(IPAddress.Loopback, 0) };
            foreach (var l in listeners) l.Start();
            int port = ((IPEndPoint)listeners[0].LocalEndpoint).Port, fastCgiPort = ((IPEndPoint)listeners[1].LocalEndpoint).Port;
            foreach (var l in listeners) l.Stop();
            ServeDms("start " + port + " " + fastCgiPort);
            DmsUrl = "http://127.0.0.1:" + port + "/";
            Db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, Par_parent, Par_Flag) VALUES ('DS', @name, @url, 'Y')", ("@name", Environment.MachineName), ("@url", DmsUrl));
            for (int i = 0; ; i++) // until the service answers (401 without a ticket)
            {
                try { using (WebRequest.Create(DmsUrl + "api/folios/0").GetResponse()) { } break; }
                catch (WebException e) when (e.Response != null && ((HttpWebResponse)e.Response).StatusCode != HttpStatusCode.BadGateway) { break; }
                catch (WebException) when (i < 120) { Thread.Sleep(500); }
            }
        }

        private void ServeDms(string args)
        {
            var start = new ProcessStartInfo("bash", "\"" + Path.Combine(Repo, "016_SolriVexDMS", "serve.sh") + "\" " + args) { UseShellExecute = false };
            start.EnvironmentVariables["DMS_SITE"] = Path.Combine(_dms, "site");
            start.EnvironmentVariables["DMS_RUN"] = Path.Combine(_dms, "run");
            start.EnvironmentVariables["SOLRIVEX_SQL_CONNECTION"] = Db.ConnectionString;
            using (var p = Process.Start(start)) { p.WaitForExit(); }
        }

        public new void Dispose()
        {
            ServeDms("stop");
            Directory.Delete(_dms, true);
            base.Dispose();
        }

        /// <summary>Cookies holding the forms ticket (persistent as the site's login makes it) and, unless left out, the DMS ticket of user.</summary>
        public CookieContainer SignedIn(string user, bool persistent = false, bool withDmsTicket = true)
        {
            var (name, value, dms) = Tickets(user, persistent);
            var cookies = new CookieContainer();
            cookies.Add(new Uri(Url), new Cookie(name, value));
            if (withDmsTicket) cookies.Add(new Uri(Url), new Cookie(_dmsCookie, dms));
            return cookies;
        }

        private (string, string, string) Tickets(string user, bool persistent)
        {
            var domain = AppDomain.CreateDomain("ticket", null, new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(new Uri(typeof(SignedInSiteFixture).Assembly.CodeBase).LocalPath),
                ConfigurationFile = Directory.GetFiles(SiteRoot, "?eb.config")[0]
            });
            try
            {
                foreach (var (key, value) in new (string, object)[] { (".appPath", SiteRoot + "/"), (".appVPath", "/"), (".hostingVirtualPath", "/"),
                    (".appId", "ticket"), (".domainId", "ticket"), (".appDomain", "*"), (".:!MonoAspNetHostedApp!:.", "yes"), ("user", user), ("persistent", persistent) })
                    domain.SetData(key, value);
                domain.DoCallBack(MakeTickets);
                return ((string)domain.GetData("name"), (string)domain.GetData("value"), (string)domain.GetData("dms"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void MakeTickets()
        {
            var domain = AppDomain.CurrentDomain;
            var cookie = FormsAuthentication.GetAuthCookie((string)domain.GetData("user"), (bool)domain.GetData("persistent"));
            domain.SetData("name", cookie.Name);
            domain.SetData("value", cookie.Value);
            domain.SetData("dms", new LoginTokens().Create((string)domain.GetData("user")));
        }

        /// <summary>Files a new folio with its document in the DMS as user (a staff member), as the DMS clients do; its number.</summary>
        public int StoreFolio(string user, Folio folio, string fileName, byte[] content)
        {
            using (var client = new DmsClient(DmsUrl, Environment.MachineName))
            using (var stream = new MemoryStream(content))
            {
                client.SetAuthenticationToken(Tickets(user, false).Item3);
                folio.HasAttachment = true;
                folio.AttachmentFileExtension = Path.GetExtension(fileName).TrimStart('.');
                return client.UploadNewFolioWithAttachment(folio, stream, fileName).Result;
            }
        }

        /// <summary>Calls a page method (path Page.aspx/Method) with JSON arguments, as the page's script does; its result ("d").</summary>
        public object PageMethod(string path, CookieContainer cookies, object arguments)
        {
            var json = new JavaScriptSerializer();
            return json.Deserialize<Dictionary<string, object>>(Get(path, cookies, json.Serialize(arguments), "application/json; charset=utf-8"))["d"];
        }
    }
}
