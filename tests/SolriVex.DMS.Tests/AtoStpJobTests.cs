using System;
using System.Data.SqlClient;
using System.IO;
using System.Xml.Serialization;
using SolriVex.DMS.Jobs;
using SolriVex.Jobs;
using SolriVex.PracticeManagement.ApplicationService.JobScheduler;
using SolriVex.PracticeManagement.ApplicationService.Payroll.ATOInterface;
using SolriVex.PracticeManagement.ApplicationService.Security;
using Xunit;

namespace SolriVex.DMS.Tests
{
    /// <summary>
    /// The single touch payroll jobs as the scheduler runs them from their Jobs rows (their logs kept by
    /// JobSchedulerManager), against the ATO gateway stand-in (stubs/AtoGateway) that the PPO/MXCAPI row names.
    /// </summary>
    [Collection("dms")]
    public class AtoStpJobTests : IDisposable
    {
        private readonly SqlServerFixture _db;
        private readonly AtoGateway.StandInServer _gateway = new AtoGateway.StandInServer(0, "I21USER", "I21PASS");

        public AtoStpJobTests(DmsServiceFixture dms)
        {
            _db = dms.Db;
            var crypt = new Cryptography();
            var xml = new StringWriter();
            new XmlSerializer(typeof(MXCParameters)).Serialize(xml, new MXCParameters { PasswordEncrypted = crypt.EncryptWithFixedSymmetricKey("I21PASS") });
            _db.Execute("DELETE FROM Parameters WHERE Par_Type = 'PPO' AND Par_Code = 'MXCAPI'; DELETE FROM pp_stp_reports");
            _db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, par_details_1, par_details_2, par_details_3, par_details_4, par_details7) VALUES ('PPO', 'MXCAPI', @a, @p, @d, @u, @x)",
                ("@a", _gateway.Url), ("@p", crypt.EncryptWithFixedSymmetricKey("I21PROJECT")), ("@d", crypt.EncryptWithFixedSymmetricKey("I21STORE")),
                ("@u", crypt.EncryptWithFixedSymmetricKey("I21USER")), ("@x", xml.ToString()));
        }

        public void Dispose() => _gateway.Dispose();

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

        /// <summary>Runs the job of a new Jobs row as the scheduler does: its class by name, its details, its logs.</summary>
        private void Run(int jobId, Type job)
        {
            _db.Execute("INSERT INTO Jobs (j_id, j_class_name, j_start, j_details) VALUES (@id, @c, '2026-01-01', '<Job/>')", ("@id", jobId), ("@c", job.AssemblyQualifiedName));
            var manager = new JobSchedulerManager();
            var row = manager.GetJob(jobId)[0];
            var instance = (IJob)Activator.CreateInstance(Type.GetType(row.j_class_name));
            instance.Configure(row.j_id, row.j_details, "PROADM", manager);
            instance.Run();
            Assert.Equal(JobStatus.Complete, manager.GetJobLogs(jobId)[0].jl_status);
        }

        [Fact]
        public void TheReportJobSendsWaitingReportsAndTheResponseJobRecordsTheAtosAnswer()
        {
            _db.Execute("INSERT INTO pp_stp_reports (stp_id, stp_status, stp_status_date) VALUES (1, 'Sending', '2020-01-01 00:00:00.000'), (2, 'Sending', strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')), (4, 'NotSent', NULL)");
            _db.Execute("INSERT INTO pp_stp_payevent (stp_id, AustralianBusinessNumberId, DetailsOrganisationalNameT, PostcodeT, CountryC, PayAsYouGoWithholdingTaxWithheldA, TotalGrossPaymentsWithholdingA, IntSignatureD, IntStatementAcceptedI) " +
                "VALUES (4, '51824753556', 'Firm', '2000', 'au', 300.50, 1000.25, '2020-07-14 00:00:00.000', '1')");
            _db.Execute("INSERT INTO pp_stp_payevent_emp (stp_id, TaxFileNumberId, EmploymentPayrollNumberId, FamilyNameT, Line1T, PayrollEventFinalI, GrossA, TaxWithheldA) VALUES (4, '123456782', 'E1', 'Smith', '1 High St', 'Y', 1000.25, 300.50)");
            _db.Execute("INSERT INTO pp_stp_auditno (stp_id, SignatoryId, UpdateEventIndicator) VALUES (4, 'PAYROLL', 0)");

            Run(21140, typeof(AtoStpReportJob));
            Assert.Equal(new[] { "SendingDelayed", "Sending", "WaitingForATOResponse" }, new[] { Status(1), Status(2), Status(4) });
            Assert.Single(_gateway.Submissions);

            Run(21141, typeof(AtoStpResponseJob));
            Assert.Equal("Success", Status(4));
        }
    }
}
