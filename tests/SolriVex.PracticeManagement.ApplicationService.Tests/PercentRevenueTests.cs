using System;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.PercentRevenue;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>PercentRevenue: a client's percentage matters and revenue records, billed and printed, through PercentRevenueManager.</summary>
[Collection("database")]
public class PercentRevenueTests
{
    public PercentRevenueTests(SqlServerFixture db)
    {
        TestRows.Globals(db);
        db.Execute("insert or ignore into Client (cm_client_no, cm_name) values ('I28CL', 'I28 Holdings')");
        db.Execute("insert or ignore into Matter (cma_matter, cma_client, cma_desc) values (28030, 'I28CL', 'Leasing'), (28031, 'I28CL', 'Recovery')");
    }

    private static PercentRevenueDataSet.Client_Matters_PCDataTable Matter(int matter, string client = "I28CL")
    {
        var table = new PercentRevenueDataSet.Client_Matters_PCDataTable();
        var row = TestRows.Blank(table.NewClient_Matters_PCRow());
        row.clp_id = "0"; row.clp_client_no = client; row.clp_matter_no = matter.ToString(); row.clp_pc = "12.5"; row.clp_start_date = "2026-07-01";
        row.Setclp_end_dateNull();
        table.AddClient_Matters_PCRow(row);
        return table;
    }

    [Fact]
    public void A_clients_percentage_matters_are_added_listed_and_changed()
    {
        var revenue = new PercentRevenueManager();
        revenue.UpdatePercentageMatter(Matter(28030));
        revenue.UpdatePercentageMatter(Matter(28031));

        Assert.Equal(2, Convert.ToInt32(revenue.GetPercentageRevenueClients().Rows.Cast<System.Data.DataRow>().Single(r => (string)r["cm_client_no"] == "I28CL")["matters"]));
        var matters = revenue.GetPercentageMattersByClient("I28CL").Rows.Cast<System.Data.DataRow>();
        Assert.Equal(new[] { "Leasing", "Recovery" }, matters.Select(r => r["cma_desc"]).Distinct());

        var one = revenue.GetPercentageMatterByID(Convert.ToInt32(matters.First()["clp_id"]));
        one[0].clp_pc = "15";
        revenue.UpdatePercentageMatter(one);
        Assert.Equal("15.0000", revenue.GetPercentageMatterByID(Convert.ToInt32(one[0].clp_id))[0].clp_pc);
        one[0].clp_act_date = TestRows.OldActDate;
        Assert.Throws<ServiceException>(() => revenue.UpdatePercentageMatter(one));
        Assert.Contains("does not exist", Assert.Throws<ServiceException>(() => revenue.UpdatePercentageMatter(Matter(28999))).InnerException.Message);
    }

    [Fact]
    public void A_revenue_record_is_billed_with_gst_once_printed_and_kept()
    {
        var revenue = new PercentRevenueManager();
        revenue.UpdatePercentageMatter(Matter(28030, "I28CL2"));
        foreach (var period in new[] { 5, 6 })
        {
            var table = new PercentRevenueDataSet.Client_RevenueDataTable();
            var row = TestRows.Blank(table.NewClient_RevenueRow());
            row.cr_id = "0"; row.cr_client_no = "I28CL2"; row.cr_pno = period.ToString(); row.cr_ybd = "2026-07-01"; row.cr_revenue = (period * 100).ToString();
            row.cr_adj_rev = "50"; row.Setcr_bill_dateNull(); row.Setcr_bill_printedNull();
            table.AddClient_RevenueRow(row);
            revenue.UpdateRevenueRecord(table);
        }
        var records = revenue.GetRevenueByClient("I28CL2", 2);
        var id = Convert.ToInt32(records.Rows[0]["cr_id"]);

        var billed = revenue.BillRevenueRecord("I28", id, "1").Tables[0].Rows[0];
        Assert.Equal(650m, billed["cr_bill_amount"]); // period 6: 600 + 50, GST 10%
        Assert.Equal(65m, billed["cr_bill_gst"]);
        Assert.Equal(715m, Convert.ToDecimal(revenue.PrintRevenueRecord(id).FormData.Rows[0]["cr_bill_total"]));
        Assert.Equal("Y", revenue.GetRevenueRecordByID(id)[0].cr_bill_printed);
        Assert.Throws<ServiceException>(() => revenue.BillRevenueRecord("I28", id, "1"));

        var delete = new DeleteDataSet();
        delete.Delete.AddDeleteRow(id, DateTime.Parse(revenue.GetRevenueRecordByID(id)[0].cr_act_date), "I28");
        Assert.Contains("billed", Assert.Throws<ServiceException>(() => revenue.DeleteRevenueRecord(delete)).InnerException.Message);
        var other = Convert.ToInt32(records.Rows[1]["cr_id"]);
        delete.Delete[0].id = other;
        delete.Delete[0].act_date = DateTime.Parse(revenue.GetRevenueRecordByID(other)[0].cr_act_date);
        revenue.DeleteRevenueRecord(delete);
        Assert.Empty(revenue.GetRevenueRecordByID(other));
    }
}
