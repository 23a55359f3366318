namespace SolriVex.Indexing
{
    using System;
    using System.IO;
    using System.Net;
    using System.Web;
    using System.Web.Security;
    using System.Linq;
    using System.Threading;
    using System.Diagnostics;
    using System.Data.SqlClient;
    using NLog;
    using Nest;
    using Newtonsoft.Json;
    using System.Threading.Tasks;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;
    using SolriVex.Indexing.Elasticsearch.DataTypes;
    using SolriVex.Indexing.Repositories;
    using SolriVex.Indexing.Retry;
    using SolriVex.Indexing.SqlTypes;
    using SolriVex.ServiceHosting;

    /// <summary>
    ///     Contains the logic that performs the indexing of documents.
    /// </summary>
    public class IndexingJob : IDisposable
    {
        private const int STOP_TIMEOUT = (5 * 1000);
        private const int JOB_DATA_FETCH_SIZE = 200;
        private const long BUFFER_SIZE_LIMIT = 20000000;
        private const long MAX_BUFFER_SIZE_LIMIT = 104857600; //100 MB, supposedly at least this much is allowed per request by ElasticSearch
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private static readonly object _lock = new object();
        private static IndexingJob _jobInstance = null;
        private SolriVex.ServiceHosting.ServiceHost _host;
        private IIndexingJobRepository _jobRepo;
        private IIndexingConfigRepository _configRepo;
        private SqlRowVersion _nextRowVer = SqlRowVersion.StartingVersion();
        private int _documentsIndexed;
        private int _documentsToBeIndexed;
        private long _documentsInIndex;
        private Stopwatch _watch;
        private ElasticClient _esClient;
        private IndexingConfig _indexingConfig;
        private CancellationTokenSource _cancel = new CancellationTokenSource();
        private ManualResetEvent _pause = new ManualResetEvent(true);
        private ManualResetEvent _stopped = new ManualResetEvent(false);
        private CancellationTokenRegistration _resumeRegistration;
        private CancellationTokenRegistration _stopRegistration;
        private object _lockObj = new object();
        private bool _disposed = false;

        /// <summary>
        ///     Singleton instance.
        /// </summary>
        /// <remarks>
        ///     All access to the instance should be guarded with a lock.
        /// </remarks>
        public static IndexingJob Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_jobInstance == null)
                    {
                        _jobInstance = new IndexingJob(ServiceHost.Instance, IndexingRepositoryFactory.GetIndexingJobRepository(), IndexingRepositoryFactory.GetIndexingConfigRepository());
                    }

                    return _jobInstance;
                }
            }
        }

        /// <summary>
        /// Starts a new IndexingJob, and assign it to the singleton <see cref="Instance"/>
        /// </summary>
        /// <remarks>
        /// All access to the singleton <see cref="Instance"/> should be guarded with a lock.
        /// </remarks>
        /// <returns>The newly started <see cref="IndexingJob"/></returns>
        public static IndexingJob StartNew()
        {
            lock (_lock)
            {
                if (_jobInstance != null)
                {
                    // The old instance is disposed only once its loop has exited within the
                    // 5-second wait.
                    if (!_jobInstance.Stop(STOP_TIMEOUT))
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug(string.Format("Could not start new indexing job because existing job did not stop within the specified timeout of {0}ms.", STOP_TIMEOUT));
                        }
                        throw new TimeoutException(string.Format("Could not start new indexing job because existing job did not stop within the specified timeout of {0}ms.", STOP_TIMEOUT));
                    }
                    _jobInstance.Dispose();
                    _jobInstance = null;
                }
            }

            // Instance is read outside the lock, so a concurrent caller could receive the same
            // instance. Start's Created check rejects a second run.
            var indexingJob = IndexingJob.Instance;
            indexingJob._host.DoWork(indexingJob.Start).ContinueWith(t => IndexingJob.HandleTaskException(t), TaskContinuationOptions.OnlyOnFaulted);
            if (log.IsDebugEnabled) { log.Debug("IndexingJob Started"); }
            return indexingJob;
        }

        private static void HandleTaskException(Task t)
        {
            if (t.IsFaulted && log.IsErrorEnabled)
            {
                if (t.Exception != null)
                {
                    //Write out full error so we don't lose the information about which thread the error originated from.
                    log.Error(string.Format("Indexing job ended with unexpected error: {0}", t.Exception.Flatten().InnerException.Message), t.Exception);
                }
                else
                {
                    log.Error("Indexing job ended with an unexpected, unknown error.");
                }
            }
        }

        /// <summary>
        ///     Represents the current status of an IndexingJob.
        /// </summary>
        public IndexingJobStatus Status { get; private set; }

        /// <summary>
        /// Returns true if the indexing job is currently in a running state.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                if (log.IsDebugEnabled) { log.Debug("ElasticSearch IsRunning Status: " + Status.ToString()); }

                return (Status == IndexingJobStatus.Connecting || Status == IndexingJobStatus.Created || Status == IndexingJobStatus.Idle
                    || Status == IndexingJobStatus.Indexing || Status == IndexingJobStatus.Starting);
            }
        }

        /// <summary>
        /// Details regarding the last error that occured on this indexing job. 
        /// If the job was stopped or completed without error, this will be null.
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        ///     Initializes a new instance of the IndexingJob class.
        /// </summary>
        /// <param name="host">Host that runs the job.</param>
        /// <param name="jobRepo">Repository supplying the data to index.</param>
        /// <param name="configRepo">Repository supplying the indexing configuration.</param>
        public IndexingJob(SolriVex.ServiceHosting.ServiceHost host, IIndexingJobRepository jobRepo, IIndexingConfigRepository configRepo)
        {
            // The OR adds TLS 1.2 and keeps the protocols already enabled for the whole process.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            Status = IndexingJobStatus.Created;
            _host = host;
            _jobRepo = jobRepo;
            _configRepo = configRepo;

            if (log.IsDebugEnabled) { log.Debug(string.Format("IndexingJob Status=Created, _host={0}, _jobRepo={1}, _configRepo={2}", host.ToString(), jobRepo.ToString(), configRepo.ToString())); }
        }

        /// <summary>
        ///     Cleans up and allocated resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        ///     Disposes the wait handles, cancellation source and registrations.
        /// </summary>
        /// <param name="disposing">
        ///     <B>true</B> to dispose managed and unmanaged resources, or <B>false</B> to dispose only unmanaged
        ///     resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (log.IsDebugEnabled) { log.Debug(string.Format("IndexingJob Dispose. disposing = {0}", disposing)); }

            if (_disposed)
                return;

            if (disposing)
            {
                //Unregister from CancellationToken.
                _resumeRegistration.Dispose();
                _stopRegistration.Dispose();
                if (_pause != null)
                {
                    _pause.Dispose();
                    _pause = null;
                }
                if (_cancel != null)
                {
                    _cancel.Dispose();
                    _cancel = null;
                }
                if(_stopped != null)
                {
                    _stopped.Dispose();
                    _stopped = null;
                }
                
            }
            _disposed = true;
        }

        /// <summary>
        ///  Retrieves statistics to describe the current state of the indexing job.
        /// </summary>
        /// <returns><see cref="IndexingJobStats"/> representing the state of the current job.</returns>
        public IndexingJobStats GetStats()
        {
            return new IndexingJobStats
            {
                Status = Status,
                RunTime = _watch == null ? new TimeSpan(0) : _watch.Elapsed,
                NextRowVer = _nextRowVer.ToString(),
                DocumentsIndexed = _documentsIndexed,
                DocumentsToBeIndexed = _documentsToBeIndexed,
                DocumentsInIndex = _documentsInIndex,
                Error = Error == null ? string.Empty : Error.GetBaseException().Message
            };
        }

        /// <summary>
        ///     Starts the indexing process and handles the jobs until <see cref="Stop" />
        ///     is called on the current instance (<see cref="Instance" />) or the process
        ///     raises an unhandled exception.
        /// </summary>
        /// <param name="ct">CancellationToken to support external cancellation.</param>
        public void Start(CancellationToken ct)
        {
            lock (_lockObj)
            {
                if (Status != IndexingJobStatus.Created)
                {
                    if (log.IsDebugEnabled) { log.Debug("IndexingJob Start. Job status is not Created"); }
                    throw new InvalidOperationException(string.Format("Can only run IndexingJob if its status is 'Created'. Its current status is '{0}'.", this.Status));
                }
                Status = IndexingJobStatus.Starting;
                _resumeRegistration = ct.Register(() => Resume());
                // Cancelling the host token both un-pauses and stops the job. Registrations are
                // disposed in Dispose.
                _stopRegistration = ct.Register(() => Stop(STOP_TIMEOUT));
            }

            _watch = Stopwatch.StartNew();
            try
            {
                //Keep looping until stopped
                while (!PauseCancelCheck())
                {
                    try
                    {
                        LoadConfiguration();

                        if (!_indexingConfig.UseElasticSearchForIndexing)
                        {
                            //If elasticsearch is not being used for indexing, there's nothing to do and we can just exit.
                            if (log.IsDebugEnabled) { log.Debug("Configuration indicates Elasticsearch indexing is not enabled."); }
                            // Returning here still runs the finally block, so Status becomes
                            // Stopped and _stopped is set.
                            return;
                        }
                        log.Info("Indexing job is starting");

                        var sm = new SolriVex.PracticeManagement.ApplicationService.Systems.SystemManager();
                        if (!sm.CheckIfModuleIsLicensed("DMA"))
                        {
                            if (log.IsDebugEnabled) { log.Debug("IndexingJob Start. Licence not enabled"); }

                            throw new ApplicationException(
                                @"Cannot start indexing job because the ""DMA - Advanced Document Management"" module is not licensed.");
                        }

                        if (string.IsNullOrWhiteSpace(_indexingConfig.ElasticSearchIndexName))
                        {
                            if (log.IsDebugEnabled) { log.Debug("IndexingJob Start. No index name specified"); }

                            throw new ApplicationException(
                                "Cannot start indexing job, there is no index name specified in parameters. Note that changing database type (e.g. copying Production to Training) will clear the index name to avoid interaction with the wrong index.");
                        }

                        var indexExists = PingElasticsearch();
                        if (indexExists)
                        {
                            if (log.IsDebugEnabled) { log.Debug("Ping Succeeded."); }

                            ConfigureIndex();
                            if (log.IsDebugEnabled) { log.Debug("ConfigureIndex Succeeded."); }

                            IndexingLoop();
                            if (log.IsDebugEnabled) { log.Debug("IndexingLoop Succeeded."); }

                        }
                    }
                    catch (Exception ex)
                    {
                        if (log.IsErrorEnabled)
                        {
                            // The message says 5 seconds because the sleep below reuses
                            // STOP_TIMEOUT (5,000 ms).
                            log.Error(ex, string.Format("Unexpected indexing error. Indexing job will resume in 5 seconds. Error: {0}", ex.Message));
                        }
                        Thread.Sleep(STOP_TIMEOUT);
                    }
                }
                log.Info("Indexing job has stopped");
            }
            finally
            {
                // Setting _stopped releases the Stop and StartNew callers that are waiting with a
                // timeout.
                Status = IndexingJobStatus.Stopped;
                _stopped.Set();
            }           
        }

        /// <summary>
        /// Requests that the job should stop processing, and optionally waits for it to exit completely for a given timeout.
        /// </summary>
        /// <param name="timeout">Allow a timeout </param>
        /// <returns>True if the job exited within the timeout or had not been started; otherwise false.</returns>
        public bool Stop(int timeout = STOP_TIMEOUT)
        {
            if (log.IsDebugEnabled) { log.Debug("Stop"); }

            //Un-pause.
            _pause.Set();
            //Request cancellation.
            _cancel.Cancel();
            //Wait until the job has actually exited, or until the timeout expires
            return _stopped.WaitOne(timeout) || Status == IndexingJobStatus.Created;
        }
        
        /// <summary>
        /// Pause processing. This will wait for the current iteration to complete, then it will block waiting for the job to be resumed.
        /// </summary>
        public void Pause()
        {
            if (log.IsDebugEnabled) { log.Debug("Pause"); }

            _pause.Reset();
        }

        /// <summary>
        /// Un-pause processing.
        /// </summary>
        public void Resume()
        {
            if (log.IsDebugEnabled) { log.Debug("Resume (un-pause)"); }

            _pause.Set();
        }
        
        /// <summary>
        /// Load configuration from database.
        /// </summary>
        private void LoadConfiguration()
        {
            if (log.IsDebugEnabled) { log.Debug("LoadConfiguration"); }
            _indexingConfig = _configRepo.Get();

            // repopulate elasticsearch uri in case the address has changed
            _esClient = IndexingRepositoryFactory.GetEsClient();
        }
        
        private bool PingElasticsearch()
        {
            if (log.IsDebugEnabled) { log.Debug("IndexingJob Pinging ElasticSearch"); }

            if (_indexingConfig == null || _esClient == null || _watch == null)
            {
                if (log.IsDebugEnabled) { log.Debug("IndexingJob Ping. Configuration not loaded."); }
                throw new InvalidOperationException("Can not ping Elasticsearch before configuration has been loaded.");
            }
            Status = IndexingJobStatus.Connecting;
            var pingFailWatch = Stopwatch.StartNew();
            var pingWatch = Stopwatch.StartNew();

            if (log.IsDebugEnabled) { log.Debug("PingElasticsearch.Pre-Retry."); }

            // First stage: 10 attempts, 6 s apart (about a minute). Second stage: unlimited
            // attempts every 60 s until a ping succeeds or the job is cancelled.
            var pingSucceeded = RetryLooper.Retry(
                (RetryLoopState state) =>
                {
                    try 
                    {
                        if (log.IsDebugEnabled) { log.Debug("PingElasticsearch.Pre-Ping Command."); }
                        var pingResult = _esClient.Ping();
                        if (log.IsDebugEnabled) { log.Debug("PingElasticsearch.Post-Ping Command."); }
                        if (pingResult.IsValid)
                        {                            
                            log.Info("Indexing job successfully connected to Elasticsearch server at {0}", _indexingConfig.ElasticSearchAddress);
                            return;
                        }
                        else
                        {
                            if (log.IsDebugEnabled) { log.Debug(string.Format("Indexing job failed to ping Elasticsearch server at {0}", _indexingConfig.ElasticSearchAddress)); }
                            // An invalid ping response without an exception asks RetryLooper to
                            // try again.
                            state.ForceRetry = true;
                        }
                    }
                    catch(Exception e)
                    {
                        // An exception from Ping is logged and swallowed, so ActionFail sees no
                        // error for it. Whether that counts as success depends on RetryLooper.
                        log.Info(e, "Indexing job Ping Exception.");
                        return;
                    }
                },
                _cancel.Token,
                //First retry ten times, six seconds apart.
                new RetryLoopConfig
                {
                    RetryLimit = 10,
                    RetryPauseMilliseconds = 6000,
                    ActionFail = (state) =>
                    {
                        if (log.IsDebugEnabled) { log.Debug("PingElasticsearch. Inside RetryLoopConfig 1."); }
                        if (state.Error is WebException || state.Error is HttpException)
                        {
                            if (log.IsDebugEnabled) { log.Debug(state.Error, string.Format("Indexing job failed to ping Elasticsearch server at {0}", _indexingConfig.ElasticSearchAddress)); }
                            if (state.LastTry && log.IsWarnEnabled)
                            {
                                log.Warn("Indexing job has been unable to reach Elasticsearch server at {0} for {1} seconds", _indexingConfig.ElasticSearchAddress, (int)pingWatch.Elapsed.TotalSeconds);
                            }
                        }
                        else
                        {
                            throw state.Error;
                        }
                    }
                },
                //Then keep pinging every minute indefinitely.
                new RetryLoopConfig
                {
                    RetryLimit = -1,
                    RetryPauseMilliseconds = 60000,
                    ActionFail = (state) =>
                    {
                        if (log.IsDebugEnabled) { log.Debug("PingElasticsearch. Inside RetryLoopConfig 2."); }
                        if (state.Error is WebException || state.Error is HttpException)
                        {
                            if (log.IsDebugEnabled) { log.Debug(state.Error, string.Format("Indexing job failed to ping Elasticsearch server at {0}", _indexingConfig.ElasticSearchAddress)); }
                            if (log.IsWarnEnabled)
                            {
                                // Warnings are limited to one per ten minutes. pingWatch keeps
                                // counting total downtime, while pingFailWatch measures the
                                // interval between warnings.
                                if (pingFailWatch.Elapsed.TotalMinutes >= 10)
                                {
                                    pingFailWatch.Restart();
                                    log.Warn("Indexing job has been unable to reach Elasticsearch server at {0} for {1} minutes", _indexingConfig.ElasticSearchAddress, (int)pingWatch.Elapsed.TotalMinutes);
                                }
                            }
                            
                        }
                        else
                        {
                            throw state.Error;
                        }
                    }
                });

            if (log.IsDebugEnabled) { log.Debug("PingElasticsearch. Pre pingFailWatch.Stop()."); }
            pingFailWatch.Stop();
            return pingSucceeded;
        }


        private void ConfigureIndex()
        {
            if (_indexingConfig == null || _esClient == null)
            {
                throw new InvalidOperationException("Can not configure Elasticsearch index before configuration has been loaded.");
            }

            //CAVEAT - If index already exists, any mapping will be ignored. Make sure the first time any index is created on a
            //database it uses the settings in this block. You cannot change settings on an existing index.
            if (!_esClient.Indices.Exists(_indexingConfig.ElasticSearchIndexName).Exists)
            {
                if (log.IsDebugEnabled) { log.Debug("Creating index"); }
                _esClient.Indices.Create(_indexingConfig.ElasticSearchIndexName, c =>
                    c.Map<FolioDocument>(m => m.Properties(p =>
                        p.Keyword(k => k.Name("lowercase").Normalizer("lowercase")).Text(t => t.Name("lowercase").Analyzer("lowercase")))));
            }

            if (log.IsDebugEnabled) { log.Debug("IndexingJob ConfirgureIndex. Configuration complete"); }
        }

        private bool PauseCancelCheck()
        {
            // Non-blocking probe: WaitOne(0) returns false only when Pause has reset the event.
            // The status before the pause is restored afterwards.
            if (!_pause.WaitOne(0))
            {
                log.Info("Indexing job is paused");
                var status = Status;
                Status = IndexingJobStatus.Paused;
                //This blocks until we are un-paused.
                _pause.WaitOne();
                Status = status;
                log.Info("Indexing job is resuming");
            }

            // Cancellation is checked after any pause, and Stop sets _pause, so a stop always
            // releases a paused loop.
            return _cancel.Token.IsCancellationRequested ? true : false;
        }

        /// <summary>
        ///     Fetches the folio changes still to be indexed and sends them to Elasticsearch
        ///     until the job is cancelled.
        /// </summary>
        private void IndexingLoop()
        {
            if (log.IsDebugEnabled) { log.Debug("IndexingJob IndexingLoop. Starting index loop..."); }

            var jobDataQueue = new Queue<IndexingJobData>();
            // The starting position comes from the tracking table on every entry to the loop, so a
            // restart resumes after the last successful bulk request. If the read throws, the
            // exception goes to the retry catch in Start.
            _nextRowVer = SqlRowVersion.FromHexString(this.GetFolioNextIndex());
            if (log.IsDebugEnabled) { log.Debug(string.Format("Next row version is {0}", _nextRowVer)); }

            while (!PauseCancelCheck())
            {
                Status = IndexingJobStatus.Indexing;

                // Both the batch and the remaining count are keyed on _nextRowVer, which only
                // moves forward in SendIndexJobsToElasticSearch after a bulk request with no item
                // errors. A failed batch is therefore fetched again on the next pass.
                jobDataQueue = GetJobDataQueue(JOB_DATA_FETCH_SIZE, _nextRowVer.Value);
                if (_cancel.Token.IsCancellationRequested) { break; }
                _documentsToBeIndexed = _jobRepo.GetJobDataCountRemaining(_nextRowVer.Value);
                _documentsInIndex = _esClient.Count<FolioDocument>().Count;
                if (log.IsDebugEnabled) { log.Debug(string.Format("Fetched {0} documents for indexing, {1} still to be indexed", jobDataQueue.Count, _documentsToBeIndexed)); }

                if (jobDataQueue.Count == 0)
                {
                    if (log.IsDebugEnabled) { log.Debug(string.Format("JobData Count = 0, Waiting...")); }
                    Status = IndexingJobStatus.Idle;
                    // While idle, the job waits IndexingLag milliseconds or until cancellation,
                    // whichever comes first, so Stop does not have to wait out the full lag.
                    _cancel.Token.WaitHandle.WaitOne(_indexingConfig.IndexingLag);
                    if (PauseCancelCheck()) { break; }
                    continue;
                }
                else
                {
                    Status = IndexingJobStatus.Indexing;
                }

                List<IndexingJobData> indexingBuffer = new List<IndexingJobData>();

                while (jobDataQueue.Count > 0)
                {
                    if (log.IsDebugEnabled) { log.Debug(string.Format("Second loop...")); }
                    if (PauseCancelCheck()) { break; }

                    var docJob = jobDataQueue.Dequeue();

                    // A folio with no DMS server skips text extraction and is indexed with its
                    // database fields only. A false return ends the whole loop, and the outer
                    // Start loop then reconnects and resumes from the row version last stored in
                    // the tracking table.
                    if (!string.IsNullOrEmpty(docJob.DmsServer) && !GetFolioAttachmentText(docJob))
                    {
                        return;
                    }

                    // The buffer size is recomputed by summing every buffered job on each pass, so
                    // the cost grows with the buffer length. JOB_DATA_FETCH_SIZE caps it at 200
                    // items per batch.
                    var bufferEstimatedSize = indexingBuffer.Sum(b => b.RequestSizeEstimate);
                    // Flush rule: below BUFFER_SIZE_LIMIT (20,000,000) the job is only appended.
                    // Between that and MAX_BUFFER_SIZE_LIMIT (104,857,600) the buffer is sent.
                    // Example: a buffer of 19,000,000 plus a job of 2,000,000 gives 21,000,000, so
                    // the buffer is sent and the job starts a new buffer.
                    if (bufferEstimatedSize + docJob.RequestSizeEstimate > BUFFER_SIZE_LIMIT)
                    {
                        if (bufferEstimatedSize + docJob.RequestSizeEstimate < MAX_BUFFER_SIZE_LIMIT)
                        {
                            // An empty buffer means this one job alone is over 20,000,000 but
                            // under the maximum, so it goes out as a request of its own.
                            if (indexingBuffer.Count == 0)
                            {
                                indexingBuffer.Add(docJob);
                                SendIndexJobsToElasticSearch(indexingBuffer);
                                UpdateRowStatuses(indexingBuffer, "Folio indexed");
                                indexingBuffer.Clear();

                            }
                            else
                            {
                                SendIndexJobsToElasticSearch(indexingBuffer);
                                UpdateRowStatuses(indexingBuffer, "Folio indexed");
                                indexingBuffer.Clear();
                                indexingBuffer.Add(docJob);
                            }
                        }
                        else
                        {
                            // When the total reaches MAX_BUFFER_SIZE_LIMIT, the jobs already
                            // buffered are sent. The current docJob starts a new buffer if it fits
                            // under the maximum alone, otherwise it is reported as not indexed.
                            SendIndexJobsToElasticSearch(indexingBuffer);
                            UpdateRowStatuses(indexingBuffer, "Folio indexed");
                            indexingBuffer.Clear();
                            if (docJob.RequestSizeEstimate < MAX_BUFFER_SIZE_LIMIT)
                            {
                                indexingBuffer.Add(docJob);
                            }
                            else
                            {
                                if (log.IsDebugEnabled) { log.Debug("IndexingJob IndexingLoop. Buffer size exceeded, folio(s) not indexed."); }
                                UpdateRowStatuses(new List<IndexingJobData> { docJob }, "Buffer size exceeded, folio not indexed");
                            }
                        }

                    }
                    else
                    {
                        indexingBuffer.Add(docJob);
                    }

                }

                // Jobs left over after the batch are sent as one request, under the same
                // MAX_BUFFER_SIZE_LIMIT check.
                if (indexingBuffer.Count > 0)
                {
                    if (indexingBuffer.Sum(b => b.RequestSizeEstimate) < MAX_BUFFER_SIZE_LIMIT)
                    {
                        // Here the status log comes before the send. If the send throws, the rows
                        // will already have been logged as indexed.
                        UpdateRowStatuses(indexingBuffer, "Folios indexed");
                        SendIndexJobsToElasticSearch(indexingBuffer);
                        indexingBuffer.Clear();
                    }
                    else
                    {
                        if (log.IsDebugEnabled) { log.Debug("IndexingJob IndexingLoop. Buffer size exceeded, folios not indexed."); }
                        UpdateRowStatuses(indexingBuffer, "Buffer size exceeded, folios not indexed");
                        indexingBuffer.Clear();
                    }
                }
            }
        }

        private Queue<IndexingJobData> GetJobDataQueue(int maxRecords, ulong nextRowVer)
        {
            const int INFO_ERR_INTERVAL_SEC = 30;
            const int ERROR_ERR_INTERVAL_SEC = 120;
            const int MILLISEC_TO_SKIP_BEFORE_RETRY = 1000 * 5;

            var infoErrStopwatch = Stopwatch.StartNew();
            var lastInfoErrSec = 0D;
            var lastErrorErrSec = 0D;

            Queue<IndexingJobData> jobDataQueue;

            //Keep retrying until the folio data can be fetched or the job is cancelled.
            while (true)
            {
                try
                {
                    jobDataQueue = new Queue<IndexingJobData>(_jobRepo.GetJobData(maxRecords, nextRowVer));
                    break;
                }
                catch (Exception ex)
                {
                    string msg;
                    // Below two minutes the message reports seconds. Above that it reports
                    // minutes.
                    if (infoErrStopwatch.Elapsed.TotalMinutes > 2)
                    {
                        if (log.IsDebugEnabled) { log.Debug(string.Format("IndexingJob GetJobDataQueue. Unable to fetch folio data from SQL for {0:n0} minute(s)", infoErrStopwatch.Elapsed.TotalMinutes)); }
                        msg = string.Format("Indexing job has been unable to fetch folio data from SQL for {0:n0} minute(s).", infoErrStopwatch.Elapsed.TotalMinutes);
                    }
                    else
                    {
                        if (log.IsDebugEnabled) { log.Debug(string.Format("IndexingJob GetJobDataQueue. Unable to fetch folio data from SQL for {0:n0} seconds.", infoErrStopwatch.Elapsed.TotalSeconds)); }
                        msg = string.Format("Indexing job has been unable to fetch folio data from SQL for {0:n0} seconds.", infoErrStopwatch.Elapsed.TotalSeconds);
                    }
                    msg += " Last error: " + ex.GetBaseException().Message;

                    // Throttling: an Error is logged at most every 120 s and a Warn at most every
                    // 30 s in between. An Error also resets the Warn timer.
                    if ((infoErrStopwatch.Elapsed.TotalSeconds - lastErrorErrSec) >= ERROR_ERR_INTERVAL_SEC)
                    {
                        if (log.IsErrorEnabled) { log.Error(ex, msg); }
                        lastErrorErrSec = infoErrStopwatch.Elapsed.TotalSeconds;
                        lastInfoErrSec = infoErrStopwatch.Elapsed.TotalSeconds;
                    }
                    else if ((infoErrStopwatch.Elapsed.TotalSeconds - lastInfoErrSec) >= INFO_ERR_INTERVAL_SEC)
                    {
                        if (log.IsWarnEnabled) { log.Warn(ex, msg); }
                        lastInfoErrSec = infoErrStopwatch.Elapsed.TotalSeconds;
                    }
                }

                if (_cancel.Token.WaitHandle.WaitOne(MILLISEC_TO_SKIP_BEFORE_RETRY))
                {
                    return new Queue<IndexingJobData>();
                }
            }
            return jobDataQueue;
        }

        private void SendIndexJobsToElasticSearch(List<IndexingJobData> indexJobs)
        {
            if (indexJobs == null || indexJobs.Count == 0)
            {
                return;
            }

            //Bulk index all documents
            BulkDescriptor request = new BulkDescriptor();

            foreach (var docJob in indexJobs)
            {
                if (docJob.Deleted)
                {
                    request.Delete<FolioDocument>(b => b.Document(docJob.DocumentToIndex));
                }
                else
                {
                    request.Index<FolioDocument>(b => b.Document(docJob.DocumentToIndex));
                }
            }

            if (log.IsDebugEnabled)
            {
                log.Debug(string.Format("Sending an index request to Elasticsearch. Estimated request size is {0:n0} bytes.", indexJobs.Sum(j => j.RequestSizeEstimate)));
            }

            BulkResponse indexResponse = null;

            const int retries = 3;
            const int waitforRetryMs = STOP_TIMEOUT;

            //Occasionally sending a large amount of data to ES fails on the first try; retry a couple times, trying to prevent
            //the entire indexing job from failing and causing downtime, if this fails on the last retry the error will
            //bubble up from here and this is expected.

            for (int i = 0; i <= retries; i++)
            {
                try
                {
                    // A response returned without an exception ends the retry loop at the break
                    // below, even if it reports item errors.
                    indexResponse = _esClient.Bulk(request);
                }
                catch (Exception ex)
                {
                    if (i == retries)
                    {
                        throw;
                    }

                    if (log.IsWarnEnabled)
                    {
                        log.Warn(ex, string.Format("Error sending documents to Elasticsearch for indexing. Will retry in {0:n0} seconds. Error: {1}", waitforRetryMs / 1000, ex.GetBaseException().Message));
                    }
                    Thread.Sleep(waitforRetryMs);

                    continue;
                }

                break;
            }

            //Assuming the request doesn't fail (which only really happens if it's badly formed),
            //each error is automatically logged, and it's up to us to fix the bad data.
            //This can happen if another process checks out a row and is processing it while we try to index here.

            if (indexResponse.Errors)
            {
                if (log.IsErrorEnabled)
                {
                    var text = "Error updating index.";

                    // ServerError.Error is dereferenced before the null-conditional check. The ?.
                    // on the next line only guards the second read.
                    if (indexResponse.ServerError != null && !string.IsNullOrEmpty(indexResponse.ServerError.Error.ToString()))
                    {
                        //ex.Response includes stack trace, don't include it in the log
                        text += " " + indexResponse.ServerError.Error?.ToString();
                    }

                    try
                    {
                        var docIds = string.Join(", ", indexJobs.Select(j => j.DocumentToIndex.Id));
                        text += " The following folios may need to be re-indexed: " + docIds;
                    }
                    catch
                    {
                        text += " Some folios may need to be re-indexed, but an error occured while fetching folio ids.";
                    }

                    log.Error(text);
                }

                return;
            }

            //Success

            _nextRowVer = indexJobs.Last().RowVer + 1;

            if (log.IsDebugEnabled) { log.Debug(string.Format("Indexed {0} records, took {1}ms, next row version is {2}", indexResponse.Items.Count(), indexResponse.Took, _nextRowVer)); }

            _documentsIndexed += indexResponse.Items.Count();
            // The new position is written only after a bulk request with no item errors.
            // UpdateFolioNextIndex swallows its own failures, so the in-memory and stored
            // positions can differ until the next success.
            this.UpdateFolioNextIndex(_nextRowVer.ToString());
        }

        public void UpdateFolioNextIndex(string nextRowVer)
        {
            try
            {
                using (var connection = SolriVex.Sql.SqlManager.CreateConnection(true))
                {
                    var statement = new SolriVex.Sql.Statements.StoredProcStatement("srvmfrt_rowver_update");
                    statement.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_next_row_ver", nextRowVer));

                    var cmdAS = statement.Command;
                    cmdAS.Connection = connection;
                    SolriVex.Sql.SqlManager.ExecuteNonQuery(cmdAS);
                    return;
                }
            }
            catch (Exception e)
            {
                // Failures are logged only at Debug level, so the stored position can fall behind
                // silently.
                log.Debug("UpdateFolioNextIndex " + e.Message);
            }
        }

        public string GetFolioNextIndex()
        {
            string retValue;
            using (SqlConnection connection = new SqlConnection(SolriVex.Sql.SqlManager.ConnectionString))
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT mfrt_row_ver FROM Matter_Folios_RowVer_Tracking";
                    connection.Open();
                    // The cast assumes the column is a hex string accepted by
                    // SqlRowVersion.FromHexString. A NULL result becomes null.
                    retValue = (string)command.ExecuteScalar();
                }
            }
            return retValue;
        }

        /// <summary>
        /// Fetches the text of the documents attached to the folio from its DMS and stores it on the document to index.
        /// </summary>
        /// <returns>True if getting the Attachment Text was successful. False if we encountered a critical exception (which suggests the Indexing process should pause).</returns>
        private bool GetFolioAttachmentText(IndexingJobData docJob)
        {
            // A missing DMS address is logged but returns true, so the folio is still indexed
            // without attachment text.
            if (string.IsNullOrWhiteSpace(docJob.DmsAddress))
            {
                if (log.IsErrorEnabled)
                {
                    log.Error($"Could not extract text from folio {docJob.DocumentToIndex.Id} for indexing because no address is specified for the associated DMS '{docJob.DmsServer}'");
                }

                return true;
            }

            if (!docJob.DmsFullTextEnabled)
            {
                //Full text is not enabled. This is not an error, just keep going as normal.
                return true;
            }

            string dmsAddress = docJob.DmsAddress;

            //Add the trailing slash if not already present
            if (!dmsAddress.EndsWith("/"))
            {
                dmsAddress += "/";
            }

            List<string> folioTextPages = new List<string>();

            //Fetch from DMS the content of all attached documents for the folio
            //and store the attachment text on the document to index.

            const int retries = 3;
            const int waitforRetryMs = STOP_TIMEOUT;

            //Retry a few times in case of transient communication errors with the DMS.

            for (int i = 0; i <= retries; i++)
            {
                var webRequest = WebRequest.CreateHttp($"{dmsAddress}api/folios/{docJob.DocumentToIndex.Id}/attachmenttext");
                // A new forms-authentication ticket with a 5-minute lifetime is created for each
                // attempt, so a retry never reuses an expired one.
                webRequest.Headers.Add("SolriVexAuth", FormsAuthentication.Encrypt(new FormsAuthenticationTicket("PROADM", true, 5)));

                try
                {
                    if (log.IsDebugEnabled) { log.Debug($"About to request folio {docJob.DocumentToIndex.Id} for indexing"); }

                    using (var tempResponse = webRequest.GetResponse())
                    {
                        using (var reader = new StreamReader(tempResponse.GetResponseStream()))
                        {
                            folioTextPages = JsonConvert.DeserializeObject<List<string>>(reader.ReadToEnd());
                        }
                    }

                    if (log.IsDebugEnabled) { log.Debug($"Indexing request for folio {docJob.DocumentToIndex.Id} completed"); }
                    break;
                }
                catch (WebException ex)
                {
                    // Protocol errors come from an HTTP status reply. Setting i to retries skips
                    // the remaining attempts and goes straight to the final-attempt handling.
                    if (ex.Status == WebExceptionStatus.ProtocolError)
                    {
                        //Not a transitory error (400 bad request, 401 unauthorized, 500 server error, etc.), don't need to retry
                        i = retries;
                    }

                    if (i == retries)
                    {
                        var statusResponse = ex.Response as HttpWebResponse;
                        bool fatal = ex.Status == WebExceptionStatus.ProtocolError && statusResponse != null
                            && (statusResponse.StatusCode == HttpStatusCode.BadGateway || statusResponse.StatusCode == HttpStatusCode.ServiceUnavailable);

                        if (log.IsErrorEnabled || fatal)
                        {
                            string additional;

                            if (ex.Status == WebExceptionStatus.ProtocolError)
                            {
                                var errorResponse = (HttpWebResponse)ex.Response;
                                additional = $"{(int)errorResponse.StatusCode} {errorResponse.StatusCode}";

                                //Try to fetch more info from the response content
                                try
                                {
                                    using (var errorReader = new StreamReader(errorResponse.GetResponseStream()))
                                    {
                                        dynamic jsonError;

                                        jsonError = JsonConvert.DeserializeObject(errorReader.ReadToEnd());

                                        string errorMessage = jsonError.Message;

                                        if (!string.IsNullOrWhiteSpace(errorMessage))
                                        {
                                            additional = errorMessage;
                                        }
                                    }
                                }
                                catch { } //Ignore errors, if we can't fetch the additional error info, no need to
                                          //let that get in the way...

                                additional = "DMS returned error response. " + additional;
                            }
                            else
                            {
                                additional = "Communication error from AppService to DMS. " + ex.GetBaseException().Message;
                            }

                            log.Error(string.Format("Error extracting text from folio {0} for indexing. {1} WebException.", docJob.DocumentToIndex.Id, additional), ex);

                            // Only 502 and 503 stop indexing. The check uses the response status
                            // code, and this block is entered for them even with error logging off.
                            if (fatal)
                            {
                                //Communication errors at this level are fatal, we cannot proceed with indexing (if we did, the folio
                                //content won't get indexed and if the folio text has already been in the index, the existing content
                                //will be wiped out). We must pause/abort the indexing process.
                                return false;
                            }
                        }

                        //Not a fatal error, and we've used up all our retries. We won't do anything here as we want the indexing to continue
                        //on with indexing other information for this folio and others, because the standard information we can
                        //index during a DMS connection problem is more valuable than skipping the entire folio(s).

                        break;
                    }
                }
                catch (Exception ex)
                {
                    if (i == retries)
                    {
                        if (log.IsErrorEnabled)
                        {
                            log.Error(ex, string.Format("Error extracting text from folio {0} for indexing. {1}", docJob.DocumentToIndex.Id, ex.GetBaseException().Message));
                        }

                        break;
                    }
                }

                // This sleep is reached only after a failed attempt that was not the last, because
                // success and final failures both break out first.
                Thread.Sleep(waitforRetryMs);
            }

            docJob.DocumentToIndex.DocumentText = string.Join(Environment.NewLine, folioTextPages);

            return true;
        }

        private void UpdateRowStatuses(List<IndexingJobData> indexingBuffer, string status)
        {
            if (log.IsDebugEnabled)
            {
                foreach (var job in indexingBuffer)
                {
                    log.Debug($"ElasticSearch IndexingJob Document: {job.DocumentToIndex.Id}, Status: {status}");
                }
            }
        }
    }
}
