using System;
using System.Data;
using System.IO;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Accounting;
using SolriVex.PracticeManagement.ApplicationService.Accounting.NZ_WithholdingTax;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>Trust accounting through TrustManager and InvestmentManager: requisitions, cleared funds, journals, transfers, investments.</summary>
[Collection("database")]
public class TrustTests
{
    private readonly SqlServerFixture _server;

    public TrustTests(SqlServerFixture server)
    {
        _server = server;
        AccountingData.Setup(server);
    }

    /// <summary>A matter of I27CL1 (person responsible I27, trust bank I27T) holding held in trust.</summary>
    private void TrustMatter(int matter, decimal held)
    {
        _server.Execute("insert or ignore into Matter (cma_matter, cma_desc, cma_client, cma_ppl, cma_trt_bank) values (@m, 'Trust', 'I27CL1', 'I27T', 'I27T')", ("@m", matter));
        _server.Execute("insert into Trust_History (mt_matter, mt_amount, mt_bnk_no, mt_fund_no, mt_date, mt_jrnl_no) values (@m, @a, 'I27T', '', '2024-09-01', '')", ("@m", matter), ("@a", -held));
    }

    [Fact]
    public void A_requisition_is_made_found_printed_and_deleted()
    {
        TrustMatter(27301, 1000);
        var manager = new TrustManager();
        var ds = manager.GetNewRequisitionRecord();
        var row = ds.Requisition[0];
        row.tr_matter_no = 27301; row.tr_amount = 200; row.tr_act_user = "I27REQ"; row.tr_payee = "Jane"; row.tr_person_id = "I27CL1"; row.tr_bank_no = "I27T";
        manager.UpdateRequisition(ds, 27777);

        var saved = manager.GetRequisition(row.tr_voucher_no).Requisition.Single();
        Assert.Equal("Outstanding", saved.wt_status);
        Assert.Equal(-1000m, saved.cmac_trt_tot);
        Assert.Equal(new[] { row.tr_voucher_no }, manager.SearchRequisitionsByRequisitioner("I27REQ", "O", 10).Requisition.Select(r => r.tr_voucher_no));
        Assert.Single(manager.SearchRequisitionsByMatterNo(27301, "", 10).Requisition);
        Assert.Empty(manager.SearchRequisitionsByMatterNo(27301, "P", 10).Requisition);
        Assert.Equal("Jane ANZ 012000 999", manager.PrintRequisitions(row.tr_voucher_no.ToString()).FormData.Rows[0]["bank_details"]);
        Assert.Equal(27777, Convert.ToInt32(AccountingData.Scalar(_server, $"select tr_folio_no from Requisition where tr_voucher_no = {row.tr_voucher_no}")));

        var delete = new DeleteDataSet();
        delete.Delete.AddDeleteRow(row.tr_voucher_no, saved.tr_act_date.AddMinutes(-1), "I27");
        Assert.Throws<ServiceException>(() => manager.DeleteRequisitions(delete));
        delete.Delete[0].act_date = saved.tr_act_date;
        manager.DeleteRequisitions(delete);
        Assert.Throws<ServiceException>(() => manager.GetRequisition(row.tr_voucher_no));
    }

    [Fact]
    public void Controlled_funds_hold_back_the_cleared_balance_until_they_are_cleared()
    {
        TrustMatter(27302, 1000);
        _server.Execute("insert into Trust_Control values (27302, '', 400, '2030-01-01')");
        var manager = new TrustManager();
        manager.GetClearedBalance(27302, "", out var balance, out var cleared);
        Assert.Equal(-1000m, balance);
        Assert.Equal(-600m, cleared);
        Assert.True(manager.GetMessagesIfNotEnoughFundsInTrust("I27T", 700, 27302, "", out var warning, out var error));
        Assert.Contains("Only 600", warning);
        Assert.False(manager.GetMessagesIfNotEnoughFundsInTrust("I27T", 1700, 27302, "", out warning, out error));
        Assert.Contains("not enough funds", error);

        // Another clearance date than the one read is refused.
        Assert.Throws<ServiceException>(() => manager.FundClearance("CLEAR", 27302, "", 0, 0, new DateTime(2029, 1, 1)));
        manager.FundClearance("UPDATE", new[] { 27302 }, new[] { "" }, 0, new[] { -100m }, new[] { new DateTime(2030, 1, 1) });
        manager.GetClearedBalance(27302, "", out balance, out cleared);
        Assert.Equal(-700m, cleared);
        manager.FundClearance("CLEAR", 27302, "", 0, 0, new DateTime(2030, 1, 1));
        manager.GetClearedBalance(27302, "", out balance, out cleared);
        Assert.Equal(-1000m, cleared);
    }

