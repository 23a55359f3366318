using System;
using System.Collections.Generic;

using SolriVex.Litigation.DataSets;
using SolriVex.Sql;
using SolriVex.PracticeManagement.ApplicationService.Exception;

using IDbCommand = System.Data.IDbCommand;
using IDbConnection = System.Data.IDbConnection;
using System.Data;
using System.Data.Common;

namespace SolriVex.Litigation.DataLayer
{
    /// <summary>
    /// Provides data io related to data values.
    /// </summary>
    public sealed class DataValueDA : MarshalByRefObject, IDataValueDA
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="DataValueDA"/> class.
        /// </summary>
        public DataValueDA()
        {
        }

        /// <summary>
        /// Gets a list of all the data values for a matter.
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <param name="maxRecords"> the maximum number of records to return</param>
        /// <returns>A data set describing data values</returns>
        public DataValueViewDataSet GetDataValues(int matterNumber, int maxRecords)
        {
            // Reads the matter's data values through one stored procedure; maxRecords is passed
            // through as given, and any cap it sets is applied by the procedure.
            var dataValues = new DataValueViewDataSet();
            var storedProcedure = new StoredProcedure("usp_ls_dtv_GetDataValuesViewByMatter");
            storedProcedure.AddParameter("p_dtv_matter", matterNumber);
            storedProcedure.AddParameter("p_max_records", maxRecords);
            DataHelper.FillDataTable(dataValues.DataValues,
                                         storedProcedure, "Failed to retrieve data values");
            return dataValues;
        }

        /// <summary>
        /// Gets a list of all the data values for a matter.
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <param name="dataType">The data type.</param>
        /// <param name="maxRecords">the maximum number of records to return</param>
        /// <returns>A data set describing data values</returns>
        public DataValueViewDataSet GetDataValues(int matterNumber, string dataType, int maxRecords)
        {
            // Same as the matter-wide read, but the procedure also filters on dataType, so the
            // result is a subset of what the other overload returns for the same matter.
            var dataValues = new DataValueViewDataSet();
            var storedProcedure = new StoredProcedure("usp_ls_dtv_GetDataValuesViewByDataType");
            storedProcedure.AddParameter("p_dtv_matter", matterNumber);
            storedProcedure.AddParameter("p_dtv_data_type", dataType);
            storedProcedure.AddParameter("p_max_records", maxRecords);
            DataHelper.FillDataTable(dataValues.DataValues, storedProcedure,
                                     "Failed to retrieve data values");
            return dataValues;
        }

        /// <summary>
        /// Gets the data value with the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>A data set describing data values</returns>
        public DataValueViewDataSet GetDataValues(int id)
        {
            // Fills the same view data set as the list reads, so callers always receive a table,
            // holding one row when the id exists and no rows when it does not.
            var dataValues = new DataValueViewDataSet();
            var storedProcedure = new StoredProcedure("usp_ls_dtv_GetDataValue");
            storedProcedure.AddParameter("p_dtv_id", id);
            DataHelper.FillDataTable(dataValues.DataValues, storedProcedure, "Failed to retrieve data values");
            return dataValues;
        }

        /// <summary>
        /// Gets a new matter data value.
        /// </summary>
        /// <param name="actionUser">The action user.</param>
        /// <returns>A dataset containing a new row</returns>
        public DataValueViewDataSet GetNewDataValue(string actionUser)
        {
            // Builds an unsaved row in memory only; nothing is sent to the database until it goes
            // through UpdateDataValues.
            var dataValues = new DataValueViewDataSet();
            DataValueViewDataSet.DataValuesRow row = dataValues.DataValues.NewDataValuesRow();
            row.dtv_act_date = DateTime.Now;
            row.dtv_act_user = actionUser;
            // Each non-nullable column gets a value so the row can be added to the typed table
            // without failing its column constraints.
            row.dtv_data_type = "";
            row.dtv_matter = 0;
            row.dtv_value = "";
            // An id of zero marks the row as new; the real key comes back from the insert done by
            // the update path.
            row.dtv_id = 0;
            dataValues.DataValues.AddDataValuesRow(row);

            return dataValues;
        }

