/*
 * Runs matter searches and lookups for the session user and returns the results as HTML list rows
 * or JSON strings. Searches go through MatterManager with the security class and user id from
 * StateHelper. Both matter lists are rendered by PrepareMattersHtml, which fetches all the clients
 * in one call. GetRecentMatters renames the recent-matters columns and adds charge type and scale
 * so its table fits that same rendering. Charge rates and template defaults are fetched separately
 * and serialized to JSON.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;

using System.Web.Services;
using System.Web.Script.Serialization;

using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Matter;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.ApplicationService.TemplateViews;
using SolriVex.PracticeManagement.ApplicationService.Parameters;

namespace ZenvaTra.ApplicationService
{
    public class MatterService : System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Joins every row's client number into one comma-separated list so the client entities are
        /// fetched in a single call. Each row is then matched to its client, ignoring case. With no
        /// rows the loop adds nothing, and callers treat an empty string as "nothing found".
        /// </summary>
        internal static string PrepareMattersHtml(DataTable matters, bool includeClientRow = true)
        {
            string allClientNos = string.Join(",", matters.Select().Select(entityRow => (string)entityRow["cma_client"]));

            var entities = EntityService.GetEntities(allClientNos, matters.Rows.Count);

            StringBuilder sb = new StringBuilder();

            foreach (DataRow matter in matters.Rows)
            {
                string client_no = matter["cma_client"].ToString();

                // client is null when no entity matches, and it is passed to the row template as
                // is.
                var client = entities.FirstOrDefault(e => e.cm_client_no.ToUpper() == client_no.ToUpper());

                string row = HtmlTemplates.PopulateMatterListRow(matter, client, includeClientRow);
                sb.Append(row);
            }

            return sb.ToString();
        }

        private static MatterSearchDataSet.MattersDataTable SearchByMatterNo(int matterNumber, int maxRecords)
        {
            var mm = new MatterManager();

            var set = mm.SearchByMatterNo(matterNumber, maxRecords, StateHelper.SecurityClass, StateHelper.UserId);

            return set.Matters;
        }

        private static MatterSearchDataSet.MattersDataTable SearchByMatterRe(string searchText, MatterFileSelection matterFileSelection, int maxRecords)
        {
            string querySearchText = new FoliosManager().SQLContainsString(searchText);

            var mm = new MatterManager();

            var set = mm.SearchByMatterRe(querySearchText, matterFileSelection, string.Empty, maxRecords, StateHelper.SecurityClass, StateHelper.UserId, "Full");

            return set.Matters;
        }

        /// <summary>
        /// Search text that parses as an integer is treated as a matter number; any other text goes
        /// to SearchByMatterRe with the parsed file selection. For example "1234" searches matter
        /// 1234, while "smith lease" runs the text search.
        /// </summary>
        internal static string GetMatters(string searchText, string matterFileSelectionTypeString, string maxRecordsString)
        {        
            MatterSearchDataSet.MattersDataTable set = null;

            int maxRecords = StateHelper.SessionMaxRecords;

            // TryParse sets maxRecords to 0 when it fails, so the session default has to be
            // assigned again here.
            if (!int.TryParse(maxRecordsString, out maxRecords))
            {
                maxRecords = StateHelper.SessionMaxRecords;
            }

            //determine which search to call based on the search text we have received
            int matterNumber = -1;

            if (int.TryParse(searchText, out matterNumber))
            {
                set = SearchByMatterNo(matterNumber, maxRecords);
            }
            else
            {
                // Enum.Parse throws if the string names no MatterFileSelection member, and this
                // line is reached only for non-numeric search text.
                var matterFileSelectionType = (MatterFileSelection)Enum.Parse(typeof(MatterFileSelection), matterFileSelectionTypeString);

                set = SearchByMatterRe(searchText, matterFileSelectionType, maxRecords);
            }

            string result = PrepareMattersHtml(set, true);

            if (string.IsNullOrEmpty(result))
            {
                result = "No matters found";
            }

            return result;
        }

        internal static string GetRecentMatters()
        {
            MatterManager mm = new MatterManager();

            string feeEarner = StateHelper.UserId;

            // A configured simulated user replaces the session user as the fee earner.
            if (Parse.IsValue(Config.SimulatedUser))
            {
                feeEarner = Config.SimulatedUser;
            }

            // The recent-matters table comes back with display column names. Renaming them to the
            // cma_ and wt_ names lets PrepareMattersHtml and the row template read it like a
            // search result.
            DataSet ds = mm.GetRecentMatters(feeEarner, "N", "Y", "N", int.MaxValue);
            foreach (DataColumn column in ds.Tables[0].Columns)
            {
                switch (column.ColumnName)
                {
                    case "Matter No":
                        column.ColumnName = "cma_matter";
                        break;
                    case "Matter Re":
                        column.ColumnName = "cma_desc";
                        break;
                    case "Client Name":
                        column.ColumnName = "wt_client_name";
                        break;
                    case "Client":
                        column.ColumnName = "cma_client";
                        break;
                }
            }

            // Charge type and scale are not part of the recent-matters result. Each row runs its
            // own matter-number search and copies them from the first match, so that matter must
            // be found or First throws.
            ds.Tables[0].Columns.Add("cma_chg_type", typeof(string));
            ds.Tables[0].Columns.Add("cma_scale", typeof(string));
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                MatterSearchDataSet.MattersRow matterRow = mm.SearchByMatterNo(int.Parse(dr["cma_matter"].ToString())).Matters.First();
                dr["cma_chg_type"] = matterRow.cma_chg_type;
                dr["cma_scale"] = matterRow.cma_scale;
            }

            // Commits the filled-in values so the rows are no longer marked as modified.
            ds.Tables[0].AcceptChanges();

            string result = PrepareMattersHtml(ds.Tables[0], true);

            if (result == string.Empty)
            {
                result = "You have no recent matters";
            }

            mm = null;

            return result;
        }

        internal static string GetMatterDefaults(int matterNo)
        {
            try
            {
                var tvm = new TemplateViewsManager();

                // ToTable(true, ...) keeps only the label and value columns and drops duplicate
                // label/value pairs.
                DataTable dt = tvm.GetTemplateViewValues(StateHelper.UserId, matterNo, "M").Template_View_Value.DefaultView.ToTable(true, new string[] { "tv_label", "tv_value" });

                string result = Common.DataTableToJSON(dt);

                return result;
            }
            catch (Exception ex)
            {
                return HtmlTemplates.GetErrorDialog(ex);
            }
        }

        /// <summary>
        /// Looks up the rate as of the current time and reads the first row of the first table.
        /// rateMoney formats w_amount to two decimals (12.5 becomes "12.50"), while timeCost is the
        /// same value left unformatted.
        /// </summary>
        internal static string GetChargeDetails(string cma_scale, string cma_chg_type, string activityCode, decimal units, decimal scaleUnits)
        {
            DataSet ds = new MatterManager().GetChargeRate(StateHelper.UserId, cma_scale, cma_chg_type, activityCode, units, scaleUnits, DateTime.Now);

            string rateMoney = ((decimal)ds.Tables[0].Rows[0]["w_amount"]).ToString("#0.00");
            string timeCost = ds.Tables[0].Rows[0]["w_amount"].ToString();
            string timeValue = ds.Tables[0].Rows[0]["w_work_value"].ToString();

            // The values are passed as alternating name and value strings.
            return Common.ToJSON(new string[] { "amount", rateMoney, "timeCost", timeCost, "timeValue", timeValue });
        }

    }
}
