/*
 * Data holder for the result of a resource owner request: tokens, expiry, HTTP status and error
 * messages, all settable by whoever fills it.
 */
using System.Net;

namespace PelvaNix.AuthClient.Responses
{
    public class ResourceOwnerResponse
    {
        public string AccessToken
        {
            get;
            set;
        }

        public string RefreshToken
        {
            get;
            set;
        }

        public long ExpiresIn
        {
            get;
            set;
        }

        public HttpStatusCode StatusCode
        {
            get;
            set;
        }

        /// <summary>
        /// Starts as an empty array rather than null, so callers can iterate it when no errors were
        /// set.
        /// </summary>
        public string[] Errors { get; set; } = new string[0];
    }
}
