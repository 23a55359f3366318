/*
 * Drives the ribbon shown in an Outlook mail compose window. The constructor wraps the current
 * mail and loads its entity list only for associated items whose `DataVersion` is "1.0". A
 * non-empty entity list then takes over the file fields shown on the ribbon. Button clicks are
 * sent to helpers; each gets a client instance for the wrapper, calls the add-in entry point, and
 * turns any exception into an error dialog. The safe-mode flag passed in at construction disables
 * the insert-variable button and the process-MTM check box.
 */
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Wrappers.Helpers;
using SolriVex.PracticeManagement.OutlookAddIn.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Classes;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn.Wrappers
{
  public class InspectorWrapperMailCompose : InspectorWrapper
  {
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Fixed for the whole life of this window's wrapper.
    /// </summary>
    private readonly bool _safeModeAtStartup;
    private List<SolriVex.PracticeManagement.OutlookAddIn.Common.EmailEntity> _mailEntities;
    private MailItemWrapper _mailWrapper;

    public MailItem Mail { get; set; }

    public InspectorWrapperMailCompose(Inspector inspector, bool safeModeAtStartup)
      : base(inspector)
    {
      _safeModeAtStartup = safeModeAtStartup;
      Mail = inspector.CurrentItem as MailItem;
      _logger.Debug("Got the Mail object");
      _mailWrapper = new MailItemWrapper(Mail);
      _logger.Debug("Got the MailItemWrapper object");
      if (_mailWrapper.IsSolriVexItem && _mailWrapper.DataVersion == "1.0")
      {
        _mailEntities = _mailWrapper.GetEntities();
        _logger.Debug(string.Format("Got {0} entities from mail", _mailEntities.Count));
      }
      else
        _mailEntities = new List<SolriVex.PracticeManagement.OutlookAddIn.Common.EmailEntity>();
    }

    private void AddBringUp()
    {
      try
      {
        ClientInstance clientInstance = Globals.ThisAddIn.GetClientInstance(_mailWrapper);
        _logger.Debug("Got client Instance");
        // Uses the wrapper's file indicator and number, with an empty third argument.
        clientInstance.AddInEntryPoint.AddBringup(_mailWrapper.FileInd, _mailWrapper.FileNo, "");
        _logger.Debug(string.Format("Created Bringup for {0}{1}", _mailWrapper.FileInd, _mailWrapper.FileNo));
      }
      catch (System.Exception ex)
      {
        Common.Globals.ShowError("Error adding bring-up", ex);
      }
    }

    private void InsertClause()
    {
      try
      {
        // Only a Word editor offers the selection and header-focus checks used below. Any other
        // editor just gets an info message.
        if (Inspector.IsWordMail())
        {
          Microsoft.Office.Interop.Word.Document wordEditor = (Microsoft.Office.Interop.Word.Document) Inspector.WordEditor;
          ClientInstance clientInstance = Globals.ThisAddIn.GetClientInstance(_mailWrapper);
          _logger.Debug("Got client Instance");
          string str = clientInstance.AddInEntryPoint.StandardClause();
          _logger.Debug("Got the clause");
          // An empty clause inserts nothing.
          if (str.Length > 0)
          {
            // With focus in the mail header, the text is appended to the subject and the item is
            // saved before and after. Otherwise it goes after the selection.
            if (wordEditor.Application.FocusInMailHeader)
            {
              if (Inspector.CurrentItem is MailItem currentItem)
              {
                _mailWrapper.OutlookMailItem.Save();
                currentItem.Subject = currentItem.Subject + str;
                _mailWrapper.OutlookMailItem.Save();
                _logger.Debug("Added clause to subject");
              }
            }
            else
            {
              wordEditor.Application.Selection.InsertAfter(str);
              // Collapses the selection to its end, leaving the cursor after the inserted text.
              wordEditor.Application.Selection.Start = wordEditor.Application.Selection.End;
              _logger.Debug("Added clause to body");
            }
          }
        }
        else
          Common.Globals.ShowInfo("Can not insert clause, chosen editor is not MS Word.");
      }
      catch (System.Exception ex)
      {
        Common.Globals.ShowError("Error inserting clause", ex);
      }
    }

    /// <summary>
    /// Works like `InsertClause`, except the text comes from `InsertVariable` using the wrapper's
    /// template.
    /// </summary>
    private void InsertVariable()
    {
      try
      {
        if (Inspector.IsWordMail())
        {
          Microsoft.Office.Interop.Word.Document wordEditor = (Microsoft.Office.Interop.Word.Document) Inspector.WordEditor;
          ClientInstance clientInstance = Globals.ThisAddIn.GetClientInstance(_mailWrapper);
          _logger.Debug("Got client Instance");
          string str = clientInstance.AddInEntryPoint.InsertVariable(_mailWrapper.Template);
          _logger.Debug("Got the variable");
          if (str.Length > 0)
          {
            if (wordEditor.Application.FocusInMailHeader)
            {
              if (Inspector.CurrentItem is MailItem currentItem)
              {
                _mailWrapper.OutlookMailItem.Save();
                currentItem.Subject = currentItem.Subject + str;
                _mailWrapper.OutlookMailItem.Save();
                _logger.Debug("Added variable to subject");
              }
            }
            else
            {
              wordEditor.Application.Selection.InsertAfter(str);
              wordEditor.Application.Selection.Start = wordEditor.Application.Selection.End;
              _logger.Debug("Added variable to body");
            }
          }
        }
        else
          Common.Globals.ShowInfo("Can not insert variable, chosen editor is not MS Word.");
      }
      catch (System.Exception ex)
      {
        Common.Globals.ShowError("Error inserting variable", ex);
      }
    }

    private void FolioAttachments()
    {
      try
      {
        ClientInstance clientInstance = Globals.ThisAddIn.GetClientInstance(_mailWrapper);
        _logger.Debug("Got client Instance");
        // Copied into a local because a property cannot be passed by `ref`.
        MailItem oitem = Mail;
        clientInstance.AddInEntryPoint.DisplayFolioAttachments(ref oitem);
        _logger.Debug("DisplayFolioAttachments method called");
      }
      catch (System.Exception ex)
      {
        Common.Globals.ShowError("Error adding folio attachment", ex);
      }
    }

    private void AddressBook()
    {
      try
      {
        // Local copy for the same `ref` reason as in `FolioAttachments`.
        MailItem oitem = Mail;
        ClientInstance clientInstance = Globals.ThisAddIn.GetClientInstance(_mailWrapper);
        _logger.Debug("Got client Instance");
        clientInstance.AddInEntryPoint.DisplayAddressBook(ref oitem);
        _logger.Debug("AddressBook displayed");
      }
      catch (System.Exception ex)
      {
        Common.Globals.ShowError("Error opening address book", ex);
      }
    }

    public override void Button_OnAction(IRibbonControl control)
    {
      // Unknown button ids are ignored.
      switch (control.Id)
      {
        case "buttonAddBringup":
          AddBringUp();
          break;
        case "buttonInsertClause":
          InsertClause();
          break;
        case "buttonInsertVariable":
          InsertVariable();
          break;
        case "buttonFolioAttachments":
          FolioAttachments();
          break;
        case "buttonAddressBook":
          AddressBook();
          break;
      }
    }

    public override bool Button_GetEnabled(IRibbonControl control)
    {
      string id = control.Id;
      if (id != null)
      {
        if (id == "buttonFolioAttachments")
          return _mailWrapper.IsSolriVexItem && !_mailWrapper.SMS;
        if (id == "buttonAddBringup")
          return _mailWrapper.IsSolriVexItem && _mailWrapper.FileInd.ToUpper() == "M" && _mailWrapper.FileNo > -1;
        if (id == "buttonInsertVariable")
          return !_safeModeAtStartup;
      }
      // Every other button, including unknown ids, is enabled.
      return true;
    }

    public override bool CheckBox_GetPressed(IRibbonControl control)
    {
      switch (control.Id)
      {
        case "checkBoxFolioCreate":
          // All four check boxes read as unpressed for unassociated items.
          return _mailWrapper.IsSolriVexItem && _mailWrapper.FolioCreate;
        case "checkBoxFolioImportant":
          return _mailWrapper.IsSolriVexItem && _mailWrapper.FolioImportant;
        case "checkBoxFolioDiscoverable":
          return _mailWrapper.IsSolriVexItem && _mailWrapper.FolioDiscoverable;
        case "checkBoxProcessMTM":
          return _mailWrapper.IsSolriVexItem && _mailWrapper.ProcessMTM;
        default:
          return false;
      }
    }

    public override void CheckBox_OnAction(IRibbonControl control, bool isChecked)
    {
      switch (control.Id)
      {
        case "checkBoxFolioCreate":
          _mailWrapper.FolioCreate = isChecked;
          // Unchecking create also clears important and discoverable. Both are redrawn because
          // their enabled state depends on `FolioCreate`.
          if (!isChecked)
          {
            _mailWrapper.FolioImportant = false;
            _mailWrapper.FolioDiscoverable = false;
          }
          Globals.ThisAddIn.RibbonInvalidateControl("checkBoxFolioImportant");
          Globals.ThisAddIn.RibbonInvalidateControl("checkBoxFolioDiscoverable");
          break;
        case "checkBoxFolioImportant":
          _mailWrapper.FolioImportant = isChecked;
          break;
        case "checkBoxFolioDiscoverable":
          _mailWrapper.FolioDiscoverable = isChecked;
          break;
        case "checkBoxProcessMTM":
          _mailWrapper.ProcessMTM = isChecked;
          break;
      }
    }

    public override bool CheckBox_GetEnabled(IRibbonControl control)
    {
      switch (control.Id)
      {
        case "checkBoxFolioImportant":
        case "checkBoxFolioDiscoverable":
          return _mailWrapper.IsSolriVexItem && _mailWrapper.FolioCreate;
        case "checkBoxProcessMTM":
          return !_safeModeAtStartup;
        default:
          return true;
      }
    }

    public override string EditBox_GetText(IRibbonControl control)
    {
      switch (control.Id)
      {
        case "editBoxFileInd":
          // Entities take priority. For example, entities with file numbers 101 and 205 show
          // "Entity" here and "101, 205" in the number box.
          return _mailEntities.Count > 0 ? "Entity" : (_mailWrapper.IsSolriVexItem ? FileIndHelper.CharacterToDescription(_mailWrapper.FileInd) : string.Empty);
        case "editBoxFileNo":
          if (_mailEntities.Count > 0)
            return string.Join<int>(", ", _mailEntities.Select(m => m.FileNo));
          // A negative file number shows an empty box.
          return _mailWrapper.IsSolriVexItem && _mailWrapper.FileNo > -1 ? _mailWrapper.FileNo.ToString() : "";
        case "editBoxServer":
          return !_mailWrapper.IsSolriVexItem ? string.Empty : _mailWrapper.AppServiceName;
        default:
          return string.Empty;
      }
    }

    public override string EditBox_GetSuperTip(IRibbonControl control)
    {
      // Only the server box on an associated item has a super tip.
      return !(control.Id == "editBoxServer") || !_mailWrapper.IsSolriVexItem ? string.Empty : "This mail item is associated with the server: " + _mailWrapper.AppServiceName;
    }

    public override bool Group_GetVisible(IRibbonControl control)
    {
      // `groupDisabled` is shown exactly when every other group is hidden: when the item is
      // unassociated or its version is not "1.0".
      return control.Id == "groupDisabled" ? !_mailWrapper.IsSolriVexItem || _mailWrapper.DataVersion != "1.0" : _mailWrapper.IsSolriVexItem && _mailWrapper.DataVersion == "1.0";
    }

    public override string LabelControl_GetLabel(IRibbonControl control)
    {
      if (control.Id == "labelDisabledMessage")
      {
        // Gives the reason the disabled group is showing; otherwise the label is empty.
        if (!_mailWrapper.IsSolriVexItem)
          return "Mail item is not associated with SolriVex";
        if (_mailWrapper.DataVersion != "1.0")
          return "Invalid version detected, expected " + "1.0" + ", received " + _mailWrapper.DataVersion;
      }
      return string.Empty;
    }

    protected override void InspectorWrapper_Close()
    {
      // Drops the references to the mail and its wrapper before the base close runs.
      Mail = null;
      _mailWrapper = null;
      base.InspectorWrapper_Close();
    }
  }
}
