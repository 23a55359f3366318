/*
 * Builds a brand update through chained setters that each change one shared BrandRequest and
 * return the same instance; ExecuteAsync then validates that request and sends it with PutAsync to
 * the update endpoint for the stored brand id. The logo setters add primary logo entries. They
 * take format and name from a URL's extension and file name, or from the given enum and name. The
 * colour setters append one typed colour entry each. Validation throws a plain Exception before
 * any network call if a logo lacks a name, content or a PNG/JPG/GIF format, or if a colour is
 * blank or fails IsColorCodeValid. A failed response is not thrown: its status and raw body come
 * back in a BrandActionResponse.
 */
namespace PelvaNix.SignIt.Client.Apis
{
    using System;
    using System.Linq;
    using System.IO;
    using System.Threading.Tasks;
    using Client.Helper;
    using Constants;
    using Extensions;
    using Requests;
    using Responses;
    using Enums;
    using Formatting = Newtonsoft.Json.Formatting;
    using JsonConvert = Newtonsoft.Json.JsonConvert;

    public class BrandUpdateRequest
    {
        private readonly string _accessToken;
        private readonly string _host;
        private BrandRequest _brandRequest;
        private int _brandId;
        /// <summary>
        /// Passed as the timeout argument of PutAsync; it is fixed at 3, and nothing here changes
        /// it per request.
        /// </summary>
        private readonly int _httpTimeOutMins = 3;

        /// <summary>
        /// Keeps the given BrandRequest by reference, so every setter edits the caller's object.
        /// Its Logos and Colors must already be non-null, because the setters add to them without
        /// checks.
        /// </summary>
        internal BrandUpdateRequest(string host, string accessToken, BrandRequest brandRequest, int brandId)
        {
            _accessToken = accessToken;
            _host = host;
            _brandRequest = brandRequest;
            _brandId = brandId;
        }

        public BrandUpdateRequest SetBrandName(string brandName)
        {
            _brandRequest.BrandName = brandName;
            return this;
        }

        /// <summary>
        /// Only ever sets the flag to true; nothing here clears it, or IsDefaultByClient, once set.
        /// </summary>
        public BrandUpdateRequest SetDefaultAsLogin()
        {
            _brandRequest.IsDefaultByLogin = true;
            return this;
        }

        public BrandUpdateRequest SetDefaultAsClient()
        {
            _brandRequest.IsDefaultByClient = true;
            return this;
        }

        /// <summary>
        /// Url must be public accessed, and must end with an extension.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public BrandUpdateRequest SetLogoByUrl(string url)
        {
            // Format and name come from the URL's last segment. A URL ending in /logo.png gives
            // format "png" and name "logo.png", which passes validation as PNG. A URL with no
            // extension gives an empty format and is rejected in ExecuteAsync. Each call adds
            // another logo rather than replacing one.
            _brandRequest.Logos.Add(new BrandLogoRequest
            {
                LogoResourceUrl = url,
                Type = BrandLogoType.Primary,
                LogoFormat = Path.GetExtension(url).TrimStart('.'),
                LogoName = Path.GetFileName(url)
            });
            return this;
        }

        public BrandUpdateRequest SetLogoByBytes(byte[] fileBytes, LogoExtension extension, string LogoName)
        {
            // The format is the enum name, so it always passes the format check, but a blank name
            // or null bytes still fail validation.
            _brandRequest.Logos.Add(new BrandLogoRequest
            {
                LogoFileBytes = fileBytes,
                Type = BrandLogoType.Primary,
                LogoFormat = extension.ToString(),
                LogoName = LogoName
            });
            return this;
        }

        public BrandUpdateRequest SetHeaderBackgroundColor(string value)
        {
            // Colour setters append, so calling one twice sends two entries of the same type; the
            // value is only checked in ExecuteAsync.
            _brandRequest.Colors.Add(new BrandColorRequest
            {
                Type = BrandColorType.HeaderBackground,
                Value = value
            });
            return this;
        }

        public BrandUpdateRequest SetHeaderTextColor(string value)
        {
            _brandRequest.Colors.Add(new BrandColorRequest
            {
                Type = BrandColorType.HeaderText,
                Value = value
            });
            return this;
        }

        public BrandUpdateRequest SetButtonBackgroundColor(string value)
        {
            _brandRequest.Colors.Add(new BrandColorRequest
            {
                Type = BrandColorType.ButtonBackground,
                Value = value
            });
            return this;
        }

        public BrandUpdateRequest SetButtonTextColor(string value)
        {
            _brandRequest.Colors.Add(new BrandColorRequest
            {
                Type = BrandColorType.ButtonText,
                Value = value
            });
            return this;
        }

        /// <summary>
        /// Validation runs first and throws before any request is sent. After that, a failed status
        /// is not thrown but reported through IsSuccess, with the body in Message either way.
        /// </summary>
        public async Task<BrandActionResponse> ExecuteAsync()
        {
            CheckBrandRequest(_brandRequest);
            var requestUri = _host + ApiEndpoints.UpdateBrand(_brandId);
            var response = await requestUri.PutAsync(_brandRequest, _accessToken, _httpTimeOutMins);

            var responseBody = await response.Content.ReadAsStringAsync();

            return new BrandActionResponse
            {
                IsSuccess = response.IsSuccessStatusCode,
                Message = responseBody
            };
        }

        private void CheckBrandRequest(BrandRequest brandRequest)
        {
            // Empty lists skip these checks entirely, so a request with no logos or colours is
            // sent as is.
            if (brandRequest.Logos.Any())
            {
                foreach (var logo in brandRequest.Logos)
                {
                    if (string.IsNullOrWhiteSpace(logo.LogoName))
                    {
                        throw new Exception("Logo name can not be null.");
                    }
                    // A logo passes with either bytes or a non-blank URL; an empty byte array
                    // counts as attached.
                    if (logo.LogoFileBytes == null && string.IsNullOrWhiteSpace(logo.LogoResourceUrl))
                    {
                        throw new Exception("Logo must has a file attached.");
                    }
                    // Upper-cases the format before matching the enum names, so "jpg" passes but
                    // "jpeg" fails.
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
                    if (!color.Value.IsColorCodeValid())
                    {
                        throw new Exception("Value of color must be HEX format");
                    }
                }
            }
        }
    }
}
