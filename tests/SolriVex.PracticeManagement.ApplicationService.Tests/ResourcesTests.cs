using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using OtpNet;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.General;
using SolriVex.PracticeManagement.ApplicationService.Resources;
using SolriVex.PracticeManagement.ApplicationService.ResList;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using Xunit;

namespace SolriVex.PracticeManagement.ApplicationService.Tests
{
    /// <summary>The resources manager's purposes (records, security, favourites, targets, unavailability, prior
    /// passwords, saved search logins, two-factor secrets) and the resource contact lists, on resources I33...; an
    /// author's reports, transfers, rates, work days and mail sync options on resources and matters G1... and 41xxx.</summary>
    [Collection("database")]
    public class ResourcesTests
    {
        private readonly SqlServerFixture _db;
        private readonly ResourcesManager _manager = new ResourcesManager();

        public ResourcesTests(SqlServerFixture db) { _db = db; }

        /// <summary>Adds a resource through the manager (as GetNewResourcesRecord and UpdateResources save it).</summary>
        private ResourcesDataSet.ResourcesRow Add(string resNo, string office = "MEL")
        {
            if (_manager.GetResourceByResourceNo(resNo).Resources.Count == 0)
            {
                var ds = _manager.GetNewResourcesRecord();
                ds.Resources[0].re_res_no = resNo;
                ds.Resources[0].re_descript = "Resource " + resNo;
                ds.Resources[0].re_sdescript = resNo;
                ds.Resources[0].re_office = office;
                _manager.UpdateResources(ds);
            }
            return _manager.GetResourceByResourceNo(resNo).Resources[0];
        }

        [Fact]
        public void RecordsAreSavedSearchedAndDeletedWithTheirActionDate()
        {
            Add("I33RA", "I33W");
            Add("I33RB", "I33W");
            var c = Add("I33RC", "I33X");
            Assert.Equal(new[] { "I33RA", "I33RB" }, _manager.SearchByWorkUnit("I33W", 10).Resources.Select(r => r.re_res_no));
            Assert.Equal(new[] { "I33RA", "I33RC" }, _manager.SearchByResourceNos("I33RA,I33RC", 10).Resources.Select(r => r.re_res_no));

            var record = _manager.GetResourcesRecord(c.re_id);
            record.Resources[0].re_position = "Partner";
            _manager.UpdateResources(record);
            Assert.Equal("Partner", _manager.GetResourcesRecord(c.re_id).Resources[0].re_position);
            var stale = Assert.Throws<ServiceException>(() => _manager.UpdateResources(record));
            Assert.Contains("changed or deleted by another user", stale.InnerException.Message);

            var saved = _manager.GetResourcesRecord(c.re_id).Resources[0];
            _manager.DeleteResource(GeneralManager.GetDeleteDataSet(c.re_id, saved.re_act_date, "I33RA"));
            Assert.Equal("Resources record not found", Assert.Throws<ServiceException>(() => _manager.GetResourcesRecord(c.re_id)).Message);
            var duplicate = _manager.GetNewResourcesRecord();
            duplicate.Resources[0].re_res_no = "I33RA";
            Assert.Throws<ServiceException>(() => _manager.UpdateResources(duplicate));
        }

        [Fact]
        public void ResourceSecurityAddsTheChosenSecurityRecords()
        {
            Add("I33SA");
            _manager.AddResourceSecurity("I33SA", true, "hash", "", false, true, "I33SA");
            var rows = new SecurityManager().SearchByUser("I33SA").Security;
            Assert.Equal(new[] { "N:", "Z:hide_entity_search_new_clients" }, rows.Select(r => r.sec_type + ":" + r.sec_program));
            Assert.Equal("hash", _manager.GetResourceByResourceNo("I33SA").Resources[0].re_password);
            Assert.Equal("Unable to find resource record",
                Assert.Throws<ServiceException>(() => _manager.AddResourceSecurity("I33NONE", true, "x", "", false, false, "I33SA")).Message);
        }

