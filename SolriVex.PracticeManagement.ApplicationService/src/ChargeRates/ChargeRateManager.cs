/*
 * Loads charge rates, builds a blank new rate row, and saves or deletes rates through stored
 * procedures. UpdateChargeRates walks the dataset rows in one transaction, sending Added and
 * Modified rows to the update procedure and passing Deleted rows to the internal DeleteChargeRate
 * overload on that same transaction. The public DeleteChargeRate opens its own connection and
 * transaction and hands off to that same overload, which takes its connection from the
 * transaction. During UpdateChargeRates, the actUser argument rather than each row's own user is
 * what gets sent for saves and deletes.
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

namespace SolriVex.PracticeManagement.ApplicationService.ChargeRates
{
	/// <summary>
	/// Charge rate manager
	/// </summary>
	public class ChargeRateManager: MarshalByRefObject
	{
		public ChargeRateManager()
		{
		}

		/// <summary>
		/// Get charge rate
		/// </summary>
		/// <returns>charge rate data</returns>
		public ChargeRateDataSet GetAllChargeRates()
		{
			// Retrieve
			ChargeRateDataSet ds=new ChargeRateDataSet();
			IDbConnection conn=null;
			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement q=new StoredProcStatement("usp_ma_mrc_GetAllChargeRates");

				IDbCommand cmd=q.Command;
				cmd.Connection=conn;
				DbDataAdapter da=SqlManager.CreateDataAdapter(cmd);
				// Fills the ChargeRates table with whatever the parameterless procedure returns.
				da.Fill(ds.ChargeRates);
			}
			catch (SystemException e)
			{
				throw new ServiceException("Unable to retrieve charge rates",e);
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
			return ds;

		}

		/// <summary>
		/// Get charge rate
		/// </summary>
		///	<param name="actUser">Username (audit trail)</param>
		/// <returns>charge rate data</returns>
		public ChargeRateDataSet GetChargeRate(string actUser)
		{

			#region Sql explanation

			// insert a new row and set default values
			
			#endregion Sql explanation


			// Retrieve
			ChargeRateDataSet retDS=new ChargeRateDataSet();
			// No database access happens here: the row is built in memory with zero amounts, empty
			// text and the current time for both dates.
			ChargeRateDataSet.ChargeRatesRow dr=retDS.ChargeRates.NewChargeRatesRow();
			dr.mrc_act_code="";
			dr.mrc_act_date=DateTime.Now;
			dr.mrc_act_user=actUser;
			dr.mrc_date=DateTime.Now;
			dr.mrc_id=0;
			dr.mrc_old_rate=0.0M;
			dr.mrc_old_scale_rate=0.0M;
			dr.mrc_rate=0.0M;
			dr.mrc_remarks="";
			dr.mrc_res_type="";
			dr.mrc_scale="";
			dr.mrc_scale_rate=0.0M;
			dr.mrc_unit="";
			dr.mrc_scale_rate_extra=0.0M;
			dr.mrc_old_scale_rate_extra=0.0M;
			// Adding the row leaves it in the Added state, so passing this dataset back to
			// UpdateChargeRates sends it with the Add action.
			retDS.ChargeRates.AddChargeRatesRow(dr);
			return retDS;

			

		}


		/// <summary>
		/// Adds/updates/deletes a charge rate
		/// </summary>
		///	<param name="ds">charge rate</param>
		///	<param name="actUser">Username (audit trail)</param>
		public void UpdateChargeRates(ChargeRateDataSet ds, string actUser)
		{
			IDbConnection conn=null;
			IDbTransaction trans=null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				// All adds, updates and deletes in this call share this one transaction.
				trans = conn.BeginTransaction();

				foreach(ChargeRateDataSet.ChargeRatesRow dr in ds.ChargeRates)
				{
					String action;

					switch(dr.RowState)
					{
						case DataRowState.Added:
							action="Add";
							break;

						case DataRowState.Modified:
							action="Modify";
							break;

						case DataRowState.Deleted:
							// The values of a Deleted row cannot be read, so RejectChanges first
							// restores it to Unchanged with its original values before mrc_id and
							// mrc_act_date are taken; this also removes the deletion mark in the
							// caller's dataset.
							dr.RejectChanges();
							// Call delete
							DeleteChargeRate(GeneralManager.GetDeleteDataSet(dr.mrc_id, dr.mrc_act_date, actUser), trans);
							// The delete ran on the same transaction, so it commits or rolls back
							// together with the other changes.
							continue;									

						default:
							continue;
					}

					// Only Add and Modify reach this point, because every other state continues
					// the loop above.
					if(action.Equals("Add")||action.Equals("Modify"))
					{

						#region Sql explanation

						// insert, update single row
						
						#endregion Sql explanation


						// Insert, update parameters
						StoredProcStatement q=new StoredProcStatement("gsp_ma_mrc_Update");

						q.Parameters.Add(new Parameter("p_action",action));
						q.Parameters.Add(new Parameter("p_mrc_act_code",dr.mrc_act_code));
						q.Parameters.Add(new Parameter("p_mrc_act_date",dr.mrc_act_date));
						// actUser replaces the row's own act user column.
						q.Parameters.Add(new Parameter("p_mrc_act_user",actUser));
						q.Parameters.Add(new Parameter("p_mrc_date",dr.mrc_date));
						q.Parameters.Add(new Parameter("p_mrc_id",dr.mrc_id));
						q.Parameters.Add(new Parameter("p_mrc_old_rate",dr.mrc_old_rate));
						q.Parameters.Add(new Parameter("p_mrc_old_scale_rate",dr.mrc_old_scale_rate));
						q.Parameters.Add(new Parameter("p_mrc_rate",dr.mrc_rate));
						q.Parameters.Add(new Parameter("p_mrc_remarks",dr.mrc_remarks));
						q.Parameters.Add(new Parameter("p_mrc_res_type",dr.mrc_res_type));
						q.Parameters.Add(new Parameter("p_mrc_scale",dr.mrc_scale));
						q.Parameters.Add(new Parameter("p_mrc_scale_rate",dr.mrc_scale_rate));
						q.Parameters.Add(new Parameter("p_mrc_unit",dr.mrc_unit));
						q.Parameters.Add(new Parameter("p_mrc_scale_rate_extra", dr.mrc_scale_rate_extra));
						q.Parameters.Add(new Parameter("p_mrc_old_scale_rate_extra", dr.mrc_old_scale_rate_extra));

						IDbCommand cmd=q.Command;
						cmd.Connection=conn;
						cmd.Transaction=trans;
						SqlManager.ExecuteNonQuery(cmd);
					}
				}
				
				
				trans.Commit();
			}
			catch (SystemException e)
			{
				try
				{
					// Only a SystemException from the rollback is swallowed here, so the original
					// error is rethrown wrapped; any other exception type from the rollback would
					// escape instead.
					trans.Rollback();
				}
				catch (SystemException)
				{
					// Do nothing
				}
				
				throw new ServiceException("Unable to add/update charge rate",e);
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
		/// Deletes a charge rate
		/// </summary>
		///	<param name="dds">Data to be deleted</param>
		public void DeleteChargeRate(DeleteDataSet dds)
		{
			IDbConnection conn=null;
			IDbTransaction trans=null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				// A transaction of its own makes the whole deletion list succeed or fail together.
				trans = conn.BeginTransaction();
				// Delete
				DeleteChargeRate(dds, trans);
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
				throw new ServiceException("Error deleting charge rate",e);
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
		/// Deletes charge rate 
		/// </summary>
		///	<param name="dds">Deletion List</param>
		///	<param name="trans">Current Transaction</param>
		internal void DeleteChargeRate(DeleteDataSet dds, IDbTransaction trans)
		{
			// Get Updates
			foreach(DeleteDataSet.DeleteRow dr in dds.Delete.Rows)
			{
				#region Sql explanation

				// Deletes single row
				
				#endregion Sql explanation


		
				// Delete parameters
				StoredProcStatement q=new StoredProcStatement("gsp_ma_mrc_Delete");

				q.Parameters.Add(new Parameter("p_action","Delete"));
				q.Parameters.Add(new Parameter("p_mrc_act_date",dr.act_date));
				q.Parameters.Add(new Parameter("p_mrc_act_user",dr.act_user));
				q.Parameters.Add(new Parameter("p_mrc_id",dr.id));

				IDbCommand cmd=q.Command;
				// The connection comes from the transaction, so the caller must keep it open and
				// is responsible for commit, rollback and closing; exceptions are not caught here
				// and reach the caller's rollback.
				cmd.Connection=trans.Connection;
				cmd.Transaction=trans;
				SqlManager.ExecuteNonQuery(cmd);
			}
		}
	}
}
