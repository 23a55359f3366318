/*
 * Runs stored procedures that return management workbench report data, and hands the results back
 * as typed ManagementWorkBenchDataSet tables, plain DataSets, out parameters or a FormsDataSet
 * table. Each data method follows the same path. It creates a connection through SqlManager,
 * builds a StoredProcStatement with named parameters, attaches the statement's command to that
 * connection and fills the result through a SqlManager adapter. Several reports share srvcm_cmprmr
 * and pick their report with the w_report string. A first result table goes to a report table, and
 * a second one goes to Notes. Any SystemException is rethrown as a ServiceException and the
 * connection is closed in finally. No state is kept between calls, so the methods can be called in
 * any order.
 */
using System;
using System.Data;
using System.Data.Common;

using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Exception;

namespace SolriVex.PracticeManagement.ApplicationService.ManagementWorkbench
{
	/// <summary>
	/// Derives from MarshalByRefObject, so remote callers in another application domain work with
	/// it by reference rather than through a serialized copy.
	/// </summary>
	public class ManagementWorkbenchManager : MarshalByRefObject
	{
		/// <summary>
		/// Nothing to set up, because every method creates and releases its own connection.
		/// </summary>
		public ManagementWorkbenchManager()
		{
		}

		/// <summary>
		/// Get users workunit lock ups.
		/// </summary>
		/// <param name="UserID">UserID.</param>
		/// <returns>ManagmenWorkBenchDataSet.</returns>
		public ManagementWorkBenchDataSet GetWorkUnits(string UserID)
		{
			// Starts as null so the finally block can tell whether CreateConnection ever returned
			// a connection.
			IDbConnection connection = null;
			ManagementWorkBenchDataSet managementWorkBenchDataSet = new  ManagementWorkBenchDataSet();	
			
			try
			{
				// Created inside the try, so if creating the connection fails it is still wrapped
				// in a ServiceException, and finally skips the close because the variable is still
				// null.
				connection = SqlManager.CreateConnection(true);  

				StoredProcStatement sqlSelect = new StoredProcStatement("usp_sys_getMWB");
				// The user id goes to the procedure unchanged, with no null or empty check here.
				sqlSelect.Parameters.Add(new Parameter("w_login_user", UserID));

				IDbCommand sqlCommand = sqlSelect.Command;
				sqlCommand.Connection = connection;

				DbDataAdapter dbSelectAdapter = SqlManager.CreateDataAdapter(sqlCommand);

				// Fills the typed WorkUnits table directly, matching result columns to table
				// columns by name. If the connection is closed when Fill is called, Fill opens it
				// and closes it again itself.
				dbSelectAdapter.Fill(managementWorkBenchDataSet.WorkUnits);
			}
			catch (System.SystemException systemException)
			{
				// Only SystemException and its subclasses are wrapped here. Exceptions of other
				// types pass through unchanged, though finally still runs.
				throw new ServiceException("Unable to obtain Work Units", systemException);
			}
			finally
			{				
				if (connection != null) 
				{
					// The Open check skips Close when the connection is no longer open, for
					// example after Fill opened and closed it itself.
					if (connection.State.Equals(ConnectionState.Open)) 
					{
                        connection.Close();
					}
				}
			}
			
			return managementWorkBenchDataSet;
		}

