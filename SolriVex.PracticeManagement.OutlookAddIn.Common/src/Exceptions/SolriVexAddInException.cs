/*
 * Declares a serializable exception type that adds no state of its own, passing each constructor's
 * arguments to the matching base Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace SolriVex.PracticeManagement.OutlookAddIn.Common.Exceptions
{
    [Serializable]
    public class SolriVexAddInException : Exception
    {
        public SolriVexAddInException()
        { }

        public SolriVexAddInException(string message)
            : base(message)
        { }

        public SolriVexAddInException(string message, Exception innerException) 
            : base(message, innerException)
        { }

        /// <summary>
        /// Deserialization path: the base constructor rebuilds the exception's data from the
        /// serialization info.
        /// </summary>
        public SolriVexAddInException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
	}
}
