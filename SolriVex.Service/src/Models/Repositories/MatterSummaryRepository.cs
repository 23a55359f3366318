/*
 * Gets the template-view values for one matter and user, and turns each Template_View_Value row
 * into a MatterSummaryValue. The optional resource type selects which GetTemplateViewValues
 * overload runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using SolriVex.PracticeManagement.ApplicationService.TemplateViews;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.Service.Models.Repositories
{
    public class MatterSummaryRepository
    {
        public List<MatterSummaryValue> Get(int matterNo, string userId, string systemType, string resourceType = null)
        {
            var appService = new TemplateViewsManager();

            // Only a null resourceType uses the three-argument overload; an empty string still
            // goes to the four-argument call.
            var ds = (resourceType == null)
                ? appService.GetTemplateViewValues(userId, matterNo, systemType)
                : appService.GetTemplateViewValues(userId, matterNo, systemType, resourceType);

            var result = ConvertDataRowsToModel(ds.Template_View_Value);
            return result;
        }

        #region Private Methods

        private List<MatterSummaryValue> ConvertDataRowsToModel(
            IEnumerable<TemplateViewsDataSet.Template_View_ValueRow> tvRows)
        {
            // A DBNull tv_value becomes null; the other columns are copied as they are, in row
            // order.
            return (from row in tvRows
                    select new MatterSummaryValue
                    {
                        Variable = row.tv_variable,
                        Group = row.tv_group,
                        Sequence = row.tv_seq,
                        Label = row.tv_label,
                        Value = row.Istv_valueNull() ? null : row.tv_value
                    }).ToList<MatterSummaryValue>();
        }
        #endregion
    }
}
