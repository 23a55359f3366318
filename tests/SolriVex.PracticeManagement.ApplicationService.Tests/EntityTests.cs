using System;
using System.Collections.Generic;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Attributes;
using SolriVex.PracticeManagement.ApplicationService.Entity;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.General;
using SolriVex.PracticeManagement.ApplicationService.RelatedEntities;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>Entities, their relationships and attributes (022) through their managers against the SQL stand-in.
/// Client codes I32, file and matter numbers 32000-32999.</summary>
[Collection("database")]
public class EntityTests
{
    private readonly SqlServerFixture _db;

    public EntityTests(SqlServerFixture db)
    {
        _db = db;
    }

    private void Entity(string no, string name, string type = "P") =>
        _db.Execute("INSERT OR IGNORE INTO Client (cm_client_no, cm_init_name, cm_type) VALUES (@n, @m, @t)", ("@n", no), ("@m", name), ("@t", type));

    private static string Refusal(Action call) => Assert.Throws<ServiceException>(call).InnerException?.Message;

    private static EntityDetailsDataSet NewEntity(EntityManager manager, string surname, string type)
    {
        var ds = manager.GetNewEntityDetails("I32");
        ds.Entity[0].cm_surname1 = surname;
        ds.Entity[0].cm_type = type;
        return ds;
    }

    [Fact]
    public void Entity_is_added_under_a_client_number_of_its_short_name_sequence_and_office()
    {
        _db.Execute("INSERT OR IGNORE INTO Parameters (Par_Type, Par_Code, par_details_1) VALUES ('00', 'OFFICE', 'BNE')");
        var manager = new EntityManager();
        var first = NewEntity(manager, "O'Neil-Smith", "P");
        first.Entity[0].cm_title1 = "Ms";
        first.Entity[0].cm_ch_name1 = "Ann";
        var clientNo = manager.AddEntityDetails(first, "I32");
        var second = manager.AddEntityDetails(NewEntity(manager, "Acme", "C"), "I32");

        Assert.Matches("^ON[0-9]{6}BNE$", clientNo);
        Assert.Matches("^AC[0-9]{6}BNE$", second);
        var row = manager.GetEntityDetails(clientNo).Entity.Single();
        Assert.Equal("ONeilSmith", row.cm_sname);
        Assert.Equal("Ms Ann O'Neil-Smith", row.cm_init_name);
        Assert.Equal("I32", row.cm_ins_user);

        // The client number sequence meets a number in use: the key refuses it and nothing is added.
        var taken = int.Parse(second.Substring(2, 6)) + 1;
        _db.Execute("INSERT OR IGNORE INTO Client (cm_client_no) VALUES (@n)", ("@n", "AC" + taken.ToString("000000") + "BNE"));
        Assert.Contains("duplicate key", Refusal(() => manager.AddEntityDetails(NewEntity(manager, "Acme", "C"), "I32")));
    }

    [Fact]
    public void Entity_details_are_read_changed_against_their_action_date_and_deleted_when_unused()
    {
        Entity("I32D2", "Dee Two");
        var manager = new EntityManager();
        var clientNo = manager.AddEntityDetails(NewEntity(manager, "Dee", "P"), "I32");
        _db.Execute("INSERT INTO RelatedEntities (cmre_parent, cmre_child, cmre_reason) VALUES (@p, 'I32D2', 'DIR')", ("@p", clientNo));

        var ds = manager.GetEntityDetails(clientNo);
        Assert.Equal("I32D2", ds.RelatedEntities.Rows.Cast<System.Data.DataRow>().Single()["cmre_child"]);
        Assert.Equal("Dee", manager.GetEntityDetailsAbridged(clientNo).AbridgedEntity.Rows[0]["cm_sname"]);
        ds.Entity[0].cm_remarks = "changed";
        manager.UpdateEntityDetails(ds, "I32");
        var changed = manager.GetEntityDetails(clientNo).Entity.Single();
        Assert.Equal("changed", changed.cm_remarks);
        ds.Entity[0].cm_act_date = changed.cm_act_date.AddMinutes(-1);
        Assert.Contains("changed or deleted by another user", Refusal(() => manager.UpdateEntityDetails(ds, "I32")));
        Assert.Empty(manager.GetEntityDetails("I32NONE").Entity);

        Assert.Equal(new[] { "Related entities" }, manager.EntityWhereUsed(clientNo, true));
        Assert.Equal(new[] { "" }, manager.EntityWhereUsed(clientNo, false));
        manager.DeleteEntity(GeneralManager.GetDeleteDataSet(changed.cm_ID, changed.cm_act_date, "I32"));
        Assert.Empty(manager.GetEntityDetails(clientNo).Entity);
        Assert.Equal(new[] { "" }, manager.EntityWhereUsed("I32D2", true));
    }

