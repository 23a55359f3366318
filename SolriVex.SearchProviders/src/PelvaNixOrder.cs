using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SolriVex.SearchProviders
{
    /// <summary>
    /// HTTP client of the PelvaNix order service: the orders of the firm, and their documents.
    /// </summary>
    public class PelvaNixOrder : OrderClient
    {
        public PelvaNixOrder(Dictionary<string, string> properties) : base(properties)
        {
        }

        /// <summary>The orders; an order's download address is its attachment.</summary>
        public async Task<List<IDictionary<string, object>>> GetOrderDetailsAsync()
        {
            using (var client = CreateClient(Option("UserName"), Option("Password")))
            {
                var orders = await GetOrdersAsync(client, RequestAddressUri).ConfigureAwait(false);
                return orders.Select(o =>
                {
                    IDictionary<string, object> order = MapOrder(o);
                    if (order.TryGetValue("DownloadUrl", out var url) && !string.IsNullOrEmpty((string)url))
                    {
                        order[LegalSearchProviderResource.OrderDictionaryKeyName_Attachments] = url;
                    }
                    return order;
                }).ToList();
            }
        }

        /// <summary>The document at the address, with the user's credentials.</summary>
        public async Task<System.Tuple<string, byte[]>> GetDocumentAsync(string fileName, string user, string password)
        {
            using (var client = CreateClient(user ?? Option("UserName"), password ?? Option("Password")))
            {
                return await GetDocumentAsync(client, fileName, Path.GetFileName(fileName.Split('?')[0])).ConfigureAwait(false);
            }
        }
    }
}
