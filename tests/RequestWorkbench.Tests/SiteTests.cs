using System;
using System.IO;
using System.Net;
using Xunit;

namespace RequestWorkbench.Tests
{
    /// <summary>The site served by its serve.sh over the SQL Server stand-in.</summary>
    public sealed class SiteFixture : SolriVex.Tests.ServedSiteFixture
    {
        public SiteFixture() : base("010_part", "RWB", "default.aspx") { }
    }

    public class SiteTests : IClassFixture<SiteFixture>
    {
        private const string Field = "ctl00$ContentPlaceHolder1$";
        private readonly SiteFixture _site;
        public SiteTests(SiteFixture site) { _site = site; }

        [Fact]
        public void LoginPageRendersAndRefusesAWrongPassword()
        {
            // The versions the site's version check reads (client and service as the site's own) and a user with another password.
            _site.Db.Execute("INSERT INTO ZVersion (ver_bus_layer, ver_client, ver_database) VALUES ('0.0.0.0', @c, '999.999.999')",
                ("@c", typeof(global::Global).Assembly.GetName().Version.ToString()));
            _site.Db.Execute("INSERT INTO Resources (re_res_no, re_password, re_p_method, re_login_attempt) VALUES ('JS', 'secret', 0, 0)");
            var cookies = new CookieContainer();
            var page = _site.Get("default.aspx", cookies);
            Assert.Contains("name=\"" + Field + "UserIDTextBox\"", page);
            var form = SolriVex.Tests.ServedSiteFixture.PostBack(page, (Field + "UserIDTextBox", "JS"), (Field + "PasswordTextBox", "wrong"), (Field + "LoginButton", "Log in"));

            Assert.Contains("Login Failed: Incorrect user ID and / or password.", _site.Get("default.aspx", cookies, form));

            using (var response = _site.Send("Workbench.aspx", cookies))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.EndsWith("default.aspx", response.Headers["Location"]);
            }
        }
    }
}
