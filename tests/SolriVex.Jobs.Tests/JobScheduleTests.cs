using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace SolriVex.Jobs.Tests
{
    public class JobScheduleTests
    {
        static readonly DateTime Now = new DateTime(2024, 5, 15, 12, 0, 0); // a Wednesday

        [Fact]
        public void IntervalCountsFromLastRun()
        {
            var js = new JobSchedule(1, "X", Now.AddHours(-1), 10, true, interval: 90);
            Assert.Equal(Now.AddHours(-1), js.GetNextRunTime(Now));
            js.LastRun = Now;
            Assert.Equal(Now.AddSeconds(90), js.GetNextRunTime(Now));
            var ended = new JobSchedule(1, "X", Now.AddHours(-1), 10, true, end: Now.AddSeconds(30), interval: 90) { LastRun = Now };
            Assert.Null(ended.GetNextRunTime(Now));
        }

        [Fact]
        public void DaysOfWeekTakesNextFlaggedDayAndWraps()
        {
            var at = new DateTime(1901, 1, 1, 9, 30, 0);
            // Monday and Friday: from Wednesday noon the next is Friday 09:30.
            var js = new JobSchedule(2, "X", Now.AddDays(-7), 10, true, daysOfWeek: "YNNNYNN", timeOfDay: at);
            Assert.Equal(new DateTime(2024, 5, 17, 9, 30, 0), js.GetNextRunTime(Now));
            // Wednesday only, time already passed today: a week later.
            js = new JobSchedule(2, "X", Now.AddDays(-7), 10, true, daysOfWeek: "NNYNNNN", timeOfDay: at);
            Assert.Equal(new DateTime(2024, 5, 22, 9, 30, 0), js.GetNextRunTime(Now));
        }

        [Fact]
        public void RunOnceRunsOnlyUntilQueued()
        {
            var js = new JobSchedule(3, "X", Now.AddMinutes(-5), 10, true);
            Assert.Equal(Now.AddMinutes(-5), js.GetNextRunTime(Now));
            Assert.True(js.RunOnStart(Now));
            js.LastRun = Now;
            Assert.Null(js.GetNextRunTime(Now));
        }

        private class Service : IJobDataService, IErrorReporting
        {
            public List<JobSchedule> Schedules = new List<JobSchedule>();
            public readonly List<string> Errors = new List<string>();
            public List<JobSchedule> GetJobSchedules(string source, string userId = null) => Schedules;
            public int AddJobLog(JobLog log) => 0;
            public void UpdateJobLog(JobLog log) { }
            public void DeleteExcessLogs(int jobId, string userId) { }
            public void Report(string message, Exception ex) => Errors.Add(message);
        }

        [Fact]
        public void Scheduler_TimerDueAfterAReloadWithNoJobs_QueuesNothingAndTheDispatcherGoesOn()
        {
            var service = new Service();
            service.Schedules.Add(new JobSchedule(4, "X", DateTime.Now.AddMilliseconds(200), 10, false, interval: 60));
            JobScheduler.Instance.Initialise(service, "TEST", "anna", service);
            service.Schedules = new List<JobSchedule>();
            JobScheduler.Instance.Initialise(service, "TEST", "anna", service, reinitialise: true);

            Thread.Sleep(1000);

            Assert.Empty(service.Errors);
        }
    }
}