    [Fact]
    public void A_trust_journal_moves_money_between_matters_but_cannot_overdraw_one()
    {
        TrustMatter(27303, 500);
        TrustMatter(27304, 0);
        _server.Execute("insert or replace into Parameters (Par_Type, Par_Code, par_details7) values ('00', 'TRUST_NAR', 'from [MatterNo] [ClientName]')");
        var manager = new TrustManager();
        var journal = Journal((27303, 150m), (27304, -150m));
        var journalNo = manager.SaveTrustJournal(journal, false);
        Assert.StartsWith("TJ", journalNo);
        var line = manager.SearchTrustHistoryByMatterNo(27304, new DateTime(2024, 1, 1)).History.Single(h => h.mt_jrnl_no == journalNo);
        Assert.Equal(-150m, line.mt_amount);
        Assert.Equal("Move from 27303 Jane Client", line.mt_nar);

        Assert.Throws<ServiceException>(() => manager.SaveTrustJournal(Journal((27304, 500m)), false));
        manager.SaveTrustJournal(Journal((27304, 500m)), true);
        manager.IncludeExcludeTrust("INCLUDE", line.mt_ID, "I27");
        Assert.Equal("I", manager.SearchTrustHistoryByMatterNo(27304, new DateTime(2024, 1, 1)).History.Single(h => h.mt_ID == line.mt_ID).mt_flag);
    }

    [Fact]
    public void A_trust_journal_whose_narrative_template_fills_the_narrative_is_saved()
    {
        TrustMatter(27308, 500);
        TrustMatter(27309, 0);
        _server.Execute("insert or replace into Parameters (Par_Type, Par_Code, par_details7) values ('00', 'TRUST_NAR', @t)", ("@t", "from [MatterNo] " + new string('x', 1030)));
        var manager = new TrustManager();
        var journalNo = manager.SaveTrustJournal(Journal((27308, 150m), (27309, -150m)), false);
        var line = manager.SearchTrustHistoryByMatterNo(27309, new DateTime(2024, 1, 1)).History.Single(h => h.mt_jrnl_no == journalNo);
        Assert.Equal(1024, line.mt_nar.Length);
        Assert.StartsWith(" from 27308 xxx", line.mt_nar);
    }

    private static MatterTrustFundsDataSet Journal(params (int Matter, decimal Amount)[] lines)
    {
        var ds = new MatterTrustFundsDataSet();
        foreach (var l in lines)
        {
            ds.History.AddHistoryRow(0, DateTime.Now, "I27", l.Amount, 0, 0, "I27T", DateTime.Today, DateTime.Today, "", "", "", "", "", "", 0, "",
                l.Matter, "", "", "Move", "", 3, "J", 0, "TJ", "J", 0, 0, DateTime.Today);
        }
        return ds;
    }

    [Fact]
    public void Bills_are_paid_by_transfers_from_trust()
    {
        TrustMatter(27305, 400);
        _server.Execute("insert into OpenItem (moi_matter, moi_ref_no, moi_date, moi_balance, moi_total_debits, moi_total_credits, moi_billing_entity) values " +
            "(27305, 'I27-T1', '2024-09-02', 300, 300, 0, 'I27CL1'), (27305, 'I27-T2', '2024-09-03', 250, 250, 0, 'I27CL1')");
        var manager = new TrustManager();
        var possible = manager.GetTrustTransfersByMatter(27305).PossibleTransfers;
        Assert.Equal(new[] { 300m, 250m }, possible.Select(p => p.wt_suggested_transfer));
        Assert.Contains(27305, manager.GetTrustTransfersByLawyer("I27T").PossibleTransfers.Select(p => p.wt_matter));

        Assert.Equal("", manager.GenerateTrustTransfers(possible, "I27"));
        Assert.Equal(0m, new DebtorsManager().GetInvoicesByInvoiceNo(27305, "I27-T1", 1).OpenItem.Single().moi_balance);
        // 100 left in trust: more is only warned about, and nothing is posted.
        var warning = manager.AmendTrustTransfer("I27", 27305, "I27-T2", 250, "Fees", 0, 0, 0, 0);
        Assert.Contains("more than the 100 held in trust", warning);
        Assert.Equal(250m, new DebtorsManager().GetInvoicesByInvoiceNo(27305, "I27-T2", 1).OpenItem.Single().moi_balance);
        Assert.Equal(100m, manager.GetTrustTransfersAll().PossibleTransfers.Single(p => p.wt_matter == 27305).wt_suggested_transfer);
    }

