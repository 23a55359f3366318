/*
 * One stored record of a job run, created with Status Running when the run starts and then updated
 * with its details, Complete status and End when it finishes.
 */
using System;

namespace SolriVex.Jobs
{
    [Serializable]
    public class JobLog
    {
        public int Id { get; set; }
        public int JobId { get; set; } // Related job Id from Jobs table.
        public DateTime Start { get; set; }
        public DateTime? End { get; set; }
        public string Status { get; set; }
        public string Details { get; set; }
        public string ResNo { get; set; }
        public DateTime ActDate { get; set; }
        public string ActUser { get; set; }
    }
}
