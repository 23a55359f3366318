/*
 * Sends a password-grant token request to the host's /connect/token endpoint, authenticating the
 * client with HTTP Basic credentials, and maps the JSON reply into a ResourceOwnerResponse. The
 * constructor stores the AuthRequest, and Execute blocks on the async HTTP calls. Any exception in
 * sending, reading or parsing is returned as a response with status 500 and the exception text
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PelvaNix.AuthClient.Responses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelvaNix.AuthClient.Requests
{
  // ResourceOwnerReqeust implements a resource owner request against the IdP.
  public class ResourceOwnerReqeust
  {
    private readonly AuthRequest _clientRequest;

    public ResourceOwnerReqeust(AuthRequest clientRequest)
    {
      if (clientRequest == null)
      {
        throw new ArgumentNullException(nameof(clientRequest));
      }

      _clientRequest = clientRequest;
    }

    // Execute executes the request.
    public ResourceOwnerResponse Execute(string username, string password)
    {
      string endpoint = _clientRequest.BaseReqeust.Host.TrimEnd('/') + "/connect/token";

      using (var client = new HttpClient())
      {
        client.Timeout = TimeSpan.FromSeconds(60);

        // ClientId and ClientSecret are joined with a colon and Base64-encoded from UTF-8 bytes,
        // as Basic authentication expects.
        string basicToken = $"{_clientRequest.ClientId}:{_clientRequest.ClientSecret}";
        string basicTokenBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(basicToken));

        var message = new HttpRequestMessage(HttpMethod.Post, endpoint);
        message.Headers.Authorization = new AuthenticationHeaderValue("Basic", basicTokenBase64);

        var formData = new Dictionary<string, string>
        {
          { "grant_type", "password" },
          { "username", username },
          { "password", password },
          { "scope", "openid offline_access profile infsec:identity infsec:basic" }
        };

        message.Content = new FormUrlEncodedContent(formData);
        message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

        try
        {
          Task<HttpResponseMessage> task = client.SendAsync(message);
          // Wait blocks the calling thread until the send finishes; a failed send surfaces as an
          // AggregateException caught below.
          task.Wait();

          Task<string> readTask = task.Result.Content.ReadAsStringAsync();
          readTask.Wait();

          // The body is parsed whatever the status code is, so a body that is not a JSON object
          // ends in the catch.
          var data = (JObject)JsonConvert.DeserializeObject(readTask.Result);
          var response = new ResourceOwnerResponse()
          {
            AccessToken = data.Value<string>("access_token"),
            ExpiresIn = data.Value<int>("expires_in"),
            RefreshToken = data.Value<string>("refresh_token"),
            StatusCode = task.Result.StatusCode
          };

          return response;
        }
        catch (Exception e)
        {
          var errorResponse = new ResourceOwnerResponse();
          // Every exception maps to 500 here, even when the server answered with some other
          // status.
          errorResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
          errorResponse.Errors = new string[] { e.ToString() };

          return errorResponse;
        }
      }
    }
  }
}
