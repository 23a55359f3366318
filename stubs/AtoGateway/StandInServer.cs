// Stand-in for the messaging gateway that 022's Payroll ATOInterface (MessageXchange, MXCPostMessage) lodges single
// touch payroll pay events through; the gateway and the ATO behind it cannot be had here. One small HTTP server on
// 127.0.0.1 answering the two calls MessageXchange makes, with HTTP basic credentials (Authorization) and Sender-ID:
//   POST {base}SendMessage_Auth?P={project key}   multipart form: ConversationId, ABN, Service (PAYEVNT2018 or
//        PAYEVNT2020), UpdateEvent, Message (the pay event XML); kept under the project key and conversation id
//   GET  {base}DataStoreRead_Auth?P={project key}&D={data store key}&conversationid={id}
//        the ATO's answer to that message, worked out from what was sent (empty while nothing was sent under it):
//        events of severity Error for a payer ABN or payee tax file number that fails its check digits, an ABN that
//        differs from the form's, a payee count that differs from the message's; else one Information event.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace AtoGateway
{
    public sealed class StandInServer : IDisposable
    {
        public class Submission
        {
            public string ConversationId, ABN, Service, Message;
            public bool UpdateEvent;
            public DateTime Received;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _user, _password;

        /// <summary>What was sent, by project key and conversation id.</summary>
        public ConcurrentDictionary<string, Submission> Submissions { get; } = new ConcurrentDictionary<string, Submission>();
        public string Url { get; }

        /// <summary>Listens on 127.0.0.1:port (0 takes a free port) for the gateway login user/password.</summary>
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
            string reply;
            try
            {
                byte[] body;
                using (var buffer = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(buffer);
                    body = buffer.ToArray();
                }
                status = Route(context.Request, body, out reply);
            }
            catch (Exception ex)
            {
                status = 500;
                reply = Fault(ex.Message);
            }
            var bytes = Encoding.UTF8.GetBytes(reply ?? "");
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Fault(string message) => new XElement("Fault", new XElement("Message", message)).ToString();

        private int Route(HttpListenerRequest request, byte[] body, out string reply)
        {
            var path = request.Url.AbsolutePath;
            var project = request.QueryString["P"];
            reply = null;
            if (request.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_user + ":" + _password))
                || request.Headers["Sender-ID"] != _user)
            {
                reply = Fault("The sender's credentials were refused.");
                return 401;
            }
            if (string.IsNullOrEmpty(project))
            {
                reply = Fault("No project key (P) was given.");
                return 400;
            }

            if (request.HttpMethod == "POST" && path.EndsWith("/SendMessage_Auth"))
            {
                var form = ReadForm(request.ContentType, body);
                form.TryGetValue("ConversationId", out var conversationId);
                form.TryGetValue("Service", out var service);
                form.TryGetValue("Message", out var message);
                if (string.IsNullOrEmpty(conversationId) || string.IsNullOrEmpty(message) || (service != "PAYEVNT2018" && service != "PAYEVNT2020"))
                {
                    reply = Fault("A message needs a conversation id, the service PAYEVNT2018 or PAYEVNT2020 and the pay event.");
                    return 400;
                }
                var submission = new Submission
                {
                    ConversationId = conversationId,
                    ABN = form.TryGetValue("ABN", out var abn) ? abn : "",
                    Service = service,
                    UpdateEvent = form.TryGetValue("UpdateEvent", out var update) && update == "true",
                    Message = message,
                    Received = DateTime.Now
                };
                if (!Submissions.TryAdd(project + "/" + conversationId, submission))
                {
                    reply = Fault("Conversation " + conversationId + " was already sent.");
                    return 409;
                }
                reply = new XElement("SendMessageResponse", new XElement("ConversationId", conversationId), new XElement("Status", "Received")).ToString();
                return 200;
            }

            if (request.HttpMethod == "GET" && path.EndsWith("/DataStoreRead_Auth"))
            {
                if (string.IsNullOrEmpty(request.QueryString["D"]))
                {
                    reply = Fault("No data store key (D) was given.");
                    return 400;
                }
                reply = Submissions.TryGetValue(project + "/" + request.QueryString["conversationid"], out var submission) ? AtoResponse(submission) : "";
                return 200;
            }

            reply = Fault("No such call.");
            return 404;
        }

        /// <summary>The fields of a multipart/form-data body by name.</summary>
        private static Dictionary<string, string> ReadForm(string contentType, byte[] body)
        {
            var form = new Dictionary<string, string>();
            var at = contentType?.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase) ?? -1;
            if (at < 0) return form;
            var boundary = "--" + contentType.Substring(at + 9).Split(';')[0].Trim('"', ' ');
            foreach (var part in Encoding.UTF8.GetString(body).Split(new[] { boundary }, StringSplitOptions.None))
            {
                var split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (split < 0) continue;
                var headers = part.Substring(0, split);
                var name = headers.Split(';').Select(h => h.Trim()).FirstOrDefault(h => h.StartsWith("name=", StringComparison.OrdinalIgnoreCase));
                if (name == null) continue;
                var value = part.Substring(split + 4);
                form[name.Substring(5).Trim('"')] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
            }
            return form;
        }

        /// <summary>The ATO's answer to one pay event, from its content.</summary>
        private static string AtoResponse(Submission submission)
        {
            var events = new List<XElement>();
            Action<string, string, string> error = (code, text, where) =>
                events.Add(new XElement("Event", new XElement("Severity", "Error"), new XElement("Code", code), new XElement("Description", text), new XElement("Path", where)));

            XElement message = null;
            try
            {
                // The pay event is the payer's element followed by the employees' (no single root).
                var xml = submission.Message;
                message = XElement.Parse("<Message>" + (xml.StartsWith("<?xml") ? xml.Substring(xml.IndexOf("?>") + 2) : xml) + "</Message>");
            }
            catch (System.Xml.XmlException ex)
            {
                error("MESSAGE.XML", "The pay event is not well-formed XML: " + ex.Message, "/");
            }

            int payees = 0;
            decimal gross = 0, withheld = 0;
            if (message != null)
            {
                var payer = message.Elements().FirstOrDefault(e => e.Name.LocalName == "PAYEVNT");
                var payerAbn = payer?.Descendants().FirstOrDefault(e => e.Name.LocalName == "AustralianBusinessNumberId")?.Value ?? "";
                if (!ValidAbn(payerAbn)) error("PAYER.ABN", "The payer's ABN " + payerAbn + " is not valid.", "PAYEVNT/Rp/AustralianBusinessNumberId");
                else if (payerAbn != submission.ABN) error("PAYER.ABN.DIFFERS", "The payer's ABN " + payerAbn + " differs from the ABN " + submission.ABN + " it was sent under.", "PAYEVNT/Rp/AustralianBusinessNumberId");

                var payeeElements = message.Elements().Where(e => e.Name.LocalName == "PAYEVNTEMP").SelectMany(e => e.Elements().Where(p => p.Name.LocalName == "Payee")).ToList();
                payees = payeeElements.Count;
                for (int i = 0; i < payeeElements.Count; i++)
                {
                    var tfn = payeeElements[i].Descendants().FirstOrDefault(e => e.Name.LocalName == "TaxFileNumberId")?.Value ?? "";
                    var number = payeeElements[i].Descendants().FirstOrDefault(e => e.Name.LocalName == "EmploymentPayrollNumberId")?.Value ?? "";
                    if (!ValidTfn(tfn)) error("PAYEE.TFN", "The tax file number of payee " + number + " is not valid.", "PAYEVNTEMP[" + (i + 1) + "]/Payee/Identifiers/TaxFileNumberId");
                    gross += Amounts(payeeElements[i], "GrossA");
                    withheld += Amounts(payeeElements[i], "TaxWithheldA", "IncomeTaxPayAsYouGoWithholdingTaxWithheldA", "IncomePayAsYouGoWithholdingA");
                }
                var count = payer?.Descendants().FirstOrDefault(e => e.Name.LocalName == "InteractionRecordCt")?.Value;
                if (count != payees.ToString()) error("PAYER.RECORD.COUNT", "The payer reports " + count + " payees but the message holds " + payees + ".", "PAYEVNT/Rp/Payroll/InteractionRecordCt");
            }
            if (events.Count == 0)
            {
                events.Add(new XElement("Event", new XElement("Severity", "Information"), new XElement("Code", "MESSAGE.ACCEPTED"),
                    new XElement("Description", "Pay event accepted: " + payees + " payees, gross " + gross.ToString("F2") + ", withheld " + withheld.ToString("F2") + "."),
                    new XElement("Path", "/")));
            }
            return new XElement("DataStoreReadResponse",
                new XElement("ConversationId", submission.ConversationId),
                new XElement("Service", submission.Service),
                new XElement("UpdateEvent", submission.UpdateEvent ? "true" : "false"),
                new XElement("Received", submission.Received.ToString("s")),
                new XElement("Events", events)).ToString();
        }

        private static decimal Amounts(XElement payee, params string[] names) =>
            payee.Descendants().Where(e => names.Contains(e.Name.LocalName) && !e.HasElements)
                .Sum(e => decimal.TryParse(e.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var a) ? a : 0);

        /// <summary>An ABN's check: 11 digits, one taken from the first, weighted 10,1,3,..,19, a sum divisible by 89.</summary>
        private static bool ValidAbn(string abn)
        {
            if (abn == null || abn.Length != 11 || !abn.All(char.IsDigit)) return false;
            int[] weights = { 10, 1, 3, 5, 7, 9, 11, 13, 15, 17, 19 };
            return abn.Select((c, i) => (c - '0' - (i == 0 ? 1 : 0)) * weights[i]).Sum() % 89 == 0;
        }

        /// <summary>A tax file number's check: 9 digits weighted 1,4,3,7,5,8,6,9,10, a sum divisible by 11.</summary>
        private static bool ValidTfn(string tfn)
        {
            if (tfn == null || tfn.Length != 9 || !tfn.All(char.IsDigit)) return false;
            int[] weights = { 1, 4, 3, 7, 5, 8, 6, 9, 10 };
            return tfn.Select((c, i) => (c - '0') * weights[i]).Sum() % 11 == 0;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
