/*
 * Adds a Windows Forms page to Outlook task items (message class IPM.Task). On that page the user
 * links the task to a configured server, a file, a workflow template, event and task, an owner, a
 * delegated user and an estimated time, and can then action or delete the bring-up. Values flow
 * from _taskItem into the controls through RefreshDisplay, and back into _taskItem through the
 * Validated handlers and lookup buttons. Each value is checked through the AddInEntryPoint from
 * GetClientInstance, which sets a _valid flag that Item_Write checks before it lets Outlook save.
 * The _updatingView counter stops handlers from writing back while the view is being filled.
 * Changing the template clears the event and task, and changing the event clears the task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Threading.Tasks;
using System.Windows.Forms;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Classes;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Properties;
using SolriVex.PracticeManagement.OutlookAddIn.Common;
using Microsoft.Office.Tools.Outlook;
using NLog;
using NLog.Fluent;
using Action = Microsoft.Office.Interop.Outlook.Action;
using Outlook = Microsoft.Office.Interop.Outlook;
using TaskItem = SolriVex.PracticeManagement.OutlookAddIn.Common.TaskItem;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
	/// <summary>
	/// Form override for the standard Task form within the SolriVex OOM AddIn,
	/// allows users to associate with SolriVex files/workflows and execute bring-ups.
	/// </summary>
	[ToolboxItem(false)]
	public partial class SeparateRegionTaskItem : Microsoft.Office.Tools.Outlook.FormRegionBase
	{
		/// <summary>
		/// Releases the task wrapper and the two COM references, then the base region. Each field
		/// is nulled after release so a second call skips it. Errors are shown, not rethrown.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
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
						// ReleaseComObject drops this runtime callable wrapper's reference count,
						// so Outlook is no longer held to the item by this form.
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
				// Runs in finally, so the forced collection and finalizer wait happen even when
				// disposal threw. Any remaining wrappers are finalized before control returns to
				// Outlook.
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
			}
		}

		[Microsoft.Office.Tools.Outlook.FormRegionMessageClass("IPM.Task")]
		[Microsoft.Office.Tools.Outlook.FormRegionName("OutlookAddIn.AddIn.SeparateRegionTaskItem")]
		public partial class SeparateRegionTaskItemFactory : Microsoft.Office.Tools.Outlook.IFormRegionFactory
		{
			/// <summary>
			/// Builds the manifest through the VSTO factory and fills it with InitializeManifest.
			/// It then subscribes its own initializing handler, so IsDisplayedForItem finds a
			/// subscriber and raises the event.
			/// </summary>
			[System.Diagnostics.DebuggerNonUserCode()]
			public SeparateRegionTaskItemFactory()
			{
				this._Manifest = Globals.Factory.CreateFormRegionManifest();
				SeparateRegionTaskItem.InitializeManifest(this._Manifest, Globals.Factory);
				this.FormRegionInitializing += new Microsoft.Office.Tools.Outlook.FormRegionInitializingEventHandler(this.SeparateRegionTaskItemFactory_FormRegionInitializing);
			}

			[System.Diagnostics.DebuggerNonUserCode()]
			public Microsoft.Office.Tools.Outlook.FormRegionManifest Manifest
			{
				get
				{
					return this._Manifest;
				}
			}

			/// <summary>
			/// Creates a new region instance for each Outlook form region, with a back reference to
			/// this factory.
			/// </summary>
			[System.Diagnostics.DebuggerNonUserCode()]
			Microsoft.Office.Tools.Outlook.IFormRegion Microsoft.Office.Tools.Outlook.IFormRegionFactory.CreateFormRegion(Outlook.FormRegion formRegion)
			{
				SeparateRegionTaskItem form = new SeparateRegionTaskItem(formRegion);
				form.Factory = this;
				return form;
			}

			/// <summary>
			/// Any request for form storage throws NotSupportedException.
			/// </summary>
			[System.Diagnostics.DebuggerNonUserCode()]
			byte[] Microsoft.Office.Tools.Outlook.IFormRegionFactory.GetFormRegionStorage(object outlookItem, Outlook.OlFormRegionMode formRegionMode, Outlook.OlFormRegionSize formRegionSize)
			{
				throw new System.NotSupportedException();
			}

			/// <summary>
			/// Raises FormRegionInitializing with Cancel false and shows the region unless a
			/// handler sets Cancel. The handler in this file leaves Cancel alone, so the result
			/// depends only on other subscribers.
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
			/// Reports a Windows Forms region, which matches the FormRegionBase this class derives
			/// from.
			/// </summary>
			[System.Diagnostics.DebuggerNonUserCode()]
			Microsoft.Office.Tools.Outlook.FormRegionKindConstants Microsoft.Office.Tools.Outlook.IFormRegionFactory.Kind
			{
				get
				{
					return Microsoft.Office.Tools.Outlook.FormRegionKindConstants.WindowsForms;
				}
			}

			private void SeparateRegionTaskItemFactory_FormRegionInitializing(object sender, Microsoft.Office.Tools.Outlook.FormRegionInitializingEventArgs e)
			{
			}

			public event Microsoft.Office.Tools.Outlook.FormRegionInitializingEventHandler FormRegionInitializing;
		}
		/// <summary>
		/// Class-named NLog logger that records debug traces of file lookups and workflow
		/// validations.
		/// </summary>
		private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
		#region Form Event Handlers
		private void SeparateRegionTaskItem_FormRegionClosed(object sender, EventArgs e)
		{
		}
		#endregion

		#region Form Register Event Actions
		/// <summary>
		/// Handles the Outlook item's Write event. Setting cancel to true stops the save. An error
		/// message is attached to every control whose _valid flag is false, and if any flag fails
		/// the inspector switches to this page so the user sees the markers.
		/// </summary>
		private void Item_Write(ref bool cancel)
		{

			bool allValid = true;

			// When the synchronise stamp equals the item's last modification time, the write is
			// treated as coming from synchronisation. The form only refreshes and skips
			// validation, so the save is never cancelled on this path.
			if (_taskItem.ActDateSynchronise == _taskItem.OutlookTaskItem.LastModificationTime)
			{
			    RefreshServerList();
			    RefreshDisplay();
			    return;
            }


			try
			{
				// Clears markers from an earlier attempt first. Otherwise a field fixed since then
				// would still show an error.
				errorProvider1.Clear();
				if (!_validFile)
				{
					allValid = false;
					errorProvider1.SetError(btnFileLookup, "Invalid File");
				}
				if (!_validOverrideTemplate)
				{
					allValid = false;
					errorProvider1.SetError(txtOverrideTemplateDescription, "Invalid Template");
				}
				if (!_validEvent)
				{
					allValid = false;
					errorProvider1.SetError(txtNextEventDescription, "Invalid Event");
				}
				if (!_validTask)
				{
					allValid = false;
					errorProvider1.SetError(txtNextTaskDescription, "Invalid Task");
				}
				if (!_validOwner)
				{
					allValid = false;
					errorProvider1.SetError(txtOwnerDescription, "Invalid Resource");
				}
				if (!_validDelegatedUser)
				{
					allValid = false;
					errorProvider1.SetError(txtDelegatedUserDescription, "Invalid Resource");
				}
				if (!_validEstimatedTime)
				{
					allValid = false;
					errorProvider1.SetError(txtEstimatedTime, "Estimated time must be whole number");
				}

				if (!allValid)
				{
					// The page name passed here matches the FormRegionName attribute on the
					// factory.
					OutlookFormRegion.Inspector.SetCurrentFormPage("OutlookAddIn.AddIn.SeparateRegionTaskItem");
					cancel = true;
				}
			}
			catch (System.Exception ex)
			{
				// An exception during validation also cancels the save, so nothing is written when
				// the checks could not run.
				cancel = true;
				Common.Globals.ShowError(ex);
			}
		}

		/// <summary>
		/// Reacts only to the custom action named SavedToSolriVex; other actions are ignored and
		/// never cancelled. After that action, a server item gets its association locked, and the
		/// refresh that follows disables the server controls.
		/// </summary>
		private void Item_CustomAction(object action, object response, ref bool cancel)
		{
			try
			{
				if (action is Action)
				{
                    if (((Action)action).Name == "SavedToSolriVex")
					{
						if (_taskItem.IsSolriVexItem)
						{
							_serverAssociationLocked = true;
						}
						RefreshServerList();
						RefreshDisplay();
					}
				}
			}
			catch (System.Exception ex)
			{
				Common.Globals.ShowError(ex);
			}
		}
		#endregion

		public void UpdateCustomPropertiesDisplay()
		{
			Common.Globals.ShowInfo("Want to update form region");
		}

		/// <summary>
		/// Resolves the client for the server name currently stored on the task. Every validation
		/// and lookup goes through this, so their results depend on the current association.
		/// </summary>
		private ClientInstance GetClientInstance()
		{
			return Globals.ThisAddIn.GetClientInstance(_taskItem.AppServiceName, false);
		}

		#region Form Region Methods

		/// <summary>
		/// Maps between the single-letter codes stored on the task and the combo text. An unknown
		/// letter shows as "General", and "General" or any unknown text reads back as "N". For
		/// example, a stored "X" displays "General" and is then saved as "N".
		/// </summary>
		private string FileInd
		{
			set
			{
				switch (value)
				{
					case "M":
						cboFileInd.Text = "Matter";
						break;
					case "D":
						cboFileInd.Text = "Deeds";
						break;
					case "C":
						cboFileInd.Text = "Entity";
						break;
					case "P":
						cboFileInd.Text = "Employee";
						break;
					case "F":
						cboFileInd.Text = "Folio";
						break;
					case "R":
						cboFileInd.Text = "Request";
						break;
					case "S":
						cboFileInd.Text = "Subject File";
						break;
					case "Q":
						cboFileInd.Text = "New Client";
						break;
					default:
						cboFileInd.Text = "General";
						break;
				}
			}
			get
			{
				switch (cboFileInd.Text)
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
		/// Rebuilds the server combo from the remoting configuration: a blank first entry, then
		/// each entry's common name. The associated server is prefixed "* " and selected, and its
		/// name goes in the tooltip. _updatingView is raised for the duration, so selection changes
		/// made here are not treated as user edits.
		/// </summary>
		private void RefreshServerList()
		{
			_updatingView++;
			try
			{
				var rs = new RemotingEntryConfigManager().GetConfig();
				serverComboBox.Items.Clear();
				// The blank entry lets the user pick no server. btnServerAssociate_Click treats an
				// empty name as clearing the association.
				serverComboBox.Items.Add("");
				bool assocationFound = false;
				foreach (var entry in rs.RemotingEntryConfigDataTable)
				{
					string serviceName = entry.AppServiceCommonName;
					if (_taskItem.IsSolriVexItem && _taskItem.AppServiceName == entry.AppServiceCommonName)
					{
						// For example, "Prod" is listed as "* Prod". btnServerAssociate_Click
						// strips the two-character prefix before looking the server up.
						serviceName = "* " + serviceName;
						toolTipController.SetToolTip(serverComboBox, "This task is currently associated with: " + entry.AppServiceCommonName);
						assocationFound = true;
					}

					int pos = serverComboBox.Items.Add(serviceName);
					if (_taskItem.IsSolriVexItem && _taskItem.AppServiceName == entry.AppServiceCommonName)
					{
						serverComboBox.SelectedIndex = pos;
					}
				}
				if (!assocationFound)
				{
					toolTipController.SetToolTip(serverComboBox, "This task is not currently associated with any SolriVex server.");
                    // With no association and no non-blank selection, the production entry is
                    // preselected if it exists. Otherwise the blank entry is left as it is.
                    if (serverComboBox.SelectedItem == null || serverComboBox.SelectedItem.ToString().Length == 0)
                    {
                        if (serverComboBox.Items.Contains("PracticeManagement Production"))
                        {
                            serverComboBox.SelectedItem = "PracticeManagement Production";
                        }
                    }
				}

				// Once _serverAssociationLocked is set, the combo, refresh and associate buttons
				// stay disabled on every later refresh.
				if (_serverAssociationLocked)
				{
					serverComboBox.Enabled = false;
					btnRefreshServerList.Enabled = false;
					btnServerAssociate.Enabled = false;
				}
				else
				{
					serverComboBox.Enabled = true;
					btnRefreshServerList.Enabled = true;
					btnServerAssociate.Enabled = true;
				}
			}
			catch (System.Exception ex)
			{
				Common.Globals.ShowError(ex);
			}
			// Placed after the catch, so a caught error still balances the increment made above.
			_updatingView--;
		}

		/// <summary>
		/// For server items, copies every stored property into the controls, then reruns each
		/// Validated handler to recompute the _valid flags and descriptions. The raised
		/// _updatingView keeps those handlers from writing back. If any step throws, the groups and
		/// delete button are hidden. Non-server items never show them.
		/// </summary>
		private void RefreshDisplay()
		{

			try
			{

				if (_taskItem != null && _taskItem.IsSolriVexItem)
				{
					_updatingView++;
					bool dataValid = true;
					try
					{
						cboFileInd.Items.Clear();
						// The "Request" file type is offered only when the client reports the "RF"
						// licence. Otherwise the list has eight entries instead of nine.
						if (GetClientInstance().AddInEntryPoint.IsLicensed("RF"))
						{
							cboFileInd.Items.AddRange(new object[] { "General", "Matter", "Deeds", "Entity", "Employee", "Folio", "Request", "Subject File", "New Client" });
						}
						else
						{
							cboFileInd.Items.AddRange(new object[] { "General", "Matter", "Deeds", "Entity", "Employee", "Folio", "Subject File", "New Client" });
						}
						// Assigned before the other fields because the SelectedIndexChanged
						// handler it fires can clear the file number and workflow boxes. The
						// assignments that follow then put the stored values back.
						FileInd = _taskItem.FileInd;
						txtFileNo.Text = _taskItem.FileNo;
						txtOverrideTemplate.Text = _taskItem.OverrideTemplate;
						txtNextEvent.Text = _taskItem.NextEvent;
						txtNextTask.Text = _taskItem.NextTask;
						txtOwner.Text = _taskItem.Owner;
						txtDelegatedUser.Text = _taskItem.DelegatedUser;
						txtEstimatedTime.Text = _taskItem.EstimatedTime.ToString();
						txtActDate.Text = _taskItem.ActDate.ToString();
						txtActUser.Text = _taskItem.ActUser;
						// Must run before the event and task validations. It sets
						// _fileWorkflowTemplate, which they use when no override template is
						// entered.
						UpdateFileDesc();
						// The Validated handlers ignore their arguments, so null is passed when
						// they are called directly.
						txtOverrideTemplate_Validated(null, null);
						txtNextEvent_Validated(null, null);
						txtNextTask_Validated(null, null);
						txtOwner_Validated(null, null);
						txtDelegatedUser_Validated(null, null);
						txtEstimatedTime_Validated(null, null);
					}
					catch (Exception ex)
					{
						Common.Globals.ShowError("Error updating display:\n\n" + ex.Message);
						dataValid = false;
					}
					_updatingView--;
					grpAssociatedFile.Visible = dataValid;
					grpLastUpdated.Visible = dataValid;
					grpMisc.Visible = dataValid;
					grpWorkflow.Visible = dataValid;
					deleteButton.Visible = dataValid;
				}
				else
				{
					grpAssociatedFile.Visible = false;
					grpLastUpdated.Visible = false;
					grpMisc.Visible = false;
					grpWorkflow.Visible = false;
					deleteButton.Visible = false;
				}
			}
			catch (System.Exception ex)
			{
				Common.Globals.ShowError(ex);
			}
		}
		#endregion

		#region Button Handlers

        private void btnRefreshServerList_Click(object sender, EventArgs e)
        {
            RefreshServerList();
        }
        /// <summary>
        /// Associates the task with the selected server after stripping the "* " marker. If a
        /// client exists, the task is reset to defaults and the server name and current user ID are
        /// stamped as act user, owner and delegated user. A blank selection or an unresolved server
        /// clears the task's properties instead. Both paths redraw the form.
        /// </summary>
        private void btnServerAssociate_Click(object sender, EventArgs e)
        {
            try
            {
                string newServerName = serverComboBox.SelectedItem.ToString();
                if (newServerName.StartsWith("* "))
                {
                    newServerName = newServerName.Substring(2);
                }
                if (newServerName.Length > 0)
                {

                    ClientInstance cl = Globals.ThisAddIn.GetClientInstance(newServerName, false);
                    if (cl != null)
                    {
                        _taskItem.SetDefaults();
                        _taskItem.AppServiceName = newServerName;
                        _taskItem.ActUser = cl.UserID;
                        // Reads the file type from the combo before the refresh repopulates it, so
                        // the user's current choice carries into the new association.
                        _taskItem.FileInd = FileInd;
                        _taskItem.Owner = cl.UserID;
                        _taskItem.DelegatedUser = cl.UserID;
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
            catch (System.Exception ex)
            {
                Common.Globals.ShowError(ex);
            }
        }

        /// <summary>
        /// Opens the server's file lookup seeded with the current type and number. If the lookup
        /// reports no validated file, the form is left unchanged. Otherwise the chosen number is
        /// stored, and UpdateFileDesc validates it again and refreshes the file's workflow
        /// template.
        /// </summary>
        private void btnFileLookup_Click(object sender, EventArgs e)
        {
            string newFileNo = "";
            string fileDescription = "";
            bool bconnectable = false;
            try
            {
                bool isFileValidated = GetClientInstance().AddInEntryPoint.LookupFile(FileInd, txtFileNo.Text,
                    ref newFileNo, ref fileDescription, ref bconnectable);
                _logger.Debug($"LookUp file validated status : {isFileValidated}");

                if (!isFileValidated)
                    return;

                if (_taskItem.FileNo != newFileNo)
                    _taskItem.FileNo = newFileNo;
                if (newFileNo.Length > 0)
                    _validFile = true;
                txtFileNo.Text = newFileNo;
                txtFileDescription.Text = fileDescription;
                btnConnectFile.Enabled = bconnectable;
                UpdateFileDesc();
                _logger.Debug($"File Description updated");
            }
            catch (Exception ex)
            {
                txtFileDescription.Text = "";
                btnConnectFile.Enabled = false;
                Common.Globals.ShowError(ex.Message);
            }
        }

		/// <summary>
		/// Resets _validFile to false first, so any failure leaves the file marked invalid. A
		/// non-blank number is validated on the server, which also returns the description, whether
		/// the file can be connected and the file's workflow template. A blank number is valid only
		/// for code "N". For example, Matter with a blank number stays invalid and makes Item_Write
		/// report "Invalid File".
		/// </summary>
		private void UpdateFileDesc()
		{
			try
			{
				_validFile = false;
				string newFileDescription = "";
				bool bconnectable = false;
				if (txtFileNo.Text.Trim().Length > 0)
				{
					_validFile = GetClientInstance().AddInEntryPoint.ValidateFile(FileInd, txtFileNo.Text, ref newFileDescription, ref bconnectable, ref _fileWorkflowTemplate);
				}
				else
				{
					// A blank number with any type other than "N" leaves _fileWorkflowTemplate
					// holding its previous value.
					if (FileInd == "N")
					{
						_validFile = true;
						_fileWorkflowTemplate = "";
					}
				}

				txtFileDescription.Text = newFileDescription;
				btnConnectFile.Enabled = bconnectable;
			}
			catch (Exception ex)
			{
				txtFileDescription.Text = "";
				btnConnectFile.Enabled = false;
				Common.Globals.ShowError(ex.Message);
			}
		}

		/// <summary>
		/// Stores the raw text on the task when focus leaves the box, then revalidates it to
		/// refresh the description and connect button.
		/// </summary>
		private void txtFileNo_Validated(object sender, EventArgs e)
		{
			try
			{
				_taskItem.FileNo = txtFileNo.Text;
				UpdateFileDesc();
			}
			catch (System.Exception ex)
			{
				Common.Globals.ShowError(ex);
			}
		}
		/// <summary>
		/// "General" disables and empties the file number and counts as valid. Other types enable
		/// it and stay invalid until validated. The number is cleared only for user changes, not
		/// during a view refresh. Workflow fields are enabled only for Matter, Employee and New
		/// Client; for any other type they are disabled and blanked on both the form and the task.
		/// </summary>
		private void cboFileInd_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (cboFileInd.Text == "General")
				{
					txtFileNo.Text = "";
					txtFileDescription.Text = "";
					txtFileNo.Enabled = false;
					_validFile = true;
				}
				else
				{
					txtFileNo.Enabled = true;
					if (_updatingView == 0)
					{
						txtFileNo.Text = "";
						txtFileDescription.Text = "";
					}
					_validFile = false;
				}
				// Connecting stays off until a later validation reports the file as connectable.
				btnConnectFile.Enabled = false;
				if (cboFileInd.Text == "Matter" ||
					cboFileInd.Text == "Employee" ||
					cboFileInd.Text == "New Client")
				{
					txtOverrideTemplate.Enabled = true;
					txtNextEvent.Enabled = true;
					txtNextTask.Enabled = true;
					btnOverrideTemplateLookup.Enabled = true;
					btnNextEventLookup.Enabled = true;
					btnNextTaskLookup.Enabled = true;
				}
				else
				{
					txtOverrideTemplate.Enabled = false;
					txtNextEvent.Enabled = false;
					txtNextTask.Enabled = false;
					btnOverrideTemplateLookup.Enabled = false;
					btnNextEventLookup.Enabled = false;
					btnNextTaskLookup.Enabled = false;
					txtOverrideTemplate.Text = "";
					txtNextEvent.Text = "";
					txtNextTask.Text = "";
					// These task values are cleared whatever the _updatingView value, so loading a
					// non-workflow file type also drops any stored workflow values.
					if (_taskItem.OverrideTemplate.Length > 0)
					{
						_taskItem.OverrideTemplate = "";
					}
					if (_taskItem.NextEvent.Length > 0)
					{
						_taskItem.NextEvent = "";
					}
					if (_taskItem.NextTask.Length > 0)
					{
						_taskItem.NextTask = "";
					}
				}

				// Only a user change stores the new code, and it resets the stored file number
				// because a number belongs to its file type.
				if (_updatingView == 0)
				{
					if (_taskItem.FileInd != FileInd)
					{
						_taskItem.FileInd = FileInd;
						_taskItem.FileNo = "";
					}
				}
			}
			catch (System.Exception ex)
			{
				Common.Globals.ShowError(ex);
			}
		}

		/// <summary>
		/// Opens the file from the server name, type and number stored on the task, not from the
		/// text boxes. It does nothing if the server or number is empty.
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
		/// After confirmation, offers to save unsaved edits, then brings the server application
		/// forward and actions the bring-up by ID. It then closes the inspector. A remoting failure
		/// whose message starts "Failed to connect" becomes an info message; other errors go to the
		/// outer catch.
		/// </summary>
		private void btnActionWorkflow_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show("Action selected bring-up?", "SolriVex - Outlook AddIn",
				MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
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
							if (MessageBox.Show("Save changes to this task?", "SolriVex - Outlook AddIn",
									MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
							{
								_taskItem.OutlookTaskItem.Save();
							}
						}
						var lm = new SolriVexInstance(_taskItem.AppServiceName);
						_logger.Debug("Got LM AppService Instance");
						try
						{
							lm.Focus();
							lm.RemotingEntryPoint.ActionBringUp(_taskItem.BringUpID);
							_logger.Debug("Actioned BringUp");
							if (OutlookFormRegion != null && OutlookFormRegion.Inspector != null)
							{
								// Closing with olDiscard drops any edits the user declined to save
								// at the prompt above.
								OutlookFormRegion.Inspector.Close(Outlook.OlInspectorClose.olDiscard);
							}
						}
						catch (System.Runtime.Remoting.RemotingException ex)
						{
							if (ex.Message.StartsWith("Failed to connect"))
							{
								Common.Globals.ShowInfo("Could not connect to SolriVex, please ensure SolriVex is running before actioning a bring-up.");
							}
							else
							{
								throw;
							}
						}
					}
				}
				catch (System.Exception ex)
				{
					Common.Globals.ShowError(ex.Message);
				}
			}
		}

		/// <summary>
		/// When a different template is picked, it is stored and shown, and the event and task are
		/// cleared on both the form and the task because they are chosen within a template.
		/// </summary>
		private void btnOverrideTemplateLookup_Click(object sender, EventArgs e)
		{
			try
			{
				string newTemplateId = "";
				string newTemplateDesc = "";
				if (GetClientInstance().AddInEntryPoint.LookupWorkflowTemplate(ref newTemplateId,
					ref newTemplateDesc))
				{
					if (_taskItem.OverrideTemplate != newTemplateId)
					{
						_taskItem.OverrideTemplate = newTemplateId;
						txtOverrideTemplate.Text = newTemplateId;
						txtOverrideTemplateDescription.Text = newTemplateDesc;
						_taskItem.NextEvent = "";
						txtNextEvent.Text = "";
						txtNextEventDescription.Text = "";
						_taskItem.NextTask = "";
						txtNextTask.Text = "";
						txtNextTaskDescription.Text = "";
					}
				}
			}
			catch (System.Exception ex)
			{
				Common.Globals.ShowError(ex);
			}
		}

		private void btnNextEventLookup_Click(object sender, EventArgs e)
		{
			try
			{
				// Uses the override template if one is entered, otherwise the file's workflow
				// template from UpdateFileDesc. For example, with a blank override and a file
				// template of T1, events are looked up in T1.
				string overrideTemplate = (txtOverrideTemplate.Text.Length > 0) ? txtOverrideTemplate.Text : _fileWorkflowTemplate;
				string newEventId = "";
				string newEventDesc = "";
				if (GetClientInstance().AddInEntryPoint.LookupWorkflowEvent(overrideTemplate,
					ref newEventId, ref newEventDesc))
				{
					if (_taskItem.NextEvent != newEventId)
					{
						_taskItem.NextEvent = newEventId;
						txtNextEvent.Text = newEventId;
						txtNextEventDescription.Text = newEventDesc;
						_taskItem.NextTask = "";
						txtNextTask.Text = "";
						txtNextTaskDescription.Text = "";
					}
				}
			}
			catch (System.Exception ex)
			{
				Common.Globals.ShowError(ex);
			}
		}

		/// <summary>
		/// Task choices are looked up within the effective template and the event currently in the
		/// text box, so the event should be chosen first.
		/// </summary>
		private void btnNextTaskLookup_Click(object sender, EventArgs e)
		{
			try
			{
				string overrideTemplate = (txtOverrideTemplate.Text.Length > 0) ? txtOverrideTemplate.Text : _fileWorkflowTemplate;
				string newTaskId = "";
				string newTaskDesc = "";
				if (GetClientInstance().AddInEntryPoint.LookupWorkflowTask(overrideTemplate, txtNextEvent.Text,
					ref newTaskId, ref newTaskDesc))
				{
					if (_taskItem.NextTask != newTaskId)
					{
						_taskItem.NextTask = newTaskId;
						txtNextTask.Text = newTaskId;
						txtNextTaskDescription.Text = newTaskDesc;
					}
				}
			}
			catch (System.Exception ex)
			{
				Common.Globals.ShowError(ex);
			}
		}

		/// <summary>
		/// Validates the entered template, even an empty one, and shows its description. On user
		/// edits a changed value is stored, and the event and task are cleared on both the form and
		/// the task.
		/// </summary>
		private void txtOverrideTemplate_Validated(object sender, EventArgs e)
		{
			try
			{
				string templateId = txtOverrideTemplate.Text;
				string templateDescription = "";
				_validOverrideTemplate = GetClientInstance().AddInEntryPoint.ValidateWorkflowTemplate(txtOverrideTemplate.Text,
					ref templateDescription);
				_logger.Debug($"Validated Workflow Template {txtOverrideTemplate.Text} as {_validOverrideTemplate}");
				txtOverrideTemplateDescription.Text = templateDescription;

				if (_updatingView == 0)
				{
					if (_taskItem.OverrideTemplate != templateId)
					{
						_taskItem.OverrideTemplate = templateId;
						txtOverrideTemplate.Text = templateId;
						_taskItem.NextEvent = "";
						txtNextEvent.Text = "";
						txtNextEventDescription.Text = "";
						_taskItem.NextTask = "";
						txtNextTask.Text = "";
						txtNextTaskDescription.Text = "";
					}
				}
			}
			catch (System.Exception ex)
			{
				Common.Globals.ShowError(ex);
			}
		}

		/// <summary>
		/// Validates the event against the effective template. On user edits a changed event is
		/// stored and the task cleared, since a task depends on its event.
		/// </summary>
		private void txtNextEvent_Validated(object sender, EventArgs e)
		{
			try
			{
				string templateId = (txtOverrideTemplate.Text.Length > 0) ? txtOverrideTemplate.Text : _fileWorkflowTemplate;
				string eventId = txtNextEvent.Text;
				string eventDescription = "";
				_validEvent = GetClientInstance().AddInEntryPoint.ValidateWorkflowEvent(templateId, eventId, ref eventDescription);
				_logger.Debug($"Validated Workflow Event {templateId}-{eventId} as {_validEvent}");
				txtNextEventDescription.Text = eventDescription;

				if (_updatingView == 0)
				{
					if (_taskItem.NextEvent != eventId)
					{
						_taskItem.NextEvent = eventId;
						txtNextEvent.Text = eventId;
						_taskItem.NextTask = "";
						txtNextTask.Text = "";
						txtNextTaskDescription.Text = "";
					}
				}
			}
			catch (System.Exception ex)
			{
				Common.Globals.ShowError(ex);
			}
		}

		/// <summary>
		/// Validates the task against the effective template and the current event. Nothing depends
		/// on the task, so a change only updates the stored value.
		/// </summary>
		private void txtNextTask_Validated(object sender, EventArgs e)
		{
			try
			{
				string templateId = (txtOverrideTemplate.Text.Length > 0) ? txtOverrideTemplate.Text : _fileWorkflowTemplate;
				string eventId = txtNextEvent.Text;
				string taskId = txtNextTask.Text;
				string taskDescription = "";
				_validTask = GetClientInstance().AddInEntryPoint.ValidateWorkflowTask(templateId, eventId, taskId, ref taskDescription);
				_logger.Debug($"Validated Workflow Task {templateId}-{eventId}-{taskId} as {_validTask}");
				txtNextTaskDescription.Text = taskDescription;

				if (_updatingView == 0)
				{
					if (_taskItem.NextTask != taskId)
					{
						_taskItem.NextTask = taskId;
					}
				}
			}
			catch (System.Exception ex)
			{
				Common.Globals.ShowError(ex);
			}
		}

		/// <summary>
		/// Owner and delegated user share the same resource lookup. Only a different selection is
		/// written to the task.
		/// </summary>
		private void btnOwnerLookup_Click(object sender, EventArgs e)
		{
			try
			{
				string newResourceId = "";
				string newResourceDesc = "";
				if (GetClientInstance().AddInEntryPoint.LookupResource(ref newResourceId, ref newResourceDesc))
				{
					if (_taskItem.Owner != newResourceId)
					{
						_taskItem.Owner = newResourceId;
						txtOwner.Text = newResourceId;
						txtOwnerDescription.Text = newResourceDesc;
					}
				}
			}
			catch (System.Exception ex)
			{
				Common.Globals.ShowError(ex);
			}
		}

		private void btnDelegatedUserLookup_Click(object sender, EventArgs e)
		{
			try
			{
				string newResourceId = "";
				string newResourceDesc = "";
				if (GetClientInstance().AddInEntryPoint.LookupResource(ref newResourceId, ref newResourceDesc))
				{
					if (_taskItem.DelegatedUser != newResourceId)
					{
						_taskItem.DelegatedUser = newResourceId;
						txtDelegatedUser.Text = newResourceId;
						txtDelegatedUserDescription.Text = newResourceDesc;
					}
				}
			}
			catch (System.Exception ex)
			{
				Common.Globals.ShowError(ex);
			}
		}

		/// <summary>
		/// Revalidates the owner and shows its description. The task is updated only on user edits
		/// and only when the value changed.
		/// </summary>
		private void txtOwner_Validated(object sender, EventArgs e)
		{
			try
			{

				string resourceId = txtOwner.Text;
				string resourceDescription = "";
				_validOwner = GetClientInstance().AddInEntryPoint.ValidateResource(resourceId, ref resourceDescription);
				txtOwnerDescription.Text = resourceDescription;

				if (_updatingView == 0)
				{
					if (_taskItem.Owner != resourceId)
					{
						_taskItem.Owner = resourceId;
					}
				}
			}
			catch (System.Exception ex)
			{
				Common.Globals.ShowError(ex);
			}
		}

		private void txtDelegatedUser_Validated(object sender, EventArgs e)
		{
			try
			{
				string resourceId = txtDelegatedUser.Text;
				string resourceDescription = "";
				_validDelegatedUser = GetClientInstance().AddInEntryPoint.ValidateResource(resourceId, ref resourceDescription);
				txtDelegatedUserDescription.Text = resourceDescription;

				if (_updatingView == 0)
				{
					if (_taskItem.DelegatedUser != resourceId)
					{
						_taskItem.DelegatedUser = resourceId;
					}
				}
			}
			catch (System.Exception ex)
			{
				Common.Globals.ShowError(ex);
			}
		}

		/// <summary>
		/// Whole-number check using int.TryParse. "1.5", "1,000", an empty box or a value beyond
		/// the int range all fail and make Item_Write report the error, while "-5" passes. Only a
		/// valid value entered by the user is stored.
		/// </summary>
		private void txtEstimatedTime_Validated(object sender, EventArgs e)
		{
			try
			{
				int newEstimatedTime;
				_validEstimatedTime = int.TryParse(txtEstimatedTime.Text, out newEstimatedTime);
				if (_updatingView == 0)
				{
					if (_validEstimatedTime)
					{
						if (_taskItem.EstimatedTime != newEstimatedTime)
						{
							_taskItem.EstimatedTime = newEstimatedTime;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Common.Globals.ShowError(ex);
			}
		}

		/// <summary>
		/// Reads the bring-up ID, act date and server name while the Outlook item still exists,
		/// then deletes the item. The server-side bring-up is removed only for a server item with a
		/// bring-up ID. If the server call throws, the error is shown, but the Outlook item has
		/// already been deleted.
		/// </summary>
		private void deleteButton_Click(object sender, EventArgs e)
		{
			try
			{
				int bringUpID = -1;
				DateTime actDate = DateTime.Now;
				string appServiceName = "";
				if (_taskItem.IsSolriVexItem)
				{
					if (!_taskItem.IsBringUpIDNull)
					{
						bringUpID = _taskItem.BringUpID;
						actDate = _taskItem.ActDate;
						appServiceName = _taskItem.AppServiceName;
					}
				}
				_item.Delete();
				if (appServiceName.Length > 0)
				{
					var cl = Globals.ThisAddIn.GetClientInstance(appServiceName, false);
					cl.AddInEntryPoint.DeleteBringUp(bringUpID, actDate);
				}
			}
			catch (System.Exception ex)
			{
				Common.Globals.ShowError(ex);
			}
		}
		#endregion

		#region Web Generated Code
		/// <summary>
		/// Lays out the server, file, workflow, misc and last-updated groups and wires the click
		/// and Validated handlers. Most write-back happens on focus leave, through the Validated
		/// handlers. The workflow boxes and lookup buttons start disabled until a file type enables
		/// them.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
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

		/// <summary>
		/// Sets the region's display name and page icon from resources, and keeps the region out of
		/// the reading pane.
		/// </summary>
		private static void InitializeManifest(Microsoft.Office.Tools.Outlook.FormRegionManifest manifest, Microsoft.Office.Tools.Outlook.Factory factory)
		{
			manifest.FormRegionName = "SolriVex";
			manifest.Icons.Page = Properties.Resources.SolriVex;
			manifest.ShowReadingPane = false;
		}
		#endregion
	}
}
