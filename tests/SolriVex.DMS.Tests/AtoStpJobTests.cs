using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using SolriVex.DMS.Jobs;
using SolriVex.Jobs;
using SolriVex.PracticeManagement.ApplicationService.Payroll.ATOInterface;
using SolriVex.PracticeManagement.ApplicationService.Security;
using Xunit;

namespace SolriVex.DMS.Tests
{
    // One SQL Server stand-in for the job tests: SqlManager reads one connection for the whole run.
    [CollectionDefinition("sql")]
    public class SqlCollection : ICollectionFixture<SqlServerFixture>
    {
    }

    [Collection("sql")]
    public class AtoStpJobTests : IDisposable
    {
        private readonly SqlServerFixture _db;
        private readonly HttpListener _gateway = new HttpListener();
        private readonly List<string> _requests = new List<string>();

        private sealed class NoJobData : IJobDataService
        {
            public List<JobSchedule> GetJobSchedules(string source, string userId = null) => new List<JobSchedule>();
            public int AddJobLog(JobLog log) => 0;
            public void UpdateJobLog(JobLog log) { }
            public void DeleteExcessLogs(int jobId, string userId) { }
        }

        // The message gateway on a free local port: the ATO's answer to every status read is a
        // response without errors.
        public AtoStpJobTests(SqlServerFixture db)
        {
            _db = db;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var address = "http://127.0.0.1:" + port + "/";
            _gateway.Prefixes.Add(address);
            _gateway.Start();
            Task.Run(() =>
            {
                while (_gateway.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = _gateway.GetContext(); } catch { return; }
                    lock (_requests) _requests.Add(ctx.Request.Url.PathAndQuery);
                    var body = Encoding.UTF8.GetBytes("<Response><Event><Severity>Information</Severity></Event></Response>");
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });

            var crypt = new Cryptography();
            var xml = new System.IO.StringWriter();
            new XmlSerializer(typeof(MXCParameters)).Serialize(xml, new MXCParameters { PasswordEncrypted = crypt.EncryptWithFixedSymmetricKey("secret") });
            _db.Execute("DELETE FROM Parameters WHERE Par_Type = 'PPO' AND Par_Code = 'MXCAPI'; DELETE FROM pp_stp_reports");
            _db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, par_details_1, par_details_2, par_details_3, par_details_4, par_details7) VALUES ('PPO', 'MXCAPI', @a, @p, @d, @u, @x)",
                ("@a", address), ("@p", crypt.EncryptWithFixedSymmetricKey("project")), ("@d", crypt.EncryptWithFixedSymmetricKey("store")),
                ("@u", crypt.EncryptWithFixedSymmetricKey("user")), ("@x", xml.ToString()));
        }

        public void Dispose() => _gateway.Close();

        private string Status(int id)
        {
            using (var conn = new SqlConnection(_db.ConnectionString))
            using (var cmd = new SqlCommand("SELECT stp_status FROM pp_stp_reports WHERE stp_id = @id", conn))
            {
                cmd.Parameters.AddWithValue("@id", id);
                conn.Open();
                return (string)cmd.ExecuteScalar();
            }
        }

        private static void Run(BaseJob job)
        {
            job.Configure(1, "<Job/>", "PROADM", new NoJobData());
            job.Run();
        }

        private string Response(int id)
        {
            using (var conn = new SqlConnection(_db.ConnectionString))
            using (var cmd = new SqlCommand("SELECT stp_response FROM pp_stp_reports WHERE stp_id = @id", conn))
            {
                cmd.Parameters.AddWithValue("@id", id);
                conn.Open();
                return cmd.ExecuteScalar() as string;
            }
        }

        [Fact]
        public void ReportJobSendsWaitingReportsAndFlagsOnesLeftSendingPastTheDelay()
        {
            _db.Execute("INSERT INTO pp_stp_reports (stp_id, stp_status, stp_status_date) VALUES (1, 'Sending', '2020-01-01 00:00:00.000'), (2, 'Sending', strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')), (4, 'NotSent', NULL)");
            _db.Execute("INSERT INTO pp_stp_payevent (stp_id, AustralianBusinessNumberId, DetailsOrganisationalNameT, PostcodeT, CountryC, PayAsYouGoWithholdingTaxWithheldA, TotalGrossPaymentsWithholdingA, IntSignatureD, IntStatementAcceptedI) " +
                "VALUES (4, '12345678901', 'Firm', '2000', 'au', 300.50, 1000.25, '2020-07-14 00:00:00.000', '1')");
            _db.Execute("INSERT INTO pp_stp_payevent_emp (stp_id, TaxFileNumberId, EmploymentPayrollNumberId, FamilyNameT, Line1T, PayrollEventFinalI, GrossA, TaxWithheldA) VALUES (4, '123456782', 'E1', 'Smith', '1 High St', 'Y', 1000.25, 300.50)");
            _db.Execute("INSERT INTO pp_stp_auditno (stp_id, SignatoryId, UpdateEventIndicator) VALUES (4, 'PAYROLL', 0)");

            Run(new AtoStpReportJob());

            Assert.Equal("SendingDelayed", Status(1));
            Assert.Equal("Sending", Status(2));
            Assert.True(Status(4) == "WaitingForATOResponse", Response(4));
            Assert.Contains("/SendMessage_Auth?P=project", _requests);
        }

        [Fact]
        public void ResponseJobRecordsTheAtosAnswerFromTheGateway()
        {
            _db.Execute("INSERT INTO pp_stp_reports (stp_id, stp_status, stp_status_date, stp_conversation_id) VALUES (3, 'WaitingForATOResponse', '2020-01-01 00:00:00.000', 'conv-3')");

            Run(new AtoStpResponseJob());

            Assert.Equal("Success", Status(3));
            Assert.Contains("/DataStoreRead_Auth?P=project&D=store&conversationid=conv-3", _requests);
        }
    }
}
