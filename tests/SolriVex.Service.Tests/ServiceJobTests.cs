using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Each controller's job through the served service, as a signed-in service user (I23SVC) or client web user (I23CLI).
/// </summary>
public class ServiceJobTests : IClassFixture<HostedServiceFixture>
{
    private const string Svc = "I23SVC", Cli = "I23CLI";
    private readonly HostedServiceFixture _host;

    public ServiceJobTests(HostedServiceFixture host)
    {
        _host = host;
    }

    private static readonly string[] EntityFields = ("Title FirstNames ReferralType ReferredBy ClientManager Remarks Profile CompanyNo BusinessNo PhoneBusiness PhonePrivate"
        + " PhoneDirect Fax PhoneMobile PhoneMobileAlternate EmailAddress EmailAddressAlternate WebSite PhoneBusinessComment PhonePrivateComment PhoneDirectComment"
        + " FaxComment PhoneMobileComment PhoneMobileAlternateComment EmailAddressComment EmailAddressAlternateComment WebSiteComment FirmClassificationCode").Split(' ')
        .Concat(new[] { "Mailing", "Site", "Registered" }.SelectMany(a => new[] { "StreetName1", "StreetName2", "Suburb", "PostCode", "State", "Country", "CountryCode" }.Select(f => "Address" + a + f)))
        .ToArray();

    private static JObject Entity(string surname)
    {
        var entity = new JObject(EntityFields.Select(f => new JProperty(f, "")));
        entity["EntityType"] = "I";
        entity["Surname"] = surname;
        entity["ChangeUser"] = entity["InputBy"] = Svc;
        entity["ChangeDate"] = new DateTime(2026, 1, 1);
        return entity;
    }

    private static JObject Matter(string client) => JObject.FromObject(new
    {
        MatterDescription = "Sale of land", ReferredBy = "", ClientId = client, DateOpened = new DateTime(2026, 2, 1), Lawyer = "I23LAW", WorkType = "I23W",
        ChargeType = "T", WorkUnit = "BNE", TrustBankAccount = "01", Scale = "STD", Partner = "I23LAW", Details = "", ChangeDate = new DateTime(2026, 1, 1),
        SecurityLevel = "", BillingEntity = "", BillingEntitySystem = "", ClientReference = "", BillingType = "", MatterSubStatus = "", AccountTo = "", GSTExempt = "N",
        AlertFlag = "N", ReferredByType = "", Paralegal = "", SecurityType = "", FeeBasis = "", BillingFrequency = "", SubStatus = "", ContactId = ""
    });

    /// <summary>Matter rows as a practice holds them, for the client web user's matters (the second closed).</summary>
    private void Matters(params int[] numbers)
    {
        foreach (int n in numbers)
            _host.Db.Execute("INSERT INTO Matter (cma_matter, cma_desc, cma_client, cma_ppl, cma_work_typ, cma_date_cl) VALUES (@n, @d, 'I23E1', 'I23LAW', 'I23W', @c)",
                ("@n", n), ("@d", "Matter " + n), ("@c", n == numbers[1] ? (object)new DateTime(2026, 3, 1) : null));
    }

    [Fact]
    public void LogoutIsAnonymousAndEveryOtherRouteNeedsATicketAndTheUsersRole()
    {
        Assert.Equal(HttpStatusCode.NoContent, _host.Send(null, HttpMethod.Get, "api/logout").StatusCode);
        Assert.Contains("Authorization has been denied", _host.Read(_host.Send(null, HttpMethod.Get, "api/resources"), HttpStatusCode.Unauthorized));
        // Staff and client web users have no rule for the resources; a client's are the V4 matter routes.
        Assert.Equal(HttpStatusCode.Forbidden, _host.Send("I23STF", HttpMethod.Get, "api/resources").StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, _host.Send(Cli, HttpMethod.Get, "api/resources").StatusCode);
        Assert.Equal(HttpStatusCode.OK, _host.Send(Cli, HttpMethod.Get, "api/V4/matters/CwaMatters").StatusCode);
        Assert.Equal(HttpStatusCode.OK, _host.Send(Svc, HttpMethod.Get, "api/resources").StatusCode);
    }

