/*
 * Runs a copy action up to five times, waiting ten seconds after each IOException or
 * UnauthorizedAccessException and reporting it through the supplied logging callback.
 */
using System;
using System.Threading;

namespace SolriVex.Admin.Core
{
    public class FileCopyWithRetries
    {
        public static void Copy(Action copyFunc, Action<string> logRetryFunc)
        {
            var secondsBetweenAttempts = TimeSpan.FromSeconds(10);
            var totalAttempts = 5;

            for (int i = 0; i < totalAttempts; i++)
            {
                // Only the first four attempts are guarded, so at most four messages are logged
                // and 40 seconds spent waiting; the fifth attempt lets its exception reach the
                // caller, and other exception types escape on any attempt.
                if (i != totalAttempts - 1)
                {
                    try
                    {
                        copyFunc.Invoke();
                        // The first successful attempt ends the loop, so no further copies run.
                        break;
                    }
                    catch (System.IO.IOException exc)
                    {
                        logRetryFunc.Invoke("Error copying directory contents, will retry shortly. Error:" + String.Format("{0}", exc.Message));
                        Thread.Sleep(secondsBetweenAttempts);
                    }
                    catch (UnauthorizedAccessException exc)
                    {
                        logRetryFunc.Invoke("Error copying directory contents, will retry shortly. Error:" + String.Format("{0}", exc.Message));
                        Thread.Sleep(secondsBetweenAttempts);
                    }
                }
                else
                {
                    //If this fails, it fails; it already retried.
                    copyFunc.Invoke();
                }
            }
        }
    }
}
