using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace RequestWorkbench.Tests
{
    /// <summary>
    /// Serves a copy of the built site (010_part/src) with 010_part/serve.sh
    /// (fastcgi-mono-server4 behind nginx, https on free loopback ports) over the SQL Server stand-in; stops both afterwards.
    /// </summary>
    public sealed class SiteFixture : IDisposable
    {
        private readonly string _work = Path.Combine(Path.GetTempPath(), "rwb-" + Guid.NewGuid().ToString("N"));
        private readonly string _serve;
        public SqlServerFixture Db { get; } = new SqlServerFixture();
        public string Url { get; }

        public SiteFixture()
        {
            var bin = Path.GetDirectoryName(new Uri(typeof(SiteFixture).Assembly.CodeBase).LocalPath);
            var part = Path.GetFullPath(Path.Combine(bin, "../../../../010_part"));
            _serve = Path.Combine(part, "serve.sh");
            var src = Path.Combine(part, "src");
            foreach (var file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(_work, "site") + file.Substring(src.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

            var listeners = new[] { new TcpListener(IPAddress.Loopback, 0), new TcpListener(IPAddress.Loopback, 0) };
            foreach (var l in listeners) l.Start();
            var port = ((IPEndPoint)listeners[0].LocalEndpoint).Port;
            var fastCgiPort = ((IPEndPoint)listeners[1].LocalEndpoint).Port;
            foreach (var l in listeners) l.Stop();
            Serve("start " + port + " " + fastCgiPort);
            Url = "https://127.0.0.1:" + port + "/";

            ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => true;
            for (var i = 0; ; i++)
            {
                try { Get("default.aspx", new CookieContainer()); break; }
                catch (WebException) when (i < 60) { Thread.Sleep(1000); }
                catch (WebException) { Dispose(); throw; }
            }
        }

        private void Serve(string args)
        {
            var start = new ProcessStartInfo("bash", "\"" + _serve + "\" " + args) { UseShellExecute = false };
            start.EnvironmentVariables["RWB_SITE"] = Path.Combine(_work, "site");
            start.EnvironmentVariables["RWB_RUN"] = Path.Combine(_work, "run");
            start.EnvironmentVariables["SOLRIVEX_SQL_CONNECTION"] = Db.ConnectionString;
            using (var p = Process.Start(start)) { p.WaitForExit(); }
        }

        public HttpWebResponse Send(string path, CookieContainer cookies, string form = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url + path);
            request.AllowAutoRedirect = false;
            request.CookieContainer = cookies;
            request.UserAgent = "RequestWorkbench.Tests"; // the login reads it, as a browser sends it
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (var w = new StreamWriter(request.GetRequestStream())) { w.Write(form); }
            }
            return (HttpWebResponse)request.GetResponse();
        }

        public string Get(string path, CookieContainer cookies, string form = null)
        {
            using (var response = Send(path, cookies, form))
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                return reader.ReadToEnd();
            }
        }

        public void Dispose()
        {
            Serve("stop");
            Db.Dispose();
            Directory.Delete(_work, true);
        }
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
            var form = "";
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
            {
                form += hidden.Groups[1].Value + "=" + Uri.EscapeDataString(hidden.Groups[2].Value) + "&";
            }
            form += Uri.EscapeDataString(Field + "UserIDTextBox") + "=JS&" + Uri.EscapeDataString(Field + "PasswordTextBox") + "=wrong&" +
                    Uri.EscapeDataString(Field + "LoginButton") + "=Log%20in";

            Assert.Contains("Login Failed: Incorrect user ID and / or password.", _site.Get("default.aspx", cookies, form));

            using (var response = _site.Send("Workbench.aspx", cookies))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.EndsWith("default.aspx", response.Headers["Location"]);
            }
        }
    }
}
