/*
 * Reports job errors through ElmahHelper's error log; the message argument is ignored.
 */
using System;
using SolriVex.Jobs;

namespace SolriVex.DMS.Jobs
{
    public class ServerErrorReporting : IErrorReporting
    {
        public void Report(string message, Exception ex)
        {
            ElmahHelper.Logging.LogError(ex);
        }
    }
}
