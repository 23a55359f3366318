using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using PelvaNix.SignIt.Client.Constants;
using PelvaNix.SignIt.Client.Models;
using PelvaNix.SignIt.Client.Requests;
using PelvaNix.SignIt.Client.Responses;
using Newtonsoft.Json;

namespace PelvaNix.SignIt.Client.Extensions
{
    /// <summary>
    /// Sends a built document request to the signing service and reads its reply.
    /// </summary>
    public static class CreateDocumentRequestExtensions
    {
        private const int HttpTimeOutMinutes = 10;

        public static CreateDocumentResponse ExecuteByNewSignIt(this CreateDocumentRequest request, string host, string accessToken)
        {
            return request.ExecuteByNewSignItAsync(host, accessToken).GetAwaiter().GetResult();
        }

        public static async Task<CreateDocumentResponse> ExecuteByNewSignItAsync(this CreateDocumentRequest request, string host, string accessToken)
        {
            var response = await (host.TrimEnd('/') + ApiEndpoints.CreateDocument()).PostAsync(request, accessToken, HttpTimeOutMinutes).ConfigureAwait(false);
            return await ReadResponseAsync(response).ConfigureAwait(false);
        }

        /// <summary>
        /// The runtime type is sent, so an UpdateDocumentCommand carries its own flag too.
        /// </summary>
        public static CreateDocumentResponse UpdateDocument(this CreateDocumentRequest request, string host, string accessToken)
        {
            var response = (host.TrimEnd('/') + ApiEndpoints.UpdateDocument()).PutAsync(request, accessToken, HttpTimeOutMinutes).GetAwaiter().GetResult();
            return ReadResponseAsync(response).GetAwaiter().GetResult();
        }

        public static FeeResponse GetFee(this FeeRequest request, string host, string accessToken)
        {
            var response = $"{host.TrimEnd('/')}/secure/api/v1/sign2exchange/fee/json".PostAsync(request, accessToken, HttpTimeOutMinutes).GetAwaiter().GetResult();
            var result = JsonConvert.DeserializeObject<FeeResponse>(response.Content.ReadAsStringAsync().GetAwaiter().GetResult()) ?? new FeeResponse();
            result.StatusCode = response.StatusCode;
            return result;
        }

        /// <summary>
        /// A failed reply is read as the service's validation error (message and ModelState) and
        /// returned in Error.
        /// </summary>
        private static async Task<CreateDocumentResponse> ReadResponseAsync(HttpResponseMessage response)
        {
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            CreateDocumentResponse result;
            if (response.IsSuccessStatusCode)
            {
                result = JsonConvert.DeserializeObject<CreateDocumentResponse>(body) ?? new CreateDocumentResponse();
            }
            else
            {
                var error = !body.TrimStart().StartsWith("{") ? null : JsonConvert.DeserializeObject<CreateDocumentValidationError>(body);
                var message = error?.Message ?? body;
                if (error?.ModelState != null)
                {
                    message = string.Join(" ", new[] { message }.Concat(error.ModelState.Select(x => $"{x.Key}: {string.Join(", ", x.Value)}")));
                }
                result = new CreateDocumentResponse { Error = new CreateDocumentError { Message = message } };
            }
            result.StatusCode = response.StatusCode;
            return result;
        }
    }
}
