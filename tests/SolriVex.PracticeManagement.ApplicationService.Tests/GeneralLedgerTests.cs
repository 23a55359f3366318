using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SolriVex.Common.Enums;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.GeneralLedger;
using SolriVex.PracticeManagement.ApplicationService.GeneralLedger.CsvImport;
using SolriVex.PracticeManagement.ApplicationService.Helpers.CsvParser;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>Test rows of the general ledger and bank reconciliation: every text column empty, so that the typed getters the managers read do not throw.</summary>
internal static class TestRows
{
    public const string OldActDate = "2000-01-01 00:00:00.000";

    public static T Blank<T>(T row) where T : DataRow
    {
        foreach (DataColumn column in row.Table.Columns)
        {
            if (column.DataType == typeof(string)) row[column] = "";
        }
        return row;
    }

    /// <summary>The firm's year began five months before this month, so that period 6 is this month.</summary>
    public static DateTime Ybd => new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-5);

    /// <summary>Rows that a check reads beside the managers.</summary>
    public static DataRow[] Query(SqlServerFixture db, string sql, params (string Name, object Value)[] parameters)
    {
        var table = new DataTable();
        using (var conn = new System.Data.SqlClient.SqlConnection(db.ConnectionString))
        using (var adapter = new System.Data.SqlClient.SqlDataAdapter(sql, conn))
        {
            foreach (var p in parameters) adapter.SelectCommand.Parameters.AddWithValue(p.Name, p.Value);
            adapter.Fill(table);
        }
        return table.Rows.Cast<DataRow>().ToArray();
    }

    public static void Globals(SqlServerFixture db)
    {
        db.Execute("insert or replace into Parameters (Par_Type, Par_Code, Par_Descript, Par_Date, Par_Num2, Par_Num3, Par_Flag) values ('00', 'YBD', 'Year beginning', @d, 6, 12, 'Y')", ("@d", Ybd));
        db.Execute("insert or replace into Parameters (Par_Type, Par_Code, Par_Descript, Par_Date, Par_Num3) values ('00', 'GST', 'GST', '2000-07-01', 10)");
        db.Execute("insert or replace into Parameters (Par_Type, Par_Code, Par_Descript, par_details_1) values ('00', 'COUNTRY', 'Country', 'AUS')");
    }
}

/// <summary>GeneralLedger: the chart, report codes, budgets and their import, GL transactions, the system audit, journals
/// with the CSV import and interest, through GLManager and JournalManager against the SQL stand-in.</summary>
[Collection("database")]
public class GeneralLedgerTests
{
    private readonly SqlServerFixture _db;

    public GeneralLedgerTests(SqlServerFixture db)
    {
        _db = db;
        TestRows.Globals(db);
        // Company 8's tax accounts: income (Par_Acct1) and expense (par_details7).
        db.Execute("insert or replace into Parameters (Par_Type, Par_Code, Par_Descript, Par_Acct1, par_details7) values ('GS', '8', 'GST', 'I28-2100', 'I28-2110')");
    }

    private void Accounts(params string[] numbers)
    {
        foreach (var no in numbers)
        {
            _db.Execute("insert or ignore into Chart (gl_acct_no, gl_descript, gl_co, gl_act_date) values (@n, @n, '8', @a)", ("@n", no), ("@a", TestRows.OldActDate));
        }
    }

    [Fact]
    public void Csv_journal_lines_carry_the_gst_within_their_amount()
    {
        var parser = new CsvContentParser<FileData, FileDataMap>();
        Assert.True(parser.Parse("4000,2023-07-01,INV1,Fees,1150.00,TI\n5000,2023-07-02,,Stamp duty,80.00,FE\n", false));

        var lines = parser.Records
            .Select(r => new ProcessedResultData(r, "GJ", r.Account, 0.15m, new DateTime(2023, 7, 1), 1, false))
            .ToList();

        Assert.Equal(GstStatus.IncomeTaxable, lines[0].GstStatus);
        Assert.Equal(150.00m, lines[0].GstAmount);
        Assert.Equal(0m, lines[1].GstAmount);
    }

