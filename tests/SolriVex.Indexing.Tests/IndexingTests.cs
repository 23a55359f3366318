using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NLog;
using NLog.Config;
using NLog.Targets;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using Xunit;

namespace SolriVex.Indexing.Tests
{
    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<SqlServerFixture> { }

    /// <summary>
    /// The indexing settings point at a loopback port nobody listens on (never the code's default
    /// http://localhost:9200); no test reaches an Elasticsearch call.
    /// </summary>
    [Collection("database")]
    public class IndexingManagerTests
    {
        private readonly SqlServerFixture _db;
        private readonly IndexingManager _manager = new IndexingManager();

        public IndexingManagerTests(SqlServerFixture db)
        {
            _db = db;
            var unused = new TcpListener(IPAddress.Loopback, 0);
            unused.Start();
            var port = ((IPEndPoint)unused.LocalEndpoint).Port;
            unused.Stop();
            _manager.SaveIndexingConfig(new IndexingConfig
            {
                UseElasticSearchForIndexing = true,
                UseElasticSearchForSearching = true,
                ElasticSearchAddress = "http://127.0.0.1:" + port,
                ElasticSearchIndexName = "folios",
                IndexingLag = 1000,
                ActUser = "TESTER"
            });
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
