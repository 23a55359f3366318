using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Messaging;
using SolriVex.Sinks.CredentialsSinks;
using SolriVex.Sinks.CustomSinks;
using Xunit;

namespace SolriVex.Sinks.Tests
{
    public class Service : MarshalByRefObject
    {
        public string Login() => "logged in";
        public string Work() => "done";
    }

    /// <summary>Accepts the token "good"; Login may be called without one.</summary>
    public class TokenChecker : IAuthSessionManager
    {
        public int Calls;
        public void OnRemoteCallReceived() => Calls++;
        public bool MethodAllowedBeforeLogin(IMessage message) => ((IMethodMessage)message).MethodName == "Login";
        public AuthResult LoginTokenValid(string token, bool checkSessionIsCurrent, out object authTokenData)
        {
            authTokenData = token;
            return token == "good" ? AuthResult.OK : token == "old" ? AuthResult.OldSession : AuthResult.InvalidToken;
        }
        public void InvalidateExistingSessions(object authTokenData) { }
        public string GetTokenFromRPCResult(IMethodReturnMessage message) => null;
    }

    /// <summary>A server and a client TCP channel on a free loopback port, each with its credentials sink after the formatter.</summary>
    public class RemotingFixture : IDisposable
    {
        private readonly TcpServerChannel _server;
        private readonly TcpClientChannel _client;
        public readonly Service Proxy;

        public RemotingFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            _server = new TcpServerChannel(new Hashtable { ["name"] = "sinkTestServer", ["port"] = port, ["bindTo"] = "127.0.0.1" },
                new BinaryServerFormatterSinkProvider { Next = new CredentialsServerSinkProvider() });
            _client = new TcpClientChannel(new Hashtable { ["name"] = "sinkTestClient" },
                new BinaryClientFormatterSinkProvider { Next = new CredentialsClientSinkProvider() });
            ChannelServices.RegisterChannel(_server, false);
            ChannelServices.RegisterChannel(_client, false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(Service), "Service.rem", WellKnownObjectMode.Singleton);
            Proxy = (Service)Activator.GetObject(typeof(Service), $"tcp://127.0.0.1:{port}/Service.rem");
        }

        public void Dispose()
        {
            ChannelServices.UnregisterChannel(_client);
            ChannelServices.UnregisterChannel(_server);
            CredentialsServerSink.AuthSessionManager = null;
            CredentialsClientSink.AppServerLoginTokenFactory = null;
        }
    }

    public class CredentialsSinksTests : IClassFixture<RemotingFixture>
    {
        private readonly RemotingFixture _remoting;
        public CredentialsSinksTests(RemotingFixture remoting) { _remoting = remoting; }

        [Fact]
        public void CallCarriesTokenAndIsRefusedWithoutAValidOne()
        {
            var checker = new TokenChecker();
            CredentialsServerSink.AuthSessionManager = checker;

            CredentialsClientSink.AppServerLoginTokenFactory = () => "good";
            Assert.Equal("done", _remoting.Proxy.Work());

            CredentialsClientSink.AppServerLoginTokenFactory = () => "old";
            var refused = Assert.Throws<CustomSinkConnectionResetException>(() => _remoting.Proxy.Work());
            Assert.Contains("OldSession", refused.Message);

            CredentialsClientSink.AppServerLoginTokenFactory = null;
            Assert.Throws<CustomSinkConnectionResetException>(() => _remoting.Proxy.Work());
            Assert.Equal("logged in", _remoting.Proxy.Login());
            Assert.Equal(4, checker.Calls);
        }
    }
}
