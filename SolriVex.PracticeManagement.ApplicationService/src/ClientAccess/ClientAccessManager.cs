/*
 * Provides data access for client access rules, the client web views of matters, deeds and folios,
 * security searches and resource-to-matter mappings, each method running stored procedures through
 * SqlManager. Read methods open a connection, bind parameters to a StoredProcStatement, fill a
 * typed or untyped table through a data adapter, and close the connection in finally. Write
 * methods open a transaction, make one procedure call per changed row and commit. On any
 * SystemException they roll back and rethrow it wrapped in a ServiceException. The public
 * UpdateClientAccess and GetClientAccess own their connection and transaction and pass the
 * transaction to internal overloads, which other code in the same assembly can also call with a
 * transaction of its own.
 */
using System;
using System.Data;
using System.Security.Principal;

using SolriVex.Common;
using SolriVex.Sql;
using SolriVex.Sql.Tokens;
using SolriVex.Sql.Statements;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService;
using SolriVex.PracticeManagement.ApplicationService.General;
using SolriVex.PracticeManagement.ApplicationService.Exception;

namespace SolriVex.PracticeManagement.ApplicationService.ClientAccess
{
	/// <summary>
	/// Derives from MarshalByRefObject, so a caller in another application domain works with it
	/// through a proxy and each call runs where the object lives. It has no fields, and every
	/// method builds its own connection, so calls share no state.
	/// </summary>
	public class ClientAccessManager : System.MarshalByRefObject
	{
		#region CRUD Methods
        /// <summary>
        /// Wraps the internal overload in a transaction of its own, so all Added, Modified and
        /// Deleted rows commit together or none do. A failure on any row rolls back every row sent
        /// before it, and the caller gets a ServiceException holding the original error.
        /// </summary>
        public void UpdateClientAccess(ClientAccessDataSet ds, string actUser)
		{
			IDbConnection cnn = null;
			IDbTransaction tran= null;

			try
			{
				cnn = SqlManager.CreateConnection(true);
				tran = cnn.BeginTransaction();

				UpdateClientAccess(ds, actUser, tran);
				tran.Commit();
			}
			catch (SystemException ex)
			{
				// Any error from Rollback is swallowed, including the one raised when tran is
				// still null because the connection never opened. This lets the ServiceException
				// below carry the original failure.
				try { tran.Rollback(); }
				catch {};

				throw new ServiceException("Unable to update ClientAccess",  ex);
			}
			finally
			{
				// The null check covers CreateConnection throwing before cnn is assigned, and only
				// an Open connection is closed.
				if (cnn != null)
					if (cnn.State.Equals(ConnectionState.Open))
						cnn.Close();
			}
		}

