/*
 * Reads and writes DataTypes rows for a matter through stored procedures. Read methods build a
 * StoredProcedure with no connection and pass it to DataHelper.FillDataTable, which attaches,
 * opens and closes its own connection and wraps failures in ServiceException. UpdateDataTypes
 * opens one connection and transaction, and CommandBuilder pushes every added, changed or deleted
 * row through the gsp_ls_dt procedures before the commit.
 */
using System;
using System.Data;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.Sql;
using SolriVex.Litigation.DataSets;

namespace SolriVex.Litigation.DataLayer
{
	public sealed class DataTypeDA : MarshalByRefObject, IDataTypeDA
	{
		public DataTypeDA()
		{
		}

		/// <summary>
		/// Builds an unsaved row with empty strings, matter 0 and the current local time; passing
		/// the set to UpdateDataTypes sends it as an insert, because the row is in the Added state.
		/// </summary>
		public DataTypeDataSet NewDataType(string actionUser)
		{
			DataTypeDataSet dataTypes = new DataTypeDataSet();
			DataTypeDataSet.DataTypesRow dataTypesRow = dataTypes.DataTypes.NewDataTypesRow();

			dataTypesRow.dt_act_date = DateTime.Now;
			dataTypesRow.dt_act_user = actionUser;
			dataTypesRow.dt_data_type = "";
			dataTypesRow.dt_desc = "";
			dataTypesRow.dt_matter = 0;
			dataTypesRow.dt_no_values = "";
			dataTypesRow.dt_remark = "";

			dataTypes.DataTypes.AddDataTypesRow(dataTypesRow);
			return dataTypes;
		}

		public DataTypeDataSet GetDataType(int matterNumber, string dataType)
		{
			DataTypeDataSet dataTypes = new DataTypeDataSet();
			StoredProcedure storedDataTypes = new StoredProcedure(
				"usp_ls_dt_GetDataType");

			storedDataTypes.AddParameter("p_dt_matter", matterNumber);
			storedDataTypes.AddParameter("p_dt_data_type", dataType);

			DataHelper.FillDataTable(dataTypes.DataTypes, storedDataTypes,
				"Failed to retrieve data types");

			return dataTypes;
		}

		public DataTypeDataSet GetDataTypes(int matterNumber, int maxRecords)
		{
			DataTypeDataSet dataTypes = new DataTypeDataSet();
			StoredProcedure storedDataTypes = new StoredProcedure(
				"usp_ls_dt_GetDataTypesByMatter");

			storedDataTypes.AddParameter("p_dt_matter", matterNumber);
			storedDataTypes.AddParameter("p_max_records", maxRecords);

			DataHelper.FillDataTable(dataTypes.DataTypes, storedDataTypes,
				"Failed to retrieve data types");

			return dataTypes;
		}

		/// <summary>
		/// Runs the same procedure with the same two parameters as GetDataTypes(int, int), so equal
		/// arguments give the same rows.
		/// </summary>
		public DataTypeDataSet GetAllDataTypes(int matterNumber, int maxRecords)
		{
			DataTypeDataSet dataTypes = new DataTypeDataSet();
			StoredProcedure storedDataTypes = new StoredProcedure(
				"usp_ls_dt_GetDataTypesByMatter");

			storedDataTypes.AddParameter("p_dt_matter", matterNumber);
			storedDataTypes.AddParameter("p_max_records", maxRecords);

			DataHelper.FillDataTable(dataTypes.DataTypes, storedDataTypes,
				"Failed to retrieve data types");

			return dataTypes;
		}

		public DataTypeDataSet GetDataTypes(int id)
		{
			DataTypeDataSet dataType = new DataTypeDataSet();
			StoredProcedure storedDataTypes = new StoredProcedure("usp_ls_dt_GetDataTypeByID");

			storedDataTypes.AddParameter("p_dt_id", id);

			DataHelper.FillDataTable(dataType.DataTypes, storedDataTypes,
				"Failed to retrieve data types");

			return dataType;
		}

		public DataTypeDataSet UpdateDataTypes(DataTypeDataSet dataTypes,
			string actionUser)
		{
			IDbConnection connection = SqlManager.CreateConnection(false);
			IDbTransaction transaction = null;
			try
			{
				connection.Open();
				transaction = connection.BeginTransaction();

				dataTypes = UpdateDataTypes(dataTypes, connection, transaction, actionUser);

				transaction.Commit();
			}
			catch (SystemException sysEx)
			{
				// Only SystemException reaches this block. The transaction is still null if Open
				// or BeginTransaction threw, and then there is nothing to roll back. A failure on
				// any row undoes every row already sent.
				if (transaction != null)
				{
					transaction.Rollback();
				}

				throw new ServiceException("Unable to update data types", sysEx);
			}
			finally
			{
				DataHelper.CloseConnection(connection);
			}
			return dataTypes;
		}


		public void DeleteDataType(int id, DateTime actionDate, string actionUser)
		{
			StoredProcedure storedDataType = new StoredProcedure("gsp_ls_dt_Delete");

			storedDataType.AddParameter("p_action", "Delete");
			storedDataType.AddParameter("p_dt_act_date", actionDate);
			storedDataType.AddParameter("p_dt_act_user", actionUser);
			storedDataType.AddParameter("p_dt_id", id);

			DataHelper.Update(storedDataType, "Failed to delete data type");
		}

		private static DataTypeDataSet UpdateDataTypes
			(DataTypeDataSet dataSet, IDbConnection connection, IDbTransaction transaction,
			string actionUser)
		{
			// With group "ls", type "dt" and id field "dt_id", inserts and updates both call
			// gsp_ls_dt_update, with p_action set to Add or Modify, and deletes call
			// gsp_ls_dt_delete. p_dt_id is InputOutput for inserts and updates but input only for
			// deletes.
			CommandBuilder commandBuilder = new CommandBuilder(connection,
				transaction, "ls", "dt", actionUser, "dt_id");
			// These columns go only to the insert and update commands. The sizes are VarChar
			// lengths; for example, dt_data_type holds at most 2 characters.
			commandBuilder.AddParameter("p_dt_data_type", SqlDbType.VarChar, 2, "dt_data_type");
			commandBuilder.AddParameter("p_dt_desc", SqlDbType.VarChar, 30, "dt_desc");
			commandBuilder.AddParameter("p_dt_matter", SqlDbType.Int, 0, "dt_matter");
			commandBuilder.AddParameter("p_dt_no_values", SqlDbType.VarChar, 1, "dt_no_values");
			commandBuilder.AddParameter("p_dt_remark", SqlDbType.VarChar, 40, "dt_remark");

			return (DataTypeDataSet)commandBuilder.Update(dataSet, "DataTypes");
		}
	}
}
