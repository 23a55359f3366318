/*
 * Connects Outlook's windows, task items and mail sending to SolriVex client instances. Each new
 * explorer or inspector window gets a wrapper that is kept in a list until it reports Closed. Task
 * items are checked and pushed to SolriVex bring-ups when written, and their reminders are
 * dismissed in SolriVex when cleared in Outlook. Mail is either handed to the client when sent or
 * filed, or offered for filing through a dialog. Client instances are cached per app service name,
 * and each lookup starts a shared midnight timer. A per-service task lock with a five-minute
 * expiry guards bring-up saves.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Channels;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Classes;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Outlook2007;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Properties;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.SubjectReader;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Wrappers;
using SolriVex.PracticeManagement.OutlookAddIn.Common;
using SolriVex.PracticeManagement.OutlookAddIn.Common.Exceptions;
using NLog;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    [StartupObject(0)]
    public sealed partial class ThisAddIn
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        public const string MinimumSolriVexClientVersion = "10.5.3947.0";
        public const string MinimumVersionForCostControl = "10.12.0666.0";

        /// <summary>
        /// Captured once by SetSyncContext when the first window wrapper is created. The midnight
        /// timer uses it to show its message through Send; while it is null, the timer shows the
        /// message directly from its own thread.
        /// </summary>
        SynchronizationContext _sync;
        /// <summary>
        /// Guards only the creation of _midnightTimer, so concurrent GetClientInstance calls end up
        /// with a single timer.
        /// </summary>
        private object _midnightTimerLock = new object();
        System.Threading.Timer _midnightTimer;
        /// <summary>
        /// The day the midnight timer was created. The timer callback compares it with
        /// DateTime.Today, and nothing resets it afterwards.
        /// </summary>
        DateTime _startTime;

        /// <summary>
        /// Passed by reference to the client's Folder_ItemAdd when a SolriVex mail lands in sent
        /// items.
        /// </summary>
        Folder _sentMailFolder;
        Items _sentItems;

        Folder _tasksFolder;
        Items _taskItems;

        Inspectors _inspectors;
        Explorers _explorers;
        Application _application;

        /// <summary>
        /// Each list holds the wrappers that are still open. A wrapper is removed by its Id when it
        /// raises Closed.
        /// </summary>
        List<ExplorerWrapper> _explorerWrappers = new List<ExplorerWrapper>();
        List<InspectorWrapper> _inspectorWrappers = new List<InspectorWrapper>();
        /// <summary>
        /// Cache of client instances, matched by an exact, case-sensitive app service name.
        /// </summary>
        List<ClientInstance> _clientInstances = new List<ClientInstance>();
        Dictionary<string, List<int>> _lockedBringups = new Dictionary<string, List<int>>();
        /// <summary>
        /// Maps an app service name to the time its task lock was taken. LockTasks treats an entry
        /// older than five minutes as stale and drops it.
        /// </summary>
        Dictionary<string, DateTime> _lockedTasks = new Dictionary<string, DateTime>();

        OutlookAddInAutoObj _automationObject;
        /// <summary>
        /// Handed to every new explorer and inspector wrapper.
        /// </summary>
        bool _safeModeAtStartup;

        ContextMenuHandler _contextHandler = new ContextMenuHandler();
        private bool _connectedToItemSend;

        /// <summary>
        /// Stays null until assigned. The two invalidate methods below log at debug level instead
        /// of throwing while it is unset.
        /// </summary>
        public IRibbonUI RibbonManager { get; set; }
        /// <summary>
        /// Asks the ribbon to refresh all of its controls.
        /// </summary>
        public void RibbonInvalidate()
        {
            if (RibbonManager != null)
            {
                RibbonManager.Invalidate();
            }
            else
            {
                _logger.Debug("RibbonManager null at call to RibbonInvalidate");
            }
        }

        /// <summary>
        /// Asks the ribbon to refresh only the control with the given id.
        /// </summary>
        public void RibbonInvalidateControl(string controlId)
        {
            if (RibbonManager != null)
            {
                RibbonManager.InvalidateControl(controlId);
            }
            else
            {
                _logger.Debug("RibbonManager null at call to RibbonInvalidateControl for control '" + controlId);
            }
        }

        public System.Threading.Tasks.Task EmailSyncerTask
        {
            get; set;
        }
        /// <summary>
        /// Created with the add-in. SyncEmailWithFolios passes this source's token to the syncer,
        /// so cancelling it stops that sync.
        /// </summary>
        public System.Threading.CancellationTokenSource SyncCancellationTokenSource { get; set; } = new System.Threading.CancellationTokenSource();
        public bool EmailSyncTogglePressed { get; set; }

        /// <summary>
        /// Returns the cached automation object, creating it on the first call. If construction
        /// throws, the error is logged and a boxed false is returned instead of an object.
        /// _automationObject then stays null, so the next request tries again.
        /// </summary>
        protected override object RequestComAddInAutomationService()
        {
            if (_automationObject == null)
            {
                try
                {
                    _automationObject = new OutlookAddInAutoObj();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "SolriVex PracticeManagement Outlook AddIn");
                    return false;
                }
            }

            return _automationObject;
        }

        /// <summary>
        /// Hands Office a new RibbonManager instance as the ribbon callback object.
        /// </summary>
        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new RibbonManager();
        }

        /// <summary>
        /// Runs only until _sync is set. It pumps pending messages before reading the current
        /// context. The window handlers call it first, so the captured context is that of the
        /// thread Outlook raises window events on.
        /// </summary>
        void SetSyncContext()
        {
            if (_sync == null)
            {
                System.Windows.Forms.Application.DoEvents();
                _sync = SynchronizationContext.Current;
            }
        }

        /// <summary>
        /// Wraps each new explorer and subscribes to its Closed event, so the list only holds
        /// explorers that are open.
        /// </summary>
        void Explorers_NewExplorer(Microsoft.Office.Interop.Outlook.Explorer Explorer)
        {
            SetSyncContext();
            ExplorerWrapper wrapper = new ExplorerWrapper(Explorer, _safeModeAtStartup);
            wrapper.Closed += new WrapperClosedHander(ExplorerWrapper_Closed);
            _explorerWrappers.Add(wrapper);
        }

        void ExplorerWrapper_Closed(Guid id)
        {
            // Finds the wrapper by Id. An unknown Id is ignored.
            ExplorerWrapper wrapper = _explorerWrappers.FirstOrDefault(w => w.Id == id);
            if (wrapper != null)
            {
                _explorerWrappers.Remove(wrapper);
            }
        }

        public ExplorerWrapper GetExplorerWrapper(object explorer)
        {
            // For object operands == is reference equality, so this matches only when the caller
            // passes the same object the wrapper holds. Returns null if there is none.
            return _explorerWrappers.FirstOrDefault(w => w.Explorer == explorer);
        }

        /// <summary>
        /// Returns the live list itself, so callers see wrappers being added and removed.
        /// </summary>
        public List<ExplorerWrapper> ExplorerWrappers
        {
            get
            {
                return _explorerWrappers;
            }
        }

        public System.Threading.Tasks.Task EmailReSyncerTask { get; internal set; }
        public CancellationTokenSource ReSyncerCancellationTaskSource { get; internal set; }


        void Inspectors_NewInspector(Microsoft.Office.Interop.Outlook.Inspector inspector)
        {
            SetSyncContext();
            try
            {
                // Creates a wrapper through the CreateWrapper factory, and GetInspectorWrapper<T>
                // can later filter that wrapper by type. If creation fails, the user sees the
                // error and the inspector is not tracked.
                InspectorWrapper wrapper = InspectorWrapper.CreateWrapper(inspector, _safeModeAtStartup);
                wrapper.Closed += new WrapperClosedHander(InspectorWrapper_Closed);
                _inspectorWrappers.Add(wrapper);
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError("Error creating inspector wrapper", ex);
            }
        }

        void InspectorWrapper_Closed(Guid id)
        {
            InspectorWrapper wrapper = _inspectorWrappers.FirstOrDefault(w => w.Id == id);
            if (wrapper != null)
            {
                _inspectorWrappers.Remove(wrapper);
            }
        }

        /// <summary>
        /// Keeps only wrappers of type T, then matches by reference. Returns null when the
        /// inspector is tracked under another wrapper type.
        /// </summary>
        public T GetInspectorWrapper<T>(object window) where T : InspectorWrapper
        {
            return _inspectorWrappers.OfType<T>().FirstOrDefault(w => w.Inspector == window);
        }

        public InspectorWrapper GetInspectorWrapper(object inspector)
        {
            return _inspectorWrappers.FirstOrDefault(w => w.Inspector == inspector);
        }

        /// <summary>
        /// Handles a change to a task item. Items that are not TaskItem objects are ignored.
        /// </summary>
        void TaskItems_ItemChange(object item)
        {
            try
            {
                if (item is TaskItem)
                {
                    TaskItemWrapper taskItem = new TaskItemWrapper((TaskItem)item);
                    // A SolriVex task whose Outlook reminder is off while its own reminder flag is
                    // still set means the reminder has been cleared in Outlook.
                    if (taskItem.IsSolriVexItem && !taskItem.OutlookTaskItem.ReminderSet && taskItem.ReminderFlagSet)
                    {
                        // A failed lookup is swallowed, so the reminder flag is still cleared and
                        // saved even when no client can be reached.
                        ClientInstance clientInstance = null;
                        try
                        {
                            clientInstance = GetClientInstance(taskItem.AppServiceName);
                        }
                        catch (Exception)
                        {
                        }

                        if (clientInstance != null)
                        {
                            clientInstance.AddInEntryPoint.DismissBringUpReminder(taskItem);
                        }

                        // Clearing the flag before Save means that if the save raises ItemChange
                        // again, the condition above no longer holds and nothing repeats.
                        taskItem.ReminderFlagSet = false;
                        taskItem.OutlookTaskItem.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        /// <summary>
        /// Each loaded task gets an event wrapper whose Write event goes to taskEventWrapper_Write,
        /// so writes can be checked before Outlook commits them.
        /// </summary>
        void Application_ItemLoad(Object item)
        {
            try
            {
                if (item is TaskItem)
                {
                    TaskItemEventWrapper taskEventWrapper = new TaskItemEventWrapper((TaskItem)item);
                    taskEventWrapper.Write += new TaskItemWrite(taskEventWrapper_Write);
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        /// <summary>
        /// Runs before a task is written, and setting cancel to true stops the write. The steps run
        /// in order: due date check, body check, change detection, lock, save to SolriVex, hidden
        /// action, unlock. Non-SolriVex tasks pass through untouched.
        /// </summary>
        void taskEventWrapper_Write(TaskItemEventWrapper sender, ref bool cancel)
        {
            try
            {
                var taskItemWrapper = new TaskItemWrapper(sender.OutlookTaskItem);

                if (taskItemWrapper.IsSolriVexItem)
                {
                    // The code treats a due date in year 4501 as no valid date, as the message to
                    // the user shows.
                    if (taskItemWrapper.OutlookTaskItem.DueDate.Year == 4501)
                    {
                        Common.Globals.ShowInfo("Please select a valid due date to associate this task with SolriVex.");
                        cancel = true;
                    }

                    // Tested only when the due date passed, so the user sees at most one message
                    // per write.
                    if (!cancel && string.IsNullOrEmpty(taskItemWrapper.OutlookTaskItem.Body))
                    {
                        Common.Globals.ShowInfo("Please include text in the details to associated this task with SolriVex.");
                        cancel = true;
                    }

                    bool changesMade = false;
                    if (!cancel)
                    {
                        try
                        {
                            // The task is pushed to SolriVex only when its last sync time differs
                            // from Outlook's modification time. If the property cannot be read,
                            // the task is treated as changed.
                            if (taskItemWrapper.ActDateSynchronise != taskItemWrapper.OutlookTaskItem.LastModificationTime)
                            {
                                changesMade = true;
                            }
                        }
                        catch (Exception)
                        {
                            changesMade = true;
                        }
                    }

                    // Non-short-circuit &, but both operands are plain bools, so the result is the
                    // same as with &&.
                    if (!cancel & changesMade)
                    {
                        bool lockedTasks = false;
                        // The task lock is only needed when an existing bring-up is being updated.
                        // If the lock cannot be taken, SolriVex is skipped and the user decides
                        // whether the plain Outlook save goes ahead.
                        if (!taskItemWrapper.IsBringUpIDNull)
                        {
                            // Called with wait set to false, so this fails at once if another lock
                            // on this service is less than five minutes old.
                            if (LockTasks(taskItemWrapper.AppServiceName, false))
                            {
                                lockedTasks = true;
                            }
                            else
                            {
                                changesMade = false;
                                if (Common.Globals.ShowQuestion("Unable to save the Task to a SolriVex bring-up, do you wish to save the Outlook task without SolriVex integration?") == DialogResult.No)
                                {
                                    cancel = true;
                                }
                            }
                        }

                        if (changesMade)
                        {
                            try
                            {
                                // May create the client instance, and that can throw, for example
                                // when the client directory is missing. The catch below turns any
                                // failure into a question to the user.
                                var clientInstance = GetClientInstance(taskItemWrapper.AppServiceName);
                                var cancelLocal = false;
                                clientInstance.AddInEntryPoint.SaveBringUp(taskItemWrapper, ref cancelLocal);
                                if (cancelLocal)
                                {
                                    cancel = true;
                                }
                                else
                                {
                                    // This adds and runs a hidden custom action named
                                    // SavedToSolriVex. olDontShow keeps it out of the item's UI.
                                    var action = taskItemWrapper.OutlookTaskItem.Actions.Add();
                                    action.Name = "SavedToSolriVex";
                                    action.ShowOn = Microsoft.Office.Interop.Outlook.OlActionShowOn.olDontShow;
                                    action.Execute();
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex, "Failed to save Task to a SolriVex bring-up.");
                                var msg = "Unable to save the Task to a SolriVex bring-up, do you wish to save the Outlook task without SolriVex integration?";
                                // Adds every message in the inner-exception chain. For example, an
                                // outer message "A" with an inner message "B" gives the text
                                // followed by "\nA\nB".
                                while (ex != null)
                                {
                                    msg += "\n" + ex.Message;
                                    ex = ex.InnerException;
                                }
                                if (Common.Globals.ShowQuestion(msg) == DialogResult.No)
                                {
                                    cancel = true;
                                }
                            }
                        }

                        // Releases the lock only if this call took it. Save errors are caught
                        // above, so this step is reached after both success and failure.
                        if (lockedTasks)
                        {
                            UnlockTasks(taskItemWrapper.AppServiceName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        /// <summary>
        /// Runs the sync on the calling thread until it finishes or the token is cancelled.
        /// </summary>
        void SyncEmailWithFolios()
        {
            new EmailFolioSyncer().SyncEmailWithFolios(SyncCancellationTokenSource.Token);
        }

        /// <summary>
        /// Creates the timer only once. It first fires after 5000 ms and then every 5000 ms on a
        /// thread-pool thread, checking whether the day has changed since _startTime.
        /// </summary>
        void StartMidnightTimer()
        {
            lock (_midnightTimerLock)
            {
                if (_midnightTimer == null)
                {
                    _startTime = DateTime.Today;

                    _midnightTimer = new System.Threading.Timer(
                        new TimerCallback(delegate (object state)
                        {
                            // For example, if the timer starts on Monday, the first tick after
                            // midnight into Tuesday shows the message. Because _startTime is never
                            // updated, every later tick also finds it in the past.
                            if (_startTime < DateTime.Today)
                            {
                                //stop the timer so the message is not repeated
                                _midnightTimer.Change(Timeout.Infinite, Timeout.Infinite);

                                System.Action msgDel = () =>
                                {
                                    MessageBox.Show("Your connection has been reset for one of the following reasons:\n\n-You have not logged in TODAY.\n\n-Administrator has temporarily disabled you for system processing.\n\n-System has been re-started since you logged in.\n\n\nPlease close SolriVex and Outlook and login again.", "SolriVex Outlook AddIn", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                };

                                if (_sync != null)
                                {
                                    // Send blocks the timer thread until the user closes the box
                                    // on the captured context's thread.
                                    _sync.Send(s => msgDel(), null);
                                }
                                else
                                {
                                    msgDel();
                                }

                                //Restart the timer again in 5 mins.
                                _midnightTimer.Change(300000, Timeout.Infinite);
                            }
                        }),
                        null, 5000, 5000);
                }
            }
        }

        /// <summary>
        /// Only items marked as SolriVex resolve to a client. Any other item throws.
        /// </summary>
        public ClientInstance GetClientInstance(PropertyAccessorWrapper propertyWrapper)
        {
            ClientInstance retVal = null;
            if (propertyWrapper.IsSolriVexItem)
            {
                retVal = GetClientInstance(propertyWrapper.AppServiceName);
            }
            else
            {
                throw new Exception("Outlook item is not SolriVex enabled");
            }

            return retVal;
        }

        /// <summary>
        /// Returns the cached instance, or builds one unless onlyIfAlreadyExists is true, in which
        /// case a cache miss returns null. Building reads the database details, requires the client
        /// directory to exist, and tries to take the user id and auth token from a running SolriVex
        /// instance. If either comes back empty, or the call fails, the instance is made without
        /// credentials. Every call, including a cache hit or a null result, starts the midnight
        /// timer; after the first call this does nothing.
        /// </summary>
        public ClientInstance GetClientInstance(string appServiceName, bool onlyIfAlreadyExists = false)
        {
            ClientInstance retVal = _clientInstances.FirstOrDefault(c => c.AppServiceName == appServiceName);

            if (retVal == null && !onlyIfAlreadyExists)
            {
                LMDatabaseDetails ld;
                try
                {
                    LMAdminManager mgr = new LMAdminManager();
                    ld = mgr.GetDBDetails(appServiceName);
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Error(ex, "Error in getting server: " + appServiceName);
                    // A bare throw rethrows with the original stack after logging.
                    throw;
                }

                // Throws with the client version to install when the client directory from the
                // database details is absent.
                if (!System.IO.Directory.Exists(ld.ClientDir))
                {
                    throw new ApplicationException("You need to install 'SolriVex Client v" + ld.ClientVersion + "' on this machine.");
                }

                var uid = "";
                var authToken = "";
                try
                {
                    var li = new SolriVexInstance(appServiceName);
                    uid = li.RemotingEntryPoint.GetCurrentUserId();
                    authToken = li.RemotingEntryPoint.GetCurrentAuthToken();
                }
                catch (Exception)
                {
                }

                if (!string.IsNullOrEmpty(uid) && !string.IsNullOrEmpty(authToken))
                {
                    retVal = new ClientInstance(appServiceName, ld.ClientDir, ld.ServerURL, uid, authToken);
                }
                else
                {
                    retVal = new ClientInstance(appServiceName, ld.ClientDir, ld.ServerURL);
                }

                _clientInstances.Add(retVal);
            }

            StartMidnightTimer();

            return retVal;
        }

        /// <summary>
        /// Reuses the cached instance only when user id, server URL and client directory all match,
        /// ignoring case. The auth token is not compared, so a new token for the same user keeps
        /// the old instance. A mismatched instance is removed and disposed, with dispose errors
        /// ignored. The finally sets retVal to null, so a fresh instance is created and cached.
        /// </summary>
        public ClientInstance GetClientInstance(
            string appServiceName, string clientDir, string appServiceURL, string userID, string authToken)
        {
            ClientInstance retVal = _clientInstances.FirstOrDefault(c => c.AppServiceName == appServiceName);
            if (retVal != null)
            {
                if (!retVal.UserID.Equals(userID, StringComparison.OrdinalIgnoreCase) || !retVal.ServerUrl.Equals(appServiceURL, StringComparison.OrdinalIgnoreCase) || !retVal.SolriVexClientDirectory.Equals(clientDir, StringComparison.OrdinalIgnoreCase))
                {
                    _clientInstances.Remove(retVal);
                    try
                    {
                        retVal.Dispose();
                    }
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                        retVal = null;
                    }
                }
            }

            if (retVal == null)
            {
                retVal = new ClientInstance(appServiceName, clientDir, appServiceURL, userID, authToken);
                _clientInstances.Add(retVal);
            }

            StartMidnightTimer();

            return retVal;
        }

        /// <summary>
        /// Works inside a monitor on the dictionary. A stale entry is removed first; for example, a
        /// lock taken six minutes ago is dropped and taken again now. With wait set to true, it
        /// sleeps up to three times for one second while the entry remains. It returns true only
        /// when this call adds the entry.
        /// </summary>
        public bool LockTasks(string appServiceName, bool wait)
        {
            bool lockObtained = false;
            lock (_lockedTasks)
            {
                if (_lockedTasks.ContainsKey(appServiceName))
                {
                    if (_lockedTasks[appServiceName] < DateTime.Now.AddMinutes(-5))
                    {
                        _lockedTasks.Remove(appServiceName);
                    }
                }

                if (wait)
                {
                    for (int i = 0; i < 3 && _lockedTasks.ContainsKey(appServiceName); i++)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }

                if (!_lockedTasks.ContainsKey(appServiceName))
                {
                    _lockedTasks.Add(appServiceName, DateTime.Now);
                    lockObtained = true;
                }
            }

            return lockObtained;
        }

        /// <summary>
        /// Removes the entry whoever took it. Does nothing if there is no entry.
        /// </summary>
        public void UnlockTasks(string appServiceName)
        {
            lock (_lockedTasks)
            {
                if (_lockedTasks.ContainsKey(appServiceName))
                {
                    _lockedTasks.Remove(appServiceName);
                }
            }
        }

        /// <summary>
        /// Files a mail added to sent items. Only MailItem objects are handled.
        /// </summary>
        void SentItems_ItemAdd(object item)
        {
            if (item is MailItem)
            {
                try
                {
                    var mailItem = new MailItemWrapper((MailItem)item);
                    // Filing also needs the app service name property, not just the SolriVex
                    // marker.
                    // A mail the web add-in files itself is left to it.
                    if (mailItem.IsSolriVexItem && mailItem.PropertyExists("SolriVexAppServiceName")
                        && (!mailItem.PropertyExists("SolriVexWebAddIn") || mailItem.LMWebAddIn.Length == 0))
                    {
                        // The sent-items folder and the item are both passed by reference to the
                        // client's handler.
                        GetClientInstance(mailItem).AddInEntryPoint.Folder_ItemAdd(
                            ref _sentMailFolder, ref item);
                    }
                }
                catch (SolriVexAddInException ex)
                {
                    _logger.Error(ex);
                    Common.Globals.ShowError(ex.Message);
                }
                catch (Exception ex)
                {
                    string msg = "Error occured while processing addition to sent items folder.";
                    _logger.Error(ex, msg);
                    Common.Globals.ShowError(msg + Environment.NewLine + ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs before a mail is sent. For SolriVex mail, the client decides. For other mail, when
        /// OutboundMailSaveShowDialog is on, the subject is parsed for a file reference. The dialog
        /// opens if a reference is found or if OutboundMailSaveCheckSubject is off. Cancel stops
        /// the send, Yes stamps the filing properties, and No sends the mail unchanged.
        /// </summary>
        void Application_ItemSend(object item, ref bool cancel)
        {
            try
            {
                if (item is MailItem)
                {
                    var mailItem = new MailItemWrapper((MailItem)item);

                    if (mailItem.IsSolriVexItem)
                    {
                        // For SolriVex items the client entry point decides, and it may set cancel
                        // to stop the send.
                        GetClientInstance(mailItem).AddInEntryPoint.Application_ItemSend(ref item, ref cancel);
                    }
                    else if (Settings.Default.OutboundMailSaveShowDialog)
                    {
                        var mailText = (item as MailItem).Subject;
                        // FileType comes back as None when the subject has no recognised file
                        // reference.
                        var subjectRes = MailSubjectReader.GetFileFromSubject(mailText);

                        if (subjectRes.FileType != FileInd.None || !Settings.Default.OutboundMailSaveCheckSubject)
                        {
                            DialogResult result = DialogResult.No;
                            var server = Settings.Default.DefaultServer;
                            var fileType = subjectRes.FileType;
                            var fileNo = subjectRes.FileNo;
                            // Without a parsed type, the dialog opens set to Matter.
                            if (fileType == FileInd.None)
                                fileType = FileInd.Matter;


                            bool addbringup = false;
                            // The chosen values are read back before the form is disposed.
                            using (var frm = new SaveEmailFolioForm())
                            {
                                frm.Server = server;
                                frm.FileType = fileType;
                                frm.FileNo = fileNo;
                                result = frm.ShowDialog();
                                server = frm.Server;
                                fileType = frm.FileType;
                                fileNo = frm.FileNo;
                                addbringup = frm.AddBringUp;
                            }

                            if (result == DialogResult.Cancel)
                            {
                                cancel = true;
                            }
                            else if (result == DialogResult.Yes)
                            {
                                // Setting defaults and then these properties marks the mail as a
                                // SolriVex item with FolioCreate set.
                                mailItem.SetPropertyDefaults();
                                mailItem.AppServiceName = server;
                                mailItem.FileInd = FileIndHelper.FileIndToCharacter(fileType);
                                mailItem.FileNo = fileNo;
                                mailItem.FolioCreate = true;
                                mailItem.AddBringup = addbringup;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure asks the user whether to send anyway. No cancels the send.
                string msg = "Error occured while trying to send email.";
                _logger.Error(ex, msg);
                if (MessageBox.Show(
                    msg + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + "Do you want to send the the message anyway?",
                    "SolriVex - Outlook AddIn", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                {
                    // Sending anyway strips the SolriVex properties from the mail. A failure to
                    // clear them is ignored and the send continues.
                    try
                    {
                        new MailItemWrapper((MailItem)item).ClearProperties();
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    cancel = true;
                }
            }
        }

        /// <summary>
        /// Called from FinishInitialization before OnStartup, so the Startup and Shutdown handlers
        /// are in place first.
        /// </summary>
        void InternalStartup()
        {
            Startup += new EventHandler(ThisAddIn_Startup);
            Shutdown += new EventHandler(ThisAddIn_Shutdown);
        }

    }
}
