using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.CasePlans;
using SolriVex.PracticeManagement.ApplicationService.ChargeRates;
using SolriVex.PracticeManagement.ApplicationService.DebtCollection;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.General;
using SolriVex.PracticeManagement.ApplicationService.Helpers.CsvParser;
using SolriVex.PracticeManagement.ApplicationService.MatterArchive;
using SolriVex.PracticeManagement.ApplicationService.MatterIssues;
using SolriVex.PracticeManagement.ApplicationService.MatterParty;
using SolriVex.PracticeManagement.ApplicationService.NewClientEnquiry;
using SolriVex.PracticeManagement.ApplicationService.Party;
using SolriVex.PracticeManagement.ApplicationService.TaskManagement;
using SolriVex.PracticeManagement.ApplicationService.TaskManagement.CsvImport;
using SolriVex.PracticeManagement.ApplicationService.TemplateViews;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>Matter work (022): each purpose through its manager against the SQL stand-in. Matters 30000-30999, codes I30.</summary>
[Collection("database")]
public class MatterWorkTests
{
    private readonly SqlServerFixture _db;

    public MatterWorkTests(SqlServerFixture db)
    {
        _db = db;
    }

    private void Matter(int no, string workType, string client = "I30C1") =>
        _db.Execute("INSERT INTO Matter (cma_matter, cma_desc, cma_client, cma_work_typ) VALUES (@n, 'Matter ' || @n, @c, @w)",
            ("@n", no), ("@c", client), ("@w", workType));

    private void Entity(string no, string name, string type = "P") =>
        _db.Execute("INSERT OR IGNORE INTO Client (cm_client_no, cm_name, cm_type) VALUES (@n, @m, @t)", ("@n", no), ("@m", name), ("@t", type));

    private object Scalar(string sql)
    {
        using (var conn = new SqlConnection(_db.ConnectionString))
        {
            conn.Open();
            return new SqlCommand(sql, conn).ExecuteScalar();
        }
    }

    private static string Refusal(Action call) => Assert.Throws<ServiceException>(call).InnerException?.Message;

    [Fact]
    public void Charge_rates_are_added_changed_and_deleted_against_their_action_date()
    {
        var manager = new ChargeRateManager();
        var ds = manager.GetChargeRate("I30");
        ds.ChargeRates[0].mrc_scale = "I30A";
        ds.ChargeRates[0].mrc_rate = 300m;
        var second = ds.ChargeRates.NewChargeRatesRow();
        second.ItemArray = ds.ChargeRates[0].ItemArray;
        second.mrc_scale = "I30B";
        ds.ChargeRates.AddChargeRatesRow(second);
        manager.UpdateChargeRates(ds, "I30");

        var rates = manager.GetAllChargeRates();
        var a = rates.ChargeRates.Single(r => r.mrc_scale == "I30A");
        a.mrc_rate = 320m;
        rates.ChargeRates.Single(r => r.mrc_scale == "I30B").Delete();
        manager.UpdateChargeRates(rates, "I30");
        var left = manager.GetAllChargeRates().ChargeRates.Where(r => r.mrc_scale.StartsWith("I30")).ToList();
        Assert.Equal(320m, Assert.Single(left).mrc_rate);

        Assert.Contains("changed or deleted by another user",
            Refusal(() => manager.DeleteChargeRate(GeneralManager.GetDeleteDataSet(left[0].mrc_id, left[0].mrc_act_date.AddMinutes(-1), "I30"))));
    }

    [Fact]
    public void Matter_issues_keep_their_history_and_take_a_review()
    {
        Matter(30001, "I30W");
        var manager = new MatterIssuesManager();
        var ds = manager.GetNewMatterIssuesRecord();
        ds.Matter_Issues[0].mis_matter_no = 30001;
        ds.Matter_Issues[0].mis_summary = "Costs";
        var second = ds.Matter_Issues.NewMatter_IssuesRow();
        second.ItemArray = ds.Matter_Issues[0].ItemArray;
        second.mis_summary = "Delay";
        ds.Matter_Issues.AddMatter_IssuesRow(second);
        manager.UpdateMatterIssues(ds);

        var issues = manager.SearchByMatterNo(30001);
        Assert.Equal(new[] { "Costs", "Delay" }, issues.Matter_Issues.Select(i => i.mis_summary).OrderBy(s => s));
        var one = manager.GetMatterIssueRecord(issues.Matter_Issues[0].mis_issue_no);
        one.Matter_Issues[0].mis_status = "2";
        manager.UpdateMatterIssues(one);
        manager.ReviewIssue(30001, "I30", new DateTime(2024, 5, 1));

        var history = manager.SearchHistoryByMatterNo(30001).Matter_Issue_His;
        Assert.Equal(5, history.Rows.Count);
        Assert.Equal(2, history.Select("mis_review_date IS NOT NULL").Length);
        Assert.Single(manager.GetMatterIssueHistoryRecord((int)history.Rows[0]["mis_ID"]).Matter_Issue_His.Rows);
        Assert.Equal("Matter Issues record not found", Assert.Throws<ServiceException>(() => manager.GetMatterIssueRecord(-1)).Message);
        Assert.Contains("does not exist", Refusal(() => manager.ReviewIssue(30999, "I30", DateTime.Today)));
    }