    [Fact]
    public void EntityIsAddedReadUpdatedAndDeleted()
    {
        string path = _host.Post(Svc, "api/entities", Entity("Smith"));
        var entity = (JObject)_host.Get(Svc, path);
        Assert.Equal(new[] { "Smith", "Smith" }, new[] { (string)entity["Surname"], (string)entity["ShortName"] });

        entity["Surname"] = "Smythe";
        _host.Read(_host.Send(Svc, HttpMethod.Put, path, entity), HttpStatusCode.OK);
        Assert.Equal("Smythe", (string)_host.Get(Svc, path)["Surname"]);
        _host.Read(_host.Send(Svc, HttpMethod.Put, "api/entities/XX999999", entity), HttpStatusCode.BadRequest);
        var noSurname = Entity(null);
        Assert.Contains("Surname", _host.Read(_host.Send(Svc, HttpMethod.Post, "api/entities", noSurname), HttpStatusCode.BadRequest));

        _host.Read(_host.Send(Svc, HttpMethod.Delete, path), HttpStatusCode.OK);
        _host.Read(_host.Send(Svc, HttpMethod.Get, path), HttpStatusCode.NotFound);
        _host.Read(_host.Send(Svc, HttpMethod.Delete, path), HttpStatusCode.NotFound);
    }

    [Fact]
    public void EntityRelationshipIsAddedAndFoundByIdAndSearch()
    {
        string parent = _host.Post(Svc, "api/entities", Entity("Brown")).Split('/').Last();
        string child = _host.Post(Svc, "api/entities", Entity("Green")).Split('/').Last();
        string path = _host.Post(Svc, "api/entityrelationships", new { ParentId = parent, ChildId = child, ReasonId = "SP", Remarks = "spouse", ChangeUser = Svc });

        Assert.Equal(child, (string)_host.Get(Svc, path)["ChildId"]);
        Assert.Equal(new[] { "spouse" }, _host.Get(Svc, "api/entityrelationships?parentId=" + parent + "&reasonId=SP").Select(r => (string)r["Remarks"]));
        Assert.Empty(_host.Get(Svc, "api/entityrelationships?parentId=" + parent + "&reasonId=XX"));
        _host.Read(_host.Send(Svc, HttpMethod.Get, "api/entityrelationships/999999"), HttpStatusCode.NotFound);
    }

    [Fact]
    public void MatterIsAddedFoundUpdatedAndDeletedAndItsClientStaysInUse()
    {
        string client = _host.Post(Svc, "api/entities", Entity("White")).Split('/').Last();
        string first = _host.Post(Svc, "api/matters", Matter(client));
        string second = _host.Post(Svc, "api/matters", Matter(client));

        var matter = (JObject)_host.Get(Svc, first);
        Assert.Equal(new[] { "Sale of land", "Lee Lawyer", "Conveyancing" },
            new[] { (string)matter["MatterDescription"], (string)matter["DerivedValues"]["Lawyer"], (string)matter["DerivedValues"]["WorkType"] });
        matter["MatterDescription"] = "Purchase of land";
        _host.Read(_host.Send(Svc, HttpMethod.Put, first, matter), HttpStatusCode.OK);
        Assert.Equal(new[] { "Purchase of land", "Sale of land" }, _host.Get(Svc, "api/matters?clientId=" + client).Select(m => (string)m["MatterDescription"]));
        Assert.Contains("ClientId", _host.Read(_host.Send(Svc, HttpMethod.Post, "api/matters", Matter(null)), HttpStatusCode.BadRequest));
        Assert.Contains("in use", _host.Read(_host.Send(Svc, HttpMethod.Delete, "api/entities/" + client), HttpStatusCode.InternalServerError));

        _host.Read(_host.Send(Svc, HttpMethod.Delete, second), HttpStatusCode.OK);
        _host.Read(_host.Send(Svc, HttpMethod.Get, second), HttpStatusCode.NotFound);
        _host.Read(_host.Send(Svc, HttpMethod.Delete, second), HttpStatusCode.NotFound);
    }

    [Fact]
    public void MatterWithoutAnOpenDateIsAddedAndRead()
    {
        var matter = Matter(_host.Post(Svc, "api/entities", Entity("Grey")).Split('/').Last());
        matter["DateOpened"] = null;
        var read = (JObject)_host.Get(Svc, _host.Post(Svc, "api/matters", matter));
        Assert.Equal(new[] { "Sale of land", null }, new[] { (string)read["MatterDescription"], (string)read["DateOpened"] });
    }

