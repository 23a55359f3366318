using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using OtpNet;
using SolriVex.PracticeManagement.ApplicationService;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.ApplicationService.Resources;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.Protect;
using SolriVex.Sinks.CredentialsSinks;
using SolriVex.Sinks.CustomSinks;
using Xunit;

namespace SolriVex.PracticeManagement.ApplicationService.Tests
{
    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<SqlServerFixture> { }

    [Collection("database")]
    public class ExtensibleParameterTests
    {
        [Fact]
        public void SavedParameterIsReadBackFromItsRow()
        {
            var parameters = ExtensibleParameter.FromDatabase<AuthenticationParameters>("TESTER");
            Assert.Equal(AuthenticationParameters.AuthenticationType.Adfs, parameters.Type);
            parameters.Type = AuthenticationParameters.AuthenticationType.AzureSSO;
            parameters.AzureSsoParameters.ClientId = "client-1";
            parameters.Save("TESTER");
            parameters.AzureSsoParameters.TenantId = "tenant-2";
            parameters.Save("TESTER");

            var read = new ParametersManager().GetExtensibleParameter<AuthenticationParameters>("OTHER");
            Assert.Equal(AuthenticationParameters.AuthenticationType.AzureSSO, read.Type);
            Assert.Equal("client-1", read.AzureSsoParameters.ClientId);
            Assert.Equal("tenant-2", read.AzureSsoParameters.TenantId);
            var row = Assert.Single(new ParametersManager().SearchByParTypeAndCode("HH", "AUTH").Parameters);
            Assert.Equal("Authentication Options", row.Par_Descript);
            Assert.Equal("TESTER", row.par_act_usr);
        }
    }

    [Collection("database")]
    public class TwoFactorManagerTests
    {
        private readonly SqlServerFixture _db;
        public TwoFactorManagerTests(SqlServerFixture db) { _db = db; }

        [Fact]
        public void VerifiesTheCurrentCodeOfTheResourcesSecret()
        {
            var secret = Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20));
            _db.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Flag, par_details_1, par_details7) VALUES ('00', 'ORG', 'Test firm', 'N', '', '')");
            _db.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Flag, par_details_1, par_details7) VALUES ('00', '2FA', '', 'Y', '', '')");
            _db.Execute("INSERT INTO Resources (re_res_no, re_2fa_secret) VALUES ('JS', @s)",
                ("@s", new ProtectLibrary(ProtectLibrary.Store.SolriVex).Encrypt(secret)));

            var totp = new Totp(Base32Encoding.ToBytes(secret));
            var manager = new TwoFactorManager();
            Assert.True(manager.Enabled);
            Assert.True(manager.Verify("JS", totp.ComputeTotp()));
            Assert.False(manager.Verify("JS", totp.ComputeTotp(DateTime.UtcNow.AddHours(1))));
        }
    }

    /// <summary>
    /// The application service's remoting security as its host and a web site set it up: a TCP channel on a
    /// free loopback port with the credentials sinks, SecurityManager.InitializeRemotingSecurity on the server
    /// and RemotingHelper.ConfigureLoginTokensForAppService on the client.
    /// </summary>
    [Collection("database")]
    public class RemotingSecurityTests : IDisposable
    {
        private readonly TcpServerChannel _server;
        private readonly TcpClientChannel _client;
        private readonly ParametersManager _proxy;

        public RemotingSecurityTests()
        {
            // Mono's FormsAuthentication (the login tokens) needs the application's virtual path, which
            // only ASP.NET sets; the service host is no web site.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server = new TcpServerChannel(new Hashtable { ["name"] = "appServer", ["port"] = port, ["bindTo"] = "127.0.0.1" },
                new BinaryServerFormatterSinkProvider { Next = new CredentialsServerSinkProvider() });
            _client = new TcpClientChannel(new Hashtable { ["name"] = "appClient" },
                new BinaryClientFormatterSinkProvider { Next = new CredentialsClientSinkProvider() });
            ChannelServices.RegisterChannel(_server, false);
            ChannelServices.RegisterChannel(_client, false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(ParametersManager), "ParametersManager.rem", WellKnownObjectMode.SingleCall);
            _proxy = (ParametersManager)Activator.GetObject(typeof(ParametersManager), $"tcp://127.0.0.1:{port}/ParametersManager.rem");
        }

        [Fact]
        public void CallsNeedACurrentLoginToken()
        {
            SecurityManager.InitializeRemotingSecurity();
            RemotingHelper.ConfigureLoginTokensForAppService("TestApp");
            Assert.NotNull(_proxy.SearchByParType("00"));
            Assert.Single(_proxy.GetNewParameterRecord().Parameters);

            var earlierToken = new LoginTokens().Create("JS");
            CredentialsClientSink.AppServerLoginTokenFactory = () => earlierToken;
            Assert.Single(_proxy.GetNewParameterRecord().Parameters);
            CredentialsServerSink.AuthSessionManager.InvalidateExistingSessions("someone else");
            Assert.Throws<CustomSinkConnectionResetException>(() => _proxy.GetNewParameterRecord());

            CredentialsClientSink.AppServerLoginTokenFactory = () => "not a token";
            Assert.Throws<CustomSinkConnectionResetException>(() => _proxy.GetNewParameterRecord());
        }

        public void Dispose()
        {
            ChannelServices.UnregisterChannel(_client);
            ChannelServices.UnregisterChannel(_server);
            CredentialsServerSink.AuthSessionManager = null;
            CredentialsClientSink.AppServerLoginTokenFactory = null;
        }
    }
}
