using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using SolriVex.DMS.Models;
using SolriVex.DocumentManagement.Client.Http;
using SolriVex.DocumentManagement.Client.Http.Errors;
using SolriVex.DocumentManagement.Models;
using SolriVex.Jobs;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.ApplicationService.JobScheduler;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

namespace SolriVex.DMS.Tests
{
    /// <summary>
    /// The document service as its clients call it: DmsClient against the served service (DmsServiceFixture), one
    /// test a route group; data of matters 21100.. and ids 21100...
    /// </summary>
    [Collection("dms")]
    public class ServiceTests
    {
        private static readonly CancellationToken None = CancellationToken.None;
        private readonly DmsServiceFixture _dms;
        private readonly string _local = Path.Combine(Path.GetTempPath(), "dms-client-" + Guid.NewGuid().ToString("N"));

        public ServiceTests(DmsServiceFixture dms)
        {
            _dms = dms;
            DmsClient.Globals.ReadOnlyPath = Path.Combine(_local, "read");
        }

        private DmsClient Client => _dms.Client;

        private static T Wait<T>(System.Threading.Tasks.Task<T> task)
        {
            try { return task.Result; }
            catch (AggregateException e) { throw e.Flatten().InnerException; }
        }

        private string LocalFile(string name, string text)
        {
            var path = Path.Combine(_local, name);
            Directory.CreateDirectory(_local);
            File.WriteAllText(path, text);
            return path;
        }

        private int Upload(int matter, string precis, string text)
        {
            var folio = new Folio("APPSERVER", "APPSERVER", "M", matter) { Precis = precis, AttachmentFileExtension = "txt", OverrideFileName = precis };
            return Wait(Client.UploadNewFolioWithAttachment(folio, LocalFile(precis + ".txt", text)));
        }

        private static DmsDataSet.FolioDocumentRow Stored(int folio) => new FoliosStorageManager().SearchByFolio(folio).FolioDocument.FirstOrDefault();

        /// <summary>The check-in that DmsClientUI sends: the storage record's change date, then the file.</summary>
        private HttpStatusCode CheckIn(int folio, DateTime changeDate, string file)
        {
            using (var content = new MultipartContent())
            {
                content.Add(Client.ConvertObjectToStreamContent(new CheckInAttachmentRequest { StorageRecordChangeDate = changeDate }));
                content.Add(new StreamContent(File.OpenRead(file)));
                return Client.InnerClient.PutAsync($"api/folios/{folio}/CheckInAttachment", content).Result.StatusCode;
            }
        }

        [Fact]
        public void AFolioIsUploadedDownloadedCheckedOutAndInCopiedAndDeletedAsLastRead()
        {
            int id = Upload(21100, "Settlement letter", "The settlement is on Friday.");
            string read = Wait(Client.DownloadFolioAttachment(id, None));
            Assert.Equal(new[] { "Settlement letter.txt", "The settlement is on Friday." }, new[] { Path.GetFileName(read), File.ReadAllText(read) });
            // Its ETag (time and size) unchanged, the copy held is kept: the service sends no body.
            var time = File.GetLastWriteTimeUtc(read);
            File.WriteAllText(read, "The settlement is on Monday.");
            File.SetLastWriteTimeUtc(read, time);
            Assert.Equal("The settlement is on Monday.", File.ReadAllText(Wait(Client.DownloadFolioAttachment(id, None))));

            string checkedOut = Wait(Client.CheckOutFolioAttachment(id, Path.Combine(_local, "out"), None, "APPSERVER"));
            Assert.Equal(Path.Combine(_local, "out", "Settlement letter.txt"), checkedOut);
            Assert.Equal("APPSERVER", Stored(id).fes_holder);
            var changed = LocalFile("changed.txt", "The settlement moved to next Tuesday.");
            Assert.Equal(HttpStatusCode.PreconditionFailed, CheckIn(id, Stored(id).fs_act_date.AddMinutes(-1), changed));
            Assert.Equal(HttpStatusCode.OK, CheckIn(id, Stored(id).fs_act_date, changed));
            Assert.Equal(new[] { "", "The settlement moved to next Tuesday." }, new[] { Stored(id).fes_holder, File.ReadAllText(Wait(Client.DownloadFolioAttachment(id, None))) });

            int copy = Wait(Client.AddFolio(new Folio("APPSERVER", "APPSERVER", "M", 21100) { Precis = "Copy of the letter" }));
            Assert.True(Wait(Client.CopyFolioAttachment(id, copy)));
            Assert.Equal("The settlement moved to next Tuesday.", File.ReadAllText(Wait(Client.DownloadFolioAttachment(copy, None))));
            Assert.Contains("already has an attachment", Assert.Throws<DmsClientException>(() => Wait(Client.CopyFolioAttachment(id, copy))).Message);

            Assert.Throws<DmsClientException>(() => Wait(Client.DeleteFolioAttachment(copy, Stored(copy).fs_act_date.AddMinutes(-1))));
            string stored = Stored(copy).fs_locator;
            Assert.True(Wait(Client.DeleteFolioAttachment(copy, Stored(copy).fs_act_date)));
            Assert.False(File.Exists(stored));
            Assert.Contains("has no attachment", Assert.Throws<DmsClientException>(() => Wait(Client.DownloadFolioAttachment(copy, None, "", Path.Combine(_local, "gone")))).Message);

            using (var anonymous = new HttpClient())
            {
                Assert.Equal(HttpStatusCode.Unauthorized, anonymous.GetAsync(_dms.Url + "api/folios/" + id + "/attachment").Result.StatusCode);
            }
        }

