using System;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SolriVex.Jobs
{
    /// <summary>
    /// Base for scheduled jobs: it keeps a streamed XML log and result, writes one JobLog row per
    /// run, and raises Completed once the run is over.
    /// </summary>
    public abstract class BaseJob : IJob
    {
        #region BaseJob Properties

        private object _logLock = new object();
        private JobLog _jobLog;
        /// <summary>
        /// All log and result writes go through _logLock, since Log may be called from the job's
        /// task while GetResultDetails is read from another thread.
        /// </summary>
        private XElement _xEleDetails =
            new XElement("Details",
                new XElement("Logs"),
                new XElement("Result"));

        public int JobId { get; set; } // The database Id of the job, not this job log.
        public Task JobTask { get; set; } // The task that has actually started the job as an awaitable.
        public bool PersistJob { get; set; } // This is to be used if the job should only complete once is has been cancelled, it is used to determine whether to report a job as complete or not.
        protected bool _cancellationRequested = false;
        protected string _userId = "";

        protected IJobDataService _jobDataService;

        protected bool _unknownCompletion = false;

        protected DateTime _startTime = DateTime.Now;
        DateTime _initialiseTime = DateTime.Now;

        #endregion


        #region BaseJob Public Methods

        public virtual void Configure(int jobId, string detailsXml, string userId, IJobDataService jobDataService)
        {
            JobId = jobId;
            _userId = userId;
            _jobDataService = jobDataService;
        }

        /// <summary>
        /// Runs InnerRun on the calling thread. Any exception is logged at severity 5 and counted
        /// as a failed run; it never escapes this method.
        /// </summary>
        public virtual void Run()
        {
            _initialiseTime = _startTime = DateTime.Now;
            BeginJobLog();
            Log("Start", 1);

            bool bSuccess = false;
            
            try
            {
                InnerRun();
                bSuccess = true;
            }
            catch (Exception ex)
            {
                Log("Job Failure", 5, ex);
                bSuccess = false;
            }

            // If not to be Persisted then complete whether successful or not
            if (PersistJob == false)
            {
                if (bSuccess && _unknownCompletion == false)
                    Log("Complete", 1);
                           
                EndJobLog();
                OnCompleted();
            }

            // If to be Persisted then complete only if exited successfully, and was not cancelled. Otherwise this is deal with when Stop is called.
            if (PersistJob)
            {
                if (bSuccess == true && _unknownCompletion == false)
                {
                    Log("Complete", 1);
                    EndJobLog();
                    OnCompleted();
                }
                else if (bSuccess == false)
                {
                    EndJobLog();
                    OnCompleted();
                }
            }

        }

        /// <summary>
        /// Stop only sets _cancellationRequested; InnerRun has to check that flag itself. Completed
        /// is raised here only when _unknownCompletion is true.
        /// </summary>
        public virtual void Stop(bool immediate)
        {
            // BeginJobLog does nothing when a log already exists, so calling it again here is
            // harmless.
            if (_jobLog == null) BeginJobLog(); // Do this in case Job was cancelled before even starting the job.
            
            Log("Cancellation Requested", 1);
            _cancellationRequested = true;

            // If unknown completion just notify job has completed but ended in an unknown state, otherwise it will have played its Completed event.
            if (_unknownCompletion)
            {
                Log("Cancelled", 1);
                    EndJobLog();
                    OnCompleted();
            }
        }

        #endregion

        #region BaseJob Protected Methods

        protected abstract void InnerRun();

        /// <summary>
        /// This takes _logLock, which is re-entrant for the same thread, so EndJobLog can call it
        /// while already holding the lock.
        /// </summary>
        public string GetResultDetails() // Returns the info detail (streaming logs and final results)
        {
            lock (_logLock)
            {
                return _xEleDetails.ToString(SaveOptions.DisableFormatting);
            }
        }

        /// <summary>
        /// Severity runs from 1 to 5, matching JobSeverity. The time is recorded without a date, so
        /// an entry cannot be placed in order across midnight.
        /// </summary>
        protected void Log(string message, int severity, Exception exception = null) // Logs the progress of the job.
        {
            XElement xEleLog = new XElement("Log",
                new XAttribute("Severity", severity),
                new XElement("Time", DateTime.Now.ToString("HH:mm:ss")),
                new XElement("Message", message));

            if (exception != null)
                xEleLog.Add(new XElement("Exception", exception.ToString()));

            lock (_logLock)
            {
                _xEleDetails.Element("Logs").Add(xEleLog);
            }
        }

        /// <summary>
        /// Kinds of log entry, each kept at the JobSeverity of the same weight.
        /// </summary>
        public enum ErrorLogType
        {
            Info = JobSeverity.Low,
            Notice = JobSeverity.LowModerate,
            Warning = JobSeverity.Moderate,
            Error = JobSeverity.ModerateSevere,
            Critical = JobSeverity.Severe
        }

        protected void Log(string message, ErrorLogType type, Exception exception)
        {
            Log(message, (int)type, exception);
        }

        protected void SetResult(string result)
        {
            lock (_logLock)
            {
                _xEleDetails.Element("Result").Value = result;
            }
        }

        public event System.EventHandler<ResultEventArgs> Completed;
        protected void OnCompleted(string result = null)
        {
            if (Completed != null)
                Completed(this, new ResultEventArgs() { Result = result});
        }

        #endregion

        #region Joblog Handling

        /// <summary>
        /// Each run writes one JobLog row. If AddJobLog throws, Id stays 0 and EndJobLog skips the
        /// database update.
        /// </summary>
        protected void BeginJobLog()
        {
            lock (_logLock)
            {
                if (_jobLog == null)
                {
                    _startTime = DateTime.Now;
                    _jobLog = new JobLog()
                    {
                        JobId = this.JobId,
                        Start = _startTime,
                        Status = JobStatus.Running, // Running
                        ActDate = _startTime,
                        ActUser = _userId,
                        ResNo = _userId
                    };

                    // Log takes _logLock again on this same thread, which the re-entrant lock
                    // allows.
                    Log(string.Format("Initialise time: {0}", _initialiseTime.ToString("dd/MM/yy HH:mm:ss")), 1);
                    try
                    {
                        _jobLog.Id = _jobDataService.AddJobLog(_jobLog);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Clears the in-memory log even when the database update fails, so the next run starts
        /// with empty Logs and Result.
        /// </summary>
        protected void EndJobLog()
        {
            lock (_logLock)
            {
                if (_jobLog != null)
                {
                    try
                    {
                        // An Id of 0 means AddJobLog failed or never ran, so there is no row to
                        // update.
                        if (_jobLog.Id > 0)
                        {
                            _jobLog.Status = JobStatus.Complete; // Complete
                            _jobLog.Details = GetResultDetails();
                            _jobLog.End = DateTime.Now;
                            _jobDataService.UpdateJobLog(_jobLog);

                            // Prunes old rows for this job and user after the update. The keep
                            // count is decided by the data service.
                            _jobDataService.DeleteExcessLogs(_jobLog.JobId, _jobLog.ResNo);

                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    WipeLog(); // Clean up Job's log and Result.
                    _jobLog = null;
                }
            }
        }
        private void WipeLog()
        {
            lock (_logLock)
            {
                _xEleDetails.Element("Logs").RemoveNodes();
                _xEleDetails.Element("Result").RemoveNodes();
            }
        }

        #endregion
    }
}
