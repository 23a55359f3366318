using System;
using System.Collections.Generic;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.GeneralLedger;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>GeneralLedger: a bank statement imported and reconciled with the cash book, through BankRecManager.</summary>
[Collection("database")]
public class BankRecTests
{
    public BankRecTests(SqlServerFixture db)
    {
        TestRows.Globals(db);
        db.Execute("insert or ignore into Bank (bk_bank, bk_name) values ('8I', 'I28 General')");
        db.Execute("insert or ignore into Chart (gl_acct_no, gl_descript, gl_co, gl_bank) values ('I28-1000', 'I28 bank', '8', '8I'), ('I28-4100', 'I28 fees', '8', '')");
        db.Execute("insert or replace into Parameters (Par_Type, Par_Code, Par_Descript, Par_Acct1, par_details7) values ('GS', '8', 'GST', 'I28-2100', 'I28-2110')");
        db.Execute("insert or ignore into Chart (gl_acct_no, gl_descript, gl_co) values ('I28-2100', 'I28 GST', '8')");
    }

    private static GLBankRecDataSet.GL_Bank_Statement_ItemDataTable Statement()
    {
        var items = new GLBankRecDataSet.GL_Bank_Statement_ItemDataTable();
        foreach (var (date, amount, description) in new[] { ("2026-12-01", "110.00", "I28 deposit"), ("2026-12-02", "-40.00", "I28 fee & charge") })
        {
            var row = TestRows.Blank(items.NewGL_Bank_Statement_ItemRow());
            row.bsit_id = items.Count + 1; row.bsit_head_id = 0; row.bsit_transaction_date = date; row.bsit_amount = amount; row.bsit_description = description;
            row.Setbsit_rec_dateNull(); row.w_import_item = "Y";
            items.AddGL_Bank_Statement_ItemRow(row);
        }
        return items;
    }

    [Fact]
    public void A_statement_is_imported_once_and_reconciled_with_the_cash_book()
    {
        var bankRec = new BankRecManager();
        var head = bankRec.UploadBankStatement(DateTime.Today, new DateTime(2026, 12, 2), "8I", "", "dec.csv", "I28", Statement());
        var again = new GLBankRecDataSet();
        foreach (var row in Statement()) again.GL_Bank_Statement_Item.ImportRow(row);
        Assert.All(bankRec.CheckBankStatementItemsForDuplicates("8I", again).GL_Bank_Statement_Item, i => Assert.Equal("N", i.w_import_item));

        // A receipt of 110 with 10 GST posted through the GL, and a bank fee brought forward.
        var receipt = bankRec.AddItem("8I", "I28R", "", new DateTime(2026, 12, 1), "I28 receipt", 110m, 10m, "I28-4100", "C", TestRows.Ybd, 1, "I28", null, "TI").Value;
        bankRec.BringForward("8I", "I28BF", "", "I28 fee", "BF", new DateTime(2026, 12, 2), -40m);
        var unreconciled = bankRec.GetUnreconciledItems("8I", 0);
        Assert.Equal(2, unreconciled.GL_Bank_Statement_Item.Count(i => i.bsit_head_id == head));
        Assert.Equal(new[] { 110m, -40m }, unreconciled.UnRecdItems.Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToDecimal(r["glb_amount"])));

        var match = bankRec.GetReconciliationQuickMatch("8I");
        Assert.Contains(match, m => m.glb_id == receipt);
        var fee = match.Single(m => m.glb_id != receipt);
        Assert.Contains("do not balance", Assert.Throws<ServiceException>(() => bankRec.Reconcile(new List<int> { fee.bsit_id }, new List<int> { receipt }, "I28")).InnerException.Message);
        bankRec.Reconcile(match, "I28", "DEC");
        Assert.Equal(70m, bankRec.GetReconciledTotal("8I"));
        Assert.Equal(0m, bankRec.GetUnreconciledTotal("8I"));

        var released = bankRec.Unreconcile(fee.bsit_id, null, "I28");
        Assert.Equal(new[] { fee.glb_id }, released.BankRecIds);
        var report = bankRec.PrintBankReconciliation("8I", "C", new DateTime(2026, 12, 31), "C", 6, "I28").FormData.Rows[0];
        Assert.Equal(-40m, Convert.ToDecimal(report["unreconciled_total"]));
        Assert.Equal(110m, Convert.ToDecimal(report["cash_book_balance"]));
        Assert.Throws<ServiceException>(() => bankRec.UploadBankStatement(DateTime.Today, DateTime.Today, "ZZ", "", "", "I28", Statement()));
    }
}
