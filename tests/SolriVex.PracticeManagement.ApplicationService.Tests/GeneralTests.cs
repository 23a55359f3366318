using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.General;
using SolriVex.PracticeManagement.ApplicationService.Query;
using SolriVex.PracticeManagement.ApplicationService.Resources;
using Xunit;

namespace SolriVex.PracticeManagement.ApplicationService.Tests
{
    /// <summary>The general manager's purposes and the reports manager's data.</summary>
    [Collection("database")]
    public class GeneralTests
    {
        private readonly SqlServerFixture _db;
        private readonly GeneralManager _manager = new GeneralManager();

        public GeneralTests(SqlServerFixture db)
        {
            _db = db;
            _db.Execute("INSERT OR IGNORE INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Num1) VALUES ('IR', 'I33', 'I33 rate', 10), ('IR', 'I33Z', 'No interest', 0)");
        }

        [Fact]
        public void InterestAndAmortisationAreCalculated()
        {
            var interest = _manager.CalculateInterest("I33", new DateTime(2033, 1, 1), new DateTime(2033, 7, 20), 3650m).Tables[0].Rows[0];
            Assert.Equal(200, Convert.ToInt32(interest["days"]));
            Assert.Equal(200m, Convert.ToDecimal(interest["interest"]));
            Assert.Throws<ServiceException>(() => _manager.CalculateInterest("I33NONE", DateTime.Today, DateTime.Today, 1m));

            var schedule = _manager.GetAmortisationKnownDuration(12000m, 12m, 1, "M", new DateTime(2033, 1, 1)).Tables[0].Rows.Cast<DataRow>().ToList();
            Assert.Equal(12, schedule.Count);
            Assert.Equal(1066.19m, Convert.ToDecimal(schedule[0]["repayment"]));
            Assert.Equal(120m, Convert.ToDecimal(schedule[0]["interest"]));
            Assert.Equal(0m, Convert.ToDecimal(schedule[11]["balance"]));
            var repayments = _manager.GetAmortisationKnownRepayment(1000m, 0m, "W", 300m, new DateTime(2033, 1, 3)).Tables[0].Rows;
            Assert.Equal(100m, Convert.ToDecimal(repayments[3]["repayment"]));
            Assert.Equal(new DateTime(2033, 1, 31), Convert.ToDateTime(repayments[3]["repayment_date"]));
            Assert.Throws<ServiceException>(() => _manager.GetAmortisationKnownRepayment(12000m, 12m, "M", 100m, DateTime.Today));

            var summary = _manager.GetRepaymentSummary(1000m, "I33Z", "M", 300m, new DateTime(2033, 1, 1));
            Assert.Equal(4, summary.NumberOfRepayments);
            Assert.Equal(new DateTime(2033, 5, 1), summary.EndDate);
            Assert.Equal(0m, summary.InterestPaid);
        }

        [Fact]
        public void LabelsAndHelpComeFromTheFieldProperties()
        {
            foreach (var field in new[] { new[] { "i33_desc", "Description", "What it is about" }, new[] { "i33_ppl", "Lawyer", "" } })
            {
                var ds = _manager.GetNewPropertyRecord();
                ds.ZLM_Properties[0].lm_name = field[0];
                ds.ZLM_Properties[0].lm_label = field[1];
                ds.ZLM_Properties[0].lm_description = field[2];
                _manager.UpdateProperties(ds);
            }
            Assert.Equal("Lawyer", _manager.GetLabels()["i33_ppl"]);
            Assert.Equal("What it is about", _manager.GetHelpString("i33_desc"));
            var help = _manager.GetHelpStrings(new List<string> { "i33_ppl", "i33_none" });
            Assert.Equal("Lawyer", help["i33_ppl"]);
            Assert.Equal("No help available.", help["i33_none"]);

            _db.Execute("INSERT OR IGNORE INTO ZLM_Properties (lm_id, lm_type, lm_name, lm_description, lm_label, lm_generate, lm_audit, "
                + "lm_func_group, lm_allow_delete, lm_date_only, lm_merge, lm_par_type) VALUES (33001, 1, 'i33_audit', '', 'Audited', 'Y', 'N', '', 'N', 'N', 'N', '')");
            var id = 33001;
            var record = _manager.GetPropertiesRecord(id);
            record.ZLM_Properties[0].lm_audit = "Y";
            _manager.UpdateProperties(record);
            Assert.Equal("Y", _manager.GetPropertiesRecord(id).ZLM_Properties[0].lm_audit);
            Assert.Throws<ServiceException>(() => _manager.GetPropertiesRecord(-33));

            _db.Execute("INSERT OR IGNORE INTO ContextHelp (hlp_form, hlp_topic) VALUES ('I33Form', 'i33.htm'), ('I33Other', 'other.htm')");
            Assert.Equal("i33.htm", _manager.GetContextHelpMappings()["I33Form"]);
        }

