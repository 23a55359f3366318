/*
 * Declares the related folio data access contract: New, Update and both Load overloads return a
 * RelatedFolioDataSet, with Load selecting by id or by matter and folio number, while Delete
 * returns nothing.
 */
#region using
using System;
using SolriVex.Litigation.DataSets;
#endregion

namespace SolriVex.Litigation.DataLayer
{
    /// <summary>
    /// Interface for the related folio data access class
    /// </summary>
    public interface IRelatedFolioDA
    {
        RelatedFolioDataSet New(string actionUser);

        RelatedFolioDataSet Update(RelatedFolioDataSet dataSet, string actionUser);

        void Delete(int id, DateTime actionDate, string actionUser);

        RelatedFolioDataSet Load(int matterNumber, int folioNumber);

        RelatedFolioDataSet Load(int id);
    }
}
