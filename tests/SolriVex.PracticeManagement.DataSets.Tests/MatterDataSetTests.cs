using System;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.DataSets.DefaultValuesExtensions;
using Xunit;

public class MatterDataSetTests
{
    // SetDefaults resets every column: typed reads no longer throw, and the dates the callers test for null are null.
    [Fact]
    public void SetDefaultsResetsEveryColumn()
    {
        var row = new MatterDataSet().Matters.NewMattersRow();
        row.cma_desc = "old";
        row.cma_date_cl = DateTime.Today;

        row.SetDefaults();

        Assert.Equal(("", 0, 0m), (row.cma_desc, row.cma_matter, row.cma_wip_limit));
        Assert.True(row.cma_act_date > DateTime.Now.AddMinutes(-1));
        Assert.True(row.Iscma_date_clNull());
        Assert.True(row.Iscma_date_opNull());
    }
}