    /// <summary>
    /// Folios of matter 23101 open to client web access: 231011 with a stored file, 231012 without; 231013 not open, its file stored
    /// without a name. The files are recorded as the DMS service stores them: the name given without its extension, which is fs_storage.
    /// </summary>
    private void Folios()
    {
        foreach (var (folio, access) in new[] { (231011, "Y"), (231012, "Y"), (231013, "N") })
            _host.Db.Execute("INSERT INTO Matter_Folios (Folio_No, mfo_file_ind, mfo_matter, mfo_client_web_access, mfo_author, mfo_type, mfo_date_crt, mfo_act_date, mfo_act_user)"
                + " VALUES (@f, 'M', 23101, @a, 'I23LAW', 'LTR', @d, @d, 'I23LAW')", ("@f", folio), ("@a", access), ("@d", new DateTime(2026, 2, 1).AddDays(folio % 10)));
        File.WriteAllText(Path.Combine(_host.Docs, "231011.txt"), "Letter to the client");
        File.WriteAllBytes(Path.Combine(_host.Docs, "231013.pdf"), Enumerable.Range(0, 2048).Select(i => (byte)i).ToArray());
        _host.Db.Execute("INSERT INTO Folios_Storage (fs_folio_no, fs_file_name, fs_locator, fs_status, fs_server, fs_storage) VALUES (231011, '231011', @p, 'Z', 'I23DMS', 'txt'),"
            + " (231013, '', @q, '', 'I23DMS', 'pdf')", ("@p", Path.Combine(_host.Docs, "231011.txt")), ("@q", Path.Combine(_host.Docs, "231013.pdf")));
    }

    [Fact]
    public void FoliosAreReadSearchedAndTheirAttachmentDownloaded()
    {
        Folios();

        Assert.Equal("LTR", (string)_host.Get(Svc, "api/folios/231011")["DocumentTemplate"]);
        Assert.Equal(new[] { 231013, 231012, 231011 }, _host.Get(Svc, "api/folios?fileInd=M&fileNo=23101").Select(f => (int)f["FolioNo"]));
        Assert.Equal(new[] { "pdf:True", ":False", "txt:True" }, _host.Get(Svc, "api/folios?fileInd=M&fileNo=23101")
            .Select(f => f["DerivedValues"]["AttachmentFileExtension"] + ":" + f["DerivedValues"]["HasAttachment"]));
        _host.Read(_host.Send(Svc, HttpMethod.Get, "api/folios/239999"), HttpStatusCode.NotFound);

        var download = _host.Send(Svc, HttpMethod.Get, "api/folios/231011/attachment");
        Assert.Equal("Letter to the client", _host.Read(download, HttpStatusCode.OK));
        Assert.Equal("\"231011.txt\"", download.Content.Headers.ContentDisposition.FileName);
        _host.Read(_host.Send(Svc, HttpMethod.Get, "api/folios/231012/attachment"), HttpStatusCode.NotFound);
        var unnamed = _host.Send(Svc, HttpMethod.Get, "api/folios/231013/attachment");
        Assert.Equal(HttpStatusCode.OK, unnamed.StatusCode);
        Assert.Equal("\"M00023101F00231013.pdf\"", unnamed.Content.Headers.ContentDisposition.FileName);
        Assert.Equal(File.ReadAllBytes(Path.Combine(_host.Docs, "231013.pdf")), unnamed.Content.ReadAsByteArrayAsync().Result);
    }

