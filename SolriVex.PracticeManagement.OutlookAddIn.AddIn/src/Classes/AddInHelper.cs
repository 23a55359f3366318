/*
 * Asks the SolriVex instance for a server to come forward and open a file. The work runs off the
 * caller's thread, and any failure becomes a message to the user rather than an exception.
 */
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Classes;
using SolriVex.PracticeManagement.OutlookAddIn.Common;
using System;
using System.Runtime.Remoting;
using System.Threading.Tasks;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn.Classes
{
    public static class AddInHelper
    {
        /// <summary>
        /// Async void, so callers cannot await this or see its failures; every exception is caught
        /// inside the task.
        /// </summary>
        public static async void ShowFile(string serverName, string fileInd, string fileNo)
        {
            await Task.Run(() =>
            {
                try
                {
                    var instance = new SolriVexInstance(serverName);
                    // Focus runs before ShowFile, so the window comes forward first.
                    instance.Focus();
                    instance.RemotingEntryPoint.ShowFile(fileInd, fileNo);
                }
                catch (RemotingException exc)
                {
                    // Matched by message prefix; any other remoting message is shown as an error.
                    if (exc.Message.StartsWith("Failed to connect"))
                        Globals.ShowInfo(
                            "Could not connect to SolriVex, please ensure SolriVex is running before connecting to a file.");
                    else
                        Globals.ShowError(exc.Message);
                }
                catch (Exception exc)
                {
                    Globals.ShowError(exc.Message);
                }
            });
        }
    }
}
