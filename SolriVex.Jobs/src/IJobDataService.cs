/*
 * Stores job schedules and run logs; AddJobLog returns the new log's id, which is carried on the
 * log passed later to UpdateJobLog.
 */
using System.Collections.Generic;

namespace SolriVex.Jobs
{
    public interface IJobDataService
    {
        List<JobSchedule> GetJobSchedules(string source, string userId = null);
        int AddJobLog(JobLog log);
        void UpdateJobLog(JobLog log);
        void DeleteExcessLogs(int jobId, string userId);
    }
}