    [Fact]
    public void ClientWebUserReadsItsMattersFoliosTasksAndContact()
    {
        Matters(23201, 23202);
        _host.Db.Execute("INSERT INTO Resource_CWA_Matters (cwam_res_no, cwam_matter) VALUES ('I23CLI', 23201), ('I23CLI', 23202)");
        _host.Db.Execute("INSERT INTO Matter_Folios (Folio_No, mfo_file_ind, mfo_matter, mfo_client_web_access, mfo_author, mfo_date_crt, mfo_act_date) VALUES"
            + " (232011, 'M', 23201, 'Y', 'I23LAW', @d, @d), (232012, 'M', 23201, 'N', 'I23LAW', @d, @d), (232021, 'M', 23999, 'Y', 'I23LAW', @d, @d)", ("@d", new DateTime(2026, 2, 1)));
        File.WriteAllText(Path.Combine(_host.Docs, "232011.pdf"), "%PDF");
        _host.Db.Execute("INSERT INTO Folios_Storage (fs_folio_no, fs_file_name, fs_locator, fs_status, fs_storage) VALUES (232011, '232011', @p, 'Z', 'pdf'), (232012, '232012', @p, 'Z', 'pdf')",
            ("@p", Path.Combine(_host.Docs, "232011.pdf")));
        _host.Db.Execute("INSERT INTO To_Do_List (tdl_ref_ind, tdl_ref_no, tdl_client_web_access, tdl_nxt_task, tdl_details, tdl_limit_date) VALUES"
            + " ('M', '23201', 'Y', 'Sign', 'the contract', @d), ('M', '23201', 'Y', 'Pay', NULL, NULL), ('M', '23201', 'N', 'Hidden', NULL, NULL)", ("@d", new DateTime(2026, 3, 1)));
        _host.Db.Execute("INSERT INTO To_Do_List_Audit (tdl_item_no, tdl_ref_ind, tdl_ref_no, tdl_client_web_access, tdl_nxt_task, tdl_limit_date, tdl_audit_action)"
            + " VALUES (99, 'M', '23201', 'Y', 'Searches', @d, 'A')", ("@d", new DateTime(2026, 1, 10)));

        Assert.Equal(new[] { 23201, 23202 }, _host.Get(Cli, "api/V4/matters/CwaMatters").Select(m => (int)m["MatterNo"]));
        var folio = _host.Get(Cli, "api/V4/matters/23201/Folios").Single();
        Assert.Equal("232011:pdf", folio["Id"] + ":" + folio["FileExtension"]);
        Assert.Equal("%PDF", _host.Read(_host.Send(Cli, HttpMethod.Get, new Uri((string)folio["Url"]).PathAndQuery), HttpStatusCode.OK));
        _host.Read(_host.Send(Cli, HttpMethod.Get, "api/folios/232012/attachment"), HttpStatusCode.NotFound);
        Assert.Equal(new[] { "Searches:True", "Sign the contract:False", "Pay:False" },
            _host.Get(Cli, "api/V4/matters/23201/Tasks").Select(t => t["Description"] + ":" + t["Done"]));
        Assert.Empty(_host.Get(Cli, "api/V4/matters/23999/Tasks"));

        var contact = _host.Get(Cli, "api/V4/matters/23201/Contact");
        Assert.Equal(new[] { "Lee Lawyer", "lee@example.com", "True" }, new[] { (string)contact["Lawyer"]["Name"], (string)contact["Lawyer"]["Email"], (string)contact["IsFileUploadEnabled"] });
        Assert.False((bool)_host.Get(Cli, "api/V4/matters/23202/Contact")["IsFileUploadEnabled"]);
        Assert.Equal(JTokenType.Null, _host.Get(Cli, "api/V4/matters/23999/Contact")["Lawyer"].Type);
    }

    [Fact]
    public void FoliosSignedUrlGivesItsAttachmentWithoutALoginUntilItsHoursHavePassed()
    {
        _host.Db.Execute("INSERT INTO Matter_Folios (Folio_No, mfo_file_ind, mfo_matter, mfo_author, mfo_date_crt, mfo_act_date) VALUES (235011, 'M', 23501, 'I23LAW', @d, @d)",
            ("@d", new DateTime(2026, 2, 1)));
        File.WriteAllText(Path.Combine(_host.Docs, "235011.txt"), "Signed letter");
        _host.Db.Execute("INSERT INTO Folios_Storage (fs_folio_no, fs_file_name, fs_locator, fs_status) VALUES (235011, '235011.txt', @p, 'Z')", ("@p", Path.Combine(_host.Docs, "235011.txt")));

        string signed = (string)_host.Get(Svc, "api/folios/235011/signedurl");
        Assert.Equal("Signed letter", _host.Read(_host.Send(null, HttpMethod.Get, signed), HttpStatusCode.OK));
        Assert.Equal(HttpStatusCode.OK, _host.Send(Cli, HttpMethod.Get, signed).StatusCode);
        _host.Db.Execute("UPDATE Matter_Folios_Signed SET mfs_act_date = @d WHERE mfs_folio_no = 235011", ("@d", DateTime.Now.AddHours(-2)));
        _host.Read(_host.Send(null, HttpMethod.Get, signed), HttpStatusCode.NotFound);
    }

