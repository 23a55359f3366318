namespace SolriVex.PracticeManagement.OutlookAddIn.Common
{
    /// <summary>
    /// The add-in entry point of the client assembly, as ClientInstanceBroker reaches it across the
    /// application domain boundary.
    /// </summary>
    public interface IOutlookAddIn
    {
        string Username { get; }

        void Configure(string serverUrl);

        bool InitialiseFromAuthToken(string userId, string authTokenId, string appServiceName);

        bool Login(string userId, string appServiceName, out bool loginCancelled);

        void LogOut();
    }
}
