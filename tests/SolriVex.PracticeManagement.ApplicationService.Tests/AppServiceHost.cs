using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// The application service host program (SolriVex.WindowsService), started as the README starts it, from a copy of its
/// build folder whose configuration names another port and whose ApplicationService.config names the given database;
/// stopped with SIGTERM. Site test projects use it by linking this file and referencing the host's project.
/// </summary>
public sealed class AppServiceHost : IDisposable
{
    private readonly string _work = Path.Combine(Path.GetTempPath(), "appservice-" + Guid.NewGuid().ToString("N"));
    private readonly Process _host;

    /// <summary>tcp://127.0.0.1:PORT, the RemotingUrl of its clients.</summary>
    public string Url { get; }

    public AppServiceHost(string connectionString, int port = 0)
    {
        var bin = Path.GetDirectoryName(new Uri(typeof(AppServiceHost).Assembly.CodeBase).LocalPath);
        var build = Path.GetFullPath(Path.Combine(bin, "../../../..", "SolriVex.WindowsService/bin/Debug"));
        Directory.CreateDirectory(_work);
        foreach (var file in Directory.GetFiles(build))
            File.Copy(file, Path.Combine(_work, Path.GetFileName(file)));
        port = port == 0 ? FreePort() : port;
        var config = Path.Combine(_work, "SolriVex.WindowsService.exe.config");
        File.WriteAllText(config, File.ReadAllText(config).Replace("port=\"8085\"", "port=\"" + port + "\""));
        File.WriteAllText(Path.Combine(_work, "ApplicationService.config"), "<ServerRecord><BusinessLayerInfo><Service_Name>SolriVex</Service_Name><Database_Connection>"
            + connectionString + "</Database_Connection></BusinessLayerInfo></ServerRecord>");
        _host = Process.Start(new ProcessStartInfo("mono", "SolriVex.WindowsService.exe")
        {
            WorkingDirectory = _work,
            UseShellExecute = false,
            RedirectStandardOutput = true,
        });
        // Its first line once it serves: "SolriVex application service started; ..."
        var line = _host.StandardOutput.ReadLine();
        if (line == null || !line.Contains("started"))
        {
            Dispose();
            throw new InvalidOperationException("The application service host did not start: " + line);
        }
        Url = "tcp://127.0.0.1:" + port;
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Stops the host with SIGTERM; its exit code.</summary>
    public int Stop()
    {
        if (!_host.HasExited)
            using (var kill = Process.Start("kill", "-TERM " + _host.Id)) { kill.WaitForExit(); }
        if (!_host.WaitForExit(30000))
            _host.Kill();
        _host.WaitForExit();
        return _host.ExitCode;
    }

    public void Dispose()
    {
        Stop();
        Directory.Delete(_work, true);
    }
}
