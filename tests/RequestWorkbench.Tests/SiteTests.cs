using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.ApplicationService.Security;
using Xunit;

namespace RequestWorkbench.Tests
{
    /// <summary>
    /// The site served by its serve.sh over the SQL Server stand-in, with users, parameters and requests, and the
    /// document service served beside it over the same stand-in (parameter DS/REQ names it).
    /// </summary>
    public sealed class SiteFixture : SolriVex.Tests.ServedSiteFixture, IDisposable
    {
        public SolriVex.DMS.Tests.DmsServiceFixture Dms { get; }

        public SiteFixture() : base("RequestWorkbench", "RWB", "default.aspx")
        {
            Dms = new SolriVex.DMS.Tests.DmsServiceFixture(Db);
            // The firm's culture, which serve.sh serves the site under: the members-site key carries a time written and read in it.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("en-AU");
            Db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Acct1, Par_parent, par_act_date, par_act_usr, par_details_1, par_details_2, par_details_3, par_details_4)"
                + " VALUES ('DS', 'REQ', 'Requests', '', @url, '2024-07-01 09:00:00', 'ADM', '', '', '', '')", ("@url", Dms.Url));
            // The versions the site's version check reads (client and service as the site's own).
            Db.Execute("INSERT INTO ZVersion (ver_bus_layer, ver_client, ver_database) VALUES ('0.0.0.0', @c, '999.999.999')",
                ("@c", typeof(global::Global).Assembly.GetName().Version.ToString()));
            // Ann and Ben act for one entity; Nora for another.
            Db.Execute("INSERT INTO Resources (re_res_no, re_descript, re_password, re_p_method, re_login_attempt, re_client_no) VALUES"
                + " ('I22A', 'Ann Able', 'pw', 0, 0, 'I22E'), ('I22B', 'Ben Best', 'pw', 0, 0, 'I22E'), ('I22N', 'Nora New', 'pw', 0, 0, 'I22F'), ('I22L', 'Lee Last', 'pw', 0, 0, '')");
            Db.Execute("INSERT INTO Client (cm_client_no, cm_name, cm_init_name, cm_email_address, cm_bus_phone) VALUES ('I22A', 'Able, Ann', 'Able,Ann', 'ann@able.test', '07 3000 0001'),"
                + " ('I22N', 'New, Nora', 'Fern Legal', 'nora@fern.test', '07 3000 0002'), ('I22F', 'Fern Legal', 'New,Nora', '', '')");
            Db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Flag, Par_Date, par_visible) VALUES"
                + " ('RF', 'V10', 'Version 10', '', '2024-01-10', 'Y'), ('RF', 'V11', 'Version 11', '', '2024-06-10', 'Y'), ('R1', '1', 'Fault', '', NULL, 'Y'),"
                + " ('R1', '5', 'Enhancement', '', NULL, 'Y'), ('R2', '0', 'New', '', NULL, 'Y'), ('R2', '50', 'In progress', '', NULL, 'Y'), ('R2', '90', 'Completed', '', NULL, 'Y'),"
                + " ('R3', 'GL', 'General Ledger', '', NULL, 'Y'), ('R3', 'TR', 'Trust', '', NULL, 'Y'), ('R4', '3', 'Normal', '', NULL, 'Y'), ('R5', 'N', 'Not chargeable', '', NULL, 'Y')");
            Db.Execute("INSERT INTO Request_Fault (rf_request_no, rf_act_date, rf_client, rf_contact, rf_date, rf_details, rf_status, rf_status_date, rf_system, rf_type, rf_version, rf_priority, rf_chargeable) VALUES"
                + " (22001, '2024-07-01 10:00:00.123', 'I22A', 'Ann', '2024-07-01', 'Trust report totals are wrong', 0, '2024-07-01', 'TR', '1', 'V10', '3', 'N'),"
                + " (22002, '2024-07-02 10:00:00.123', 'I22A', 'Ann', '2024-07-02', 'Ledger export needs a date column', 50, '2024-07-05', 'GL', '5', 'V11', '3', 'N'),"
                + " (22003, '2024-07-03 10:00:00.123', 'I22B', 'Ben', '2024-07-03', 'Trust receipts print twice', 90, '2024-07-06', 'TR', '1', 'V11', '3', 'N')");
            Db.Execute("INSERT INTO sys_NextNumbers (nn_application, nn_last) VALUES ('RF', 22009)");
        }

        public new void Dispose()
        {
            Dms.Dispose();
            base.Dispose();
        }
    }

    public class SiteTests : IClassFixture<SiteFixture>
    {
        private const string Field = "ctl00$ContentPlaceHolder1$";
        private readonly SiteFixture _site;
        public SiteTests(SiteFixture site) { _site = site; }

        /// <summary>A postback of the page's hidden fields, the given fields in place of those of the same name.</summary>
        private static string PostBack(string page, params (string Name, string Value)[] fields) =>
            string.Join("&", SolriVex.Tests.ServedSiteFixture.PostBack(page).Split('&').Where(f => !fields.Any(g => f.StartsWith(g.Name + "=")))
                .Append(SolriVex.Tests.ServedSiteFixture.PostBack("", fields)));

        /// <summary>Signs in on the login page as a user with password pw; the session's cookies and the workbench it reaches.</summary>
        private (CookieContainer Cookies, string Page) Login(string user)
        {
            var cookies = new CookieContainer();
            var form = PostBack(_site.Get("default.aspx", cookies), (Field + "UserIDTextBox", user), (Field + "PasswordTextBox", "pw"), (Field + "LoginButton", "Log in"));
            using (var response = _site.Send("default.aspx", cookies, form)) Assert.EndsWith("Workbench.aspx", response.Headers["Location"]);
            return (cookies, _site.Get("Workbench.aspx", cookies));
        }

        /// <summary>The request numbers in the workbench grid, in its order.</summary>
        private static string Requests(string page) =>
            string.Join(" ", Regex.Matches(page.Substring(page.IndexOf("<th>Req No</th>")), "<tr[^>]*>\\s*<td>(\\d+)</td>").Cast<Match>().Select(m => m.Groups[1].Value));

        [Fact]
        public void LoginPageRendersAndRefusesAWrongPassword()
        {
            _site.Db.Execute("INSERT INTO Resources (re_res_no, re_password, re_p_method, re_login_attempt) VALUES ('JS', 'secret', 0, 0)");
            var cookies = new CookieContainer();
            var page = _site.Get("default.aspx", cookies);
            Assert.Contains("name=\"" + Field + "UserIDTextBox\"", page);
            var form = PostBack(page, (Field + "UserIDTextBox", "JS"), (Field + "PasswordTextBox", "wrong"), (Field + "LoginButton", "Log in"));

            Assert.Contains("Login Failed: Incorrect user ID and / or password.", _site.Get("default.aspx", cookies, form));

            using (var response = _site.Send("Workbench.aspx", cookies))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.EndsWith("default.aspx", response.Headers["Location"]);
            }
        }

        /// <summary>
        /// The members site's link (query key k): its login with the user's password hands on the user's authorisation key
        /// (its row holds it), which it sends encrypted as SerializeForMembersSite does (00/PUBKEY and 00/PRVKEY hold the key pair).
        /// </summary>
        [Fact]
        public void AMembersSiteKeySignsItsUserInAndAnUnknownKeyDoesNot()
        {
            using (var rsa = new RSACryptoServiceProvider(1024))
                _site.Db.Execute("UPDATE Resources SET re_members_key = 'I22B-KEY' WHERE re_res_no = 'I22B'; DELETE FROM Parameters WHERE Par_Type = '00' AND Par_Code IN ('PUBKEY', 'PRVKEY');"
                    + " INSERT INTO Parameters (Par_Type, Par_Code, par_details7) VALUES ('00', 'PUBKEY', @pub), ('00', 'PRVKEY', @prv)", ("@pub", rsa.ToXmlString(false)), ("@prv", rsa.ToXmlString(true)));
            var members = new SecurityManager().MembersSiteLogin("Members site", "", "", "", "I22B", "pw");
            Assert.True(members.LoginOK, members.Error?.Message);
            string key = members.SerializeForMembersSite().Split(new[] { "||" }, StringSplitOptions.None).Last().Substring("Key|".Length);

            var cookies = new CookieContainer();
            using (var response = _site.Send("default.aspx?k=" + key, cookies)) Assert.EndsWith("Workbench.aspx", response.Headers["Location"]);
            using (var response = _site.Send("Workbench.aspx", cookies)) Assert.Equal(HttpStatusCode.OK, response.StatusCode);

            cookies = new CookieContainer();
            Assert.Contains("UserIDTextBox", _site.Get("default.aspx?k=" + Cryptography.EncryptForUrl("no such key|" + DateTime.Now), cookies));
            using (var response = _site.Send("Workbench.aspx", cookies)) Assert.EndsWith("default.aspx", response.Headers["Location"]);
        }

        [Fact]
        public void TheWorkbenchSearchesTheUsersAndItsEntitysRequestsAndExportsThem()
        {
            var (cookies, page) = Login("I22A");
            Assert.Equal("22002 22001", Requests(page)); // outstanding: status under 80
            using (var response = _site.Send("Workbench.aspx", cookies, PostBack(page, (Field + "exportExcelButton", "Export to Excel"))))
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                Assert.StartsWith("application/vnd.ms-excel", response.ContentType);
                Assert.Contains("22001\t", reader.ReadToEnd());
            }

            // search type (its index in the combo), the field it reads and the requests found
            foreach (var (type, field, value, found) in new[] {
                ("8", "searchWords", "", "22003 22002 22001"), ("4", "searchWords", "Trust", "22003 22001"),
                ("1", "searchRequestNo", "22002", "22002"), ("4", "searchWords", "no such words", "") })
            {
                page = _site.Get("Workbench.aspx", cookies, PostBack(page, (Field + "searchTypeComboBox", type), (Field + field, value), (Field + "searchButton", "Search")));
                Assert.Equal(found, Requests(page));
            }
            Assert.Equal("", Requests(_site.Get("Workbench.aspx", cookies))); // the last search is kept for the next visit
        }

        /// <summary>Posts the form as a browser posts a form with a file: multipart, the file in the file field.</summary>
        private HttpResponseMessage PostWithFile(string path, CookieContainer cookies, string form, string file, string text)
        {
            var content = new MultipartFormDataContent();
            foreach (var field in form.Split('&').Select(f => f.Split('=')))
                content.Add(new StringContent(Uri.UnescapeDataString(field[1])), Uri.UnescapeDataString(field[0]));
            content.Add(new ByteArrayContent(Encoding.ASCII.GetBytes(text)), Field + "requestFileAttachment", file);
            using (var client = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false, ServerCertificateCustomValidationCallback = (m, c, ch, e) => true }))
                return client.PostAsync(_site.Url + path, content).Result;
        }

        [Fact]
        public void ANewRequestIsSavedUnderTheNextNumberWithItsAttachmentAndListed()
        {
            var (cookies, _) = Login("I22N");
            var page = _site.Get("NewRequest.aspx", cookies);
            Assert.Contains("value=\"Fern Legal\"", page); // the user's entity
            Assert.Contains("value=\"Nora New\"", page); // its default request contact
            var form = PostBack(page, (Field + "contactNameTextBox", "Nora New"), (Field + "moduleComboBox", "1"), (Field + "versionComboBox", "1"), (Field + "saveNewRequestButton", "Save"));
            Assert.Contains("Please specify request details", _site.Get("NewRequest.aspx", cookies, form));

            using (var response = PostWithFile("NewRequest.aspx", cookies, form + "&" + Uri.EscapeDataString(Field + "detailsMemo") + "=Add%20a%20total%20line", "totals.txt", "Total: 12"))
                Assert.EndsWith("Workbench.aspx", response.Headers.Location.ToString());
            page = _site.Get("Workbench.aspx", cookies);
            Assert.Contains("Request 22010 successfully added.", page);
            Assert.Equal("22010", Requests(page));
            Assert.Contains("Add a total line", page);

            // The attachment: a folio of the request from the client, its file stored by the document service.
            var folio = Assert.Single(new FoliosManager().SearchByFileNo("R", 22010).Folios);
            Assert.Equal(new[] { "Attachment from client", "Nora New", "totals", "txt" }, new[] { folio.wt_text, folio.mfo_to_from, folio.fs_file_name, folio.fs_storage });
            Assert.Equal("Total: 12", File.ReadAllText(new FoliosStorageManager().SearchByFolio(folio.Folio_No).FolioDocument[0].fs_locator));
        }

        [Fact]
        public void ARequestOpenedFromTheWorkbenchIsUpdatedByItsClientOnly()
        {
            var (cookies, page) = Login("I22A");
            using (var response = _site.Send("Workbench.aspx", cookies, PostBack(page, ("__EVENTTARGET", "__Page"), ("__EVENTARGUMENT", "ViewFocusedRequest"))))
                Assert.EndsWith("ViewRequest.aspx?reqno=22002", response.Headers["Location"]);
            page = _site.Get("ViewRequest.aspx?reqno=22002", cookies);
            Assert.Contains("Ledger export needs a date column", page);

            page = _site.Get("ViewRequest.aspx?reqno=22002", cookies, PostBack(page, (Field + "contactNameTextBox", "Ann Able"), (Field + "phoneNoTextBox", "07 5555 0000"),
                (Field + "commentsMemo", "Still needed"), (Field + "saveChangesButton", "Save changes")));
            Assert.Contains("Request successfully updated.", page);
            Assert.Contains("value=\"07 5555 0000\"", page);
            Assert.Contains("Still needed" + Environment.NewLine + "(User I22A", page);

            page = _site.Get("ViewRequest.aspx?reqno=22003", cookies); // Ben's
            Assert.Contains("Viewing another clients request.", page);
            Assert.DoesNotContain("saveChangesButton", page);
        }

        [Fact]
        public void ARequestChangedByAnotherUserSinceItWasOpenedIsNotSaved()
        {
            var (cookies, _) = Login("I22A");
            var page = _site.Get("ViewRequest.aspx?reqno=22001", cookies);
            _site.Db.Execute("UPDATE Request_Fault SET rf_act_date = '2024-07-08 09:00:00.456' WHERE rf_request_no = 22001");

            page = _site.Get("ViewRequest.aspx?reqno=22001", cookies, PostBack(page, (Field + "phoneNoTextBox", "07 5555 1111"), (Field + "saveChangesButton", "Save changes")));
            Assert.Contains("Record changed by another user.", page);
            Assert.DoesNotContain("value=\"07 5555 1111\"", page);
        }

        [Fact]
        public void ChosenRequestsArePrintedAndAnUnknownOneEndsOnTheErrorPage()
        {
            var (cookies, _) = Login("I22A");
            var page = _site.Get("PrintRequests.aspx?reqnos=22001,22003", cookies);
            Assert.Contains("Request 22001", page);
            Assert.Contains("Contact: Ann", page);
            Assert.Contains("Trust receipts print twice", page); // 22003, without its contact: Ben's
            Assert.DoesNotContain("Contact: Ben", page);

            using (var response = _site.Send("PrintRequests.aspx?reqnos=22999", cookies))
                Assert.Contains("Error.aspx", response.Headers["Location"]);
            Assert.Contains("An error occurred.", _site.Get("Error.aspx", cookies));
        }

        [Fact]
        public void LogOffEndsTheSessionAndTheWebLogin()
        {
            var (cookies, page) = Login("I22L");
            using (var response = _site.Send("Workbench.aspx", cookies, PostBack(page, ("__EVENTTARGET", "ctl00"), ("__EVENTARGUMENT", "LogOff"))))
                Assert.EndsWith("default.aspx", response.Headers["Location"]);
            using (var response = _site.Send("NewRequest.aspx", cookies)) Assert.EndsWith("default.aspx", response.Headers["Location"]);

            using (var conn = new SqlConnection(_site.Db.ConnectionString))
            using (var cmd = new SqlCommand("SELECT count(*) FROM LoginHistory WHERE lh_userid = 'I22L' AND lh_login_system = 'WEB' AND lh_logout_date IS NOT NULL", conn))
            {
                conn.Open();
                for (var i = 0; (int)cmd.ExecuteScalar() == 0; i++) { Assert.True(i < 50, "the login was not ended"); Thread.Sleep(100); }
            }
        }
    }
}
