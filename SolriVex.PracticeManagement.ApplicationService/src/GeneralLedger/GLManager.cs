/*
 * Gives the general ledger service its database access, one method per operation. Most methods
 * open a connection from SqlManager, build a StoredProcStatement naming one stored procedure and
 * add named parameters. Read methods then fill a typed or plain dataset table through a data
 * adapter; write methods run ExecuteNonQuery inside one transaction, either once or once per input
 * row, and commit only after every call succeeds. Each SystemException is rethrown as
 * ServiceException with the cause kept as inner exception, and every finally block closes the
 * connection only if it is still open. The class holds no fields, so calls share no state; the
 * GlApi methods build on the private GetChartByNumbers, and GetSysAuditTable is the one method
 * that uses no database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using SolriVex.Models;
using SolriVex.Sql;
using SolriVex.Sql.Tokens;
using SolriVex.Sql.Statements;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.Models.Gl;

namespace SolriVex.PracticeManagement.ApplicationService.GeneralLedger

{
	/// <summary>
	/// Deriving from MarshalByRefObject lets code in another application domain call an instance
	/// through a remoting proxy instead of receiving a copy; since the class has no fields, calls
	/// made through one shared instance cannot affect each other.
	/// </summary>
	public class GLManager : MarshalByRefObject
	{
		#region "GL Reports"
		
		/// <summary>
		/// Loads the report-code rows matching one id into the ReportCodes table of a new
		/// GLReportCodes dataset through usp_gl_getGLReportCode; an id with no match returns the
		/// dataset with ReportCodes empty, not null.
		/// </summary>
		public GLReportCodes GetGLReportCode(int p_glr_id)
		{
			int pId = 0;
			// Declared before the try so the finally block can reach it; it stays null when
			// CreateConnection throws, which is the case the null check in finally covers.
			IDbConnection connection = null;
			// A new typed dataset is created on every call, so each caller gets its own data and
			// nothing is reused between calls.
			GLReportCodes dsGLReportCodes = new GLReportCodes();
			

			//Verify that no empty values are passed
			if (!p_glr_id.Equals(null))
				pId = p_glr_id;

			try
			{	
				// Fill opens a closed connection itself and closes it again, but leaves an already
				// open one open, so the explicit close in finally is what releases the connection
				// in the second case.
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_getGLReportCode");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_glr_id", pId ));

				// Create command
				IDbCommand command = statement.Command;
				// The command already carries the procedure name and parameters from the
				// statement; it still needs this connection before the adapter can execute it.
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				// Fill adds one row to ReportCodes per result row, matching result columns to the
				// typed table's columns by name.
				dataAdapter.Fill(dsGLReportCodes.ReportCodes);	
			}
			catch (SystemException systemException)
			{
				// Only SystemException is caught; ADO.NET and database errors derive from it, so
				// they reach the caller wrapped in ServiceException with the original as inner
				// exception, while exception types outside that hierarchy escape unwrapped.
				throw new ServiceException("Failed to get GL Report Code", systemException);
			}
			finally
			{
				// Runs after success and after the rethrow alike; the State check skips Close when
				// the connection never reached the Open state.
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsGLReportCodes;
		}

		/// <summary>
		/// Overload that looks the report code up by its code string through
		/// usp_gl_glr_GetGLReportCodeByCode; the string is sent without trimming or checking.
		/// </summary>
		public GLReportCodes GetGLReportCode(string Code)
		{
			IDbConnection connection = null;
			GLReportCodes dsGLReportCodes = new GLReportCodes();
		
			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_glr_GetGLReportCodeByCode");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_glr_code", Code ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsGLReportCodes.ReportCodes);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Failed to get GL Report Code", systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsGLReportCodes;
		}

		/// <summary>
		/// Lists report codes through usp_gl_glr_getGLReportCodes with MaxRecords sent as
		/// p_max_records; this method neither checks nor clamps the limit, so zero or negative
		/// values go to the procedure as given.
		/// </summary>
		public GLReportCodes GetGLReportCodes(int MaxRecords)
		{
			GLReportCodes dsGLReportCodes = new GLReportCodes();
			IDbConnection connection = null;
			
			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_glr_getGLReportCodes");

				// Add parameters
				statement.Parameters.Add(new Parameter("p_max_records", MaxRecords));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsGLReportCodes.ReportCodes);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Failed to get GL Report Codes", systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsGLReportCodes;
		}

		/// <summary>
		/// Filtered listing: the same limit as the single-argument overload plus the code as
		/// p_glr_code, both sent to usp_gl_glr_getGLReportCodesFiltered.
		/// </summary>
		public GLReportCodes GetGLReportCodes(string Code, int MaxRecords)
		{
			GLReportCodes dsGLReportCodes = new GLReportCodes();
			IDbConnection connection = null;
			
			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_glr_getGLReportCodesFiltered");

				// Add parameters
				statement.Parameters.Add( new Parameter("p_glr_code", Code ));
				statement.Parameters.Add(new Parameter("p_max_records", MaxRecords));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsGLReportCodes.ReportCodes);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Failed to get GL Report Codes", systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsGLReportCodes;
		}

		/// <summary>
		/// Saves every row of ds.ReportCodes through gsp_gl_glr_Update, one call per row, inside a
		/// single transaction so that either all rows are written or none.
		/// </summary>
		public void updateGLReportCode(GLReportCodes ds, bool bulkMode)
		{
			IDbConnection connection = null;
			IDbTransaction transaction = null;

			try
			{
				connection = SqlManager.CreateConnection(true);
				// BeginTransaction is called straight after CreateConnection, so this code relies
				// on the returned connection already being open.
				transaction = connection.BeginTransaction();
				// Rows is enumerated in table order and includes rows in every state, so unchanged
				// rows are sent as well as edited ones.
				foreach(GLReportCodes.ReportCodesRow dr in ds.ReportCodes.Rows)
				{
					// Build the stored proc
					StoredProcStatement statement = new StoredProcStatement("gsp_gl_glr_Update");

					// bulkMode sends AddModify for every row whatever its state; otherwise the row
					// state decides, Added giving Add and any other state giving Modify. For
					// example, with bulkMode false a row loaded by Fill and then edited is
					// Modified and goes as Modify, an untouched loaded row goes as Modify too, and
					// a row made with NewRow and added goes as Add.
					if (bulkMode)
						statement.Parameters.Add(new Parameter("p_action",  "AddModify"));
					else if(dr.RowState.Equals(DataRowState.Added))
						statement.Parameters.Add(new Parameter("p_action",  "Add"));
					else
						statement.Parameters.Add(new Parameter("p_action",  "Modify"));

				
					// The audit date and user are taken from each row, not supplied by this
					// method, so the caller sets them before saving.
					statement.Parameters.Add(new Parameter("p_glr_act_date", dr.glr_act_date));
					statement.Parameters.Add(new Parameter("p_glr_act_user", dr.glr_act_user));
					statement.Parameters.Add(new Parameter("p_glr_code", dr.glr_code));
					statement.Parameters.Add(new Parameter("p_glr_descr", dr.glr_descr));
					statement.Parameters.Add(new Parameter("p_glr_flip_sign", dr.glr_flip_sign));
					statement.Parameters.Add(new Parameter("p_glr_header", dr.glr_header));
					statement.Parameters.Add(new Parameter("p_glr_id", dr.glr_id));
					statement.Parameters.Add(new Parameter("p_glr_markup_pc", dr.glr_markup_pc));
					statement.Parameters.Add(new Parameter("p_glr_section", dr.glr_section));
		
					// A new statement and command are built for each row, so parameters never
					// carry over from one row to the next.
					IDbCommand command = statement.Command;
					command.Connection = connection;
					// For SqlClient connections, a command run on a connection with a pending
					// local transaction must have that transaction set or execution throws;
					// setting it here also makes each row part of the batch that commits or rolls
					// back together.
					command.Transaction = transaction;

					// Run the insert/update statement
					SqlManager.ExecuteNonQuery(command);
				}
				// Reached only after every row succeeded; an exception on any row skips the commit
				// and the catch rolls back the rows already sent.
				transaction.Commit();
			}
			catch(SystemException ex)
			{
				// If the failure came from CreateConnection or BeginTransaction, transaction is
				// still null and Rollback throws; the empty catch swallows that and any error from
				// Rollback itself, so the ServiceException below always wraps the first failure.
				try
				{
					transaction.Rollback();
				}
				catch
				{}
				throw new ServiceException("Unable to update GL Report Table", ex);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return ;		
		}

		/// <summary>
		/// Deletes report codes listed in a DeleteDataSet, one gsp_gl_glr_Delete call per Delete
		/// row, all in one transaction; an empty Delete table commits an empty transaction and
		/// changes nothing.
		/// </summary>
		public void DeleteGLReportCode(DeleteDataSet dds)
		{
			IDbCommand command = null;
			IDbConnection connection = null;
			IDbTransaction transaction = null;

			try
			{
				connection = SqlManager.CreateConnection(true);
				transaction = connection.BeginTransaction();
				foreach(DeleteDataSet.DeleteRow dr in dds.Delete.Rows)
				{
					// Build the stored proc
					StoredProcStatement statement = new StoredProcStatement("gsp_gl_glr_Delete");

					// Add parameters
					statement.Parameters.Add(new Parameter("p_action",  "Delete"));
					// Each Delete row supplies the audit date, user and id; the action is always
					// Delete.
					statement.Parameters.Add(new Parameter("p_glr_act_date", dr.act_date ));
					statement.Parameters.Add(new Parameter("p_glr_act_user", dr.act_user ));
					statement.Parameters.Add(new Parameter("p_glr_id", dr.id ));

					command = statement.Command;
					command.Connection = connection;
					command.Transaction = transaction;

					// Run the statement
					SqlManager.ExecuteNonQuery(command);
				}
				transaction.Commit();
			}
			catch (SystemException systemException)
			{
				try
				{
					transaction.Rollback();
				}
				catch
				{}
				throw new ServiceException("Unable to delete record from GL Report Codes Table", systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return ;		
		}
		#endregion

		#region "Chart Of Accounts"
		// ----- Chart of Accounts Functions -----
		public void UpdateBudgetNotes(GeneralLedgerDataset ds)
		{
			// UpdateBudgetNotes writes each BudgetNotes row through gsp_gl_pn_Update in one
			// transaction; unlike the report-code and chart updates it has no bulk mode, so Added
			// rows go as Add and every other row, unchanged ones included, as Modify.
			IDbConnection connection = null;
			IDbTransaction transaction = null;

			try
			{
				connection = SqlManager.CreateConnection(true);
				transaction = connection.BeginTransaction();

				foreach(GeneralLedgerDataset.BudgetNotesRow dr in ds.BudgetNotes.Rows)
				{
					// Build the stored proc
					StoredProcStatement statement = new StoredProcStatement("gsp_gl_pn_Update");

					if(dr.RowState.Equals(DataRowState.Added))
						statement.Parameters.Add(new Parameter("p_action",  "Add"));
					else
						statement.Parameters.Add(new Parameter("p_action",  "Modify"));
					

					// All eight note fields come from the row, audit date and user included.
					statement.Parameters.Add(new Parameter("p_pn_act_date", dr.pn_act_date));
					statement.Parameters.Add(new Parameter("p_pn_act_user", dr.pn_act_user));
					statement.Parameters.Add(new Parameter("p_pn_code", dr.pn_code));
					statement.Parameters.Add(new Parameter("p_pn_id", dr.pn_id));
					statement.Parameters.Add(new Parameter("p_pn_notes", dr.pn_notes));
					statement.Parameters.Add(new Parameter("p_pn_pno", dr.pn_pno));
					statement.Parameters.Add(new Parameter("p_pn_type", dr.pn_type));
					statement.Parameters.Add(new Parameter("p_pn_ybd", dr.pn_ybd));
		
					IDbCommand command = statement.Command;
					command.Connection = connection;
					command.Transaction = transaction;

					// Run the insert/update statement
					SqlManager.ExecuteNonQuery(command);
				}
				transaction.Commit();
			}
			catch(SystemException ex)
			{
				try
				{
					transaction.Rollback();
				}
				catch
				{}
				throw new ServiceException("Unable to update Performance Notes Table", ex);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return ;		
		}

		/// <summary>
		/// Writes each Chart row through gsp_gl_gl_Update in one transaction, choosing the action
		/// the same way as updateGLReportCode: AddModify for every row in bulk mode, else Add for
		/// Added rows and Modify for the rest.
		/// </summary>
		public void UpdateChart(GeneralLedgerDataset ds, bool bulkMode)
		{
			IDbConnection connection = null;
			IDbTransaction transaction = null;

			try
			{
				connection = SqlManager.CreateConnection(true);
				transaction = connection.BeginTransaction();
				foreach(GeneralLedgerDataset.ChartRow dr in ds.Chart.Rows)
				{
					// Build the stored proc
					StoredProcStatement statement = new StoredProcStatement("gsp_gl_gl_Update");

					if (bulkMode)
						statement.Parameters.Add(new Parameter("p_action",  "AddModify"));
					else if(dr.RowState.Equals(DataRowState.Added))
						statement.Parameters.Add(new Parameter("p_action",  "Add"));
					else
						statement.Parameters.Add(new Parameter("p_action",  "Modify"));
					

					// Fourteen row fields follow the action; the id is read from the property
					// spelled gl_ID and sent as p_gl_id.
					statement.Parameters.Add(new Parameter("p_gl_acct_code", dr.gl_acct_code));
					statement.Parameters.Add(new Parameter("p_gl_acct_no", dr.gl_acct_no));
					statement.Parameters.Add(new Parameter("p_gl_act_date", dr.gl_act_date));
					statement.Parameters.Add(new Parameter("p_gl_act_user", dr.gl_act_user));
					statement.Parameters.Add(new Parameter("p_gl_bank", dr.gl_bank));
					statement.Parameters.Add(new Parameter("p_gl_co", dr.gl_co));
					statement.Parameters.Add(new Parameter("p_gl_control", dr.gl_control));
					statement.Parameters.Add(new Parameter("p_gl_descript", dr.gl_descript));
					statement.Parameters.Add(new Parameter("p_gl_id", dr.gl_ID));
					statement.Parameters.Add(new Parameter("p_gl_section", dr.gl_section));
					statement.Parameters.Add(new Parameter("p_gl_stat_code", dr.gl_stat_code));
					statement.Parameters.Add(new Parameter("p_gl_tax_flag", dr.gl_tax_flag));
					statement.Parameters.Add(new Parameter("p_gl_work_unit", dr.gl_work_unit));
					statement.Parameters.Add(new Parameter("p_gl_sub_acct_no", dr.gl_sub_acct_no));
		
					IDbCommand command = statement.Command;
					command.Connection = connection;
					command.Transaction = transaction;

					// Run the insert/update statement
					SqlManager.ExecuteNonQuery(command);
				}
				transaction.Commit();
			}
			catch(SystemException ex)
			{
				try
				{
					transaction.Rollback();
				}
				catch
				{}
				throw new ServiceException("Unable to update Chart Table", ex);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return ;		
		}

		/// <summary>
		/// Deletes chart accounts by id, one gsp_gl_gl_Delete call per Delete row, in one
		/// transaction, so one failing id rolls back the deletions already run in the same batch.
		/// </summary>
		public void DeleteChart(DeleteDataSet dds)
		{
			IDbCommand command = null;
			IDbConnection connection = null;
			IDbTransaction transaction = null;
			
			try
			{
				connection = SqlManager.CreateConnection(true);
				transaction = connection.BeginTransaction();
				foreach(DeleteDataSet.DeleteRow dr in dds.Delete.Rows)
				{
					StoredProcStatement statement = new StoredProcStatement("gsp_gl_gl_Delete");
					statement.Parameters.Clear();
					statement.Parameters.Add(new Parameter("p_action",  "Delete"));
					statement.Parameters.Add( new Parameter("p_gl_act_date", dr.act_date ));
					statement.Parameters.Add(new Parameter("p_gl_act_user", dr.act_user ));
					statement.Parameters.Add( new Parameter("p_gl_id", dr.id));

					command = statement.Command;
					command.Connection = connection;
					command.Transaction = transaction;

					// Run the delete statement
					SqlManager.ExecuteNonQuery(command);
				}
				transaction.Commit();	
			}
			catch (SystemException systemException)
			{
				try
				{
					transaction.Rollback();
				}
				catch
				{}
				throw new ServiceException("Unable to delete record from Chart Table", systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return ;		
		}

		/// <summary>
		/// Same per-row delete pattern for budget notes through gsp_gl_pn_Delete, with the id sent
		/// as p_pn_id.
		/// </summary>
		public void DeleteBudgetNote(DeleteDataSet dds)
		{
			IDbCommand command = null;
			IDbConnection connection = null;
			IDbTransaction transaction = null;

			try
			{
				connection = SqlManager.CreateConnection(true);
				transaction = connection.BeginTransaction();
				foreach(DeleteDataSet.DeleteRow dr in dds.Delete.Rows)
				{
					StoredProcStatement statement = new StoredProcStatement("gsp_gl_pn_Delete");

					statement.Parameters.Add(new Parameter("p_action",  "Delete"));
					statement.Parameters.Add( new Parameter("p_pn_act_date", dr.act_date ));
					statement.Parameters.Add(new Parameter("p_pn_act_user", dr.act_user ));
					statement.Parameters.Add( new Parameter("p_pn_id", dr.id));

					command = statement.Command;
					command.Connection = connection;
					command.Transaction = transaction;

					// Run the delete statement
					SqlManager.ExecuteNonQuery(command);
				}
				transaction.Commit();	
			}
			catch (SystemException systemException)
			{
				try
				{
					transaction.Rollback();
				}
				catch
				{}
				throw new ServiceException("Unable to delete record from Budget Notes Table", systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return ;		
		}

		/// <summary>
		/// Searches the chart through usp_gl_getChartAll and fills ChartSearch; p_ybd is always
		/// DBNull here, which with the target table is what separates this call from
		/// getArchivedChartAll.
		/// </summary>
		public GeneralLedgerDataset GetChartAll(string SearchType, string AcctNo, string Desc, string Ledger, string AcctCode, string WorkUnit, string SubAcctNo, int MaxRecords)
		{
			IDbConnection connection = null;
			GeneralLedgerDataset dsChartAll = new GeneralLedgerDataset();

			try
			{	
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_getChartAll");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_type", SearchType ));
				statement.Parameters.Add(new Parameter("p_max_records", MaxRecords ));
				// Every filter is forwarded as given whatever SearchType is; this method does not
				// drop the ones a search type does not use.
				statement.Parameters.Add(new Parameter("p_acct_no", AcctNo));
				statement.Parameters.Add(new Parameter("p_desc", Desc ));
				statement.Parameters.Add(new Parameter("p_ledger", Ledger ));
				statement.Parameters.Add(new Parameter("p_acct_code", AcctCode));
				statement.Parameters.Add(new Parameter("p_work_unit", WorkUnit ));
				statement.Parameters.Add(new Parameter("p_sub_acct_no", SubAcctNo));
				statement.Parameters.Add(new Parameter("p_ybd", DBNull.Value ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsChartAll.ChartSearch);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Unable to obtain Chart of Accounts records from Chart table" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsChartAll;
		}

		/// <summary>
		/// Same procedure and parameter set as GetChartAll but with the caller's YBD in p_ybd, and
		/// the rows land in ChartArchiveSearch, not ChartSearch, so callers must read that table.
		/// The signature orders Ledger and AcctCode before Desc, unlike GetChartAll, so positional
		/// callers cannot swap the two methods.
		/// </summary>
		public GeneralLedgerDataset getArchivedChartAll(string SearchType, string AcctNo, string Ledger, string AcctCode, DateTime YBD, string Desc, string WorkUnit, string SubAcctNo, int MaxRecords)
		{
			IDbConnection connection = null;
			GeneralLedgerDataset dsChartAll = new GeneralLedgerDataset();

			try
			{	
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_getChartAll");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_type", SearchType ));
				statement.Parameters.Add(new Parameter("p_max_records", MaxRecords ));
				statement.Parameters.Add(new Parameter("p_acct_no", AcctNo));
				statement.Parameters.Add(new Parameter("p_desc", Desc ));
				statement.Parameters.Add(new Parameter("p_ledger", Ledger ));
				statement.Parameters.Add(new Parameter("p_acct_code", AcctCode));
				statement.Parameters.Add(new Parameter("p_work_unit", WorkUnit ));
				statement.Parameters.Add(new Parameter("p_sub_acct_no", SubAcctNo));
				statement.Parameters.Add(new Parameter("p_ybd", YBD ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsChartAll.ChartArchiveSearch);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Unable to obtain Chart of Accounts records from Chart table" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsChartAll;
		}

		/// <summary>
		/// Loads the chart row for one gl id into the Chart table through usp_gl_getChartByID; no
		/// match leaves Chart empty.
		/// </summary>
		public GeneralLedgerDataset GetChartByID(int id)
		{
			IDbConnection connection = null;
			GeneralLedgerDataset dsChart = new GeneralLedgerDataset();
		
			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_getChartByID");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_gl_id", id ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsChart.Chart);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Get Chart By ID Error" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsChart;
		}

		
		/// <summary>
		/// Lookup by account number through usp_gl_getChartByNo, filling the same Chart table as
		/// GetChartByID.
		/// </summary>
		public GeneralLedgerDataset GetChartByNo(string acct_no)
		{
			IDbConnection connection = null;
			GeneralLedgerDataset dsChart = new GeneralLedgerDataset();

			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_getChartByNo");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_gl_acct_no", acct_no ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsChart.Chart);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Get Chart By No Error" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsChart;
		}

		/// <summary>
		/// The company-scoped searches share one shape: company as p_gl_co, one search value and a
		/// row limit, each filling Chart; this one sends the classification code as p_gl_acct_code.
		/// </summary>
		public GeneralLedgerDataset GetChartByClassification(string company, string classificationCode, int maxRecords)
		{
			IDbConnection connection = null;
			GeneralLedgerDataset dsChart = new GeneralLedgerDataset();

			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_getChartByClassification");
	
				// Add parameters
				statement.Parameters.Add( new Parameter("p_gl_co", company));
				statement.Parameters.Add(new Parameter("p_gl_acct_code", classificationCode ));
				statement.Parameters.Add(new Parameter("p_max_records", maxRecords ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsChart.Chart);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Get Chart By Classification Error" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsChart;
		}

		/// <summary>
		/// Same shape, with the description sent as p_gl_descript to usp_gl_getChartByDescription.
		/// </summary>
		public GeneralLedgerDataset GetChartByDescription(string company, string description, int maxRecords)
		{
			IDbConnection connection = null;
			GeneralLedgerDataset dsChart = new GeneralLedgerDataset();

			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_getChartByDescription");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_gl_co", company));
				statement.Parameters.Add( new Parameter("p_gl_descript", description ));
				statement.Parameters.Add(new Parameter("p_max_records", maxRecords ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsChart.Chart);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Get Chart By Description Error" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsChart;
		}

		/// <summary>
		/// Same shape, with the work unit sent as p_gl_work_unit.
		/// </summary>
		public GeneralLedgerDataset GetChartByWorkUnit(string company, string workUnit, int maxRecords)
		{
			IDbConnection connection = null;
			GeneralLedgerDataset dsChart = new GeneralLedgerDataset();

			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_getChartByWorkUnit");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_gl_co", company));
				statement.Parameters.Add( new Parameter("p_gl_work_unit", workUnit ));
				statement.Parameters.Add(new Parameter("p_max_records", maxRecords ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsChart.Chart);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Get Chart By Work Unit Error" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsChart;
		}

		/// <summary>
		/// Same shape, with the sub-account sent as p_gl_sub_acct_no.
		/// </summary>
		public GeneralLedgerDataset GetChartBySubAccount(string company, string subAccount, int maxRecords)
		{
			IDbConnection connection = null;
			GeneralLedgerDataset dsChart = new GeneralLedgerDataset();


			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_getChartBySubAccount");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_gl_co", company));
				statement.Parameters.Add(new Parameter("p_gl_sub_acct_no", subAccount));
				statement.Parameters.Add(new Parameter("p_max_records", maxRecords ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsChart.Chart);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Get Chart By Sub Account Error" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsChart;
		}

		/// <summary>
		/// Unlike the company-scoped searches, this takes no company and sends only the account
		/// number and a row limit to usp_gl_GetChartFromNo.
		/// </summary>
		public GeneralLedgerDataset GetChartFromNo(string accountNo, int maxRecords)
		{
			IDbConnection connection = null;
			GeneralLedgerDataset dsChart = new GeneralLedgerDataset();

			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_GetChartFromNo");
				
				// Add parameters
				statement.Parameters.Add(new Parameter("p_gl_acct_no", accountNo ));
				statement.Parameters.Add(new Parameter("p_max_records", maxRecords ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsChart.Chart);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Get Chart From No Error" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsChart;
		}

		/// <summary>
		/// Fills BudgetNotes through usp_gl_pn_GetPerformanceNote, the same table UpdateBudgetNotes
		/// reads, so loaded rows are Unchanged and would be sent back as Modify.
		/// </summary>
		public GeneralLedgerDataset GetPerformanceNote(int p_gl_pn_id)
		{
			IDbConnection connection = null;
			int pId = 0;
			GeneralLedgerDataset dsGeneralLedger = new GeneralLedgerDataset();
		
			//Verify that no empty values are passed
			if (!p_gl_pn_id.Equals(null))
				pId = p_gl_pn_id;

			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_pn_GetPerformanceNote");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_gl_pn_id", pId ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsGeneralLedger.BudgetNotes);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Get Performance Note Error" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsGeneralLedger;
		}
		#endregion

		#region "GL Transactions"

		/// <summary>
		/// Reads ledger transactions into ChartHistory; the period bounds, YBD and limit are
		/// forwarded unchecked and ArchiveInd is sent as a plain string.
		/// </summary>
		public GeneralLedgerDataset GetGLTransactions(string ArchiveInd, string AcctNo, DateTime DateFrom, DateTime YBD, int PeriodFrom, int PeriodTo, int MaxRecords)
		{
			IDbConnection connection = null;
			GeneralLedgerDataset dsGeneralLedger = new GeneralLedgerDataset();
			
			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_getGLTransactions");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_archive_ind", ArchiveInd ));
				statement.Parameters.Add(new Parameter("p_acct_no", AcctNo ));
				
				// The default date (DateTime.MinValue) means no date filter, so p_tran_date is
				// sent as DBNull in that case and carries DateFrom otherwise.
				if (DateFrom.Equals(DateTime.MinValue))
					statement.Parameters.Add(new Parameter("p_tran_date", DBNull.Value ));
				else
					statement.Parameters.Add(new Parameter("p_tran_date", DateFrom ));

				statement.Parameters.Add(new Parameter("p_ybd",  YBD));
				statement.Parameters.Add(new Parameter("p_period_from",  PeriodFrom));
				statement.Parameters.Add(new Parameter("p_period_to", PeriodTo ));
				statement.Parameters.Add(new Parameter("p_max_records", MaxRecords ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				// ChartHistory is also the table GetJournalTrans and GetGLTransaction fill, so all
				// three return the same row shape.
				dataAdapter.Fill(dsGeneralLedger.ChartHistory);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Unable to obtain GL Tranasctions" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsGeneralLedger;
		}

		/// <summary>
		/// Journal lookup into ChartHistory, filtered by JournalNo and YBD rather than by account,
		/// date and periods as GetGLTransactions is.
		/// </summary>
		public GeneralLedgerDataset GetJournalTrans(string ArchiveInd, string JournalNo, DateTime YBD, int MaxRecords)
		{
			IDbConnection connection = null;
			GeneralLedgerDataset dsGeneralLedger = new GeneralLedgerDataset();
			
			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_getJournalTrans");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_archive_ind", ArchiveInd ));
				statement.Parameters.Add(new Parameter("p_jrnl_no", JournalNo ));
				statement.Parameters.Add(new Parameter("p_ybd", YBD ));
				statement.Parameters.Add(new Parameter("p_max_records", MaxRecords ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsGeneralLedger.ChartHistory);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Unable to obtain Journal Transactions" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsGeneralLedger;
		}

		/// <summary>
		/// Fetches one transaction by id into ChartHistory through usp_gl_glf_GetTransaction,
		/// giving the row UpdateGLTransaction reads at index 0.
		/// </summary>
		public GeneralLedgerDataset GetGLTransaction(int ID)
		{
			IDbConnection connection = null;
			GeneralLedgerDataset dsGeneralLedger = new GeneralLedgerDataset();

			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_glf_GetTransaction");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_glf_id", ID ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsGeneralLedger.ChartHistory);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Unable to obtain GL Transaction details" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsGeneralLedger;
		}

		/// <summary>
		/// Updates one GL transaction: only ChartHistory[0] is read and further rows are ignored;
		/// an empty table makes that index throw IndexOutOfRangeException, which the catch turns
		/// into ServiceException after rolling back the empty transaction.
		/// </summary>
		public void UpdateGLTransaction(GeneralLedgerDataset ds, string UserID)
		{
			IDbConnection connection = null;
			IDbTransaction transaction = null;

			try
			{
				connection = SqlManager.CreateConnection(true);
				transaction = connection.BeginTransaction();

				// Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("gsp_gl_glf_Update");

				// The action is always UPDNARDATE; the row's other fields are still sent in full.
				statement.Parameters.Add(new Parameter("p_action",  "UPDNARDATE"));

				statement.Parameters.Add(new Parameter("p_glf_acct_no", ds.ChartHistory[0].glf_acct_no));
				statement.Parameters.Add(new Parameter("p_glf_act_date", ds.ChartHistory[0].glf_act_date));
				// The audit user is the UserID argument, not the row's value, while the audit date
				// still comes from the row.
				statement.Parameters.Add(new Parameter("p_glf_act_user", UserID));
				statement.Parameters.Add(new Parameter("p_glf_amount", ds.ChartHistory[0].glf_amount));
				statement.Parameters.Add(new Parameter("p_glf_audit_no", ds.ChartHistory[0].glf_audit_no));
				statement.Parameters.Add(new Parameter("p_glf_bank_no", ds.ChartHistory[0].glf_bank_no));
				statement.Parameters.Add(new Parameter("p_glf_br_trans_no", ds.ChartHistory[0].glf_br_trans_no));
				statement.Parameters.Add(new Parameter("p_glf_date", ds.ChartHistory[0].glf_date));
				statement.Parameters.Add(new Parameter("p_glf_id", ds.ChartHistory[0].glf_ID));
				statement.Parameters.Add(new Parameter("p_glf_jrnl_no", ds.ChartHistory[0].glf_jrnl_no));
				statement.Parameters.Add(new Parameter("p_glf_nar", ds.ChartHistory[0].glf_nar));
				statement.Parameters.Add(new Parameter("p_glf_pno", ds.ChartHistory[0].glf_pno));
				statement.Parameters.Add(new Parameter("p_glf_ref", ds.ChartHistory[0].glf_ref));
				statement.Parameters.Add(new Parameter("p_glf_source_no", ds.ChartHistory[0].glf_source_no));
				statement.Parameters.Add(new Parameter("p_glf_type", ds.ChartHistory[0].glf_type));
				statement.Parameters.Add(new Parameter("p_glf_ybd", ds.ChartHistory[0].glf_ybd));
				statement.Parameters.Add(new Parameter("p_glf_year_ind", ds.ChartHistory[0].glf_year_ind));
				statement.Parameters.Add(new Parameter("p_glf_gst_status", ds.ChartHistory[0].glf_gst_status));
				statement.Parameters.Add(new Parameter("p_glf_parentId", ds.ChartHistory[0].glf_parentId));


		
				IDbCommand command = statement.Command;
				command.Connection = connection;
				command.Transaction = transaction;

				// Run the update statement
				SqlManager.ExecuteNonQuery(command);

				// A single statement is committed here; on failure the catch rolls it back just as
				// the batch writers do.
				transaction.Commit();
			}
			catch(SystemException ex)
			{
				try
				{
					transaction.Rollback();
				}
				catch
				{}
				throw new ServiceException("Unable to update GL Transaction details", ex);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return ;		
		}

		#endregion

		#region "GL Account Movements"

		/// <summary>
		/// Reads account movements from srvgl_glmov into Movements; this procedure takes
		/// w_-prefixed parameter names, not the p_ names used elsewhere, so new parameters must
		/// follow that form.
		/// </summary>
		public GeneralLedgerDataset GetGLAccountMovements(string YearInd, string AcctNo, DateTime YBD, int NoOfPeriods)
		{
			IDbConnection connection = null;
			GeneralLedgerDataset dsGeneralLedger = new GeneralLedgerDataset();
			
			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("srvgl_glmov");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("w_yr_ind", YearInd));
				statement.Parameters.Add(new Parameter("w_acct_no", AcctNo));
				statement.Parameters.Add(new Parameter("w_ybd", YBD ));
				statement.Parameters.Add(new Parameter("w_no_periods", NoOfPeriods ));
				
				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsGeneralLedger.Movements);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Unable to obtain GL Account Movements" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsGeneralLedger;
		}

		/// <summary>
		/// Looks an account up from one free input string through usp_gl_getAccount, filling Chart.
		/// </summary>
		public GeneralLedgerDataset GetGLAccount(string input)
		{
			IDbConnection connection = null;
			GeneralLedgerDataset dsChart = new GeneralLedgerDataset();
			// With EnforceConstraints off, Fill does not throw ConstraintException when returned
			// rows break Chart's keys or non-null rules; the rows are kept as loaded and the flag
			// stays off in the returned dataset.
			dsChart.EnforceConstraints = false;

			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_getAccount");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_input", input ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsChart.Chart);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Get GL Account Error" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsChart;
		}

		/// <summary>
		/// Loads the budget rows for one account into Budgets through usp_gl_getGLAcctBudgets.
		/// </summary>
		public GeneralLedgerDataset GetGLAccountBudgets(string AcctNo)
		{
			IDbConnection connection = null;
			GeneralLedgerDataset dsGeneralLedger = new GeneralLedgerDataset();
			
			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_getGLAcctBudgets");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_acct_no", AcctNo ));
				
				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsGeneralLedger.Budgets);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Unable to obtain GL Account Budgets" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsGeneralLedger;
		}

		/// <summary>
		/// Imports budgets for each ChartControl row through usp_gl_glc_ImportBudget in one
		/// transaction, sending one year's fourteen budget values chosen by Year.
		/// </summary>
		public void ImportBudget(GeneralLedgerDataset ds, string Year, string UserID)
		{
			IDbConnection connection = null;
			IDbTransaction transaction = null;

			try
			{
				connection = SqlManager.CreateConnection(true);
				transaction = connection.BeginTransaction();

				// An empty ChartControl table sends nothing and commits an empty transaction.
				foreach (GeneralLedgerDataset.ChartControlRow dr in ds.ChartControl.Rows)
				{
					// Build the stored proc
					StoredProcStatement statement = new StoredProcStatement("usp_gl_glc_ImportBudget");

					statement.Parameters.Add(new Parameter("p_glc_acct_no", dr.glc_acct_no));
					statement.Parameters.Add(new Parameter("p_glc_act_user", UserID));
					statement.Parameters.Add(new Parameter("p_year_ind", Year));

					// Year picks the source columns, but the parameter names stay the p_glc_cy
					// ones in every case, and the year itself goes separately as p_year_ind. For
					// example Year "P" sends dr.glc_py_budt as p_glc_cy_budt and dr.glc_pyb_1 as
					// p_glc_cyb_1. Matching is case-sensitive, so "p" or any value other than C, P
					// or N matches no case and only the account, user and year parameters are
					// sent.
					switch(Year)
					{
						case "C":
							statement.Parameters.Add(new Parameter("p_glc_cy_budt", dr.glc_cy_budt));
							statement.Parameters.Add(new Parameter("p_glc_cyb_1", dr.glc_cyb_1));
							statement.Parameters.Add(new Parameter("p_glc_cyb_10", dr.glc_cyb_10));
							statement.Parameters.Add(new Parameter("p_glc_cyb_11", dr.glc_cyb_11));
							statement.Parameters.Add(new Parameter("p_glc_cyb_12", dr.glc_cyb_12));
							statement.Parameters.Add(new Parameter("p_glc_cyb_13", dr.glc_cyb_13));
							statement.Parameters.Add(new Parameter("p_glc_cyb_2", dr.glc_cyb_2));
							statement.Parameters.Add(new Parameter("p_glc_cyb_3", dr.glc_cyb_3));
							statement.Parameters.Add(new Parameter("p_glc_cyb_4", dr.glc_cyb_4));
							statement.Parameters.Add(new Parameter("p_glc_cyb_5", dr.glc_cyb_5));
							statement.Parameters.Add(new Parameter("p_glc_cyb_6", dr.glc_cyb_6));
							statement.Parameters.Add(new Parameter("p_glc_cyb_7", dr.glc_cyb_7));
							statement.Parameters.Add(new Parameter("p_glc_cyb_8", dr.glc_cyb_8));
							statement.Parameters.Add(new Parameter("p_glc_cyb_9", dr.glc_cyb_9));
							break;
						case "P":
							statement.Parameters.Add(new Parameter("p_glc_cy_budt", dr.glc_py_budt));
							statement.Parameters.Add(new Parameter("p_glc_cyb_1", dr.glc_pyb_1));
							statement.Parameters.Add(new Parameter("p_glc_cyb_10", dr.glc_pyb_10));
							statement.Parameters.Add(new Parameter("p_glc_cyb_11", dr.glc_pyb_11));
							statement.Parameters.Add(new Parameter("p_glc_cyb_12", dr.glc_pyb_12));
							statement.Parameters.Add(new Parameter("p_glc_cyb_13", dr.glc_pyb_13));
							statement.Parameters.Add(new Parameter("p_glc_cyb_2", dr.glc_pyb_2));
							statement.Parameters.Add(new Parameter("p_glc_cyb_3", dr.glc_pyb_3));
							statement.Parameters.Add(new Parameter("p_glc_cyb_4", dr.glc_pyb_4));
							statement.Parameters.Add(new Parameter("p_glc_cyb_5", dr.glc_pyb_5));
							statement.Parameters.Add(new Parameter("p_glc_cyb_6", dr.glc_pyb_6));
							statement.Parameters.Add(new Parameter("p_glc_cyb_7", dr.glc_pyb_7));
							statement.Parameters.Add(new Parameter("p_glc_cyb_8", dr.glc_pyb_8));
							statement.Parameters.Add(new Parameter("p_glc_cyb_9", dr.glc_pyb_9));
							break;
						case "N":
							statement.Parameters.Add(new Parameter("p_glc_cy_budt", dr.glc_ny_budt));
							statement.Parameters.Add(new Parameter("p_glc_cyb_1", dr.glc_nyb_1));
							statement.Parameters.Add(new Parameter("p_glc_cyb_10", dr.glc_nyb_10));
							statement.Parameters.Add(new Parameter("p_glc_cyb_11", dr.glc_nyb_11));
							statement.Parameters.Add(new Parameter("p_glc_cyb_12", dr.glc_nyb_12));
							statement.Parameters.Add(new Parameter("p_glc_cyb_13", dr.glc_nyb_13));
							statement.Parameters.Add(new Parameter("p_glc_cyb_2", dr.glc_nyb_2));
							statement.Parameters.Add(new Parameter("p_glc_cyb_3", dr.glc_nyb_3));
							statement.Parameters.Add(new Parameter("p_glc_cyb_4", dr.glc_nyb_4));
							statement.Parameters.Add(new Parameter("p_glc_cyb_5", dr.glc_nyb_5));
							statement.Parameters.Add(new Parameter("p_glc_cyb_6", dr.glc_nyb_6));
							statement.Parameters.Add(new Parameter("p_glc_cyb_7", dr.glc_nyb_7));
							statement.Parameters.Add(new Parameter("p_glc_cyb_8", dr.glc_nyb_8));
							statement.Parameters.Add(new Parameter("p_glc_cyb_9", dr.glc_nyb_9));
							break;
					}
		
					IDbCommand command = statement.Command;
					command.Connection = connection;
					command.Transaction = transaction;

					// Run the import statement
					SqlManager.ExecuteNonQuery(command);
				}
				// Follows the last row; a failing row rolls back every budget already imported in
				// this call.
				transaction.Commit();
			}
			catch(SystemException ex)
			{
				try
				{
					transaction.Rollback();
				}
				catch
				{}
				throw new ServiceException("Unable to import budgets", ex);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return ;		
		}

		/// <summary>
		/// Runs srvgl_gltbal once with the from account, to account and user in one transaction;
		/// the two numbers are passed unchecked, so equal or unknown accounts are left to the
		/// procedure.
		/// </summary>
		public void TransferGLAcctBal(string AcctNoFrom, string AcctNoTo, string UserID)
		{
			IDbConnection connection = null;
			IDbTransaction transaction = null;

			try
			{
				connection = SqlManager.CreateConnection(true);
				transaction = connection.BeginTransaction();

				// Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("srvgl_gltbal");

				statement.Parameters.Add(new Parameter("w_acct_nof", AcctNoFrom));
				statement.Parameters.Add(new Parameter("w_acct_not", AcctNoTo));
				statement.Parameters.Add(new Parameter("w_login_user", UserID));

				IDbCommand command = statement.Command;
				command.Connection = connection;
				command.Transaction = transaction;

				// Run the transfer statement
				SqlManager.ExecuteNonQuery(command);

				transaction.Commit();
			}
			catch(SystemException ex)
			{
				try
				{
					transaction.Rollback();
				}
				catch
				{}
				// The message text matches UpdateChart's, so only the inner exception tells these
				// two failures apart.
				throw new ServiceException("Unable to update Chart Table", ex);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return ;		
		}

		#endregion

		#region "System Audit"

		/// <summary>
		/// Returns an untyped DataSet from usp_gl_getSysAuditTrans, so its tables and columns come
		/// entirely from the procedure's results.
		/// </summary>
		public DataSet GetSysAuditTrans(int AuditNo, string JrnlType, string AuditStatus, int MaxRecords)
		{
			IDbConnection connection = null;
			DataSet dsNetreports = new DataSet();
		
			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_getSysAuditTrans");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_audit_no", AuditNo ));
				statement.Parameters.Add(new Parameter("p_jrnl_type", JrnlType ));
				statement.Parameters.Add(new Parameter("p_audit_status", AuditStatus ));
				statement.Parameters.Add(new Parameter("p_max_records", MaxRecords ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;
				
				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsNetreports);
				// Filling a plain DataSet creates one table per result set with default names; the
				// first is renamed so callers can find it as AuditTransactions, and the count
				// check covers a call that returns no result set, where Tables[0] would throw.
				if(dsNetreports.Tables.Count > 0) dsNetreports.Tables[0].TableName = "AuditTransactions";
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Unable to obtain Audit Transactions", systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsNetreports;
		}

		/// <summary>
		/// Fills AuditGLTransactions in a new SystemAuditDataSet for one audit number through
		/// usp_gl_getSysAuditGLTrans.
		/// </summary>
		public SystemAuditDataSet GetSysGLEntries(int AuditNo, int MaxRecords)
		{
			IDbConnection connection = null;
			SystemAuditDataSet dsSystemAudit = new SystemAuditDataSet();
		
			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_getSysAuditGLTrans");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_audit_no", AuditNo ));
				statement.Parameters.Add(new Parameter("p_max_records", MaxRecords ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsSystemAudit.AuditGLTransactions);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Unable to obtain GL Transactions for the selected Audit No" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsSystemAudit;
		}

		/// <summary>
		/// Maps an audit type code to a table name in memory, with no database call. Codes are
		/// matched case-sensitively; an unknown or null AuditType matches no case and the empty
		/// string is returned, so callers must test for that before using the result.
		/// </summary>
		public string GetSysAuditTable(string AuditType, string AuditStatus)
		{
			string table = "";

			switch(AuditType)
			{
				case "APP":
					table = "wper_pay";
					break;
				// ASD and AS share one table, as ULD and ULR do below.
				case "ASD":
				case "AS":
					table = "asset_dep";
					break;
				case "BR":
					// BR and SYS are the only codes whose result depends on AuditStatus: "P" picks
					// the first table and any other status the second, e.g. ("BR", "P") gives
					// gl_bank_rec and ("BR", "U") gives audit_bank. AuditStatus is read only for
					// these two codes, where a null value makes Equals throw
					// NullReferenceException.
					if(AuditStatus.Equals("P"))
						table = "gl_bank_rec";
					else
						table = "audit_bank";
					break;
				case "CA":
					table = "cash_tran_d";
					break;
				case "CP":
					table = "pay_hist";
					break;
				case "CR":
					table = "pay_tran_d";
					break;
				case "CS":
					table = "cash_hist_r";
					break;
				case "DC":
					table = "debt_history";
					break;
				case "GLT":
					table = "gl_history";
					break;
				case "MB":
					table = "bill_history";
					break;
				case "MC":
					table = "cost_history";
					break;
				case "MI":
					table = "invest_his";
					break;
				case "MT":
					table = "trst_history";
					break;
				case "MX":
					table = "transit_reg";
					break;
				case "PL":
					table = "Leave_Reg";
					break;
				case "PP":
					table = "earn_hist";
					break;
				case "PS":
					table = "Super_Reg";
					break;
				case "RCH":
					table = "WRecurring_Ch";
					break;
				case "SYS":
					if(AuditStatus.Equals("P"))
						table = "sys_log";
					else
						table = "audit_sys";
					break;
				case "ULD":
				case "ULR":
					table = "audit_log";
					break;
			}

			return table;
		}

		/// <summary>
		/// Runs usp_gl_ReleaseAudit for one audit number in a transaction and returns true once it
		/// has committed; any SystemException is rethrown as ServiceException.
		/// </summary>
		public bool ReleaseAudit(int AuditNo)
		{
			bool blResult = false;

			IDbConnection connection = null;
			IDbTransaction transaction = null;

			try
			{
				connection = SqlManager.CreateConnection(true);
				transaction = connection.BeginTransaction();

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_ReleaseAudit");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_audit_no", AuditNo));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;
				command.Transaction = transaction;
				
				// Run the statement
				SqlManager.ExecuteNonQuery(command);

				transaction.Commit();
				blResult = true;
			}
			catch (SystemException systemException)
			{
				try
				{
					transaction.Rollback();
				}
				catch
				{}

				blResult = false;
				// The audit number is appended to the message so the failing audit can be named
				// from the error text alone.
				throw new ServiceException("Unable to release records for pending audit: " + AuditNo.ToString(), systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return blResult;
		}
		#endregion

		#region "Budget Notes"		

		// Retrieve the Database attributes
		
		public DBTableAttributesDataSet GetTableAttributes(string table)
		{
			// GetTableAttributes fills TableAttributes from usp_zz_getTableAttributes for the
			// named table; the name is sent as a parameter value and repeated in the error message
			// on failure.
			IDbConnection connection = null;
			DBTableAttributesDataSet dst = new DBTableAttributesDataSet();
		
			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_zz_getTableAttributes");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_table", table ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dst.TableAttributes);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Unable to obtain attributes for table: " + table , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dst;
		}

		/// <summary>
		/// Reads notes into BudgetNotes through usp_sys_SearchNotes filtered by type, key, ybd and
		/// pno; it fills the same table as GetPerformanceNote, so either result can be passed to
		/// UpdateBudgetNotes.
		/// </summary>
		public GeneralLedgerDataset GetBudgetNotes(string type, string key, DateTime ybd, int pno)
		{
			IDbConnection connection = null;
			GeneralLedgerDataset dsGeneralLedger = new GeneralLedgerDataset();

			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_sys_SearchNotes");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_type", type ));
				statement.Parameters.Add(new Parameter("p_key", key ));
				statement.Parameters.Add(new Parameter("p_ybd", ybd ));
				statement.Parameters.Add(new Parameter("p_pno", pno ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsGeneralLedger.BudgetNotes);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Get Budget Notes Error" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsGeneralLedger;
		}

		#endregion

		#region "System Audit History"
		/// <summary>
		/// Searches audit history into AuditHistory; AuditDate is always sent as a date, so
		/// DateTime.MinValue goes through as is, unlike GetGLTransactions, which swaps its default
		/// date for DBNull.
		/// </summary>
		public SystemAuditDataSet GetSysAuditHistory(string SearchOption, string AuditType, string AuditStatus, DateTime AuditDate, int AuditNo, int MaxRecords)
		{
			IDbConnection connection = null;
			SystemAuditDataSet dsSystemAudit = new SystemAuditDataSet();

			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_getSysAuditHistory");

				// Add parameters
				statement.Parameters.Add(new Parameter("p_search_option", SearchOption ));
				statement.Parameters.Add(new Parameter("p_audit_type", AuditType ));
				statement.Parameters.Add(new Parameter("p_audit_status", AuditStatus ));
				statement.Parameters.Add(new Parameter("p_audit_date", AuditDate ));
				statement.Parameters.Add(new Parameter("p_audit_no", AuditNo ));
				statement.Parameters.Add(new Parameter("p_max_records", MaxRecords ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsSystemAudit.AuditHistory);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Unable to obtain Audit History" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsSystemAudit;
		}

		#endregion	

		#region "Budget Revisions"
		/// <summary>
		/// Lists budget revisions for one account and ybd into BudgetRevisions; the acctCode
		/// argument is sent as p_glbr_acct_no.
		/// </summary>
		public GeneralLedgerDataset GetBudgetRevisions(string acctCode, DateTime ybd)
		{
			IDbConnection connection = null;
			GeneralLedgerDataset dsBudgetRevisions = new GeneralLedgerDataset();
			
			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_glbr_GetRevisions");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_glbr_acct_no", acctCode ));
				statement.Parameters.Add(new Parameter("p_glbr_ybd", ybd ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsBudgetRevisions.BudgetRevisions);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Get Budget Revisions Error" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsBudgetRevisions;
		}

		/// <summary>
		/// Sends every BudgetRevisions row to gsp_gl_glbr_Update with action ADD whatever the row
		/// state, so rows that were loaded and passed back are sent again; all rows share one
		/// transaction.
		/// </summary>
		public void AddBudgetRevision(GeneralLedgerDataset ds)
		{
			IDbConnection connection = null;
			IDbTransaction transaction = null;
			
			try
			{
				connection = SqlManager.CreateConnection(true);

				transaction = connection.BeginTransaction();

				foreach(GeneralLedgerDataset.BudgetRevisionsRow dr in ds.BudgetRevisions.Rows)
				{
					// Build the stored proc
					StoredProcStatement statement = new StoredProcStatement("gsp_gl_glbr_Update");

					statement.Parameters.Add(new Parameter("p_action", "ADD"));
					statement.Parameters.Add(new Parameter("p_glbr_id", dr.glbr_id));
					statement.Parameters.Add(new Parameter("p_glbr_acct_no", dr.glbr_acct_no));
					statement.Parameters.Add(new Parameter("p_glbr_ybd", dr.glbr_ybd));
					statement.Parameters.Add(new Parameter("p_glbr_pno", dr.glbr_pno));
					statement.Parameters.Add(new Parameter("p_glbr_budget", dr.glbr_budget));
					statement.Parameters.Add(new Parameter("p_glbr_remarks", dr.glbr_remarks));
					// The insert user comes from the row; no method argument overrides it as
					// UserID does in UpdateGLTransaction.
					statement.Parameters.Add(new Parameter("p_glbr_ins_user", dr.glbr_ins_user));

					IDbCommand command = statement.Command;
					command.Connection = connection;
					command.Transaction = transaction;

					// Run the insert/update statement
					SqlManager.ExecuteNonQuery(command);
				}
				transaction.Commit();
			}
			catch(SystemException ex)
			{
				try
				{
					transaction.Rollback();
				}
				catch
				{}
				throw new ServiceException("Unable to add budget revision", ex);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return ;		
		}
		#endregion

		#region LinkRecords

		/// <summary>
		/// Returns link records for an audit type and source id as an untyped DataSet whose tables
		/// keep the adapter's default names, Table, Table1 and so on, so callers reach them by
		/// position or by those names.
		/// </summary>
		public DataSet GetLinkRecordsBySource(string auditType, int source)
		{
			IDbConnection connection = null;
			DataSet dsLinkRecords = new DataSet();

			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_gll_GetBySource");
	
				// Add parameters
				statement.Parameters.Add(new Parameter("p_gll_type", auditType ));
				statement.Parameters.Add(new Parameter("p_gll_source_id", source ));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Get the Data Adapter
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dsLinkRecords);	
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Get Link Records Error" , systemException);
			}
			finally
			{
				if (connection != null)				
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
			return dsLinkRecords;
		}

		#endregion

		#region GlApi

		/// <summary>
		/// Get the specific accounts by ids.
		/// </summary>
		public List<Account> GetAccounts(List<string> accountIds)
		{
			
			// The ids are joined with commas and wrapped in a leading and trailing comma, e.g.
			// ["1000", "2000"] becomes ",1000,2000,", and an empty list becomes ",,". A null list
			// makes String.Join throw ArgumentNullException here, before GetChartByNumbers runs,
			// so that error is not wrapped in ServiceException.
			var data = GetChartByNumbers(accountIds: "," + String.Join(",", accountIds) + ",");

			// Each result row becomes one Account: Id, Number and Description copied from their
			// columns, IsControl true only when gl_control is exactly "Y", and CompanyCode the
			// first character of gl_co, which therefore needs at least one character. The list
			// follows the procedure's row order, not the order of accountIds, and ids with no
			// match are simply absent.
			return data.AsEnumerable()
				.Select(o => new Account
				{
					Id = o.Field<int>("gl_ID"),
					Number = o.Field<string>("gl_acct_no"),
					Description = o.Field<string>("gl_descript"),
					IsControl = o.Field<string>("gl_control") == "Y",
					CompanyCode = o.Field<string>("gl_co")[0],
				})
				.ToList();
		}

		/// <summary>
		/// Get the company number by account.
		/// </summary>
		public string GetCompanyNumberByAccount(string accountId)
		{
			// A single id is wrapped the same way, e.g. "1000" becomes ",1000,".
			var data = GetChartByNumbers(accountIds: "," + accountId + ",");
			// Any count but one, none or several, yields null, so an unknown account and an
			// ambiguous one look the same to the caller.
			if (data.Rows.Count != 1)
				return null;

			// With exactly one row this returns its gl_co, which is itself null when the column
			// holds DBNull.
			return data.AsEnumerable()
					.Select(o => o.Field<string>("gl_co"))
					.FirstOrDefault();
		}

		/// <summary>
		/// Get the chart of accounts records.
		/// </summary>
		DataTable GetChartByNumbers(string accountIds)
		{
			// GetChartByNumbers has no access modifier, so it is private and called only by
			// GetAccounts and GetCompanyNumberByAccount; it reads with ExecuteReader into a
			// DataTable instead of filling through a data adapter.
			IDbConnection connection = null;
			DataSet dsGeneralLedger = new DataSet();
			DataTable dataTable = new DataTable();
			try
			{
				connection = SqlManager.CreateConnection(true);

				//Build the stored proc
				StoredProcStatement statement = new StoredProcStatement("usp_gl_getChartByNumbers");

				// Add parameters
				statement.Parameters.Add(new Parameter("AccountNumbers", accountIds));

				// Create command
				IDbCommand command = statement.Command;
				command.Connection = connection;

				// Unlike Fill, ExecuteReader does not open the connection, so this relies on
				// CreateConnection returning it open. Returning from inside the using block
				// disposes the reader first, and only then does the finally close the connection.
				using (IDataReader dr = command.ExecuteReader())
				{
					// Load builds the columns from the reader's schema, so the column names read
					// in GetAccounts must match what usp_gl_getChartByNumbers returns.
					dataTable.Load(dr);
					return dataTable;
				}
			}
			catch (SystemException systemException)
			{
				throw new ServiceException("Unable to retrieve account details by account numbers", systemException);
			}
			finally
			{
				if (connection != null)
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
		}
		#endregion

	}
}