    [Fact]
    public void Matter_parties_are_added_found_and_deleted()
    {
        Entity("I30C1", "Smith Pty Ltd", "I30CO");
        Entity("I30P1", "Jane Smith");
        _db.Execute("INSERT OR IGNORE INTO Parameters (Par_Type, Par_Code, Par_Descript, par_details_1) VALUES ('ET', 'I30CO', 'Company', 'Y')");
        var manager = new PartyManager();
        var ids = new[] { ("I30C1", "CLIENT"), ("I30P1", "OTHER") }.Select(p =>
        {
            var ds = manager.GetNewParty();
            ds.VMatterParty1[0].cmp_matter = 30002;
            ds.VMatterParty1[0].cmp_person = p.Item1;
            ds.VMatterParty1[0].cmp_type = p.Item2;
            return manager.UpdateParties(ds);
        }).ToList();

        Assert.Equal(2, manager.SearchPartiesByFileNo(30002, "M").VMatterParty1.Count);
        Assert.Equal("I30P1", Assert.Single(manager.SearchPartiesByFileNoAndType(30002, "OTHER", "M").VMatterParty1).cmp_person);
        Assert.Single(manager.SearchPartiesByFileNoAndClientNo(30002, "I30C1", "M").VMatterParty1);
        Assert.True(manager.IsEntityPlural("I30C1"));
        Assert.False(manager.IsEntityPlural("I30P1"));

        var party = manager.GetPartyRecord(ids[1]).VMatterParty1[0];
        Assert.Contains("changed or deleted", Refusal(() => manager.DeleteParty(GeneralManager.GetDeleteDataSet(ids[1], party.cmp_act_date.AddSeconds(-5), "I30"))));
        manager.DeleteParty(GeneralManager.GetDeleteDataSet(ids[1], party.cmp_act_date, "I30"));
        Assert.Single(manager.SearchPartiesByFileNo(30002, "M").VMatterParty1);
        Assert.Equal("Matter party record not found", Assert.Throws<ServiceException>(() => manager.GetPartyRecord(ids[1])).Message);
    }

    [Fact]
    public void Invitations_go_to_each_entity_once()
    {
        Matter(30003, "I30W");
        var manager = new MatterPartyManager();
        manager.GenerateInvitations(new List<string> { "I30C1", "I30P1" }, 30003, null, false, "", "I30");
        manager.GenerateInvitations(new List<string> { "I30P1" }, 30003, null, false, "", "I30");
        Assert.Equal("I30C1,I30P1", Scalar("SELECT group_concat(cmat_person) FROM (SELECT cmat_person FROM Matter_Attendances WHERE cmat_matter = 30003 AND cmat_status = 'CR' ORDER BY cmat_person)"));
    }

    [Fact]
    public void Template_views_give_the_matter_summary()
    {
        Matter(30004, "I30TV");
        var manager = new TemplateViewsManager();
        var ds = new TemplateViewsDataSet();
        foreach (var (seq, variable, system) in new[] { (1, "I30COST", ""), (2, "I30JUDGE", "C"), (3, "I30NOTE", "M") })
        {
            ds.Template_View.AddTemplate_ViewRow(DateTime.Now, "I30", "", "", "Main", "", 0, variable.Substring(3), "", seq, system, "I30TV", "", variable);
        }
        manager.UpdateTemplateViews(ds);
        _db.Execute("INSERT INTO Work_Attribute (caf_work_type, caf_field_id, caf_data_type) VALUES ('I30TV', 'I30COST', 'ZA')");
        _db.Execute("INSERT INTO Matter_Att_Values (ma_file_ind, ma_matter, ma_field_id, ma_amount, ma_caf_ID) VALUES ('M', 30004, 'I30COST', 12345.5, last_insert_rowid())");
        _db.Execute("INSERT INTO Matter_Att_Values (ma_file_ind, ma_matter, ma_field_id, ma_value) VALUES ('M', 30004, 'I30JUDGE', 'Smith J')");

        var client = manager.GetTemplateViewValues("I30", 30004, "C").Template_View_Value;
        Assert.Equal(new[] { "COST=12,345.50", "JUDGE=Smith J" }, client.Select(v => v.tv_label + "=" + v.tv_value));
        Assert.True(manager.GetTemplateViewValues("I30", 30004, "M", "P").Template_View_Value[1].Istv_valueNull());

        var views = manager.GetTemplateViews("I30TV").Template_View;
        var dds = new DeleteDataSet();
        foreach (var view in views.Where(v => v.tv_seq > 1)) dds.Delete.AddDeleteRow(view.tv_id, view.tv_act_date, "I30");
        manager.DeleteTemplateView(dds);
        Assert.Single(manager.GetTemplateViews("I30TV").Template_View);
        manager.DeleteTemplateView("I30TV");
        Assert.Empty(manager.GetTemplateViews("I30TV").Template_View);
    }

