// Stand-in for the SAI Global and GlobalX order services whose orders 016's SearchProviderJob fetches through 025's
// SAIGlobalOrder and GlobalXOrder; neither service can be had here. One small HTTP server on 127.0.0.1 keeping the
// orders the firm places (as its users do on the providers' sites): POST /sai/orders or /globalx/orders with the
// order's JSON, or PlaceSaiOrder / PlaceGlobalXOrder in-process. Each product ordered gets a certificate, a one-page
// PDF naming the order, its reference and the product, and is charged its fee with 10% GST.
//   SAI Global (the client's code and token as clientInfo.* query or form values):
//   GET  /sai/orders?clientInfo.clientCode=&clientInfo.clientToken=&clientInfo.termsAndConditionsAccepted=True
//        the client's unread orders (orderId, syndicationUniqueRefNo, orderStatus, orderDateTime, certificate[])
//   POST /sai/orders/{orderId}/read          marks the order read, so it is not listed again
//   GET  /sai/orders/certificates/{ref}?clientInfo...   the certificate's PDF
//   GlobalX (the firm's login as Basic credentials):
//   GET  /globalx/orders?firmId=&dateTime=&transId=&users=   since dateTime: a transaction per product (transId,
//        MatterReference, userId, DocStatus, dateTime, productDescription, reference, retailPrice and retailGst in
//        cents) and an entry per certificate (MatterReference, File, FileType, DocumentId, DocumentDescription, Criteria)
//   GET  /globalx/documents/{DocumentId}.pdf   a certificate
// A wrong token or login is refused with 401, SAI terms not accepted with 400, an unknown order or document with 404.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OrderServer
{
    public sealed class StandInServer : IDisposable
    {
        public class Certificate
        {
            public string Reference, Product;
            public decimal Fee;
            public byte[] Pdf;
        }

        public class Order
        {
            public int Id;
            public string Service, Client, Token, User, Reference;
            public DateTime Placed;
            public bool Read;
            public List<Certificate> Certificates = new List<Certificate>();
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _user, _password;
        private int _nextId = 5000;

        public ConcurrentDictionary<int, Order> Orders { get; } = new ConcurrentDictionary<int, Order>();
        public string Url { get; }

        /// <summary>Listens on 127.0.0.1:port (0 takes a free port); user/password is the firm's GlobalX login.</summary>
        public StandInServer(int port, string user, string password)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            _user = user;
            _password = password;
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        /// <summary>A SAI Global order of the client (code and token) with the firm's reference ("matter:user").</summary>
        public Order PlaceSaiOrder(string clientCode, string clientToken, string reference, params (string Product, decimal Fee)[] products) =>
            Place("sai", clientCode, clientToken, null, reference, products);

        /// <summary>A GlobalX order of one of the firm's users with the firm's reference ("matter:user").</summary>
        public Order PlaceGlobalXOrder(string user, string reference, params (string Product, decimal Fee)[] products) =>
            Place("globalx", _user, null, user, reference, products);

        private Order Place(string service, string client, string token, string user, string reference, IEnumerable<(string Product, decimal Fee)> products)
        {
            var order = new Order { Id = Interlocked.Increment(ref _nextId), Service = service, Client = client, Token = token, User = user, Reference = reference, Placed = DateTime.Now };
            foreach (var product in products)
            {
                var id = Interlocked.Increment(ref _nextId).ToString();
                order.Certificates.Add(new Certificate
                {
                    Reference = "C" + id, Product = product.Product, Fee = product.Fee,
                    Pdf = Pdf(new[] { service == "sai" ? "SAI Global" : "GlobalX", "Order " + order.Id + ", reference " + reference, product.Product, "Certificate C" + id })
                });
            }
            Orders[order.Id] = order;
            return order;
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            int status;
            object reply;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                status = Route(context.Request, body, out reply);
            }
            catch (Exception ex)
            {
                status = 500;
                reply = new { Message = ex.Message };
            }
            var certificate = reply as Certificate;
            var bytes = certificate != null ? certificate.Pdf : Encoding.UTF8.GetBytes(reply == null ? "" : JsonConvert.SerializeObject(reply));
            context.Response.StatusCode = status;
            context.Response.ContentType = certificate != null ? "application/pdf" : "application/json";
            if (certificate != null) context.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + certificate.Reference + ".pdf\"");
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private int Route(HttpListenerRequest request, string body, out object reply)
        {
            var parts = request.Url.AbsolutePath.Trim('/').Split('/');
            var method = request.HttpMethod;
            reply = null;
            if (method == "POST" && parts.Length == 2 && parts[1] == "orders" && (parts[0] == "sai" || parts[0] == "globalx"))
            {
                var sent = JObject.Parse(body);
                var products = (sent["products"] as JArray ?? new JArray()).Select(p => ((string)p["name"], (decimal?)p["fee"] ?? 0m)).ToArray();
                if (products.Length == 0 || string.IsNullOrWhiteSpace((string)sent["reference"])) return Refuse(400, "An order needs a reference and products.", out reply);
                var order = Place(parts[0], (string)sent["clientCode"] ?? _user, (string)sent["clientToken"], (string)sent["user"], (string)sent["reference"], products);
                reply = new { orderId = order.Id, certificates = order.Certificates.Select(c => c.Reference) };
                return 200;
            }
            if (parts[0] == "sai")
            {
                var values = method == "POST" ? body.Split('&').Select(p => p.Split('=')).ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p.Length > 1 ? p[1] : ""))
                    : request.QueryString.AllKeys.Where(k => k != null).ToDictionary(k => k, k => request.QueryString[k]);
                values.TryGetValue("clientInfo.clientCode", out var client);
                values.TryGetValue("clientInfo.clientToken", out var token);
                var own = Orders.Values.Where(o => o.Service == "sai" && o.Client == client).ToList();
                if (string.IsNullOrEmpty(client) || own.Any(o => o.Token != token)) return Refuse(401, "The client code or token was refused.", out reply);
                if (method == "GET" && parts.Length == 2)
                {
                    if (!values.TryGetValue("clientInfo.termsAndConditionsAccepted", out var terms) || !terms.Equals("true", StringComparison.OrdinalIgnoreCase))
                    {
                        return Refuse(400, "The terms and conditions have not been accepted.", out reply);
                    }
                    reply = own.Where(o => !o.Read).OrderBy(o => o.Id).Select(o => new
                    {
                        orderId = o.Id.ToString(), syndicationUniqueRefNo = o.Reference, clientReference = o.Reference, orderStatus = "Complete",
                        orderDateTime = o.Placed.ToString("s"),
                        certificate = o.Certificates.Select(c => new { certificateReference = c.Reference, productName = c.Product, productFee = c.Fee, productFeeGST = Gst(c.Fee) })
                    }).ToList();
                    return 200;
                }
                if (method == "POST" && parts.Length == 4 && parts[3] == "read" && int.TryParse(parts[2], out var id) && own.FirstOrDefault(o => o.Id == id) is Order read)
                {
                    read.Read = true;
                    return 200;
                }
                if (method == "GET" && parts.Length == 4 && parts[2] == "certificates")
                {
                    reply = own.SelectMany(o => o.Certificates).FirstOrDefault(c => c.Reference == parts[3]);
                    return reply == null ? Refuse(404, "No certificate " + parts[3] + ".", out reply) : 200;
                }
            }
            if (parts[0] == "globalx")
            {
                if (request.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_user + ":" + _password)))
                {
                    return Refuse(401, "The firm's login was refused.", out reply);
                }
                var own = Orders.Values.Where(o => o.Service == "globalx").OrderBy(o => o.Id).ToList();
                if (method == "GET" && parts.Length == 2 && parts[1] == "orders")
                {
                    var since = DateTime.TryParse(request.QueryString["dateTime"], out var d) ? d : DateTime.MinValue;
                    var users = (request.QueryString["users"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    var entries = new List<object>();
                    foreach (var o in own.Where(o => o.Placed >= since && (users.Length == 0 || users.Contains(o.User))))
                    {
                        entries.AddRange(o.Certificates.Select(c => (object)new
                        {
                            transId = o.Id, MatterReference = o.Reference, userId = o.User, DocStatus = "Complete", dateTime = o.Placed.ToString("s"),
                            productDescription = c.Product, reference = c.Reference, retailPrice = c.Fee * 100, retailGst = Gst(c.Fee) * 100
                        }));
                        entries.AddRange(o.Certificates.Select(c => (object)new
                        {
                            MatterReference = o.Reference, File = Url + "globalx/documents/" + c.Reference + ".pdf", FileType = "pdf", DocumentId = c.Reference,
                            DocumentDescription = c.Product, Criteria = o.Reference
                        }));
                    }
                    reply = entries;
                    return 200;
                }
                if (method == "GET" && parts.Length == 3 && parts[1] == "documents")
                {
                    reply = own.SelectMany(o => o.Certificates).FirstOrDefault(c => c.Reference + ".pdf" == parts[2]);
                    return reply == null ? Refuse(404, "No document " + parts[2] + ".", out reply) : 200;
                }
            }
            return Refuse(404, "No such resource.", out reply);
        }

        private static decimal Gst(decimal fee) => Math.Round(fee / 10, 2);

        private static int Refuse(int status, string message, out object reply)
        {
            reply = new { Message = message };
            return status;
        }

        /// <summary>A one-page PDF with the lines in Helvetica.</summary>
        private static byte[] Pdf(IEnumerable<string> lines)
        {
            var text = new StringBuilder("BT /F1 11 Tf 50 790 Td 14 TL");
            foreach (var line in lines)
            {
                text.Append(" (").Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '");
            }
            text.Append(" ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + Encoding.ASCII.GetByteCount(text.ToString()) + " >>\nstream\n" + text + "\nendstream",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(Encoding.ASCII.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            var xref = Encoding.ASCII.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
