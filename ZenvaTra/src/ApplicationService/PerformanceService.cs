/*
 * Returns the session user's daily summary from ResourcesManager as JSON built from its Details
 * table. A fixed list of column names is passed along, covering chargeable and non-chargeable work
 * and units, totals, targets and variances, and the opening-to-closing WIP figures.
 */
using System.Web;

using System.Web.Services;
using System.Web.Script.Serialization;

using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Resources;

namespace ZenvaTra.ApplicationService
{
    public class PerformanceService : System.Web.SessionState.IRequiresSessionState
    {
        internal static string GetSummary()
        {
            var rm = new ResourcesManager();

            var set = rm.GetAuthorDailySummary(StateHelper.UserId);
            return Common.DataTableToJSON(set.Details, new string[] { "chargeable_work","nc_productive_work","nc_non_productive_work", "total_value",
                        "chargeable_units", "nc_productive_units","nc_non_productive_units", "total_units", "target", "variance", "chargeable_target",
                        "chargeable_variance",
                        
                        "opening_wip", "work_done", "fee_write_off", "fees_billed", "closing_wip"});


        }
    }
}
