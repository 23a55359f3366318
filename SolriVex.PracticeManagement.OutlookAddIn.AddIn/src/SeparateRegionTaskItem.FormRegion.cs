/*
 * Hosts an Outlook form region for task items that links a task to a SolriVex server and edits the
 * SolriVex properties held on a TaskItemWrapper: associated file, workflow template, event and
 * task, owner, delegated user and estimated time. RefreshServerList and RefreshDisplay copy
 * wrapper state into the controls. While they run, the _updatingView counter stops the Validated
 * and SelectedIndexChanged handlers from writing those values back as if they were user edits.
 * Each field is checked against the client instance's AddInEntryPoint, and the result is kept in a
 * _valid* flag. Item_Write reads those flags to cancel a save. The nested factory creates the
 * region and decides whether it is shown through its FormRegionInitializing event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using NLog;

using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Classes;
using SolriVex.PracticeManagement.OutlookAddIn.Common;

using OfficeTools = Microsoft.Office.Tools.Outlook;
using System.Linq;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    [System.ComponentModel.ToolboxItem(false)]
    public partial class SeparateRegionTaskItem : Microsoft.Office.Tools.Outlook.FormRegionBase
    {
        /// <summary>
        /// Class-wide NLog logger; records the results of file lookups and of template, event and
        /// task validation at debug level.
        /// </summary>
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// A nesting counter rather than a flag: both refresh methods increment it on entry and
        /// decrement it on exit, so nested refreshes keep it above zero. Handlers copy control
        /// values into _taskItem only when it is zero.
        /// </summary>
        private int _updatingView = 0;
        /// <summary>
        /// Workflow template of the current file, filled through the ref argument of ValidateFile
        /// in UpdateFileDesc and set to "" for General. Event and task lookups and validations fall
        /// back to it when the override template box is empty.
        /// </summary>
        private String _fileWorkflowTemplate = "";
        /// <summary>
        /// Wrapper over the current task's SolriVex properties; nearly every handler dereferences
        /// it without a null check, so it must be assigned before control events can fire. Dispose
        /// disposes it.
        /// </summary>
        private TaskItemWrapper _taskItem = null;
        /// <summary>
        /// The Outlook task COM object; deleteButton_Click deletes the item through it and Dispose
        /// releases it with Marshal.ReleaseComObject.
        /// </summary>
        private Outlook.TaskItem _item = null;
        /// <summary>
        /// A further COM reference, released in Dispose after _item.
        /// </summary>
        private Object _obj = null;
        /// <summary>
        /// One-way switch set by Item_CustomAction; while true, RefreshServerList disables the
        /// server combo and both server buttons, so the association cannot change. Nothing here
        /// sets it back to false.
        /// </summary>
        private bool _serverAssociationLocked = false;

        /// <summary>
        /// Each of these seven flags starts false and is set by the handler that validates its
        /// field. Item_Write cancels the save unless all seven are true, so a save attempted before
        /// RefreshDisplay has validated the fields is blocked.
        /// </summary>
        private bool _validFile = false;
        private bool _validOverrideTemplate = false;
        private bool _validEvent = false;
        private bool _validTask = false;
        private bool _validOwner = false;
        private bool _validDelegatedUser = false;
        private bool _validEstimatedTime = false;

        /// <summary>
        /// Passes the Outlook region and Globals.Factory to the base class and builds the controls;
        /// loading task data happens later, through the refresh methods.
        /// </summary>
        public SeparateRegionTaskItem(Outlook.FormRegion formRegion)
            : base(Globals.Factory, formRegion)
        {
            this.InitializeComponent();
        }

        #region Component Designer generated code
        /// <summary>
        /// Owns the ToolTip and ErrorProvider created in InitializeComponent, so disposing it in
        /// Dispose releases them too.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox serverComboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnRefreshServerList;
        private System.Windows.Forms.Button btnServerAssociate;
        private System.Windows.Forms.GroupBox grpServer;
        private System.Windows.Forms.GroupBox grpAssociatedFile;
        private System.Windows.Forms.Button btnConnectFile;
        private System.Windows.Forms.GroupBox grpWorkflow;
        private System.Windows.Forms.Button btnActionWorkflow;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox grpMisc;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.GroupBox grpLastUpdated;
        private System.Windows.Forms.TextBox txtActDate;
        private System.Windows.Forms.TextBox txtActUser;
        private System.Windows.Forms.TextBox txtFileNo;
        private System.Windows.Forms.TextBox txtNextTask;
        private System.Windows.Forms.TextBox txtNextEvent;
        private System.Windows.Forms.TextBox txtOverrideTemplate;
        private System.Windows.Forms.TextBox txtEstimatedTime;
        private System.Windows.Forms.TextBox txtDelegatedUser;
        private System.Windows.Forms.TextBox txtOwner;
        private System.Windows.Forms.ToolTip toolTipController;
        private System.Windows.Forms.ComboBox cboFileInd;
        private System.Windows.Forms.Button btnFileLookup;
        private System.Windows.Forms.TextBox txtFileDescription;
        private System.Windows.Forms.TextBox txtNextTaskDescription;
        private System.Windows.Forms.TextBox txtNextEventDescription;
        private System.Windows.Forms.TextBox txtOverrideTemplateDescription;
        private System.Windows.Forms.Button btnNextTaskLookup;
        private System.Windows.Forms.Button btnNextEventLookup;
        private System.Windows.Forms.Button btnOverrideTemplateLookup;
        private System.Windows.Forms.TextBox txtDelegatedUserDescription;
        private System.Windows.Forms.TextBox txtOwnerDescription;
        private System.Windows.Forms.Button btnDelegatedUserLookup;
        private System.Windows.Forms.Button btnOwnerLookup;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.Button deleteButton;

        /// <summary>
        /// Designer layout. The override template, next event and next task boxes and their lookup
        /// buttons start disabled; cboFileInd_SelectedIndexChanged enables them for some file
        /// kinds. Text boxes commit through Validated, which fires when focus leaves a box, not on
        /// each keystroke.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.serverComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnRefreshServerList = new System.Windows.Forms.Button();
            this.btnServerAssociate = new System.Windows.Forms.Button();
            this.grpServer = new System.Windows.Forms.GroupBox();
            this.grpAssociatedFile = new System.Windows.Forms.GroupBox();
            this.btnFileLookup = new System.Windows.Forms.Button();
            this.txtFileDescription = new System.Windows.Forms.TextBox();
            this.cboFileInd = new System.Windows.Forms.ComboBox();
            this.txtFileNo = new System.Windows.Forms.TextBox();
            this.btnConnectFile = new System.Windows.Forms.Button();
            this.grpWorkflow = new System.Windows.Forms.GroupBox();
            this.txtNextTaskDescription = new System.Windows.Forms.TextBox();
            this.txtNextEventDescription = new System.Windows.Forms.TextBox();
            this.txtOverrideTemplateDescription = new System.Windows.Forms.TextBox();
            this.btnNextTaskLookup = new System.Windows.Forms.Button();
            this.btnNextEventLookup = new System.Windows.Forms.Button();
            this.btnOverrideTemplateLookup = new System.Windows.Forms.Button();
            this.txtNextTask = new System.Windows.Forms.TextBox();
            this.txtNextEvent = new System.Windows.Forms.TextBox();
            this.txtOverrideTemplate = new System.Windows.Forms.TextBox();
            this.btnActionWorkflow = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.grpMisc = new System.Windows.Forms.GroupBox();
            this.txtDelegatedUserDescription = new System.Windows.Forms.TextBox();
            this.txtOwnerDescription = new System.Windows.Forms.TextBox();
            this.btnDelegatedUserLookup = new System.Windows.Forms.Button();
            this.btnOwnerLookup = new System.Windows.Forms.Button();
            this.txtEstimatedTime = new System.Windows.Forms.TextBox();
            this.txtDelegatedUser = new System.Windows.Forms.TextBox();
            this.txtOwner = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.grpLastUpdated = new System.Windows.Forms.GroupBox();
            this.txtActDate = new System.Windows.Forms.TextBox();
            this.txtActUser = new System.Windows.Forms.TextBox();
            this.toolTipController = new System.Windows.Forms.ToolTip(this.components);
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.deleteButton = new System.Windows.Forms.Button();
            this.grpServer.SuspendLayout();
            this.grpAssociatedFile.SuspendLayout();
            this.grpWorkflow.SuspendLayout();
            this.grpMisc.SuspendLayout();
            this.grpLastUpdated.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // serverComboBox
            // 
            this.serverComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.serverComboBox.FormattingEnabled = true;
            this.serverComboBox.Location = new System.Drawing.Point(91, 23);
            this.serverComboBox.Name = "serverComboBox";
            this.serverComboBox.Size = new System.Drawing.Size(301, 21);
            this.serverComboBox.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(69, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Server Name";
            // 
            // btnRefreshServerList
            // 
            this.btnRefreshServerList.Location = new System.Drawing.Point(91, 50);
            this.btnRefreshServerList.Name = "btnRefreshServerList";
            this.btnRefreshServerList.Size = new System.Drawing.Size(107, 23);
            this.btnRefreshServerList.TabIndex = 2;
            this.btnRefreshServerList.Text = "Refresh List";
            this.btnRefreshServerList.UseVisualStyleBackColor = true;
            this.btnRefreshServerList.Click += new System.EventHandler(this.btnRefreshServerList_Click);
            // 
            // btnServerAssociate
            // 
            this.btnServerAssociate.Location = new System.Drawing.Point(204, 50);
            this.btnServerAssociate.Name = "btnServerAssociate";
            this.btnServerAssociate.Size = new System.Drawing.Size(107, 23);
            this.btnServerAssociate.TabIndex = 3;
            this.btnServerAssociate.Text = "Associate Item";
            this.btnServerAssociate.UseVisualStyleBackColor = true;
            this.btnServerAssociate.Click += new System.EventHandler(this.btnServerAssociate_Click);
            // 
            // grpServer
            // 
            this.grpServer.Controls.Add(this.label1);
            this.grpServer.Controls.Add(this.btnServerAssociate);
            this.grpServer.Controls.Add(this.serverComboBox);
            this.grpServer.Controls.Add(this.btnRefreshServerList);
            this.grpServer.Location = new System.Drawing.Point(3, 3);
            this.grpServer.Name = "grpServer";
            this.grpServer.Size = new System.Drawing.Size(417, 83);
            this.grpServer.TabIndex = 0;
            this.grpServer.TabStop = false;
            this.grpServer.Text = "Server";
            // 
            // grpAssociatedFile
            // 
            this.grpAssociatedFile.Controls.Add(this.btnFileLookup);
            this.grpAssociatedFile.Controls.Add(this.txtFileDescription);
            this.grpAssociatedFile.Controls.Add(this.cboFileInd);
            this.grpAssociatedFile.Controls.Add(this.txtFileNo);
            this.grpAssociatedFile.Controls.Add(this.btnConnectFile);
            this.grpAssociatedFile.Location = new System.Drawing.Point(3, 92);
            this.grpAssociatedFile.Name = "grpAssociatedFile";
            this.grpAssociatedFile.Size = new System.Drawing.Size(417, 74);
            this.grpAssociatedFile.TabIndex = 1;
            this.grpAssociatedFile.TabStop = false;
            this.grpAssociatedFile.Text = "Associated File";
            // 
            // btnFileLookup
            // 
            this.btnFileLookup.Location = new System.Drawing.Point(193, 16);
            this.btnFileLookup.Name = "btnFileLookup";
            this.btnFileLookup.Size = new System.Drawing.Size(32, 23);
            this.btnFileLookup.TabIndex = 2;
            this.btnFileLookup.Text = "...";
            this.btnFileLookup.UseVisualStyleBackColor = true;
            this.btnFileLookup.Click += new System.EventHandler(this.btnFileLookup_Click);
            // 
            // txtFileDescription
            // 
            this.txtFileDescription.Location = new System.Drawing.Point(37, 45);
            this.txtFileDescription.Name = "txtFileDescription";
            this.txtFileDescription.ReadOnly = true;
            this.txtFileDescription.Size = new System.Drawing.Size(355, 20);
            this.txtFileDescription.TabIndex = 4;
            this.txtFileDescription.TabStop = false;
            // 
            // cboFileInd
            // 
            this.cboFileInd.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFileInd.FormattingEnabled = true;
            this.cboFileInd.Location = new System.Drawing.Point(15, 18);
            this.cboFileInd.Name = "cboFileInd";
            this.cboFileInd.Size = new System.Drawing.Size(81, 21);
            this.cboFileInd.TabIndex = 0;
            this.cboFileInd.SelectedIndexChanged += new System.EventHandler(this.cboFileInd_SelectedIndexChanged);
            // 
            // txtFileNo
            // 
            this.txtFileNo.Location = new System.Drawing.Point(102, 18);
            this.txtFileNo.Name = "txtFileNo";
            this.txtFileNo.Size = new System.Drawing.Size(85, 20);
            this.txtFileNo.TabIndex = 1;
            this.txtFileNo.Validated += new System.EventHandler(this.txtFileNo_Validated);
            // 
            // btnConnectFile
            // 
            this.btnConnectFile.Location = new System.Drawing.Point(285, 15);
            this.btnConnectFile.Name = "btnConnectFile";
            this.btnConnectFile.Size = new System.Drawing.Size(107, 23);
            this.btnConnectFile.TabIndex = 3;
            this.btnConnectFile.Text = "Connect to File";
            this.btnConnectFile.UseVisualStyleBackColor = true;
            this.btnConnectFile.Click += new System.EventHandler(this.btnConnectFile_Click);
            // 
            // grpWorkflow
            // 
            this.grpWorkflow.Controls.Add(this.txtNextTaskDescription);
            this.grpWorkflow.Controls.Add(this.txtNextEventDescription);
            this.grpWorkflow.Controls.Add(this.txtOverrideTemplateDescription);
            this.grpWorkflow.Controls.Add(this.btnNextTaskLookup);
            this.grpWorkflow.Controls.Add(this.btnNextEventLookup);
            this.grpWorkflow.Controls.Add(this.btnOverrideTemplateLookup);
            this.grpWorkflow.Controls.Add(this.txtNextTask);
            this.grpWorkflow.Controls.Add(this.txtNextEvent);
            this.grpWorkflow.Controls.Add(this.txtOverrideTemplate);
            this.grpWorkflow.Controls.Add(this.btnActionWorkflow);
            this.grpWorkflow.Controls.Add(this.label5);
            this.grpWorkflow.Controls.Add(this.label4);
            this.grpWorkflow.Controls.Add(this.label3);
            this.grpWorkflow.Location = new System.Drawing.Point(3, 172);
            this.grpWorkflow.Name = "grpWorkflow";
            this.grpWorkflow.Size = new System.Drawing.Size(417, 126);
            this.grpWorkflow.TabIndex = 2;
            this.grpWorkflow.TabStop = false;
            this.grpWorkflow.Text = "Workflow";
            // 
            // txtNextTaskDescription
            // 
            this.txtNextTaskDescription.Location = new System.Drawing.Point(231, 71);
            this.txtNextTaskDescription.Name = "txtNextTaskDescription";
            this.txtNextTaskDescription.ReadOnly = true;
            this.txtNextTaskDescription.Size = new System.Drawing.Size(161, 20);
            this.txtNextTaskDescription.TabIndex = 11;
            this.txtNextTaskDescription.TabStop = false;
            // 
            // txtNextEventDescription
            // 
            this.txtNextEventDescription.Location = new System.Drawing.Point(231, 45);
            this.txtNextEventDescription.Name = "txtNextEventDescription";
            this.txtNextEventDescription.ReadOnly = true;
            this.txtNextEventDescription.Size = new System.Drawing.Size(161, 20);
            this.txtNextEventDescription.TabIndex = 7;
            this.txtNextEventDescription.TabStop = false;
            // 
            // txtOverrideTemplateDescription
            // 
            this.txtOverrideTemplateDescription.Location = new System.Drawing.Point(231, 19);
            this.txtOverrideTemplateDescription.Name = "txtOverrideTemplateDescription";
            this.txtOverrideTemplateDescription.ReadOnly = true;
            this.txtOverrideTemplateDescription.Size = new System.Drawing.Size(161, 20);
            this.txtOverrideTemplateDescription.TabIndex = 3;
            this.txtOverrideTemplateDescription.TabStop = false;
            // 
            // btnNextTaskLookup
            // 
            this.btnNextTaskLookup.Enabled = false;
            this.btnNextTaskLookup.Location = new System.Drawing.Point(193, 69);
            this.btnNextTaskLookup.Name = "btnNextTaskLookup";
            this.btnNextTaskLookup.Size = new System.Drawing.Size(32, 23);
            this.btnNextTaskLookup.TabIndex = 10;
            this.btnNextTaskLookup.Text = "...";
            this.btnNextTaskLookup.UseVisualStyleBackColor = true;
            this.btnNextTaskLookup.Click += new System.EventHandler(this.btnNextTaskLookup_Click);
            // 
            // btnNextEventLookup
            // 
            this.btnNextEventLookup.Enabled = false;
            this.btnNextEventLookup.Location = new System.Drawing.Point(193, 43);
            this.btnNextEventLookup.Name = "btnNextEventLookup";
            this.btnNextEventLookup.Size = new System.Drawing.Size(32, 23);
            this.btnNextEventLookup.TabIndex = 6;
            this.btnNextEventLookup.Text = "...";
            this.btnNextEventLookup.UseVisualStyleBackColor = true;
            this.btnNextEventLookup.Click += new System.EventHandler(this.btnNextEventLookup_Click);
            // 
            // btnOverrideTemplateLookup
            // 
            this.btnOverrideTemplateLookup.Enabled = false;
            this.btnOverrideTemplateLookup.Location = new System.Drawing.Point(193, 17);
            this.btnOverrideTemplateLookup.Name = "btnOverrideTemplateLookup";
            this.btnOverrideTemplateLookup.Size = new System.Drawing.Size(32, 23);
            this.btnOverrideTemplateLookup.TabIndex = 2;
            this.btnOverrideTemplateLookup.Text = "...";
            this.btnOverrideTemplateLookup.UseVisualStyleBackColor = true;
            this.btnOverrideTemplateLookup.Click += new System.EventHandler(this.btnOverrideTemplateLookup_Click);
            // 
            // txtNextTask
            // 
            this.txtNextTask.Enabled = false;
            this.txtNextTask.Location = new System.Drawing.Point(112, 71);
            this.txtNextTask.Name = "txtNextTask";
            this.txtNextTask.Size = new System.Drawing.Size(75, 20);
            this.txtNextTask.TabIndex = 9;
            this.txtNextTask.Validated += new System.EventHandler(this.txtNextTask_Validated);
            // 
            // txtNextEvent
            // 
            this.txtNextEvent.Enabled = false;
            this.txtNextEvent.Location = new System.Drawing.Point(112, 45);
            this.txtNextEvent.Name = "txtNextEvent";
            this.txtNextEvent.Size = new System.Drawing.Size(75, 20);
            this.txtNextEvent.TabIndex = 5;
            this.txtNextEvent.Validated += new System.EventHandler(this.txtNextEvent_Validated);
            // 
            // txtOverrideTemplate
            // 
            this.txtOverrideTemplate.Enabled = false;
            this.txtOverrideTemplate.Location = new System.Drawing.Point(112, 19);
            this.txtOverrideTemplate.Name = "txtOverrideTemplate";
            this.txtOverrideTemplate.Size = new System.Drawing.Size(75, 20);
            this.txtOverrideTemplate.TabIndex = 1;
            this.txtOverrideTemplate.Validated += new System.EventHandler(this.txtOverrideTemplate_Validated);
            // 
            // btnActionWorkflow
            // 
            this.btnActionWorkflow.Location = new System.Drawing.Point(155, 97);
            this.btnActionWorkflow.Name = "btnActionWorkflow";
            this.btnActionWorkflow.Size = new System.Drawing.Size(107, 23);
            this.btnActionWorkflow.TabIndex = 12;
            this.btnActionWorkflow.Text = "Action";
            this.btnActionWorkflow.UseVisualStyleBackColor = true;
            this.btnActionWorkflow.Click += new System.EventHandler(this.btnActionWorkflow_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(50, 74);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(56, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "Next Task";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(46, 48);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(60, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "Next Event";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 22);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(94, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Override Template";
            // 
            // grpMisc
            // 
            this.grpMisc.Controls.Add(this.txtDelegatedUserDescription);
            this.grpMisc.Controls.Add(this.txtOwnerDescription);
            this.grpMisc.Controls.Add(this.btnDelegatedUserLookup);
            this.grpMisc.Controls.Add(this.btnOwnerLookup);
            this.grpMisc.Controls.Add(this.txtEstimatedTime);
            this.grpMisc.Controls.Add(this.txtDelegatedUser);
            this.grpMisc.Controls.Add(this.txtOwner);
            this.grpMisc.Controls.Add(this.label8);
            this.grpMisc.Controls.Add(this.label7);
            this.grpMisc.Controls.Add(this.label6);
            this.grpMisc.Location = new System.Drawing.Point(3, 304);
            this.grpMisc.Name = "grpMisc";
            this.grpMisc.Size = new System.Drawing.Size(417, 101);
            this.grpMisc.TabIndex = 3;
            this.grpMisc.TabStop = false;
            // 
            // txtDelegatedUserDescription
            // 
            this.txtDelegatedUserDescription.Location = new System.Drawing.Point(231, 45);
            this.txtDelegatedUserDescription.Name = "txtDelegatedUserDescription";
            this.txtDelegatedUserDescription.ReadOnly = true;
            this.txtDelegatedUserDescription.Size = new System.Drawing.Size(161, 20);
            this.txtDelegatedUserDescription.TabIndex = 7;
            this.txtDelegatedUserDescription.TabStop = false;
            // 
            // txtOwnerDescription
            // 
            this.txtOwnerDescription.Location = new System.Drawing.Point(231, 19);
            this.txtOwnerDescription.Name = "txtOwnerDescription";
            this.txtOwnerDescription.ReadOnly = true;
            this.txtOwnerDescription.Size = new System.Drawing.Size(161, 20);
            this.txtOwnerDescription.TabIndex = 3;
            this.txtOwnerDescription.TabStop = false;
            // 
            // btnDelegatedUserLookup
            // 
            this.btnDelegatedUserLookup.Location = new System.Drawing.Point(193, 43);
            this.btnDelegatedUserLookup.Name = "btnDelegatedUserLookup";
            this.btnDelegatedUserLookup.Size = new System.Drawing.Size(32, 23);
            this.btnDelegatedUserLookup.TabIndex = 6;
            this.btnDelegatedUserLookup.Text = "...";
            this.btnDelegatedUserLookup.UseVisualStyleBackColor = true;
            this.btnDelegatedUserLookup.Click += new System.EventHandler(this.btnDelegatedUserLookup_Click);
            // 
            // btnOwnerLookup
            // 
            this.btnOwnerLookup.Location = new System.Drawing.Point(193, 17);
            this.btnOwnerLookup.Name = "btnOwnerLookup";
            this.btnOwnerLookup.Size = new System.Drawing.Size(32, 23);
            this.btnOwnerLookup.TabIndex = 2;
            this.btnOwnerLookup.Text = "...";
            this.btnOwnerLookup.UseVisualStyleBackColor = true;
            this.btnOwnerLookup.Click += new System.EventHandler(this.btnOwnerLookup_Click);
            // 
            // txtEstimatedTime
            // 
            this.txtEstimatedTime.Location = new System.Drawing.Point(112, 71);
            this.txtEstimatedTime.Name = "txtEstimatedTime";
            this.txtEstimatedTime.Size = new System.Drawing.Size(75, 20);
            this.txtEstimatedTime.TabIndex = 9;
            this.txtEstimatedTime.Validated += new System.EventHandler(this.txtEstimatedTime_Validated);
            // 
            // txtDelegatedUser
            // 
            this.txtDelegatedUser.Location = new System.Drawing.Point(112, 45);
            this.txtDelegatedUser.Name = "txtDelegatedUser";
            this.txtDelegatedUser.Size = new System.Drawing.Size(75, 20);
            this.txtDelegatedUser.TabIndex = 5;
            this.txtDelegatedUser.Validated += new System.EventHandler(this.txtDelegatedUser_Validated);
            // 
            // txtOwner
            // 
            this.txtOwner.Location = new System.Drawing.Point(112, 19);
            this.txtOwner.Name = "txtOwner";
            this.txtOwner.Size = new System.Drawing.Size(75, 20);
            this.txtOwner.TabIndex = 1;
            this.txtOwner.Validated += new System.EventHandler(this.txtOwner_Validated);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(27, 74);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(79, 13);
            this.label8.TabIndex = 8;
            this.label8.Text = "Estimated Time";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(25, 48);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(81, 13);
            this.label7.TabIndex = 4;
            this.label7.Text = "Delegated User";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(68, 22);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(38, 13);
            this.label6.TabIndex = 0;
            this.label6.Text = "Owner";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(265, 25);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(19, 13);
            this.label10.TabIndex = 1;
            this.label10.Text = "By";
            // 
            // grpLastUpdated
            // 
            this.grpLastUpdated.Controls.Add(this.txtActDate);
            this.grpLastUpdated.Controls.Add(this.txtActUser);
            this.grpLastUpdated.Controls.Add(this.label10);
            this.grpLastUpdated.Location = new System.Drawing.Point(3, 411);
            this.grpLastUpdated.Name = "grpLastUpdated";
            this.grpLastUpdated.Size = new System.Drawing.Size(417, 56);
            this.grpLastUpdated.TabIndex = 4;
            this.grpLastUpdated.TabStop = false;
            this.grpLastUpdated.Text = "Last Updated";
            // 
            // txtActDate
            // 
            this.txtActDate.Location = new System.Drawing.Point(82, 22);
            this.txtActDate.Name = "txtActDate";
            this.txtActDate.ReadOnly = true;
            this.txtActDate.Size = new System.Drawing.Size(177, 20);
            this.txtActDate.TabIndex = 0;
            // 
            // txtActUser
            // 
            this.txtActUser.Location = new System.Drawing.Point(290, 22);
            this.txtActUser.Name = "txtActUser";
            this.txtActUser.ReadOnly = true;
            this.txtActUser.Size = new System.Drawing.Size(86, 20);
            this.txtActUser.TabIndex = 2;
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // deleteButton
            // 
            this.deleteButton.Location = new System.Drawing.Point(426, 24);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(107, 23);
            this.deleteButton.TabIndex = 5;
            this.deleteButton.Text = "Delete Bring-Up";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // SeparateRegionTaskItem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.deleteButton);
            this.Controls.Add(this.grpLastUpdated);
            this.Controls.Add(this.grpMisc);
            this.Controls.Add(this.grpWorkflow);
            this.Controls.Add(this.grpAssociatedFile);
            this.Controls.Add(this.grpServer);
            this.Name = "SeparateRegionTaskItem";
            this.Size = new System.Drawing.Size(543, 477);
            this.FormRegionClosed += new System.EventHandler(this.SeparateRegionTaskItem_FormRegionClosed);
            this.FormRegionShowing += new System.EventHandler(this.SeparateRegionTaskItem_FormRegionShowing);
            this.grpServer.ResumeLayout(false);
            this.grpServer.PerformLayout();
            this.grpAssociatedFile.ResumeLayout(false);
            this.grpAssociatedFile.PerformLayout();
            this.grpWorkflow.ResumeLayout(false);
            this.grpWorkflow.PerformLayout();
            this.grpMisc.ResumeLayout(false);
            this.grpMisc.PerformLayout();
            this.grpLastUpdated.ResumeLayout(false);
            this.grpLastUpdated.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
        }

        [OfficeTools.FormRegionMessageClassAttribute(OfficeTools.FormRegionMessageClassAttribute.Task)]
        [OfficeTools.FormRegionName("OutlookAddIn.AddIn.SeparateRegionTaskItem")]
        public partial class SeparateRegionTaskItemFactory
        {
            // Occurs before the form region is initialized.
            // To prevent the form region from appearing, set e.Cancel to true.
            // Use e.OutlookItem to get a reference to the current Outlook item.
            private void SeparateRegionTaskItemFactory_FormRegionInitializing(object sender, OfficeTools.FormRegionInitializingEventArgs e)
            {
            }
        }

        #region Form Region Factory

        [System.Diagnostics.DebuggerNonUserCode()]
        public partial class SeparateRegionTaskItemFactory : Microsoft.Office.Tools.Outlook.IFormRegionFactory
        {
            /// <summary>
            /// Raised by IsDisplayedForItem; a handler that sets e.Cancel hides the region for that
            /// item.
            /// </summary>
            public event Microsoft.Office.Tools.Outlook.FormRegionInitializingEventHandler FormRegionInitializing;

            /// <summary>
            /// Built once in the constructor and returned unchanged by Manifest.
            /// </summary>
            private Microsoft.Office.Tools.Outlook.FormRegionManifest _Manifest;

            /// <summary>
            /// Creates the manifest, lets InitializeManifest set its name, icon and reading-pane
            /// option, then subscribes the designer handler. The event therefore has at least one
            /// subscriber, and IsDisplayedForItem takes the branch that raises it.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode()]
            public SeparateRegionTaskItemFactory()
            {
                this._Manifest = Globals.Factory.CreateFormRegionManifest();
                SeparateRegionTaskItem.InitializeManifest(this._Manifest, Globals.Factory);
                this.FormRegionInitializing += new Microsoft.Office.Tools.Outlook.FormRegionInitializingEventHandler(this.SeparateRegionTaskItemFactory_FormRegionInitializing);
            }

            /// <summary>
            /// The manifest built in the constructor; Outlook reads the region's name and icon from
            /// it.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode()]
            public Microsoft.Office.Tools.Outlook.FormRegionManifest Manifest
            {
                get
                {
                    return this._Manifest;
                }
            }

            /// <summary>
            /// Builds a new region control for each Outlook form region instance and gives it a
            /// back-reference to this factory.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode()]
            Microsoft.Office.Tools.Outlook.IFormRegion Microsoft.Office.Tools.Outlook.IFormRegionFactory.CreateFormRegion(Outlook.FormRegion formRegion)
            {
                SeparateRegionTaskItem form = new SeparateRegionTaskItem(formRegion);
                form.Factory = this;
                return form;
            }

            /// <summary>
            /// This factory supplies no form region storage; a call throws NotSupportedException.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode()]
            byte[] Microsoft.Office.Tools.Outlook.IFormRegionFactory.GetFormRegionStorage(object outlookItem, Outlook.OlFormRegionMode formRegionMode, Outlook.OlFormRegionSize formRegionSize)
            {
                throw new System.NotSupportedException();
            }

            /// <summary>
            /// Builds cancel arguments with Cancel starting false and raises
            /// FormRegionInitializing. Returning !Cancel means the region appears unless a handler
            /// vetoes it; with no subscribers it is shown.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode()]
            bool Microsoft.Office.Tools.Outlook.IFormRegionFactory.IsDisplayedForItem(object outlookItem, Outlook.OlFormRegionMode formRegionMode, Outlook.OlFormRegionSize formRegionSize)
            {
                if (this.FormRegionInitializing != null)
                {
                    Microsoft.Office.Tools.Outlook.FormRegionInitializingEventArgs cancelArgs = Globals.Factory.CreateFormRegionInitializingEventArgs(outlookItem, formRegionMode, formRegionSize, false);
                    this.FormRegionInitializing(this, cancelArgs);
                    return !cancelArgs.Cancel;
                }
                else
                {
                    return true;
                }
            }

            /// <summary>
            /// Declares the region as a Windows Forms control, the type this class derives from.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode()]
            Microsoft.Office.Tools.Outlook.FormRegionKindConstants Microsoft.Office.Tools.Outlook.IFormRegionFactory.Kind
            {
                get
                {
                    return Microsoft.Office.Tools.Outlook.FormRegionKindConstants.WindowsForms;
                }
            }
        }

        #endregion

        /// <summary>
        /// Sets the region's display name, its page icon from the project resources, and keeps it
        /// out of the reading pane.
        /// </summary>
        private static void InitializeManifest(Microsoft.Office.Tools.Outlook.FormRegionManifest manifest, Microsoft.Office.Tools.Outlook.Factory factory)
        {
            manifest.FormRegionName = "SolriVex";
			manifest.Icons.Page = global::SolriVex.PracticeManagement.OutlookAddIn.AddIn.Properties.Resources.SolriVex;
            manifest.ShowReadingPane = false;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // On disposing, releases the designer components and the wrapper, then releases and
            // nulls both COM references so a repeated call skips them. Any exception, including
            // one from base.Dispose, is shown instead of rethrown. The finally block forces a
            // collection and waits for finalizers so COM wrappers that are no longer reachable are
            // finalized now.
            try
            {
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }

                    if (_taskItem != null)
                    {
                        _taskItem.Dispose();
                        _taskItem = null;
                    }

                    if (_item != null)
                    {
                        Marshal.ReleaseComObject(_item);
                        _item = null;
                    }

                    if (_obj != null)
                    {
                        Marshal.ReleaseComObject(_obj);
                        _obj = null;
                    }
                }

                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
            finally
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        private void SeparateRegionTaskItem_FormRegionClosed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Its signature has the shape of an Outlook item Write handler: setting cancel to true
        /// stops the save. If the wrapper's ActDateSynchronise equals the task's
        /// LastModificationTime, the write is handled as a synchronisation: the lists and display
        /// are refreshed and validation is skipped. Otherwise every false _valid* flag puts an
        /// error icon on its control. Any failure switches the inspector to this page and cancels
        /// the save, and so does an exception.
        /// </summary>
        private void Item_Write(ref bool cancel)
        {
            bool validateResult = true;
            if (_taskItem.ActDateSynchronise == _taskItem.OutlookTaskItem.LastModificationTime)
            {
                RefreshServerList();
                RefreshDisplay();
                return;
            }

            try
            {
                // Clearing first removes error icons from an earlier attempt for fields that have
                // since become valid.
                this.errorProvider1.Clear();

                if (!_validFile)
                {
                    validateResult = false;
                    // The file error is anchored to the lookup button, because the file number box
                    // sits beside it.
                    this.errorProvider1.SetError(this.btnFileLookup, "Invalid File");
                }
                if (!_validOverrideTemplate)
                {
                    validateResult = false;
                    this.errorProvider1.SetError(this.txtOverrideTemplateDescription, "Invalid Template");
                }
                if (!_validEvent)
                {
                    validateResult = false;
                    this.errorProvider1.SetError(this.txtNextEventDescription, "Invalid Event");
                }
                if (!_validTask)
                {
                    validateResult = false;
                    this.errorProvider1.SetError(this.txtNextTaskDescription, "Invalid Task");
                }
                if (!_validOwner)
                {
                    validateResult = false;
                    this.errorProvider1.SetError(this.txtOwnerDescription, "Invalid Resource");
                }
                if (!_validDelegatedUser)
                {
                    validateResult = false;
                    this.errorProvider1.SetError(this.txtDelegatedUserDescription, "Invalid Resource");
                }
                if (!_validEstimatedTime)
                {
                    validateResult = false;
                    this.errorProvider1.SetError(this.txtEstimatedTime, "Estimated time must be whole number");
                }

                // Example: an estimated time of "2.5" fails TryParse, so _validEstimatedTime is
                // false, txtEstimatedTime gets its icon, the page is brought forward and the save
                // is cancelled.
                if (!validateResult)
                {
                    // This page name is the same string given in the factory's FormRegionName
                    // attribute.
                    this.OutlookFormRegion.Inspector.SetCurrentFormPage("OutlookAddIn.AddIn.SeparateRegionTaskItem");
                    cancel = true;
                }
            }
            catch (Exception ex)
            {
                cancel = true;
                Common.Globals.ShowError(ex);
            }
        }

        /// <summary>
        /// Has the shape of an Outlook CustomAction handler. For the SavedToSolriVex action it
        /// locks the server association if the wrapper now reports a SolriVex item, then rebuilds
        /// the server list and the display. Exceptions are shown, and cancel is left untouched.
        /// </summary>
        private void Item_CustomAction(object action, object response, ref bool cancel)
        {
            try
            {
                // Only the custom action named "SavedToSolriVex" is handled; all other actions
                // pass through unchanged.
                if (!(action is Outlook.Action))
                    return;

                if (((Outlook.Action)action).Name.ToString() != "SavedToSolriVex")
                    return;

                // The lock only ever moves from false to true; RefreshServerList then disables the
                // server controls.
                if (_taskItem.IsSolriVexItem)
                    _serverAssociationLocked = true;
                RefreshServerList();
                RefreshDisplay();
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }

        }

        public void UpdateCustomPropertiesDisplay()
        {
            Common.Globals.ShowInfo("Want to update form region");
        }

        #endregion

        /// <summary>
        /// Looks up the client instance for the server name stored on the wrapper. Every lookup and
        /// validation call goes through it, so each needs AppServiceName to name a known server. A
        /// null result makes the caller's dereference throw, and the caller's catch block shows the
        /// error.
        /// </summary>
        private ClientInstance GetClientInstance()
        {
            return Globals.ThisAddIn.GetClientInstance(_taskItem.AppServiceName);
        }

        /// <summary>
        /// Maps between the one-letter file kind stored on the task and the combo text. The setter
        /// sends any unknown code, including "N", to "General". The getter returns "N" for
        /// "General", empty text or any unmatched text. Example: "X" becomes "General" and reads
        /// back as "N". Setting Text on this drop-down-list combo selects the matching item, which
        /// can raise SelectedIndexChanged.
        /// </summary>
        private string FileInd
        {
            set
            {
                switch (value)
                {
                    case "M":
                        this.cboFileInd.Text = "Matter";
                        break;
                    case "D":
                        this.cboFileInd.Text = "Deeds";
                        break;
                    case "C":
                        this.cboFileInd.Text = "Entity";
                        break;
                    case "P":
                        this.cboFileInd.Text = "Employee";
                        break;
                    case "F":
                        this.cboFileInd.Text = "Folio";
                        break;
                    case "R":
                        this.cboFileInd.Text = "Request";
                        break;
                    case "S":
                        this.cboFileInd.Text = "Subject File";
                        break;
                    case "Q":
                        this.cboFileInd.Text = "New Client";
                        break;
                    default:
                        this.cboFileInd.Text = "General";
                        break;
                }
            }
            get
            {
                // The getter reads the combo's displayed text, so it depends on the item labels
                // staying exactly as listed in RefreshDisplay.
                switch (this.cboFileInd.Text)
                {
                    case "Matter":
                        return "M";
                    case "Deeds":
                        return "D";
                    case "Entity":
                        return "C";
                    case "Employee":
                        return "P";
                    case "Folio":
                        return "F";
                    case "Request":
                        return "R";
                    case "Subject File":
                        return "S";
                    case "New Client":
                        return "Q";
                    default:
                        return "N";
                }
            }
        }

        /// <summary>
        /// Rebuilds the server combo from the remoting configuration, marks and selects the server
        /// the task is linked to, and sets the tooltip. If no linked server is found it pre-selects
        /// a default entry, then enables or disables the server controls according to the lock. The
        /// counter is decremented after a catch that swallows every exception, so a failure to load
        /// the configuration still restores it.
        /// </summary>
        private void RefreshServerList()
        {
            _updatingView++;

            try
            {
                RemotingEntryConfig config = new RemotingEntryConfigManager().GetConfig();

                this.serverComboBox.Items.Clear();
                // Index 0 is a blank entry: choosing it and pressing Associate Item detaches the
                // task through ClearProperties.
                this.serverComboBox.Items.Add("");

                bool foundLMName = false;                    

                foreach (RemotingEntryConfig.RemotingEntryConfigDataTableRow row in config.RemotingEntryConfigDataTable)
                {
                    string displayName = row.AppServiceCommonName;

                    // Example: with AppServiceName "Alpha", the config row "Alpha" is listed as "*
                    // Alpha" and selected, and the tooltip names it.
                    if (_taskItem.IsSolriVexItem && _taskItem.AppServiceName == row.AppServiceCommonName)
                    {
                        displayName = "* " + displayName;
                        this.toolTipController.SetToolTip(serverComboBox, "This task is currently associated with: " + row.AppServiceCommonName);
                        foundLMName = true;
                    }

                    int index = this.serverComboBox.Items.Add(displayName);

                    if (_taskItem.IsSolriVexItem && _taskItem.AppServiceName == row.AppServiceCommonName)
                        this.serverComboBox.SelectedIndex = index;
                }

                if (!foundLMName)
                {
                    this.toolTipController.SetToolTip(serverComboBox, "This task is not currently associated with any SolriVex server.");
                    // Items.Clear leaves no selection, so this is null unless the loop selected a
                    // row. The default applies only when the task was not matched and nothing is
                    // selected.
                    if (this.serverComboBox.SelectedItem == null || this.serverComboBox.SelectedItem.ToString().Length == 0)
                    {
                        // Items.Contains compares with Equals, and string equality is by value, so
                        // any entry with this exact text matches.
                        if (this.serverComboBox.Items.Contains("PracticeManagement Production"))
                            this.serverComboBox.SelectedItem = "PracticeManagement Production";
                    }
                }

                if (_serverAssociationLocked)
                {
                    this.serverComboBox.Enabled = false;
                    this.btnRefreshServerList.Enabled = false;
                    this.btnServerAssociate.Enabled = false;
                }
                else
                {
                    this.serverComboBox.Enabled = true;
                    this.btnRefreshServerList.Enabled = true;
                    this.btnServerAssociate.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }

            _updatingView--;
        }

        /// <summary>
        /// Runs only for SolriVex items. It refills the file-kind combo, copies every wrapper value
        /// into the controls, then reruns UpdateFileDesc and each Validated handler with null
        /// arguments to recompute descriptions and _valid* flags. Because the counter is above
        /// zero, those handlers do not write back. An error hides the editing groups and the delete
        /// button; a non-SolriVex item hides them too.
        /// </summary>
        private void RefreshDisplay()
        {
            bool showIt = false;

            try
            {
                if (_taskItem != null && _taskItem.IsSolriVexItem)
                {
                    _updatingView++;
                    showIt = true;

                    try
                    {
                        // The item list depends on a licence check for "RF": only when it passes
                        // is "Request" offered.
                        this.cboFileInd.Items.Clear();
                        if (GetClientInstance().AddInEntryPoint.IsLicensed("RF"))
                        {
                            this.cboFileInd.Items.AddRange(
                                new Object[] {
                                    "General", 
                                    "Matter", 
                                    "Deeds", 
                                    "Entity", 
                                    "Employee", 
                                    "Folio", 
                                    "Request", 
                                    "Subject File", 
                                    "New Client"
                                });
                        }
                        else
                        {
                            
                            this.cboFileInd.Items.AddRange(
                                new Object[] {
                                    "General", 
                                    "Matter", 
                                    "Deeds", 
                                    "Entity", 
                                    "Employee", 
                                    "Folio", 
                                    "Subject File", 
                                    "New Client"
                                });
                        }

                        // The combo is set before the text boxes. Its SelectedIndexChanged enables
                        // or blanks the workflow boxes, and only after that are the stored file
                        // number and workflow codes assigned. For a kind without workflow, the
                        // handler has already cleared those codes on the wrapper, so the lines
                        // below assign the blanked values.
                        this.FileInd = _taskItem.FileInd;
                        this.txtFileNo.Text = _taskItem.FileNo;
                        this.txtOverrideTemplate.Text = _taskItem.OverrideTemplate;
                        this.txtNextEvent.Text = _taskItem.NextEvent;
                        this.txtNextTask.Text = _taskItem.NextTask;
                        this.txtOwner.Text = _taskItem.Owner;
                        this.txtDelegatedUser.Text = _taskItem.DelegatedUser;
                        // ToString on the number and the date uses the current culture's
                        // formatting.
                        this.txtEstimatedTime.Text = _taskItem.EstimatedTime.ToString();
                        this.txtActDate.Text = _taskItem.ActDate.ToString();
                        this.txtActUser.Text = _taskItem.ActUser;

                        // UpdateFileDesc runs first because it fills _fileWorkflowTemplate, which
                        // the event and task validations use when no override template is set.
                        UpdateFileDesc();
                        txtOverrideTemplate_Validated(null, null);
                        txtNextEvent_Validated(null, null);
                        txtNextTask_Validated(null, null);
                        txtOwner_Validated(null, null);
                        txtDelegatedUser_Validated(null, null);
                        txtEstimatedTime_Validated(null, null);
                    }
                    catch (Exception ex)
                    {
                        // On failure showIt becomes false, so the groups set below are hidden
                        // instead of showing partly loaded values.
                        Common.Globals.ShowError("Error updating display:\n\n" + ex.Message);
                        showIt = false;
                    }
                    // Placed after the inner catch so the counter is restored whether or not
                    // loading succeeded.
                    _updatingView--;

                    // A chained assignment: the same visibility goes to the four groups and the
                    // delete button.
                    this.grpAssociatedFile.Visible =
                    this.grpLastUpdated.Visible =
                    this.grpMisc.Visible =
                    this.grpWorkflow.Visible =
                    this.deleteButton.Visible =
                    showIt;
                }
                else
                {
                    this.grpAssociatedFile.Visible =
                    this.grpLastUpdated.Visible =
                    this.grpMisc.Visible =
                    this.grpWorkflow.Visible =
                    this.deleteButton.Visible =
                    false;
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        private void btnRefreshServerList_Click(object sender, EventArgs e)
        {
            RefreshServerList();
        }

        /// <summary>
        /// Links the task to the selected server. A server name with a client instance resets the
        /// wrapper through SetDefaults, then stores the server name and sets the acting user, owner
        /// and delegated user to that client's UserID. The blank entry or an unknown server clears
        /// the properties instead. In every path the list and display are rebuilt afterwards.
        /// </summary>
        private void btnServerAssociate_Click(object sender, EventArgs e)
        {
            try
            {
                string serverName = this.serverComboBox.SelectedItem.ToString();
                // The associated server is listed with a "* " prefix; map it back to the plain name.
                if (_taskItem.IsSolriVexItem && serverName == "* " + _taskItem.AppServiceName)
                    serverName = _taskItem.AppServiceName;

                // An empty name means the blank first entry was chosen.
                if (serverName.Length > 0)
                {
                    ClientInstance ci = Globals.ThisAddIn.GetClientInstance(serverName);

                    if (ci != null)
                    {
                        _taskItem.SetDefaults();

                        _taskItem.AppServiceName = serverName;
                        _taskItem.ActUser = ci.UserID;
                        // The kind comes from the combo text; empty or unmatched text yields "N".
                        _taskItem.FileInd = this.FileInd;
                        _taskItem.Owner = ci.UserID;
                        _taskItem.DelegatedUser = ci.UserID;

                        RefreshServerList();
                        RefreshDisplay();
                    }
                    else
                    {
                        _taskItem.ClearProperties();
                        RefreshServerList();
                        RefreshDisplay();
                    }
                }
                else
                {
                    _taskItem.ClearProperties();
                    RefreshServerList();
                    RefreshDisplay();
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        /// <summary>
        /// Opens the server's file lookup using the current kind and typed number; a false result
        /// leaves everything unchanged. On success it stores the chosen number on the wrapper if it
        /// differs and fills the boxes. UpdateFileDesc then resets _validFile and recomputes it,
        /// together with the description and the connect button, from ValidateFile, so those final
        /// values come from validation.
        /// </summary>
        private void btnFileLookup_Click(object sender, EventArgs e)
        {
            string resultFileNo = "";
            string resultFileDesc = "";
            bool resultFileConnect = false;

            try
            {
                bool validateResult = GetClientInstance().AddInEntryPoint.LookupFile(this.FileInd, this.txtFileNo.Text, ref resultFileNo, ref resultFileDesc, ref resultFileConnect);
				
                _logger.Debug($"LookUp file validated status : {validateResult}");
                if (!validateResult)
                    return;

                if (_taskItem.FileNo != resultFileNo)
                {
                    _taskItem.FileNo = resultFileNo;
                }

                if (resultFileNo.Length > 0)
                    _validFile = true;

                this.txtFileNo.Text = resultFileNo;
                this.txtFileDescription.Text = resultFileDesc;
                this.btnConnectFile.Enabled = resultFileConnect;

                UpdateFileDesc();
				_logger.Debug("File Description updated");
            }
            catch (Exception ex)
            {
                this.txtFileDescription.Text = "";
                this.btnConnectFile.Enabled = false;
                Common.Globals.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Recomputes _validFile, the description, the connect button and _fileWorkflowTemplate.
        /// The flag is cleared first, so an exception leaves the file invalid. Example: kind Matter
        /// with number "   " trims to empty and the kind is "M", not "N", so the file stays invalid
        /// and Item_Write flags "Invalid File". Only General with a blank number is valid without a
        /// server call.
        /// </summary>
        private void UpdateFileDesc()
        {
            try
            {
                _validFile = false;
                string fileDesc = "";
                bool fileConnect = false;

                if (this.txtFileNo.Text.Trim().Length > 0)
                {
                    _validFile = GetClientInstance().AddInEntryPoint.ValidateFile(
                        this.FileInd,
                        this.txtFileNo.Text,
                        ref fileDesc,
                        ref fileConnect,
                        ref _fileWorkflowTemplate);
                }
                else if (this.FileInd == "N")  // N : General
                {
                    _validFile = true;
                    _fileWorkflowTemplate = "";
                }

                // An invalid file shows whatever description ValidateFile returned, or "" if it
                // was not called.
                this.txtFileDescription.Text = fileDesc;
                this.btnConnectFile.Enabled = fileConnect;
            }
            catch (Exception ex)
            {
                this.txtFileDescription.Text = "";
                this.btnConnectFile.Enabled = false;
                Common.Globals.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Copies the typed number to the wrapper without checking _updatingView, then revalidates
        /// it against the server.
        /// </summary>
        private void txtFileNo_Validated(object sender, EventArgs e)
        {
            try
            {
                _taskItem.FileNo = this.txtFileNo.Text;
                UpdateFileDesc();
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        /// <summary>
        /// Reacts to a change of file kind. General clears and disables the file number and counts
        /// as valid. Other kinds enable the number and mark the file invalid until it is validated,
        /// but clear the number only for user changes, so RefreshDisplay keeps the stored one. The
        /// kind also decides whether the workflow fields are usable.
        /// </summary>
        private void cboFileInd_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.cboFileInd.Text == "General")
                {
                    this.txtFileNo.Text = "";
                    this.txtFileDescription.Text = "";
                    this.txtFileNo.Enabled = false;
                    _validFile = true;
                }
                else
                {
                    this.txtFileNo.Enabled = true;

                    if (_updatingView == 0)
                    {
                        this.txtFileNo.Text = "";
                        this.txtFileDescription.Text = "";
                    }
					_validFile = false;
                }

                // Disabled here; UpdateFileDesc or a successful lookup turns it back on for a
                // connectable file.
                this.btnConnectFile.Enabled = false;

                // Only these three kinds allow workflow fields. Every other kind blanks the boxes
                // and clears the wrapper's template, event and task codes, and does so even during
                // a refresh because this branch does not check _updatingView.
                if (this.cboFileInd.Text == "Matter" || this.cboFileInd.Text == "Employee" || this.cboFileInd.Text == "New Client")
                {
                    //Override template
                    this.txtOverrideTemplate.Enabled = true;
                    this.txtNextEvent.Enabled = true;
                    this.txtNextTask.Enabled = true;
                    this.btnOverrideTemplateLookup.Enabled = true;
                    this.btnNextEventLookup.Enabled = true;
                    this.btnNextTaskLookup.Enabled = true;
                }
                else
                {
                    //Override template
                    this.txtOverrideTemplate.Enabled = false;
                    this.txtNextEvent.Enabled = false;
                    this.txtNextTask.Enabled = false;
                    this.btnOverrideTemplateLookup.Enabled = false;
                    this.btnNextEventLookup.Enabled = false;
                    this.btnNextTaskLookup.Enabled = false;
                    this.txtOverrideTemplate.Text = "";
                    this.txtNextEvent.Text = "";
                    this.txtNextTask.Text = "";

                    // The length checks avoid assigning to the wrapper when a value is already
                    // empty.
                    if (_taskItem.OverrideTemplate.Length > 0)
                        _taskItem.OverrideTemplate = "";
                    if (_taskItem.NextEvent.Length > 0)
                        _taskItem.NextEvent = "";
                    if (_taskItem.NextTask.Length > 0)
                        _taskItem.NextTask = "";
                }

                // Only user changes store the new kind, and the file number is reset with it.
                // Example: Matter to Deeds with the counter at zero turns FileInd "M" into "D" and
                // sets FileNo to "".
                if (this._updatingView == 0 && _taskItem.FileInd != this.FileInd)
                {
                    _taskItem.FileInd = this.FileInd;
                    _taskItem.FileNo = "";
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        /// <summary>
        /// Opens the file using the values stored on the wrapper, not the text boxes. It does
        /// nothing when the server name or the file number is empty.
        /// </summary>
        private void btnConnectFile_Click(object sender, EventArgs e)
        {
            try
            {
                if (_taskItem.AppServiceName.Length > 0 && _taskItem.FileNo.Length > 0)
                {
                    AddInHelper.ShowFile(_taskItem.AppServiceName, _taskItem.FileInd, _taskItem.FileNo);
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// After confirmation, it requires a server name and offers to save unsaved changes;
        /// declining still goes on to action the bring-up. It focuses a new SolriVexInstance for
        /// the server and actions the stored BringUpID, then closes the inspector. A remoting error
        /// starting "Failed to connect" gets a friendly message; any other exception reaches the
        /// outer catch, which shows its message.
        /// </summary>
        private void btnActionWorkflow_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Action selected bring-up?", "SolriVex - Outlook AddIn", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            try
            {
                if (_taskItem.AppServiceName.Length == 0)
                {
                    Common.Globals.ShowError("Could not find server name details for bring-up.");
                }
                else
                {
                    if (!_taskItem.OutlookTaskItem.Saved)
                    {
                        if (MessageBox.Show("Save changes to this task?", "SolriVex - Outlook AddIn", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            _taskItem.OutlookTaskItem.Save();
                        }
                    }

                    SolriVexInstance lm = new SolriVexInstance(_taskItem.AppServiceName);
                    _logger.Debug("Got LM AppService Instance");
                    try
                    {
                        lm.Focus();
                        lm.RemotingEntryPoint.ActionBringUp(_taskItem.BringUpID);
						_logger.Debug("Actioned BringUp");

                        // Closing with olDiscard drops any edits still pending, since the user has
                        // already chosen whether to save.
                        if (this.OutlookFormRegion != null && this.OutlookFormRegion.Inspector != null)
                            this.OutlookFormRegion.Inspector.Close(Outlook.OlInspectorClose.olDiscard);
                    }
                    catch (System.Runtime.Remoting.RemotingException ex)
                    {
                        if (ex.Message.StartsWith("Failed to connect"))
                        {
                            Common.Globals.ShowInfo("Could not connect to SolriVex, please ensure SolriVex is running before actioning a bring-up.");
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Opens the template picker. Only a confirmed pick that differs from the stored template
        /// is applied. It also clears the next event and next task on the wrapper and in the boxes,
        /// because those codes are chosen within a template. Picking the same template keeps them.
        /// </summary>
        private void btnOverrideTemplateLookup_Click(object sender, EventArgs e)
        {
            try
            {
                string resultTemplateCode = "";
                string resultTemplateDesc = "";

                bool validateResult = GetClientInstance().AddInEntryPoint.LookupWorkflowTemplate(
                    ref resultTemplateCode,
                    ref resultTemplateDesc);

                if (validateResult && _taskItem.OverrideTemplate != resultTemplateCode)
                {
                    _taskItem.OverrideTemplate = resultTemplateCode;
                    this.txtOverrideTemplate.Text = resultTemplateCode;
                    this.txtOverrideTemplateDescription.Text = resultTemplateDesc;

                    _taskItem.NextEvent = "";
                    this.txtNextEvent.Text = "";
                    this.txtNextEventDescription.Text = "";

                    _taskItem.NextTask = "";
                    this.txtNextTask.Text = "";
                    this.txtNextTaskDescription.Text = "";
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        private void btnNextEventLookup_Click(object sender, EventArgs e)
        {
            try
            {
                string result_WFEvent_EventCode = "";
                string result_WFEvent_Description = "";
                // The override template wins when its box is non-empty. Example: override "" with
                // file template "T1" searches events of "T1".
                string template = this.txtOverrideTemplate.Text.Length > 0 ? this.txtOverrideTemplate.Text : _fileWorkflowTemplate;
                bool validateResult = GetClientInstance().AddInEntryPoint.LookupWorkflowEvent(
                    template,
                    ref result_WFEvent_EventCode,
                    ref result_WFEvent_Description);

                if (validateResult && _taskItem.NextEvent != result_WFEvent_EventCode)
                {
                    _taskItem.NextEvent = result_WFEvent_EventCode;
                    this.txtNextEvent.Text = result_WFEvent_EventCode;
                    this.txtNextEventDescription.Text = result_WFEvent_Description;

                    _taskItem.NextTask = "";
                    this.txtNextTask.Text = "";
                    this.txtNextTaskDescription.Text = "";
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        private void btnNextTaskLookup_Click(object sender, EventArgs e)
        {
            try
            {
                string result_WFTask_TaskCode = "";
                string result_WFTask_Description = "";
                // Tasks are looked up within the effective template and the event currently in the
                // box.
                string template = this.txtOverrideTemplate.Text.Length > 0 ? this.txtOverrideTemplate.Text : _fileWorkflowTemplate;

                bool validateResult = GetClientInstance().AddInEntryPoint.LookupWorkflowTask(
                    template,
                    this.txtNextEvent.Text,
                    ref result_WFTask_TaskCode,
                    ref result_WFTask_Description);

                if (validateResult && _taskItem.NextTask != result_WFTask_TaskCode)
                {
                    _taskItem.NextTask = result_WFTask_TaskCode;
                    this.txtNextTask.Text = result_WFTask_TaskCode;
                    this.txtNextTaskDescription.Text = result_WFTask_Description;
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        /// <summary>
        /// Validates the box text, which may be empty, and shows the description. For a user edit
        /// that differs from the wrapper, it stores the template and clears the event and task on
        /// the wrapper and in the boxes. During a refresh only the flag and description are
        /// updated.
        /// </summary>
        private void txtOverrideTemplate_Validated(object sender, EventArgs e)
        {
            try
            {
                string oldValue = this.txtOverrideTemplate.Text;
                string templateDesc = "";

                _validOverrideTemplate = GetClientInstance().AddInEntryPoint.ValidateWorkflowTemplate(this.txtOverrideTemplate.Text, ref templateDesc);
                _logger.Debug($"Validated Workflow Template {this.txtOverrideTemplate.Text} as {_validOverrideTemplate}");
                this.txtOverrideTemplateDescription.Text = templateDesc;

                if (_updatingView == 0 && _taskItem.OverrideTemplate != oldValue)
                {
                    _taskItem.OverrideTemplate = oldValue;
                    this.txtOverrideTemplate.Text = oldValue;
                    _taskItem.NextEvent = "";
                    this.txtNextEvent.Text = "";
                    this.txtNextEventDescription.Text = "";
                    _taskItem.NextTask = "";
                    this.txtNextTask.Text = "";
                    this.txtNextTaskDescription.Text = "";
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        /// <summary>
        /// Validates the event within the effective template. A user edit that differs from the
        /// wrapper is stored and clears the dependent next task.
        /// </summary>
        private void txtNextEvent_Validated(object sender, EventArgs e)
        {
            try
            {
                string templateCode = this.txtOverrideTemplate.Text.Length > 0 ? this.txtOverrideTemplate.Text : _fileWorkflowTemplate;
                string oldValue = this.txtNextEvent.Text;
                string templateDesc = "";

                _validEvent = GetClientInstance().AddInEntryPoint.ValidateWorkflowEvent(templateCode, oldValue, ref templateDesc);
                _logger.Debug($"Validated Workflow Event {templateCode}-{oldValue} as {_validEvent}");
                this.txtNextEventDescription.Text = templateDesc;

                if (_updatingView == 0 && _taskItem.NextEvent != oldValue)
                {
                    _taskItem.NextEvent = oldValue;
                    this.txtNextEvent.Text = oldValue;
                    _taskItem.NextTask = "";
                    this.txtNextTask.Text = "";
                    this.txtNextTaskDescription.Text = "";
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        /// <summary>
        /// Validates the task against the effective template and the current event, then stores the
        /// code for user edits. Nothing depends on the task, so nothing else is cleared.
        /// </summary>
        private void txtNextTask_Validated(object sender, EventArgs e)
        {
            try
            {
                string templateCode = this.txtOverrideTemplate.Text.Length > 0 ? this.txtOverrideTemplate.Text : _fileWorkflowTemplate;
                string wfEvent = this.txtNextEvent.Text;
                string taskCode = this.txtNextTask.Text;
                string taskDesc = "";

                _validTask = GetClientInstance().AddInEntryPoint.ValidateWorkflowTask(templateCode, wfEvent, taskCode, ref taskDesc);
                _logger.Debug($"Validated Workflow Task {templateCode}-{wfEvent}-{taskCode} as {_validTask}");
                this.txtNextTaskDescription.Text = taskDesc;

                if (_updatingView == 0 && _taskItem.NextTask != taskCode)
                {
                    _taskItem.NextTask = taskCode;
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        /// <summary>
        /// A confirmed pick that differs from the stored owner is written to the wrapper and shown
        /// with its description.
        /// </summary>
        private void btnOwnerLookup_Click(object sender, EventArgs e)
        {
            try
            {
                string resultResourceCode = "";
                string resultResourceDesc = "";

                bool validateResult = GetClientInstance().AddInEntryPoint.LookupResource(
                    ref resultResourceCode,
                    ref resultResourceDesc);

                if (validateResult && _taskItem.Owner != resultResourceCode)
                {
                    _taskItem.Owner = resultResourceCode;
                    this.txtOwner.Text = resultResourceCode;
                    this.txtOwnerDescription.Text = resultResourceDesc;
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        /// <summary>
        /// Same flow as the owner lookup, applied to the delegated user.
        /// </summary>
        private void btnDelegatedUserLookup_Click(object sender, EventArgs e)
        {
            try
            {
                string resultResourceCode = "";
                string resultResourceDesc = "";

                bool validateResult = GetClientInstance().AddInEntryPoint.LookupResource(
                    ref resultResourceCode,
                    ref resultResourceDesc);

                if (validateResult && _taskItem.DelegatedUser != resultResourceCode)
                {
                    _taskItem.DelegatedUser = resultResourceCode;
                    this.txtDelegatedUser.Text = resultResourceCode;
                    this.txtDelegatedUserDescription.Text = resultResourceDesc;
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        /// <summary>
        /// Validates the owner code with the server, shows its description and stores it on the
        /// wrapper for user edits.
        /// </summary>
        private void txtOwner_Validated(object sender, EventArgs e)
        {
            try
            {
                string oldValue = this.txtOwner.Text;
                string codeDesc = "";

                _validOwner = GetClientInstance().AddInEntryPoint.ValidateResource(oldValue, ref codeDesc);
                this.txtOwnerDescription.Text = codeDesc;

                if (_updatingView == 0 && _taskItem.Owner != oldValue)
                {
                    _taskItem.Owner = oldValue;
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        /// <summary>
        /// Same as txtOwner_Validated, for the delegated user.
        /// </summary>
        private void txtDelegatedUser_Validated(object sender, EventArgs e)
        {
            try
            {
                string oldValue = this.txtDelegatedUser.Text;
                string codeDesc = "";

                _validDelegatedUser = GetClientInstance().AddInEntryPoint.ValidateResource(oldValue, ref codeDesc);
                this.txtDelegatedUserDescription.Text = codeDesc;

                if (_updatingView == 0 && _taskItem.DelegatedUser != oldValue)
                {
                    _taskItem.DelegatedUser = oldValue;
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        /// <summary>
        /// Int32.TryParse allows surrounding whitespace and a sign but not decimals or group
        /// separators. " 15 " and "-3" pass, while "2.5" and "" fail. Failure sets the flag false
        /// and leaves the wrapper unchanged; a success is stored only for user edits and only when
        /// it differs.
        /// </summary>
        private void txtEstimatedTime_Validated(object sender, EventArgs e)
        {
            try
            {
                int value;
                _validEstimatedTime = Int32.TryParse(this.txtEstimatedTime.Text, out value);

                if (_updatingView == 0 && _validEstimatedTime)
                {
                    if (_taskItem.EstimatedTime != value)
                        _taskItem.EstimatedTime = value;
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        /// <summary>
        /// Reads the bring-up ID, date and server name before the Outlook item is deleted. If the
        /// item is not a SolriVex item or has no bring-up ID, the server name stays "" and only the
        /// Outlook item is deleted.
        /// </summary>
        private void deleteButton_Click(object sender, EventArgs e)
        {
            try
            {
                int bringUpID = -1;
                DateTime actDate = DateTime.Now;
                string appServiceName = "";
                if (_taskItem.IsSolriVexItem && !_taskItem.IsBringUpIDNull)
                {
                    bringUpID = _taskItem.BringUpID;
                    actDate = _taskItem.ActDate;
                    appServiceName = _taskItem.AppServiceName;
                }
                // Outlook deletion comes first: if it throws, the server-side delete below is
                // skipped and the bring-up remains.
                _item.Delete();
                if (appServiceName.Length > 0)
                {
                    // Sends the bring-up ID and date to the server that owned the item.
                    Globals.ThisAddIn.GetClientInstance(appServiceName).AddInEntryPoint.DeleteBringUp(bringUpID, actDate);
                }
            }
            catch (Exception ex)
            {
                Common.Globals.ShowError(ex);
            }

        }

    }
}
