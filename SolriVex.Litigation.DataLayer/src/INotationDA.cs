/*
 * Declares the notation data access contract: lookups by notation id or folio number,
 * GetNewNotation and updates each return a NotationDataSet, and both deletes take an id, action
 * date and acting user and return nothing.
 */
#region using
using System;
using SolriVex.Litigation.DataSets;
#endregion

namespace SolriVex.Litigation.DataLayer
{
    /// <summary>
    /// Interface for the Notation Data Access class
    /// </summary>
    public interface INotationDA
    {
        NotationDataSet GetNotation(int notationId);

        NotationDataSet GetNotations(int folioNumber);

        NotationDataSet GetNewNotation(string actionUser);

        NotationDataSet UpdateNotations(
            NotationDataSet notations,
            string actionUser);

        void DeleteDataValue(int id, DateTime actionDate, string actionUser);

        void DeleteNotation(int id, DateTime actionDate, string actionUser);
    }
}
