using SolriVex.Litigation.DataSets;
using System;

namespace SolriVex.Litigation.DataLayer
{
    /// <summary>
    /// The interface for the Related Data methods to make testable.
    /// </summary>
    public interface IRelatedDataDA
    {
        /// <summary>
        /// The method to retrieve the given Related Data record
        /// </summary>
        RelatedDataDataSet GetRelatedData(int id);

        /// <summary>
        /// The method to get a new Related Data record
        /// </summary>
        RelatedDataDataSet GetNewRelatedData(string actionUser);

        /// <summary>
        /// The method to update Related Data
        /// </summary>
        RelatedDataDataSet UpdateRelatedData(
            RelatedDataDataSet relatedData,
            string actionUser);

        /// <summary>
        /// The method to delete the Related Data record
        /// </summary>
        void DeleteRelatedData(int id, DateTime actionDate, string actionUser);

        /// <summary>
        /// GetRelatedDataByParent
        /// </summary>
        RelatedDataDataSet GetRelatedDataByParent(int parent);
    }
}
