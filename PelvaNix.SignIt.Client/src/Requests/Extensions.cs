/*
 * Posts a CreateDocumentRequest as JSON to the given host and turns the reply into a
 * CreateDocumentResponse. Both methods create a short-lived HttpClient with a ten-minute timeout
 * and a bearer token, serialize the whole request with Json.NET, block until the reply arrives,
 * then copy the HTTP status onto the parsed result. They differ only in the endpoint path:
 * document creation or envelope editing.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using PelvaNix.SignIt.Client.Models;
using PelvaNix.SignIt.Client.Responses;
using Newtonsoft.Json;

namespace PelvaNix.SignIt.Client.Requests
{
    public static class Extensions
    {
        public static CreateDocumentResponse Execute(this CreateDocumentRequest request, string host, string accessToken)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.Timeout = TimeSpan.FromMinutes(10);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                var taskResult = httpClient.PostAsync($"{host.TrimEnd('/')}/secure/api/v1/sign2exchange/document/json", content);
                // Blocks the calling thread until the reply arrives; a network failure or timeout
                // is thrown here as an AggregateException.
                taskResult.Wait();

                // The body is parsed whatever the status code; an empty body yields an otherwise
                // empty response that still carries the status code.
                var response = JsonConvert.DeserializeObject<CreateDocumentResponse>(taskResult.Result.Content.ReadAsStringAsync().Result) ?? new CreateDocumentResponse();

                // Set after parsing, so the real HTTP status replaces any StatusCode value in the
                // body.
                response.StatusCode = taskResult.Result.StatusCode;

                return response;
            }
        }

        public static CreateDocumentResponse EditEnvelope(this CreateDocumentRequest request, string host, string accessToken)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.Timeout = TimeSpan.FromMinutes(10);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                // Only this path differs from Execute; the parsing and status handling below are
                // the same.
                var taskResult = httpClient.PostAsync($"{host.TrimEnd('/')}/secure/api/v1/sign2exchange/editenvelope/json", content);
                taskResult.Wait();

                var response = JsonConvert.DeserializeObject<CreateDocumentResponse>(taskResult.Result.Content.ReadAsStringAsync().Result) ?? new CreateDocumentResponse();

                response.StatusCode = taskResult.Result.StatusCode;

                return response;
            }
        }
    }
}
