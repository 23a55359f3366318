using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace SolriVex.Tests
{
    /// <summary>
    /// Serves a copy of a built site (PART/src) with PART/serve.sh (fastcgi-mono-server4 behind nginx, https on free
    /// loopback ports) over the SQL Server stand-in; stops both afterwards. Shared by the site test projects.
    /// </summary>
    public abstract class ServedSiteFixture : IDisposable
    {
        private readonly string _work = Path.Combine(Path.GetTempPath(), "site-" + Guid.NewGuid().ToString("N"));
        private readonly string _serve;
        private readonly string _envPrefix;
        public SqlServerFixture Db { get; } = new SqlServerFixture();
        public string Url { get; }
        /// <summary>The served copy of the site root.</summary>
        public string SiteRoot => Path.Combine(_work, "site");

        /// <param name="part">the part's folder, e.g. ZenvaTra</param>
        /// <param name="envPrefix">the prefix of its serve.sh's SITE and RUN variables</param>
        /// <param name="loginPage">the page fetched until the site answers</param>
        /// <param name="prepareSite">changes to the copied site root before it is served</param>
        protected ServedSiteFixture(string part, string envPrefix, string loginPage, Action<string> prepareSite = null)
        {
            _envPrefix = envPrefix;
            var bin = Path.GetDirectoryName(new Uri(typeof(ServedSiteFixture).Assembly.CodeBase).LocalPath);
            var partDir = Path.GetFullPath(Path.Combine(bin, "../../../..", part));
            _serve = Path.Combine(partDir, "serve.sh");
            var src = Path.Combine(partDir, "src");
            foreach (var file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(_work, "site") + file.Substring(src.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            prepareSite?.Invoke(Path.Combine(_work, "site"));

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
                try { Get(loginPage, new CookieContainer()); break; }
                catch (WebException) when (i < 60) { Thread.Sleep(1000); }
                catch (Exception) { Dispose(); throw; }
            }
        }

        private void Serve(string args)
        {
            var start = new ProcessStartInfo("bash", "\"" + _serve + "\" " + args) { UseShellExecute = false };
            start.EnvironmentVariables[_envPrefix + "_SITE"] = Path.Combine(_work, "site");
            start.EnvironmentVariables[_envPrefix + "_RUN"] = Path.Combine(_work, "run");
            start.EnvironmentVariables["SOLRIVEX_SQL_CONNECTION"] = Db.ConnectionString;
            using (var p = Process.Start(start)) { p.WaitForExit(); }
        }

        public HttpWebResponse Send(string path, CookieContainer cookies, string form = null, string contentType = "application/x-www-form-urlencoded")
        {
            var request = (HttpWebRequest)WebRequest.Create(Url + path);
            request.AllowAutoRedirect = false;
            request.CookieContainer = cookies;
            request.UserAgent = "SolriVex.Tests"; // the logins read it, as a browser sends it
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                using (var w = new StreamWriter(request.GetRequestStream())) { w.Write(form); }
            }
            return (HttpWebResponse)request.GetResponse();
        }

        public string Get(string path, CookieContainer cookies, string form = null, string contentType = "application/x-www-form-urlencoded")
        {
            using (var response = Send(path, cookies, form, contentType))
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The body of a WebForms postback of the page: its hidden state fields, then the given fields.
        /// </summary>
        public static string PostBack(string page, params (string Name, string Value)[] fields)
        {
            var form = "";
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
                form += hidden.Groups[1].Value + "=" + Uri.EscapeDataString(hidden.Groups[2].Value) + "&";
            foreach (var field in fields)
                form += Uri.EscapeDataString(field.Name) + "=" + Uri.EscapeDataString(field.Value) + "&";
            return form.TrimEnd('&');
        }

        public void Dispose()
        {
            Serve("stop");
            Db.Dispose();
            Directory.Delete(_work, true);
        }
    }
}
