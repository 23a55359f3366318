using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Accounting;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>
/// Creditor vouchers through AccountsPayableManager: saving, cheque runs, cancelling, direct deposits, and the trust
/// overdraw check its payments raise (TrustManager's handler writes the system log).
/// </summary>
[Collection("database")]
public class AccountsPayableTests
{
    private readonly SqlServerFixture _server;

    public AccountsPayableTests(SqlServerFixture server)
    {
        _server = server;
        AccountingData.Setup(server);
    }

    internal static AccountsPayableDataSet NewVoucher(string bank, decimal amount, int matter, string reference = "")
    {
        var ds = new AccountsPayableDataSet();
        ds.Voucher.AddVoucherRow("", DateTime.Now, "I27", amount, "", bank, 0, "I27CR1", DateTime.Today, "Searches", DateTime.Today,
            0, 0, "C", "", "Searches Pty", reference, "", "", 0);
        ds.Allocations.AddAllocationsRow(0, DateTime.Now, "I27", amount, 0, bank, DateTime.Today, "Title search", "SR", "", "", 0,
            matter, 0, "", 0, 0, 0, 0, "", "T", 0, DateTime.Today);
        return ds;
    }

    [Fact]
    public void A_voucher_is_saved_with_its_allocation_and_checked_before_saving()
    {
        var manager = new AccountsPayableManager();
        var voucher = manager.UpdateAccountsPayable(NewVoucher("I27G", 120, 27001, "INV-I27-1"));

        var saved = manager.GetVoucher(voucher);
        Assert.Equal("INV-I27-1", saved.Voucher.Single().csp_ref_no);
        var allocation = saved.Allocations.Single();
        Assert.Equal(27001, allocation.payd_matter);
        // The allocation is stamped with the current period of 00-YBD.
        Assert.Equal(3, allocation.payd_pno);
        Assert.Equal(voucher, manager.GetVoucherDto(voucher).VoucherId);

        manager.ValidateVoucher("I27G", 0, "I27CR1", "INV-I27-1", "C", 10, 0, DateTime.Today, out var warning, out var glAccount);
        Assert.Contains("same reference", warning);
        Assert.Equal("6100", glAccount);
        Assert.Throws<ServiceException>(() => manager.ValidateVoucher("I27G", 0, "I27-NOBODY", "", "C", 10, 0, DateTime.Today, out warning, out glAccount));
        Assert.Equal("Purchase", manager.ValidateAllocation(saved, "I27CR1").Tables[0].Rows[0]["cma_desc"]);
        saved.Allocations[0].payd_matter = 27999;
        Assert.Throws<ServiceException>(() => manager.ValidateAllocation(saved, "I27CR1"));

        saved = manager.GetVoucher(voucher);
        saved.Voucher[0].csp_details = "Changed";
        saved.Voucher[0].csp_act_date = saved.Voucher[0].csp_act_date.AddMinutes(-1);
        Assert.Throws<ServiceException>(() => manager.UpdateAccountsPayable(saved));
    }

    [Fact]
    public void An_allocation_edited_on_an_unchanged_voucher_is_saved_under_that_voucher()
    {
        var manager = new AccountsPayableManager();
        var voucher = manager.UpdateAccountsPayable(NewVoucher("I27G", 80, 27001));
        var saved = manager.GetVoucher(voucher);
        saved.Allocations[0].payd_details = "Title search, edited";
        Assert.Equal(voucher, manager.UpdateAccountsPayable(saved));
        Assert.Equal("Title search, edited", manager.GetVoucher(voucher).Allocations.Single().payd_details);
    }

    [Fact]
    public void Cheques_pay_vouchers_move_the_trust_ledger_and_a_payment_that_overdraws_a_matter_is_logged()
    {
        var manager = new AccountsPayableManager();
        _server.Execute("insert into Trust_History (mt_matter, mt_amount, mt_bnk_no, mt_fund_no) values (27002, -500, 'I27T', '')");
        var first = manager.UpdateAccountsPayable(NewVoucher("I27T", 300, 27002));
        var second = manager.UpdateAccountsPayable(NewVoucher("I27T", 400, 27002));

        var printed = manager.PayTheseItems(manager.GetVoucher(first).Voucher, "C", "I27", DateTime.Today);
        Assert.Equal(300m, printed.FormData.Rows[0]["amount"]);
        Assert.Throws<ServiceException>(() => manager.PayThisItem(first, 0, 0, "", manager.GetVoucher(first).Voucher[0].csp_act_date, "C", "", "I27", DateTime.Today));

        var run = manager.PayAllItems("P", "I27T", second.ToString(), DateTime.Today, 27100, "", "I27", true);
        Assert.Equal(27100, ((FormsDataSet)run).FormData.Rows[0]["cheque_no"]);
        Assert.Equal(second, manager.SearchVouchersByChequeNo("I27T", 27100, true, 10).Voucher.Single().csp_voucher);
        Assert.Equal(400m, manager.GetContinuationAdvice("I27T", 27100, "I27").FormData.Rows[0]["amount"]);

        // 500 held, 700 paid out: the second payment overdrew matter 27002 by 200.
        Assert.Equal(200m, TrustBalance(27002));
        Assert.Equal(1, Count($"select count(*) from System_Log where sl_item_id = {second} and sl_details like '%Matter 27002 has been overdrawn%'"));
        Assert.Equal(0, Count($"select count(*) from System_Log where sl_item_id = {first}"));
    }

