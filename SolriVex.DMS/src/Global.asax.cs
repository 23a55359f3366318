using System.Web;
using System.Web.Http;
using SolriVex.DMS.Jobs;
using SolriVex.Jobs;
using SolriVex.PracticeManagement.ApplicationService.JobScheduler;

namespace SolriVex.DMS
{
    public class WebApiApplication : HttpApplication
    {
        /// <summary>The scheduler source (Jobs.j_source) of the jobs this service runs, for every user.</summary>
        public const string JobSource = "DMS";

        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
            JobScheduler.Instance.Initialise(new JobSchedulerManager(), JobSource, null, new ServerErrorReporting());
        }
    }
}
