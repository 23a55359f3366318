using System;
using System.Data;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Accounting;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>Debtors through DebtorsManager: bills, instalments, statements, overdue notices, journals, reversals, refunds.</summary>
[Collection("database")]
public class DebtorsTests
{
    private readonly SqlServerFixture _server;

    public DebtorsTests(SqlServerFixture server)
    {
        _server = server;
        AccountingData.Setup(server);
    }

    /// <summary>A bill of the matter to I27CL1 (credit terms 30 days) dated daysAgo days ago, owing balance.</summary>
    private void Bill(int matter, string bill, int daysAgo, decimal balance)
    {
        _server.Execute("insert or ignore into Matter (cma_matter, cma_desc, cma_client, cma_mop) values (@m, 'Debts', 'I27CL1', 'A')", ("@m", matter));
        _server.Execute("insert into OpenItem (moi_matter, moi_ref_no, moi_date, moi_balance, moi_total_debits, moi_total_credits, moi_billing_entity, " +
            "moi_amounts_1, moi_amounts_2, moi_amounts_3, moi_credits_1, moi_credits_2, moi_credits_3, moi_gst_amount, moi_gst_credit, moi_notice_amount, " +
            "moi_notice_no, moi_status, moi_payment_remarks, moi_deb_ac, moi_act_user, moi_trf_matter) " +
            "values (@m, @b, @d, @bal, @bal, 0, 'I27CL1', @bal, 0, 0, 0, 0, 0, 0, 0, 0, 0, '', '', '', '', 0)",
            ("@m", matter), ("@b", bill), ("@d", DateTime.Today.AddDays(-daysAgo)), ("@bal", balance));
    }

    [Fact]
    public void Bills_are_found_by_matter_and_debtor_and_paid_by_instalments()
    {
        Bill(27201, "I27-D1", 60, 300);
        Bill(27201, "I27-D2", 0, 200);
        var manager = new DebtorsManager();
        Assert.Equal(new[] { "I27-D1", "I27-D2" }, manager.GetInvoices(27201, 10).OpenItem.Select(b => b.moi_ref_no));
        Assert.Equal(new[] { "I27-D1" }, manager.GetInvoicesOverdue(27201, 10).OpenItem.Select(b => b.moi_ref_no));
        Assert.Single(manager.GetInvoicesByInvoiceNo(27201, "I27-D2", 10).OpenItem);
        Assert.Contains("I27-D2", manager.GetInvoices("I27CL1", 1000).OpenItem.Select(b => b.moi_ref_no));
        Assert.Equal(2, manager.GetReceiptInvoices(27201).UnpaidInvoices.Count);

        var ds = new MatterInvoicesDataSet();
        ds.Installment.AddInstallmentRow(0, DateTime.Now, "DD-1", 50, 0, 50, DateTime.Today, 27201, "I27-D1", "", 6, DateTime.Today);
        manager.UpdateInstallmentStatus(ds, "I27");
        Assert.Throws<ServiceException>(() => manager.UpdateInstallmentStatus(ds, "I27"));
        Assert.Equal(new[] { "I27-D1" }, manager.GetInvoicesByInstallmentStatus(27201, 10).OpenItem.Select(b => b.moi_ref_no));
        var arrangement = manager.GetInstallment(27201, "I27-D1").Installment.Single();
        Assert.Equal(6, arrangement.ins_repayments);

        var delete = new DeleteDataSet();
        delete.Delete.AddDeleteRow(arrangement.ins_ID, arrangement.ins_act_date.AddMinutes(-1), "I27");
        Assert.Throws<ServiceException>(() => manager.DeleteInstallment(delete));
        delete.Delete[0].act_date = arrangement.ins_act_date;
        manager.DeleteInstallment(delete);
        Assert.Empty(manager.GetInstallment(27201, "I27-D1").Installment);

        var bills = manager.GetInvoices(27201, 10);
        bills.OpenItem[1].moi_payment_remarks = "Promised by Friday";
        manager.UpdateOpenItem(bills);
        Assert.Equal("Promised by Friday", manager.GetInvoices(27201, 10).OpenItem[1].moi_payment_remarks);
    }

    [Fact]
    public void Statements_list_the_bills_and_overdue_notices_are_numbered_with_a_bring_up()
    {
        Bill(27202, "I27-S1", 90, 120);
        Bill(27202, "I27-S2", 5, 80);
        var manager = new DebtorsManager();
        Assert.Equal(2, manager.GetDebtorsStatementData(27202, DateTime.Today).FormData.Rows.Count);
        Assert.Single(manager.GetDebtorsStatementData("27202,27999", DateTime.Today.AddDays(-30)).FormData.Rows);
        Assert.Equal(200m, manager.GetOpenItemStatementData(27202).FormData.Rows.Cast<DataRow>().Sum(r => (decimal)r["balance"]));
        Assert.Equal(new[] { "I27-S1" }, manager.GetOverdueDebtorInvoices("M", "27202", "27202", "", "Z", 0, "Y", 30, 10).OpenItem.Select(b => b.moi_ref_no));

        var notices = manager.OverdueNotices("M", "27202", "27202", "", "Z", 0, 30, 1, "Y", "N", "Y", 7, "I27", "I27").FormData;
        Assert.Equal("I27-S1", notices.Rows.Cast<DataRow>().Single()["bill"]);
        Assert.Equal(1, manager.GetInvoices(27202, 10).OpenItem.Single(b => b.moi_ref_no == "I27-S1").moi_notice_no);
        Assert.Equal(1, Convert.ToInt32(AccountingData.Scalar(_server, "select count(*) from To_Do_List where tdl_ref_no = '27202' and tdl_details like '%I27-S1%'")));
        // Only the bills listed are noticed when a list is given.
        Assert.Empty(manager.OverdueNotices("M", "27202", "27202", "", "Z", 0, 0, 1, "Y", "N", "N", 0, "I27", "I27",
            new System.Collections.Generic.List<Tuple<int, string>> { Tuple.Create(27202, "I27-OTHER") }).FormData.Rows);
    }

