/*
 * Wraps Outlook explorer and inspector windows for the add-in. ExplorerWrapper answers the
 * ribbon's callbacks: the default-server drop-down, task buttons shown or enabled according to the
 * current selection, and checkboxes read from and saved to Settings.Default. Its email-sync toggle
 * drives two background jobs, whose tasks and cancellation sources are kept on Globals.ThisAddIn.
 * Pressing the toggle stops auto-sync and runs a re-sync over folders and dates the user picks;
 * auto-sync is started again when the re-sync ends or is cancelled. InspectorWrapper.CreateWrapper
 * picks a wrapper subclass from the kind of item an inspector opens. Both close handlers unhook
 * events, drop the window reference, force a collection and then raise OnClosed.
 */
using SolriVex.LogProvider;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Classes;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Outlook2007;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Properties;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.SubjectReader;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.SubjectReader.WinForm;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Wrappers.Helpers;
using SolriVex.PracticeManagement.OutlookAddIn.Common;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using NLog;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn.Wrappers
{
    public partial class ExplorerWrapper : WrapperBase

    {
        /// <summary>
        /// One logger shared by every instance; it is passed into each LMLogger call so entries
        /// name this class.
        /// </summary>
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Fixed for the life of the wrapper; CheckBox_GetEnabled uses it to disable the two
        /// outbound-mail checkboxes when safe mode was on at startup.
        /// </summary>
        private readonly bool _safeModeAtStartup;
        /// <summary>
        /// Backs all four cboDefaultServer callbacks, so it must be set before the ribbon first
        /// queries that control.
        /// </summary>
        private ServerDropDownHelper _serverHelper;

        /// <summary>
        /// Set to null in ExplorerWrapper_Close; the Button_Get* and Button_OnAction callbacks
        /// dereference Explorer.Selection, so they rely on the window still being open.
        /// </summary>
        public Explorer Explorer { get; private set; }

        /// <summary>
        /// Command-bar popup holding the new-mail and options buttons whose click handlers follow.
        /// </summary>
        private CommandBarPopup _lmPopup;
        private CommandBarButton _lmNewMailButton;
        private CommandBarButton _lmOptionsButton;
        /// <summary>
        /// Makes ExplorerWrapper_Activate invalidate the ribbon on the first activation only.
        /// </summary>
        private bool _activated;

        #region Popup Methods

        /// <summary>
        /// Opens a new email through the client for the saved default server; any exception is
        /// shown to the user rather than thrown back into the Office event.
        /// </summary>
        private void lmNewMailButton_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                Globals.ThisAddIn.GetClientInstance(Settings.Default.DefaultServer, false).AddInEntryPoint.NewEmail();
            }
            catch (System.Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        /// <summary>
        /// Shows the options form modally; the handler returns only once the form is closed.
        /// </summary>
        private void lmOptionsButton_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                SolriVexAddInOptions optionsForm = new SolriVexAddInOptions();
                optionsForm.ShowDialog();
            }
            catch (System.Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        #endregion Popup Methods

        #region Property Events

        /// <summary>
        /// Events are disconnected before anything else so no handler runs against a half-torn-down
        /// wrapper; the reference is then dropped and a full collection plus finalizer wait runs
        /// before OnClosed tells listeners the wrapper is gone.
        /// </summary>
        private void ExplorerWrapper_Close()
        {
            DisconnectEvents();
            Explorer = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            OnClosed();
        }

        /// <summary>
        /// Handlers for the remaining explorer events are empty and leave every Cancel flag
        /// untouched.
        /// </summary>
        private void ExplorerWrapper_ViewSwitch()
        {
        }

        private void ExplorerWrapper_BeforeViewSwitch(object NewView, ref bool Cancel)
        {
        }

        private void ExplorerWrapper_SelectionChange()
        {
        }

        private void ExplorerWrapper_FolderSwitch()
        {
        }

        private void ExplorerWrapper_BeforeFolderSwitch(object NewFolder, ref bool Cancel)
        {
        }

        /// <summary>
        /// The first activation forces the ribbon to re-query every callback now that this explorer
        /// exists; later activations do nothing.
        /// </summary>
        private void ExplorerWrapper_Activate()
        {
            if (!_activated)
            {
                Globals.ThisAddIn.RibbonInvalidate();
                _activated = true;
            }
        }

        private void ExplorerWrapper_Deactivate()
        {
        }

        private void ExplorerWrapper_BeforeSize(ref bool Cancel)
        {
        }

        private void ExplorerWrapper_BeforeMove(ref bool Cancel)
        {
        }

        private void ExplorerWrapper_BeforeMinimize(ref bool Cancel)
        {
        }

        private void ExplorerWrapper_BeforeMaximize(ref bool Cancel)
        {
        }

        private void ExplorerWrapper_BeforeItemPaste(ref object ClipboardContent, MAPIFolder Target, ref bool Cancel)
        {
        }

        private void ExplorerWrapper_BeforeItemCut(ref bool Cancel)
        {
        }

        private void ExplorerWrapper_BeforeItemCopy(ref bool Cancel)
        {
        }

        #endregion Property Events

        #region Ribbon Callbacks

        /// <summary>
        /// The drop-down callbacks only serve cboDefaultServer; any other drop-down gets zero
        /// items, an empty label and index 0.
        /// </summary>
        public override int DropDown_GetItemCount(IRibbonControl control)
        {
            if (control.Id == "cboDefaultServer")
            {
                return _serverHelper.GetItemCount();
            }
            return 0;
        }

        public override string DropDown_GetItemLabel(IRibbonControl control, int index)
        {
            if (control.Id == "cboDefaultServer")
            {
                return _serverHelper.GetItemLabel(index);
            }
            return string.Empty;
        }

        public override int DropDown_GetSelectedItemIndex(IRibbonControl control)
        {
            if (control.Id == "cboDefaultServer")
            {
                return _serverHelper.GetSelectedItemIndex();
            }
            return 0;
        }

        /// <summary>
        /// The label, not the index, is stored as DefaultServer and saved at once. Picking index 2
        /// stores GetItemLabel(2).
        /// </summary>
        public override void DropDown_OnAction(IRibbonControl control, string itemID, int itemIndex)
        {
            if (control.Id == "cboDefaultServer")
            {
                Settings.Default.DefaultServer = _serverHelper.GetItemLabel(itemIndex);
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// The edit-box callbacks and Button_GetLabel return empty text, and EditBox_OnChange
        /// ignores input.
        /// </summary>
        public override string EditBox_GetText(IRibbonControl control)
        {
            return string.Empty;
        }

        public override string EditBox_GetScreenTip(IRibbonControl control)
        {
            return string.Empty;
        }

        public override void EditBox_OnChange(IRibbonControl control, string text)
        {
        }

        public override string Button_GetLabel(IRibbonControl control)
        {
            return string.Empty;
        }

        /// <summary>
        /// The selection is scanned only when its first item is a task. A selection of a mail
        /// followed by a task leaves hasSolriVexTask false and hides the six task buttons; every
        /// other button stays visible.
        /// </summary>
        public override bool Button_GetVisible(IRibbonControl control)
        {
            var hasSolriVexTask = false;
            // Outlook's Selection collection is 1-based, so index 1 is the first selected item and
            // the loop runs to Count inclusive.
            if (Explorer.Selection.Count > 0 && Explorer.Selection[1] is TaskItem)
            {
                for (var i = 1; i <= Explorer.Selection.Count; i++)
                    if (Explorer.Selection[i] is TaskItem item)
                        if (new TaskItemWrapper(item).IsSolriVexItem)
                        {
                            hasSolriVexTask = true;
                            break;
                        }
            }
            switch (control.Id)
            {
                case "SolriVexTaskAction":
                case "SolriVexTaskActionMulti":
                case "SolriVexTaskDelete":
                case "SolriVexTaskDeleteMulti":
                case "SolriVexTaskConnect":
                case "SolriVexTaskConnectMulti":
                    return hasSolriVexTask;
            }
            return true;
        }

        /// <summary>
        /// The scan stops at the first SolriVex task whose FileInd and FileNo are both non-empty.
        /// With two SolriVex tasks, the first lacking FileNo and the second having both,
        /// validMatter ends true and the connect buttons are enabled; all other buttons are always
        /// enabled.
        /// </summary>
        public override bool Button_GetEnabled(IRibbonControl control)
        {
            var hasSolriVexTask = false;
            var validMatter = false;
            if (Explorer.Selection.Count > 0 && Explorer.Selection[1] is TaskItem)
            {
                for (var i = 1; i <= Explorer.Selection.Count; i++)
                    if (Explorer.Selection[i] is TaskItem item)
                    {
                        var task = new TaskItemWrapper(item);
                        if (task.IsSolriVexItem)
                        {
                            hasSolriVexTask = true;
                            if (task.FileInd.Length > 0 && task.FileNo.Length > 0)
                            {
                                validMatter = true;
                                break;
                            }
                        }
                    }
            }
            switch (control.Id)
            {
                case "SolriVexTaskConnect":
                case "SolriVexTaskConnectMulti":
                    return hasSolriVexTask && validMatter;
            }
            return true;
        }

        /// <summary>
        /// Because _safeModeAtStartup cannot change, ticking chkSafeMode does not re-enable these
        /// checkboxes until the wrapper is created again.
        /// </summary>
        public override bool CheckBox_GetEnabled(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "chkOutboundMail":
                case "chkOutboundSubjectOnly":
                    return !_safeModeAtStartup;
            }
            return true;
        }

        /// <summary>
        /// Single and multi variants of each task button share one handler, and each handler gets
        /// the whole current selection.
        /// </summary>
        public override void Button_OnAction(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "SolriVexTaskConnect":
                case "SolriVexTaskConnectMulti":
                    TaskItemContextMenu.ConnectToFile(Explorer.Selection);
                    break;

                case "SolriVexTaskAction":
                case "SolriVexTaskActionMulti":
                    TaskItemContextMenu.ActionBup(Explorer.Selection);
                    break;

                case "SolriVexTaskDelete":
                case "SolriVexTaskDeleteMulti":
                    TaskItemContextMenu.DeleteBup(Explorer.Selection);
                    break;

                case "btnNewSolriVexEmail":
                    try
                    {
                        Globals.ThisAddIn.GetClientInstance(Settings.Default.DefaultServer, false).AddInEntryPoint.NewEmail();
                    }
                    catch (System.Exception ex)
                    {
                        Common.Globals.ShowError(ex);
                    }
                    break;

                // The rules list starts empty; if reading the saved rules throws, the error is
                // shown and the form is bound to that empty list. Rules are written back and saved
                // only when the dialog ends with OK.
                case "btnConfigureOutboundMailSubjectCheck":
                    using (MailSubjectReaderRules rulesForm = new MailSubjectReaderRules())
                    {
                        var rules = new System.Collections.Generic.List<MailSubjectReaderRule>();
                        try
                        {
                            rules = Settings.Default.GetMailSubjectReaderRules();
                        }
                        catch (System.Exception ex)
                        {
                            Common.Globals.ShowError("Error fetching subject rules, reverting to defaults.", ex);
                        }

                        rulesForm.DataSource = rules;
                        if (rulesForm.ShowDialog() == DialogResult.OK)
                        {
                            Settings.Default.SetMailSubjectReaderRules(rulesForm.DataSource);
                            Settings.Default.Save();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Pressing stops auto-sync so it is not running alongside the re-sync. If the folder
        /// dialog is cancelled, auto-sync is restarted and the flag forced false so the toggle pops
        /// back up. Releasing cancels the re-sync, which restarts auto-sync itself. The ribbon is
        /// invalidated in every case so Toggle_Pressed and Toggle_OnOffImage are read again.
        /// </summary>
        public override void Toggle_OnAction(IRibbonControl control, bool pressed)
        {
            if (pressed)
            {
                StopEmailAutoSyncTask();
                frmOutlookFolderLookUp folderForm = new frmOutlookFolderLookUp();
                if (folderForm.ShowDialog() == DialogResult.OK)
                {
                    // ExecuteReSyncerTask is async void and returns at its first await, so the
                    // flag is set right after the task starts; the method sets it back to false
                    // itself when the re-sync ends.
                    ExecuteReSyncerTask(folderForm.SelectedFolders, folderForm.FromDate, folderForm.ToDate);
                    Globals.ThisAddIn.EmailSyncTogglePressed = pressed;
                }
                else
                {
                    StartEmailAutoSyncTask();
                    Globals.ThisAddIn.EmailSyncTogglePressed = false;
                }
            }
            else
            {
                CancelReSyncerTask();
                Globals.ThisAddIn.EmailSyncTogglePressed = pressed;
            }

            Globals.ThisAddIn.RibbonInvalidate();
        }

        /// <summary>
        /// Only tglSyncEmails reflects the sync flag; any other toggle is reported as pressed.
        /// </summary>
        public override bool Toggle_Pressed(IRibbonControl control)
        {
            bool pressed;
            if (control.Id == "tglSyncEmails")
            {
                pressed = Globals.ThisAddIn.EmailSyncTogglePressed;
            }
            else
            {
                pressed = true;
            }

            return pressed;
        }

        /// <summary>
        /// Returns null for any control but tglSyncEmails, which shows the sync image when idle and
        /// the cancel image while a re-sync is flagged as running.
        /// </summary>
        public override Bitmap Toggle_OnOffImage(IRibbonControl control)
        {
            Bitmap img = null;

            if (control.Id == "tglSyncEmails")
            {
                if (!Globals.ThisAddIn.EmailSyncTogglePressed)
                {
                    img = new Bitmap(Resources.EmailSync);
                }
                else
                {
                    img = new Bitmap(Resources.EmailSyncCancel);
                }
            }

            return img;
        }

        /// <summary>
        /// Runs the re-sync on a pool task and stores the task and its cancellation source on
        /// ThisAddIn so CancelReSyncerTask can reach them. The lambda logs every exception, and a
        /// login cancel is detected only by an exact match on the exception message. After the task
        /// ends, auto-sync restarts unless login or the re-sync was cancelled, the source is
        /// disposed and the toggle is reset.
        /// </summary>
        private async void ExecuteReSyncerTask(System.Collections.Generic.List<MAPIFolder> outlookFolders, DateTime fromDate, DateTime toDate)
        {
            // Captured by the task lambda and shared through ThisAddIn, so CancelReSyncerTask and
            // this method both see the same cancellation state.
            var reSyncerCancellationTaskSource = new System.Threading.CancellationTokenSource();
            bool loginCancelled = false;
            var reSyncerTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    var emailSyncer = new EmailFolioSyncer();
                    emailSyncer.ReSyncEmailsWithFolios(reSyncerCancellationTaskSource.Token, outlookFolders, fromDate, toDate);
                }
                catch (System.Exception ex)
                {
                    LMLogger.WriteErrorLog(ex, "Error in resync process", _logger, "ExecuteReSyncerTask");

                    // Set flag if login was cancelled
                    if (ex.Message == "Login cancelled by user.")
                    {
                        loginCancelled = true;
                    }
                }
            });

            Globals.ThisAddIn.EmailReSyncerTask = reSyncerTask;
            Globals.ThisAddIn.ReSyncerCancellationTaskSource = reSyncerCancellationTaskSource;

            // Because the lambda catches every exception, the task ends normally even when the
            // re-sync fails or is cancelled, so this await does not throw.
            await System.Threading.Tasks.Task.WhenAll(reSyncerTask);

            // Only restart auto-sync if login was not cancelled and the re-sync was not cancelled;
            // a cancelled re-sync has auto-sync restarted by CancelReSyncerTask
            if (!loginCancelled && !reSyncerCancellationTaskSource.IsCancellationRequested)
            {
                try
                {
                    StartEmailAutoSyncTask();
                }
                catch (System.Exception ex)
                {
                    LMLogger.WriteErrorLog(ex, "Error restarting auto-sync process", _logger, "ExecuteReSyncerTask");
                }
            }

            //Task completed,free resources
            reSyncerCancellationTaskSource.Dispose();

            //Explicity set sync toggle button to empty and refresh ribbon
            Globals.ThisAddIn.EmailSyncTogglePressed = false;
            // Makes the ribbon re-read the cleared flag, so the toggle shows unpressed with the
            // sync image.
            Globals.ThisAddIn.RibbonInvalidate();
        }

        /// <summary>
        /// Cancels the re-sync held on ThisAddIn, waits for it to finish, then restarts auto-sync
        /// and disposes the shared source.
        /// </summary>
        private async void CancelReSyncerTask()
        {
            LMLogger.WriteDebugLog("Start of CancelReSyncerTask", _logger, "CancelReSyncerTask");

            var reSyncerTask = Globals.ThisAddIn.EmailReSyncerTask;
            var reSyncCancellationTaskSource = Globals.ThisAddIn.ReSyncerCancellationTaskSource;

            // Only a task in the Running state is sent Cancel; a task still queued or already
            // finished is just awaited.
            if (reSyncerTask?.Status == System.Threading.Tasks.TaskStatus.Running)
            {
                reSyncCancellationTaskSource.Cancel();
                LMLogger.WriteDebugLog("ReSync task cancellation requested", _logger, "CancelReSyncerTask");
            }

            await System.Threading.Tasks.Task.WhenAll(reSyncerTask);

            LMLogger.WriteDebugLog("ReSync task is stopped", _logger, "CancelReSyncerTask");

            // Auto-sync restarts here for a cancelled re-sync; ExecuteReSyncerTask restarts it only
            // when its re-sync was not cancelled. Each start replaces the task and token source
            // held on ThisAddIn.
            StartEmailAutoSyncTask();
            reSyncCancellationTaskSource.Dispose();
        }

        /// <summary>
        /// Starts nothing, and leaves the task and source held on ThisAddIn as they were, when the
        /// server's folio-sync flag is off. Otherwise a new source and task replace the stored
        /// ones. Exceptions from SyncEmailWithFolios are not caught here and stay on the task.
        /// </summary>
        private void StartEmailAutoSyncTask()
        {   
            if (!Globals.ThisAddIn.GetClientInstance(Settings.Default.DefaultServer, false).AddInEntryPoint.GetEmailFolioSyncFlag())
            {
                LMLogger.WriteDebugLog("Email Properties-Folio sync flag is turned off. AutoSync process won't be started.", _logger, "StartEmailAutoSyncTask");
                return;
            }

            LMLogger.WriteDebugLog("Starting EmailAutoSyncTask", _logger, "StartEmailAutoSyncTask");

            var syncCancellationTokenSource = new System.Threading.CancellationTokenSource();
            var syncEmailsTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                var emailSyncer = new EmailFolioSyncer();
                emailSyncer.SyncEmailWithFolios(syncCancellationTokenSource.Token);
            });
            Globals.ThisAddIn.EmailSyncerTask = syncEmailsTask;
            Globals.ThisAddIn.SyncCancellationTokenSource = syncCancellationTokenSource;
        }

        /// <summary>
        /// Sends Cancel only when the stored task is Running and returns at once, without waiting
        /// for the task to end or disposing its source.
        /// </summary>
        private void StopEmailAutoSyncTask()
        {
            LMLogger.WriteDebugLog("Stopping EmailAutoSyncTask", _logger, "StopEmailAutoSyncTask");

            var syncEmailsTask = Globals.ThisAddIn.EmailSyncerTask;
            var syncCancellationTokenSource = Globals.ThisAddIn.SyncCancellationTokenSource;

            if (syncEmailsTask?.Status == System.Threading.Tasks.TaskStatus.Running)
            {
                syncCancellationTokenSource.Cancel();
                LMLogger.WriteDebugLog("Cancel request sent to Email Sync task", _logger, "StopEmailAutoSyncTask");
            }
        }

        #endregion Ribbon Callbacks

        #region CheckBox Callbacks

        /// <summary>
        /// Each known checkbox writes its own setting and saves immediately; unknown IDs are
        /// ignored. Safe mode only takes effect after a restart, since _safeModeAtStartup is fixed
        /// when the wrapper is built.
        /// </summary>
        public override void CheckBox_OnAction(IRibbonControl control, bool isChecked)
        {
            switch (control.Id)
            {
                case "chkOutboundMail":
                    Settings.Default.OutboundMailSaveShowDialog = isChecked;
                    Settings.Default.Save();
                    break;

                case "chkOutboundSubjectOnly":
                    Settings.Default.OutboundMailSaveCheckSubject = isChecked;
                    Settings.Default.Save();
                    break;

                case "chkShowRequestOptions":
                    Settings.Default.ShowRequestSystemOptions = isChecked;
                    Settings.Default.Save();
                    break;

                case "chkOutlookOnlineMode":
                    Settings.Default.PropertyAutoSave = isChecked;
                    Settings.Default.Save();
                    break;

                case "chkSafeMode":
                    Settings.Default.PropertySafeMode = isChecked;
                    Settings.Default.Save();
                    MessageBox.Show("Please restart Outlook to activate the new safe mode setting.", "Safe Mode");
                    break;
            }
        }

        /// <summary>
        /// Reads the same settings CheckBox_OnAction writes; an unknown ID reports unchecked.
        /// </summary>
        public override bool CheckBox_GetPressed(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "chkOutboundMail":
                    return Settings.Default.OutboundMailSaveShowDialog;

                case "chkOutboundSubjectOnly":
                    return Settings.Default.OutboundMailSaveCheckSubject;

                case "chkShowRequestOptions":
                    return Settings.Default.ShowRequestSystemOptions;

                case "chkOutlookOnlineMode":
                    return Settings.Default.PropertyAutoSave;

                case "chkSafeMode":
                    return Settings.Default.PropertySafeMode;
            }
            return false;
        }

        #endregion CheckBox Callbacks
    }

    public partial class InspectorWrapper : WrapperBase

    {
        /// <summary>
        /// The inspector is stored before ConnectEvents runs, which presumably subscribes to its
        /// events.
        /// </summary>
        public InspectorWrapper(Inspector inspector)
        {
            Inspector = inspector;
            ConnectEvents();
        }

        #region Static Methods

        /// <summary>
        /// Chooses a subclass from the open item. A sent mail gets the read wrapper, an unsent
        /// draft gets the compose wrapper along with the startup safe-mode flag, and an appointment
        /// gets the appointment wrapper. Anything else, such as a contact, gets this base class.
        /// </summary>
        public static InspectorWrapper CreateWrapper(Inspector inspector, bool safeModeAtStartup)
        {
            InspectorWrapper inspectorWrapper;
            MailItem mailItem = inspector.CurrentItem as MailItem;
            if (mailItem != null)
            {
                if (mailItem.Sent)
                {
                    inspectorWrapper = new InspectorWrapperMailRead(inspector);
                }
                else
                {
                    inspectorWrapper = new InspectorWrapperMailCompose(inspector, safeModeAtStartup);
                }
            }
            else if (inspector.CurrentItem is AppointmentItem)
            {
                inspectorWrapper = new InspectorWrapperAppointment(inspector);
            }
            else
            {
                inspectorWrapper = new InspectorWrapper(inspector);
            }
            return inspectorWrapper;
        }

        #endregion Static Methods

        /// <summary>
        /// Cleared to null when the inspector closes.
        /// </summary>
        public Inspector Inspector { get; private set; }

        /// <summary>
        /// Protected so subclasses that override InspectorWrapper_Activate can keep the same
        /// first-activation-only behaviour.
        /// </summary>
        protected bool _activated;

        #region Property Events

        /// <summary>
        /// Virtual so subclasses can add their own cleanup; like the explorer, it unhooks events
        /// before dropping the reference and forcing a collection, and raises OnClosed last.
        /// </summary>
        protected virtual void InspectorWrapper_Close()
        {
            DisconnectEvents();
            Inspector = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            OnClosed();
        }

        /// <summary>
        /// The page-change, size, move, minimize, maximize and deactivate handlers are empty and
        /// leave Cancel unchanged.
        /// </summary>
        private void InspectorWrapper_PageChange(ref string ActivePageName)
        {
        }

        private void InspectorWrapper_BeforeSize(ref bool Cancel)
        {
        }

        private void InspectorWrapper_BeforeMove(ref bool Cancel)
        {
        }

        private void InspectorWrapper_BeforeMinimize(ref bool Cancel)
        {
        }

        private void InspectorWrapper_BeforeMaximize(ref bool Cancel)
        {
        }

        /// <summary>
        /// Invalidates the ribbon on the first activation only, so it re-queries callbacks for this
        /// window once.
        /// </summary>
        protected virtual void InspectorWrapper_Activate()
        {
            if (!_activated)
            {
                Globals.ThisAddIn.RibbonInvalidate();
                _activated = true;
            }
        }

        private void InspectorWrapper_Deactivate()
        {
        }

        #endregion Property Events
    }
}
