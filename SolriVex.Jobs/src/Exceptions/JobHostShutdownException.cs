/*
 * Signals that a job was offered to JobHost after its shutdown began or finished; JobScheduler's
 * dispatcher catches it and stops dispatching further jobs.
 */
using System;
using System.Runtime.Serialization;

namespace SolriVex.Jobs.Exceptions
{
    [Serializable]
    public class JobHostShutdownException : Exception
    {
        public JobHostShutdownException() { }
        public JobHostShutdownException(string message) : base(message) { }
        public JobHostShutdownException(string message, Exception inner) : base(message, inner) { }
        protected JobHostShutdownException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
