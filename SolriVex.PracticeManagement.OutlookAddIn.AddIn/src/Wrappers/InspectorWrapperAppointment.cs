/*
 * Drives the ribbon shown in an Outlook appointment window. Each ribbon callback switches on the
 * control id, reads or writes the appointment's custom properties through `_appointmentWrapper`,
 * and then asks the add-in to redraw the controls that depend on the change. Between callbacks the
 * class keeps the chosen server name and the last file validation result, which `ValidateFile`
 * caches as a flag and a description. Picking a server only records the choice; the item is
 * associated with that server only when the associate button is pressed, which then redraws the
 * whole ribbon.
 */
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Wrappers.Helpers;
using SolriVex.PracticeManagement.OutlookAddIn.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Classes;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn.Wrappers
{
  public class InspectorWrapperAppointment : InspectorWrapper
  {
    /// <summary>
    /// Supplies the labels and indexes for the server drop-down.
    /// </summary>
    private SolriVex.PracticeManagement.OutlookAddIn.AddIn.Wrappers.Helpers.ServerDropDownHelper _serverHelper;
    private List<string> _typeDropDownValues;
    private List<string> _fileTypeDropDownValues;
    /// <summary>
    /// Null means no server has been picked yet, so `DropDown_GetSelectedItemIndex` works it out
    /// from the item or the helper. The refresh button sets it back to null.
    /// </summary>
    private string _selectedServerName;
    /// <summary>
    /// `_fileValid` and `_fileDescription` cache the last `ValidateFile` result. The description is
    /// what `fileNoDescEditBox` shows.
    /// </summary>
    private bool _fileValid;
    private string _fileDescription;
    private SolriVex.PracticeManagement.OutlookAddIn.Common.AppointmentItemWrapper _appointmentWrapper;

    public AppointmentItem Appointment { get; private set; }

    public InspectorWrapperAppointment(Inspector inspector)
      : base(inspector)
    {
      _serverHelper = new SolriVex.PracticeManagement.OutlookAddIn.AddIn.Wrappers.Helpers.ServerDropDownHelper();
      _typeDropDownValues = new List<string>();
      _fileTypeDropDownValues = new List<string>();
      _fileDescription = "";
      // The `as` cast leaves `Appointment` null when the current item is not an `AppointmentItem`.
      Appointment = inspector.CurrentItem as AppointmentItem;
      _appointmentWrapper = new SolriVex.PracticeManagement.OutlookAddIn.Common.AppointmentItemWrapper(Appointment);
      // The drop-down indexes map straight onto these lists, so their order matters. Index 0
      // ("General") is also used when the stored type is not in the list.
      _typeDropDownValues.Add("General");
      _typeDropDownValues.Add("Leave Applied");
      _typeDropDownValues.Add("Training");
      _typeDropDownValues.Add("Court");
      // "None" at index 0 is shown for every file indicator other than "M".
      _fileTypeDropDownValues.Add("None");
      _fileTypeDropDownValues.Add("Matter");
    }

    /// <summary>
    /// Returns true only when the item is associated, has a service name, a client instance is
    /// obtained and the entry point accepts the file. Every other outcome clears the cached flag
    /// and description. `onlyIfAlreadyConnected` is passed through to `GetClientInstance`.
    /// </summary>
    private bool ValidateFile(bool onlyIfAlreadyConnected = false)
    {
      Trace.WriteLine("InspectorWrapperAppointment ValidateFile");
      bool flag;
      try
      {
        ClientInstance clientInstance;
        if (_appointmentWrapper.IsSolriVexItem && !string.IsNullOrEmpty(_appointmentWrapper.AppServiceName) && (clientInstance = Globals.ThisAddIn.GetClientInstance(_appointmentWrapper.AppServiceName, onlyIfAlreadyConnected)) != null)
        {
          bool fileFlag = false;
          string fileMessage = "";
          string description = "";
          // The chained assignment stores the entry point's answer both in the cache and in the
          // return value. `fileFlag` and `fileMessage` are not used afterwards.
          flag = _fileValid = clientInstance.AddInEntryPoint.ValidateFile(_appointmentWrapper.FileInd, _appointmentWrapper.FileNo.ToString(), ref description, ref fileFlag, ref fileMessage);
          _fileDescription = description;
        }
        else
        {
          _fileValid = false;
          _fileDescription = string.Empty;
          flag = false;
        }
        // Skipped when an exception is thrown, so the catch path clears the cache without
        // redrawing the description box.
        Globals.ThisAddIn.RibbonInvalidateControl("fileNoDescEditBox");
      }
      catch (System.Exception ex)
      {
        Common.Globals.ShowError("Error validating file", ex);
        _fileValid = false;
        _fileDescription = "";
        flag = false;
      }
      return flag;
    }

    protected override void InspectorWrapper_Activate()
    {
      if (!_activated)
      {
        // Runs only while `_activated` is false and before the base activation. It passes true so
        // validation uses an existing connection only.
        ValidateFile(true);
      }
      base.InspectorWrapper_Activate();
    }

    public override int DropDown_GetItemCount(IRibbonControl control)
    {
      switch (control.Id)
      {
        case "serverDropDown":
          return _serverHelper.GetItemCount();
        case "typeDropDown":
          return _typeDropDownValues.Count;
        case "fileIndDropDown":
          return _fileTypeDropDownValues.Count;
        default:
          // Unknown drop-down ids report no items.
          return 0;
      }
    }

    public override string DropDown_GetItemLabel(IRibbonControl control, int index)
    {
      switch (control.Id)
      {
        case "serverDropDown":
          string itemLabel = _serverHelper.GetItemLabel(index);
          // Marks the item's own server. For example, an item associated with "ServerA" lists it
          // as "* ServerA".
          if (_appointmentWrapper.IsSolriVexItem && !string.IsNullOrEmpty(itemLabel) && !string.IsNullOrEmpty(_appointmentWrapper.AppServiceName) && itemLabel == _appointmentWrapper.AppServiceName)
            itemLabel = "* " + itemLabel;
          return itemLabel;
        case "typeDropDown":
          return _typeDropDownValues[index];
        case "fileIndDropDown":
          return _fileTypeDropDownValues[index];
        default:
          return string.Empty;
      }
    }

    public override int DropDown_GetSelectedItemIndex(IRibbonControl control)
    {
      switch (control.Id)
      {
        case "serverDropDown":
          int num = 0;
          // If no server has been chosen, the item's stored service name is tried first. A result
          // of 0 falls back to the helper's own selected index.
          if (_selectedServerName == null)
          {
            if (_appointmentWrapper.IsSolriVexItem && !string.IsNullOrEmpty(_appointmentWrapper.AppServiceName))
              num = _serverHelper.GetIndexOf(_appointmentWrapper.AppServiceName);
            if (num == 0)
              num = _serverHelper.GetSelectedItemIndex();
          }
          else
            num = _serverHelper.GetIndexOf(_selectedServerName);
          // The resolved label is stored so that later calls and the associate button use the same
          // server.
          _selectedServerName = _serverHelper.GetItemLabel(num);
          return num;
        case "fileIndDropDown":
          // "M" maps to the index of "Matter" (1). Any other indicator maps to "None" (0).
          return !(_appointmentWrapper.FileInd == "M") ? 0 : _fileTypeDropDownValues.IndexOf("Matter");
        case "typeDropDown":
          int num2 = _typeDropDownValues.IndexOf(_appointmentWrapper.Type);
          // An empty or unknown type gives -1 from `IndexOf`, which becomes 0.
          if (num2 < 0)
            num2 = 0;
          return num2;
        default:
          return 0;
      }
    }

    public override void DropDown_OnAction(IRibbonControl control, string itemID, int itemIndex)
    {
      switch (control.Id)
      {
        case "typeDropDown":
          _appointmentWrapper.Type = _typeDropDownValues[itemIndex];
          // Leaving "Court" clears the court fields and redraws their boxes. The court group is
          // redrawn either way so that `Group_GetVisible` is asked again.
          if (_appointmentWrapper.Type != "Court")
          {
            _appointmentWrapper.Judge = "";
            _appointmentWrapper.Parties = "";
            _appointmentWrapper.Barrister = "";
            Globals.ThisAddIn.RibbonInvalidateControl("judgeEditBox");
            Globals.ThisAddIn.RibbonInvalidateControl("partiesEditBox");
            Globals.ThisAddIn.RibbonInvalidateControl("barristerEditBox");
          }
          Globals.ThisAddIn.RibbonInvalidateControl("courtDetailsGroup");
          break;
        case "serverDropDown":
          // Only records the choice; nothing is written to the item here.
          _selectedServerName = _serverHelper.GetItemLabel(itemIndex);
          break;
        case "fileIndDropDown":
          if (_fileTypeDropDownValues[itemIndex] == "Matter")
            _appointmentWrapper.FileInd = "M";
          else
            _appointmentWrapper.FileInd = "";
          // A change of file type drops the file number and the cached validation. The redraws
          // then refresh the number, description and buttons, whose enabled state depends on
          // `FileInd`.
          _appointmentWrapper.FileNo = 0;
          _fileValid = false;
          _fileDescription = string.Empty;
          Globals.ThisAddIn.RibbonInvalidateControl("fileNoEditBox");
          Globals.ThisAddIn.RibbonInvalidateControl("fileLookupButton");
          Globals.ThisAddIn.RibbonInvalidateControl("fileNoDescEditBox");
          Globals.ThisAddIn.RibbonInvalidateControl("connectToFileButton");
          break;
      }
    }

    public override void Button_OnAction(IRibbonControl control)
    {
      string id = control.Id;
      if (id == "serverRefreshButton")
      {
        // Clearing the choice makes the next selected-index query work it out again.
        _selectedServerName = null;
        Globals.ThisAddIn.RibbonInvalidateControl("serverDropDown");
      }
      else if (id == "serverAssociateButton")
      {
        // An empty choice removes the association. Otherwise the item gets the server name, a new
        // GUID item id on every association, and default values.
        if (string.IsNullOrEmpty(_selectedServerName))
        {
          _appointmentWrapper.ClearProperties();
        }
        else
        {
          _appointmentWrapper.AppServiceName = _selectedServerName;
          _appointmentWrapper.ItemID = Guid.NewGuid().ToString();
          _appointmentWrapper.SetDefaults();
        }
        // Redraws the whole ribbon because group visibility depends on `IsSolriVexItem`.
        Globals.ThisAddIn.RibbonInvalidate();
      }
      else if (id == "locationLookupButton")
      {
        ClientInstance clientInstance = Globals.ThisAddIn.GetClientInstance(_appointmentWrapper.AppServiceName, false);
        string str1 = string.Empty;
        string str2 = string.Empty;
        // A false return means nothing was picked, and the location is left as it is. Only the
        // second returned string is written to the item.
        if (!clientInstance.AddInEntryPoint.AppointmentLocationLookup(ref str1, ref str2))
          return;
        _appointmentWrapper.AppointmentItem.Location = str2;
      }
      else if (id == "fileLookupButton")
      {
        ClientInstance clientInstance = Globals.ThisAddIn.GetClientInstance(_appointmentWrapper.AppServiceName, false);
        int num;
        // "M" uses the matter lookup and "Q" the new client enquiry lookup. Other indicators do
        // nothing, and a result of 0 or less counts as no selection.
        if (_appointmentWrapper.FileInd == "M")
        {
          num = clientInstance.AddInEntryPoint.MatterLookup("Matter");
          if (num <= 0)
            return;
          _appointmentWrapper.FileNo = num;
          ValidateFile();
          Globals.ThisAddIn.RibbonInvalidateControl("fileNoEditBox");
          Globals.ThisAddIn.RibbonInvalidateControl("fileNoDescEditBox");
        }
        else
        {
          if (!(_appointmentWrapper.FileInd == "Q"))
            return;
          int num2 = clientInstance.AddInEntryPoint.NewClientEnquiryLookup();
          if (num2 <= 0)
            return;
          _appointmentWrapper.FileNo = num2;
          ValidateFile();
          Globals.ThisAddIn.RibbonInvalidateControl("fileNoEditBox");
          Globals.ThisAddIn.RibbonInvalidateControl("fileNoDescEditBox");
        }
      }
      else
      {
        if (!(id == "connectToFileButton"))
          return;
        // Passes the stored service name, indicator and number as text.
        AddInHelper.ShowFile(_appointmentWrapper.AppServiceName, _appointmentWrapper.FileInd, _appointmentWrapper.FileNo.ToString());
      }
    }

    public override bool Button_GetEnabled(IRibbonControl control)
    {
      switch (control.Id)
      {
        case "fileLookupButton":
        case "connectToFileButton":
          // Upper-cases the indicator first, so "m" also enables these buttons.
          return _appointmentWrapper.IsSolriVexItem && _appointmentWrapper.FileInd.ToUpper() == "M";
        default:
          return true;
      }
    }

    public override void EditBox_OnChange(IRibbonControl control, string text)
    {
      switch (control.Id)
      {
        case "fileNoEditBox":
          // Non-numeric text such as "12a" stores 0; "1234" stores 1234. Validation then runs
          // either way.
          if (int.TryParse(text, out int result))
            _appointmentWrapper.FileNo = result;
          else
            _appointmentWrapper.FileNo = 0;
          ValidateFile();
          Globals.ThisAddIn.RibbonInvalidateControl("fileNoDescEditBox");
          break;
        case "judgeEditBox":
          _appointmentWrapper.Judge = text;
          break;
        case "partiesEditBox":
          _appointmentWrapper.Parties = text;
          break;
        case "barristerEditBox":
          _appointmentWrapper.Barrister = text;
          break;
      }
    }

    public override string EditBox_GetText(IRibbonControl control)
    {
      string id = control.Id;
      if (id == "fileNoDescEditBox")
        return _fileDescription;
      if (id != null)
      {
        if (!(id == "fileNoEditBox"))
        {
          if (!(id == "judgeEditBox"))
          {
            if (!(id == "partiesEditBox"))
            {
              if (id == "barristerEditBox")
                return !_appointmentWrapper.IsSolriVexItem ? "" : _appointmentWrapper.Barrister;
            }
            else
              return !_appointmentWrapper.IsSolriVexItem ? "" : _appointmentWrapper.Parties;
          }
          else
            return !_appointmentWrapper.IsSolriVexItem ? "" : _appointmentWrapper.Judge;
        }
        else
          return !_appointmentWrapper.IsSolriVexItem ? "" : _appointmentWrapper.FileNo.ToString();
      }
      return string.Empty;
    }

    public override bool EditBox_GetEnabled(IRibbonControl control)
    {
      // Only `fileNoEditBox` can be disabled: it needs an associated item with a non-empty file
      // indicator.
      return !(control.Id == "fileNoEditBox") || _appointmentWrapper.IsSolriVexItem && !(_appointmentWrapper.FileInd == "");
    }

    public override string EditBox_GetScreenTip(IRibbonControl control)
    {
      // Only defers to the base class.
      return base.EditBox_GetScreenTip(control);
    }

    public override bool Group_GetVisible(IRibbonControl control)
    {
      switch (control.Id)
      {
        case "serverGroup":
          return true;
        case "detailsGroup":
        case "fileInfoGroup":
          return _appointmentWrapper.IsSolriVexItem;
        case "courtDetailsGroup":
          // Shown only when the stored type is exactly "Court".
          return _appointmentWrapper.IsSolriVexItem && _appointmentWrapper.Type == "Court";
        default:
          return true;
      }
    }
  }
}
