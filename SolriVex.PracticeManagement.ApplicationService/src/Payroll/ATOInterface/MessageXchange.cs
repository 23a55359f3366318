/*
 * Posts pay event XML to the MessageXchange API and reads back submission status through one
 * HttpClient that all instances share. The static constructor adds TLS 1.2 to the allowed
 * protocols before it creates that client. Each instance fixes its MXCParameters when it is
 * constructed, loading them from the database when none are passed. It also builds the
 * Authorization value once from the decrypted user id and password. Both requests send that value
 * together with the decrypted user id as Sender-ID.
 */
using System;
using System.Net;
using System.Net.Http;

using SolriVex.Common;

using SolriVex.PracticeManagement.ApplicationService.Parameters;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll.ATOInterface
{
    public class MessageXchange
    {
        private static readonly HttpClient _httpClient;

        private readonly MXCParameters _mxcParams;
        private readonly string _authorisationKey;

        public MXCParameters Parameters => _mxcParams;

        static MessageXchange()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            _httpClient = new HttpClient();
        }

        public MessageXchange(MXCParameters parameters = null)
        {
            _mxcParams = parameters == null ? ExtensibleParameter.FromDatabase<MXCParameters>("PROADM") : parameters;
            // Built once per instance, so parameters changed after construction are not picked up
            // by this object.
            _authorisationKey = MXCPostMessage.BuildAuthorisationKey(_mxcParams.UserId, _mxcParams.Password);
        }

        public HttpResponseMessage SendPayEvent(string PayEventXML, string conversationId, bool updateEvent, string ABN)
        {
            // APIAddress is joined by plain concatenation, so it has to end exactly where
            // "SendMessage_Auth" can follow.
            var uriPath = _mxcParams.APIAddress + "SendMessage_Auth?P=" + _mxcParams.ProjectKey;

            var request = new HttpRequestMessage
            {
                RequestUri = new Uri(uriPath),
                Method = HttpMethod.Post,
                Content = new MXCPostMessage().BuildContent(PayEventXML, conversationId, updateEvent, ABN, _mxcParams.StpService)
            };
            request.Headers.Add("Sender-ID", _mxcParams.UserId);
            request.Headers.Add("Authorization", _authorisationKey);

            // The response is returned without being disposed, so the caller owns it and must
            // dispose it.
            return TaskHelper.ExecuteSync(() =>
            {
                return _httpClient.SendAsync(request);
            });
        }

        public string FetchPayEvntSubmissionStatus(string conversationId)
        {
            // conversationId and the decrypted keys are appended as given, without URL encoding.
            var uriPath = _mxcParams.APIAddress + "DataStoreRead_Auth?P=" + _mxcParams.ProjectKey + "&D=" + _mxcParams.DataStoreKey + "&conversationid=" + conversationId;

            var request = new HttpRequestMessage
            {
                RequestUri = new Uri(uriPath),
                Method = HttpMethod.Get
            };
            request.Headers.Add("Sender-ID", _mxcParams.UserId);
            request.Headers.Add("Authorization", _authorisationKey);

            // The response is disposed once its body has been read as a string, and the body is
            // returned whatever the status code.
            using (var response = TaskHelper.ExecuteSync(() =>
            {
                return _httpClient.SendAsync(request);
            }))
            {
                return TaskHelper.ExecuteSync(() =>
                {
                    return response.Content.ReadAsStringAsync();
                });
            }
        }
    }
}
