/*
 * Sets security and caching headers on ASP.NET responses. AddStandardSecurityHeaders applies each
 * helper in turn: no-cache headers, HSTS or an http-to-https redirect, frame options, the
 * content-type sniffing block, and the non-strict content security policy. Every helper does
 * nothing when the response is null. The Remove-then-Add pattern keeps a single value per header
 * even when a helper runs twice on the same response.
 */
using System;
using System.Web;

namespace SolriVex.Web.Helpers
{
    public static class SecurityHelper
    {
        public static void AddStandardSecurityHeaders(HttpResponse response, HttpRequest request)
        {
            AddCacheControl(response);
            AddStrictTransportSecurity(response, request);
            SetXFrameOptions(response);
            SetXContentTypeOptions(response);
            // Uses the default strict=false, so the looser policy applies: inline scripts and
            // styles, eval, and data: images are allowed.
            AddContentSecurityPolicy(response);
        }

        public static HttpResponse AddCacheControl(HttpResponse response)
        {
            if (response != null)
            {
                response.Cache.SetCacheability(HttpCacheability.NoCache);
                response.Cache.AppendCacheExtension(@"no-store, must-revalidate");
                response.AppendHeader("Pragma", "no-cache");
                response.AppendHeader("Expires", "0");
            }

            return response;
        }

        public static void AddStrictTransportSecurity(HttpResponse response, HttpRequest request)
        {
            if (response != null && request != null)
            {
               var scheme = request.Url.Scheme;

                switch (scheme)
                {
                    case "https":
                        response.Headers.Remove("Strict-Transport-Security");
                        // A max-age of 31536000 seconds is 365 days, and includeSubDomains extends
                        // the rule to every subdomain.
                        response.AddHeader("Strict-Transport-Security", "max-age=31536000; includeSubDomains");
                        break;
                    case "http":
                        // A plain http request is sent a 301 to the https form of the same URL,
                        // unless the lowercased URL contains "solrivexwebadmin". Only the status
                        // and the Location header are set; the response is not ended here.
                        if (!request.Url.AbsoluteUri.ToLower().Contains("solrivexwebadmin"))
                        {
                            string url = request.Url.AbsoluteUri.Replace("http://", "https://");
                            response.Status = "301 Moved Permanently";
                            response.AddHeader("Location", url);
                        }
                        break;
                    // Any other scheme gets neither the header nor a redirect.
                    default:
                        break;
                }
            }
        }

        public static HttpResponse SetXFrameOptions(HttpResponse response)
        {
            if (response != null)
            {
                response.Headers.Remove("X-Frame-Options");
                response.Headers.Add("X-Frame-Options", "SAMEORIGIN");
            }

            return response;
        }

        public static HttpResponse SetXContentTypeOptions(HttpResponse response)
        {
            if (response != null)
            {
                response.Headers.Remove("X-Content-Type-Options");
                response.Headers.Add("X-Content-Type-Options", "nosniff");
            }

            return response;
        }

        public static HttpResponse AddContentSecurityPolicy(HttpResponse response, bool strict = false)
        {
            if (response != null)
            {
                response.Headers.Remove("Content-Security-Policy");
                if (strict)
                {
                    // Strict mode limits every resource type to the page's own origin.
                    response.Headers.Add("Content-Security-Policy", "default-src 'self';");
                }
                else
                {
                    response.Headers.Add("Content-Security-Policy", "default-src 'self';script-src 'self' 'unsafe-inline' 'unsafe-eval';style-src 'self' 'unsafe-inline';img-src 'self' data:");
                }
            }

            return response;
        }
    }
}
