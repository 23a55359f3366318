/*
 * Reads and writes attribute index records for a matter and folio through stored procedures,
 * returning each read as an AttributeIndexViewDataSet whose AttributeIndexes table DataHelper
 * fills. The read methods differ only in procedure name and parameters. Most of them call one
 * by-type procedure with a fixed pair of field id and data type codes, so each new kind of lookup
 * is just another code pair. Writes go through UpdateAttributeIndexes, which walks the table's
 * rows by RowState inside one transaction. It sends added and modified rows to the update
 * procedure and deleted rows to the delete procedure. DeleteAttributeIndex removes a single record
 * by id on its own, without a caller's transaction.
 */
using System;
using System.Data;
using SolriVex.Litigation.DataSets;
using SolriVex.Sql;

namespace SolriVex.Litigation.DataLayer
{
	/// <summary>
	/// Summary description for AttributeIndexDA.
	/// </summary>
	public sealed class AttributeIndexDA: MarshalByRefObject, IAttributeIndexDA
	{
		#region Constructors
		/// <summary>
		/// The class holds no state. Every method works only from its arguments and builds its own
		/// dataset and stored procedure on each call.
		/// </summary>
		public AttributeIndexDA()
		{
		}
		#endregion

		#region Methods

		/// <summary>
		/// Looks up a single attribute index by its record id. The text passed to FillDataTable is
		/// the fault message used when the fetch fails.
		/// </summary>
		public AttributeIndexViewDataSet GetAttributeIndex(int attributeIndexId)
		{
			AttributeIndexViewDataSet dataSet = new AttributeIndexViewDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_dai_GetAttributeIndex");

			storedProcedure.AddParameter("p_dai_ID", attributeIndexId);

			DataHelper.FillDataTable(dataSet.AttributeIndexes, storedProcedure, "Unable to retrieve attribute index record");

			return dataSet;
		}

		/// <summary>
		/// Lists the attribute indexes for one matter and folio with no field or type filter. It
		/// uses a different procedure from the by-type overload below.
		/// </summary>
		public AttributeIndexViewDataSet GetAttributeIndexes(int matterNumber, int folioNumber)
		{
			AttributeIndexViewDataSet dataSet = new AttributeIndexViewDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_dai_GetAttributeIndexes");

			storedProcedure.AddParameter("p_dai_matter", (object)matterNumber);
			storedProcedure.AddParameter("p_dai_folio_no", (object)folioNumber);
			DataHelper.FillDataTable(dataSet.AttributeIndexes, storedProcedure, "Failed to retrieve attribute index record");

			return dataSet;
		}

		/// <summary>
		/// This is the general by-type query: the caller chooses both codes, which the named
		/// methods below fix as constants. For example, passing "FA" and "EN" sends the same
		/// parameters as GetAuthors.
		/// </summary>
		public AttributeIndexViewDataSet GetAttributeIndexes(int matterNumber, int folioNumber, string fieldId, 
			string dataType)
		{
			AttributeIndexViewDataSet dataSet = new AttributeIndexViewDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_dai_GetAttributeIndexByType");

			storedProcedure.AddParameter("p_dai_matter", matterNumber);
			storedProcedure.AddParameter("p_dai_folio_no", folioNumber);
			storedProcedure.AddParameter("p_dai_field_id", fieldId);
			storedProcedure.AddParameter("p_dai_data_type", dataType);
			DataHelper.FillDataTable(dataSet.AttributeIndexes, storedProcedure, "Failed to retrieve attribute index record");

			return dataSet;
		}

		/// <summary>
		/// Document type sends the same code for field id and data type. The entity lookups below
		/// instead pair a field code with "EN".
		/// </summary>
		public AttributeIndexViewDataSet GetDocumentType(int matterNumber, int folioNumber)
		{
			AttributeIndexViewDataSet dataSet = new AttributeIndexViewDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_dai_GetAttributeIndexByType");

			storedProcedure.AddParameter("p_dai_matter", matterNumber);
			storedProcedure.AddParameter("p_dai_folio_no", folioNumber);
			storedProcedure.AddParameter("p_dai_field_id", "DT");			// DocumentTypeFunction.FolioType
			storedProcedure.AddParameter("p_dai_data_type", "DT");			// DocumentTypeFunction.FolioType
			DataHelper.FillDataTable(dataSet.AttributeIndexes, storedProcedure, "Failed to retrieve document type");

			return dataSet;
		}

