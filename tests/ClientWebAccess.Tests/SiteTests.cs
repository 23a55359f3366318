using System;
using System.Net;
using System.IO;
using System.Net.Http;
using System.Text;
using SolriVex.DocumentManagement.Models;
using System.Text.RegularExpressions;
using SolriVex.Protect;
using Xunit;

namespace ClientWebAccess.Tests
{
    /// <summary>
    /// The site served by its serve.sh over the SQL Server stand-in; client web user CW1 sees matters 1001 and 1002, the first with folios,
    /// bring-ups and a summary value, some of each open to client web access.
    /// </summary>
    public sealed class SiteFixture : SolriVex.Tests.SignedInSiteFixture
    {
        public SiteFixture() : base("ClientWebAccess", "CWA", "Login.aspx", "cwaDMScookie")
        {
            Db.Execute("INSERT INTO Resources (re_res_no, re_descript, re_client_no, re_system_access) VALUES ('CW1', 'Jo Ward', 'E11', 'C');" +
                       "INSERT INTO Client (cm_client_no, cm_name) VALUES ('E11', 'Ward, Jo');" +
                       "INSERT INTO Matter (cma_matter, cma_client, cma_desc) VALUES (1001, 'E11', 'Ward conveyance'), (1002, 'E11', 'Ward lease');" +
                       "INSERT INTO Resource_CWA_Matters (cwam_res_no, cwam_matter) VALUES ('CW1', 1001), ('CW1', 1002);" +
                       "INSERT INTO Matter_Folios (Folio_No, mfo_matter, mfo_file_ind, mfo_type, mfo_to_from, mfo_date_crt, mfo_client_web_access) VALUES " +
                       "(1101, 1001, 'M', 'INWARDS', 'Bank', '2026-05-01 00:00:00.000', 'Y'), (1102, 1001, 'M', 'OUTWARDS', 'Client', '2026-05-02 00:00:00.000', 'Y'), " +
                       "(1103, 1001, 'M', 'NOTE', 'Partner', '2026-05-03 00:00:00.000', 'N');" +
                       "INSERT INTO Folios_Storage (fs_folio_no, fs_storage, fs_file_name, fs_server) VALUES (1101, 'pdf', 'Loan offer', @dms);" +
                       "INSERT INTO To_Do_List (tdl_item_no, tdl_ref_ind, tdl_ref_no, tdl_limit_date, tdl_nxt_task, tdl_details, tdl_client_web_access) VALUES " +
                       "(1201, 'M', '1001', '2026-06-20 00:00:00.000', 'SETTLE', 'Settlement', 'Y'), (1202, 'M', '1001', NULL, 'ACCOUNT', 'Final account', 'Y'), " +
                       "(1203, 'M', '1001', '2026-06-21 00:00:00.000', 'CHECK', 'Partner check', 'N');" +
                       "INSERT INTO Template_View (tv_template, tv_seq, tv_label, tv_variable, tv_system_types) VALUES ('ZZZZ', 1, 'Settlement date', 'SETTLE11', 'C');" +
                       "INSERT INTO Matter_Att_Values (ma_file_ind, ma_matter, ma_field_id, ma_value) VALUES ('M', 1001, 'SETTLE11', '20 June 2026');" +
                       "INSERT INTO Parameters (Par_Type, Par_Code, par_details7) VALUES ('FBL', 'FOLBLKLST', 'EXE,BAT')", ("@dms", Environment.MachineName));
        }
    }

    public class SiteTests : IClassFixture<SiteFixture>
    {
        private const string Field = "ctl00$ContentPlaceHolder1$MainLogin$";
        private const string Page = "ctl00$ContentPlaceHolder1$";
        private readonly SiteFixture _site;
        private readonly CookieContainer _cw1;
        public SiteTests(SiteFixture site) { _site = site; _cw1 = site.SignedIn("CW1"); }

