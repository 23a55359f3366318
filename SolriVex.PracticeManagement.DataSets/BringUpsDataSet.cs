using System;

namespace SolriVex.PracticeManagement.DataSets.DefaultValuesExtensions
{
    /// <summary>
    /// Default values of a new bring-up row. Every column that BringUpsManager.UpdateBringUps
    /// reads through a typed property gets a value, so a caller may set only the fields it knows.
    /// The original limit date and the reminder time stay null: the update sends DBNull for them.
    /// </summary>
    public static class BringUpsDefaults
    {
        public static void SetDefaults(this BringUpsDataSet.To_Do_ListRow row)
        {
            row.tdl_act_date = DateTime.Now;
            row.tdl_act_user = "";
            row.tdl_client_web_access = "N";
            row.tdl_details = "";
            row.tdl_est_time = 0;
            row.tdl_limit_date = DateTime.Today;
            row.tdl_nxt_act = "";
            row.tdl_nxt_task = "";
            row.tdl_officer = "";
            row.tdl_ol_ref = "";
            row.tdl_orig_officer = "";
            row.tdl_override_template = "";
            row.tdl_owner = "";
            row.tdl_priority = 0;
            row.tdl_ref_ind = "";
            row.tdl_ref_no = "";
            row.tdl_reminder_flag = "N";
        }
    }
}
