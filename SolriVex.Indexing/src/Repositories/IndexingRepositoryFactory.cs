using System;
using Nest;

namespace SolriVex.Indexing.Repositories
{
    /// <summary>
    /// Hands out the repositories (one settings repository for the process, so its cache is shared)
    /// and an Elasticsearch client for the configured server and index.
    /// </summary>
    public static class IndexingRepositoryFactory
    {
        private static readonly IIndexingConfigRepository ConfigRepository = new IndexingConfigRepository();

        public static IIndexingJobRepository GetIndexingJobRepository()
        {
            return new IndexingJobRepository();
        }

        public static IIndexingConfigRepository GetIndexingConfigRepository()
        {
            return ConfigRepository;
        }

        /// <summary>A client for ElasticSearchAddress whose default index is ElasticSearchIndexName.</summary>
        public static ElasticClient GetEsClient()
        {
            var config = ConfigRepository.Get();
            return new ElasticClient(new ConnectionSettings(new Uri(config.ElasticSearchAddress)).DefaultIndex(config.ElasticSearchIndexName));
        }
    }
}
