using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ElasticsearchServer;
using NLog;
using NLog.Config;
using NLog.Targets;
using SolriVex.Indexing.Repositories;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.ServiceHosting;
using Xunit;

namespace SolriVex.Indexing.Tests
{
    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<SqlServerFixture> { }

    /// <summary>
    /// The indexing settings point at the Elasticsearch stand-in (stubs/ElasticsearchServer), with an index of the
    /// test's own. Folios 25001-25099 are this project's.
    /// </summary>
    [Collection("database")]
    public class IndexingManagerTests : IDisposable
    {
        private static readonly StandInServer SearchServer = new StandInServer(0);
        private readonly SqlServerFixture _db;
        private readonly IndexingManager _manager = new IndexingManager();
        private bool _indexing;

        public IndexingManagerTests(SqlServerFixture db)
        {
            _db = db;
            _manager.SaveIndexingConfig(new IndexingConfig
            {
                UseElasticSearchForIndexing = true,
                UseElasticSearchForSearching = true,
                ElasticSearchAddress = SearchServer.Url,
                ElasticSearchIndexName = "folios-" + Guid.NewGuid().ToString("N"),
                IndexingLag = 500,
                ActUser = "TESTER"
            });
        }

        public void Dispose()
        {
            if (_indexing) _manager.StopIndexing();
        }

        [Fact]
        public void JobIsRefusedWithoutTheDmaModuleLicence()
        {
            _db.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Flag, par_details7) VALUES ('00', 'ORG', 'Test firm', 'N', 'ACC,TRU')");
            var log = new MemoryTarget { Layout = "${message}" };
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(log);
            LogManager.Configuration = config;

            _manager.RestartIndexing();
            Assert.True(WaitFor(() => log.Logs.Any(l => l.Contains("\"DMA - Advanced Document Management\" module is not licensed"))));
            Assert.Equal(IndexingJobStatus.Starting, _manager.GetIndexingJobStats().Status);
            Assert.Equal(0, _manager.GetIndexingJobStats().DocumentsIndexed);

            _manager.StopIndexing();
            Assert.True(WaitFor(() => _manager.GetIndexingJobStats().Status == IndexingJobStatus.Stopped));
            Assert.DoesNotContain(log.Logs, l => l.Contains("connected to Elasticsearch"));
            LogManager.Configuration = null;
        }

        [Fact]
        public void JobEndsAtOnceWhenIndexingIsSwitchedOff()
        {
            var config = _manager.GetIndexingConfig();
            config.UseElasticSearchForIndexing = false;
            config.ActUser = "TESTER";
            _manager.SaveIndexingConfig(config);

            _manager.RestartIndexing();
            Assert.True(WaitFor(() => _manager.GetIndexingJobStats().Status == IndexingJobStatus.Stopped));
        }

        /// <summary>Search text the query builder refuses before anything is sent to the search server.</summary>
        [Theory]
        [InlineData("contract NEAR lease*", "Asterisks can't be used")]
        [InlineData("contract NOT", "NOT statement MUST have something before AND after it.")]
        [InlineData("( contract", "Brackets MUST be Closed")]
        public void SearchRefusesMalformedQueries(string searchText, string message)
        {
            var ex = Assert.Throws<ServiceException>(() =>
                _manager.Search(false, searchText, "CO", null, null, "", -1, "", "1", "JS", 10, true));
            Assert.Contains(message, ex.Message);
        }

        [Theory]
        [InlineData("warehouse", new[] { 25001 })]
        [InlineData("contract NEAR land", new[] { 25002 })]
        [InlineData("lease NOT land", new[] { 25001 })]
        public void SearchFindsTheIndexedFoliosThatHoldTheWords(string searchText, int[] folioNos)
        {
            IndexTwoFolios();

            Assert.Equal(folioNos, Search(searchText));
        }

        [Fact]
        public void StatsFollowTheIndexerThatPausesAndResumes()
        {
            IndexTwoFolios();
            Assert.True(WaitFor(() => _manager.GetIndexingJobStats().DocumentsInIndex == 2));
            var stats = _manager.GetIndexingJobStats();
            Assert.Equal(0, stats.DocumentsToBeIndexed);
            Assert.Equal("0x0000000000000003", stats.NextRowVer);

            _manager.PauseIndexing();
            Assert.True(WaitFor(() => _manager.GetIndexingJobStats().Status == IndexingJobStatus.Paused));
            AddFolio(25003, "Lease renewal notice", new DateTime(2024, 5, 1));
            Thread.Sleep(1500);
            Assert.Equal(2, _manager.GetIndexingJobStats().DocumentsIndexed);

            _manager.ResumeIndexing();
            Assert.True(WaitFor(() => _manager.GetIndexingJobStats().DocumentsInIndex == 3));
            Assert.Equal(new[] { 25003, 25001 }, Search("lease"));
        }