		/// <summary>
		/// Sends every changed row of Client_Access within the caller's transaction and leaves
		/// Commit or Rollback to the caller. A null table returns at once with nothing sent. Rows
		/// are not accepted here, so they keep their RowState after the call.
		/// </summary>
		internal void UpdateClientAccess(ClientAccessDataSet ds, string actUser, IDbTransaction tran)
		{
			StoredProcStatement statement = null;
			string cmd=null;

			if (ds.Client_Access==null)
				return;

			foreach(ClientAccessDataSet.Client_AccessRow row in ds.Client_Access.Rows)
			{
				switch(row.RowState)
				{
					case DataRowState.Added:
						// A new row is stamped with the current time before it is sent, replacing
						// any date set earlier, such as the one from GetNewClient_AccessRecord.
						cmd="Add";
						row.ca_act_date = DateTime.Now;
						break;
					// Modified rows send the ca_act_date they already hold, unchanged.
					case DataRowState.Modified:
						cmd="Modify";
						break;
					case DataRowState.Deleted:
						// A Deleted row's current values can't be read, so RejectChanges returns
						// it to its original values and the Unchanged state, which makes ca_id and
						// ca_act_date readable. The row stays in the table afterwards.
						row.RejectChanges();
						// Rows with a ca_id of 0 or less, such as the 0 set by
						// GetNewClient_AccessRecord, get no delete call.
						if (row.ca_id>0)
						{
							// GetDeleteDataSet packs the id, the row's date and the acting user
							// into a DeleteDataSet, so DeleteClientAccess can run the delete
							// inside this same transaction.
							DeleteClientAccess(GeneralManager.GetDeleteDataSet(row.ca_id, row.ca_act_date, actUser), tran);
						}
						// continue skips the update call below, so deleted rows never reach
						// gsp_cm_ca_Update.
						continue;
					// Unchanged rows, and any other state, are skipped without a database call.
					default:
						continue;
				}

				// A new statement is built for each row, so one row's parameters never carry over
				// to the next.
				statement= new StoredProcStatement("gsp_cm_ca_Update");

				// p_action tells the single update procedure which operation to run; for example,
				// a row built by GetNewClient_AccessRecord sends "Add".
				statement.Parameters.Add(new Parameter("p_action",							cmd));
				statement.Parameters.Add(new Parameter("p_ca_act_date",						row.ca_act_date));
				// The acting user comes from the argument, not from the row's own ca_act_user.
				statement.Parameters.Add(new Parameter("p_ca_act_user",						actUser));

				statement.Parameters.Add(new Parameter("p_ca_entity_no",					row.ca_entity_no)); 
				statement.Parameters.Add(new Parameter("p_ca_filter_entity_no",				row.ca_filter_entity_no)); 
				statement.Parameters.Add(new Parameter("p_ca_filter_type",					row.ca_filter_type)); 
				statement.Parameters.Add(new Parameter("p_ca_id",							row.ca_id)); 
				statement.Parameters.Add(new Parameter("p_ca_remarks",						row.ca_remarks)); 
				statement.Parameters.Add(new Parameter("p_ca_work_type_list",				row.ca_work_type_list)); 
                
				IDbCommand cmm = statement.Command;
				// Binding the command to tran.Connection and tran puts every row's call inside the
				// caller's transaction.
				cmm.Connection=tran.Connection;
				cmm.Transaction=tran;

				SqlManager.ExecuteNonQuery(cmm);
			}
		}

		/// <summary>
		/// Runs gsp_cm_ca_Delete once for each row of dds.Delete inside the caller's transaction,
		/// passing that row's own date and user. An empty table sends nothing, and this method
		/// neither commits nor rolls back.
		/// </summary>
		internal void DeleteClientAccess(DeleteDataSet dds, IDbTransaction tran)
		{
			StoredProcStatement statement = null;
			string cmd="Delete";

			foreach(DeleteDataSet.DeleteRow row in dds.Delete.Rows)
			{
				statement= new StoredProcStatement("gsp_cm_ca_Delete");

				statement.Parameters.Add(new Parameter("p_action",				cmd));
				statement.Parameters.Add(new Parameter("p_ca_act_date",			row.act_date));
				statement.Parameters.Add(new Parameter("p_ca_act_user",			row.act_user));
				statement.Parameters.Add(new Parameter("p_ca_id",				row.id)); 
                
				IDbCommand cmm = statement.Command;
				cmm.Connection=tran.Connection;
				cmm.Transaction=tran;

				SqlManager.ExecuteNonQuery(cmm);
			}
		}

        /// <summary>
        /// Fills a new Client_Access table with the rows that usp_cm_ca_GetAll returns, passing
        /// maxRecords to the procedure unchanged. The finally block closes the connection after the
        /// return value is taken.
        /// </summary>
        public ClientAccessDataSet GetAll(int maxRecords)
		{
			IDbConnection cnn = null;
			ClientAccessDataSet ds = new ClientAccessDataSet();

			try
			{
				cnn = SqlManager.CreateConnection(true);

				StoredProcStatement s = new StoredProcStatement("usp_cm_ca_GetAll");

				s.Parameters.Add(new Parameter("p_max_records", maxRecords));

				IDbCommand cmd = s.Command;
				cmd.Connection = cnn;

				System.Data.Common.DbDataAdapter adp = SqlManager.CreateDataAdapter(cmd);

				// Fill marks loaded rows Unchanged, so a later UpdateClientAccess sends only the
				// rows edited after this call.
				adp.Fill(ds.Client_Access);
				return ds;
			}
			catch (SystemException ex)
			{
				// The inner message is appended after a newline so it appears in the
				// ServiceException text, and the original exception is kept as the inner
				// exception.
				throw new ServiceException("ClientAccess.GetAll Error:\n" + ex.Message, ex);
			}
			finally
			{
				if (cnn != null)
					if (cnn.State.Equals(ConnectionState.Open))
						cnn.Close();
			}
		}

