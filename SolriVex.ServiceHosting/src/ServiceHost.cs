using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SolriVex.ServiceHosting
{
    public class ServiceHost : IDisposable
    {
        /// <summary>
        /// NLog logger
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Singleton instance  fields
        /// </summary>
        private static readonly object _lock = new object();
        private static ServiceHost _instance = null;

        /// <summary>
        /// Shared instance, created on first access. Assigning a new value disposes the previous one.
        /// </summary>
        public static ServiceHost Instance
        {
            get
            {
                lock (_lock)
                {
                    // Created inside the lock so concurrent first reads share one instance.
                    if (_instance == null)
                    {
                        _instance = new ServiceHost();
                    }
                    return _instance;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (_instance != null)
                    {
                        //Kill existing ServiceHost before starting afresh
                        _instance.Dispose();
                        _instance = null;
                    }

                    // Disposing the old host runs Stop(1000) while holding _lock, so Instance
                    // readers block meanwhile. A null value makes the next read create a fresh
                    // host.
                    _instance = value;
                }
            }
        }

        public ServiceHost()
        {
        }

        /// <summary>
        /// Class fields
        /// </summary>
        private bool _disposed = false;
        private List<Task> _tasks = new List<Task>();
        private CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Instruct the utility host to start executing a given task
        /// </summary>
        public Task DoWork(Action<CancellationToken> work)
        {
            if (log.IsDebugEnabled)
                log.Debug("ServiceHost DoWork is starting work");

            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // The task gets the shared token, so once Stop has cancelled it, later work never
            // starts and its task ends Canceled.
            Task t = Task.Run(() =>
            {
                work(_cts.Token);
            }, _cts.Token);

            lock (_tasks)
                _tasks.Add(t);

            // Runs whether the task ran to completion, faulted or was cancelled. It is attached
            // after the Add so the Remove always finds the task.
            t.ContinueWith(TaskFinished);
            return t;
        }

        /// <summary>
        /// Continuation that removes a finished task from the tracked list.
        /// </summary>
        private void TaskFinished(Task t)
        {
            if (log.IsDebugEnabled)
                log.Debug("A ServiceHost task has finished");

            lock (_tasks)
                _tasks.Remove(t);
        }

        /// <summary>
        /// Conditional instruction to terminate a task.  Subclass should check
        /// for cancellation status
        /// </summary>
        public bool Stop(int timeout = 10000)
        {
            if (log.IsDebugEnabled)
                log.Debug("ServiceHost Stop called");

            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            //Instruct all tasks to cancel their operations
            _cts.Cancel();
            Task[] running;
            // Copy under the lock, then wait outside it; holding the lock while waiting would
            // block TaskFinished.
            lock (_tasks)
                running = _tasks.ToArray();
            // Timeout is in milliseconds, and -1 waits forever. Returns false if tasks are still
            // running at timeout, and true at once for an empty list. Throws AggregateException if
            // any waited task faulted or was cancelled.
            bool stopped = Task.WaitAll(running, timeout);

            return stopped;
        }

        //IDisposable methods

        //Implement IDisposable.
        public void Dispose()
        {
            Dispose(true);
            //Suppress finalization.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!_disposed)
            {
                // Dispose managed resources.
                if (disposing)
                {
                    //Ensure all work is stopped within a very brief, finite time
                    try { Stop(1000); } catch (Exception) { }

                    //Kill all tasks
                    try
                    {
                        List<Task> currentTasks;
                        lock (_tasks)
                            currentTasks = _tasks.ToList();
                        // Task.Dispose throws for a task that has not completed, which ends this
                        // block at the catch below, before Clear.
                        foreach (Task t in currentTasks)
                            t.Dispose();

                        lock (_tasks)
                            _tasks.Clear();
                    }
                    catch (Exception) { }

                    //Kill the cancellation token
                    if (_cts != null)
                    {
                        _cts.Dispose();
                        _cts = null;
                    }
                }

                // Note disposing has been done.
                _disposed = true;
            }
        }
    }
}