        /// <summary>A new folio in chunks, as DmsClient sends one above 2 GiB: the folio's model again with each chunk.</summary>
        [Fact]
        public void ANewFoliosChunksAreJoinedAndStoredWithTheLast()
        {
            var folio = new Folio("APPSERVER", "APPSERVER", "M", 21100) { Precis = "Deed in chunks", AttachmentFileExtension = "txt", OverrideFileName = "Deed", ChangeDate = DateTime.Now };
            Func<int, bool, string, int> chunk = (no, last, text) =>
            {
                folio.FileChunkNo = no;
                folio.FileChunkLast = last;
                using (var content = new MultipartContent())
                {
                    content.Add(Client.ConvertObjectToStreamContent(folio));
                    content.Add(new StringContent(text));
                    return Client.AddFolioContinuation(Client.InnerClient.PostAsync("api/folios", content).Result);
                }
            };
            int id = chunk(1, false, "Part one. ");
            Assert.Null(Stored(id));
            Assert.Equal(id, chunk(2, true, "Part two."));
            Assert.Equal("Part one. Part two.", File.ReadAllText(Wait(Client.DownloadFolioAttachment(id, None))));
            Assert.Contains("Chunk 2 of the upload is missing", Assert.Throws<DmsClientException>(() => chunk(3, true, "Stray.")).Message);
        }

        [Fact]
        public void APrecedentAndItsBrandedVariantAreUploadedDownloadedAndDeletedAsLastRead()
        {
            _dms.Db.Execute("INSERT INTO Precedent_Reg (pre_ID, pre_type, pre_doc_full_name) VALUES (21100, 'Letters/I21/Engagement', 'engagement.docx');" +
                "INSERT INTO Precedent_Reg_Brand (prb_id, prb_pre_id, prb_brand) VALUES (21101, 21100, 'NORTH')");
            Assert.True(Wait(Client.UploadDocumentPrecedent("21100", new MemoryStream(new byte[] { 1, 2, 3 }), None)));
            Assert.True(Wait(Client.UploadDocumentPrecedent("B-21101", new MemoryStream(new byte[] { 9 }), None)));
            string plain = Wait(Client.DownloadDocumentPrecedent("21100", None, "", Path.Combine(_local, "21100")));
            string branded = Wait(Client.DownloadDocumentPrecedent("B-21101", None, "", Path.Combine(_local, "B-21101")));
            Assert.Equal("Engagement.docx", Path.GetFileName(plain));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(plain));
            Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(branded));
            Assert.Throws<DmsClientException>(() => Wait(Client.UploadDocumentPrecedent("21199", new MemoryStream(new byte[] { 1 }), None)));

