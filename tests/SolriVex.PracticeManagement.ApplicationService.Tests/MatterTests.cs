using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Accounting;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.General;
using SolriVex.PracticeManagement.ApplicationService.Matter;
using SolriVex.PracticeManagement.ApplicationService.MatterArchive;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>MatterManager (022): each purpose through the manager against the SQL stand-in. Matters 29000-29999, codes I29.</summary>
[Collection("database")]
public class MatterTests
{
    private readonly SqlServerFixture _db;
    private readonly MatterManager _manager = new MatterManager();
    private const string Levels = "A,B";

    public MatterTests(SqlServerFixture db)
    {
        _db = db;
        _db.Execute("INSERT OR IGNORE INTO Client (cm_client_no, cm_name, cm_init_name) VALUES ('I29A', 'Alpha Pty Ltd', 'A. Alpha'), ('I29B', 'Beta Trust', 'B. Beta')");
        _db.Execute("INSERT OR IGNORE INTO Resources (re_res_no, re_descript) VALUES ('I29L', 'Lawyer Lee'), ('I29P', 'Partner Pat')");
        _db.Execute("INSERT OR IGNORE INTO Parameters (Par_Type, Par_Code, Par_Descript, par_details7) VALUES ('WT', 'I29W', 'Conveyancing', NULL), " +
            "('MD', 'I29STD', 'Standard', 'Client|I29A|Work Type|I29W|Lawyer|I29L|Partner|I29P|Security|A|Fee|1500|Disbursement|200')");
    }

    /// <summary>Matters numbered from..from+2 of I29A, I29A (private to I29L) and I29B (closed), opened 5 Jan, 5 Feb, 5 Mar 2024.</summary>
    private void Matters(int from)
    {
        _db.Execute("INSERT INTO Matter (cma_matter, cma_client, cma_desc, cma_sec_level, cma_ppl, cma_partner, cma_office, cma_work_typ, cma_date_op, cma_date_cl, cma_trt_bank, cma_act_date) VALUES " +
            "(@a, 'I29A', 'Sale of 1 Main St', 'A', 'I29L', 'I29P', 'I29SYD', 'I29W', '2024-01-05 00:00:00.000', NULL, 'I29T', '2024-01-05 10:00:00.000'), " +
            "(@a + 1, 'I29A', 'Lease of 2 Side St', '$', 'I29L', 'I29P', 'I29SYD', 'I29X', '2024-02-05 00:00:00.000', NULL, 'I29T', '2024-01-05 10:00:00.000'), " +
            "(@a + 2, 'I29B', 'Estate of B', 'B', 'I29P', 'I29P', 'I29MEL', 'I29W', '2024-03-05 00:00:00.000', '2024-06-30 00:00:00.000', 'I29T', '2024-01-05 10:00:00.000')", ("@a", from));
        _db.Execute("INSERT INTO MatterControl (cmac_matter, cmac_no_inx) VALUES (@a, 4), (@a + 1, 0), (@a + 2, 0)", ("@a", from));
    }

    /// <summary>Fees of 300 (I29L) and 450 (I29P), a 120 disbursement, an anticipated one, a later fee; 1000 into trust and 150 out.</summary>
    private void Costs(int matter)
    {
        _db.Execute("INSERT INTO Cost_History (mc_matter, mc_date, mc_tr_type, mc_exp_type, mc_ppl, mc_units, mc_amount, mc_gst_billed, mc_nar, mc_bill_flag, mc_act_date) VALUES " +
            "(@m, '2024-04-01 00:00:00.000', 'T', 'ATT', 'I29L', 1, 300, 30, 'Attend', '', '2024-04-01 10:00:00.000'), " +
            "(@m, '2024-04-10 00:00:00.000', 'T', 'LET', 'I29P', 1, 450, 45, 'Letter', '', '2024-04-10 10:00:00.000'), " +
            "(@m, '2024-04-12 00:00:00.000', 'D', 'SRCH', 'I29L', 1, 120, 12, 'Search', '', '2024-04-12 10:00:00.000'), " +
            "(@m, '2024-04-15 00:00:00.000', 'AD', 'REG', 'I29L', 1, 80, 0, 'Anticipated', '', '2024-04-15 10:00:00.000'), " +
            "(@m, '2024-06-01 00:00:00.000', 'T', 'ATT', 'I29L', 1, 200, 20, 'Later', '', '2024-06-01 10:00:00.000')", ("@m", matter));
        _db.Execute("INSERT INTO Trust_History (mt_matter, mt_date, mt_amount, mt_tr_type, mt_bnk_no, mt_nar) VALUES " +
            "(@m, '2024-03-01 00:00:00.000', -1000, 'TR', 'I29T', 'Deposit'), (@m, '2024-03-20 00:00:00.000', 150, 'TP', 'I29T', 'Search fee')", ("@m", matter));
    }

