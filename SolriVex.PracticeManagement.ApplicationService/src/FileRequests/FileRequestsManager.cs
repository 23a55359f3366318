/*
 * Reads and writes file request and missing file records, each operation through a stored
 * procedure run by SqlManager. The GetNew methods give the client a one-row typed table that is
 * already Added. The client fills it in and sends it back to UpdateFileRequest,
 * UpdateMultipleFileRequests or UpdateMissingFiles, which pick the action "Add" or "Modify" from
 * each row's RowState. Each write call runs in a single transaction: the public methods open a
 * connection and begin the transaction, hand it to the internal overloads, and commit only after
 * every row succeeded. Search and Get methods fill a new table on a plain connection with no
 * transaction.
 */
using System;
using System.Data;
using System.Data.Common;

using SolriVex.Sql;
using SolriVex.Sql.Tokens;
using SolriVex.Sql.Statements;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.General;

using SolriVex.PracticeManagement.ApplicationService.Exception;

namespace SolriVex.PracticeManagement.ApplicationService.FileRequests
{
	/// <summary>
	/// Derives from MarshalByRefObject, so callers in another application domain reach it through a
	/// proxy rather than a copy.
	/// </summary>
	public class FileRequestsManager : MarshalByRefObject
	{
		#region GetNewFileRequestDataTable
		/// <summary>
		/// Create a data table for a new file request
		/// </summary>
        /// <param name="userID"></param>
		/// <param name="office"></param>
		/// <returns></returns>
		public FileRequestsDataSet.File_RequestsDataTable GetNewFileRequestDataTable(string userID, string office)
		{
			// The table holds exactly one row for the client to complete. userID becomes the
			// requester, the required-by resource and the acting user, and office becomes the
			// delivery location.
			FileRequestsDataSet.File_RequestsDataTable DT = new FileRequestsDataSet.File_RequestsDataTable();
			FileRequestsDataSet.File_RequestsRow r = DT.NewFile_RequestsRow();

			// No defaults : file ind, file no and part.
			r.fr_file_ind = ""; 
			r.fr_file_no = 0; 
			r.fr_file_part = 0; 

			// Defaults
			r.fr_required_date = System.DateTime.Now;
			r.fr_required_by_resource_id = userID;
			r.fr_required_by_entity_id = "";
			r.fr_delivery_loc = office;
			r.fr_reason = ""; 
			// Expected return is one calendar month after now, at the same time of day. AddMonths
			// clamps to the month's last day, so a request made on 31 January gets 28 February, or
			// 29 February in a leap year.
			r.fr_exp_return_date = System.DateTime.Now.AddMonths(1);
			r.fr_request_date = System.DateTime.Now;
			r.fr_request_by = userID;
			// The request type "T" and status "Q" set here are what UpdateFileRequest later sends
			// to the procedure unless the client changes them.
			r.fr_request_type = "T"; 

			// Issue date is not coming back.
			r.Setfr_issue_dateNull();
			
			// Issuer is blank rather than null because UpdateFileRequest reads it with no null
			// check. Only the three dates it checks may be left null.
			r.fr_issue_by = "";
			r.fr_status = "Q"; 
			// DateTime.Now is read separately for each field, so the required, request, status and
			// act times can differ by a few ticks. All of them are local time.
			r.fr_status_date = System.DateTime.Now;		
			r.fr_act_date = System.DateTime.Now;
			r.fr_act_user = userID;

			DT.AddFile_RequestsRow(r);
			// AcceptChanges marks the row Unchanged; SetAdded marks it Added again, so the template
			// the client fills in is sent as an insert and not as a change to a saved request.
			DT.AcceptChanges();
			r.SetAdded();
			return DT;
		}

