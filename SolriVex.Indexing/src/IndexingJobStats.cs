/*
 * Holds the outcome of one indexing run: its status, run time, document counts, a next row version
 * string and any error text.
 */
using System;

namespace SolriVex.Indexing
{
    [Serializable]
    public class IndexingJobStats
    {
        public IndexingJobStatus Status { get; set; }

        public TimeSpan RunTime { get; set; }

        public int DocumentsIndexed { get; set; }

        public int DocumentsToBeIndexed { get; set; }

        public long DocumentsInIndex { get; set; }

        public string NextRowVer { get; set; }

        public string Error { get; set; }
    }
}
