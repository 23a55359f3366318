using System;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

namespace SolriVex.PracticeManagement.ApplicationService.Tests
{
    /// <summary>The parameters manager's purposes: the processing options, office parameters, distribution lists,
    /// sequence numbers and the parameter records themselves.</summary>
    [Collection("database")]
    public class ParametersTests
    {
        private readonly ParametersManager _manager = new ParametersManager();
        private readonly SqlServerFixture _db;

        public ParametersTests(SqlServerFixture db) => _db = db;

        private void Parameter(string type, string code, int num2 = 0)
        {
            var ds = _manager.GetNewParameterRecord();
            ds.Parameters[0].Par_Type = type;
            ds.Parameters[0].Par_Code = code;
            ds.Parameters[0].Par_Num2 = num2;
            _manager.UpdateParameters(ds);
        }

        [Fact]
        public void ProcessingOptionsAreReadBackAsSaved()
        {
            var company = _manager.GetCompanyOptions("I33", "I33A");
            Assert.Equal("", company.Company[0].w_name);
            company.Company[0].w_name = "First company";
            _manager.UpdateCompanyOptions("I33", company);
            var other = _manager.GetCompanyOptions("I33", "I33B");
            other.Company[0].w_name = "Second company";
            _manager.UpdateCompanyOptions("I33", other);
            Assert.Equal("First company", _manager.GetCompanyOptions("I33", "I33A").Company[0].w_name);

            var bank = _manager.GetBankAccountingOptions("I33", "I33");
            bank.Bank[0].w_cheque = 1200;
            bank.Bank[0].w_balance = 12.5m;
            _manager.UpdateBankAccountingOptions("I33", "N", "N", bank);
            Assert.Equal(12.5m, _manager.GetBankAccountingOptions("I33", "I33").Bank[0].w_balance);

            var accounting = _manager.GetAccountingProcessingOptions("I33");
            accounting.Tables[0].Rows[0]["w_flag_creditors"] = "Y";
            _manager.UpdateAccountingProcessingOptions("I33", accounting);
            Assert.Equal("Y", _manager.GetAccountingProcessingOptions("I33").Tables[0].Rows[0]["w_flag_creditors"]);

            var payroll = _manager.GetPayrollParameters("I33");
            payroll.Tables[0].Rows[0]["w_minu"] = "0.25";
            _manager.UpdatePayrollParameters(payroll, "I33");
            Assert.Equal("0.25", _manager.GetPayrollParameters("I33").Tables[0].Rows[0]["w_minu"]);

            var matters = _manager.GetMatterClientProcessingOptions("I33");
            matters.MatterClient[0].w_units = "6";
            _manager.UpdateMatterClientProcessingOptions("I33", matters);
            var misc = _manager.GetMISCProcessingOptions("I33");
            misc.Misc[0].w_max = "75";
            _manager.UpdateMISCProcessingOptions("I33", misc);
            var wp = _manager.GetWPProcessingOptions("I33");
            wp.WP[0].w_default_dms = "I33DMS";
            _manager.UpdateWPProcessingOptions("I33", wp);
            var marketing = _manager.GetMarketingOptions("I33");
            marketing.Marketing[0].w_market_wt = "I33WT";
            _manager.UpdateMarketingOptions(marketing, "I33");
            Assert.Equal("6", _manager.GetMatterClientProcessingOptions("I33").MatterClient[0].w_units);
            Assert.Equal("75", _manager.GetMISCProcessingOptions("I33").Misc[0].w_max);
            Assert.Equal("I33DMS", _manager.GetWPProcessingOptions("I33").WP[0].w_default_dms);
            Assert.Equal("I33WT", _manager.GetMarketingOptions("I33").Marketing[0].w_market_wt);
        }

        [Fact]
        public void ProcessingOptionsOfTwoRowsAreSavedWhole()
        {
            var accounting = _manager.GetAccountingProcessingOptions("I33");
            accounting.Tables[0].Rows.Add(accounting.Tables[0].Rows[0].ItemArray);
            accounting.Tables[0].Rows[1]["w_tt_method"] = "I33T";
            _manager.UpdateAccountingProcessingOptions("I33", accounting);
            Assert.Equal("I33T", _manager.GetAccountingProcessingOptions("I33").Tables[0].Rows[0]["w_tt_method"]);

            var payroll = _manager.GetPayrollParameters("I33");
            payroll.Tables[0].Rows.Add(payroll.Tables[0].Rows[0].ItemArray);
            payroll.Tables[0].Rows[1]["w_contact_name"] = "I33C";
            _manager.UpdatePayrollParameters(payroll, "I33");
            Assert.Equal("I33C", _manager.GetPayrollParameters("I33").Tables[0].Rows[0]["w_contact_name"]);
        }

        [Fact]
        public void OfficeParametersAreKeptPerOffice()
        {
            foreach (var office in new[] { "I33M", "I33S" })
            {
                var ds = _manager.GetOfficeParameters(office);
                ds.OfficeParameters[0].w_name = "Office " + office;
                _manager.UpdateOfficeOptions("I33", office, ds);
            }
            Assert.Equal("Office I33S", _manager.GetOfficeParameters("I33S").OfficeParameters[0].w_name);
            Assert.Equal("", _manager.GetOfficeParameters("I33X").OfficeParameters[0].w_name);
        }

