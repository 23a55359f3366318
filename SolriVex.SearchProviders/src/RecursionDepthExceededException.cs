using System;

namespace SolriVex.SearchProviders
{
    /// <summary>
    /// Thrown when building a request from dotted input keys nests deeper than the keys allow.
    /// </summary>
    [Serializable]
    public class RecursionDepthExceededException : Exception
    {
        public RecursionDepthExceededException(string message) : base(message)
        { }
    }
}
