using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SolriVex.SearchProviders.Exceptions;

namespace SolriVex.SearchProviders
{
    /// <summary>
    /// Shared HTTP work of the order clients: the provider's address and credentials come from the
    /// provider's properties (BaseAddress/RequestAddressUri, or BaseAddressResponse/ResponseAddressUri,
    /// UserName, Password); orders are a JSON array whose fields are read through the "XMapping" properties
    /// into the order dictionary under the key "X".
    /// </summary>
    public abstract class OrderClient
    {
        protected readonly IDictionary<string, string> Options;

        protected OrderClient(IDictionary<string, string> options)
        {
            Options = options;
        }

        protected string Option(string key) => Options.TryGetValue(key, out var value) ? value : null;

        protected string RequestAddressUri => Option("RequestAddressUri") ?? Option("ResponseAddressUri");

        protected HttpClient CreateClient(string user, string password)
        {
            var baseAddress = Option("BaseAddress") ?? Option("BaseAddressResponse");
            var client = new HttpClient { BaseAddress = new Uri(baseAddress.TrimEnd('/') + "/") };
            if (!string.IsNullOrEmpty(user))
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
            }
            return client;
        }

        protected static string WithQuery(string uri, IDictionary<string, object> query)
        {
            if (query == null || query.Count == 0) return uri;
            return uri + (uri.Contains("?") ? "&" : "?") + string.Join("&", query.Select(q =>
                Uri.EscapeDataString(q.Key) + "=" + Uri.EscapeDataString(Format(q.Value))));
        }

        private static string Format(object value)
        {
            if (value is DateTime d) return d.ToString("s");
            if (value is IEnumerable<string> list) return string.Join(",", list);
            return Convert.ToString(value);
        }

        /// <summary>GETs the orders; a failing status is a SearchProviderException.</summary>
        protected async Task<List<JToken>> GetOrdersAsync(HttpClient client, string uri)
        {
            using (var response = await client.GetAsync(uri).ConfigureAwait(false))
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new SearchProviderException(string.Format("{0} {1}: {2}", (int)response.StatusCode, response.ReasonPhrase, body));
                }
                return string.IsNullOrWhiteSpace(body) ? new List<JToken>() : JArray.Parse(body).ToList();
            }
        }

        /// <summary>Reads every mapped field the order holds; keys containing "Transaction" only where told.</summary>
        protected Dictionary<string, object> MapOrder(JToken order, bool withTransactionKeys = true)
        {
            var result = new Dictionary<string, object>();
            foreach (var mapping in Options.Where(o => o.Key.EndsWith("Mapping") && !string.IsNullOrEmpty(o.Value)))
            {
                var key = mapping.Key.Substring(0, mapping.Key.Length - "Mapping".Length);
                var token = order.SelectToken(mapping.Value);
                if (token == null || token is JContainer || (!withTransactionKeys && key.Contains("Transaction"))) continue;
                result[key] = token.Type == JTokenType.Date ? token.Value<DateTime>().ToString("o") : token.ToString();
            }
            return result;
        }

        /// <summary>GETs a document; null when the provider has none (404).</summary>
        protected static async Task<Tuple<string, byte[]>> GetDocumentAsync(HttpClient client, string uri, string defaultName)
        {
            using (var response = await client.GetAsync(uri).ConfigureAwait(false))
            {
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound) return null;
                if (!response.IsSuccessStatusCode)
                {
                    throw new SearchProviderException(string.Format("{0} {1} getting {2}", (int)response.StatusCode, response.ReasonPhrase, uri));
                }
                var name = response.Content.Headers.ContentDisposition?.FileName?.Trim('"') ?? defaultName;
                return Tuple.Create(name, await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
            }
        }
    }
}
