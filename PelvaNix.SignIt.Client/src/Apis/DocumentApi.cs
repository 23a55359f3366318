// ReSharper disable once CheckNamespace
using Formatting = Newtonsoft.Json.Formatting;
using JsonConvert = Newtonsoft.Json.JsonConvert;

namespace PelvaNix.SignIt.Client.Apis
{
    using Constants;
    using Enums;
    using Extensions;
    using Newtonsoft.Json;
    using Requests;
    using Responses;
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;

    /// <summary>
    /// Calls order-level document endpoints directly. Each method joins the host and an endpoint
    /// path by plain string concatenation, sends with the stored token and timeout, and reads the
    /// body. It throws HttpRequestException carrying that body when the status is not a success.
    /// Otherwise, where a result is returned, the body is deserialised with JsonConvert. The
    /// builder methods at the end send nothing themselves.
    /// </summary>
    public class DocumentApi
    {
        /// <summary>
        /// Shared timeout argument for every HTTP call in this class.
        /// </summary>
        private const int HttpTimeOutMinutes = 3;

        private readonly string _accessToken;
        private readonly string _host;

        public DocumentApi(string host, string accessToken)
        {
            _host = host;
            _accessToken = accessToken;
        }

        /// <summary>
        /// This method will merge all documents into one document
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="includeCertificate"></param>
        /// <returns></returns>
        public async Task<DocumentFiles> GetDocumentAndCertificate(int orderId, bool includeCertificate)
        {
            // The flag is handed to the endpoint builder, so whether certificates come back is
            // decided by the URL alone.
            var requestUri = _host + ApiEndpoints.GetFilestUrl(orderId, includeCertificate);
            var response = await requestUri.GetAsync(_accessToken, HttpTimeOutMinutes);
            var responseBody = await response.Content.ReadAsStringAsync();
            // The body is read before this check so that the server's error text becomes the
            // exception message.
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(responseBody);
            }
            var deserializedResponse = JsonConvert.DeserializeObject<DocumentFiles>(responseBody);
            return deserializedResponse;
        }

        /// <summary>
        /// This method will void all documents in the process
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public async Task VoidDocument(int orderId)
        {
            var requestUri = _host + ApiEndpoints.VoidDocumentUrl(orderId);
            // Voiding sends no body and success returns nothing, so callers learn of a failure
            // only through the thrown exception.
            var response = await requestUri.PutAsync(null, _accessToken, HttpTimeOutMinutes);
            var responseBody = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(responseBody);
            }
        }

        /// <summary>
        /// This method will return document summary
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public async Task<DocumentSummary> GetDocumentSummary(int orderId)
        {
            var requestUri = _host + ApiEndpoints.GetDocumentMetadataUrl(orderId);
            var response = await requestUri.GetAsync(_accessToken, HttpTimeOutMinutes);
            var responseBody = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(responseBody);
            }
            var deserializedResponse = JsonConvert.DeserializeObject<DocumentSummary>(responseBody);
            return deserializedResponse;
        }

        public async Task<DragAndDropUrlResponse> GetDragAndDropUrl(int orderId)
        {
            var requestUri = _host + ApiEndpoints.GetDragAndDropUrl(orderId);
            var response = await requestUri.GetAsync(_accessToken, HttpTimeOutMinutes);
            var responseBody = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(responseBody);
            }
            var deserializedResponse = JsonConvert.DeserializeObject<DragAndDropUrlResponse>(responseBody);
            return deserializedResponse;
        }

        /// <summary>
        /// Builds a request from CreateBaseDocumentRequest, which carries only the host, and wraps
        /// it with the order id and the Generic workflow; no call is made until the returned
        /// request runs.
        /// </summary>
        public UpdateDocumentRequest UpdateDocument(int orderId)
        {
            var documentRequest = CreateBaseDocumentRequest();
            return new UpdateDocumentRequest(orderId, documentRequest, Workflow.Generic);
        }

        /// <summary>
        /// Unlike CreateDocument, this passes no access token to the request, only the host.
        /// </summary>
        public BaseCreateRequest CreateBaseDocumentRequest()
        {
            return new BaseCreateRequest(_host);
        }

        /// <summary>
        /// This method is to create a basic document with only party attached
        /// </summary>
        /// <returns></returns>
        public BaseCreateRequest CreateDocument()
        {
            return new BaseCreateRequest(_host, _accessToken);
        }
    }
}