    [Fact]
    public void A_cancelled_cheque_unpays_its_vouchers_and_gives_the_money_back()
    {
        var manager = new AccountsPayableManager();
        _server.Execute("insert into Trust_History (mt_matter, mt_amount, mt_bnk_no, mt_fund_no) values (27003, -900, 'I27T', '')");
        var voucher = manager.UpdateAccountsPayable(NewVoucher("I27T", 250, 27003));
        manager.PayAllItems("P", "I27T", voucher.ToString(), DateTime.Today, 27200, "", "I27", false);
        manager.AmendChequeAndDate(voucher, 27201, DateTime.Today.AddDays(1), "I27");
        Assert.Equal(-650m, TrustBalance(27003));

        manager.CancelCheque("I27T", 27201, "Lost in the post", "I27");
        Assert.Equal(0, manager.GetVoucher(voucher).Voucher[0].csp_chq_no);
        Assert.Equal(-900m, TrustBalance(27003));
        Assert.Throws<ServiceException>(() => manager.CancelCheque("I27T", 27201, "Again", "I27"));
        Assert.Throws<ServiceException>(() => manager.CancelPayment("I27T", voucher, "Unpaid", "I27"));
    }

    [Fact]
    public void A_direct_deposit_run_pays_the_due_vouchers_that_are_not_held()
    {
        var manager = new AccountsPayableManager();
        var held = manager.UpdateAccountsPayable(NewVoucher("I27D", 10, 27001));
        var due = manager.UpdateAccountsPayable(NewVoucher("I27D", 20, 27001));
        _server.Execute("update Voucher set csp_manual = 'D' where csp_bank_no = 'I27D'");
        manager.HoldPayments(manager.GetVoucher(held), "I27");
        Assert.Equal(new[] { due }, manager.GetUnpaidVoucherIDs("I27D", DateTime.Today, true));
        Assert.Empty(manager.GetUnpaidVoucherIDs("I27D", DateTime.Today, false));

        var requisition = manager.GetEFTPaymentRequisitionData("I27D", "", due.ToString()).FormData;
        Assert.Equal("123456", requisition.Rows[0]["account_no"]);
        var file = manager.GenerateDirectDeposits("I27D", $"{held},{due}", DateTime.Today, DateTime.Today, "I27", out var runNo, "N");
        Assert.True(runNo > 0);
        Assert.Equal(due, Convert.ToInt32(file.Tables[0].Rows.Cast<DataRow>().Single()["voucher"]));
        Assert.Equal(20m, Convert.ToDecimal(file.Tables[1].Rows[0]["total"]));
        Assert.Equal(runNo, manager.GetVoucher(due).Voucher[0].csp_chq_no);

        manager.ReleasePayments(manager.GetVoucher(held), "I27");
        Assert.Equal(new[] { held }, manager.GetUnpaidVoucherIDs("I27D", DateTime.Today, true));
    }

    private decimal TrustBalance(int matter) =>
        Convert.ToDecimal(AccountingData.Scalar(_server, $"select sum(mt_amount) from Trust_History where mt_matter = {matter}"));

    private int Count(string sql) => Convert.ToInt32(AccountingData.Scalar(_server, sql));
}

/// <summary>The parameters, banks, entities and matters that the accounting tests share (27000-27999, I27*).</summary>
internal static class AccountingData
{
    public static void Setup(SqlServerFixture server)
    {
        server.Execute("insert or replace into Parameters (Par_Type, Par_Code, Par_Date, Par_Num2, Par_Num3) values ('00', 'YBD', '2024-07-01', 3, 12)");
        server.Execute("insert or replace into Parameters (Par_Type, Par_Code, Par_Date, Par_Num3) values ('00', 'GST', '2000-07-01', 10)");
        server.Execute("insert or replace into Parameters (Par_Type, Par_Code, par_details_1) values ('00', 'COUNTRY', 'AUS')");
        server.Execute("insert or ignore into Bank values ('I27G', 'General', 0, 10000, 10000), ('I27T', 'Trust', 1, 10000, 10000), ('I27D', 'EFT', 0, 10000, 10000), ('Z7', 'Direct debits', 0, 0, 0)");
        server.Execute("insert or ignore into Client (cm_client_no, cm_name, cm_def_gl_acct, cm_db_name, cm_db_bank, cm_db_br, cm_db_acct) values " +
            "('I27CR1', 'Searches Pty', '6100', 'Searches', 'WBC', '032000', '123456'), ('I27CL1', 'Jane Client', '', 'Jane', 'ANZ', '012000', '999')");
        server.Execute("insert or ignore into Matter (cma_matter, cma_desc, cma_client, cma_ppl) values " +
            "(27001, 'Purchase', 'I27CL1', 'I27'), (27002, 'Sale', 'I27CL1', 'I27'), (27003, 'Lease', 'I27CL1', 'I27')");
    }

    public static object Scalar(SqlServerFixture server, string sql)
    {
        using (var conn = new SqlConnection(server.ConnectionString))
        using (var cmd = new SqlCommand(sql, conn))
        {
            conn.Open();
            return cmd.ExecuteScalar();
        }
    }
}
