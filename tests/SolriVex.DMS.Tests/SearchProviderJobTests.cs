using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SolriVex.DMS.Jobs;
using SolriVex.Jobs;
using Xunit;

namespace SolriVex.DMS.Tests
{
    [Collection("sql")]
    public class SearchProviderJobTests
    {
        private readonly SqlServerFixture _db;

        public SearchProviderJobTests(SqlServerFixture db)
        {
            _db = db;
        }

        private sealed class JobLogs : IJobDataService
        {
            public string Details;
            public List<JobSchedule> GetJobSchedules(string source, string userId = null) => new List<JobSchedule>();
            public int AddJobLog(JobLog log) => 1;
            public void UpdateJobLog(JobLog log) => Details = log.Details;
            public void DeleteExcessLogs(int jobId, string userId) { }
        }

        // The SAI Global order service on a free local port: one completed order whose reference is
        // not a matter of ours, which the job marks read without recording it.
        [Fact]
        public void SaiJobMarksAnOrderNotPlacedFromTheSystemReadAndCountsItFailed()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var requests = new List<string>();
            using (var provider = new HttpListener())
            {
                provider.Prefixes.Add(address);
                provider.Start();
                Task.Run(() =>
                {
                    while (provider.IsListening)
                    {
                        HttpListenerContext ctx;
                        try { ctx = provider.GetContext(); } catch { return; }
                        var body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                        lock (requests) requests.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " " + body);
                        var reply = Encoding.UTF8.GetBytes(ctx.Request.HttpMethod == "GET"
                            ? "[{\"orderId\": \"77\", \"syndicationUniqueRefNo\": \"external-order\", \"orderStatus\": \"Complete\"}]" : "");
                        ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                        ctx.Response.Close();
                    }
                });
                _db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, Par_Descript, par_details7) VALUES ('SPR', 'SAI', 'Dye & Durham', @x)",
                    ("@x", "<Properties><Property name=\"BaseAddressResponse\">" + address + "</Property><Property name=\"ResponseAddressUri\">orders</Property>"
                        + "<Property name=\"UserName\">firm</Property><Property name=\"Password\">token</Property></Properties>"));

                var logs = new JobLogs();
                var job = new SearchProviderJob();
                job.Configure(1, "<SearchProviderJob><SearchProvider>SAI</SearchProvider></SearchProviderJob>", "PROADM", logs);
                job.Run();

                Assert.Contains("GET /orders?clientInfo.clientCode=firm&clientInfo.clientToken=token&clientInfo.termsAndConditionsAccepted=True ", requests);
                Assert.Contains(requests, r => r.StartsWith("POST /orders/77/read ") && r.Contains("clientInfo.clientCode=firm"));
                Assert.Contains("Orders Completed: 0\nOrders Failed: 1", logs.Details);
            }
        }
    }
}