        /// <summary>
        /// Unlike the other readers, this one builds no connection itself. It hands
        /// SqlHelper.FillDataTable the procedure name, a dictionary keyed by the procedure's
        /// parameter name and a message text naming clientNo. The type arguments name the dataset
        /// and the Client_Access table type to fill.
        /// </summary>
        public ClientAccessDataSet GetByClientNo(string clientNo)
        {
            var parameters = new System.Collections.Generic.Dictionary<string, object>
            {
                { "p_client_no", clientNo }
            };

            return SqlHelper.FillDataTable<ClientAccessDataSet, ClientAccessDataSet.Client_AccessDataTable>(
                "usp_cm_ca_GetByClientNo",
                parameters,
                string.Format("Unable to retrieve client access detail for client '{0}'", clientNo));
        }

		/// <summary>
		/// Runs srvsys_zzweb_init for the given login user and returns the rows in the WebLoginInfo
		/// table of a new LoginInfoDataSet. No transaction is opened.
		/// </summary>
		public LoginInfoDataSet LoadSessionData(string UserID)
		{
			IDbConnection cnn = null;
			LoginInfoDataSet ds = new LoginInfoDataSet();
			try
			{
				cnn = SqlManager.CreateConnection(true);
				StoredProcStatement s = new StoredProcStatement("srvsys_zzweb_init");
				s.Parameters.Add(new Parameter("w_login_user", UserID));
				IDbCommand cmd = s.Command;
				cmd.Connection = cnn;
				System.Data.Common.DbDataAdapter adp = SqlManager.CreateDataAdapter(cmd);
				adp.Fill(ds.WebLoginInfo);
				return ds;
			}
			catch (SystemException ex)
			{
				throw new ServiceException("Unable to load web session data.",  ex);
			}
			finally
			{
				if (cnn != null)
					if (cnn.State.Equals(ConnectionState.Open))
						cnn.Close();
			}
		}

        /// <summary>
        /// Writes one client's password through usp_cm_cmc_UpdatePassword inside a transaction of
        /// its own, committing after the single call, and passes both values exactly as given.
        /// </summary>
        public void UpdatePassword(string cmc_client_no, string cmc_password)
        {
            IDbConnection cnn = null;
            IDbTransaction tran = null;
            try
            {
                cnn = SqlManager.CreateConnection(true);
                tran = cnn.BeginTransaction();
                StoredProcStatement statement = new StoredProcStatement("usp_cm_cmc_UpdatePassword");
                statement.Parameters.Add(new Parameter("p_cmc_client_no", cmc_client_no));
                statement.Parameters.Add(new Parameter("p_cmc_password", cmc_password));
                IDbCommand cmm = statement.Command;
                cmm.Connection = cnn;
                cmm.Transaction = tran;
                SqlManager.ExecuteNonQuery(cmm);
                tran.Commit();
            }
            catch (SystemException ex)
            {
                // As in UpdateClientAccess, a failed or impossible rollback is ignored so that the
                // original error is the one wrapped.
                try { tran.Rollback(); }
                catch { };
                throw new ServiceException("Unable to update resources", ex);
            }
            finally
            {
                if (cnn != null)
                    if (cnn.State.Equals(ConnectionState.Open))
                        cnn.Close();
            }
        }

        /// <summary>
        /// The connection is created before the try block, so a failure there reaches the caller as
        /// the raw exception rather than a ServiceException, and finally needs no null check.
        /// </summary>
        public ClientAccessDataSet GetClientAccess(int ca_id)
        {
            IDbConnection cnn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            ClientAccessDataSet ds = new ClientAccessDataSet();

            try
            {
                // ReadUncommitted lets the read see rows from other transactions that have not yet
                // committed.
                tran = cnn.BeginTransaction(IsolationLevel.ReadUncommitted);

                // The dataset from the internal overload replaces the empty one created above.
                ds = GetClientAccess(ca_id, tran);

                tran.Commit();
            }
            catch (SystemException ex)
            {
                try { tran.Rollback(); }
                catch {};
                throw new ServiceException("Unable to retrieve Client Access details",  ex);
            }
            finally
            {
                if (cnn.State.Equals(ConnectionState.Open))
                    cnn.Close();
            }

            return ds;
        }

