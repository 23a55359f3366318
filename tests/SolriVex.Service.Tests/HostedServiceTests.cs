using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Security;
using Newtonsoft.Json.Linq;
using Xunit;

// The hosted service and the start-up tests each point SqlManager at a stand-in of their own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Serves a copy of SolriVex.Service/src (its Global.asax, web.config and bin/) with fastcgi-mono-server4 behind
/// nginx on free loopback ports, over a SQL Server stand-in of its own (two generic data access rows configured) and
/// a docs folder of its own; stops them afterwards. Signed-in users get the forms ticket the login would give them.
/// </summary>
public sealed class HostedServiceFixture : IDisposable
{
    private readonly Process _fastCgi;
    private readonly Process _nginx;
    private readonly string _work = Path.Combine(Path.GetTempPath(), "service-host-" + Guid.NewGuid().ToString("N"));
    private readonly System.Collections.Generic.Dictionary<string, string> _cookies = new System.Collections.Generic.Dictionary<string, string>();

    public SqlServerFixture Db { get; } = new SqlServerFixture();
    public HttpClient Client { get; }
    public string Docs => Path.Combine(_work, "docs");
    private string Site => Path.Combine(_work, "site");

    public HostedServiceFixture()
    {
        var dir = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(HostedServiceFixture).Assembly.CodeBase).LocalPath));
        while (!Directory.Exists(Path.Combine(dir.FullName, "SolriVex.Service")))
            dir = dir.Parent;
        string src = Path.Combine(dir.FullName, "SolriVex.Service", "src");
        foreach (var file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
        {
            var copy = Site + file.Substring(src.Length);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        Directory.CreateDirectory(Docs);
        var config = Path.Combine(Site, "web.config");
        File.WriteAllText(config, File.ReadAllText(config).Replace("/var/lib/solrivex/docs", Docs));
        File.WriteAllText(Path.Combine(Site, "bin", "ApplicationService.config"), "<ServerRecord><BusinessLayerInfo><Service_Name>SolriVex</Service_Name><Database_Connection>"
            + Db.ConnectionString + "</Database_Connection></BusinessLayerInfo></ServerRecord>");

        // Generic data access over parameters: one row with every procedure, one with a search only.
        Procedure("usp_i23_get", "@p_userid varchar", "@Par_Type varchar", "SELECT Par_ID, Par_Code, Par_Descript FROM Parameters WHERE Par_Type = @Par_Type ORDER BY Par_Code;");
        Procedure("usp_i23_get_by_id", "@p_id varchar", "@p_userid varchar", "SELECT Par_ID, Par_Code, Par_Descript FROM Parameters WHERE Par_ID = @p_id;");
        Procedure("usp_i23_add", "@p_id varchar OUTPUT", "@p_action varchar", "@p_userid varchar", "@ChangeDate datetime", "@Par_Type varchar", "@Par_Code varchar", "@Par_Descript varchar",
            "INSERT INTO Parameters (Par_Type, Par_Code, Par_Descript, par_act_date, par_act_usr) SELECT @Par_Type, @Par_Code, @Par_Descript, @ChangeDate, @p_userid WHERE @p_action = 'Add';"
            + "SELECT CAST(last_insert_rowid() AS TEXT) AS \"@p_id\";");
        Procedure("usp_i23_update", "@p_id varchar", "@p_action varchar", "@p_userid varchar", "@Par_Descript varchar",
            "UPDATE Parameters SET Par_Descript = @Par_Descript, par_act_usr = @p_userid WHERE Par_ID = @p_id AND @p_action = 'Update';");
        Procedure("usp_i23_delete", "@p_id varchar", "@p_userid varchar", "@p_changedate datetime",
            "DELETE FROM Parameters WHERE Par_ID = @p_id AND par_act_date = @p_changedate; SELECT 'The record was changed by another user' AS \"@error\" WHERE changes() = 0;");
        Db.Execute("INSERT INTO Service_Config VALUES ('i23pars', '', 'usp_i23_get', 'usp_i23_get_by_id', 'usp_i23_update', 'usp_i23_add', 'usp_i23_delete'),"
            + " ('i23search', '', 'usp_i23_get', '', '', '', '')");
        // Users: a service user, a client web user of entity I23E1, a staff user; a lawyer with every column the update reads.
        Db.Execute("INSERT INTO Resources (re_res_no, re_descript, re_system_access, re_client_no) VALUES ('I23SVC', 'Service', 'S', ''), ('I23CLI', 'Client', 'C', 'I23E1'), ('I23STF', 'Staff', 'P', '')");
        Db.Execute("INSERT INTO Resources (re_res_no, re_descript, re_system_access, re_position, re_phone_no, re_email_address, re_act_date, re_act_rate, re_bc, re_chg_rate,"
            + " re_client_no, re_eff_date, re_ext_no, re_limit, re_location, re_mob_phone, re_office, re_old_act_rate, re_old_chg_rate, re_old_office, re_old_type, re_ppl,"
            + " re_remarks, re_scan_op_no, re_sdescript, re_type, re_fte, re_outlooktasks_override, re_sync_emails, re_act_usr)"
            + " VALUES ('I23LAW', 'Lee Lawyer', 'P', 'Partner', '0711', 'lee@example.com', @d, 0, 0, 250, '', @d, '', 0, '', '', 'BNE', 0, 0, '', '', '', '', 0, 'Lee', 'L', 1, '', '', '')",
            ("@d", new DateTime(2026, 1, 1)));
        Parameter("WT", "I23W", "Conveyancing", "");

        int fastCgiPort = FreePort(), port = FreePort();
        string conf = Path.Combine(_work, "nginx.conf");
        File.WriteAllText(conf, $@"worker_processes 1; daemon off; pid {_work}/nginx.pid; error_log {_work}/error.log;
events {{ worker_connections 64; }}
http {{ access_log off; client_body_temp_path {_work}; fastcgi_temp_path {_work}; proxy_temp_path {_work}; uwsgi_temp_path {_work}; scgi_temp_path {_work};
  server {{ listen 127.0.0.1:{port}; root {Site};
    location / {{ fastcgi_pass 127.0.0.1:{fastCgiPort}; include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name; fastcgi_param PATH_INFO """"; }} }} }}");
        _fastCgi = Process.Start(new ProcessStartInfo("fastcgi-mono-server4", $"/applications=/:{Site} /socket=tcp:127.0.0.1:{fastCgiPort}") { UseShellExecute = false });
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

    private void Procedure(string name, params string[] lines)
    {
        File.WriteAllText(Path.Combine(Db.SqlFolder, "procedures", name + ".sql"),
            string.Join("\n", lines.Take(lines.Length - 1).Select(l => "-- " + l)) + "\n" + lines.Last());
    }

    public void Parameter(string type, string code, string description, string parent, string details7 = "")
    {
        Db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_parent, par_details7, Par_Acct1, Par_Num1, Par_Num2, Par_Num3, Par_Flag,"
            + " par_details_1, par_details_2, par_details_3, par_details_4, par_visible, par_tree_parent) VALUES (@t, @c, @d, @p, @s, '', 0, 0, 0, 'Y', '', '', '', '', 'Y', '')",
            ("@t", type), ("@c", code), ("@d", description), ("@p", parent), ("@s", details7));
    }

    /// <summary>Sends a request as the user (null: no ticket), with a JSON body when one is given.</summary>
    public HttpResponseMessage Send(string user, HttpMethod method, string path, object body = null, DateTime? unmodifiedSince = null)
    {
        var request = new HttpRequestMessage(method, path);
        if (user != null)
        {
            if (!_cookies.ContainsKey(user))
                _cookies[user] = Ticket.Cookie(Path.Combine(Site, "web.config"), user);
            request.Headers.Add("Cookie", _cookies[user]);
        }
        if (body != null)
            request.Content = new StringContent(body is string s ? s : JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");
        request.Headers.IfUnmodifiedSince = unmodifiedSince;
        return Client.SendAsync(request).Result;
    }

    public string Read(HttpResponseMessage response, HttpStatusCode expected)
    {
        string text = response.Content.ReadAsStringAsync().Result;
        Assert.True(expected == response.StatusCode, response.StatusCode + ": " + text);
        return text;
    }

    public JToken Get(string user, string path) => JToken.Parse(Read(Send(user, HttpMethod.Get, path), HttpStatusCode.OK));

    /// <summary>Adds with POST and answers the new record's Location.</summary>
    public string Post(string user, string path, object body)
    {
        var response = Send(user, HttpMethod.Post, path, body);
        Read(response, HttpStatusCode.Created);
        return response.Headers.Location.AbsolutePath;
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
        Db.Dispose();
        Directory.Delete(_work, true);
    }
}

/// <summary>
/// The forms ticket of a signed-in user, made as FormsAuthentication makes it in the site: in an application domain
/// set up as the hosting one is, over the site's web.config (its machineKey).
/// </summary>
public static class Ticket
{
    public static string Cookie(string webConfig, string user)
    {
        var domain = AppDomain.CreateDomain("ticket", null, new AppDomainSetup
        {
            ApplicationBase = Path.GetDirectoryName(new Uri(typeof(Ticket).Assembly.CodeBase).LocalPath),
            ConfigurationFile = webConfig
        });
        try
        {
            string site = Path.GetDirectoryName(webConfig) + "/";
            foreach (var (key, value) in new[] { (".appPath", site), (".appVPath", "/"), (".hostingVirtualPath", "/"), (".appId", "ticket"),
                (".domainId", "ticket"), (".appDomain", "*"), (".:!MonoAspNetHostedApp!:.", "yes"), ("user", user) })
                domain.SetData(key, value);
            domain.DoCallBack(Make);
            return (string)domain.GetData("cookie");
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }

    private static void Make()
    {
        var domain = AppDomain.CurrentDomain;
        var ticket = new FormsAuthenticationTicket(2, (string)domain.GetData("user"), DateTime.Now, DateTime.Now.AddMinutes(30), false, "", FormsAuthentication.FormsCookiePath);
        domain.SetData("cookie", FormsAuthentication.FormsCookieName + "=" + FormsAuthentication.Encrypt(ticket));
    }
}