    [Fact]
    public void Archived_matters_are_indexed_searched_and_updated()
    {
        Entity("I30C9", "Archive Client");
        _db.Execute("INSERT INTO Matter (cma_matter, cma_desc, cma_client, cma_arch_no, cma_location, cma_destroy_date) VALUES (30005, 'Estate of Brown', 'I30C9', '30700', 'I30BOX', '2030-01-01 00:00:00.000')");
        var manager = new MatterArchiveManager();
        var ds = manager.GetMatterArchive("I30");
        var purged = ds.ArchiveMatters[0];
        purged.cmv_matter = 30006; purged.cmv_client = "I30C9"; purged.cmv_desc = "Lot 1"; purged.cmv_arch_no = 30701; purged.cmv_location = "I30BOX";
        purged.cmv_destroy_date = new DateTime(2029, 6, 30);
        var other = ds.ArchiveMatters.NewArchiveMattersRow();
        other.ItemArray = purged.ItemArray;
        other.cmv_matter = 30007; other.cmv_arch_no = 30702; other.cmv_location = "I30SHELF"; other.Setcmv_destroy_dateNull();
        ds.ArchiveMatters.AddArchiveMattersRow(other);
        manager.UpdateArchiveMatters(ds, "I30");

        Assert.Equal(new[] { 30006, 30007 }, manager.SearchByEntity("I30C9", 10).ArchiveMatters.Select(m => m.cmv_matter));
        Assert.Single(manager.SearchByLocation("I30B", 10).ArchiveMatters);
        var index = manager.SearchIndexByClient("I30C9", 10).ArchiveIndex;
        Assert.Equal(new[] { "N", "Y", "Y" }, index.Rows.Cast<DataRow>().Select(r => (string)r["mai_purged"]));
        Assert.Equal(2, manager.SearchIndexByLocation("I30BOX", 10).ArchiveIndex.Rows.Count);
        Assert.Single(manager.SearchIndexByProposedDestroyDate(null, new DateTime(2029, 12, 31), true, 10).ArchiveIndex.Rows);

        var read = manager.GetArchiveMatters(30006);
        read.ArchiveMatters[0].cmv_destroy_date_actual = new DateTime(2029, 7, 1);
        manager.UpdateArchiveMatters(read, "I30");
        Assert.Empty(manager.SearchIndexByProposedDestroyDate(new DateTime(2029, 1, 1), new DateTime(2029, 12, 31), true, 10).ArchiveIndex.Rows);
        Assert.Single(manager.SearchIndexByActualDestroyDate(new DateTime(2029, 1, 1), null, 10).ArchiveIndex.Rows);

        read.ArchiveMatters[0].cmv_act_date = read.ArchiveMatters[0].cmv_act_date.AddDays(-1);
        Assert.Contains("changed or deleted", Refusal(() => manager.UpdateArchiveMatters(read, "I30")));
        var gone = manager.GetArchiveMatters(30007);
        gone.ArchiveMatters[0].Delete();
        manager.UpdateArchiveMatters(gone, "I30");
        Assert.Single(manager.GetArchiveMatters("I30C9").ArchiveMatters);
    }

    [Fact]
    public void Enquiries_are_saved_searched_and_opened_as_matters()
    {
        _db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, Par_Descript, par_details_1) VALUES ('NT', 'I30T', 'Conveyancing', ''), ('WU', 'I30WU', 'Property', 'P*')");
        _db.Execute("INSERT INTO Resources (re_res_no, re_descript, re_office) VALUES ('I30R1', 'Ann Author', 'I30WU')");
        Entity("I30C2", "Green Family Trust");
        var manager = new NewClientManager();
        var enquiries = new[] { ("Greenleaf", "I30C2"), ("Greenway", "") }.Select(e =>
        {
            var table = manager.FetchNewRecord("I30");
            var row = table[0];
            row.nce_surname = e.Item1; row.nce_client = e.Item2; row.nce_type = "I30T"; row.nce_work_unit = "I30WU"; row.nce_author = "I30R1";
            manager.Save(table, "I30");
            return row.nce_enq_no;
        }).ToList();

