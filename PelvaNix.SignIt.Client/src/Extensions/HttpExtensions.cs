using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace PelvaNix.SignIt.Client.Extensions
{
    /// <summary>
    /// Sends a request to the URL this is called on, with the body as JSON and the access token as
    /// Bearer; the reply comes back whatever its status.
    /// </summary>
    public static class HttpExtensions
    {
        public static Task<HttpResponseMessage> GetAsync(this string url, string accessToken, int timeOutMinutes)
            => SendAsync(HttpMethod.Get, url, null, accessToken, timeOutMinutes);

        public static Task<HttpResponseMessage> PostAsync(this string url, object body, string accessToken, int timeOutMinutes)
            => SendAsync(HttpMethod.Post, url, body, accessToken, timeOutMinutes);

        public static Task<HttpResponseMessage> PutAsync(this string url, object body, string accessToken, int timeOutMinutes)
            => SendAsync(HttpMethod.Put, url, body, accessToken, timeOutMinutes);

        public static Task<HttpResponseMessage> DeleteAsync(this string url, object body, string accessToken, int timeOutMinutes)
            => SendAsync(HttpMethod.Delete, url, body, accessToken, timeOutMinutes);

        private static async Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, object body, string accessToken, int timeOutMinutes)
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromMinutes(timeOutMinutes) })
            {
                var request = new HttpRequestMessage(method, url);
                if (!string.IsNullOrEmpty(accessToken))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                }
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }
                return await client.SendAsync(request).ConfigureAwait(false);
            }
        }
    }
}