    [Fact]
    public void The_chart_is_saved_searched_changed_and_deleted_with_its_action_date()
    {
        var gl = new GLManager();
        var ds = new GeneralLedgerDataset();
        foreach (var (no, name) in new[] { ("I28-C100", "I28 Office rent"), ("I28-C200", "I28 Office cleaning") })
        {
            var row = TestRows.Blank(ds.Chart.NewChartRow());
            row.gl_ID = 0; row.gl_acct_no = no; row.gl_descript = name; row.gl_co = "8"; row.gl_section = "P";
            ds.Chart.AddChartRow(row);
        }
        gl.UpdateChart(ds, false);

        Assert.Equal(new[] { "I28-C200", "I28-C100" }, gl.GetChartByDescription("8", "I28 Office", 10).Chart.Select(r => r.gl_acct_no));
        var search = gl.GetChartAll("N", "I28-C", "", "8", "", "", "", 0).ChartSearch;
        Assert.Equal(0m, Convert.ToDecimal(search.Rows.Cast<DataRow>().Single(r => (string)r["gl_acct_no"] == "I28-C100")["gl_balance"]));

        var read = gl.GetChartByNo("I28-C100");
        read.Chart[0].gl_descript = "I28 Rent";
        gl.UpdateChart(read, false);
        Assert.Equal("I28 Rent", gl.GetChartByID(read.Chart[0].gl_ID).Chart[0].gl_descript);

        // Saved again with the action date it was read with: another user changed it meanwhile.
        read.Chart[0].gl_act_date = TestRows.OldActDate;
        var stale = Assert.Throws<ServiceException>(() => gl.UpdateChart(read, false));
        Assert.Contains("changed or deleted by another user", stale.InnerException.Message);
        Assert.Throws<ServiceException>(() => gl.UpdateChart(ds, false)); // the same numbers added twice

        var current = gl.GetChartByNo("I28-C200").Chart[0];
        var delete = new DeleteDataSet();
        delete.Delete.AddDeleteRow(current.gl_ID, DateTime.Parse(current.gl_act_date), "I28");
        gl.DeleteChart(delete);
        Assert.Empty(gl.GetChartByNo("I28-C200").Chart);
    }

    [Fact]
    public void Report_codes_are_added_listed_from_a_code_and_deleted()
    {
        var gl = new GLManager();
        var ds = new GLReportCodes();
        foreach (var code in new[] { "I28R1", "I28R2" })
        {
            var row = TestRows.Blank(ds.ReportCodes.NewReportCodesRow());
            row.glr_id = 0; row.glr_code = code; row.glr_descr = "Income " + code; row.glr_flip_sign = "Y";
            ds.ReportCodes.AddReportCodesRow(row);
        }
        gl.updateGLReportCode(ds, false);

        var listed = gl.GetGLReportCodes("I28R", 2).ReportCodes;
        Assert.Equal(new[] { "I28R1", "I28R2" }, listed.Select(r => r.glr_code));
        Assert.Contains("already exists", Assert.Throws<ServiceException>(() => gl.updateGLReportCode(ds, false)).InnerException.Message);

        var second = gl.GetGLReportCode("I28R2").ReportCodes[0];
        var delete = new DeleteDataSet();
        delete.Delete.AddDeleteRow(second.glr_id, DateTime.Parse(TestRows.OldActDate), "I28");
        Assert.Throws<ServiceException>(() => gl.DeleteGLReportCode(delete));
        delete.Delete[0].act_date = DateTime.Parse(second.glr_act_date);
        gl.DeleteGLReportCode(delete);
        Assert.Empty(gl.GetGLReportCode("I28R2").ReportCodes);
        Assert.Equal("Income I28R1", gl.GetGLReportCode(listed[0].glr_id).ReportCodes[0].glr_descr);
    }

