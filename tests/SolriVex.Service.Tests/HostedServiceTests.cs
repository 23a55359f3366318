using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

/// <summary>
/// Serves 026_SolriVexService/src (its Global.asax, Web.config and bin/) with fastcgi-mono-server4 behind nginx
/// on free loopback ports, and stops both afterwards.
/// </summary>
public sealed class HostedServiceFixture : IDisposable
{
    private readonly Process _fastCgi;
    private readonly Process _nginx;
    private readonly string _work = Path.Combine(Path.GetTempPath(), "service-host-" + Guid.NewGuid().ToString("N"));

    public HttpClient Client { get; }

    public HostedServiceFixture()
    {
        var dir = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(HostedServiceFixture).Assembly.CodeBase).LocalPath));
        while (!Directory.Exists(Path.Combine(dir.FullName, "026_SolriVexService")))
            dir = dir.Parent;
        string site = Path.Combine(dir.FullName, "026_SolriVexService", "src");
        int fastCgiPort = FreePort(), port = FreePort();
        Directory.CreateDirectory(_work);
        string conf = Path.Combine(_work, "nginx.conf");
        File.WriteAllText(conf, $@"worker_processes 1; daemon off; pid {_work}/nginx.pid; error_log {_work}/error.log;
events {{ worker_connections 64; }}
http {{ access_log off; client_body_temp_path {_work}; fastcgi_temp_path {_work}; proxy_temp_path {_work}; uwsgi_temp_path {_work}; scgi_temp_path {_work};
  server {{ listen 127.0.0.1:{port}; root {site};
    location / {{ fastcgi_pass 127.0.0.1:{fastCgiPort}; include /etc/nginx/fastcgi_params; fastcgi_index Default.aspx;
      fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name; fastcgi_param PATH_INFO """"; }} }} }}");
        _fastCgi = Process.Start(new ProcessStartInfo("fastcgi-mono-server4", $"/applications=/:{site} /socket=tcp:127.0.0.1:{fastCgiPort}") { UseShellExecute = false });
        _nginx = Process.Start(new ProcessStartInfo("nginx", $"-c {conf} -p {_work}") { UseShellExecute = false });
        Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/"), Timeout = TimeSpan.FromSeconds(60) };

        // The first request starts the application; until then nginx answers 502.
        for (int i = 0; i < 120; i++)
        {
            try
            {
                if (Client.GetAsync("api/logout").Result.StatusCode != HttpStatusCode.BadGateway)
                    return;
            }
            catch (AggregateException) { }
            Thread.Sleep(500);
        }
        string log = File.ReadAllText(Path.Combine(_work, "error.log"));
        Dispose();
        throw new InvalidOperationException("The hosted service did not start: " + log);
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        Client.Dispose();
        // nginx's master stops its workers on TERM; a kill would leave them serving.
        if (!_nginx.HasExited)
            Process.Start("kill", "-TERM " + _nginx.Id).WaitForExit();
        _nginx.WaitForExit(10000);
        if (!_fastCgi.HasExited)
            _fastCgi.Kill();
        _fastCgi.WaitForExit(10000);
        Directory.Delete(_work, true);
    }
}

public class HostedServiceTests : IClassFixture<HostedServiceFixture>
{
    private readonly HostedServiceFixture _host;

    public HostedServiceTests(HostedServiceFixture host)
    {
        _host = host;
    }

    [Fact]
    public void HostedServiceAnswersTheAnonymousLogoutAndRefusesAnUnauthenticatedCall()
    {
        var logout = _host.Client.GetAsync("api/logout").Result;
        Assert.Equal(HttpStatusCode.NoContent, logout.StatusCode);

        var resources = _host.Client.GetAsync("api/resources").Result;
        Assert.Equal(HttpStatusCode.Unauthorized, resources.StatusCode);
        Assert.Contains("Authorization has been denied", resources.Content.ReadAsStringAsync().Result);
    }
}