    [Fact]
    public void UploadUrlFilesAPostedFileAsAFolioOfItsMatterUnderItsUser()
    {
        _host.Db.Execute("INSERT INTO Resource_CWA_Matters (cwam_res_no, cwam_matter) VALUES ('I23CLI', 23601)");
        string upload = (string)_host.Get(Cli, "api/V4/matters/23601/foliouploadurl");
        Func<string, HttpResponseMessage> post = url => _host.Client.PostAsync(url, new MultipartFormDataContent
        {
            { new StringContent("{ \"AttachmentFileExtension\": \"txt\" }", System.Text.Encoding.UTF8, "application/json"), "folio" },
            { new StringContent("Signed contract"), "file", "contract.txt" }
        }).Result;

        var created = post(upload);
        _host.Read(created, HttpStatusCode.Created);
        var folio = _host.Get(Svc, created.Headers.Location.AbsolutePath);
        Assert.Equal(new[] { "23601", "I23CLI" }, new[] { (string)folio["FileNo"], (string)folio["ChangeUser"] });
        Assert.Equal("Signed contract", _host.Read(_host.Send(Svc, HttpMethod.Get, created.Headers.Location.AbsolutePath + "/attachment"), HttpStatusCode.OK));
        _host.Read(post(upload.Replace("signature=", "signature=x")), HttpStatusCode.Forbidden);
    }

    [Fact]
    public void MatterPartiesAndReferencesAreListedReadAndDeleted()
    {
        var changed = new DateTime(2026, 1, 5);
        _host.Db.Execute("INSERT INTO VMatterParty1 (cmp_ID, cmp_matter, cmp_party_ind, cmp_person, cmp_type, cmp_remarks, cmp_act_date, cmp_act_usr) VALUES"
            + " (23301, 23300, 'M', 'I23E1', 'VEN', 'seller', @d, 'I23SVC'), (23302, 23300, 'M', 'I23E2', 'PUR', 'buyer', @d, 'I23SVC')", ("@d", changed));
        _host.Db.Execute("INSERT INTO MatterReferences (cmrf_id, cmrf_matter, cmrf_type, cmrf_ref, cmrf_remarks, cmrf_details7, cmrf_act_date, cmrf_act_usr) VALUES"
            + " (23311, 23300, 'LOT', 'Lot 5', '', '', @d, 'I23SVC'), (23312, 23300, 'PLAN', 'SP123', '', '', @d, 'I23SVC')", ("@d", changed));

        Assert.Equal(new[] { "PUR", "VEN" }, _host.Get(Svc, "api/matters/23300/parties").Select(p => (string)p["PartyType"]).OrderBy(t => t));
        Assert.Equal("I23E2", (string)_host.Get(Svc, "api/matters/23300/parties/23302")["EntityId"]);
        _host.Read(_host.Send(Svc, HttpMethod.Delete, "api/matters/23300/parties/23302"), HttpStatusCode.OK);
        _host.Read(_host.Send(Svc, HttpMethod.Get, "api/matters/23300/parties/23302"), HttpStatusCode.NotFound);

        Assert.Equal(new[] { "Lot 5", "SP123" }, _host.Get(Svc, "api/matters/23300/references").Select(r => (string)r["ReferenceCode"]));
        Assert.Equal("SP123", (string)_host.Get(Svc, "api/matters/23300/references/23312")["ReferenceCode"]);
        _host.Read(_host.Send(Svc, HttpMethod.Delete, "api/matters/23300/references/23312"), HttpStatusCode.OK);
        _host.Read(_host.Send(Svc, HttpMethod.Get, "api/matters/23300/references/23312"), HttpStatusCode.NotFound);
    }