		/// <summary>
		/// Get summary report data.
		/// </summary>		
		public void GetSummary(string Year, int Period, string WorkUnit, out double DaysDebtors, out double DaysDebtorsTarget,
			out double DaysWIP, out double DaysWIPTarget, out double DebtorsCurrent, out double Debtors30, out double Debtors60,
			out double Debtors90, out double DebtorsTotal, out double DebtorsWipCurrent, out double DebtorsWip30,
			out double DebtorsWip60, out double DebtorsWip90, out double DebtorsWipTotal, out double Ubdis,
			out int NewMatters, out int ClosedMatters, out int ExistMatters, out string CriticalDates)
		{
			// The out parameters are only assigned at the end of the try. If any step throws, the
			// method leaves by rethrowing and the caller never sees unassigned values.
			IDbConnection connection = null;

			try
			{
				connection = SqlManager.CreateConnection(true);

				StoredProcStatement sqlSelect = new StoredProcStatement("usp_sys_GetMWBSummary");
				// Year, period and work unit are the only inputs. The remaining parameters are
				// outputs that the procedure sets.
				sqlSelect.Parameters.Add(new Parameter("w_year_ind", Year));
				sqlSelect.Parameters.Add(new Parameter("w_per_no", Period));
				sqlSelect.Parameters.Add(new Parameter("w_work_unit", WorkUnit));
				// Each output starts as DBNull and declares its DbType, so its value is only
				// meaningful after the command has run.
				sqlSelect.Parameters.Add(new Parameter("w_days_debtors", System.DBNull.Value, ParameterDirection.Output, DbType.Decimal, 20));
				sqlSelect.Parameters.Add(new Parameter("w_days_debtors_target", System.DBNull.Value, ParameterDirection.Output, DbType.Decimal, 20));
				sqlSelect.Parameters.Add(new Parameter("w_days_wip", System.DBNull.Value, ParameterDirection.Output, DbType.Decimal, 20));
				sqlSelect.Parameters.Add(new Parameter("w_days_wip_target", System.DBNull.Value, ParameterDirection.Output, DbType.Decimal, 20));
				// The debtor and WIP amounts are declared as Currency outputs but come back to the
				// caller as double through the string parse below.
				sqlSelect.Parameters.Add(new Parameter("w_cur", System.DBNull.Value, ParameterDirection.Output, DbType.Currency, 20));
				sqlSelect.Parameters.Add(new Parameter("w_30", System.DBNull.Value, ParameterDirection.Output, DbType.Currency, 20));
				sqlSelect.Parameters.Add(new Parameter("w_60", System.DBNull.Value, ParameterDirection.Output, DbType.Currency, 20));
				sqlSelect.Parameters.Add(new Parameter("w_90", System.DBNull.Value, ParameterDirection.Output, DbType.Currency, 20));
				sqlSelect.Parameters.Add(new Parameter("w_tot", System.DBNull.Value, ParameterDirection.Output, DbType.Currency, 20));
				sqlSelect.Parameters.Add(new Parameter("w_wip_cur", System.DBNull.Value, ParameterDirection.Output, DbType.Currency, 20));
				sqlSelect.Parameters.Add(new Parameter("w_wip_30", System.DBNull.Value, ParameterDirection.Output, DbType.Currency, 20));
				sqlSelect.Parameters.Add(new Parameter("w_wip_60", System.DBNull.Value, ParameterDirection.Output, DbType.Currency, 20));
				sqlSelect.Parameters.Add(new Parameter("w_wip_90", System.DBNull.Value, ParameterDirection.Output, DbType.Currency, 20));
				sqlSelect.Parameters.Add(new Parameter("w_wip_tot", System.DBNull.Value, ParameterDirection.Output, DbType.Currency, 20));
				sqlSelect.Parameters.Add(new Parameter("w_ubdis", System.DBNull.Value, ParameterDirection.Output, DbType.Currency, 20));
				// The three matter counts are Int32 outputs and are parsed back with int.Parse.
				sqlSelect.Parameters.Add(new Parameter("w_new_matters", System.DBNull.Value, ParameterDirection.Output, DbType.Int32, 20));
				sqlSelect.Parameters.Add(new Parameter("w_closed_matters", System.DBNull.Value, ParameterDirection.Output, DbType.Int32, 20));
				sqlSelect.Parameters.Add(new Parameter("w_exist_matters", System.DBNull.Value, ParameterDirection.Output, DbType.Int32, 20));
				// The critical date flag is the only string output, and it is passed on as text
				// without parsing.
				sqlSelect.Parameters.Add(new Parameter("w_critical_date", System.DBNull.Value, ParameterDirection.Output, DbType.String, 1));



				IDbCommand sqlCommand = sqlSelect.Command;
				sqlCommand.Connection = connection;

				DbDataAdapter dbSelectAdapter = SqlManager.CreateDataAdapter(sqlCommand);

				// The procedure is run through Fill into a throwaway DataSet only to execute it.
				// The values this method returns come from the output parameters, and any rows are
				// discarded.
				DataSet ds = new DataSet();

				dbSelectAdapter.Fill(ds);

				// The lookup keys carry an @ prefix that the added names lack, so they rely on the
				// command's parameter names including it; a missing name throws and is wrapped.
				// Each value is turned into text and parsed back, both using the current culture.
				// For example, a decimal 45.5 becomes "45.5" and then 45.5. A DBNull output gives
				// text that does not parse, so the call fails with a ServiceException.
				DaysDebtors = double.Parse(((IDataParameter)sqlCommand.Parameters["@w_days_debtors"]).Value.ToString());
				DaysDebtorsTarget = double.Parse(((IDataParameter)sqlCommand.Parameters["@w_days_debtors_target"]).Value.ToString());
				DaysWIP = double.Parse(((IDataParameter)sqlCommand.Parameters["@w_days_wip"]).Value.ToString());
				DaysWIPTarget = double.Parse(((IDataParameter)sqlCommand.Parameters["@w_days_wip_target"]).Value.ToString());
				DebtorsCurrent = double.Parse(((IDataParameter)sqlCommand.Parameters["@w_cur"]).Value.ToString());
				Debtors30 = double.Parse(((IDataParameter)sqlCommand.Parameters["@w_30"]).Value.ToString());
				Debtors60 = double.Parse(((IDataParameter)sqlCommand.Parameters["@w_60"]).Value.ToString());
				Debtors90 = double.Parse(((IDataParameter)sqlCommand.Parameters["@w_90"]).Value.ToString());
				DebtorsTotal = double.Parse(((IDataParameter)sqlCommand.Parameters["@w_tot"]).Value.ToString());
				DebtorsWipCurrent = double.Parse(((IDataParameter)sqlCommand.Parameters["@w_wip_cur"]).Value.ToString());
				DebtorsWip30 = double.Parse(((IDataParameter)sqlCommand.Parameters["@w_wip_30"]).Value.ToString());
				DebtorsWip60 = double.Parse(((IDataParameter)sqlCommand.Parameters["@w_wip_60"]).Value.ToString());
				DebtorsWip90 = double.Parse(((IDataParameter)sqlCommand.Parameters["@w_wip_90"]).Value.ToString());
				DebtorsWipTotal = double.Parse(((IDataParameter)sqlCommand.Parameters["@w_wip_tot"]).Value.ToString());
				Ubdis = double.Parse(((IDataParameter)sqlCommand.Parameters["@w_ubdis"]).Value.ToString());
				// The count parses with int.Parse. If the value's text has a decimal part, such as
				// "3.0", int.Parse rejects it with a FormatException, which is wrapped.
				NewMatters = int.Parse(((IDataParameter)sqlCommand.Parameters["@w_new_matters"]).Value.ToString());
				ClosedMatters = int.Parse(((IDataParameter)sqlCommand.Parameters["@w_closed_matters"]).Value.ToString());
				ExistMatters = int.Parse(((IDataParameter)sqlCommand.Parameters["@w_exist_matters"]).Value.ToString());
				// Not parsed, so a DBNull output does not throw here; it is returned as DBNull's
				// text.
				CriticalDates = ((IDataParameter)sqlCommand.Parameters["@w_critical_date"]).Value.ToString();

				
			}
			catch (System.SystemException systemException)
			{
				throw new ServiceException("Unable to obtain Summary Report Data", systemException);
			}
			finally
			{								
				if (connection != null) 
				{
					if (connection.State.Equals(ConnectionState.Open)) 
					{
						connection.Close();
					}
				}
			}			
		}

