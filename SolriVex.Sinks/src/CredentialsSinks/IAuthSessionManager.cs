using System.Runtime.Remoting.Messaging;

namespace SolriVex.Sinks.CredentialsSinks
{
    /// <summary>
    /// What CredentialsServerSink asks of the application service about each incoming call.
    /// </summary>
    public interface IAuthSessionManager
    {
        /// <summary>Called first for every call that reaches the server.</summary>
        void OnRemoteCallReceived();

        /// <summary>True for the methods that may be called without a login token (the logins themselves).</summary>
        bool MethodAllowedBeforeLogin(IMessage message);

        /// <summary>Checks the token that came with a call; authTokenData is what the token stands for.</summary>
        AuthResult LoginTokenValid(string token, bool checkSessionIsCurrent, out object authTokenData);

        /// <summary>Ends every session started before now, except the one of authTokenData.</summary>
        void InvalidateExistingSessions(object authTokenData);

        /// <summary>The login token that a login method returned, or null.</summary>
        string GetTokenFromRPCResult(IMethodReturnMessage message);
    }
}
