using System;
using System.Runtime.Remoting;

namespace SolriVex.PracticeManagement.OutlookAddIn.Common
{
    /// <summary>
    /// The SolriVex desktop client running for a server on this machine, reached by remoting over its IPC port
    /// "SolriVex_" and the server's name, object "RemotingEntryPoint". Where none runs, each call fails with a
    /// RemotingException whose message starts "Failed to connect".
    /// </summary>
    public class SolriVexInstance
    {
        public SolriVexInstance(string appServiceName)
        {
            AppServiceName = appServiceName;
            var url = "ipc://SolriVex_" + appServiceName + "/RemotingEntryPoint";
            RemotingEntryPoint = new Connection((IRemotingEntryPoint)Activator.GetObject(typeof(IRemotingEntryPoint), url));
        }

        public string AppServiceName { get; private set; }

        public IRemotingEntryPoint RemotingEntryPoint { get; private set; }

        /// <summary>Brings the client's window to the front.</summary>
        public void Focus()
        {
            RemotingEntryPoint.Focus();
        }

        /// <summary>
        /// Calls the client. Mono's IPC channel reports a port that nobody serves as "Connection refused"; the
        /// .NET IPC channel, whose message the callers look for, as "Failed to connect to an IPC Port". An error
        /// of the client itself comes back as its own exception.
        /// </summary>
        private class Connection : IRemotingEntryPoint
        {
            private readonly IRemotingEntryPoint _client;

            public Connection(IRemotingEntryPoint client)
            {
                _client = client;
            }

            public void Focus() { Call(() => { _client.Focus(); return 0; }); }

            public string GetCurrentUserId() { return Call(() => _client.GetCurrentUserId()); }

            public string GetCurrentAuthToken() { return Call(() => _client.GetCurrentAuthToken()); }

            public void ActionBringUp(int bringUpId) { Call(() => { _client.ActionBringUp(bringUpId); return 0; }); }

            public void ShowFile(string fileInd, string fileNo) { Call(() => { _client.ShowFile(fileInd, fileNo); return 0; }); }

            private static T Call<T>(Func<T> call)
            {
                try
                {
                    return call();
                }
                catch (RemotingException ex) when (!ex.Message.StartsWith("Failed to connect"))
                {
                    throw new RemotingException("Failed to connect to an IPC Port: " + ex.Message, ex);
                }
            }
        }
    }

    /// <summary>What the running desktop client offers the add-in.</summary>
    public interface IRemotingEntryPoint
    {
        void Focus();

        string GetCurrentUserId();

        string GetCurrentAuthToken();

        void ActionBringUp(int bringUpId);

        void ShowFile(string fileInd, string fileNo);
    }
}