		/// <summary>
		/// Builds the missing-file template in the same way: a placeholder file key, status "M",
		/// blank remarks, and userID with the current time as both the inserting and the acting
		/// user.
		/// </summary>
		public MissingFilesDataSet.Missing_FilesDataTable GetNewMissingFilesDataTable(string userID)
		{
			MissingFilesDataSet.Missing_FilesDataTable DT = new MissingFilesDataSet.Missing_FilesDataTable();
			MissingFilesDataSet.Missing_FilesRow r = DT.NewMissing_FilesRow();

			// No defaults : file ind, file no and part.
			r.mf_file_ind = ""; 
			r.mf_file_no = 0; 
			r.mf_file_part = 0; 

			// Defaults
			r.mf_status = "M";
			r.mf_remarks = "";
			r.mf_ins_date = System.DateTime.Now;
			r.mf_ins_user = userID;
			r.mf_act_date = System.DateTime.Now;
			r.mf_act_user = userID;

			DT.AddMissing_FilesRow(r);
			// Same as the request template: the row is Added after this, so UpdateMissingFiles
			// inserts it once the client fills it in.
			DT.AcceptChanges();
			r.SetAdded();
			return DT;
		}

		#endregion
		
		#region UpdateMultipleFileRequests
		/// <summary>
		/// Saves every Added or Modified row in one transaction, so a SystemException on any row
		/// leaves none of them written. Unchanged and Deleted rows are passed over; deletions are
		/// handled only by the table overload of UpdateFileRequest. AcceptChanges is never called,
		/// so the rows keep their RowState afterwards.
		/// </summary>
		public void UpdateMultipleFileRequests(FileRequestsDataSet.File_RequestsDataTable fileRequests)
		{
			IDbConnection conn = null;
			IDbTransaction tran = null;
			try
			{	
				conn = SqlManager.CreateConnection(true);
				tran = conn.BeginTransaction();
				string action;

				foreach (FileRequestsDataSet.File_RequestsRow fileRequest in fileRequests)
				{
					// Reset on each pass so that a row that is neither Added nor Modified is
					// skipped instead of reusing the previous row's action.
					action = "";
					switch (fileRequest.RowState)
					{
						case DataRowState.Added:
							action = "Add";
							break;
						case DataRowState.Modified:
							action = "Modify";
							break;
					}
					
					if (action != "")
					{
						this.UpdateFileRequest(action, fileRequest, tran);
					}
				}

				tran.Commit();
			}
			catch(System.SystemException ex)
			{
				// The empty catch keeps the original failure as the one that is reported. It also
				// absorbs tran still being null when the connection or the transaction could not
				// be opened.
				try{tran.Rollback();} catch{}
				throw new ServiceException("Unable to update File Requests", ex);
			}
			finally
			{
				// conn is null when CreateConnection itself failed, and only a connection that is
				// still open is closed.
				if (conn != null)
				{
					if(conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}
		#endregion
	
		#region UpdateFileRequest
		/// <summary>
		/// Like UpdateMultipleFileRequests, but Deleted rows are also sent, through the internal
		/// DeleteFileRequest. Inserts, updates and deletes from one table therefore run in row
		/// order and commit or roll back together.
		/// </summary>
		public void UpdateFileRequest(FileRequestsDataSet.File_RequestsDataTable fileRequests)
		{
			IDbConnection conn = null;
			IDbTransaction tran = null;
			try
			{	
				conn = SqlManager.CreateConnection(true);
				tran = conn.BeginTransaction();

				foreach(FileRequestsDataSet.File_RequestsRow r in fileRequests)
				{
					if (r.RowState == DataRowState.Added || r.RowState == DataRowState.Modified)
					{
						string action;
						if (r.RowState == DataRowState.Added){action = "Add";}else{action = "Modify";}
						this.UpdateFileRequest(action, r, tran);
					}
					else if (r.RowState == DataRowState.Deleted)
					{
						// A Deleted row's values cannot be read; rejecting the change restores the
						// original ones, as the other managers do before deleting.
						r.RejectChanges();
						// fr_id, fr_act_date and fr_act_user are read after RejectChanges, so the
						// delete receives the values the row held before it was deleted.
						this.DeleteFileRequest(GeneralManager.GetDeleteDataSet(r.fr_id, r.fr_act_date, r.fr_act_user), tran);
					}
				}

				tran.Commit();
			}
			catch(System.SystemException ex)
			{
				try{tran.Rollback();} catch{}
				throw new ServiceException("Unable to update File Request", ex);
			}
			finally
			{
				if (conn != null)
				{
					if(conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}
		/// <summary>
		/// Maps one row onto the parameters of gsp_rm_fr_Update. The command joins the caller's
		/// transaction through tran.Connection, so nothing is committed here.
		/// </summary>
		internal void UpdateFileRequest(string action, FileRequestsDataSet.File_RequestsRow dr, IDbTransaction tran)
		{
			StoredProcStatement sp = new StoredProcStatement("gsp_rm_fr_Update");

			sp.Parameters.Add(new Parameter("p_action", action));
			sp.Parameters.Add(new Parameter("p_fr_act_date", dr.fr_act_date));
			sp.Parameters.Add(new Parameter("p_fr_act_user", dr.fr_act_user));
			sp.Parameters.Add(new Parameter("p_fr_delivery_loc", dr.fr_delivery_loc));
			// Expected return, issue and required dates may be null and are then sent as DBNull.
			// Every other column is read through its typed getter with no null check.
			if (dr.Isfr_exp_return_dateNull())
				sp.Parameters.Add(new Parameter("p_fr_exp_return_date", DBNull.Value));
			else
				sp.Parameters.Add(new Parameter("p_fr_exp_return_date", dr.fr_exp_return_date));
	
			sp.Parameters.Add(new Parameter("p_fr_file_ind", dr.fr_file_ind));
			sp.Parameters.Add(new Parameter("p_fr_file_no", dr.fr_file_no));
			sp.Parameters.Add(new Parameter("p_fr_file_part", dr.fr_file_part));
			sp.Parameters.Add(new Parameter("p_fr_id", dr.fr_id));
			sp.Parameters.Add(new Parameter("p_fr_issue_by", dr.fr_issue_by));

			if (dr.Isfr_issue_dateNull())
				sp.Parameters.Add(new Parameter("p_fr_issue_date", DBNull.Value));
			else
				sp.Parameters.Add(new Parameter("p_fr_issue_date", dr.fr_issue_date));

			sp.Parameters.Add(new Parameter("p_fr_reason", dr.fr_reason));
			sp.Parameters.Add(new Parameter("p_fr_request_by", dr.fr_request_by));
			sp.Parameters.Add(new Parameter("p_fr_request_date", dr.fr_request_date));
			sp.Parameters.Add(new Parameter("p_fr_request_type", dr.fr_request_type));
			sp.Parameters.Add(new Parameter("p_fr_required_by_entity_id", dr.fr_required_by_entity_id));
			sp.Parameters.Add(new Parameter("p_fr_required_by_resource_id", dr.fr_required_by_resource_id));

			if (dr.Isfr_required_dateNull())
				sp.Parameters.Add(new Parameter("p_fr_required_date", DBNull.Value));
			else
				sp.Parameters.Add(new Parameter("p_fr_required_date", dr.fr_required_date));
			
			sp.Parameters.Add(new Parameter("p_fr_status", dr.fr_status));
			sp.Parameters.Add(new Parameter("p_fr_status_date", dr.fr_status_date));

			IDbCommand cmd = sp.Command;
			cmd.Connection = tran.Connection;
			cmd.Transaction = tran;
			SqlManager.ExecuteNonQuery(cmd);
		}
		#endregion
		
		#region UpdateMissingFile
		/// <summary>
		/// The table must hold exactly one row. The count check throws before the try, so that
		/// ServiceException is not wrapped again by the catch below.
		/// </summary>
		public void UpdateMissingFiles(MissingFilesDataSet.Missing_FilesDataTable missingFiles)
		{
			if (missingFiles.Count != 1)
				throw new ServiceException("UpdateMissingFiles, unexpected number of rows for update : " + missingFiles.Count.ToString());
			IDbConnection conn = null;
			IDbTransaction tran = null;
			try
			{	
				MissingFilesDataSet.Missing_FilesRow r = missingFiles[0];
				string action;
				switch (r.RowState)
				{
					case DataRowState.Added:
						action = "Add";
						break;
					case DataRowState.Modified:
						action = "Modify";
						break;
					// An Unchanged or Deleted row makes the call a no-op: it returns before any
					// connection opens, and finally has nothing to close.
					default:
						return;
				}

				StoredProcStatement sp = new StoredProcStatement("gsp_rm_mf_Update");

				sp.Parameters.Add(new Parameter("p_action", action));
				sp.Parameters.Add(new Parameter("p_mf_act_date", r.mf_act_date));
				sp.Parameters.Add(new Parameter("p_mf_act_user", r.mf_act_user));

				sp.Parameters.Add(new Parameter("p_mf_file_ind", r.mf_file_ind));
				sp.Parameters.Add(new Parameter("p_mf_file_no", r.mf_file_no));
				sp.Parameters.Add(new Parameter("p_mf_file_part", r.mf_file_part));
				sp.Parameters.Add(new Parameter("p_mf_id", r.mf_id));
				sp.Parameters.Add(new Parameter("p_mf_remarks", r.mf_remarks));
				sp.Parameters.Add(new Parameter("p_mf_status", r.mf_status));
				
				IDbCommand cmd = sp.Command;
				// The connection and transaction open only after the parameters are built. If
				// reading the row fails, nothing is left open, tran is still null, and the
				// rollback attempt in the catch is absorbed.
				conn = SqlManager.CreateConnection(true);
				tran = conn.BeginTransaction();
				cmd.Connection = tran.Connection;
				cmd.Transaction = tran;
				SqlManager.ExecuteNonQuery(cmd);
				tran.Commit();
			}
			catch(System.SystemException ex)
			{
				try{tran.Rollback();} catch{}
				throw new ServiceException("Unable to update Missing Files", ex);
			}
			finally
			{
				if (conn != null)
				{
					if(conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}
		#endregion
		
		#region DeleteFileRequest
		/// <summary>
		/// Deletes every row of dds in one transaction. CreateConnection runs outside the try, so a
		/// failure there reaches the caller unwrapped; once it succeeds, finally closes the
		/// connection on every path.
		/// </summary>
		public void DeleteFileRequest(DeleteDataSet dds)
		{
			IDbConnection conn = SqlManager.CreateConnection(true);
			IDbTransaction tran = null;
			try
			{	
				tran = conn.BeginTransaction();
				DeleteFileRequest(dds,tran);
				tran.Commit();
			}
			catch(System.SystemException ex)
			{
				try{tran.Rollback();} catch{}
				throw new ServiceException("Unable to delete file request record", ex);
			}
			finally
			{
			    conn.Close();
			}
		}
		/// <summary>
		/// Calls gsp_rm_fr_Delete once per row of dds.Delete with that row's id, act date and act
		/// user, all inside the caller's transaction. An empty set makes no calls.
		/// </summary>
		internal void DeleteFileRequest(DeleteDataSet dds, IDbTransaction tran)
		{
			foreach(DeleteDataSet.DeleteRow r in dds.Delete.Rows)
			{
				StoredProcStatement sp = new StoredProcStatement("gsp_rm_fr_Delete");
				sp.Parameters.Add(new Parameter("p_action", "Delete"));
				sp.Parameters.Add(new Parameter("p_fr_act_date", r.act_date));
				sp.Parameters.Add(new Parameter("p_fr_act_user", r.act_user));
				sp.Parameters.Add(new Parameter("p_fr_id ", r.id));
				IDbCommand cmd = sp.Command;
				cmd.Transaction = tran;
				cmd.Connection = tran.Connection;
				SqlManager.ExecuteNonQuery(cmd);
			}
		}
		#endregion
		#region SearchFileRequests
		/// <summary>
		/// Fills a new typed table on a connection with no transaction. The two optional status
		/// dates are sent as DBNull when they have no value; every other argument, maxRecords
		/// included, is passed as given.
		/// </summary>
		public FileRequestsDataSet.File_Requests_SearchDataTable SearchFileRequests(string requestedBy, string status, DateTime? statusDateFrom, DateTime? statusDateTo, string fileInd, int fileNo, string userID, string secLevels, int maxRecords)
		{
			FileRequestsDataSet.File_Requests_SearchDataTable dtResult = new FileRequestsDataSet.File_Requests_SearchDataTable();
			
			// Opened outside the try, so a failure here is not wrapped in ServiceException. The
			// same holds in the other Search and Get methods below.
			IDbConnection conn = SqlManager.CreateConnection(true);
			
			try
			{
				StoredProcStatement sp = new StoredProcStatement("usp_rm_fr_Search");
				sp.Parameters.Add(new Parameter("p_request_by", requestedBy));
				sp.Parameters.Add(new Parameter("p_status", status));
				sp.Parameters.Add(new Parameter("p_file_ind", fileInd));
				sp.Parameters.Add(new Parameter("p_file_no", fileNo));
				sp.Parameters.Add(new Parameter("p_user_id", userID));
				sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
				sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
				if (statusDateFrom.HasValue)
					sp.Parameters.Add(new Parameter("p_status_date_from", statusDateFrom.Value));
				else
					sp.Parameters.Add(new Parameter("p_status_date_from", DBNull.Value));
				if (statusDateTo.HasValue)
					sp.Parameters.Add(new Parameter("p_status_date_to", statusDateTo.Value));
				else
					sp.Parameters.Add(new Parameter("p_status_date_to", DBNull.Value));
				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(dtResult);
			}

			catch(System.SystemException ex)
			{
				throw new ServiceException("Unable to retrieve file requests", ex);
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}
			}
			return dtResult;

		}
		#endregion
		
		#region GetFileRequest
		/// <summary>
		/// When the procedure returns no row for this id, user and security levels, the result is
		/// an empty table rather than null.
		/// </summary>
		public FileRequestsDataSet.File_RequestsDataTable GetFileRequest(int fileRequestID, string userID, string secLevels)
		{
			FileRequestsDataSet.File_RequestsDataTable dtResult = new FileRequestsDataSet.File_RequestsDataTable();
			
			IDbConnection conn = SqlManager.CreateConnection(true);
			
			try
			{
				StoredProcStatement sp = new StoredProcStatement("usp_rm_fr_GetByID");
				sp.Parameters.Add(new Parameter("p_request_id", fileRequestID));
				sp.Parameters.Add(new Parameter("p_user_id", userID));
				sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(dtResult);
			}

			catch(System.SystemException ex)
			{
				throw new ServiceException("Unable to retrieve file request", ex);
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}
			}
			return dtResult;

		}
		#endregion
		#region SearchMissingFiles
		/// <summary>
		/// Filters by file key and status only. Unlike SearchFileRequests, it sends no dates and no
		/// user or security arguments.
		/// </summary>
		public MissingFilesDataSet.Missing_Files_SearchDataTable SearchMissingFiles(string fileInd, int fileNo, string status, int maxRecords)
		{
			MissingFilesDataSet.Missing_Files_SearchDataTable dtResult = new MissingFilesDataSet.Missing_Files_SearchDataTable();
			
			IDbConnection conn = SqlManager.CreateConnection(true);
			
			try
			{
				StoredProcStatement sp = new StoredProcStatement("usp_rm_mf_Search");
				sp.Parameters.Add(new Parameter("p_file_ind", fileInd));
				sp.Parameters.Add(new Parameter("p_file_no", fileNo));
				sp.Parameters.Add(new Parameter("p_status", status));
				sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(dtResult);
			}

			catch(System.SystemException ex)
			{
				throw new ServiceException("Unable to retrieve missing files", ex);
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}
			}
			return dtResult;

		}
		#endregion
		#region GetMissingFile
		/// <summary>
		/// The adapter leaves filled rows Unchanged. Once the client edits the single row it
		/// becomes Modified, and UpdateMissingFiles sends it as "Modify".
		/// </summary>
		public MissingFilesDataSet.Missing_FilesDataTable GetMissingFile(int missingFileID)
		{
			MissingFilesDataSet.Missing_FilesDataTable dtResult = new MissingFilesDataSet.Missing_FilesDataTable();
			
			IDbConnection conn = SqlManager.CreateConnection(true);
			
			try
			{
				StoredProcStatement sp = new StoredProcStatement("usp_rm_mf_GetById");
				sp.Parameters.Add(new Parameter("p_missing_file_id", missingFileID));
				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(dtResult);
			}

			catch(System.SystemException ex)
			{
				throw new ServiceException("Unable to retrieve missing file record", ex);
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}
			}
			return dtResult;

		}
		#endregion
		#region GetOutstandingRequests
		/// <summary>
		/// Returns an untyped DataTable whose columns are whatever usp_rm_fr_OutstandingRequests
		/// selects. fileType is sent as p_file_ind.
		/// </summary>
		public DataTable GetOutstandingRequests(string fileType, int fileNo, int filePart)
		{
			DataTable dtResult = new DataTable();
			
			IDbConnection conn = SqlManager.CreateConnection(true);
			
			try
			{
				StoredProcStatement sp = new StoredProcStatement("usp_rm_fr_OutstandingRequests");
				sp.Parameters.Add(new Parameter("p_file_ind", fileType));
				sp.Parameters.Add(new Parameter("p_file_no", fileNo));
				sp.Parameters.Add(new Parameter("p_file_part", filePart));
				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(dtResult);
			}

			catch(System.SystemException ex)
			{
				throw new ServiceException("Unable to retrieve outstanding requests information", ex);
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}
			}
			return dtResult;

		}
		#endregion
		
		#region DeleteMissingFile
		/// <summary>
		/// Same shape as the public DeleteFileRequest, but against gsp_rm_mf_Delete: one
		/// transaction for all rows, and a CreateConnection failure reaches the caller unwrapped.
		/// </summary>
		public void DeleteMissingFile(DeleteDataSet dds)
		{
			IDbConnection conn = SqlManager.CreateConnection(true);
			IDbTransaction tran = null;
			try
			{	
				tran = conn.BeginTransaction();
				DeleteMissingFile(dds,tran);
				tran.Commit();
			}
			catch(System.SystemException ex)
			{
				try{tran.Rollback();} catch{}
				throw new ServiceException("Unable to delete missing file record", ex);
			}
			finally
			{
			    conn.Close();
			}
		}
		/// <summary>
		/// Makes one gsp_rm_mf_Delete call per row of dds.Delete within the caller's transaction.
		/// An empty set makes no calls.
		/// </summary>
		internal void DeleteMissingFile(DeleteDataSet dds, IDbTransaction tran)
		{
			foreach(DeleteDataSet.DeleteRow r in dds.Delete.Rows)
			{
				StoredProcStatement sp = new StoredProcStatement("gsp_rm_mf_Delete");
				sp.Parameters.Add(new Parameter("p_action", "Delete"));
				sp.Parameters.Add(new Parameter("p_mf_act_date", r.act_date));
				sp.Parameters.Add(new Parameter("p_mf_act_user", r.act_user));
				sp.Parameters.Add(new Parameter("p_mf_id ", r.id));
				IDbCommand cmd = sp.Command;
				cmd.Transaction = tran;
				cmd.Connection = tran.Connection;
				SqlManager.ExecuteNonQuery(cmd);
			}
		}
		#endregion
	}
}
