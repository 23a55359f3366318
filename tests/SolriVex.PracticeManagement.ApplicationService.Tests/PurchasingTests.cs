using System;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Purchasing;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>Purchasing: purchase orders with their lines and receipts, searched and printed, through PurchasingManager.</summary>
[Collection("database")]
public class PurchasingTests
{
    public PurchasingTests(SqlServerFixture db)
    {
        db.Execute("insert or ignore into Client (cm_client_no, cm_name) values ('I28SUP', 'I28 Stationers')");
    }

    private static void Line(PurchaseOrdersDataSet ds, string details, string quantity, string cost)
    {
        var line = TestRows.Blank(ds.Purchase_Order_Lines.NewPurchase_Order_LinesRow());
        line.pol_id = "0"; line.pol_po_id = 0; line.pol_class = "I28STAT"; line.pol_details = details; line.pol_qty_ordered = quantity;
        line.pol_unit_cost = cost; line.pol_total_cost = (decimal.Parse(quantity) * decimal.Parse(cost)).ToString(); line.pol_matter = "28020";
        ds.Purchase_Order_Lines.AddPurchase_Order_LinesRow(line);
    }

    [Fact]
    public void An_order_is_saved_with_its_lines_received_searched_printed_and_deleted()
    {
        var purchasing = new PurchasingManager();
        var ds = new PurchaseOrdersDataSet();
        var order = TestRows.Blank(ds.Purchase_Orders.NewPurchase_OrdersRow());
        order.po_date = "2026-12-01"; order.po_provider = "I28SUP"; order.po_status = "O"; order.po_ordered_userid = "I28";
        order.Setpo_matterNull(); order.Setpo_gl_acct_noNull(); order.Setpo_date_requiredNull(); order.Setpo_invoice_dateNull(); order.Setpo_escalated_dateNull();
        ds.Purchase_Orders.AddPurchase_OrdersRow(order);
        Line(ds, "Paper", "10", "5.50");
        Line(ds, "Toner", "2", "80");
        var id = purchasing.SavePurchaseOrder(ds, "I28");

        var lines = purchasing.GetPurchaseOrderLines(id).Purchase_Order_Lines;
        Assert.Equal(new[] { "Paper", "Toner" }, lines.Select(l => l.pol_details));
        var receipts = new PurchaseOrdersDataSet();
        var receipt = TestRows.Blank(receipts.Purchase_Order_Receipts.NewPurchase_Order_ReceiptsRow());
        receipt.por_po_id = id; receipt.por_pol_id = lines[0].pol_id; receipt.por_date = "2026-12-05"; receipt.por_qty_received = "10"; receipt.por_act_user = "I28";
        receipts.Purchase_Order_Receipts.AddPurchase_Order_ReceiptsRow(receipt);
        purchasing.SavePurchaseOrder(receipts, "I28");
        Assert.Single(purchasing.GetPurchaseOrderReceiptsByOrder(id).Purchase_Order_Receipts);
        Assert.Equal("Toner", purchasing.GetPurchaseOrderLines(id, true).Purchase_Order_Lines.Single().pol_details);

        var found = purchasing.SearchByCategory("I28STAT", new DateTime(2026, 1, 1), "N", 10).Purchase_OrderSearch;
        Assert.Equal(215m, Convert.ToDecimal(found.Rows.Cast<System.Data.DataRow>().Single()["po_total_cost"]));
        Assert.Single(purchasing.SearchByMatter(28020, new DateTime(2026, 1, 1), "N", 10).Purchase_OrderSearch);
        Assert.Empty(purchasing.SearchByIdAndEntity(id, "I28OTHER").Purchase_OrderSearch);
        var print = purchasing.GeneratePurchaseOrder(id.ToString(), "I28").FormData;
        Assert.Equal(new[] { "I28 Stationers", "I28 Stationers" }, print.Rows.Cast<System.Data.DataRow>().Select(r => r["provider_name"]));

        var read = purchasing.GetPurchaseOrder(id);
        read.Purchase_Orders[0].po_status = "C";
        purchasing.SavePurchaseOrder(read, "I28");
        Assert.Empty(purchasing.SearchByEntity("I28SUP", new DateTime(2026, 1, 1), "N", 10).Purchase_OrderSearch);
        read.Purchase_Orders[0].po_act_date = TestRows.OldActDate;
        Assert.Throws<ServiceException>(() => purchasing.SavePurchaseOrder(read, "I28"));

        var delete = new DeleteDataSet();
        delete.Delete.AddDeleteRow(id, DateTime.Parse(purchasing.GetPurchaseOrder(id).Purchase_Orders[0].po_act_date), "I28");
        purchasing.DeletePurchaseOrders(delete);
        Assert.Throws<ServiceException>(() => purchasing.GetPurchaseOrder(id));
        Assert.Empty(purchasing.GetPurchaseOrderLines(id).Purchase_Order_Lines);
    }
}
