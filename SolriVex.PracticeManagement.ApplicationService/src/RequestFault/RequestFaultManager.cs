/*
 * Reads and writes request-fault records by calling named stored procedures. Each method builds a
 * StoredProcStatement, binds its parameters and runs it through SqlManager. Most methods open
 * their own connection and close it in a finally block. Queries fill a typed table of a new
 * RequestFaultDataSet, a FormsDataSet, a plain DataTable or a dictionary and return it, while
 * writes run the statement with no result set. Adds, updates and deletes go through overloads that
 * take an IDbTransaction, so their statements run on the caller's transaction. The class holds no
 * state between calls, and each catch handles only SystemException-derived failures, rethrowing
 * them as ServiceException.
 */
using SolriVex.Sql;
using SolriVex.Sql.Tokens;
using SolriVex.Sql.Statements;
using LMDataSets = SolriVex.PracticeManagement.DataSets;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Collections.Generic;
using ServiceException = SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException;

namespace SolriVex.PracticeManagement.ApplicationService.RequestFault
{
    /// <summary>
    /// Manages database Request Fault operations.
    /// </summary>
    public class RequestFaultManager : MarshalByRefObject
    {
        /// <summary>
        /// Defaults errorIfAbsent to true, which the four-argument overload sends to the procedure
        /// as "Y".
        /// </summary>
        public LMDataSets.RequestFaultDataSet GetRequestNo(int requestNo, bool clearClientReadFlag, string userId)
        {
            return GetRequestNo(requestNo, clearClientReadFlag, userId, true);
        }

        /// <summary>
        /// Fetches one request into the RequestFaultSearchByNo table of a new dataset. Both flags
        /// go to the procedure as the strings "Y" or "N", not as booleans; for example,
        /// clearClientReadFlag false is sent as "N". The statement is built before the try, so a
        /// failure while building it is not wrapped in ServiceException.
        /// </summary>
        public LMDataSets.RequestFaultDataSet GetRequestNo(int requestNo, bool clearClientReadFlag, string userId, bool errorIfAbsent)
        {
            IDbConnection connection = SqlManager.CreateConnection(true);
            LMDataSets.RequestFaultDataSet rfds = new LMDataSets.RequestFaultDataSet();

            StoredProcStatement statement = new StoredProcStatement("usp_rf_getRequestByNo");
            statement.Parameters.Add(new Parameter("p_request_no", requestNo));
            statement.Parameters.Add(new Parameter("p_user_id", userId));
            statement.Parameters.Add(new Parameter("p_clear_client_read_flag", clearClientReadFlag ? "Y" : "N"));
            statement.Parameters.Add(new Parameter("p_error_if_absent", errorIfAbsent ? "Y" : "N"));

            try
            {
                IDbCommand command = statement.Command;
                command.Connection = connection;
                DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
                // The adapter is the only user of the connection, and the finally below closes it
                // whether Fill succeeds or throws.
                dataAdapter.Fill(rfds.RequestFaultSearchByNo);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to retrieve request", ex);
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }

            return rfds;
        }

        /// <summary>
        /// Makes one GetRequestNo call per number, each on its own connection, and merges each
        /// result into one dataset. An empty list returns an empty dataset. A failure on any number
        /// throws out of the loop, so no partial result comes back.
        /// </summary>
        public LMDataSets.RequestFaultDataSet GetRequestNos(List<int> requestNos, string userId)
        {
            LMDataSets.RequestFaultDataSet rfds_all = new LMDataSets.RequestFaultDataSet();

            foreach (int requestNo in requestNos)
            {
                // clearClientReadFlag is fixed at false here, and the three-argument overload
                // sends errorIfAbsent as "Y".
                LMDataSets.RequestFaultDataSet rfds_one = GetRequestNo(requestNo, false, userId);

                rfds_all.Merge(rfds_one);
            }

            return rfds_all;
        }

