// Stand-in for the PelvaNix order service whose orders 016's SearchProviderJob fetches through 025's PelvaNixOrder;
// it cannot be had here. The signing service's documents are the firm's orders, read with a login's username and
// password as Basic credentials:
//   GET /orders                       each document as an order: OrderId, ClientReference (the firm's "matter:user"
//                                     reference), Status (Pending, Voided), Description, TotalFee with TotalFeeGST
//                                     (10%), IsBillable, and for a document sent with its data DownloadUrl and
//                                     FileHash (SHA-256 of the file)
//   GET /orders/{id}/{id}.{extension}  the document's file
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace AuthSignServer
{
    public sealed partial class StandInServer
    {
        private int RouteOrders(HttpListenerRequest request, string path, string auth, out object reply)
        {
            var credentials = auth.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))).Split(new[] { ':' }, 2) : new string[0];
            if (credentials.Length != 2 || !Logins.TryGetValue(credentials[0], out var login) || login.Password != credentials[1])
            {
                reply = new { Message = "Authorization has been denied for this request." };
                return 401;
            }
            var parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (request.HttpMethod == "GET" && parts.Length == 1)
            {
                reply = Documents.Values.OrderBy(d => d.OrderId).Select(d =>
                {
                    var document = (JObject)d.Request["Document"];
                    var file = File(d);
                    return new
                    {
                        OrderId = d.OrderId, ClientReference = (string)document["ClientReference"], Status = d.Status == 4 ? "Voided" : "Pending",
                        Description = (string)document["DocumentDescription"], TotalFee = d.Fee, TotalFeeGST = Math.Round(d.Fee / 10, 2), IsBillable = true,
                        DownloadUrl = file == null ? null : Url + "/orders/" + d.OrderId + "/" + d.OrderId + "." + file.Item1,
                        FileHash = file == null ? null : Convert.ToBase64String(SHA256.Create().ComputeHash(file.Item2))
                    };
                }).ToList();
                return 200;
            }
            if (request.HttpMethod == "GET" && parts.Length == 3 && int.TryParse(parts[1], out var orderId) && Documents.TryGetValue(orderId, out var sent)
                && File(sent) is Tuple<string, byte[]> data && parts[2] == orderId + "." + data.Item1)
            {
                reply = data.Item2;
                return 200;
            }
            reply = new { Message = "No order file " + path + "." };
            return 404;
        }

        /// <summary>The extension and bytes of the document's first file, when it was sent as data.</summary>
        private static Tuple<string, byte[]> File(Document document)
        {
            var file = (document.Request["Files"] as JArray)?.OfType<JObject>().FirstOrDefault(f => !string.IsNullOrEmpty((string)f["Data"]));
            return file == null ? null : Tuple.Create(((string)file["Extension"] ?? "pdf").TrimStart('.'), Convert.FromBase64String((string)file["Data"]));
        }
    }
}
