using System;
using System.Collections.Generic;
using System.Linq;
using SolriVex.Models.Accounting;
using SolriVex.PracticeManagement.ApplicationService.Accounting;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>Accounting: the bank details TrustManager checks for overdrawn trust banks, the trust transfer narrative.</summary>
[Collection("database")]
public class AccountingTests
{
    private readonly SqlServerFixture _server;

    public AccountingTests(SqlServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public void GetBankDetails_reads_the_bank_type_and_balances()
    {
        _server.Execute("insert or replace into Bank values ('T1', 'Trust Account', 1, -500, 200)");

        var bank = new AccountingManager().GetBankDetails("T1").Single();

        Assert.Equal(BankBalanceDetails.Types.Trust, bank.Type);
        Assert.Equal("Trust Account", bank.BankTitle);
        // A trust bank counts its cash balance.
        Assert.Equal(-500m, bank.BankBalaceForCurrentBankType);
        Assert.True(bank.IsOverdrawn);
        Assert.Empty(new AccountingManager().GetBankDetails("NONE"));
    }

    [Fact]
    public void TrustTransferNarrative_is_the_description_of_parameter_00_TRUST_TFR()
    {
        _server.Execute("delete from Parameters where Par_Type = '00' and Par_Code = 'TRUST_TFR'");
        Assert.Equal("Transfer from trust", ExtensibleParameter.FromDatabase<TrustTransferNarrative>("ADMIN").Narrative);

        _server.Execute("insert into Parameters (Par_Type, Par_Code, Par_Descript) values ('00', 'TRUST_TFR', 'Fees paid from trust')");
        Assert.Equal("Fees paid from trust", ExtensibleParameter.FromDatabase<TrustTransferNarrative>("ADMIN").Narrative);
    }

    [Fact]
    public void A_standing_journal_is_saved_with_its_lines_found_for_review_and_deleted()
    {
        var manager = new StandingJournalManager();
        var ds = new StandingJournalDataSet();
        var header = ds.Journal.NewJournalRow();
        header.glsh_ID = 0; header.glsh_act_date = DateTime.Now; header.glsh_amountc = 100; header.glsh_amountd = 100; header.glsh_basis = "A";
        header.glsh_date_re = new DateTime(2025, 1, 31); header.glsh_date_st = new DateTime(2024, 7, 1); header.glsh_freq = 1;
        header.glsh_freq_ind = "M"; header.glsh_jrnl_no = "I27SJ1"; header.glsh_nar = "Rent"; header.glsh_ref_no = "R"; header.glsh_remarks = "";
        ds.Journal.AddJournalRow(header);
        ds.Transactions.AddTransactionsRow(0, "6100", DateTime.Now, "I27", 100, "I27SJ1", "D");
        ds.Transactions.AddTransactionsRow(0, "2100", DateTime.Now, "I27", -100, "I27SJ1", "C");
        manager.UpdateJournal(ds, "I27");

        Assert.True(manager.ValidateJournalNo("I27SJ1"));
        Assert.False(manager.ValidateJournalNo("I27SJ9"));
        Assert.Contains("I27SJ1", manager.GetStandardJournal(new DateTime(2025, 2, 1), 10).Journal.Select(j => j.glsh_jrnl_no));
        Assert.DoesNotContain("I27SJ1", manager.GetStandardJournal(new DateTime(2025, 1, 1), 10).Journal.Select(j => j.glsh_jrnl_no));
        var lines = manager.GetTransactions("I27SJ1").Transactions;
        Assert.Equal(new[] { 100m, -100m }, lines.Select(l => l.glsjt_amount));

        var delete = new DeleteDataSet();
        delete.Delete.AddDeleteRow(lines[0].glsjt_ID, lines[0].glsjt_act_date.AddMinutes(-1), "I27");
        Assert.Throws<ServiceException>(() => manager.DeleteStandardTransaction(delete));
        delete.Delete[0].act_date = lines[0].glsjt_act_date;
        manager.DeleteStandardTransaction(delete);
        Assert.Single(manager.GetTransactions("I27SJ1").Transactions);

        var orphan = new StandingJournalDataSet();
        orphan.Transactions.AddTransactionsRow(0, "6100", DateTime.Now, "I27", 5, "I27SJ9", "D");
        Assert.Throws<ServiceException>(() => manager.UpdateJournal(orphan, "I27"));

        var saved = manager.GetStandardJournal("I27SJ1", 1).Journal[0];
        delete = new DeleteDataSet();
        delete.Delete.AddDeleteRow(saved.glsh_ID, saved.glsh_act_date, "I27");
        manager.DeleteStandardJournal(delete);
        Assert.Empty(manager.GetTransactions("I27SJ1").Transactions);
        Assert.Empty(manager.GetAllStandardJournals(100).Journal.Where(j => j.glsh_jrnl_no == "I27SJ1"));
    }

    [Fact]
    public void An_anticipated_disbursement_is_found_paid_by_a_new_voucher_and_reduced()
    {
        AccountingData.Setup(_server);
        _server.Execute("insert into Cost_History (mc_matter, mc_tr_type, mc_amount, mc_person_no, mc_nar, mc_exp_type, mc_date, mc_act_date) values " +
            "(27001, 'AD', 100, 'I27CR1', 'Title search', 'SR', '2024-09-01', '2024-09-01 10:00:00.000'), (27002, 'AD', 70, 'I27CR1', 'Search', 'SR', '2024-09-03', '2024-09-01 10:00:00.000')");
        var manager = new AnticipatedDisbursementsManager();
        var found = manager.SearchBySupplier("I27CR1").Anticipated_DisbursementSearch;
        Assert.Equal(new[] { 27001, 27002 }, found.Rows.Cast<System.Data.DataRow>().Select(r => (int)r["mc_matter"]));
        var ad = manager.SearchByMatter(27001).Anticipated_DisbursementSearch.Rows[0];
        var id = (int)ad["mc_ID"];
        var actDate = (DateTime)ad["mc_act_date"];

        // More than is outstanding: only a warning, and nothing is paid.
        Assert.Null(manager.PayAnticipatedDisbursement("I27", actDate, id, "I27G", "", DateTime.Today, "I27CR1", "Searches Pty", "INV7", "Title search",
            120, 109.09m, 10.91m, 27300, "C", DateTime.Today, 0, "", out var warning));
        Assert.Contains("more than the 100 outstanding", warning);
        var paid = manager.PayAnticipatedDisbursement("I27", actDate, id, "I27G", "", DateTime.Today, "I27CR1", "Searches Pty", "INV7", "Title search",
            100, 90.91m, 9.09m, 27300, "C", DateTime.Today, 0, "", out warning);
        Assert.Equal(27300, paid.FormData.Rows[0]["cheque_no"]);
        Assert.Empty(manager.SearchByMatter(27001).Anticipated_DisbursementSearch);
        var voucher = new AccountsPayableManager().SearchVouchersByChequeNo("I27G", 27300, true, 1).Voucher.Single();
        Assert.Equal(id, new AccountsPayableManager().GetVoucher(voucher.csp_id).Allocations[0].payd_reduce_mc_id);
        Assert.Throws<ServiceException>(() => manager.PayAnticipatedDisbursement("I27", actDate, id, "I27G", "", DateTime.Today, "I27CR1", "Searches Pty",
            "INV7", "Title search", 100, 90.91m, 9.09m, 27301, "C", DateTime.Today, 0, "", out warning));

        var other = (int)manager.SearchByMatter(27002).Anticipated_DisbursementSearch.Rows[0]["mc_ID"];
        new CostManager().ReduceADAmount(DateTime.Today, 3, other, 20, "I27");
        Assert.Equal(50m, Convert.ToDecimal(manager.SearchById(other).Anticipated_DisbursementSearch.Rows[0]["mc_outstanding"]));
        Assert.Throws<ServiceException>(() => new CostManager().ReduceADAmount(DateTime.Today, 3, other, 60, "I27"));
    }

    private static int NewCost(CostManager manager, int matter, decimal amount)
    {
        var ds = manager.NewCostHistoryRecord();
        var cost = ds.Cost_History[0];
        cost.mc_matter = matter; cost.mc_amount = amount; cost.mc_act_cost = amount; cost.mc_units = 6; cost.mc_tr_type = "T";
        cost.mc_exp_type = "AT"; cost.mc_person_no = "I27"; cost.mc_nar = "Attendance"; cost.mc_act_user = "I27";
        return manager.UpdateCostJournal(ds);
    }

    [Fact]
    public void Costs_are_entered_and_listed_on_the_statement_unless_hidden()
    {
        AccountingData.Setup(_server);
        _server.Execute("insert or ignore into Matter (cma_matter, cma_desc, cma_client) values (27401, 'Costs', 'I27CL1')");
        var manager = new CostManager();
        manager.AddDisbursement("I27", "I27", 27401, "CJ1", "SR", "Title search", 1, 33.50m, "I27CR1", "");
        Assert.Throws<ServiceException>(() => manager.AddDisbursement("I27", "I27", 27999, "CJ1", "SR", "Search", 1, 10, "I27CR1", ""));
        var id = NewCost(manager, 27401, 300);
        Assert.Equal(300m, manager.GetCostHistory(id).Cost_History.Single().mc_amount);

        manager.HideCosts(id, "I27");
        var statement = manager.GetCostTransactionsStatementData("27401", new DateTime(2000, 1, 1), DateTime.Today.AddDays(1), false, false, false).FormData;
        Assert.Equal(new[] { 33.50m }, statement.Rows.Cast<System.Data.DataRow>().Select(r => (decimal)r["amount"]));
        manager.ShowCosts(id, "I27");
        manager.ExcludeCosts(id, "I27");
        Assert.Single(manager.GetCostTransactionsStatementData("27401", new DateTime(2000, 1, 1), DateTime.Today.AddDays(1), false, true, false).FormData.Rows);
        manager.IncludeCosts(id, "I27");
        var byActivity = manager.GetCostTransactionsStatementData("27401", new DateTime(2000, 1, 1), DateTime.Today.AddDays(1), false, true, true).FormData;
        Assert.Equal(new[] { "AT", "SR" }, byActivity.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["activity"]));
    }

