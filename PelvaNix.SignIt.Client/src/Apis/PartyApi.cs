// ReSharper disable once CheckNamespace

using PelvaNix.SignIt.Client.Models.Apis.Requests;

namespace PelvaNix.SignIt.Client.Apis
{
    using Constants;
    using Extensions;
    using Newtonsoft.Json;
    using Responses;
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Formatting = Newtonsoft.Json.Formatting;
    using JsonConvert = Newtonsoft.Json.JsonConvert;

    /// <summary>
    /// Wrapper over the party endpoints. Failures throw HttpRequestException carrying the response
    /// body.
    /// </summary>
    public class PartyApi
    {
        /// <summary>
        /// Left null when the host-only constructor is used, and it is then passed unchanged to
        /// every request helper below.
        /// </summary>
        private readonly string _accessToken;
        private readonly string _host;

        /// <summary>
        /// Minutes, passed to each GET, PUT and POST helper in this class, so all five calls share
        /// one timeout.
        /// </summary>
        private readonly int httpTimeOutMins = 3;

        public PartyApi(string host, string accessToken)
        {
            _accessToken = accessToken;
            _host = host;
        }

        /// <summary>
        /// This api is only used for none authenticated request.
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public PartyApi(string host)
        {
            // The token field is never assigned here, so every method still runs but sends a null
            // token.
            _host = host;
        }

        /// <summary>
        /// Returns nothing on success; the response body is read only to report an error.
        /// </summary>
        public async Task UpdatePartyContact(int orderId, int partyId, PartyContactRequest request)
        {
            // The URL is built by plain string joining, so _host must be a complete prefix for the
            // endpoint path that carries both ids.
            var requestUri = _host + ApiEndpoints.GetUpdatePartyContactUrl(orderId, partyId);
            var response = await requestUri.PutAsync(request, _accessToken, httpTimeOutMins);
            // The body is read before the status check so that it can become the exception message
            // on failure.
            var responseBody = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(responseBody);
            }
        }

        public async Task<PartySummary> GetPartySummary(int orderId, int partyId)
        {
            // Despite the method name, the path comes from the party status endpoint.
            var requestUri = _host + ApiEndpoints.GetPartyStatusUrl(orderId, partyId);
            var response = await requestUri.GetAsync(_accessToken, httpTimeOutMins);
            var responseBody = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                // Nothing is deserialized on failure; the caller gets only the raw body inside the
                // exception.
                throw new HttpRequestException(responseBody);
            }
            // The body is mapped straight to PartySummary, and no checks are run on the result
            // before it is returned.
            var deserializedResponse = JsonConvert.DeserializeObject<PartySummary>(responseBody);
            return deserializedResponse;
        }

        public async Task<PartySigningSummary> GetSigningLink(int orderId, int partyId)
        {
            // This differs from GetRawSigningLink only in the endpoint used; the status check and
            // deserialization are the same.
            var requestUri = _host + ApiEndpoints.GetSigningLinkUrl(orderId, partyId);
            var response = await requestUri.GetAsync(_accessToken, httpTimeOutMins);
            var responseBody = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(responseBody);
            }
            var deserializedResponse = JsonConvert.DeserializeObject<PartySigningSummary>(responseBody);
            return deserializedResponse;
        }

        /// <summary>
        /// Same response shape as GetSigningLink, but it is read from a separate raw-link endpoint.
        /// </summary>
        public async Task<PartySigningSummary> GetRawSigningLink(int orderId, int partyId)
        {
            // The raw-link path also takes both ids, so the two link methods can be swapped
            // without changing their arguments.
            var requestUri = _host + ApiEndpoints.GetRawSigningLinkUrl(orderId, partyId);
            var response = await requestUri.GetAsync(_accessToken, httpTimeOutMins);
            var responseBody = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(responseBody);
            }
            var deserializedResponse = JsonConvert.DeserializeObject<PartySigningSummary>(responseBody);
            return deserializedResponse;
        }

        public async Task ResendEmail(int orderId, int partyId)
        {
            // Both ids select the party whose email is sent again; the call carries no other
            // options.
            var requestUri = _host + ApiEndpoints.GetResendEmailUrl(orderId, partyId);
            // The resend endpoint takes no body.
            var response = await requestUri.PostAsync(null, _accessToken, httpTimeOutMins);
            var responseBody = await response.Content.ReadAsStringAsync();
            // A success status is the only sign that the resend worked, because no response body
            // is returned.
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(responseBody);
            }
        }
    }
}
