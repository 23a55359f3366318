/*
 * Receives error messages, each with its exception, from the job scheduler.
 */
using System;

namespace SolriVex.Jobs
{
    public interface IErrorReporting
    {
        void Report(string message, System.Exception ex);
    }
}
