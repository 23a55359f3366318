using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using AuthSignServer;
using PelvaNix.SignIt.Client.Apis;
using PelvaNix.SignIt.Client.Enums;
using PelvaNix.SignIt.Client.Models;
using PelvaNix.SignIt.Client.Requests;
using PelvaNix.SignIt.Client.Responses;
using Xunit;

namespace PelvaNix.SignIt.Client.Tests
{
    public sealed class DocumentTests : IDisposable
    {
        private readonly StandInServer _server = new StandInServer(0, "admin", "secret", 4.95m);
        private readonly string _token;
        private readonly DocumentApi _documents;

        public DocumentTests()
        {
            _token = _server.IssueToken("admin");
            _documents = new DocumentApi(_server.Url, _token);
        }

        public void Dispose() => _server.Dispose();

        private static List<SignTagAnchor> SignHere() => new List<SignTagAnchor> { new SignTagAnchor { AnchorString = "/sign/" } };

        [Fact]
        public void CreateDocument_WithSigner_SendsItAndSummaryReadsItBack()
        {
            var created = _documents.CreateDocument().SetMatter("M-1001").AddFileAsHtml("<p>Agreed. /sign/</p>", "agreement.html")
                .CustomizedTagFlow().AddSigner("Buyer", "Ann Smith", "ann@example.com", signTagAnchors: SignHere())
                .Execute();

            Assert.Equal(HttpStatusCode.OK, created.StatusCode);
            var sent = _server.Documents[created.OrderId].Request;
            Assert.Equal("agreement.html", (string)sent["Files"][0]["FileName"]);
            Assert.Equal("Buyer", (string)sent["Document"]["PartyGroups"][0]["PartiesType"]);
            Assert.False((bool)sent["Document"]["ShowRequestSignatures"]);

            var summary = _documents.GetDocumentSummary(created.OrderId).Result;

            Assert.Equal(created.OrderId, summary.OrderId);
            Assert.Equal("M-1001", summary.ClientReference);
            Assert.Equal(ContractStatus.PendingSignatures, summary.Status);
            var signer = Assert.Single(summary.Parties);
            Assert.Equal("Ann Smith", signer.Name);
            Assert.Equal("ann@example.com", signer.Email);
            Assert.Equal(PartyRole.Signer, signer.Role);
        }

        [Fact]
        public void CreateDocument_AllowAnonymousToViewStatus_SendsNoLoginRequired()
        {
            var created = _documents.CreateDocument().AddFileAsHtml("<p>/sign/</p>").CustomizedTagFlow()
                .AddSigner("Buyer", "Ann Smith", "ann@example.com", signTagAnchors: SignHere()).AllowAnonymousToViewStatus().Execute();

            Assert.False((bool)_server.Documents[created.OrderId].Request["Document"]["IsRequiredLoginToViewStatus"]);
        }

        [Fact]
        public void CreateDocument_WithoutFile_IsStoppedByOwnValidation()
        {
            var request = _documents.CreateDocument().CustomizedTagFlow().AddSigner("Buyer", "Ann Smith", "ann@example.com", signTagAnchors: SignHere());

            var error = Assert.Throws<Exception>(() => request.Execute());

            Assert.Equal("File object cannot be null or empty.", error.Message);
            Assert.Empty(_server.Documents);
        }

        [Fact]
        public void CreateRequests_OfEachKind_SendTheirWorkflowAndGroups_AndTheServiceRefusesOneWithoutFile()
        {
#pragma warning disable 612, 618
            var signAny = _documents.CreateDocument().AddFileAsHtml("<p>a</p>").SignAnyFlow(Workflow.GenericNotify).AddSigner("Buyers", "Ann Smith", "ann@example.com").Execute();
            var nsw = _documents.CreateDocument().AddFileAsHtml("<p>c</p>").NswEcosSolicitorFlow().SetVendorSolicitor("Val Law", "val@example.com")
                .AddVendor("Vera Vance", "vera@example.com", PartyType.Vendor).CreateDocumentRequest.Execute(_server.Url, _token);
            var offPlan = _documents.CreateDocument().AddFileAsHtml("<p>o</p>").OffPlanEcosRequestFlow().AddPurchaser("Pete Pike", "pete@example.com", PartyType.Purchaser)
                .CreateDocumentRequest.Execute(_server.Url, _token);
            var vic = _documents.CreateDocument().AddFileAsHtml("<p>s32</p>").OffPlanEcosVicSection32RequestFlow().AddVendor("Vera Vance", "vera@example.com", PartyType.Vendor).Execute(_token);
            var generic = _documents.CreateDocument().AddFileAsHtml("<p>g</p>").OffPlanEcosGenericRequestFlow()
                .AddParties(new[] { new Party { Name = "Gus Grant", Email = "gus@example.com", Type = PartyType.Gurantor } }).Execute(_token);
            var genericWithoutFile = _documents.CreateDocument().OffPlanEcosGenericRequestFlow().AddParties(new[] { new Party { Name = "Gus Grant", Email = "gus@example.com" } }).Execute(_token);
#pragma warning restore 612, 618
            var signAnyWithoutFile = _documents.CreateDocument().SignAnyFlow().AddSigner("Buyers", "Ann Smith", "ann@example.com").Execute();

            Assert.Equal(new[] { Workflow.GenericNotify, Workflow.NSW_ContractOfSale_Solictor, Workflow.OffPlanEcos, Workflow.VicSection32OffPlanEcos, Workflow.GenericOffPlanEcos },
                new[] { signAny, nsw, offPlan, vic, generic }.Select(r => _documents.GetDocumentSummary(r.OrderId).Result.Workflow).ToArray());
            var vendors = _documents.GetDocumentSummary(nsw.OrderId).Result.Parties;
            Assert.Equal(new[] { "Vera Vance", "Val Law" }, vendors.Select(p => p.Name));
            Assert.True(vendors[1].IsRepresentative);
            Assert.Equal("Guarantor", Assert.Single(generic.SignItDocuments[0].SignItParties).PartyTypeName);
            Assert.Equal(HttpStatusCode.BadRequest, signAnyWithoutFile.StatusCode);
            Assert.Equal("The request is invalid. Files: File object cannot be null or empty.", signAnyWithoutFile.Error.Message);
            Assert.Equal("Files: File object cannot be null or empty.", genericWithoutFile.Error.Message);
        }

