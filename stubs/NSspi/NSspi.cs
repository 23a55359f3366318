// Stand-in for the NSspi library (Windows SSPI, the "Negotiate" package), which is not served and
// has no SSPI underneath on this machine: a plain stand-in that lets the code run. A server
// context never accepts a client token here, so a Windows sign-in is always refused.
using System;

namespace NSspi
{
    public enum SecurityStatus
    {
        OK = 0,
        ContinueNeeded = 0x00090312,
        /// <summary>What AcceptToken answers here: no SSPI package is available.</summary>
        NotSupported = unchecked((int)0x80090302)
    }

    public class SSPIException : Exception
    {
        public SSPIException(string message, SecurityStatus errorCode)
            : base(message + " (" + errorCode + ")")
        {
            ErrorCode = errorCode;
        }

        public SecurityStatus ErrorCode { get; }
    }
}

namespace NSspi.Credentials
{
    /// <summary>The server's own credential for a security package.</summary>
    public class ServerCurrentCredential : IDisposable
    {
        public ServerCurrentCredential(string package)
        {
            PackageName = package;
        }

        public string PackageName { get; }

        public void Dispose()
        {
        }
    }
}

namespace NSspi.Contexts
{
    [Flags]
    public enum ContextAttrib
    {
        ReplayDetect = 0x4,
        SequenceDetect = 0x8,
        AcceptIntegrity = 0x20000
    }

    /// <summary>The server side of one sign-in handshake.</summary>
    public class ServerContext : IDisposable
    {
        public ServerContext(Credentials.ServerCurrentCredential credential, ContextAttrib requestedAttribs, bool impersonationSetsThreadPrinciple)
        {
        }

        /// <summary>No SSPI package is available: every token is refused and nothing is sent back.</summary>
        public SecurityStatus AcceptToken(byte[] clientToken, out byte[] nextToken)
        {
            nextToken = null;
            return SecurityStatus.NotSupported;
        }

        /// <summary>The signed-in user (domain\user); there is none, since no handshake completes.</summary>
        public string ContextUserName => throw new InvalidOperationException("No SSPI context has been established.");

        public void Dispose()
        {
        }
    }
}
