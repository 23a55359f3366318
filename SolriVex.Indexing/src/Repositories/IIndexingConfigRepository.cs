namespace SolriVex.Indexing.Repositories
{
    /// <summary>The indexing settings (parameter 00/INDEXING).</summary>
    public interface IIndexingConfigRepository
    {
        /// <summary>The settings, read once and then kept until <see cref="ClearCache"/> or <see cref="Update"/>.</summary>
        IndexingConfig Get();

        void ClearCache();

        /// <summary>Saves the settings as config.ActUser.</summary>
        void Update(IndexingConfig config);
    }
}
