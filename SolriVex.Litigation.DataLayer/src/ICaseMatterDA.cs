/*
 * Declares operations on litigation cases, keyed by case number or matter number and mostly
 * returning typed datasets. It also covers copying a framework from one matter to another, and
 * listing deleted cases as a plain DataSet.
 */
using System;
using System.Data;
using SolriVex.Litigation.DataSets;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.Litigation.DataLayer
{
    public interface ICaseMatterDA
    {
        /// <summary>
        /// Copies from the source matter into the destination matter on behalf of the given user.
        /// </summary>
        void CopyFramework(int sourceMatterNumber, int destinationMatterNumber, string userId);
        void DeleteCase(int caseNo, DateTime actionDate, string actionUser);
        FormsDataSet GenerateDiscoveryList(int matterNumber);
        MatterCaseDataSet GetCase(int caseNo);
        MatterCaseDataSet GetCases(string description, int maxRecords);
        FormsDataSet GetCourtBookData(int matter, string ours, int party);
        DataSet GetDeletedCases();
        void ImportFilesNotesFromSolriVex(int matterNumber);
        MatterCaseDataSet UpdateCases(MatterCaseDataSet matterCases, string actionUser);
    }
}
