using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SolriVex.DocumentManagement.Client.Http;
using SolriVex.PracticeManagement.ApplicationService.BringUps;
using SolriVex.PracticeManagement.ApplicationService.Cabinets;
using SolriVex.PracticeManagement.ApplicationService.DMS;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.ApplicationService.ScanDocument;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

namespace SolriVex.PracticeManagement.ApplicationService.Tests
{
    /// <summary>FoliosManager over the SQL stand-in: the folio register's searches, records, notes, deletes and signed URLs.</summary>
    [Collection("database")]
    public class FoliosTests
    {
        private readonly SqlServerFixture _db;
        private readonly FoliosManager _manager = new FoliosManager();

        public FoliosTests(SqlServerFixture db)
        {
            _db = db;
        }

        /// <summary>Saves a new folio of a matter as the sites do (a new record, then UpdateFolios).</summary>
        internal static int AddFolio(int folioNo, int matter, string text, string secLevel = "", string author = "I31F1", string reg = "I", int origFolio = 0, int version = 1)
        {
            var manager = new FoliosManager();
            var ds = manager.GetNewFolioRecord();
            var row = ds.Folios[0];
            row.Folio_No = folioNo;
            row.mfo_matter = matter;
            row.wt_text = text;
            row.mfo_sec_level = secLevel;
            row.mfo_author = author;
            row.mfo_reg_type = reg;
            row.mfo_to_from = "Vendor Pty Ltd";
            row.mfo_orig_fol_no = origFolio;
            row.mfo_ver_no = version;
            return manager.UpdateFolios(ds, author);
        }

        private static int[] Nos(FoliosDataSet ds) => ds.Folios.Select(f => f.Folio_No).ToArray();

        [Fact]
        public void Searches_return_the_folios_the_user_may_see()
        {
            _db.Execute("INSERT INTO Client (cm_client_no, cm_name) VALUES ('I31C300', 'Brown Trading')");
            _db.Execute("INSERT INTO Matter (cma_matter, cma_client, cma_desc) VALUES (31300, 'I31C300', 'Brown sale')");
            AddFolio(310300, 31300, "Letter from the vendor about settlement", author: "I31FS");
            AddFolio(310301, 31300, "Reply to the vendor confirming settlement", "A", "I31FS", "O");
            AddFolio(310302, 31300, "Private note on settlement", "$", "I31F2", "O");
            var from = DateTime.Today.AddDays(-1);

            var all = _manager.SearchByFileNo("M", 31300);
            Assert.Equal(new[] { 310302, 310301, 310300 }, Nos(all));
            Assert.Equal(new[] { "Matter", "Brown sale", "31300", "N" }, new[] { all.Folios[2].wt_file_ind_desc, all.Folios[2].wt_file_no_desc, all.Folios[2].wt_file_no, all.Folios[2].wt_attachments });
            Assert.Equal(new[] { 310300 }, Nos(_manager.SearchByAuthor("I31FS", from, DateTime.Today.AddDays(1), "I,O", "", "I31FS", 0)));
            Assert.Equal(new[] { 310302, 310301 }, Nos(_manager.SearchByDateOfWriting("O", from, DateTime.Today.AddDays(1), "A", "I31F2", 0)).Where(n => n >= 310300 && n < 310400));
            Assert.Equal(new[] { 310301, 310300 }, Nos(_manager.SearchByEntityID("I31C300", "A", "I31F1", 0)));
            Assert.Equal(new[] { 310301 }, Nos(_manager.SearchByParty("VENDOR", from, DateTime.Today.AddDays(1), "O", "A", "I31F1", 0)).Where(n => n >= 310300 && n < 310400));
            Assert.Equal(new[] { 310301, 310300 }, Nos(_manager.SearchByFileWordInText(_manager.SQLContainsString("vendor settlement"), "I,O", null, null, "M", 31300, "", "A", "I31F1", 0)));
            Assert.Equal(new[] { 310301 }, Nos(FolioSearchHelper.Search(false, "\"confirming settlement\"", "I,O", null, null, "M", 31300, "", "A", "I31F1", 0).Result));
            Assert.Equal(new[] { 310302, 310300 }, Nos(_manager.SearchByFolioNos(new[] { 310302, 310301, 310300, 319999 }, "", "I31F2")));
            Assert.Equal(new[] { 310300, 310301 }, Nos(_manager.SearchByFolioNos(new List<int> { 310300, 310301 }, "A", "I31F1", true)));
            Assert.Equal(new[] { 310302, 310300 }, _manager.SearchByVarious(null, "M", 31300, null, 0, "I31F2").AsEnumerable().Select(r => r.Field<int>("Folio_No")));
            Assert.Empty(_manager.SearchByFolioNo(310301, "", "I31F1").Folios);
        }