        /// <summary>
        /// Fills Client_Access for one ca_id using the caller's transaction, so a caller that has
        /// already written rows in that transaction reads them too. If the procedure returns no
        /// rows, the table comes back empty.
        /// </summary>
        internal ClientAccessDataSet GetClientAccess(int ca_id, IDbTransaction tran)
        {
           ClientAccessDataSet ds = new ClientAccessDataSet();

            StoredProcStatement s = new StoredProcStatement("usp_cm_ca_GetClientAccessByID");

            s.Parameters.Add(new Parameter("p_ca_id", ca_id));
            IDbCommand cmd = s.Command;
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;


            System.Data.Common.DbDataAdapter adp = SqlManager.CreateDataAdapter(cmd);

            adp.Fill(ds.Client_Access);

            return ds;
        }

        /// <summary>
        /// Builds a blank Client_Access row in memory without touching the database: ca_id 0,
        /// filter type "CL", empty strings and the current time. Rows.Add gives it the Added state,
        /// so passing the dataset to UpdateClientAccess sends it with action "Add" and a fresh
        /// ca_act_date.
        /// </summary>
        public ClientAccessDataSet GetNewClient_AccessRecord()
        {
            ClientAccessDataSet.Client_AccessRow row = null;
            ClientAccessDataSet ds = new ClientAccessDataSet();

            row = ds.Client_Access.NewClient_AccessRow();
 			row.ca_id=0;
            row.ca_entity_no = string.Empty;
            row.ca_filter_type = "CL";
            row.ca_filter_entity_no = string.Empty;
            row.ca_work_type_list = string.Empty;
			row.ca_remarks=String.Empty;
			row.ca_act_date=DateTime.Now;
			row.ca_act_user=string.Empty;
			
			ds.Client_Access.Rows.Add(row);

			return ds;
		}

		#endregion
		
		#region ClientWeb dailoge

		/// <summary>
		/// Fills an untyped DataSet with whatever result sets usp_cw_GetSummary returns for
		/// userName. The adapter names them Table, Table1 and so on, in order, so callers reach
		/// them by position or by those names.
		/// </summary>
		public DataSet GetSummary(string userName)
		{
			IDbConnection cnn = null;

			DataSet ds = new DataSet();

			try
			{
				cnn = SqlManager.CreateConnection(true);

				StoredProcStatement s = new StoredProcStatement("usp_cw_GetSummary");

				s.Parameters.Add(new Parameter("p_username", userName));
                
				IDbCommand cmd = s.Command;
				cmd.Connection =cnn;

				System.Data.Common.DbDataAdapter adp = SqlManager.CreateDataAdapter(cmd);

				adp.Fill(ds);
                return ds;
			}
			catch (SystemException ex)
			{
				throw new ServiceException("ClientAccess.GetSummary Error:\n" + ex.Message, ex);
			}
			finally
			{
				if (cnn != null)
					if (cnn.State.Equals(ConnectionState.Open))
						cnn.Close();
			}
		}

		/// <summary>
		/// Passes all six filters to usp_cw_GetMatters unchanged. Null and empty values are not
		/// checked here, so what they mean is left to the procedure.
		/// </summary>
		public DataSet GetMatters(string setNumber, string filterType, string filterEntityNo, string workType, string eventName, string userName)
		{
			IDbConnection cnn = null;

			DataSet ds = new DataSet();

			try
			{
				cnn = SqlManager.CreateConnection(true);

				StoredProcStatement s = new StoredProcStatement("usp_cw_GetMatters");

				s.Parameters.Add(new Parameter("w_set",					setNumber));
				s.Parameters.Add(new Parameter("w_filter_type",			filterType));
				s.Parameters.Add(new Parameter("w_filter_entity_no",	filterEntityNo));
				s.Parameters.Add(new Parameter("w_work_type",			workType));
				s.Parameters.Add(new Parameter("w_event",				eventName));
				s.Parameters.Add(new Parameter("w_username",			userName));
                
				IDbCommand cmd = s.Command;
				cmd.Connection =cnn;

				System.Data.Common.DbDataAdapter adp = SqlManager.CreateDataAdapter(cmd);

				adp.Fill(ds);
                return ds;
			}
			catch (SystemException ex)
			{
				throw new ServiceException("ClientAccess.GetMatters Error:\n" + ex.Message, ex);
			}
			finally
			{
				if (cnn != null)
					if (cnn.State.Equals(ConnectionState.Open))
						cnn.Close();
			}
		}

