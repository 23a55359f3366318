using SolriVex.Common;
using SolriVex.PracticeManagement.ApplicationService.Helpers;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Interfaces;
using SolriVex.PracticeManagement.ApplicationService.KeyManager;
using SolriVex.PracticeManagement.DBAccess.DALSqlController;

namespace SolriVex.PracticeManagement.ApplicationService.Security
{
    /// <summary>
    /// Identifies which web service a set of keys belongs to.
    /// </summary>
    public enum WebService
    {
        DMS,
        Integration
    }
}
