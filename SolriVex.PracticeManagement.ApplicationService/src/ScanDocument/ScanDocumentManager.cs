using System;
using System.Data;
using System.Data.Common;

using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using SolriVex.PracticeManagement.DataSets;

using SolriVex.PracticeManagement.ApplicationService.Exception;


namespace SolriVex.PracticeManagement.ApplicationService.ScanDocument
{
	/// <summary>
	/// Provides document scanning method
	/// </summary>
	public class ScanDocumentManager: MarshalByRefObject
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public ScanDocumentManager()
		{
		}

		#region public methods

		/// <summary>
		/// Get the folio scanned documents
		/// </summary>
		/// <param name="folioNo">
		/// Folio Number
		/// </param>
		/// <returns>
		/// Support documents for a folio
		/// </returns>
		public ScanDocDataSet GetFolioScanDocument(int folioNo)
		{
			// Each call returns a fresh data set, so rows from earlier calls are never merged into
			// the result.
			ScanDocDataSet ds = new ScanDocDataSet();
			IDbConnection conn = SqlManager.CreateConnection(true);

			try
			{
				// The folio number is the only filter; a folio with no scanned documents leaves
				// ScanDocs empty rather than raising an error.
				StoredProcStatement stmt = new StoredProcStatement("usp_rm_sc_GetFolioScanDoc");
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_folio_no", folioNo));
				IDbCommand cmd = stmt.Command;
				cmd.Connection = conn;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.ScanDocs);
			}
			catch(System.SystemException ex)
			{
				string msg = "Unable to retrieve scan document record";
				throw new ServiceException(msg, ex);
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}
			}

			return ds;
		}

		/// <summary>
		/// Update Scanned Documents
		/// </summary>
		/// <param name="ds">
		/// Scanned Document Dataset
		/// </param>
		/// <param name="actUser">
		/// Activity user login ID
		/// </param>
		public void UpdateScanDocuments(ScanDocDataSet ds, string actUser)
		{
			IDbTransaction trans = null;
			// The connection is assumed open here, because BeginTransaction is called on it
			// straight away and the finally block checks only that it is open.
			IDbConnection conn = SqlManager.CreateConnection(true);

			try
			{
				// Read uncommitted lets this transaction see other sessions' uncommitted rows.
				trans = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
				UpdateScanDocuments(ds, actUser, trans);

				trans.Commit();
			}
			catch(System.SystemException ex)
			{
				try
				{
					// Rollback failures are swallowed so the original exception is the one wrapped
					// and rethrown.
					if (trans != null) trans.Rollback();
				}
				catch(System.SystemException){}

				string msg = "Unable to retrieve scan document record";
				throw new ServiceException(msg, ex);
			}
			finally
			{
				if (conn.State.Equals(ConnectionState.Open)) conn.Close();
			}
		}

		#endregion public methods

		#region internal methods

		/// <summary>
		/// Update Scanned Documents
		/// </summary>
		/// <param name="ds">
		/// Scanned Document Dataset
		/// </param>
		/// <param name="actUser">
		/// Activity user login ID
		/// </param>
		/// <param name="trans">
		/// Database transaction
		/// </param>
		internal void UpdateScanDocuments(ScanDocDataSet ds, string actUser, IDbTransaction trans)
		{
			// get all the added/modified/deleted rows
			foreach(ScanDocDataSet.ScanDocsRow scr in ds.ScanDocs)
			{
				string action = "";
				// Rows in any other state (Unchanged, Detached) are skipped.
				switch (scr.RowState)
				{
					case DataRowState.Added:
						action="Add";
						break;
					case DataRowState.Modified:
						action="Modify";
						break;
					case DataRowState.Deleted:
						// A deleted row's fields cannot be read, so the row is restored to read
						// sc_id and sc_act_date; after this the row is Unchanged again and stays
						// in the table.
						scr.RejectChanges();
						// The delete runs on the caller's transaction, so it is rolled back if a
						// later row in this loop fails.
						DeleteScanDocument(scr.sc_id, scr.sc_act_date, actUser, trans);
						continue;
					default:
						continue;
				}
	
				StoredProcStatement stmt = new StoredProcStatement("gsp_rm_sc_Update");
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_action", action));			
				// The procedure writes back the new activity date, which is copied into the row
				// after execution so the next save sends the current value.
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_act_date", scr.sc_act_date, ParameterDirection.InputOutput));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_act_user", actUser));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_author", scr.sc_author));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_date_crt", scr.sc_date_crt));			
				
				// Only the read date is null-checked; every other column is read directly and
				// throws StrongTypingException if it holds DBNull.
				if (scr.Issc_date_readNull())
				{
					stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_date_read", System.DBNull.Value));					
				}
				else
				{
					stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_date_read", scr.sc_date_read));
				}
				
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_date_sr", scr.sc_date_sr));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_file_action", scr.sc_file_action));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_file_ind", scr.sc_file_ind));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_file_no", scr.sc_file_no));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_folio_no", scr.sc_folio_no));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_from", scr.sc_from));			
				// Input and output: on Add the procedure returns the generated id, which replaces
				// the client-side value.
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_id", scr.sc_id, ParameterDirection.InputOutput));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_named_url", scr.sc_named_url));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_no_pages", scr.sc_no_pages));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_read_status", scr.sc_read_status));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_scan_date", scr.sc_scan_date));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_scan_user", scr.sc_scan_user));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_text_word", scr.sc_text_word));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_url", scr.sc_url));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_work_unit", scr.sc_work_unit));			
			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_type", scr.sc_type));
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_ref_no", scr.sc_ref_no));
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_server", scr.sc_server));
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_info_type", scr.sc_info_type));
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_instructions", scr.sc_instructions));

				IDbCommand cmd = stmt.Command;				
				// The connection is taken from the transaction so every row runs in the caller's
				// single transaction.
				cmd.Transaction = trans;
				cmd.Connection = trans.Connection;
				SqlManager.ExecuteNonQuery(cmd);

				// The id is copied back only for new rows; modified rows keep the id they already
				// had.
				if (action.Equals("Add"))
					scr.sc_id = (int)((IDataParameter)cmd.Parameters["@p_sc_id"]).Value;

				scr.sc_act_date = (System.DateTime)((IDataParameter)cmd.Parameters["@p_sc_act_date"]).Value;
			}
		}

		/// <summary>
		/// Deletes a scanned document
		/// </summary>
		/// <param name="id">
		/// Scaned document ID
		/// </param>
		/// <param name="actDate">
		/// Activity Date
		/// </param>
		/// <param name="actUser">
		/// Activity user login ID
		/// </param>
		/// <param name="trans">
		/// Database transaction
		/// </param>
		private void DeleteScanDocument(int id, DateTime actDate, string actUser, IDbTransaction trans)
		{
			// delete the entry from the database
			try
			{
				StoredProcStatement stmt = new StoredProcStatement("gsp_rm_sc_Delete");
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_action", "Delete"));			
				// The activity date is passed as it was last read, letting the procedure compare
				// it with the stored row.
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_act_date", actDate));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_act_user", actUser));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sc_id", id));			

				IDbCommand cmd = stmt.Command;
				cmd.Transaction = trans;
				cmd.Connection = trans.Connection;
				SqlManager.ExecuteNonQuery(cmd);
			}
			catch(System.SystemException ex)
			{
				string msg = "Unable to delete scan document record";
				throw new ServiceException(msg, ex);
			}
		}

		#endregion internal methods
	}
}
