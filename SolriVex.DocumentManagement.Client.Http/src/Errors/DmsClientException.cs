using System;
using System.Runtime.Serialization;


namespace SolriVex.DocumentManagement.Client.Http.Errors
{
    /// <summary>
    /// This is a normal <code>Exception</code> object for dealing with errors in the Document Management System (DMS) REST Client API
    /// </summary>
    [Serializable]
    public class DmsClientException : Exception
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public DmsClientException() :
            base()
        {
        }

        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="message">Message of exception.</param>
        public DmsClientException(string message) :
            base(message)
        {
        }

        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="message">Message of exception.</param>
        /// <param name="innerException">InnerException that caused the exception.</param>
        public DmsClientException(string message, Exception innerException) :
            base(message, innerException)
        {
        }

        /// <summary>
        /// ISerializable Parameterized Constructor
        /// </summary>
        protected DmsClientException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }
    }
}