		/// <summary>
		/// Get productivity report data.
		/// </summary>		
		public ManagementWorkBenchDataSet GetProductivity(string Year, int Period, int Level, string Sequence, string From, string To)
		{
			IDbConnection connection = null;
			ManagementWorkBenchDataSet managementWorkBenchDataSet = new ManagementWorkBenchDataSet();	

			try
			{
				connection = SqlManager.CreateConnection(true);  

				// srvcm_cmprmr serves several reports. The w_report text chooses which one, and
				// the other six parameters are the same for every caller.
				StoredProcStatement sqlSelect = new StoredProcStatement("srvcm_cmprmr");
				sqlSelect.Parameters.Add(new Parameter("w_report", "Productivity"));
				sqlSelect.Parameters.Add(new Parameter("w_seq", Sequence));
				sqlSelect.Parameters.Add(new Parameter("w_from", From));
				sqlSelect.Parameters.Add(new Parameter("w_to", To));
				sqlSelect.Parameters.Add(new Parameter("w_year_ind", Year));
				sqlSelect.Parameters.Add(new Parameter("w_per_no", Period));
				sqlSelect.Parameters.Add(new Parameter("w_level", Level));

				IDbCommand sqlCommand = sqlSelect.Command;
				sqlCommand.Connection = connection;

				DbDataAdapter dbSelectAdapter = SqlManager.CreateDataAdapter(sqlCommand);

				DataSet dataSet = new DataSet();

				dbSelectAdapter.Fill(dataSet);

				// A procedure that returns no result set leaves every table in the returned
				// dataset empty rather than failing.
				if (dataSet.Tables.Count > 0)
				{
					// Level 4 rows go to Level4Productivity and any other level goes to
					// Productivity. For example, Level 3 fills Productivity, and only the value 4
					// switches tables.
					if (Level.Equals(4)) 
					{
						foreach (DataRow sourceRow in dataSet.Tables[0].Rows)
						{
							ManagementWorkBenchDataSet.Level4ProductivityRow targetRow = managementWorkBenchDataSet.Level4Productivity.NewLevel4ProductivityRow();
							// ItemArray copies values by position, not by name. The procedure's
							// column order must match the typed table's, and too many values
							// raises an ArgumentException, which is wrapped. Rows added this way
							// are in the Added state.
							targetRow.ItemArray = sourceRow.ItemArray;						
							managementWorkBenchDataSet.Level4Productivity.AddLevel4ProductivityRow(targetRow);	
			
						}
					}						
					else 
					{
						foreach (DataRow sourceRow in dataSet.Tables[0].Rows)
						{
							ManagementWorkBenchDataSet.ProductivityRow targetRow = managementWorkBenchDataSet.Productivity.NewProductivityRow();
							targetRow.ItemArray = sourceRow.ItemArray;						
							managementWorkBenchDataSet.Productivity.AddProductivityRow(targetRow);	
			
						}
					}
				}
								
				

				// Notes are copied only when exactly two result sets come back. With one set or
				// with three or more, Notes stays empty, even if Tables[1] exists.
				if (dataSet.Tables.Count.Equals(2))
				{
					foreach (DataRow sourceRow in dataSet.Tables[1].Rows)
					{
						// Builds a typed Notes row so the column values can be copied into it by
						// position.
						ManagementWorkBenchDataSet.NotesRow targetRow = managementWorkBenchDataSet.Notes.NewNotesRow();
						targetRow.ItemArray = sourceRow.ItemArray;						
						managementWorkBenchDataSet.Notes.AddNotesRow(targetRow);			
			
					}
				}
			}
			catch (System.SystemException systemException)
			{
				throw new ServiceException("Unable to obtain Productivity Report Data", systemException);
			}
			finally
			{								
				if (connection != null) 
				{
					if (connection.State.Equals(ConnectionState.Open)) 
					{
						connection.Close();
					}
				}
			}
			
			return managementWorkBenchDataSet;
		}

