using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using SolriVex.DocumentManagement.Client.Http;
using SolriVex.PracticeManagement.ApplicationService.Security;
using Xunit;

namespace SolriVex.DMS.Tests
{
    /// <summary>
    /// Serves a copy of the document service's site root (SolriVex.DMS/src, its documents in the copy's App_Data)
    /// with its serve.sh (fastcgi-mono-server4 behind nginx on free loopback ports) over the SQL Server stand-in, and
    /// stops both afterwards. The tests stand for the application service: its ticket (SecurityManager.
    /// InitializeRemotingSecurity, with the service's machine key) goes with every DmsClient call, as user APPSERVER,
    /// a service resource. A site's tests (RequestWorkbench.Tests, which links this file) serve it over their own stand-in.
    /// </summary>
    public sealed class DmsServiceFixture : IDisposable
    {
        private readonly string _work = Path.Combine(Path.GetTempPath(), "dms-" + Guid.NewGuid().ToString("N"));
        private readonly string _serve;

        private readonly bool _ownsDb;
        public SqlServerFixture Db { get; }
        public string Url { get; }
        public string Site => Path.Combine(_work, "site");
        public string Docs => Path.Combine(Site, "App_Data", "Docs");
        public DmsClient Client { get; }

        public DmsServiceFixture() : this(null)
        {
        }

        internal DmsServiceFixture(SqlServerFixture db)
        {
            _ownsDb = db == null;
            Db = db ?? new SqlServerFixture();
            var bin = Path.GetDirectoryName(new Uri(typeof(DmsServiceFixture).Assembly.CodeBase).LocalPath);
            var part = Path.GetFullPath(Path.Combine(bin, "../../../..", "SolriVex.DMS"));
            _serve = Path.Combine(part, "serve.sh");
            foreach (var file in Directory.GetFiles(Path.Combine(part, "src"), "*", SearchOption.AllDirectories))
            {
                var copy = Site + file.Substring(Path.Combine(part, "src").Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            var config = Path.Combine(Site, "web.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("/tmp/solrivex-dms/docs", Docs));

            var listeners = new[] { new TcpListener(IPAddress.Loopback, 0), new TcpListener(IPAddress.Loopback, 0) };
            foreach (var l in listeners) l.Start();
            int port = ((IPEndPoint)listeners[0].LocalEndpoint).Port, fastCgiPort = ((IPEndPoint)listeners[1].LocalEndpoint).Port;
            foreach (var l in listeners) l.Stop();
            Serve("start " + port + " " + fastCgiPort);
            Url = "http://127.0.0.1:" + port + "/";

            Db.Execute("INSERT INTO Resources (re_res_no, re_descript, re_system_access) VALUES ('APPSERVER', 'Application service', 'S')");
            // The application service's ticket, made under the service's machine key: in a domain set up as Mono's ASP.NET
            // sets up an application (its folder and virtual path, hosted), so that FormsAuthentication reads the
            // machine key from the folder's web.config.
            var service = AppDomain.CreateDomain("application service", null, new AppDomainSetup { ApplicationBase = bin });
            service.SetData(".appPath", Site);
            service.SetData(".appVPath", "/");
            service.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            service.DoCallBack(MakeTicket);
            DmsClient.SetSessionToken((string)service.GetData("ticket"));
            AppDomain.Unload(service);
            Client = new DmsClient(Url, "DMS");
            // The first request starts the application; until then nginx refuses or answers 502.
            using (var probe = new HttpClient())
            {
                for (int i = 0; ; i++)
                {
                    try
                    {
                        if (probe.GetAsync(Url + "api/jobscheduler").Result.StatusCode != HttpStatusCode.BadGateway) break;
                    }
                    catch (AggregateException) when (i < 120) { }
                    if (i == 120)
                    {
                        Dispose();
                        throw new InvalidOperationException("The document service did not start.");
                    }
                    Thread.Sleep(500);
                }
            }
        }

        private static void MakeTicket()
        {
            SecurityManager.InitializeRemotingSecurity();
            using (var client = new DmsClient("http://127.0.0.1/", "DMS"))
            {
                AppDomain.CurrentDomain.SetData("ticket", client.InnerClient.DefaultRequestHeaders.GetValues(DmsClient.AUTH_TOKEN_KEY).Single());
            }
        }

        private void Serve(string args)
        {
            var start = new ProcessStartInfo("bash", "\"" + _serve + "\" " + args) { UseShellExecute = false };
            start.EnvironmentVariables["DMS_SITE"] = Site;
            start.EnvironmentVariables["DMS_RUN"] = Path.Combine(_work, "run");
            start.EnvironmentVariables["SOLRIVEX_SQL_CONNECTION"] = Db.ConnectionString;
            using (var p = Process.Start(start)) { p.WaitForExit(); }
        }

        public void Dispose()
        {
            Client?.Dispose();
            Serve("stop");
            if (_ownsDb) Db.Dispose();
            Directory.Delete(_work, true);
        }
    }

    [CollectionDefinition("dms")]
    public class DmsCollection : ICollectionFixture<DmsServiceFixture>
    {
    }
}