    [Fact]
    public void MatterSummariesAndEventSummaryAreRead()
    {
        Matters(23401, 23402);
        _host.Db.Execute("UPDATE Matter SET cma_work_typ = 'I23X' WHERE cma_matter = 23402");
        _host.Db.Execute("INSERT INTO Template_View (tv_template, tv_group, tv_label, tv_seq, tv_variable, tv_system_types) VALUES"
            + " ('I23W', 'Property', 'Lot', 1, 'LOT', 'C'), ('I23W', 'Property', 'Price', 2, 'PRICE', 'P')");
        _host.Db.Execute("INSERT INTO Matter_Events (mpd_type, mpd_event, mpd_desc, mpd_client_web_desc) VALUES ('I23W', 'E1', 'Exchange', 'Contracts exchanged'), ('I23W', 'E2', 'Settle', 'Settled')");
        _host.Db.Execute("INSERT INTO Matter_Event_Tasks (met_type, met_event, met_task) VALUES ('I23W', 'E1', 'T1'), ('I23W', 'E1', 'T2'), ('I23W', 'E2', 'T1')");
        _host.Db.Execute("INSERT INTO Matter_Check_List (mcl_file_ind, mcl_matter, mcl_type, mcl_event, mcl_task, mcl_done) VALUES"
            + " ('M', 23401, 'I23W', 'E1', 'T1', 'Y'), ('M', 23401, 'I23W', 'E1', 'T2', 'Y'), ('M', 23401, 'I23W', 'E2', 'T1', 'N')");

        Assert.Equal(new[] { "Price" }, _host.Get(Svc, "api/matters/23401/summary?userId=I23SVC&systemType=P&resourceType=L").Select(v => (string)v["Label"]));
        Assert.Equal(new[] { "Lot" }, _host.Get(Cli, "api/v4/matters/23401/summary").Select(v => (string)v["Label"]));
        _host.Read(_host.Send(Cli, HttpMethod.Get, "api/v4/matters/23402/summary"), HttpStatusCode.NotFound);

        Assert.Equal(new[] { "Contracts exchanged 2/2 True Conveyancing", "Settled 0/1 False Conveyancing" }, _host.Get(Svc, "api/matters/23401/eventsummary")
            .Select(e => $"{e["EventDescriptionClientWebAccess"]} {e["TasksActioned"]}/{e["TasksTotal"]} {e["Actioned"]} {e["Template"]}"));
    }

    [Fact]
    public void ParametersAndMatterTemplatesAreRead()
    {
        _host.Parameter("MI", "I23T", "Template", "", "Client|I23E1|Work Type|I23W|Fee|1500.50");
        _host.Parameter("MI", "I23U", "Unreadable", "", "Fee|abc");

        Assert.Equal(new[] { "I23T", "I23U" }, _host.Get(Svc, "api/parameters/MI").Select(p => (string)p["Code"]));
        Assert.Equal("Template", (string)_host.Get(Svc, "api/parameters/MI/I23T")["Description"]);
        _host.Read(_host.Send(Svc, HttpMethod.Get, "api/parameters/MI/NONE"), HttpStatusCode.NotFound);

        var template = _host.Get(Svc, "api/matterTemplates/I23T");
        Assert.Equal(new[] { "I23E1", "I23W", "" }, new[] { (string)template["Client"], (string)template["WorkType"], (string)template["Lawyer"] });
        Assert.Equal(1500.50m, (decimal)template["Fee"]);
        _host.Read(_host.Send(Svc, HttpMethod.Get, "api/matterTemplates/NONE"), HttpStatusCode.NotFound);
        _host.Read(_host.Send(Svc, HttpMethod.Get, "api/matterTemplates/I23U"), HttpStatusCode.InternalServerError);
    }

    [Fact]
    public void NewClientEnquiryIsAddedWithAValidReferralAndRead()
    {
        var enquiry = JObject.FromObject(new
        {
            NameTitle = "Ms", NameFirst = "Ann", NameSurname = "Lee", AddressStreet = "", AddressStreetExtraInfo = "", AddressSuburb = "", AddressPostCode = "", AddressState = "",
            AddressCountryCode = "", AddressCountryName = "", ClientId = "", Details = "A will", StatusId = "O", EnquiryTypeId = "WILL", WorkUnitId = "BNE", Phone = "",
            PhoneMobile = "", Email = "", ChangeUser = Svc, StatusDate = new DateTime(2026, 1, 3), Sex = "f", ReferralType = "Resource", ReferralSource = "I23LAW", EstimatedFees = 500
        });
        string path = _host.Post(Svc, "api/nce", enquiry);

        var read = _host.Get(Svc, path);
        Assert.Equal(new[] { "Lee", "F", "Resource", "I23LAW" }, new[] { "NameSurname", "Sex", "ReferralType", "ReferralSource" }.Select(f => (string)read[f]));
        Assert.Equal(500m, (decimal)read["EstimatedFees"]);
        enquiry["ReferralSource"] = "NOBODY";
        Assert.Contains("Referral Source", _host.Read(_host.Send(Svc, HttpMethod.Post, "api/nce", enquiry), HttpStatusCode.Forbidden));
        _host.Read(_host.Send(Svc, HttpMethod.Get, "api/nce/999999"), HttpStatusCode.NotFound);
    }

