/*
 * Reads, saves, deletes, prints and bills percentage-of-revenue data by calling stored procedures
 * through the SqlManager helpers, for two kinds of record: client revenue rows (cr columns) and
 * client matter percentage rows (clp columns). Read methods open a connection, fill a new typed
 * table or dataset with a data adapter and close the connection, with no explicit transaction.
 * Update methods take a table holding exactly one row and turn its RowState into an action string
 * for the update procedure, while delete methods send every row of a DeleteDataSet through one
 * transaction. Each public method opens and closes its own connection, so calls share no state,
 * and SystemException failures are rethrown wrapped in ServiceException.
 */
using System;
using System.Data;

using SolriVex.Common;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Exception;

namespace SolriVex.PracticeManagement.ApplicationService.PercentRevenue
{
	/// <summary>
	/// Provides methods to manage Percentage of Revenue data
	/// </summary>
	public class PercentRevenueManager : MarshalByRefObject
	{
		/// <summary>
		/// Returns the list of clients for percent of revenue maintenance
		/// </summary>
		/// <returns></returns>
		public PercentRevenueDataSet.Client_ListDataTable GetPercentageRevenueClients()
		{
			// The table is created before the try, so a procedure that returns no rows gives the
			// caller an empty table, never null.
			PercentRevenueDataSet.Client_ListDataTable dataTable=new PercentRevenueDataSet.Client_ListDataTable();

			IDbConnection conn=null;
			try
			{
                // The connection is used without a separate Open call, so BeginTransaction
                // elsewhere in the class depends on CreateConnection(true) handing it back open.
                conn = SolriVex.Sql.SqlManager.CreateConnection(true);
				
				StoredProcStatement procStmt =new StoredProcStatement("usp_lm_pr_GetClients");

                IDbCommand cmd = procStmt.Command;
                cmd.Connection = conn;

                // The adapter is built from the command already bound to the connection, and Fill
                // loads every returned row into the typed table, matching columns by name.
                System.Data.Common.DbDataAdapter adapter = SolriVex.Sql.SqlManager.CreateDataAdapter(cmd);
				
				adapter.Fill(dataTable);
			}
			catch(SystemException ex)
			{
				// Only SystemException and its subclasses are wrapped here; any other exception
				// passes to the caller unchanged.
				throw new ServiceException("Unable to retrieve percentage of revenue clients",ex);
			}
			finally 
			{
				conn.Close();
			}
			return dataTable;
		}

		/// <summary>
		/// Searches client revenue records for the specified client
		/// </summary>
		/// <param name="clientNo"></param>
		/// <param name="maxRecords"></param>
		/// <returns></returns>
		public PercentRevenueDataSet.Client_Revenue_SearchDataTable GetRevenueByClient(string clientNo, int maxRecords)
		{
			PercentRevenueDataSet.Client_Revenue_SearchDataTable dataTable=new PercentRevenueDataSet.Client_Revenue_SearchDataTable();

			IDbConnection conn=null;
			try
			{
                conn = SolriVex.Sql.SqlManager.CreateConnection(true);
				
				StoredProcStatement procStmt =new StoredProcStatement("usp_lm_cr_SearchByClient");

				// maxRecords is passed through unchecked, so what a zero or negative limit means
				// is left to the procedure.
				procStmt.Parameters.Add(new Parameter("p_client_no", clientNo));
                procStmt.Parameters.Add(new Parameter("p_max_records", maxRecords));

                IDbCommand cmd = procStmt.Command;
                cmd.Connection = conn;

                System.Data.Common.DbDataAdapter adapter = SolriVex.Sql.SqlManager.CreateDataAdapter(cmd);
				
				adapter.Fill(dataTable);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to retrieve client revenue",ex);
			}
			finally 
			{
				conn.Close();
			}
			return dataTable;
		}

