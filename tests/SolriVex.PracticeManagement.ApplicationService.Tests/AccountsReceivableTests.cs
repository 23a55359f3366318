using System;
using System.Data;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Accounting;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>Cash receipts through AccountsReceivableManager: receipting, reversals, deposit listings, direct debits, printing.</summary>
[Collection("database")]
public class AccountsReceivableTests
{
    private readonly SqlServerFixture _server;

    public AccountsReceivableTests(SqlServerFixture server)
    {
        _server = server;
        AccountingData.Setup(server);
    }

    /// <summary>A receipt of amount: all but 100 into the matter's trust fund, 100 off the matter's bill.</summary>
    private static AccountsReceivableDataSet NewReceipt(string bank, decimal amount, int matter, string bill, string media = "C")
    {
        var ds = new AccountsReceivableDataSet();
        ds.Receipt.AddReceiptRow(DateTime.Now, amount, bank, "", "", DateTime.Today.AddDays(3), "I27CL1", DateTime.Today, "Jane", 0, media, "", 0, "", 0, "Jane Client", "N");
        ds.Allocations.AddAllocationsRow(0, DateTime.Now, amount - 100, "", 0, bank, DateTime.Today, "Deposit", "", matter, 0, "", 3, "T", "", DateTime.Today);
        ds.Allocations.AddAllocationsRow(0, DateTime.Now, 100, bill, 0, bank, DateTime.Today, "Bill", "", matter, 0, "", 3, "D", "", DateTime.Today);
        return ds;
    }

    [Fact]
    public void A_receipt_goes_into_trust_and_off_the_bill_and_is_found_again()
    {
        _server.Execute("insert into OpenItem (moi_matter, moi_ref_no, moi_balance, moi_total_debits, moi_total_credits) values (27101, 'I27-B1', 300, 300, 0)");
        _server.Execute("insert or ignore into Matter (cma_matter, cma_desc, cma_client) values (27101, 'Estate', 'I27CL1')");
        var manager = new AccountsReceivableManager();
        Assert.Throws<ServiceException>(() => manager.ValidateReceipt("I27T", "C", "I27CL1", "", 500, 0, "N", "", DateTime.Today));
        Assert.Throws<ServiceException>(() => manager.ValidateReceiptAllocation("I27T", DateTime.Today, "I27CL1", "T", "", 27998, "", 0, "", "", 10));

        var transNo = manager.UpdateReceipt(NewReceipt("I27T", 500, 27101, "I27-B1"), "I27");
        var receipt = manager.GetReceiptByBankAndReceiptTransaction(transNo, "I27T");
        Assert.Equal(500m, receipt.Amount);
        Assert.Equal(new int?[] { 27101, 27101 }, receipt.Allocations.Select(a => a.MatterNo));
        Assert.Equal(transNo, manager.SearchCashReceiptsByEntityId("I27CL1", DateTime.Today, 100).Receipt.Single(r => r.csr_rec_no == transNo).csr_rec_no);
        Assert.Equal(200m, new DebtorsManager().GetInvoices(27101, 10).OpenItem.Single().moi_balance);

        // 400 in trust, not cleared for three days.
        new TrustManager().GetClearedBalance(27101, "", out var balance, out var cleared);
        Assert.Equal(-400m, balance);
        Assert.Equal(0m, cleared);

        var saved = manager.GetReceipt(receipt.Id);
        saved.Receipt[0].csr_drawer = "Bank cheque";
        saved.Receipt[0].csr_act_date = saved.Receipt[0].csr_act_date.AddMinutes(-1);
        Assert.Throws<ServiceException>(() => manager.UpdateReceipt(saved, "I27"));
    }

