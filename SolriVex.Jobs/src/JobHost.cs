/*
 * Keeps one process-wide list of running jobs and registers itself with the ASP.NET hosting
 * environment so that it is told when the application shuts down. Jobs join through RegisterJob
 * and leave when their Completed event reaches JobCompleted. On shutdown it asks every listed job
 * to stop, then waits up to a time limit for the list to empty, which the last completion signals
 * through an AutoResetEvent. Afterwards it refuses new jobs and unregisters from the hosting
 * environment.
 */
using SolriVex.Jobs.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Hosting;

namespace SolriVex.Jobs
{
    /// <summary>
    /// Minimum implementation of a JobHost component.
    /// </summary>
    public class JobHost : IStopListeningRegisteredObject, IRegisteredObject, IDisposable
    {
        /// <summary>
        /// _lockObject guards _jobs and the shutdown flags; padlock only guards creation of the
        /// singleton.
        /// </summary>
        private static readonly object _lockObject = new object();
        private static JobHost instance = null;
        private static readonly object padlock = new object();

        private const int SHUTDOWN_TIMEOUT_SECONDS = 30;

        private List<IJob> _jobs;
        private bool _shuttingDown;
        private bool _shutDownComplete;
        /// <summary>
        /// Set by JobCompleted when the last job leaves during shutdown, which releases the final
        /// wait in ShutDown.
        /// </summary>
        private AutoResetEvent _jobsEmptyOnShutDown;

        private JobHost()
        {
            _jobs = new List<IJob>();
            _jobsEmptyOnShutDown = new AutoResetEvent(false);

            // Register this object with the hosting environment.
            HostingEnvironment.RegisterObject(this);
        }

        public static JobHost Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        if (instance == null)
                        {
                            instance = new JobHost();
                        }
                    }
                    return instance;
                }
            }
        }

        public void RegisterJob(IJob job)
        {
            // Both flags are checked, so a job is refused both during and after shutdown.
            if (_shutDownComplete) throw new JobHostShutdownException("Cannot register a background job, the job hosting environment has been shut down.");
            if (_shuttingDown) throw new JobHostShutdownException("Cannot register a background job, the job hosting environment is being shut down.");
            
            // Register job for notification on completion of job.
            lock (_lockObject)
            {
                // A job that is already listed is ignored, so its Completed handler is never
                // attached twice.
                if (!_jobs.Contains(job))
                {
                    job.Completed += new EventHandler<ResultEventArgs>(JobCompleted);

                    _jobs.Add(job);
                }
            }
        }

        public void ShutDown(int timeoutSeconds = SHUTDOWN_TIMEOUT_SECONDS)
        {
            lock (_lockObject) { _shuttingDown = true; }

            if (_jobs.Count > 0)
            {
                // The deadline is fixed before stopping, and whatever time the stop pass leaves
                // over is spent waiting. For example, with 30 seconds and a stop pass that takes
                // 12, the final wait is at most 18 seconds; with 0 neither wait blocks.
                DateTime end = DateTime.Now.AddSeconds(timeoutSeconds);

                // The Stop calls run on a pool thread, so a Stop that hangs cannot hold this call
                // past the timeout.
                Task.Run(() => ShutDownJobs()).Wait(timeoutSeconds * 1000);

                TimeSpan wait = end.Subtract(DateTime.Now);

                // Jobs that do not complete as soon as they are stopped are waited for until
                // JobCompleted empties the list or the time runs out.
                if (_jobs.Count > 0 && wait.TotalMilliseconds > 0)
                    _jobsEmptyOnShutDown.WaitOne(wait);
            }

            lock (_lockObject)
            {
                _shuttingDown = false;
                // Once set, this makes RegisterJob throw for the rest of the host's life.
                _shutDownComplete = true;
                // Unregister job host with hosting environment.
                HostingEnvironment.UnregisterObject(this);
            }
        }

        private void ShutDownJobs()
        {
            // Iterates over a copy because a job's Stop can raise Completed at once, and
            // JobCompleted then removes that job from _jobs. An exception from one Stop is
            // swallowed so the remaining jobs are still stopped.
            foreach (var job in _jobs.ToList())
            {
                try { job.Stop(true); }
                catch { /* What can we do? */}
            }
        }

        // Called when the hosting environment stops listening for new requests.
        public void StopListening()
        {
            ShutDown(SHUTDOWN_TIMEOUT_SECONDS);
        }

        // Specifies the method that you call to stop a registered object.
        public void Stop(bool immediate)
        {
            // Passing 0 makes ShutDown stop the jobs and return without waiting for them to
            // complete.
            ShutDown(immediate ? 0 : SHUTDOWN_TIMEOUT_SECONDS);
        }

        private void JobCompleted(object sender, ResultEventArgs e)
        {
            var job = sender as IJob;
            if (job != null)
            {
                lock (_lockObject)
                {
                    // Removing a new delegate for the same method on this instance detaches the
                    // handler added in RegisterJob, since delegates compare by target and method.
                    job.Completed -= new EventHandler<ResultEventArgs>(JobCompleted);

                    _jobs.Remove(job);

                    if (_shuttingDown && _jobs.Count == 0)
                        _jobsEmptyOnShutDown.Set();
                }
            }
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_jobsEmptyOnShutDown != null)
                {
                    _jobsEmptyOnShutDown.Dispose();
                    _jobsEmptyOnShutDown = null;
                }
            }
        }

        #endregion
    }
}