        [Fact]
        public void An_in_document_search_with_a_callers_token_leaves_the_shared_dms_client_with_its_own()
        {
            _db.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Flag, Par_parent) VALUES ('DS', 'I31DMS3', 'Third', 'Y', 'http://127.0.0.1:9/')");
            var shared = DmsClientInstancesManager.GetClient("I31DMS3");
            FolioSearchHelper.Search(true, "settlement", "I,O", null, null, "M", 31300, "", "A", "I31F1", 0, "caller-token");
            Assert.False(shared.InnerClient.DefaultRequestHeaders.TryGetValues(DmsClient.AUTH_TOKEN_KEY, out var tokens) && tokens.Contains("caller-token"));
        }

        [Fact]
        public void Records_are_read_updated_and_versioned_and_a_stale_or_unknown_one_is_refused()
        {
            AddFolio(310310, 31310, "Lease draft");
            AddFolio(310311, 31310, "Lease draft, second version", origFolio: 310310, version: 2);
            Assert.Throws<ServiceException>(() => _manager.GetFoliosRecord(319998));

            var read = _manager.GetFoliosRecord(310310);
            _manager.UpdateDiscoverable(new List<int> { 310310, 310311 }, "I31F1", true);
            Assert.Throws<ServiceException>(() => _manager.UpdatePrivileged(new List<int> { 310310, 319998 }, "I31F1", true));
            Assert.Equal(new[] { "Y", "Y", "", "" }, _manager.SearchByFileNo("M", 31310).Folios.SelectMany(f => new[] { f.mfo_discoverable, f.mfo_privileged }).OrderByDescending(v => v));
            read.Folios[0].wt_text = "Changed since";
            Assert.Throws<ServiceException>(() => _manager.UpdateFolios(read, "I31F1"));

            Assert.True(_manager.CheckIfLaterVersionFolioExists(310310));
            Assert.False(_manager.CheckIfLaterVersionFolioExists(310311));
            Assert.Equal(2, _manager.GetVersionCount(310310));
            Assert.Equal(310311, _manager.GetLatestFolio(310310));
            Assert.Throws<ServiceException>(() => _manager.GetLatestFolio(319998));
        }

        [Fact]
        public void An_abridged_note_adds_a_note_folio_and_its_bring_up_and_an_empty_note_is_refused()
        {
            _db.Execute("INSERT INTO Matter (cma_matter, cma_desc) VALUES (31320, 'Notes')");
            _manager.AddAbridgedNote("I31F1", "M", 31320, "I31F2", DateTime.Today, "Phoned the client", true, "I31F3", "CALL", "Call back", DateTime.Today.AddDays(2));

            var note = Assert.Single(_manager.SearchByFileNo("M", 31320).Folios);
            Assert.Equal(new[] { "X", "I31F2", "Phoned the client" }, new[] { note.mfo_reg_type, note.mfo_author, note.wt_text });
            var bringUp = Assert.Single(new BringUpsManager().SearchByFileNo("M", "31320", DateTime.Today, DateTime.Today.AddDays(5), false, 0, "", "", "").BringUps);
            Assert.Equal(new[] { "I31F3", "CALL", "Call back" }, new[] { bringUp.tdl_officer, bringUp.tdl_nxt_act, bringUp.tdl_details });
            Assert.Throws<ServiceException>(() => _manager.AddAbridgedNote("I31F1", "M", 31320, "I31F2", DateTime.Today, " ", false, "", "", "", DateTime.Today));
            Assert.Throws<ServiceException>(() => _manager.AddAbridgedNote("I31F1", "M", 31999, "I31F2", DateTime.Today, "Note", false, "", "", "", DateTime.Today));
        }

