/*
 * Fee lookup result: an optional fee, an error with message and stack trace, and the HTTP status.
 */
using System.Net;

namespace PelvaNix.SignIt.Client.Responses
{
    public class FeeResponse
    {
        public decimal? Fee { get; set; }
        public FeeError Error { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }

    public class FeeError
    {
        public string Message { get; set; }
        public string StackTrace { get; set; }
    }
}
