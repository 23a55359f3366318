/*
 * Single-letter codes stored in JobLog.Status for a running or a finished run.
 */
namespace SolriVex.Jobs
{
    public class JobStatus
    {
        public const string Running = "R";
        public const string Complete = "C";
    }
}
