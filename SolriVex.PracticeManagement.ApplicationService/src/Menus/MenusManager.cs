/*
 * Reads, creates, searches, saves and deletes menu rows through stored procedures, carrying them
 * in MenusDataSet and MenuModulesSearchDataSet. Each public read, update or delete opens a
 * connection, begins a transaction, hands the work to an internal overload that takes that
 * transaction, then commits. On a SystemException it rolls back and rethrows the error wrapped in
 * a ServiceException. The internal overloads bind every command to the transaction's own
 * connection, so UpdateMenus can call the internal DeleteMenus and keep all work for one save in a
 * single transaction. The two searches skip transactions and fill a result table on a fresh
 * connection.
 */
using System;
using System.Data;
using System.Data.Common;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.General;

namespace SolriVex.PracticeManagement.ApplicationService.Menus
{
	using Sql = SolriVex.Sql.SqlManager;
	/// <summary>
	/// Menus
	/// </summary>
	public class MenusManager : MarshalByRefObject
	{
		/// <summary>
		/// Get menus record
		/// </summary>
		public MenusDataSet GetMenusRecord(int mnu_id)
        {
            IDbConnection conn = Sql.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
				MenusDataSet dataSet = GetMenusRecord(mnu_id, tran);
                tran.Commit();
                return dataSet;
            }
            catch(System.SystemException e)
            {
                // If BeginTransaction threw, tran is still null; the empty catch swallows the
                // failed rollback so the original error is the one wrapped and thrown.
                try
                {
                    tran.Rollback();
                }
                catch{}
                throw new ServiceException("Get menu error", e);
            }
            finally
            {
                // Closes only a connection that is still open; the returned dataset does not
                // depend on the connection staying open.
                if(conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }
		}
		/// <summary>
		/// Get menus record using transaction
		/// </summary>
		internal MenusDataSet GetMenusRecord(int mnu_id, IDbTransaction tran)
		{
			MenusDataSet dataSet = new MenusDataSet();

			//Create statement
			StoredProcStatement proc = new StoredProcStatement("usp_zz_mnu_GetMenuRecord");

			//Create parameters
			proc.Parameters.Add(new Parameter("p_mnu_id", mnu_id));

			//Create command
			IDbCommand cmd = proc.Command;
			// The command must share both the caller's transaction and that transaction's
			// connection, or it would run outside the transaction.
			cmd.Transaction = tran;
			cmd.Connection = tran.Connection;

			//Execute and pass results back
			DbDataAdapter adap = Sql.CreateDataAdapter(cmd);
			adap.Fill(dataSet.ZMenus);

            // An empty result is raised as an error rather than returned as an empty dataset, so a
            // normal return always holds at least one ZMenus row.
            if (dataSet.ZMenus.Rows.Count == 0)
                throw new ServiceException("Menus record not found", null);

			return dataSet;
		}
		
		/// <summary>
		/// Get new menus record
		/// </summary>
		public MenusDataSet GetNewMenusRecord()
		{
			MenusDataSet.ZMenusRow row = null;
			MenusDataSet dataSet = new MenusDataSet();

			//Create a new empty row ready for insert
			row = dataSet.ZMenus.NewZMenusRow();
			// This action date is replaced with the current time again when UpdateMenus saves an
			// Added row.
			row.mnu_act_date = System.DateTime.Now;
			row.mnu_act_user = "";
			row.mnu_hidden = "N";
			// -1 marks the row as unsaved; UpdateMenus issues a delete only for ids above zero.
			row.mnu_ID = -1;
			row.mnu_menu = "";
			row.mnu_module = "";
			row.mnu_order = 0;
			row.mnu_prg_code = "";
            // Adding the row gives it the Added state, which UpdateMenus turns into an "Add" call.
            dataSet.ZMenus.Rows.Add(row);
 
            return dataSet;
		}

		/// <summary>
		/// Search by menu and module code
		/// </summary>
		public MenuModulesSearchDataSet SearchByModuleCode(string mnu_menu, string mod_code)
		{
			MenuModulesSearchDataSet searchDs = new MenuModulesSearchDataSet();
			IDbConnection conn = Sql.CreateConnection(true);
			try
			{
				//Create statement
				StoredProcStatement sp = new StoredProcStatement("usp_zz_mnu_SearchByModuleCode");

				//Create parameters
				sp.Parameters.Add(new Parameter("p_mnu_menu", mnu_menu));
				sp.Parameters.Add(new Parameter("p_mod_code", mod_code));

				IDbCommand cmd = sp.Command;
				// No transaction here; the search only reads on its own connection, which the
				// finally block closes.
				cmd.Connection = conn;
				DbDataAdapter adap = Sql.CreateDataAdapter(cmd);
				
				// No matching rows leaves VZMenuModules empty, unlike GetMenusRecord, which
				// throws.
				adap.Fill(searchDs.VZMenuModules);
			}
			catch(System.SystemException e)
			{
				throw new ServiceException("Search menu records error", e);
			}
			finally
			{
				if(conn != null)
					conn.Close();
			}
			return searchDs;
		}