    [Fact]
    public void Combined_entity_hands_its_matters_parties_and_photo_to_the_other()
    {
        Entity("I32K1", "Keep");
        Entity("I32K2", "Merge");
        _db.Execute("INSERT INTO Matter (cma_matter, cma_client, cma_desc) VALUES (32101, 'I32K2', 'Lease'), (32102, 'I32K1', 'Sale')");
        _db.Execute("INSERT INTO VMatterParty1 (cmp_matter, cmp_person, cmp_type, cmp_party_ind) VALUES (32102, 'I32K2', 'Buyer', 'M')");
        _db.Execute("UPDATE Client SET cm_surname1 = 'I32Kay' WHERE cm_client_no IN ('I32K1', 'I32K2')");
        var manager = new EntityManager();
        manager.SavePhoto("I32K2", new byte[] { 1, 2 }, "I32");
        var duplicates = manager.GetDuplicateEntities(false, false, 0, 1).Rows.Cast<System.Data.DataRow>().Where(r => ((string)r["wt_id"]).StartsWith("I32K"));
        Assert.Equal(new[] { "I32K1", "I32K2" }, duplicates.Select(r => r["cm_client_no"]));

        manager.CombineEntity("I32K1", "I32K2", "I32");

        Assert.Empty(manager.GetEntityDetails("I32K2").Entity);
        var conflicts = manager.GetConflicts("I32K1").Conflicts.Rows.Cast<System.Data.DataRow>().Select(r => r["cma_matter"] + " " + r["party_type"]);
        Assert.Equal(new[] { "32101 Client", "32102 Buyer", "32102 Client" }, conflicts.OrderBy(c => c));
        Assert.Equal(new byte[] { 1, 2 }, manager.FetchPhoto("I32K1"));
        Assert.Contains("does not exist", Refusal(() => manager.CombineEntity("I32K1", "I32K2", "I32")));

        manager.ChangeIdentifier("I32K3", "I32K1", "I32");
        Assert.Single(manager.GetEntityDetails("I32K3").Entity);
        Assert.Contains("already exists", Refusal(() => manager.ChangeIdentifier("I32K3", "I32K3", "I32")));
    }

    [Fact]
    public void Entities_are_found_by_number_words_matter_and_file_number_as_the_sites_look_them_up()
    {
        _db.Execute("INSERT OR IGNORE INTO Client (cm_client_no, cm_init_name, cm_file_no) VALUES ('I32S1', 'Ann I32Smith', 32501), " +
            "('I32S2', 'Bob I32Smithers', 32502), ('I32S3', 'Cat Jones', 32503)");
        _db.Execute("INSERT INTO Matter (cma_matter, cma_client) VALUES (32501, 'I32S1')");
        _db.Execute("INSERT INTO VMatterParty1 (cmp_matter, cmp_person, cmp_party_ind) VALUES (32501, 'I32S2', 'M')");
        _db.Execute("INSERT INTO RelatedEntities (cmre_parent, cmre_child, cmre_reason) VALUES ('I32S2', 'I32S3', 'DIR')");
        var manager = new EntityManager();

        Assert.Equal("Ann I32Smith", manager.SearchByEntityID("I32S1", 1).Clients.Single().cm_init_name);
        Assert.Equal(new[] { "I32S1", "I32S3" }, manager.SearchByEntityIds("I32S1,I32S3", 10).Clients.Select(c => c.cm_client_no));
        Assert.Equal(new[] { "I32S1", "I32S2" }, manager.SearchByWordsInText("name", 10, "\"i32smith*\"", "", "", false).Clients.Select(c => c.cm_client_no));
        Assert.Equal(new[] { "I32S1", "I32S2" }, manager.SearchByMatter(32501, false, 10).Clients.Select(c => c.cm_client_no));
        Assert.Equal(3, manager.SearchByMatter(32501, true, 10).Clients.Count);
        Assert.Equal(32503, new GeneralManager().ResolveFileNo("C", "I32S3"));
        Assert.Equal("I32S3", manager.ResolveFileNo(32503));
        Assert.Equal(0, manager.ResolveEntityNo("I32NONE"));
    }