        [Fact]
        public void A_folio_is_deleted_with_its_stored_files_only_with_the_action_date_read()
        {
            AddFolio(310330, 31330, "To be deleted");
            new FoliosStorageManager().CreateFolioStorageRecord("I31F1", 310330, "I31DMS", "/docs/310330.pdf", "pdf", false, false, "310330.pdf", 10, null, null, null);
            var folio = _manager.GetFoliosRecord(310330).Folios[0];
            var delete = new DeleteDataSet();
            delete.Delete.AddDeleteRow(310330, folio.mfo_act_date.AddSeconds(-1), "I31F1");

            Assert.Throws<ServiceException>(() => _manager.DeleteFolio(delete));
            delete.Delete[0].act_date = folio.mfo_act_date;
            _manager.DeleteFolio(delete);
            Assert.Throws<ServiceException>(() => _manager.GetFoliosRecord(310330));
            Assert.Empty(new FoliosStorageManager().SearchByFolioNo(310330).Folios_Storage);
        }

        [Fact]
        public void A_signed_url_leads_back_to_its_folio_until_it_expires()
        {
            AddFolio(310340, 31340, "Shared document");
            _manager.CreateSignedURL(310340, "https://files/310340?signature=a", 2, "I31F1");
            _manager.CreateSignedURL(310340, "https://files/310340?signature=old", 0, "I31F1");

            Assert.Equal(310340, _manager.GetSignedURLFolio("https://files/310340?signature=a"));
            Assert.Throws<ServiceException>(() => _manager.GetSignedURLFolio("https://files/310340?signature=old"));
            Assert.Throws<ServiceException>(() => _manager.GetSignedURLFolio("https://files/310340?signature=none"));
            Assert.Throws<ServiceException>(() => _manager.CreateSignedURL(319998, "https://files/x", 1, "I31F1"));
        }

        [Fact]
        public void File_notes_are_printed_from_an_entry_and_from_a_list_of_folios()
        {
            _db.Execute("INSERT INTO Client (cm_client_no, cm_name) VALUES ('G4C1', 'Green Pty Ltd')");
            _db.Execute("INSERT INTO Matter (cma_matter, cma_client, cma_desc) VALUES (44110, 'G4C1', 'Green lease')");
            _db.Execute("INSERT INTO Resources (re_res_no, re_descript) VALUES ('G4A', 'Author Ann')");
            var entry = _manager.GetFileNoteForPrinting(44110, "09:00", "G4A", DateTime.Today, "Called", "G4ATT", 1, "Attend", 300, "G4PH", 2, "Copies", 5, 0).FormData.Rows[0];
            Assert.Equal("Green lease Green Pty Ltd Author Ann Called 305", $"{entry["matter_desc"]} {entry["client_name"]} {entry["author_name"]} {entry["note_text"]} {entry["total"]:0}");
            Assert.Throws<ServiceException>(() => _manager.GetFileNoteForPrinting(44999, "", "G4A", DateTime.Today, "", "", 0, "", 0, "", 0, "", 0, 0));

            AddFolio(44110, 44110, "First note", author: "G4A", reg: "X");
            AddFolio(44111, 44110, "Second note", author: "G4A", reg: "X");
            var list = _manager.GetFileNotesForPrinting("44111,44110").FormData.Rows.Cast<DataRow>();
            Assert.Equal(new[] { "44110 First note Author Ann", "44111 Second note Author Ann" }, list.Select(r => $"{r["folio_no"]} {r["note_text"]} {r["author_name"]}"));
        }

