// Example for 021 (README): Outlook's part, played over the Outlook stand-in. The VSTO runtime starts the add-in,
// windows open on mails, an appointment and a task, ribbon buttons are clicked, a mail is sent and one received, a
// task is saved and the add-in is shut down. No SolriVex client is installed here, so nothing reaches one.
using System.IO;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn;
using SolriVex.PracticeManagement.OutlookAddIn.Common;
using Core = Microsoft.Office.Core;

class Host : IServiceProvider
{
    public Application Outlook = new Application();
    public object GetService(Type type) { return type == typeof(Application) ? Outlook : null; }
}

class RibbonUI : Core.IRibbonUI
{
    public int Invalidations;
    public void Invalidate() { Invalidations++; }
    public void InvalidateControl(string id) { Invalidations++; }
}

class Control : Core.IRibbonControl
{
    public Control(string id, object context) { Id = id; Context = context; }
    public string Id { get; private set; }
    public object Context { get; private set; }
}

// The server the desktop client's setup records in the add-in locations file (under APPDATA).
Environment.SetEnvironmentVariable("APPDATA", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "outlook-addin-example")).FullName + "/");
new LMAdminManagerConfigWriter().SetConfigRecordLocal("PracticeManagement Production", "/opt/SolriVex/Client", "tcp://127.0.0.1:8086/");

// Outlook opens its main window and the VSTO runtime starts the add-in.
var host = new Host();
var outlook = host.Outlook;
var explorer = outlook.Explorers.Add(outlook.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderInbox));
IEntryPoint addIn = new ThisAddIn(new Factory(), host);
addIn.Initialize();
addIn.InitializeDataBindings();
addIn.FinishInitialization();
Console.WriteLine("automation object: " + addIn.RequestComAddInAutomationService().GetType().Name);
var ribbon = (RibbonManager)addIn.CreateRibbonExtensibilityObject();
foreach (var id in new[] { "Microsoft.Outlook.Explorer", "Microsoft.Outlook.Mail.Compose", "Microsoft.Outlook.Mail.Read", "Microsoft.Outlook.Appointment" })
    Console.WriteLine(id + ": " + ribbon.GetCustomUI(id).Length + " characters of ribbon XML");
var ui = new RibbonUI();
ribbon.Ribbon_Load(ui);
explorer.Activate();
Console.WriteLine("tab " + ribbon.TabGetSolriVexLabel(new Control("tabSolriVex", explorer)) + ", invalidated " + ui.Invalidations
    + ", default server " + ribbon.DropDown_GetItemLabel(new Control("cboDefaultServer", explorer), ribbon.DropDown_GetSelectedItemIndex(new Control("cboDefaultServer", explorer))));

// A new mail in a compose window.
var mail = (MailItem)outlook.CreateItem(OlItemType.olMailItem);
mail.Subject = "Re: matter 1234 settlement";
var compose = outlook.Inspectors.Add(mail);
compose.Activate();
Console.WriteLine("compose: " + ribbon.LabelControl_GetLabel(new Control("labelDisabledMessage", compose))
    + "; file group shown " + ribbon.Group_GetVisible(new Control("groupFile", compose)));

// Sending it files it in Sent Items. A mail arrives in the Inbox (Outlook's part delivers it: the stand-in has no mail
// server) and opens in a read window.
mail.Send();
compose.Close(OlInspectorClose.olDiscard);
var sentItems = outlook.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderSentMail).Items;
var received = (MailItem)outlook.CreateItem(OlItemType.olMailItem);
received.Subject = "Your offer";
received.SenderName = "Jones Legal";
received.Deliver();
Console.WriteLine("sent: " + mail.Sent + ", in Sent Items " + sentItems.Count + "; received in the Inbox "
    + outlook.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderInbox).Items.Count);
var read = outlook.Inspectors.Add(received);
read.Activate();
Console.WriteLine("read: server " + ribbon.DropDown_GetItemLabel(new Control("serverComboBox", read), ribbon.DropDown_GetSelectedItemIndex(new Control("serverComboBox", read)))
    + ", " + ribbon.Button_GetLabel(new Control("connectToFileButton", read)) + " " + ribbon.EditBox_GetText(new Control("fileNoEditBox", read))
    + ", description '" + ribbon.EditBox_GetText(new Control("txtFileDescription", read)) + "' (no client connected)");
read.Close(OlInspectorClose.olDiscard);

// An appointment associated with the server as a court appointment.
var appointment = (AppointmentItem)outlook.CreateItem(OlItemType.olAppointmentItem);
appointment.Subject = "Hearing";
var appointmentWindow = outlook.Inspectors.Add(appointment);
appointmentWindow.Activate();
Console.WriteLine("appointment details shown " + ribbon.Group_GetVisible(new Control("detailsGroup", appointmentWindow)));
ribbon.DropDown_OnAction(new Control("serverDropDown", appointmentWindow), "", 1);
ribbon.Button_OnAction(new Control("serverAssociateButton", appointmentWindow));
ribbon.DropDown_OnAction(new Control("typeDropDown", appointmentWindow), "", 3);
ribbon.EditBox_OnChange(new Control("judgeEditBox", appointmentWindow), "Smith J");
Console.WriteLine("court details shown " + ribbon.Group_GetVisible(new Control("courtDetailsGroup", appointmentWindow)));
appointmentWindow.Close(OlInspectorClose.olSave);
Console.WriteLine("appointment saved " + appointment.Saved + ": server " + appointment.UserProperties.Find("SolriVexAppServiceName", null).Value
    + ", type " + appointment.UserProperties.Find("SolriVexType", null).Value + ", judge " + appointment.UserProperties.Find("SolriVexJudge", null).Value);

// A task loaded in its window with the add-in's form region, then saved.
var task = (TaskItem)outlook.CreateItem(OlItemType.olTaskItem);
task.Subject = "Call the client";
var taskWindow = outlook.Inspectors.Add(task);
IFormRegionFactory regions = new SeparateRegionTaskItem.SeparateRegionTaskItemFactory();
if (regions.IsDisplayedForItem(task, OlFormRegionMode.olFormRegionCompose, OlFormRegionSize.olFormRegionTypeSeparate))
    ((IFormRegion)regions.CreateFormRegion(new FormRegion(taskWindow))).BeforeFormRegionShow();
Console.WriteLine("task region: " + regions.Manifest.FormRegionName);
task.Body = "About the settlement";
task.DueDate = DateTime.Today.AddDays(1);
task.Save();
Console.WriteLine("task saved " + task.Saved + ", in Tasks " + outlook.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderTasks).Items.Count);

// Outlook closes.
addIn.OnShutdown();
outlook.Quit();
Console.WriteLine("shut down");
