/*
 * Test job whose behaviour is chosen by the text of its details XML. With "runonce" it sets
 * _unknownCompletion and starts a timer that records a timestamped result every 60 minutes. Any
 * other text, or none, records one result and returns. Stop marks cancellation; in run-once mode
 * it also halts the timer, waits ten seconds and reports completion. Configure must run before
 * InnerRun for the mode to take effect.
 */
using System;
using System.Threading;
using SolriVex.Jobs;

namespace SolriVex.DMS.Jobs
{
    public class TestJob : BaseJob
    {
        string _details;
        System.Threading.Timer _runOnceTimer;

        public override void Configure(int jobId, string detailsXml, string userId, IJobDataService jobDataService)
        {
            base.Configure(jobId, detailsXml, userId, jobDataService);

            // When the details are empty, _details stays null, and the switch sends null to the
            // default case.
            if (string.IsNullOrWhiteSpace(detailsXml)) return;

            System.Xml.Linq.XElement xml = System.Xml.Linq.XElement.Parse(detailsXml);
            // Value is the root element's concatenated text, so <d>runonce</d> gives "runonce".
            _details = xml.Value;
        }

        protected override void InnerRun()
        {
            try
            {
                switch (_details)
                {
                    case "runonce":
                        try
                        {
                            _unknownCompletion = true;
                            var interval = 60; // 60mins
                            // Due time and period are both 60 * 60 * 1000 = 3,600,000 ms, so the
                            // first tick comes an hour after start.
                            _runOnceTimer = new Timer(timerCallback, null, interval * 60 * 1000, interval * 60 * 1000);
                            SetResult("run-once started up " + DateTime.Now.ToString("dd/MM/yy HH:mm:ss"));

                            EndJobLog();
                        }
                        catch (Exception ex)
                        {
                            Log("Exception in run-once test", 5, ex);
                            EndJobLog();
                            // On failure, completion is reported here at once instead of waiting
                            // for Stop.
                            OnCompleted(null);
                        }
                        break;
                    case "interval":
                    default:
                        try
                        {
                            SetResult("default run " + DateTime.Now.ToShortTimeString());
                        }
                        catch (Exception ex)
                        {
                            Log("Exception in interval test", 5, ex);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Log(ex.Message, 5, ex);
            }
 
        }

        private void timerCallback(object state)
        {
            // Runs on a timer thread, and each tick brackets its result in its own job log.
            BeginJobLog();
            SetResult("run-once " + DateTime.Now.ToString("dd/MM/yy HH:mm:ss"));
            EndJobLog();         
        }

        public override void Stop(bool immediate)
        {
            BeginJobLog();
            Log("Cancellation Requested", 1, null);
            _cancellationRequested = true;

            if (_unknownCompletion)
            {
                // Change(-1, -1) disables both due time and period. A callback already in progress
                // may still finish during the 10,000 ms sleep.
                _runOnceTimer.Change(-1, -1);
                Thread.Sleep(10000);
                Log("cancelled after a 10 second delay.", 1, null);
                EndJobLog();         
                OnCompleted(null);
            }
        }
    }
}
