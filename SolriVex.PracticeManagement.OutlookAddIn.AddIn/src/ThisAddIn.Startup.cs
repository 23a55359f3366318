using System;
using Microsoft.Office.Interop.Outlook;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Properties;
using Exception = System.Exception;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    public sealed partial class ThisAddIn
    {
        /// <summary>
        /// Wraps Outlook's windows as they open, and follows outgoing mail, loaded items, mail arriving in Sent
        /// Items and changed tasks; starts the background sync of mail with folios.
        /// </summary>
        void ThisAddIn_Startup(object sender, EventArgs e)
        {
            try
            {
                _application = Application;
                // Safe mode is read once; a change takes effect when Outlook starts again.
                _safeModeAtStartup = Settings.Default.PropertySafeMode;

                // Outlook raises NewExplorer and NewInspector only for windows opened after the add-in started.
                _explorers = _application.Explorers;
                _explorers.NewExplorer += Explorers_NewExplorer;
                foreach (Explorer explorer in _explorers)
                {
                    Explorers_NewExplorer(explorer);
                }

                _inspectors = _application.Inspectors;
                _inspectors.NewInspector += Inspectors_NewInspector;
                foreach (Inspector inspector in _inspectors)
                {
                    Inspectors_NewInspector(inspector);
                }

                // In safe mode outgoing mail is left alone.
                if (!_safeModeAtStartup)
                {
                    _application.ItemSend += Application_ItemSend;
                    _connectedToItemSend = true;
                }
                _application.ItemLoad += Application_ItemLoad;

                NameSpace session = _application.GetNamespace("MAPI");
                _sentMailFolder = (Folder)session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
                _sentItems = _sentMailFolder.Items;
                _sentItems.ItemAdd += SentItems_ItemAdd;

                _tasksFolder = (Folder)session.GetDefaultFolder(OlDefaultFolders.olFolderTasks);
                _taskItems = _tasksFolder.Items;
                _taskItems.ItemChange += TaskItems_ItemChange;

                EmailSyncerTask = System.Threading.Tasks.Task.Factory.StartNew(SyncEmailWithFolios);
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError("Error starting the SolriVex Outlook AddIn", ex);
            }
        }

        /// <summary>
        /// Stops the mail sync and the midnight timer, lets go of Outlook's events and logs out of each client.
        /// </summary>
        void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            try
            {
                SyncCancellationTokenSource.Cancel();
                lock (_midnightTimerLock)
                {
                    if (_midnightTimer != null)
                    {
                        _midnightTimer.Dispose();
                        _midnightTimer = null;
                    }
                }

                if (_connectedToItemSend)
                {
                    _application.ItemSend -= Application_ItemSend;
                    _connectedToItemSend = false;
                }
                _application.ItemLoad -= Application_ItemLoad;
                _sentItems.ItemAdd -= SentItems_ItemAdd;
                _taskItems.ItemChange -= TaskItems_ItemChange;
                _explorers.NewExplorer -= Explorers_NewExplorer;
                _inspectors.NewInspector -= Inspectors_NewInspector;

                foreach (ClientInstance clientInstance in _clientInstances)
                {
                    clientInstance.Dispose();
                }
                _clientInstances.Clear();

                _sentItems = _taskItems = null;
                _sentMailFolder = _tasksFolder = null;
                _explorers = null;
                _inspectors = null;
                _application = null;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error shutting down the SolriVex Outlook AddIn");
            }
        }
    }
}
