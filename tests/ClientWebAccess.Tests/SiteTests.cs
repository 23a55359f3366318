using System;
using System.IO;
using System.Net;
using SolriVex.Protect;
using Xunit;

namespace ClientWebAccess.Tests
{
    /// <summary>The site served by its serve.sh over the SQL Server stand-in.</summary>
    public sealed class SiteFixture : SolriVex.Tests.ServedSiteFixture
    {
        public SiteFixture() : base("001_ClientWebAccess", "CWA", "Login.aspx") { }
    }

    public class SiteTests : IClassFixture<SiteFixture>
    {
        private const string Field = "ctl00$ContentPlaceHolder1$MainLogin$";
        private readonly SiteFixture _site;
        public SiteTests(SiteFixture site) { _site = site; }

        [Fact]
        public void LoginPageRendersAndRefusesTheRightPasswordBehindTheLicenceCheck()
        {
            // The versions the site's version check reads (client and service as the site's own), the licence row of a firm whose authorisation key (Par_Acct1) is not set, and a user with the right password.
            _site.Db.Execute("INSERT INTO ZVersion (ver_bus_layer, ver_client, ver_database) VALUES ('0.0.0.0', @c, '999.999.999')",
                ("@c", typeof(Global).Assembly.GetName().Version.ToString()));
            _site.Db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, Par_Acct1, Par_Num1, Par_Num2, Par_Num3, Par_Date, par_details_1, par_details_3, par_details7) " +
                             "VALUES ('00', 'ORG', '', 5, 0, 1, @d, '0', '', 'CWA')", ("@d", DateTime.Today.AddYears(1)));
            _site.Db.Execute("INSERT INTO Resources (re_res_no, re_password, re_p_method, re_login_attempt, re_login_attempt_time) VALUES ('JS', @p, 1, 0, @t)",
                ("@p", ProtectLibrary.HashPasswordForStoringInConfigFile("JS" + "secret")), ("@t", DateTime.Now));
            var cookies = new CookieContainer();
            var page = _site.Get("Login.aspx", cookies);
            Assert.Contains("name=\"" + Field + "UserName\"", page);
            var form = SolriVex.Tests.ServedSiteFixture.PostBack(page, (Field + "UserName", "JS"), (Field + "Password", "secret"), (Field + "LoginButton", "Log In"));

            Assert.Contains("WARNING:  Product authorisation details require updating", _site.Get("Login.aspx", cookies, form));

            using (var response = _site.Send("Default.aspx", cookies))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.StartsWith("/Login.aspx", response.Headers["Location"]);
            }
        }
    }
}
