using System;

namespace SolriVex.Service.DataAccess.Exceptions
{
    /// <summary>
    /// A database error met while running a data-access procedure; the SqlException is the inner exception.
    /// </summary>
    [Serializable]
    public class DataLayerException : Exception
    {
        public DataLayerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
