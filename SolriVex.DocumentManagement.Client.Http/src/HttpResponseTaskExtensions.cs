/*
 * Runs a continuation on an HTTP response task and then disposes the response, whether the
 * continuation returns or throws. The response is disposed only when the task completed without
 * fault or cancellation, because reading Result would otherwise throw. ContinueWithDisposeEnabled
 * is a static switch shared by every caller; turning it off leaves disposal to the continuation.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace SolriVex.DocumentManagement.Client.Http
{
    public static class HttpResponseTaskExtensions
    {
        public static bool ContinueWithDisposeEnabled { get; set; } = true;

        public static Task<T> ContinueWithHttpResposeDispose<T>(this Task<HttpResponseMessage> task, Func<Task<HttpResponseMessage>, T> innerFunc)
        {
            return task.ContinueWith(t =>
            {
                // An exception thrown by innerFunc faults the returned task, but only after the
                // finally block has disposed the response.
                try
                {
                    return innerFunc(t);
                }
                finally
                {
                    // The continuation must finish reading the response content before it returns,
                    // because the response is disposed as soon as innerFunc exits.
                    if(ContinueWithDisposeEnabled)
                    {
                        // make sure to dispose the download HTTP response.
                        if (t.IsCompleted && !t.IsFaulted && !t.IsCanceled)
                            t.Result.Dispose();
                    }
                }
            });
        }

        /// <summary>
        /// Wraps the action in the generic overload with a throwaway result of 0 so that both
        /// overloads share the disposal logic.
        /// </summary>
        public static Task ContinueWithHttpResposeDispose(this Task<HttpResponseMessage> task, Action<Task<HttpResponseMessage>> innerFunc)
        {
            return task.ContinueWithHttpResposeDispose<int>(t =>
            {
                innerFunc(t);
                return 0;
            });
        }
    }
}
