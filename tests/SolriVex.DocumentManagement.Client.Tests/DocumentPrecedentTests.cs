using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SolriVex.DocumentManagement.Client;
using SolriVex.DocumentManagement.Client.Http;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>
/// Xvfb for the progress dialog that DmsClientUI shows around each transfer, and a loopback DMS
/// precedent store (PUT and GET api/precedents/{id}) on a free port.
/// </summary>
public sealed class DmsLoopbackFixture : IDisposable
{
    private readonly Process _xvfb;
    private readonly HttpListener _listener = new HttpListener();
    public readonly ConcurrentDictionary<string, byte[]> Precedents = new ConcurrentDictionary<string, byte[]>();
    public string BaseAddress { get; }

    public DmsLoopbackFixture()
    {
        _xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true });
        Environment.SetEnvironmentVariable("DISPLAY", ":" + _xvfb.StandardOutput.ReadLine());

        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        BaseAddress = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _listener.Prefixes.Add(BaseAddress);
        _listener.Start();
        Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); } catch { return; }
            var id = context.Request.Url.AbsolutePath.Substring("/api/precedents/".Length);
            if (context.Request.HttpMethod == "PUT")
            {
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                Precedents[id] = body.ToArray();
            }
            else if (Precedents.TryGetValue(id, out var bytes))
            {
                context.Response.AddHeader("ETag", "\"" + BitConverter.ToString(bytes).Replace("-", "") + "\"");
                context.Response.AddHeader("Content-Disposition", "attachment; filename=\"precedent" + id + ".docx\"");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        _listener.Close();
        _xvfb.Kill();
        _xvfb.WaitForExit(5000);
    }
}

[Collection("sql")]
public class DocumentPrecedentTests : IClassFixture<DmsLoopbackFixture>, IDisposable
{
    private readonly DmsLoopbackFixture _dms;
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "dmsclient-" + Guid.NewGuid().ToString("N"));

    public DocumentPrecedentTests(SqlServerFixture sql, DmsLoopbackFixture dms)
    {
        _dms = dms;
        sql.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_parent) VALUES ('DS', 'TPL', @url)", ("@url", dms.BaseAddress));
        DmsClient.Globals = new HttpDmsGlobals
        {
            DocumentTemplatesServer = "TPL",
            ReadOnlyPath = _dir,
            DocumentTemplatesReadOnlyPath = Path.Combine(_dir, "templates"),
        };
    }

    public void Dispose()
    {
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    [Fact]
    public void UploadedPrecedent_IsAnnounced_AndDownloadsUnderItsTemplateFolder()
    {
        var content = Encoding.UTF8.GetBytes("precedent body");
        string announced = null;
        EventHandler<DocumentPrecedentUploadedEventArgs> handler = (s, e) => announced = e.PrecedentId;
        DmsClientUI.DocumentPrecedentUploaded += handler;
        try
        {
            Assert.True(DmsClientUI.UploadDocumentPrecedent("42", new MemoryStream(content)));
        }
        finally
        {
            DmsClientUI.DocumentPrecedentUploaded -= handler;
        }
        Assert.Equal("42", announced);
        Assert.Equal(content, _dms.Precedents["42"]);

        var row = new PrecedentRegSearchDataSet().Precedent_Reg.NewPrecedent_RegRow();
        row.w_isbranded = false;
        row.pre_ID = 42;
        row.pre_type = "Letters/Client/Engagement";
        row.pre_doc_full_name = "engagement.docx";
        row.w_prec_dms_id = "P42";
        row.prb_brand = "";

        var file = DmsClientUI.DownloadDocumentPrecedent(row);

        Assert.Equal(Path.Combine(_dir, "templates", "P42", "precedent42.docx"), file);
        Assert.Equal(content, File.ReadAllBytes(file));
    }
}
