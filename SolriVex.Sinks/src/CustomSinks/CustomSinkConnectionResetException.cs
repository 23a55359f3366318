using System;
using System.Runtime.Serialization;

namespace SolriVex.Sinks.CustomSinks
{
    /// <summary>
    /// What a remote call throws when the application service's channel sink refused it (no valid
    /// login, or a session that has been ended): the caller has to log in again.
    /// </summary>
    [Serializable]
    public class CustomSinkConnectionResetException : Exception
    {
        public CustomSinkConnectionResetException(string message)
            : base(message)
        {
        }

        protected CustomSinkConnectionResetException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
