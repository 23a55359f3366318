/*
 * Static entry point that builds fluent request chains. The Authenticate methods wrap a host in a
 * BaseRequest and attach client credentials through Auth; the overloads that take no credentials
 * then continue on to ResourceOwnerFlow. The CreateUser methods go from a host straight to a
 * CreateLoginRequest. The Test, Stage and Production variants differ only in which fixed host they
 * pass: authentication uses the auth hosts and user creation uses the website hosts.
 */
using System;

namespace PelvaNix.AuthClient.Requests
{
    public static class Api
    {
        private const string TestAuthServerAddress       = "https://testauth.company.example";
        private const string StageAuthServerAddress      = "https://stageauth.company.example";
        private const string ProductionAuthServerAddress = "https://auth.company.example";

        private const string TestWebsiteServerAddress       = "https://testsearch.company.example";
        private const string StageWebsiteServerAddress      = "https://stage.company.example";
        private const string ProductionWebsiteServerAddress = "https://search.company.example";

        /// <summary>
        /// Used by the Test, Stage, Production and single-host Authenticate methods; only the
        /// three-argument Authenticate lets a caller supply its own id and secret.
        /// </summary>
        private const string DefaultClientId     = "YOUR_CLIENT_ID";
        private const string DefaultClietnSecret = "YOUR_CLIENT_SECRET";

        public static ResourceOwnerReqeust AuthenticateTest()
        {
            return new BaseRequest(TestAuthServerAddress).Auth(DefaultClientId, DefaultClietnSecret).ResourceOwnerFlow();
        }
        public static ResourceOwnerReqeust AuthenticateStage()
        {
            return new BaseRequest(StageAuthServerAddress).Auth(DefaultClientId, DefaultClietnSecret).ResourceOwnerFlow();
        }
        public static ResourceOwnerReqeust AuthenticateProduction()
        {
            return new BaseRequest(ProductionAuthServerAddress).Auth(DefaultClientId, DefaultClietnSecret).ResourceOwnerFlow();
        }
        /// <summary>
        /// Delegates to the three-argument overload and then starts the resource owner flow; a null
        /// or empty host throws ArgumentNullException from the BaseRequest constructor before any
        /// credentials are checked.
        /// </summary>
        public static ResourceOwnerReqeust Authenticate(String host)
        {
            return Authenticate(host, DefaultClientId, DefaultClietnSecret).ResourceOwnerFlow();
        }
        /// <summary>
        /// Returns the AuthRequest without choosing a flow, so the caller picks one, such as
        /// ResourceOwnerFlow; a null or empty clientId or clientSecret throws
        /// ArgumentNullException.
        /// </summary>
        public static AuthRequest Authenticate(String host, String clientId, String clientSecret)
        {
            return new BaseRequest(host).Auth(clientId, clientSecret);
        }

        public static CreateLoginRequest CreateTestUser()
        {
            return CreateUser(TestWebsiteServerAddress);
        }
        public static CreateLoginRequest CreateStageUser()
        {
            return CreateUser(StageWebsiteServerAddress);
        }
        public static CreateLoginRequest CreateProductionUser()
        {
            return CreateUser(ProductionWebsiteServerAddress);
        }
        /// <summary>
        /// No credentials are attached here; the CreateLoginRequest receives only the BaseRequest
        /// carrying the host.
        /// </summary>
        public static CreateLoginRequest CreateUser(String host)
        {
            return new BaseRequest(host).CreateUser();
        }
    }
}