    [Fact]
    public void Addresses_come_mailing_first_without_duplicates_unless_asked()
    {
        Entity("I32AD", "Addressed");
        _db.Execute("UPDATE Client SET cm_sstreet_name1 = '1 High St', cm_ssuburb = 'Town', cm_spost_code = '4000', cm_mstreet_name1 = '1 High St', " +
            "cm_msuburb = 'Town', cm_mpost_code = '4000', cm_rstreet_name1 = 'PO Box 9', cm_rsuburb = 'City' WHERE cm_client_no = 'I32AD'");
        var manager = new EntityManager();

        var addresses = manager.GetAddresses("I32AD");
        Assert.Equal(new[] { 2, 3 }, addresses.Select(a => (int)a.TypeNo));
        Assert.Equal("1 High St\nTown 4000", addresses[0].Address);
        Assert.Equal(new[] { 1, 2, 3 }, manager.GetAddresses("I32AD", false).Select(a => (int)a.TypeNo));
        Assert.Empty(manager.GetAddresses("I32NONE"));
        Assert.Equal("Town 4000", manager.GetAddressLabels("I32AD").FormData.Rows[0]["label_town"]);
    }

    [Fact]
    public void Conflicts_list_the_matters_an_entity_is_party_to_or_client_of()
    {
        Entity("I32CF", "Conflicted");
        Entity("I32CC", "Client");
        _db.Execute("INSERT INTO Matter (cma_matter, cma_client, cma_desc) VALUES (32201, 'I32CC', 'Dispute'), (32202, 'I32CF', 'Will')");
        _db.Execute("INSERT INTO VMatterParty1 (cmp_matter, cmp_person, cmp_type, cmp_party_ind) VALUES (32201, 'I32CF', 'Defendant', 'M')");

        var rows = new EntityManager().GetConflicts("I32CF").Conflicts.Rows.Cast<System.Data.DataRow>().ToList();

        Assert.Equal(new[] { "32201 Defendant Client", "32202 Client Conflicted" },
            rows.Select(r => r["cma_matter"] + " " + r["party_type"] + " " + r["client_name"]));
        Assert.Empty(new EntityManager().GetConflicts("I32NONE").Conflicts);
    }

    [Fact]
    public void Financial_analysis_sums_each_matters_fees_and_disbursements_of_the_periods()
    {
        Entity("I32FA", "Analysed");
        _db.Execute("INSERT INTO Matter (cma_matter, cma_client, cma_desc) VALUES (32301, 'I32FA', 'Lease'), (32302, 'I32FA', 'Sale')");
        _db.Execute("INSERT INTO Cost_History (mc_matter, mc_amount, mc_units, mc_tr_type, mc_ybd, mc_pno) VALUES " +
            "(32301, 300, 6, 'T', '2024-07-01 00:00:00.000', 2), (32301, 50, 0, 'D', '2024-07-01 00:00:00.000', 3), " +
            "(32302, 100, 2, 'T', '2024-07-01 00:00:00.000', 6), (32302, 999, 9, 'T', '2024-07-01 00:00:00.000', 7)");

        var rows = new EntityManager().GetFinancialAnalysis("I32FA", new DateTime(2024, 7, 1), new DateTime(2024, 7, 1), 1, 6)
            .FinancialAnalysis.Rows.Cast<System.Data.DataRow>().ToList();

        Assert.Equal(new[] { "32301 300 50", "32302 100 0" }, rows.Select(r => r["cma_matter"] + " " + r["fees"] + " " + r["disbursements"]));
        Assert.Empty(new EntityManager().GetFinancialAnalysis("I32NONE", new DateTime(2024, 7, 1), new DateTime(2024, 7, 1), 1, 12).FinancialAnalysis);
    }

    [Fact]
    public void Photo_is_saved_replaced_and_fetched_for_an_entity_that_exists()
    {
        Entity("I32PH", "Photographed");
        var manager = new EntityManager();

        var id = manager.SavePhoto("I32PH", new byte[] { 1, 2, 3 }, "I32");
        Assert.Equal(id, manager.SavePhoto("I32PH", new byte[] { 4, 5 }, "I32"));
        Assert.Equal(new byte[] { 4, 5 }, manager.FetchPhoto("I32PH"));
        Assert.Null(manager.FetchPhoto("I32NONE"));
        Assert.Contains("does not exist", Refusal(() => manager.SavePhoto("I32NONE", new byte[] { 1 }, "I32")));
    }