        [Fact]
        public void AuditTrailListsTheChangesOfARecord()
        {
            _db.Execute("INSERT INTO AuditTrail (at_table, at_id, at_date, at_user, at_action, at_field, at_old_value, at_new_value) VALUES "
                + "('I33T', 33001, '2033-01-01 10:00:00.000', 'I33', 'Modify', 'x', 'a', 'b'), ('I33T', 33001, '2033-01-02 10:00:00.000', 'I33', 'Modify', 'x', 'b', 'c'), "
                + "('I33T', 33002, '2033-01-02 10:00:00.000', 'I33', 'Add', '', '', '')");
            var trail = _manager.GetAuditTrail("I33T", 33001, "I33").AuditTrail.Rows;
            Assert.Equal(new object[] { "c", "b" }, trail.Cast<DataRow>().Select(r => r["at_new_value"]));
        }

        [Fact]
        public void UsersChangeTheirPassword()
        {
            var resources = new ResourcesManager();
            var ds = resources.GetNewResourcesRecord();
            ds.Resources[0].re_res_no = "I33GP";
            ds.Resources[0].re_password = "old";
            ds.Resources[0].re_email_address = "i33@example.com";
            resources.UpdateResources(ds);
            _manager.ChangePassword("I33GP", "new");
            Assert.Equal("new", resources.GetResourceByResourceNo("I33GP").Resources[0].re_password);
            Assert.Equal("old", resources.GetResourcesPriorPasswords("I33GP").PriorPasswords.Rows[0]["re_password"]);
            Assert.Equal("i33@example.com", _manager.GetResourceEmailAddress("I33GP"));
            Assert.Throws<ServiceException>(() => _manager.ChangePassword("I33NONE", "x"));
        }

        [Fact]
        public void ReportsSumTheCostsOfTheFirm()
        {
            _db.Execute("INSERT OR IGNORE INTO Resources (re_res_no, re_descript, re_office) VALUES ('I33RP', 'Partner', 'I33O'), ('I33RL', 'Lawyer', 'I33O')");
            _db.Execute("INSERT OR IGNORE INTO Matter (cma_matter, cma_desc, cma_office, cma_partner) VALUES (33101, 'Sale', 'I33O', 'I33RP'), (33102, 'Dispute', 'I33O', 'I33RL')");
            _db.Execute("INSERT INTO Cost_History (mc_matter, mc_ppl, mc_date, mc_ybd, mc_pno, mc_units, mc_work_value, mc_amount, mc_binv, mc_work_unit) VALUES "
                + "(33101, 'I33RL', '2033-07-10 00:00:00.000', '2033-07-01 00:00:00.000', 1, 10, 300, 300, 'I33INV1', 'I33O'), "
                + "(33101, 'I33RP', '2033-08-10 00:00:00.000', '2033-07-01 00:00:00.000', 2, 5, 200, 200, NULL, 'I33O'), "
                + "(33102, 'I33RL', '2033-07-20 00:00:00.000', '2033-07-01 00:00:00.000', 1, 2, 50, 50, 'I33INV2', 'I33O')");
            var reports = new ReportsManager();
            var firm = reports.GetFirmAnalysisData("A", new DateTime(2033, 7, 1), 1, new DateTime(2033, 7, 1), 2).FirmAnalysis.Rows.Cast<DataRow>()
                .Where(r => r["analysis_code"].ToString().StartsWith("I33")).ToList();
            Assert.Equal(new object[] { "I33RL", "I33RP" }, firm.Select(r => r["analysis_code"]));
            Assert.Equal(350m, Convert.ToDecimal(firm[0]["billed"]));
            var billings = reports.GetPartnerBillingsData(new DateTime(2033, 7, 1), 1, new DateTime(2033, 7, 1), 2).PartnerBillings.Rows.Cast<DataRow>()
                .Where(r => r["partner"].ToString().StartsWith("I33")).ToList();
            Assert.Equal(new[] { 50m, 300m }, billings.Select(r => Convert.ToDecimal(r["billed"])));
            var productivity = reports.GetReportResourceProductivity(new DateTime(2033, 7, 1), new DateTime(2033, 8, 31), "I33O", "I33O").Tables[0].Rows;
            Assert.Equal(new object[] { "I33RL 2033-07", "I33RP 2033-08" }, productivity.Cast<DataRow>().Select(r => r["re_res_no"] + " " + r["month"]));
            Assert.Equal(2, reports.GetReportMatterValues(new DateTime(2033, 7, 1), "I33O", "I33O").Tables[0].Rows.Count);
        }
    

