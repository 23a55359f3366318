/*
 * Declares reads, creation of a new dataset, saves and deletes for data types, each exchanged as a
 * DataTypeDataSet. List reads take a matter number and a maxRecords cap.
 */
using SolriVex.Litigation.DataSets;
using System;

namespace SolriVex.Litigation.DataLayer
{
    public interface IDataTypeDA
    {
        void DeleteDataType(int id, DateTime actionDate, string actionUser);
        DataTypeDataSet GetAllDataTypes(int matterNumber, int maxRecords);
        DataTypeDataSet GetDataType(int matterNumber, string dataType);
        DataTypeDataSet GetDataTypes(int id);
        DataTypeDataSet GetDataTypes(int matterNumber, int maxRecords);
        DataTypeDataSet NewDataType(string actionUser);
        DataTypeDataSet UpdateDataTypes(DataTypeDataSet dataTypes, string actionUser);
    }
}