        [Fact]
        public void FavouritesAreKeptInTheirOrder()
        {
            var ds = new FavouritesDataSet();
            foreach (var n in new[] { 1, 2, 3 })
            {
                var row = ds.VFavourites.NewVFavouritesRow();
                row.fav_id = 0;
                row.fav_res_no = row.fav_act_user = "I33FA";
                row.fav_type = "W";
                row.fav_file_ind = "";
                row.fav_auto_open = "N";
                row.fav_website = "http://i33/" + n;
                row.fav_desc = "site " + n;
                row.fav_order = n;
                row.fav_act_date = DateTime.Now;
                ds.VFavourites.AddVFavouritesRow(row);
            }
            _manager.UpdateFavourites(ds);
            var ids = _manager.GetFavourites("I33FA").Select(f => f.fav_id).ToList();
            _manager.SetFavouritesSortOrder("I33FA", Enumerable.Reverse(ids).ToList(), "I33FA");
            var favourites = _manager.GetFavourites("I33FA");
            Assert.Equal(new[] { "site 3", "site 2", "site 1" }, favourites.Select(f => f.fav_desc));

            var last = favourites.Last();
            Assert.Throws<ServiceException>(() => _manager.DeleteFavourites(GeneralManager.GetDeleteDataSet(last.fav_id, last.fav_act_date.AddDays(-1), "I33FA")));
            _manager.DeleteFavourites(GeneralManager.GetDeleteDataSet(last.fav_id, last.fav_act_date, "I33FA"));
            Assert.Equal(new[] { "site 3", "site 2" }, _manager.GetFavourites("I33FA").Select(f => f.fav_desc));
        }

        [Fact]
        public void TargetsAndBudgetDaysAreKeptPerYear()
        {
            foreach (var year in new[] { 2033, 2034 })
            {
                var target = _manager.GetNewResTargetRecord();
                target.Resource_Targets[0].rt_res_no = "I33TA";
                target.Resource_Targets[0].rt_ybd = new DateTime(year, 7, 1);
                target.Resource_Targets[0].rt_target_1 = year;
                _manager.UpdateResTarget(target);
            }
            Assert.Equal(new[] { 2034m, 2033m }, _manager.SearchTargetsByResource("I33TA").Resource_Targets.Select(t => t.rt_target_1));
            var one = _manager.SearchTargetsByResYbd("I33TA", new DateTime(2034, 7, 1));
            one.Resource_Targets[0].rt_target_2 = 5;
            _manager.UpdateResTarget(one);
            Assert.Throws<ServiceException>(() => _manager.UpdateResTarget(one));

            // The resource's budget days are the firm's days of a period less its unavailable days in it.
            var days = _manager.SearchResDaysByYbd(new DateTime(2034, 7, 1));
            days.Resource_Days[0].rd_ybd = new DateTime(2034, 7, 1);
            days.Resource_Days[0].rd_days_1 = 20;
            _manager.UpdateResourceDays(days);
            AddUnavailability("I33TA", 1, 3m);
            Assert.Equal(17, _manager.SearchResDaysByYbdAuthor(new DateTime(2034, 7, 1), "I33TA").Resource_Days[0].rd_days_1);
        }

        private void AddUnavailability(string resNo, int period, decimal days)
        {
            var ds = new ResUnavailabilityDataSet();
            ds.Resource_Unavailability.AddResource_UnavailabilityRow(0, DateTime.Now, "I33", new DateTime(2034, 6 + period, 2),
                new DateTime(2034, 6 + period, 4), days, period, "", resNo, "L", new DateTime(2034, 7, 1));
            _manager.UpdateResUnavailability(ds);
        }

