/*
 * Declares reads, saves and deletes of case attribute rows, all exchanged as
 * CaseAttributeViewDataSet.
 */
using SolriVex.Litigation.DataSets;
using System;

namespace SolriVex.Litigation.DataLayer
{
    public interface ICaseAttributeDA
    {
        void DeleteCaseAttribute(int id, DateTime actionDate, string actionUser);
        CaseAttributeViewDataSet GetCaseAttributes(int id);
        /// <summary>
        /// This overload takes a matter number, an option string and a cap on the number of records
        /// instead of a single id.
        /// </summary>
        CaseAttributeViewDataSet GetCaseAttributes(int matterNumber, string option, int maxRecords);
        CaseAttributeViewDataSet GetNewDataValue(string actionUser);
        CaseAttributeViewDataSet UpdateCaseAttributes(CaseAttributeViewDataSet caseAttributes, string actionUser);
        CaseAttributeViewDataSet GetSystemCaseAttributes(int matterNumber);
    }
}