        /// <summary>
        /// Updates the data values in the passed in dataset.
        /// </summary>
        /// <param name="dataValues">The data values.</param>
        /// <param name="actionUser">The action user.</param>
        /// <returns>The updated data set</returns>
        public DataValueViewDataSet UpdateDataValues(DataValueViewDataSet dataValues, string actionUser)
        {
            // The whole batch of inserts, updates and deletes runs in one transaction, so either
            // every change in the data set is saved or none is.
            IDbConnection connection = SqlManager.CreateConnection(false);
            IDbTransaction transaction = null;
            try
            {
                connection.Open();
                transaction = connection.BeginTransaction();
                // The returned data set replaces the caller's one, so keys and values refreshed by
                // the save reach the caller.
                dataValues = UpdateDataValues(dataValues, connection, transaction, actionUser);
                transaction.Commit();
            }
            catch (SystemException ex)
            {
                // BeginTransaction may itself have thrown, in which case there is nothing to roll
                // back.
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                // Only SystemException is wrapped here; any other exception escapes without a
                // rollback call, and the connection is still closed in finally.
                throw new ServiceException("Failed to update data values", ex);
            }
            finally
            {
                DataHelper.CloseConnection(connection);
            }
            return dataValues;
        }

        /// <summary>
        /// Deletes the specified matter data value.
        /// </summary>
        /// <param name="id">The identifier for the data value to delete.</param>
        /// <param name="actionDate">The action date.</param>
        /// <param name="actionUser">The action user.</param>
        public void DeleteDataValue(int id, DateTime actionDate, string actionUser)
        {
            var storedProcedure = new StoredProcedure("gsp_ls_dtv_Delete");
            storedProcedure.AddParameter("p_action", "Delete");
            storedProcedure.AddParameter("p_dtv_act_date", actionDate);
            storedProcedure.AddParameter("p_dtv_act_user", actionUser);
            storedProcedure.AddParameter("p_dtv_id", id);

            DataHelper.Update(storedProcedure, "Failed to delete data value");
        }

        /// <summary>
        /// Combines the specified matter data values.
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="oldList">The old list.</param>
        /// <param name="newId">The new identifier.</param>
        /// <param name="actionUser">The action user.</param>
        public void CombineDataValues(int matterNumber, string dataType, int[] oldList, int newId, string actionUser)
        {
            // Checked before a connection is created, so a null list opens no connection.
            if (oldList == null)
            {
                throw new ArgumentNullException("oldList");
            }

            IDbConnection connection = SqlManager.CreateConnection(false);
            try
            {
                var builder = new System.Text.StringBuilder();
                // Joins the ids into one comma separated string for the procedure, e.g. { 12, 15,
                // 20 } becomes "12,15,20".
                for (int i = 0; i < oldList.Length; i++)
                {
                    builder.AppendFormat("{0},", oldList[i]);
                }
                // Trims the trailing comma. An empty list leaves the builder at length zero, so
                // Remove is given a start of -1 and throws ArgumentOutOfRangeException, which the
                // catch below wraps.
                builder.Remove(builder.Length - 1, 1);

                connection.Open();

                // Unlike UpdateDataValues, this runs without a transaction.
                var command = new StoredProcedure("srvls_lscombine", connection);
                command.AddParameter("w_matter", matterNumber);
                command.AddParameter("w_data_type", dataType);
                command.AddParameter("w_old_list", builder.ToString());
                command.AddParameter("w_new_id", newId);
                command.AddParameter("w_login_user", actionUser);

                command.ExecuteNonQuery();
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to combine data values", ex);
            }
            finally
            {
                DataHelper.CloseConnection(connection);
            }
        }

        /// <summary>
        /// Updates the data values.
        /// </summary>
        /// <param name="dataValues">The data values.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="transaction">The transaction.</param>
        /// <param name="actionUser">The action user.</param>
        /// <returns>
        /// An update data set
        /// </returns>
        private static DataValueViewDataSet UpdateDataValues(DataValueViewDataSet dataValues, IDbConnection connection,
                                                             IDbTransaction transaction, string actionUser)
        {
            var builder = new CommandBuilder(connection, transaction, "ls", "dtv", actionUser, "dtv_id");
            // The sizes here set the longest text each parameter carries, e.g. the data type is at
            // most 2 characters and the value at most 128.
            builder.AddParameter("p_dtv_data_type", SqlDbType.VarChar, 2, "dtv_data_type");
            builder.AddParameter("p_dtv_matter", SqlDbType.Int, 0, "dtv_matter");
            builder.AddParameter("p_dtv_value", SqlDbType.VarChar, 128, "dtv_value");
            builder.AddParameter("p_dtv_name", SqlDbType.VarChar, 40, "dtv_name");
            builder.AddParameter("p_dtv_organisation", SqlDbType.VarChar, 40, "dtv_organisation");
            builder.AddParameter("p_dtv_position", SqlDbType.VarChar, 40, "dtv_position");
            // The table name must match the DataValues table in the typed data set, since that
            // table is the one whose changed rows are sent.
            return (DataValueViewDataSet)builder.Update(dataValues, "DataValues");
        }
    }
}