		/// <summary>
		/// The argument names differ from the procedure's: filterEntityNo is bound to w_entity_no
		/// and workType to w_doc_type.
		/// </summary>
		public DataSet GetDeeds(string filterEntityNo, string workType, string userName)
		{
			IDbConnection cnn = null;

			DataSet ds = new DataSet();

			try
			{
				cnn = SqlManager.CreateConnection(true);

				StoredProcStatement s = new StoredProcStatement("usp_cw_GetDeeds");

				s.Parameters.Add(new Parameter("w_entity_no",			filterEntityNo));
				s.Parameters.Add(new Parameter("w_doc_type",			workType));
				s.Parameters.Add(new Parameter("w_username",			userName));
                
				IDbCommand cmd = s.Command;
				cmd.Connection =cnn;

				System.Data.Common.DbDataAdapter adp = SqlManager.CreateDataAdapter(cmd);

				adp.Fill(ds);
                return ds;
			}
			catch (SystemException ex)
			{
				throw new ServiceException("ClientAccess.GetDeeds Error:\n" + ex.Message, ex);
			}
			finally
			{
				if (cnn != null)
					if (cnn.State.Equals(ConnectionState.Open))
						cnn.Close();
			}
		}

		/// <summary>
		/// Sends all five arguments to usp_cw_SearchbyMatters under the parameter names below,
		/// which are added in a different order from the argument list. None of them is validated
		/// here.
		/// </summary>
		public DataSet SearchMatters(string openClosedAll, string searchType, string searchString, string userName, int maxRecords)
		{
			IDbConnection cnn = null;

			DataSet ds = new DataSet();

			try
			{
				cnn = SqlManager.CreateConnection(true);

				StoredProcStatement s = new StoredProcStatement("usp_cw_SearchbyMatters");

				s.Parameters.Add(new Parameter("p_search_option"	,searchType));
				s.Parameters.Add(new Parameter("p_search"			,searchString));
				s.Parameters.Add(new Parameter("p_username"			,userName));
				s.Parameters.Add(new Parameter("p_open_option"		,openClosedAll));
				s.Parameters.Add(new Parameter("p_max_records"		,maxRecords));
                
				IDbCommand cmd = s.Command;
				cmd.Connection =cnn;

				System.Data.Common.DbDataAdapter adp = SqlManager.CreateDataAdapter(cmd);

				adp.Fill(ds);
                return ds;
			}
			catch (SystemException ex)
			{
				throw new ServiceException("ClientAccess.SearchMatters Error:\n" + ex.Message, ex);
			}
			finally
			{
				if (cnn != null)
					if (cnn.State.Equals(ConnectionState.Open))
						cnn.Close();
			}
		}

		/// <summary>
		/// Returns the result sets of usp_cw_GetLastFolios for one matter number and user.
		/// </summary>
		public DataSet GetFolios(int matterNo, string userName)
		{
			IDbConnection cnn = null;

			DataSet ds = new DataSet();

			try
			{
				cnn = SqlManager.CreateConnection(true);

				StoredProcStatement s = new StoredProcStatement("usp_cw_GetLastFolios");

				s.Parameters.Add(new Parameter("p_cma_matter", matterNo));
				s.Parameters.Add(new Parameter("p_username", userName));
                
				IDbCommand cmd = s.Command;
				cmd.Connection =cnn;

				System.Data.Common.DbDataAdapter adp = SqlManager.CreateDataAdapter(cmd);

				adp.Fill(ds);
                return ds;
			}
			catch (SystemException ex)
			{
				throw new ServiceException("ClientAccess.GetFolios Error:\n" + ex.Message, ex);
			}
			finally
			{
				if (cnn != null)
					if (cnn.State.Equals(ConnectionState.Open))
						cnn.Close();
			}
		}

