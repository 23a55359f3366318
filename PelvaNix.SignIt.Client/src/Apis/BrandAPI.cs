/*
 * Wraps a brand HTTP service: BrandApi makes the read and delete calls itself and hands out
 * builder objects for create and update, all carrying the same host and access token.
 * BrandCreateRequest collects a name, flags, logos and colors in one BrandRequest through chained
 * setters, then ExecuteAsync checks it locally and posts it. Failed HTTP responses are not thrown;
 * the raw response body is returned inside the response object's Error or Message, so callers must
 * check those fields. Validation failures, in contrast, throw before any request is sent.
 */
using PelvaNix.SignIt.Client.Constants;
using PelvaNix.SignIt.Client.Enums;
using PelvaNix.SignIt.Client.Extensions;
using PelvaNix.SignIt.Client.Helper;
using PelvaNix.SignIt.Client.Requests;
using PelvaNix.SignIt.Client.Responses;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PelvaNix.SignIt.Client.Apis
{
    /// <summary>
    /// Holds only the host and token, so one instance can serve many calls; each method builds its
    /// URL by joining the host with an ApiEndpoints path.
    /// </summary>
    public class BrandApi
    {
        private readonly string _accessToken;
        private readonly string _host;
        /// <summary>
        /// Passed as the timeout argument to each HTTP extension call made here.
        /// </summary>
        private readonly int httpTimeOutMins = 3;

        public BrandApi(string host, string accessToken)
        {
            _accessToken = accessToken;
            _host = host;
        }

        /// <summary>
        /// Returns a fresh builder with its own empty BrandRequest; nothing is sent until
        /// ExecuteAsync is called on it.
        /// </summary>
        public BrandCreateRequest CreateBrand()
        {
            var brandRequest = new BrandRequest();
            return new BrandCreateRequest(_host, _accessToken, brandRequest);
        }

        /// <summary>
        /// Same pattern as CreateBrand, but the builder also carries the id of the brand to change.
        /// </summary>
        public BrandUpdateRequest UpdateBrand(int brandId)
        {
            var brandRequest = new BrandRequest();
            return new BrandUpdateRequest(_host, _accessToken, brandRequest, brandId);
        }

        public async Task<BrandSummary> GetBrandsAsync(bool includeShareBrand = false)
        {
            // includeShareBrand only changes the endpoint path that ApiEndpoints builds.
            var url = _host + ApiEndpoints.GetBrands(includeShareBrand);
            var response = await url.GetAsync(_accessToken, httpTimeOutMins);
            // The body is read before the status check so it can serve as the error text on
            // failure.
            var data = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                return new BrandSummary
                {
                    Error = new BrandError
                    {
                        ErrorMessage = data
                    }
                };
            }
            // On success the body is deserialized directly, and Error is left to whatever the JSON
            // supplies.
            var brands = JsonConvert.DeserializeObject<BrandSummary>(data);
            return brands;
        }


        /// <summary>
        /// Same flow as GetBrandsAsync but for a single brand id, still returned as a BrandSummary.
        /// </summary>
        public async Task<BrandSummary> GetBrandAsync(int brandId)
        {
            var url = _host + ApiEndpoints.GetBrand(brandId);
            var response = await url.GetAsync(_accessToken, httpTimeOutMins);
            var data = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode && !response.IsSuccessStatusCode)
            {
                return new BrandSummary
                {
                    Error = new BrandError
                    {
                        ErrorMessage = data
                    }
                };
            }
            var brands = JsonConvert.DeserializeObject<BrandSummary>(data);
            return brands;
        }

        public async Task<BrandActionResponse> DeleteBrandAsync(int brandId)
        {
            var url = _host + ApiEndpoints.DeleteBrand(brandId);
            // No body is sent with the delete.
            var response = await url.DeleteAsync(null, _accessToken, httpTimeOutMins);
            var data = await response.Content.ReadAsStringAsync();
            // Success and failure share one shape: IsSuccess mirrors the status code and Message
            // holds the raw body either way.
            return new BrandActionResponse
            {
                IsSuccess = response.IsSuccessStatusCode,
                Message = data
            };
        }
    }

    /// <summary>
    /// Fluent builder: every setter changes the shared BrandRequest and returns this, so calls can
    /// be chained and ExecuteAsync sends everything set so far.
    /// </summary>
    public class BrandCreateRequest
    {

        private readonly int _httpTimeOutMins = 3;
        private readonly string _accessToken;
        private readonly string _host;
        private BrandRequest _brandRequest;


        internal BrandCreateRequest(string host, string accessToken, BrandRequest brandRequest)
        {
            _accessToken = accessToken;
            _host = host;
            _brandRequest = brandRequest;
        }

        public BrandCreateRequest SetBrandName(string brandName)
        {
            _brandRequest.BrandName = brandName;
            return this;
        }


        /// <summary>
        /// This class has no setter that clears this flag once set; the same holds for
        /// SetDefaultAsClient.
        /// </summary>
        public BrandCreateRequest SetDefaultAsLogin()
        {
            _brandRequest.IsDefaultByLogin = true;
            return this;
        }

        public BrandCreateRequest SetDefaultAsClient()
        {
            _brandRequest.IsDefaultByClient = true;
            return this;
        }

        /// <summary>
        /// Format and name come from the URL's path, e.g. "images/logo.png" gives LogoFormat "png"
        /// and LogoName "logo.png"; a URL with no extension gives an empty format, which
        /// CheckBrandRequest then rejects.
        /// </summary>
        public BrandCreateRequest SetLogoByUrl(string url)
        {
            // Each call appends another primary logo rather than replacing an earlier one.
            _brandRequest.Logos.Add(new BrandLogoRequest()
            {
                LogoResourceUrl = url,
                Type = BrandLogoType.Primary,
                LogoFormat = Path.GetExtension(url).TrimStart('.'),
                LogoName = Path.GetFileName(url)

            });
            return this;
        }

        /// <summary>
        /// The format is taken from the enum value's name, not from LogoName, so LogoName needs no
        /// extension.
        /// </summary>
        public BrandCreateRequest SetLogoByBytes(byte[] fileBytes, LogoExtension extension, string LogoName)
        {
            _brandRequest.Logos.Add(new BrandLogoRequest()
            {
                LogoFileBytes = fileBytes,
                Type = BrandLogoType.Primary,
                LogoFormat = extension.ToString(),
                LogoName = LogoName
            });
            return this;
        }

        /// <summary>
        /// Color setters append entries; calling one twice adds two entries of the same type
        /// instead of overwriting the first.
        /// </summary>
        public BrandCreateRequest SetHeaderBackgroundColor(string value)
        {
            _brandRequest.Colors.Add(new BrandColorRequest()
            {
                Type = BrandColorType.HeaderBackground,
                Value = value
            });
            return this;
        }


        public BrandCreateRequest SetHeaderTextColor(string value)
        {
            _brandRequest.Colors.Add(new BrandColorRequest()
            {
                Type = BrandColorType.HeaderText,
                Value = value
            });
            return this;
        }

        public BrandCreateRequest SetButtonBackgroundColor(string value)
        {
            _brandRequest.Colors.Add(new BrandColorRequest()
            {
                Type = BrandColorType.ButtonBackground,
                Value = value
            });
            return this;
        }

        public BrandCreateRequest SetButtonTextColor(string value)
        {
            _brandRequest.Colors.Add(new BrandColorRequest()
            {
                Type = BrandColorType.ButtonText,
                Value = value
            });
            return this;
        }

        /// <summary>
        /// Validation runs first and throws on bad input, so no HTTP call is made for a rejected
        /// request.
        /// </summary>
        public async Task<CreateBrandResponse> ExecuteAsync()
        {
            CheckBrandRequest(_brandRequest);
            var url = _host + ApiEndpoints.CreateBrand();
            var response = await url.PostAsync(_brandRequest, _accessToken, _httpTimeOutMins);
            var responseData = await response.Content.ReadAsStringAsync();
            // As with the reads, a failed post returns the raw body in Error instead of throwing.
            if (!response.IsSuccessStatusCode)
            {
                return new CreateBrandResponse
                {
                    Error = new BrandError
                    {
                        ErrorMessage = responseData
                    }
                };
            }
            var createBrand = JsonConvert.DeserializeObject<CreateBrandResponse>(responseData);
            return createBrand;
        }

        /// <summary>
        /// Checks in order: name, then each logo, then each color, throwing a plain Exception at
        /// the first problem found.
        /// </summary>
        private void CheckBrandRequest(BrandRequest brandRequest)
        {
            if (string.IsNullOrWhiteSpace(brandRequest.BrandName))
            {
                throw new Exception("Brand name can not be null.");
            }
            if (brandRequest.Logos.Any())
            {
                foreach (var logo in brandRequest.Logos)
                {
                    if (string.IsNullOrWhiteSpace(logo.LogoName))
                    {
                        throw new Exception("Logo name can not be null.");
                    }

                    // A logo needs either bytes or a non-blank URL; having both also passes.
                    if (logo.LogoFileBytes == null && string.IsNullOrWhiteSpace(logo.LogoResourceUrl))
                    {
                        throw new Exception("Logo must has a file attached.");
                    }

                    // The format is upper-cased and compared to the LogoExtension member names,
                    // e.g. "png" passes only if a member is named exactly "PNG".
                    if (!Enum.GetNames(typeof(LogoExtension)).Contains(logo.LogoFormat.ToUpper()))
                    {
                        throw new Exception("Logo must be PNG, JPG and GIF");
                    }
                }
            }
            if (brandRequest.Colors.Any())
            {
                foreach (var color in brandRequest.Colors)
                {
                    if (string.IsNullOrWhiteSpace(color.Value))
                    {
                        throw new Exception("Value of color can not be null");
                    }
                    // Blank values are caught above, so the hex check only sees non-blank strings.
                    if (!ValidationCheckHelper.IsColorCodeValid(color.Value))
                    {
                        throw new Exception("Value of color must be HEX format");
                    }
                }
            }
        }

    }
}
