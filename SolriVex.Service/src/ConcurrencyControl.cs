using System;
using System.Net.Http;

namespace SolriVex.Service
{
    /// <summary>
    /// Reads the change date a client last saw from its request, for the record's concurrency check.
    /// </summary>
    public static class ConcurrencyControl
    {
        /// <summary>
        /// The If-Unmodified-Since header, in local time as the records store it; DateTime.MinValue
        /// when the request has none, which no stored change date matches.
        /// </summary>
        public static DateTime GetDateTimeFromRequest(HttpRequestMessage request)
        {
            return request.Headers.IfUnmodifiedSince?.LocalDateTime ?? DateTime.MinValue;
        }
    }
}
