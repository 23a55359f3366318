using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using SolriVex.DMS.Tests;
using SolriVex.DocumentManagement.Models;
using SolriVex.PracticeManagement.ApplicationService.Query;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn;
using SolriVex.PracticeManagement.OutlookAddIn.Common;
using Xunit;
using Forms = System.Windows.Forms;

namespace SolriVex.PracticeManagement.OutlookAddIn.Tests
{
    /// <summary>
    /// The add-in's jobs through its client: the add-in started as the VSTO runtime starts it over the stand-in
    /// Outlook, its client loaded from this folder as ClientInstanceBroker loads it (in an application domain of its
    /// own) over the SQL stand-in, the session begun with a login token the application service made; documents go
    /// to the served DMS service (the server's default).
    /// </summary>
    [Collection("Outlook")]
    public class ClientTests : IClassFixture<DmsServiceFixture>, IDisposable
    {
        private const string Server = "PracticeManagement Production";
        private const string User = "I38U";
        private static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(ClientTests).Assembly.CodeBase).LocalPath);
        private readonly SqlServerFixture _db;
        private readonly DmsServiceFixture _dms;
        private readonly string _appData = Environment.GetEnvironmentVariable("APPDATA");

        public ClientTests(DmsServiceFixture dms)
        {
            _dms = dms;
            _db = dms.Db;
            // The client's application domain reads ApplicationService.config beside its own SolriVex.Sql.dll.
            var config = Path.Combine(Path.GetDirectoryName(typeof(SolriVex.Sql.SqlManager).Assembly.Location), "ApplicationService.config");
            if (config != Path.Combine(Bin, "ApplicationService.config"))
                File.Copy(config, Path.Combine(Bin, "ApplicationService.config"), true);
            // The application service, its client and the DMS service check each other's login tokens with one machine
            // key, the DMS service's; Mono reads a domain's web settings, where no program started it, from
            // System.Web.dll.config in its base folder (both domains' here).
            var service = XDocument.Load(Path.Combine(Bin, "../../../../SolriVex.DMS/src/web.config"));
            File.WriteAllText(Path.Combine(Bin, "System.Web.dll.config"), new XElement("configuration", new XElement("system.web",
                service.Descendants("machineKey").Single())).ToString());
            Environment.SetEnvironmentVariable("APPDATA", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "i38-outlook")).FullName + "/");
            new LMAdminManagerConfigWriter().SetConfigRecordLocal(Server, Bin, "tcp://127.0.0.1/");
            _db.Execute("INSERT OR IGNORE INTO Resources (re_res_no, re_descript, re_sync_emails, re_system_access) VALUES ('I38U', 'Una User', 'B', 'P'), ('I38V', 'Vic Clerk', '', 'P')");
            _db.Execute("INSERT OR IGNORE INTO Security (sec_user_id, sec_type, sec_program) VALUES ('I38U', 'S', 'A')");
            _db.Execute("INSERT OR IGNORE INTO Matter (cma_matter, cma_desc, cma_sec_level, cma_scale, cma_chg_type, cma_work_typ, cma_client) VALUES "
                + "(38001, 'Smith purchase', 'A', 'S38', 'T', 'L38', ''), (38002, 'Jones lease', 'A', 'S38', 'T', 'L38', 'I38C1'), (38003, 'Private', 'Z', 'S38', 'T', '', '')");
            _db.Execute("INSERT OR IGNORE INTO Client (cm_client_no, cm_file_no, cm_sname, cm_email_address) VALUES ('I38C1', 38101, 'Jones', 'jones@example.com')");
            _db.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Descript, par_visible, Par_Flag, par_details_1, par_details7, Par_Acct1, Par_Num1, Par_Num2, Par_Num3, Par_Date) VALUES "
                + "('00', 'ORG', 'Test firm', 'Y', 'N', '0', 'LIT,RF', '123456', 2, 0, 1, '2099-01-01 00:00:00.000'), ('00', 'EMAILSYNC', 'Mail kept in step', 'Y', 'Y', '', '', '', 0, 0, 0, NULL), "
                + "('00', 'EMAILCOST', 'EML', 'Y', '', '', '', '', 0, 0, 0, NULL), ('AC', 'EML', 'E-mail', 'Y', '', '', '', '', 0, 0, 0, NULL), "
                + "('AC', 'PHN', 'Telephone call', 'Y', '', '', '', '', 0, 0, 0, NULL), ('TM', 'L38', 'Litigation', 'Y', '', '', '', '', 0, 0, 0, NULL), "
                + "('LO', 'SC1', 'Supreme Court', 'Y', '', '', '', '', 0, 0, 0, NULL), ('SC', 'WP', 'Without prejudice', 'Y', '', 'This letter is written without prejudice.', '', '', 0, 0, 0, NULL)");
            _db.Execute("INSERT OR IGNORE INTO Matter_Events (mpd_ID, mpd_type, mpd_event, mpd_desc) VALUES (38001, 'L38', 'E1', 'Pleadings'), (38002, 'L38', 'E2', 'Discovery')");
            _db.Execute("INSERT OR IGNORE INTO Matter_Event_Tasks (met_ID, met_type, met_event, met_task, met_desc) VALUES (38001, 'L38', 'E1', 'T1', 'Draft defence'), (38002, 'L38', 'E2', 'T2', 'List documents')");
            _db.Execute("INSERT OR IGNORE INTO ChargeRates (mrc_id, mrc_scale, mrc_act_code, mrc_rate, mrc_scale_rate) VALUES (38001, 'S38', 'EML', 25, 10)");
            _db.Execute("INSERT OR IGNORE INTO NewClient (nce_enq_no, nce_first_names, nce_surname, nce_type) VALUES (38501, 'Ann', 'Brown', 'L38')");
            _db.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Flag, Par_parent) VALUES ('DS', @s, '', 'Y', @u), ('DM', 'DEFAULT', @s, '', '')",
                ("@s", Environment.MachineName), ("@u", dms.Url));
            _db.Execute("INSERT OR IGNORE INTO Hotdocs_Variables (hdv_id, hdv_template, hdv_app_variable, hdv_app_variable_description) VALUES (38001, 'L38', 'CLIENT_NAME', 'Client name')");
        }

        /// <summary>The add-in locations file (under APPDATA) names this client only for these tests.</summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("APPDATA", _appData);
        }

        private static string Token(string user)
        {
            // Mono's FormsAuthentication (the login tokens) needs the application's virtual path, which only ASP.NET sets.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            return new LoginTokens().Create(user);
        }

        private object[] Rows(string sql)
        {
            return new QueryManager().RunQuery(sql).Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => r[0]).ToArray();
        }

        /// <summary>Outlook with the add-in started and connected to the client of the server as the desktop client connects it.</summary>
        private sealed class Outlook : IServiceProvider, IDisposable
        {
            public readonly Application App = new Application();
            public readonly ThisAddIn AddIn;
            public readonly RibbonManager Ribbon;
            public readonly ClientInstanceBroker Client;
            public readonly List<string> Shown = new List<string>();
            private readonly Forms.Timer _dialogs = new Forms.Timer { Interval = 300 };

            public Outlook(string user = User)
            {
                // The add-in's own messages: noted and closed.
                _dialogs.Tick += (sender, e) => { foreach (Forms.Form f in new ArrayList(Forms.Application.OpenForms)) if (f.Modal) { Shown.Add(f.Text); f.Close(); } };
                _dialogs.Start();
                AddIn = new ThisAddIn(new Factory(), this);
                IEntryPoint entry = AddIn;
                entry.Initialize();
                entry.InitializeDataBindings();
                entry.FinishInitialization();
                Ribbon = (RibbonManager)entry.CreateRibbonExtensibilityObject();
                Client = AddIn.GetClientInstance(Server, Bin, "tcp://127.0.0.1/", user, Token(user));
            }

            public object GetService(Type type) { return type == typeof(Application) ? App : null; }

            /// <summary>
            /// Answers the client's dialogs (in its own application domain) as a user does: each list dialog by
            /// picking the row of the next code (none, or one not listed: cancel), the login prompt by the next
            /// password; a message is noted and closed.
            /// </summary>
            public void Answer(params string[] answers)
            {
                var domain = ClientDomain;
                domain.SetData("answers", answers);
                domain.DoCallBack(ClientDialogs.Start);
            }

            /// <summary>The titles of the client's dialogs shown, with the codes listed.</summary>
            public string[] ClientShown => (string[])ClientDomain.GetData("shown") ?? new string[0];

            private AppDomain ClientDomain => (AppDomain)typeof(ClientInstanceBroker).GetField("_appDomain", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Client);

            public void Dispose()
            {
                ((IEntryPoint)AddIn).OnShutdown();
                App.Quit();
                _dialogs.Dispose();
            }
        }

        private class Control : Microsoft.Office.Core.IRibbonControl
        {
            public Control(string id, object context) { Id = id; Context = context; }
            public string Id { get; }
            public object Context { get; }
        }

        private static MailItem Mail(Application outlook, string subject, string fileInd, int fileNo)
        {
            var mail = (MailItem)outlook.CreateItem(OlItemType.olMailItem);
            mail.Subject = subject;
            mail.To = "Smith Pty Ltd";
            var properties = new MailItemWrapper(mail);
            properties.SetPropertyDefaults();
            properties.AppServiceName = Server;
            properties.FileInd = fileInd;
            properties.FileNo = fileNo;
            properties.FolioCreate = true;
            return mail;
        }

        /// <summary>The folio's stored mail as the DMS service's e-mail info reads it: its file name and attached files.</summary>
        private string StoredMail(object folio)
        {
            var info = _dms.Client.GetFolioEmailInfo((int)folio);
            return string.Join("|", new[] { info.FileName }.Concat(info.Attachments.Select(a => a.FileName)));
        }

        // A sent SolriVex mail is filed in Sent Items as an outgoing folio of its matter, the mail (.msg) its document,
        // its filing recorded by the mail's hash; a mail to a file that does not exist is not sent.
        [Fact]
        public void SentMailIsFiledAsAFolioOfItsMatter()
        {
            using (var outlook = new Outlook())
            {
                var mail = Mail(outlook.App, "Contract for Smith", "M", 38001);
                var contract = Path.Combine(Path.GetTempPath(), "i38-contract.txt");
                File.WriteAllText(contract, "Contract of sale");
                mail.Attachments.Add(contract);
                mail.Send();
                var unknown = Mail(outlook.App, "Nobody's contract", "M", 38999);
                outlook.Answer();
                unknown.Send();

                Assert.True(mail.Sent);
                Assert.False(unknown.Sent);
                Assert.Equal(new object[] { "O|Smith Pty Ltd|Contract for Smith|I38U" },
                    Rows("SELECT mfo_reg_type || '|' || mfo_to_from || '|' || mfo_text_word7 || '|' || mfo_author FROM Matter_Folios WHERE mfo_matter = 38001"));
                Assert.Equal(new object[] { outlook.Client.AddInEntryPoint.GetMessageHash(mail) },
                    Rows("SELECT fos_checksum FROM Folios_Outlook_Sync WHERE fos_folio_no = (SELECT Folio_No FROM Matter_Folios WHERE mfo_matter = 38001)"));
                Assert.Equal("Contract for Smith.msg|i38-contract.txt", StoredMail(Rows("SELECT Folio_No FROM Matter_Folios WHERE mfo_matter = 38001")[0]));
                Assert.Single(outlook.ClientShown);
            }
        }

        private static TaskItem Task(Application outlook, string body, string owner)
        {
            var task = (TaskItem)outlook.CreateItem(OlItemType.olTaskItem);
            var bringUp = new TaskItemWrapper(task);
            bringUp.SetDefaults();
            bringUp.AppServiceName = Server;
            bringUp.FileInd = "M";
            bringUp.FileNo = "38001";
            bringUp.OverrideTemplate = "L38";
            bringUp.NextEvent = "E1";
            bringUp.NextTask = "T1";
            bringUp.Owner = owner;
            bringUp.DelegatedUser = User;
            task.Body = body;
            task.DueDate = DateTime.Today.AddDays(3);
            task.ReminderSet = true;
            return task;
        }

        // A task of a file saved in Outlook becomes a bring-up (its file, details, due date, workflow, owner and
        // reminder); deleting it from the task menu deletes the bring-up, but not one changed since in SolriVex.
        [Fact]
        public void SavedTaskBecomesABringUpThatItsDeleteRemoves()
        {
            using (var outlook = new Outlook())
            {
                var tasks = new[] { Task(outlook.App, "Call Smith about the deposit", "I38V"), Task(outlook.App, "Chase the bank", "I38V") };
                var folder = outlook.App.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderTasks);
                foreach (var task in tasks)
                {
                    outlook.App.Inspectors.Add(task);
                    task.Save();
                }
                var ids = tasks.Select(t => new TaskItemWrapper(t).BringUpID).ToArray();
                Assert.Equal(new object[] { "M|38001|Call Smith about the deposit|" + DateTime.Today.AddDays(3).ToString("yyyy-MM-dd") + "|L38 E1 T1|I38V|I38U|Y" },
                    Rows("SELECT tdl_ref_ind || '|' || tdl_ref_no || '|' || tdl_details || '|' || substr(tdl_limit_date, 1, 10) || '|' || tdl_override_template || ' ' || tdl_nxt_act "
                        + "|| ' ' || tdl_nxt_task || '|' || tdl_owner || '|' || tdl_officer || '|' || tdl_reminder_flag FROM To_Do_List WHERE tdl_item_no = " + ids[0]));

                _db.Execute("UPDATE To_Do_List SET tdl_act_date = '2038-01-01 00:00:00.000' WHERE tdl_item_no = " + ids[1]);
                foreach (var task in tasks)
                {
                    var explorer = outlook.App.Explorers.Add(folder);
                    explorer.AddToSelection(task);
                    outlook.Ribbon.SolriVexTaskContext_Action(new Control("SolriVexTaskDelete", explorer.Selection));
                }

                Assert.Equal(new object[] { ids[1] }, Rows("SELECT tdl_item_no FROM To_Do_List WHERE tdl_item_no IN (" + ids[0] + ", " + ids[1] + ")"));
                Assert.Equal(0, folder.Items.Count);
                Assert.Single(outlook.Shown);
            }
        }

        // In a received mail's window the file number typed is checked (a matter the user may not see is not
        // found), a matter is looked up among those the user may see, and the mail is filed as an incoming folio with
        // the mail its document.
        [Fact]
        public void ReadWindowChecksLooksUpAndFilesTheFile()
        {
            using (var outlook = new Outlook())
            {
                var mail = (MailItem)outlook.App.CreateItem(OlItemType.olMailItem);
                mail.Subject = "Your offer";
                mail.SenderName = "Jones Legal";
                mail.Deliver();
                var read = outlook.App.Inspectors.Add(mail);
                read.Activate();
                Assert.Equal(1, outlook.Ribbon.DropDown_GetSelectedItemIndex(new Control("serverComboBox", read)));
                var checkedFiles = new List<string>();
                foreach (var fileNo in new[] { "38002", "38003" })
                {
                    outlook.Ribbon.EditBox_OnChange(new Control("fileNoEditBox", read), fileNo);
                    checkedFiles.Add(outlook.Ribbon.EditBox_GetText(new Control("txtFileDescription", read)));
                }
                outlook.Answer("38001");
                outlook.Ribbon.Button_OnAction(new Control("btnFileLookup", read));
                outlook.Ribbon.Button_OnAction(new Control("btnSaveToFolio", read));

                Assert.Equal(new[] { "Jones lease", "" }, checkedFiles);
                Assert.Equal(new[] { "Files: 38001,38002" }, outlook.ClientShown);
                Assert.Equal(new object[] { "I|Jones Legal|Your offer" },
                    Rows("SELECT mfo_reg_type || '|' || mfo_to_from || '|' || mfo_text_word7 FROM Matter_Folios WHERE mfo_matter = 38001 AND mfo_reg_type = 'I'"));
                var folio = Rows("SELECT Folio_No FROM Matter_Folios WHERE mfo_matter = 38001 AND mfo_reg_type = 'I'")[0];
                Assert.Equal("Your offer.msg", StoredMail(folio));
                var stored = new Independentsoft.Msg.Message((string)Rows("SELECT fs_locator FROM Folios_Storage WHERE fs_folio_no = " + folio)[0]);
                Assert.Equal("Jones Legal|Your offer", stored.SenderName + "|" + stored.Subject);
            }
        }

        // The task's panel checks its file, workflow and people as it opens (the Request file type offered where
        // its module is licensed), looks up a template's event and task, and holds back the save of a task whose
        // owner is unknown.
        [Fact]
        public void TaskPanelChecksAndLooksUpWorkflowAndPeople()
        {
            using (var outlook = new Outlook())
            using (var host = new Forms.Form())
            {
                var tasks = new[] { Task(outlook.App, "Serve the defence", User), Task(outlook.App, "File it", "NOBODY") };
                var regions = tasks.Select(t =>
                {
                    IFormRegionFactory factory = new SeparateRegionTaskItem.SeparateRegionTaskItemFactory();
                    var region = (SeparateRegionTaskItem)factory.CreateFormRegion(new FormRegion(outlook.App.Inspectors.Add(t)));
                    ((IFormRegion)region).BeforeFormRegionShow();
                    return region;
                }).ToArray();
                host.Controls.Add(regions[0]);
                host.Show();
                outlook.Answer("E2", "T2");
                foreach (var button in new[] { "btnNextEventLookup", "btnNextTaskLookup" })
                    ((Forms.Button)regions[0].Controls.Find(button, true)[0]).PerformClick();
                foreach (var task in tasks)
                    task.Save();

                Assert.Contains("Request", ((Forms.ComboBox)regions[0].Controls.Find("cboFileInd", true)[0]).Items.Cast<string>());
                Assert.Equal(new[] { "Events of L38: E1,E2", "Tasks of L38 E2: T2" }, outlook.ClientShown);
                var saved = new TaskItemWrapper(tasks[0]);
                Assert.Equal(new object[] { "L38 E2 T2|Una User" },
                    Rows("SELECT tdl_override_template || ' ' || tdl_nxt_act || ' ' || tdl_nxt_task || '|' || (SELECT re_descript FROM Resources WHERE re_res_no = tdl_owner) FROM To_Do_List WHERE tdl_item_no = " + saved.BringUpID));
                Assert.False(tasks[1].Saved);
            }
        }

        // An appointment's matter and location are looked up; the new-mail button offers the user's matters and opens
        // a mail of the one picked in the user's Outlook.
        [Fact]
        public void AppointmentAndNewMailLookUpMattersAndLocations()
        {
            using (var outlook = new Outlook())
            {
                var appointment = (AppointmentItem)outlook.App.CreateItem(OlItemType.olAppointmentItem);
                var window = outlook.App.Inspectors.Add(appointment);
                window.Activate();
                outlook.Ribbon.DropDown_OnAction(new Control("serverDropDown", window), "", 1);
                outlook.Ribbon.Button_OnAction(new Control("serverAssociateButton", window));
                outlook.Ribbon.DropDown_OnAction(new Control("fileIndDropDown", window), "", 1);
                outlook.Answer("38002", "SC1", "38001");
                outlook.Ribbon.Button_OnAction(new Control("fileLookupButton", window));
                outlook.Ribbon.Button_OnAction(new Control("locationLookupButton", window));
                var explorer = outlook.App.Explorers.Add(outlook.App.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderInbox));
                outlook.Ribbon.DropDown_OnAction(new Control("cboDefaultServer", explorer), "", 1);
                outlook.Ribbon.Button_OnAction(new Control("btnNewSolriVexEmail", explorer));

                Assert.Equal("Jones lease", outlook.Ribbon.EditBox_GetText(new Control("fileNoDescEditBox", window)));
                Assert.Equal("Supreme Court", appointment.Location);
                Assert.Equal(new[] { "Matter: 38001,38002", "Locations: SC1", "Matter: 38001,38002" }, outlook.ClientShown);
                var opened = outlook.App.Inspectors.Cast<Inspector>().Single(i => i.CurrentItem is MailItem);
                Assert.Equal("Smith purchase|38001", ((MailItem)opened.CurrentItem).Subject + "|" + outlook.Ribbon.EditBox_GetText(new Control("editBoxFileNo", opened)));
            }
        }

        // From a mail being written: a bring-up of its file, an address of its matter's entities, and the document of
        // a folio of the file attached, downloaded from the DMS service that stores it.
        [Fact]
        public void ComposeWindowAddsBringUpAddressAndAttachment()
        {
            using (var outlook = new Outlook())
            {
                var document = Path.Combine(Path.GetTempPath(), "i38-lease.txt");
                File.WriteAllText(document, "Lease of 1 Jones Street");
                var folio = _dms.Client.UploadNewFolioWithAttachment(new Folio("APPSERVER", "APPSERVER", "M", 38002) { Precis = "Signed lease", AttachmentFileExtension = "txt" }, document).Result;
                var mail = Mail(outlook.App, "Lease renewal", "M", 38002);
                var window = outlook.App.Inspectors.Add(mail);
                outlook.Answer("jones@example.com", folio.ToString());
                foreach (var button in new[] { "buttonAddBringup", "buttonAddressBook", "buttonFolioAttachments" })
                    outlook.Ribbon.Button_OnAction(new Control(button, window));

                Assert.Equal(new object[] { "I38U" }, Rows("SELECT tdl_officer FROM To_Do_List WHERE tdl_ref_ind = 'M' AND tdl_ref_no = '38002'"));
                Assert.Equal("Smith Pty Ltd; jones@example.com", mail.To);
                Assert.Equal(38101, new MailItemWrapper(mail).GetEntities().Single().FileNo);
                Assert.Equal("Addresses: jones@example.com", outlook.ClientShown[0]);
                Assert.Contains(folio.ToString(), outlook.ClientShown[1].Substring("Folios of M38002: ".Length).Split(','));
                Assert.Equal(1, mail.Attachments.Count);
                Assert.Empty(outlook.Shown);
            }
        }

        // The cost of a mail: the default activity, its charge on the matter's scale, and the cost saved; a cost of a
        // matter that does not exist is refused.
        [Fact]
        public void CostIsChargedAndCreatedOnTheMatter()
        {
            using (var outlook = new Outlook())
            {
                var client = outlook.Client.AddInEntryPoint;
                string code = null;
                Assert.True(client.LookupDefaultOutboundEmailCharge(ref code));
                outlook.Answer("PHN");
                var picked = client.SelectActivityCode(38001);
                var amount = client.LookupCostAmount(38001, code, 2, 1);
                var id = client.CreateCost(38001, code, 2, 1, amount, client.LookupActivityCodeByMatter(38001, code));

                Assert.Equal(new[] { "EML", "PHN", "", "E-mail" }, new[] { code, picked, client.LookupActivityCodeByMatter(38999, code), client.LookupActivityCodeByMatter(38001, code) });
                Assert.Equal(60m, amount);
                Assert.Equal(new object[] { "T|EML|60|E-mail|I38U" }, Rows("SELECT mc_tr_type || '|' || mc_exp_type || '|' || mc_amount || '|' || mc_nar || '|' || mc_ppl FROM Cost_History WHERE mc_ID = " + id));
                Assert.ThrowsAny<System.Exception>(() => client.CreateCost(38999, code, 1, 0, 25, "E-mail"));
            }
        }

        // The sync: the filings since the user's last sync carry the hash of the mail filed, by which the mail in
        // Sent Items is tagged with its folio; once done, they are not fetched again.
        [Fact]
        public void SyncTagsTheMailWithItsFolio()
        {
            using (var outlook = new Outlook())
            {
                var client = outlook.Client.AddInEntryPoint;
                var mail = Mail(outlook.App, "Sync me", "M", 38002);
                mail.Send();
                var fetched = DateTime.MinValue;
                var filings = client.GetFoliosToBeSynced(ref fetched);
                var filing = filings.Single(f => f.FolioHash == client.GetMessageHash(mail));
                EmailUserProperty.AddUserProperty(mail, filing.FolioNo, Server);
                client.FoliosSyncDone(fetched);

                Assert.True(client.GetEmailFolioSyncFlag());
                Assert.Equal(EmailSyncOptions.Both, client.SyncEmailOptionsForUser());
                Assert.Equal(new object[] { filing.FolioNo }, Rows("SELECT Folio_No FROM Matter_Folios WHERE mfo_matter = 38002 AND mfo_text_word7 = 'Sync me'"));
                Assert.Equal(filing.FolioNo.ToString(), mail.UserProperties.Find("LM Folio No", null).Value);
                Assert.Empty(client.GetFoliosToBeSynced(ref fetched));
                Assert.Equal(filing.FolioNo, client.GetFolioNoByEmailCheckSum(new List<string> { filing.FolioHash })[filing.FolioHash]);
            }
        }

        // A login stays refused by the product licence check; a token of another user or one expired starts no session.
        [Fact]
        public void LoginIsRefusedByTheLicenceCheckAndOnlyTheUsersCurrentTokenIsTaken()
        {
            using (var outlook = new Outlook())
            {
                var client = outlook.Client.AddInEntryPoint;
                outlook.Answer("pw");
                Assert.False(client.Login(User, Server, out var cancelled));
                Assert.False(cancelled);
                Assert.Contains("SolriVex - Outlook AddIn", outlook.ClientShown);
                Assert.False(client.InitialiseFromAuthToken(User, Token("I38V"), Server));
                Assert.False(client.InitialiseFromAuthToken(User, new LoginTokens().Create(User, TimeSpan.FromSeconds(-1)), Server));
                Assert.Equal(User, client.Username);
            }
        }

        // In a mail being written, the standard clause and the variable of the mail's template picked go into the
        // mail's text where its editor's cursor is.
        [Fact]
        public void ComposeWindowInsertsClauseAndVariableIntoTheMail()
        {
            using (var outlook = new Outlook())
            {
                var mail = Mail(outlook.App, "Settlement", "M", 38001);
                new MailItemWrapper(mail).Template = "L38";
                mail.Body = " Regards";
                var window = outlook.App.Inspectors.Add(mail);
                outlook.Answer("WP", "CLIENT_NAME");
                foreach (var button in new[] { "buttonInsertClause", "buttonInsertVariable" })
                    outlook.Ribbon.Button_OnAction(new Control(button, window));

                Assert.Equal("This letter is written without prejudice.[CLIENT_NAME] Regards", mail.Body);
                Assert.Equal(new[] { "Standard clauses: WP", "Variables of L38: CLIENT_NAME" }, outlook.ClientShown);
                Assert.Empty(outlook.Shown);
            }
        }
    }

    /// <summary>Answers the dialogs of the application domain it runs in (the client's), as ClientTests asks.</summary>
    public static class ClientDialogs
    {
        private static readonly Queue<string> Answers = new Queue<string>();
        private static readonly List<string> Shown = new List<string>();
        private static Forms.Timer _timer;

        public static void Start()
        {
            foreach (var answer in (string[])AppDomain.CurrentDomain.GetData("answers"))
                Answers.Enqueue(answer);
            if (_timer != null) return;
            _timer = new Forms.Timer { Interval = 300 };
            _timer.Tick += (sender, e) =>
            {
                foreach (Forms.Form form in new ArrayList(Forms.Application.OpenForms))
                {
                    var controls = All(form).ToList();
                    var list = controls.OfType<Forms.ListView>().FirstOrDefault();
                    var password = controls.OfType<Forms.TextBox>().FirstOrDefault(t => t.UseSystemPasswordChar);
                    var answer = list == null && password == null ? null : Answers.Count > 0 ? Answers.Dequeue() : "";
                    Shown.Add(form.Text + (list == null ? "" : ": " + string.Join(",", list.Items.Cast<Forms.ListViewItem>().Select(i => i.Text))));
                    var row = list?.Items.Cast<Forms.ListViewItem>().FirstOrDefault(i => i.Text == answer);
                    if (row != null) row.Selected = true;
                    if (password != null) password.Text = answer;
                    if (list == null && password == null) form.Close();
                    else form.DialogResult = row != null || password != null ? Forms.DialogResult.OK : Forms.DialogResult.Cancel;
                }
                AppDomain.CurrentDomain.SetData("shown", Shown.ToArray());
            };
            _timer.Start();
        }

        private static IEnumerable<Forms.Control> All(Forms.Control parent)
        {
            return parent.Controls.Cast<Forms.Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }
    }
}
