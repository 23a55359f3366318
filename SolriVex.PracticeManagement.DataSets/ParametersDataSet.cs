using System;

namespace SolriVex.PracticeManagement.DataSets.DefaultValuesExtensions
{
    /// <summary>
    /// Default values of a new parameter row. Every column that ParametersManager.UpdateParameters
    /// reads through a typed property gets a value, so a caller may set only the fields it knows.
    /// Par_Date stays null: the update sends DBNull for it.
    /// </summary>
    public static class ParametersDefaults
    {
        public static void SetDefaults(this ParametersDataSet.ParametersRow row)
        {
            row.Par_Acct1 = "";
            row.par_act_date = DateTime.Now;
            row.par_act_usr = "";
            row.Par_Code = "";
            row.Par_Descript = "";
            row.par_details_1 = "";
            row.par_details_2 = "";
            row.par_details_3 = "";
            row.par_details_4 = "";
            row.par_details7 = "";
            row.Par_Flag = "";
            row.Par_ID = 0;
            row.Par_Num1 = 0;
            row.Par_Num2 = 0;
            row.Par_Num3 = 0;
            row.Par_parent = "";
            row.Par_Type = "";
            row.par_visible = "";
            row.par_tree_parent = "";
        }
    }
}