        [Fact]
        public void LoginPageRendersAndRefusesTheRightPasswordBehindTheLicenceCheck()
        {
            // The versions the site's version check reads (client and service as the site's own), the licence row of a firm whose authorisation key (Par_Acct1) is not set, and a user with the right password.
            _site.Db.Execute("INSERT INTO ZVersion (ver_bus_layer, ver_client, ver_database) VALUES ('0.0.0.0', @c, '999.999.999')",
                ("@c", typeof(Global).Assembly.GetName().Version.ToString()));
            _site.Db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, Par_Acct1, Par_Num1, Par_Num2, Par_Num3, Par_Date, par_details_1, par_details_3, par_details7) " +
                             "VALUES ('00', 'ORG', '', 5, 0, 1, @d, '0', '', 'CWA')", ("@d", DateTime.Today.AddYears(1)));
            _site.Db.Execute("INSERT INTO Resources (re_res_no, re_password, re_p_method, re_login_attempt, re_login_attempt_time) VALUES ('JS', @p, 1, 0, @t)",
                ("@p", ProtectLibrary.HashPasswordForStoringInConfigFile("JS" + "secret")), ("@t", DateTime.Now));
            var cookies = new CookieContainer();
            var page = _site.Get("Login.aspx", cookies);
            Assert.Contains("name=\"" + Field + "UserName\"", page);
            var form = SolriVex.Tests.ServedSiteFixture.PostBack(page, (Field + "UserName", "JS"), (Field + "Password", "secret"), (Field + "LoginButton", "Log In"));

            Assert.Contains("WARNING:  Product authorisation details require updating", _site.Get("Login.aspx", cookies, form));

