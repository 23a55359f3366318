using System.Linq;
using SolriVex.DMS.Jobs;
using SolriVex.PracticeManagement.ApplicationService.JobScheduler;
using Xunit;

namespace SolriVex.DMS.Tests
{
    [Collection("dms")]
    public class SearchProviderJobTests
    {
        private readonly SqlServerFixture _db;

        public SearchProviderJobTests(DmsServiceFixture dms)
        {
            _db = dms.Db;
        }

        /// <summary>
        /// At the SAI Global order service stand-in, a completed order whose reference is not a matter of ours: the
        /// job marks it read without recording it, and counts it failed.
        /// </summary>
        [Fact]
        public void SaiJobMarksAnOrderNotPlacedFromTheSystemReadAndCountsItFailed()
        {
            using (var orders = new OrderServer.StandInServer(0, "firm", "secret"))
            {
                var order = orders.PlaceSaiOrder("I21FIRM", "token", "external-order", ("Title search", 20m));
                _db.Execute("DELETE FROM Parameters WHERE Par_Type = 'SPR' AND Par_Code = 'SAI'; INSERT INTO Parameters (Par_Type, Par_Code, Par_Descript, par_details7) VALUES ('SPR', 'SAI', 'Dye & Durham', @x);" +
                    "INSERT INTO Jobs (j_id, j_class_name, j_start) VALUES (21150, 'SolriVex.DMS.Jobs.SearchProviderJob, SolriVex.DMS', '2026-01-01')",
                    ("@x", "<Properties><Property name=\"BaseAddressResponse\">" + orders.Url + "</Property><Property name=\"ResponseAddressUri\">sai/orders</Property>"
                        + "<Property name=\"UserName\">I21FIRM</Property><Property name=\"Password\">token</Property></Properties>"));

                var manager = new JobSchedulerManager();
                var job = new SearchProviderJob();
                job.Configure(21150, "<SearchProviderJob><SearchProvider>SAI</SearchProvider></SearchProviderJob>", "PROADM", manager);
                job.Run();

                Assert.True(order.Read);
                Assert.Contains("Orders Completed: 0\nOrders Failed: 1", manager.GetJobLogs(21150).Single().jl_details);
            }
        }

        /// <summary>
        /// The SAI Global service refuses the firm's login: the job still reads the orders of a user's saved login.
        /// </summary>
        [Fact]
        public void SaiJobReadsAUsersOrdersWhenTheFirmsLoginIsRefused()
        {
            using (var orders = new OrderServer.StandInServer(0, "firm", "secret"))
            {
                orders.PlaceSaiOrder("I21FIRM", "token", "external-order", ("Title search", 20m));
                var order = orders.PlaceSaiOrder("I21USER", "usertoken", "external-order", ("Title search", 20m));
                _db.Execute("DELETE FROM Parameters WHERE Par_Type = 'SPR' AND Par_Code = 'SAI'; INSERT INTO Parameters (Par_Type, Par_Code, Par_Descript, par_details7) VALUES ('SPR', 'SAI', 'Dye & Durham', @x);" +
                    "INSERT INTO Jobs (j_id, j_class_name, j_start) VALUES (21151, 'SolriVex.DMS.Jobs.SearchProviderJob, SolriVex.DMS', '2026-01-01');" +
                    "INSERT INTO Resources (re_res_no, re_descript, re_search_logins) VALUES ('I21SAI', 'Searcher', @l)",
                    ("@x", "<Properties><Property name=\"BaseAddressResponse\">" + orders.Url + "</Property><Property name=\"ResponseAddressUri\">sai/orders</Property>"
                        + "<Property name=\"UserName\">I21FIRM</Property><Property name=\"Password\">wrong</Property></Properties>"),
                    ("@l", "<ArrayOfSearchLogin><SearchLogin><Provider>SAI</Provider><User>I21USER</User><Password>usertoken</Password></SearchLogin></ArrayOfSearchLogin>"));
                try
                {
                    var job = new SearchProviderJob();
                    job.Configure(21151, "<SearchProviderJob><SearchProvider>SAI</SearchProvider></SearchProviderJob>", "PROADM", new JobSchedulerManager());
                    job.Run();

                    Assert.True(order.Read);
                }
                finally
                {
                    _db.Execute("DELETE FROM Resources WHERE re_res_no = 'I21SAI'");
                }
            }
        }
    }
}
