/*
 * Event data for a job's Completed event, carrying an optional result string that may be null.
 */
using System;

namespace SolriVex.Jobs
{
    public class ResultEventArgs : EventArgs
    {
        public string Result;
    }
}
