using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using System.Web.Security;
using SolriVex.DocumentManagement.Models;
using SolriVex.PracticeManagement.ApplicationService.Security;

namespace SolriVex.Tests
{
    /// <summary>
    /// A served site whose tests begin behind its login (which the product licence check refuses), beside the document service
    /// (016) served over the same database (DmsServiceFixture) as the site's DMS (parameter DS/the machine's name). A signed-in user has
    /// the cookies the login gives: the forms ticket, made as FormsAuthentication.SetAuthCookie makes it in the site, and the
    /// DMS ticket, made as the login makes it (LoginTokens); both in an application domain set up as the hosting one is over the
    /// served site's web.config (its machineKey, which the document service shares). Without a DMS cookie name, no document service.
    /// </summary>
    public abstract class SignedInSiteFixture : ServedSiteFixture, IDisposable
    {
        private readonly string _dmsCookie;
        public SolriVex.DMS.Tests.DmsServiceFixture Dms { get; }

        protected SignedInSiteFixture(string part, string envPrefix, string loginPage, string dmsCookie, Action<string> prepareSite = null)
            : base(part, envPrefix, loginPage, prepareSite)
        {
            _dmsCookie = dmsCookie;
            if (dmsCookie == null) return;
            Dms = new SolriVex.DMS.Tests.DmsServiceFixture(Db);
            Db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, Par_parent, Par_Flag) VALUES ('DS', @name, @url, 'Y')", ("@name", Environment.MachineName), ("@url", Dms.Url));
        }

        public new void Dispose()
        {
            Dms?.Dispose();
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

        /// <summary>Files a new folio with its document in the DMS, as the application service does; its number.</summary>
        public int StoreFolio(Folio folio, string fileName, byte[] content)
        {
            folio.HasAttachment = true;
            folio.AttachmentFileExtension = Path.GetExtension(fileName).TrimStart('.');
            using (var stream = new MemoryStream(content))
                return Dms.Client.UploadNewFolioWithAttachment(folio, stream, fileName).Result;
        }

        /// <summary>Calls a page method (path Page.aspx/Method) with JSON arguments, as the page's script does; its result ("d").</summary>
        public object PageMethod(string path, CookieContainer cookies, object arguments)
        {
            var json = new JavaScriptSerializer();
            return json.Deserialize<Dictionary<string, object>>(Get(path, cookies, json.Serialize(arguments), "application/json; charset=utf-8"))["d"];
        }
    }
}
