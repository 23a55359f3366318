using System;
using System.Data;
using System.Data.Common;

using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using SolriVex.PracticeManagement.DataSets;

using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.General;

namespace SolriVex.PracticeManagement.ApplicationService.ResList
{
	/// <summary>
	/// Provides methods for manipulating resource lists
	/// </summary>
	public class ResListManager: MarshalByRefObject
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public ResListManager()
		{
		}

		#region public methods

		/// <summary>
		/// Get a list of client contacts for a confidential resource
		/// </summary>
		/// <param name="resourceNo">
		/// Resource Number
		/// </param>
		/// <param name="maxRecords">
		/// Maximum Records  
		/// </param>
		/// <returns>
		/// The contacts of a resource
		/// </returns>
		public EntitySearchDataSet GetResourceContacts(string resourceNo, int maxRecords)
		{
			IDbConnection conn = SqlManager.CreateConnection(true);

			try
			{
				// maxRecords is passed through to the procedure, which decides how it limits the
				// rows; nothing here checks it for zero or a negative value.
				EntitySearchDataSet ds = new EntitySearchDataSet();
				StoredProcStatement stmt = new StoredProcStatement("usp_re_rel_GetResourceContacts");
				stmt.Parameters.Add(new Parameter("p_rel_res_no", resourceNo));
				stmt.Parameters.Add(new Parameter("p_max_records", maxRecords));			

				IDbCommand cmd = stmt.Command;
				cmd.Connection = conn;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Clients);

				return ds;
			}
			catch(SystemException ex)
			{
				string msg = "Unable to retrieve contacts";
				throw new ServiceException(msg, ex);
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Gets a new Resource List
		/// </summary>
		/// <param name="actUser">
		/// Activity User Login ID
		/// </param>
		/// <returns>
		/// A new Resource List
		/// </returns>
		public ResListDataSet GetResList(string actUser)
		{
			ResListDataSet ds = new ResListDataSet();

			// The row is built in memory only and nothing is written to the database; its Added
			// state makes a later UpdateResList insert it.
			ResListDataSet.ResListRow newRow = ds.ResList.NewResListRow();
			newRow.rel_act_date = DateTime.Now;
			newRow.rel_act_user = actUser;
			newRow.rel_client_no="";
			newRow.rel_contact_type="";
			// Zero marks an id not yet assigned; unlike the scanned documents, the id the database
			// generates is not read back into the row.
			newRow.rel_id=0;
			newRow.rel_res_no="";
			ds.ResList.AddResListRow(newRow);
			
			return ds;
		}

		/// <summary>
		/// Updates the Resource List
		/// </summary>
		/// <param name="ds">
		/// The Resource List DataSet
		/// </param>
		/// <param name="actUser">
		/// Activity user login ID
		/// </param>
		public void UpdateResList(ResListDataSet ds, string actUser)
		{
			ResListDataSet.ResListDataTable dt = ds.ResList;
			IDbConnection conn = SqlManager.CreateConnection(true);
			IDbTransaction trans = null;

			try
			{
				// The connection is assumed open, as BeginTransaction is called without opening
				// it.
				trans = conn.BeginTransaction();
				UpdateResList(dt, actUser, trans);

				trans.Commit();
			}
			catch(SystemException ex)
			{
				try
				{
					// A failed rollback is ignored so the caller sees the first error.
					if (trans != null) trans.Rollback();
				}
				catch(SystemException){}

				string msg = "Unable to add/update Resource List";
				throw new ServiceException(msg, ex);
			}
			finally
			{
				// Closed without a state check, unlike the scanned document methods; this relies
				// on Close being harmless on a connection that is already closed.
				conn.Close();
			}
		}

		#endregion public methods

		#region internal methods

		/// <summary>
		/// Updates the Resource List
		/// </summary>
		/// <param name="dt">
		/// The Resource List DataTable
		/// </param>
		/// <param name="actUser">
		/// Activity user login ID
		/// </param>
		/// <param name="trans">
		/// Database transaction
		/// </param>
		internal void UpdateResList(ResListDataSet.ResListDataTable dt, string actUser, IDbTransaction trans)
		{
			// get all the added/modified/deleted rows
			foreach(ResListDataSet.ResListRow orow in dt)
			{
				string action = "";
				switch (orow.RowState)
				{
					case DataRowState.Added:
						action="Add";
						break;
					case DataRowState.Modified:
						action="Modify";
						break;
					case DataRowState.Deleted:
						// The row is restored so its id and activity date can be read; it is then
						// Unchanged and stays in the table.
						orow.RejectChanges();
						// The delete runs within trans, so it is undone if a later row fails.
						DeleteResList(GeneralManager.GetDeleteDataSet(orow.rel_id, orow.rel_act_date, actUser), trans);
						continue;
					default:
						continue;
				}
	
				StoredProcStatement stmt = new StoredProcStatement("gsp_re_rel_Update");
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_action", action));			
				// Passed as input only, so the row's activity date is not refreshed after an Add
				// or Modify.
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_rel_act_date", orow.rel_act_date));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_rel_act_user", actUser));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_rel_client_no", orow.rel_client_no));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_rel_contact_type", orow.rel_contact_type));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_rel_id", orow.rel_id));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_rel_res_no", orow.rel_res_no));			

				IDbCommand cmd = stmt.Command;				
				cmd.Transaction = trans;
				cmd.Connection = trans.Connection;
				SqlManager.ExecuteNonQuery(cmd);
			}
		}

		/// <summary>
		/// Deletes the Resource List
		/// </summary>
		/// <param name="dds">
		/// Multiple delete dataset
		/// </param>
		public void DeleteResList(DeleteDataSet dds)
		{
			IDbConnection conn = SqlManager.CreateConnection(true);
			IDbTransaction trans = null;

			try
			{
				trans = conn.BeginTransaction();
				DeleteResList(dds, trans);

				trans.Commit();
			}
			catch(SystemException ex)
			{
				try
				{
					// If BeginTransaction threw, trans is still null and this call throws; the
					// empty catch swallows that so the original exception is the one rethrown.
					trans.Rollback();
				}
				catch{}

				string msg = "Unable to delete contact";
				throw new ServiceException(msg, ex);
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Deletes the Resource List
		/// </summary>
		/// <param name="dds">
		/// Multiple delete dataset
		/// </param>
		/// <param name="trans">
		/// Database transaction
		/// </param>
		internal void DeleteResList(DeleteDataSet dds, IDbTransaction trans)
		{
			// Every row in the delete set is processed whatever its row state; an empty set runs
			// no commands and commits an empty transaction.
			foreach(DeleteDataSet.DeleteRow dr in dds.Delete.Rows)
			{
				StoredProcStatement stmt = new StoredProcStatement("gsp_re_rel_Delete");
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_action", "Delete"));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_rel_act_date", dr.act_date));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_rel_act_user", dr.act_user));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_rel_id", dr.id));			

				IDbCommand cmd = stmt.Command;
				cmd.Transaction = trans;
				cmd.Connection = trans.Connection;
				SqlManager.ExecuteNonQuery(cmd);
			}			
		}

		/// <summary>
		/// Deletes the Resource List by entity
		/// </summary>
		/// <param name="entityNo">
		/// Entity Number
		/// </param>
		/// <param name="resource">
		/// Resource ID
		/// </param>
		/// <param name="actUser">
		/// Activity User Login ID
		/// </param>
		public void DeleteResListByEntity(string entityNo, string resource, string actUser)
		{
			IDbConnection conn = SqlManager.CreateConnection(true);

			// delete the entry from the database
			try
			{
				// This is a single statement with no transaction, keyed on client and resource
				// numbers rather than a row id and activity date.
				StoredProcStatement stmt = new StoredProcStatement("usp_re_rel_DeleteByEntity");
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_rel_client_no", entityNo));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_rel_res_no", resource));			
				stmt.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_rel_act_user", actUser));			

				IDbCommand cmd = stmt.Command;
				cmd.Connection = conn;
				SqlManager.ExecuteNonQuery(cmd);
			}
			catch(SystemException ex)
			{
				string msg = "Unable to delete contact";
				throw new ServiceException(msg, ex);
			}
			finally
			{
				conn.Close();
			}
		}

		#endregion internal methods
	}
}