        /// <summary>
        /// Search by menu
        /// </summary>
        public MenuModulesSearchDataSet SearchByMenu(string mnu_menu)
        {
            MenuModulesSearchDataSet searchDs = new MenuModulesSearchDataSet();
            IDbConnection conn = Sql.CreateConnection(true);
            try
            {
                //Create statement
                StoredProcStatement sp = new StoredProcStatement("usp_zz_mnu_SearchByMenu");

                //Create parameters
                sp.Parameters.Add(new Parameter("p_mnu_menu", mnu_menu));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter adap = Sql.CreateDataAdapter(cmd);

                // Same pattern as SearchByModuleCode, filtering by menu alone.
                adap.Fill(searchDs.VZMenuModules);
            }
            catch (System.SystemException e)
            {
                throw new ServiceException("Search menu records error", e);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return searchDs;
        }

		/// <summary>
		/// Update
		/// </summary>
		public void UpdateMenus (MenusDataSet dsMenus)
		{
			IDbConnection conn = Sql.CreateConnection(true);
			IDbTransaction tran = null;
			try
			{
				tran = conn.BeginTransaction();
				// All row changes of the dataset run inside this one transaction, so a failure on
				// any row rolls back the rows already sent in the same call.
				UpdateMenus(dsMenus, tran);
				tran.Commit();
			}
            catch(System.SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch{}
                throw new ServiceException("Unable to update menus", e);
			}
			finally
			{
				conn.Close();
			}
		}
		
		/// <summary>
		/// Perform update using transaction
		/// </summary>
		internal void UpdateMenus (MenusDataSet dsMenus, IDbTransaction tran)
		{
			// A dataset without a ZMenus table is a no-op.
			if(dsMenus.ZMenus == null)
				return;
			foreach(MenusDataSet.ZMenusRow row in dsMenus.ZMenus.Rows)
            {
				string action="";
				// Added rows become "Add" with a fresh action date, Modified rows "Modify",
				// Deleted rows go to the delete procedure, and rows in any other state are
				// skipped.
				switch(row.RowState)
				{
                    case DataRowState.Added:
                        action = "Add";
						row.mnu_act_date = System.DateTime.Now;
						break;
					case DataRowState.Modified:
						action = "Modify";
	                	break;
					case DataRowState.Deleted:
						// Fields of a Deleted row cannot be read, so RejectChanges first restores
						// its original values; this also puts the row back to Unchanged in the
						// caller's dataset.
						row.RejectChanges();
						int delId = row.mnu_ID;
						if(delId > 0)  // If not a new row
						{
                            System.DateTime delDate = row.mnu_act_date;
							string user = "";
							// The restored id and action date are packed with an empty user into a
							// DeleteDataSet and deleted on the same transaction.
							DeleteDataSet dds = GeneralManager.GetDeleteDataSet(delId, delDate, user);
							DeleteMenus(dds, tran);
						}
                    	// Skips the update statement below, which is only for Added and Modified
                    	// rows.
                    	continue;
					default:
                    	continue;
                }

				//Create statement
				StoredProcStatement sp = new StoredProcStatement("gsp_zz_mnu_Update");

				//Create parameters
				sp.Parameters.Add(new Parameter("p_action", action));
				sp.Parameters.Add(new Parameter("p_mnu_act_date", row.mnu_act_date));
				sp.Parameters.Add(new Parameter("p_mnu_act_user", row.mnu_act_user));
				// The untyped indexer passes the raw column value, so a null mnu_hidden is sent as
				// DBNull instead of failing in the typed property.
				sp.Parameters.Add(new Parameter("p_mnu_hidden", row["mnu_hidden"]));
				sp.Parameters.Add(new Parameter("p_mnu_id", row.mnu_ID));
				sp.Parameters.Add(new Parameter("p_mnu_menu", row.mnu_menu));
				sp.Parameters.Add(new Parameter("p_mnu_module", row.mnu_module));
				sp.Parameters.Add(new Parameter("p_mnu_order", row.mnu_order));
				sp.Parameters.Add(new Parameter("p_mnu_prg_code", row.mnu_prg_code));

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
		public void DeleteMenus (DeleteDataSet dds)
		{
			IDbConnection conn = Sql.CreateConnection(true);
			IDbTransaction tran = null;
			try
			{
				tran = conn.BeginTransaction();
				DeleteMenus(dds, tran);
				tran.Commit();
			}
            catch(System.SystemException e)
            {
				try
				{
					tran.Rollback();
				}
				catch{}
				throw new ServiceException("Delete menus error", e);
			}
			finally
			{
				conn.Close();
			}		
		}

		/// <summary>
		/// Perform delete using transaction
		/// </summary>
		internal void DeleteMenus(DeleteDataSet dds, IDbTransaction tran)
		{
			// One delete procedure call per DeleteRow, all on the given transaction; an empty
			// Delete table sends nothing.
			foreach(DeleteDataSet.DeleteRow row in dds.Delete.Rows)
			{
				//Create statement
				StoredProcStatement proc = new StoredProcStatement("gsp_zz_mnu_Delete");

				//Create parameters
				proc.Parameters.Add(new Parameter("p_action", "Delete"));
				// Action date, user and id come from the DeleteRow, not from a menu row.
				proc.Parameters.Add(new Parameter("p_mnu_act_date", row.act_date));
				proc.Parameters.Add(new Parameter("p_mnu_act_user", row.act_user));
				proc.Parameters.Add(new Parameter("p_mnu_id", row.id));
				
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
