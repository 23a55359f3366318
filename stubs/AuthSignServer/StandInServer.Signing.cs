// Stand-in for the e-signing service that 012 (signing client) calls; it cannot be had here. The calls of
// 012, each keeping what it is sent and answering from it (paths under /signIT/api/Integration unless
// they start with /secure):
//   POST document, POST /secure/api/v1/sign2exchange/document/json      create a document
//   PUT  document, POST /secure/api/v1/sign2exchange/editenvelope/json  update the one named by OrderId
//        (OldOrderId), its parties kept by name and email, or by place with EnableSignerDetailUpdates
//   GET  document/{id}, PUT document/{id}/void, GET document/{id}/files?includeCertificate=,
//   GET  document/{id}/draganddrop
//   GET  document/{id}/party/{pid}, PUT .../contact, GET .../signinglink, GET .../rawsigninglink,
//   POST .../resendemail
//   GET  fee?partiesNumber=&workflow=, POST /secure/api/v1/sign2exchange/fee/json   the fee per signer
//   POST brand, GET brand?includeShareBrand=, GET, PUT, DELETE brand/{id}    a login's own brands
//   POST template                                                            a template for AddFileAsTemplate
// A request the service refuses (no file, a party without name or email, an unknown order, brand or
// template id, a logo without content, half an S3 location, a fee without workflow) gets 400 or 404 with
// the body 012 reads there: {Message, ModelState}, or {Error: {Message}} on the sign2exchange and fee calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace AuthSignServer
{
    public sealed partial class StandInServer
    {
        public class Document
        {
            public int OrderId;
            public JObject Request;   // the create request as sent, with the updates merged in
            public int Status;        // ContractStatus: 0 PendingSignatures, 4 Voided
            public decimal Fee;
            public List<Party> Parties = new List<Party>();
        }

        public class Party
        {
            public int Id, Position, EmailsSent;   // Position: place in its group's Parties, -1 representative, -2 known witness
            public string Group, Token;
            public JObject Details;
        }

        public class Brand
        {
            public int Id;
            public string Owner;
            public JObject Request;
        }

        private const string Integration = "/signIT/api/Integration", Sign2Exchange = "/secure/api/v1/sign2exchange";

        public decimal FeePerSigner { get; }
        public ConcurrentDictionary<int, Document> Documents { get; } = new ConcurrentDictionary<int, Document>();
        public ConcurrentDictionary<int, Brand> Brands { get; } = new ConcurrentDictionary<int, Brand>();
        public ConcurrentDictionary<string, JObject> Templates { get; } = new ConcurrentDictionary<string, JObject>();

        private int RouteSigning(HttpListenerRequest request, string body, Login login, out object reply)
        {
            var method = request.HttpMethod;
            reply = null;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var oldStyle = path.StartsWith(Sign2Exchange);
            if (method == "POST" && (path == Integration + "/document" || path == Sign2Exchange + "/document/json"))
            {
                return Create(JObject.Parse(body), oldStyle, out reply);
            }
            if ((method == "PUT" && path == Integration + "/document") || (method == "POST" && path == Sign2Exchange + "/editenvelope/json"))
            {
                return Update(JObject.Parse(body), oldStyle, out reply);
            }
            if ((method == "GET" && path == Integration + "/fee") || (method == "POST" && path == Sign2Exchange + "/fee/json"))
            {
                var document = oldStyle ? JObject.Parse(body)["Document"] as JObject : null;
                var workflow = oldStyle ? (string)document?["Workflow"] : request.QueryString["workflow"];
                var signers = oldStyle ? Signers(PartiesOf(document)) : int.TryParse(request.QueryString["partiesNumber"], out var n) && n >= 0 ? n : -1;
                if (string.IsNullOrEmpty(workflow) || signers < 0) return Refuse(400, "Workflow and a number of parties are required for a fee.", true, out reply);
                reply = new { Fee = signers * FeePerSigner };
                return 200;
            }
            if (path.StartsWith(Integration + "/brand"))
            {
                return RouteBrand(method, path, request.QueryString["includeShareBrand"] == "true", body, login, out reply);
            }
            if (method == "POST" && path == Integration + "/template")
            {
                var template = JObject.Parse(body);
                if (string.IsNullOrWhiteSpace((string)template["S3Bucket"]) != string.IsNullOrWhiteSpace((string)template["S3Key"]))
                {
                    return Refuse(400, "An S3 location needs both S3Bucket and S3Key.", false, out reply);
                }
                var location = new[] { "HttpLocation", "LocalLocation", "S3Key" }.Select(k => (string)template[k]).FirstOrDefault(l => !string.IsNullOrWhiteSpace(l));
                template["Name"] = (string)template["Name"] ?? Path.GetFileName(location);
                var id = Interlocked.Increment(ref _nextId).ToString();
                Templates[id] = template;
                reply = new { TemplateId = id, Name = (string)template["Name"] };
                return 200;
            }
            if (path.StartsWith(Integration + "/document/"))
            {
                var parts = path.Substring(Integration.Length + 10).Split('/');
                if (!int.TryParse(parts[0], out var orderId) || !Documents.TryGetValue(orderId, out var document)) return Refuse(404, "No document with order id " + parts[0] + ".", false, out reply);
                var action = method + " " + string.Join("/", parts.Skip(1).Take(1).Concat(parts.Skip(3)));
                switch (action)
                {
                    case "GET ": reply = Summary(document); return 200;
                    case "PUT void": document.Status = 4; return 200;
                    case "GET files":
                        reply = new { DocumentPath = "orders/" + orderId + "/" + orderId + ".pdf", CertificatePath = request.QueryString["includeCertificate"] == "true" ? "orders/" + orderId + "/certificate.pdf" : null };
                        return 200;
                    case "GET draganddrop":
                        var redirect = (string)document.Request["Document"]["DragAndDropRedirectUrl"];
                        reply = new { DragAndDropUrl = Url + "/draganddrop/" + orderId + (redirect == null ? "" : "?redirectUrl=" + Uri.EscapeDataString(redirect)) };
                        return 200;
                }
                var party = parts.Length > 2 && parts[1] == "party" && int.TryParse(parts[2], out var partyId) ? document.Parties.FirstOrDefault(p => p.Id == partyId) : null;
                if (party == null && parts.Length > 1 && parts[1] == "party") return Refuse(404, "No party " + parts.ElementAtOrDefault(2) + " on document " + orderId + ".", false, out reply);
                switch (action)
                {
                    case "GET party": reply = PartyView(document, party); return 200;
                    case "GET party/signinglink":
                    case "GET party/rawsigninglink":
                        var link = Url + "/sign/" + party.Token + (action.EndsWith("rawsigninglink") ? "?raw=true" : "");
                        reply = new { Name = (string)party.Details["Name"], Email = (string)party.Details["Email"], AccessCode = (string)party.Details["AccessCode"], SigningLink = link };
                        return 200;
                    case "POST party/resendemail": party.EmailsSent++; return 200;
                    case "PUT party/contact":
                        var contact = JObject.Parse(body);
                        if (string.IsNullOrWhiteSpace((string)contact["Name"]) || string.IsNullOrWhiteSpace((string)contact["Email"]))
                        {
                            return Refuse(400, "Name: A party's name and email are required.", false, out reply);
                        }
                        party.Details["Name"] = contact["Name"];
                        party.Details["Email"] = contact["Email"];
                        party.Details["Phone"] = contact["Phone"];
                        party.Details["AccessCode"] = contact["AccessCode"];
                        party.EmailsSent += (bool?)contact["IsResendEmail"] == true ? 1 : 0;
                        return 200;
                }
            }
            reply = new { Message = "No HTTP resource was found that matches the request URI." };
            return 404;
        }

        /// <summary>The refusal as 012 reads it: {Error: {Message}} on the sign2exchange and fee calls, else
        /// {Message, ModelState} (a message "Key: text" goes into ModelState under Key).</summary>
        private static int Refuse(int status, string message, bool asError, out object reply)
        {
            var colon = message.IndexOf(": ");
            reply = asError ? new { Error = new { Message = message } }
                : colon < 0 ? (object)new { Message = message }
                : new { Message = "The request is invalid.", ModelState = new Dictionary<string, string[]> { { message.Substring(0, colon), new[] { message.Substring(colon + 2) } } } };
            return status;
        }

        private int Create(JObject sent, bool oldStyle, out object reply)
        {
            var refusal = Check(sent);
            if (refusal != null) return Refuse(400, refusal, oldStyle, out reply);
            var document = new Document { OrderId = Interlocked.Increment(ref _nextId), Request = sent };
            SetParties(document, false);
            Documents[document.OrderId] = document;
            reply = Created(document);
            return 200;
        }

        private int Update(JObject sent, bool oldStyle, out object reply)
        {
            var orderId = (int?)sent["Document"]?["OrderId"] ?? (int?)sent["Document"]?["OldOrderId"];
            if (orderId == null || !Documents.TryGetValue(orderId.Value, out var document)) return Refuse(404, "No document with order id " + orderId + ".", oldStyle, out reply);
            if (document.Status == 4) return Refuse(400, "Document " + orderId + " is voided.", oldStyle, out reply);
            var merged = (JObject)document.Request.DeepClone();
            merged.Merge(sent, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Ignore });
            var refusal = Check(merged);
            if (refusal != null) return Refuse(400, refusal, oldStyle, out reply);
            document.Request = merged;
            SetParties(document, (bool?)sent["EnableSignerDetailUpdates"] == true);
            reply = Created(document);
            return 200;
        }

        /// <summary>The service's own checks of a document: why it is refused, or null.</summary>
        private string Check(JObject sent)
        {
            var document = sent["Document"] as JObject ?? new JObject();
            var files = (sent["Files"] as JArray ?? new JArray()).OfType<JObject>().ToList();
            if (files.Count == 0) return "Files: File object cannot be null or empty.";
            if (PartiesOf(document).Any(p => (int?)p.Details["Type"] != 5 && (string.IsNullOrEmpty((string)p.Details["Name"]) || string.IsNullOrEmpty((string)p.Details["Email"]))))
            {
                return "PartyGroups: Signer or approver's name and email cannot be null or empty.";
            }
            var template = files.Select(f => (string)f["TemplateId"]).FirstOrDefault(t => t != null && !Templates.ContainsKey(t));
            if (template != null) return "TemplateId: No template " + template + ".";
            var brandId = (int?)document["BrandId"];
            if (brandId != null && !Brands.ContainsKey(brandId.Value)) return "BrandId: No brand " + brandId + ".";
            var related = (int?)document["RelatedOrderId"];
            return related != null && !Documents.ContainsKey(related.Value) ? "RelatedOrderId: No document with order id " + related + "." : null;
        }

        /// <summary>Each group's parties, then its representative and its known witness.</summary>
        private static List<Party> PartiesOf(JObject document) =>
            (document?["PartyGroups"] as JArray ?? new JArray()).OfType<JObject>().SelectMany(g =>
                (g["Parties"] as JArray ?? new JArray()).Select((p, i) => new { p, i })
                    .Concat(new[] { new { p = g["GroupRepresentative"], i = -1 }, new { p = g["KnownWitnessDetails"], i = -2 } })
                    .Where(x => x.p is JObject).Select(x => new Party { Group = (string)g["PartiesType"], Position = x.i, Details = (JObject)x.p })).ToList();

        private static int Signers(List<Party> parties) => parties.Count(p => p.Position >= 0 && ((int?)p.Details["Role"] ?? 0) == 0);

        /// <summary>Takes the parties of the document as it now stands; one that was there already (the same
        /// name and email in its group, or the same place with signer detail updates) keeps its id, token and
        /// emails; a new one gets a signing email unless emails are disabled. The fee follows the signers.</summary>
        private void SetParties(Document document, bool byPlace)
        {
            var before = document.Parties;
            var emails = (bool?)document.Request["Document"]?["DisableEmail"] == true ? 0 : 1;
            document.Parties = PartiesOf(document.Request["Document"] as JObject);
            foreach (var party in document.Parties)
            {
                var kept = before.FirstOrDefault(b => b.Group == party.Group && (byPlace ? b.Position == party.Position
                    : (string)b.Details["Name"] == (string)party.Details["Name"] && string.Equals((string)b.Details["Email"], (string)party.Details["Email"], StringComparison.OrdinalIgnoreCase)));
                party.Id = kept?.Id ?? Interlocked.Increment(ref _nextId);
                party.Token = kept?.Token ?? Guid.NewGuid().ToString("N");
                party.EmailsSent = kept?.EmailsSent ?? emails;
            }
            document.Fee = Signers(document.Parties) * FeePerSigner;
        }

        private object Created(Document document) => new
        {
            OrderId = document.OrderId,
            ViewUrl = Url + "/view/" + document.OrderId,
            Fee = document.Fee,
            StatusCode = 200,
            SignItDocuments = new[]
            {
                new
                {
                    Id = document.OrderId,
                    Status = document.Status,
                    SignItParties = document.Parties.Select(p => new
                    {
                        p.Id, Name = (string)p.Details["Name"], Email = (string)p.Details["Email"], Status = PartyStatus(document),
                        PartyTypeName = p.Group, Role = (int?)p.Details["Role"] ?? 0, Ordinal = (int?)p.Details["Ordinal"], SignerExpiringToken = new { p.Token }
                    }).ToList()
                }
            }
        };

        private static int PartyStatus(Document document) => document.Status == 4 ? 8 : 0;   // PartyStatus Voided, else Pending

        private static object PartyView(Document document, Party party)
        {
            var d = party.Details;
            var witnessed = (int?)d["Type"] == 5 && party.Position >= 0
                ? document.Parties.FirstOrDefault(p => p.Group == party.Group && p.Position >= 0 && (int?)p.Details["Type"] != 5 && (int?)p.Details["Ordinal"] == (int?)d["Ordinal"]) : null;
            return new
            {
                party.Id, Name = (string)d["Name"], Email = (string)d["Email"], PhoneNumber = (string)d["Phone"], Status = PartyStatus(document),
                AccessCode = (string)d["AccessCode"], Type = (int?)d["Type"] ?? 0, Role = (int?)d["Role"] ?? 0, IsRepresentative = party.Position == -1,
                Ordinal = (int?)d["Ordinal"], SignOrder = (int?)d["SignOrder"] ?? 0, WitnessForId = witnessed?.Id
            };
        }

        private static object Summary(Document document)
        {
            var doc = (JObject)document.Request["Document"];
            return new
            {
                DocumentId = document.OrderId,
                OrderId = document.OrderId,
                ClientReference = (string)doc["ClientReference"],
                RetailerReference = (string)doc["RetailerReference"],
                DocumentDescription = (string)doc["DocumentDescription"],
                NotifyUrl = (string)doc["NotifyUrl"],
                ContractStatusNotifyUrl = (string)doc["ContractStatusNotifyUrl"],
                SignerStatusNotifyUrl = (string)doc["SignerStatusNotifyUrl"],
                Workflow = (int?)doc["Workflow"] ?? 0,
                Fee = document.Fee,
                HasSignOrder = document.Parties.Any(p => ((int?)p.Details["SignOrder"] ?? 0) > 0),
                DisableEmailSent = (bool?)doc["DisableEmail"],
                Status = document.Status,
                Parties = document.Parties.Select(p => PartyView(document, p)).ToList()
            };
        }

        /// <summary>A login's brands: created, listed (with the brands others share, when asked), read,
        /// updated and deleted by their owner; a brand's logos and colours are replaced by type.</summary>
        private int RouteBrand(string method, string path, bool includeShared, string body, Login login, out object reply)
        {
            var parts = path.Substring(Integration.Length + 6).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            Brand brand = null;
            if (parts.Length == 1 && (!int.TryParse(parts[0], out var brandId) || !Brands.TryGetValue(brandId, out brand) || (brand.Owner != login.Username && (method != "GET" || (bool?)brand.Request["IsShared"] != true))))
            {
                return Refuse(404, "No brand " + parts[0] + ".", false, out reply);
            }
            var sent = body.Length == 0 ? new JObject() : JObject.Parse(body);
            var logo = (sent["Logos"] as JArray ?? new JArray()).FirstOrDefault(l => ((string)l["LogoFileBytes"] ?? "").Length == 0 && string.IsNullOrWhiteSpace((string)l["LogoResourceUrl"]));
            if (logo != null) return Refuse(400, "Logos: Logo " + (string)logo["LogoName"] + " has no file.", false, out reply);
            reply = null;
            switch (method + parts.Length)
            {
                case "GET0":
                    reply = new { Brands = Brands.Values.Where(b => b.Owner == login.Username || (includeShared && (bool?)b.Request["IsShared"] == true)).OrderBy(b => b.Id).Select(b => BrandView(b, login)).ToList() };
                    return 200;
                case "GET1":
                    reply = new { Brands = new[] { BrandView(brand, login) } };
                    return 200;
                case "POST0":
                    if (string.IsNullOrWhiteSpace((string)sent["BrandName"])) return Refuse(400, "BrandName: Brand name can not be null.", false, out reply);
                    brand = new Brand { Id = Interlocked.Increment(ref _nextId), Owner = login.Username, Request = sent };
                    Brands[brand.Id] = brand;
                    reply = new { BrandId = brand.Id };
                    return 200;
                case "PUT1":
                    if (!string.IsNullOrWhiteSpace((string)sent["BrandName"])) brand.Request["BrandName"] = sent["BrandName"];
                    foreach (var flag in new[] { "IsDefaultByLogin", "IsDefaultByClient", "IsShared" }.Where(f => (bool?)sent[f] == true)) brand.Request[flag] = true;
                    foreach (var list in new[] { "Logos", "Colors" })
                    {
                        foreach (var item in sent[list] as JArray ?? new JArray())
                        {
                            var stored = (JArray)brand.Request[list];
                            stored.Where(x => (int?)x["Type"] == (int?)item["Type"]).ToList().ForEach(x => x.Remove());
                            stored.Add(item);
                        }
                    }
                    return 200;
                case "DELETE1":
                    Brands.TryRemove(brand.Id, out _);
                    return 200;
            }
            reply = new { Message = "No HTTP resource was found that matches the request URI." };
            return 404;
        }

        private static JObject BrandView(Brand brand, Login login)
        {
            var view = (JObject)brand.Request.DeepClone();
            view["BrandId"] = brand.Id;
            view["IsOwner"] = brand.Owner == login.Username;
            return view;
        }
    }
}
