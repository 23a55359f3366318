using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using System.Web.Security;

namespace SolriVex.Tests
{
    /// <summary>
    /// A served site whose tests begin behind its login (which the product licence check refuses): the forms cookie
    /// of a signed-in user is made as FormsAuthentication.SetAuthCookie makes it in the site, in an application
    /// domain set up as the hosting one is over the served site's web.config (its machineKey and forms settings).
    /// </summary>
    public abstract class SignedInSiteFixture : ServedSiteFixture
    {
        protected SignedInSiteFixture(string part, string envPrefix, string loginPage, Action<string> prepareSite = null)
            : base(part, envPrefix, loginPage, prepareSite) { }

        /// <summary>Cookies holding the forms ticket of user (persistent as the site's login makes it).</summary>
        public CookieContainer SignedIn(string user, bool persistent = false)
        {
            var webConfig = Directory.GetFiles(SiteRoot, "?eb.config")[0];
            var domain = AppDomain.CreateDomain("ticket", null, new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(new Uri(typeof(SignedInSiteFixture).Assembly.CodeBase).LocalPath),
                ConfigurationFile = webConfig
            });
            try
            {
                foreach (var (key, value) in new (string, object)[] { (".appPath", SiteRoot + "/"), (".appVPath", "/"), (".hostingVirtualPath", "/"),
                    (".appId", "ticket"), (".domainId", "ticket"), (".appDomain", "*"), (".:!MonoAspNetHostedApp!:.", "yes"), ("user", user), ("persistent", persistent) })
                    domain.SetData(key, value);
                domain.DoCallBack(MakeTicket);
                var cookies = new CookieContainer();
                cookies.Add(new Uri(Url), new Cookie((string)domain.GetData("name"), (string)domain.GetData("value")));
                return cookies;
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void MakeTicket()
        {
            var domain = AppDomain.CurrentDomain;
            var cookie = FormsAuthentication.GetAuthCookie((string)domain.GetData("user"), (bool)domain.GetData("persistent"));
            domain.SetData("name", cookie.Name);
            domain.SetData("value", cookie.Value);
        }

        /// <summary>Calls a page method (path Page.aspx/Method) with JSON arguments, as the page's script does; its result ("d").</summary>
        public object PageMethod(string path, CookieContainer cookies, object arguments)
        {
            var json = new JavaScriptSerializer();
            return json.Deserialize<Dictionary<string, object>>(Get(path, cookies, json.Serialize(arguments), "application/json; charset=utf-8"))["d"];
        }
    }
}
