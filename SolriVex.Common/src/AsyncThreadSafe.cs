using System;
using System.Threading;

namespace SolriVex.Common
{
    /// <summary>
    /// Clears the caller's SynchronizationContext until disposed, so tasks started and waited on
    /// inside the using block do not try to resume on a UI or ASP.NET context that is blocked.
    /// </summary>
    public sealed class AsyncThreadSafe : IDisposable
    {
        private readonly SynchronizationContext _previous;

        public AsyncThreadSafe()
        {
            _previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
        }

        public void Dispose()
        {
            SynchronizationContext.SetSynchronizationContext(_previous);
        }
    }
}
