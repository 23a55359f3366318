// Example for 012 (README): create a document with one signer, read its summary back, then void it.
// The token comes from signing in with 011; the host is the stand-in's (stubs/AuthSignServer).
using PelvaNix.SignIt.Client.Apis;
using PelvaNix.SignIt.Client.Models;

var host = Environment.GetEnvironmentVariable("HOST") ?? "http://127.0.0.1:8085";
var token = PelvaNix.AuthClient.Requests.Api.Authenticate(host, "client", "client-secret").ResourceOwnerFlow().Execute("admin", "secret").AccessToken;
var documents = new DocumentApi(host, token);
var created = documents.CreateDocument().SetMatter("M-1001").AddFileAsHtml("<p>Agreed. /sign/</p>", "agreement.html").
    CustomizedTagFlow().AddSigner("Buyer", "Ann Smith", "ann@example.com", signTagAnchors: new List<SignTagAnchor> { new SignTagAnchor { AnchorString = "/sign/" } }).
    Execute();
Console.WriteLine("created: order " + created.OrderId + ", " + created.StatusCode);
var summary = documents.GetDocumentSummary(created.OrderId).Result;
Console.WriteLine("summary: " + summary.ClientReference + ", " + summary.Status + ", signer " + summary.Parties[0].Name + " <" + summary.Parties[0].Email + ">");
documents.VoidDocument(created.OrderId).Wait();
Console.WriteLine("after void: " + documents.GetDocumentSummary(created.OrderId).Result.Status);
