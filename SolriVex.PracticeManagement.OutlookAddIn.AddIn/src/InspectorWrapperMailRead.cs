/*
 * Keeps the state behind the ribbon controls of a read-mail inspector: the chosen server and a
 * file type and number that link the open mail to a file on that server. The setters of FileType,
 * FileNo and FileDescription invalidate their ribbon controls, so Office calls back into the
 * getters below to redraw them. On the first activation the mail subject is parsed to fill in the
 * type and number. Editing the number or choosing a type re-runs ValidateFile, which asks the
 * server's client instance and stores the validity and description. The buttons connect to the
 * file, save the mail or look up a file, and each needs a server name first.
 */
using System.Collections.Generic;
using System.Linq;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Classes;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Properties;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.SubjectReader;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Wrappers.Helpers;
using SolriVex.PracticeManagement.OutlookAddIn.Common;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using System;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Outlook2007;
using Application = Microsoft.Office.Interop.Outlook.Application;
using NLog;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    namespace Wrappers
    {
        public class InspectorWrapperMailRead : InspectorWrapper
        {
            private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
            /// <summary>
            /// Taken from the inspector's CurrentItem with an as-cast, so it is null when the item
            /// is not a MailItem; it is cleared again on close.
            /// </summary>
            public Microsoft.Office.Interop.Outlook.MailItem Mail { get; set; }

            #region Server

            /// <summary>
            /// Stays null until the server drop-down's selected index is first queried, and becomes
            /// empty when the blank entry is picked. ValidateFile and the connect, save and lookup
            /// buttons will not go on while it is empty.
            /// </summary>
            public string ServerName { get; set; }

            /// <summary>
            /// Holds the server list; in that list index 0 is a blank entry and configured servers
            /// follow from index 1.
            /// </summary>
            readonly ServerDropDownHelper _serverHelper = new ServerDropDownHelper();

            #endregion

            #region File

            string _fileType;
            /// <summary>
            /// FileType is e.g. Matter or Entity
            /// </summary>
            public string FileType
            {
                get
                {
                    return _fileType;
                }
                // The connect button is invalidated too because its label includes the file type.
                set
                {
                    _fileType = value;
                    Globals.ThisAddIn.RibbonInvalidateControl("cboFileType");
                    Globals.ThisAddIn.RibbonInvalidateControl("connectToFileButton");
                }
            }

            string _fileNo;
            public string FileNo
            {
                get
                {
                    return _fileNo;
                }
                // Only redraws the edit box; it does not validate, so callers such as
                // EditBox_OnChange call ValidateFile afterwards.
                set
                {
                    _fileNo = value;
                    Globals.ThisAddIn.RibbonInvalidateControl("fileNoEditBox");
                }
            }
            /// <summary>
            /// If a file has been selected, this indicates if that file is valid.
            /// </summary>
            public bool FileValid { get; private set; }

            string _fileDescription;
            public string FileDescription
            {
                get
                {
                    return _fileDescription;
                }
                // Invalidating txtFileDescription makes Office call EditBox_GetText, which
                // validates again while FileValid is false.
                private set
                {
                    _fileDescription = value;
                    Globals.ThisAddIn.RibbonInvalidateControl("txtFileDescription");
                }
            }

            /// <summary>
            /// The list order sets the drop-down indexes used by the cboFileType callbacks.
            /// </summary>
            public List<string> FileTypes { get; private set; }

            #endregion File

            #region Life cycle

            public InspectorWrapperMailRead(Microsoft.Office.Interop.Outlook.Inspector inspector) : base(inspector)
            {
                // The as-cast gives null rather than throwing when the inspector shows something
                // other than a mail.
                Mail = inspector.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem;

                FileTypes = new List<string>();
                FileTypes.Add("Matter");
                FileTypes.Add("Entity");
                // Request is appended last, so Matter stays at index 0 and Entity at 1 whether or
                // not Request is shown.
                if (Settings.Default.ShowRequestSystemOptions)
                {
                    FileTypes.Add("Request");
                }
            }

            #endregion Life cycle

            #region Read

            /// <summary>
            /// Fills FileType and FileNo from whatever MailSubjectReader finds in the subject. It
            /// does not validate, so callers follow it with ValidateFile when a description is
            /// needed.
            /// </summary>
            public void ReadFileFromSubject()
            {
                _logger.Debug("Call GetFileFromSubject method");
                MailSubjectReaderResult result = MailSubjectReader.GetFileFromSubject(Mail.Subject);
                _logger.Debug("Got file from mail subject");

                switch (result.FileType)
                {
                    case FileInd.Request:
                        FileType = "Request";
                        break;
                    case FileInd.Entity:
                        FileType = "Entity";
                        break;
                    // Any result other than Request or Entity is treated as Matter.
                    default:
                        FileType = "Matter";
                        break;
                }

                FileNo = result.FileNo.ToString();
            }

            #endregion Read

            #region Validate

            /// <summary>
            /// If the server name is set, attempts to validate the file number.
            /// </summary>
            public bool ValidateFile(bool onlyIfAlreadyConnected = false)
            {
                ClientInstance ci;
                // The || short-circuits, so GetClientInstance is only called when a server name is
                // set; ci is assigned inside the condition and read only in the else branch.
                if (string.IsNullOrEmpty(ServerName) ||
                    // Since this can result in the connection dialog appearing automatically, determined by the parameter onlyIfAlreadyConnected.
                    ((ci = Globals.ThisAddIn.GetClientInstance(ServerName, onlyIfAlreadyConnected)) == null))
                {
                    // Clearing both here keeps a description from an earlier server or number from
                    // showing once no server can be reached.
                    FileValid = false;
                    FileDescription = string.Empty;
                }
                else
                {
                    // These locals must be definitely assigned because they are passed by ref
                    // below.
                    bool fileIsClosed = false;
                    string matterText = string.Empty;
                    string fileDescription = string.Empty;

                    _logger.Debug("Validating file");

                    // The server's entry point decides validity, and it writes the description
                    // back through the ref argument.
                    FileValid = ci.AddInEntryPoint.ValidateFile(
                      FileIndHelper.DescriptionToCharacter(FileType),
                      FileNo.ToString(),
                      ref fileDescription,
                      ref fileIsClosed,
                      ref matterText);
                    _logger.Debug($"Validated file: {FileValid}");
                    FileDescription = fileDescription;
                }

                // Returned so callers can stop on an invalid file, as the connect and save buttons
                // do.
                return FileValid;
            }

            #endregion Validate

            #region Ribbon Callbacks

            /// <summary>
            /// The server count includes the blank entry, so three configured servers report four
            /// items.
            /// </summary>
            public override int DropDown_GetItemCount(IRibbonControl control)
            {
                switch (control.Id)
                {
                    case "cboFileType":
                        return FileTypes.Count;
                    case "serverComboBox":
                        return _serverHelper.GetItemCount();
                    default:
                        return 0;
                }
            }

            public override string DropDown_GetItemLabel(IRibbonControl control, int index)
            {
                switch (control.Id)
                {
                    case "cboFileType":
                        // Office passes an index below the count returned above, so it indexes
                        // FileTypes directly.
                        return FileTypes[index];
                    case "serverComboBox":
                        return _serverHelper.GetItemLabel(index);
                    default:
                        return string.Empty;
                }
            }

            public override int DropDown_GetSelectedItemIndex(IRibbonControl control)
            {
                switch (control.Id)
                {
                    case "cboFileType":
                        // A FileType that is not in the list, such as null before the subject is
                        // read, breaks out and returns 0, which shows Matter.
                        for (int i = 0; i < FileTypes.Count; i++)
                        {
                            if (FileTypes[i] == FileType)
                            {
                                return i;
                            }
                        }
                        break;
                    case "serverComboBox":
                        // The first query uses the default selection; later queries look up the
                        // current name, and GetIndexOf falls back to the default when the name is
                        // not in the list.
                        var i_server = (ServerName == null)
                            ? _serverHelper.GetSelectedItemIndex()
                            : _serverHelper.GetIndexOf(ServerName);

                        // Index 0 gives an empty label, so ServerName becomes "" rather than null
                        // and the next query goes through GetIndexOf, which maps "" back to 0.
                        ServerName = _serverHelper.GetItemLabel(i_server); //because of the blank option
                        return i_server;
                    default:
                        return 0;
                }

                return 0;
            }

            /// <summary>
            /// A new file type is revalidated at once with onlyIfAlreadyConnected left false;
            /// choosing a server only stores its name and does not revalidate.
            /// </summary>
            public override void DropDown_OnAction(IRibbonControl control, string itemID, int itemIndex)
            {
                switch (control.Id)
                {
                    case "cboFileType":

                        FileType = FileTypes[itemIndex];
                        ValidateFile();
                        break;
                    case "serverComboBox":
                        ServerName = _serverHelper.GetItemLabel(itemIndex);
                        break;
                    default:
                        return;

                }
            }

            public override string EditBox_GetText(IRibbonControl control)
            {
                switch (control.Id)
                {
                    case "fileNoEditBox":
                        return FileNo;
                    case "txtFileDescription":
                        // Fetches the description lazily on redraw. Passing true keeps a ribbon
                        // refresh from bringing up the connection dialog that the comment in
                        // ValidateFile describes.
                        if (!FileValid)
                        {
                            ValidateFile(true);
                        }
                        return FileDescription;
                    default:
                        return string.Empty;
                }
            }

            public override string EditBox_GetScreenTip(IRibbonControl control)
            {
                // The screen tip shows the whole description, which may not fit in the box.
                if (control.Id == "txtFileDescription")
                {
                    return FileDescription;
                }
                else return string.Empty;
            }

            public override void EditBox_OnChange(IRibbonControl control, string text)
            {
                if (control.Id == "fileNoEditBox")
                {
                    // Each committed edit revalidates against the server with the new number.
                    FileNo = text;
                    ValidateFile();
                }
            }

            
            public override string Button_GetLabel(IRibbonControl control)
            {
                if (control.Id == "connectToFileButton")
                {
                    // With FileType set to Entity, for example, the label reads "Connect to
                    // Entity".
                    return (string.IsNullOrEmpty(FileType)) ? "Connect to File" : "Connect to " + FileType;
                }
                else
                {
                    return string.Empty;
                }
            }

            public override void Button_OnAction(IRibbonControl control)
            {
                _logger.Debug(control.Id);
                switch (control.Id)
                {

                    case "connectToFileButton":
                        if (string.IsNullOrEmpty(ServerName))
                        {
                            Common.Globals.ShowInfo("Select a SolriVex server from the \"Server Name\" list before clicking connect.");
                            break;
                        }
                        // Validating again just before acting makes sure the action uses the
                        // server's current answer rather than a stale FileValid.
                        if (!ValidateFile())
                        {
                            Common.Globals.ShowInfo("Invalid file selection");
                            break;
                        }
                        _logger.Debug("Start - Task to connect to Matter");
                        AddInHelper.ShowFile(ServerName, FileIndHelper.DescriptionToCharacter(FileType), FileNo);
                        _logger.Debug("Task to connect to matter done");
                        break;
                    // The subject is read first so that validation runs on the newly parsed type
                    // and number.
                    case "btnReadFileFromSubject":
                        ReadFileFromSubject();
                        _logger.Debug("Read fil from subject done");
                        ValidateFile();
                        _logger.Debug("File validated");
                        break;
                    case "btnSaveToFolio":
                        if (string.IsNullOrWhiteSpace(ServerName))
                        {
                            Common.Globals.ShowInfo("Select a SolriVex server from the \"Server Name\" list before clicking connect.");
                            break;
                        }

                        if (!ValidateFile())
                        {
                            Common.Globals.ShowInfo("Invalid file selection");
                            break;
                        }
                        // Only the save is wrapped, and any exception from it is shown to the user
                        // as an error message.
                        try
                        {
                            ClientInstance ci = Globals.ThisAddIn.GetClientInstance(ServerName);
                            _logger.Debug("Got client instance");
                            ci.SaveEmailToFolio(Mail, FileIndHelper.DescriptionToCharacter(FileType), FileNo);
                            _logger.Debug("Save to folio");
                        }

                        catch (System.Exception ex)
                        {
                            Common.Globals.ShowError(ex.Message);
                        }
                        break;

                    case "btnFileLookup":
                        if (string.IsNullOrWhiteSpace(ServerName))
                        {
                            Common.Globals.ShowInfo("Select a SolriVex server from the \"Server Name\" list before clicking connect.");
                            break;
                        }
                        ClientInstance ci1 = Globals.ThisAddIn.GetClientInstance(ServerName);
                        _logger.Debug("Got client instance");
                        bool fileIsClosed = false;

                        string fileNo = string.Empty;
                        string fileDescription = string.Empty;
                        // The search text is empty. On success the returned number and description
                        // replace the current ones and FileValid is set to true without calling
                        // ValidateFile; on failure nothing changes.
                        if (ci1.AddInEntryPoint.LookupFile(FileIndHelper.DescriptionToCharacter(FileType), "", ref fileNo,
                            ref fileDescription,
                            ref fileIsClosed))
                        {
                            FileNo = fileNo;
                            FileDescription = fileDescription;
                            FileValid = true;
                            _logger.Debug("File lookup is success");
                        }

                        break;
                }
            }

            #endregion Ribbon Callbacks

            #region Event handling

            protected override void InspectorWrapper_Activate()
            {
                // The subject is read only before the first activation, so a type or number the
                // user changed is kept when the inspector is activated again.
                if (!_activated)
                {
                    ReadFileFromSubject();
                }

                base.InspectorWrapper_Activate();
            }

            protected override void InspectorWrapper_Close()
            {
                // The mail reference is dropped before the base close runs.
                Mail = null;
                base.InspectorWrapper_Close();
            }

            #endregion Event handling
        }

    }
}
