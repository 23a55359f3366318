using System;
using System.Collections.Generic;
using AuthSignServer;
using Newtonsoft.Json.Linq;
using PelvaNix.SignIt.Client.Apis;
using PelvaNix.SignIt.Client.Enums;
using PelvaNix.SignIt.Client.Models;
using PelvaNix.SignIt.Client.Models.Apis.Requests;
using Xunit;

namespace PelvaNix.SignIt.Client.Tests
{
    public sealed class ResourceTests : IDisposable
    {
        private readonly StandInServer _server = new StandInServer(0, "admin", "secret");
        private readonly string _token;
        private readonly DocumentApi _documents;

        public ResourceTests()
        {
            _token = _server.IssueToken("admin");
            _documents = new DocumentApi(_server.Url, _token);
        }

        public void Dispose() => _server.Dispose();

        private static List<SignTagAnchor> SignHere() => new List<SignTagAnchor> { new SignTagAnchor { AnchorString = "/sign/" } };

        [Fact]
        public void Brands_AreCreatedUpdatedListedReadAndDeleted_AndALogoWithoutFileIsRefused()
        {
            var brands = new BrandApi(_server.Url, _token);
            var firm = brands.CreateBrand().SetBrandName("Firm").SetLogoByUrl("https://firm.example/logo.png").SetHeaderTextColor("#fff").ExecuteAsync().Result;
            var other = brands.CreateBrand().SetBrandName("Other").ExecuteAsync().Result;

            var updated = brands.UpdateBrand(firm.BrandId).SetHeaderTextColor("#000000").SetDefaultAsLogin().ExecuteAsync().Result;
            var deleted = brands.DeleteBrandAsync(other.BrandId).Result;
            var refused = brands.CreateBrand().SetBrandName("Empty").SetLogoByBytes(new byte[0], LogoExtension.PNG, "logo.png").ExecuteAsync().Result;

            Assert.True(updated.IsSuccess && deleted.IsSuccess);
            var brand = Assert.Single(brands.GetBrandsAsync().Result.Brands);
            Assert.Equal("Firm", brand.BrandName);
            Assert.True(brand.IsDefaultByLogin);
            Assert.Equal("#000000", Assert.Single(brand.Colors).Value);
            Assert.Equal("png", Assert.Single(brand.Logos).LogoFormat);
            Assert.Equal("Firm", Assert.Single(brands.GetBrandAsync(firm.BrandId).Result.Brands).BrandName);
            Assert.Contains("No brand " + other.BrandId, brands.GetBrandAsync(other.BrandId).Result.Error.ErrorMessage);
            Assert.Contains("Logo logo.png has no file.", refused.Error.ErrorMessage);
        }

        [Fact]
        public void Template_IsAddedAndMakesADocumentFile_AndHalfAnS3LocationOrAnUnknownTemplateIsRefused()
        {
            var added = JObject.Parse(TemplateApi.Host(_server.Url, _token).SetFileName("terms.docx").SetS3Location("forms", "terms.docx").SetOptions(true, true, false).AddTemplate().Result);
            var id = (string)added["TemplateId"];

            var created = _documents.CreateDocument().AddFileAsTemplate(id).CustomizedTagFlow().AddSigner("Buyer", "Ann Smith", "ann@example.com", signTagAnchors: SignHere()).Execute();
            var unknown = _documents.CreateDocument().AddFileAsTemplate("T-1").CustomizedTagFlow().AddSigner("Buyer", "Ann Smith", "ann@example.com", signTagAnchors: SignHere()).Execute();
            var halfS3 = TemplateApi.Host(_server.Url, _token).SetS3Location("forms", " ").AddTemplate().Result;

            Assert.True((bool)_server.Templates[id]["IsSupplemental"]);
            Assert.Equal(id, (string)_server.Documents[created.OrderId].Request["Files"][0]["TemplateId"]);
            Assert.Equal("The request is invalid. TemplateId: No template T-1.", unknown.Error.Message);
            Assert.Contains("An S3 location needs both S3Bucket and S3Key.", halfS3);
        }

        [Fact]
        public void Party_ContactUpdate_Summary_SigningLinks_AndResentEmail_AndAContactWithoutEmailIsRefused()
        {
            var created = _documents.CreateDocument().AddFileAsHtml("<p>/sign/</p>").CustomizedTagFlow().AddSigner("Buyer", "Ann Smith", "ann@example.com", signTagAnchors: SignHere()).Execute();
            var partyId = created.SignItDocuments[0].SignItParties[0].Id;
            var parties = new PartyApi(_server.Url, _token);

            parties.UpdatePartyContact(created.OrderId, partyId, new PartyContactRequest { Name = "Ann Jones", Email = "ann.jones@example.com", Phone = "0400 000 000", IsResendEmail = true }).Wait();
            parties.ResendEmail(created.OrderId, partyId).Wait();
            var party = parties.GetPartySummary(created.OrderId, partyId).Result;
            var link = parties.GetSigningLink(created.OrderId, partyId).Result;
            var rawLink = parties.GetRawSigningLink(created.OrderId, partyId).Result;

            Assert.Equal(("Ann Jones", "ann.jones@example.com", "0400 000 000"), (party.Name, party.Email, party.PhoneNumber));
            Assert.Equal(3, _server.Documents[created.OrderId].Parties[0].EmailsSent);
            Assert.Equal("ann.jones@example.com", link.Email);
            Assert.NotEqual(link.SigningLink, rawLink.SigningLink);
            var error = Assert.Throws<AggregateException>(() => parties.UpdatePartyContact(created.OrderId, partyId, new PartyContactRequest { Name = "Ann" }).Wait());
            Assert.Contains("A party's name and email are required.", error.InnerException.Message);
        }
    }
}
