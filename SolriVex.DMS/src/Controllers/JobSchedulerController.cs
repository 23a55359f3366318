using System.Web.Http;
using SolriVex.Jobs;

namespace SolriVex.DMS.Controllers
{
    /// <summary>The service's job scheduler (JobSchedulerHelper's DmsClient calls).</summary>
    [RoutePrefix("api/jobscheduler")]
    public class JobSchedulerController : ApiController
    {
        /// <summary>Queues the job now; a job not among the loaded ones is looked up again first.</summary>
        [HttpPost, Route("{jobId:int}/run")]
        public void Run(int jobId)
        {
            JobScheduler.Instance.QueueJob(jobId, ElmahHelper.Logging.LogError);
        }

        /// <summary>Stops the running jobs and loads and schedules the jobs again.</summary>
        [HttpPost, Route("restart")]
        public void Restart()
        {
            JobScheduler.Instance.RestartScheduler();
        }
    }
}
