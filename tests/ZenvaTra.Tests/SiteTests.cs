using System;
using System.IO;
using System.Net;
using SolriVex.Protect;
using Xunit;

namespace ZenvaTra.Tests
{
    /// <summary>The site served by its serve.sh over the SQL Server stand-in, with IsDebugMode on so that the login page shows the code's own message.</summary>
    public sealed class SiteFixture : SolriVex.Tests.ServedSiteFixture
    {
        public SiteFixture() : base("031_ZenvaTra", "ZENVATRA", "Login.aspx",
            site => { var config = Path.Combine(site, "web.config"); File.WriteAllText(config, File.ReadAllText(config).Replace("key=\"IsDebugMode\" value=\"false\"", "key=\"IsDebugMode\" value=\"true\"")); }) { }
    }

    public class SiteTests : IClassFixture<SiteFixture>
    {
        private readonly SiteFixture _site;
        public SiteTests(SiteFixture site) { _site = site; }

        [Fact]
        public void LoginPageRendersItsFormAndVersion()
        {
            var html = _site.Get("Login.aspx", new CookieContainer());

            Assert.Contains("<form method=\"post\" action=\"FormActions/Login.ashx\">", html);
            Assert.Contains("<div id=\"versionDiv\">Version ", html);
        }

        [Fact]
        public void LoginWithTheRightPasswordIsRefusedBehindTheLicenceCheckAndHomeSendsBackToLogin()
        {
            // The licence row of a firm whose authorisation key (Par_Acct1) is not set, and a user with the right password.
            _site.Db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, Par_Acct1, Par_Num1, Par_Num2, Par_Num3, Par_Date, par_details_1, par_details_3, par_details7) " +
                             "VALUES ('00', 'ORG', '', 5, 0, 1, @d, '0', '', 'CWA')", ("@d", DateTime.Today.AddYears(1)));
            _site.Db.Execute("INSERT INTO Resources (re_res_no, re_password, re_p_method, re_login_attempt, re_login_attempt_time) VALUES ('JS', @p, 1, 0, @t)",
                ("@p", ProtectLibrary.HashPasswordForStoringInConfigFile("JS" + "secret")), ("@t", DateTime.Now));
            var cookies = new CookieContainer();

            using (var response = _site.Send("FormActions/Login.ashx", cookies, "username=js&password=secret"))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.Equal("/Login.aspx", response.Headers["Location"]);
            }
            Assert.Contains("<div id=\"message\">WARNING:  Product authorisation details require updating", _site.Get("Login.aspx", cookies));

            using (var response = _site.Send("Home.aspx", cookies))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.StartsWith("/Login.aspx", response.Headers["Location"]);
            }
        }
    }
}
