/*
 * Manages rows holding a folio number and a related folio number within a matter. Load fills a
 * fresh dataset either by row id or by matter and folio, and New returns one defaulted Added row.
 * Update and Delete each open their own connection and transaction and run the work in a private
 * static overload on that pair. They then commit, or on a SystemException roll back and raise
 * ServiceException, and close the connection in finally.
 */
using System;
using System.Data;
using SolriVex.Litigation.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Exception;

namespace SolriVex.Litigation.DataLayer
{
    public sealed class RelatedFolioDA : MarshalByRefObject, IRelatedFolioDA
    {
        #region Constructor

        public RelatedFolioDA()
        {
        }

        #endregion

        #region Public Methods

        public RelatedFolioDataSet New(string actionUser)
        {
            RelatedFolioDataSet dataSet = new RelatedFolioDataSet();

            // The row is given zeros, empty strings and the current time, then added to the table,
            // so its state is Added.
            RelatedFolioDataSet.RelatedFolioRow row = dataSet.RelatedFolio.NewRelatedFolioRow();
            row.for_act_date = DateTime.Now;
            row.for_act_user = actionUser;
            row.for_comments = "";
            row.for_folio_no = 0;
            row.for_matter_no = 0;
            row.for_reason = "";
            row.for_rel_fno = 0;
            dataSet.RelatedFolio.AddRelatedFolioRow(row);

            return dataSet;
        }

        /// <summary>
        /// This Load takes a row id; the next overload takes matter and folio numbers. Each calls a
        /// different procedure.
        /// </summary>
        public RelatedFolioDataSet Load(int id)
        {
            RelatedFolioDataSet dataSet = new RelatedFolioDataSet();

            StoredProcedure sp = new StoredProcedure("usp_ls_for_GetFolioXref");
            sp.AddParameter("p_for_id", id);

            DataHelper.FillDataTable(dataSet.RelatedFolio, sp, "Failed to retrieve related folios");

            return dataSet;
        }

        public RelatedFolioDataSet Load(int matterNumber, int folioNumber)
        {
            RelatedFolioDataSet dataSet = new RelatedFolioDataSet();

            StoredProcedure sp = new StoredProcedure("usp_ls_for_GetFolioXrefsByFolio");
            sp.AddParameter("p_for_matter_no", matterNumber);
            sp.AddParameter("p_for_folio_no", folioNumber);

            DataHelper.FillDataTable(dataSet.RelatedFolio, sp, "Failed to retrieve related folios");

            return dataSet;
        }

        public RelatedFolioDataSet Update(RelatedFolioDataSet dataSet, string actionUser)
        {
            // For example, if the private Update throws a SqlException, which derives from
            // SystemException, the begun transaction is rolled back and the error is wrapped in
            // ServiceException. Finally then closes the connection.
            IDbConnection connection = Sql.SqlManager.CreateConnection(false);
            IDbTransaction transaction = null;
            try
            {
                connection.Open();
                transaction = connection.BeginTransaction();

                // The private overload's result replaces dataSet and is returned only after Commit
                // succeeds.
                dataSet = Update(dataSet, connection, transaction, actionUser);

                transaction.Commit();

                return dataSet;
            }
            catch (SystemException ex)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                throw new ServiceException("Failed to update related folios", ex);
            }
            finally
            {
                DataHelper.CloseConnection(connection);
            }
        }

        /// <summary>
        /// Wraps its single procedure call in a transaction that it begins, commits and, on a
        /// SystemException, rolls back.
        /// </summary>
        public void Delete(int id, DateTime actionDate, string actionUser)
        {
            IDbConnection connection = Sql.SqlManager.CreateConnection(false);
            IDbTransaction transaction = null;
            try
            {
                connection.Open();
                transaction = connection.BeginTransaction();

                Delete(id, actionDate, actionUser, connection, transaction);

                transaction.Commit();
            }
            catch (SystemException ex)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                throw new ServiceException("Failed to delete related folios", ex);
            }
            finally
            {
                DataHelper.CloseConnection(connection);
            }
        }

        #endregion

        #region Private Methods

        private static RelatedFolioDataSet Update(RelatedFolioDataSet dataSet, IDbConnection connection, IDbTransaction transaction, string actionUser)
        {
            CommandBuilder cb = new CommandBuilder(connection, transaction, "ls", "for", actionUser);
            // for_reason is limited to one character and for_comments to 256. Int parameters pass
            // 0 as their size.
            cb.AddParameter("p_for_comments", SqlDbType.VarChar, 256, "for_comments");
            cb.AddParameter("p_for_folio_no", SqlDbType.Int, 0, "for_folio_no");
            cb.AddParameter("p_for_matter_no", SqlDbType.Int, 0, "for_matter_no");
            cb.AddParameter("p_for_reason", SqlDbType.VarChar, 1, "for_reason");
            cb.AddParameter("p_for_rel_fno", SqlDbType.Int, 0, "for_rel_fno");

            return (RelatedFolioDataSet) cb.Update(dataSet, "RelatedFolio");
        }

        /// <summary>
        /// Builds the procedure on the caller's connection and transaction and runs it with
        /// ExecuteNonQuery. The public Delete then commits or rolls back that transaction.
        /// </summary>
        private static void Delete(int id, DateTime actionDate, string actionUser, IDbConnection connection, IDbTransaction transaction)
        {
            StoredProcedure sp = new StoredProcedure("gsp_ls_for_Delete", connection, transaction);
            sp.AddParameter("p_action", "Delete");
            sp.AddParameter("p_for_act_date", actionDate);
            sp.AddParameter("p_for_act_user", actionUser);
            sp.AddParameter("p_for_id", id);
            sp.ExecuteNonQuery();
        }

        #endregion
    }
}
