/*
 * Declares reads, saves and deletes of data values exchanged as DataValueViewDataSet.
 */
using SolriVex.Litigation.DataSets;
using System;

namespace SolriVex.Litigation.DataLayer
{
    public interface IDataValueDA
    {
        /// <summary>
        /// Takes a matter, a data type, an array of old ids and a single new id, plus the acting
        /// user.
        /// </summary>
        void CombineDataValues(int matterNumber, string dataType, int[] oldList, int newId, string actionUser);
        void DeleteDataValue(int id, DateTime actionDate, string actionUser);
        DataValueViewDataSet GetDataValues(int matterNumber, int maxRecords);
        DataValueViewDataSet GetDataValues(int id);
        DataValueViewDataSet GetDataValues(int matterNumber, string dataType, int maxRecords);
        DataValueViewDataSet GetNewDataValue(string actionUser);
        DataValueViewDataSet UpdateDataValues(DataValueViewDataSet dataValues, string actionUser);
    }
}