    [Fact]
    public void ResourcesAreListedReadAndUpdatedWithTheirChangeDate()
    {
        Assert.Contains("I23LAW", _host.Get(Svc, "api/resources").Select(r => (string)r["ResourceNo"]));
        var resource = (JObject)_host.Get(Svc, "api/resources/I23LAW");
        Assert.Equal(new[] { "P" }, resource["SystemAccessTypes"].Select(t => (string)t));

        resource["Position"] = "Senior partner";
        resource["SystemAccessTypes"] = new JArray("P", "S");
        _host.Read(_host.Send(Svc, HttpMethod.Put, "api/resources/I23LAW", resource), HttpStatusCode.OK);
        var updated = _host.Get(Svc, "api/resources/I23LAW");
        Assert.Equal(new[] { "Senior partner", "P", "S" }, new[] { (string)updated["Position"] }.Concat(updated["SystemAccessTypes"].Select(t => (string)t)));
        // The lawyer now holds the service role that the authorisation reads from the same column.
        Assert.Equal(HttpStatusCode.OK, _host.Send("I23LAW", HttpMethod.Get, "api/resources").StatusCode);

        // The change date read before the update is stale now.
        _host.Read(_host.Send(Svc, HttpMethod.Put, "api/resources/I23LAW", resource), HttpStatusCode.InternalServerError);
        _host.Read(_host.Send(Svc, HttpMethod.Put, "api/resources/OTHER", resource), HttpStatusCode.BadRequest);
        _host.Read(_host.Send(Svc, HttpMethod.Get, "api/resources/NOBODY"), HttpStatusCode.NotFound);
    }

    [Fact]
    public void GenericDataAccessRunsTheProceduresOfItsConfiguredRow()
    {
        var changed = new DateTime(2026, 1, 1);
        string path = _host.Post(Svc, "api/i23pars", new { Par_Type = "I2", Par_Code = "A", Par_Descript = "First" });
        _host.Post(Svc, "api/i23pars", new { Par_Type = "I2", Par_Code = "B", Par_Descript = "Second" });
        string id = path.Split('/').Last();

        Assert.Equal(new[] { "A", "B" }, _host.Get(Svc, "api/i23pars?Par_Type=I2").Select(p => (string)p["Par_Code"]));
        _host.Read(_host.Send(Svc, HttpMethod.Put, path, new { id, Par_Descript = "Changed" }), HttpStatusCode.OK);
        Assert.Equal("Changed", (string)_host.Get(Svc, path).Single()["Par_Descript"]);

        _host.Db.Execute("UPDATE Parameters SET par_act_date = @d WHERE Par_ID = @i", ("@d", changed), ("@i", id));
        _host.Read(_host.Send(Svc, HttpMethod.Delete, path, unmodifiedSince: changed.AddDays(1)), HttpStatusCode.InternalServerError);
        _host.Read(_host.Send(Svc, HttpMethod.Delete, path, unmodifiedSince: changed), HttpStatusCode.OK);
        Assert.Empty(_host.Get(Svc, path));
        // The search-only row offers nothing else.
        Assert.Equal(new[] { "B" }, _host.Get(Svc, "api/i23search?Par_Type=I2").Select(p => (string)p["Par_Code"]));
        _host.Read(_host.Send(Svc, HttpMethod.Post, "api/i23search", new { Par_Type = "I2" }), HttpStatusCode.InternalServerError);
    }

    [Fact]
    public void HomePageListsTheConfiguredMethodsAndHelpPageTheDocumentedApis()
    {
        string home = _host.Read(_host.Send(null, HttpMethod.Get, ""), HttpStatusCode.OK);
        Assert.Equal(new[] { "GET - api/i23pars", "GET - api/i23pars/id", "POST - api/i23pars", "PUT - api/i23pars/id", "DELETE - api/i23pars/id", "GET - api/i23search" },
            home.Split(new[] { "<li>" }, StringSplitOptions.None).Skip(1).Select(l => l.Substring(0, l.IndexOf('<'))));

        string help = _host.Read(_host.Send(null, HttpMethod.Get, "Help"), HttpStatusCode.OK);
        Assert.Contains("<td>GET api/folios/{folioNo}/attachment</td><td>The folio&#39;s attachment, when the user may see the folio.</td>", help);
        Assert.Contains("Retrieves entity relationships based on search criteria.", help);
    }
}