        [Fact]
        public void Fee_CountsTheSigners_AsTheCreatedDocumentIsCharged_AndNeedsAWorkflow()
        {
            var request = _documents.CreateDocument().AddFileAsHtml("<p>/sign/</p>").CustomizedTagFlow(Workflow.CustomizedTags)
                .AddSigner("Buyer", "Ann Smith", "ann@example.com", signTagAnchors: SignHere()).AddSigner("Buyer", "Bob Stone", "bob@example.com", signTagAnchors: SignHere())
                .AddParty("Agent", "Cat Kerr", "cat@example.com", PartyRole.Neutral);
#pragma warning disable 618
            var oldFee = _documents.CreateDocument().SignAnyFlow().AddSigner("Buyers", "Ann Smith", "ann@example.com").GetFee(_token);
#pragma warning restore 618

            Assert.Equal(9.90m, request.GetFee(_token).Fee);
            Assert.Equal(9.90m, request.Execute().Fee);
            Assert.Equal(4.95m, oldFee.Fee);
            var withoutWorkflow = _documents.CreateDocument().CustomizedTagFlow().AddSigner("Buyer", "Ann Smith", "ann@example.com", signTagAnchors: SignHere()).GetFee(_token);
            Assert.Equal(HttpStatusCode.BadRequest, withoutWorkflow.StatusCode);
            Assert.Null(withoutWorkflow.Fee);
        }

        [Fact]
        public void UpdateDocument_KeepsSignersByNameAndEmail_OrByPlaceWithSignerDetailUpdates_AndRefusesAnUnknownOrder()
        {
            var created = _documents.CreateDocument().SetMatter("M-1001").AddFileAsHtml("<p>/sign/</p>").CustomizedTagFlow()
                .AddSigner("Buyer", "Ann Smith", "ann@example.com", signTagAnchors: SignHere()).Execute();
            var ann = created.SignItDocuments[0].SignItParties[0].Id;

            var updated = _documents.UpdateDocument(created.OrderId).AddSigner("Buyer", "Ann Smith", "ann@example.com", signTagAnchors: SignHere())
                .AddSigner("Buyer", "Bob Stone", "bob@example.com", signTagAnchors: SignHere()).AddFileAsByteArray(new byte[] { 1 }, "v2.pdf").Execute(_token);
            var summary = _documents.GetDocumentSummary(created.OrderId).Result;
            var renamed = _documents.UpdateDocument(created.OrderId).AddSigner("Buyer", "Ann Jones", "ann.jones@example.com", signTagAnchors: SignHere())
                .AddFileAsByteArray(new byte[] { 1 }, "v3.pdf").SetEnableSignerDetailUpdateFlag(true).ExecuteAsUpdateCommand(_token);
            var unknown = _documents.UpdateDocument(999999).AddSigner("Buyer", "Ann Smith", "ann@example.com", signTagAnchors: SignHere())
                .AddFileAsByteArray(new byte[] { 1 }, "v2.pdf").ExecuteAsUpdateCommand(_token);

            Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
            Assert.Equal("M-1001", summary.ClientReference);
            Assert.Equal(new[] { "Ann Smith", "Bob Stone" }, summary.Parties.Select(p => p.Name));
            Assert.Equal(ann, summary.Parties[0].Id);
            Assert.Equal(ann, Assert.Single(renamed.SignItDocuments[0].SignItParties).Id);
            Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
            Assert.Equal("No document with order id 999999.", unknown.Error.Message);
        }

        [Fact]
        public void DocumentFiles_DragAndDropUrl_AndVoid_AnswerForTheOrder_AndAnUnknownOrderThrows()
        {
            var orderId = _documents.CreateDocument().AddFileAsHtml("<p>/sign/</p>").AddDragAndDropRedirectUrl("https://firm.example/done").CustomizedTagFlow()
                .AddSigner("Buyer", "Ann Smith", "ann@example.com", signTagAnchors: SignHere()).Execute().OrderId;

            var withCertificate = _documents.GetDocumentAndCertificate(orderId, true).Result;
            var withoutCertificate = _documents.GetDocumentAndCertificate(orderId, false).Result;
            var dragAndDrop = _documents.GetDragAndDropUrl(orderId).Result;
            _documents.VoidDocument(orderId).Wait();

            Assert.Equal(withCertificate.DocumentPath, withoutCertificate.DocumentPath);
            Assert.NotNull(withCertificate.CertificatePath);
            Assert.Null(withoutCertificate.CertificatePath);
            Assert.Equal(_server.Url + "/draganddrop/" + orderId + "?redirectUrl=https%3A%2F%2Ffirm.example%2Fdone", dragAndDrop.DragAndDropUrl);
            Assert.Equal(ContractStatus.Voided, _documents.GetDocumentSummary(orderId).Result.Status);
            var error = Assert.Throws<AggregateException>(() => _documents.GetDocumentAndCertificate(999999, true).Wait());
            Assert.Equal("{\"Message\":\"No document with order id 999999.\"}", Assert.IsType<HttpRequestException>(error.InnerException).Message);
        }
    }
}
