using System;
using System.Threading;

namespace SolriVex.Indexing.Retry
{
    /// <summary>
    /// Runs an action until it succeeds, stage by stage: each stage allows its number of attempts
    /// with its pause between them, then the next stage takes over.
    /// </summary>
    public static class RetryLooper
    {
        /// <summary>
        /// Returns true once an attempt neither throws nor sets <see cref="RetryLoopState.ForceRetry"/>;
        /// false when every stage is used up or the token is cancelled. An attempt that throws is handed
        /// to its stage's ActionFail.
        /// </summary>
        public static bool Retry(Action<RetryLoopState> action, CancellationToken ct, params RetryLoopConfig[] configs)
        {
            foreach (var config in configs)
            {
                for (var attempt = 1; config.RetryLimit < 0 || attempt <= config.RetryLimit; attempt++)
                {
                    if (ct.IsCancellationRequested)
                    {
                        return false;
                    }

                    var state = new RetryLoopState { LastTry = attempt == config.RetryLimit };
                    try
                    {
                        action(state);
                    }
                    catch (Exception ex)
                    {
                        state.Error = ex;
                    }

                    if (state.Error == null && !state.ForceRetry)
                    {
                        return true;
                    }

                    if (state.Error != null)
                    {
                        config.ActionFail?.Invoke(state);
                    }

                    if (ct.WaitHandle.WaitOne(config.RetryPauseMilliseconds))
                    {
                        return false;
                    }
                }
            }

            return false;
        }
    }
}