    [Fact]
    public void Relationships_are_added_read_changed_and_deleted_into_history()
    {
        Entity("I32RP", "Parent Pty Ltd", "C");
        Entity("I32RA", "Ann Child");
        Entity("I32RB", "Bob Child");
        Entity("I32RG", "Gran Child");
        _db.Execute("INSERT INTO EntityAttributes (cl_client_no, cl_type, cl_attr) VALUES ('I32RA', 'MK', 'I32NEWS')");
        var manager = new RelatedEntitiesManager();
        var ds = new RelatedEntitiesDataSet();
        foreach (var (parent, child) in new[] { ("I32RP", "I32RA"), ("I32RP", "I32RB"), ("I32RA", "I32RG") })
        {
            // As the service's repository adds one: the id is left to the table.
            var row = ds.RelatedEntities.NewRelatedEntitiesRow();
            row.cmre_parent = parent;
            row.cmre_child = child;
            row.cmre_reason = "DIR";
            row.cmre_remarks = "";
            row.cmre_act_date = DateTime.Now;
            ds.RelatedEntities.AddRelatedEntitiesRow(row);
        }

        var lastId = manager.UpdateRelatedEntities(ds, "I32");

        Assert.Equal(new[] { "I32RA True", "I32RB False" }, manager.GetChildEntities("I32RP").Select(c => c.EntityId + " " + c.HasChildren));
        Assert.Equal("I32RG", manager.GetRelatedEntityByID(lastId).RelatedEntities.Single().cmre_child);
        Assert.Equal(new[] { "I32RA" }, manager.GetRelatedEntitiesByAttributes("I32RP", "I32NEWS", false, true).RelatedEntities.Select(r => r.cmre_child));
        Assert.Equal(new[] { "I32RA", "I32RB" }, manager.SearchByVarious(null, "I32RP", null, "DIR").RelatedEntities.Select(r => r.cmre_child));

        var stale = manager.GetRelatedEntitiesByParent("I32RP");
        stale.RelatedEntities[0].cmre_act_date = stale.RelatedEntities[0].cmre_act_date.AddMinutes(-1);
        stale.RelatedEntities[0].cmre_remarks = "x";
        Assert.Contains("changed or deleted", Assert.Throws<ServiceException>(() => manager.UpdateRelatedEntities(stale, "I32")).InnerException.Message);

        var byParent = manager.GetRelatedEntitiesByParent("I32RP");
        byParent.RelatedEntities.Single(r => r.cmre_child == "I32RB").Delete();
        manager.UpdateRelatedEntities(byParent, "I32");
        Assert.Equal(new[] { "I32RA" }, manager.GetRelatedEntitiesByParent("I32RP").RelatedEntities.Select(r => r.cmre_child));
        Assert.Equal("I32RB", manager.GetPreviousRelationshipsByParent("I32RP").Tables[0].Rows[0]["cmrh_child"]);
    }

    [Fact]
    public void Attributes_of_an_entity_are_added_changed_and_deleted_against_their_action_date()
    {
        Entity("I32AT", "Attributed");
        var manager = new AttributeManager();
        var ds = manager.GetNewClientAttribute("I32");
        ds.EntityAttributes[0].cl_client_no = "I32AT";
        ds.EntityAttributes[0].cl_type = "MK";
        ds.EntityAttributes[0].cl_attr = "NEWS";
        ds.EntityAttributes[0].cl_date = "";
        var second = ds.EntityAttributes.NewEntityAttributesRow();
        second.ItemArray = ds.EntityAttributes[0].ItemArray;
        second.cl_attr = "XMAS";
        ds.EntityAttributes.AddEntityAttributesRow(second);
        manager.UpdateAttributes(ds, "I32");

        var read = manager.GetClientAttributes("I32AT");
        read.EntityAttributes.Single(a => a.cl_attr == "NEWS").cl_remarks = "weekly";
        read.EntityAttributes.Single(a => a.cl_attr == "XMAS").Delete();
        manager.UpdateAttributes(read, "I32");
        var left = manager.GetClientAttributes("I32AT").EntityAttributes.Single();
        Assert.Equal("weekly", left.cl_remarks);

        ds.EntityAttributes[0].cl_client_no = "I32NONE";
        Assert.Contains("does not exist", Refusal(() => manager.UpdateAttributes(ds, "I32")));
        Assert.Contains("changed or deleted", Refusal(() => manager.DeleteAttribute(GeneralManager.GetDeleteDataSet(left.cl_id, left.cl_act_date.AddMinutes(-1), "I32"))));
        manager.DeleteAttribute(GeneralManager.GetDeleteDataSet(left.cl_id, left.cl_act_date, "I32"));
        Assert.Empty(manager.GetClientAttributes("I32AT").EntityAttributes);

        // The same change for a list of entities, all or none.
        var entities = new EntityManager();
        entities.ChangeAttributeForEntities(new List<string> { "I32AT" }, AttributeChangeType.Add, "MK", "NEWS", "", "I32");
        Assert.Contains("does not exist", Refusal(() => entities.ChangeAttributeForEntities(new List<string> { "I32AT", "I32NONE" }, AttributeChangeType.Amend, "MK", "XMAS", "NEWS", "I32")));
        Assert.Equal("NEWS", manager.GetClientAttributes("I32AT").EntityAttributes.Single().cl_attr);
    }
}
