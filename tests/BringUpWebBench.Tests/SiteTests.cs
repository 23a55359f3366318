using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using DmsFolio = SolriVex.DocumentManagement.Models.Folio;
using SolriVex.Protect;
using Xunit;

namespace BringUpWebBench.Tests
{
    /// <summary>
    /// The site served by its serve.sh over the SQL Server stand-in; user BW (security class A) with bring-ups of a matter and of a folio
    /// with a stored document: 8201 and 8202 due already, 8203 in 40 days, 8204 in 100 days.
    /// </summary>
    public sealed class SiteFixture : SolriVex.Tests.SignedInSiteFixture
    {
        public SiteFixture() : base("BringUpWebBench", "BRINGUP", "Login.aspx", "SolriVexAuth")
        {
            Db.Execute("INSERT INTO Resources (re_res_no, re_descript, re_system_access) VALUES ('BW', 'Bea West', 'P');" +
                       "INSERT INTO Security (sec_type, sec_user_id, sec_program) VALUES ('S', 'BW', 'A');" +
                       "INSERT INTO Client (cm_client_no, cm_name) VALUES ('E81', 'Ng, Lee');" +
                       "INSERT INTO Matter (cma_matter, cma_client, cma_desc, cma_sec_level, cma_ppl) VALUES (8001, 'E81', 'Ng estate', 'A', 'BW');" +
                       "INSERT INTO Matter_Folios (Folio_No, mfo_matter, mfo_file_ind, mfo_reg_type, mfo_type, mfo_to_from, mfo_text_word7, mfo_sec_level) VALUES (8101, 8001, 'M', 'I', 'INWARDS', 'Bank', 'Valuation', 'A');" +
                       "INSERT INTO Folios_Storage (fs_id, fs_folio_no, fs_storage, fs_file_name, fs_server) VALUES (8111, 8101, 'pdf', 'Valuation', 'DMS8');" +
                       "INSERT INTO To_Do_List (tdl_item_no, tdl_owner, tdl_officer, tdl_ref_ind, tdl_ref_no, tdl_limit_date, tdl_act_date, tdl_act_user, tdl_details, tdl_priority, " +
                       "tdl_est_time, tdl_client_web_access, tdl_reminder_flag, tdl_nxt_act, tdl_nxt_task, tdl_ol_ref, tdl_orig_officer, tdl_override_template) VALUES " +
                       "(8201, 'BW', 'BW', 'M', '8001', @past, @acted, 'BW', 'Lodge the will', 1, 0, 'N', 'N', '', '', '', '', ''), " +
                       "(8202, 'BW', 'BW', 'F', '8101', @past, @acted, 'BW', 'Read the valuation', 1, 0, 'N', 'N', '', '', '', '', ''), " +
                       "(8203, 'BW', 'BW', 'M', '8001', @soon, @acted, 'BW', 'Call the executor', 1, 0, 'N', 'N', '', '', '', '', ''), " +
                       "(8204, 'BW', 'BW', 'M', '8001', @later, @acted, 'BW', 'Distribute', 1, 0, 'N', 'N', '', '', '', '', '')",
                ("@past", DateTime.Today.AddDays(-2)), ("@soon", DateTime.Today.AddDays(40)), ("@later", DateTime.Today.AddDays(100)), ("@acted", new DateTime(2026, 3, 4, 10, 0, 0)));
        }
    }

    public class SiteTests : IClassFixture<SiteFixture>
    {
        private const string Field = "ctl00$ContentPlaceHolder1$MainLogin$";
        private const string Page = "ctl00$ContentPlaceHolder1$";
        private readonly SiteFixture _site;
        private readonly CookieContainer _bw;
        public SiteTests(SiteFixture site) { _site = site; _bw = site.SignedIn("BW"); }

        private Dictionary<string, object> Call(string method, object arguments) => (Dictionary<string, object>)_site.PageMethod("Default.aspx/" + method, _bw, arguments);

        [Fact]
        public void LoginPageRendersTheLoginFormAndCopyright()
        {
            var html = _site.Get("Login.aspx", new CookieContainer());

            Assert.Contains("name=\"" + Field + "UserName\"", html);
            Assert.Contains("name=\"" + Field + "LoginButton\"", html);
            Assert.Contains("SolriVex Pty Ltd. All rights reserved.", html);
        }

        [Fact]
        public void LoginWithTheRightPasswordIsRefusedBehindTheLicenceCheckAndDefaultSendsBackToLogin()
        {
            // The versions the site's version check reads (client and service as the site's own), the licence row of a firm whose authorisation key (Par_Acct1) is not set, and a user with the right password.
            _site.Db.Execute("INSERT INTO ZVersion (ver_bus_layer, ver_client, ver_database) VALUES ('0.0.0.0', @c, '999.999.999')",
                ("@c", SolriVex.Web.Config.AppConfigHelper.AppVersion));
            _site.Db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, Par_Acct1, Par_Num1, Par_Num2, Par_Num3, Par_Date, par_details_1, par_details_3, par_details7) " +
                             "VALUES ('00', 'ORG', '', 5, 0, 1, @d, '0', '', 'CWA')", ("@d", DateTime.Today.AddYears(1)));
            _site.Db.Execute("INSERT INTO Resources (re_res_no, re_password, re_p_method, re_login_attempt, re_login_attempt_time) VALUES ('JS', @p, 1, 0, @t)",
                ("@p", ProtectLibrary.HashPasswordForStoringInConfigFile("JS" + "secret")), ("@t", DateTime.Now));
            var cookies = new CookieContainer();
            var page = _site.Get("Login.aspx", cookies);
            var form = SolriVex.Tests.ServedSiteFixture.PostBack(page, (Field + "UserName", "JS"), (Field + "Password", "secret"), (Field + "LoginButton", "Log In"));

