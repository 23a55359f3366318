/*
 * Reads and maintains case attribute records for a matter, following the same pattern as the box
 * and attribute index classes. Read methods fill the CaseAttributes table of a new
 * CaseAttributeViewDataSet from a stored procedure, and GetNewDataValue prepares an unsaved row.
 * UpdateCaseAttributes saves pending changes through a CommandBuilder inside one transaction,
 * while DeleteCaseAttribute removes a single record by id on its own.
 */
using System;
using System.Data;
using SolriVex.Litigation.DataSets;
using SolriVex.Sql;

namespace SolriVex.Litigation.DataLayer
{
	/// <summary>
	/// Summary description for CaseAttributeDA.
	/// </summary>
	public sealed class CaseAttributeDA : MarshalByRefObject, ICaseAttributeDA
	{
		public CaseAttributeDA()
		{
		}

		/// <summary>
		/// Takes only the matter number and uses the predefined-attributes procedure, with no
		/// option or row limit.
		/// </summary>
		public CaseAttributeViewDataSet GetSystemCaseAttributes(int matterNumber)
		{
			CaseAttributeViewDataSet dataSet = new CaseAttributeViewDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_lcaf_GetPredefinedCaseAttributes");

			storedProcedure.AddParameter("p_lcaf_matter", (object)matterNumber);
			DataHelper.FillDataTable(dataSet.CaseAttributes, storedProcedure, "Failed to retrieve system case attributes");

			return dataSet;
		}

		/// <summary>
		/// The option and maxRecords values are passed straight through, so the procedure decides
		/// how they filter and cap the rows returned.
		/// </summary>
		public CaseAttributeViewDataSet GetCaseAttributes(int matterNumber, string option, int maxRecords)
		{
			CaseAttributeViewDataSet dataSet = new CaseAttributeViewDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_lcaf_GetCaseAttributesByMatter");

			storedProcedure.AddParameter("p_lcaf_matter", (object)matterNumber);
			storedProcedure.AddParameter("p_option", option);
			storedProcedure.AddParameter("p_max_records", maxRecords);
			DataHelper.FillDataTable(dataSet.CaseAttributes, storedProcedure, "Failed to retrieve case attributes");

			return dataSet;
		}

		/// <summary>
		/// Fetches by record id instead of by matter, filling the same table shape.
		/// </summary>
		public CaseAttributeViewDataSet GetCaseAttributes(int id)
		{
			CaseAttributeViewDataSet dataSet = new CaseAttributeViewDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_lcaf_GetCaseAttribute");

			storedProcedure.AddParameter("p_lcaf_id", id);
			DataHelper.FillDataTable(dataSet.CaseAttributes, storedProcedure, "Failed to retrieve case attributes");

			return dataSet;
		}

		/// <summary>
		/// Returns a dataset holding one Added row: empty strings, display sequence 0 and matter 0,
		/// stamped with the current time and the given user. The caller sets the real values before
		/// passing it to UpdateCaseAttributes.
		/// </summary>
		public CaseAttributeViewDataSet GetNewDataValue(string actionUser)
		{
			CaseAttributeViewDataSet dataSet = new CaseAttributeViewDataSet();
			CaseAttributeViewDataSet.CaseAttributesRow row = dataSet.CaseAttributes.NewCaseAttributesRow();

			row.lcaf_act_date = DateTime.Now;
			row.lcaf_act_user = actionUser;
			row.lcaf_data_type = "";
			row.lcaf_desc = "";
			row.lcaf_disp_seq = 0;
			row.lcaf_field_id = "";
			row.lcaf_help_text = "";
			row.lcaf_mandatory = "";
			row.lcaf_matter = 0;
			row.lcaf_remarks7 = "";

			dataSet.CaseAttributes.AddCaseAttributesRow(row);

			return dataSet;
		}

		public CaseAttributeViewDataSet UpdateCaseAttributes(CaseAttributeViewDataSet caseAttributes, string actionUser)
		{
			IDbConnection connection = SqlManager.CreateConnection(false);
			IDbTransaction transaction = null;

			try
			{
				connection.Open();
				transaction = connection.BeginTransaction();
				// The dataset returned by the private overload replaces the argument and becomes
				// this method's result.
				caseAttributes = UpdateCaseAttributes(caseAttributes, connection, transaction, actionUser);
				transaction.Commit();
			}
			catch (SystemException exception)
			{
				if (transaction != null)
				{
					transaction.Rollback();
				}

				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Unable to retrieve Case Attributes", exception);
			}
			finally
			{
				DataHelper.CloseConnection(connection);
			}

			return caseAttributes;
		}

		/// <summary>
		/// Deletes one record in a standalone call, outside the transaction that
		/// UpdateCaseAttributes opens.
		/// </summary>
		public void DeleteCaseAttribute(int id, DateTime actionDate, string actionUser)
		{
			StoredProcedure storedProcedure = new StoredProcedure("gsp_ls_lcaf_Delete");

			storedProcedure.AddParameter("p_action", "Delete");
			storedProcedure.AddParameter("p_lcaf_act_date", actionDate);
			storedProcedure.AddParameter("p_lcaf_act_user", actionUser);
			storedProcedure.AddParameter("p_lcaf_id", id);

			DataHelper.Update(storedProcedure, "Failed to delete CaseAttributes");
		}

		/// <summary>
		/// Both code columns, lcaf_data_type and lcaf_field_id, are bound as two-character
		/// VarChars, the same length as codes such as "FA" or "EN". lcaf_remarks7 allows up to 1024
		/// characters. The key column lcaf_id and the action user go to the constructor.
		/// </summary>
		static private CaseAttributeViewDataSet UpdateCaseAttributes(CaseAttributeViewDataSet caseAttributes, IDbConnection connection, IDbTransaction transaction, string actionUser)
		{
			CommandBuilder commandBuilder = new CommandBuilder(connection, transaction, "ls", "lcaf", actionUser, "lcaf_id");
			commandBuilder.AddParameter("p_lcaf_data_type", SqlDbType.VarChar , 2, "lcaf_data_type" );
			commandBuilder.AddParameter("p_lcaf_desc", SqlDbType.VarChar , 30, "lcaf_desc" );
			commandBuilder.AddParameter("p_lcaf_disp_seq", SqlDbType.Int , 0, "lcaf_disp_seq" );
			commandBuilder.AddParameter("p_lcaf_field_id", SqlDbType.VarChar , 2, "lcaf_field_id" );
			commandBuilder.AddParameter("p_lcaf_help_text", SqlDbType.VarChar , 50, "lcaf_help_text" );
			commandBuilder.AddParameter("p_lcaf_mandatory", SqlDbType.VarChar , 1, "lcaf_mandatory" );
			commandBuilder.AddParameter("p_lcaf_matter", SqlDbType.Int , 0, "lcaf_matter" );
			commandBuilder.AddParameter("p_lcaf_remarks7", SqlDbType.VarChar , 1024, "lcaf_remarks7" );

			return (CaseAttributeViewDataSet)commandBuilder.Update(caseAttributes, "CaseAttributes");
		}
	}
}
