/*
 * Provides case-level operations: searching and loading cases, saving case changes in one
 * transaction, and deleting a case. It also runs procedures that produce court book and discovery
 * list form data, import file notes for a matter, copy a framework between matters and list
 * deleted cases. Reads fill a new dataset from one stored procedure. Unlike the other classes
 * here, UpdateCases builds its CommandBuilder inline instead of in a private helper.
 */
using System;
using System.Data;
using System.Globalization;
using SolriVex.Litigation.DataSets;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;

namespace SolriVex.Litigation.DataLayer
{
	/// <summary>
	/// Summary description for CaseMatterDA.
	/// </summary>
	public sealed class CaseMatterDA : MarshalByRefObject, ICaseMatterDA
	{
		public CaseMatterDA()
		{
		}

		/// <summary>
		/// A leading % is put before the search text, so "Smith" is sent as "%Smith", and null or
		/// empty text becomes just "%". maxRecords is passed to the procedure unchanged.
		/// </summary>
		public MatterCaseDataSet GetCases(string description, int maxRecords)
		{
			description = string.Format("%{0}", description);
			MatterCaseDataSet dataSet = new MatterCaseDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_ma_GetCases");

			storedProcedure.AddParameter("p_lcma_desc", description);
			storedProcedure.AddParameter("p_max_records", maxRecords);

			DataHelper.FillDataTable(dataSet.MatterCases, storedProcedure, "Failed to retrieve cases");

			return dataSet;
		}

		/// <summary>
		/// The case number is sent as the matter parameter, so a case is identified by its matter
		/// number.
		/// </summary>
		public MatterCaseDataSet GetCase(int caseNo)
		{
			MatterCaseDataSet dataSet = new MatterCaseDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_ma_GetCase");

			storedProcedure.AddParameter("p_cma_matter", caseNo);

			DataHelper.FillDataTable(dataSet.MatterCases, storedProcedure, "Failed to retrieve case");

			return dataSet;
		}

		public MatterCaseDataSet UpdateCases(MatterCaseDataSet matterCases, string actionUser)
		{
			IDbConnection connection = SqlManager.CreateConnection(false);
			IDbTransaction transaction = null;

			try
			{
				connection.Open();
				transaction = connection.BeginTransaction();

				// The key column is lcma_matter, so case rows are keyed by matter number rather
				// than by a separate id.
				CommandBuilder commandBuilder 
					= new CommandBuilder(connection, transaction, "ls", "lcma", actionUser, "lcma_matter");

				commandBuilder.AddParameter("p_lcma_desc", SqlDbType.VarChar, 50, "lcma_desc");
				commandBuilder.AddParameter("p_lcma_doc_directory", SqlDbType.VarChar, 128, "lcma_doc_directory");
				// lcma_last_updated is bound like any other column, so the value sent is whatever
				// the row holds when the caller saves.
				commandBuilder.AddParameter("p_lcma_last_updated", SqlDbType.DateTime, 0, "lcma_last_updated");
				commandBuilder.AddParameter("p_lcma_sec_level", SqlDbType.VarChar, 2, "lcma_sec_level");

				// The dataset returned by Update replaces the argument and is returned once the
				// commit succeeds.
				matterCases= (MatterCaseDataSet)commandBuilder.Update(matterCases, "MatterCases");

				transaction.Commit();
			}
			catch(Exception exception)
			{
				if(transaction != null)
				{
					transaction.Rollback();
				}

				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Failed to update cases", exception);
			}
			finally
			{
				DataHelper.CloseConnection(connection);
			}

			return matterCases;
		}

		public void DeleteCase(int caseNo, DateTime actionDate, string actionUser)
		{
			StoredProcedure storedProcedure = new StoredProcedure("gsp_ls_lcma_Delete");
			
			storedProcedure.AddParameter("p_action", "Delete");
			storedProcedure.AddParameter("p_lcma_act_date", actionDate);
			storedProcedure.AddParameter("p_lcma_act_user", actionUser);
			storedProcedure.AddParameter("p_lcma_matter", caseNo);

			DataHelper.Update(storedProcedure, "Failed to delete case");
		}

		/// <summary>
		/// The ours and party values are passed through as given, and the rows land in the generic
		/// FormData table shared with the discovery list.
		/// </summary>
		public FormsDataSet GetCourtBookData(int matter, string ours, int party)
		{
			FormsDataSet dataSet = new FormsDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("srvls_lscourt");

			storedProcedure.AddParameter("w_matter_no", matter);
			storedProcedure.AddParameter("w_ours", ours);
			storedProcedure.AddParameter("w_their_id", party);

			DataHelper.FillDataTable(dataSet.FormData, storedProcedure, "Failed to retreive court book data");

			return dataSet;
		}

		public FormsDataSet GenerateDiscoveryList(int matterNumber)
		{
			FormsDataSet dataSet = new FormsDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_lfo_GenerateDiscoveryList");

			storedProcedure.AddParameter("p_matter_no", matterNumber);

			DataHelper.FillDataTable(dataSet.FormData, storedProcedure, "Failed to generate discovery list");

			return dataSet;
		}

		/// <summary>
		/// Runs on a connection it opens itself, with no transaction, and passes that connection to
		/// the procedure. A SystemException is wrapped in a ServiceException, and the connection is
		/// closed in the finally block.
		/// </summary>
		public void ImportFilesNotesFromSolriVex(int matterNumber)
		{
			IDbConnection connection = SqlManager.CreateConnection(false);

			try
			{
				connection.Open();

				StoredProcedure storedProcedure = new StoredProcedure("srvls_import_lm", connection);

				storedProcedure.AddParameter("w_matter", matterNumber);
				storedProcedure.ExecuteNonQuery();
			}
			catch (System.SystemException exception)
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("", exception);
			}
			finally
			{
				DataHelper.CloseConnection(connection);
			}
		}

		/// <summary>
		/// The user id, destination matter and source matter are sent as three separate parameters;
		/// the source is passed as the old matter number.
		/// </summary>
		public void CopyFramework(int sourceMatterNumber, int destinationMatterNumber, string userId)
		{
			StoredProcedure storedProcedure = new StoredProcedure("srvls_lscopy");

			storedProcedure.AddParameter("w_login_user", userId);
			storedProcedure.AddParameter("w_matter_no", destinationMatterNumber);
			storedProcedure.AddParameter("w_old_matter_no", sourceMatterNumber);

            DataHelper.Update(storedProcedure, "Failed to copy framework");
		}

        /// <summary>
        /// An untyped DataSet is used, so its tables and columns come from whatever the audit
        /// procedure returns. The invariant locale makes string comparison and sorting inside the
        /// DataSet independent of the machine's culture.
        /// </summary>
        public DataSet GetDeletedCases()
        {
            DataSet dataSet = new DataSet();
            dataSet.Locale = CultureInfo.InvariantCulture;
            StoredProcedure storedProcedure = new StoredProcedure("usp_ls_cma_AuditDeleted");

            DataHelper.FillDataSet(dataSet, storedProcedure, "Failed to retrieve deleted cases");

            return dataSet;
        }
    }
}