            Assert.Throws<DmsClientException>(() => Wait(Client.DeleteDocumentPrecedent("21100", DateTime.Now.AddDays(-1))));
            Assert.True(Wait(Client.DeleteDocumentPrecedent("21100", File.GetLastWriteTime(plain))));
            Assert.Throws<DmsClientException>(() => Wait(Client.DownloadDocumentPrecedent("21100", None, "", Path.Combine(_local, "again"))));
        }

        [Fact]
        public void AFormAndItsBrandedVariantAreUploadedDownloadedAndDeleted()
        {
            _dms.Db.Execute("INSERT INTO Forms (wp_form_no, wp_template) VALUES ('I21F', 'transfer.pdf'); INSERT INTO Forms_Brand (wpb_form_no, wpb_brand, wpb_template) VALUES ('I21F', 'NORTH', 'north.pdf')");
            Assert.True(Wait(Client.UploadFormsProcessingForm("I21F", "", new MemoryStream(new byte[] { 5 }), None)));
            Assert.True(Wait(Client.UploadFormsProcessingForm("I21F", "NORTH", new MemoryStream(new byte[] { 6 }), None)));
            Assert.Throws<DmsClientException>(() => Wait(Client.UploadFormsProcessingForm("I21F", "SOUTH", new MemoryStream(new byte[] { 7 }), None)));
            string form = Wait(Client.DownloadFormsProcessingForm("I21F", "", None, Path.Combine(_local, "forms")));
            Assert.Equal(new object[] { "I21F.pdf", (byte)5 }, new object[] { Path.GetFileName(form), File.ReadAllBytes(form)[0] });
            Assert.Equal(6, File.ReadAllBytes(Wait(Client.DownloadFormsProcessingForm("I21F", "NORTH", None, Path.Combine(_local, "north"))))[0]);

            Assert.True(Wait(Client.DeleteFormsProcessingForm("I21F", File.GetLastWriteTime(form), "")));
            Assert.Throws<DmsClientException>(() => Wait(Client.DownloadFormsProcessingForm("I21F", "", None, Path.Combine(_local, "deleted"))));
        }

        [Fact]
        public void TheFolioSearchFindsTheFoliosWhoseDocumentsHoldEveryWord()
        {
            int friday = Upload(21110, "Letter one", "The settlement is on Friday.");
            int monday = Upload(21110, "Letter two", "The settlement moved to Monday.");
            Upload(21111, "Other matter", "The settlement moved to Monday.");

            var found = Wait(Client.SearchFolios(new FolioSearchRequest { SearchText = "\"settlement\" AND \"monday\"", FileInd = "M", FileNo = 21110, RegisterTypes = new List<string> { "I", "O" } }));
            Assert.Equal(new[] { monday }, found.Select(f => f.FolioNo));
            Assert.Equal(new[] { monday, friday }, Wait(Client.SearchFolios(new FolioSearchRequest { SearchText = "settlement", FileInd = "M", FileNo = 21110 })).Select(f => f.FolioNo));
        }

        /// <summary>FolioSearchHelper's in-document search: the database's text search joined to each DMS server flagged for it.</summary>
        [Fact]
        public void TheInDocumentSearchJoinsTheFoliosFoundInTheirTextAndInTheirDocuments()
        {
            int inText = Upload(21140, "Settlement on Monday", "Nothing to find.");
            int inDocument = Upload(21140, "Letter two", "The settlement moved to Monday.");
            Upload(21140, "Letter three", "The hearing is on Monday.");
            _dms.Db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, Par_Flag, Par_parent) VALUES ('DS', @s, 'Y', @u)", ("@s", FoliosRepository.Server), ("@u", _dms.Url));

            var found = FolioSearchHelper.Search(true, "settlement monday", "I,O", null, null, "M", 21140, "", "", "APPSERVER", 0);
            Assert.Empty(found.Errors);
            Assert.Equal(new[] { inDocument, inText }, found.Result.Folios.Select(f => f.Folio_No));
            Assert.Empty(FolioSearchHelper.Search(true, "settlement friday", "I,O", null, null, "M", 21140, "", "", "APPSERVER", 0).Result.Folios);
        }

        [Fact]
        public void ARequestFolioIsAddedOnlyWithTheWorkbenchsValidationKey()
        {
            _dms.Db.Execute("INSERT INTO Request_Fault (rf_request_no, rf_client) VALUES (21100, 'I21C'); DELETE FROM Parameters WHERE Par_Type = 'DS' AND Par_Code = 'REQ';" +
                "INSERT INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Acct1, par_act_date, par_act_usr, par_details_1, par_details_2, par_details_3, par_details_4) " +
                "VALUES ('DS', 'REQ', 'Requests', '', '2026-01-02 03:04:05.000', 'ADM', '', '', '', '')");
            // The key as RequestWorkbench's ASPFolios makes it.
            var par = new ParametersManager().SearchByParTypeAndCode("DS", "REQ").Parameters[0];
            var key = Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(
                $"{par.par_act_date:yyyy-MM-dd h:mm tt}{DateTime.Today:yyyy-MM-dd h:mm tt}{par.Par_Acct1}{par.par_act_usr}{par.Par_Descript}{par.par_details_1}{par.par_details_2}{par.par_details_3}{par.par_details_4}")));
            Func<string, int, ReqSystemAddFileNoteRequest> request = (k, no) => new ReqSystemAddFileNoteRequest
                { RequestNo = no, Precis = "Screenshot of the fault", UploadFileName = "fault.png", ValidationKey = k, ClientName = "Client Pty", ClientId = "I21C" };

            Assert.True(Wait(Client.AddRequestFolio(request(key, 21100), new MemoryStream(new byte[] { 137, 80 }))));
            Assert.Throws<DmsClientException>(() => Wait(Client.AddRequestFolio(request("not the key", 21100), new MemoryStream(new byte[] { 1 }))));
            Assert.Throws<DmsClientException>(() => Wait(Client.AddRequestFolio(request(key, 21199), new MemoryStream(new byte[] { 1 }))));

            var note = Assert.Single(new FoliosManager().SearchByFileNo("R", 21100).Folios);
            Assert.Equal(new[] { "Screenshot of the fault", "Client Pty", "fault", "png" }, new[] { note.wt_text, note.mfo_to_from, note.fs_file_name, note.fs_storage });
        }

        [Fact]
        public void AnArchiveActionMovesTheStoredFileIntoTheArchive()
        {
            int id = Upload(21120, "To archive", "Old correspondence.");
            var stored = Stored(id);
            _dms.Db.Execute("INSERT INTO FoliosArch (fa_id, fa_action, fa_fs_id, fa_locator) VALUES (21120, 'A', @s, @l)", ("@s", stored.fs_id), ("@l", stored.fs_locator));

            Assert.True(Wait(Client.FolioArchiveAction(21120)));
            Assert.Equal(Path.Combine(_dms.Docs, "Archive", "SolriVex", id.ToString(), id + ".txt"), Stored(id).fs_locator);
            Assert.Equal("Old correspondence.", File.ReadAllText(Wait(Client.DownloadFolioAttachment(id, None))));
            // Done once: the file is no longer where the action says; the attempt is recorded as failed.
            Assert.Throws<DmsClientException>(() => Wait(Client.FolioArchiveAction(21120)));
            Assert.Equal("Failed", new FoliosStorageManager().GetArchivedFolioAction(21120).Rows[0]["fa_status"]);
        }

        /// <summary>
        /// A SAI Global search job, run by the service's scheduler from its Jobs row: the order the firm placed (at the
        /// order service stand-in) becomes a folio with the certificate, a search result and its disbursement.
        /// </summary>
        [Fact]
        public void TheSchedulerRunsAJobFromItsRow()
        {
            using (var orders = new OrderServer.StandInServer(0, "firm", "secret"))
            {
                _dms.Db.Execute("INSERT INTO Matter (cma_matter, cma_desc) VALUES (21130, 'Purchase'); INSERT INTO Resources (re_res_no, re_descript) VALUES ('I21JS', 'Jo Smith');" +
                    "INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Date, Par_Num2) VALUES ('00', 'YBD', '2026-07-01', 1);" +
                    "DELETE FROM Parameters WHERE Par_Type = 'SPR' AND Par_Code = 'SAI'; INSERT INTO Parameters (Par_Type, Par_Code, Par_Descript, par_details_1, par_details_2, par_details_3, par_details_4, par_details7) " +
                    "VALUES ('SPR', 'SAI', 'Dye & Durham', 'Search result', 'SEARCH', 'SEARCHNG', 'I21CERT', @x);" +
                    "INSERT INTO Jobs (j_id, j_class_name, j_start, j_log_limit, j_run_on_startup, j_source, j_details) VALUES (21130, 'SolriVex.DMS.Jobs.SearchProviderJob, SolriVex.DMS', '2026-01-01', 5, 'N', 'DMS', " +
                    "'<SearchProviderJob><SearchProvider>SAI</SearchProvider></SearchProviderJob>')",
                    ("@x", "<Properties><Property name=\"BaseAddressResponse\">" + orders.Url + "</Property><Property name=\"ResponseAddressUri\">sai/orders</Property>"
                        + "<Property name=\"UserName\">firm</Property><Property name=\"Password\">token</Property></Properties>"));
                var order = orders.PlaceSaiOrder("firm", "token", "21130:I21JS", ("Title search", 25m));

                Client.JobSchedulerRun(21130).Wait();
                var manager = new JobSchedulerManager();
                for (int i = 0; i < 100 && !manager.GetJobLogs(21130).Any(l => l.jl_status == JobStatus.Complete); i++) Thread.Sleep(200);

                Assert.Contains("Orders Completed: 1\nOrders Failed: 0", manager.GetJobLogs(21130).Single().jl_details);
                Assert.True(order.Read);
                var folio = Assert.Single(new FoliosManager().SearchByFileNo("M", 21130).Folios);
                Assert.Equal(new[] { "Title search", "I21CERT", "I21JS" }, new[] { folio.wt_text, folio.mfo_type, folio.mfo_author });
                Assert.Equal(order.Certificates[0].Pdf, File.ReadAllBytes(Stored(folio.Folio_No).fs_locator));

                Assert.Contains("does not connect to an active job", Assert.Throws<DmsClientException>(() => Wait(Run(21199))).Message);
                Client.JobSchedulerRestart().Wait();
            }
        }

        private System.Threading.Tasks.Task<bool> Run(int jobId) => Client.JobSchedulerRun(jobId).ContinueWith(t => { t.Wait(); return true; });
    }
}
