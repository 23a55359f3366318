/*
 * Contract for a runnable job: Configure it before Run, call Stop to cancel it, and expect
 * Completed when it is done so that hosts can drop it.
 */
using System;
using System.Threading.Tasks;

namespace SolriVex.Jobs
{
    public interface IJob
    {
        int JobId { get; set; }
        Task JobTask { get; set; } // The task that has actually started the job.
        void Configure(int jobId, string detailsXml, string userId, IJobDataService jobDataService);
        void Run();
        void Stop(bool immediate);
        string GetResultDetails();

        event EventHandler<ResultEventArgs> Completed;
    }
}