        [Fact]
        public void DistributionListsAreSavedAndDeletedWithTheirActionDate()
        {
            var ds = new DistributionListDataSet();
            foreach (var user in new[] { "I33DA", "I33DB" })
            {
                ds.DistributionList.AddDistributionListRow(0, DateTime.Now, "T", "I33D", user);
            }
            _manager.UpdateDistributionList(ds, "I33");
            var list = _manager.GetDistributionList("I33D", 10);
            Assert.Equal(new[] { "I33DA", "I33DB" }, list.DistributionList.Select(d => d.dl_userid));

            list.DistributionList[0].dl_to_ind = "C";
            _manager.UpdateDistributionList(list, "I33");
            Assert.Throws<ServiceException>(() => _manager.UpdateDistributionList(list, "I33"));
            var current = _manager.GetDistributionList("I33D", 10);
            Assert.Equal("C", current.DistributionList[0].dl_to_ind);
            var delete = new DistributionListDataSet();
            delete.DistributionList.ImportRow(current.DistributionList[1]);
            _manager.DeleteDistributionList(delete, "I33");
            Assert.Equal(new[] { "I33DA" }, _manager.GetDistributionList("I33D", 10).DistributionList.Select(d => d.dl_userid));
        }

        [Fact]
        public void SequenceNumbersCountUp()
        {
            var first = _manager.GetNextSequenceNumber("I33");
            Assert.Equal(first + 1, _manager.GetNextSequenceNumber("I33"));
            var report = _manager.GetNextSequentialReportingNumber("I33");
            Assert.Equal(report + 1, _manager.GetNextSequentialReportingNumber("I33"));
        }

        [Fact]
        public void ParameterRecordsAreChangedOnlyFromTheirCurrentActionDate()
        {
            foreach (var code in new[] { "A", "B" })
            {
                var ds = _manager.GetNewParameterRecord();
                ds.Parameters[0].Par_Type = "I3";
                ds.Parameters[0].Par_Code = code;
                _manager.UpdateParameters(ds);
            }
            var record = _manager.GetParameterRecord(_manager.SearchByParTypeAndCode("I3", "B").Parameters[0].Par_ID);
            record.Parameters[0].Par_Descript = "Changed";
            _manager.UpdateParameters(record);
            Assert.Throws<ServiceException>(() => _manager.UpdateParameters(record));
            Assert.Equal(new[] { "A", "B" }, _manager.DumpParCodes("I3", "A", "C").Parameters.Select(p => p.Par_Code));
            Assert.Throws<ServiceException>(() => _manager.GetParameterRecord(-33));
        }

        [Fact]
        public void Parameters_are_found_by_their_request_type()
        {
            Parameter("G3R", "A", 1);
            Parameter("G3R", "B", 2);
            Parameter("G3R", "C", 1);
            Assert.Equal(new[] { "A", "C" }, _manager.SearchByParTypeAndRequestType("G3R", 1).Parameters.Select(p => p.Par_Code));
        }

        [Fact]
        public void Stp_phase_2_health_check_lists_payment_and_deduction_codes_with_their_review()
        {
            Parameter("PA", "G3A");
            Parameter("PA", "G3B");
            Parameter("PD", "G3D");
            _manager.UpdateSTPPhase2ReviewedParams("PA", "G3A", "Add", "G3U");
            _manager.UpdateSTPPhase2ReviewedParams("PD", "G3D", "Add", "G3U");
            _manager.UpdateSTPPhase2ReviewedParams("PD", "G3D", "Delete", "G3U");
            string Listed(System.Data.DataSet ds) => string.Join(",", ds.Tables[0].Rows.Cast<System.Data.DataRow>()
                .Where(r => ((string)r["Par_Code"]).StartsWith("G3")).Select(r => $"{r["Par_Code"]} {r["stp2_reviewed"]}"));
            Assert.Equal("G3A Y,G3B N", Listed(_manager.GetListForSTP2HeathCheckPayments()));
            Assert.Equal("G3D N", Listed(_manager.GetListForSTP2HeathCheckDeductions()));
            Assert.Throws<ServiceException>(() => _manager.UpdateSTPPhase2ReviewedParams("PA", "G3NONE", "Add", "G3U"));
        }

        [Fact]
        public void Docx_retry_items_are_counted_by_server_and_orphans_cleared()
        {
            _db.Execute("INSERT INTO Folios_Storage (fs_id, fs_server, fs_storage) VALUES (43001, 'G3S', 'docx'), (43002, 'G3S', 'docx'), (43003, 'G3T', 'docx')");
            foreach (var id in new[] { "43001", "43002", "43003", "43009" }) Parameter("DX", id);
            Assert.Equal(2, _manager.CountDocxRetryItems(43000, 43999, "G3S"));
            Assert.Equal(1, _manager.CountDocxRetryItems(43002, 43999, "G3S"));
            _manager.ClearOrphanDocxIntegrityItems();
            Assert.Empty(_manager.SearchByParTypeAndCode("DX", "43009").Parameters);
            Assert.Single(_manager.SearchByParTypeAndCode("DX", "43001").Parameters);
        }
    }
}