        /// <summary>
		/// Get all costs posted against a request.
		/// </summary>
        public LMDataSets.RequestFaultDataSet GetCosts(int matterNo, int requestNo)
        {
            LMDataSets.RequestFaultDataSet ds = new LMDataSets.RequestFaultDataSet();

            IDbConnection connection = SqlManager.CreateConnection(true);

            try
            {
                StoredProcStatement statement = new StoredProcStatement("usp_rf_GetCosts");
                // The matter number is sent together with the request number, and usp_rf_GetCosts
                // decides how the two filter the Costs rows.
                statement.Parameters.Add(new Parameter("w_matter", matterNo));
                statement.Parameters.Add(new Parameter("w_request_no", requestNo));

                IDbCommand command = statement.Command;
                command.Connection = connection;
                DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
                dataAdapter.Fill(ds.Costs);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to retrieve costs for this request", ex);
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }

            return ds;
        }

        /// <summary>
        /// Opens a connection and transaction just for the one scalar lookup, then commits. If
        /// CreateConnection or BeginTransaction throws, tran is still null, so the Rollback call
        /// throws. The empty catch swallows that, and the caller still gets the ServiceException
        /// built from the first error.
        /// </summary>
        public string GetDefaultRequestContactEntityId(string clientId)
        {
            IDbConnection connection = null;
            IDbTransaction tran = null;

            try
            {
                connection = SqlManager.CreateConnection(true);
                tran = connection.BeginTransaction();

                string entityNumber = GetDefaultRequestContactEntityId(clientId, tran);

                tran.Commit();

                return entityNumber;
            }
            catch (SystemException ex)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }

