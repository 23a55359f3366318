using System;
using System.Collections.Generic;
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
    /// passwords, saved search logins, two-factor secrets) and the resource contact lists, on resources I33...</summary>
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
    }
}
