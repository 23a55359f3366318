/*
 * Picks the document management client that the job scheduler uses and turns a job data row into a
 * JobSchedule. A server named in the "DM"/"JOBSCHED" parameter is tried first, and the server from
 * the "DS" parameter type with "ASC" is the fallback. Mapping copies the row's columns and turns
 * nullable columns into null values.
 */
using SolriVex.DocumentManagement.Client.Http;
using SolriVex.Jobs;
using SolriVex.PracticeManagement.ApplicationService.DMS;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.DataSets;
using System;

namespace SolriVex.PracticeManagement.ApplicationService.JobScheduler
{
    public class JobSchedulerHelper
    {
        public DmsClient GetDmsClient()
        {
            // Stays null when no dedicated server is set, and is passed to GetClient as is.
            string dmsServer = null;
            var mgr = new ParametersManager();

            // Check for dedicated instance
            var parJobs = mgr.SearchByParTypeAndCode("DM", "JOBSCHED", true);
            // A dedicated server counts only when exactly one parameter row matches and its
            // description is not blank.
            if (parJobs.Parameters.Count == 1 && !string.IsNullOrWhiteSpace(parJobs.Parameters[0].Par_Descript))
            {
                dmsServer = parJobs.Parameters[0].Par_Descript;
            }

            // Get DMS instance
            var dmsClient = DmsClientInstancesManager.GetClient(dmsServer);
            // The fallback runs only when the first lookup gives no client. The result can still
            // be null if the fallback parameter is missing, blank or not unique.
            if (dmsClient == null)
            {
                // Fall back to ASC
                var parDMS = mgr.SearchByParType("DS", "ASC", true);
                if (parDMS.Parameters.Count == 1 && !string.IsNullOrWhiteSpace(parDMS.Parameters[0].Par_Descript))
                {
                    dmsServer = parDMS.Parameters[0].Par_Descript;
                    dmsClient = DmsClientInstancesManager.GetClient(dmsServer);
                }
            }
            return dmsClient;
        }

        /// <summary>
        /// Only an exact "Y" sets runOnStartup. Unlike the manager's private Map, this one never
        /// sets LastRun.
        /// </summary>
        public JobSchedule Map(JobDataSet.JobsRow row)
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
            return new JobSchedule(id, className, timespanStart, logLimit, runOnStartup, timespanEnd, intervalSeconds, daysOfWeek, timeOfDay, details);
        }
    }
}
