#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Classes;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Properties;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.SubjectReader;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Wrappers;
using SolriVex.PracticeManagement.OutlookAddIn.Common;
using SolriVex.PracticeManagement.OutlookAddIn.Common.Exceptions;
using SolriVex.PracticeManagement.OutlookAddIn.Common.RemotingEntryPoints;

using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;

using NLog;

using Exception = System.Exception;

#endregion

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    /// <summary>
    /// Main class for the SolriVex Microsoft Outlook addin.
    /// </summary>
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        #region Fields

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        #endregion Fields

        #region Public Methods

        /// <summary>
        /// Causes the Ribbon to Invalidate.
        /// </summary>
        public void RibbonInvalidate()
        {
            if (this.RibbonManager != null)
            {
                this.RibbonManager.Invalidate();
            }
            else
            {
                _logger.Debug("RibbonManager null at call to RibbonInvalidate");
            }
        }

        /// <summary>
        /// Causes the Ribbon to Invalidate the Control with the specified ID
        /// </summary>
        /// <param name="controlId">ID of the Control that you want to Invalidate.</param>
        public void RibbonInvalidateControl(string controlId)
        {
            if (this.RibbonManager != null)
            {
                this.RibbonManager.InvalidateControl(controlId);
            }
            else
            {
                _logger.Debug($"RibbonManager null at call to RibbonInvalidateControl for control '{controlId}");
            }
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Instantiate the com add in automation object
        /// </summary>
        /// <returns></returns>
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
        /// Creates the Ribbon extension object for extending the Outlook Ribbon.
        /// </summary>
        /// <returns>Ribbon extension object for extending the Outlook Ribbon.</returns>

        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new RibbonManager();
        }

        #endregion Protected Methods

        #region Private Methods

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Explorer passed to wrapper is disposed when wrapper closes.")]
        private void SetSyncContext()
        {
            if (_sync == null)
            {
                System.Windows.Forms.Application.DoEvents();
                _sync = SynchronizationContext.Current;
            }
        }

        private void Explorers_NewExplorer(Explorer Explorer)
        {
            SetSyncContext();
            var wrapper = new ExplorerWrapper(Explorer, _safeModeAtStartup);
            wrapper.Closed += ExplorerWrapper_Closed;
            _explorerWrappers.Add(wrapper);
        }

        private void ExplorerWrapper_Closed(Guid id)
        {
            var existingWrapper = _explorerWrappers.FirstOrDefault(w => w.Id == id);
            if (existingWrapper != null) _explorerWrappers.Remove(existingWrapper);
        }

        /// <summary>
        /// Gets an equivalent ExplorerWrapper for an Explorer.
        /// </summary>
        /// <param name="explorer">An Outlook Explorer object that has an equivalent ExplorerWrapper</param>
        /// <returns>ExplorerWrapper object for the Explorer that is passed in.</returns>
        public ExplorerWrapper GetExplorerWrapper(object explorer)
        {
            return _explorerWrappers.FirstOrDefault(w => w.Explorer == explorer);
        }

        /// <summary>
        /// Gets all the ExplorerWrappers.
        /// </summary>
        public List<ExplorerWrapper> ExplorerWrappers
        {
            get { return _explorerWrappers; }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Inspector passed to wrapper is disposed when wrapper closes.")]
        private void Inspectors_NewInspector(Inspector inspector)
        {
            SetSyncContext();
            try
            {
                var wrapper = InspectorWrapper.CreateWrapper(inspector, _safeModeAtStartup);
                wrapper.Closed += InspectorWrapper_Closed;
                _inspectorWrappers.Add(wrapper);
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error creating inspector wrapper", e);
            }
        }

        private void InspectorWrapper_Closed(Guid id)
        {
            var existingWrapper = _inspectorWrappers.FirstOrDefault(w => w.Id == id);
            if (existingWrapper != null) _inspectorWrappers.Remove(existingWrapper);
        }

        /// <summary>
        /// Gets an equivalent InspectorWrapper for an Inspector.
        /// </summary>
        /// <typeparam name="T">Expected type of the InspectorWrapper</typeparam>
        /// <param name="window">An Outlook Inspector object that has an equivalent InspectorWrapper</param>
        /// <returns>InspectorWrapper object for the Inspector that is passed in.</returns>
        public T GetInspectorWrapper<T>(object window)
            where T : InspectorWrapper
        {
            return _inspectorWrappers.OfType<T>().FirstOrDefault(w => w.Inspector == window);
        }

        /// <summary>
        /// Gets an equivalent InspectorWrapper for an Inspector if one exists.
        /// </summary>
        /// <param name="inspector">An Outlook Inspector object that has an equivalent InspectorWrapper</param>
        /// <returns>InspectorWrapper object for the Inspector that is passed in.</returns>
        public InspectorWrapper GetInspectorWrapper(object inspector)
        {
            return _inspectorWrappers.FirstOrDefault(w => w.Inspector == inspector);
        }

        private void TaskItems_ItemChange(object item)
        {
            try
            {
                var task = item as TaskItem;
                if (task != null)
                {
                    var taskWrapper = new TaskItemWrapper(task);
                    if (taskWrapper.IsSolriVexItem)
                    {
                        if ((taskWrapper.OutlookTaskItem.ReminderSet == false) && taskWrapper.ReminderFlagSet)
                        {
                            ClientInstance client = null;
                            try
                            {
                                client = GetClientInstance(taskWrapper.AppServiceName, false);
                            }
                            catch (Exception)
                            {
                                // SolriVex is not running, unable to do parallel setting
                            }
                            if (client != null)
                            {
                                client.AddInEntryPoint.DismissBringUpReminder(taskWrapper);
                            }

                            //clear Outlook reminder Flag too
                            taskWrapper.ReminderFlagSet = false;
                            taskWrapper.OutlookTaskItem.Save();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Common.Globals.ShowError(exception);
            }
        }

        private void Application_ItemLoad(object item)
        {
            try
            {
                var task = item as TaskItem;
                if (task != null)
                {
                    var taskEventWrapper = new TaskItemEventWrapper(task);
                    taskEventWrapper.Write += taskEventWrapper_Write;
                }
            }
            catch (Exception exception)
            {
                Common.Globals.ShowError(exception);
            }
        }

        private void taskEventWrapper_Write(TaskItemEventWrapper sender, ref bool cancel)
        {
            try
            {
                var taskWrapper = new TaskItemWrapper(sender.OutlookTaskItem);
                if (taskWrapper.IsSolriVexItem)
                {
                    //Outlook 2013 and OL 365 version has an empty due date this is the error.
                    //therefore checking if it is empty and cancelling
                    if (taskWrapper.OutlookTaskItem.DueDate.Year == 4501)
                    {
                        Common.Globals.ShowInfo("Please select a valid due date to associate this task with SolriVex.");
                        cancel = true;
                    }
                    if (!cancel && string.IsNullOrEmpty(taskWrapper.OutlookTaskItem.Body))
                    {
                        Common.Globals.ShowInfo("Please include text in the details to associated this task with SolriVex.");
                        cancel = true;
                    }
                    bool modified = false;
                    if (!cancel)
                    {
                        try
                        {
                            if (taskWrapper.ActDateSynchronise != taskWrapper.OutlookTaskItem.LastModificationTime)
                            {
                                modified = true;
                            }
                        }
                        catch (Exception)
                        {
                            //just incase if not found try to write to Solrivex bring-up
                            modified = true;
                        }
                    }//if not cancelled

                    if (!cancel && (modified))
                    {
                        bool locked = false;
                        if (!taskWrapper.IsBringUpIDNull)
                        {
                            if (LockTasks(taskWrapper.AppServiceName, false))
                            {
                                locked = true;
                            }
                            else
                            {
                                modified = false;
                                //Parallel bring-up setting could not be made, allow to save Outlook task without
                                // solrivex integration
                                if (Common.Globals.ShowQuestion("Unable to save the Task to a SolriVex bring-up"
                                        + ", do you wish to save the Outlook task without SolriVex integration?")
                                    == DialogResult.No)
                                cancel = true;
                            }
                        }

                        if (modified)
                        {
                            try
                            {
                                var client = GetClientInstance(taskWrapper.AppServiceName, false);
                                bool didnotsave = false;
                                client.AddInEntryPoint.SaveBringUp(taskWrapper, ref didnotsave);
                                if (didnotsave)
                                {
                                    cancel = true;
                                }
                                else
                                {
                                    //forces a write to the database
                                    var act = taskWrapper.OutlookTaskItem.Actions.Add();
                                    act.Name = "SavedToSolriVex";
                                    act.ShowOn = OlActionShowOn.olDontShow;
                                    act.Execute();
                                }
                            }
                            catch (Exception exception)
                            {
                                _logger.Error(exception, "Failed to save Task to a SolriVex bring-up.");
                                string msg = "Unable to save the Task to a SolriVex bring-up"
                                    + ", do you wish to save the Outlook task without SolriVex integration?";
                                msg += "\n";
                                while (exception != null)
                                {
                                    msg += "\n" + exception.Message;

                                    exception = exception.InnerException;
                                }
                                if (Common.Globals.ShowQuestion(msg)
                                    == DialogResult.No)
                                {
                                    cancel = true;
                                }
                            }
                        }

                        if (locked)
                        {
                            UnlockTasks(taskWrapper.AppServiceName);
                        }

                    }
                }
            }
            catch (Exception exception)
            {
                Common.Globals.ShowError(exception);
            }
        }


        /// <summary>
        /// Starts a timer that asks the user to log in again once the day has changed
        /// since the timer was started.
        /// </summary>
        private void StartMidnightTimer()
        {
            lock (_midnightTimerLock)
            {
                if (_midnightTimer == null)
                {
                    _startTime = DateTime.Today;
                    _midnightTimer = new System.Threading.Timer(delegate (object state) {
                        if (_startTime < DateTime.Today)
                        {
                            //Pause timer while we prompt the user to reconnect
                            _midnightTimer.Change(Timeout.Infinite, Timeout.Infinite);//Timeout.Infinite causes timer to stop ticking

                            System.Action msgDel = () =>
                                                {
                                                    MessageBox.Show("Your connection has been reset for one of the following reasons:\n\n" +
                                                                    "-You have not logged in TODAY.\n\n" +
                                                                    "-Administrator has temporarily disabled you for system processing.\n\n-" +
                                                                    "System has been re-started since you logged in.\n\n" + "\nPlease close SolriVex and Outlook and login again.",
                                                                    "SolriVex Outlook AddIn",
                                                                    MessageBoxButtons.OK,
                                                                    MessageBoxIcon.Asterisk);
                                                };

                            if (_sync != null)
                            {
                                _sync.Send(s => msgDel(), null);
                            }
                            else
                            {
                                msgDel();
                            }

                            //Restart timer after 5 minutes.
                            _midnightTimer.Change(300000, Timeout.Infinite);
                        }//if ( Start < DateTime.Today )
                    }, null, 5000, 5000);//if ( _midnightTimer == null )
                }
            }//lock( _midnightTimerLock )
        }


        /// <summary>
        /// Get a client instance.
        /// </summary>
        public ClientInstance GetClientInstance(
            Common.PropertyAccessorWrapper propertyWrapper)
        {
            ClientInstance client = null;
            if (propertyWrapper.IsSolriVexItem)
            {
                client = GetClientInstance(propertyWrapper.AppServiceName, false);
            }
            else
            {
                //could not get client all AppServiceProperty not set
                throw new Exception("Outlook item is not SolriVex enabled");
            }
            return client;
        }

        /// <summary>
        /// Get a client instance.
        /// </summary>
        public ClientInstance GetClientInstance(
            string appServiceName, bool onlyIfAlreadyExists = false)
        {
            ClientInstance client = _clientInstances
                            .FirstOrDefault(c => c.AppServiceName == appServiceName);

            if (client == null && !onlyIfAlreadyExists)
            {
                // Retrieve DatabaseAdminDetails from database on SolriVex Admin DB.
                LMDatabaseDetails LMDatabaseDetail;
                try
                {
                    LMAdminManager LMAdminManager = new LMAdminManager();
                    LMDatabaseDetail = LMAdminManager.GetDBDetails(appServiceName);
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Error(ex, $"Error in getting server: {appServiceName}");
                    throw;
                }
                // Check if the SolriVex desktop client has been installed.

                if (!Directory.Exists(LMDatabaseDetail.ClientDir))
                {
                    throw new ApplicationException($"You need to install 'SolriVex Client v{LMDatabaseDetail.ClientVersion}' on this machine.");
                }

                //check if SolriVex is already logged in for this Application Server.
                //if yes then get the UserId and AuthToken from that instance so that
                //outlook addin to not require logging in with user credentials.
                string userID = "", authToken = "";
                try
                {
                    SolriVexInstance solriVexInstance = new SolriVexInstance(appServiceName);
                    userID = solriVexInstance.RemotingEntryPoint.GetCurrentUserId();
                    authToken = solriVexInstance.RemotingEntryPoint.GetCurrentAuthToken();
                }
                catch (Exception)
                {
                    //userID and authToken will remain empty, so OLAddIn will need to ask user for user credentials.
                }

                //create new client instance if it does not already exist.
                if (!string.IsNullOrEmpty(userID) && !string.IsNullOrEmpty(authToken))
                {
                    //login to client with userId + authToken which are fetched from SolriVex if already logged in SolriVex.
                    client = new ClientInstance(appServiceName, LMDatabaseDetail.ClientDir, LMDatabaseDetail.ServerURL, userID, authToken);
                }
                else
                {
                    //will ask for user authentication.
                    client = new ClientInstance(appServiceName, LMDatabaseDetail.ClientDir, LMDatabaseDetail.ServerURL);
                }
                _clientInstances.Add(client);
            }
            StartMidnightTimer();
            return client;
        }

        /// <summary>
        /// Get a client instance.
        /// </summary>
        public ClientInstance GetClientInstance(string appServiceName, string clientDir, string appServiceURL, string userID, string authToken)
        {
            ClientInstance client = _clientInstances.FirstOrDefault(c => c.AppServiceName == appServiceName);

            if (client != null)
            {
                if (!client.UserID.Equals(userID, StringComparison.OrdinalIgnoreCase)
                    || !client.ServerUrl.Equals(appServiceURL, StringComparison.OrdinalIgnoreCase)
                    || !client.SolriVexClientDirectory.Equals(clientDir, StringComparison.OrdinalIgnoreCase))
                {
                    _clientInstances.Remove(client);
                    try
                    {
                        client.Dispose();
                    }
                    catch (Exception)
                    {
                        //connection error, client instance already disposed
                    }
                    finally
                    {
                        client = null;
                    }
                }
            }
            if (client == null)
            {
                client = new ClientInstance(appServiceName, clientDir, appServiceURL, userID, authToken);
                _clientInstances.Add(client);
            }
            StartMidnightTimer();
            return client;
        }

        /// <summary>
        /// Locks a SolriVex client instance so that Outlook items linked to the application
        /// server can be processed while waiting for others to complete (single threaded).
        /// </summary>
        public bool LockTasks(string appServiceName, bool wait)
        {
            bool allow = false;
            lock (_lockedTasks)
            {
                if (_lockedTasks.ContainsKey(appServiceName))
                {
                    if (_lockedTasks[appServiceName] < DateTime.Now.AddMinutes(-5))
                    {
                        //expect fail to transfer, remove objects that have not all been released
                        _lockedTasks.Remove(appServiceName);
                    }
                }

                if (wait)
                {
                    for (int i = 0; i < 3 && _lockedTasks.ContainsKey(appServiceName); i++)
                    {
                        Thread.Sleep(1000);
                    }
                }


                if (!_lockedTasks.ContainsKey(appServiceName))
                {
                    _lockedTasks.Add(appServiceName, DateTime.Now);
                    allow = true;
                }
            }//end lock
            return allow;
        }//LockTasks

        public void UnlockTasks(string appServiceName)
        {
            lock (_lockedTasks)
            {
                if (_lockedTasks.ContainsKey(appServiceName))
                {
                    _lockedTasks.Remove(appServiceName);
                }
            }//end lock
        }//UnlockTasks

        private void SentItems_ItemAdd(object item)
        {
            if (item is MailItem)
            {
                try
                {
                    MailItemWrapper wrapper = new MailItemWrapper((MailItem)item);

                    if (wrapper.IsSolriVexItem && wrapper.PropertyExists("SolriVexAppServiceName"))
                    {
                        if (!wrapper.PropertyExists("SolriVexWebAddIn") || wrapper.LMWebAddIn.Length == 0)
                        {
                            ClientInstance client = GetClientInstance(wrapper);
                            client.AddInEntryPoint.Folder_ItemAdd(ref _sentMailFolder, ref item);
                        }
                    }
                }
                catch (SolriVexAddInException ex)
                {
                    _logger.Error(ex);
                    Common.Globals.ShowError(ex.Message);
                }//try catch
                catch (Exception ex)
                {
                    string msg = "Error occured while processing addition to sent items folder.";
                    _logger.Error(ex, msg);
                    Common.Globals.ShowError(msg + Environment.NewLine + ex.Message);
                }//try catch
            }//if ( item is MailItem )
        }//SentItems_ItemAdd()

        private void Application_ItemSend(object item, ref bool cancel)
        {
            try
            {
                if (item is MailItem)
                {
                    MailItemWrapper wrapper = new MailItemWrapper((MailItem)item);

                    //Checks if SolriVex Application Server is defined in any outgoing mail, e.g. from bring ups
                    //Sets SolriVex Application Server and other properties on that outgoing mail so that it can be synced to SolriVex Folio.
                    if (wrapper.IsSolriVexItem)
                    {
                        ClientInstance client;
                        //Get Application Server set in defined SolriVex Outlook Addin Email Properties SolriVexAppServiceName & SolriVexFileInd & SolriVexFileNo.
                        client = GetClientInstance(wrapper);

                        client.AddInEntryPoint.Application_ItemSend(ref item, ref cancel);

                    }
                    //If this is not internal outgoing mail, checks to see if it should be given user option to save emails to a SolriVex folio.
                    //This item is an outgoing mail, similar to a bring up and it is probably created by the user in Outlook.
                    //Also shows if outgoing email does not conatin an Application Server to save to.
                    else if (Settings.Default.OutboundMailSaveShowDialog)
                    {
                        MailSubjectReaderResult mailSubjectRead = MailSubjectReader.GetFileFromSubject((item as MailItem).Subject);

                        if (mailSubjectRead.FileType != FileInd.None ||
                            !Settings.Default.OutboundMailSaveCheckSubject)
                        {
                            DialogResult result = DialogResult.No;
                            string server = Settings.Default.DefaultServer;
                            FileInd fileType = mailSubjectRead.FileType;
                            int fileNo = mailSubjectRead.FileNo;
                            if (fileType == FileInd.None)
                            {
                                fileType = FileInd.Matter;
                            }
                            bool addBringUp;
                            using (SaveEmailFolioForm form = new SaveEmailFolioForm())
                            {
                                form.Server = server;
                                form.FileType = fileType;
                                form.FileNo = fileNo;
                                result = form.ShowDialog();
                                server = form.Server;
                                fileType = form.FileType;
                                fileNo = form.FileNo;
                                addBringUp = form.AddBringUp;
                            }

                            if (result == DialogResult.Cancel)
                            {
                                cancel = true;
                            }
                            else if (result == DialogResult.Yes)
                            {
                                wrapper.SetPropertyDefaults();
                                wrapper.AppServiceName = server;
                                wrapper.FileInd = FileIndHelper.FileIndToCharacter(fileType);
                                wrapper.FileNo = fileNo;
                                wrapper.FolioCreate = true;
                                wrapper.AddBringup = addBringUp;
                            }
                        }
                    }//if MS-Outlook item is IsSolriVexItem or user wants to show save to folio dialog
                }//if item type is MailItem
            }//try
            catch (Exception ex)
            {
                string msg = "Error occured while trying to send email.";
                _logger.Error(ex, msg);
                if (MessageBox.Show(msg + Environment.NewLine + ex.Message
                                        + Environment.NewLine + Environment.NewLine
                                        + "Do you want to send the the message anyway?"
                                    , "SolriVex - Outlook AddIn"
                                    , MessageBoxButtons.YesNo
                                    , MessageBoxIcon.Error) == DialogResult.Yes)
                {
                    try
                    {
                        MailItemWrapper wrapper
                            = new MailItemWrapper((MailItem)item);
                        wrapper.ClearProperties();
                    }
                    catch (Exception) { }
                }
                else
                {
                    cancel = true;
                }
            }//catch
        }//Application_ItemSend
#endregion Private Methods

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += ThisAddIn_Startup;
            this.Shutdown += ThisAddIn_Shutdown;
        }

        #endregion

        #region Wizard generated code

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<global::Microsoft.Office.Interop.Outlook.Application>
                                   (typeof(global::Microsoft.Office.Interop.Outlook.Application)
                                  , "Application");
            Globals.ThisAddIn = this;
            global::System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void InitializeDataBindings()
        {
            this.BeginInitialization();
            this.BindToData();
            this.EndInitialization();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeCachedData()
        {
            if ((this.DataHost == null))
            {
                return;
            }
            if (this.DataHost.IsCacheInitialized)
            {
                this.DataHost.FillCachedData(this);
            }
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeData()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void BindToData()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName)
        {
            this.DataHost.StartCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName)
        {
            this.DataHost.StopCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool IsCached(string MemberName)
        {
            return this.DataHost.IsCached(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
            this.BeginInit();
            this.CustomTaskPanes.BeginInit();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void EndInitialization()
        {
            this.CustomTaskPanes.EndInit();
            this.EndInit();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeControls()
        {
            this.CustomTaskPanes = Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool NeedsFill(string MemberName)
        {
            return this.DataHost.NeedsFill(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            ((System.IDisposable)(this.CustomTaskPanes)).Dispose();
            base.OnShutdown();
        }

        #endregion Wizard generated code
    }
}
