namespace SolriVex.PracticeManagement.OutlookAddIn.Common
{
    /// <summary>
    /// The SolriVex servers the add-in can reach: one row for each server of the add-in locations file.
    /// </summary>
    public class RemotingEntryConfigManager
    {
        public RemotingEntryConfig GetConfig()
        {
            var config = new RemotingEntryConfig();
            foreach (var appService in new LMAdminManager().ReadLocations().AppService)
            {
                config.RemotingEntryConfigDataTable.AddRemotingEntryConfigDataTableRow(appService.CommonName);
            }
            return config;
        }
    }
}
