/*
 * Lets synchronous code wait on task-based work. ExecuteSync blocks the caller until the work
 * finishes on a thread-pool thread. CheckTaskResult polls a task without blocking. The
 * DoEventsWhileWaiting overloads start the work if needed, then wait while pumping Windows Forms
 * messages so the UI keeps repainting. Each DoEventsWhileWaiting overload ends in DoEventsWaiter
 * followed by GetResult, which rethrows the task's exception without an AggregateException
 * wrapper.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SolriVex.Common;

namespace SolriVex.Common
{
    public static class TaskHelper
    {
        /// <summary>
        /// The delegate is started on TaskScheduler.Default, so its awaits do not capture the
        /// caller's SynchronizationContext. They therefore do not need the thread that is blocked
        /// on Result to resume.
        /// </summary>
        public static T ExecuteSync<T>(Func<Task<T>> func, bool longRunning = false)
        {
            using (new AsyncThreadSafe())
            {
                try
                {
                    return Task<T>.Factory
                        .StartNew(() => func().Result,
                            cancellationToken: CancellationToken.None,
                            creationOptions: longRunning ? TaskCreationOptions.LongRunning : TaskCreationOptions.None,
                            scheduler: TaskScheduler.Default)
                        .Result;
                }
                catch (AggregateException ae)
                {
                    ae = ae.Flatten();
                    // A single inner exception is rethrown with its original stack trace. Several
                    // are rethrown as the flattened AggregateException.
                    if (ae.InnerExceptions.Count == 1)
                    {
                        ExceptionDispatchInfo.Capture(ae.InnerException).Throw();
                        throw;
                    }
                    throw;
                }
            }
        }
        public static void ExecuteSync(Func<Task> func, bool longRunning = false)
        {
            ExecuteSync<bool>(async () =>
            {
                await func();
                return true;
            }, longRunning);
        }
        /// <summary>
        /// A null task yields a new T. A finished task runs clearTaskWhenComplete and then returns
        /// its result, rethrowing a lone inner exception. An unfinished task yields default(T),
        /// which is null for reference types.
        /// </summary>
        public static T CheckTaskResult<T>(Task<T> task, Action clearTaskWhenComplete) where T : new()
        {
            if (task == null)
            {
                return new T();
            }
            if (task.IsCompleted)
            {
                clearTaskWhenComplete();
                if (task.IsFaulted)
                {
                    var ae = task.Exception.Flatten();
                    if (ae.InnerExceptions.Count == 1)
                    {
                        throw ae.InnerException;
                    }
                }
                return task.Result;
            }
            return default(T);
        }

        public static void DoEventsWhileWaiting(Action action, int millisecondsSleepInterval = 100, int millisecondsTimeout = 60000)
        {
            DoEventsWhileWaiting(action, CancellationToken.None, millisecondsSleepInterval, millisecondsTimeout);
        }
        public static T DoEventsWhileWaiting<T>(Func<T> func, int millisecondsSleepInterval = 100, int millisecondsTimeout = 60000)
        {
            return DoEventsWhileWaiting(func, CancellationToken.None, millisecondsSleepInterval, millisecondsTimeout);
        }
        public static void DoEventsWhileWaiting(Action action, CancellationToken cancellationToken, int millisecondsSleepInterval = 100, int millisecondsTimeout = 60000)
        {
            DoEventsWhileWaiting(Task.Factory.StartNew(action, cancellationToken), millisecondsSleepInterval, millisecondsTimeout);
        }
        public static T DoEventsWhileWaiting<T>(Func<T> func, CancellationToken cancellationToken, int millisecondsSleepInterval = 100, int millisecondsTimeout = 60000)
        {
            return DoEventsWhileWaiting(Task.Factory.StartNew(func, cancellationToken), millisecondsSleepInterval, millisecondsTimeout);
        }
        public static void DoEventsWhileWaiting(Task task, int millisecondsSleepInterval = 100, int millisecondsTimeout = 60000)
        {

            DoEventsWaiter(task, millisecondsSleepInterval, millisecondsTimeout);
            task.GetAwaiter().GetResult();
        }
        public static T DoEventsWhileWaiting<T>(Task<T> task, int millisecondsSleepInterval = 100, int millisecondsTimeout = 60000)
        {
            DoEventsWaiter(task, millisecondsSleepInterval, millisecondsTimeout);
            return task.GetAwaiter().GetResult();
        }
        private static void DoEventsWaiter(Task task, int millisecondsSleepInterval, int millisecondsTimeout)
        {
            // A timeout of zero or less waits with no limit. Example: the defaults of 60000 ms and
            // 100 ms give about 600 pump-and-sleep rounds.
            var endTime = millisecondsTimeout <= 0 ? DateTime.MaxValue : DateTime.Now.AddMilliseconds(millisecondsTimeout);
            // Leaving the loop on timeout does not stop the task. The caller's GetResult then
            // blocks without pumping messages until the task ends.
            while (task.IsCompleted == false && task.IsCanceled == false && task.IsFaulted == false && DateTime.Now < endTime)
            {
                Application.DoEvents();
                Thread.Sleep(millisecondsSleepInterval);
            }
        }
    }
}
