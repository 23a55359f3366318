namespace SolriVex.Sinks.CredentialsSinks
{
    /// <summary>The answer of IAuthSessionManager.LoginTokenValid to the login token of a call.</summary>
    public enum AuthResult
    {
        OK,
        InvalidToken,
        OldSession
    }
}
