/*
 * Builds the activity-code picker HTML and answers simple parameter lookups. GetActivityCodes
 * takes the session's activity codes, filtered by LoadActivityCodes for the matter's charge type
 * and scale. It then prunes hidden entries that have no children, removes header rows and renders
 * one button per remaining row, with first and last flags. The other methods query
 * ParametersManager directly, either for a whole parameter type or for one code's parent or
 * account value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Text;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.DataSets;

namespace ZenvaTra.ApplicationService
{
    public class ParameterService
    {
        internal static string GetActivityCodes(string cma_chg_type, string cma_scale)
        {
            StringBuilder html = new StringBuilder();

            var dataTable = LoadActivityCodes(cma_chg_type, cma_scale);

            #region Remove hidden activities that have no child activities.

            // A hidden row (par_visible not "Y", ignoring case) is kept only if some row names its
            // code as par_tree_parent. The rows are collected first because deleting them during
            // this enumeration would change the rows being walked.
            List<ParametersDataSet.ParametersRow> rowsToRemove = new List<ParametersDataSet.ParametersRow>();
            foreach (ParametersDataSet.ParametersRow row in dataTable.Where(r => string.Compare(r.par_visible, "Y", true) != 0))
            {
                if (dataTable.Any(r => string.Compare(r.par_tree_parent, row.Par_Code, true) == 0) == false)
                {
                    rowsToRemove.Add(row);
                }
            }

            foreach (ParametersDataSet.ParametersRow row in rowsToRemove)
            {
                row.Delete();
            }
            rowsToRemove.Clear();

            // AcceptChanges drops the rows marked as deleted, so the following query and the Rows
            // loop no longer see them.
            dataTable.AcceptChanges();
            #endregion

            // Rows flagged as headers (wt_par_header "Y", ignoring case) are not rendered.
            foreach (ParametersDataSet.ParametersRow row in dataTable.Where(r => string.Compare(r.wt_par_header, "Y", true) == 0))
            {
                row.Delete();
            }

            dataTable.AcceptChanges();

            bool isFirst = true;
            bool isLast = false;

            foreach (DataRow row in dataTable.Rows)
            {
                // isLast is true only for the final row. Together with isFirst it is passed to
                // PopulateButton for each row.
                isLast = dataTable.Last() == row;

                // Code and description are HTML-encoded in both the label and the
                // activityCode/activityDesc attributes. For example, code "AB" with description
                // "Call" gives the label "AB - Call".
                var button = HtmlTemplates.PopulateButton('c', "activityCodeSelect", string.Empty, string.Empty, string.Empty,
                                                          HttpUtility.HtmlEncode(((ParametersDataSet.ParametersRow)row).Par_Code + " - " + ((ParametersDataSet.ParametersRow)row).Par_Descript),
                                                          isFirst, isLast, false, false, "activityCode=\"" + HttpUtility.HtmlEncode(((ParametersDataSet.ParametersRow)row).Par_Code) + "\" " +
                                                                           "activityDesc=\"" + HttpUtility.HtmlEncode(((ParametersDataSet.ParametersRow)row).Par_Descript) + "\"");

                html.Append(button);
                isFirst = false;
            }

            string result = html.ToString();
            dataTable.Dispose();
            dataTable = null;
            return result;
        }

        /// <summary>
        /// Returns the session table unchanged when the session shows all activities or the charge
        /// type is "A" or "Z". Otherwise it copies into a new table only the rows that pass the
        /// rules below.
        /// </summary>
        private static ParametersDataSet.ParametersDataTable LoadActivityCodes(string cma_chg_type, string cma_scale)
        {
            var dt = StateHelper.ActivityCodes;

            if (!StateHelper.ShowAllActivities && cma_chg_type != "A" && cma_chg_type != "Z")
            {
                var setToBind = new ParametersDataSet.ParametersDataTable();
                foreach (ParametersDataSet.ParametersRow row in dt.Rows)
                {
                    bool include = false;

                    string tparflag = ((ParametersDataSet.ParametersRow)row).par_details7.ToLower();
                    string Par_Flag = ((ParametersDataSet.ParametersRow)row).Par_Flag.ToUpper();
                    decimal Par_Num1 = ((ParametersDataSet.ParametersRow)row).Par_Num1;
                    string Par_Acct1 = ((ParametersDataSet.ParametersRow)row).Par_Acct1.ToLower();

                    // A positive Par_Num1 forces the row in and a negative one forces it out. Only
                    // zero falls through to the charge-type rules, and the Par_Acct1 check below
                    // still applies to forced rows.
                    if (Par_Num1 > 0)
                    {
                        include = true;
                    }
                    else if (Par_Num1 < 0)
                    {
                        include = false;
                    }
                    else
                    {
                        // The lower-cased par_details7 decides by charge type. "S" accepts scale
                        // or both, "M" also accepts mixed time and all time, "N" goes by Par_Flag
                        // alone, and any other type rejects only mixed time and scale. For
                        // example, type "M" with par_details7 "All Time" is included.
                        switch (cma_chg_type)
                        {
                            case "S":
                                include = tparflag == "scale" || tparflag == "both";
                                break;
                            case "M":
                                include = tparflag == "mixed time" || tparflag == "scale" || tparflag == "all time" || tparflag == "both";

                                break;
                            case "N": // Non-Chargeable
                                include = Par_Flag == "Y";
                                break;
                            default:
                                include = tparflag != "mixed time" && tparflag != "scale";
                                break;
                        }

                        // Among zero-Par_Num1 rows, a Par_Flag of "Y" excludes the row for every
                        // type but "N", so flagged rows appear only for "N" matters.
                        if (include && cma_chg_type != "N")
                        {
                            include = Par_Flag != "Y";
                        }
                    }

                    // A non-empty Par_Acct1 limits the row to scales that start with it, ignoring
                    // case. For example, Par_Acct1 "ab" keeps the row for scale "AB12" but drops
                    // it for "C1".
                    if (include && Par_Acct1.Length > 0)
                    {
                        if (!cma_scale.StartsWith(Par_Acct1, StringComparison.OrdinalIgnoreCase))
                        {
                            include = false;
                        }
                    }

                    if (include)
                    {
                        var newRow = setToBind.NewParametersRow();
                        // The values are copied through ItemArray because a DataRow can belong to
                        // only one DataTable.
                        newRow.ItemArray = row.ItemArray;
                        setToBind.AddParametersRow(newRow);
                    }
                }

                return setToBind;
            }
            else
            {
                return dt;
            }
        }

        /// <summary>
        /// Returns the rows of one parameter type, ordered by par_num2 and then par_code.
        /// </summary>
        internal static ParametersDataSet.ParametersDataTable GetParameters(string parType)
        {
            ParametersManager pm = new ParametersManager();
            return pm.SearchByParType(parType, "par_num2, par_code", true).Parameters;
        }

        /// <summary>
        /// Returns Par_parent of the first matching row, or an empty string when nothing matches
        /// the type and code.
        /// </summary>
        internal static string GetParameterParentValue(string parType, string parCode)
        {
            ParametersManager pm = new ParametersManager();
            var dataSet = pm.SearchByParTypeAndCode(parType, parCode);
            var row = dataSet.Parameters.FirstOrDefault();
            string result = string.Empty;
            if (row != null) result = Convert.ToString(dataSet.Parameters.FirstOrDefault().Par_parent);
            dataSet.Dispose();
            return result;
        }

        /// <summary>
        /// Returns Par_Acct1 of the first matching row, or an empty string when nothing matches the
        /// type and code.
        /// </summary>
        internal static string GetParameterValue(string parType, string parCode)
        {
            ParametersManager pm = new ParametersManager();
            var dataSet = pm.SearchByParTypeAndCode(parType, parCode);
            var row = dataSet.Parameters.FirstOrDefault();
            string result = string.Empty;
            if (row != null) result = Convert.ToString(dataSet.Parameters.FirstOrDefault().Par_Acct1);
            dataSet.Dispose();
            return result;
        }

    }
}
