/*
 * Defines a serializable ApplicationException that carries only a message, plus the constructor
 * the runtime uses to rebuild it from serialized data.
 */
using System;

namespace SolriVex.Service.Models.Repositories
{
	[Serializable]
    public class AttributeTypeMismatchException : ApplicationException
    {
        public AttributeTypeMismatchException(string message)
            : base(message)
        {
        }

        protected AttributeTypeMismatchException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
             : base(info, context) { }
    }
}