		/// <summary>
		/// Get fee performance report data.
		/// </summary>		
		public ManagementWorkBenchDataSet GetFeePerformance(string Year, int Period, int Level, string Sequence, string From, string To)
		{
			IDbConnection connection = null;
			ManagementWorkBenchDataSet managementWorkBenchDataSet = new ManagementWorkBenchDataSet();	
			
			try
			{
				connection = SqlManager.CreateConnection(true);  

				StoredProcStatement sqlSelect = new StoredProcStatement("srvcm_cmprmr");
				// Same procedure and parameters as GetProductivity, with only the w_report text
				// changed.
				sqlSelect.Parameters.Add(new Parameter("w_report", "Fee Performance"));
				sqlSelect.Parameters.Add(new Parameter("w_seq", Sequence));
				sqlSelect.Parameters.Add(new Parameter("w_from", From));
				sqlSelect.Parameters.Add(new Parameter("w_to", To));
				sqlSelect.Parameters.Add(new Parameter("w_year_ind", Year));
				sqlSelect.Parameters.Add(new Parameter("w_per_no", Period));
				sqlSelect.Parameters.Add(new Parameter("w_level", Level));

				IDbCommand sqlCommand = sqlSelect.Command;
				sqlCommand.Connection = connection;

				DbDataAdapter dbSelectAdapter = SqlManager.CreateDataAdapter(sqlCommand);

				DataSet dataSet = new DataSet();

				dbSelectAdapter.Fill(dataSet);

				if (dataSet.Tables.Count > 0)
				{
					if (Level.Equals(4)) 
					{
						foreach (DataRow row in dataSet.Tables[0].Rows)
						{
							// ImportRow copies the row into the target table, keeping its values
							// and row state. Rows from Fill are normally Unchanged, unlike the
							// Added rows that GetProductivity creates.
							managementWorkBenchDataSet.Level4FeePerformance.ImportRow(row);																
						}
					}
					else
					{
						foreach (DataRow row in dataSet.Tables[0].Rows)
						{
							managementWorkBenchDataSet.FeePerformance.ImportRow(row);																
						}
					}
				}
				

				if (dataSet.Tables.Count.Equals(2))
				{
					foreach (DataRow row in dataSet.Tables[1].Rows)
					{
						// Notes rows here are imported, so their row state differs from the Notes
						// rows built with NewNotesRow in the other report methods.
						managementWorkBenchDataSet.Notes.ImportRow(row);											
					}
				}
			}
			catch (System.SystemException systemException)
			{
				throw new ServiceException("Unable to obtain Fee Performance Report Data", systemException);
			}
			finally
			{								
				if (connection != null) 
				{
					// Closes without checking the connection state first. Closing a connection
					// that is already closed does not raise an error.
					connection.Close();
				}
			}
			
			return managementWorkBenchDataSet;
		}

		/// <summary>
		/// Get data for exceptions report.
		/// </summary>		
		public ManagementWorkBenchDataSet GetExceptions(string Filter, string From, string To, string userId)
		{
			IDbConnection connection = null;
			ManagementWorkBenchDataSet managementWorkBenchDataSet = new ManagementWorkBenchDataSet();	
			
			try
			{
				connection = SqlManager.CreateConnection(true);  

				// From and To are sent as w_nof and w_not, and the user id limits the exceptions
				// report in the same way as in GetWorkUnits.
				StoredProcStatement sqlSelect = new StoredProcStatement("srvcm_camenmc");
				sqlSelect.Parameters.Add(new Parameter("w_filter", Filter));
				sqlSelect.Parameters.Add(new Parameter("w_nof", From));
				sqlSelect.Parameters.Add(new Parameter("w_not", To));
				sqlSelect.Parameters.Add(new Parameter("w_login_user", userId));

				IDbCommand sqlCommand = sqlSelect.Command;
				sqlCommand.Connection = connection;

				DbDataAdapter dbSelectAdapter = SqlManager.CreateDataAdapter(sqlCommand);

				// Fills the typed MatterExceptions table directly. Tables in the dataset other
				// than MatterExceptions are left empty.
				dbSelectAdapter.Fill(managementWorkBenchDataSet.MatterExceptions);
			}
			catch (System.SystemException systemException)
			{
				throw new ServiceException("Unable to obtain Exceptions Report Data", systemException);
			}
			finally
			{								
				if (connection != null) 
				{
					if (connection.State.Equals(ConnectionState.Open)) 
					{
						connection.Close();
					}
				}
			}
			
			return managementWorkBenchDataSet;
		}

