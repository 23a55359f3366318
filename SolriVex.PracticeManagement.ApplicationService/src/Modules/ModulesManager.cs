/*
 * Manages module records: public read, update and delete methods open a connection and
 * transaction, call an internal overload bound to it, and commit. On a SystemException they roll
 * back and rethrow it as a ServiceException. Reads fill ModulesDataSet.ZModules from stored
 * procedures, and both searches go through ExecuteSearch, which uses no transaction. Saving walks
 * the rows by RowState, sending Add or Modify to the update procedure and routing deleted rows
 * through the internal DeleteModule in the same transaction. Module numbers come from a sequence
 * kept by ParametersManager.
 */
using System;
using System.Data;
using System.Data.Common;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.General;
using SolriVex.PracticeManagement.ApplicationService.Parameters;

namespace SolriVex.PracticeManagement.ApplicationService.Modules
{
	using Sql = SolriVex.Sql.SqlManager;
	/// <summary>
	/// Modules
	/// </summary>
	public class ModulesManager : MarshalByRefObject
	{
    /// <summary>
    /// Returns the next value of the "MO" sequence; any SystemException from ParametersManager
    /// surfaces as a ServiceException.
    /// </summary>
    public int GetNextModuleNo()
    {
      try
      {
        ParametersManager mgr = new ParametersManager();
        return mgr.GetNextSequenceNumber("MO");
      }
      catch(System.SystemException e)
      {
        throw new ServiceException("Create program error", e);
      }
    }
		/// <summary>
		/// Get modules record
		/// </summary>
		public ModulesDataSet GetModuleRecord(int mod_id)
        {
            IDbConnection conn = Sql.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
				ModulesDataSet dataSet = GetModuleRecord(mod_id, tran);
                tran.Commit();
                return dataSet;
            }
            catch(System.SystemException e)
            {
                // tran is null if BeginTransaction failed; the empty catch keeps that from hiding
                // the original error.
                try
                {
                    tran.Rollback();
                }
                catch{}
                throw new ServiceException("Get modules error", e);
            }
            finally
            {
                // Closes the connection whether or not it is still open.
                conn.Close();
            }
		}
		/// <summary>
		/// Get modules record using transaction
		/// </summary>
		internal ModulesDataSet GetModuleRecord(int mod_id, IDbTransaction tran)
		{
			ModulesDataSet dataSet = new ModulesDataSet();

			//Create statement
			StoredProcStatement proc = new StoredProcStatement("usp_zz_mod_GetModuleRecord");

			//Create parameters
			proc.Parameters.Add(new Parameter("p_mod_id", mod_id));

			//Create command
			IDbCommand cmd = proc.Command;
			cmd.Transaction = tran;
			// Binding to tran.Connection keeps the read inside the caller's transaction.
			cmd.Connection = tran.Connection;

			//Execute and pass results back
			DbDataAdapter adap = Sql.CreateDataAdapter(cmd);
			adap.Fill(dataSet.ZModules);

            // No row for mod_id is raised as an error instead of returning an empty table.
            if (dataSet.ZModules.Rows.Count == 0)
                throw new ServiceException("Modules record not found", null);

			return dataSet;
		}
		
		/// <summary>
		/// Get new modules record
		/// </summary>
		public ModulesDataSet GetNewModuleRecord()
		{
			ModulesDataSet.ZModulesRow row = null;
			ModulesDataSet dataSet = new ModulesDataSet();

			//Create a new empty row ready for insert
			row = dataSet.ZModules.NewZModulesRow();
			row.mod_act_date = System.DateTime.Now;
			row.mod_act_user = "";
			row.mod_application = "";
			row.mod_code = "";
			row.mod_menu = "";
			row.mod_module = "";
			// An id of 0 marks an unsaved row; the delete path in UpdateModules runs only for ids
			// above zero.
			row.mod_id = 0;

			row.mod_image = 0;
			row.mod_order = 0;
			// Parent and program code start as DBNull, which is why UpdateModules reads those two
			// columns through the untyped indexer.
			row.Setmod_parentNull();
			row.Setmod_prg_codeNull();
			row.mod_internal = "N";

            // The Added state makes UpdateModules send this row with action "Add".
            dataSet.ZModules.Rows.Add(row);
 
            return dataSet;
		}

		/// <summary>
		/// Perform the search and add results to dataset
		/// </summary>
		private ModulesDataSet ExecuteSearch(StoredProcStatement sp)
		{
			// Serves both searches: the caller builds the statement and parameters, and this runs
			// it on a new connection with no transaction, returning ZModules empty when nothing
			// matches.
			ModulesDataSet dataSet = new ModulesDataSet();
			IDbConnection conn = Sql.CreateConnection(true);
			try
			{
				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;
				DbDataAdapter adap = Sql.CreateDataAdapter(cmd);
				adap.Fill(dataSet.ZModules);
			}
			catch(System.SystemException e)
			{
				throw new ServiceException("Modules Search Error", e);
			}
			finally
			{
				if(conn != null)
					conn.Close();
			}
			return dataSet;
		}
		
		/// <summary>
		/// Search by parent and menu
		/// </summary>
		public ModulesDataSet SearchByParent(string mod_menu, string mod_parent)
		{
			//Create statement
			StoredProcStatement sp = new StoredProcStatement("usp_zz_mod_SearchByParent");

			//Create parameters
			sp.Parameters.Add(new Parameter("p_mod_menu", mod_menu));
			sp.Parameters.Add(new Parameter("p_mod_parent", mod_parent));

			// Both the menu and the parent code are passed to the procedure.
			return ExecuteSearch(sp);
		}