        var found = manager.Search("N", "Greenl", 10);
        Assert.Equal("Conveyancing|Ann Author", found[0]["Type_Desc"] + "|" + found[0]["Author_Name"]);
        Assert.Equal(2, manager.Search("N", "Green", 10).Count);
        found[0].nce_act_date = found[0].nce_act_date.AddHours(-1);
        Assert.Contains("changed or deleted", Refusal(() => manager.Save(found, "I30")));
        Assert.Throws<ArgumentNullException>(() => manager.Save(found, ""));

        _db.Execute("INSERT INTO Work_Attribute (caf_work_type, caf_field_id, caf_data_type, caf_prompt) VALUES ('I30T', 'I30PRICE', 'ZA', 'F')");
        _db.Execute("INSERT INTO Matter_Att_Values (ma_file_ind, ma_matter, ma_field_id, ma_amount, ma_caf_ID) VALUES ('Q', @e, 'I30PRICE', 650000, last_insert_rowid())", ("@e", enquiries[0]));
        var filter = "<S><AttributeFilters><AttributeUnit Name='I30PRICE' Type='ZA' Prompt='F' Template='I30T'><From>500000</From></AttributeUnit></AttributeFilters></S>";
        Assert.Equal("Greenleaf", Assert.Single(manager.SearchByWorkAttributes(10, filter)).nce_surname);

        var matter = manager.CreateMatter(enquiries[0], "I30");
        Assert.Equal(matter.ToString(), manager.SearchByEnquiryNo(enquiries[0])[0].nce_matter);
        Assert.Equal("650000.00", new TaskManagementManager().LoadAttributeValues(matter, "I30PRICE").VMatter_Att_Values[0].ma_amount.ToString("0.00"));
        Assert.Contains("has no client", Refusal(() => manager.CreateMatter(enquiries[1], "I30")));
        Assert.Equal("Ann Author", manager.FetchResourcesByWorkUnit("I30WU").Tables[0].Rows[0]["re_descript"]);
        Assert.Single(manager.FetchWorkUnits("I30*").Tables[0].Rows);
        Assert.Equal(2, manager.GetPrintDetails(enquiries[0] + "," + enquiries[1]).FormData.Rows.Count);