    [Fact]
    public void A_debtors_journal_adjusts_a_bill_and_bills_are_reversed_transferred_and_rebilled()
    {
        Bill(27203, "I27-J1", 10, 500);
        Bill(27203, "I27-J2", 10, 70);
        _server.Execute("insert or ignore into Matter (cma_matter, cma_desc, cma_client) values (27204, 'Other', 'I27CL1')");
        var manager = new DebtorsManager();
        var journal = new BillHistoryDataSet();
        journal.BillHistory.AddBillHistoryRow(0, DateTime.Now, "I27", -50, "I27-J1", 0, "", 0, "I27CL1", DateTime.Today, "", "", "", "", 27203,
            "Discount", "", 3, 0, "I27-J1", "MD", "J", 0, 0, DateTime.Today);
        var journalNo = manager.SaveDebtorsJournal(journal);
        Assert.StartsWith("MD", journalNo);
        Assert.Equal(450m, manager.GetInvoices(27203, 10).OpenItem.Single(b => b.moi_ref_no == "I27-J1").moi_balance);
        var notice = manager.GetAdjustmentNotices(journalNo, journalNo).FormData.Rows.Cast<DataRow>().Single();
        Assert.Equal(-50m, notice["amount"]);

        // Left off the statement, then put back.
        var entry = Convert.ToInt32(AccountingData.Scalar(_server, $"select mb_ID from Bill_History where mb_jrnl_no = '{journalNo}'"));
        manager.IncludeExcludeTransaction("EXCLUDE", entry, "", DateTime.Today, "I27");
        Assert.Equal(2, manager.GetDebtorsStatementData(27203, DateTime.Today).FormData.Rows.Count);
        manager.IncludeExcludeTransaction("INCLUDE", entry.ToString(), "", DateTime.Today, "I27");
        Assert.Equal(3, manager.GetDebtorsStatementData(27203, DateTime.Today).FormData.Rows.Count);

        // A bill with credits on it cannot be reversed; one without can.
        Assert.Throws<ServiceException>(() => manager.ReverseMatterBill(27203, "I27-J1", "I27"));
        manager.ReverseMatterBill(27203, "I27-J2", "I27");
        Assert.Equal(0m, manager.GetInvoices(27203, 10).OpenItem.Single(b => b.moi_ref_no == "I27-J2").moi_balance);

        manager.TransferUnpaidItem(27203, 27204, "I27-J1", DateTime.Today, 3, "I27");
        Assert.Equal(450m, manager.GetInvoices(27204, 10).OpenItem.Single().moi_balance);
        Assert.Throws<ServiceException>(() => manager.TransferUnpaidItem(27204, 27999, "I27-J1", DateTime.Today, 3, "I27"));
        var bill = manager.GetInvoices(27204, 10).OpenItem.Single();
        Assert.Throws<ServiceException>(() => manager.AmendBillingEntity(bill.moi_id, "I27-NOBODY", "I27"));
        manager.AmendBillingEntity(bill.moi_id, "I27CR1", "I27");
        Assert.Single(manager.GetInvoices("I27CR1", 10).OpenItem);
    }

    [Fact]
    public void An_overpaid_bill_is_refunded_to_the_client_by_cheque()
    {
        Bill(27205, "I27-R1", 10, 100);
        var receipts = new AccountsReceivableDataSet();
        receipts.Receipt.AddReceiptRow(DateTime.Now, 160, "I27G", "", "", DateTime.Today, "I27CL1", DateTime.Today, "Jane", 0, "Q", "", 27601, "", 0, "Jane Client", "N");
        receipts.Allocations.AddAllocationsRow(0, DateTime.Now, 160, "I27-R1", 0, "I27G", DateTime.Today, "Paid", "", 27205, 0, "", 3, "D", "", DateTime.Today);
        new AccountsReceivableManager().UpdateReceipt(receipts, "I27");
        var manager = new DebtorsManager();
        Assert.Equal(-60m, manager.GetInvoicesInCredit(27205, 10).OpenItem.Single().moi_balance);

        var details = manager.GetRefundDetails(27205, "I27G", 27601);
        Assert.Equal("I27CL1", details.Client);
        Assert.Equal(160m, details.Fees);
        Assert.Throws<ServiceException>(() => manager.GetRefundDetails(27999, "I27G", 27601));

        var printed = manager.Refund(27205, "I27G", "I27-R1", "Y", DateTime.Today, details.Client, details.Payee, "Refund", 0, 0, 60, 0, 27602,
            DateTime.Today, "I27").FormData.Rows[0];
        Assert.Equal(27602, printed["cheque_no"]);
        Assert.Equal(60m, printed["amount"]);
        Assert.Empty(manager.GetInvoicesInCredit(27205, 10).OpenItem);
    }
}
