/*
 * Reads, creates, saves and deletes notation rows through named stored procedures and a
 * CommandBuilder. Reads fill a fresh NotationDataSet, and GetNewNotation returns one defaulted row
 * for the caller to fill in and pass back. UpdateNotations opens its own connection and
 * transaction and hands both to a private overload that maps dataset columns to procedure
 * parameters.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SolriVex.Litigation.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Exception;

namespace SolriVex.Litigation.DataLayer
{
    /// <summary>
    /// Derives from MarshalByRefObject, so it can be used by reference across application domains.
    /// It holds no fields, so each call is independent.
    /// </summary>
    public sealed class NotationDA : MarshalByRefObject, INotationDA
    {

        #region Constructor

        public NotationDA()
        {
        }
        #endregion

        #region Public Methods

        public NotationDataSet GetNewNotation(string actionUser)
        {
            NotationDataSet ds = new NotationDataSet();
            // The row gets zero numbers, empty strings and the current time as action and notation
            // date. It is then added to the table, so it is in the Added state.
            NotationDataSet.NotationsRow row = ds.Notations.NewNotationsRow();
            row.Folio_No = 0;
            row.no_act_date = DateTime.Now;
            row.no_act_usr = actionUser;
            row.no_info7 = "";
            row.no_matter = 0;
            row.no_page_no = 0;
            row.Officer_Id = "";
            row.No_date = DateTime.Now;
            ds.Notations.AddNotationsRow(row);
            return ds;
        }

        public NotationDataSet GetNotation(int notationId)
        {
            NotationDataSet ds = new NotationDataSet();

            StoredProcedure sp = new StoredProcedure("usp_ls_no_GetNotation");
            sp.AddParameter("p_no_id", notationId);

            DataHelper.FillDataTable(ds.Notations, sp, "Failed to retreive notation");

            return ds;
        }

        public NotationDataSet GetNotations(int folioNumber)
        {
            NotationDataSet ds = new NotationDataSet();

            StoredProcedure sp = new StoredProcedure("usp_ls_no_GetNotationsByFolio");
            sp.AddParameter("p_folio_no", folioNumber);

            DataHelper.FillDataTable(ds.Notations, sp, "Failed to retreive notations");

            return ds;
        }

        public NotationDataSet UpdateNotations(NotationDataSet notations, string actionUser)
        {
            // The connection is created before the try so that finally can close it. For example,
            // if Open throws, transaction is still null, so the catch skips Rollback, wraps the
            // error in ServiceException, and finally still closes the connection.
            IDbConnection connection = Sql.SqlManager.CreateConnection(false);
            IDbTransaction transaction = null;
            try
            {
                connection.Open();
                transaction = connection.BeginTransaction();

                notations = UpdateNotations(notations, connection, transaction, actionUser);

                transaction.Commit();
            }
            catch (SystemException ex)
            {
                // Only SystemException-derived errors reach this rollback and wrapping; other
                // exceptions pass through unwrapped.
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                throw new ServiceException("Unable to update notations ", ex);
            }
            finally
            {
                DataHelper.CloseConnection(connection);
            }
            return notations;
        }

        /// <summary>
        /// Deletes a data value through the data-value delete procedure, as DataValueDA does.
        /// </summary>
        public void DeleteDataValue(int id, DateTime actionDate, string actionUser)
        {
            StoredProcedure sp = new StoredProcedure("gsp_ls_dtv_Delete");
            sp.AddParameter("p_action", "Delete");
            sp.AddParameter("p_dtv_act_date", actionDate);
            sp.AddParameter("p_dtv_act_user", actionUser);
            sp.AddParameter("p_dtv_id", id);

            DataHelper.Update(sp, "Failed to delete data value");
        }

        public void DeleteNotation(int id, DateTime actionDate, string actionUser)
        {
            // The literal action "Delete", the action date and user and the row id go as named
            // parameters. DataHelper.Update runs the call and is given the message for failure.
            StoredProcedure sp = new StoredProcedure("gsp_ls_no_Delete");
            sp.AddParameter("p_action", "Delete");
            sp.AddParameter("p_no_act_date", actionDate);
            sp.AddParameter("p_no_act_usr", actionUser);
            sp.AddParameter("p_no_id", id);
            
            DataHelper.Update(sp, "Failed to delete notation");
        }

        #endregion

        #region Private Methods

        private static NotationDataSet UpdateNotations(NotationDataSet notations, IDbConnection connection, IDbTransaction transaction, string actionUser)
        {
            // The builder is given the open connection and transaction that the public overload
            // commits or rolls back afterwards.
            CommandBuilder cb = new CommandBuilder(connection, transaction, "ls", "no", actionUser, "no_id", "no_act_usr");
            // Each mapping pairs a procedure parameter with a dataset column, a SqlDbType and a
            // size. Int columns pass 0, while text columns carry a limit, such as 4096 for
            // no_info7 and 8 for officer_id.
            cb.AddParameter("p_folio_no", SqlDbType.Int, 0, "folio_no");
            cb.AddParameter("p_no_date", SqlDbType.DateTime, 0, "no_date");
            cb.AddParameter("p_no_info7", SqlDbType.VarChar, 4096, "no_info7");
            cb.AddParameter("p_no_matter", SqlDbType.Int, 0, "no_matter");
            cb.AddParameter("p_no_page_no", SqlDbType.Int, 0, "no_page_no");
            cb.AddParameter("p_officer_id", SqlDbType.VarChar, 8, "officer_id");

            return (NotationDataSet)cb.Update(notations, "Notations");
        }
        #endregion

    }

}
