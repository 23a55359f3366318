using System;
using System.Data;

namespace SolriVex.PracticeManagement.DataSets.DefaultValuesExtensions
{
    /// <summary>
    /// Defaults of the typed rows that the managers create new. Entity, folio and matter rows: every
    /// column is reset to its type's default ("", 0, false, the current time), except the columns that
    /// the callers test with IsXNull, which are reset to null.
    /// </summary>
    public static class DefaultValues
    {
        /// <summary>
        /// Default values of a new bring-up row. Every column that BringUpsManager.UpdateBringUps
        /// reads through a typed property gets a value, so a caller may set only the fields it knows.
        /// The original limit date and the reminder time stay null: the update sends DBNull for them.
        /// </summary>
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

        /// <summary>
        /// Default values of a new parameter row. Every column that ParametersManager.UpdateParameters
        /// reads through a typed property gets a value, so a caller may set only the fields it knows.
        /// Par_Date stays null: the update sends DBNull for it.
        /// </summary>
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

        public static void SetDefaults(this EntityDetailsDataSet.EntityRow row)
        {
            var t = (EntityDetailsDataSet.EntityDataTable)row.Table;
            Reset(row, t.cm_dob1Column, t.cm_dod1Column, t.cm_verified_dateColumn);
        }

        /// <summary>
        /// Besides the type defaults, the one-letter codes and the version start as the DMS model's
        /// own defaults (Folio.SetDefaults), so that a new folio converted to the model validates.
        /// </summary>
        public static void SetDefaults(this FoliosDataSet.FoliosRow row)
        {
            var t = (FoliosDataSet.FoliosDataTable)row.Table;
            Reset(row, t.mfo_based_on_fol_noColumn, t.mfo_date_destroyedColumn, t.mfo_date_disclosedColumn, t.mfo_date_srColumn,
                t.mfo_date_trfColumn, t.mfo_part_noColumn, t.mfo_ret_dateColumn, t.wt_summaryColumn);
            row.mfo_file_ind = "M";
            row.mfo_reg_type = "I";
            row.mfo_retention_type = "U";
            row.mfo_orig_fol = "Y";
            row.mfo_ver_no = 1;
        }

        public static void SetDefaults(this MatterDataSet.MattersRow row)
        {
            var t = (MatterDataSet.MattersDataTable)row.Table;
            Reset(row, t.cma_account_toColumn, t.cma_bill_entityColumn, t.cma_bill_freqColumn, t.cma_contact_idColumn, t.cma_date_clColumn,
                t.cma_date_opColumn, t.cma_dd_dateColumn, t.cma_dd_last_pay_dateColumn, t.cma_dd_notice_dateColumn, t.cma_destroy_dateColumn,
                t.cma_destroy_date_actualColumn, t.cma_est_bill_dateColumn, t.cma_fee_basisColumn, t.cma_int_dateColumn, t.cma_limit_dateColumn,
                t.cma_paralegalColumn, t.cma_plan_dateColumn, t.cma_quantumColumn, t.cma_retainColumn, t.cma_review_dateColumn,
                t.cma_security_typeColumn);
        }

        /// <summary>Read-only and auto-increment columns keep their values.</summary>
        internal static void Reset(DataRow row, params DataColumn[] nullColumns)
        {
            foreach (DataColumn column in row.Table.Columns)
            {
                if (column.ReadOnly || column.AutoIncrement) continue;
                row[column] = Array.IndexOf(nullColumns, column) >= 0 ? DBNull.Value : DefaultOf(column.DataType);
            }
        }

        private static object DefaultOf(Type type)
        {
            if (type == typeof(string)) return "";
            if (type == typeof(DateTime)) return DateTime.Now;
            if (type == typeof(bool)) return false;
            if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(0, type);
            return DBNull.Value;
        }
    }
}