		/// <summary>
		/// Search by menu
		/// </summary>
		public ModulesDataSet SearchByMenu(string mod_menu)
		{
			//Create statement
			StoredProcStatement sp = new StoredProcStatement("usp_zz_mod_SearchByMenu");

			//Create parameters
			sp.Parameters.Add(new Parameter("p_mod_menu", mod_menu));

			return ExecuteSearch(sp);
		}

		/// <summary>
		/// Update
		/// </summary>
		public void UpdateModules (ModulesDataSet dsModules)
		{
			IDbConnection conn = Sql.CreateConnection(true);
			IDbTransaction tran = null;
			try
			{
				tran = conn.BeginTransaction();
				// Every changed row is written inside this single transaction, so one failing row
				// undoes the rows already written in the same call.
				UpdateModules(dsModules, tran);
				tran.Commit();
			}
			catch(System.SystemException e)
			{
                try
                {
                    tran.Rollback();
                }
                catch{}
                throw new ServiceException("Unable to update modules", e);
			}
			finally
			{
				conn.Close();
			}
		}
		
		/// <summary>
		/// Perform update using transaction
		/// </summary>
		internal void UpdateModules (ModulesDataSet dsModules, IDbTransaction tran)
		{
			// A dataset with no ZModules table changes nothing.
			if(dsModules.ZModules == null)
				return;
			foreach(ModulesDataSet.ZModulesRow row in dsModules.ZModules.Rows)
            {
				string action="";
				// Rows map by state: Added gives "Add" with a fresh action date, Modified gives
				// "Modify", Deleted is removed through DeleteModule, and any other state is
				// skipped.
				switch(row.RowState)
				{
                    case DataRowState.Added:
                        action = "Add";
						row.mod_act_date = System.DateTime.Now;
						break;
					case DataRowState.Modified:
						action = "Modify";
	                	break;
					case DataRowState.Deleted:
						// A Deleted row's values cannot be read, so RejectChanges restores them
						// first; the row is left Unchanged in the caller's dataset.
						row.RejectChanges();
						int delId = (int)row.mod_id;
						if(delId > 0)  // If not a new row
						{
                            System.DateTime delDate = row.mod_act_date;
							string user = "";
							// The delete carries the restored id and action date with an empty
							// user and runs on the same transaction.
							DeleteDataSet dds = GeneralManager.GetDeleteDataSet(delId, delDate, user);
							DeleteModule(dds, tran);
						}
                    	// Deleted rows never reach the update procedure below.
                    	continue;
					default:
                    	continue;
                }

				//Create statement
				StoredProcStatement sp = new StoredProcStatement("gsp_zz_mod_Update");

				//Create parameters
				sp.Parameters.Add(new Parameter("p_action", action));
				// All columns are sent for both "Add" and "Modify", so the procedure receives the
				// full row either way.
				sp.Parameters.Add(new Parameter("p_mod_act_date", (System.DateTime)row.mod_act_date));
				sp.Parameters.Add(new Parameter("p_mod_act_user", row.mod_act_user));
				sp.Parameters.Add(new Parameter("p_mod_application", row.mod_application));
				sp.Parameters.Add(new Parameter("p_mod_code", row.mod_code));
				sp.Parameters.Add(new Parameter("p_mod_id", (int)row.mod_id));
				sp.Parameters.Add(new Parameter("p_mod_image", (int)row.mod_image));
				sp.Parameters.Add(new Parameter("p_mod_internal", row.mod_internal));
				sp.Parameters.Add(new Parameter("p_mod_menu", row.mod_menu));
				sp.Parameters.Add(new Parameter("p_mod_module", row.mod_module));
				sp.Parameters.Add(new Parameter("p_mod_order", row.mod_order));
				// Parent and program code may be DBNull, which the indexer passes through where
				// the typed properties would fail.
				sp.Parameters.Add(new Parameter("p_mod_parent", row["mod_parent"]));
				sp.Parameters.Add(new Parameter("p_mod_prg_code", row["mod_prg_code"]));

				//Create command
				IDbCommand cmd = sp.Command;
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;

                // Execute
                Sql.ExecuteNonQuery(cmd);
			}
		}
		
		/// <summary>
		/// Delete
		/// </summary>
		public void DeleteModule (DeleteDataSet dds)
		{
			IDbConnection conn = Sql.CreateConnection(true);
			IDbTransaction tran = null;
			try
			{
				tran = conn.BeginTransaction();
				DeleteModule(dds, tran);
				tran.Commit();
			}
            catch(System.SystemException e)
            {
				try
				{
					tran.Rollback();
				}
				catch{}
				throw new ServiceException("Delete module error", e);
			}
			finally
			{
				conn.Close();
			}		
		}

		/// <summary>
		/// Perform delete using transaction
		/// </summary>
		internal void DeleteModule(DeleteDataSet dds, IDbTransaction tran)
		{
			// Each DeleteRow becomes one delete procedure call on the given transaction; an empty
			// Delete table does nothing.
			foreach(DeleteDataSet.DeleteRow row in dds.Delete.Rows)
			{
				//Create statement
				StoredProcStatement proc = new StoredProcStatement("gsp_zz_mod_Delete");

				//Create parameters
				proc.Parameters.Add(new Parameter("p_action", "Delete"));
				// The action date and user come from the DeleteRow built by the caller, such as
				// GeneralManager.GetDeleteDataSet in UpdateModules.
				proc.Parameters.Add(new Parameter("p_mod_act_date", row.act_date));
				proc.Parameters.Add(new Parameter("p_mod_act_user", row.act_user));
				proc.Parameters.Add(new Parameter("p_mod_id", row.id));
				
				//Create command
				IDbCommand cmd = proc.Command;
				cmd.Transaction = tran;
                cmd.Connection = tran.Connection;

				// Execute
                Sql.ExecuteNonQuery(cmd);
			}
		}
	}
}