		/// <summary>
		/// Returns the specific revenue record by its Revenue ID
		/// </summary>
		/// <param name="crID"></param>
		/// <returns></returns>
		public PercentRevenueDataSet.Client_RevenueDataTable GetRevenueRecordByID(int crID)
		{
			// Although the lookup is by ID, the result is a table; an unknown ID gives a table
			// with no rows, which callers must check before reading row 0.
			PercentRevenueDataSet.Client_RevenueDataTable dataTable=new PercentRevenueDataSet.Client_RevenueDataTable();

			IDbConnection conn=null;
			try
			{
                conn = SolriVex.Sql.SqlManager.CreateConnection(true);
				
				StoredProcStatement procStmt =new StoredProcStatement("usp_lm_cr_GetByID");

				procStmt.Parameters.Add(new Parameter("p_cr_id", crID));

                IDbCommand cmd = procStmt.Command;
                cmd.Connection = conn;

                System.Data.Common.DbDataAdapter adapter = SolriVex.Sql.SqlManager.CreateDataAdapter(cmd);
				
				adapter.Fill(dataTable);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to retrieve client revenue record",ex);
			}
			finally 
			{
				conn.Close();
			}
			return dataTable;
		}

		/// <summary>
		/// updates the Revenue record 
		/// </summary>
		/// <param name="revenueDT"></param>
		public void UpdateRevenueRecord(PercentRevenueDataSet.Client_RevenueDataTable revenueDT)
		{
			// The update path handles exactly one row: an empty table or one with, say, 3 rows is
			// refused here with the count in the message, before any connection is opened.
			if(revenueDT.Count!=1)
			{
				throw new ServiceException("UpdateRevenueRecord, unexpected number of rows for update : " 
					+ revenueDT.Count.ToString());
			}

			IDbConnection conn=null;
			IDbTransaction trans=null;
			
			try 
			{

				PercentRevenueDataSet.Client_RevenueRow rr=revenueDT[0];

				string _sAction="";

				// Only Added and Modified rows reach the procedure, as "Add" and "Modify"; an
				// Unchanged, Deleted or Detached row makes the method return quietly, and as no
				// connection exists yet the finally block has nothing to close.
				switch (rr.RowState) 
				{
					case DataRowState.Added:
						_sAction="Add";
						break;
					case DataRowState.Modified:
						_sAction="Modify";
						break;
					default:
						return;
				}

				// The whole statement is built before the connection is opened, so an early return
				// or a failure while reading the row never costs a connection.
				StoredProcStatement procStmt=new StoredProcStatement("gsp_lm_cr_Update");

				procStmt.Parameters.Add(new Parameter("p_action", _sAction));
				procStmt.Parameters.Add(new Parameter("p_cr_act_date", rr.cr_act_date));
				procStmt.Parameters.Add(new Parameter("p_cr_act_user", rr.cr_act_user));
				procStmt.Parameters.Add(new Parameter("p_cr_adj_rev", rr.cr_adj_rev));
				procStmt.Parameters.Add(new Parameter("p_cr_bill_amount", rr.cr_bill_amount));
				
				// Typed-row getters throw when the column holds DBNull, so the bill date is tested
				// with its Is...Null method first and DBNull.Value is sent in its place.
				if(rr.Iscr_bill_dateNull()) 
				{
					procStmt.Parameters.Add(new Parameter("p_cr_bill_date", DBNull.Value));
				}
				else 
				{
					procStmt.Parameters.Add(new Parameter("p_cr_bill_date", rr.cr_bill_date));
				}

				procStmt.Parameters.Add(new Parameter("p_cr_bill_gst", rr.cr_bill_gst));
				procStmt.Parameters.Add(new Parameter("p_cr_client_no", rr.cr_client_no));
				procStmt.Parameters.Add(new Parameter("p_cr_comments", rr.cr_comments));
				procStmt.Parameters.Add(new Parameter("p_cr_id", rr.cr_id));
				procStmt.Parameters.Add(new Parameter("p_cr_pno", rr.cr_pno));
				procStmt.Parameters.Add(new Parameter("p_cr_rev_ind", rr.cr_rev_ind));
				procStmt.Parameters.Add(new Parameter("p_cr_revenue", rr.cr_revenue));
				procStmt.Parameters.Add(new Parameter("p_cr_ybd", rr.cr_ybd));
				procStmt.Parameters.Add(new Parameter("p_cr_year_ind", rr.cr_year_ind));

				// The bill-printed column gets the same null handling as the bill date.
				if(rr.Iscr_bill_printedNull()) 
				{
					procStmt.Parameters.Add(new Parameter("p_cr_bill_printed", DBNull.Value));
				}
				else 
				{
					procStmt.Parameters.Add(new Parameter("p_cr_bill_printed", rr.cr_bill_printed));
				}

                IDbCommand cmd = procStmt.Command;

                conn =  SolriVex.Sql.SqlManager.CreateConnection(true);
				// The transaction wraps a single procedure call and is committed only after
				// ExecuteNonQuery returns without throwing.
				trans = conn.BeginTransaction();

                // trans.Connection is the connection just opened, so the command and the
                // transaction share one connection.
                cmd.Connection = trans.Connection;
                cmd.Transaction = trans;

                SolriVex.Sql.SqlManager.ExecuteNonQuery(cmd);
				
				trans.Commit();
			}
			catch(SystemException ex)
			{
				// Any exception from Rollback is discarded, including the one raised when trans is
				// still null because the failure came before BeginTransaction, so the caller
				// always receives the original error wrapped in ServiceException.
				try
				{
					trans.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Unable to update Revenue record",ex);
			}
			finally 
			{
				// If CreateConnection failed, conn is null and nothing is closed; otherwise it is
				// closed only while its state is Open.
				if(conn!=null)
				{
					if(conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}

		/// <summary>
		/// Deletes the REvenue record
		/// </summary>
		/// <param name="deleteDS"></param>
		public void DeleteRevenueRecord(DataSets.DeleteDataSet deleteDS)
		{
			IDbConnection conn=null;
			IDbTransaction trans=null;
			try 
			{
				conn= SolriVex.Sql.SqlManager.CreateConnection(true);
				trans=conn.BeginTransaction();

				// Every row of the Delete table goes through the same transaction, so the first
				// failing row rolls back all earlier deletes; an empty table commits a transaction
				// that did nothing.
				foreach(DataSets.DeleteDataSet.DeleteRow deleteRow in deleteDS.Delete)
				{
					StoredProcStatement procStmt =new StoredProcStatement("gsp_lm_cr_Delete");

					// The action is fixed to "Delete", and each row supplies its own id, action
					// date and action user rather than values from the caller.
					procStmt.Parameters.Add(new Parameter("p_action","Delete"));
					procStmt.Parameters.Add(new Parameter("p_cr_act_date",deleteRow.act_date));
					procStmt.Parameters.Add(new Parameter("p_cr_act_user",deleteRow.act_user));
					procStmt.Parameters.Add(new Parameter("p_cr_id",deleteRow.id));

                    IDbCommand cmd = procStmt.Command;
                    cmd.Transaction = trans;
                    cmd.Connection = trans.Connection;

                    SolriVex.Sql.SqlManager.ExecuteNonQuery(cmd);
				}
				trans.Commit();
				
			}
			catch(SystemException ex)
			{
				try
				{
					trans.Rollback();
				}
				catch
				{
				}
				throw new ServiceException("Unable to delete Revenue record",ex);
			}
			finally
			{
				if(conn!=null)
				{
					// Here the test is "not Closed", so a connection in any other state is also
					// closed.
					if(!conn.State.Equals(ConnectionState.Closed))
					{
						conn.Close();
					}
				}
			}
		}

		/// <summary>
		/// Prints a Percentage Revenue Bill for the Revenue record provided
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public FormsDataSet PrintRevenueRecord(int id)
		{
			IDbConnection conn=null;
			// The FormsDataSet is created up front and only its FormData table is filled; with no
			// matching record the caller gets the dataset with FormData empty.
			FormsDataSet formDS = new FormsDataSet();
			try 
			{
                conn = SolriVex.Sql.SqlManager.CreateConnection(true);

				StoredProcStatement procStmt =new StoredProcStatement("srvlm_print_bills");

				procStmt.Parameters.Add(new Parameter("p_cr_id",id));

                IDbCommand cmd = procStmt.Command;
                cmd.Connection = conn;

                System.Data.Common.DbDataAdapter adapter = SolriVex.Sql.SqlManager.CreateDataAdapter(cmd);
				
				adapter.Fill(formDS.FormData);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to print Revenue record",ex);
			}
			finally
			{
				if(conn!=null)
				{
					if(!conn.State.Equals(ConnectionState.Closed))
					{
						conn.Close();
					}
				}
			}
			return formDS;
		}

		/// <summary>
		/// Bills a Revenue record. Returns a dataset, which is usually reports (receipt/ new invoice etc..)
		/// </summary>
		/// <param name="user"></param>
		/// <param name="id"></param>
        /// <param name="bank"></param>
		/// <returns></returns>
		public DataSet BillRevenueRecord(string user, int id, string bank)
		{
			IDbConnection conn=null;
			// An untyped DataSet is filled, so each result set the billing procedure returns
			// becomes its own table, named Table, Table1 and so on by the adapter's defaults.
			DataSet revDS = new DataSet();
			try 
			{
                // This method begins no transaction, so any changes the procedure makes are not
                // covered by a client-side rollback if Fill fails.
                conn = SolriVex.Sql.SqlManager.CreateConnection(true);

				StoredProcStatement procStmt =new StoredProcStatement("srvlm_raise_revenue");

				// user goes to w_login_user and bank to w_bank_no; neither is checked for null or
				// empty before the call.
				procStmt.Parameters.Add(new Parameter("w_login_user",user));
				procStmt.Parameters.Add(new Parameter("p_cr_id",id));
                procStmt.Parameters.Add(new Parameter("w_bank_no", bank));

                IDbCommand cmd = procStmt.Command;
                cmd.Connection = conn;

                System.Data.Common.DbDataAdapter adapter = SolriVex.Sql.SqlManager.CreateDataAdapter(cmd);
				
				adapter.Fill(revDS);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to bill Revenue record",ex);
			}
			finally
			{
				if(conn!=null)
				{
					if(!conn.State.Equals(ConnectionState.Closed))
					{
						conn.Close();
					}
				}
			}
			return revDS;
		}

		/// <summary>
		/// returns the list of matters for a specific client
		/// </summary>
		/// <param name="clientNo"></param>
		/// <returns></returns>
		public PercentRevenueDataSet.Client_Matters_PC_SearchDataTable GetPercentageMattersByClient(string clientNo)
		{
			// Unlike GetRevenueByClient, this search passes no record limit, so every row the
			// procedure returns for the client is loaded.
			PercentRevenueDataSet.Client_Matters_PC_SearchDataTable dataTable=new PercentRevenueDataSet.Client_Matters_PC_SearchDataTable();

			IDbConnection conn=null;
			try
			{
                conn = SolriVex.Sql.SqlManager.CreateConnection(true);
				
				StoredProcStatement procStmt =new StoredProcStatement("usp_lm_clp_SearchByClient");

				procStmt.Parameters.Add(new Parameter("p_client_no", clientNo));

                IDbCommand cmd = procStmt.Command;
                cmd.Connection = conn;

                System.Data.Common.DbDataAdapter adapter = SolriVex.Sql.SqlManager.CreateDataAdapter(cmd);
				
				adapter.Fill(dataTable);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to retrieve percentage matters",ex);
			}
			finally 
			{
				conn.Close();
			}
			return dataTable;
		}

		/// <summary>
		/// Returns a matter PC record based upon its primary key
		/// </summary>
		/// <param name="pcID"></param>
		/// <returns></returns>
		public PercentRevenueDataSet.Client_Matters_PCDataTable GetPercentageMatterByID(int pcID)
		{
			// As with the revenue lookup, an unknown pcID gives an empty table rather than an
			// exception.
			PercentRevenueDataSet.Client_Matters_PCDataTable dataTable=new PercentRevenueDataSet.Client_Matters_PCDataTable();

			IDbConnection conn=null;
			try
			{
                conn = SolriVex.Sql.SqlManager.CreateConnection(true);
				
				StoredProcStatement procStmt =new StoredProcStatement("usp_lm_clp_GetByID");

				procStmt.Parameters.Add(new Parameter("p_id", pcID));

                IDbCommand cmd = procStmt.Command;
                cmd.Connection = conn;

                System.Data.Common.DbDataAdapter adapter = SolriVex.Sql.SqlManager.CreateDataAdapter(cmd);
				
				adapter.Fill(dataTable);
			}
			catch(SystemException ex)
			{
				throw new ServiceException("Unable to retrieve percentage matter",ex);
			}
			finally 
			{
				conn.Close();
			}
			return dataTable;
		}

		/// <summary>
		/// Updates the Percentage matter
		/// </summary>
		/// <param name="matterDT"></param>
		public void UpdatePercentageMatter(PercentRevenueDataSet.Client_Matters_PCDataTable matterDT)
		{
			// The same single-row rule as UpdateRevenueRecord applies, checked before any
			// connection exists.
			if(matterDT.Count!=1)
			{
				throw new ServiceException("UpdatePercentageMatter, unexpected number of rows for update : " 
					+ matterDT.Count.ToString());
			}

			IDbConnection conn=null;
			IDbTransaction trans=null;
			
			try 
			{

				PercentRevenueDataSet.Client_Matters_PCRow mr=matterDT[0];

				string _sAction="";

				// The mapping matches UpdateRevenueRecord: Added becomes "Add", Modified becomes
				// "Modify", and any other state returns without a database call.
				switch (mr.RowState) 
				{
					case DataRowState.Added:
						_sAction="Add";
						break;
					case DataRowState.Modified:
						_sAction="Modify";
						break;
					default:
						return;
				}

				StoredProcStatement procStmt=new StoredProcStatement("gsp_lm_clp_Update");

				procStmt.Parameters.Add(new Parameter("p_action", _sAction));
				procStmt.Parameters.Add(new Parameter("p_clp_act_date", mr.clp_act_date));
				procStmt.Parameters.Add(new Parameter("p_clp_act_user", mr.clp_act_user));
				procStmt.Parameters.Add(new Parameter("p_clp_client_no", mr.clp_client_no));
				procStmt.Parameters.Add(new Parameter("p_clp_comments", mr.clp_comments));
				procStmt.Parameters.Add(new Parameter("p_clp_default_revenue", mr.clp_default_revenue));
				
				// Only the end date is treated as nullable here; the start date and the other
				// columns are read straight from the row.
				if(mr.Isclp_end_dateNull()) 
				{
					procStmt.Parameters.Add(new Parameter("p_clp_end_date", DBNull.Value));
				}
				else 
				{
					procStmt.Parameters.Add(new Parameter("p_clp_end_date", mr.clp_end_date));
				}

				procStmt.Parameters.Add(new Parameter("p_clp_flat_fee", mr.clp_flat_fee));
				procStmt.Parameters.Add(new Parameter("p_clp_id", mr.clp_id));
				procStmt.Parameters.Add(new Parameter("p_clp_matter_no", mr.clp_matter_no));
				procStmt.Parameters.Add(new Parameter("p_clp_pc", mr.clp_pc));
				procStmt.Parameters.Add(new Parameter("p_clp_start_date", mr.clp_start_date));

                IDbCommand cmd = procStmt.Command;
                // The connection is opened only after the command is fully built, so an early
                // return or a column read failure never opens one.
                conn = SolriVex.Sql.SqlManager.CreateConnection(true);

				trans = conn.BeginTransaction();
                cmd.Connection = trans.Connection;
                cmd.Transaction = trans;

                SolriVex.Sql.SqlManager.ExecuteNonQuery(cmd);
				
				trans.Commit();
			}
			catch(SystemException ex)
			{
				try
				{
					// As in UpdateRevenueRecord, a failed or impossible rollback is swallowed so
					// the original exception is what gets wrapped.
					trans.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Unable to update Percentage Matter",ex);
			}
			finally 
			{
				if(conn!=null)
				{
					if(conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}

		/// <summary>
		/// Deletes the percentage matter record
		/// </summary>
		/// <param name="deleteDS"></param>
		public void DeletePercentageMatter(DataSets.DeleteDataSet deleteDS)
		{
			IDbConnection conn=null;
			IDbTransaction trans=null;
			try 
			{
				conn= SolriVex.Sql.SqlManager.CreateConnection(true);
				trans=conn.BeginTransaction();

				// This is the same all-or-nothing batch as DeleteRevenueRecord, using the clp
				// delete procedure and parameter names.
				foreach(DataSets.DeleteDataSet.DeleteRow deleteRow in deleteDS.Delete)
				{
					StoredProcStatement procStmt =new StoredProcStatement("gsp_lm_clp_Delete");

					procStmt.Parameters.Add(new Parameter("p_action","Delete"));
					procStmt.Parameters.Add(new Parameter("p_clp_act_date",deleteRow.act_date));
					procStmt.Parameters.Add(new Parameter("p_clp_act_user",deleteRow.act_user));
					procStmt.Parameters.Add(new Parameter("p_clp_id",deleteRow.id));

                    IDbCommand cmd = procStmt.Command;
                    cmd.Transaction = trans;
                    cmd.Connection = trans.Connection;

                    SolriVex.Sql.SqlManager.ExecuteNonQuery(cmd);
				}
				trans.Commit();
				
			}
			catch(SystemException ex)
			{
				try
				{
					trans.Rollback();
				}
				catch
				{
				}
				throw new ServiceException("Unable to delete percentage matter",ex);
			}
			finally
			{
				if(conn!=null)
				{
					if(!conn.State.Equals(ConnectionState.Closed))
					{
						conn.Close();
					}
				}
			}
		}
	}
}