        [Fact]
        public void UnavailabilityIsAddedReadAndDeleted()
        {
            AddUnavailability("I33UA", 1, 2m);
            AddUnavailability("I33UA", 2, 1.5m);
            var all = _manager.SearchUnavilabiltyByResource("I33UA").Resource_Unavailability;
            Assert.Equal(new[] { 2, 1 }, all.Select(u => u.ru_pno));
            var record = _manager.GetResUnavailabilityRecord(all[0].ru_ID).Resource_Unavailability[0];
            Assert.Equal(1.5m, record.ru_days);
            _manager.DeleteResUnavailability(GeneralManager.GetDeleteDataSet(record.ru_ID, record.ru_act_date, "I33"));
            Assert.Throws<ServiceException>(() => _manager.GetResUnavailabilityRecord(record.ru_ID));
        }

        [Fact]
        public void ReplacedPasswordsAreKeptAsPriorPasswords()
        {
            Add("I33PA");
            foreach (var hash in new[] { "hash1", "hash2", "hash3" })
            {
                _manager.UpdatePassword("I33PA", hash, "I33PA");
            }
            var prior = _manager.GetResourcesPriorPasswords("I33PA").PriorPasswords;
            Assert.Equal(new[] { "hash2", "hash1" }, prior.Select(r => (string)r["re_password"]));
        }

        [Fact]
        public void SavedSearchLoginsAreStoredOnTheResource()
        {
            Add("I33LA");
            using (var conn = SqlManager.CreateConnection(true))
            using (var tran = conn.BeginTransaction())
            {
                _manager.UpdateSearchLoginsToResources(new List<SearchLogin>
                {
                    new SearchLogin { Provider = "SAI", User = "i33user", Password = "secret" },
                    new SearchLogin { Provider = "CITEC", User = "", Password = "" },
                }, "I33LA", tran);
                tran.Commit();
            }
            Assert.Equal("i33user", _manager.GetSavedSearchLoginForCurrentUser("SAI", "I33LA").User);
            Assert.Null(_manager.GetSavedSearchLoginForCurrentUser("CITEC", "I33LA"));
        }

        [Fact]
        public void TwoFactorSecretsAreCreatedVerifiedAndCleared()
        {
            _db.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Flag, par_details_1, par_details7) VALUES ('00', 'ORG', 'Test firm', 'N', '', '')");
            _db.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Flag, par_details_1, par_details7) VALUES ('00', '2FA', '', 'Y', '', '')");
            var id = Add("I33TF").re_id;
            var twoFactor = new TwoFactorManager();
            twoFactor.Create(id, "I33TF", out var secret, out var qrCode);
            Assert.NotEmpty(qrCode);
            Assert.True(twoFactor.Verify(id, new Totp(Base32Encoding.ToBytes(secret)).ComputeTotp()));
            twoFactor.Delete(id, "I33TF");
            Assert.False(twoFactor.Is2faEnabledForResource("I33TF"));

