using System;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Assets;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>The asset register through AssetManager: assets with their purchases and sales, searches, depreciation.</summary>
[Collection("database")]
public class AssetTests
{
    private readonly SqlServerFixture _server;

    public AssetTests(SqlServerFixture server)
    {
        _server = server;
        _server.Execute("insert or replace into Parameters (Par_Type, Par_Code, Par_Date, Par_Num2, Par_Num3) values ('00', 'YBD', '2024-07-01', 3, 12)");
        _server.Execute("insert or replace into Parameters (Par_Type, Par_Code, Par_Descript) values ('AT', 'I27PC', 'Computers')");
    }

    private static AssetsDataSet NewAsset(string assetNo, string desc, string parent = null)
    {
        var ds = new AssetsDataSet();
        var a = ds.Assets.NewAssetsRow();
        a.as_ID = 0; a.as_act_date = DateTime.Now; a.as_act_usr = "I27"; a.as_asset_no = assetNo; a.as_desc = desc; a.as_sdesc = desc;
        a.as_bc_no = ""; a.as_co = "I27"; a.as_dep_meth = "SL"; a.as_dep_rate = 25; a.as_ins_policy = ""; a.as_location = "I27L";
        a.as_min_dep_v = 0; a.as_model_no = ""; a.as_part_no = ""; a.as_policy_details = ""; a.as_reg_no = ""; a.as_serial_no = assetNo;
        a.as_type = "I27PC"; a.as_warranty = ""; a.as_as_gl_acct = "1500"; a.as_dep_gl_acct = "1510";
        if (parent != null) a.as_parent = parent;
        ds.Assets.AddAssetsRow(a);
        return ds;
    }

    [Fact]
    public void An_asset_is_saved_with_its_purchase_and_sale_and_a_stale_change_is_refused()
    {
        var manager = new AssetManager();
        var assetNo = manager.GetNextAssetNo("I27");
        Assert.StartsWith("I27", assetNo);
        Assert.NotEqual(assetNo, manager.GetNextAssetNo("I27"));

        var ds = NewAsset(assetNo, "Laptop computer");
        ds.Purchase.AddPurchaseRow(DateTime.Now, "I27", "", 0, new DateTime(2024, 8, 1), "Shop", 2400m);
        ds.Sale.AddSaleRow(1200m, DateTime.Now, "I27", "", 2400m, 0, 0m, -300m, new DateTime(2025, 1, 1), 900m, "Buyer");
        manager.UpdateAssetAndPurchaseAndDisposal(ds);

        var saved = manager.GetAsset(assetNo);
        var asset = Assert.Single(saved.Assets);
        // The purchase is keyed by the new asset's id, the sale by the asset number.
        Assert.Equal(asset.as_ID, Assert.Single(saved.Purchase).asp_id);
        Assert.Equal(assetNo, Assert.Single(saved.Sale).ass_asset_no);
        Assert.Equal("Laptop computer", manager.ValidateAssetNo(assetNo));

        saved.Assets[0].as_desc = "Laptop";
        manager.UpdateAsset(saved);
        Assert.Equal("Laptop", manager.GetAsset(asset.as_ID).Assets[0].as_desc);
        // An action date other than the stored one (another user saved in between) is refused.
        saved.Assets[0].as_act_date = saved.Assets[0].as_act_date.AddMinutes(-1);
        var e = Assert.Throws<ServiceException>(() => manager.UpdateAsset(saved));
        Assert.Contains("changed or deleted by another user", e.InnerException.Message);
    }

    [Fact]
    public void Assets_are_found_by_their_fields_with_their_children_and_control_totals()
    {
        var manager = new AssetManager();
        manager.UpdateAsset(NewAsset("I27-S1", "Server rack"));
        manager.UpdateAsset(NewAsset("I27-S2", "Rack switch", "I27-S1"));
        manager.UpdateAsset(NewAsset("I27-S3", "Rack shelf", "I27-S1"));
        var purchase = new AssetsDataSet();
        purchase.Purchase.AddPurchaseRow(DateTime.Now, "I27", "I27-S1", 0, new DateTime(2024, 8, 1), "Shop", 5000m);
        manager.UpdateAssetPurchase(purchase);

        Assert.Equal(new[] { "I27-S2", "I27-S3" }, manager.SearchByDesc("rack s", 10).Assets.Select(a => a.as_asset_no));
        Assert.Equal(3, manager.SearchByAssetNo("I27-S", 10).Assets.Count);
        Assert.Single(manager.SearchByAssetNo("I27-S", 1).Assets);
        Assert.Equal(new[] { "I27-S2", "I27-S3" }, manager.GetChildren("I27-S1", 10).Assets.Select(a => a.as_asset_no));
        Assert.Empty(manager.GetAsset("I27-NONE").Assets);

        var control = Assert.Single(manager.GetAssetControl("I27-S1", 10).Control.Rows.Cast<System.Data.DataRow>());
        Assert.Equal(5000m, Convert.ToDecimal(control["asc_cost"]));
        Assert.Equal("Computers", manager.ValidateType("I27PC"));
        Assert.Null(manager.ValidateLocation("I27-NOWHERE"));
    }

    [Fact]
    public void Depreciation_is_read_with_the_asset_and_a_date_before_the_current_period_is_a_prior_period_posting()
    {
        var manager = new AssetManager();
        manager.UpdateAsset(NewAsset("I27-D1", "Desk"));
        _server.Execute("insert into Asset_dep (asd_asset_no, asd_date, asd_dep, asd_jrnl_no, asd_pno, asd_ybd) values " +
            "('I27-D1', '2024-07-31', 100, 'AJ1', 1, '2024-07-01'), ('I27-D1', '2024-08-31', 100, 'AJ2', 2, '2024-07-01')");

        var all = manager.GetAssetPurchasesSalesAndDepreciations("I27-D1");
        Assert.Equal(new[] { "AJ2", "AJ1" }, all.Depreciation.Select(d => d.asd_jrnl_no));
        Assert.Single(manager.GetDepTrans("I27-D1", 1).Depreciation);

        // The current period (00-YBD) is the third of the year beginning 1 July 2024: September.
        Assert.True(manager.IsAssetDepreciationPostedToPriorPeriod(new DateTime(2024, 8, 31), DateTime.Today));
        Assert.False(manager.IsAssetDepreciationPostedToPriorPeriod(new DateTime(2024, 9, 30), DateTime.Today));
    }
}
