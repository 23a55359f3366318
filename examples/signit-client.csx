// Example for 012 (README): one call of each API group. Make a brand and a template, price and create a document
// with one signer from both, update it, read its summary, files, drag-and-drop URL and the signer's signing link,
// then void it. The token comes from signing in with 011; the host is the stand-in's (stubs/AuthSignServer).
// ORDER=<id> sends the calls on the created document to that order id instead.
using PelvaNix.SignIt.Client.Apis;
using PelvaNix.SignIt.Client.Enums;
using PelvaNix.SignIt.Client.Models;

var host = Environment.GetEnvironmentVariable("HOST") ?? "http://127.0.0.1:8085";
var token = PelvaNix.AuthClient.Requests.Api.Authenticate(host, "client", "client-secret").ResourceOwnerFlow().Execute("admin", "secret").AccessToken;
var brand = new BrandApi(host, token).CreateBrand().SetBrandName("Firm").SetHeaderTextColor("#1a2b3c").ExecuteAsync().Result;
var template = TemplateApi.Host(host, token).SetFileName("terms.html").SetHttpLocation("http://files.example/terms.html").AddTemplate().Result;
Console.WriteLine("brand " + brand.BrandId + ", template " + template);
var templateId = (string)Newtonsoft.Json.Linq.JObject.Parse(template)["TemplateId"];
var signHere = new List<SignTagAnchor> { new SignTagAnchor { AnchorString = "/sign/" } };
var documents = new DocumentApi(host, token);
var request = documents.CreateDocument().SetMatter("M-1001").AddFileAsHtml("<p>Agreed. /sign/</p>", "agreement.html").AddFileAsTemplate(templateId).ApplyBranding(brand.BrandId).
    CustomizedTagFlow(Workflow.CustomizedTags).AddSigner("Buyer", "Ann Smith", "ann@example.com", signTagAnchors: signHere);
Console.WriteLine("fee: " + request.GetFee(token).Fee);
var created = request.Execute();
Console.WriteLine("created: order " + created.OrderId + ", " + created.StatusCode + ", fee " + created.Fee);
var order = int.TryParse(Environment.GetEnvironmentVariable("ORDER"), out var id) ? id : created.OrderId;
var updated = documents.UpdateDocument(order).AddSigner("Buyer", "Ann Smith", "ann@example.com", signTagAnchors: signHere).AddSigner("Buyer", "Bob Smith", "bob@example.com", signTagAnchors: signHere).
    AddFileAsTemplate(templateId).ExecuteAsUpdateCommand(token);
Console.WriteLine("updated: " + updated.StatusCode + " " + (updated.Error?.Message ?? "fee " + updated.Fee));
try
{
    var summary = documents.GetDocumentSummary(order).Result;
    Console.WriteLine("summary: " + summary.ClientReference + ", " + summary.Status + ", " + string.Join(", ", summary.Parties.Select(p => p.Id + " " + p.Name + " <" + p.Email + ">")));
    var files = documents.GetDocumentAndCertificate(order, true).Result;
    Console.WriteLine("files: " + files.DocumentPath + ", " + files.CertificatePath + "; drag and drop: " + documents.GetDragAndDropUrl(order).Result.DragAndDropUrl);
    Console.WriteLine("signing link: " + new PartyApi(host, token).GetSigningLink(order, summary.Parties[0].Id).Result.SigningLink);
    documents.VoidDocument(order).Wait();
    Console.WriteLine("after void: " + documents.GetDocumentSummary(order).Result.Status);
}
catch (AggregateException e)
{
    Console.WriteLine("refused: " + e.GetBaseException().Message);
}
