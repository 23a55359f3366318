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

    // Entity searches, summaries and salutations (g2): client codes G2, matter numbers 42000-42999.
    private static IEnumerable<string> Ids(EntitySearchDataSet ds, string prefix) => ds.Clients.Select(c => c.cm_client_no).Where(n => n.StartsWith(prefix));

    private static IEnumerable<string> Rows(System.Data.DataTable table, params string[] columns) =>
        table.Rows.Cast<System.Data.DataRow>().Select(r => string.Join(" ", columns.Select(c => r[c])));

    [Fact]
    public void Top_clients_rank_by_fees_or_matters_billed_in_the_period_crediting_the_client_or_the_billing_entity()
    {
        Entity("G2TA", "G2 Alpha");
        Entity("G2TB", "G2 Beta");
        Entity("G2TD", "G2 Debtor");
        _db.Execute("INSERT INTO Matter (cma_matter, cma_client) VALUES (42001, 'G2TA'), (42002, 'G2TB'), (42003, 'G2TB')");
        _db.Execute("INSERT INTO OpenItem (moi_matter, moi_billing_entity, moi_date, moi_amounts_1) VALUES (42001, 'G2TD', '2042-03-01 00:00:00.000', 900), " +
            "(42002, 'G2TB', '2042-03-02 00:00:00.000', 300), (42003, 'G2TB', '2042-03-03 00:00:00.000', 200), (42001, 'G2TA', '2041-01-01 00:00:00.000', 5000)");
        var manager = new EntityManager();
        Func<TopClientType, bool, IEnumerable<string>> top = (type, creditControl) =>
            Ids(manager.SearchByTopClients(new DateTime(2042, 1, 1), new DateTime(2042, 12, 31), type, 0, creditControl), "G2T");

        Assert.Equal(new[] { "G2TA", "G2TB" }, top(TopClientType.Value, false));
        Assert.Equal(new[] { "G2TB", "G2TA" }, top(TopClientType.Number, false));
        Assert.Equal(new[] { "G2TD", "G2TB" }, top(TopClientType.Value, true));
    }

    [Fact]
    public void Expert_witnesses_are_found_by_their_kind_and_location()
    {
        Entity("G2EA", "G2 Expert A");
        Entity("G2EB", "G2 Expert B");
        Entity("G2EC", "G2 Layman");
        _db.Execute("UPDATE Client SET cm_msuburb = CASE cm_client_no WHEN 'G2EA' THEN 'Toowong' ELSE 'Ascot' END, cm_mstate = 'QLD' WHERE cm_client_no LIKE 'G2E_'");
        _db.Execute("INSERT INTO EntityAttributes (cl_client_no, cl_type, cl_attr) VALUES ('G2EA', 'EX', 'G2ENG'), ('G2EB', 'EX', 'G2ENG'), ('G2EC', 'EX', 'G2X')");
        var manager = new EntityManager();

        Assert.Equal(new[] { "Ascot 1", "Toowong 1" }, Rows(manager.GetExpertWitnessLocations("G2ENG", "T").Tables[0], "location", "experts"));
        Assert.Equal(new[] { "QLD 2" }, Rows(manager.GetExpertWitnessLocations("G2ENG", "S").Tables[0], "location", "experts"));
        Assert.Equal(new[] { "G2EA", "G2EB" }, Ids(manager.SearchByExpertWitness("G2ENG", "", 0), "G2"));
        Assert.Equal(new[] { "G2EB" }, Ids(manager.SearchByExpertWitness("G2ENG", "ascot", 0), "G2"));
        Assert.Empty(manager.SearchByExpertWitness("G2NONE", "", 0).Clients);
    }

    [Fact]
    public void Marketing_search_joins_attribute_conditions_left_to_right_with_the_other_searches_switched_on()
    {
        Entity("G2MA", "G2 Market A");
        Entity("G2MB", "G2 Market B");
        Entity("G2MC", "G2 Market C");
        _db.Execute("INSERT INTO EntityAttributes (cl_client_no, cl_type, cl_attr) VALUES ('G2MA', 'MK', 'G2NEWS'), ('G2MB', 'MK', 'G2NEWS'), ('G2MB', 'MK', 'G2XMAS'), ('G2MC', 'MK', 'G2XMAS')");
        _db.Execute("INSERT INTO Matter (cma_matter, cma_client, cma_work_typ, cma_date_op) VALUES (42101, 'G2MA', 'G2WT', '2042-02-01 00:00:00.000')");
        _db.Execute("INSERT INTO OpenItem (moi_matter, moi_date, moi_amounts_1) VALUES (42101, '2042-03-01 00:00:00.000', 100)");
        _db.Execute("INSERT INTO RelatedEntities (cmre_parent, cmre_child, cmre_reason) VALUES ('G2MC', 'G2MB', 'G2REL')");
        var manager = new EntityManager();
        var ht = new System.Collections.Hashtable { ["p_search_attr"] = "Y", ["p_attr1"] = "G2NEWS", ["p_condition2"] = "AND", ["p_not2"] = "Y", ["p_attr2"] = "G2XMAS" };

        Assert.Equal(new[] { "G2MA" }, Ids(manager.SearchByMarketing(ht, 0), "G2M"));
        ht["p_condition2"] = "OR";
        ht["p_not2"] = "N";
        Assert.Equal(new[] { "G2MA", "G2MB", "G2MC" }, Ids(manager.SearchByMarketing(ht, 0), "G2M"));
        ht["p_search_entity_relationship"] = "Y";
        ht["p_entity_relationship"] = "G2REL";
        Assert.Equal(new[] { "G2MB", "G2MC" }, Ids(manager.SearchByMarketing(ht, 0), "G2M"));
        var fees = new System.Collections.Hashtable { ["p_search_fees"] = "Y", ["p_last_year_from"] = new DateTime(2041, 1, 1), ["p_last_year_to"] = new DateTime(2041, 12, 31),
            ["p_this_year_from"] = new DateTime(2042, 1, 1), ["p_this_year_to"] = new DateTime(2042, 12, 31), ["p_search_work_types"] = "Y", ["p_work_type1"] = "G2WT" };
        Assert.Equal(new[] { "G2MA" }, Ids(manager.SearchByMarketing(fees, 0), "G2"));
    }

    [Fact]
    public void Financial_summary_of_an_entity_gives_each_of_its_matters_unbilled_billed_debtors_and_trust()
    {
        Entity("G2FS", "G2 Summary");
        _db.Execute("INSERT INTO Matter (cma_matter, cma_client) VALUES (42201, 'G2FS'), (42202, 'G2FS')");
        _db.Execute("INSERT INTO Cost_History (mc_matter, mc_amount, mc_tr_type, mc_bill_flag) VALUES (42201, 300, 'T', NULL), (42201, 50, 'D', ''), (42202, 100, 'T', 'B')");
        _db.Execute("INSERT INTO OpenItem (moi_matter, moi_balance) VALUES (42202, 110)");
        _db.Execute("INSERT INTO Trust_History (mt_matter, mt_amount) VALUES (42201, -500)");
        var manager = new EntityManager();

        Assert.Equal(new[] { "42201 300 50 0 0 500", "42202 0 0 100 110 0" }, Rows(manager.GetFinancialSummary("G2FS").Tables[0],
            "cma_matter", "unbilled_fees", "unbilled_disbursements", "billed_fees", "debtors_balance", "trust_balance"));
        Assert.Empty(manager.GetFinancialSummary("G2NONE").Tables[0].Rows);
    }

    [Fact]
    public void Saving_a_changed_address_keeps_the_former_one_in_the_address_changes()
    {
        var manager = new EntityManager();
        var ds = NewEntity(manager, "G2Moved", "P");
        ds.Entity[0].cm_msuburb = "Oldtown";
        var clientNo = manager.AddEntityDetails(ds, "G2");
        ds = manager.GetEntityDetails(clientNo);
        ds.Entity[0].cm_msuburb = "Newtown";
        manager.UpdateEntityDetails(ds, "G2");
        ds = manager.GetEntityDetails(clientNo);
        ds.Entity[0].cm_remarks = "not an address";
        manager.UpdateEntityDetails(ds, "G2");

        Assert.Equal(new[] { "Oldtown G2" }, Rows(manager.GetAddressChanges(clientNo).Tables[0], "cmna_msuburb", "cmna_user"));
        Assert.Empty(manager.GetAddressChanges("G2NONE").Tables[0].Rows);
    }

    [Fact]
    public void Non_chargeable_matters_of_each_entity_are_costed_at_the_scale_rate_of_the_authors_type()
    {
        Entity("G2NC", "G2 Pro bono");
        _db.Execute("INSERT INTO Matter (cma_matter, cma_client, cma_chg_type) VALUES (42301, 'G2NC', 'N'), (42302, 'G2NC', 'N'), (42303, 'G2NC', 'T')");
        _db.Execute("INSERT OR IGNORE INTO Resources (re_res_no, re_type) VALUES ('G2R', 'G2L')");
        _db.Execute("INSERT INTO ChargeRates (mrc_scale, mrc_act_code, mrc_res_type, mrc_rate, mrc_scale_rate) VALUES ('G2S', 'G2AT', 'G2L', 100, 10), ('G2S', 'G2AT', '', 50, 5)");
        _db.Execute("INSERT INTO Cost_History (mc_matter, mc_ppl, mc_exp_type, mc_units, mc_scale_units, mc_amount, mc_tr_type, mc_date) VALUES " +
            "(42301, 'G2R', 'G2AT', 2, 1, 0, 'T', '2042-05-01 00:00:00.000'), (42302, 'G2X', 'G2AT', 1, 0, 0, 'T', '2042-05-02 00:00:00.000'), " +
            "(42303, 'G2R', 'G2AT', 9, 0, 900, 'T', '2042-05-01 00:00:00.000'), (42301, 'G2R', 'G2AT', 9, 0, 0, 'T', '2041-05-01 00:00:00.000')");

        var costed = new EntityManager().GetCostNonChargeableMatters(new List<string> { "G2NC", "G2NONE" }, "N", new DateTime(2042, 1, 1), new DateTime(2042, 12, 31), "G2S");

        Assert.Equal(new[] { "42301 2 210", "42302 1 50" }, Rows(costed.CNCM, "cma_matter", "units", "value"));
    }

    [Fact]
    public void Salutations_are_the_entitys_own_else_made_from_its_names()
    {
        Entity("G2SP", "Ms Ann Smith");
        Entity("G2SC", "G2 Pty Ltd", "C");
        _db.Execute("UPDATE Client SET cm_title1 = 'Ms', cm_ch_name1 = 'Ann', cm_surname1 = 'Smith', cm_salutatn1 = 'Hi Annie' WHERE cm_client_no = 'G2SP'");
        var manager = new EntityManager();

        Assert.Equal(new[] { "F Dear Ms Smith", "P Hi Annie", "I Dear Sir/Madam" }, Rows(manager.GetSalutations("", "G2SP"), "salutation_type", "salutation"));
        Assert.Equal(new[] { "Dear Sir/Madam" }, Rows(manager.GetSalutations("F", "G2SC"), "salutation"));
    }

    [Fact]
    public void Entity_control_tells_whether_an_entity_has_a_web_login_and_when_it_last_logged_in()
    {
        Entity("G2WC", "G2 Web client");
        Entity("G2WN", "G2 No web");
        _db.Execute("INSERT OR IGNORE INTO Resources (re_res_no, re_email_address) VALUES ('G2WC', 'g2@example.com')");
        _db.Execute("INSERT INTO Client_Access (ca_entity_no, ca_filter_type) VALUES ('G2WC', 'CL')");
        _db.Execute("INSERT INTO LoginHistory (lh_userid, lh_login_system, lh_date) VALUES ('G2WC', 'WEB', '2042-01-02 09:00:00.000'), ('G2WC', 'WEB', '2042-01-01 09:00:00.000')");
        var manager = new EntityManager();

        var control = manager.SearchControlByEntityID("G2WC").EntityControl;
        Assert.Equal(new[] { "Y g2@example.com CL " + new DateTime(2042, 1, 2, 9, 0, 0) }, Rows(control, "cmc_web_login", "cmc_email_address", "ca_filter_type", "cmc_last_login"));
        Assert.Equal(new[] { "N" }, Rows(manager.SearchControlByEntityID("G2WN").EntityControl, "cmc_web_login"));
        Assert.Empty(manager.SearchControlByEntityID("G2NONE").EntityControl);
    }
}