            Assert.Contains("WARNING:  Product authorisation details require updating", _site.Get("Login.aspx", cookies, form));

            using (var response = _site.Send("Default.aspx", cookies))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.StartsWith("/Login.aspx", response.Headers["Location"]);
            }
        }

        [Fact]
        public void BringUpsAreListedUpToTheCompleteByDateWithTheirFoliosDocuments()
        {
            var page = _site.Get("Default.aspx", _bw);
            Assert.Contains("<td>8201</td>", page);
            Assert.Contains("<a title=\"Valuation.pdf\" href=\"Folio.ashx?FolioID=8101&amp;StorageID=8111\"><img src=\"Images/page_white_acrobat.png\"", page);
            Assert.DoesNotContain("<td>8203</td>", page);

            var later = _site.Get("Default.aspx", _bw, SolriVex.Tests.ServedSiteFixture.PostBack(page,
                (Page + "CompleteByToDateEdit", DateTime.Today.AddDays(60).ToString("yyyy-MM-dd")), (Page + "RefreshButton", "Refresh")));
            Assert.Contains("<td>8203</td>", later);
            Assert.DoesNotContain("<td>8204</td>", later);
        }

        [Fact]
        public void BringUpsAreExportedAsXls()
        {
            var form = SolriVex.Tests.ServedSiteFixture.PostBack(_site.Get("Default.aspx", _bw), (Page + "SaveButtonXLS", "Save as XLS"));
            using (var response = _site.Send("Default.aspx", _bw, form))
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                Assert.Equal("application/vnd.ms-excel", response.ContentType);
                Assert.Equal(string.Format("attachment; filename=\"Bring-ups_BW_{0:yyyy}_{0:%M}_{0:%d}.xls\"", DateTime.Today), response.Headers["Content-Disposition"]);
                var xls = reader.ReadToEnd();
                Assert.StartsWith("Item\tComplete By\tReference\tOwner\tDetails\tDocuments", xls);
                Assert.Contains("8202\t", xls);
            }
        }

        [Fact]
        public void BringUpDetailsAreShownSavedAsLastReadAndActioned()
        {
            var details = Call("GetBupDetails", new { bupID = 8204 });
            Assert.Equal("Distribute", details["Details"]);
            Assert.Equal("Ng, Lee", details["ReferenceName"]);
            Assert.Equal("Could not find specified bring-up.", Call("GetBupDetails", new { bupID = 8999 })["MessageBody"]);

            var read = details["UpdateDateUniversalFormat"];
            Assert.Equal("Bring-up successfully saved.<br /><br />Reference: Ng, Lee", Call("SaveBupDetails", new { bupID = 8204, updateDateUniversalFormat = read, details = "Shares sold" })["MessageBody"]);
            Assert.Contains(string.Join(Environment.NewLine, "Distribute", "===================", "Shares sold", "User BW"), (string)Call("GetBupDetails", new { bupID = 8204 })["Details"]);
            Assert.StartsWith("The bring-up was changed or deleted by another user.", (string)Call("SaveBupDetails", new { bupID = 8204, updateDateUniversalFormat = read, details = "Again" })["MessageBody"]);

            var current = Call("GetBupDetails", new { bupID = 8204 })["UpdateDateUniversalFormat"];
            Assert.Equal("Successfully actioned bring-up.<br /><br />Reference: Ng, Lee", Call("ActionBup", new { bupID = 8204, updateDateUniversalFormat = current })["MessageBody"]);
            Assert.StartsWith("The bring-up was changed or deleted by another user.", (string)Call("ActionBup", new { bupID = 8204, updateDateUniversalFormat = current })["MessageBody"]);
        }

        [Fact]
        public void FolioDownloadSendsTheFoliosDocumentFromItsDms()
        {
            var folioNo = _site.StoreFolio(new DmsFolio { FileInd = "M", FileNo = 8001, RegisterType = "I", DocumentType = "INWARDS", ToFrom = "Registry" }, "grant.pdf", Encoding.ASCII.GetBytes("%PDF grant"));

            using (var response = _site.Send("Folio.ashx?FolioID=" + folioNo, _bw))
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                Assert.Equal("application/pdf", response.ContentType);
                Assert.Equal("attachment; filename=\"M00008001F" + folioNo.ToString("00000000") + ".pdf\"", response.Headers["Content-Disposition"]);
                Assert.Equal("%PDF grant", reader.ReadToEnd());
            }
            Assert.Equal("No such folio", _site.Get("Folio.ashx?FolioID=8999", _bw));
            Assert.Equal("Could not download document: Unable to retrieve DMS configuration associated with folio 8101", _site.Get("Folio.ashx?FolioID=8101", _bw)); // its server DMS8 is not configured
            using (var response = _site.Send("Folio.ashx?FolioID=" + folioNo, _site.SignedIn("BW", withDmsTicket: false))) // 401, which forms authentication turns into the login page
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.StartsWith("/Login.aspx", response.Headers["Location"]);
            }
        }
    }
}
