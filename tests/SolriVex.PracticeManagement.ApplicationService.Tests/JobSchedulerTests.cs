using System;
using System.Linq;
using System.Threading;
using SolriVex.Jobs;
using SolriVex.PracticeManagement.ApplicationService.JobScheduler;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>JobSchedulerManager as part 004's scheduler uses it (its IJobDataService) and as jobs are kept.</summary>
[Collection("database")]
public class JobSchedulerTests
{
    public class CountingJob : BaseJob
    {
        public static int Runs;
        protected override void InnerRun() => Log("run " + Interlocked.Increment(ref Runs), ErrorLogType.Info, null);
    }

    private static int AddJob(JobSchedulerManager manager, string className, int? interval, int logLimit)
    {
        var jobs = new JobDataSet.JobsDataTable();
        var row = jobs.NewJobsRow();
        row.j_id = -1;
        row.j_class_name = className;
        row.j_start = DateTime.Now.AddMinutes(-1);
        row.j_log_limit = logLimit;
        row.j_run_on_startup = "Y";
        if (interval.HasValue) row.j_interval_seconds = interval.Value;
        jobs.AddJobsRow(row);
        manager.UpdateJobs(jobs);
        var saved = manager.GetJobs().Last();
        var job = manager.GetJob(saved.j_id);
        job[0]["j_source"] = "I34";
        manager.UpdateJobs(job);
        return saved.j_id;
    }

    [Fact]
    public void TheSchedulerRunsItsSourcesJobsAndKeepsTheirNewestLogs()
    {
        var manager = new JobSchedulerManager();
        var id = AddJob(manager, typeof(CountingJob).AssemblyQualifiedName, 1, 2);
        var inactive = AddJob(manager, "I34.NoSuchJob", null, 1);
        var job = manager.GetJob(inactive);
        job[0]["j_active"] = "N";
        manager.UpdateJobs(job);
        Assert.Equal(new[] { id }, manager.GetJobSchedules("I34", "I34USER").Select(s => s.JobId));

        var finished = new CountdownEvent(3);
        JobScheduler.Instance.JobFinished += (s, e) => { if (!finished.IsSet) finished.Signal(); };
        JobScheduler.Instance.Initialise(manager, "I34", "I34USER", null);
        Assert.True(finished.Wait(20000));
        JobScheduler.Instance.StopJobs(true);

        var logs = manager.GetJobLogs(id);
        Assert.Equal(2, logs.Count);
        Assert.All(logs, l => Assert.Equal(JobStatus.Complete, l.jl_status));
        Assert.All(logs, l => Assert.Equal("I34USER", l.jl_res_no));
        Assert.Contains("<Message>run ", logs[0].jl_details);
        var schedule = manager.GetJobSchedules("I34", "I34USER").Single();
        Assert.Equal(logs[0].jl_start.AddSeconds(1), schedule.GetNextRunTime(DateTime.Now));
    }

    [Fact]
    public void JobsAreSavedReadAndDeletedWithTheirLogsOnlyAsLastRead()
    {
        var manager = new JobSchedulerManager();
        var id = AddJob(manager, "I34.Job, I34", null, 5);
        manager.AddJobLog(new JobLog { JobId = id, Start = DateTime.Now, Status = JobStatus.Running, ResNo = "I34USER", ActDate = DateTime.Now, ActUser = "I34USER" });
        Assert.Throws<SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException>(() =>
            manager.AddJobLog(new JobLog { JobId = 34999, Start = DateTime.Now, Status = JobStatus.Running, ActDate = DateTime.Now }));

        var stale = new DeleteDataSet();
        stale.Delete.AddDeleteRow(id, DateTime.Now.AddDays(-1), "I34USER");
        Assert.Throws<SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException>(() => manager.DeleteJobs(stale));
        var current = new DeleteDataSet();
        current.Delete.AddDeleteRow(id, (DateTime)manager.GetJob(id)[0]["j_act_date"], "I34USER");
        manager.DeleteJobs(current);
        Assert.Empty(manager.GetJob(id));
        Assert.Empty(manager.GetJobLogs(id));
    }
}
