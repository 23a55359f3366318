using System;
using System.Data;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.ManagementWorkbench;
using Xunit;

/// <summary>ManagementWorkbench: the reports on work unit I28WU (its costs, open items and notes), the summary, lock-ups,
/// exceptions and bank balances, through ManagementWorkbenchManager.</summary>
[Collection("database")]
public class ManagementWorkbenchTests
{
    private static readonly DateTime Today = DateTime.Today;

    public ManagementWorkbenchTests(SqlServerFixture db)
    {
        TestRows.Globals(db);
        db.Execute("insert or ignore into Resources (re_res_no, re_descript) values ('I28A', 'Anne Author'), ('I28B', 'Bob Brief'), ('I28WU', 'I28 unit')");
        db.Execute("insert or ignore into Matter (cma_matter, cma_desc, cma_partner, cma_work_typ, cma_date_op, cma_wip_limit) values "
            + "(28040, 'Lease', 'I28A', 'I28WU', @today, 500), (28041, 'Debt', 'I28B', 'I28WU', @ybd, 0)", ("@today", Today), ("@ybd", TestRows.Ybd));
        db.Execute("delete from Cost_History where mc_work_unit = 'I28WU'");
        db.Execute("delete from OpenItem where moi_matter in (28040, 28041)");
        // Time this month (period 6), billed time last month (period 5), older time and a disbursement, all unbilled but the one.
        foreach (var (matter, person, type, units, amount, billed, date) in new[] {
            (28040, "I28A", "T", 2, 600, "", Today), (28040, "I28A", "T", 1, 300, "B", Today.AddMonths(-1)),
            (28041, "I28B", "T", 3, 450, "", Today.AddDays(-65)), (28040, "I28A", "D", 0, 25, "", Today) })
        {
            var period = (date.Year - TestRows.Ybd.Year) * 12 + date.Month - TestRows.Ybd.Month + 1;
            db.Execute("insert into Cost_History (mc_matter, mc_work_unit, mc_person_no, mc_tr_type, mc_units, mc_amount, mc_bill_flag, mc_pno, mc_ybd, mc_date) "
                + "values (@m, 'I28WU', @p, @t, @u, @a, @b, @n, @y, @d)", ("@m", matter), ("@p", person), ("@t", type), ("@u", units), ("@a", amount),
                ("@b", billed), ("@n", period), ("@y", TestRows.Ybd), ("@d", date));
        }
        db.Execute("insert into OpenItem (moi_matter, moi_ref_no, moi_date, moi_balance) values (28040, 'I28-1', @d1, 1000), (28041, 'I28-2', @d2, 400)",
            ("@d1", Today.AddDays(-40)), ("@d2", Today.AddDays(-100)));
        db.Execute("insert or ignore into BudgetNotes (pn_id, pn_code, pn_type, pn_pno, pn_notes) values (28040, 'I28WU', 'Productivity', '6', 'Busy month')");
    }

    private static decimal[] Values(DataRow row) =>
        new[] { "period_value", "ytd_value", "current_value", "days_30", "days_60", "days_90", "total" }.Select(c => Convert.ToDecimal(row[c])).ToArray();

    [Fact]
    public void The_reports_give_a_row_per_group_or_fee_earner_with_the_periods_notes()
    {
        var workbench = new ManagementWorkbenchManager();

        var productivity = workbench.GetProductivity("C", 6, 1, "W", "I28WU", "I28WU");
        Assert.Equal(new[] { 2m, 6m, 0, 0, 0, 0, 1350m }, Values(productivity.Productivity.Single()));
        Assert.Equal("Busy month", productivity.Notes.Single().pn_notes);
        var earners = workbench.GetProductivity("C", 6, 4, "W", "I28WU", "I28WU").Level4Productivity;
        Assert.Equal(new[] { "Anne Author", "Bob Brief" }, earners.Select(r => r.descript));

        Assert.Equal(300m, workbench.GetFeePerformance("C", 6, 1, "W", "I28WU", "I28WU").FeePerformance.Single().ytd_value);
        Assert.Equal(new[] { 0m, 0, 625m, 0, 450m, 0, 1075m }, Values(workbench.GetAgedData("C", 6, 1, "W", "I28WU", "I28WU", "Aged WIP").AgedWIP.Single()));
        Assert.Equal(new[] { 0m, 0, 0, 1000m, 0, 400m, 1400m }, Values(workbench.GetAgedData("C", 6, 1, "W", "I28WU", "I28WU", "Aged Debtors").AgedDebtors.Single()));
        var trend = workbench.GetTrend("C", 6, 1, "W", "I28WU", "I28WU").Trend;
        Assert.Equal(new[] { 0m, 0, 0, 0, 300m, 0 }, trend.Select(r => r.period_value));
        Assert.Equal(1075m, workbench.GetDaysWIP("C", 6, 1, "W", "I28WU", "I28WU").DaysWIP.Single().current_value);
    }

    [Fact]
    public void The_summary_lock_ups_exceptions_and_bank_balances_of_a_work_unit()
    {
        var workbench = new ManagementWorkbenchManager();
        workbench.GetSummary("C", 6, "I28WU", out _, out _, out _, out _, out var current, out var d30, out _, out var d90, out var debtors,
            out var wipCurrent, out _, out var wip60, out _, out var wip, out var disbursements, out var opened, out _, out var open, out var critical);
        Assert.Equal(new[] { 0d, 1000, 400, 1400 }, new[] { current, d30, d90, debtors });
        Assert.Equal(new[] { 625d, 450, 1075, 25 }, new[] { wipCurrent, wip60, wip, disbursements });
        Assert.True(opened >= 1 && open >= 2);
        Assert.Equal("N", critical);

        Assert.Equal("Y", workbench.GetWorkUnits("I28A").WorkUnits.Rows.Cast<DataRow>().Single(r => (string)r["work_unit"] == "I28WU")["mine"]);
        var exceptions = workbench.GetExceptions("W", "28040", "28041", "I28").MatterExceptions.Rows.Cast<DataRow>();
        Assert.Equal("WIP limit", exceptions.Single()["exception"]);
        Assert.Equal(25m, Convert.ToDecimal(workbench.GetDisbursementLockup("I28WU").Tables[0].Rows.Cast<DataRow>().Single()["amount"]));
        Assert.IsType<ServiceException>(Record.Exception(() => workbench.GetDisbursementLockup(null)));
        Assert.NotNull(workbench.GetBankBalances().BankBalances.Columns["bk_cash_balance"]);
    }
}