        [Fact]
        public void A_mobile_workbench_entry_saves_its_note_and_charges_its_time_at_the_matters_scale()
        {
            _db.Execute("INSERT INTO Matter (cma_matter, cma_desc, cma_scale, cma_date_cl) VALUES (44100, 'Mobile', 'G4S', NULL), (44101, 'Closed', 'G4S', '2024-01-01 00:00:00.000')");
            _db.Execute("INSERT INTO ChargeRates (mrc_scale, mrc_act_code, mrc_rate, mrc_scale_rate) VALUES ('G4S', 'G4ATT', 300, 10)");
            _manager.UpdateMobileTimeEntryTables("G4U", "G4L", 44100, "G4J", 0, DateTime.Today, DateTime.Today, 900, 930, "Met the client", "", false, false, true,
                "G4ATT", "Attend", 0.5m, 2, "G4PH", "Copies", 1, 12.5m);

            var note = Assert.Single(_manager.SearchByFileNo("M", 44100).Folios);
            Assert.Equal(new[] { "X", "Met the client" }, new[] { note.mfo_reg_type, note.wt_text });
            var lines = TestRows.Query(_db, "select mc_tr_type, mc_amount, mc_ref_no from Cost_History where mc_matter = 44100 order by mc_tr_type desc");
            Assert.Equal(new[] { $"T 170 {note.Folio_No}", $"D 12.5 {note.Folio_No}" }, lines.Select(r => $"{r[0]} {Convert.ToDecimal(r[1]):0.##} {r[2]}"));
            Assert.Throws<ServiceException>(() => _manager.UpdateMobileTimeEntryTables("G4U", "G4L", 44101, "G4J", 0, DateTime.Today, DateTime.Today, 900, 930, "Late", "",
                false, false, true, "G4ATT", "Attend", 1, 0, "", "", 0, 0));
        }

        [Fact]
        public void Retention_bring_ups_are_made_for_each_folio_and_an_unknown_folio_is_refused()
        {
            _db.Execute("INSERT INTO Matter_Folios (Folio_No, mfo_matter) VALUES (44120, 44120), (44121, 44120), (44122, 44120)");
            _manager.CreateRetentionBringups("G4D", "G4R7", "Review for destruction", "G4U", "44120,44121");

            var bringUps = TestRows.Query(_db, "select tdl_ref_no, tdl_officer, tdl_details from To_Do_List where tdl_ref_ind = 'F' and tdl_ref_no like '4412%' order by tdl_item_no");
            Assert.Equal(new[] { "44120 G4D Review for destruction", "44121 G4D Review for destruction" }, bringUps.Select(r => $"{r[0]} {r[1]} {r[2]}"));
            Assert.Equal("G4R7", _manager.GetFoliosRecord(44121).Folios[0].mfo_retention_type);
            Assert.Throws<ServiceException>(() => _manager.CreateRetentionBringups("G4D", "G4R7", "", "G4U", "44122,44999"));
            Assert.Null(_manager.GetFoliosRecord(44122).Folios[0]["mfo_retention_type"] as string);
        }