    [Fact]
    public void Allocations_saved_on_an_unchanged_receipt_take_its_number_and_a_deleted_one_is_left_out()
    {
        _server.Execute("insert or ignore into Matter (cma_matter, cma_desc, cma_client) values (27103, 'Estate', 'I27CL1')");
        _server.Execute("insert or ignore into Investments (cmi_matter, cmi_min, cmic_amount) values (27103, 0, 0)");
        var manager = new AccountsReceivableManager();
        var transNo = manager.UpdateReceipt(NewReceipt("I27G", 300, 27001, ""), "I27");
        AccountsReceivableDataSet Saved()
        {
            var ds = manager.GetReceipt(manager.SearchCashReceiptsByTranNo("I27G", transNo, 1).Receipt[0].csr_id);
            ds.Merge(manager.SearchCashAllocationsByTranaction("I27G", transNo).Allocations);
            return ds;
        }

        var saved = Saved();
        saved.Allocations[1].cstd_details = "Bill, edited";
        Assert.Equal(transNo, manager.UpdateReceipt(saved, "I27"));
        Assert.Equal("Bill, edited", manager.SearchCashAllocationsByTranaction("I27G", transNo).Allocations[1].cstd_details);

        // A commission on an investment is added and the first allocation deleted. The balancing row takes the
        // commission's period, not that of the other matter's allocation before it.
        saved = Saved();
        saved.Allocations[0].Delete();
        saved.Allocations.AddAllocationsRow(0, DateTime.Now, 30, "", 0, "I27G", DateTime.Today, "Commission", "", 27103, 0, "", 4, "TC", "", DateTime.Today);
        manager.UpdateReceipt(saved, "I27");
        Assert.Equal(2, Convert.ToInt32(AccountingData.Scalar(_server,
            $"select count(*) from Investment_History where cmih_matter = 27103 and cmih_ref_no = '{transNo}'")));
        Assert.Equal(4, Convert.ToInt32(AccountingData.Scalar(_server,
            $"select cmih_pno from Investment_History where cmih_matter = 27103 and cmih_ref_no = '{transNo}' and cmih_tr_type = 'W'")));
    }

    [Fact]
    public void A_reversed_receipt_takes_the_money_back_and_an_overdrawn_matter_is_logged()
    {
        _server.Execute("insert or ignore into Matter (cma_matter, cma_desc, cma_client) values (27102, 'Estate', 'I27CL1')");
        _server.Execute("insert into OpenItem (moi_matter, moi_ref_no, moi_balance, moi_total_debits, moi_total_credits) values (27102, 'I27-B2', 300, 300, 0)");
        var manager = new AccountsReceivableManager();
        var transNo = manager.UpdateReceipt(NewReceipt("I27T", 400, 27102, "I27-B2"), "I27");
        Assert.True(manager.CanReceiptBeReversed("I27T", transNo, "I27", out var warning, out var error));
        Assert.Equal("", warning);
        // Part of the money has been paid out since.
        _server.Execute("insert into Trust_History (mt_matter, mt_amount, mt_bnk_no, mt_fund_no) values (27102, 250, 'I27T', '')");
        Assert.True(manager.CanReceiptBeReversed("I27T", transNo, "I27", out warning, out error));
        Assert.Contains("overdraws the trust balance of matter 27102", warning);

        manager.ReverseReceipt("I27T", transNo, "I27", "Dishonoured");
        var allocations = manager.SearchCashAllocationsByTranaction("I27T", transNo).Allocations;
        Assert.Equal(0m, allocations.Sum(a => a.cstd_amount));
        Assert.Equal(300m, new DebtorsManager().GetInvoices(27102, 10).OpenItem.Single().moi_balance);
        Assert.Single(manager.SearchCashReceiptsByBankAndOffice("I27T", "", false).Receipt.Where(r => r.csr_rec_no == transNo));
        Assert.Empty(manager.SearchCashReceiptsByBankAndOffice("I27T", "", true).Receipt.Where(r => r.csr_rec_no == transNo));
        Assert.Equal(1, Convert.ToInt32(AccountingData.Scalar(_server,
            $"select count(*) from System_Log where sl_action = 'Reversed' and sl_item_id = {transNo} and sl_details like '%Matter 27102 has been overdrawn%'")));
        var e = Assert.Throws<System.Exception>(() => manager.ReverseReceipt("I27T", transNo, "I27", "Again"));
        Assert.Contains("already been reversed", e.Message);
    }

