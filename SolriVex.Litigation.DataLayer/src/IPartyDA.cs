using SolriVex.Litigation.DataSets;
using System;

namespace SolriVex.Litigation.DataLayer
{
    /// <summary>
    /// The interface for the Party methods to make testable
    /// </summary>
    public interface IPartyDA
    {
        /// <summary>
        /// The method to load the Party records for a Matter
        /// </summary>
        PartiesDataSet GetParties(int matterNumber);

        /// <summary>
        /// The method to update the Party records.
        /// </summary>
        PartiesDataSet UpdateParties(
            PartiesDataSet parties,
            string actionUser);

        /// <summary>
        /// The method to delete the Party record
        /// </summary>
        void DeleteParty(int partyId, DateTime actionDate, string actionUser);
    }
}