		/// <summary>
		/// This method and the ones after it share one shape; only the two codes and the fault
		/// message change. Any of them could be replaced by a call to the four-argument
		/// GetAttributeIndexes.
		/// </summary>
		public AttributeIndexViewDataSet GetAuthors(int matterNumber, int folioNumber)
		{
			AttributeIndexViewDataSet dataSet = new AttributeIndexViewDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_dai_GetAttributeIndexByType");

			storedProcedure.AddParameter("p_dai_matter", matterNumber);
			storedProcedure.AddParameter("p_dai_folio_no", folioNumber);
			storedProcedure.AddParameter("p_dai_field_id", "FA");			// IndexedFields.Author
			storedProcedure.AddParameter("p_dai_data_type", "EN");			// DynamicDataType.EntityName - must exist in andataty with an optional code
			DataHelper.FillDataTable(dataSet.AttributeIndexes, storedProcedure, "Failed to retrieve document authors");

			return dataSet;
		}

		public AttributeIndexViewDataSet GetWitnesses(int matterNumber, int folioNumber)
		{
			AttributeIndexViewDataSet dataSet = new AttributeIndexViewDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_dai_GetAttributeIndexByType");

			storedProcedure.AddParameter("p_dai_matter", matterNumber);
			storedProcedure.AddParameter("p_dai_folio_no", folioNumber);
			storedProcedure.AddParameter("p_dai_field_id", "WI");			// IndexedFields.Witnesses
			storedProcedure.AddParameter("p_dai_data_type", "EN");			// DynamicDataType.EntityName - must exist in andataty with an optional code
			DataHelper.FillDataTable(dataSet.AttributeIndexes, storedProcedure, "Failed to retrieve witnesses");

			return dataSet;
		}

		/// <summary>
		/// Position lookups pair their field code with "PO" rather than "EN". As a result, author
		/// positions and author orgs for the same folio come back from separate calls with
		/// different data types.
		/// </summary>
		public AttributeIndexViewDataSet GetAuthorPositions(int matterNumber, int folioNumber)
		{
			AttributeIndexViewDataSet dataSet = new AttributeIndexViewDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_dai_GetAttributeIndexByType");

			storedProcedure.AddParameter("p_dai_matter", matterNumber);
			storedProcedure.AddParameter("p_dai_folio_no", folioNumber);
			storedProcedure.AddParameter("p_dai_field_id", "FP");			// IndexedFields.AuthorPositionId
			storedProcedure.AddParameter("p_dai_data_type", "PO");			// DynamicDataType.PositionName - must exist in andataty with an optional code
			DataHelper.FillDataTable(dataSet.AttributeIndexes, storedProcedure, "Failed to retrieve author positions");

			return dataSet;
		}

		public AttributeIndexViewDataSet GetAuthorOrgs(int matterNumber, int folioNumber)
		{
			AttributeIndexViewDataSet dataSet = new AttributeIndexViewDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_dai_GetAttributeIndexByType");

			storedProcedure.AddParameter("p_dai_matter", matterNumber);
			storedProcedure.AddParameter("p_dai_folio_no", folioNumber);
			storedProcedure.AddParameter("p_dai_field_id", "FO");			// IndexedFields.AuthorOrgId
			storedProcedure.AddParameter("p_dai_data_type", "EN");			// DynamicDataType.EntityName - must exist in andataty with an optional code
			DataHelper.FillDataTable(dataSet.AttributeIndexes, storedProcedure, "Failed to retrieve author orgs");

			return dataSet;
		}

		/// <summary>
		/// The three addressee lookups mirror the author ones: AA, AP and AO sit beside FA, FP and
		/// FO, with the same data type choices.
		/// </summary>
		public AttributeIndexViewDataSet GetAddressees(int matterNumber, int folioNumber)
		{
			AttributeIndexViewDataSet dataSet = new AttributeIndexViewDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_dai_GetAttributeIndexByType");

			storedProcedure.AddParameter("p_dai_matter", matterNumber);
			storedProcedure.AddParameter("p_dai_folio_no", folioNumber);
			storedProcedure.AddParameter("p_dai_field_id", "AA");			// IndexedFields.Addressee
			storedProcedure.AddParameter("p_dai_data_type", "EN");			// DynamicDataType.EntityName - must exist in andataty with an optional code
			DataHelper.FillDataTable(dataSet.AttributeIndexes, storedProcedure, "Failed to retrieve addresses");

			return dataSet;
		}