		/// <summary>
		/// Get data for aged reports.
		/// </summary>		
		public ManagementWorkBenchDataSet GetAgedData(string year, int period, int level, string sequence, string from, string to, string report)
		{
			IDbConnection connection = null;
			ManagementWorkBenchDataSet managementWorkBenchDataSet = new ManagementWorkBenchDataSet();	
			
			try
			{
				connection = SqlManager.CreateConnection(true);  

				StoredProcStatement sqlSelect = new StoredProcStatement("srvcm_cmprmr");
				// The caller's report string is sent to the procedure as given and also picks the
				// target table below. An unexpected value reaches the procedure unchecked.
				sqlSelect.Parameters.Add(new Parameter("w_report", report));
				sqlSelect.Parameters.Add(new Parameter("w_seq", sequence));
				sqlSelect.Parameters.Add(new Parameter("w_from", from));
				sqlSelect.Parameters.Add(new Parameter("w_to", to));
				sqlSelect.Parameters.Add(new Parameter("w_year_ind", year));
				sqlSelect.Parameters.Add(new Parameter("w_per_no", period));
				sqlSelect.Parameters.Add(new Parameter("w_level", level));

				IDbCommand sqlCommand = sqlSelect.Command;
				sqlCommand.Connection = connection;

				DbDataAdapter dbSelectAdapter = SqlManager.CreateDataAdapter(sqlCommand);

				DataSet dataSet = new DataSet();

				dbSelectAdapter.Fill(dataSet);

				if (dataSet.Tables.Count > 0)
				{
					foreach (DataRow row in dataSet.Tables[0].Rows)
					{					
						// The test uses ordinal, case-sensitive string equality. "Aged WIP" fills
						// AgedWIP, while any other text, including "aged wip" or null, fills
						// AgedDebtors.
						if (report == "Aged WIP") 
						{														
							managementWorkBenchDataSet.AgedWIP.ImportRow(row);									
						}
						else 
						{							
							// Because of this default branch, any report name other than "Aged
							// WIP" places its rows in AgedDebtors.
							managementWorkBenchDataSet.AgedDebtors.ImportRow(row);										
						}
			
					}
				}
				// Notes are built by position and so arrive in the Added state, as in
				// GetProductivity, even though the main rows above are imported.
				if (dataSet.Tables.Count.Equals(2))
				{
					foreach (DataRow sourceRow in dataSet.Tables[1].Rows)
					{
						ManagementWorkBenchDataSet.NotesRow targetRow = managementWorkBenchDataSet.Notes.NewNotesRow();
						targetRow.ItemArray = sourceRow.ItemArray;						
						managementWorkBenchDataSet.Notes.AddNotesRow(targetRow);			
			
					}
				}
			}
			catch (System.SystemException systemException)
			{
				// The caller's report name goes into the message, so a null report gives "Unable
				// to obtain  report data".
				throw new ServiceException(string.Format("Unable to obtain {0} report data", report), systemException);
			}
			finally
			{								
				// Closes without checking the connection state, as GetFeePerformance does.
				if (connection != null) connection.Close();
			}
			
			return managementWorkBenchDataSet;
		}

		/// <summary>
		/// Get data for disbursement lockup report.
		/// </summary>		
		public DataSet GetDisbursementLockup(string workUnit)
		{
			IDbConnection connection = null;
			// A plain DataSet is returned, so callers get whatever tables and columns the
			// procedure produces, with no typed schema applied.
			DataSet dataSet = new DataSet();	
			
			try
			{
				connection = SqlManager.CreateConnection(true);  

				StoredProcStatement sqlSelect = new StoredProcStatement("srvcm_cmpudr");
				// A non-empty work unit sends option "D" and an empty one sends "S". A null
				// workUnit throws on Length after the connection is created; that exception is
				// wrapped and the connection still closed.
				sqlSelect.Parameters.Add(new Parameter("w_option", workUnit.Length > 0 ? "D" : "S"));
				sqlSelect.Parameters.Add(new Parameter("w_wu", workUnit));

				IDbCommand sqlCommand = sqlSelect.Command;
				sqlCommand.Connection = connection;

				DbDataAdapter dbSelectAdapter = SqlManager.CreateDataAdapter(sqlCommand);

				dbSelectAdapter.Fill(dataSet);
			}
			catch (System.SystemException systemException)
			{
				throw new ServiceException("Unable to obtain Disbursuement Lockup Data", systemException);
			}
			finally
			{								
				if (connection != null) 
				{
					if (connection.State.Equals(ConnectionState.Open)) 
					{
						connection.Close();
					}
				}
			}
			
			return dataSet;
		}

