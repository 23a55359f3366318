using System;
using System.Collections.Generic;
using System.Net;
using AuthSignServer;
using PelvaNix.SignIt.Client.Apis;
using PelvaNix.SignIt.Client.Enums;
using PelvaNix.SignIt.Client.Models;
using PelvaNix.SignIt.Client.Responses;
using Xunit;

namespace PelvaNix.SignIt.Client.Tests
{
    public sealed class DocumentTests : IDisposable
    {
        private readonly StandInServer _server = new StandInServer(0, "admin", "secret");
        private readonly DocumentApi _documents;

        public DocumentTests()
        {
            _documents = new DocumentApi(_server.Url, _server.IssueToken("admin"));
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
        public void CreateDocument_WithoutFile_IsStoppedByOwnValidation()
        {
            var request = _documents.CreateDocument().CustomizedTagFlow().AddSigner("Buyer", "Ann Smith", "ann@example.com", signTagAnchors: SignHere());

            var error = Assert.Throws<Exception>(() => request.Execute());

            Assert.Equal("File object cannot be null or empty.", error.Message);
            Assert.Empty(_server.Documents);
        }
    }
}
