/*
 * Declares the data access contract for their discovery: both GetTheirDiscovery overloads,
 * selecting by id or by matter and folio number, and the update return a TheirDiscoveryDataSet,
 * while the delete returns nothing.
 */
#region using
using System;
using SolriVex.Litigation.DataSets;
#endregion

namespace SolriVex.Litigation.DataLayer
{
    /// <summary>
    /// Interface for the Their Discovery data access class
    /// </summary>
    public interface ITheirDiscoveryDA
    {
        TheirDiscoveryDataSet GetTheirDiscovery(int matterNumber, int folioNumber);

        TheirDiscoveryDataSet GetTheirDiscovery(int id);

        TheirDiscoveryDataSet UpdateTheirDiscovery(
            TheirDiscoveryDataSet theirDiscovery,
            string actionUser);

        void DeleteTheirDiscovery(int id, DateTime actionDate, string actionUser);
    }
}