		/// <summary>
		/// This GetMatters overload takes only a resource number, calls a different procedure and
		/// fills a single DataTable. Filling a DataTable keeps only the first result set the
		/// procedure returns.
		/// </summary>
		public DataTable GetMatters(string resource)
		{
			IDbConnection cnn = null;

			DataTable dt = new DataTable();

			try
			{
				cnn = SqlManager.CreateConnection(true);

				StoredProcStatement s = new StoredProcStatement("usp_cw_GetMatters2");

				s.Parameters.Add(new Parameter("p_re_res_no",					resource));
                
				IDbCommand cmd = s.Command;
				cmd.Connection =cnn;

				System.Data.Common.DbDataAdapter adp = SqlManager.CreateDataAdapter(cmd);

				adp.Fill(dt);
                return dt;
			}
			catch (SystemException ex)
			{
				throw new ServiceException("ClientAccess.GetMatters Error:\n" + ex.Message, ex);
			}
			finally
			{
				if (cnn != null)
					if (cnn.State.Equals(ConnectionState.Open))
						cnn.Close();
			}
		}

		/// <summary>
		/// Each of the three flags is sent as the string "Y" or "N"; for example, includeTasks true
		/// with the other two false sends Y, N, N.
		/// </summary>
		public DataTable GetMatterWorkDone(int matter, string resource, bool includeTasks, bool includeFileNotes, bool includeDocuments)
		{
			IDbConnection cnn = null;

			DataTable dt = new DataTable();

			try
			{
				cnn = SqlManager.CreateConnection(true);

				StoredProcStatement s = new StoredProcStatement("usp_cw_GetWorkDone");

				s.Parameters.Add(new Parameter("p_matter",						matter));
				s.Parameters.Add(new Parameter("p_re_res_no",					resource));
				s.Parameters.Add(new Parameter("p_include_tasks",				includeTasks?"Y":"N"));			
				s.Parameters.Add(new Parameter("p_include_file_notes",			includeFileNotes?"Y":"N"));			
				s.Parameters.Add(new Parameter("p_include_documents",			includeDocuments?"Y":"N"));			
                
				IDbCommand cmd = s.Command;
				cmd.Connection =cnn;

				System.Data.Common.DbDataAdapter adp = SqlManager.CreateDataAdapter(cmd);

				adp.Fill(dt);
                return dt;
			}
			catch (SystemException ex)
			{
				throw new ServiceException("ClientAccess.GetMatterWorkDone Error:\n" + ex.Message, ex);
			}
			finally
			{
				if (cnn != null)
					if (cnn.State.Equals(ConnectionState.Open))
						cnn.Close();
			}
		}

		/// <summary>
		/// Follows the same steps as GetMatterWorkDone but without the flags: matter and resource
		/// go to usp_cw_GetWorkToDo, and the first result set fills the returned table.
		/// </summary>
		public DataTable GetMatterWorkToDo(int matter, string resource)
		{
			IDbConnection cnn = null;

			DataTable dt = new DataTable();

			try
			{
				cnn = SqlManager.CreateConnection(true);

				StoredProcStatement s = new StoredProcStatement("usp_cw_GetWorkToDo");

				s.Parameters.Add(new Parameter("p_matter",						matter));
				s.Parameters.Add(new Parameter("p_re_res_no",					resource));
                
				IDbCommand cmd = s.Command;
				cmd.Connection =cnn;

				System.Data.Common.DbDataAdapter adp = SqlManager.CreateDataAdapter(cmd);

				adp.Fill(dt);
                return dt;
			}
			catch (SystemException ex)
			{
				throw new ServiceException("ClientAccess.GetMatterEvents Error:\n" + ex.Message, ex);
			}
			finally
			{
				if (cnn != null)
					if (cnn.State.Equals(ConnectionState.Open))
						cnn.Close();
			}
		}
        #endregion