		/// <summary>
		/// Get data for bank balances.
		/// </summary>		
		public ManagementWorkBenchDataSet GetBankBalances()
		{
			IDbConnection connection = null;
			ManagementWorkBenchDataSet managementWorkBenchDataSet = new ManagementWorkBenchDataSet();	
			
			try
			{
				connection = SqlManager.CreateConnection(true);  

				// The procedure takes no parameters, so every call asks for the same balance set.
				StoredProcStatement sqlSelect = new StoredProcStatement("srvcm_getbal");

				IDbCommand sqlCommand = sqlSelect.Command;
				sqlCommand.Connection = connection;

				DbDataAdapter dbSelectAdapter = SqlManager.CreateDataAdapter(sqlCommand);

				// Fills only the BankBalances table; the other tables in the returned dataset stay
				// empty.
				dbSelectAdapter.Fill(managementWorkBenchDataSet.BankBalances);
			}
			catch (System.SystemException systemException)
			{
				throw new ServiceException("Unable to obtain Bank Balances Report Data", systemException);
			}
			finally
			{
				if (connection != null) 
				{
					if (connection.State.Equals(ConnectionState.Open)) 
					{
						connection.Close();
					}
				}
			}
			
			return managementWorkBenchDataSet;									 
		}

		/// <summary>
		/// Get data for daily billing report.
		/// </summary>		
		public DataSet GetDailyBilling(string workUnitFrom, string workUnitTo, string option)
		{
			// No dataset exists outside the try, so the method has no result to return when a call
			// fails.
			IDbConnection connection = null;
						
			try
			{
				connection = SqlManager.CreateConnection(true);  

				StoredProcStatement sqlSelect = new StoredProcStatement("srvcm_get_billings");
				sqlSelect.Parameters.Add(new Parameter("w_wu_from", workUnitFrom));
				sqlSelect.Parameters.Add(new Parameter("w_wu_to", workUnitTo));
				// The option is passed through as given; its accepted values are set by the
				// procedure.
				sqlSelect.Parameters.Add(new Parameter("w_option", option));

				IDbCommand sqlCommand = sqlSelect.Command;
				sqlCommand.Connection = connection;

				DbDataAdapter dbSelectAdapter = SqlManager.CreateDataAdapter(sqlCommand);

				DataSet dataSet = new DataSet();

				dbSelectAdapter.Fill(dataSet);

				// Returns from inside the try, and the finally block closes the connection before
				// the value reaches the caller.
				return dataSet;
			}
			catch (System.SystemException systemException)
			{
				throw new ServiceException("Unable to obtain Daily Billing Report Data", systemException);
			}
			finally
			{								
				if (connection != null) 
				{
					connection.Close();
				}
			}			
		}

		/// <summary>
		/// Get trend report data.
		/// </summary>		
		public ManagementWorkBenchDataSet GetTrend(string Year, int Period, int Level, string Sequence, string From, string To)
		{
			IDbConnection connection = null;
			ManagementWorkBenchDataSet managementWorkBenchDataSet = new ManagementWorkBenchDataSet();	
			
			try
			{
				connection = SqlManager.CreateConnection(true);  

				StoredProcStatement sqlSelect = new StoredProcStatement("srvcm_cmprmr");
				// Same shared procedure as the other level-based reports, called with the Trend
				// report text.
				sqlSelect.Parameters.Add(new Parameter("w_report", "Trend"));
				sqlSelect.Parameters.Add(new Parameter("w_seq", Sequence));
				sqlSelect.Parameters.Add(new Parameter("w_from", From));
				sqlSelect.Parameters.Add(new Parameter("w_to", To));
				sqlSelect.Parameters.Add(new Parameter("w_year_ind", Year));
				sqlSelect.Parameters.Add(new Parameter("w_per_no", Period));
				sqlSelect.Parameters.Add(new Parameter("w_level", Level));

				IDbCommand sqlCommand = sqlSelect.Command;
				sqlCommand.Connection = connection;

				DbDataAdapter dbSelectAdapter = SqlManager.CreateDataAdapter(sqlCommand);

				DataSet dataSet = new DataSet();

				dbSelectAdapter.Fill(dataSet);

				if (dataSet.Tables.Count > 0)
				{
					// Unlike Productivity and Fee Performance, Level does not pick the target
					// table here; it is only passed to the procedure.
					foreach (DataRow sourceRow in dataSet.Tables[0].Rows)
					{
						// Imported rows keep their column values matched by name and their row
						// state.
						managementWorkBenchDataSet.Trend.ImportRow(sourceRow);
					}
				}

				if (dataSet.Tables.Count.Equals(2))
				{
					foreach (DataRow sourceRow in dataSet.Tables[1].Rows)
					{
						ManagementWorkBenchDataSet.NotesRow targetRow = managementWorkBenchDataSet.Notes.NewNotesRow();
						targetRow.ItemArray = sourceRow.ItemArray;						
						managementWorkBenchDataSet.Notes.AddNotesRow(targetRow);			
			
					}
				}
			}
			catch (System.SystemException systemException)
			{
				throw new ServiceException("Unable to obtain Trend Report Data", systemException);
			}
			finally
			{								
				if (connection != null) 
				{
					if (connection.State.Equals(ConnectionState.Open)) 
					{
						connection.Close();
					}
				}
			}
			
			return managementWorkBenchDataSet;
		}

