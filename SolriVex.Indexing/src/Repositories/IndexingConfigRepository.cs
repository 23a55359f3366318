using System.Data;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.Sql;

namespace SolriVex.Indexing.Repositories
{
    /// <summary>Keeps the indexing settings in their parameter row through <see cref="IndexingParameter"/>.</summary>
    internal class IndexingConfigRepository : IIndexingConfigRepository
    {
        private readonly object _lock = new object();
        private IndexingConfig _cached;

        public IndexingConfig Get()
        {
            lock (_lock)
            {
                if (_cached == null)
                {
                    var parameter = new ParametersManager().GetExtensibleParameter<IndexingParameter>(null);
                    // A row not saved yet has empty columns: those settings take their defaults.
                    var address = ReadOrDefault(() => parameter.ElasticSearchAddress, null);
                    _cached = new IndexingConfig
                    {
                        UseElasticSearchForIndexing = parameter.UseElasticSearchForIndexing,
                        UseElasticSearchForSearching = parameter.UseElasticSearchForSearching,
                        ElasticSearchAddress = string.IsNullOrWhiteSpace(address) ? IndexingParameter.DEFAULT_ES_ADDRESS : address,
                        ElasticSearchIndexName = ReadOrDefault(() => parameter.ElasticSearchIndexName, IndexingParameter.DEFAULT_ES_INDEX_NAME),
                        IndexingLag = ReadOrDefault(() => parameter.IndexingLag, IndexingParameter.DEFAULT_INDEX_LAG),
                        DatabaseName = SqlManager.Database
                    };
                }

                return _cached;
            }
        }

        public void ClearCache()
        {
            lock (_lock)
            {
                _cached = null;
            }
        }

        public void Update(IndexingConfig config)
        {
            var parameter = new ParametersManager().GetExtensibleParameter<IndexingParameter>(config.ActUser);
            parameter.UseElasticSearchForIndexing = config.UseElasticSearchForIndexing;
            parameter.UseElasticSearchForSearching = config.UseElasticSearchForSearching;
            parameter.ElasticSearchAddress = config.ElasticSearchAddress;
            parameter.ElasticSearchIndexName = config.ElasticSearchIndexName;
            parameter.IndexingLag = config.IndexingLag;
            parameter.Save(config.ActUser);
            ClearCache();
        }

        private static T ReadOrDefault<T>(System.Func<T> read, T defaultValue)
        {
            try
            {
                return read();
            }
            catch (StrongTypingException)
            {
                // The typed row throws for a NULL column.
                return defaultValue;
            }
        }
    }
}