		public AttributeIndexViewDataSet GetAddresseePositions(int matterNumber, int folioNumber)
		{
			AttributeIndexViewDataSet dataSet = new AttributeIndexViewDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_dai_GetAttributeIndexByType");

			storedProcedure.AddParameter("p_dai_matter", matterNumber);
			storedProcedure.AddParameter("p_dai_folio_no", folioNumber);
			storedProcedure.AddParameter("p_dai_field_id", "AP");			// IndexedFields.AddresseePositionId
			storedProcedure.AddParameter("p_dai_data_type", "PO");			// DynamicDataType.PositionName - must exist in andataty with an optional code
			DataHelper.FillDataTable(dataSet.AttributeIndexes, storedProcedure, "Failed to retrieve addressee postitions");

			return dataSet;
		}

		public AttributeIndexViewDataSet GetAddresseeOrgs(int matterNumber, int folioNumber)
		{
			AttributeIndexViewDataSet dataSet = new AttributeIndexViewDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_dai_GetAttributeIndexByType");

			storedProcedure.AddParameter("p_dai_matter", matterNumber);
			storedProcedure.AddParameter("p_dai_folio_no", folioNumber);
			storedProcedure.AddParameter("p_dai_field_id", "AO");			// IndexedFields.AddresseeOrgId
			storedProcedure.AddParameter("p_dai_data_type", "EN");			// DynamicDataType.EntityName - must exist in andataty with an optional code
			DataHelper.FillDataTable(dataSet.AttributeIndexes, storedProcedure, "Failed to retrieve addressess orgs");

			return dataSet;
		}

		/// <summary>
		/// Parties to agreement use "EN" as the data type, like the author and addressee lookups.
		/// </summary>
		public AttributeIndexViewDataSet GetPartiesToAgreement(int matterNumber, int folioNumber)
		{
			AttributeIndexViewDataSet dataSet = new AttributeIndexViewDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_dai_GetAttributeIndexByType");

			storedProcedure.AddParameter("p_dai_matter", matterNumber);
			storedProcedure.AddParameter("p_dai_folio_no", folioNumber);
			storedProcedure.AddParameter("p_dai_field_id", "PA");			// IndexedFields.PartiesToAgreement
			storedProcedure.AddParameter("p_dai_data_type", "EN");			// DynamicDataType.EntityName - must exist in andataty with an optional code
			DataHelper.FillDataTable(dataSet.AttributeIndexes, storedProcedure, "Failed to retrieve parties to agreement");

			return dataSet;
		}

		/// <summary>
		/// Issues use the same code for both parameters, as document type does with "DT".
		/// </summary>
		public AttributeIndexViewDataSet GetIssues(int matterNumber, int folioNumber)
		{
			AttributeIndexViewDataSet dataSet = new AttributeIndexViewDataSet();
			StoredProcedure storedProcedure = new StoredProcedure("usp_ls_dai_GetAttributeIndexByType");

			storedProcedure.AddParameter("p_dai_matter", matterNumber);
			storedProcedure.AddParameter("p_dai_folio_no", folioNumber);
			storedProcedure.AddParameter("p_dai_field_id", "IS");			// IndexedFields.Issue
			storedProcedure.AddParameter("p_dai_data_type", "IS");			// DynamicDataType.Issue
			DataHelper.FillDataTable(dataSet.AttributeIndexes, storedProcedure, "Failed to retrieve issues");

			return dataSet;
		}

		/// <summary>
		/// Opens its own connection and transaction and runs the transactional overload. It commits
		/// only if no row throws, so a failure on any row also undoes the rows written before it.
		/// </summary>
		public void UpdateAttributeIndexes(AttributeIndexViewDataSet attributeIndexes, string actionUser)
		{
			IDbConnection connection = SqlManager.CreateConnection(false);
			IDbTransaction transaction = null;

			try
			{
				connection.Open();
				transaction = connection.BeginTransaction();
				UpdateAttributeIndexes(attributeIndexes, actionUser, transaction);
				transaction.Commit();
			}
			catch(SystemException exception)
			{
				// The transaction stays null when Open or BeginTransaction throws, and in that
				// case there is nothing to roll back.
				if(transaction != null)
				{
					transaction.Rollback();
				}

				// The original exception is kept as the inner exception of the ServiceException.
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Unable to update attributeIndexes", exception);
			}
			finally
			{
				// This runs on both the success and the failure path, so the connection is closed
				// either way.
				DataHelper.CloseConnection(connection);
			}
		}

		/// <summary>
		/// Deletes one record by id in a standalone call that is not part of the transaction used
		/// by UpdateAttributeIndexes. The action date and user are sent along with the id.
		/// </summary>
		public void DeleteAttributeIndex(int attributeId, DateTime actionDate, string actionUser)
		{
			StoredProcedure	storedProcedure = new StoredProcedure("gsp_ls_dai_Delete");

			storedProcedure.AddParameter("p_action", "Delete");
			storedProcedure.AddParameter("p_dai_act_date", actionDate);
			storedProcedure.AddParameter("p_dai_act_user", actionUser);
			storedProcedure.AddParameter("p_dai_id", attributeId);

			DataHelper.Update(storedProcedure, "Unable to delete attributeIndexes");
		}
		
