/*
 * Defines a serializable ApplicationException that carries only a message, plus the constructor
 * the runtime uses to rebuild it from serialized data.
 */
using System;

namespace SolriVex.Service.Models.Repositories
{
	[Serializable]
    public class AttributeNotFoundException : ApplicationException
    {
        public AttributeNotFoundException(string message)
            : base(message)
        {
        }

        protected AttributeNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
}