        // A folio whose DMS answers 503 is not indexed without its text (error logging is off here): the indexing
        // loop ends so that it is tried again later.
        [Fact]
        public void FolioIsNotIndexedWhileItsDmsIsUnavailable()
        {
            IndexTwoFolios();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            using (var dms = new HttpListener())
            {
                dms.Prefixes.Add(url);
                dms.Start();
                Task.Run(() =>
                {
                    while (dms.IsListening)
                    {
                        try { var context = dms.GetContext(); context.Response.StatusCode = 503; context.Response.Close(); }
                        catch (Exception) { }
                    }
                });
                AppDomain.CurrentDomain.SetData(".appVPath", "/");
                _db.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Flag, Par_parent) VALUES ('DS', 'IDX25', '', 'Y', @url)", ("@url", url));
                _db.Execute("DELETE FROM Folios_Storage WHERE fs_folio_no = 25010");
                _db.Execute("INSERT INTO Folios_Storage (fs_folio_no, fs_server, fs_file_name, fs_storage) VALUES (25010, 'IDX25', 'notice.pdf', 'notice.pdf')");
                AddFolio(25010, "Lease renewal notice", new DateTime(2024, 5, 1));

                var stopped = (ManualResetEvent)typeof(IndexingJob).GetField("_stopped", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(IndexingJob.Instance);
                Assert.True(WaitFor(() => stopped.WaitOne(0)));
                Assert.Equal(2, _manager.GetIndexingJobStats().DocumentsIndexed);
                Assert.Empty(Search("renewal"));
            }
        }

        [Fact]
        public void DeleteIndexStartsTheIndexingOverWithoutTheDeletedFolios()
        {
            IndexTwoFolios();
            _db.Execute("DELETE FROM Matter_Folios WHERE Folio_No = 25002");
            Assert.True(WaitFor(() => _manager.GetIndexingJobStats().DocumentsInIndex == 1));

            _manager.DeleteIndex();
            Assert.Contains("404", Assert.Throws<ApplicationException>(() => Search("warehouse")).Message);
            Assert.Equal("0x0000000000000000", IndexingJob.Instance.GetFolioNextIndex());
            Assert.Equal(new[] { 25001 }, IndexingRepositoryFactory.GetIndexingJobRepository().GetJobData(10, 0).Select(j => j.DocumentToIndex.Id));

            var ex = Assert.Throws<ApplicationException>(() => _manager.DeleteIndex());
            Assert.Contains("index_not_found_exception", ex.Message);
        }

        /// <summary>Searches as the iBench site does (031's FolioService.GetFolios with no matter and no dates given).</summary>
        private int[] Search(string searchText)
        {
            return _manager.Search(false, searchText, "I,O,X", new DateTime(1900, 1, 1), new DateTime(9999, 12, 29), "N", -1, "", "1", "JS", 50, false)
                .Folios.Select(f => f.Folio_No).ToArray();
        }

        private void AddFolio(int folioNo, string text, DateTime written)
        {
            _db.Execute("INSERT INTO Matter_Folios (Folio_No, mfo_matter, mfo_file_ind, mfo_author, mfo_text_word7, mfo_reg_type, mfo_sec_level, mfo_date_crt) VALUES (@no, 2501, 'M', 'JS', @text, 'I', '1', @written)",
                ("@no", folioNo), ("@text", text), ("@written", written));
        }

        /// <summary>
        /// Only folios 25001 ("Lease of the warehouse ...") and 25002 ("Contract for the sale of land") wait to be
        /// indexed, from the first row version on; then runs what IndexingJob.Start runs behind its DMA licence check
        /// (refused here): the settings, ConfigureIndex and IndexingLoop, on the job IndexingManager works on, until
        /// it is stopped.
        /// </summary>
        private void IndexTwoFolios()
        {
            _db.Execute("DELETE FROM Matter_Folios WHERE Folio_No BETWEEN 25000 AND 25099");
            _db.Execute("DELETE FROM Matter_Folios_RowVer");
            _manager.UpdateFolioNextIndex("0x0000000000000000");
            AddFolio(25001, "Lease of the warehouse at Fortitude Valley", new DateTime(2024, 3, 1));
            AddFolio(25002, "Contract for the sale of land", new DateTime(2024, 4, 1));

            var job = new IndexingJob(ServiceHost.Instance, IndexingRepositoryFactory.GetIndexingJobRepository(), IndexingRepositoryFactory.GetIndexingConfigRepository());
            typeof(IndexingJob).GetField("_jobInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, job);
            Action<string> run = step => typeof(IndexingJob).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(job, null);
            run("LoadConfiguration");
            run("ConfigureIndex");
            Task.Run(() =>
            {
                run("IndexingLoop");
                ((ManualResetEvent)typeof(IndexingJob).GetField("_stopped", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(job)).Set();
            });
            _indexing = true;
            Assert.True(WaitFor(() => _manager.GetIndexingJobStats().DocumentsIndexed == 2));
        }

        private static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(30)) return false;
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