                throw new ServiceException("Get Default Request Entity Id error", ex);
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }
        }

        /// <summary>
        /// Runs on the caller's transaction and on that transaction's connection, so it neither
        /// opens, commits nor closes anything; the caller owns both. The scalar result is cast to
        /// string, so the procedure's first column must hold a string.
        /// </summary>
        internal string GetDefaultRequestContactEntityId(string clientId, IDbTransaction tran)
        {
            StoredProcStatement statement = new StoredProcStatement("srvrf_rfdrei");
            statement.Parameters.Add(new Parameter("w_client_id", clientId));

            IDbCommand command = statement.Command;
            command.Connection = tran.Connection;
            command.Transaction = tran;

            return (string)SqlManager.ExecuteScalar(command);
        }

		/// <summary>
		/// Forwards every argument unchanged and adds int.MaxValue as maxRecords, the largest value
		/// the parameter can hold, so this overload sets no smaller cap.
		/// </summary>
		public LMDataSets.RequestFaultDataSet SearchRequestsForSolriVexUser(
            string action
            , string clientID
            , string wordsSearch
            , int requestNo
            , string releaseVersion
            , int status
            , DateTime statusDate
            , string module
            , string user
            , string product
            , string clientManager
            , int matter
            )
        {
            return SearchRequestsForSolriVexUser(
                action
                , clientID
                , wordsSearch
                , requestNo
                , releaseVersion
                , status
                , statusDate
                , module
                , user
                , product
                , clientManager
                , matter
                , int.MaxValue
                );
        }

        /// <summary>
        /// Searches by client into RequestFaultSearchByClient. Unlike GetRequestNo, ownRequestsOnly
        /// is bound as a bool, not converted to "Y"/"N". status and statusDate are value types, so
        /// they are always sent and never null.
        /// </summary>
        public LMDataSets.RequestFaultDataSet SearchRequestsByClient(
			string action
			, string clientID
			, string wordsSearch
			, int requestNo
			, string releaseVersion
			, int status
			, DateTime statusDate
			, string module
            , bool ownRequestsOnly
            )
		{
			LMDataSets.RequestFaultDataSet ds = new LMDataSets.RequestFaultDataSet();
			
			IDbConnection connection = SqlManager.CreateConnection(true);

			try
			{
				StoredProcStatement statement = new StoredProcStatement("usp_rf_SearchByClient");
				statement.Parameters.Add(new Parameter("p_action", action));
				statement.Parameters.Add(new Parameter("p_client", clientID));
				statement.Parameters.Add(new Parameter("p_search", wordsSearch));
				statement.Parameters.Add(new Parameter("p_request_no", requestNo));
				statement.Parameters.Add(new Parameter("p_version", releaseVersion));
				statement.Parameters.Add(new Parameter("p_status", status));
				statement.Parameters.Add(new Parameter("p_date", statusDate));
				statement.Parameters.Add(new Parameter("p_system", module));
				statement.Parameters.Add(new Parameter("p_own_requests_only", ownRequestsOnly));

				IDbCommand command = statement.Command;
				command.Connection = connection;
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(ds.RequestFaultSearchByClient);
			}
			catch (SystemException ex)
			{
				throw new ServiceException("Unable to retrieve requests by client", ex);
			}
			finally
			{
				if (connection != null)
					connection.Close();
			}

			return ds;
		}

        /// <summary>
        /// Sends all thirteen values to usp_rf_SearchBySolrivex and puts the rows in
        /// RequestFaultSearchBySolrivex. None of the arguments is checked here. Which ones filter
        /// the results for a given action is up to the procedure.
        /// </summary>
        public LMDataSets.RequestFaultDataSet SearchRequestsForSolriVexUser(
			string action,
			string clientID,
			string wordsSearch,
			int requestNo, 
			string releaseVersion,
			int status,
			DateTime statusDate,
			string module,
			string user, 
			string product, 
			string clientManager, 
			int matter,
            int maxRecords
            )
		{
			LMDataSets.RequestFaultDataSet ds = new LMDataSets.RequestFaultDataSet();
			
			IDbConnection connection = SqlManager.CreateConnection(true);

			try
			{
				StoredProcStatement statement = new StoredProcStatement("usp_rf_SearchBySolrivex");
				statement.Parameters.Add(new Parameter("p_action", action));
				statement.Parameters.Add(new Parameter("p_client", clientID));
				statement.Parameters.Add(new Parameter("p_search", wordsSearch));
				statement.Parameters.Add(new Parameter("p_request_no", requestNo));
				statement.Parameters.Add(new Parameter("p_version", releaseVersion));
				statement.Parameters.Add(new Parameter("p_status", status));
				statement.Parameters.Add(new Parameter("p_date", statusDate));
				statement.Parameters.Add(new Parameter("p_system", module));
				statement.Parameters.Add(new Parameter("p_user", user));
				statement.Parameters.Add(new Parameter("p_product", product));
				statement.Parameters.Add(new Parameter("p_client_manager", clientManager));
				statement.Parameters.Add(new Parameter("p_matter", matter));
                // maxRecords goes through as given; the twelve-argument overload supplies
                // int.MaxValue.
                statement.Parameters.Add(new Parameter("p_max_records", maxRecords));

				IDbCommand command = statement.Command;
				command.Connection = connection;
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(ds.RequestFaultSearchBySolrivex);
			}
			catch (SystemException ex)
			{
				throw new ServiceException("Unable to retrieve requests by SolriVexUser", ex);
			}
			finally
			{
				if (connection != null)
					connection.Close();
			}

			return ds;
		}

		/// <summary>
		/// Passes the status range as two integers without comparing them, so a reversed range such
		/// as 50 to 10 reaches the procedure exactly as given.
		/// </summary>
		public LMDataSets.RequestFaultDataSet SearchRequestsByStatusNumber(int statusFrom, int statusTo)
		{
			LMDataSets.RequestFaultDataSet ds = new LMDataSets.RequestFaultDataSet();
			
			IDbConnection connection = SqlManager.CreateConnection(true);

			try
			{
				StoredProcStatement statement = new StoredProcStatement("usp_rf_SearchByStatusNumber");

				statement.Parameters.Add(new Parameter("p_status_from", statusFrom));
				statement.Parameters.Add(new Parameter("p_status_to", statusTo));

				IDbCommand command = statement.Command;
				command.Connection = connection;
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				// Several searches fill the same RequestFaultSearchBySolrivex table. Their
				// procedures must therefore return columns that match that table.
				dataAdapter.Fill(ds.RequestFaultSearchBySolrivex);
			}
			catch (SystemException ex)
			{
				throw new ServiceException("Unable to retrieve requests by status number", ex);
			}
			finally
			{
				if (connection != null)
					connection.Close();
			}

			return ds;
		}

		/// <summary>
		/// Both booleans are bound as bools. The rows go into RequestFaultSearchBySolrivex, not a
		/// table named for users, so callers must read that table.
		/// </summary>
		public LMDataSets.RequestFaultDataSet SearchRequestByUser(string user, bool includeCompleted, bool includeRead)
		{
			LMDataSets.RequestFaultDataSet ds = new LMDataSets.RequestFaultDataSet();
			
			IDbConnection connection = SqlManager.CreateConnection(true);

			try
			{
				StoredProcStatement statement = new StoredProcStatement("usp_rf_SearchByUser");

				statement.Parameters.Add(new Parameter("p_user", user));
				statement.Parameters.Add(new Parameter("p_include_completed", includeCompleted));
				statement.Parameters.Add(new Parameter("p_include_read", includeRead));

				IDbCommand command = statement.Command;
				command.Connection = connection;
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(ds.RequestFaultSearchBySolrivex);
			}
			catch (SystemException ex)
			{
				throw new ServiceException("Unable to retrieve requests by user", ex);
			}
			finally
			{
				if (connection != null)
					connection.Close();
			}

			return ds;
		}

		/// <summary>
		/// documented is passed exactly as received. Any meaning given to its value is left to
		/// usp_rf_SearchByDocumented.
		/// </summary>
		public LMDataSets.RequestFaultDataSet SearchRequestByDocumented(string documented)
		{
			LMDataSets.RequestFaultDataSet ds = new LMDataSets.RequestFaultDataSet();
			
			IDbConnection connection = SqlManager.CreateConnection(true);

			try
			{
				StoredProcStatement statement = new StoredProcStatement("usp_rf_SearchByDocumented");

				statement.Parameters.Add(new Parameter("p_documented", documented));

				IDbCommand command = statement.Command;
				command.Connection = connection;
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(ds.RequestFaultSearchBySolrivex);
			}
			catch (SystemException ex)
			{
				throw new ServiceException("Unable to retrieve requests by documentation status", ex);
			}
			finally
			{
				if (connection != null)
					connection.Close();
			}

			return ds;
		}

		/// <summary>
		/// Passes the code name unchanged. Results again land in RequestFaultSearchBySolrivex, so
		/// the returned columns must match that table.
		/// </summary>
		public LMDataSets.RequestFaultDataSet SearchRequestByReleasedCodeName(string codename)
		{
			LMDataSets.RequestFaultDataSet ds = new LMDataSets.RequestFaultDataSet();
			
			IDbConnection connection = SqlManager.CreateConnection(true);

			try
			{
				StoredProcStatement statement = new StoredProcStatement("usp_rf_SearchByReleaseCodeName");

				statement.Parameters.Add(new Parameter("p_codename", codename));

				IDbCommand command = statement.Command;
				command.Connection = connection;
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(ds.RequestFaultSearchBySolrivex);
			}
			catch (SystemException ex)
			{
				throw new ServiceException("Unable to retrieve requests by release code name", ex);
			}
			finally
			{
				if (connection != null)
					connection.Close();
			}

			return ds;
		}

		/// <summary>
		/// Posts one cost entry to a request through srvrf_rfwbu in a single call, with no
		/// transaction opened here. The values come in numbered pairs (expense type, units, amount)
		/// plus a single actual cost. All of them are sent as given, zeros included, and nothing is
		/// returned.
		/// </summary>
		public void SaveRequestCosts(
			string user,
			int	requestNo,
			string expType1,
			string expType2,
			decimal units1,
			decimal units2,
			decimal amount1,
			decimal amount2,
			decimal actCost1,
			DateTime costingDate,
			decimal workValue,
			string jrnNo,
			string chargeable
			)
		{
			IDbConnection connection = SqlManager.CreateConnection(true);

			try
			{
				StoredProcStatement statement = new StoredProcStatement("srvrf_rfwbu");
				statement.Parameters.Add(new Parameter("w_login_user", user));
				statement.Parameters.Add(new Parameter("w_rf_request_no", requestNo));
				statement.Parameters.Add(new Parameter("w_mct_exp_type1", expType1));
				statement.Parameters.Add(new Parameter("w_mct_exp_type2", expType2));
				statement.Parameters.Add(new Parameter("w_mct_units1", units1));
				statement.Parameters.Add(new Parameter("w_mct_units2", units2));
				statement.Parameters.Add(new Parameter("w_mct_amount1", amount1));
				statement.Parameters.Add(new Parameter("w_mct_amount2", amount2));
				statement.Parameters.Add(new Parameter("w_mct_act_cost1", actCost1));
				statement.Parameters.Add(new Parameter("w_mct_date", costingDate));
				statement.Parameters.Add(new Parameter("w_mct_work_value", workValue));
				statement.Parameters.Add(new Parameter("w_mct_jrnl_no", jrnNo));
                statement.Parameters.Add(new Parameter("w_rf_chargeable", chargeable));

				IDbCommand command = statement.Command;
				command.Connection = connection;
				SqlManager.ExecuteNonQuery(command);
			}
			catch (SystemException ex)
			{
				throw new ServiceException("Unable to post cost to Request", ex);
			}
			finally
			{
				// This finally closes the connection without the null check that the query methods
				// make.
				connection.Close();
			}
		}

		/// <summary>
		/// Adds a request only when RequestFaultSearchByNo holds exactly one row. With zero or
		/// several rows, nothing is written and 0 is returned, so 0 means nothing was added. The
		/// new number comes from ParametersManager's "RF" sequence and is written into row 0 of the
		/// caller's dataset before the save. That row therefore keeps the number even if the save
		/// then fails.
		/// </summary>
		public int AddRequestFault(LMDataSets.RequestFaultDataSet ds, string userID)
		{
			SolriVex.PracticeManagement.ApplicationService.Parameters.ParametersManager pm = new SolriVex.PracticeManagement.ApplicationService.Parameters.ParametersManager();

			int requestNo = 0;

			IDbConnection connection = null;
			IDbTransaction tran = null;

			try
			{
				if (ds.RequestFaultSearchByNo.Rows.Count == 1)
				{
					connection = SqlManager.CreateConnection(true);
					tran = connection.BeginTransaction();

					requestNo = pm.GetNextSequenceNumber("RF");
					// Assigning rf_request_no turns an Unchanged row into a Modified one, which is
					// then written with action "Modify". A row the caller added stays Added and is
					// written with "Add".
					ds.RequestFaultSearchByNo[0].rf_request_no = requestNo;

					// This calls the public overload, which opens its own connection and
					// transaction and commits them itself. The tran begun above is not passed in,
					// and no statement runs on it before its commit.
					UpdateRequestFaultByRequestNo(ds, userID);

					tran.Commit();
				}
			}
			catch (SystemException ex)
			{
				try
				{
					if (tran != null)
						tran.Rollback();
				}
				catch
				{

				}

				throw new ServiceException("Unable to add Request Fault", ex);
			}
			finally
			{
				// When the row count was not exactly one, connection is still null here. Otherwise
				// it is closed only while still open.
				if (connection != null)
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}

			return requestNo;
		}

		/// <summary>
		/// Wraps the row writes in one transaction. Either every Added or Modified row in
		/// RequestFaultSearchByNo is saved, or a SystemException rolls back the writes made so far.
		/// If the connection or transaction could not be created, the Rollback call fails and its
		/// exception is swallowed.
		/// </summary>
		public void UpdateRequestFaultByRequestNo(LMDataSets.RequestFaultDataSet ds, string userID)
		{
			IDbConnection connection = null;
			IDbTransaction tran = null;

			try
			{
				connection = SqlManager.CreateConnection(true);
				tran = connection.BeginTransaction();

				UpdateRequestFaultByRequestNo(ds, userID, tran);

				tran.Commit();
			}
			catch (SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{

				}

				throw new ServiceException("Unable to update Request Fault", ex);
			}
			finally
			{
				if (connection != null)
					if (connection.State.Equals(ConnectionState.Open))
						connection.Close();
			}
		}

		/// <summary>
		/// Sends each Added row to gsp_rf_rf_Update with action "Add" and each Modified row with
		/// "Modify". Unchanged and Deleted rows hit the continue before any field is read, which
		/// also avoids reading values of deleted rows. AcceptChanges is not called here, so saving
		/// the same dataset again sends the same rows again.
		/// </summary>
		private void UpdateRequestFaultByRequestNo(LMDataSets.RequestFaultDataSet ds, string userID, IDbTransaction tran)
		{
			foreach (LMDataSets.RequestFaultDataSet.RequestFaultSearchByNoRow r in ds.RequestFaultSearchByNo.Rows)
			{
				string dataStateChanged = "";

				switch (r.RowState)
				{
					case DataRowState.Added:
						dataStateChanged = "Add"; break;

					case DataRowState.Modified:
						dataStateChanged = "Modify"; break;

					default:
						continue;
				}

				StoredProcStatement statement = new StoredProcStatement("gsp_rf_rf_Update");
				statement.Parameters.Add(new Parameter("p_action", dataStateChanged));
				statement.Parameters.Add(new Parameter("p_rf_act_date", r.rf_act_date));
				// The acting user is the userID argument, while the action date comes from the row
				// itself.
				statement.Parameters.Add(new Parameter("p_rf_act_user", userID));
				statement.Parameters.Add(new Parameter("p_rf_action", r.rf_action));
				statement.Parameters.Add(new Parameter("p_rf_assigned_to", r.rf_assigned_to));

				// Only five columns are checked for null and sent as DBNull: billed date, TA
				// approval date, estimate date, requested-by and admin notes. Every other column
				// is read straight through its typed accessor.
				if (r.Isrf_billed_dateNull())
					statement.Parameters.Add(new Parameter("p_rf_billed_date", DBNull.Value));
				else
					statement.Parameters.Add(new Parameter("p_rf_billed_date", r.rf_billed_date));

			    statement.Parameters.Add(new Parameter("p_rf_chargeable", r.rf_chargeable));
				statement.Parameters.Add(new Parameter("p_rf_client", r.rf_client));
				statement.Parameters.Add(new Parameter("p_rf_client_read_flag", r.rf_client_read_flag));
				statement.Parameters.Add(new Parameter("p_rf_contact", r.rf_contact));
				statement.Parameters.Add(new Parameter("p_rf_cost", r.rf_cost));
				statement.Parameters.Add(new Parameter("p_rf_date", r.rf_date));

				if (r.Isrf_date_ta_approvedNull())
					statement.Parameters.Add(new Parameter("p_rf_date_ta_approved", DBNull.Value));
				else
					statement.Parameters.Add(new Parameter("p_rf_date_ta_approved", r.rf_date_ta_approved));

				statement.Parameters.Add(new Parameter("p_rf_details", r.rf_details));
				statement.Parameters.Add(new Parameter("p_rf_email_address", r.rf_email_address));

				if (r.Isrf_est_dateNull())
					statement.Parameters.Add(new Parameter("p_rf_est_date", DBNull.Value));
				else
					statement.Parameters.Add(new Parameter("p_rf_est_date", r.rf_est_date));

				statement.Parameters.Add(new Parameter("p_rf_phone_no", r.rf_phone_no));
				statement.Parameters.Add(new Parameter("p_rf_priority", r.rf_priority));
				statement.Parameters.Add(new Parameter("p_rf_read_flag", r.rf_read_flag));
				statement.Parameters.Add(new Parameter("p_rf_release_as", r.rf_release_as));
				statement.Parameters.Add(new Parameter("p_rf_remarks", r.rf_remarks));

				if (r.Isrf_req_byNull())
					statement.Parameters.Add(new Parameter("p_rf_req_by", DBNull.Value));
				else
					statement.Parameters.Add(new Parameter("p_rf_req_by", r.rf_req_by));

				// On an Add, this is whatever the row holds. AddRequestFault fills it from the
				// sequence first, but a direct call sends the row's existing value.
				statement.Parameters.Add(new Parameter("p_rf_request_no", r.rf_request_no));
				statement.Parameters.Add(new Parameter("p_rf_status", r.rf_status));
				statement.Parameters.Add(new Parameter("p_rf_status_date", r.rf_status_date));
				statement.Parameters.Add(new Parameter("p_rf_system", r.rf_system));
				statement.Parameters.Add(new Parameter("p_rf_taken_by", r.rf_taken_by));
				statement.Parameters.Add(new Parameter("p_rf_type", r.rf_type));
				statement.Parameters.Add(new Parameter("p_rf_version", r.rf_version));
				statement.Parameters.Add(new Parameter("p_rf_user_read_flag", r.rf_user_read_flag));
				statement.Parameters.Add(new Parameter("p_rf_documented", r.rf_documented));
				statement.Parameters.Add(new Parameter("p_rf_developer_notes", r.rf_developer_notes));
				statement.Parameters.Add(new Parameter("p_rf_private", r.rf_private));
				statement.Parameters.Add(new Parameter("p_rf_include_in_release_notes", r.rf_include_in_release_notes));
				statement.Parameters.Add(new Parameter("p_rf_matter", r.rf_matter));
				statement.Parameters.Add(new Parameter("p_rf_est_dis", r.rf_est_dis));
                statement.Parameters.Add(new Parameter("p_rf_dev_estimate", r.rf_dev_estimate));
                statement.Parameters.Add(new Parameter("p_rf_dev_high_risk", r.rf_dev_high_risk));
                statement.Parameters.Add(new Parameter("p_rf_dev_status", r.rf_dev_status));

				if (r.Isrf_admin_notesNull())
					statement.Parameters.Add(new Parameter("p_rf_admin_notes", DBNull.Value));
				else
					statement.Parameters.Add(new Parameter("p_rf_admin_notes", r.rf_admin_notes));

				IDbCommand command = statement.Command;
				// Taking the connection from the transaction puts every row's statement in the
				// single transaction the public overload opened.
				command.Connection = tran.Connection;
				command.Transaction = tran;
				SqlManager.ExecuteNonQuery(command);
			}
		}

		/// <summary>
		/// Deletes several requests in one transaction. First it reads each request through
		/// GetRequestNo, which uses its own connection outside this transaction and sends
		/// errorIfAbsent as "Y". It copies each request's rf_act_date into a DeleteDataSet row and
		/// leaves out requests that return no row. Then DeleteRequest sends all collected rows on
		/// the transaction, and they are committed together.
		/// </summary>
		public void DeleteRequests(List<int> requests, string user)
		{
			IDbConnection connection = SqlManager.CreateConnection(true);
			IDbTransaction tran = null;

			LMDataSets.DeleteDataSet dds = new LMDataSets.DeleteDataSet();

			try
			{
				tran = connection.BeginTransaction();

				foreach (int requestNo in requests)
				{
					LMDataSets.RequestFaultDataSet rfds = GetRequestNo(requestNo, false, user);

					if (rfds.RequestFaultSearchByNo.Rows.Count > 0)
					{
						LMDataSets.DeleteDataSet.DeleteRow r = dds.Delete.NewDeleteRow();

						r.id = requestNo;
						// The act date just read is passed to the delete procedure along with the
						// request number and the acting user.
						r.act_date = rfds.RequestFaultSearchByNo[0].rf_act_date;
						r.act_user = user;

						dds.Delete.AddDeleteRow(r);
					}

				}

				// With an empty list, or no rows found, DeleteRequest runs nothing and an empty
				// transaction is committed.
				DeleteRequest(dds, tran);
				tran.Commit();
			}
			catch (SystemException ex)
			{
				// Rollback the transaction.
				try
				{
					// tran is null only if BeginTransaction threw. The NullReferenceException that
					// follows is caught by the empty catch as well.
					tran.Rollback();
				}
				catch
				{
					// swallow this exception because it might mask the original exception
				}

				throw new ServiceException("Unable to delete request", ex);
			}
			finally
			{
				if (connection.State.Equals(ConnectionState.Open))
					connection.Close();
			}
		}

		/// <summary>
		/// Makes one gsp_rf_rf_Delete call per DeleteRow, each with action "Delete", on the
		/// caller's transaction. The caller decides whether to commit or roll back.
		/// </summary>
		internal void DeleteRequest(LMDataSets.DeleteDataSet dds, IDbTransaction tran)
		{
			foreach (LMDataSets.DeleteDataSet.DeleteRow r in dds.Delete.Rows)
			{
				StoredProcStatement statement = new StoredProcStatement("gsp_rf_rf_Delete");
				statement.Parameters.Add(new Parameter("p_action", "Delete"));
				statement.Parameters.Add(new Parameter("p_rf_act_date", r.act_date));
				statement.Parameters.Add(new Parameter("p_rf_act_user", r.act_user));
				statement.Parameters.Add(new Parameter("p_rf_request_no", r.id));

				IDbCommand command = statement.Command;
				command.Transaction = tran;
				command.Connection = tran.Connection;
				SqlManager.ExecuteNonQuery(command);
			}
		}

		/// <summary>
		/// requests is a single string passed whole as w_list, so any splitting into request
		/// numbers happens in srvrf_rf_print_reg. The rows fill FormData of a new FormsDataSet.
		/// </summary>
		public LMDataSets.FormsDataSet GetRequestsForPrinting(string requests)
		{
			LMDataSets.FormsDataSet fds = new LMDataSets.FormsDataSet();
			IDbConnection connection = SqlManager.CreateConnection(true);

			try
			{
				StoredProcStatement statement = new StoredProcStatement("srvrf_rf_print_reg");
				statement.Parameters.Add(new Parameter("w_list", requests));

				IDbCommand command = statement.Command;
				command.Connection = connection;
                DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(fds.FormData);
			}
			catch (SystemException ex)
			{
				throw new ServiceException("Unable to retrieve request", ex);
			}
			finally
			{
				if (connection != null)
					connection.Close();
			}

			return fds;
		}

		/// <summary>
		/// Bills one request through srvrf_rfbill, returns the procedure's message and puts the
		/// bill number in refNo. Both start as empty strings and are filled only when the result
		/// has exactly one row. So zero or several rows give "" for both, with no error.
		/// </summary>
		public string BillRequest(int matter, string billEntity, string print, string feeNarrative, string chargeable, decimal cost, 
			int requestNo, DateTime ybd, int pno, string userID, string jrnlNo, string assignedUser, out string refNo)
		{
			DataTable dtBill = new DataTable();
			refNo = "";
			string message = "";

			IDbConnection connection = SqlManager.CreateConnection(true);

			try
			{
				StoredProcStatement statement = new StoredProcStatement("srvrf_rfbill");
				statement.Parameters.Add(new Parameter("w_login_user", userID));
				statement.Parameters.Add(new Parameter("w_cma_matter", matter));
				statement.Parameters.Add(new Parameter("w_bill_entity", billEntity));
				statement.Parameters.Add(new Parameter("w_print", print));
				statement.Parameters.Add(new Parameter("w_fee_nar", feeNarrative));

				// Only the first character of chargeable is sent, so "Yes" becomes "Y". An empty
				// string makes Substring throw ArgumentOutOfRangeException and a null gives
				// NullReferenceException, and both are rethrown as ServiceException.
				statement.Parameters.Add(new Parameter("w_chargeable", chargeable.Substring(0, 1)));
				statement.Parameters.Add(new Parameter("w_cost", cost));
				statement.Parameters.Add(new Parameter("w_ybd", ybd));
			 
				statement.Parameters.Add(new Parameter("w_pno", pno));
				statement.Parameters.Add(new Parameter("w_request_no", requestNo));
				statement.Parameters.Add(new Parameter("w_mct_jrnl_no", jrnlNo));
				statement.Parameters.Add(new Parameter("w_mc_ppl", assignedUser));

				IDbCommand command = statement.Command;
				command.Connection = connection;
				DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
				dataAdapter.Fill(dtBill);

				if (dtBill.Rows.Count == 1)
				{
					// After the check above, this loop runs exactly once. The columns are read by
					// name, so a missing "Bill No" or "Message" column throws ArgumentException,
					// which is also wrapped.
					foreach (DataRow r in dtBill.Rows)
					{
						refNo = r["Bill No"].ToString();
						message = r["Message"].ToString();
					}
				}
			}
			catch (SystemException ex)
			{
				throw new ServiceException("Unable to bill request", ex);
			}
			finally
			{
				if (connection != null)
					connection.Close();
			}

			return message;
		}

        /// <summary>
        /// Retrieves a collection of codenames set to the due dates for the releases.
        /// </summary>
        public Dictionary<string, DateTime?> GetReleaseCodeNames()
        {
            Dictionary<string, DateTime?> codeNames = new Dictionary<string, DateTime?>();

            IDbConnection connection = SqlManager.CreateConnection(true);

            try
            {
                // Unlike the other queries, this reads through ExecuteReader directly rather than
                // a data adapter. The using block disposes the reader before the finally closes
                // the connection.
                StoredProcStatement statement = new StoredProcStatement("usp_rf_GetReleaseCodeNames");

                IDbCommand command = statement.Command;
                command.Connection = connection;

                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Column 0 is the key and column 1 the due date, and a null date becomes a
                        // DateTime? with no value. A code name returned twice makes Dictionary.Add
                        // throw ArgumentException, which ends the read and comes back as
                        // ServiceException.
                        codeNames.Add(reader.GetString(0), reader.IsDBNull(1) ? new DateTime?() : reader.GetDateTime(1));
                    }
                }
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to get release code names", ex);
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }

            return codeNames;
        }
    }
}
