using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace SolriVex.DocumentManagement.Client.Http.Errors
{
    /// <summary>
    /// A <code>ModelState</code> invalid <code>Exception</code> for dealing with errors in the PMS REST Service Api
    /// </summary>
    [Serializable]
    public class ModelStateException : DmsClientException
    {
        /// <summary>
        /// The <code>ModelState</code> <c>Dictionary</c> of state information about the model and its validity
        /// </summary>
        private Dictionary<string, List<string>> _modelState;

        /// <summary>
        /// The message for the inner exception of the error.
        /// </summary>
        private string _innerMessage;

        /// <summary>
        /// The message for the exception of the error.
        /// </summary>
        private string _innerExceptionMessage;

        /// <summary>
        /// Implements the <code>ISerializable</code> interface and serializes the <code>ModelState</code> <c>Dictionary</c> for
        /// the exception and additional referenced State variables.
        /// </summary>
        /// <param name="info">
        /// The <code>SerializationInfo</code> to populate with data. 
        /// </param>
        /// <param name="context">
        /// The destination (see System.Runtime.Serialization.StreamingContext|context) for this serialization.
        /// </param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            /* serialize the Object into the Base Type */
            base.GetObjectData(info, context);

            /* add the serailizable Data to the serialization info. */
            info.AddValue("ModelState", (object)_modelState);
            // The values may be null. The keys must stay unique alongside the ones the base class
            // adds.
            info.AddValue("InnerMessage", _innerMessage);
            info.AddValue("InnerExceptionMessage", _innerExceptionMessage);
        }

        /// <summary>
        /// The message that describes the current exception.
        /// </summary>
        public override string Message
        {
            // Only the values are used, not the keys: each key's messages are joined by one
            // newline, and keys are separated by a blank line. For example, { "Name": ["a", "b"],
            // "Date": ["c"] } gives "a\nb\n\nc". A null ModelState counts as empty.
            get
            {
                /* Combine the Keys and Values together to form the <code>ModelState</code> message */
                StringBuilder errs = new StringBuilder(string.Join(Environment.NewLine + Environment.NewLine, (from s in _modelState ?? new Dictionary<string, List<string>>() select string.Join(Environment.NewLine, s.Value))));

                /* Handle the message being empty */
                if (errs.Length == 0)
                {
                    /* Give an Inner Message is a higher priority */
                    if (!string.IsNullOrWhiteSpace(_innerMessage))
                    {
                        // The fallback runs only when the joined text has length zero. Two keys
                        // with empty lists still yield a blank-line separator and skip it.
                        // Whitespace-only service messages are passed over.
                        errs = new StringBuilder(_innerMessage);
                    }
                    else if (!string.IsNullOrWhiteSpace(_innerExceptionMessage))
                    {
                        /* default to the Exception Message */
                        errs = new StringBuilder(_innerExceptionMessage);
                    }
                    else
                    {
                        /* default to the base message: the given one, or the fixed default text */
                        errs = new StringBuilder(base.Message);
                    }
                }

                // The base message comes last: the message given to the constructor, or the fixed
                // default text that the others pass.
                return errs.ToString();
            }
        }
        /// <summary>
        /// The message for the inner exception of the error.
        /// </summary>
        public string InnerMessage
        {
            // This is the raw service value without the Message fallback. It is null unless the
            // ServiceError constructor or deserialization set it.
            get { return _innerMessage; }
        }
        /// <summary>
        /// The message for the exception of the error.
        /// </summary>
        public string InnerExceptionMessage
        {
            get { return _innerExceptionMessage; }
        }

        /// <summary>
        /// Constructor accepting a <code>ServiceError</code> object from the PMS REST Service Api.
        /// </summary>
        /// <param name="err">
        /// The <code>ServiceError</code> object containing the error details from the PMS REST Service Api.
        /// </param>

        public ModelStateException(ServiceError err) :
            this()
        {
            // This throws if err is null. The dictionary reference is kept as is, so later changes
            // to err.ModelState show up in Message.
            _modelState = err.ModelState;
            _innerMessage = err.Message;
            _innerExceptionMessage = err.ExceptionMessage;
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ModelStateException() :
            base("Unknown ModelState error")
        {
        }

        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="message">Message of exception.</param>
        public ModelStateException(string message) :
            base(message)
        {
        }

        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="message">Message of exception.</param>
        /// <param name="innerException">InnerException that caused the exception.</param>
        public ModelStateException(string message, Exception innerException) :
            base(message, innerException)
        {
        }

        /// <summary>
        /// ISerializable Parameterized Constructor
        /// </summary>
        protected ModelStateException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
            _modelState = (Dictionary<string, List<string>>)info.GetValue("ModelState", typeof(Dictionary<string, List<string>>));
            _innerMessage = info.GetString("InnerMessage");
            _innerExceptionMessage = info.GetString("InnerExceptionMessage");
        }
    }
}