        var second = manager.SearchByEnquiryNo(enquiries[1])[0];
        manager.Delete(second.nce_id, second.nce_act_date, "I30");
        Assert.Single(manager.Search("N", "Green", 10));
    }

    [Fact]
    public void File_alerts_are_saved_and_deleted()
    {
        var manager = new FileAlertManager();
        var table = new NewClientDataSet.FileAlertsDataTable();
        table.AddFileAlertsRow(DateTime.Now, "I30 conflict check pending", "M", 30008, 0);
        table.AddFileAlertsRow(DateTime.Now, "I30 client owes fees", "M", 30009, 0);
        manager.Save(table, "I30");
        Assert.Throws<ArgumentNullException>(() => manager.Save(table, null));

        var alerts = manager.Search(100);
        var mine = alerts.Where(a => a.al_details.StartsWith("I30")).ToList();
        Assert.Equal(2, mine.Count);
        Assert.Contains("changed or deleted", Refusal(() => manager.Delete(mine[0].al_id, mine[0].al_act_date.AddDays(1), "I30")));
        manager.Delete(mine[0].al_id, mine[0].al_act_date, "I30");
        Assert.Single(manager.Search(100).Where(a => a.al_details.StartsWith("I30")));
        var left = manager.Search(100);
        left.Single(a => a.al_details.StartsWith("I30")).Delete();
        manager.Save(left, "I30");
        Assert.Empty(manager.Search(100).Where(a => a.al_details.StartsWith("I30")));
    }

    [Fact]
    public void Case_plans_register_the_framework_and_record_actions()
    {
        Matter(30010, "I30CP");
        _db.Execute("INSERT INTO Matter_Events (mpd_type, mpd_event, mpd_desc) VALUES ('I30CP', 'FILE', 'File claim'), ('I30CP', 'SERVE', 'Serve claim')");
        _db.Execute("INSERT INTO Matter_Event_Tasks (met_type, met_event, met_task, met_desc) VALUES ('I30CP', 'FILE', 'DRAFT', 'Draft claim')");
        var manager = new CasePlansManager();
        Assert.Equal(3, manager.RegisterFramework("I30CP", "I30").Tables[0].Rows.Count);
        Assert.Equal(3, manager.RegisterFramework("I30CP", "I30").Tables[0].Rows.Count);

        var framework = manager.GetFramework("I30CP");
        var serve = framework.Framework.Single(f => f.cf_details_code == "SERVE");
        serve.cf_display_var1 = "I30COURT";
        manager.UpdateFramework(framework);
        _db.Execute("INSERT INTO Matter_Att_Values (ma_file_ind, ma_matter, ma_field_id, ma_value) VALUES ('M', 30010, 'I30COURT', 'District Court')");

        var actions = new CasePlansDataSet();
        actions.Action.AddActionRow(DateTime.Now, "Served", "", "SERVE", 0, 30010, "Y", "", "By hand", "", "E", "");
        var id = manager.UpdateAction(actions, "I30");
        Assert.Contains("does not exist", Refusal(() =>
        {
            var bad = new CasePlansDataSet();
            bad.Action.AddActionRow(DateTime.Now, "", "", "FILE", 0, 30998, "", "", "", "", "E", "");
            manager.UpdateAction(bad, "I30");
        }));

        var data = manager.GetData(30010, "I30").Data.Rows.Cast<DataRow>().Single(r => (string)r["cf_details_code"] == "SERVE");
        Assert.Equal("District Court|Served|" + id, data["display_value1"] + "|" + data["cp_action_value"] + "|" + data["cp_id"]);
        var action = manager.GetAction(30010).Action.Single();
        manager.DeleteAction(GeneralManager.GetDeleteDataSet(action.cp_id, action.cp_act_date, "I30"));
        Assert.Empty(manager.GetAction(30010).Action);
        var entry = manager.GetFramework("I30CP").Framework[0];
        manager.DeleteFramework(GeneralManager.GetDeleteDataSet(entry.cf_id, entry.cf_act_date, "I30"));
        Assert.Equal(2, manager.GetFramework("I30CP").Framework.Count);
    }

    [Fact]
    public void Debts_are_opened_paid_suspended_and_stated()
    {
        Entity("I30C3", "Acme Finance");
        Entity("I30D1", "Dan Debtor");
        var manager = new DebtMatterManager();
        var ds = manager.New("I30C3");
        var debt = ds.DebtMatter[0];
        debt.cma_matter = 30011; debt.Debtor_Id = "I30D1"; debt.cma_desc = "Unpaid invoice"; debt.cmac_os_deb = 1000m; debt.cma_orig_deb = 1000m; debt.cma_dd_date = new DateTime(2024, 1, 1);
        Assert.Equal(30011, manager.Update(ds, "Add", "I30"));

        var history = new DebtHistoryDataSet();
        history.DebtHistory.AddDebtHistoryRow(250m, 0, 0m, new DateTime(2024, 3, 1), "Payment", 0, 30011, 0, "R1", "P", new DateTime(2023, 7, 1));
        manager.AddHistoryTransaction(history, "I30");
        history.DebtHistory[0].mdh_amount = 40m; history.DebtHistory[0].mdh_type = "I"; history.DebtHistory[0].mdh_collection_fees = 10m;
        manager.AddHistoryTransaction(history, "I30");
        manager.SuspendDebt(30011, "S", "I30");

        var read = manager.GetDebtHistory(30011);
        Assert.Equal(4, read.DebtHistory.Count);
        var matter = read.DebtMatter.Single();
        Assert.Equal("Dan Debtor|750.00|40.00|800.00|S", $"{matter.Debtor_Name}|{matter.cmac_os_deb:0.00}|{matter.cmac_os_interest:0.00}|{matter.Legal_Debt:0.00}|{matter.cma_status}");
        var statement = manager.GetStatementDetails(30011, "A", "Please pay").FormData;
        Assert.Equal("1000.00 750.00 790.00 790.00|Please pay", string.Join(" ", statement.Rows.Cast<DataRow>().Select(r => $"{r["balance"]:0.00}")) + "|" + statement.Rows[3]["message"]);

        matter.cma_desc = "Unpaid invoice 12";
        manager.Update(read, "Modify", "I30");
        Assert.Equal("Unpaid invoice 12", manager.GetDebtHistory(30011).DebtMatter[0].cma_desc);
        read.DebtMatter[0].Debtor_Id = "I30NONE";
        Assert.Contains("does not exist", Refusal(() => manager.Update(read, "Modify", "I30")));
    }

    [Fact]
    public void Work_attributes_and_their_values_are_kept_and_searched()
    {
        Matter(30012, "I30W"); Matter(30013, "I30W");
        Entity("I30P2", "Bob Buyer");
        var manager = new TaskManagementManager();
        var attributes = manager.GetNewWorkAttributeRecord("I30W", "I30");
        var price = attributes.Work_Attribute[0];
        price.caf_field_id = "I30PRICE"; price.caf_desc = "Price"; price.caf_data_type = "ZA";
        var buyer = attributes.Work_Attribute.NewWork_AttributeRow();
        buyer.ItemArray = price.ItemArray;
        buyer.caf_field_id = "I30BUYER"; buyer.caf_desc = "Buyer"; buyer.caf_data_type = "ZE"; buyer.caf_party = "BUYER";
        attributes.Work_Attribute.AddWork_AttributeRow(buyer);
        manager.UpdateWorkAttributes(attributes);
        Assert.Contains("already exists", Refusal(() => manager.UpdateWorkAttributes(manager.GetWorkAttribute("I30W", "I30PRICE").Also(d =>
            d.Work_Attribute.Rows.Add(d.Work_Attribute[0].ItemArray)))));
        Assert.Equal(new[] { "I30BUYER:ZE", "I30PRICE:ZA" }, manager.GetAttributeDtails(new[] { "I30BUYER", "I30PRICE" }).Select(a => a.AttributeName + ":" + a.DataType).OrderBy(s => s));

        var priceId = manager.GetWorkAttribute("I30W", "I30PRICE").Work_Attribute[0].caf_ID;
        var values = new MatterAttValuesDataSet();
        values.VMatter_Att_Values.AddVMatter_Att_ValuesRow("ZA", "", DateTime.Now, "I30", 750000m, priceId, DateTime.Today, "", "I30PRICE", "M", 0, 30012, "");
        values.VMatter_Att_Values.AddVMatter_Att_ValuesRow("ZA", "", DateTime.Now, "I30", 420000m, priceId, DateTime.Today, "", "I30PRICE", "M", 0, 30013, "");
        values.VMatter_Att_Values.AddVMatter_Att_ValuesRow("ZE", "BUYER", DateTime.Now, "I30", 0m, manager.GetWorkAttribute("I30W", "I30BUYER").Work_Attribute[0].caf_ID,
            DateTime.Today, "I30P2", "I30BUYER", "M", 0, 30012, "");
        Assert.Equal(3, manager.UpdateAttributeValues(values).Count);
        Assert.Equal("Created by Attribute input process", new PartyManager().SearchPartiesByFileNoAndType(30012, "BUYER", "M").VMatterParty1.Single().cmp_remarks);

        var filter = "<S><AttributeFilters><AttributeUnit Name='I30PRICE' Type='ZA' Prompt='F' Template='I30W'><From>500000</From></AttributeUnit></AttributeFilters></S>";
        Assert.Equal(30012, (int)manager.SearchWorkAttributesByFiles("M", new[] { 30012, 30013 }, filter).Tables[0].Rows.Cast<DataRow>().Single()["ma_matter"]);
        Assert.Equal("Invalid prompt type Z", Assert.Throws<ApplicationException>(() => manager.SearchWorkAttributesByFiles("M", new[] { 30012 },
            "<S><AttributeFilters><AttributeUnit Name='X' Type='ZX' Prompt='Z' Template='I30W'>x</AttributeUnit></AttributeFilters></S>")).Message);
        Assert.Equal(3, manager.GetMatterAttribute(new[] { 30012, 30013 }).Count);

        var changed = manager.LoadAttributeValues(30013, "I30PRICE");
        changed.VMatter_Att_Values[0].ma_amount = 430000m;
        manager.UpdateAttributeValues(changed);
        changed.VMatter_Att_Values[0].ma_act_date = DateTime.Now.AddDays(-2);
        Assert.Contains("changed or deleted", Refusal(() => manager.UpdateAttributeValues(changed)));
        manager.DeleteAttributeValues("M", 30012, "I30PRICE,I30BUYER");
        Assert.Empty(manager.LoadAttributeValues("M", 30012).VMatter_Att_Values);
    }

    [Fact]
    public void Events_tasks_and_checklists_follow_the_template()
    {
        Matter(30014, "I30EV");
        var manager = new TaskManagementManager();
        var ds = manager.GetNewMatterEventRecord("I30");
        ds.Matter_Events[0].mpd_type = "I30EV"; ds.Matter_Events[0].mpd_event = "OPEN"; ds.Matter_Events[0].mpd_desc = "Open file";
        ds.Matter_Events.AddMatter_EventsRow(DateTime.Now, "I30", "N", "", "", "Settle", "", "SETTLE", "N", -1, "", "", "I30EV");
        foreach (var (evnt, task) in new[] { ("OPEN", "LETTER"), ("OPEN", "CHECK"), ("SETTLE", "BOOK") })
            ds.Matter_Event_Tasks.AddMatter_Event_TasksRow(DateTime.Now, "I30", "N", "", task, evnt, -1, "N", "", task, "I30EV");
        manager.UpdateMatterEventsAndTasks(ds);
        Assert.Contains("does not exist", Refusal(() => manager.UpdateMatterEventTask(new MatterEventsDataSet().Also(d =>
            d.Matter_Event_Tasks.AddMatter_Event_TasksRow(DateTime.Now, "I30", "N", "", "", "NONE", -1, "N", "", "X", "I30EV")))));

        var loaded = manager.LoadEventsAndTasks2("I30EV");
        Assert.Equal("2/3", loaded.Matter_Events.Count + "/" + loaded.Matter_Event_Tasks.Count);
        Assert.Equal(2, manager.LoadTasks("I30EV", "OPEN").Matter_Event_Tasks.Count);
        var task2 = manager.LoadTask("I30EV", "OPEN", "CHECK");
        task2.Matter_Event_Tasks[0].met_desc = "Conflict check";
        var saved = manager.UpdateMatterEventTask(task2);
        Assert.Equal("Conflict check", manager.LoadTask(saved.id).Matter_Event_Tasks[0].met_desc);

        manager.CreateCheckList("I30", "M", 30014, "I30EV", "OPEN", "LETTER", "Sent", "Letter sent");
        manager.CreateCheckList("I30", "M", 30014, "I30EV", "OPEN", "LETTER", "Sent", "Letter sent");
        var checklist = manager.LoadCheckList("M", 30014);
        Assert.Equal("Y", checklist.Matter_Check_List.Single().mcl_done);
        manager.UpdateMatterCheckListClientWebRemarks(checklist.Matter_Check_List[0].mcl_ID, "On its way");
        Assert.Equal("On its way", manager.LoadCheckList("M", 30014, "I30EV", "OPEN", "LETTER").Matter_Check_List[0].mcl_client_web_remarks);
        Assert.Equal(2, manager.LoadCheckListHistory("M", 30014, "OPEN", "LETTER").Tables[0].Rows.Count);
        Assert.Equal("Y,N,N", string.Join(",", manager.LoadExtendedCheckList("M", 30014).Tables[0].Rows.Cast<DataRow>()
            .OrderBy(r => (string)r["met_task"] == "LETTER" ? 0 : 1).Select(r => r["mcl_done"])));
        Assert.Equal("SETTLE", manager.GetUnactionedEvents("M", 30014).Matter_Events.Single().mpd_event);

        var open = manager.LoadEvent("I30EV", "OPEN").Matter_Events[0];
        manager.DeleteMatterEvent(open.mpd_ID, open.mpd_act_date, "I30", manager.LoadTasks("I30EV", "OPEN"));
        Assert.Equal("1/1", manager.LoadEvents("I30EV").Matter_Events.Count + "/" + manager.LoadTasks("I30EV").Matter_Event_Tasks.Count);
    }

    [Fact]
    public void Hotdocs_variables_are_registered_and_give_the_files_values()
    {
        Matter(30015, "I30HD");
        _db.Execute("INSERT INTO Work_Attribute (caf_work_type, caf_field_id, caf_desc, caf_data_type) VALUES ('I30HD', 'I30COURT', 'Court', 'ZX')");
        _db.Execute("INSERT INTO Matter_Att_Values (ma_file_ind, ma_matter, ma_field_id, ma_value) VALUES ('M', 30015, 'I30COURT', 'District Court')");
        var manager = new TaskManagementManager();
        manager.RegisterHotdocsVariables("I30HD", "I30", "I30COURT");
        var registered = manager.RegisterHotdocsVariables("I30HD", "I30", "I30JUDGE").Tables[0];
        Assert.Equal(2, manager.GetHotdocsVariables("I30HD").Hotdocs_Variables.Count);

        var court = manager.GetHotdocsVariables("I30HD").Hotdocs_Variables.Single(v => v.hdv_app_variable == "I30COURT");
        Assert.Equal("Court", court.hdv_app_variable_description);
        court.hdv_variable = "Court name";
        manager.UpdateHotdocsVariables(court.Table.DataSet as HotdocsVariablesDataSet);
        var values = manager.GetHotdocsValues("I30", "M", 30015).Hotdocs_Variables;
        Assert.Equal("Court name=District Court", values.Where(v => v.hdv_app_variable == "I30COURT").Select(v => v.hdv_variable + "=" + v["hdv_value"]).Single());

        var judge = manager.GetHotdocsVariable((int)registered.Rows[0]["hdv_id"]).Hotdocs_Variables[0];
        Assert.Contains("changed or deleted", Refusal(() => manager.DeleteHotdocsVariable(GeneralManager.GetDeleteDataSet(judge.hdv_id, judge.hdv_act_date.AddSeconds(1), "I30"))));
        manager.DeleteHotdocsVariable(GeneralManager.GetDeleteDataSet(judge.hdv_id, judge.hdv_act_date, "I30"));
        Assert.Single(manager.GetHotdocsVariables("I30HD").Hotdocs_Variables);
    }

    [Fact]
    public void Templates_evaluate_variables_for_a_file()
    {
        Matter(30016, "I30TP", "I30C4");
        Entity("I30C4", "Tess Template");
        _db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Flag) VALUES ('TM', 'I30TP', 'Template', 'M')");
        _db.Execute("INSERT INTO ZSysVar (zsv_variable, zsv_description, zsv_directive, zsv_warning_prompt) VALUES ('I30CLIENTNAME', 'Client name', 'cm_name', 'No client')");
        _db.Execute("INSERT INTO Work_Attribute (caf_work_type, caf_field_id, caf_data_type, caf_help_text) VALUES ('I30TP', 'I30COURT', 'ZX', 'Court?')");
        _db.Execute("INSERT INTO Matter_Att_Values (ma_file_ind, ma_matter, ma_field_id, ma_value) VALUES ('M', 30016, 'I30COURT', 'District Court')");
        _db.Execute("INSERT INTO Matter_Events (mpd_type, mpd_event, mpd_desc) VALUES ('I30TP', 'OPEN', 'Open file'), ('I30TP', 'CLOSE', 'Close file')");
        var manager = new TaskManagementManager();

        Assert.Equal("I30TP|M", manager.GetTemplate("M", 30016) + "|" + manager.GetTemplateType("I30TP"));
        Assert.Equal("Get Template Error", Assert.Throws<ServiceException>(() => manager.GetTemplate("M", 30997)).Message);
        Assert.Equal("Dear Tess Template, the District Court [I30NONE] sits.",
            manager.EvaluateString("I30", "M", 30016, "I30TP", "Dear [I30CLIENTNAME], the [I30COURT] [I30NONE] sits."));
        Assert.False(manager.LoadVariable("I30NONE", "I30TP", out _, out _));
        Assert.True(manager.LoadVariable("I30COURT", "I30TP", out var directive, out var prompt));
        Assert.Equal("I30COURT|Court?", directive + "|" + prompt);
        manager.GetData("I30", "cma_work_typ", "M", 30016, "", 0, "", "", 0, out var missing, out var output);
        Assert.Equal("|I30TP", missing + "|" + output);
        Assert.Contains(manager.LoadSystemVariables().ZSysVar.Rows.Cast<DataRow>(), r => (string)r["zsv_variable"] == "I30CLIENTNAME");
        Assert.Equal(2, manager.GetPrintData("I30TP").FormData.Rows.Count);
    }

    [Fact]
    public void Attribute_values_are_imported_from_csv()
    {
        Matter(30017, "I30CSV"); Matter(30018, "I30CSV");
        _db.Execute("INSERT INTO Work_Attribute (caf_work_type, caf_field_id, caf_desc, caf_data_type, caf_dec_places, caf_init_value, caf_prompt, caf_par_code) VALUES ('I30CSV', 'I30LOT', 'Lot', 'ZX', 0, '', 'F', ''), ('I30CSV', 'I30PLAN', 'Plan', 'ZX', 0, '', 'F', '')");
        var parser = new CsvContentParser<FileData, FileDataMap>();
        Assert.True(parser.Parse("30017,I30LOT,12\n30018,I30PLAN:1,DP 555\n", false));
        var manager = new TaskManagementManager();
        var attributes = manager.GetAttributeDtails(parser.Records.Select(r => r.AttributeFieldId).Distinct()).ToDictionary(a => a.AttributeName);
        var lines = parser.Records.Select(r => new ProcessedResultData(r, null, attributes[r.AttributeFieldId].Description, attributes[r.AttributeFieldId].AttributeId)).ToList();
        Assert.Equal("I30PLAN|Plan|2", lines[1].AttributeVariable + "|" + lines[1].AttributeDescription + "|" + lines[1].LineNo);

        var values = new MatterAttValuesDataSet();
        foreach (var line in lines)
            values.VMatter_Att_Values.AddVMatter_Att_ValuesRow("ZX", "", DateTime.Now, "I30", 0m, line.AttributeId, DateTime.Today, "", line.AttributeName, "M", 0, line.MatterNo, line.AttributeValue);
        manager.UpdateAttributeValues(values);
        Assert.Equal("DP 555", manager.LoadAttributeValues(30018, "I30PLAN").VMatter_Att_Values.Single().ma_value);
        Assert.False(parser.Parse("30017,I30LOT\nnot a number,I30LOT,1\n", false));
    }
}

internal static class MatterWorkTestExtensions
{
    public static T Also<T>(this T value, Action<T> action)
    {
        action(value);
        return value;
    }
}
