/*
 * Reads, saves and deletes case plan framework rows and per-matter case plan action rows by
 * running stored procedures through SqlManager. Each public method opens its own connection, sends
 * parameters built from its arguments or from dataset rows, and closes the connection in a finally
 * block. Reads fill one table of a new CasePlansDataSet, or an untyped DataSet for registration.
 * The two update methods send only Added and Modified rows inside one transaction, while the two
 * delete methods run each deletion on its own with no transaction. Only SystemException failures
 * are wrapped in ServiceException; other exception types pass through unchanged.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;

using SolriVex.PracticeManagement.ApplicationService.General;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Tokens;
using SolriVex.Sql.Statements;
using SolriVex.PracticeManagement.ApplicationService.Security;
namespace SolriVex.PracticeManagement.ApplicationService.CasePlans
{
	/// <summary>
	/// Summary description for CasePlansManager.
	/// </summary>
	public class CasePlansManager : MarshalByRefObject
	{
		#region Framework

		/// <summary>
		/// Retrieves case plans 
		/// </summary>
		/// <param name="template">Get user defined rules for this template</param>
		/// <returns>casePlansDataSet</returns>
		public CasePlansDataSet GetFramework(String template)
		{
			#region Sql Explanation

			/* Get Case Plans defined for the selected template 
			*/
			#endregion

			IDbConnection conn=null;
			// Only the Framework table is filled, so the other tables of the returned dataset stay
			// empty.
			CasePlansDataSet ds = new CasePlansDataSet();

			try
			{
				StoredProcStatement q=new StoredProcStatement("usp_ma_cf_GetFramework");

				q.Parameters.Add(new Parameter("p_cf_template",template));

				conn=SqlManager.CreateConnection(true);
				IDbCommand cmd=q.Command;
				cmd.Connection=conn;
				DbDataAdapter da=SqlManager.CreateDataAdapter(cmd);
				// Fill adds the procedure's result rows to ds.Framework; if the procedure returns
				// no rows, the table is simply empty and no error is raised.
				da.Fill(ds.Framework);
			}
			catch (SystemException e)
			{
				// Only SystemException is caught, so other exception types leave the method
				// unwrapped, though the finally block still closes the connection.
				throw new ServiceException("Get Framework Error",e);
			}
			finally
			{
				// conn is still null when statement setup or CreateConnection throws before the
				// assignment, so this check keeps a NullReferenceException from replacing the
				// original error.
				if(conn!=null)
				{
					conn.Close();
				}
			}

			return ds;
		}

		/// <summary>
		/// Register Framework (Generates SP for fee notes produced using backup rules)
		/// </summary>
		/// <param name="template">Register user defined rules for this template</param>
		/// <param name="user">User Name</param>
		public DataSet RegisterFramework(String template, String user)
		{
			#region Sql Explanation

			/* Register all Case Plans defined for the selected template 
			*/
			#endregion

			IDbConnection conn=null;
			// An untyped DataSet is used, so each result set the procedure returns becomes its own
			// table under the adapter's default names (Table, Table1, and so on).
			DataSet ds = new DataSet();

			try
			{
				StoredProcStatement q=new StoredProcStatement("usp_ma_cf_RegisterFramework");

				// The template parameter is named p_template here, not p_cf_template as in
				// GetFramework, and it has to match the procedure's own parameter name.
				q.Parameters.Add(new Parameter("p_template",template));
				q.Parameters.Add(new Parameter("p_act_user",user));
				conn=SqlManager.CreateConnection(true);
				IDbCommand cmd=q.Command;
				cmd.Connection=conn;
				DbDataAdapter da=SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds);
			}
			catch (SystemException e)
			{
				throw new ServiceException("Register Framework Error",e);
			}
			finally
			{
				if(conn!=null)
				{
					conn.Close();
				}
			}

			return ds;
		}


		/// <summary>
		/// Adds/updates framework items (rules)
		/// </summary>
		///	<param name="ds">Framework item</param>
		public void UpdateFramework(CasePlansDataSet ds)
		{

			// The connection is created outside the try block, so a failure here is thrown as is
			// rather than wrapped in ServiceException, and the finally block can read conn.State
			// without a null check.
			IDbConnection conn=SqlManager.CreateConnection(true);
			IDbTransaction trans=null;
			try
			{
				// One transaction covers every row, so either all added and modified rows are
				// saved or, on any failure, none are.
				trans = conn.BeginTransaction();

				// Get Updates
				foreach(CasePlansDataSet.FrameworkRow dr in ds.Framework.Rows)
				{
					String action="";

					// Unchanged and Deleted rows fall to the default branch and are skipped;
					// reading the typed columns of a Deleted row would throw anyway.
					switch(dr.RowState)
					{
						case DataRowState.Added:
							action="Add";
							break;

						case DataRowState.Modified:
							action="Modify";
							break;

						default:
							continue;
					}
					#region Sql explanation

					// Inserts, updates single row
					
					#endregion Sql explanation


			
					// Insert, update parameters
					StoredProcStatement q=new StoredProcStatement("gsp_ma_cf_Update");

					// p_action tells the shared update procedure whether this row was Added or
					// Modified.
					q.Parameters.Add(new Parameter("p_action",action));
					q.Parameters.Add(new Parameter("p_cf_id",dr.cf_id));
					q.Parameters.Add(new Parameter("p_cf_template",dr.cf_template));
					q.Parameters.Add(new Parameter("p_cf_type",dr.cf_type));
					q.Parameters.Add(new Parameter("p_cf_sub_type",dr.cf_sub_type));
					q.Parameters.Add(new Parameter("p_cf_details_code",dr.cf_details_code));
					q.Parameters.Add(new Parameter("p_cf_desc",dr.cf_desc));
					q.Parameters.Add(new Parameter("p_cf_header",dr.cf_header));
					q.Parameters.Add(new Parameter("p_cf_header_type", dr.cf_header_type));
					q.Parameters.Add(new Parameter("p_cf_expanded",dr.cf_expanded));
					q.Parameters.Add(new Parameter("p_cf_display_var1",dr.cf_display_var1));
					q.Parameters.Add(new Parameter("p_cf_display_var2",dr.cf_display_var2));
					q.Parameters.Add(new Parameter("p_cf_colour1",dr.cf_colour1));
					q.Parameters.Add(new Parameter("p_cf_colour2",dr.cf_colour2));
					q.Parameters.Add(new Parameter("p_cf_update1",dr.cf_update1));
					q.Parameters.Add(new Parameter("p_cf_update2",dr.cf_update2));
					q.Parameters.Add(new Parameter("p_cf_update_var1",dr.cf_update_var1));
					q.Parameters.Add(new Parameter("p_cf_update_var2",dr.cf_update_var2));
					q.Parameters.Add(new Parameter("p_cf_blue_print_type",dr.cf_blue_print_type));
					q.Parameters.Add(new Parameter("p_cf_document_var",dr.cf_document_var));
					q.Parameters.Add(new Parameter("p_cf_document_dir",dr.cf_document_dir));
					q.Parameters.Add(new Parameter("p_cf_action_type",dr.cf_action_type));
					q.Parameters.Add(new Parameter("p_cf_action_value",dr.cf_action_value));
					q.Parameters.Add(new Parameter("p_cf_allow_bup",dr.cf_allow_bup));
					q.Parameters.Add(new Parameter("p_cf_bup_template",dr.cf_bup_template));
					q.Parameters.Add(new Parameter("p_cf_bup_event",dr.cf_bup_event));
					q.Parameters.Add(new Parameter("p_cf_bup_task",dr.cf_bup_task));
					q.Parameters.Add(new Parameter("p_cf_bup_days",dr.cf_bup_days));
					q.Parameters.Add(new Parameter("p_cf_act_date",dr.cf_act_date));
					q.Parameters.Add(new Parameter("p_cf_act_user",dr.cf_act_user));
					q.Parameters.Add(new Parameter("p_cf_display_dir1",dr.cf_display_dir1));
					q.Parameters.Add(new Parameter("p_cf_display_dir2",dr.cf_display_dir2));
					q.Parameters.Add(new Parameter("p_cf_update_dir1",dr.cf_update_dir1));
					q.Parameters.Add(new Parameter("p_cf_update_dir2",dr.cf_update_dir2));
					q.Parameters.Add(new Parameter("p_cf_bup_details",dr.cf_bup_details));

					IDbCommand cmd=q.Command;
					// Each command must be enlisted in the pending transaction, because SqlClient
					// rejects a command on a connection that has an open transaction it is not
					// part of.
					cmd.Transaction=trans;
					cmd.Connection=conn;
					SqlManager.ExecuteNonQuery(cmd);
				}
				
				
				// Row states are not reset after the commit, so the rows stay Added or Modified in
				// the caller's dataset.
				trans.Commit();
			}
			catch (SystemException e)
			{
				try
				{
					// If BeginTransaction itself failed, trans is still null; that exception, like
					// any other rollback failure, is swallowed so the original error is the one
					// reported.
					trans.Rollback();
				}
				catch
				{
					// Do nothing
				}
				throw new ServiceException("Failed to update framework",e);
			}
			finally
			{
				// Close connection
				if(conn.State.Equals(ConnectionState.Open))
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Delete framework
		/// </summary>
		///	<param name="dds">Item to delete</param>
		public void DeleteFramework(DeleteDataSet dds)
		{
			IDbConnection conn=null;

			try
			{
				// No transaction is used: each row is deleted by its own call, so if a later row
				// fails, deletions already made stay in place.
				conn = SqlManager.CreateConnection(true);
				// Get Updates
				foreach(DeleteDataSet.DeleteRow dr in dds.Delete.Rows)
				{
					#region Sql explanation

					// Deletes a row
					
					#endregion Sql explanation

					// Delete parameters
					StoredProcStatement q=new StoredProcStatement("gsp_ma_cf_Delete");

					// Each DeleteRow supplies the id plus the acting date and user, which are
					// passed along with the fixed Delete action.
					q.Parameters.Add(new Parameter("p_action","Delete"));
					q.Parameters.Add(new Parameter("p_cf_act_date",dr.act_date));
					q.Parameters.Add(new Parameter("p_cf_act_user",dr.act_user));
					q.Parameters.Add(new Parameter("p_cf_id ",dr.id));

					IDbCommand cmd=q.Command;
					cmd.Connection=conn;
					SqlManager.ExecuteNonQuery(cmd);
				}
			}
			catch (SystemException e)
			{
				throw new ServiceException("Delete Framework Item Error",e);
			}
			finally
			{
				if(conn!=null)
				{
					conn.Close();
				}
			}
		}

		#endregion

		#region Case Plan Data

		/// <summary>
		/// Retrieves data required for looking up case plans
		/// </summary>
		/// <param name="matter">Matter No</param>
		/// <param name="user">User Name</param>
		/// <returns>casePlansDataSet</returns>
		public CasePlansDataSet GetData(int matter, String user)
		{
			#region Sql Explanation

			/* Get Case Plans  
			*/
			#endregion

			IDbConnection conn=null;
			CasePlansDataSet ds = new CasePlansDataSet();

			try
			{
				StoredProcStatement q=new StoredProcStatement("usp_ma_cf_GetCasePlanData");

				q.Parameters.Add(new Parameter("p_matter",matter));
				q.Parameters.Add(new Parameter("p_act_user",user));
				conn=SqlManager.CreateConnection(true);
				IDbCommand cmd=q.Command;
				cmd.Connection=conn;
				DbDataAdapter da=SqlManager.CreateDataAdapter(cmd);
				// Fills only the Data table, for the given matter number and user.
				da.Fill(ds.Data);
			}
			catch (SystemException e)
			{
				throw new ServiceException("Get Case Plan Data Error",e);
			}
			finally
			{
				if(conn!=null)
				{
					conn.Close();
				}
			}

			return ds;
		}


		/// <summary>
		/// Retrieves case plan actions
		/// </summary>
		/// <param name="matter">Get case plan actions for this matter</param>
		/// <returns>casePlansDataSet</returns>
		public CasePlansDataSet GetAction(int matter)
		{
			#region Sql Explanation

			/* Get Case Plan Actions 
			*/
			#endregion

			IDbConnection conn=null;
			CasePlansDataSet ds = new CasePlansDataSet();

			try
			{
				StoredProcStatement q=new StoredProcStatement("usp_ma_cp_GetCasePlanAction");

				q.Parameters.Add(new Parameter("p_matter",matter));

				conn=SqlManager.CreateConnection(true);
				IDbCommand cmd=q.Command;
				cmd.Connection=conn;
				DbDataAdapter da=SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Action);
			}
			catch (SystemException e)
			{
				throw new ServiceException("Get Case Plan Action Error",e);
			}
			finally
			{
				if(conn!=null)
				{
					conn.Close();
				}
			}

			return ds;
		}


		/// <summary>
		/// Delete a plan action
		/// </summary>
		///	<param name="dds">Item to delete</param>
		public void DeleteAction(DeleteDataSet dds)
		{
			IDbConnection conn=null;

			try
			{
				// As in DeleteFramework, rows are deleted one call at a time with no transaction,
				// so a failure leaves earlier deletions in place.
				conn = SqlManager.CreateConnection(true);
				// Get Updates
				foreach(DeleteDataSet.DeleteRow dr in dds.Delete.Rows)
				{
					#region Sql explanation

					// Deletes a row
					
					#endregion Sql explanation

					// Delete parameters
					StoredProcStatement q=new StoredProcStatement("gsp_ma_cp_Delete");

					q.Parameters.Add(new Parameter("p_action","Delete"));
					q.Parameters.Add(new Parameter("p_cp_id",dr.id));
					q.Parameters.Add(new Parameter("p_cp_act_date",dr.act_date));
					q.Parameters.Add(new Parameter("p_cp_act_user",dr.act_user));
					IDbCommand cmd=q.Command;
					cmd.Connection=conn;
					SqlManager.ExecuteNonQuery(cmd);
				}
			}
			catch (SystemException e)
			{
				throw new ServiceException("Failed to delete action plan",e);
			}
			finally
			{
				// Close connection
				if(conn!=null && conn.State.Equals(ConnectionState.Open))
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Adds/updates action plan
		/// </summary>
		///	<param name="ds">Actioned plan item</param>
		public int UpdateAction(CasePlansDataSet ds, string user)
		{
			// Stays 0 when no row is Added or Modified; otherwise it ends as the id of the last
			// row sent.
			int mct_id=0;
			IDbConnection conn=SqlManager.CreateConnection(true);
			IDbTransaction trans=null;
			try
			{
				trans = conn.BeginTransaction();

				// Get Updates
				foreach(CasePlansDataSet.ActionRow dr in ds.Action.Rows)
				{
					String action="";

					switch(dr.RowState)
					{
						case DataRowState.Added:
							action="Add";
							break;

						case DataRowState.Modified:
							action="Modify";
							break;

						default:
							continue;
					}

					#region Sql explanation

					// Inserts, updates a row item
					
					#endregion Sql explanation
			
					// update parameters
					StoredProcStatement q=new StoredProcStatement("gsp_ma_cp_Update");

					q.Parameters.Add(new Parameter("p_action",action));
					// p_cp_id is InputOutput so that a value set by the procedure can be read back
					// after execution for Added rows.
					q.Parameters.Add(new Parameter("p_cp_id",dr.cp_id,ParameterDirection.InputOutput));
					q.Parameters.Add(new Parameter("p_cp_matter_no",dr.cp_matter_no));
					q.Parameters.Add(new Parameter("p_cp_type",dr.cp_type));
					q.Parameters.Add(new Parameter("p_cp_sub_type",dr.cp_sub_type));
					q.Parameters.Add(new Parameter("p_cp_details_code",dr.cp_details_code));
					q.Parameters.Add(new Parameter("p_cp_variable",dr.cp_variable));
					q.Parameters.Add(new Parameter("p_cp_option",dr.cp_option));
					q.Parameters.Add(new Parameter("p_cp_action_value",dr.cp_action_value));
					q.Parameters.Add(new Parameter("p_cp_bup_item_no",dr.cp_bup_item_no));
					q.Parameters.Add(new Parameter("p_cp_outcome_comment",dr.cp_outcome_comment));
					q.Parameters.Add(new Parameter("p_cp_other",dr.cp_other));
					q.Parameters.Add(new Parameter("p_cp_act_date",dr.cp_act_date));
					// The user argument, not the row's own act user column, is sent as the acting
					// user.
					q.Parameters.Add(new Parameter("p_cp_act_user",user));

					IDbCommand cmd=q.Command;
					cmd.Transaction=trans;
					cmd.Connection=conn;
					SqlManager.ExecuteNonQuery(cmd);
					// For a Modified row the existing id is the result; for an Added row it may be
					// replaced below by the output value.
					mct_id = dr.cp_id;

					if(dr.RowState == DataRowState.Added)
					{
						// The lookup relies on the command parameter being named with an @ before
						// p_cp_id.
						IDataParameter param=(IDataParameter) cmd.Parameters["@p_cp_id"];

						param=(IDataParameter) cmd.Parameters["@p_cp_id"];
						// If the procedure leaves the output as DBNull, the row's original cp_id
						// is kept; otherwise the value must unbox as an int.
						if(param.Value!=System.DBNull.Value)
						{
							// The new id goes only into the return value, and dr.cp_id in the
							// caller's dataset keeps its earlier value. Example: a Modified row
							// with id 7 followed by an Added row whose output is 42 returns 42; in
							// the reverse order the method returns 7.
							mct_id=(int)param.Value;
						}
					}

				}
				
				trans.Commit();
			}
			catch (SystemException e)
			{
				try
				{
					trans.Rollback();
				}
				catch
				{
					// Do nothing
				}
				throw new ServiceException("Failed to update action plan",e);
			}
			finally
			{
				// Close connection
				if(conn.State.Equals(ConnectionState.Open))
				{
					conn.Close();
				}
			}

			return mct_id;
		}


		#endregion
	}
}
