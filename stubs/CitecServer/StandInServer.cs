// Stand-in for CITEC Confirm, the outside SOAP search service that SearchManager.CITEC posts its searches to
// (at the address in the CITEC parameter's Par_parent); it cannot be had here. One small HTTP server on
// 127.0.0.1 that takes each SOAP search it is sent ({operation}Request with ConfirmStandardFieldsInput and
// {operation}Input) and keeps it:
//   - the WS-Security user name and password must be the service's, else a SOAP fault (HTTP 500);
//   - a new search gets the next confirm reference and is charged the fee, with 10% GST;
//   - a search sent again with its confirm reference is answered free of charge; an unknown one is a fault;
//   - the answer (multipart/related, as the service sends it) holds the envelope with the confirm reference,
//     result code, latest status, enquiry description, totals and the inputs echoed as the search's output,
//     then the rendered result: a one-page PDF listing the search, as the attachment renderedResults names.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace CitecServer
{
    public sealed class StandInServer : IDisposable
    {
        public class Search
        {
            public int ConfirmReference;
            public string Operation, YourReference;
            public List<KeyValuePair<string, string>> Inputs;
            public int Submissions;
        }

        private const string Boundary = "MIMEBoundary_citec";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _username, _password;
        private int _nextReference = 700000;

        public ConcurrentDictionary<int, Search> Searches { get; } = new ConcurrentDictionary<int, Search>();
        public decimal Fee { get; set; }
        public string Url { get; }

        /// <summary>Listens on 127.0.0.1:port (0 takes a free port) for the firm's login username/password.</summary>
        public StandInServer(int port, string username, string password, decimal fee)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            _username = username;
            _password = password;
            Fee = fee;
            Url = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Url + "/");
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
            byte[] bytes;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                bytes = Take(XDocument.Parse(body), out var contentType);
                context.Response.StatusCode = 200;
                context.Response.ContentType = contentType;
            }
            catch (Exception ex)
            {
                bytes = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "env", Soap),
                    new XElement(Soap + "Body", new XElement(Soap + "Fault",
                        new XElement("faultcode", "env:Client"), new XElement("faultstring", ex.Message)))).ToString(SaveOptions.DisableFormatting));
                context.Response.StatusCode = 500;
                context.Response.ContentType = "text/xml; charset=utf-8";
            }
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>Takes one search request and gives the multipart answer.</summary>
        private byte[] Take(XDocument request, out string contentType)
        {
            var token = request.Descendants(Wsse + "UsernameToken").FirstOrDefault();
            if (token == null || (string)token.Element(Wsse + "Username") != _username || (string)token.Element(Wsse + "Password") != _password)
            {
                throw new InvalidOperationException("The security token could not be authenticated or authorized");
            }
            var call = request.Root.Element(Soap + "Body")?.Elements().FirstOrDefault(e => e.Name.LocalName.EndsWith("Request"))
                ?? throw new InvalidOperationException("No search request in the message body");
            var operation = call.Name.LocalName.Substring(0, call.Name.LocalName.Length - "Request".Length);
            var standard = call.Element("ConfirmStandardFieldsInput");
            var given = (string)standard?.Element("confirmReference");

            Search search;
            decimal value = 0;
            if (string.IsNullOrEmpty(given))
            {
                search = new Search
                {
                    ConfirmReference = Interlocked.Increment(ref _nextReference),
                    Operation = operation,
                    YourReference = (string)standard?.Element("yourReference") ?? "",
                    Inputs = call.Element(operation + "Input")?.Elements().Select(e => new KeyValuePair<string, string>(e.Name.LocalName, e.Value)).ToList()
                        ?? new List<KeyValuePair<string, string>>(),
                };
                Searches[search.ConfirmReference] = search;
                value = Fee;
            }
            else if (!int.TryParse(given, out var reference) || !Searches.TryGetValue(reference, out search) || search.Operation != operation)
            {
                throw new InvalidOperationException("Unknown confirm reference " + given + " for " + operation);
            }
            search.Submissions++;

            var description = operation + ": " + string.Join(", ", search.Inputs.Select(i => i.Key + " " + i.Value));
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "env", Soap),
                new XElement(Soap + "Body",
                    new XElement(call.Name.Namespace + (operation + "Response"),
                        new XElement("ConfirmStandardFieldsOutput", new XAttribute("xmlns", ""),
                            new XElement("confirmReference", search.ConfirmReference),
                            new XElement("yourReference", search.YourReference),
                            new XElement("resultCode", "0"),
                            new XElement("latestStatus", "Complete"),
                            new XElement("enquiryDescription", description),
                            new XElement("valueTotal", value.ToString("0.00", CultureInfo.InvariantCulture)),
                            new XElement("gstTotal", Math.Round(value / 10, 2).ToString("0.00", CultureInfo.InvariantCulture))),
                        new XElement(operation + "Output", new XAttribute("xmlns", ""),
                            search.Inputs.Select(i => new XElement(i.Key, i.Value)),
                            new XElement("renderedResults", new XAttribute("contentType", "application/pdf"),
                                new XElement(XName.Get("Include", "http://www.w3.org/2004/08/xop/include"), new XAttribute("href", "cid:result@citec")))))));

            var pdf = Pdf(new[] { "CITEC Confirm " + operation, "Confirm reference " + search.ConfirmReference, "Your reference " + search.YourReference }
                .Concat(search.Inputs.Select(i => i.Key + ": " + i.Value)));
            var answer = new MemoryStream();
            Action<string> write = s => { var b = Encoding.UTF8.GetBytes(s); answer.Write(b, 0, b.Length); };
            write("--" + Boundary + "\r\nContent-Type: application/xop+xml; charset=UTF-8; type=\"text/xml\"\r\nContent-ID: <root@citec>\r\n\r\n");
            write(envelope.ToString(SaveOptions.DisableFormatting));
            write("\r\n--" + Boundary + "\r\nContent-Type: application/pdf\r\nContent-Transfer-Encoding: binary\r\nContent-ID: <result@citec>\r\n\r\n");
            answer.Write(pdf, 0, pdf.Length);
            write("\r\n--" + Boundary + "--\r\n");
            contentType = "multipart/related; type=\"application/xop+xml\"; boundary=\"" + Boundary + "\"; start=\"<root@citec>\"";
            return answer.ToArray();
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
