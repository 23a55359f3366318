/*
 * Reads, creates, saves and deletes related data rows, which carry parent and child ids within a
 * matter. Reads fill a fresh RelatedDataDataSet by parent or by id, and GetNewRelatedData returns
 * one defaulted Added row that can be filled in and passed back. UpdateRelatedData opens a
 * connection and transaction and passes them to the private overload, which maps the columns and
 * saves through a CommandBuilder.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SolriVex.Litigation.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Exception;

namespace SolriVex.Litigation.DataLayer
{
    public sealed class RelatedDataDA : MarshalByRefObject, IRelatedDataDA
    {

        #region Constructor

        public RelatedDataDA()
        {
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// GetRelatedDataByParent
        /// </summary>
        public RelatedDataDataSet GetRelatedDataByParent(int parent)
        {
            RelatedDataDataSet ds = new RelatedDataDataSet();

            StoredProcedure sp = new StoredProcedure("usp_ls_rdv_GetRelatedDataByParent");
            sp.AddParameter("p_rdv_parent", parent);
            DataHelper.FillDataTable(ds.RelatedData, sp, "Failed to retrieve related data");

            return ds;
        }

        public RelatedDataDataSet GetRelatedData(int id)
        {
            RelatedDataDataSet ds = new RelatedDataDataSet();
            StoredProcedure sp = new StoredProcedure("usp_ls_rdv_GetRelatedData");
            sp.AddParameter("p_rdv_id", id);
            DataHelper.FillDataTable(ds.RelatedData, sp, "Failed to retrieve related data");

            return ds;
        }

        public RelatedDataDataSet GetNewRelatedData(string actionUser)
        {
            RelatedDataDataSet ds = new RelatedDataDataSet();
            // Every column gets a neutral default (zeros, empty strings, now as the action date)
            // before the row is added. This leaves the row in the Added state for a later save.
            RelatedDataDataSet.RelatedDataRow row = ds.RelatedData.NewRelatedDataRow();
            row.rdv_ID = 0;
            row.rdv_act_date = DateTime.Now;
            row.rdv_act_user = actionUser;
            row.rdv_child = 0;
            row.rdv_data_type = "";
            row.rdv_matter = 0;
            row.rdv_parent = 0;
            row.rdv_reason = "";
            row.rdv_reason_oth = "";
            ds.RelatedData.AddRelatedDataRow(row);
            return ds;
        }

        public RelatedDataDataSet UpdateRelatedData(RelatedDataDataSet relatedData, string actionUser)
        {
            IDbTransaction transaction = null;
            // For example, if BeginTransaction throws, transaction is still null, so the catch
            // only wraps the error in ServiceException. Finally closes the connection either way.
            IDbConnection connection = Sql.SqlManager.CreateConnection(false);
            try
            {
                connection.Open();
                transaction = connection.BeginTransaction();

                relatedData = UpdateRelatedData(relatedData, connection, transaction, actionUser);

                transaction.Commit();
                // Returning inside the try still runs finally, so the connection is closed after
                // the commit.
                return relatedData;
            }
            catch (SystemException ex)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                throw new ServiceException("Failed to update RelatedData", ex);
            }
            finally
            {
                DataHelper.CloseConnection(connection);
            }
        }

        public void DeleteRelatedData(int id, DateTime actionDate, string actionUser)
        {
            StoredProcedure sp = new StoredProcedure("gsp_ls_rdv_Delete");
            sp.AddParameter("p_action", "Delete");
            sp.AddParameter("p_rdv_act_date", actionDate);
            sp.AddParameter("p_rdv_act_user", actionUser);
            sp.AddParameter("p_rdv_id", id);
            DataHelper.Update(sp, "Failed to delete related data");
        }

        #endregion

        #region Private Methods

        private static RelatedDataDataSet UpdateRelatedData(RelatedDataDataSet relatedData, IDbConnection connection, IDbTransaction transaction, string actionUser)
        {
            // Only the connection, the transaction, the "ls" and "rdv" strings and the user are
            // passed; no key column name follows them.
            CommandBuilder cb = new CommandBuilder(connection, transaction, "ls", "rdv", actionUser);
            // The sizes bound the text parameters: rdv_data_type at 2 characters and both reason
            // columns at 40. Int parameters pass 0.
            cb.AddParameter("p_rdv_child", SqlDbType.Int, 0, "rdv_child");
            cb.AddParameter("p_rdv_data_type", SqlDbType.VarChar, 2, "rdv_data_type");
            cb.AddParameter("p_rdv_matter", SqlDbType.Int, 0, "rdv_matter");
            cb.AddParameter("p_rdv_parent", SqlDbType.Int, 0, "rdv_parent");
            cb.AddParameter("p_rdv_reason", SqlDbType.VarChar, 40, "rdv_reason");
            cb.AddParameter("p_rdv_reason_oth", SqlDbType.VarChar, 40, "rdv_reason_oth");

            // Casts the builder's result for the RelatedData table back to the typed dataset,
            // which the public overload returns after the commit.
            return (RelatedDataDataSet)cb.Update(relatedData, "RelatedData");
        }
        #endregion

    }

}
