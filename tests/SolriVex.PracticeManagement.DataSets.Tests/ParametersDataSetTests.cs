using System.Linq;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.DataSets.DefaultValuesExtensions;
using Xunit;

public class ParametersDataSetTests
{
    // A new parameter row must carry a value in every column the update procedure reads through
    // a typed property, and keep Par_Date, which the update sends as DBNull, empty.
    [Fact]
    public void SetDefaults_FillsEverySavedColumnAndLeavesParDateEmpty()
    {
        var row = new ParametersDataSet().Parameters.NewParametersRow();

        row.SetDefaults();

        var saved = new[] { "Par_Acct1", "par_act_date", "par_act_usr", "Par_Code", "Par_Descript", "par_details_1",
            "par_details_2", "par_details_3", "par_details_4", "par_details7", "Par_Flag", "Par_ID", "Par_Num1",
            "Par_Num2", "Par_Num3", "Par_parent", "Par_Type", "par_visible", "par_tree_parent" };
        Assert.Empty(saved.Where(c => row.IsNull(c)));
        Assert.True(row.IsPar_DateNull());
    }
}