        [Fact]
        public void A_forms_information_type_finds_the_matters_folios_of_that_type()
        {
            _db.Execute("INSERT INTO Matter_Folios (Folio_No, mfo_matter, mfo_info_type, mfo_date_crt) VALUES (44130, 44130, 'G4W', '2024-01-01'), (44131, 44130, 'G4W', '2024-02-01'), (44132, 44130, 'G4X', '2024-03-01')");
            Assert.Equal(new[] { 44130, 44131 }, _manager.GetInfoTypeDetails(44130, "G4W").FormData.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["Folio_No"])));
            Assert.Empty(_manager.GetInfoTypeDetails(44130, "G4Z").FormData.Rows);
        }
    }

    /// <summary>FoliosStorageManager over the SQL stand-in: stored files, check-out and in, the DMS server choice, archiving.</summary>
    [Collection("database")]
    public class FolioStorageTests
    {
        private readonly SqlServerFixture _db;
        private readonly FoliosStorageManager _manager = new FoliosStorageManager();

        public FolioStorageTests(SqlServerFixture db)
        {
            _db = db;
        }

        private int Store(int folioNo, string ext, bool finalise) =>
            _manager.CreateFolioStorageRecord("I31F1", folioNo, "I31DMS1", "/docs/" + folioNo + "." + ext, "." + ext, finalise, false, folioNo + "." + ext, 100, "sum" + folioNo, null, null).Delete[0].id;

        [Fact]
        public void Storage_records_are_created_searched_updated_and_deleted()
        {
            FoliosTests.AddFolio(310400, 31400, "Contract");
            FoliosTests.AddFolio(310401, 31400, "E-mail from the bank");
            int docx = Store(310400, "docx", false), msg = Store(310401, "msg", true);
            Assert.Throws<ServiceException>(() => Store(319997, "pdf", false));

            var folio = new FoliosManager().GetFoliosRecord(310400).Folios[0];
            Assert.Equal(new object[] { "Y", docx, "310400.docx", "docx" }, new object[] { folio.wt_attachments, folio.wt_1st_fs_id, folio.fs_file_name, folio.fs_storage });
            Assert.Equal(new[] { docx, msg }, _manager.SearchByFileNo("M", 31400).Folios_Storage.Select(s => s.fs_id));
            Assert.Equal(1, _manager.CountByTypeAndID("docx", docx, msg, "I31DMS1"));
            Assert.Equal(new[] { msg }, _manager.SearchNullMailAttachmentCount("I31DMS1", docx, 0).Folios_Storage.Select(s => s.fs_id));
            Assert.Equal(new[] { 310401 }, new FoliosManager().SearchByMailChecksum("", "I31F1", "sum310401", null, "sum310401").Folios.Select(f => f.Folio_No));

            var info = _manager.GetFolioInfoForDms(310401, "I31F1");
            Assert.Equal(new[] { "/docs/310401.msg", "Z" }, new[] { info.AttachmentFileLocation, info.AttachmentFileStatus });

            var record = _manager.GetFoliosStorageRecord(msg);
            record.Folios_Storage[0].fs_mail_attachment_count = 2;
            _manager.UpdateFoliosStorage(record, "I31F2");
            Assert.Throws<ServiceException>(() => _manager.UpdateFoliosStorage(record, "I31F2"));
            Assert.Equal("I31F2", _manager.GetByStorageID(msg).FolioDocument[0].fs_act_user);
            Assert.Empty(_manager.SearchNullMailAttachmentCount("I31DMS1", docx, 0).Folios_Storage);
            record = _manager.GetFoliosStorageRecord(msg);
            record.Folios_Storage[0].Delete();
            _manager.UpdateFoliosStorage(record, "I31F2");
            Assert.Throws<ServiceException>(() => _manager.GetFoliosStorageRecord(msg));
        }

        [Fact]
        public void A_stored_file_is_checked_out_to_one_holder_and_its_versions_need_finalising()
        {
            FoliosTests.AddFolio(310410, 31410, "Will", "A");
            FoliosTests.AddFolio(310411, 31410, "Will, second version", "A", origFolio: 310410, version: 2);
            int first = Store(310410, "docx", false), second = Store(310411, "docx", false);

            Assert.NotNull(_manager.CheckoutDocument(first, "I31F1", "[PC1]C:\\dms\\will.docx", "docx", "I31F1"));
            Assert.Throws<ServiceException>(() => _manager.CheckoutDocument(first, "I31F2", "[PC2]C:\\dms\\will.docx", "docx", "I31F2"));
            var held = Assert.Single(_manager.GetCheckoutRecords("I31F1", 0).FolioDocument, d => d.fs_id == first);
            Assert.Equal(new[] { "Y", "I31F1", "[PC1]C:\\dms\\will.docx" }, new[] { held.wt_checked_out, held.fes_holder, held.fes_location });

            var check = _manager.CheckCreateNewVersion(310411, "I31F2", "A");
            Assert.True(check.CheckedOutToOtherUsers);
            Assert.Equal(new[] { first, second }, check.DocumentsNeedingFinalising.Select(d => d.fs_id));
            Assert.False(_manager.CheckCreateNewVersion(310411, "I31F1", "A").Error);

            Assert.Throws<ServiceException>(() => _manager.Checkin(first, "I31F2", DateTime.Now, 200, null));
            _manager.Checkin(first, "I31F1", DateTime.Now, 200, null);
            Assert.Throws<ServiceException>(() => _manager.UndoCheckout(first, "I31F1"));
            var back = _manager.GetByStorageID(first, "I31F1", "A").FolioDocument[0];
            Assert.Equal(new object[] { "N", 200m }, new object[] { back.wt_checked_out, back.fs_file_size });

            _manager.Finalise("I31F1", first, false);
            Assert.Equal(new[] { second }, _manager.CheckCreateNewVersion(310411, "I31F1", "A").DocumentsNeedingFinalising.Select(d => d.fs_id));
            Assert.Throws<ServiceException>(() => _manager.CheckoutDocument(first, "I31F1", "[PC1]C:\\dms\\will.docx", "docx", "I31F1"));
        }

        [Fact]
        public void The_dms_server_is_the_files_own_else_the_given_else_the_default()
        {
            _db.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Flag, Par_parent) VALUES " +
                "('DS', 'I31DMS1', 'First', 'Y', 'http://localhost/dms1/'), ('DS', 'I31DMS2', 'Second', 'N', 'http://localhost/dms2/'), ('DM', 'DEFAULT', 'I31DMS2', '', '')");
            FoliosTests.AddFolio(310420, 31420, "Filed on the first server");
            Store(310420, "pdf", true);
            FoliosTests.AddFolio(310421, 31421, "Not stored yet");

            Assert.Equal("I31DMS1", _manager.GetMnemonic(31420, "M"));
            Assert.Equal("", _manager.GetMnemonic(31421, "M"));
            Assert.Equal("http://localhost/dms1/", _manager.DmsGetClientForFolio(310420).ServiceUrl);
            Assert.Equal("I31DMS1", _manager.DmsGetClientForFolio(310421, "I31DMS1").Mnemonic);
            Assert.Equal("I31DMS2", _manager.DmsGetClientByFileAssociation("M", 31421).Mnemonic);
            Assert.Contains("I31DMS1", _manager.DmsGetClientsForInDocumentSearching().Select(c => c.Mnemonic));
            Assert.DoesNotContain("I31DMS2", _manager.DmsGetClientsForInDocumentSearching().Select(c => c.Mnemonic));
            Assert.Null(_manager.DmsGetClientByMnemonic("I31NONE"));
        }

        [Fact]
        public void Archive_actions_move_the_stored_file_when_they_pass()
        {
            FoliosTests.AddFolio(310430, 31430, "Old file");
            int stored = Store(310430, "pdf", true);
            _db.Execute("INSERT INTO FoliosArch (fa_id, fa_action, fa_fs_id, fa_locator) VALUES (31430, 'I31ARC', @s, '/docs/310430.pdf'), (31431, 'I31ARC', @s, '/docs/310430.pdf')", ("@s", stored));

            Assert.Equal("I31ARC", _manager.GetArchivedFolioAction(31430).Rows[0]["fa_action"]);
            _manager.UpdateArchivedStorageRecord("I31F1", 31430, "/archive/310430.pdf", false);
            _manager.UpdateArchivedStorageRecord("I31F1", 31431, "/nowhere/310430.pdf", true);
            Assert.Throws<ServiceException>(() => _manager.UpdateArchivedStorageRecord("I31F1", 319997, "/x", false));

            var done = _manager.GetArchivedFolios("I31F1", "I31ARC").Tables[0];
            Assert.Equal(new[] { "Passed", "Failed" }, done.AsEnumerable().Select(r => r.Field<string>("fa_status")));
            Assert.Equal("/archive/310430.pdf", _manager.GetFoliosStorageRecord(stored).Folios_Storage[0].fs_locator);
            Assert.Contains(stored, _manager.SearchAll(true).Folios_Storage.Select(s => s.fs_id));
            _manager.DeleteFoliosArch(done, "I31F1");
            Assert.Equal(0, _manager.GetArchivedFolios("I31F1", "I31ARC").Tables[0].Rows.Count);
        }
    }

    /// <summary>ScanDocumentManager and CabinetsManager over the SQL stand-in.</summary>
    [Collection("database")]
    public class ScanDocumentAndCabinetsTests
    {
        [Fact]
        public void Scanned_documents_of_a_folio_are_saved_and_read_and_an_unread_one_finds_its_folio()
        {
            FoliosTests.AddFolio(310500, 31500, "Scanned letter", author: "I31F5");
            var manager = new ScanDocumentManager();
            var ds = new ScanDocDataSet();
            foreach (var pages in new[] { 1, 3 })
            {
                var row = ds.ScanDocs.NewScanDocsRow();
                foreach (DataColumn column in ds.ScanDocs.Columns)
                {
                    row[column] = column.DataType == typeof(string) ? "" : column.DataType == typeof(DateTime) ? (object)DateTime.Today : 0;
                }
                row.sc_folio_no = 310500;
                row.sc_author = "I31F5";
                row.sc_no_pages = pages;
                row.sc_read_status = "N";
                row.Setsc_date_readNull();
                ds.ScanDocs.AddScanDocsRow(row);
            }
            manager.UpdateScanDocuments(ds, "I31F5");
            Assert.All(ds.ScanDocs, r => Assert.True(r.sc_id > 0));

            var read = manager.GetFolioScanDocument(310500);
            Assert.Equal(new[] { 1, 3 }, read.ScanDocs.Select(r => r.sc_no_pages));
            Assert.Equal(new[] { 310500 }, new FoliosManager().SearchByUnread("I31F5", "", "").Folios.Select(f => f.Folio_No));
            read.ScanDocs[0].sc_read_status = "Y";
            manager.UpdateScanDocuments(read, "I31F5");
            var stale = manager.GetFolioScanDocument(310500);
            stale.ScanDocs[0].sc_act_date = stale.ScanDocs[0].sc_act_date.AddSeconds(-1);
            stale.ScanDocs[0].sc_read_status = "N";
            Assert.Throws<ServiceException>(() => manager.UpdateScanDocuments(stale, "I31F5"));
            Assert.Equal(new[] { "Y", "N" }, manager.GetFolioScanDocument(310500).ScanDocs.Select(r => r.sc_read_status));

            var removed = manager.GetFolioScanDocument(310500);
            removed.ScanDocs[1].Delete();
            manager.UpdateScanDocuments(removed, "I31F5");
            Assert.Equal(new[] { 1 }, manager.GetFolioScanDocument(310500).ScanDocs.Select(r => r.sc_no_pages));
        }

        [Fact]
        public void Cabinets_hold_folios_in_order_are_copied_and_deleted_with_the_action_date_read()
        {
            var manager = new CabinetsManager();
            var cabinets = new CabinetsDataSet();
            foreach (var (name, level) in new[] { ("I31 settlement bundle", ""), ("I31 court book", "S") })
            {
                cabinets.Cabinets.AddCabinetsRow(DateTime.Now, "M", "31510", "N", 0, name, "", level);
            }
            var ids = manager.UpdateCabinets(cabinets.Cabinets, "I31F6");
            foreach (var folio in new[] { 310511, 310510 })
            {
                var items = new CabinetsDataSet.Cabinet_ItemsDataTable();
                items.AddCabinet_ItemsRow(DateTime.Now, ids[0], "F", folio.ToString(), 0, manager.GetMaxSortOrderOfCabinetItem(ids[0]) + 1);
                manager.UpdateCabinetItems(items, "I31F6");
            }

            Assert.Equal("310511,310510", manager.GetCabinetContents(ids[0]));
            Assert.Equal(new[] { ids[0] }, manager.GetCabinetsContainingFolio(310510));
            Assert.Equal(new[] { ids[0] }, manager.SearchCabinetsByMatter(31510, 0, "I31F6", "A").Select(c => c.cab_id));
            Assert.Equal(new[] { ids[1], ids[0] }, manager.SearchCabinetsByMatter(31510, 0, "I31F6", "A,S").Select(c => c.cab_id));
            Assert.Equal(new[] { ids[1] }, manager.SearchCabinetsByName("COURT BOOK", 0, "I31F6", "S").Select(c => c.cab_id));
            var first = manager.SearchCabinetItemsByCabinet(ids[0], "I31F6", "")[0];
            manager.SetCabinetItemSortOrder(first.cabi_id, 9, "", "I31F6");
            Assert.Equal("310510,310511", manager.GetCabinetContents(ids[0]));

            int copy = manager.CopyCabinetAndItems(ids[0], "M", "31511", true, "I31 copy", "", "I31F7").Value;
            Assert.Equal("310510,310511", manager.GetCabinetContents(copy));
            Assert.Empty(manager.SearchCabinetsByCreator("I31F7", 0, "I31F7", "", false));
            Assert.Throws<ServiceException>(() => manager.CopyCabinetAndItems(319996, "M", "31511", false, "x", "", "I31F7"));

            var cabinet = manager.GetCabinet(ids[0], "I31F6", "")[0];
            var delete = new DeleteDataSet();
            delete.Delete.AddDeleteRow(ids[0], cabinet.cab_act_date.AddSeconds(-1), "I31F6");
            Assert.Throws<ServiceException>(() => manager.DeleteCabinets(delete));
            delete.Delete[0].act_date = cabinet.cab_act_date;
            manager.DeleteCabinets(delete);
            Assert.Equal("", manager.GetCabinetContents(ids[0]));
            Assert.Equal(new[] { copy }, manager.GetCabinetsContainingFolio(310510));
        }
    }
}
