using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using SolriVex.Sinks.CustomSinks;

namespace SolriVex.Sinks.CredentialsSinks
{
    /// <summary>
    /// Server channel sink that lets a call through only when AuthSessionManager allows the method
    /// before login or accepts the login token sent with it (CredentialsClientSink.TokenHeader);
    /// a refused call returns CustomSinkConnectionResetException to the caller. Named in the
    /// server's remoting configuration after the formatter:
    /// &lt;provider type="SolriVex.Sinks.CredentialsSinks.CredentialsServerSinkProvider, SolriVex.Sinks" /&gt;
    /// While AuthSessionManager is null every call goes through.
    /// </summary>
    public class CredentialsServerSink : BaseChannelSinkWithProperties, IServerChannelSink
    {
        public static IAuthSessionManager AuthSessionManager { get; set; }

        private readonly IServerChannelSink _next;

        public CredentialsServerSink(IServerChannelSink next)
        {
            _next = next;
        }

        public IServerChannelSink NextChannelSink => _next;

        public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders,
            Stream requestStream, out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            var result = Check(requestMsg, requestHeaders[CredentialsClientSink.TokenHeader] as string);
            if (result != AuthResult.OK)
            {
                responseMsg = new ReturnMessage(new CustomSinkConnectionResetException(
                    "The application service refused the call (" + result + "): please log in again."), (IMethodCallMessage)requestMsg);
                responseHeaders = null;
                responseStream = null;
                return ServerProcessing.Complete;
            }
            return _next.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream, out responseMsg, out responseHeaders, out responseStream);
        }

        private static AuthResult Check(IMessage requestMsg, string token)
        {
            var manager = AuthSessionManager;
            if (manager == null)
                return AuthResult.OK;
            manager.OnRemoteCallReceived();
            if (manager.MethodAllowedBeforeLogin(requestMsg))
                return AuthResult.OK;
            if (string.IsNullOrEmpty(token))
                return AuthResult.InvalidToken;
            try
            {
                return manager.LoginTokenValid(token, true, out _);
            }
            catch (Exception)
            {
                // A token that cannot even be read is no valid token.
                return AuthResult.InvalidToken;
            }
        }

        public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream)
        {
            sinkStack.AsyncProcessResponse(msg, headers, stream);
        }

        public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
        {
            return null;
        }
    }

    public class CredentialsServerSinkProvider : IServerChannelSinkProvider
    {
        public CredentialsServerSinkProvider()
        {
        }

        /// <summary>The constructor remoting configuration files call.</summary>
        public CredentialsServerSinkProvider(IDictionary properties, ICollection providerData)
        {
        }

        public IServerChannelSinkProvider Next { get; set; }

        public void GetChannelData(IChannelDataStore channelData)
        {
        }

        public IServerChannelSink CreateSink(IChannelReceiver channel)
        {
            return new CredentialsServerSink(Next.CreateSink(channel));
        }
    }
}
