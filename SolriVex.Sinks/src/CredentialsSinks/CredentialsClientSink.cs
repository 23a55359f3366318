using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace SolriVex.Sinks.CredentialsSinks
{
    /// <summary>
    /// Client channel sink that sends a login token with every remote call, as the transport
    /// header CredentialsClientSink.TokenHeader. The token comes from AppServerLoginTokenFactory,
    /// asked once per call. Named in the client's remoting configuration after the formatter:
    /// &lt;provider type="SolriVex.Sinks.CredentialsSinks.CredentialsClientSinkProvider, SolriVex.Sinks" /&gt;
    /// </summary>
    public class CredentialsClientSink : BaseChannelSinkWithProperties, IClientChannelSink
    {
        public const string TokenHeader = "SolriVexAuth";

        /// <summary>Makes the token sent with each call; no token is sent while it is null.</summary>
        public static Func<string> AppServerLoginTokenFactory { get; set; }

        private readonly IClientChannelSink _next;

        public CredentialsClientSink(IClientChannelSink next)
        {
            _next = next;
        }

        public IClientChannelSink NextChannelSink => _next;

        public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream,
            out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            AddToken(requestHeaders);
            _next.ProcessMessage(msg, requestHeaders, requestStream, out responseHeaders, out responseStream);
        }

        public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
        {
            AddToken(headers);
            _next.AsyncProcessRequest(sinkStack, msg, headers, stream);
        }

        public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream)
        {
            sinkStack.AsyncProcessResponse(headers, stream);
        }

        public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
        {
            return _next.GetRequestStream(msg, headers);
        }

        private static void AddToken(ITransportHeaders headers)
        {
            var factory = AppServerLoginTokenFactory;
            if (factory != null)
                headers[TokenHeader] = factory();
        }
    }

    public class CredentialsClientSinkProvider : IClientChannelSinkProvider
    {
        public CredentialsClientSinkProvider()
        {
        }

        /// <summary>The constructor remoting configuration files call.</summary>
        public CredentialsClientSinkProvider(IDictionary properties, ICollection providerData)
        {
        }

        public IClientChannelSinkProvider Next { get; set; }

        public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
        {
            return new CredentialsClientSink(Next.CreateSink(channel, url, remoteChannelData));
        }
    }
}
