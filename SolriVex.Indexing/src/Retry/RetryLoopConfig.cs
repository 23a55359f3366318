using System;

namespace SolriVex.Indexing.Retry
{
    /// <summary>One stage of a <see cref="RetryLooper"/> loop.</summary>
    public class RetryLoopConfig
    {
        /// <summary>Attempts in this stage; -1 for no limit.</summary>
        public int RetryLimit { get; set; }

        /// <summary>Wait after a failed attempt before the next one.</summary>
        public int RetryPauseMilliseconds { get; set; }

        /// <summary>Called with the state of an attempt that threw; it may throw to end the loop.</summary>
        public Action<RetryLoopState> ActionFail { get; set; }
    }
}