        #region CWA_Security
        /// <summary>
        /// Returns a typed search table created on its own rather than inside a
        /// ClientAccessDataSet. It is filled by usp_cw_SearchSecurityByResource, with maxRecords
        /// passed to the procedure.
        /// </summary>
        public ClientAccessDataSet.CWA_SecuritySearchDataTable SearchCWASecurityByResource(string resourceNo, int maxRecords)
        {
            IDbConnection cnn = null;

            ClientAccessDataSet.CWA_SecuritySearchDataTable dt = new ClientAccessDataSet.CWA_SecuritySearchDataTable();

            try
            {
                cnn = SqlManager.CreateConnection(true);

                StoredProcStatement s = new StoredProcStatement("usp_cw_SearchSecurityByResource");

                s.Parameters.Add(new Parameter("p_re_res_no", resourceNo));
                s.Parameters.Add(new Parameter("p_max_records", maxRecords));

                IDbCommand cmd = s.Command;
                cmd.Connection = cnn;

                System.Data.Common.DbDataAdapter adp = SqlManager.CreateDataAdapter(cmd);

                adp.Fill(dt);
                return dt;
            }
            catch (SystemException ex)
            {
                throw new ServiceException("ClientAccess.SearchCWASecurityByResource Error:\n" + ex.Message, ex);
            }
            finally
            {
                if (cnn != null)
                    if (cnn.State.Equals(ConnectionState.Open))
                        cnn.Close();
            }
        }

        /// <summary>
        /// Works like the resource search but is keyed by matter number through p_matter_no.
        /// </summary>
        public ClientAccessDataSet.CWA_SecuritySearchDataTable SearchCWASecurityByMatter(int matter, int maxRecords)
        {
            IDbConnection cnn = null;

            ClientAccessDataSet.CWA_SecuritySearchDataTable dt = new ClientAccessDataSet.CWA_SecuritySearchDataTable();

            try
            {
                cnn = SqlManager.CreateConnection(true);

                StoredProcStatement s = new StoredProcStatement("usp_cw_SearchSecurityByMatter");

                s.Parameters.Add(new Parameter("p_matter_no", matter));
                s.Parameters.Add(new Parameter("p_max_records", maxRecords));

                IDbCommand cmd = s.Command;
                cmd.Connection = cnn;

                System.Data.Common.DbDataAdapter adp = SqlManager.CreateDataAdapter(cmd);

                adp.Fill(dt);
                return dt;
            }
            catch (SystemException ex)
            {
                throw new ServiceException("ClientAccess.SearchCWASecurityByMatter Error:\n" + ex.Message, ex);
            }
            finally
            {
                if (cnn != null)
                    if (cnn.State.Equals(ConnectionState.Open))
                        cnn.Close();
            }
        }

        /// <summary>
        /// Sends only the row limit, with no filter key.
        /// </summary>
        public ClientAccessDataSet.CWA_SecuritySearchDataTable SearchCWASecurityAll(int maxRecords)
        {
            IDbConnection cnn = null;

            ClientAccessDataSet.CWA_SecuritySearchDataTable dt = new ClientAccessDataSet.CWA_SecuritySearchDataTable();

            try
            {
                cnn = SqlManager.CreateConnection(true);

                StoredProcStatement s = new StoredProcStatement("usp_cw_SearchSecurityAll");

                s.Parameters.Add(new Parameter("p_max_records", maxRecords));

                IDbCommand cmd = s.Command;
                cmd.Connection = cnn;

                System.Data.Common.DbDataAdapter adp = SqlManager.CreateDataAdapter(cmd);

                adp.Fill(dt);
                return dt;
            }
            catch (SystemException ex)
            {
                throw new ServiceException("ClientAccess.SearchCWASecurityAll Error:\n" + ex.Message, ex);
            }
            finally
            {
                if (cnn != null)
                    if (cnn.State.Equals(ConnectionState.Open))
                        cnn.Close();
            }
        }
        #endregion

        #region Resource Matter Mapping

        /// <summary>
        /// Fills a standalone Resource_CWA_Matters table for one mapping id. The rows arrive
        /// Unchanged, so later edits mark them Modified and UpdateResourceMatterMapping will send
        /// them.
        /// </summary>
        public ClientAccessDataSet.Resource_CWA_MattersDataTable GetResourceMatterMappingByID(int mappingID)
        {
            IDbConnection cnn = null;

            ClientAccessDataSet.Resource_CWA_MattersDataTable dt = new ClientAccessDataSet.Resource_CWA_MattersDataTable();

            try
            {
                cnn = SqlManager.CreateConnection(true);

                StoredProcStatement s = new StoredProcStatement("usp_cw_cwam_GetByID");

                s.Parameters.Add(new Parameter("p_cwam_id", mappingID));

                IDbCommand cmd = s.Command;
                cmd.Connection = cnn;

                System.Data.Common.DbDataAdapter adp = SqlManager.CreateDataAdapter(cmd);

                adp.Fill(dt);
                return dt;
            }
            catch (SystemException ex)
            {
                throw new ServiceException("ClientAccess.GetResourceMatterMappingByID Error:\n" + ex.Message, ex);
            }
            finally
            {
                if (cnn != null)
                    if (cnn.State.Equals(ConnectionState.Open))
                        cnn.Close();
            }
        }