    [Fact]
    public void Investments_take_a_journal_are_found_and_give_their_statement_and_withholding_certificates()
    {
        TrustMatter(27306, 0);
        _server.Execute("insert or replace into Parameters (Par_Type, Par_Code, Par_Acct1, par_details_1) values ('00', 'NZWT', 'I27FIRM', '002')");
        _server.Execute("insert or ignore into Client (cm_client_no, cm_name, cm_tax_file_no, cm_bus_phone, cm_rstreet_name1, cm_rsuburb) values " +
            "('I27FIRM', 'Law Firm', '123456789', '09 555', '1 Queen St', 'Auckland'), ('I27NZ', 'Kiri', '987654321', '', '2 Main Rd', 'Wellington')");
        _server.Execute("insert or ignore into Matter (cma_matter, cma_desc, cma_client) values (27307, 'Estate', 'I27NZ')");
        _server.Execute("insert into Investments (cmi_matter, cmi_min, cmi_person, cmi_date_inv, cmi_mat_date, cmi_type, cmic_amount, cmi_other_investor) values " +
            "(27307, 1, 'I27CR1', '2024-08-01', '2031-08-01', 'O', 0, 'I27 Uncle'), (27307, 2, 'I27CR1', '2024-09-01', '2032-09-01', 'O', 0, '')");
        var manager = new InvestmentManager();
        var journal = new InvestmentRegisterDataSet();
        foreach (var (min, amount, type) in new[] { (1, 5000m, "D"), (1, 200m, "IR"), (1, -66m, "RW"), (2, 3000m, "D") })
        {
            journal.History.AddHistoryRow(DateTime.Now, "I27", amount, 0, "", 0, "", DateTime.Today, "", "", type, 0, "", 27307, min, 3, "", "R", type, DateTime.Today);
        }
        Assert.StartsWith("IJ", manager.SaveInvestmentJournal(journal));

        var trust = new TrustManager();
        var investments = trust.GetInvestmentsByMatter(27307, 10).Investments;
        Assert.Equal(new[] { 5134m, 3000m }, investments.Select(i => i.cmic_amount));
        Assert.Single(trust.GetInvestmentsByOtherInvestor("I27 Unc", 10).Investments);
        Assert.Single(trust.GetInvestmentsByMaturityDate(new DateTime(2032, 1, 1), 100).Investments.Where(i => i.cmi_matter == 27307));
        var statement = manager.PrintInvestmentStatement(investments[0].cmi_id).FormData;
        Assert.Equal(5134m, Convert.ToDecimal(statement.Rows[2]["balance"]));
        var deposit = Convert.ToInt32(AccountingData.Scalar(_server, "select cmih_ID from Investment_History where cmih_matter = 27307 and cmih_min = 1 and cmih_tr_type = 'D'"));
        manager.IncludeExcludeInvestment("EXCLUDE", deposit, "I27");
        Assert.Equal(2, manager.PrintInvestmentStatement(investments[0].cmi_id).FormData.Rows.Count);
        Assert.Throws<ServiceException>(() => manager.UpdateTransaction("UPDATE", 0, "None", DateTime.Today, "I27"));

        var report = (NZ_WT_DataSet)manager.GenerateNZ_RWT_Report(false, DateTime.Today.AddDays(-1), DateTime.Today, "Ann", false);
        var certificate = report.RWT_Certificate_Details_New.Single(c => c.Matter_No == "27307");
        Assert.Equal("200.00", certificate.Gross_Interest);
        Assert.Equal("66.00", certificate.IPS_Withheld);
        var writer = new NZ_WT_Writer_Resident(new NZ_WT_Utils());
        Assert.True(writer.CanWrite(report, out _));
        var stream = new MemoryStream();
        using (var streamWriter = new StreamWriter(stream)) { writer.WriteContent(report, streamWriter, ","); }
        Assert.StartsWith("HDR,123456789,", System.Text.Encoding.UTF8.GetString(stream.ToArray()));
        Assert.Throws<ServiceException>(() => manager.GenerateNZ_NRWT_Report(false, DateTime.Today.AddDays(-1), DateTime.Today, "Ann", false));
    }
}