    [Fact]
    public void Budgets_are_imported_revised_and_noted_by_period()
    {
        Accounts("I28-B100");
        var gl = new GLManager();
        var ds = new GeneralLedgerDataset();
        var budget = ds.ChartControl.NewChartControlRow();
        foreach (DataColumn column in ds.ChartControl.Columns) budget[column] = "100";
        budget.glc_acct_no = "I28-B100";
        budget.glc_cy_budt = "1300";
        ds.ChartControl.AddChartControlRow(budget);
        gl.ImportBudget(ds, "C", "I28");
        Assert.Equal(1300m, gl.GetGLAccountBudgets("I28-B100").Budgets.Rows[0]["glc_cy_budt"]);

        var revisions = new GeneralLedgerDataset();
        var revision = TestRows.Blank(revisions.BudgetRevisions.NewBudgetRevisionsRow());
        revision.glbr_id = "0"; revision.glbr_acct_no = "I28-B100"; revision.glbr_ybd = TestRows.Ybd; revision.glbr_pno = "2"; revision.glbr_budget = "250";
        revisions.BudgetRevisions.AddBudgetRevisionsRow(revision);
        gl.AddBudgetRevision(revisions);
        Assert.Single(gl.GetBudgetRevisions("I28-B100", TestRows.Ybd).BudgetRevisions);
        var movements = gl.GetGLAccountMovements("C", "I28-B100", TestRows.Ybd, 3).Movements;
        Assert.Equal(new[] { 100m, 250m, 100m }, movements.Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r["budget"])));

        var notes = new GeneralLedgerDataset();
        foreach (var period in new[] { "1", "2" })
        {
            var note = TestRows.Blank(notes.BudgetNotes.NewBudgetNotesRow());
            note.pn_id = "0"; note.pn_type = "B"; note.pn_code = "I28-B100"; note.pn_pno = period; note.pn_ybd = TestRows.Ybd.ToString("yyyy-MM-dd"); note.pn_notes = "Note " + period;
            notes.BudgetNotes.AddBudgetNotesRow(note);
        }
        gl.UpdateBudgetNotes(notes);
        var read = gl.GetBudgetNotes("B", "I28-B100", TestRows.Ybd, 2);
        Assert.Equal("Note 2", read.BudgetNotes.Single().pn_notes);
        read.BudgetNotes[0].pn_act_date = TestRows.OldActDate;
        Assert.Throws<ServiceException>(() => gl.UpdateBudgetNotes(read));

        budget.glc_acct_no = "I28-B999";
        Assert.Contains("does not exist", Assert.Throws<ServiceException>(() => gl.ImportBudget(ds, "C", "I28")).InnerException.Message);
    }

    [Fact]
    public void A_journal_import_posts_each_line_and_its_gst_to_the_company_tax_account_under_one_number()
    {
        Accounts("I28-4000", "I28-5000", "I28-2100", "I28-2110");
        var input = new GLJrnlInputDataSet();
        foreach (var (account, amount, gst, expense) in new[] { ("I28-4000", -1100m, -100m, false), ("I28-5000", 1100m, 100m, true), ("I28-5000", 40m, 0m, true) })
        {
            var row = input.JournalInput.NewJournalInputRow();
            row.Account = account; row.Amount = amount; row.GSTAmount = gst; row.GSTStatusCode = gst == 0 ? "FE" : "TI";
            row.GSTStatusIsTaxable = gst != 0; row.GSTStatusIsExpense = expense; row.Date = TestRows.Ybd.AddDays(3); row.Period = 1;
            row.YearBeginningDate = TestRows.Ybd; row.Reference = "I28J"; row.Description = "I28 journal"; row.TransactionType = "GJ";
            input.JournalInput.AddJournalInputRow(row);
        }
        var journal = new JournalManager().SaveGlRecords(input, "I28");

        var gl = new GLManager();
        var lines = gl.GetJournalTrans("N", journal, TestRows.Ybd, 0).ChartHistory;
        Assert.Equal(new[] { "I28-4000", "I28-2100", "I28-5000", "I28-2110", "I28-5000" }, lines.Select(l => l.glf_acct_no));
        Assert.Equal(new[] { -1000m, -100m, 1000m, 100m, 40m }, lines.Select(l => l.glf_amount));
        Assert.Equal(lines[0].glf_ID, lines[1].glf_parentId); // the tax line points at its line
        Assert.Equal("C", lines[0].glf_year_ind);

        input.JournalInput[2].Account = "I28-0000";
        Assert.Throws<ServiceException>(() => new JournalManager().SaveGlRecords(input, "I28"));
        Assert.Equal(5, gl.GetJournalTrans("N", journal, TestRows.Ybd, 0).ChartHistory.Count);
    }

    [Fact]
    public void Gl_transactions_are_read_by_account_corrected_and_their_balance_transferred()
    {
        Accounts("I28-6000", "I28-6100");
        _db.Execute("insert into gl_history (glf_acct_no, glf_amount, glf_date, glf_pno, glf_ybd, glf_year_ind, glf_jrnl_no, glf_nar, glf_act_date, glf_act_user, "
            + "glf_bank_no, glf_br_trans_no, glf_gst_status, glf_parentId, glf_ref, glf_source_no, glf_type) values "
            + "('I28-6000', 70, @d, 1, @y, 'C', 'I28T', 'First', @a, 'I28', '', 0, '', 0, '', 0, 'GJ'), ('I28-6000', 30, @d, 2, @y, 'C', 'I28T', 'Second', @a, 'I28', '', 1, '', 0, '', 0, 'GJ')",
            ("@d", TestRows.Ybd.AddDays(1)), ("@y", TestRows.Ybd), ("@a", DateTime.Parse(TestRows.OldActDate)));
        var gl = new GLManager();

        var history = gl.GetGLTransactions("N", "I28-6000", TestRows.Ybd, TestRows.Ybd, 1, 12, 0);
        Assert.Equal(new[] { 70m, 30m }, history.ChartHistory.Select(t => t.glf_amount));
        Assert.Equal(2, gl.GetGLTransactions("N", "I28-6000", default, TestRows.Ybd, 1, 12, 0).ChartHistory.Count); // no date filter
        history.ChartHistory[0].glf_nar = "Corrected";
        gl.UpdateGLTransaction(history, "I28");
        Assert.Equal("Corrected", gl.GetGLTransaction(history.ChartHistory[0].glf_ID).ChartHistory[0].glf_nar);
        Assert.Throws<ServiceException>(() => gl.UpdateGLTransaction(history, "I28")); // its action date has changed

        Assert.Equal(new[] { 70m, 100m }, gl.GetGLAccountMovements("C", "I28-6000", TestRows.Ybd, 2).Movements.Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r["balance"])));
        gl.TransferGLAcctBal("I28-6000", "I28-6100", "I28");
        var chart = gl.GetChartAll("N", "I28-6", "", "8", "", "", "", 2).ChartSearch.Rows.Cast<DataRow>();
        Assert.Equal(new[] { 0m, 100m }, chart.Select(r => Convert.ToDecimal(r["gl_balance"])));
        Assert.Throws<ServiceException>(() => gl.TransferGLAcctBal("I28-6000", "I28-0000", "I28"));
    }

    [Fact]
    public void A_pending_audit_is_listed_with_its_gl_entries_and_released()
    {
        Accounts("I28-7000");
        _db.Execute("insert into AuditHistory (au_audit_no, au_type, au_status, au_date) values (28001, 'I28', 'C', '2026-01-01'), (28002, 'I28', 'P', '2026-02-01')");
        _db.Execute("insert into gl_history (glf_acct_no, glf_amount, glf_audit_no, glf_type) values ('I28-7000', 5, 28002, 'GJ'), ('I28-7000', -5, 28002, 'GJ')");
        var gl = new GLManager();

        var audits = gl.GetSysAuditHistory("A", "I28", "", DateTime.Today, 0, 10).AuditHistory.Rows.Cast<DataRow>();
        Assert.Equal(new[] { 28002, 28001 }, audits.Select(a => Convert.ToInt32(a["audit_no"])));
        Assert.Equal(2, gl.GetSysGLEntries(28002, 0).AuditGLTransactions.Count);
        Assert.Equal(2, gl.GetSysAuditTrans(28002, "GJ", "P", 0).Tables["AuditTransactions"].Rows.Count);

        Assert.True(gl.ReleaseAudit(28002));
        Assert.Empty(gl.GetSysGLEntries(28002, 0).AuditGLTransactions);
        Assert.Equal("R", gl.GetSysAuditHistory("N", "I28", "", DateTime.Today, 28002, 1).AuditHistory.Rows[0]["audit_status"]);
        Assert.Throws<ServiceException>(() => gl.ReleaseAudit(28001)); // not pending
    }

    [Fact]
    public void Interest_is_charged_on_overdue_invoices_once_to_a_date()
    {
        _db.Execute("insert or replace into Parameters (Par_Type, Par_Code, Par_Descript, Par_Num3) values ('IR', 'I28', 'I28 rate', 10)");
        _db.Execute("insert into Matter (cma_matter, cma_dd_int_type) values (28010, 'I28')");
        _db.Execute("insert into OpenItem (moi_matter, moi_ref_no, moi_date, moi_balance) values (28010, 'I28-1', '2026-09-01', 3650), (28010, 'I28-2', '2026-10-01', 730)");
        var journals = new JournalManager();

        journals.ApplyInterest(28010, "I28-%", new DateTime(2026, 11, 30), "I28", TestRows.Ybd, 1, 0m);
        var ex = Assert.Throws<ServiceException>(() => journals.ApplyInterest(28010, "I28-%", new DateTime(2026, 11, 30), "I28", TestRows.Ybd, 1, 0m));
        Assert.Equal("No interest was calculated", ex.Message);
        journals.ApplyAccruedInterest(28010, new List<string> { "I28-2" }, new DateTime(2026, 12, 30), "I28", TestRows.Ybd, 1);

        // 10% a year: 3650 for 90 days, 730 for 60 days, then 742 for 30 more days.
        var charged = TestRows.Query(_db, "select mc_amount from Cost_History where mc_matter = 28010 and mc_tr_type = 'INT' order by mc_ID");
        Assert.Equal(new[] { 90m, 12m, 6.10m }, charged.Select(r => Convert.ToDecimal(r["mc_amount"])));
    }

    [Fact]
    public void An_asset_depreciation_journal_is_saved_and_reversed_once()
    {
        var ds = new AssetsDataSet();
        foreach (var asset in new[] { "I28-AS1", "I28-AS2" })
        {
            var row = TestRows.Blank(ds.Depreciation.NewDepreciationRow());
            row.asd_ID = 0; row.asd_act_date = DateTime.Now; row.asd_asset_no = asset; row.asd_audit_no = 0; row.asd_date = TestRows.Ybd.AddDays(20);
            row.asd_date_fr = TestRows.Ybd; row.asd_dep = 120m; row.asd_pno = 1; row.asd_reversal_asd_id = 0; row.asd_ybd = TestRows.Ybd;
            ds.Depreciation.AddDepreciationRow(row);
        }
        var journals = new JournalManager();
        var journal = journals.SaveAssetDepreciationJournal(ds);

        var original = Convert.ToInt32(TestRows.Query(_db, "select asd_ID from Asset_dep where asd_jrnl_no = @j and asd_asset_no = 'I28-AS1'", ("@j", journal)).Single()[0]);
        var reversal = journals.ReverseAssetDepreciation(original, "I28");

        // Posted in a month before this one, it is reversed into the prior period (period 5 of parameter 00/YBD's 6).
        var reversed = TestRows.Query(_db, "select asd_dep, asd_pno, asd_reversal_asd_id from Asset_dep where asd_jrnl_no = @j", ("@j", reversal)).Single();
        Assert.NotEqual(journal, reversal);
        Assert.Equal(new object[] { -120m, 5, original }, reversed.ItemArray);
        Assert.Contains("already been reversed", Assert.Throws<ServiceException>(() => journals.ReverseAssetDepreciation(original, "I28")).InnerException.Message);
    }

    [Fact]
    public void A_credit_card_surcharge_is_added_to_the_bill_with_its_gst_and_an_unknown_bill_is_refused()
    {
        _db.Execute("insert into OpenItem (moi_matter, moi_ref_no, moi_balance, moi_total_debits, moi_gst_amount) values (44300, 'G4-S1', 1000, 1000, 0)");
        var journals = new JournalManager();

        Assert.Equal(2m, journals.AddCreditCardSurcharge("G4U", 44300, "G4-S1", "VISA", 22m, 1000m));
        var bill = TestRows.Query(_db, "select moi_balance, moi_gst_amount from OpenItem where moi_ref_no = 'G4-S1'").Single();
        Assert.Equal(new[] { 1022m, 2m }, bill.ItemArray.Select(Convert.ToDecimal));
        Assert.Equal("SC 22", TestRows.Query(_db, "select mb_tr_type || ' ' || mb_amount from Bill_History where mb_apply_inv = 'G4-S1'").Single()[0]);
        Assert.Throws<ServiceException>(() => journals.AddCreditCardSurcharge("G4U", 44300, "G4-NONE", "VISA", 22m, 1000m));
    }

    [Fact]
    public void Link_records_are_the_gl_transactions_posted_from_a_source()
    {
        _db.Execute("insert into gl_history (glf_acct_no, glf_amount, glf_type, glf_source_no) values ('G4-1', 10, 'G4T', 44310), ('G4-2', -10, 'G4T', 44310), ('G4-1', 5, 'G4T', 44311), ('G4-1', 7, 'G4O', 44310)");
        var links = new GLManager().GetLinkRecordsBySource("G4T", 44310).Tables[0].Rows.Cast<DataRow>();
        Assert.Equal(new[] { "G4-1", "G4-2" }, links.Select(r => r["glf_acct_no"]));
    }
}