        /// <summary>
        /// Sends each Added or Modified mapping row to gsp_cw_cwam_Update inside one transaction.
        /// Rows in any other state, Deleted included, are skipped, so deletions go through
        /// DeleteResourceMatterMapping instead. A failing row rolls back all earlier rows.
        /// </summary>
        public void UpdateResourceMatterMapping(ClientAccessDataSet.Resource_CWA_MattersDataTable mappingTable, string userID)
        {
            IDbConnection cnn = null;
            IDbTransaction tran = null;
            try
            {
                cnn = SqlManager.CreateConnection(true);
                tran = cnn.BeginTransaction();

                foreach (ClientAccessDataSet.Resource_CWA_MattersRow row in mappingTable)
                {
                    string cmd = "";

                    switch (row.RowState)
                    {
                        case DataRowState.Added: cmd = "Add"; break;
                        case DataRowState.Modified: cmd = "Modify"; break;
                        default:
                            continue;
                    }

                    StoredProcStatement s = new StoredProcStatement("gsp_cw_cwam_Update");

                    s.Parameters.Add(new Parameter("p_action", cmd));
                    // Unlike UpdateClientAccess, Added rows are not stamped with the current time
                    // here: each row sends the cwam_act_date it already holds. The user always
                    // comes from userID.
                    s.Parameters.Add(new Parameter("p_cwam_act_date", row.cwam_act_date));
                    s.Parameters.Add(new Parameter("p_cwam_act_user", userID));

                    s.Parameters.Add(new Parameter("p_cwam_id"      , row.cwam_id));
                    s.Parameters.Add(new Parameter("p_cwam_matter"  , row.cwam_matter));
                    s.Parameters.Add(new Parameter("p_cwam_res_no"  , row.cwam_res_no));

                    IDbCommand c = s.Command;
                    c.Connection = tran.Connection;
                    c.Transaction = tran;
                    SqlManager.ExecuteNonQuery(c);
                }

                // Commit runs once after the loop, even when the table held no changed rows.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try { tran.Rollback(); }
                catch { };
                throw new ServiceException("Unable to update client web access resource matter mapping", ex);
            }
            finally
            {
                if (cnn != null)
                    if (cnn.State.Equals(ConnectionState.Open))
                        cnn.Close();
            }
        }

        /// <summary>
        /// Deletes one mapping for each DeleteRow inside a single transaction, using each row's own
        /// date and user rather than a user passed in by the caller. An empty table commits without
        /// making any call.
        /// </summary>
        public void DeleteResourceMatterMapping(DeleteDataSet dds)
        {
            IDbConnection cnn = null;
            IDbTransaction tran = null;

            try
            {
                cnn = SqlManager.CreateConnection(true);
                tran = cnn.BeginTransaction();

                foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
                {
                    StoredProcStatement s = new StoredProcStatement("gsp_cw_cwam_Delete");
                    s.Parameters.Add(new Parameter("p_action", "Delete"));
                    s.Parameters.Add(new Parameter("p_cwam_act_date", row.act_date));
                    s.Parameters.Add(new Parameter("p_cwam_act_user", row.act_user));

                    s.Parameters.Add(new Parameter("p_cwam_id", row.id));

                    IDbCommand c = s.Command;
                    c.Connection = tran.Connection;
                    c.Transaction = tran;
                    SqlManager.ExecuteNonQuery(c);
                }

                tran.Commit();
            }
            catch (SystemException ex)
            {
                // A failed rollback is ignored, so the caller sees the original error wrapped in
                // the ServiceException.
                try { tran.Rollback(); }
                catch { };
                throw new ServiceException("Unable to delete client web access resource matter mapping", ex);
            }
            finally
            {
                if (cnn != null)
                    if (cnn.State.Equals(ConnectionState.Open))
                        cnn.Close();
            }
        }
        #endregion
    }
}