		/// <summary>
		/// Get data for days wip report.
		/// </summary>		
		public ManagementWorkBenchDataSet GetDaysWIP(string Year, int Period, int Level, string Sequence, string From, string To)
		{
			IDbConnection connection = null;
			ManagementWorkBenchDataSet managementWorkBenchDataSet = new ManagementWorkBenchDataSet();	
			
			try
			{
				connection = SqlManager.CreateConnection(true);  

				StoredProcStatement sqlSelect = new StoredProcStatement("srvcm_cmprmr");
				// Same shared procedure again, with the Days WIP report text.
				sqlSelect.Parameters.Add(new Parameter("w_report", "Days WIP"));
				sqlSelect.Parameters.Add(new Parameter("w_seq", Sequence));
				sqlSelect.Parameters.Add(new Parameter("w_from", From));
				sqlSelect.Parameters.Add(new Parameter("w_to", To));
				sqlSelect.Parameters.Add(new Parameter("w_year_ind", Year));
				sqlSelect.Parameters.Add(new Parameter("w_per_no", Period));
				sqlSelect.Parameters.Add(new Parameter("w_level", Level));

				IDbCommand sqlCommand = sqlSelect.Command;
				sqlCommand.Connection = connection;

				DbDataAdapter dbSelectAdapter = SqlManager.CreateDataAdapter(sqlCommand);

				DataSet dataSet = new DataSet();

				dbSelectAdapter.Fill(dataSet);

				if (dataSet.Tables.Count > 0)
				{
					foreach (DataRow row in dataSet.Tables[0].Rows)
					{
						// Every row of the first result set goes into DaysWIP, whatever the level.
						managementWorkBenchDataSet.DaysWIP.ImportRow(row);
						
					}
				}

				if (dataSet.Tables.Count.Equals(2))
				{
					foreach (DataRow sourceRow in dataSet.Tables[1].Rows)
					{
						ManagementWorkBenchDataSet.NotesRow targetRow = managementWorkBenchDataSet.Notes.NewNotesRow();
						targetRow.ItemArray = sourceRow.ItemArray;						
						managementWorkBenchDataSet.Notes.AddNotesRow(targetRow);			
			
					}
				}
			}
			catch (System.SystemException systemException)
			{
				throw new ServiceException("Unable to obtain Days WIP Report Data", systemException);
			}
			finally
			{								
				if (connection != null) 
				{
					if (connection.State.Equals(ConnectionState.Open)) 
					{
						connection.Close();
					}
				}
			}

			return managementWorkBenchDataSet;
		}

		/// <summary>
		/// Get data for days debtors report.
		/// </summary>		
		public ManagementWorkBenchDataSet GetDaysDebtors(string Year, int Period, int Level, string Sequence, string From, string To)
		{
			IDbConnection connection = null;
			ManagementWorkBenchDataSet managementWorkBenchDataSet = new ManagementWorkBenchDataSet();	
			
			try
			{
				connection = SqlManager.CreateConnection(true);  

				StoredProcStatement sqlSelect = new StoredProcStatement("srvcm_cmprmr");
				// Same shared procedure, with the Days Debtors report text.
				sqlSelect.Parameters.Add(new Parameter("w_report", "Days Debtors"));
				sqlSelect.Parameters.Add(new Parameter("w_seq", Sequence));
				sqlSelect.Parameters.Add(new Parameter("w_from", From));
				sqlSelect.Parameters.Add(new Parameter("w_to", To));
				sqlSelect.Parameters.Add(new Parameter("w_year_ind", Year));
				sqlSelect.Parameters.Add(new Parameter("w_per_no", Period));
				sqlSelect.Parameters.Add(new Parameter("w_level", Level));

				IDbCommand sqlCommand = sqlSelect.Command;
				sqlCommand.Connection = connection;

				DbDataAdapter dbSelectAdapter = SqlManager.CreateDataAdapter(sqlCommand);

				DataSet dataSet = new DataSet();

				dbSelectAdapter.Fill(dataSet);

				if (dataSet.Tables.Count > 0)
				{
					foreach (DataRow row in dataSet.Tables[0].Rows)
					{
						// Every row of the first result set goes into DaysDebtors, whatever the
						// level.
						managementWorkBenchDataSet.DaysDebtors.ImportRow(row);
						
					}
				}

				if (dataSet.Tables.Count.Equals(2))
				{
					foreach (DataRow sourceRow in dataSet.Tables[1].Rows)
					{
						ManagementWorkBenchDataSet.NotesRow targetRow = managementWorkBenchDataSet.Notes.NewNotesRow();
						targetRow.ItemArray = sourceRow.ItemArray;						
						managementWorkBenchDataSet.Notes.AddNotesRow(targetRow);			
			
					}
				}
			}
			catch (System.SystemException systemException)
			{
				throw new ServiceException("Unable to obtain Days Debtors Report Data", systemException);
			}
			finally
			{								
				if (connection != null) 
				{
					if (connection.State.Equals(ConnectionState.Open)) 
					{
						connection.Close();
					}
				}
			}

			return managementWorkBenchDataSet;
		}								  

