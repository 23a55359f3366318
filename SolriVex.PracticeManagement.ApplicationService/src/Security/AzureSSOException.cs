/*
 * Declares two serializable exception types for single sign-on failures. Each can only be built
 * with a message and an inner exception, or be rebuilt from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace SolriVex.PracticeManagement.ApplicationService.Security
{
    using Exception = System.Exception;

    /// <summary>
    /// Neither type derives from the other, so a catch for one does not catch the other.
    /// </summary>
    [Serializable]
    public class SingleSignOnException : Exception
    {
        public SingleSignOnException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Runtime serialization calls this to restore the base exception's state, including its
        /// message.
        /// </summary>
        public SingleSignOnException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class AzureSSOException : Exception
    {
        public AzureSSOException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public AzureSSOException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
