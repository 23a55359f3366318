/*
 * Reads, saves and deletes rows that hold a party's discovery number for a folio in a matter.
 * Reads fill a fresh TheirDiscoveryDataSet, either by matter and folio or by row id. Saves run in
 * a transaction owned by the public UpdateTheirDiscovery, which passes its connection and
 * transaction to the private static overload and returns that overload's result. Deletes are a
 * single procedure call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SolriVex.Litigation.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Exception;

namespace SolriVex.Litigation.DataLayer
{
    public sealed class TheirDiscoveryDA : MarshalByRefObject, ITheirDiscoveryDA
    {

        #region Constructor

        public TheirDiscoveryDA()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The two overloads differ by key: this one takes matter and folio numbers, the next takes
        /// a row id, and each calls its own procedure.
        /// </summary>
        public TheirDiscoveryDataSet GetTheirDiscovery(int matterNumber, int folioNumber)
        {
            TheirDiscoveryDataSet ds = new TheirDiscoveryDataSet();

            StoredProcedure sp = new StoredProcedure("usp_ls_td_GetTheirDiscovery");
            sp.AddParameter("p_td_matter_no", matterNumber);
            sp.AddParameter("p_td_folio_no", folioNumber);

            DataHelper.FillDataTable(ds.TheirDiscovery, sp, "Failed to retrieve their discovery");

            return ds;
        }

        public TheirDiscoveryDataSet GetTheirDiscovery(int id)
        {
            TheirDiscoveryDataSet ds = new TheirDiscoveryDataSet();

            StoredProcedure sp = new StoredProcedure("usp_ls_td_GetTheirDiscoveryByID");
            sp.AddParameter("p_td_id", id);

            DataHelper.FillDataTable(ds.TheirDiscovery, sp, "Failed to retrieve their discovery");

            return ds;
        }

        public TheirDiscoveryDataSet UpdateTheirDiscovery(TheirDiscoveryDataSet theirDiscovery, string actionUser)
        {
            IDbTransaction transaction = null;
            // Created before the try so that finally can close it even when Open fails. The
            // transaction stays null until begun, and that null check guards the Rollback.
            IDbConnection connection = Sql.SqlManager.CreateConnection(false);
            try
            {
                connection.Open();
                transaction = connection.BeginTransaction();
                // The returned dataset replaces the argument and is returned only after the
                // commit.
                theirDiscovery = UpdateTheirDiscovery(theirDiscovery, connection, transaction, actionUser);
                transaction.Commit();
            }
            catch (SystemException ex)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                throw new ServiceException("Failed to updated their discovery", ex);
            }
            finally
            {
                DataHelper.CloseConnection(connection);
            }

            return theirDiscovery;
        }

        private static TheirDiscoveryDataSet UpdateTheirDiscovery(TheirDiscoveryDataSet theirDiscovery, IDbConnection connection, IDbTransaction transaction, string actionUser)
        {
            // Passes "td_id" as a column name after the user and maps four columns;
            // td_discovery_no is limited to 14 characters.
            CommandBuilder cb = new CommandBuilder(connection, transaction, "ls", "td", actionUser, "td_id");
            cb.AddParameter("p_td_discovery_no", SqlDbType.VarChar, 14, "td_discovery_no");
            cb.AddParameter("p_td_folio_no", SqlDbType.Int, 0, "td_folio_no");
            cb.AddParameter("p_td_matter_no", SqlDbType.Int, 0, "td_matter_no");
            cb.AddParameter("p_td_party_id", SqlDbType.Int, 0, "td_party_id");

            return (TheirDiscoveryDataSet) cb.Update(theirDiscovery, "TheirDiscovery");
        }

        public void DeleteTheirDiscovery(int id, DateTime actionDate, string actionUser)
        {
            StoredProcedure sp = new StoredProcedure("gsp_ls_td_Delete");
            // The literal action "Delete", the action date and user and the row id are sent as
            // named parameters. DataHelper.Update runs the call and is given its failure message.
            sp.AddParameter("p_action", "Delete");
            sp.AddParameter("p_td_act_date", actionDate);
            sp.AddParameter("p_td_act_user", actionUser);
            sp.AddParameter("p_td_id", id);
            DataHelper.Update(sp, "Failed to delete their discovery");
        }

        #endregion

    }
}
