// Stand-in for ELMAH's Elmah.Error (ELMAH is not served by NuGet): one error as it is kept,
// taken from an exception with the time, machine and user it happened on.
using System;
using System.Threading;

namespace Elmah
{
    public class Error
    {
        public Error(Exception e)
        {
            Type = e.GetType().FullName;
            Message = e.Message;
            Source = e.Source;
            Detail = e.ToString();
            Time = DateTime.Now;
            HostName = Environment.MachineName;
            User = Thread.CurrentPrincipal?.Identity?.Name ?? "";
        }

        public string Type { get; }
        public string Message { get; }
        public string Source { get; }
        public string Detail { get; }
        public DateTime Time { get; }
        public string HostName { get; }
        public string User { get; }
    }
}
