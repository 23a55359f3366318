using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace SolriVex.SearchProviders
{
    /// <summary>
    /// HTTP client of the SAI Global order service: a client's orders with their certificates, a
    /// certificate's document, and marking an order read.
    /// </summary>
    public class SAIGlobalOrder : OrderClient
    {
        public SAIGlobalOrder(Dictionary<string, string> properties) : base(properties)
        {
        }

        /// <summary>
        /// The client's orders; each certificate gives an entry in AttachmentCertificates and a
        /// "Transaction[i]" dictionary (orderId, certificateReference, productName and its amounts).
        /// </summary>
        public async Task<List<IDictionary<string, object>>> GetOrderDetailsAsync(Dictionary<string, object> clientInfo)
        {
            using (var client = CreateClient(null, null))
            {
                var orders = await GetOrdersAsync(client, WithQuery(RequestAddressUri, clientInfo)).ConfigureAwait(false);
                var result = new List<IDictionary<string, object>>();
                foreach (var o in orders)
                {
                    var order = MapOrder(o, false);
                    var certificates = o.SelectToken(Option("CertificateMapping") ?? "certificate") as JArray ?? new JArray();
                    var infos = new List<SAIGlobalCertificateInfo>();
                    for (int i = 0; i < certificates.Count; i++)
                    {
                        var c = certificates[i];
                        var reference = (string)c.SelectToken(Option("CertificateReferenceMapping"));
                        var product = (string)c.SelectToken(Option("ProductNameMapping"));
                        infos.Add(new SAIGlobalCertificateInfo { CertificateReference = reference, ProductName = product });
                        order[LegalSearchProviderResource.OrderDictionaryKeyName_Transaction + "[" + i + "]"] = new Dictionary<string, object>
                        {
                            { "orderId", order.TryGetValue("OrderId", out var id) ? id : null },
                            { "certificateReference", reference },
                            { "productName", product },
                            { "TransactionAmount", (decimal?)c.SelectToken(Option("TransactionAmountMapping")) ?? 0m },
                            { "TransactionGSTAmount", (decimal?)c.SelectToken(Option("TransactionGSTAmountMapping")) ?? 0m }
                        };
                    }
                    if (infos.Count > 0)
                    {
                        order[LegalSearchProviderResource.OrderDictionaryKeyName_AttachmentCertificates] = infos;
                    }
                    result.Add(order);
                }
                return result;
            }
        }

        /// <summary>Marks the order read, so the service stops returning it.</summary>
        public async Task MarkAsRead(Dictionary<string, object> clientInfo, string orderId)
        {
            using (var client = CreateClient(null, null))
            using (var content = new FormUrlEncodedContent(clientInfo.ToDictionary(c => c.Key, c => Convert.ToString(c.Value))))
            using (var response = await client.PostAsync(RequestAddressUri.TrimEnd('/') + "/" + Uri.EscapeDataString(orderId) + "/read", content).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exceptions.SearchProviderException(string.Format("{0} {1} marking order {2} read", (int)response.StatusCode, response.ReasonPhrase, orderId));
                }
            }
        }

        /// <summary>The certificate's document (PDF).</summary>
        public async Task<Tuple<string, byte[]>> GetDocumentAsync(Dictionary<string, object> clientInfo, string certificateReference)
        {
            using (var client = CreateClient(null, null))
            {
                var uri = WithQuery(RequestAddressUri.TrimEnd('/') + "/certificates/" + Uri.EscapeDataString(certificateReference), clientInfo);
                return await GetDocumentAsync(client, uri, certificateReference + ".pdf").ConfigureAwait(false);
            }
        }
    }
}
