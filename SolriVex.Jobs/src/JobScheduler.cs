using SolriVex.Jobs.Exceptions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SolriVex.Jobs
{
    /// <summary>
    /// Process-wide scheduler. It loads one user's and source's schedules, sets a one-shot timer
    /// for the earliest due run, and passes due jobs to a dispatcher task that starts them and
    /// registers them with JobHost.
    /// </summary>
    public class JobScheduler : IDisposable
    {
        #region statics

        private static JobScheduler _instance = null;
        private static readonly object _instanceLock = new object();

        #endregion

        #region job schedules

        /// <summary>
        /// This is the central storage mechanism for all the Job Schedules
        /// It is guaranteed to never contain more than one job with a particular ID.
        /// These job schedules are loaded per-user/per-source. The loaded job schedules replace other existing job schedules with the same job ID - else add as a new one.
        /// MAKE SURE TO THREAD AROUND _jobSchedules.
        /// </summary>
        private List<JobSchedule> _jobSchedules = new List<JobSchedule>();

        /// <summary>
        /// This is the list of jobs that need to be dispatched to the job hosting queue
        /// </summary>
        private ConcurrentQueue<JobSchedule> _dispatchQueue = new ConcurrentQueue<JobSchedule>();

        /// <summary>
        /// Signalled whenever something is enqueued or on cancellation. Being auto-reset, one
        /// signal wakes the loop, which then drains the whole queue.
        /// </summary>
        private AutoResetEvent _dispatchQueueSignal = new AutoResetEvent(false);
        /// <summary>
        /// At most one instance per JobId runs at a time. A request for a job that is already
        /// running is parked in _repeatJobs, once per JobId.
        /// </summary>
        private List<IJob> _runningJobs = new List<IJob>();
        private List<JobSchedule> _repeatJobs = new List<JobSchedule>();

        #endregion

        private readonly object _jobLock = new object();

        #region deep statistical properties- these are just for testing

        private long _countJobsStarted;
        private long _countJobsCompleted;
        private long _countQueueNotRunning;
        private long _countQueueRunning;
        private long _countTimeStartOrRestart;
        private long _countTimerIntervalReached;

        public long CountJobsStarted { get { return _countJobsStarted; } }
        public long CountJobsCompleted { get { return _countJobsCompleted; } }
        public long CountQueueNotRunning { get { return _countQueueNotRunning; } }
        public long CountQueueRunning { get { return _countQueueRunning; } }
        public long CountTimeStartOrRestart { get { return _countTimeStartOrRestart; } }
        public long CountTimerIntervalReached { get { return _countTimerIntervalReached; } }

        #endregion

        #region The Public Singleton Instance Method

        public static JobScheduler Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new JobScheduler();
                    }
                    return _instance;
                }
            }
        }

        // Hide the constructor as it's not used anywhere
        private JobScheduler()
        {
            SetupDispatcher();
        }

        #endregion

        #region private variables and setters, plus the grand dispose

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                if (_dispatchQueueSignal != null)
                {
                    _dispatchQueueSignal.Dispose();
                    _dispatchQueueSignal = null;
                }

                if (_dispatcherCancellationTokenSource != null)
                {
                    _dispatcherCancellationTokenSource.Dispose();
                    _dispatcherCancellationTokenSource = null;
                }
            }
        }

        #endregion

        #region locals

        private bool _initialised = false;

        private IJobDataService _jobDataService;
        private string _source;
        private string _userId;
        private IErrorReporting _errorReporting;

        private Timer _timer;
        private JobSchedule _nextJobToRun;

        private CancellationTokenSource _dispatcherCancellationTokenSource;
        private Task _dispatcher;

        public bool IsRunning { get; private set; }

        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// A second call without reinitialise is reported and ignored. With reinitialise, the
        /// scheduler starts again on the same dispatcher without stopping timers or jobs.
        /// </summary>
        public void Initialise(IJobDataService jobDataService, string source, string userId, IErrorReporting errorReporting, bool reinitialise = false)
        {
            if (!_initialised || reinitialise)
            {
                _initialised = true;
                this._jobDataService = jobDataService;
                _source = source;
                _userId = userId;
                _errorReporting = errorReporting;
                StartScheduler();
            }
            else
            {
                if (_errorReporting != null)
                {
                    _errorReporting.Report("Job Scheduler already initialised", new Exception("Ignoring second request"));
                }
            }
        }

        /// <summary>
        /// Stops the timer, the dispatcher and all running jobs, then creates a new dispatcher
        /// before loading and scheduling again.
        /// </summary>
        public void RestartScheduler()
        {
            if (!_initialised)
                throw new Exception("Job Scheduler not initialised");

            StopJobs(false);

            SetupDispatcher();
            
            StartScheduler();
        }

        public void StopJobs(bool immediate)
        {
            // Disables the timer so that no new runs are queued while stopping.
            if (_timer != null) _timer.Change(-1, -1);

            lock (_jobLock) // Also need to thread this as the dipatching queue functions call this.QueueJob()
            {
                _dispatcherCancellationTokenSource.Cancel();
                // Wakes the dispatcher so it sees the cancellation and leaves its loop.
                _dispatchQueueSignal.Set();

                // Clear queued jobs
                JobSchedule _js = null;
                do
                {
                    JobSchedule nextOnQ;
                    _dispatchQueue.TryDequeue(out nextOnQ);

                    _js = nextOnQ;
                }
                while (_js != null);

                // Dropping pending repeats stops finished jobs from queuing themselves again.
                _repeatJobs.Clear();

                // Stop running jobs
                for (int i = _runningJobs.Count - 1; i >= 0; i--)
                {
                    try
                    {
                        _runningJobs[i].Stop(immediate);
                    }
                    catch { /* Do Nothing */ }
                }

            }
        }

        private void SetupDispatcher()
        {
            if (_dispatcherCancellationTokenSource != null)
            {
                _dispatcherCancellationTokenSource.Dispose();
                _dispatcherCancellationTokenSource = null;
            }

            _dispatcherCancellationTokenSource = new CancellationTokenSource();
            // The old dispatcher ends once its token is cancelled; a new token and loop are always
            // created together.
            _dispatcher = Task.Run(() => DispatcherLoop(_dispatcherCancellationTokenSource.Token), _dispatcherCancellationTokenSource.Token);
            _dispatcher.ContinueWith(DispatcherExceptionHandler, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void DispatcherExceptionHandler(Task t)
        {
            if (_errorReporting != null)
            {
                _errorReporting.Report("An error has occurred in Job Scheduler and it has had to stop.", t.Exception);
            }
        }

        public void QueueJob(JobSchedule jobSchedule)
        {
            if (!_initialised)
                throw new Exception("Job Scheduler not initialised");

            lock (_jobLock)
            {
                // The scheduler's lock is held so the running check and the enqueue happen
                // together with respect to the completion handler.
                if (_runningJobs.Any(j => j.JobId == jobSchedule.JobId) == false)
                {
                    _countQueueNotRunning++;
                    _dispatchQueue.Enqueue(jobSchedule);
                    _dispatchQueueSignal.Set();
                }
                else
                {
                    _countQueueRunning++;
                    if (_repeatJobs.Any(j => j.JobId == jobSchedule.JobId) == false)
                        _repeatJobs.Add(jobSchedule);
                }
            }
        }

        /// <summary>
        /// If the id is unknown, the schedules are reloaded once from the data service before
        /// giving up with an exception.
        /// </summary>
        public void QueueJob(int jobId, Action<string> errorLogger)
        {
            JobSchedule js = null;

            lock (_jobLock)
            {
                js = _jobSchedules.FirstOrDefault(j => j.JobId == jobId);

                if (js == null)
                {
                    var sb = new StringBuilder();
                    sb.AppendFormat("Job ID {0} not found in Active Job List, active Job Ids in list were: ", jobId);
                    sb.Append(string.Join(", ", _jobSchedules.Select(r => r.JobId).ToArray()));
                    sb.AppendLine(". Jobs will be reloaded.");
                    errorLogger.Invoke(sb.ToString());

                    LoadJobs();

                    js = _jobSchedules.FirstOrDefault(j => j.JobId == jobId);
                }
            }

            if (js == null)
                throw new Exception("Job ID provided does not connect to an active job");

            QueueJob(js);
        }

        #endregion

        #region Private Methods

        private void StartScheduler()
        {
            // Get a list of all jobSchedules available to the current user for this screen, and just the ones previously not running, thread lock as other things will be adding to the collection if another screen happens to start
            LoadJobs();

            // Queue the first job
            var now = DateTime.Now;

            lock (_jobLock)
            {
                if (_jobSchedules != null)
                {
                    // LastRun is set before queuing so the next interval is measured from now, and
                    // a RunOnce job is not run again.
                    foreach (var j in _jobSchedules.Where(j => j.RunOnStart(now)))
                    {
                        j.LastRun = now; // Needed to stop repeated run on spawning
                        QueueJob(j);
                    }
                }
            }

            _nextJobToRun = GetNextJob();

            if (_nextJobToRun == null)
            {
                IsRunning = false;
                return;
            }

            IsRunning = true;
            // GetNextJob only returns jobs whose GetNextRunTime is non-null, so .Value is set here
            // unless the time moves between the two calls.
            StartOrRestartTimer(_nextJobToRun.GetNextRunTime(now).Value);
        }

        private void LoadJobs()
        {
            // Plug in the new / changed job schedules
            try
            {
                var loadedJobSchedules = _jobDataService.GetJobSchedules(_source, _userId);

                if (loadedJobSchedules != null)
                {
                    lock (_jobLock)
                    {
                        // Replaces the list only when the load succeeds; on error or null, the old
                        // schedules stay in place.
                        _jobSchedules.Clear();
                        _jobSchedules.AddRange(loadedJobSchedules);
                    }
                }
            }
            catch (Exception ex)
            {
                _errorReporting.Report("Error getting Job Schedules", ex);
            }
        }

        private JobSchedule GetNextJob()
        {
            lock (_jobLock)
            {
                if (_jobSchedules == null || _jobSchedules.Count == 0)
                    return null;

                var now = DateTime.Now;
                IEnumerable<JobSchedule> eligable = _jobSchedules.Where(j => j.GetNextRunTime(now) != null);

                if (eligable.Count() > 0)
                {
                    // Picks the earliest next run; on a tie the second job wins.
                    return eligable.Aggregate((i1, i2) => (i1.GetNextRunTime(now).Value < i2.GetNextRunTime(now).Value) ? i1 : i2); // Get next event to occur
                }

                return null;
            }
        }

        private void StartOrRestartTimer(DateTime start)
        {
            _countTimeStartOrRestart++;
            var now = DateTime.Now;
            // Due times in the past fire at once. The timer is one-shot and is rearmed after each
            // firing.
            var span = Convert.ToInt64((start - now).TotalMilliseconds);

            if (span < 0)
                span = 0;

            if (_timer == null)
                _timer = new Timer(timerCallback, null, Timeout.Infinite, Timeout.Infinite);

            _timer.Change(span, Timeout.Infinite);
        }

        /// <summary>
        /// Runs on a thread-pool thread. It queues the due job, then rearms for the next one while
        /// still holding the lock so the schedule stays consistent.
        /// </summary>
        private void timerCallback(Object state)
        {
            _countTimerIntervalReached++;
            var now = DateTime.Now;

            lock (_jobLock) // Put in a lock since it's done as a time of day and is therefore a max of several minutes, we'll need to avoid it running when a job tries to add a job.
            {
                if (_nextJobToRun != null)
                {
                    _nextJobToRun.LastRun = now;

                    // Queue the required job for dispatch
                    QueueJob(_nextJobToRun);
                }

                // GetNextJob to reset timer
                _nextJobToRun = GetNextJob();

                if (_nextJobToRun == null)
                {
                    IsRunning = false;
                    return;
                }

                StartOrRestartTimer(_nextJobToRun.GetNextRunTime(now).Value);
            }

        }

        private void DispatcherLoop(CancellationToken cancelToken)
        {
            while (_dispatchQueueSignal.WaitOne())
            {
                if (cancelToken.IsCancellationRequested)
                    return;

                JobSchedule nextOnQ;
                while (_dispatchQueue.TryDequeue(out nextOnQ))
                {
                    if (cancelToken.IsCancellationRequested)
                        return;

                    lock (_jobLock)
                    {
                        JobSchedule nextJob = nextOnQ;

                        IJob currentJob = null;
                        try
                        {
                            // ClassName must be a type name that Type.GetType can resolve. A
                            // failure marks the schedule Invalid, so it gets no further runs.
                            currentJob = Activator.CreateInstance(Type.GetType(nextJob.ClassName)) as IJob;
                        }
                        catch (Exception ex)
                        {
                            _errorReporting.Report(string.Format("Error initialising Job ID {0}", nextJob.JobId), ex);
                            nextJob.Invalid = true; // Don't report more than once
                            continue;
                        }

                        try
                        {
                            currentJob.Configure(nextJob.JobId, nextJob.Details, _userId, _jobDataService);
                        }
                        catch (Exception ex)
                        {
                            _errorReporting.Report(string.Format("Error configuring Job ID {0}", nextJob.JobId), ex);
                            nextJob.Invalid = true; // Don't report more than once
                            continue;
                        }

                        // 2. Register the job with the job host
                        _runningJobs.Add(currentJob);
                        try
                        {
                            JobHost.Instance.RegisterJob(currentJob);
                        }
                        catch (JobHostShutdownException ex)
                        {
                            // The job was already added to _runningJobs before this, and stays
                            // there because Completed was never wired.
                            break; // Stop trying to register more jobs, the host is shutting down.
                        }

                        // Wire in the handling for Job Completion to remove it from the running jobs list.
                        currentJob.Completed += new EventHandler<ResultEventArgs>(currentJob_Completed);

                        // 3. Schedule the job to be executed
                        _countJobsStarted++;
                        // Each job runs on its own pool task so the dispatcher never waits on a
                        // job.
                        currentJob.JobTask = Task.Run(() =>
                        {
                            try
                            {
                                currentJob.Run();
                            }
                            catch (Exception ex)
                            {
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Raised on the job's own thread. It removes the job and re-queues any request that
        /// arrived while it was running.
        /// </summary>
        private void currentJob_Completed(object sender, EventArgs e)
        {
            _countJobsCompleted++;

            IJob finishedJob = sender as IJob;
            lock (_jobLock)
            {
                if (_runningJobs.Any(j => j == finishedJob))
                {
                    _runningJobs.Remove(finishedJob);
                }

                // See if this job needs re-queueing ('ahead of time' as there's another run already about to fire). These are jobs that got an 'Already Running' error.
                JobSchedule js = _repeatJobs.FirstOrDefault(j => j.JobId == finishedJob.JobId);
                if (js != null)
                {
                    _repeatJobs.Remove(js);
                    QueueJob(js);
                }

            }

            // Ensure that the user/job scheduler presenter is notified a job is has finished but NOT not on the timer thread and not on the main thread.
            if (JobFinished != null)
                JobFinished(sender, e);
        }

        public event EventHandler JobFinished;

        #endregion

    }


}
