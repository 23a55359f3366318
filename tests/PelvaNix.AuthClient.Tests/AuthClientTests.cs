using System;
using System.Net;
using AuthSignServer;
using PelvaNix.AuthClient.Requests;
using Xunit;

namespace PelvaNix.AuthClient.Tests
{
    public sealed class AuthClientTests : IDisposable
    {
        private readonly StandInServer _server = new StandInServer(0, "admin", "secret");

        public void Dispose() => _server.Dispose();

        [Fact]
        public void SignIn_WithKnownLogin_ReturnsTokens()
        {
            var response = Api.Authenticate(_server.Url, "client", "client-secret").ResourceOwnerFlow().Execute("admin", "secret");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.False(string.IsNullOrEmpty(response.AccessToken));
            Assert.False(string.IsNullOrEmpty(response.RefreshToken));
            Assert.Equal(3600, response.ExpiresIn);
        }

        [Fact]
        public void SignIn_WithWrongPassword_IsRefusedWithoutToken()
        {
            var response = Api.Authenticate(_server.Url, "client", "client-secret").ResourceOwnerFlow().Execute("admin", "wrong");

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Null(response.AccessToken);
        }

        [Fact]
        public void CreateLogin_ReadsCreatedLogin_AndRefusesTakenUsername()
        {
            var token = Api.Authenticate(_server.Url, "client", "client-secret").ResourceOwnerFlow().Execute("admin", "secret").AccessToken;

            var created = Api.CreateUser(_server.Url).SetCredentials("jane", "pa55word").SetName("Jane Citizen").SetEmail("jane@example.com").SetAdmin(true).Execute(token);

            Assert.Empty(created.Errors);
            Assert.Equal(_server.Logins["jane"].Id, created.LoginId);
            Assert.Equal(_server.Logins["jane"].PartyId, created.PartyId);
            Assert.Equal("jane", created.Username);
            Assert.Equal("Jane Citizen", created.Name);
            Assert.Equal("jane@example.com", created.Email);
            Assert.True(created.IsAdmin);
            Assert.Equal("pa55word", _server.Logins["jane"].Password);

            var again = Api.CreateUser(_server.Url).SetCredentials("jane", "other").Execute(token);

            Assert.Equal(new[] { "Username: Username jane is already taken." }, again.Errors);
        }
    }
}
