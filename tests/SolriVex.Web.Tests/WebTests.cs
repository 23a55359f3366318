using System;
using System.IO;
using System.Linq;
using System.Web;
using SolriVex.Common;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.Protect;
using SolriVex.Web.Config;
using SolriVex.Web.Helpers;
using Xunit;

namespace SolriVex.Web.Tests
{
    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<SqlServerFixture> { }

    [Collection("database")]
    public class LoginHelperTests
    {
        private readonly SqlServerFixture _db;

        public LoginHelperTests(SqlServerFixture db)
        {
            _db = db;
            // Mono's FormsAuthentication (the login token of a login row) needs the application's virtual path.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            _db.Execute("DELETE FROM ZVersion");
            _db.Execute("DELETE FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'ORG'");
            // The licence row of a firm whose authorisation key (Par_Acct1) is not set.
            _db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, Par_Acct1, Par_Num1, Par_Num2, Par_Num3, Par_Date, par_details_1, par_details_3, par_details7) " +
                        "VALUES ('00', 'ORG', '', 5, 0, 1, @d, '0', '', 'CWA')", ("@d", DateTime.Today.AddYears(1)));
        }

        private void Versions(string client)
        {
            _db.Execute("INSERT INTO ZVersion (ver_bus_layer, ver_client, ver_database) VALUES ('0.0.0.0', @c, '999.999.999')", ("@c", client));
        }

        private void Resource(string user, string password, int attempts = 0)
        {
            _db.Execute("DELETE FROM Resources WHERE re_res_no = @u", ("@u", user));
            _db.Execute("INSERT INTO Resources (re_res_no, re_password, re_p_method, re_login_attempt, re_login_attempt_time) VALUES (@u, @p, 1, @a, @t)",
                ("@u", user), ("@p", ProtectLibrary.HashPasswordForStoringInConfigFile(user + password)), ("@a", attempts), ("@t", DateTime.Now));
        }

        [Fact]
        public void LoginWithTheRightPasswordIsRefusedBehindTheLicenceCheck()
        {
            Versions(AppConfigHelper.AppVersion);
            Resource("JS", "secret");

            Assert.False(LoginHelper.Login("JS", "secret", SecurityManager.LoginSystem.BringUpWebBench, out var error, out var row));
            Assert.Equal("WARNING:  Product authorisation details require updating", error);
            Assert.Null(row);
        }

        [Fact]
        public void UnknownAndLockedOutUsersAreRefused()
        {
            Versions(AppConfigHelper.AppVersion);
            Resource("LOCKED", "secret", attempts: 12);

            Assert.False(LoginHelper.Login("NOBODY", "x", SecurityManager.LoginSystem.BringUpWebBench, out var error, out _));
            Assert.Equal("Invalid Username. Please refer System Administrator.", error);
            Assert.False(LoginHelper.Login("LOCKED", "secret", SecurityManager.LoginSystem.BringUpWebBench, out error, out _));
            Assert.Equal("Your login has been temporarily suspended, please wait at least 5 minutes to try again.", error);
        }

        [Fact]
        public void ClientOlderThanTheDatabaseRequiresFailsTheVersionGate()
        {
            Versions("99.0.0.0");

            var ex = Assert.Throws<ServiceException>(() =>
                LoginHelper.Login("JS", "secret", SecurityManager.LoginSystem.BringUpWebBench, out _, out _));
            Assert.StartsWith("Update your Client to version 99.0.0 or later (required by Database).", ex.Message);
        }
    }

    [Collection("database")]
    public class FolioHelperTests
    {
        private readonly SqlServerFixture _db;
        public FolioHelperTests(SqlServerFixture db) { _db = db; }

        [Fact]
        public void OnlyFilesOfTheListedTypesGoToFolio()
        {
            var files = new[]
            {
                BlacklistedFile.Create("a.pdf"),
                BlacklistedFile.Create("b.exe"),
                BlacklistedFile.Create("c.zip", new[] { "x.docx", "y.exe" }),
            };
            _db.Execute("DELETE FROM Parameters WHERE Par_Type = 'FBL'");
            Assert.Empty(FolioHelper.FilterFolioBlacklistedFiles(files));

            _db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, par_details7) VALUES ('FBL', 'FOLBLKLST', 'pdf,DOCX')");
            var kept = FolioHelper.FilterFolioBlacklistedFiles(files).ToList();

            Assert.Equal(new[] { "a.pdf", "c.zip" }, kept.Select(f => f.FileName));
            Assert.Equal(new[] { "x.docx" }, kept[1].ContainedFileNames);
        }
    }

    public class SecurityHelperTests
    {
        private static HttpResponse Headers(string url)
        {
            var context = new HttpContext(new HttpRequest("", url, ""), new HttpResponse(new StringWriter()));
            SecurityHelper.AddStandardSecurityHeaders(context.Response, context.Request);
            return context.Response;
        }

        [Fact]
        public void PlainHttpIsRedirectedToHttpsExceptForWebAdmin()
        {
            var response = Headers("http://example.test/site/Login.aspx?x=1");
            Assert.Equal(301, response.StatusCode);
            Assert.Equal("https://example.test/site/Login.aspx?x=1", response.Headers["Location"]);
            Assert.Equal("SAMEORIGIN", response.Headers["X-Frame-Options"]);
            Assert.Equal("nosniff", response.Headers["X-Content-Type-Options"]);
            Assert.StartsWith("default-src 'self';", response.Headers["Content-Security-Policy"]);

            response = Headers("http://example.test/SolriVexWebAdmin/Default.aspx");
            Assert.Equal(200, response.StatusCode);
            Assert.Null(response.Headers["Location"]);
        }

        [Fact]
        public void HttpsGetsStrictTransportSecurity()
        {
            var response = Headers("https://example.test/site/Login.aspx");
            Assert.Equal(200, response.StatusCode);
            Assert.Equal("max-age=31536000; includeSubDomains", response.Headers["Strict-Transport-Security"]);
        }
    }

    public class UriExtensionsTests
    {
        [Fact]
        public void AddsAnEncodedQueryParameter()
        {
            Assert.Equal("http://example.test/p?a=1&b=x+%26y", new Uri("http://example.test/p?a=1").AddQueryParam("b", "x &y").ToString());
        }
    }

    public class CopyrightTests
    {
        [Fact]
        public void CopyrightRunsFromTheFirstYearToThisYearWithTheVersion()
        {
            var text = LoginHelper.GetLoginCopyrightText(2011);
            Assert.StartsWith("Copyright © 2011-" + DateTime.Today.Year + " SolriVex Pty Ltd.", text);
            Assert.EndsWith("Version: " + AppConfigHelper.AppVersionForDisplay, text);
        }
    }
}
