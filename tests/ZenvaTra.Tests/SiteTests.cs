using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading;
using SolriVex.DocumentManagement.Models;
using SolriVex.Protect;
using Xunit;

// The site and the remoting tests each point SqlManager at a stand-in of their own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenvaTra.Tests
{
    /// <summary>
    /// The site served by its serve.sh over the SQL Server stand-in, with IsDebugMode on so that the login page shows the code's own message
    /// (and mail goes to TestEmail), its mail server a sink on a free port; user KT (security class A) with the matters, entities and
    /// parameters the page methods read.
    /// </summary>
    public sealed class SiteFixture : SolriVex.Tests.SignedInSiteFixture
    {
        public SmtpSink Mail { get; }

        public SiteFixture() : this(new SmtpSink()) { }

        private SiteFixture(SmtpSink mail) : base("ZenvaTra", "ZENVATRA", "Login.aspx", "iBenchDMSCookie", site =>
        {
            var config = Path.Combine(site, "web.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("key=\"IsDebugMode\" value=\"false\" />", "key=\"IsDebugMode\" value=\"true\" />" +
                "<add key=\"TestEmail\" value=\"test@firm.example\" /><add key=\"MailServer\" value=\"127.0.0.1\" /><add key=\"MailPort\" value=\"" + mail.Port + "\" />"));
        })
        {
            Mail = mail;
            Db.Execute("INSERT INTO Resources (re_res_no, re_descript, re_email_address, re_system_access) VALUES ('KT', 'Kim Tran', 'kt@firm.example', 'P');" +
                       "INSERT INTO Security (sec_type, sec_user_id, sec_program) VALUES ('S', 'KT', 'A');" +
                       "INSERT INTO Client (cm_client_no, cm_file_no, cm_name, cm_init_name, cm_email_address, cm_bus_phone) VALUES " +
                       "('E241', 2401, 'Harper, Ann', 'Ann Harper', 'ann@harper.example', '07 3000 0001'), ('E242', 2402, 'Harper Holdings', 'Harper Holdings Pty Ltd', 'office@harper.example', '07 3000 0002');" +
                       "UPDATE Client SET cm_dir_phone = '', cm_prv_phone = '', cm_mobile_phone = '', cm_mobile_phone1 = '', cm_pref_sms = '', cm_fax_no = '', cm_email_address1 = '', " +
                       "cm_mstreet_name1 = '1 Quay St', cm_mstreet_name2 = '', cm_msuburb = 'Brisbane', cm_mcountry = '', cm_mpost_code = '4000', cm_sstreet_name1 = '', cm_sstreet_name2 = '', " +
                       "cm_ssuburb = '', cm_scountry = '', cm_spost_code = '', cm_rstreet_name1 = '', cm_rstreet_name2 = '', cm_rsuburb = '', cm_rcountry = '', cm_rpost_code = '' WHERE cm_client_no LIKE 'E24%';" +
                       "INSERT INTO Matter (cma_matter, cma_client, cma_desc, cma_sec_level, cma_ppl, cma_chg_type, cma_scale, cma_date_op) VALUES " +
                       "(24001, 'E241', 'Harper purchase of Lot 7', 'A', 'KT', 'T', 'STD', '2026-01-05 00:00:00.000'), (24002, 'E242', 'Harper Holdings lease', 'A', 'KT', 'T', 'STD', '2026-02-06 00:00:00.000');" +
                       "INSERT INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Flag, Par_Num1, Par_Num2, Par_Acct1, par_details7, par_visible, par_tree_parent) VALUES " +
                       "('AC', 'CORR', 'Correspondence', 'N', 0, 0, '', 'both', 'N', ''), ('AC', 'LET', 'Letter', 'N', 0, 2, '', 'both', 'Y', 'CORR'), ('AC', 'TEL', 'Telephone', 'Y', 0, 1, '', 'both', 'Y', '');" +
                       "INSERT INTO ChargeRates (mrc_scale, mrc_act_code, mrc_rate, mrc_scale_rate) VALUES ('STD', 'LET', 30, 5)");
        }
    }

    /// <summary>A mail server that takes every message sent to it (SMTP on a free loopback port) and keeps its text.</summary>
    public sealed class SmtpSink
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        public BlockingCollection<string> Messages { get; } = new BlockingCollection<string>();
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public SmtpSink()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                    using (var client = _listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    using (var reader = new StreamReader(stream))
                    using (var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        writer.WriteLine("220 sink");
                        for (string line; (line = reader.ReadLine()) != null && !line.StartsWith("QUIT");)
                        {
                            if (line != "DATA") { writer.WriteLine("250 OK"); continue; }
                            writer.WriteLine("354 go on");
                            var text = "";
                            for (string data; (data = reader.ReadLine()) != ".";) text += data + "\n";
                            Messages.Add(text);
                            writer.WriteLine("250 OK");
                        }
                        writer.WriteLine("221 bye");
                    }
            }) { IsBackground = true }.Start();
        }
    }

    public class SiteTests : IClassFixture<SiteFixture>
    {
        private readonly SiteFixture _site;
        private readonly CookieContainer _kt;
        public SiteTests(SiteFixture site) { _site = site; _kt = site.SignedIn("KT", true); }

        private string Call(string method, object arguments) => (string)_site.PageMethod("Home.aspx/" + method, _kt, arguments);

        [Fact]
        public void LoginPageRendersItsFormAndVersion()
        {
            var html = _site.Get("Login.aspx", new CookieContainer());

            Assert.Contains("<form method=\"post\" action=\"FormActions/Login.ashx\">", html);
            Assert.Contains("<div id=\"versionDiv\">Version ", html);
        }

        [Fact]
        public void LoginWithTheRightPasswordIsRefusedBehindTheLicenceCheckAndHomeSendsBackToLogin()
        {
            // The licence row of a firm whose authorisation key (Par_Acct1) is not set, and a user with the right password.
            _site.Db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, Par_Acct1, Par_Num1, Par_Num2, Par_Num3, Par_Date, par_details_1, par_details_3, par_details7) " +
                             "VALUES ('00', 'ORG', '', 5, 0, 1, @d, '0', '', 'CWA')", ("@d", DateTime.Today.AddYears(1)));
            _site.Db.Execute("INSERT INTO Resources (re_res_no, re_password, re_p_method, re_login_attempt, re_login_attempt_time) VALUES ('JS', @p, 1, 0, @t)",
                ("@p", ProtectLibrary.HashPasswordForStoringInConfigFile("JS" + "secret")), ("@t", DateTime.Now));
            var cookies = new CookieContainer();

            using (var response = _site.Send("FormActions/Login.ashx", cookies, "username=js&password=secret"))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.Equal("/Login.aspx", response.Headers["Location"]);
            }
            Assert.Contains("<div id=\"message\">WARNING:  Product authorisation details require updating", _site.Get("Login.aspx", cookies));

            using (var response = _site.Send("Home.aspx", cookies))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.StartsWith("/Login.aspx", response.Headers["Location"]);
            }
        }

        [Fact]
        public void MattersAreFoundByTextOrNumberListedAsRecentAndSummarised()
        {
            _site.Db.Execute("INSERT INTO Template_View (tv_template, tv_group, tv_seq, tv_label, tv_variable, tv_system_types) VALUES ('ZZZZ', 'A', 1, 'Purchase price', 'PRICE24', 'M');" +
                             "INSERT INTO Matter_Att_Values (ma_file_ind, ma_matter, ma_field_id, ma_value) VALUES ('M', 24001, 'PRICE24', '710000')");

            var found = Call("GetMatters", new { maxRecords = "10", searchText = "harper", matterFileSelectionType = "" });
            Assert.Contains("matterNo=\"24001\"", found);
            Assert.Contains(">Harper Holdings Pty Ltd</a>", found);
            Assert.DoesNotContain("matterNo=\"24001\"", Call("GetMatters", new { maxRecords = "10", searchText = "24002", matterFileSelectionType = "" }));
            Assert.Contains("matterNo=\"24002\"", Call("GetRecentMatters", new { }));
            Assert.Equal("{\"0\":{\"tv_label\":\"Purchase price\",\"tv_value\":\"710000\"}}", Call("GetMatter", new { matterNo = "24001" }));
            Assert.StartsWith("messageDialog:", Call("GetMatter", new { matterNo = "" }));
        }

        [Fact]
        public void EntitiesAreSearchedListedForAMatterAsRecipientsAndShown()
        {
            Assert.Contains("entityNo=\"E242\"", Call("GetEntities", new { maxRecords = "10", searchText = "harper" }));
            var ofMatter = Call("GetMatterEntities", new { maxRecords = "10", matterNo = "24001" });
            Assert.Contains("entityNo=\"E241\"", ofMatter);
            Assert.DoesNotContain("E242", ofMatter);
            var recipients = Call("GetEmailRecipientSelectList", new { maxRecords = "10", searchText = "harper", messageTo = "ann@harper.example;" });
            Assert.Contains("returnVal=\"office@harper.example\"", recipients);
            Assert.DoesNotContain("ann@harper.example", recipients);
            var entity = Call("GetEntity", new { entityNo = "E241", fileInd = "M", fileNo = "24001" });
            Assert.Contains("href=\"tel:0730000001\"", entity);
            Assert.Contains("24001 - Harper purchase of Lot 7", entity);
        }

        [Fact]
        public void FoliosAreSearchedInTheirTextUnreadOnesListedAndMadeIntoAnEmail()
        {
            _site.Db.Execute("INSERT INTO Matter_Folios (Folio_No, mfo_matter, mfo_file_ind, mfo_reg_type, mfo_type, mfo_to_from, mfo_text_word7, mfo_date_crt, mfo_sec_level) VALUES " +
                             "(24101, 24001, 'M', 'I', 'INWARDS', 'Vendor', 'Contract signed by the vendor', '2026-03-01 00:00:00.000', 'A'), " +
                             "(24102, 24001, 'M', 'I', 'INWARDS', 'Vendor', 'The vendor asks for an extension', '2026-03-02 00:00:00.000', 'A');" +
                             "INSERT INTO ScanDocs (sc_folio_no, sc_author, sc_read_status) VALUES (24102, 'KT', 'N')");

            var search = new { matterNo = "24001", searchText = "vendor", dateFrom = "", dateTo = "", searchWithinDocuments = "false", maxRecords = "10" };
            var both = Call("GetFolios", search);
            Assert.Contains("folioNo=\"24101\"", both);
            Assert.Contains("folioNo=\"24102\"", both);
            Assert.DoesNotContain("24101", Call("GetFolios", new { search.matterNo, searchText = "extension", search.dateFrom, search.dateTo, search.searchWithinDocuments, search.maxRecords }));
            var unread = Call("GetInwardsCorrespondence", new { });
            Assert.Contains("folioNo=\"24102\"", unread);
            Assert.DoesNotContain("24101", unread);
            Assert.Contains("\"messageSubject\":\"Matter: Harper purchase of Lot 7, Contract signed by the vendor\"",
                Call("GetFolioEmailData", new { folioNo = "24101", fs_id = "0", emailOption = "precis" }));
            Assert.Equal("messageDialog:Sequence contains no elements", Call("GetFolioEmailData", new { folioNo = "24999", fs_id = "0", emailOption = "email" }));
        }

        [Fact]
        public void BringUpsAreAddedListedSavedAndActionedAsLastRead()
        {
            Assert.Equal("", Call("SaveBringup", new { tdl_item_no = "", tdl_limit_date = "2026-04-01", tdl_details = "Order searches", tdl_priority = "1", tdl_ref_ind = "M", tdl_ref_no = "24001" }));
            Assert.Equal("", Call("SaveBringup", new { tdl_item_no = "", tdl_limit_date = "2026-04-02", tdl_details = "Chase the bank", tdl_priority = "2", tdl_ref_ind = "M", tdl_ref_no = "24001" }));
            Assert.Contains("Limit date and priority are mandatory.", Call("SaveBringup", new { tdl_item_no = "", tdl_limit_date = "", tdl_details = "x", tdl_priority = "1", tdl_ref_ind = "M", tdl_ref_no = "24001" }));

            var listed = Regex.Matches(Call("GetBringups", new { matterNo = "24001" }), "bringupNo=\"(\\d+)\"");
            Assert.Equal(2, listed.Count);
            Assert.Equal(2, Regex.Matches(Call("GetBringUpsByResource", new { bringUpsSearchType = "Owner" }), "bringupNo=").Count);
            var first = listed[0].Groups[1].Value;
            Assert.Equal("", Call("SaveBringup", new { tdl_item_no = first, tdl_limit_date = "2026-04-03", tdl_details = "Searches ordered", tdl_priority = "1", tdl_ref_ind = "", tdl_ref_no = "" }));
            var saved = Call("GetBringup", new { bringupNo = first });
            Assert.Contains("\"tdl_details\":\"Searches ordered\"", saved);
            var actDate = Regex.Match(saved, "\"tdl_act_date\":\"([^\"]+)\"").Groups[1].Value;

            Assert.Contains("The bring-up was changed or deleted by another user.", Call("ActionBringup", new { tdl_item_no = first, tdl_act_date = "2026-01-01 10:00:00" }));
            Assert.Equal("", Call("ActionBringup", new { tdl_item_no = first, tdl_act_date = actDate }));
            Assert.DoesNotContain("bringupNo=\"" + first + "\"", Call("GetBringups", new { matterNo = "24001" }));
        }

        [Fact]
        public void SummaryGivesTheAuthorsWorkTargetAndWipForTodayMonthYearAndLastMonth()
        {
            var today = DateTime.Today;
            _site.Db.Execute("INSERT INTO Cost_History (mc_matter, mc_tr_type, mc_exp_type, mc_units, mc_amount, mc_work_value, mc_date, mc_ppl, mc_bill_flag, mc_act_date) VALUES " +
                             "(24001, 'T', 'LET', 2, 60, 60, @today, 'KS', '', @today), (24001, 'T', 'TEL', 1, 30, 30, @today, 'KS', '', @today), " +
                             "(24002, 'T', 'LET', 4, 120, 120, @lastMonth, 'KS', 'B', @today);" +
                             "INSERT INTO Resource_Targets (rt_res_no, rt_ybd, rt_total_units_" + today.Month + ", rt_no_days_" + today.Month + ") VALUES ('KS', @ybd, 100, 20)",
                ("@today", today), ("@lastMonth", new DateTime(today.Year, today.Month, 1).AddDays(-3)), ("@ybd", new DateTime(today.Year, 1, 1)));

            var summary = (string)_site.PageMethod("Home.aspx/GetSummary", _site.SignedIn("KS"), new { });
            Assert.Contains("\"0\":{\"chargeable_work\":\"60\",\"nc_productive_work\":\"30\",\"nc_non_productive_work\":\"0\",\"total_value\":\"90\"," +
                            "\"chargeable_units\":\"2\",\"nc_productive_units\":\"1\",\"nc_non_productive_units\":\"0\",\"total_units\":\"3\",\"target\":\"5\",\"variance\":\"-2\"", summary);
            Assert.Contains("\"opening_wip\":\"120\",\"work_done\":\"90\",\"fee_write_off\":\"0\",\"fees_billed\":\"120\",\"closing_wip\":\"90\"}", summary);
            Assert.Contains("\"3\":{\"chargeable_work\":\"120\"", summary);
        }

        [Fact]
        public void TimeIsChargedAtTheScaleRateAndRecordedWithItsFileNote()
        {
            Assert.Equal("{\"amount\":\"65.00\",\"timeCost\":\"65.00\",\"timeValue\":\"65.00\"}",
                Call("CalculateTimeEntryCharges", new { scale = "STD", chargeType = "T", expenseType = "LET", units = "2", scaleUnits = "1" }));
            var entry = new { matterNo = "24002", text = "Wrote to the landlord", expenseType = "LET", narrative = "Letter", units = "2", scaleUnits = "1", amount = "65", timeCost = "65", timeValue = "65" };
            Assert.Equal("", Call("UpdateTimeEntryTables", entry));
            Assert.Contains("folioNo=", Call("GetFolios", new { matterNo = "24002", searchText = "landlord", dateFrom = "", dateTo = "", searchWithinDocuments = "false", maxRecords = "10" }));

            Assert.Equal("Either an action code/narrative or a file note is required.", Call("UpdateTimeEntryTables", new { entry.matterNo, text = "", expenseType = "", entry.narrative, entry.units, entry.scaleUnits, entry.amount, entry.timeCost, entry.timeValue }));
            Assert.Contains("Matter 24999 does not exist.", Call("UpdateTimeEntryTables", new { matterNo = "24999", entry.text, entry.expenseType, entry.narrative, entry.units, entry.scaleUnits, entry.amount, entry.timeCost, entry.timeValue }));
        }

        [Fact]
        public void ActivityCodesAreThoseTheMattersChargeTypeAllowsWithoutTheirHeaders()
        {
            var timed = Call("GetActivityCodes", new { cma_chg_type = "T", cma_scale = "STD" });
            Assert.Contains("activityCode=\"LET\"", timed);
            Assert.DoesNotContain("TEL", timed);
            Assert.DoesNotContain("CORR", timed);
            var all = Call("GetActivityCodes", new { cma_chg_type = "A", cma_scale = "STD" });
            Assert.True(all.IndexOf("activityCode=\"TEL\"") < all.IndexOf("activityCode=\"LET\""));
        }

        [Fact]
        public void MessageIsSentWithAFolioDocumentAndFiledAsAFolioOfTheMatter()
        {
            var lease = _site.StoreFolio(new Folio { FileInd = "M", FileNo = 24002, RegisterType = "I", DocumentType = "INWARDS", ToFrom = "Landlord", Precis = "Draft lease" },
                "lease.txt", Encoding.ASCII.GetBytes("Term: five years"));
            _site.Db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, Par_parent) VALUES ('00', 'SMS', '@sms.example')"); // mail to it goes to TestMobile in debug mode
            var message = new { messageType = "EMAIL", fileInd = "M", fileNo = "24002", messageTo = "office@harper.example;", messageCC = "", messageBCC = "", messageSubject = "Lease renewal",
                messageBody = "The renewal is ready to sign.", messageAttachmentIds = StorageId(lease), messageCreateFolio = "true", messageImportance = "true", messageDiscoverable = "false" };
            Assert.Equal("", Call("SendMessage", message));

            Assert.True(_site.Mail.Messages.TryTake(out var mail, 10000));
            Assert.Contains("From: kt@firm.example", mail);
            Assert.Contains("To: test@firm.example", mail); // the debug mode's test address
            Assert.Contains("The renewal is ready to sign.", mail);
            Assert.Contains("filename=M00024002F" + lease.ToString("00000000") + ".txt", mail);
            Assert.Contains("hasAttachments=\"Y\"", Call("GetFolios", new { matterNo = "24002", searchText = "renewal ready", dateFrom = "", dateTo = "", searchWithinDocuments = "false", maxRecords = "10" }));
            Assert.Equal("messageDialog:Unable to download folio attachment '24999', message not sent.", Call("SendMessage", new { message.messageType, message.fileInd, message.fileNo,
                message.messageTo, message.messageCC, message.messageBCC, message.messageSubject, message.messageBody, messageAttachmentIds = "24999", message.messageCreateFolio, message.messageImportance, message.messageDiscoverable }));
            Assert.Contains("Message cannot be sent as no recipients were provided.", Call("SendMessage", new { message.messageType, message.fileInd, message.fileNo, messageTo = "", message.messageCC,
                message.messageBCC, message.messageSubject, message.messageBody, messageAttachmentIds = "", message.messageCreateFolio, message.messageImportance, message.messageDiscoverable }));
        }

        /// <summary>The storage id of the folio's document, as the folio's document list gives it.</summary>
        private string StorageId(int folioNo) => Regex.Match(Call("GetFolioDocuments", new { folioNo = folioNo.ToString() }), "\"fs_id\":\"(\\d+)\"").Groups[1].Value;

        [Fact]
        public void DocumentsAreFetchedFromTheDmsAMessageShownByTheViewerAndTempFilesOnlyFromTheTempFolder()
        {
            var folio = new Folio { FileInd = "M", FileNo = 24001, RegisterType = "I", DocumentType = "INWARDS", ToFrom = "Agent", Precis = "From the agent" };
            var statement = _site.StoreFolio(folio, "statement.txt", Encoding.ASCII.GetBytes("Balance due 1,200.00"));
            var offer = _site.StoreFolio(folio, "offer.msg", Offer());

            Assert.Equal("Balance due 1,200.00", _site.Get("Forms/Download.aspx?fn=" + statement + "&fs=" + StorageId(statement) + "&ext=txt", _kt));
            var copy = Call("RetrieveFile", new { folioNo = statement.ToString(), fs_id = StorageId(statement) });
            Assert.Equal("Balance due 1,200.00", _site.Get(copy.Substring("../".Length), _kt));
            var viewer = _site.Get("Forms/Download.aspx?fn=" + offer + "&fs=" + StorageId(offer) + "&ext=msg", _kt);
            Assert.Contains("<b>From:</b>&nbsp;Vic Vendor<br/>", viewer);
            Assert.Contains("<b>Subject:</b>&nbsp;Offer for Lot 7<br/>", viewer);
            Assert.Contains("_terms.txt');\" extension=\".txt\">", viewer);
            Assert.Contains("<p>Please find the offer.</p>", viewer);
            Assert.Contains("<p>Please find the offer.</p>", Call("RetrieveMessage", new { folioNo = offer.ToString(), fs_id = StorageId(offer) }));
            Assert.Contains("\"messageTo\":\"kt@firm.example;\",\"messageCC\":\"ann@harper.example;\",\"messageSubject\":\"RE: Offer for Lot 7\"",
                Call("GetFolioEmailData", new { folioNo = offer.ToString(), fs_id = StorageId(offer), emailOption = "replyAll" }));

            File.WriteAllText(Path.Combine(_site.SiteRoot, "Temp", "saved24.txt"), "An attachment saved for the viewer");
            Assert.Equal("An attachment saved for the viewer", _site.Get("Forms/Download.aspx?f=saved24.txt&ext=txt", _kt));
            Assert.Contains("The requested file could not be found.", _site.Get("Forms/Download.aspx?f=../web.config&ext=config", _kt));
        }

        [Fact]
        public void AMessageIsShownWithItsHeaderAndAttachmentNamesAsTextAndNoScripts()
        {
            byte[] saved;
            using (var email = new MsgKit.Email(new MsgKit.Sender("vendor@agent.example", "Vic Vendor"), "Terms <final> & deposit"))
            using (var stream = new MemoryStream())
            {
                email.Recipients.AddTo("kt@firm.example", "Kim Tran");
                email.BodyHtml = "<html><body><p>Deposit terms.</p><script>document.title = 'Terms';</script></body></html>";
                email.Attachments.Add(new MemoryStream(Encoding.ASCII.GetBytes("Deposit 10%")), "O'Brien terms.txt");
                email.Save(stream);
                saved = stream.ToArray();
            }
            var terms = _site.StoreFolio(new Folio { FileInd = "M", FileNo = 24001, RegisterType = "I", DocumentType = "INWARDS", ToFrom = "Agent", Precis = "Terms" }, "terms.msg", saved);

            foreach (var shown in new[] { _site.Get("Forms/Download.aspx?fn=" + terms + "&fs=" + StorageId(terms) + "&ext=msg", _kt),
                                          Call("RetrieveMessage", new { folioNo = terms.ToString(), fs_id = StorageId(terms) }) })
            {
                Assert.Contains("Subject:</b>&nbsp;Terms &lt;final&gt; &amp; deposit<br/>", shown);
                Assert.Contains("<p>Deposit terms.</p>", shown);
                Assert.Contains("_O\\u0027Brien terms.txt');", shown);
                Assert.DoesNotContain("document.title", shown);
            }
        }

        /// <summary>An Outlook message with a text attachment, as Outlook saves it.</summary>
        private static byte[] Offer()
        {
            using (var email = new MsgKit.Email(new MsgKit.Sender("vendor@agent.example", "Vic Vendor"), "Offer for Lot 7"))
            using (var saved = new MemoryStream())
            {
                email.Recipients.AddTo("kt@firm.example", "Kim Tran");
                email.Recipients.AddCc("ann@harper.example", "Ann Harper");
                email.BodyHtml = "<html><body><p>Please find the offer.</p></body></html>";
                email.Attachments.Add(new MemoryStream(Encoding.ASCII.GetBytes("Deposit 10%")), "terms.txt");
                email.Save(saved);
                return saved.ToArray();
            }
        }

        [Fact]
        public void DevToolsShowTheSettingsAndWriteATestFile()
        {
            var page = _site.Get("DevTools.aspx", new CookieContainer());
            Assert.Contains("<td>IsDebugMode</td><td>True</td>", page);

            var written = _site.Get("DevTools.aspx", new CookieContainer(), SolriVex.Tests.ServedSiteFixture.PostBack(page, ("btnTestFileWrite", "Test File Write")));
            Assert.Matches("The following text was written to .*TestFile.txt successfully: <br/>Here is some text dated ", written);
        }

        [Fact]
        public void LogoutEndsTheSignIn()
        {
            var cookies = _site.SignedIn("KT", true);
            _site.PageMethod("Home.aspx/Logout", cookies, new { });

            using (var response = _site.Send("Home.aspx", cookies))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.StartsWith("/Login.aspx", response.Headers["Location"]);
            }
        }
    }
}
