/*
 * Five ascending levels from 1 to 5, written as the Severity of job log entries.
 */
namespace SolriVex.Jobs
{
    public enum JobSeverity
    {
        Low = 1,
        LowModerate = 2,
        Moderate = 3,
        ModerateSevere = 4,
        Severe = 5
    }
}
