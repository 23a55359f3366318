/*
 * Reads and writes scheduled jobs and their run logs through stored procedures called with
 * SqlHelper, and serves as the IJobDataService. Job rows are mapped to JobSchedule objects, and
 * JobLog objects are copied into one-row typed tables before UpdateJobLogs saves them. A new log
 * row is left in the Added state, while UpdateJobLog forces its row into the Modified state. Only
 * GetJobs and UpdateJobs pass the injected connection manager to SqlHelper. Deriving from
 * MarshalByRefObject lets the manager be called by reference across application domain boundaries.
 */
using SolriVex.Common;
using SolriVex.Jobs;
using SolriVex.PracticeManagement.DataSets;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolriVex.PracticeManagement.ApplicationService.JobScheduler
{
    public class JobSchedulerManager : MarshalByRefObject, IJobDataService
    {
        private readonly SolriVex.Common.IConnectionManager _connectionManager;

        /// <summary>
        /// A null connection manager is replaced by a new Sql.SqlManager, so the field is never
        /// null.
        /// </summary>
        public JobSchedulerManager(IConnectionManager connectionManager)
        {
            if (connectionManager == null)
            {
                connectionManager = new Sql.SqlManager();
            }
            _connectionManager = connectionManager;
        }

        public JobSchedulerManager() : this(null)
        {

        }

        /// <summary>
        /// commandTimeout is passed to SqlHelper unchanged.
        /// </summary>
        public JobDataSet.JobsDataTable GetJobs(int commandTimeout = 0)
        {
            return SqlHelper.FillDataTable<JobDataSet.JobsDataTable>("usp_sys_j_GetJobs", new Dictionary<string, object> { }, "Unable to retrieve data", _connectionManager, commandTimeout);
        }

        public JobDataSet.JobsDataTable GetJob(int jobId)
        {
            return SqlHelper.FillDataTable<JobDataSet.JobsDataTable>("usp_sys_j_GetById", new Dictionary<string, object> { { "p_j_id", jobId } }, "Unable to retrieve data");
        }

        public void UpdateJobs(JobDataSet.JobsDataTable dt)
        {
            // j_id is named as the key column for the update.
            SqlHelper.UpdateRecords("gsp_sys_j_Update", dt, "Unable to update job(s)", dt.j_idColumn.ColumnName, connectionManager: _connectionManager);
        }

        public void DeleteJobs(DeleteDataSet delDS)
        {
            // The DeleteDataSet supplies the action date, action user and job id under these
            // parameter names.
            SqlHelper.DeleteRecords("gsp_sys_j_Delete", delDS, "p_j_act_date", "p_j_act_user", "p_j_id", "Unable to delete job(s)");
        }

        public JobDataSet.Job_LogsDataTable GetJobLogs(int jobId)
        {
            return SqlHelper.FillDataTable<JobDataSet.Job_LogsDataTable>("usp_sys_jl_GetByJobId", new Dictionary<string, object> { { "p_jl_job_id", jobId } }, "Unable to retrieve data");
        }

        public JobDataSet.Job_LogsDataTable GetJobLog(int id)
        {
            return SqlHelper.FillDataTable<JobDataSet.Job_LogsDataTable>("usp_sys_jl_GetById", new Dictionary<string, object> { { "p_jl_id", id } }, "Unable to retrieve data");
        }

        public int UpdateJobLogs(JobDataSet.Job_LogsDataTable dt)
        {
            // The count from UpdateRecords is returned, and AddJobLog returns it to its caller.
            return SqlHelper.UpdateRecords("usp_sys_jl_Update", dt, "Unable to update job log(s)", dt.jl_idColumn.ColumnName);
        }

        public void DeleteJobLogs(int jobId)
        {
            SqlHelper.ExecuteNonQuery("usp_sys_jl_Delete", new Dictionary<string, object> { { "p_jl_job_id", jobId } }, "Unable to execute query");
        }

        public List<JobSchedule> GetJobSchedules(string source, string userId = null)
        {
            var dt = SqlHelper.FillDataTable<JobDataSet.JobsDataTable>("usp_sys_j_GetActiveBySource", new Dictionary<string, object> { { "p_j_source", source }, { "p_user_id",userId } }, "Unable to retrieve data");
            // Only the active jobs for the given source are returned, and each one goes through
            // the private Map, so LastRun is filled when present.
            return dt.Select(r => Map(r)).ToList();
        }

        public int AddJobLog(JobLog log)
        {
            // Sets Id on the caller's log object too, and the new row is stored with jl_id -1.
            log.Id = -1;
            JobDataSet.Job_LogsDataTable dt = new JobDataSet.Job_LogsDataTable();
            JobDataSet.Job_LogsRow row = dt.NewJob_LogsRow();
            // The row is filled before it is added to the table, so it enters in the Added state.
            Map(row, log);
            dt.AddJob_LogsRow(row);
            return UpdateJobLogs(dt);
        }

        public void UpdateJobLog(JobLog log)
        {
            JobDataSet.Job_LogsDataTable dt = new JobDataSet.Job_LogsDataTable();
            JobDataSet.Job_LogsRow row = dt.NewJob_LogsRow();
            Map(row, log);
            dt.AddJob_LogsRow(row);
            // SetModified works only on an Unchanged row, so AcceptChanges must run first.
            // Together they turn the newly added row into a Modified one.
            row.AcceptChanges();
            row.SetModified();
            UpdateJobLogs(dt);
        }

        public void DeleteExcessLogs(int jobId, string userId)
        {
            // userId is sent as the p_jl_res_no parameter.
            SqlHelper.ExecuteNonQuery("usp_sys_jl_DeleteExcessLogs", new Dictionary<string, object> { { "p_jl_job_id", jobId }, { "p_jl_res_no", userId } }, "Unable to delete excess logs");
        }

        /// <summary>
        /// A null Details or a missing End is stored as a database null instead of a value.
        /// </summary>
        private void Map(JobDataSet.Job_LogsRow mapTo, JobLog mapFrom)
        {
            JobDataSet.Job_LogsRow row = mapTo;
            JobLog log = mapFrom;
            row.jl_id = log.Id;
            row.jl_act_date = log.ActDate;
            row.jl_act_user = log.ActUser;
            if (log.Details != null) row.jl_details = log.Details; else row.Setjl_detailsNull();
            if (log.End.HasValue) row.jl_end = log.End.Value; else row.Setjl_endNull();
            row.jl_job_id = log.JobId;
            row.jl_res_no = log.ResNo;
            row.jl_start = log.Start;
            row.jl_status = log.Status;
        }

        private JobSchedule Map(JobDataSet.JobsRow row)
        {
            var id = row.j_id;
            var className = row.j_class_name;
            var timespanStart = row.j_start;
            var logLimit = row.j_log_limit;
            var runOnStartup = row.j_run_on_startup == "Y" ? true : false;
            var timespanEnd = !row.Isj_endNull() ? (DateTime?)row.j_end : null;
            var intervalSeconds = !row.Isj_interval_secondsNull() ? (int?)row.j_interval_seconds : null;
            var daysOfWeek = row.Isj_days_of_weekNull() ? null : row.j_days_of_week;
            var timeOfDay = !row.Isj_time_of_dayNull() ? (DateTime?)row.j_time_of_day : null;
            var details = row.j_details;
            JobSchedule js = new JobSchedule(id, className, timespanStart, logLimit, runOnStartup, timespanEnd, intervalSeconds, daysOfWeek, timeOfDay, details);
            // w_last_run is not a typed column, so it is checked by name. Tables without it, or
            // rows where it is null, leave LastRun unset.
            if (row.Table.Columns.Contains("w_last_run") && !row.IsNull("w_last_run"))
                js.LastRun = (DateTime?)row["w_last_run"];
            return js;
        }
    }
}