    private static string Refusal(Action call) => Assert.Throws<ServiceException>(call).InnerException?.Message;

    private static IEnumerable<int> Numbers(DataTable t, int from) =>
        t.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["cma_matter"])).Where(n => n >= from && n < Math.Min(from + 100, 30000));

    [Fact]
    public void A_matter_is_added_from_defaults_changed_closed_reopened_and_deleted()
    {
        var ds = _manager.GetMatter(29001, "I29STD");
        ds.Matters[0].cma_desc = "Purchase";
        Assert.Equal(29001, _manager.UpdateMatters(ds, "I29L"));
        var blank = _manager.GetMatter();
        blank.Matters[0].cma_matter = 29002;
        blank.Matters[0].cma_client = "I29B";
        blank.Matters[0].cma_sec_level = "$";
        blank.Matters[0].cma_ppl = "I29P";
        Assert.Equal(29002, _manager.UpdateMatter(blank, "I29P"));

        var read = _manager.GetMatter(29001).Matters[0];
        Assert.Equal(new object[] { "I29A", "I29W", 1500m, 200m, "Alpha Pty Ltd", "Conveyancing" },
            new object[] { read.cma_client, read.cma_work_typ, read.cma_wip_limit, read.cma_disb_lim, read.wt_client_name, read.wt_wt_desc });
        Assert.Empty(_manager.GetMatter(29002, Levels, "I29L", out var found).Matters);
        Assert.True(found);
        Assert.Equal("29001 Alpha Pty Ltd - Purchase", _manager.GetMatterDescriptionList(new[] { 29001, 29002, 1 }, Levels, "I29L").Single().Description);

        var stale = _manager.GetMatter(29001);
        read.cma_desc = "Purchase of 3 Hill Rd";
        System.Threading.Thread.Sleep(1100);
        _manager.UpdateMatter((MatterDataSet)read.Table.DataSet, "I29P");
        stale.Matters[0].cma_desc = "Other";
        Assert.Contains("changed or deleted by another user", Refusal(() => _manager.UpdateMatter(stale, "I29L")));
        Assert.Equal("Purchase of 3 Hill Rd", _manager.GetMatter(29001).Matters[0].cma_desc);

        var closing = _manager.GetMatter(29001);
        closing.Matters[0].cma_date_cl = new DateTime(2024, 6, 30);
        closing.Matters[0].cma_arch_no = "17";
        _manager.CloseMatter("I29L", closing);
        Assert.False(_manager.IsMatterOpen(29001));
        _manager.ReOpenMatter(29001, "I29L");
        Assert.True(_manager.IsMatterOpen(29001));
        Assert.Contains("is not closed", Refusal(() => _manager.ReOpenMatter(29001, "I29L")));
        Assert.Contains("does not exist", Refusal(() => _manager.ReOpenMatter(29999, "I29L")));

        var gone = _manager.GetMatter(29002);
        gone.Matters[0].Delete();
        Assert.Equal(29002, _manager.UpdateMatters(gone, "I29P"));
        Assert.Empty(_manager.GetMatter(29002).Matters);
        Assert.Contains("changed or deleted", Refusal(() => _manager.DeleteMatter(GeneralManager.GetDeleteDataSet(29002, DateTime.Today, "I29P"))));
        Assert.Throws<ServiceException>(() => _manager.GetMatter(29003, "NONE"));
    }

    [Fact]
    public void A_draft_bill_is_saved_found_adjusted_and_billed_with_a_transfer_from_trust()
    {
        Matters(29101);
        Costs(29101);
        _db.Execute("INSERT OR IGNORE INTO Bank (bk_bank, bk_name, bk_type, bk_cash_balance, bk_accrual_balance) VALUES ('I29T', 'Trust', 1, 5000, 5000)");
        var draft = new MatterDataSet();
        foreach (var matter in new[] { 29101, 29102 })
        {
            var row = draft.DraftBillSearch.NewDraftBillSearchRow();
            foreach (DataColumn c in draft.DraftBillSearch.Columns.Cast<DataColumn>().Where(c => c.DataType == typeof(string))) row[c] = "";
            row.mdb_matter_no = matter;
            row.mdb_act_date = row.mdb_date = row.mdb_date_disb = row.mdb_date_on_bill = new DateTime(2024, 4, 30);
            draft.DraftBillSearch.AddDraftBillSearchRow(row);
        }
        _manager.SaveDraftBill(draft, "I29L");
        Assert.Equal(new[] { 29101, 29102 }, _manager.SearchDraftBillByLawyer("I29L", "N", 0).DraftBillSearch.Select(r => r.mdb_matter_no).Where(n => n > 29100 && n < 29200));
        Assert.Contains("UNIQUE", Refusal(() => _manager.SaveDraftBill(draft, "I29L")));

        DateTime to = new DateTime(2024, 4, 30), on = new DateTime(2024, 5, 1);
        var review = _manager.ReviewMatterBill(29101, to, to, "A", "Y");
        Assert.Equal(3, review.Tables[0].Rows.Count);
        Assert.Equal(new[] { 750m, 120m, 87m, 850m }, new[] { "fees", "disbursements", "gst", "trust_balance" }.Select(c => Convert.ToDecimal(review.Tables[1].Rows[0][c])));
        _manager.DeferWriteOffFee(29101, "J1", to, "I29P", 50, 0, 100, "Adjusted", on, 10, "I29P");
        Assert.Equal(600m, Convert.ToDecimal(_manager.GetBillSummary(29101, to, to, "A", "Y").Tables[0].Rows[0]["fees"]));

        Assert.Equal("", _manager.BillMatter(29101, "", "I29-B1", "Y", to, to, "A", "Fees", "F", on, 200, "Y", "N", "", on, 10, "I29L"));
        var bill = _manager.GetMatterInvoices(29101).OpenItem.Single();
        Assert.Equal(new object[] { "I29-B1", "I29A", 807m, 607m }, new object[] { bill.moi_ref_no, bill.moi_billing_entity, bill.moi_total_debits, bill.moi_balance });
        Assert.Equal(5, _manager.GetMatterCosts(29101, "I29-B1", 0).MatterCosts.Rows.Count);
        Assert.Empty(_manager.SearchDraftBillByMatter(29101, 0).DraftBillSearch);
        Assert.Equal(650m, Convert.ToDecimal(_manager.GetFinancialSummary(29101).Tables[0].Rows[0]["trust_balance"]));
        Assert.Equal("Bill number I29-B1 is already used.", _manager.BillMatter(29102, "", "I29-B1", "Y", to, to, "A", "", "F", on, 0, "N", "N", "", on, 10, "I29L"));
        Assert.Equal("There is nothing to bill on matter 29102.", _manager.BillMatter(29102, "", "I29-B2", "Y", to, to, "A", "", "F", on, 0, "N", "N", "", on, 10, "I29L"));
    }

    [Fact]
    public void References_are_added_set_by_type_found_and_deleted_against_their_action_date()
    {
        Matters(29201);
        var ds = _manager.GetNewMatterReference();
        ds.MatterReferences[0].cmrf_matter = 29201;
        ds.MatterReferences[0].cmrf_type = "I29CL";
        ds.MatterReferences[0].cmrf_ref = "ABC-1";
        var court = ds.MatterReferences.NewMatterReferencesRow();
        court.ItemArray = ds.MatterReferences[0].ItemArray;
        court.cmrf_type = "I29CT";
        ds.MatterReferences.AddMatterReferencesRow(court);
        var id = _manager.UpdateMatterReference(ds);
        _manager.SaveMatterRefRecord(29201, "I29CT", "NSWSC 12", "I29P");
        _manager.SaveMatterRefRecord(29202, "I29CL", "Z-9", "I29P");

        Assert.Equal(new[] { "ABC-1", "NSWSC 12" }, _manager.SearchMatterRefByMatterNo(29201).VMatter_Ref.Select(r => r.cmrf_ref));
        Assert.Equal(29201, Numbers(_manager.SearchByMatterReference("I29CL", "ABC", false, MatterFileSelection.All, 0, Levels, "I29L").Matters, 29200).Single());
        var one = _manager.GetMatterRefRecord(id);
        Assert.Equal("I29CT", one.MatterReferences[0].cmrf_type);
        one.MatterReferences[0].cmrf_act_date = one.MatterReferences[0].cmrf_act_date.AddSeconds(-5);
        Assert.Contains("changed or deleted", Refusal(() => _manager.UpdateMatterReference(one)));
        Assert.Contains("does not exist", Refusal(() => _manager.SaveMatterRefRecord(29999, "I29CL", "x", "I29P")));

        var first = _manager.GetMatterRefRecordByType(29201, "I29CL").MatterReferences[0];
        _manager.DeleteMatterReference(GeneralManager.GetDeleteDataSet(first.cmrf_id, first.cmrf_act_date, "I29L"));
        Assert.Equal("Matter References record not found", Assert.Throws<ServiceException>(() => _manager.GetMatterRefRecord(first.cmrf_id)).Message);
    }

    [Fact]
    public void Attendances_services_and_their_components_are_saved_and_deleted()
    {
        Matters(29301);
        var people = _manager.GetNewMatterAttendance();
        people.Matter_Attendances[0].cmat_matter = 29301;
        people.Matter_Attendances[0].cmat_person = "I29A";
        var second = people.Matter_Attendances.NewMatter_AttendancesRow();
        second.ItemArray = people.Matter_Attendances[0].ItemArray;
        second.cmat_person = "I29B";
        people.Matter_Attendances.AddMatter_AttendancesRow(second);
        _manager.UpdateMatterAttendances(people);
        var ids = _manager.SearchMatterAttendancesByMatterNo(29301).MatterAttendances.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["cmat_id"])).ToList();
        _manager.UpdateAttendeeStatus(ids, "AC", "I29P");
        Assert.Equal("AC", _manager.GetMatterAttendancesRecord(ids[1]).Matter_Attendances[0].cmat_status);
        Assert.Throws<ServiceException>(() => _manager.DeleteAttendees(new List<int> { ids[0], -1 }, "I29P"));
        _manager.DeleteAttendees(new List<int> { ids[0] }, "I29P");
        Assert.Equal("Beta Trust", _manager.SearchMatterAttendancesByMatterNo(29301).MatterAttendances.Rows.Cast<DataRow>().Single()["wt_person_name"]);

        var service = _manager.GetMatterService(29301, "I29L");
        service.MatterServices[0].ms_matter = 29301;
        service.MatterServices[0].ms_details = "Searches";
        MatterComponentDataSet Component(string b, int serviceNo)
        {
            var c = new MatterComponentDataSet();
            c.MatterComponents.AddMatterComponentsRow(DateTime.Now, "", b, "600", "2", "E" + b, "0", 0, 29301, "", "300", "", serviceNo);
            return c;
        }
        _manager.UpdateAllServices(service, Component("T", 1), Component("D", 1), null, "I29L");
        Assert.Equal(2, _manager.GetMatterService(29301, "I29L").MatterServices[0].ms_service_no);
        Assert.Equal(new[] { "DC", "RE" }, _manager.GetMatterServiceComponents(29301, 1).MatterComponents.Select(c => c.mcc_par_type));
        Assert.Equal("Invalid component base", Assert.Throws<ServiceException>(() => _manager.UpdateAllServices(null, Component("X", 1), null, null, "I29L")).Message);
        Assert.Contains("has no service 7", Refusal(() => _manager.UpdateAllServices(null, Component("S", 7), null, null, "I29L")));

        var saved = _manager.GetMatterService(29301, 1);
        saved.MatterServices[0].Delete();
        _manager.UpdateMatterServices(saved, "I29L");
        Assert.Empty(_manager.GetAllMatterServices(29301).MatterServices);
        Assert.Empty(_manager.GetMatterServiceComponents(29301, 1).MatterComponents);
    }

    [Fact]
    public void Investments_are_begun_read_with_their_history_and_deleted_only_without_it()
    {
        Matters(29401);
        Assert.Equal("Beta Trust", _manager.GetNewInvestmentRegister(29401, "I29B").Investments[0].cmi_acct_nam);
        Assert.Contains("does not exist", Refusal(() => _manager.GetNewInvestmentRegister(29999, "")));
        _db.Execute("INSERT INTO Investments (cmi_matter, cmi_min, cmi_bank, cmi_act_date, cmic_amount) VALUES (29401, 1, 'WBC', '2024-01-01 00:00:00.000', 5212.5), (29401, 2, 'NAB', '2024-01-01 00:00:00.000', 0)");
        _db.Execute("INSERT INTO Investment_History (cmih_matter, cmih_min, cmih_date, cmih_amount, cmih_tr_type) VALUES " +
            "(29401, 1, '2024-02-01 00:00:00.000', 10000, 'IN'), (29401, 1, '2024-08-01 00:00:00.000', 212.5, 'IT'), (29401, 1, '2024-09-01 00:00:00.000', -5000, 'WD')");

        var nab = _manager.GetMatterInvestment(29401, 2).Investments.Single();
        Assert.Equal("WBC", _manager.GetInvestmentRegisterRecord(nab.cmi_id - 1).Investments[0].cmi_bank);
        Assert.Equal(new[] { 212.5m, -5000m }, _manager.GetInvestmentHistory(29401, 1, new DateTime(2024, 3, 1)).History.Select(h => h.cmih_amount));
        Assert.Contains("has transactions", Refusal(() => _manager.DeleteMatterInvestment(GeneralManager.GetDeleteDataSet(nab.cmi_id - 1, new DateTime(2024, 1, 1), "I29L"))));
        _manager.DeleteMatterInvestment(GeneralManager.GetDeleteDataSet(nab.cmi_id, nab.cmi_act_date, "I29L"));
        Assert.Equal("Investment register record not found", Assert.Throws<ServiceException>(() => _manager.GetInvestmentRegisterRecord(nab.cmi_id)).Message);
    }

    [Fact]
    public void The_transit_register_numbers_entries_by_matter_and_finds_the_unforwarded()
    {
        Matters(29501);
        var receipt = _manager.GetNewTransitReg(29501, "RECEIPT");
        Assert.Equal(5, receipt.Transit_Reg[0].cmt_mrn);
        receipt.Transit_Reg[0].cmt_details = "I29 title deed";
        _manager.UpdateTransitReg(receipt);
        var forwarded = _manager.GetNewTransitReg(29501, "RECEIPT AND FORWARD");
        forwarded.Transit_Reg[0].cmt_details = "I29 cheque";
        _manager.UpdateTransitReg(forwarded);

        var entries = _manager.SearchTransitRegByMatterNo(29501, 0).Transit_Reg;
        Assert.Equal(new[] { 5, 6 }, entries.Select(e => e.cmt_mrn));
        Assert.Equal(6, _manager.GetMatterControl(29501).MatterControl[0].cmac_no_inx);
        Assert.Equal("I29 title deed", _manager.SearchTransitUnforwarded(0).Transit_Reg.Single(e => e.cmt_matter == 29501).cmt_details);
        var unknown = _manager.GetNewTransitReg(0, "RECEIPT");
        unknown.Transit_Reg[0].cmt_matter = 29999;
        Assert.Contains("does not exist", Refusal(() => _manager.UpdateTransitReg(unknown)));
        _manager.DeleteTransitReg(GeneralManager.GetDeleteDataSet(entries[1].cmt_id, entries[1].cmt_act_date, "I29L"));
        Assert.Throws<ServiceException>(() => _manager.GetTransitRegRecord(entries[1].cmt_id));
    }

    [Fact]
    public void A_recurring_charge_keeps_its_allocations()
    {
        Matters(29601);
        var ds = _manager.GetNewRecurringCharge();
        ds.Recurring_Ch[0].rc_matter = 29601;
        ds.Recurring_Ch[0].rc_amount = 110m;
        ds.Recurring_Ch[0].rc_ID = -1;
        ds.Recurring_Ch_Allocations.AddRecurring_Ch_AllocationsRow(DateTime.Now, "I29L", "0", 0, "0", -1, "60", "I29L");
        ds.Recurring_Ch_Allocations.AddRecurring_Ch_AllocationsRow(DateTime.Now, "I29L", "0", 0, "0", -1, "50", "I29P");
        _manager.UpdateRecurringCharges(ds);

        var id = _manager.SearchRecurringChargesByMatterNo(29601).Recurring_Ch.Single().rc_ID;
        var charge = _manager.GetRecurringChargeRecord(id);
        Assert.Equal(new[] { "I29L", "I29P" }, charge.Recurring_Ch_Allocations.Select(a => a.rca_resource));
        charge.Recurring_Ch[0].rc_amount = 120m;
        charge.Recurring_Ch_Allocations[1].Delete();
        _manager.UpdateRecurringCharges(charge);
        charge = _manager.GetRecurringChargeRecord(id);
        Assert.Equal(120m, charge.Recurring_Ch[0].rc_amount);
        Assert.Single(charge.Recurring_Ch_Allocations);

        var other = _manager.GetNewRecurringCharge();
        other.Recurring_Ch[0].rc_matter = 29999;
        Assert.Contains("does not exist", Refusal(() => _manager.UpdateRecurringCharges(other)));
        _manager.DeleteRecurringCharges(GeneralManager.GetDeleteDataSet(id, charge.Recurring_Ch[0].rc_act_date, "I29L"));
        Assert.Empty(_manager.SearchRecurringChargesByMatterNo(29601).Recurring_Ch);
    }

    [Fact]
    public void A_benchmark_measures_a_matters_events_against_its_details()
    {
        Matters(29701);
        Costs(29701);
        var header = new BenchmarksDataSet();
        header.Bench_Mark_Header.AddBench_Mark_HeaderRow(DateTime.Now, "I29L", "I29BM", 60, "Conveyance", "0", "T", "", "A", "I29W");
        _manager.UpdateBenchmarks(header);
        var details = new BenchmarksDataSet();
        foreach (var (seq, evt, days) in new[] { (1, "I29SRCH", 10), (2, "I29EXCH", 30), (3, "I29SETL", 60) })
            details.Bench_Mark_Detail.AddBench_Mark_DetailRow(DateTime.Now, "I29L", "I29BM", "0", evt, seq.ToString(), "0", days.ToString(), "T", "300");
        _manager.UpdateBenchmarkDetails(details);
        details.Bench_Mark_Detail[0].bd_code = "I29NONE";
        Assert.Contains("does not exist", Refusal(() => _manager.UpdateBenchmarkDetails(details)));
        Assert.Equal(3, _manager.GetBenchmarkDetails("I29BM").Bench_Mark_Detail.Count);
        Assert.Equal("Conveyance", _manager.GetBenchmarksByWorkType("I29W").Bench_Mark_Header.Single().bh_description);

        _db.Execute("INSERT INTO Matter_Folios (Folio_No, mfo_matter, mfo_event, mfo_date_crt) VALUES (29701, 29701, 'I29EXCH', '2024-02-01 00:00:00.000'), (29702, 29701, 'I29SRCH', '2024-03-01 00:00:00.000')");
        var performance = _manager.GetMatterBenchmarkPerformance(29701, "", "A", true, false, 0, 0, out var missing, out var sequence, out var noDetails,
            out var unfinished, out var code, out var description, out var group, out var duration, out var size);
        Assert.Equal(new object[] { "", "I29EXCH", "", "Y", "I29BM", 60 }, new object[] { missing, sequence, noDetails, unfinished, code, duration });
        Assert.Equal(new object[] { 46, -3 }, performance.Bench_Mark_Performance.Rows.Cast<DataRow>().Take(2).Select(r => r["days_late"]).ToArray());
        Assert.Contains("does not exist", Refusal(() => _manager.GetMatterBenchmarkPerformance(29999, "", "A", true, false, 0, 0, out missing, out sequence,
            out noDetails, out unfinished, out code, out description, out group, out duration, out size)));
    }

    [Fact]
    public void Estimated_disbursements_are_saved_printed_with_a_running_total_and_checked_on_save()
    {
        Matters(29801);
        var ds = new EstimatedDisbursementsDataSet();
        ds.Matter_Est_Disbursements.AddMatter_Est_DisbursementsRow(DateTime.Now, "I29L", "120.50", "SRCH", "M", 29801, 0, "Title search", "1");
        ds.Matter_Est_Disbursements.AddMatter_Est_DisbursementsRow(DateTime.Now, "I29L", "45", "REG", "M", 29801, 0, "Registration", "1");
        _manager.UpdateEstimatedDisbursement(ds);

        var saved = _manager.GetEstimatedDisbursements("M", 29801);
        Assert.Equal(new[] { "SRCH", "REG" }, saved.Matter_Est_Disbursements.Select(d => d.mde_code));
        Assert.Equal(165.5m, Convert.ToDecimal(_manager.GetAnticipatedOutlaysPrintData(29801, "A").FormData.Rows[1]["running_total"]));
        var one = _manager.GetEstimatedDisbursement(saved.Matter_Est_Disbursements[1].mde_id);
        one.Matter_Est_Disbursements[0].mde_act_date = one.Matter_Est_Disbursements[0].mde_act_date.AddSeconds(-5);
        Assert.Contains("changed or deleted", Refusal(() => _manager.UpdateEstimatedDisbursement(one)));
        var unknown = new EstimatedDisbursementsDataSet();
        unknown.Matter_Est_Disbursements.AddMatter_Est_DisbursementsRow(DateTime.Now, "I29L", "1", "X", "M", 29999, 0, "", "1");
        Assert.Contains("does not exist", Refusal(() => _manager.UpdateEstimatedDisbursement(unknown)));

        var kept = _manager.GetEstimatedDisbursements("M", 29801);
        kept.Matter_Est_Disbursements[0].Delete();
        _manager.UpdateEstimatedDisbursement(kept);
        Assert.Equal(new[] { "REG" }, _manager.GetEstimatedDisbursements("M", 29801).Matter_Est_Disbursements.Select(d => d.mde_code));
    }

    [Fact]
    public void A_status_history_entry_deleted_in_the_table_is_removed_on_save()
    {
        var ds = new MatterStatusHistoryDataSet();
        ds.Matter_Status_History.AddMatter_Status_HistoryRow(DateTime.Now, "I29L", new DateTime(2024, 2, 1), "M", "29851", "0", new DateTime(2024, 1, 1), "OPEN");
        ds.Matter_Status_History.AddMatter_Status_HistoryRow(DateTime.Now, "I29L", new DateTime(2024, 3, 1), "M", "29851", "0", new DateTime(2024, 2, 1), "HOLD");
        _manager.UpdateStatusHistory(ds);

        var saved = _manager.GetStatusHistory("M", 29851);
        saved.Matter_Status_History[0].Delete();
        _manager.UpdateStatusHistory(saved);
        Assert.Equal(new[] { "HOLD" }, _manager.GetStatusHistory("M", 29851).Matter_Status_History.Select(h => h.msh_status));
    }

    [Fact]
    public void Trust_and_transaction_statements_run_the_balance_and_mark_the_matters_done()
    {
        Matters(29901);
        Costs(29901);
        var statement = _manager.GetTrustStatementData(29901, new DateTime(2024, 3, 10), new DateTime(2024, 12, 31), "I29T").FormData;
        Assert.Equal(new[] { 1000m, 850m }, statement.Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r["balance"])));
        Assert.Equal(4, _manager.GetTrustStatementData("29901,29902", new DateTime(2024, 1, 1), new DateTime(2024, 12, 31)).FormData.Rows.Count);

        Func<IEnumerable<int>> due = () => _manager.SearchMattersForTrustStatements(true, new DateTime(2024, 6, 30), new DateTime(2024, 12, 31),
            new DateTime(2024, 1, 1), new DateTime(2024, 1, 1), false, 0).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["cma_matter"])).Where(n => n > 29900 && n < 29950);
        Assert.Equal(new[] { 29901 }, due());
        _manager.SetTrustStatementLastDate(29901, false, new DateTime(2024, 6, 30));
        Assert.Empty(due());
        Assert.Contains("does not exist", Refusal(() => _manager.SetTrustStatementLastDate(29999, false, DateTime.Today)));

        var transactions = _manager.GetTransStatementData(29901, 29901, new DateTime(2024, 4, 30), true, "U").FormData;
        Assert.Equal(new[] { "Trust", "Trust", "Cost", "Cost", "Cost" }, transactions.Rows.Cast<DataRow>().Select(r => (string)r["kind"]));
    }

    [Fact]
    public void Searches_find_matters_by_their_filters_and_hide_private_matters_from_others()
    {
        Matters(29951);
        Costs(29951);
        Assert.Equal(new[] { 29951, 29952 }, Numbers(_manager.SearchByEntity("I29A", "", MatterFileSelection.All, Levels, "I29L", 0).Matters, 29951));
        Assert.Equal(new[] { 29951 }, Numbers(_manager.SearchByEntity("I29A", "", MatterFileSelection.All, Levels, "I29P2", 0).Matters, 29951));
        Assert.Equal(new[] { 29953 }, Numbers(_manager.SearchByEntity("I29B", "", MatterFileSelection.Closed, Levels, "I29L", 0).Matters, 29951));
        Assert.Equal(new[] { 29951 }, Numbers(_manager.SearchByLawyer("I29L", MatterFileSelection.All, DateTime.MinValue, "", true, false, false, false, 500, 0, 0, Levels, "I29L").Matters, 29951));
        Assert.Equal(new[] { 29952 }, Numbers(_manager.SearchByMatterRe("Side St", MatterFileSelection.Open, "I29A", 0, Levels, "I29L", "Full").Matters, 29951));
        Assert.Equal(new[] { 29951, 29952 }, Numbers(_manager.SearchByWorkUnit("I29SYD", MatterFileSelection.All, DateTime.MinValue, "", false, false, false, false, 0, 0, 0, Levels, "I29L").Matters, 29951));
        DateTime lo = new DateTime(1900, 1, 1), hi = new DateTime(9999, 12, 31);
        Assert.Equal(new[] { 29953 }, Numbers(_manager.SearchByForm(0, Levels, "I29L", MatterFileSelection.All, "I29W", "", "", "", "", lo, hi, new DateTime(2024, 1, 1),
            new DateTime(2024, 12, 31), lo, hi, lo, hi, 0, 0, "", "", "", "", "", "", 0, 0, 0, 0, "", "", "", "", "", "", "", "").Matters, 29951));
        Assert.Equal(new[] { 29951, 29952 }, Numbers(_manager.SearchByMatterIds("29951, 29952,29953", 0, "A", "I29L").Matters, 29951));
        Assert.Equal(new[] { 29951, 29952 }, _manager.SearchByVarious(null, "I29A", maxRecords: 0).Matters.Select(m => m.cma_matter).Where(n => n > 29950));
        var recent = _manager.GetRecentMatters("I29L", "N", "Y", "N", 0).Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["Matter No"])).ToList();
        Assert.Contains(29951, recent);
        Assert.DoesNotContain(29953, recent);
    }

    [Fact]
    public void A_matters_file_notes_print_by_author_and_dates_with_emails_only_when_asked()
    {
        _db.Execute("INSERT INTO Matter (cma_matter, cma_desc) VALUES (44200, 'Notes matter')");
        _db.Execute("INSERT INTO Matter_Folios (Folio_No, mfo_matter, mfo_author, mfo_reg_type, mfo_date_crt, mfo_text_word7) VALUES " +
            "(44200, 44200, 'G4A', 'X', '2024-05-02 00:00:00.000', 'Second'), (44201, 44200, 'G4A', 'X', '2024-05-01 00:00:00.000', 'First'), " +
            "(44202, 44200, 'G4B', 'X', '2024-05-01 00:00:00.000', 'Other author'), (44203, 44200, 'G4A', 'I', '2024-05-03 00:00:00.000', 'Mail'), " +
            "(44204, 44200, 'G4A', 'X', '2024-07-01 00:00:00.000', 'Later')");
        _db.Execute("INSERT INTO Folios_Storage (fs_folio_no, fs_mail_sent_on) VALUES (44203, '2024-05-03 09:00:00.000')");
        Func<string, bool, IEnumerable<object>> print = (author, mail) => _manager.GetMatterPrintFileNoteData(44200, author, new DateTime(2024, 5, 1),
            new DateTime(2024, 5, 31), "2", mail).FormData.Rows.Cast<DataRow>().Select(r => r["note_text"]);

        Assert.Equal(new[] { "First", "Second" }, print("G4A", false));
        Assert.Equal(new[] { "First", "Second", "Mail" }, print("G4A", true));
        Assert.Equal(3, print("", false).Count());
    }

    [Fact]
    public void The_workbench_flags_an_authors_bring_ups_of_the_matter()
    {
        _db.Execute("INSERT INTO To_Do_List (tdl_item_no, tdl_ref_ind, tdl_ref_no, tdl_officer, tdl_limit_date, tdl_details) VALUES " +
            "(44210, 'M', '44210', 'G4A', '2024-05-09 00:00:00.000', 'Later'), (44211, 'M', '44210', 'G4A', '2024-05-02 00:00:00.000', 'Next'), " +
            "(44212, 'M', '44210', 'G4B', '2024-05-01 00:00:00.000', 'Other')");
        var flags = _manager.GetFolioBringUpFlags(44210, "G4A").Tables[0].Rows[0];
        Assert.Equal("Y 2 Next", $"{flags["bup_flag"]} {flags["bup_count"]} {flags["tdl_details"]}");
        Assert.Equal("N", _manager.GetFolioBringUpFlags(44210, "G4C").Tables[0].Rows[0]["bup_flag"]);
    }

    [Fact]
    public void An_approved_deposit_institution_gives_its_default_deposit_code()
    {
        _db.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Acct1) VALUES ('AD', 'G4BANK', 'G4 Bank', 'G4DD'), ('AD', 'G4CU', 'G4 Union', 'G4EFT')");
        Assert.Equal("G4DD", _manager.GetAdiDefaultPaymentMethod("G4BANK"));
        Assert.Equal("", _manager.GetAdiDefaultPaymentMethod("G4NONE"));
    }

    [Fact]
    public void An_instalment_arrangements_saves_and_delete_show_in_the_matters_audit_history()
    {
        _db.Execute("INSERT INTO OpenItem (moi_matter, moi_ref_no, moi_balance) VALUES (44220, 'G4-B1', 300)");
        var debtors = new DebtorsManager();
        var ds = new MatterInvoicesDataSet();
        ds.Installment.AddInstallmentRow(0, DateTime.Now, "DD", 50, 0, 50, DateTime.Today, 44220, "G4-B1", "", 6, DateTime.Today);
        debtors.UpdateInstallmentStatus(ds, "G4U");
        var saved = debtors.GetInstallment(44220, "G4-B1").Installment.Single();
        debtors.DeleteInstallment(GeneralManager.GetDeleteDataSet(saved.ins_ID, saved.ins_act_date, "G4V"));

        var audit = _manager.GetInstallmentAuditHistory(44220, "G4U").Tables[0].Rows.Cast<DataRow>();
        Assert.Equal(new[] { "Delete G4V", "ADD G4U" }, audit.Select(r => $"{r["at_action"]} {r["at_user"]}"));
        Assert.Empty(_manager.GetInstallmentAuditHistory(44221, "G4U").Tables[0].Rows);
    }

    [Fact]
    public void An_archived_matter_shows_its_trust_up_to_the_limit_and_its_bill_history()
    {
        _db.Execute("INSERT INTO Trust_History (mt_matter, mt_date, mt_amount, mt_nar) VALUES (44230, '2024-01-01 00:00:00.000', -500, 'Deposit'), " +
            "(44230, '2024-02-01 00:00:00.000', 100, 'Fee'), (44230, '2024-03-01 00:00:00.000', 50, 'Search')");
        _db.Execute("INSERT INTO Bill_History (mb_matter, mb_date, mb_ref_no, mb_amount) VALUES (44230, '2024-02-01 00:00:00.000', 'G4-A1', 100), (44230, '2024-03-01 00:00:00.000', 'G4-A1', -100)");
        var manager = new MatterArchiveManager();

        Assert.Equal(new[] { "Search", "Fee" }, manager.GetArchivedTrust(44230, 2).ArchiveTrust.Rows.Cast<DataRow>().Select(r => r["mt_nar"]));
        Assert.Equal(new[] { 100m, -100m }, manager.GetArchivedBillHistory(44230).Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r["mb_amount"])));
        Assert.Empty(manager.GetArchivedBillHistory(44231).Tables[0].Rows);
    }
}
