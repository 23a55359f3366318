using System;

namespace SolriVex.Web.Helpers
{
    public static class Constants
    {
        /// <summary>
        /// Every reader and writer of the auth token must use this same key name.
        /// </summary>
        public const string AUTH_TOKEN_KEY = "SolriVexAuth";
        /// <summary>
        /// The amount of time for which the nonce is valid before the URL is considered expired
        /// </summary>
        public static readonly TimeSpan UrlAuthorizeTime = TimeSpan.FromMinutes(5);
    }
}
