/*
 * Reads a matter's parties through a stored procedure and saves party changes inside a transaction
 * that it opens and commits itself. A party is deleted by id with one procedure call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SolriVex.Litigation.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Exception;

namespace SolriVex.Litigation.DataLayer
{
    public sealed class PartyDA : MarshalByRefObject, IPartyDA
    {

        #region Constructor

        public PartyDA()
        {
        }
        #endregion

        #region Public Methods

        public PartiesDataSet GetParties(int matterNumber)
        {
            PartiesDataSet ds = new PartiesDataSet();

            StoredProcedure sp = new StoredProcedure("usp_ls_pa_GetParties");
            sp.AddParameter("p_pa_matter_no", matterNumber);

            DataHelper.FillDataTable(ds.Parties, sp, "Failed to retrieve parties");

            return ds;
        }

        public PartiesDataSet UpdateParties(PartiesDataSet parties, string actionUser)
        {
            IDbTransaction transaction = null;
            // Because the connection exists before the try, finally can always close it. The
            // transaction stays null until begun, so a failed Open is wrapped without a rollback.
            IDbConnection connection = Sql.SqlManager.CreateConnection(false);
            try
            {
                connection.Open();
                transaction = connection.BeginTransaction();

                // The builder is set up inline, passing "pa_id" as a column name. It maps three
                // columns: the matter number, and the party name and type limited to 60 and 30
                // characters.
                CommandBuilder cb = new CommandBuilder(connection, transaction, "ls", "pa", actionUser, "pa_id");
                cb.AddParameter("p_pa_matter_no", SqlDbType.Int, 0, "pa_matter_no");
                cb.AddParameter("p_pa_party_name", SqlDbType.VarChar, 60, "pa_party_name");
                cb.AddParameter("p_pa_party_type", SqlDbType.VarChar, 30, "pa_party_type");

                // The dataset returned by the builder is not used; the method returns the same
                // parties object it was given.
                cb.Update(parties, "Parties");

                transaction.Commit();
            }
            catch (SystemException ex)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                throw new ServiceException("Failed to update party", ex);
            }
            finally
            {
                DataHelper.CloseConnection(connection);
            }
            return parties;
        }

        public void DeleteParty(int partyId, DateTime actionDate, string actionUser)
        {
            StoredProcedure sp = new StoredProcedure("gsp_ls_pa_Delete");
            sp.AddParameter("p_action", "Delete");
            sp.AddParameter("p_pa_act_date", actionDate);
            sp.AddParameter("p_pa_act_user", actionUser);
            sp.AddParameter("p_pa_id", partyId);

            DataHelper.Update(sp, "Failed to delete Party");
        }
        #endregion

    }
}
