using System.Collections.Generic;

namespace SolriVex.Indexing.Repositories
{
    /// <summary>The folio changes waiting to be indexed, in row version order.</summary>
    public interface IIndexingJobRepository
    {
        /// <summary>Up to maxRecords changes from row version nextRowVer on.</summary>
        IEnumerable<IndexingJobData> GetJobData(int maxRecords, ulong nextRowVer);

        /// <summary>How many changes from row version nextRowVer on are still to be indexed.</summary>
        int GetJobDataCountRemaining(ulong nextRowVer);
    }
}
