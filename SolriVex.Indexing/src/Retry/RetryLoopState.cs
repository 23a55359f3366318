using System;

namespace SolriVex.Indexing.Retry
{
    /// <summary>What one attempt of a <see cref="RetryLooper"/> loop left behind.</summary>
    public class RetryLoopState
    {
        /// <summary>Set by the action to have the attempt count as failed without throwing.</summary>
        public bool ForceRetry { get; set; }

        /// <summary>The exception the attempt threw, if any.</summary>
        public Exception Error { get; set; }

        /// <summary>True on the last attempt of the current stage.</summary>
        public bool LastTry { get; set; }
    }
}