		/// <summary>
		/// ADO.NET refuses to read the current values of a deleted row. The id and action date
		/// therefore come from the Original version, which holds the values as last loaded or
		/// accepted.
		/// </summary>
		private void DeleteAttributeIndexRow(AttributeIndexViewDataSet.AttributeIndexesDataTable table, 
			AttributeIndexViewDataSet.AttributeIndexesRow row, string actionUser, IDbTransaction transaction)
		{
			int attributeIndexId 
				= (int)row[table.dai_idColumn, DataRowVersion.Original];
			DateTime actionDate 
				= (DateTime)row[table.dai_act_dateColumn, DataRowVersion.Original];
			
			DeleteAttributeIndex(attributeIndexId, actionDate, actionUser, transaction);
		}

		/// <summary>
		/// Uses the same delete procedure as the public overload, but bound to the caller's
		/// transaction and its connection. The delete therefore commits or rolls back together with
		/// the other row changes.
		/// </summary>
		private void DeleteAttributeIndex(int attributeID, DateTime actionDate, string actionUser, IDbTransaction transaction)
		{
			StoredProcedure storedProcedure 
				= new StoredProcedure("gsp_ls_dai_Delete", transaction.Connection, transaction);

			storedProcedure.AddParameter("p_action", "Delete");
			storedProcedure.AddParameter("p_dai_act_date", actionDate);
			storedProcedure.AddParameter("p_dai_act_user", actionUser);
			storedProcedure.AddParameter("p_dai_id", attributeID);

			storedProcedure.ExecuteNonQuery();
		}


		/// <summary>
		/// Applies pending row changes inside a transaction the caller owns and never commits or
		/// rolls it back itself. This lets the caller combine it with other writes. Both the
		/// dataset and the transaction must be non-null.
		/// </summary>
		public void UpdateAttributeIndexes(AttributeIndexViewDataSet attributeIndexes, string actionUser, IDbTransaction transaction)
		{
			if(attributeIndexes == null)
			{
				throw new ArgumentNullException("attributeIndexes");
			}
			if(transaction == null)
			{
				throw new ArgumentNullException("transaction");
			}
			// Rows are visited in table order, each with its own procedure call. A row that throws
			// stops the loop, and the calls already made remain pending in the transaction.
			foreach(AttributeIndexViewDataSet.AttributeIndexesRow row 
					in attributeIndexes.AttributeIndexes)
			{
				// The command is built before the row state is checked, but it is only executed
				// for added and modified rows.
				StoredProcedure storedProcedure 
					= new StoredProcedure("gsp_ls_dai_Update", transaction.Connection, transaction);

				string action = "";

				// Example: a table with one Added, one Deleted and one Unchanged row produces one
				// update call with action "Added" and one delete call. The Unchanged row falls to
				// default and produces no call.
				switch(row.RowState)
				{
					case DataRowState.Added: 
						action = "Added";
						break;
					case DataRowState.Modified: 
						action = "Modified";
						break;
					case DataRowState.Deleted: 
						// The continue skips the parameter code below, which reads current values
						// that a deleted row no longer has.
						DeleteAttributeIndexRow(attributeIndexes.AttributeIndexes, row, actionUser, transaction);
						continue;						
					default:
						continue;

				}

				// One update procedure serves both states; this action string is what tells them
				// apart.
				storedProcedure.AddParameter("p_action", action);
				storedProcedure.AddParameter("p_dai_id", row.dai_id);
				storedProcedure.AddParameter("p_dai_data_type", row.dai_data_type);
				storedProcedure.AddParameter("p_dai_dv_id", row.dai_dv_id);
				storedProcedure.AddParameter("p_dai_field_id", row.dai_field_id);
				storedProcedure.AddParameter("p_dai_folio_no", row.dai_folio_no);
				storedProcedure.AddParameter("p_dai_matter", row.dai_matter);
				// The action date comes from the row, but the user comes from the argument. The
				// user sent is therefore the caller of this method, not any value held in the row.
				storedProcedure.AddParameter("p_dai_act_date", row.dai_act_date);
				storedProcedure.AddParameter("p_dai_act_user", actionUser);

				// Row states are not changed here. After a commit the dataset still shows its rows
				// as Added, Modified or Deleted unless the caller accepts the changes.
				storedProcedure.ExecuteNonQuery();
			}
		}

		#endregion
	}
}
