using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SolriVex.SearchProviders
{
    /// <summary>
    /// HTTP client of the GlobalX order service: the firm's orders and documents since a time; a document
    /// entry (no order id) comes with its file under "Attachments" (file name to contents).
    /// </summary>
    public class GlobalXOrder : OrderClient
    {
        public GlobalXOrder(Dictionary<string, object> clientInfo)
            : base(clientInfo.Where(c => c.Value is string).ToDictionary(c => c.Key, c => (string)c.Value))
        {
            IndividualUsers = clientInfo.TryGetValue("IndividualUsersList", out var users) ? users as List<string> : null;
        }

        private List<string> IndividualUsers { get; }

        public async Task<List<IDictionary<string, object>>> GetOrderDetailsAsync(Dictionary<string, object> options)
        {
            var query = new Dictionary<string, object>(options);
            if (IndividualUsers != null && IndividualUsers.Count > 0)
            {
                query["users"] = IndividualUsers;
            }
            using (var client = CreateClient(Option("UserName"), Option("Password")))
            {
                var result = new List<IDictionary<string, object>>();
                foreach (var o in await GetOrdersAsync(client, WithQuery(RequestAddressUri, query)).ConfigureAwait(false))
                {
                    var order = MapOrder(o);
                    if (order.TryGetValue("DownloadUrl", out var file) && !order.ContainsKey("OrderId"))
                    {
                        var document = await GetDocumentAsync(client, (string)file, Path.GetFileName(((string)file).Split('?')[0])).ConfigureAwait(false);
                        if (document != null)
                        {
                            order[LegalSearchProviderResource.OrderDictionaryKeyName_Attachments] = new Dictionary<string, byte[]> { { document.Item1, document.Item2 } };
                        }
                    }
                    result.Add(order);
                }
                return result;
            }
        }
    }
}
