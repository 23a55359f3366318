using System;
using System.Data;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.ClientAccess;
using SolriVex.PracticeManagement.ApplicationService.ClientInfo;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>Client web access (what a client's web user sees, its password, the matters mapped to it) and the
/// firm's notes of a client's connections and credentials.</summary>
[Collection("database")]
public class ClientAccessTests
{
    private readonly SqlServerFixture _db;

    public ClientAccessTests(SqlServerFixture db) { _db = db; }

    private void AddClientWithMatters(string entity, string webUser, int firstMatter)
    {
        _db.Execute("INSERT INTO Client (cm_client_no, cm_name) VALUES (@e, 'I34 ' || @e)", ("@e", entity));
        _db.Execute("INSERT INTO Resources (re_res_no, re_descript, re_password, re_client_no) VALUES (@u, 'I34 web user', 'old', @e)", ("@u", webUser), ("@e", entity));
        _db.Execute("INSERT INTO Matter (cma_matter, cma_client, cma_desc, cma_work_typ, cma_date_cl) VALUES (@m, @e, 'Purchase', 'CONV', NULL), (@m + 1, @e, 'Dispute', 'LIT', '2024-06-30')",
            ("@m", firstMatter), ("@e", entity));
    }

    [Fact]
    public void AWebUserSeesTheMattersItsAccessGrantsWithTheirOpenWorkOnly()
    {
        AddClientWithMatters("I34CA1", "I34WEB1", 34100);
        AddClientWithMatters("I34CA2", "I34WEB2", 34110);
        _db.Execute("INSERT INTO Matter_Folios (Folio_No, mfo_matter, mfo_client_web_access, mfo_date_crt, mfo_type) VALUES (34101, 34100, 'Y', '2024-01-10', 'LETTER'), (34102, 34100, 'Y', '2024-01-12', 'NOTE'), (34103, 34100, 'N', '2024-01-13', 'MEMO')");
        _db.Execute("INSERT INTO Folios_Storage (fs_folio_no, fs_file_name) VALUES (34101, 'letter.pdf')");
        _db.Execute("INSERT INTO To_Do_List (tdl_item_no, tdl_ref_ind, tdl_ref_no, tdl_client_web_access, tdl_limit_date, tdl_details) VALUES (934001, 'M', '34100', 'Y', '2099-02-01', 'Settle'), (934002, 'M', '34100', 'Y', NULL, 'Keys'), (934003, 'M', '34100', 'N', '2099-01-01', 'Internal')");
        var manager = new ClientAccessManager();
        Assert.Empty(manager.GetMatters("I34WEB1").Rows);

        var access = manager.GetNewClient_AccessRecord();
        access.Client_Access[0].ca_entity_no = "I34CA1";
        access.Client_Access[0].ca_work_type_list = "CONV";
        manager.UpdateClientAccess(access, "I34U");
        Assert.Equal(new object[] { 34100 }, manager.GetMatters("I34WEB1").Rows.Cast<DataRow>().Select(r => r["Matter_No"]));

        var work = manager.GetMatterWorkDone(34100, "I34WEB1", false, true, true);
        Assert.Equal(new object[] { 34102, 34101 }, work.Rows.Cast<DataRow>().Select(r => r["work_folio_no"]));
        Assert.Equal(1, work.Rows[1]["work_document_count"]);
        var toDo = manager.GetMatterWorkToDo(34100, "I34WEB1");
        Assert.Equal(new[] { new DateTime(2099, 2, 1), new DateTime(9999, 1, 1) }, toDo.Rows.Cast<DataRow>().Select(r => (DateTime)r["work_date"]));
        Assert.Equal(2, manager.GetFolios(34100, "I34WEB1").Tables[0].Rows.Count);
        Assert.Equal("I34 web user", manager.LoadSessionData("I34WEB1").WebLoginInfo[0].w_client_name);
        // Another client's user sees none of it.
        Assert.Empty(manager.GetMatterWorkToDo(34100, "I34WEB2").Rows);
        Assert.Empty(manager.GetFolios(34100, "I34WEB2").Tables[0].Rows);

        var saved = manager.GetByClientNo("I34CA1");
        saved.Client_Access[0].Delete();
        manager.UpdateClientAccess(saved, "I34U");
        Assert.Empty(manager.GetMatters("I34WEB1").Rows);
        var unknown = manager.GetNewClient_AccessRecord();
        unknown.Client_Access[0].ca_entity_no = "I34NONE";
        Assert.Throws<ServiceException>(() => manager.UpdateClientAccess(unknown, "I34U"));
    }

    [Fact]
    public void MattersMappedToAWebUserAreItsOwnToSearchAndAreRemappedOnlyAsLastRead()
    {
        AddClientWithMatters("I34CA3", "I34WEB3", 34120);
        _db.Execute("INSERT INTO Deeds (dr_client, dr_doc_type, dr_reference) VALUES ('I34CA3', 'WILL', 'I34W1'), ('I34CA3', 'TITLE', 'I34T1')");
        var manager = new ClientAccessManager();
        var mappings = new ClientAccessDataSet().Resource_CWA_Matters;
        foreach (var matter in new[] { 34120, 34121 })
        {
            mappings.AddResource_CWA_MattersRow(DateTime.Now, 0, matter, "I34WEB3");
        }
        manager.UpdateResourceMatterMapping(mappings, "I34U");

        var security = manager.SearchCWASecurityByResource("I34WEB3", 0);
        Assert.Equal(new object[] { 34120, 34121 }, security.Rows.Cast<DataRow>().Select(r => r["cwam_matter"]));
        Assert.Single(manager.SearchCWASecurityByMatter(34121, 0).Rows);
        Assert.Equal(new object[] { 34121 }, manager.SearchMatters("C", "DESC", "Disp", "I34WEB3", 0).Tables[0].Rows.Cast<DataRow>().Select(r => r["Matter_No"]));
        Assert.Equal(new object[] { "I34W1" }, manager.GetDeeds("I34CA3", "WILL", "I34WEB3").Tables[0].Rows.Cast<DataRow>().Select(r => r["dr_reference"]));
        var summary = manager.GetSummary("I34WEB3").Tables[1].Rows[0];
        Assert.Equal(new object[] { 1, 1 }, new[] { summary["Open_Matters"], summary["Closed_Matters"] });

        var one = manager.GetResourceMatterMappingByID((int)security.Rows[0]["cwam_id"]);
        one[0].cwam_act_date = DateTime.Now.AddDays(-1);
        one[0].cwam_matter = 34121;
        Assert.Throws<ServiceException>(() => manager.UpdateResourceMatterMapping(one, "I34U"));
        var unknown = new ClientAccessDataSet().Resource_CWA_Matters;
        unknown.AddResource_CWA_MattersRow(DateTime.Now, 0, 34999, "I34WEB3");
        Assert.Throws<ServiceException>(() => manager.UpdateResourceMatterMapping(unknown, "I34U"));
        var delete = new DeleteDataSet();
        delete.Delete.AddDeleteRow((int)security.Rows[0]["cwam_id"], (DateTime)security.Rows[0]["cwam_act_date"], "I34U");
        manager.DeleteResourceMatterMapping(delete);
        Assert.Equal(new object[] { 34121 }, manager.GetMatters("I34WEB3").Rows.Cast<DataRow>().Select(r => r["Matter_No"]));
    }

    [Fact]
    public void AClientsNewWebPasswordIsTheOneItsWebLoginTakes()
    {
        AddClientWithMatters("I34CA4", "I34WEB4", 34130);
        var security = new SecurityManager();
        Assert.True(security.WebLogin("I34WEB4", "old", "pc", "", "1"));

        new ClientAccessManager().UpdatePassword("I34WEB4", "I34-new");
        Assert.False(security.WebLogin("I34WEB4", "old", "pc", "", "1"));
        Assert.True(security.WebLogin("I34WEB4", "I34-new", "pc", "", "1"));
        Assert.Throws<ServiceException>(() => new ClientAccessManager().UpdatePassword("I34NONE", "x"));
    }

    [Fact]
    public void AClientsConnectionsCredentialsAndTheirUseAreKept()
    {
        var manager = new ClientInfoManager();
        Func<string, int> addConnection = description =>
        {
            var connections = manager.GetConnectionsById(-1);
            connections.Rows.Add(-1, "I34CI", description);
            return manager.UpdateConnection(connections);
        };
        var vpn = addConnection("VPN");
        var desktop = addConnection("Remote desktop");
        var credentials = manager.GetCredentialsById(-1);
        var credential = credentials.NewRow();
        credential["crd_id"] = -1;
        credential["crd_client_no"] = "I34CI";
        credential["crd_user_name"] = "admin";
        credentials.Rows.Add(credential);
        var admin = manager.UpdateCredential(credentials);
        var mapping = manager.GetCredentialMappingByIds(-1, -1);
        mapping.Rows.Add(-1, vpn, admin);
        manager.UpdateCredentialMapping(mapping);

        Assert.Equal(new[] { "Remote desktop", "VPN" }, manager.GetConnectionsByClient("I34CI").Rows.Cast<DataRow>().Select(r => (string)r["con_description"]));
        Assert.Equal("admin", manager.GetCredentialsByConnectionid(vpn).Rows.Cast<DataRow>().Single()["crd_user_name"]);
        Assert.Empty(manager.GetCredentialsByConnectionid(desktop).Rows);

        manager.LogConnectionUse(vpn, "I34U1", "PC1", "u1", "10.0.0.1");
        _db.Execute("UPDATE ClientInfo_Connections_Usage SET conu_time = '2024-01-01' WHERE conu_res_no = 'I34U1'");
        manager.LogConnectionUse(vpn, "I34U2", "PC2", "u2", "10.0.0.2");
        manager.LogCredentialUse(admin, "I34U2", "PC2", "u2", "10.0.0.2");
        Assert.Equal("I34U2", manager.GetConnectionUsage(vpn, 1).Rows.Cast<DataRow>().Single()["conu_res_no"]);
        Assert.Equal(2, manager.GetConnectionUsage(vpn, 0).Rows.Count);
        Assert.Single(manager.GetCredentialUsage(admin, 5).Rows);
        Assert.Throws<ServiceException>(() => manager.LogConnectionUse(34999, "I34U1", "PC1", "u1", "x"));

        var delete = new DeleteDataSet();
        delete.Delete.AddDeleteRow(vpn, (DateTime)manager.GetConnectionsById(vpn).Rows[0]["con_act_date"], "I34U");
        manager.DeleteConnection(delete);
        Assert.Empty(manager.GetCredentialMappingByIds(vpn, admin).Rows);
        Assert.Empty(manager.GetConnectionUsage(vpn, 0).Rows);
    }
}
