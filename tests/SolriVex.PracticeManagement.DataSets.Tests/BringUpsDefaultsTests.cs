using System.Linq;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.DataSets.DefaultValuesExtensions;
using Xunit;

public class BringUpsDefaultsTests
{
    // A new bring-up row must carry a value in every column the update procedure reads through
    // a typed property, and keep the two dates the update sends as DBNull empty.
    [Fact]
    public void SetDefaults_FillsEverySavedColumnAndLeavesTheNullableDatesEmpty()
    {
        var table = new BringUpsDataSet().To_Do_List;
        var row = table.NewTo_Do_ListRow();

        row.SetDefaults();

        var nullable = new[] { "tdl_orig_limit_date", "tdl_reminder_datetime", "tdl_item_no" };
        var saved = new[] { "tdl_act_date", "tdl_act_user", "tdl_client_web_access", "tdl_details", "tdl_est_time",
            "tdl_limit_date", "tdl_nxt_act", "tdl_nxt_task", "tdl_officer", "tdl_ol_ref", "tdl_orig_officer",
            "tdl_override_template", "tdl_owner", "tdl_priority", "tdl_ref_ind", "tdl_ref_no", "tdl_reminder_flag" };
        Assert.Empty(saved.Where(c => row.IsNull(c)));
        Assert.True(nullable.All(c => row.IsNull(c)));
        Assert.Equal("N", row.tdl_reminder_flag);
        Assert.Equal("N", row.tdl_client_web_access);
    }
}
