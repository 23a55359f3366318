using SolriVex.PracticeManagement.DataSets.DefaultValuesExtensions;

namespace SolriVex.PracticeManagement.DataSets
{
    public static class GeneralLedgerDatasetExtensions
    {
        /// <summary>
        /// A new journal row with every column at its default, stamped with the user. glf_ID keeps
        /// its temporary negative number (-1, -2, ...) until gsp_gl_glf_Update hands back the real id.
        /// </summary>
        public static GeneralLedgerDataset.ChartHistoryRow NewChartHistoryRow(this GeneralLedgerDataset.ChartHistoryDataTable table, string userId)
        {
            var row = table.NewChartHistoryRow();
            DefaultValues.Reset(row);
            row.glf_act_user = userId;
            return row;
        }
    }
}