    [Fact]
    public void Costs_are_moved_reversed_recosted_and_split()
    {
        AccountingData.Setup(_server);
        _server.Execute("insert or ignore into Client (cm_client_no, cm_name) values ('I27SPLIT', 'Split')");
        _server.Execute("insert or ignore into Matter (cma_matter, cma_desc, cma_client) values (27402, 'From', 'I27CL1'), (27403, 'To', 'I27SPLIT'), (27404, 'Also', 'I27SPLIT')");
        var manager = new CostManager();
        var id = NewCost(manager, 27402, 300);
        var actDate = manager.GetCostHistory(id).Cost_History[0].mc_act_date;
        Assert.Throws<ServiceException>(() => manager.TransferCostToMatter(new List<Tuple<int, DateTime>> { Tuple.Create(id, actDate.AddMinutes(-1)) }, "27403", "I27", false));
        manager.TransferCostToMatter(new List<Tuple<int, DateTime>> { Tuple.Create(id, actDate) }, "27403", "I27", false);
        var cost = manager.GetCostHistory(id).Cost_History[0];
        Assert.Equal(27403, cost.mc_matter);
        Assert.Equal(27402, cost.mc_trf_matter);
        manager.TransferCostToAuthor(new List<Tuple<int, DateTime>> { Tuple.Create(id, cost.mc_act_date) }, "I27B", "I27");

        var modified = manager.GetCostHistory(id);
        modified.Cost_History[0].mc_amount = 250;
        manager.ReverseAndRecost(modified);
        Assert.Equal(250m, Convert.ToDecimal(AccountingData.Scalar(_server, "select sum(mc_amount) from Cost_History where mc_matter = 27403")));
        Assert.Throws<ServiceException>(() => manager.ReverseAndRecost(modified));

        var other = NewCost(manager, 27403, 100);
        manager.SplitCosts(other, "I27SPLIT", "I27");
        Assert.Equal(300m, Convert.ToDecimal(AccountingData.Scalar(_server, "select sum(mc_amount) from Cost_History where mc_matter = 27403")));
        Assert.Equal(50m, Convert.ToDecimal(AccountingData.Scalar(_server, "select sum(mc_amount) from Cost_History where mc_matter = 27404")));
    }
}
