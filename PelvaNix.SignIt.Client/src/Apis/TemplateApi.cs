/*
 * Collects a template upload through a staged fluent chain. The static Host factory is the only
 * entry point and returns INameOrLocation. Each setter writes into one TemplateRequest and returns
 * this instance typed as the next stage's interface, so callers go from an optional name, to a
 * location, to optional options, to AddTemplate. AddTemplate checks that some location is set,
 * posts the request, and returns the raw response body whatever the status code.
 */
namespace PelvaNix.SignIt.Client.Apis
{
    using System;
    using System.Threading.Tasks;
    using Constants;
    using Extensions;
    using Contracts.Template;
    using System.Net.Http;
    using Requests;

    public class TemplateApi : INameOrLocation, ILocation, IOptionsOrAddTemplate, Contracts.Template.IAddTemplate
    {        
        private readonly string _accessToken;
        private readonly string _host;
        private readonly TemplateRequest _templateRequest;
        /// <summary>
        /// Timeout argument for the upload; it is 10 here, while the brand and document clients use
        /// 3.
        /// </summary>
        private readonly int _httpTimeOutMins = 10;

        /// <summary>
        /// Private, so Host is the only way to start the chain.
        /// </summary>
        private TemplateApi(string host, string accessToken)
        {
            _host = host;
            _accessToken = accessToken;
            _templateRequest = new TemplateRequest();
        }

        public static INameOrLocation Host(string host, string accessToken) => new TemplateApi(host, accessToken);
        public ILocation SetFileName(string fileName)
        {
            _templateRequest.Name = fileName;
            return this;
        }
        public IOptionsOrAddTemplate SetHttpLocation(string url)
        {
            _templateRequest.HttpLocation = url;
            return this;
        }
        public IOptionsOrAddTemplate SetLocalLocation(string path)
        {
            _templateRequest.LocalLocation = path;
            return this;
        }
        public IOptionsOrAddTemplate SetS3Location(string bucket, string key)
        {
            _templateRequest.S3Bucket = bucket;
            _templateRequest.S3Key = key;
            return this;
        }
        public Contracts.Template.IAddTemplate SetOptions(bool isSupplemental, bool? mustView, bool? mustAccept)
        {
            _templateRequest.IsSupplemental = isSupplemental;
            _templateRequest.MustView = mustView;
            _templateRequest.MustAccept = mustAccept;
            return this;
        }

        public async Task<string> AddTemplate()
        {
            ValidateRequest(_templateRequest);
            var url = _host + ApiEndpoints.AddTemplate();
            // No status check: an error body is returned exactly as a success body would be.
            var response = await url.PostAsync(_templateRequest, _accessToken, _httpTimeOutMins);
            var responseBody = await response.Content.ReadAsStringAsync();
            return responseBody;
        }

        private void ValidateRequest(TemplateRequest templateRequest)
        {
            // Fails only when all four are blank. A bucket without a key, or several locations at
            // once, still pass and are all sent.
            if (string.IsNullOrWhiteSpace(templateRequest.HttpLocation) && string.IsNullOrWhiteSpace(templateRequest.LocalLocation) &&
                string.IsNullOrWhiteSpace(templateRequest.S3Bucket) && string.IsNullOrWhiteSpace(templateRequest.S3Key))
            {
                throw new Exception("HttpLocation or LocalLocation or S3 location should be set");
            }
        }
    }
}
