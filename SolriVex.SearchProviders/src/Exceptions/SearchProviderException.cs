using System;
using System.Runtime.Serialization;

namespace SolriVex.SearchProviders.Exceptions
{
    /// <summary>
    /// Both this attribute and the protected serialization constructor below are needed for the
    /// exception to cross AppDomain or remoting boundaries. Without the attribute, serializing it
    /// throws SerializationException. The class adds no fields, so the base class stores
    /// everything. Any field added later must be written in a GetObjectData override and read back
    /// in that constructor.
    /// </summary>
    [Serializable]
    public class SearchProviderException : Exception
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="SearchProviderException"/> class.
        /// </summary>
        public SearchProviderException() : base()
        { }

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="SearchProviderException"/> class with a specified error
        /// message.
        /// </summary>
        /// <param name="message">A message describing the error.</param>
        public SearchProviderException(string message) : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="SearchProviderException"/> class with a 
        /// specified error message and a reference to the inner exception
        /// that is the cause of this exception.
        /// </summary>
        /// <param name="message">A message describing the error.</param>
        /// <param name="inner">The exception, that is the cause of the 
        /// current exception.</param>
        public SearchProviderException(string message, Exception inner) : 
            base(message, inner) 
        { }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SearchProviderException"/> class with specified
        /// serialized data.
        /// </summary>
        /// <param name="info">The serialization information.</param>
        /// <param name="context">The stream type for serialization.</param>
        protected SearchProviderException(
            SerializationInfo info,
            StreamingContext context)
        : base(info, context)
        { }

        #endregion
    }
}