        // Documents, merge fields, attributes and locations (g2): codes G2, numbers 42000-42999.
        private static IEnumerable<string> Rows(DataTable table, params string[] columns) =>
            table.Rows.Cast<DataRow>().Select(r => string.Join(" ", columns.Select(c => r[c]))).Where(r => r.StartsWith("G2"));

        [Fact]
        public void DocumentsAreMovedGloballyToAnotherServerAndFolder()
        {
            _db.Execute("INSERT OR IGNORE INTO Parameters (Par_Type, Par_Code, Par_Descript) VALUES ('DS', 'G2DS2', 'New server')");
            _db.Execute("INSERT INTO Folios_Storage (fs_folio_no, fs_server, fs_locator) VALUES (42401, 'G2DS1', 'G2/old/a.doc'), (42401, 'G2DS1', 'G2/old/sub/b.pdf'), (42402, 'G2DS1', 'G2/other/c.doc')");
            _db.Execute("INSERT INTO Matter_Folios (Folio_No, mfo_archive_directory) VALUES (42401, 'G2arch/old/x'), (42402, 'G2arch/keep')");

            Assert.Equal("2 document(s) moved from G2DS1 to G2DS2.", _manager.GloballyMoveDocuments("G2/old/", "G2/new/", "G2arch/old/", "G2arch/new/", "G2DS1", "G2DS2", "G2"));
            var moved = new QueryManager().RunQuery("SELECT fs_locator, fs_server FROM Folios_Storage WHERE fs_folio_no IN (42401, 42402) ORDER BY fs_id").Tables[0];
            Assert.Equal(new[] { "G2/new/a.doc G2DS2", "G2/new/sub/b.pdf G2DS2", "G2/other/c.doc G2DS1" }, Rows(moved, "fs_locator", "fs_server"));
            var archives = new QueryManager().RunQuery("SELECT mfo_archive_directory FROM Matter_Folios WHERE Folio_No IN (42401, 42402) ORDER BY Folio_No").Tables[0];
            Assert.Equal(new[] { "G2arch/new/x", "G2arch/keep" }, Rows(archives, "mfo_archive_directory"));
            Assert.Throws<ServiceException>(() => _manager.GloballyMoveDocuments("G2/other/", "G2/x/", "", "", "G2DS1", "G2NONE", "G2"));
        }

        [Fact]
        public void ReverseMergeFieldsAttributesAndLocationsAreListed()
        {
            _db.Execute("INSERT INTO ZLM_Properties (lm_name, lm_merge) VALUES ('G2F1', 'Y'), ('G2F2', 'N'), ('G2F3', 'Y')");
            Assert.Equal(new[] { "G2F1", "G2F3" }, Rows(_manager.GetReverseMergeFields(), "lm_name"));

            _db.Execute("INSERT OR IGNORE INTO Client (cm_client_no) VALUES ('G2GA'), ('G2GB')");
            _db.Execute("INSERT OR IGNORE INTO Parameters (Par_Type, Par_Code, Par_Descript) VALUES ('MK', 'G2GNEWS', 'Newsletter')");
            _db.Execute("INSERT INTO EntityAttributes (cl_client_no, cl_type, cl_attr) VALUES ('G2GA', 'MK', 'G2GNEWS'), ('G2GB', 'MK', 'G2GNEWS'), ('G2GB', 'MK', 'G2GXMAS')");
            Assert.Equal(new[] { "G2GNEWS Newsletter 2", "G2GXMAS  1" },
                Rows(_manager.GetAttributes().Attributes, "cl_attr", "par_descript", "entities").Where(r => r.StartsWith("G2G")));

            _db.Execute("INSERT OR IGNORE INTO Resources (re_res_no, re_location) VALUES ('G2U1', 'G2L1'), ('G2U2', 'G2L1'), ('G2U3', 'G2L2')");
            Assert.Equal(new[] { "G2L1 2 Y", "G2L2 1 N" }, Rows(_manager.ChangeLocations("G2U1").ChangeLocations, "location", "resources", "current"));
            Assert.Equal(new[] { "G2L1 2 N", "G2L2 1 N" }, Rows(_manager.ChangeLocations("G2NONE").ChangeLocations, "location", "resources", "current"));
        }
    }
}