    [Fact]
    public void Receipts_are_printed_and_listed_on_their_bank_deposit()
    {
        var manager = new AccountsReceivableManager();
        var first = manager.UpdateReceipt(NewReceipt("I27G", 150, 27001, ""), "I27");
        var second = manager.UpdateReceipt(NewReceipt("I27G", 160, 27001, ""), "I27");
        var ids = new[] { first, second }.Select(t => manager.SearchCashReceiptsByTranNo("I27G", t, 1).Receipt[0].csr_id).ToArray();

        var printed = manager.PrintSelectedReceipts("I27G", string.Join(",", ids), 27500, "I27", "PRINT", "").FormData;
        Assert.Equal(new[] { 27500, 27500, 27501, 27501 }, printed.Rows.Cast<DataRow>().Select(r => (int)r["receipt_no"]));
        Assert.Equal("COPY", manager.PrintReceiptCopy("I27G", second, "I27").FormData.Rows[0]["copy"]);
        Assert.Equal(160m, manager.PrintReceipt("I27G", second, "", "I27", "SINGLE").FormData.Rows[0]["amount"]);

        _server.Execute("insert into Bank_Deposit_Listings (bdl_id, bdl_bank_no, bdl_date) values (27001, 'I27G', '2024-09-01')");
        _server.Execute($"update Receipt set csr_bdl_id = 27001 where csr_id in ({string.Join(",", ids)})");
        Assert.Contains(27001, manager.SearchBankDepositListings(1000, true).Rows.Cast<DataRow>().Select(r => (int)r["bdl_id"]));
        Assert.Equal(310m, Convert.ToDecimal(manager.GetBankDepositListing(27001).Rows[0]["bdl_amount"]));
        Assert.Equal(2, manager.SearchCashReceiptsByBankDepositListingId(27001, 10).Receipt.Count);
        manager.UpdateBankDepositListingFolioNo(27001, 27555, "I27");
        Assert.DoesNotContain(27001, manager.SearchBankDepositListings(1000, true).Rows.Cast<DataRow>().Select(r => (int)r["bdl_id"]));
        Assert.Throws<ServiceException>(() => manager.UpdateBankDepositListingFolioNo(27999, 1, "I27"));
    }

    [Fact]
    public void Direct_debit_receipts_go_into_a_run_whose_file_is_made_once()
    {
        var manager = new AccountsReceivableManager();
        var transNo = manager.UpdateReceipt(NewReceipt("Z7", 140, 27001, "", "D"), "I27");
        var id = manager.SearchCashReceiptsByTranNo("Z7", transNo, 1).Receipt[0].csr_id;
        var bank = "";
        manager.GenerateDirectDebitsForReceipts(id.ToString(), "I27", ref bank, out var run, out var processed);
        Assert.Equal("Z7", bank);
        Assert.Equal(1, processed);
        Assert.Throws<ServiceException>(() => manager.GenerateDirectDebitsForReceipts(id.ToString(), "I27", ref bank, out run, out processed));

        var file = manager.GenerateDirectDebitsFile(run, "Z7", "I27", false, out var error);
        Assert.Equal("", error);
        Assert.Equal("999", file.Tables[0].Rows[0]["account_no"]);
        Assert.Equal(140m, Convert.ToDecimal(file.Tables[1].Rows[0]["total"]));
        Assert.Null(manager.GenerateDirectDebitsFile(run, "Z7", "I27", false, out error));
        Assert.Contains("already been generated", error);
        Assert.NotNull(manager.GenerateDirectDebitsFile(run, "Z7", "I27", true, out error));
    }
}