            using (var response = _site.Send("Default.aspx", cookies))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.StartsWith("/Login.aspx", response.Headers["Location"]);
            }
        }

        [Fact]
        public void HomeGridsShowTheClientsMattersAndTheFocusedOnesSummaryWorkDoneAndWorkToDo()
        {
            var page = _site.Get("Default.aspx", _cw1);
            Assert.Contains("Logged in as Jo Ward", page);
            Assert.Contains("<td>1001</td><td>Ward conveyance</td><td>Ward, Jo</td>", page);
            Assert.Contains("<td>1002</td><td>Ward lease</td>", page);
            Assert.Contains("<td>Settlement date</td><td>20 June 2026</td>", page);
            Assert.Contains("<td>Document</td><td>INWARDS Bank</td><td><a id=", page);
            Assert.Contains("href=\"FolioAttachment.ashx?foliono=1101\">Download</a>", page);
            Assert.Contains("<td>File note</td><td>OUTWARDS Client</td><td></td>", page);
            Assert.Contains("WorkToBeDoneDateLabel_0\">20/06/2026</span></td><td>SETTLE</td><td>Settlement</td>", page);
            Assert.Contains("WorkToBeDoneDateLabel_1\"></span></td><td>ACCOUNT</td><td>Final account</td>", page);
            Assert.DoesNotContain("Partner", page);

            // The work done without documents: their box unticked (an unticked box is not posted).
            var notes = _site.Get("Default.aspx", _cw1, SolriVex.Tests.ServedSiteFixture.PostBack(page, (Page + "CheckDoneFileNotes", "on"), (Page + "CheckDoneTasks", "on")));
            Assert.Contains("<td>File note</td>", notes);
            Assert.DoesNotContain("<td>Document</td>", notes);
        }

        [Fact]
        public void ContactFormFilesTheMessageWithItsFileAsAFolioAndRefusesAHarmfulFile()
        {
            Assert.Contains("This file type is potentially harmful and has been blocked", Contact("setup.exe"));
            var page = Contact("notes.txt");

            var filed = Regex.Match(page, "<td>Document</td><td>INWARDS Ward, Jo</td><td><a id=\"[^\"]+\" href=\"FolioAttachment.ashx\\?foliono=(\\d+)\">Download</a>");
            Assert.True(filed.Success, page);
            Assert.Equal("Please call me", _site.Get("FolioAttachment.ashx?foliono=" + filed.Groups[1].Value, _cw1));
        }

        /// <summary>The contact form posted (multipart, as the browser posts its file, with the work done boxes ticked) for the focused matter with a file of that name.</summary>
        private string Contact(string fileName)
        {
            var form = new MultipartFormDataContent();
            foreach (var field in SolriVex.Tests.ServedSiteFixture.PostBack(_site.Get("Default.aspx", _cw1), (Page + "ContactMemo", "Please call me"), (Page + "ContactSubmitButton", "Submit"),
                (Page + "CheckDoneDocuments", "on"), (Page + "CheckDoneFileNotes", "on"), (Page + "CheckDoneTasks", "on")).Split('&'))
                form.Add(new StringContent(Uri.UnescapeDataString(field.Substring(field.IndexOf('=') + 1))), Uri.UnescapeDataString(field.Substring(0, field.IndexOf('='))));
            form.Add(new ByteArrayContent(Encoding.ASCII.GetBytes("Please call me")), Page + "ContactFileUpload", fileName);
            using (var client = new HttpClient(new HttpClientHandler { CookieContainer = _cw1, ServerCertificateCustomValidationCallback = (m, c, ch, e) => true }))
                return client.PostAsync(_site.Url + "Default.aspx", form).Result.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void AttachmentHandlerSendsTheFoliosDocumentFromTheDmsOnlyWithTheDmsTicket()
        {
            var folioNo = _site.StoreFolio(new Folio { FileInd = "M", FileNo = 1002, RegisterType = "O", DocumentType = "OUTWARDS", ToFrom = "Client", ClientWebAccess = true },
                "advice.txt", Encoding.ASCII.GetBytes("Our advice"));

            using (var response = _site.Send("FolioAttachment.ashx?foliono=" + folioNo, _cw1))
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                Assert.Equal("attachment; filename=\"M00001002F" + folioNo.ToString("00000000") + ".txt\"", response.Headers["Content-Disposition"]);
                Assert.Equal("Our advice", reader.ReadToEnd());
            }
            Assert.Equal("", _site.Get("FolioAttachment.ashx?foliono=x", _cw1));
            var other = _site.StoreFolio(new Folio { FileInd = "M", FileNo = 1099, RegisterType = "O", DocumentType = "OUTWARDS", ClientWebAccess = true }, "other.txt", new byte[1]);
            var refused = Assert.Throws<WebException>(() => _site.Send("FolioAttachment.ashx?foliono=" + other, _cw1)); // another client's matter: the DMS finds no attachment for CW1
            Assert.Contains("Folio " + other + " has no attachment", new StreamReader(refused.Response.GetResponseStream()).ReadToEnd());
            using (var response = _site.Send("FolioAttachment.ashx?foliono=" + folioNo, _site.SignedIn("CW1", withDmsTicket: false))) // 401, which forms authentication turns into the login page
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.StartsWith("/Login.aspx", response.Headers["Location"]);
            }
        }

        [Fact]
        public void RedirectPageSendsTheTopWindowOnlyWithinTheSite()
        {
            Assert.Contains("top.location = '/Default.aspx'", _site.Get("Redirect.aspx?RedirectURL=https://elsewhere.example/x", _cw1));
            Assert.Contains("top.location = '" + _site.Url + "Default.aspx?tab=2'", _site.Get("Redirect.aspx?RedirectURL=Default.aspx%3Ftab%3D2", _cw1));
        }

        [Fact]
        public void ErrorPageShowsItsTitleWithoutAReturnLinkNoPageSet()
        {
            var page = _site.Get("Error.aspx", _cw1);
            Assert.Contains("Client Web Access - Error", page);
            Assert.DoesNotContain("ReturnURLHyperLink", page);
        }

        [Fact]
        public void LogOffSignsOutAndGoesToTheLoginPage()
        {
            var cookies = _site.SignedIn("CW1");
            var form = Regex.Replace(SolriVex.Tests.ServedSiteFixture.PostBack(_site.Get("Default.aspx", cookies)), "__EVENT(TARGET|ARGUMENT)=[^&]*",
                m => m.Groups[1].Value == "TARGET" ? "__EVENTTARGET=ctl00" : "__EVENTARGUMENT=LogOff");
            using (var response = _site.Send("Default.aspx", cookies, form))
                Assert.Equal("/Login.aspx", response.Headers["Location"]);

            using (var response = _site.Send("Default.aspx", cookies))
                Assert.StartsWith("/Login.aspx", response.Headers["Location"]);
        }
    }
}