            twoFactor.Create(id, "I33TF", out secret, out qrCode);
            _manager.Clear2FASecrets();
            Assert.False(twoFactor.Is2faEnabledForResource("I33TF"));
            Assert.Throws<ServiceException>(() => twoFactor.Create(33999, "I33TF", out secret, out qrCode));
        }

        private static readonly DateTime G1Ybd = new DateTime(2041, 7, 1);

        /// <summary>Author G1A's matters 41001-41002: time and a disbursement, bill G1B1 of period 1 and bills owing.</summary>
        private static bool _g1Costs;

        private void AddG1Costs()
        {
            if (_g1Costs) return;
            _g1Costs = true;
            _db.Execute("INSERT OR IGNORE INTO Matter (cma_matter, cma_desc, cma_client, cma_ppl) VALUES (41001, 'G1 one', 'G1C', 'G1A'), (41002, 'G1 two', 'G1C', 'G1A')");
            _db.Execute("INSERT INTO Cost_History (mc_ppl, mc_matter, mc_tr_type, mc_date, mc_units, mc_amount, mc_bill_flag, mc_binv, mc_ybd, mc_pno, mc_work_unit) VALUES "
                + "('G1A', 41001, 'T', '2041-07-02 00:00:00.000', 2, 200, 'B', 'G1B1', '2041-07-01 00:00:00.000', 1, 'G1W'), "
                + "('G1A', 41001, 'T', '2041-07-05 00:00:00.000', 1, 100, '', '', '2041-07-01 00:00:00.000', 1, 'G1W'), "
                + "('G1A', 41001, 'D', '2041-07-10 00:00:00.000', 0, 50, 'B', 'G1B1', '2041-07-01 00:00:00.000', 1, 'G1W'), "
                + "('G1A', 41002, 'T', '2041-08-03 00:00:00.000', 3, 300, '', '', '2041-07-01 00:00:00.000', 2, 'G1X')");
            _db.Execute("INSERT INTO Bill_History (mb_matter, mb_ref_no, mb_tr_type, mb_amount, mb_date, mb_ybd, mb_pno) VALUES (41001, 'G1B1', 'B', 250, '2041-07-31 00:00:00.000', '2041-07-01 00:00:00.000', 1)");
            _db.Execute("INSERT INTO OpenItem (moi_matter, moi_ref_no, moi_date, moi_balance) VALUES (41001, 'G1B1', '2041-07-31 00:00:00.000', 250), (41002, 'G1B2', '2041-06-01 00:00:00.000', 80)");
        }

        [Fact]
        public void AnAuthorsTimeCostsAndPerformanceAreReported()
        {
            AddG1Costs();
            var costs = _manager.GetResourceCosts("", "G1A", G1Ybd, new DateTime(2041, 8, 31), "T", "", "", 0).CostHistory;
            Assert.Equal(new[] { 200m, 100m, 300m }, costs.Select(r => (decimal)r["mc_amount"]));
            Assert.Single(_manager.GetResourceCosts("U", "G1A", G1Ybd, new DateTime(2041, 8, 31), "T,D", "", "", 1).CostHistory);
            Assert.Empty(_manager.GetResourceCosts("", "G1NONE", G1Ybd, new DateTime(2041, 8, 31), "", "", "", 0).CostHistory);

            var summary = _manager.GetResourceSummary("G1A", new DateTime(2041, 7, 31)).Summary.Single();
            Assert.Equal("41001:3:100", $"{summary["mc_matter"]}:{summary["units"]}:{summary["unbilled_amount"]}");
            Assert.Equal(2, _manager.GetAuthorTime("G1A", G1Ybd, 1).Tables[0].Rows.Count);
            var performance = _manager.SearchPerformanceByAuthor("G1A").VRes_Performance;
            Assert.Equal(new[] { "1:300:250", "2:300:0" }, performance.Select(r => $"{r["rep_pno"]}:{r["rep_value"]}:{r["rep_billed"]}"));
        }

        [Fact]
        public void AnAuthorsBillsAndAgedBalancesAreReported()
        {
            AddG1Costs();
            var bill = _manager.GetBillAnalysis("G1A", G1Ybd, 1, 2).Tables[0].AsEnumerable().Single();
            Assert.Equal("G1B1:250.00:200:50", $"{bill["mb_ref_no"]}:{bill["mb_amount"]}:{bill["fees"]}:{bill["disbursements"]}");
            var history = _manager.SearchBillHistoryByResource("G1A", G1Ybd, 1).VRes_Bill_History.Single();
            Assert.Equal("G1B1:200:50", $"{history["rbh_ref_no"]}:{history["rbh_fees"]}:{history["rbh_disbursements"]}");
            Assert.Empty(_manager.SearchBillHistoryByResource("G1A", G1Ybd, 2).VRes_Bill_History);

            var aged = _manager.GetAuthorAgedBalances("G1A", G1Ybd, 2).Tables[0].AsEnumerable();
            Assert.Equal(new[] { "41001:250:0", "41002:0:80" }, aged.Select(r => $"{r["cma_matter"]}:{r["days_30"]}:{r["days_90"]}"));
            var wip = _manager.GetAuthorAgedWIP("G1A").Tables[0].AsEnumerable();
            Assert.Equal(new[] { "41001:100", "41002:300" }, wip.Select(r => $"{r["mc_matter"]}:{r["total"]}"));
        }

        [Fact]
        public void WorkIsTransferredAndResourcesCombined()
        {
            Add("G1T1");
            Add("G1T2");
            _db.Execute("INSERT INTO Matter (cma_matter, cma_ppl) VALUES (41010, 'G1T1')");
            _db.Execute("INSERT INTO To_Do_List (tdl_officer, tdl_details) VALUES ('G1T1', 'G1 bring-up')");
            _db.Execute("INSERT INTO Diary (di_officer, di_matter) VALUES ('G1T1', 41010)");
            _manager.TransferUser("G1T1", "G1T2", "G1T1", true, false, false, true);
            string Owners() => string.Join(",", TestRows.Query(_db, "SELECT (SELECT cma_ppl FROM Matter WHERE cma_matter = 41010), "
                + "(SELECT tdl_officer FROM To_Do_List WHERE tdl_details = 'G1 bring-up'), (SELECT di_officer FROM Diary WHERE di_matter = 41010)")[0].ItemArray);
            Assert.Equal("G1T2,G1T2,G1T1", Owners());
            Assert.Throws<ServiceException>(() => _manager.TransferUser("G1T1", "G1NONE", "G1T1", true, true, true, true));

            _manager.CombineUser("G1T1", "G1T2", "G1T1");
            Assert.Equal("G1T2,G1T2,G1T2", Owners());
            Assert.Empty(_manager.GetResourceByResourceNo("G1T1").Resources);
            Assert.Throws<ServiceException>(() => _manager.CombineUser("G1T2", "G1T2", "G1T2"));
        }

        [Fact]
        public void AnAuthorMovesToANewWorkUnit()
        {
            Add("G1W1", "G1OLD");
            Add("G1W2", "G1OLD");
            _manager.TransferWorkUnit("G1W1", "G1NEW", "555", "12", "0400", "Level 2", "Senior", "G1P", new DateTime(2041, 1, 1), "G1W1N", "G1W1");
            _manager.TransferWorkUnit("G1W2", "G1NEW", "556", "13", "0401", "Level 3", "Partner", "G1P", new DateTime(2041, 1, 1), "G1W2", "G1W2");
            Assert.Equal(new[] { "G1W1N", "G1W2" }, _manager.SearchByWorkUnit("G1NEW", 10).Resources.Select(r => r.re_res_no));
            var moved = _manager.GetResourceByResourceNo("G1W1N").Resources[0];
            Assert.Equal("G1OLD:Senior:Resource G1W1", $"{moved.re_old_office}:{moved.re_position}:{moved.re_descript}");
            Assert.Equal(new DateTime(2041, 1, 1), _manager.GetResourceByResourceNo("G1W1").Resources[0].re_date_terminated);
            Assert.Throws<ServiceException>(() => _manager.TransferWorkUnit("G1NONE", "G1NEW", "", "", "", "", "", "", DateTime.Today, "G1X", "G1W1"));
        }

        [Fact]
        public void LawyersRatesWorkDaysAndMailSyncOptions()
        {
            Add("G1R1");
            _db.Execute("UPDATE Resources SET re_type = 'P', re_chg_rate = 300 WHERE re_res_no = 'G1R1'");
            _db.Execute("INSERT INTO Resources (re_res_no, re_type, re_chg_rate) VALUES ('G1R2', 'S', 150)");
            _db.Execute("INSERT INTO ChargeRates (mrc_scale, mrc_act_code, mrc_res_type, mrc_rate, mrc_scale_rate) VALUES ('G1S', 'G1T', 'P', 420, 10)");
            var rates = _manager.GetLawyerRates("G1T", "G1S").FormData.Where(r => ((string)r["re_res_no"]).StartsWith("G1R"));
            Assert.Equal(new[] { "G1R1:420", "G1R2:150" }, rates.Select(r => $"{r["re_res_no"]}:{r["rate"]}"));

            var today = DateTime.Today;
            var weekdays = Enumerable.Range(1, today.Day).Select(d => new DateTime(today.Year, today.Month, d).DayOfWeek)
                .Count(d => d != DayOfWeek.Saturday && d != DayOfWeek.Sunday);
            Assert.Equal(weekdays, _manager.GetWorkDays());

            _db.Execute("UPDATE Resources SET re_sync_emails = 'I' WHERE re_res_no = 'G1R1'");
            _db.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Flag) VALUES ('00', 'EMAILSYNC', 'N')");
            _manager.UpdateResourceEmailSyncOptions("G1R1");
            Assert.True(_manager.GetResourceByResourceNo("G1R2").Resources[0].Isre_sync_emailsNull());
            _db.Execute("UPDATE Parameters SET Par_Flag = 'Y' WHERE Par_Type = '00' AND Par_Code = 'EMAILSYNC'");
            _manager.UpdateResourceEmailSyncOptions("G1R1");
            Assert.Equal("I,B", string.Join(",", new[] { "G1R1", "G1R2" }.Select(r => _manager.GetResourceByResourceNo(r).Resources[0].re_sync_emails)));
        }

        [Fact]
        public void ContactListsHoldTheEntitiesOfAResource()
        {
            _db.Execute("INSERT OR IGNORE INTO Client (cm_client_no, cm_name) VALUES ('I33E1', 'Alpha'), ('I33E2', 'Beta')");
            var lists = new ResListManager();
            foreach (var entity in new[] { "I33E1", "I33E2" })
            {
                var ds = lists.GetResList("I33CL");
                ds.ResList[0].rel_res_no = "I33CL";
                ds.ResList[0].rel_client_no = entity;
                lists.UpdateResList(ds, "I33CL");
            }
            Assert.Equal(new[] { "I33E1", "I33E2" }, lists.GetResourceContacts("I33CL", 10).Clients.Select(c => c.cm_client_no));
            lists.DeleteResListByEntity("I33E1", "I33CL", "I33CL");
            Assert.Equal(new[] { "I33E2" }, lists.GetResourceContacts("I33CL", 10).Clients.Select(c => c.cm_client_no));
        }

        [Fact]
        public void AContactListSaveLeavesItsUnchangedRowsAsTheyWere()
        {
            _db.Execute("INSERT OR IGNORE INTO Client (cm_client_no, cm_name) VALUES ('I33E3', 'Gamma'), ('I33E4', 'Theta')");
            var lists = new ResListManager();
            foreach (var entity in new[] { "I33E3", "I33E4" })
            {
                var added = lists.GetResList("I33CR");
                added.ResList[0].rel_res_no = "I33CR";
                added.ResList[0].rel_client_no = entity;
                lists.UpdateResList(added, "I33CR");
            }
            var ds = new ResListDataSet();
            using (var conn = SqlManager.CreateConnection(true))
            using (var reader = new System.Data.SqlClient.SqlCommand("SELECT rel_id, rel_act_date, rel_client_no FROM ResList WHERE rel_res_no = 'I33CR' ORDER BY rel_id", conn).ExecuteReader())
            {
                while (reader.Read())
                {
                    ds.ResList.AddResListRow(reader.GetDateTime(1), "I33CR", reader.GetString(2), "", reader.GetInt32(0), "I33CR");
                }
            }
            ds.AcceptChanges();
            ds.ResList[1].rel_contact_type = "X";
            lists.UpdateResList(ds, "I33CR");

            lists.DeleteResList(GeneralManager.GetDeleteDataSet(ds.ResList[0].rel_id, ds.ResList[0].rel_act_date, "I33CR"));
            Assert.Equal(new[] { "I33E4" }, lists.GetResourceContacts("I33CR", 10).Clients.Select(c => c.cm_client_no));
        }
    }
}