		/// <summary>
		/// Get data for income and expenditure report.
		/// </summary>		
		public DataSet GetIncomeExpenditure(string Sequence, string From, string To, string Year, int Period)
		{
			IDbConnection connection = null;
			// Created before the try, so on success the caller gets every result set the procedure
			// returns, in an untyped DataSet.
			DataSet dataSet = new DataSet();	
			
			try
			{
				connection = SqlManager.CreateConnection(true);  

				StoredProcStatement sqlSelect = new StoredProcStatement("srvgl_glcbal");
				// Parameters are added in the procedure's order, which differs from the method's
				// signature order. From and To are sent as account bounds.
				sqlSelect.Parameters.Add(new Parameter("w_sequence", Sequence));
				sqlSelect.Parameters.Add(new Parameter("w_acct_nof", From));
				sqlSelect.Parameters.Add(new Parameter("w_acct_not", To));
				// The company, section and data parameters are fixed here, and callers cannot
				// change them.
				sqlSelect.Parameters.Add(new Parameter("w_co", ""));
				sqlSelect.Parameters.Add(new Parameter("w_section", "P"));
				sqlSelect.Parameters.Add(new Parameter("w_data", "P"));
				sqlSelect.Parameters.Add(new Parameter("w_year_ind", Year));
				sqlSelect.Parameters.Add(new Parameter("w_per_no", Period));

				IDbCommand sqlCommand = sqlSelect.Command;
				sqlCommand.Connection = connection;

				DbDataAdapter dbSelectAdapter = SqlManager.CreateDataAdapter(sqlCommand);

				dbSelectAdapter.Fill(dataSet);
			}
			catch (System.SystemException systemException)
			{
				throw new ServiceException("Unable to obtain Income and Expenditure Report Data", systemException);
			}
			finally
			{								
				if (connection != null) 
				{
					if (connection.State.Equals(ConnectionState.Open)) 
					{
						connection.Close();
					}
				}
			}
			
			return dataSet;
		}

		/// <summary>
		/// Get data for author performance report.
		/// </summary>		
		public FormsDataSet GetAuthorPerformanceWP(string sequence, string from, string to, string yearInd, int periodNo)
		{
			IDbConnection connection = null;
			FormsDataSet formsDataSet = new FormsDataSet();	
			
			try
			{
				connection = SqlManager.CreateConnection(true);  

				// This overload calls srvcm_cmprmrwp with the same w_ parameter names as the
				// shared report procedure.
				StoredProcStatement storedProcStatement = new StoredProcStatement("srvcm_cmprmrwp");
				storedProcStatement.Parameters.Add(new Parameter("w_seq", sequence));
				storedProcStatement.Parameters.Add(new Parameter("w_from", from));
				storedProcStatement.Parameters.Add(new Parameter("w_to", to));
				storedProcStatement.Parameters.Add(new Parameter("w_year_ind", yearInd));
				storedProcStatement.Parameters.Add(new Parameter("w_per_no", periodNo));
				// The level is always 4 here, with no parameter for callers to choose it.
				storedProcStatement.Parameters.Add(new Parameter("w_level", 4));

				IDbCommand sqlCommand = storedProcStatement.Command;
				sqlCommand.Connection = connection;

				DbDataAdapter dbSelectAdapter = SqlManager.CreateDataAdapter(sqlCommand);

				// Fills only the FormData table of the FormsDataSet.
				dbSelectAdapter.Fill(formsDataSet.FormData);
			}
			catch (System.SystemException systemException)
			{
				throw new ServiceException("Unable to obtain Author Performance Report Data", systemException);
			}
			finally
			{								
				if (connection != null) 
				{
					connection.Close();
				}
			}
			
			return formsDataSet;
		}

		/// <summary>
		/// Get data for author performance report.
		/// </summary>		
		public FormsDataSet GetAuthorPerformanceWP(string from, string to, string yearInd, int periodNo)
		{
			IDbConnection connection = null;
			FormsDataSet formsDataSet = new FormsDataSet();	
			
			try
			{
				connection = SqlManager.CreateConnection(true);  

				StoredProcStatement storedProcStatement = new StoredProcStatement("srvcm_cmprmraf");
				// This procedure's parameters use a p_ prefix instead of w_, so the names cannot
				// be copied from the other overload.
				storedProcStatement.Parameters.Add(new Parameter("p_wuf", from));
				storedProcStatement.Parameters.Add(new Parameter("p_wut", to));
				storedProcStatement.Parameters.Add(new Parameter("p_year_ind", yearInd));
				storedProcStatement.Parameters.Add(new Parameter("p_pno", periodNo));

				IDbCommand sqlCommand = storedProcStatement.Command;
				sqlCommand.Connection = connection;

				DbDataAdapter dbSelectAdapter = SqlManager.CreateDataAdapter(sqlCommand);

				// Fills the same FormData table as the other overload, so callers read both
				// overloads' results the same way.
				dbSelectAdapter.Fill(formsDataSet.FormData);
			}
			catch (System.SystemException systemException)
			{
				throw new ServiceException("Unable to obtain Author Performance Report Data", systemException);
			}
			finally
			{								
				if (connection != null) 
				{
					connection.Close();
				}
			}
			
			return formsDataSet;
		}
	}
}
