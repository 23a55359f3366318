/*
 * Serves a records-management module covering subject files, file parts, technical library items
 * and deeds. Each kind is read, searched, created, updated and deleted through named stored
 * procedures run via SqlManager. Most single-record operations come as a pair: a public overload
 * opens a connection and a transaction, calls an internal overload that takes the IDbTransaction,
 * and commits; on a SystemException it rolls back and rethrows a ServiceException. The internal
 * overloads let batch methods such as ReleaseDeeds or UpdateFilePartsStatus chain several reads
 * and writes inside one transaction. Writes follow each typed row's RowState, deletions arrive in
 * a DeleteDataSet, and deed packet numbers are built by incrementing the dash-separated parts of
 * the highest existing packet.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using Dapper;

namespace SolriVex.PracticeManagement.ApplicationService.RecordsManagement
{
	/// <summary>
	/// Records Management Application Service.
	/// </summary>
	public class RecordsManagementManager : MarshalByRefObject
	{
		#region Subject Files
		/// <summary>
		/// Get Subject File
		/// </summary>
		/// <param name="f_File_No">File Number</param>
		/// <returns>FilesDataSet</returns>
		public FilesDataSet GetFilesRecord(int f_File_No)
		{
			// Public entry point that runs the internal overload inside its own transaction, so
			// connection handling, commit and rollback stay in one place. The internal overload
			// throws a ServiceException when no row is found.
			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;

			try
			{
				tran = cn.BeginTransaction();

				FilesDataSet ds = GetFilesRecord(f_File_No, tran);
				tran.Commit();

				return ds;
			}
			catch (System.SystemException ex)
			{
				// The rollback sits in an empty catch so that a failure there does not replace the
				// original exception, which is passed on as the inner exception below. That
				// includes the case where tran is still null because BeginTransaction threw.
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Get subject file error", ex);
			}
			finally
			{
				// The close runs in finally, so the connection is released on success and on
				// failure alike.
				cn.Close();
			}
		}

		/// <summary>
		/// Get Subject File
		/// </summary>
		/// <param name="f_File_No">File Number</param>
		/// <param name="tran">Transaction</param>
		/// <returns>FilesDataSet</returns>
		internal FilesDataSet GetFilesRecord(int f_File_No, IDbTransaction tran)
		{
			// Binds the command to both the caller's transaction and that transaction's
			// connection, because a command on a connection with a pending local transaction has
			// to be enlisted in it.
			FilesDataSet dsFiles = new FilesDataSet();
			StoredProcStatement s = new StoredProcStatement("usp_rm_f_GetFilesRecord");
			s.Parameters.Add(new Parameter("p_f_File_No", f_File_No));
			IDbCommand cmd = s.Command;
			cmd.Transaction = tran;
			cmd.Connection = tran.Connection;
			DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
			da.Fill(dsFiles.Files);

			// An empty result is turned into an error, so callers never receive an empty dataset
			// for an unknown file number.
			if (dsFiles.Files.Rows.Count == 0)
			{
				throw new ServiceException("Subject file record not found");
			}

			return dsFiles;
		}

		/// <summary>
		/// Gets new file record
		/// </summary>
		/// <returns>FilesDataSet</returns>
		public FilesDataSet GetNewFilesRecord()
		{
			// Needs its own transaction because the internal overload draws the new file number
			// from a sequence using the transaction it is given. The transaction is committed once
			// the row is built, before the row itself is saved anywhere.
			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;

			try
			{
				tran = cn.BeginTransaction();
				FilesDataSet ds = GetNewFilesRecord(tran);

				tran.Commit();

				return ds;
			}
			catch (System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Create subject file record error", ex);
			}
			finally
			{
				cn.Close();
			}
		}

		/// <summary>
		/// Gets new file record
		/// </summary>
		/// <param name="tran">Transaction</param>
		/// <returns>FilesDataSet</returns>
		internal FilesDataSet GetNewFilesRecord(IDbTransaction tran)
		{
			// Builds an unsaved subject file row. Adding it to the table leaves its RowState as
			// Added, so a later UpdateFiles call sends it with the Add action and a fresh
			// f_act_date.
			try
			{
				FilesDataSet.FilesRow row = null;
				FilesDataSet ds = new FilesDataSet();
				row = ds.Files.NewFilesRow();

				ParametersManager par = new ParametersManager();
				// The file number is the next value of the SF sequence, requested with the
				// caller's transaction and stored in f_File_No.
				int numb = par.GetNextSequenceNumber("SF", tran);

				row.f_act_date = DateTime.Now;
				row.f_act_user = "";
				// The close date starts as a database null rather than a DateTime. UpdateFiles
				// reads it through the untyped row indexer, which yields DBNull, whereas the typed
				// property throws on a null column.
				row.Setf_date_clNull();
				row.f_date_op = DateTime.Today;
				// UpdateFiles reads the text fields through typed properties, which throw on null
				// columns, so each of them is filled with an empty string. New files also start at
				// security level A with today's open date.
				row.f_desc7 = "";
				row.f_ext_ref = "";
				row.f_File_No = numb;
				row.f_part_ref = 0;
				row.f_ret_code = "";
				row.f_sec_level = "A";
				row.f_store_ind = "";
				row.f_type = "";

				ds.Files.Rows.Add(row);

				return ds;
			}
			catch (System.SystemException ex)
			{
				throw new ServiceException("Create subject file record error", ex);
			}
		}

		/// <summary>
		/// Shared by all subject file searches. It runs the prepared procedure on a fresh
		/// connection with no transaction and fills Files. Filled rows come back Unchanged, so a
		/// search result passed unedited to UpdateFiles writes nothing. Any SystemException becomes
		/// a ServiceException carrying a search message.
		/// </summary>
		private FilesDataSet ExecuteFilesSearch(StoredProcStatement sp)
		{
			FilesDataSet ds = new FilesDataSet();
			IDbConnection cn = SqlManager.CreateConnection();

			try
			{
				IDbCommand cmd = sp.Command;
				cmd.Connection = cn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Files);
			}
			catch (System.SystemException ex)
			{
				throw new ServiceException("Subject files search error", ex);
			}
			finally
			{
				if (cn != null) cn.Close();
			}

			return ds;
		}

		/// <summary>
		/// Search file records by word in text
		/// </summary>
		/// <param name="desc">Description</param>
		/// <param name="securityLevels">Security Level</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>FilesDataSet</returns>
		public FilesDataSet SearchSubjectFilesByWIT(string desc, string securityLevels, int maxRecords)
		{
			// The search text, the security level string and the row cap are passed unchanged.
			// Each search method differs only in the procedure name and parameters, and all of
			// them end in ExecuteFilesSearch.
			StoredProcStatement s = new StoredProcStatement("usp_rm_f_SearchByWIT");
			s.Parameters.Add(new Parameter("p_search", desc));
			s.Parameters.Add(new Parameter("p_sec_levels", securityLevels));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteFilesSearch(s);
		}

		/// <summary>
		/// Search file records by file no
		/// </summary>
		/// <param name="f_file_no">File Number</param>
		/// <param name="securityLevels">Security Level</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>FilesDataSet</returns>
		public FilesDataSet SearchSubjectFilesByFileNo(int f_file_no, string securityLevels, int maxRecords)
		{
			// Searches by one numeric file number. SearchSubjectFilesByFileNos takes several
			// numbers in one string instead.
			StoredProcStatement s = new StoredProcStatement("usp_rm_f_SearchByFileNo");
			s.Parameters.Add(new Parameter("p_f_file_no", f_file_no));
			s.Parameters.Add(new Parameter("p_sec_levels", securityLevels));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteFilesSearch(s);
		}

		/// <summary>
		/// Search file records by file no
		/// </summary>
		/// <param name="f_file_nos">File Numbers</param>
		/// <param name="securityLevels">Security Level</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>FilesDataSet</returns>
		public FilesDataSet SearchSubjectFilesByFileNos(string f_file_nos, string securityLevels, int maxRecords)
		{
			// The file numbers travel as a single string in p_f_file_nos, so the caller chooses
			// how the list is written. No splitting or checking happens here.
			StoredProcStatement s = new StoredProcStatement("usp_rm_f_SearchByFileNos");
			s.Parameters.Add(new Parameter("p_f_file_nos", f_file_nos));
			s.Parameters.Add(new Parameter("p_sec_levels", securityLevels));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteFilesSearch(s);
		}

		/// <summary>
		/// Search file records by file type
		/// </summary>
		/// <param name="f_type">File Type</param>
		/// <param name="securityLevels">Security Level</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>FilesDataSet</returns>
		public FilesDataSet SearchSubjectFilesByFileType(string f_type, string securityLevels, int maxRecords)
		{
			// Searches by file type with the same security level and row cap parameters as the
			// other subject file searches.
			StoredProcStatement s = new StoredProcStatement("usp_rm_f_SearchByFileType");
			s.Parameters.Add(new Parameter("p_f_type", f_type));
			s.Parameters.Add(new Parameter("p_sec_levels", securityLevels));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteFilesSearch(s);
		}

		/// <summary>
		/// Search file records by file rsn no
		/// </summary>
		/// <param name="f_ext_ref">Client Reference</param>
		/// <param name="securityLevels">Security Level</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>FilesDataSet</returns>
		public FilesDataSet SearchSubjectFilesByFileRSN(string f_ext_ref, string securityLevels, int maxRecords)
		{
			// Searches by the f_ext_ref value, sent in p_f_ext_ref together with the security
			// levels and row cap.
			StoredProcStatement s = new StoredProcStatement("usp_rm_f_SearchByFileRSN");
			s.Parameters.Add(new Parameter("p_f_ext_ref", f_ext_ref));
			s.Parameters.Add(new Parameter("p_sec_levels", securityLevels));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteFilesSearch(s);
		}

		/// <summary>
		/// Update Files
		/// </summary>
		/// <param name="dsFiles">Files dataset</param>
		public void UpdateFiles(FilesDataSet dsFiles)
		{
			// Writes every changed row of the dataset in one transaction. If one row's procedure
			// call fails, the rows already sent in this call are rolled back as well.
			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;

			try
			{
				tran = cn.BeginTransaction();

				UpdateFiles(dsFiles, tran);
				tran.Commit();
			}
			catch (System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Unable to update subject files", ex);
			}
			finally
			{
				cn.Close();
			}
		}

		/// <summary>
		/// Update Files
		/// </summary>
		/// <param name="dsFiles">Files dataset</param>
		/// <param name="tran">Transaction</param>
		internal void UpdateFiles(FilesDataSet dsFiles, IDbTransaction tran)
		{
			// A null table means there is nothing to write. Otherwise each row's RowState picks
			// the action passed to gsp_rm_f_Update.
			if (dsFiles.Files == null) return;

			foreach (FilesDataSet.FilesRow row in dsFiles.Files.Rows)
			{
				string doInsert = "";

				// Added rows are sent as Add with f_act_date stamped now, and Modified rows as
				// Modify with their stored f_act_date. Unchanged, Deleted and Detached rows are
				// skipped. A Deleted row's values cannot be read through typed properties, so
				// deletions go through DeleteFiles instead.
				switch (row.RowState)
				{
					case DataRowState.Added:
						doInsert = "Add";
						row.f_act_date = DateTime.Now;
						break;
					case DataRowState.Modified:
						doInsert = "Modify";
						break;
					default:
						continue;
				}

				StoredProcStatement s = new StoredProcStatement("gsp_rm_f_Update");
				s.Parameters.Add(new Parameter("p_action", doInsert));
				// Columns that may be null are read through the row indexer, so a null column is
				// sent as DBNull. The remaining fields use typed properties and must hold a value.
				s.Parameters.Add(new Parameter("p_f_act_date", row["f_act_date"]));
				s.Parameters.Add(new Parameter("p_f_act_user", row.f_act_user));
				s.Parameters.Add(new Parameter("p_f_date_cl", row["f_date_cl"]));
				s.Parameters.Add(new Parameter("p_f_date_op", row["f_date_op"]));
				s.Parameters.Add(new Parameter("p_f_desc7", row.f_desc7));
				s.Parameters.Add(new Parameter("p_f_ext_ref", row.f_ext_ref));
				s.Parameters.Add(new Parameter("p_f_file_no", row.f_File_No));
				s.Parameters.Add(new Parameter("p_f_part_ref", row.f_part_ref));
				s.Parameters.Add(new Parameter("p_f_ret_code", row.f_ret_code));
				s.Parameters.Add(new Parameter("p_f_sec_level", row.f_sec_level));
				s.Parameters.Add(new Parameter("p_f_store_ind", row.f_store_ind));
				s.Parameters.Add(new Parameter("p_f_type", row.f_type));

				IDbCommand cmd = s.Command;
				cmd.Transaction = tran;
				cmd.Connection = tran.Connection;
				// No AcceptChanges call follows the write, so the rows keep their Added or
				// Modified state. Sending the same dataset again repeats each action.
				SqlManager.ExecuteNonQuery(cmd);
			}
		}

		/// <summary>
		/// Delete Files
		/// </summary>
		/// <param name="dds">Delete dataset</param>
		public void DeleteFiles(DeleteDataSet dds)
		{
			// Deletes every id listed in the DeleteDataSet in one transaction, so a failure on any
			// id rolls back the earlier deletions.
			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;

			try
			{
				tran = cn.BeginTransaction();

				DeleteFiles(dds, tran);
				tran.Commit();
			}
			catch (System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Unable to delete subject files", ex);
			}
			finally
			{
				cn.Close();
			}
		}

		/// <summary>
		/// Delete files
		/// </summary>
		/// <param name="dds">Delete dataset</param>
		/// <param name="tran">Transaction</param>
		internal void DeleteFiles(DeleteDataSet dds, IDbTransaction tran)
		{
			// Each DeleteRow supplies the file number in id, along with the acting user and date,
			// and is sent with the fixed action Delete. Rows are not filtered by RowState, so
			// every row in the table is sent.
			foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
			{
				StoredProcStatement s = new StoredProcStatement("gsp_rm_f_Delete");
				s.Parameters.Add(new Parameter("p_action", "Delete"));
				s.Parameters.Add(new Parameter("p_f_act_date", row.act_date));
				s.Parameters.Add(new Parameter("p_f_act_user", row.act_user));
				s.Parameters.Add(new Parameter("p_f_file_no ", row.id));

				IDbCommand cmd = s.Command;
				cmd.Transaction = tran;
				cmd.Connection = tran.Connection;
				SqlManager.ExecuteNonQuery(cmd);
			}
		}
		#endregion

		#region File Parts
		/// <summary>
		/// Get Subject File Part
		/// </summary>
		/// <param name="fip_id">fip_id</param>
		/// <returns>FilePartsDataSet</returns>
		public FilePartsDataSet GetFilePartRecord(int fip_id)
		{
			// Uses the same transaction wrapper as GetFilesRecord, here around the part lookup by
			// fip_id.
			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;

			try
			{
				tran = cn.BeginTransaction();

				FilePartsDataSet ds = GetFilePartRecord(fip_id, tran);
				tran.Commit();

				return ds;
			}
			catch (System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Get file part error", ex);
			}
			finally
			{
				cn.Close();
			}
		}

		/// <summary>
		/// Get Subject File Part
		/// </summary>
		/// <param name="fip_id">fip_id</param>
		/// <param name="tran">Transaction</param>
		/// <returns>FilePartsDataSet</returns>
		internal FilePartsDataSet GetFilePartRecord(int fip_id, IDbTransaction tran)
		{
			// Reads one part by fip_id through the caller's transaction and throws a
			// ServiceException when no row comes back. UpdateFilePartsStatus relies on this to
			// index the first row directly.
			FilePartsDataSet dsFileParts = new FilePartsDataSet();
			StoredProcStatement s = new StoredProcStatement("usp_rm_fip_GetFilePartsRecord");
			s.Parameters.Add(new Parameter("p_fip_id", fip_id));
			IDbCommand cmd = s.Command;
			cmd.Transaction = tran;
			cmd.Connection = tran.Connection;
			DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
			da.Fill(dsFileParts.File_Parts);

			if (dsFileParts.File_Parts.Rows.Count == 0)
			{
				throw new ServiceException("File parts record not found");
			}

			return dsFileParts;
		}

		/// <summary>
		/// Gets new file part record
		/// </summary>
		/// <returns>FilePartsDataSet</returns>
		public FilePartsDataSet GetNewFilePartsRecord()
		{
			// A new part draws no sequence number and opens no connection. fip_ID, fip_File_No,
			// fip_part_No and fip_bc start at 0 and the indicator at S. Whatever identifying
			// values the row holds when UpdateFileParts inserts it as an Added row are the values
			// sent.
			try
			{
				FilePartsDataSet.File_PartsRow row = null;
				FilePartsDataSet ds = new FilePartsDataSet();
				row = ds.File_Parts.NewFile_PartsRow();

				row.fip_act_date = DateTime.Now;
				row.fip_act_user = "";
				row.fip_bc = 0;
				row.fip_date_op = DateTime.Today;
				row.fip_File_Ind = "S";
				row.fip_File_No = 0;
				row.fip_ID = 0;
				row.fip_part_No = 0;
				row.fip_remarks = "";
				row.fip_store_add = "";
				row.fip_store_ind = "";

				ds.File_Parts.Rows.Add(row);

				return ds;
			}
			catch (System.SystemException ex)
			{
				throw new ServiceException("Create file parts record error", ex);
			}
		}

		/// <summary>
		/// Works like ExecuteFilesSearch but fills VFile_Parts1 of a FilePartsSearchDataSet. That
		/// is a different type from the editable FilePartsDataSet, so search results cannot be
		/// handed to UpdateFileParts.
		/// </summary>
		private FilePartsSearchDataSet ExecuteFilePartsSearch(StoredProcStatement sp)
		{
			FilePartsSearchDataSet ds = new FilePartsSearchDataSet();
			IDbConnection cn = SqlManager.CreateConnection();

			try
			{
				IDbCommand cmd = sp.Command;
				cmd.Connection = cn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.VFile_Parts1);
			}
			catch (System.SystemException ex)
			{
				throw new ServiceException("File parts search error", ex);
			}
			finally
			{
				if (cn != null) cn.Close();
			}

			return ds;
		}

		/// <summary>
		/// Search file records by File No
		/// </summary>
		/// <param name="file_ind">File Type</param>
		/// <param name="file_no">File Number</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>FilePartsSearchDataSet</returns>
		public FilePartsSearchDataSet SearchFilePartsByFileNo(string file_ind, int file_no, int maxRecords)
		{
			// Sends the file indicator and file number together, with the row cap in p_max_records
			// as in every search here.
			StoredProcStatement s = new StoredProcStatement("usp_rm_fip_SearchByFileNo");
			s.Parameters.Add(new Parameter("p_fip_file_ind", file_ind));
			s.Parameters.Add(new Parameter("p_fip_file_no", file_no));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteFilePartsSearch(s);
		}

		/// <summary>
		/// Search file records by Bar Code
		/// </summary>
		/// <param name="barCode">Bar Code</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>FilePartsSearchDataSet</returns>
		public FilePartsSearchDataSet SearchFilePartsByBarCode(long barCode, int maxRecords)
		{
			// Looks up parts by bar code, passed as a long, with the same row cap as the other
			// searches.
			StoredProcStatement s = new StoredProcStatement("usp_rm_fip_SearchByBarCode");
			s.Parameters.Add(new Parameter("p_fip_bc", barCode));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteFilePartsSearch(s);
		}

		/// <summary>
		/// Update file part status information
		/// </summary>
		/// <param name="partsList">parts list</param>
		/// <param name="userid">User Id</param>
		/// <param name="status">Status</param>
		/// <param name="statusDate">Status Date</param>
		/// <param name="store">Store</param>
		/// <param name="address">Store Address</param>
		/// <param name="userID">User Id</param>
		public void UpdateFilePartsStatus(List<int> partsList, string userid, string status, DateTime statusDate, string store, string address, string userID)
		{
			// Applies one status change to many parts in a single ReadUncommitted transaction, so
			// reads inside it do not wait on other transactions' locks. A missing part or any
			// failed call rolls back every part already changed in this call.
			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;
			try
			{
				tran = cn.BeginTransaction(IsolationLevel.ReadUncommitted);
				foreach (int partno in partsList)
				{
					// GetFilePartRecord throws when the id is unknown, so parts[0] always exists
					// after this line.
					FilePartsDataSet filepart = GetFilePartRecord(partno, tran);
					FilePartsDataSet.File_PartsDataTable parts = filepart.File_Parts;
					// Assigning fip_act_user marks the row Modified, so UpdateFileParts below
					// sends it with the Modify action. Store and address are overwritten only when
					// the given value is not an empty string; passing "" leaves the stored values.
					parts[0].fip_act_user = userid;
					if (store != "")
					{
						parts[0].fip_store_ind = store;
					}
					if (address != "")
					{
						parts[0].fip_store_add = address;
					}
					UpdateFileParts(filepart, tran);

					// After the part row is saved, a separate procedure records the status and its
					// date. It is keyed by the indicator, file number and part number of the row
					// just read. This call sends userID, while the row's fip_act_user above took
					// userid.
					StoredProcStatement s = new StoredProcStatement("usp_rm_fip_UpdateStatus");
					s.Parameters.Add(new Parameter("p_fipc_on_loc", status));
					s.Parameters.Add(new Parameter("p_fipc_date_loc", statusDate));
					s.Parameters.Add(new Parameter("p_fip_File_Ind", parts[0].fip_File_Ind));
					s.Parameters.Add(new Parameter("p_fip_File_No", parts[0].fip_File_No));
					s.Parameters.Add(new Parameter("p_fip_part_No", parts[0].fip_part_No));
					s.Parameters.Add(new Parameter("p_user_id", userID));

					IDbCommand cmd = s.Command;
					cmd.Transaction = tran;
					cmd.Connection = tran.Connection;
					SqlManager.ExecuteNonQuery(cmd);
				}

				tran.Commit();
			}
			catch (System.SystemException ex)
			{
				// A failed rollback is swallowed so that the ServiceException below carries the
				// original error.
				try
				{
					tran.Rollback();
				}
				catch (System.SystemException)
				{
				}

				throw new ServiceException("Unable to update file parts information", ex);
			}
			finally
			{
				cn.Close();
			}
		}

		/// <summary>
		/// Update file parts
		/// </summary>
		/// <param name="dsFileParts">File parts dataset</param>
		public void UpdateFileParts(FilePartsDataSet dsFileParts)
		{
			// Saves the part rows in one transaction around the internal overload, which follows
			// the same pattern as UpdateFiles.
			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;

			try
			{
				tran = cn.BeginTransaction();

				UpdateFileParts(dsFileParts, tran);
				tran.Commit();
			}
			catch (System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Unable to update file parts", ex);
			}
			finally
			{
				cn.Close();
			}
		}

		/// <summary>
		/// Update File Parts
		/// </summary>
		/// <param name="dsFileParts">File parts dataset</param>
		/// <param name="tran">Transaction</param>
		internal void UpdateFileParts(FilePartsDataSet dsFileParts, IDbTransaction tran)
		{
			// Uses the same RowState rules as UpdateFiles. Added rows get Add and a new
			// fip_act_date, Modified rows get Modify, and all other rows are skipped.
			if (dsFileParts.File_Parts == null) return;

			foreach (FilePartsDataSet.File_PartsRow row in dsFileParts.File_Parts.Rows)
			{
				string doInsert = "";

				switch (row.RowState)
				{
					case DataRowState.Added:
						doInsert = "Add";
						row.fip_act_date = DateTime.Now;
						break;
					case DataRowState.Modified:
						doInsert = "Modify";
						break;
					default:
						continue;
				}

				StoredProcStatement s = new StoredProcStatement("gsp_rm_fip_Update");
				s.Parameters.Add(new Parameter("p_action", doInsert));
				// Only fip_date_op and fip_remarks go through the untyped indexer and so may be
				// null. Every other field is read through its typed property and must hold a
				// value, which GetNewFilePartsRecord provides for new rows.
				s.Parameters.Add(new Parameter("p_fip_act_date", row.fip_act_date));
				s.Parameters.Add(new Parameter("p_fip_act_user", row.fip_act_user));
				s.Parameters.Add(new Parameter("p_fip_bc", row.fip_bc));
				s.Parameters.Add(new Parameter("p_fip_date_op", row["fip_date_op"]));
				s.Parameters.Add(new Parameter("p_fip_file_ind", row.fip_File_Ind));
				s.Parameters.Add(new Parameter("p_fip_file_no", row.fip_File_No));
				s.Parameters.Add(new Parameter("p_fip_id", row.fip_ID));
				s.Parameters.Add(new Parameter("p_fip_part_no", row.fip_part_No));
				s.Parameters.Add(new Parameter("p_fip_remarks", row["fip_remarks"]));
				s.Parameters.Add(new Parameter("p_fip_store_add", row.fip_store_add));
				s.Parameters.Add(new Parameter("p_fip_store_ind", row.fip_store_ind));

				IDbCommand cmd = s.Command;
				cmd.Transaction = tran;
				cmd.Connection = tran.Connection;
				SqlManager.ExecuteNonQuery(cmd);
			}
		}

		/// <summary>
		/// Delete File Part
		/// </summary>
		/// <param name="dds">Delete dataset</param>
		public void DeleteFilePart(DeleteDataSet dds)
		{
			// Deletes the listed parts in one transaction; one failure rolls back all of them.
			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;

			try
			{
				tran = cn.BeginTransaction();

				DeleteFilePart(dds, tran);
				tran.Commit();
			}
			catch (System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Unable to delete file part", ex);
			}
			finally
			{
				cn.Close();
			}
		}

		/// <summary>
		/// Delete file part
		/// </summary>
		/// <param name="dds">Delete dataset</param>
		/// <param name="tran">Transaction</param>
		internal void DeleteFilePart(DeleteDataSet dds, IDbTransaction tran)
		{
			// Each DeleteRow's id is sent as the part's fip_id to gsp_rm_fip_Delete, with its
			// acting user and date.
			foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
			{
				StoredProcStatement s = new StoredProcStatement("gsp_rm_fip_Delete");
				s.Parameters.Add(new Parameter("p_action", "Delete"));
				s.Parameters.Add(new Parameter("p_fip_act_date", row.act_date));
				s.Parameters.Add(new Parameter("p_fip_act_user", row.act_user));
				s.Parameters.Add(new Parameter("p_fip_id ", row.id));

				IDbCommand cmd = s.Command;
				cmd.Transaction = tran;
				cmd.Connection = tran.Connection;
				SqlManager.ExecuteNonQuery(cmd);
			}
		}
		#endregion // File Parts
		#region Tech Library
		/// <summary>
		/// Get Library Information
		/// </summary>
		/// <param name="item_no">Item Number</param>
		/// <returns>TechLibraryDataSet</returns>
		public TechLibraryDataSet GetTechLibraryRecord(int item_no)
		{
			// Uses the same transaction wrapper as GetFilesRecord, around the library item lookup.
			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;

			try
			{
				tran = cn.BeginTransaction();

				TechLibraryDataSet ds = GetTechLibraryRecord(item_no, tran);
				tran.Commit();

				return ds;
			}
			catch (System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Get tech library record error", ex);
			}
			finally
			{
				cn.Close();
			}
		}

		/// <summary>
		/// Get Library Information
		/// </summary>
		/// <param name="item_no">Item Number</param>
		/// <param name="tran">Transaction</param>
		/// <returns>TechLibraryDataSet</returns>
		internal TechLibraryDataSet GetTechLibraryRecord(int item_no, IDbTransaction tran)
		{
			// Reads one library item by item number through the caller's transaction and throws
			// when none is found. UpdateTechLibraryStatus relies on this before indexing the first
			// row.
			TechLibraryDataSet dsTechLibrary = new TechLibraryDataSet();
			StoredProcStatement s = new StoredProcStatement("usp_rm_tl_GetTechLibraryRecord");
			s.Parameters.Add(new Parameter("p_item_no", item_no));
			IDbCommand cmd = s.Command;
			cmd.Transaction = tran;
			cmd.Connection = tran.Connection;
			DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
			da.Fill(dsTechLibrary.Tech_Library);

			if (dsTechLibrary.Tech_Library.Rows.Count == 0)
			{
				throw new ServiceException("Tech library record not found");
			}

			return dsTechLibrary;
		}
		/// <summary>
		/// Creates a new tech library information
		/// </summary>
		/// <returns>TechLibraryDataSet</returns>
		public TechLibraryDataSet GetNewTechLibraryRecord()
		{
			// Follows the same pattern as GetNewFilesRecord. The item number is drawn inside this
			// transaction, which is committed once the new row is built.
			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;

			try
			{
				tran = cn.BeginTransaction();
				TechLibraryDataSet ds = GetNewTechLibraryRecord(tran);

				tran.Commit();
				return ds;
			}
			catch (System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Create tech library record error", ex);
			}
			finally
			{
				cn.Close();
			}
		}

		/// <summary>
		/// Creates a new tech library information
		/// </summary>
		/// <param name="tran">Transaction</param>
		/// <returns>TechLibraryDataSet</returns>
		internal TechLibraryDataSet GetNewTechLibraryRecord(IDbTransaction tran)
		{
			try
			{
				TechLibraryDataSet.Tech_LibraryRow row = null;
				TechLibraryDataSet ds = new TechLibraryDataSet();
				row = ds.Tech_Library.NewTech_LibraryRow();

				ParametersManager par = new ParametersManager();
				// Item_No is the next value of the TL sequence. The opening date and status date
				// start as database nulls, which UpdateTechLibrary sends as DBNull. tl_review_date
				// is not assigned here and is null-checked there before sending.
				int numb = par.GetNextSequenceNumber("TL", tran);

				row.Item_No = numb;
				row.tl_act_date = DateTime.Now;
				row.tl_act_user = "";
				row.tl_author7 = "";
				row.Settl_date_opNull();
				row.tl_desc7 = "";
				row.tl_edition = "";
				row.tl_ext_ref = "";
				row.tl_mat_type = "";
				row.tl_pub_place = "";
				row.tl_publisher = "";
				row.tl_remarks7 = "";
				row.tl_status = "S";
				row.Settl_status_dateNull();
				row.tl_store_ind = "";
				row.tl_subject7 = "";
				// UpdateTechLibrary reads tl_contents and the other text fields through typed
				// properties, so each starts as an empty string. tl_status starts as S.
				row.tl_contents = string.Empty;
				ds.Tech_Library.Rows.Add(row);

				return ds;
			}
			catch (System.SystemException ex)
			{
				throw new ServiceException("Create tech library record error", ex);
			}
		}

		/// <summary>
		/// Shared by the library searches: fresh connection, no transaction, rows filled into
		/// Tech_Library. The result is the editable TechLibraryDataSet type, so an edited search
		/// result can go to UpdateTechLibrary, where only rows changed since the fill are written.
		/// </summary>
		private TechLibraryDataSet ExecuteTechLibrarySearch(StoredProcStatement sp)
		{
			TechLibraryDataSet ds = new TechLibraryDataSet();
			IDbConnection cn = SqlManager.CreateConnection();

			try
			{
				IDbCommand cmd = sp.Command;
				cmd.Connection = cn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Tech_Library);
			}
			catch (System.SystemException ex)
			{
				throw new ServiceException("Tech library search error", ex);
			}
			finally
			{
				if (cn != null) cn.Close();
			}

			return ds;
		}

		/// <summary>
		/// Search tech library records by item number
		/// </summary>
		/// <param name="item_no">Item No</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>TechLibraryDataSet</returns>
		public TechLibraryDataSet SearchTechLibraryByItemNo(Int32 item_no, Int32 maxRecords)
		{
			// Looks up items by item number with a row cap.
			StoredProcStatement s = new StoredProcStatement("usp_rm_tl_SearchByItemNo");
			s.Parameters.Add(new Parameter("p_item_no", item_no));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteTechLibrarySearch(s);
		}

		/// <summary>
		/// Search tech library records by review date
		/// </summary>
		/// <param name="reviewDateFrom">Start Review Date</param>
		/// <param name="reviewDateTo">End Review Date</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>TechLibraryDataSet</returns>
		public TechLibraryDataSet SearchTechLibraryByReviewDate(DateTime reviewDateFrom, DateTime reviewDateTo, int maxRecords)
		{
			// Sends both ends of the review date range and the row cap to the procedure unchanged.
			StoredProcStatement s = new StoredProcStatement("usp_rm_tl_SearchByReviewDate");
			s.Parameters.Add(new Parameter("p_review_datef", reviewDateFrom));
			s.Parameters.Add(new Parameter("p_review_datet", reviewDateTo));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteTechLibrarySearch(s);
		}

		/// <summary>
		/// Search tech library records by tl_ext_ref
		/// </summary>
		/// <param name="tl_ext_ref">Internal Call No</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>TechLibraryDataSet</returns>
		public TechLibraryDataSet SearchTechLibraryByCallNo(string tl_ext_ref, int maxRecords)
		{
			// Searches on tl_ext_ref, sent as p_tl_ext_ref.
			StoredProcStatement s = new StoredProcStatement("usp_rm_tl_SearchByCallNo");
			s.Parameters.Add(new Parameter("p_tl_ext_ref", tl_ext_ref));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteTechLibrarySearch(s);
		}


		/// <summary>
		/// SearchByWordsInText
		/// </summary>
		/// <param name="searchType">Determines how the search is done</param>
		/// <param name="searchString">Text to search for</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		public TechLibraryDataSet SearchTechLibraryByWordInText(string searchType, string searchString, int maxRecords)
		{
			// searchType is sent in p_action and selects how the procedure matches the text. The
			// values it accepts are not checked here.
			StoredProcStatement s = new StoredProcStatement("usp_rm_tl_SearchByWordsInText");
			s.Parameters.Add(new Parameter("p_action", searchType));
			s.Parameters.Add(new Parameter("p_search", searchString));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteTechLibrarySearch(s);
		}

		/// <summary>
		/// Search tech library records by title and publish date
		/// </summary>
		/// <param name="searchString">keyword to be searched</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>TechLibraryDataSet</returns>
		public TechLibraryDataSet SearchTechLibraryByTitle(string searchString, int maxRecords, DateTime? publishDateFrom, DateTime? publishDateTo)
		{
			StoredProcStatement s = new StoredProcStatement("usp_rm_tl_SearchByTitleAndPublishedDate");
			s.Parameters.Add(new Parameter("p_search", searchString));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			// Absent dates are sent as DBNull rather than left out, so the procedure always
			// receives both. For example, only publishDateFrom set sends that date and a null
			// p_date_to.
			if (publishDateFrom.HasValue)
			{
				s.Parameters.Add(new Parameter("p_date_from", (DateTime)publishDateFrom));
			}
			else
			{
				s.Parameters.Add(new Parameter("p_date_from", DBNull.Value));
			}
			if (publishDateTo.HasValue)
			{
				s.Parameters.Add(new Parameter("p_date_to", (DateTime)publishDateTo));
			}
			else
			{
				s.Parameters.Add(new Parameter("p_date_to", DBNull.Value));
			}
			return ExecuteTechLibrarySearch(s);
		}

		/// <summary>
		/// Get Print Data
		/// </summary>
		/// <param name="list">List Key</param>
		/// <returns>Form DataSet</returns>
		public FormsDataSet GetPrintData(string list)
		{
			// Fetches print rows for a list key into FormsDataSet.FormData on its own connection,
			// with no transaction. A failure is wrapped in a ServiceException.
			IDbConnection cn = SqlManager.CreateConnection();
			FormsDataSet ds = new FormsDataSet();

			try
			{
				StoredProcStatement s = new StoredProcStatement("srvrm_print_library");
				s.Parameters.Add(new Parameter("w_list", list));
				IDbCommand cmd = s.Command;
				cmd.Connection = cn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.FormData);
			}
			catch (System.SystemException ex)
			{
				throw new ServiceException("Get library print data error", ex);
			}
			finally
			{
				cn.Close();
			}

			return ds;
		}

		/// <summary>
		/// Update library information
		/// </summary>
		/// <param name="techList">Tech Library Item No</param>
		/// <param name="userid">User Id</param>
		/// <param name="status">Status</param>
		/// <param name="statusDate">Status Date</param>
		public void UpdateTechLibraryStatus(List<int> techList, string userid, string status, DateTime statusDate)
		{
			// Sets status, status date and acting user on every listed item in one ReadUncommitted
			// transaction. Each item is read, changed (which marks it Modified) and written
			// through UpdateTechLibrary before the next. A missing item or failed write rolls back
			// them all.
			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;
			try
			{
				tran = cn.BeginTransaction(IsolationLevel.ReadUncommitted);
				foreach (int itemNo in techList)
				{
					TechLibraryDataSet tech = GetTechLibraryRecord(itemNo, tran);
					TechLibraryDataSet.Tech_LibraryDataTable techs = tech.Tech_Library;
					techs[0].tl_act_user = userid;
					techs[0].tl_status_date = statusDate;
					techs[0].tl_status = status;
					UpdateTechLibrary(tech, tran);
				}

				tran.Commit();
			}
			catch (System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch (System.SystemException)
				{
				}

				throw new ServiceException("Unable to update library status information", ex);
			}
			finally
			{
				cn.Close();
			}
		}

		/// <summary>
		/// Update library information
		/// </summary>
		/// <param name="dsTechLibrary">Tech Library dataset</param>
		public void UpdateTechLibrary(TechLibraryDataSet dsTechLibrary)
		{
			// Saves the library rows in one transaction around the internal overload.
			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;

			try
			{
				tran = cn.BeginTransaction();

				UpdateTechLibrary(dsTechLibrary, tran);
				tran.Commit();
			}
			catch (System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Unable to update tech library", ex);
			}
			finally
			{
				cn.Close();
			}
		}

		/// <summary>
		/// Update Tech Library
		/// </summary>
		/// <param name="dsTechLibrary">Tech Library dataset</param>
		/// <param name="tran">Transaction</param>
		internal void UpdateTechLibrary(TechLibraryDataSet dsTechLibrary, IDbTransaction tran)
		{
			// Uses the same RowState rules as the other update methods; Added rows are stamped
			// with a new tl_act_date.
			if (dsTechLibrary.Tech_Library == null) return;

			foreach (TechLibraryDataSet.Tech_LibraryRow row in dsTechLibrary.Tech_Library.Rows)
			{
				string doInsert = "";

				switch (row.RowState)
				{
					case DataRowState.Added:
						doInsert = "Add";
						row.tl_act_date = DateTime.Now;
						break;
					case DataRowState.Modified:
						doInsert = "Modify";
						break;
					default:
						continue;
				}

				StoredProcStatement s = new StoredProcStatement("gsp_rm_tl_Update");
				s.Parameters.Add(new Parameter("p_action", doInsert));
				s.Parameters.Add(new Parameter("p_item_no", row.Item_No));
				s.Parameters.Add(new Parameter("p_tl_act_date", row["tl_act_date"]));
				s.Parameters.Add(new Parameter("p_tl_act_user", row.tl_act_user));
				s.Parameters.Add(new Parameter("p_tl_author7", row["tl_author7"]));
				// The opening and review dates are tested with the typed null checks because their
				// typed properties throw on a null column, and a null is sent as DBNull. The other
				// nullable columns get the same effect through the row indexer.
				if (row.Istl_date_opNull())
				{
					s.Parameters.Add(new Parameter("p_tl_date_op", DBNull.Value));
				}
				else
				{
					s.Parameters.Add(new Parameter("p_tl_date_op", row.tl_date_op));
				}
				s.Parameters.Add(new Parameter("p_tl_desc7", row["tl_desc7"]));
				s.Parameters.Add(new Parameter("p_tl_edition", row.tl_edition));
				s.Parameters.Add(new Parameter("p_tl_ext_ref", row.tl_ext_ref));
				s.Parameters.Add(new Parameter("p_tl_mat_type", row.tl_mat_type));
				s.Parameters.Add(new Parameter("p_tl_pub_place", row.tl_pub_place));
				s.Parameters.Add(new Parameter("p_tl_publisher", row.tl_publisher));
				s.Parameters.Add(new Parameter("p_tl_remarks7", row.tl_remarks7));
				s.Parameters.Add(new Parameter("p_tl_status", row.tl_status));
				s.Parameters.Add(new Parameter("p_tl_status_date", row["tl_status_date"]));
				s.Parameters.Add(new Parameter("p_tl_store_ind", row.tl_store_ind));
				s.Parameters.Add(new Parameter("p_tl_subject7", row["tl_subject7"]));
				// tl_contents is read through its typed property, so it must hold a value; new
				// rows get an empty string.
				s.Parameters.Add(new Parameter("p_tl_contents", row.tl_contents));

				if (row.Istl_review_dateNull())
				{
					s.Parameters.Add(new Parameter("p_tl_review_date", DBNull.Value));
				}
				else
				{
					s.Parameters.Add(new Parameter("p_tl_review_date", row.tl_review_date));
				}

				IDbCommand cmd = s.Command;
				cmd.Transaction = tran;
				cmd.Connection = tran.Connection;
				SqlManager.ExecuteNonQuery(cmd);
			}
		}

		/// <summary>
		/// Delete library
		/// </summary>
		/// <param name="dds">Delete dataset</param>
		public void DeleteTechLibrary(DeleteDataSet dds)
		{
			// Deletes the listed library items in one transaction.
			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;

			try
			{
				tran = cn.BeginTransaction();

				DeleteTechLibrary(dds, tran);
				tran.Commit();
			}
			catch (System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Unable to delete tech library record", ex);
			}
			finally
			{
				cn.Close();
			}
		}

		/// <summary>
		/// Delete tech library
		/// </summary>
		/// <param name="dds">Delete dataset</param>
		/// <param name="tran">Transaction</param>
		internal void DeleteTechLibrary(DeleteDataSet dds, IDbTransaction tran)
		{
			// Each DeleteRow's id is sent as the item number, with the acting user and date.
			foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
			{
				StoredProcStatement s = new StoredProcStatement("gsp_rm_tl_Delete");
				s.Parameters.Add(new Parameter("p_action", "Delete"));
				s.Parameters.Add(new Parameter("p_item_no ", row.id));
				s.Parameters.Add(new Parameter("p_tl_act_date", row.act_date));
				s.Parameters.Add(new Parameter("p_tl_act_user", row.act_user));

				IDbCommand cmd = s.Command;
				cmd.Transaction = tran;
				cmd.Connection = tran.Connection;
				SqlManager.ExecuteNonQuery(cmd);
			}
		}
		#endregion // Tech Library
		#region Deeds
		/// <summary>
		/// Get Deeds Information
		/// </summary>
		/// <param name="dr_rsn">dr_rsn</param>
		/// <returns>DeedsDataSet</returns>
		public DeedsDataSet GetDeedsRecord(int dr_rsn)
		{
			// Transaction wrapper whose finally block closes the connection only if it is not
			// already closed.
			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;

			try
			{
				tran = cn.BeginTransaction();

				DeedsDataSet ds = GetDeedsRecord(dr_rsn, tran);
				tran.Commit();

				return ds;
			}
			catch (System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Get deeds record error", ex);
			}
			finally
			{
				if (cn != null)
				{
					if (!cn.State.Equals(ConnectionState.Closed))
					{
						cn.Close();
					}
				}
			}
		}

		/// <summary>
		/// Get Deeds Information
		/// </summary>
		/// <param name="dr_rsn">dr_rsn</param>
		/// <param name="tran">Transaction</param>
		/// <returns>DeedsDataSet</returns>
		internal DeedsDataSet GetDeedsRecord(int dr_rsn, IDbTransaction tran)
		{
			// Unlike the other single-record reads, this one does not throw on an empty result, so
			// an unknown RSN yields an empty Deeds table. ReleaseDeeds and ReturnDeeds index
			// Deeds[0]; the IndexOutOfRangeException raised there is a SystemException that rolls
			// back their whole batch.
			DeedsDataSet dsDeeds = new DeedsDataSet();
			StoredProcStatement s = new StoredProcStatement("usp_rm_dr_GetDeedsRecord");
			s.Parameters.Add(new Parameter("p_dr_rsn", dr_rsn));
			IDbCommand cmd = s.Command;
			cmd.Transaction = tran;
			cmd.Connection = tran.Connection;
			DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
			da.Fill(dsDeeds.Deeds);

			return dsDeeds;
		}

		/// <summary>
		/// Get Deeds Schedule
		/// </summary>
		/// <param name="ClientNoFrom">Client No From</param>
		/// <param name="ClientNoTo">Client No To</param>
		/// <returns>FormsDataSet</returns>
		public FormsDataSet GetDeedStatementData(string ClientNoFrom, string ClientNoTo)
		{
			// Fills deed statement rows for a client number range. Both ends are passed as strings
			// unchanged, with no transaction.
			FormsDataSet ds = new FormsDataSet();
			IDbConnection cn = SqlManager.CreateConnection();

			try
			{
				StoredProcStatement s = new StoredProcStatement("srvcm_cmpdd");
				s.Parameters.Add(new Parameter("w_nof", ClientNoFrom));
				s.Parameters.Add(new Parameter("w_not", ClientNoTo));
				IDbCommand cmd = s.Command;
				cmd.Connection = cn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.FormData);
			}
			catch (System.SystemException ex)
			{
				throw new ServiceException("Unable to obtain Deed Statement Data", ex);
			}
			finally
			{
				if (cn != null)
				{
					if (!cn.State.Equals(ConnectionState.Closed))
					{
						cn.Close();
					}
				}
			}
			return ds;
		}

		public DeedsDataSet.DeedsDataTable GetDeedsRecords(List<int> deedRsns)
		{
			// Loads several deeds in one call by joining the RSNs with commas: [5, 9, 12] becomes
			// "5,9,12", and an empty list becomes an empty string. SqlHelper.FillDataTable runs
			// the procedure and uses the given message on failure.
			const string sql = "usp_rm_dr_GetDeedsRecords";
			var parameters = new Dictionary<string, object>
			{
				{ "p_dr_rsns", string.Join(",", deedRsns) }
			};

			var deeds = SqlHelper.FillDataTable<DeedsDataSet.DeedsDataTable>(sql, parameters, "Unable to retrieve data");

			return deeds;
		}

		/// <summary>
		/// Creates a new deed information
		/// </summary>
		/// <returns>DeedsDataSet</returns>
		public DeedsDataSet GetNewDeedRecord()
		{
			// Builds an unsaved deed row without touching the database. dr_RSN starts at 0 and the
			// packet number empty; optional dates, the release entity id and the expiry date start
			// as nulls. dr_status starts as S and dr_rel_status as C. As an Added row it is
			// inserted by UpdateDeeds with the Add action.
			try
			{
				DeedsDataSet ds = new DeedsDataSet();
				DeedsDataSet.DeedsRow row = ds.Deeds.NewDeedsRow();

				row.dr_act_date = DateTime.Now;
				row.dr_act_user = "";
				row.dr_action = "";
				row.dr_client = "";
				row.Setdr_date_recNull();
				row.Setdr_date_relNull();
				row.Setdr_date_retNull();
				row.dr_details = "";
				row.Setdr_doc_dateNull();
				row.dr_doc_type = "";
				row.dr_packet_no = "";
				row.dr_prev_rel = "";
				row.dr_reason = "";
				row.Setdr_rel_entity_idNull();
				row.dr_rel_rec_no = 0;
				row.dr_rel_status = "C";
				row.dr_rel_to = "";
				row.dr_RSN = 0;
				row.dr_sname = "";
				row.dr_status = "S";
				row.dr_storage = string.Empty;
				row.dr_reference = "";
				row.dr_matter = 0;
				row.Setdr_exp_dateNull();

				ds.Deeds.Rows.Add(row);

				return ds;
			}
			catch (System.SystemException ex)
			{
				throw new ServiceException("Create deeds record error", ex);
			}
		}

		public int UpdateDeedParties(PartyDataSet dsDeedParty)
		{
			// Writes deed parties in one transaction and returns the cmp_ID the database reports
			// for the last row written, or 0 when no row was Added or Modified. The connection is
			// closed only if it is still open.
			int deedPartyId = 0;

			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;

			try
			{
				tran = cn.BeginTransaction();

				deedPartyId = UpdateDeedParties(dsDeedParty, tran);
				tran.Commit();
			}
			catch (System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Unable to add/update deed parties", ex);
			}
			finally
			{
				if (cn.State.Equals((ConnectionState.Open)))
				{
					cn.Close();
				}
			}

			return deedPartyId;
		}

		/// <summary>
		/// Update Deed Parties
		/// </summary>
		/// <param name="dsDeedParty">Party dataset</param>
		/// <param name="trans">Transaction</param>
		internal int UpdateDeedParties(PartyDataSet dsDeedParty, IDbTransaction trans)
		{
			int deedPartyId = 0;

			foreach (PartyDataSet.VMatterParty1Row row in dsDeedParty.VMatterParty1.Rows)
			{
				string doInsert = "";

				switch (row.RowState)
				{
					case DataRowState.Added:
						// A new party gets the current time in cmp_act_date before it is sent.
						row.cmp_act_date = DateTime.Now;
						doInsert = "Add";
						break;
					case DataRowState.Modified:
						doInsert = "Modify";
						break;
					// Rows that are neither added nor modified are skipped; deleted rows' values can no
					// longer be read, and removal goes through DeleteDeedParty instead.
					case DataRowState.Deleted:
					default:
						continue;
				}

				StoredProcStatement s = new StoredProcStatement("gsp_ma_cmp_Update");
				s.Parameters.Add(new Parameter("p_action", doInsert));
				s.Parameters.Add(new Parameter("p_cmp_act_date", row.cmp_act_date));
				s.Parameters.Add(new Parameter("p_cmp_act_usr", row.cmp_act_usr));
				// p_cmp_id is InputOutput: the row's current cmp_ID goes in, and after the call
				// the value the procedure leaves there is read back.
				s.Parameters.Add(new Parameter("p_cmp_id", row.cmp_ID, ParameterDirection.InputOutput));
				s.Parameters.Add(new Parameter("p_cmp_matter", row.cmp_matter));
				s.Parameters.Add(new Parameter("p_cmp_person", row.cmp_person));
				s.Parameters.Add(new Parameter("p_cmp_remarks", row.cmp_remarks));
				s.Parameters.Add(new Parameter("p_cmp_type", row.cmp_type));
				// Every row written here carries the fixed party indicator D, passed as a char.
				s.Parameters.Add(new Parameter("p_cmp_party_ind", 'D'));

				IDbCommand cmd = s.Command;
				cmd.Transaction = trans;
				cmd.Connection = trans.Connection;

				SqlManager.ExecuteNonQuery(cmd);

				// The value is read by the name @p_cmp_id and overwritten on each pass, so with
				// several rows only the last id is returned; it is not copied back into the row. A
				// DBNull there fails the int cast with an InvalidCastException, which rolls back
				// the public overload.
				deedPartyId = ((int)((IDataParameter)cmd.Parameters["@p_cmp_id"]).Value);
			}

			return deedPartyId;
		}

		/// <summary>
		/// Delete Deed Party
		/// </summary>
		/// <param name="dds">Delete dataset</param>
		public void DeleteDeedParty(DeleteDataSet dds)
		{
			// Deletes the listed parties in one transaction, closing the connection only if it is
			// still open.
			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;

			try
			{
				tran = cn.BeginTransaction();

				DeleteDeedParty(dds, tran);
				tran.Commit();
			}
			catch (System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Delete deed party", ex);
			}
			finally
			{
				if (cn.State.Equals((ConnectionState.Open)))
				{
					cn.Close();
				}
			}
		}

		/// <summary>
		/// Delete deed party
		/// </summary>
		/// <param name="dds">Delete dataset</param>
		/// <param name="tran">Transaction</param>
		internal void DeleteDeedParty(DeleteDataSet dds, IDbTransaction tran)
		{
			foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
			{
				StoredProcStatement s = new StoredProcStatement("gsp_ma_cmp_Delete");
				s.Parameters.Add(new Parameter("p_action", "Delete"));
				// An act_date equal to what DateTime.Parse returns for "01/01/01" under the
				// current culture is sent as DBNull, so such a row records no acting date. Any
				// other date is passed through unchanged.
				if (row.act_date == DateTime.Parse("01/01/01"))
				{
					s.Parameters.Add(new Parameter("p_cmp_act_date", DBNull.Value));
				}
				else
				{
					s.Parameters.Add(new Parameter("p_cmp_act_date", row.act_date));
				}
				s.Parameters.Add(new Parameter("p_cmp_act_usr", row.act_user));
				s.Parameters.Add(new Parameter("p_cmp_id", row.id));

				IDbCommand cmd = s.Command;
				cmd.Transaction = tran;
				cmd.Connection = tran.Connection;
				SqlManager.ExecuteNonQuery(cmd);
			}
		}

		/// <summary>
		/// Gets next packet number in the format '[client db]-###-###'
		/// </summary>
		/// <param name="client">Client no.</param>
		/// <returns>Formatted next packet no.</returns>
		public string GetNextPacketNo(string client = null, string packetNumber = null)
		{
			// Packet numbers are generated only when the CA/LDNO parameter exists and its flag is
			// not N. Otherwise the ServiceException is thrown before any connection opens, outside
			// the try, so it is not wrapped a second time.
			var parametersManager = new ParametersManager();
			var lookupResult = parametersManager.SearchByParTypeAndCode("CA", "LDNO");
			if (lookupResult == null || lookupResult.Parameters == null || lookupResult.Parameters.Count == 0 ||
				lookupResult.Parameters[0].Par_Flag == "N")
				throw new ServiceException("Packet number must be manually assigned.");

			IDbConnection connection = null;
			try
			{
				connection = SqlManager.CreateConnection();
				// With no client, a new bundle from GetNextBundle is left-padded to six characters
				// and given -001-001; a bundle of 457 gives 000457-001-001. A null bundle makes
				// PadLeft throw, and that exception is wrapped below.
				if (string.IsNullOrEmpty(client))
					return GetNextBundle(connection).PadLeft(6, '0') + "-001-001";

				// find max packet
				var maxPacket = GetMaxPacket(connection, client, packetNumber);
				// When no packet number is given and the client has no incrementable packet, a new
				// bundle is started just as for a missing client.
				if (string.IsNullOrEmpty(packetNumber) && string.IsNullOrEmpty(maxPacket))
					return GetNextBundle(connection).PadLeft(6, '0') + "-001-001";
				// With no packet number given, the client's highest packet is incremented, so
				// 000457-001-003 becomes 000457-001-004. With a number given, it is incremented
				// itself when no stored packet matches, or when it is longer than and contains the
				// match: given 000457-002 with match 000457, the result is 000457-003.
				if (string.IsNullOrEmpty(packetNumber))
					return IncrementDocumentNumber(maxPacket);
				// search for existing packet no.
				if (string.IsNullOrEmpty(maxPacket) || ((packetNumber.Length > maxPacket.Length) && packetNumber.Contains(maxPacket)))
					return IncrementDocumentNumber(packetNumber);
				// When the given number has two parts but the match has three, the match is cut to
				// two before incrementing. Given 000457-001 with 000457-004-002 found, the result
				// is 000457-005. Otherwise the match is incremented with all its parts.
				if (packetNumber.Split('-').Length == 2 && maxPacket.Split('-').Length == 3)
					maxPacket = TrimDocumentNumber(maxPacket);
				return IncrementDocumentNumber(maxPacket);
			}
			catch (SystemException exc)
			{
				throw new ServiceException("Failed to get the next packet number for client/bundle", exc);
			}
			finally
			{
				if (connection != null) connection.Close();
			}
		}

		/// <summary>
		/// Returns the highest packet stored for the client, or null when there is none. If
		/// packetNumber contains a dash, only packets starting with its trimmed form qualify:
		/// 000457-001-004 gives LIKE 000457-001%. The packetNumber parameter is always added, even
		/// without the LIKE clause, and then holds just %.
		/// </summary>
		private string GetMaxPacket(IDbConnection conn, string client, string packetNumber = null, bool onlyIncrementable = true)
		{
			var command = conn.CreateCommand();
			command.CommandText = "SELECT TOP 1 dr_packet_no FROM deeds WHERE dr_client = @client";
			if (!string.IsNullOrEmpty(packetNumber) && packetNumber.Count(c => c == '-') > 0)
				command.CommandText += " AND dr_packet_no like @packetNumber";

			// With onlyIncrementable, a row qualifies in one of three ways, each requiring
			// ISNUMERIC to be 1 and no full stop. Either the whole value qualifies, or
			// dbo.fn_entry's part 3 does, or dbo.fn_entry's part 2 does while part 3 has zero
			// length.
			if (onlyIncrementable)
				command.CommandText += @"
AND (
    ISNUMERIC(dr_packet_no) = 1 AND CHARINDEX('.', dr_packet_no) = 0
    OR
    ISNUMERIC(dbo.fn_entry(3, dr_packet_no, '-')) = 1 AND CHARINDEX('.', dbo.fn_entry(3, dr_packet_no, '-')) = 0
    OR
    (ISNUMERIC(dbo.fn_entry(2, dr_packet_no, '-')) = 1 AND CHARINDEX('.', dbo.fn_entry(2, dr_packet_no, '-')) = 0 AND LEN(dbo.fn_entry(3, dr_packet_no, '-')) = 0)
)";

			// Each value dbo.fn_entry gives for positions 1 to 3 is left-padded with zeros to nine
			// characters before sorting, so the string sort matches numeric order for digit-only
			// parts. For example, 12 sorts as 000000012, above 9 as 000000009, and TOP 1 keeps the
			// highest.
			command.CommandText += @"
ORDER BY
    RIGHT('000000000' + dbo.fn_entry(1, dr_packet_no, '-'), 9) desc,
    RIGHT('000000000' + dbo.fn_entry(2, dr_packet_no, '-'), 9) desc,
    RIGHT('000000000' + dbo.fn_entry(3, dr_packet_no, '-'), 9) desc;
";
			var clientParam = new SqlParameter("client", client);
			var packetParam = new SqlParameter("packetNumber", TrimDocumentNumber(packetNumber) + "%");
			command.Parameters.Add(clientParam);
			command.Parameters.Add(packetParam);
			// A null scalar stays null through the null-conditional, and a database null turns
			// into an empty string. GetNextPacketNo treats both as "no packet" through
			// IsNullOrEmpty.
			return SqlManager.ExecuteScalar(command)?.ToString();
		}

		/// <summary>
		/// Asks dbo.fn_next_bundle for the next bundle and returns it as text, or null for a null
		/// scalar. Padding to six characters is left to GetNextPacketNo.
		/// </summary>
		private string GetNextBundle(IDbConnection conn)
		{
			var command = conn.CreateCommand();
			command.CommandText = "SELECT dbo.fn_next_bundle();";
			string bundle = SqlManager.ExecuteScalar(command)?.ToString();
			return bundle;
		}
		/// <summary>
		/// Drops the last dash and everything after it: 000457-001-004 becomes 000457-001, and
		/// 000457-001 becomes 000457. A value without a dash is returned unchanged. Null or
		/// whitespace gives an empty string, which leaves GetMaxPacket's pattern as a bare %.
		/// </summary>
		private string TrimDocumentNumber(string packetNumber)
		{
			if (string.IsNullOrWhiteSpace(packetNumber))
				return string.Empty;
			if (packetNumber.Count(c => c == '-') < 1)
				return packetNumber;
			int index = packetNumber.LastIndexOf('-');
			return packetNumber.Remove(index, packetNumber.Length - index);
		}
		/// <summary>
		/// Splits at dashes and parses each part, then rebuilds the number with the last numeric
		/// part raised by one. A numeric first part is padded to six characters and parts two and
		/// three to three. So 000457-001-004 gives 000457-001-005, 000457-7 gives 000457-008, and
		/// ABC-12 gives ABC-013. A null input makes Split throw.
		/// </summary>
		private string IncrementDocumentNumber(string packetNumber)
		{
			var paths = packetNumber.Split('-');
			var pathNumbers = new int[paths.Length];
			for (int i = 0; i < paths.Length; i++)
			{
				// A part that is empty or not a whole number is marked -1, so it is neither
				// incremented nor padded. For example, 000457- gives 000457-001, because the empty
				// second part is then filled with 001.
				if (!int.TryParse(paths[i], out pathNumbers[i]))
					pathNumbers[i] = -1;
			}

			// ensure format
			if (paths[0].Length < 6 && pathNumbers[0] >= 0) paths[0] = paths[0].PadLeft(6, '0');

			// A single part gets -001 appended instead of being incremented, so 457 gives
			// 000457-001.
			if (paths.Length == 1)
				return paths[0] + "-001";
			// The increment is done on the parsed number and drops leading zeros, which the
			// padding below restores for parts two and three. Nothing wraps: 000457-999 gives
			// 000457-1000.
			if (paths.Length > 1 && pathNumbers[pathNumbers.Length - 1] >= 0)
				paths[paths.Length - 1] = (pathNumbers[pathNumbers.Length - 1] + 1).ToString();
			if (string.IsNullOrEmpty(paths[1])) paths[1] = "001";
			else if (paths[1].Length < 3 && pathNumbers[1] >= 0) paths[1] = paths[1].PadLeft(3, '0');

			// Only parts one to three are joined. With four parts the fourth is incremented but
			// left out, so 1-2-3-4 gives 000001-002-003.
			if (paths.Length == 2)
				return paths[0] + "-" + paths[1];
			// paths[2] present
			if (string.IsNullOrEmpty(paths[2])) paths[2] = "001";
			else if (paths[2].Length < 3 && pathNumbers[2] >= 0) paths[2] = paths[2].PadLeft(3, '0');

			return paths[0] + "-" + paths[1] + "-" + paths[2];
		}

		public int ResolvePacketNo(string packetNo)
		{
			// Returns the integer the procedure reports for a packet number by parsing the
			// scalar's text. A null scalar throws NullReferenceException, and a database null or
			// non-numeric text throws FormatException. Both are wrapped in a ServiceException.
			IDbConnection cn = SqlManager.CreateConnection();

			try
			{
				StoredProcStatement s = new StoredProcStatement("usp_rm_dr_ResolvePacketNo");
				s.Parameters.Add(new Parameter("p_dr_packet_no", packetNo));
				IDbCommand cmd = s.Command;
				cmd.Connection = cn;

				return int.Parse(SqlManager.ExecuteScalar(cmd).ToString());
			}
			catch (SystemException ex)
			{
				throw new ServiceException("Failed to resolve packet number for deed", ex);
			}
			finally
			{
				cn.Close();
			}
		}

		public string ResolveDeedRSN(int rsn)
		{
			// Returns the scalar's text for an RSN. A null scalar gives an empty string, and a
			// database null does too through ToString.
			IDbConnection cn = SqlManager.CreateConnection();

			try
			{
				StoredProcStatement s = new StoredProcStatement("usp_rm_dr_ResolveRSN");
				s.Parameters.Add(new Parameter("p_dr_rsn", rsn));

				IDbCommand cmd = s.Command;
				cmd.Connection = cn;
				var executeScalar = SqlManager.ExecuteScalar(cmd);
				string deedNo = "";
				if (executeScalar != null)
				{
					deedNo = executeScalar.ToString();
				}
				return deedNo;
			}
			catch (SystemException ex)
			{
				throw new ServiceException("Failed to resolve deed no", ex);
			}
			finally
			{
				cn.Close();
			}
		}

		/// <summary>
		/// Fills DeedsSearchDataSet.Deeds, a search type separate from the editable DeedsDataSet,
		/// on its own connection with no transaction.
		/// </summary>
		private DeedsSearchDataSet ExecuteDeedsSearch(StoredProcStatement sp)
		{
			DeedsSearchDataSet ds = new DeedsSearchDataSet();
			IDbConnection cn = SqlManager.CreateConnection();

			try
			{
				IDbCommand cmd = sp.Command;
				cmd.Connection = cn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Deeds);
			}
			catch (System.SystemException ex)
			{
				throw new ServiceException("Deeds search error", ex);
			}
			finally
			{
				if (cn != null) cn.Close();
			}

			return ds;
		}

		/// <summary>
		/// Search deeds records by Client
		/// </summary>
		/// <param name="dr_client">Client Code</param>
		/// <returns>DeedsSearchDataSet</returns>
		public DeedsSearchDataSet SearchDeedsByClient(string dr_client)
		{
			// The only deeds search without a row cap; every row the procedure returns is loaded.
			StoredProcStatement s = new StoredProcStatement("usp_rm_dr_SearchByClient");
			s.Parameters.Add(new Parameter("p_dr_client", dr_client));
			return ExecuteDeedsSearch(s);
		}

		/// <summary>
		/// Search deeds records by Client Entity Id
		/// </summary>
		/// <param name="dr_client">Client Code</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>DeedsSearchDataSet</returns>
		public DeedsSearchDataSet SearchDeedsByEntityId(string dr_client, int maxRecords)
		{
			// Searches by client code with a row cap, without the exec_rel filter that most other
			// deeds searches send.
			StoredProcStatement s = new StoredProcStatement("usp_rm_dr_SearchByEntityId");
			s.Parameters.Add(new Parameter("p_dr_client", dr_client));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteDeedsSearch(s);
		}

		/// <summary>
		/// Search deeds records by client
		/// </summary>
		/// <param name="dr_client">Client Code</param>
		/// <param name="exec_rel">Executed/Released</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>DeedsSearchDataSet</returns>
		public DeedsSearchDataSet SearchDeedsByClientId(string dr_client, string exec_rel, int maxRecords)
		{
			// exec_rel is passed unchanged as p_exec_rel here and in every deeds search that takes
			// it.
			StoredProcStatement s = new StoredProcStatement("usp_rm_dr_SearchByClientId");
			s.Parameters.Add(new Parameter("p_dr_client", dr_client));
			s.Parameters.Add(new Parameter("p_exec_rel", exec_rel));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteDeedsSearch(s);
		}

		/// <summary>
		/// Search deeds records by client name doc details
		/// </summary>
		/// <param name="clientNameSearch">Client Name Search</param>
		/// <param name="exec_rel">Executed/Released</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>DeedsSearchDataSet</returns>
		public DeedsSearchDataSet SearchDeedsByClientNameDocDetails(string clientNameSearch, string exec_rel, int maxRecords)
		{
			// Sends a name or details search string in p_search together with exec_rel and the
			// cap.
			StoredProcStatement s = new StoredProcStatement("usp_rm_dr_SearchByClientNameDocDetails");
			s.Parameters.Add(new Parameter("p_search", clientNameSearch));
			s.Parameters.Add(new Parameter("p_exec_rel", exec_rel));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteDeedsSearch(s);
		}

		/// <summary>
		/// Search record by Packet No
		/// </summary>
		/// <param name="dr_packet_no">Packet No</param>
		/// <param name="exec_rel">Executed/Released</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>DeedsSearchDataSet</returns>
		public DeedsSearchDataSet SearchDeedsByPacketNo(string dr_packet_no, string exec_rel, int maxRecords)
		{
			StoredProcStatement s = new StoredProcStatement("usp_rm_dr_SearchByPacketNo");
			s.Parameters.Add(new Parameter("p_dr_packet_no", dr_packet_no));
			s.Parameters.Add(new Parameter("p_exec_rel", exec_rel));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteDeedsSearch(s);
		}

		/// <summary>
		/// Search deeds records by word in text
		/// </summary>
		/// <param name="dr_details">Details</param>
		/// <param name="dr_client">Client Code</param>
		/// <param name="exec_rel">Executed/Released</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>DeedsSearchDataSet</returns>
		public DeedsSearchDataSet SearchDeedsByWIT(string dr_details, string dr_client, string exec_rel, int maxRecords)
		{
			// Combines the search text with a client code, so both are sent in one call.
			StoredProcStatement s = new StoredProcStatement("usp_rm_dr_SearchByWIT");
			s.Parameters.Add(new Parameter("p_search", dr_details));
			s.Parameters.Add(new Parameter("p_dr_client", dr_client));
			s.Parameters.Add(new Parameter("p_exec_rel", exec_rel));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteDeedsSearch(s);
		}

		/// <summary>
		/// Search deeds records by word in text and document date
		/// </summary>
		/// <param name="dr_details">Details</param>
		/// <param name="exec_rel">Executed/Released</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>DeedsSearchDataSet</returns>
		public DeedsSearchDataSet SearchDeedsByWITAndDate(string dr_details, string exec_rel, int maxRecords, DateTime? dateFrom, DateTime? dateTo)
		{
			StoredProcStatement s = new StoredProcStatement("usp_rm_dr_SearchByWITAndDate");
			s.Parameters.Add(new Parameter("p_search", dr_details));
			s.Parameters.Add(new Parameter("p_exec_rel", exec_rel));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			// Absent document dates are sent as DBNull, so the procedure always gets both range
			// ends.
			if (dateFrom.HasValue)
			{
				s.Parameters.Add(new Parameter("p_doc_date_from", dateFrom.Value));
			}
			else
			{
				s.Parameters.Add(new Parameter("p_doc_date_from", DBNull.Value));
			}
			if (dateTo.HasValue)
			{
				s.Parameters.Add(new Parameter("p_doc_date_to", dateTo.Value));
			}
			else
			{
				s.Parameters.Add(new Parameter("p_doc_date_to", DBNull.Value));
			}
			return ExecuteDeedsSearch(s);
		}

		/// <summary>
		/// Search deeds records by deed holder
		/// </summary>
		/// <param name="dr_sname">Deed Holder</param>
		/// <param name="exec_rel">Executed/Released</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>DeedsSearchDataSet</returns>
		public DeedsSearchDataSet SearchDeedsByDeedHolder(string dr_sname, string exec_rel, int maxRecords)
		{
			StoredProcStatement s = new StoredProcStatement("usp_rm_dr_SearchByDeedHolder");
			s.Parameters.Add(new Parameter("p_dr_sname", dr_sname));
			s.Parameters.Add(new Parameter("p_exec_rel", exec_rel));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteDeedsSearch(s);
		}

		/// <summary>
		/// Search deeds records by document type
		/// </summary>
		/// <param name="dr_doc_type">Document Type</param>
		/// <param name="dateFrom">Date From</param>
		/// <param name="dateTo">Date To</param>
		/// <param name="exec_rel">Executed/Released</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>DeedsSearchDataSet</returns>
		public DeedsSearchDataSet SearchDeedsByDocumentType(string dr_doc_type, DateTime dateFrom, DateTime dateTo,
			string exec_rel, int maxRecords)
		{
			// Both dates are required DateTime values here, so unlike SearchDeedsByWITAndDate a
			// null range end cannot be sent.
			StoredProcStatement s = new StoredProcStatement("usp_rm_dr_SearchByDocumentType");
			s.Parameters.Add(new Parameter("p_dr_doc_type", dr_doc_type));
			s.Parameters.Add(new Parameter("p_date_from", dateFrom));
			s.Parameters.Add(new Parameter("p_date_to", dateTo));
			s.Parameters.Add(new Parameter("p_exec_rel", exec_rel));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteDeedsSearch(s);
		}

		/// <summary>
		/// Search deeds records by review date
		/// </summary>
		/// <param name="reviewDateFrom">Start Review Date</param>
		/// <param name="reviewDateTo">End Review Date</param>
		/// <param name="exec_rel">Executed/Released</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>DeedsSearchDataSet</returns>
		public DeedsSearchDataSet SearchDeedsByReviewDate(DateTime reviewDateFrom, DateTime reviewDateTo, string exec_rel, int maxRecords)
		{
			StoredProcStatement s = new StoredProcStatement("usp_rm_dr_SearchByReviewDate");
			s.Parameters.Add(new Parameter("p_review_datef", reviewDateFrom));
			s.Parameters.Add(new Parameter("p_review_datet", reviewDateTo));
			s.Parameters.Add(new Parameter("p_exec_rel", exec_rel));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteDeedsSearch(s);
		}

		/// <summary>
		/// Search deeds records by lodge date
		/// </summary>
		/// <param name="lodgeDateFrom">Start Lodged Date</param>
		/// <param name="lodgeDateTo">End Lodged Date</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>DeedsSearchDataSet</returns>
		public DeedsSearchDataSet SearchDeedsByLodgedDate(DateTime lodgeDateFrom, DateTime lodgeDateTo, int maxRecords)
		{
			StoredProcStatement s = new StoredProcStatement("usp_rm_dr_SearchByLodgedDate");
			s.Parameters.Add(new Parameter("p_lodge_datef", lodgeDateFrom));
			s.Parameters.Add(new Parameter("p_lodge_datet", lodgeDateTo));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteDeedsSearch(s);
		}

		/// <summary>
		/// Search deeds records by outstanding
		/// </summary>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>DeedsSearchDataSet</returns>
		public DeedsSearchDataSet SearchDeedsByOutstanding(int maxRecords)
		{
			// Takes only the row cap; any selection is left to the procedure.
			StoredProcStatement s = new StoredProcStatement("usp_rm_dr_SearchByOut");
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteDeedsSearch(s);
		}

		/// <summary>
		/// Search deeds records by storage code
		/// </summary>
		/// <param name="dr_storage">Storage Code</param>
		/// <param name="exec_rel">Executed/Released</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>DeedsSearchDataSet</returns>
		public DeedsSearchDataSet SearchDeedsByStorageCode(string dr_storage, string exec_rel, int maxRecords)
		{
			StoredProcStatement s = new StoredProcStatement("usp_rm_dr_SearchByStorageCode");
			s.Parameters.Add(new Parameter("p_dr_storage", dr_storage));
			s.Parameters.Add(new Parameter("p_exec_rel", exec_rel));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteDeedsSearch(s);
		}

		/// <summary>
		/// Search deeds records by Matter Number
		/// </summary>
		/// <param name="dr_matter">Matter Number</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>DeedsSearchDataSet</returns>
		public DeedsSearchDataSet SearchDeedsByMatterNo(int dr_matter, int maxRecords)
		{
			// Searches by matter number, sent as an int with the row cap.
			StoredProcStatement s = new StoredProcStatement("usp_rm_dr_SearchByMatterNo");
			s.Parameters.Add(new Parameter("p_dr_matter", dr_matter));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteDeedsSearch(s);
		}

		/// <summary>
		/// Search deeds records by Matter Lawyer
		/// </summary>
		/// <param name="cma_ppl">Attorney/Person Code</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>DeedsSearchDataSet</returns>
		public DeedsSearchDataSet SearchDeedsByMatterLawyer(string cma_ppl, int maxRecords)
		{
			StoredProcStatement s = new StoredProcStatement("usp_rm_dr_SearchByMatterLawyer");
			s.Parameters.Add(new Parameter("p_cma_ppl", cma_ppl));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteDeedsSearch(s);
		}

		/// <summary>
		/// Search deeds records by Reference
		/// </summary>
		/// <param name="dr_reference">Deed Reference</param>
		/// <param name="maxRecords">Maximum records to be returned</param>
		/// <returns>DeedsSearchDataSet</returns>
		public DeedsSearchDataSet SearchDeedsByReference(string dr_reference, int maxRecords)
		{
			StoredProcStatement s = new StoredProcStatement("usp_rm_dr_SearchByReference");
			s.Parameters.Add(new Parameter("p_dr_reference", dr_reference));
			s.Parameters.Add(new Parameter("p_max_records", maxRecords));
			return ExecuteDeedsSearch(s);
		}

		/// <summary>
		/// Release deeds records
		/// </summary>
		/// <param name="deedList">Deeds RSN</param>
		/// <param name="dateReleased">Date Released</param>
		/// <param name="releaseStatus">Release Status</param>
		/// <param name="releaseReason">Release Reason</param>
		/// <param name="releaseToEntityId">Client Entity Id</param>
		/// <param name="releaseTo">Client Name</param>
		/// <param name="shortName">Short Name</param>
		/// <param name="actUser">User ID</param>
		public void ReleaseDeeds(List<int> deedList, DateTime dateReleased, string releaseStatus, string releaseReason,
			string releaseToEntityId, string releaseTo, string shortName, string actUser)
		{
			// Marks every listed deed as released in one ReadUncommitted transaction. Each deed is
			// read by RSN, given the release values and the acting user, then written with
			// UpdateDeeds. Any failure, including an RSN with no row, rolls back all of them.
			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;
			try
			{
				tran = cn.BeginTransaction(IsolationLevel.ReadUncommitted);
				foreach (int dr_rsn in deedList)
				{
					DeedsDataSet ds = GetDeedsRecord(dr_rsn, tran);
					// Changing these fields marks the row Modified, so UpdateDeeds sends it with
					// the Modify action and dr_action set to Release.
					ds.Deeds[0].dr_action = "Release";
					ds.Deeds[0].dr_rel_status = releaseStatus;
					ds.Deeds[0].dr_date_rel = dateReleased;
					ds.Deeds[0].dr_reason = releaseReason;
					ds.Deeds[0].dr_rel_to = releaseTo;
					ds.Deeds[0].dr_rel_entity_id = releaseToEntityId;
					ds.Deeds[0].dr_sname = shortName;
					ds.Deeds[0].dr_act_user = actUser;
					UpdateDeeds(ds.Deeds, tran);
				}
				tran.Commit();
			}
			catch (System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch (System.SystemException)
				{
				}

				throw new ServiceException("Unable to update deed", ex);
			}
			finally
			{
				cn.Close();
			}
		}

		/// <summary>
		/// Return deeds records
		/// </summary>
		/// <param name="deedList">Deeds RSN List</param>
		/// <param name="returnDate">Date Returned</param>
		/// <param name="actUser">User ID</param>
		public void ReturnDeeds(List<int> deedList, DateTime returnDate, string actUser)
		{
			// Follows the same flow as ReleaseDeeds, but only dr_action Return, the return date
			// and the acting user change. Release fields stay as stored.
			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;
			try
			{
				tran = cn.BeginTransaction(IsolationLevel.ReadUncommitted);
				foreach (int dr_rsn in deedList)
				{
					DeedsDataSet ds = GetDeedsRecord(dr_rsn, tran);
					ds.Deeds[0].dr_action = "Return";
					ds.Deeds[0].dr_date_ret = returnDate;
					ds.Deeds[0].dr_act_user = actUser;
					UpdateDeeds(ds.Deeds, tran);
				}
				tran.Commit();
			}
			catch (System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch (System.SystemException)
				{
				}

				throw new ServiceException("Unable to update deed", ex);
			}
			finally
			{
				cn.Close();
			}
		}

		/// <summary>
		/// Update Deeds records
		/// </summary>
		/// <param name="dtDeeds">Deeds data table</param>
		public void UpdateDeeds(DeedsDataSet.DeedsDataTable dtDeeds)
		{
			// Saves the deed rows in one transaction around the internal overload.
			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;

			try
			{
				tran = cn.BeginTransaction();

				UpdateDeeds(dtDeeds, tran);
				tran.Commit();
			}
			catch (System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Unable to update deeds", ex);
			}
			finally
			{
				cn.Close();
			}
		}

		/// <summary>
		/// Update Deed
		/// </summary>
		/// <param name="dtDeeds">Deeds table</param>
		/// <param name="tran">Transaction</param>
		internal void UpdateDeeds(DeedsDataSet.DeedsDataTable dtDeeds, IDbTransaction tran)
		{
			// doInsert lives outside the loop, but every row that reaches the procedure call has
			// set it. Rows with any other RowState continue before that point.
			string doInsert = "";

			if (dtDeeds == null) return;

			foreach (DeedsDataSet.DeedsRow row in dtDeeds.Rows)
			{
				switch (row.RowState)
				{
					case DataRowState.Added:
						doInsert = "Add";
						row.dr_act_date = DateTime.Now;
						break;
					case DataRowState.Modified:
						doInsert = "Modify";
						break;
					default:
						continue;
				}

				StoredProcStatement s = new StoredProcStatement("gsp_rm_dr_Update");
				s.Parameters.Add(new Parameter("p_action", doInsert));
				// Fields read through typed properties must hold a value. The optional dates,
				// dr_rel_entity_id and dr_matter go through the row indexer, so a null column is
				// sent as DBNull, matching the nulls GetNewDeedRecord sets.
				s.Parameters.Add(new Parameter("p_dr_act_date", row.dr_act_date));
				s.Parameters.Add(new Parameter("p_dr_act_user", row.dr_act_user));
				s.Parameters.Add(new Parameter("p_dr_action", row.dr_action));
				s.Parameters.Add(new Parameter("p_dr_client", row.dr_client));
				s.Parameters.Add(new Parameter("p_dr_date_rec", row["dr_date_rec"]));
				s.Parameters.Add(new Parameter("p_dr_date_rel", row["dr_date_rel"]));
				s.Parameters.Add(new Parameter("p_dr_date_ret", row["dr_date_ret"]));
				s.Parameters.Add(new Parameter("p_dr_details", row.dr_details));
				s.Parameters.Add(new Parameter("p_dr_doc_date", row["dr_doc_date"]));
				s.Parameters.Add(new Parameter("p_dr_doc_type", row.dr_doc_type));
				s.Parameters.Add(new Parameter("p_dr_packet_no", row.dr_packet_no));
				s.Parameters.Add(new Parameter("p_dr_prev_rel", row.dr_prev_rel));
				s.Parameters.Add(new Parameter("p_dr_reason", row.dr_reason));
				s.Parameters.Add(new Parameter("p_dr_rel_entity_id", row["dr_rel_entity_id"]));
				s.Parameters.Add(new Parameter("p_dr_rel_rec_no", row.dr_rel_rec_no));
				s.Parameters.Add(new Parameter("p_dr_rel_status", row.dr_rel_status));
				s.Parameters.Add(new Parameter("p_dr_rel_to", row.dr_rel_to));
				s.Parameters.Add(new Parameter("p_dr_rsn", row.dr_RSN));
				s.Parameters.Add(new Parameter("p_dr_sname", row.dr_sname));
				s.Parameters.Add(new Parameter("p_dr_status", row.dr_status));
				s.Parameters.Add(new Parameter("p_dr_storage", row.dr_storage));
				s.Parameters.Add(new Parameter("p_dr_matter", row["dr_matter"]));
				s.Parameters.Add(new Parameter("p_dr_reference", row.dr_reference));
				s.Parameters.Add(new Parameter("p_dr_exp_date", row["dr_exp_date"]));

				IDbCommand cmd = s.Command;
				cmd.Transaction = tran;
				cmd.Connection = tran.Connection;
				SqlManager.ExecuteNonQuery(cmd);
			}
		}

		/// <summary>
		/// Delete Deed
		/// </summary>
		/// <param name="dds">Delete dataset</param>
		public void DeleteDeed(DeleteDataSet dds)
		{
			// Deletes the listed deeds in one transaction.
			IDbConnection cn = SqlManager.CreateConnection();
			IDbTransaction tran = null;

			try
			{
				tran = cn.BeginTransaction();

				DeleteDeed(dds, tran);
				tran.Commit();
			}
			catch (System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Unable to delete deed record", ex);
			}
			finally
			{
				cn.Close();
			}
		}

		/// <summary>
		/// Delete deed
		/// </summary>
		/// <param name="dds">Delete dataset</param>
		/// <param name="tran">Transaction</param>
		internal void DeleteDeed(DeleteDataSet dds, IDbTransaction tran)
		{
			// Each DeleteRow's id is sent as the deed RSN, with its acting user and date.
			foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
			{
				StoredProcStatement s = new StoredProcStatement("gsp_rm_dr_Delete");
				s.Parameters.Add(new Parameter("p_action", "Delete"));
				s.Parameters.Add(new Parameter("p_dr_act_date", row.act_date));
				s.Parameters.Add(new Parameter("p_dr_act_user", row.act_user));
				s.Parameters.Add(new Parameter("p_dr_rsn ", row.id));

				IDbCommand cmd = s.Command;
				cmd.Transaction = tran;
				cmd.Connection = tran.Connection;
				SqlManager.ExecuteNonQuery(cmd);
			}
		}
		/// <summary>
		/// Get Default Security
		/// </summary>
		/// <param name="fileIndicator">fileIndicator</param>
		/// <param name="fileNo">fileNo</param>
		/// <returns>Security Level</returns>
		public string GetDefaultSecurity(string fileIndicator, string fileNo)
		{
			// Reads the security level through an output parameter declared here as a string of
			// size 2, on its own connection with no transaction. A database null is returned as
			// null, and any other value as its string form.
			string retValue = string.Empty;

			IDbConnection cn = SqlManager.CreateConnection();

			try
			{
				StoredProcStatement s = new StoredProcStatement("usp_rm_GetDefaultSecurity");
				s.Parameters.Add(new Parameter("p_file_ind", fileIndicator));
				s.Parameters.Add(new Parameter("p_file_no", fileNo));
				s.Parameters.Add(new Parameter("p_sec_level", null, ParameterDirection.Output, DbType.String, 2));

				IDbCommand cmd = s.Command;
				cmd.Connection = cn;
				SqlManager.ExecuteNonQuery(cmd);

				// The output value is read back after the call by the name @p_sec_level.
				IDataParameter outputParameter = (IDataParameter)cmd.Parameters["@p_sec_level"];

				retValue = outputParameter.Value == DBNull.Value ? null : outputParameter.Value.ToString();
			}
			catch (System.SystemException ex)
			{
				throw new ServiceException("Create deed receipt information", ex);
			}
			finally
			{
				if (cn != null) cn.Close();
			}

			return retValue;
		}

		public bool BundleIsUsedForOtherClients(string bundleNo, string clientId)
		{
			// True when any deed of another client has a packet number made of the bundle followed
			// by a dash. Bundle 000457 matches 000457-001-001 but not 0004570-001. Dapper's Query
			// fetches the rows, Any tests for at least one, and the using block disposes the
			// connection.
			const string sql = "SELECT dr_packet_no FROM Deeds WHERE dr_client <> @clientId AND dr_packet_no LIKE @bundleStr + '-%'";

			using (var cn = SqlManager.CreateConnection())
				return cn.Query(sql, new { bundleStr = bundleNo, clientId = clientId }, commandTimeout: SqlManager.CommandTimeoutStandard).Any();
		}
		#endregion // Deeds
	}
}
