/*
 * Loads, saves and deletes user-defined query definitions and their prompt parameters through
 * stored procedures, and runs caller-supplied SQL text to fill data sets, return a single count,
 * or run in a background task. Read methods each open a connection through SqlManager and fill one
 * QueryDataset table with a data adapter. Write methods pair a public wrapper, which opens a
 * connection and transaction, commits, or rolls back and wraps the error in ServiceException, with
 * an internal overload that does the work on the transaction it is given. Background runs are
 * tracked by id in a static dictionary shared by every instance: a caller starts one with
 * RunQueryInServerThread and then polls IsQueryThreadComplete with the returned id.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using SolriVex.Common;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using NLog;

namespace SolriVex.PracticeManagement.ApplicationService.Query
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets callers in another application domain use an instance
    /// through a proxy instead of receiving a serialized copy.
    /// </summary>
    public class QueryManager : MarshalByRefObject
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so tasks started through one instance can be polled through another. Entries are
        /// added by RunQueryInServerThread, and the only removal here is the callback that
        /// IsQueryThreadComplete hands to TaskHelper.CheckTaskResult.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Task<bool>> _backgroundTasks = new ConcurrentDictionary<string, Task<bool>>();

        public QueryDataset GetUserDefinedQueries(int[] qp_ids)
        {
            QueryDataset ds = new QueryDataset();

            // Joins the ids with commas, adding one after every element but the last: {3, 7, 12}
            // becomes "3,7,12". An empty array sends an empty string.
            string ids = "";
            for (int i = 0; i < qp_ids.Length; i++)
            {
                ids += qp_ids[i].ToString();
                if (i != qp_ids.Length - 1)
                {
	                ids += ",";
                }
            }

            // The whole id list goes to the procedure as one string parameter.
            StoredProcStatement sp = new StoredProcStatement("usp_sys_qp_GetQueryRecordsByIDs");
            sp.Parameters.Add(new Parameter("p_qp_ids", ids));

            // The using block disposes the connection once the adapter has filled the UserQuery
            // table. No other table is filled here.
            using (IDbConnection conn = SqlManager.CreateConnection())
            {
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.UserQuery);
            }

            return ds;
        }

        public QueryDataset GetUserDefinedQueries(string[] qp_proc_nos)
        {
            QueryDataset ds = new QueryDataset();

            string qNos = "";
            // Same joining as the id overload. Calling ToString on a null element throws
            // NullReferenceException before any database call is made.
            for (int i = 0; i < qp_proc_nos.Length; i++)
            {
                qNos += qp_proc_nos[i].ToString();
                if (i != qp_proc_nos.Length - 1)
                {
                    qNos += ",";
                }
            }

            StoredProcStatement sp = new StoredProcStatement("usp_sys_qp_GetQueryRecordsByProcNos");
            sp.Parameters.Add(new Parameter("p_qp_proc_nos", qNos));

            using (IDbConnection conn = SqlManager.CreateConnection())
            {
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.UserQuery);
            }

            return ds;
        }

        public QueryDataset GetUserDefinedQueriesParameters(string[] pp_prg_codes)
        {
            QueryDataset ds = new QueryDataset();

            string qNos = "";
            // Elements are appended directly, so a null code adds nothing and leaves adjacent
            // commas: {"A", null, "B"} becomes "A,,B".
            for (int i = 0; i < pp_prg_codes.Length; i++)
            {
                qNos += pp_prg_codes[i];
                if (i != pp_prg_codes.Length - 1)
                {
                    qNos += ",";
                }
            }

            StoredProcStatement sp = new StoredProcStatement("usp_sys_pp_GetQueryParametersByCodes");
            sp.Parameters.Add(new Parameter("p_pp_prg_codes", qNos));

            using (IDbConnection conn = SqlManager.CreateConnection())
            {
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.QueryParameters);
            }

            return ds;
        }

        /// <summary>
        /// Runs both reads of GetQueryProcRecord in one transaction, so the query row and its
        /// parameters come from a consistent view.
        /// </summary>
        public QueryDataset GetUserDefinedQuery(int qp_id)
        {
            QueryDataset ds = new QueryDataset();
            IDbConnection conn = null;
            IDbTransaction transaction = null;
			
			try
			{
				conn = SqlManager.CreateConnection();
				// The connection from CreateConnection is used directly for BeginTransaction, so
				// it must come back already open.
				transaction = conn.BeginTransaction();
				ds = GetQueryProcRecord(qp_id, transaction);
				transaction.Commit();
			}
			catch (System.SystemException e)
			{
				try
				{
                    // If CreateConnection or BeginTransaction threw, transaction is still null.
                    // Rollback then throws NullReferenceException, and the empty catch swallows it
                    // so the ServiceException below keeps the original error as its inner
                    // exception.
                    transaction.Rollback();
                }
                catch { }

                throw new ServiceException("Get query error", e);
            }
            finally
            {
                // The connection is closed only when it is still open, so a failure during
                // creation or an earlier close does not raise a second exception from finally.
                if (conn != null)
                {
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }
			
			return ds;
        }

        /// <summary>
        /// Performs a two-step read on the caller's transaction. The query record is read first;
        /// its qp_proc_no then selects the parameter rows. When no record matches qp_id,
        /// QueryParameters stays empty and no second call is made.
        /// </summary>
        internal QueryDataset GetQueryProcRecord(int qp_id, IDbTransaction tran)
        {
            QueryDataset ds = new QueryDataset();

            StoredProcStatement sp = new StoredProcStatement("usp_sys_qp_GetQueryRecord");
            sp.Parameters.Add(new Parameter("p_qp_id", qp_id));
            IDbCommand cmd = sp.Command;
            // ADO.NET providers such as SqlClient reject a command on a connection with a pending
            // local transaction unless the command's Transaction is set. Both properties are
            // therefore assigned from tran.
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;

            DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
            da.Fill(ds.UserQuery);

            if (ds.UserQuery.Rows.Count > 0)
            {
                sp = new StoredProcStatement("usp_sys_pp_GetQueryParameters");
                // Only the first returned record is used to look up parameters. Any further rows
                // in UserQuery get no parameter lookup.
                sp.Parameters.Add(new Parameter("p_pp_prg_code", ds.UserQuery[0].qp_proc_no));
                cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;

                da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.QueryParameters);
            }

            return ds;
        }

        /// <summary>
        /// Runs a statement built by the caller on its own connection, with no transaction, and
        /// fills only UserQuery. Provider errors that are SystemExceptions come back wrapped as
        /// "Query search error".
        /// </summary>
        private QueryDataset ExecuteQuerySearch(StoredProcStatement sp)
        {
            QueryDataset ds = new QueryDataset();
            IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection();
				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.UserQuery);
			}
            catch (System.SystemException e)
            {
				throw new ServiceException("Query search error", e);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}

            return ds;
        }

        public QueryDataset SearchQueryRecords()
        {
            // The procedure takes no parameters, so this returns whatever full record list it
            // produces.
            StoredProcStatement sp = new StoredProcStatement("usp_sys_qp_SearchQueryRecords");
            return ExecuteQuerySearch(sp);
        }

        public string RunQueryInServerThread(string query)
        {
            // The "s" format gives a sortable timestamp such as yyyy-MM-ddTHH:mm:ss. The appended
            // GUID keeps ids unique when two tasks start in the same second.
            string taskId = DateTime.Now.ToString("s") + " " + Guid.NewGuid();

            // LongRunning hints to the scheduler to use a dedicated thread rather than a pool
            // thread. The DataSet produced by RunQuery is discarded: the task's true result only
            // marks success, and an exception stays inside the task.
            var task = Task<bool>.Factory.StartNew(
                () =>
                {
                    RunQuery(query);
                    return true;
                },
                TaskCreationOptions.LongRunning);

            // The result of TryAdd is ignored. A collision would need a repeated GUID, in which
            // case the task would run untracked.
            _backgroundTasks.TryAdd(taskId, task);

            return taskId;
        }

        public bool IsQueryThreadComplete(string taskId)
        {
            // The indexer throws KeyNotFoundException for an unknown id, or for one already
            // removed. TaskHelper.CheckTaskResult decides how the task state maps to the returned
            // bool and when the removal callback runs.
            return TaskHelper.CheckTaskResult(_backgroundTasks[taskId], () => _backgroundTasks.TryRemove(taskId, out Task<bool> _));
        }

        public DataSet RunQuery(string Query)
        {
            // The full SQL text is logged at Trace level before execution. The export variant
            // below does not log.
            _logger.Trace("RunQuery: " + Query);
            var ds = new DataSet();
            // An untyped DataSet gets one table per result set returned by the SQL.
            RunQuery(Query, da => da.Fill(ds), "Unable to obtain query record.");
            return ds;
        }

        public FormsDataSet RunFormQuery(string Query)
        {
            var ds = new FormsDataSet();
            // Only the FormData table of the typed set is filled, so the query's columns must suit
            // that table.
            RunQuery(Query, da => da.Fill(ds.FormData), "Unable to obtain query record.");
            return ds;
        }

        /// <summary>
        /// Behaves like RunQuery without the trace log, and uses its own error message.
        /// </summary>
        public DataSet RunExportQuery(string Query)
        {
            var ds = new DataSet();
            RunQuery(Query, da => da.Fill(ds), "Unable to obtain data for export.");
            return ds;
        }

        /// <summary>
        /// Shared by the three public RunQuery variants. The text is executed exactly as given, as
        /// CommandType.Text. The delegate decides which table or tables receive the rows, and the
        /// caller's message labels any SystemException raised during connection, command or fill.
        /// </summary>
        private void RunQuery(string Query, Action<DbDataAdapter> dataFillFunc, string exceptionMessageOnError)
        {
            IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection();
				IDbCommand cmd = SqlManager.CreateDBCommand();
				cmd.CommandText = Query;
				cmd.Connection = conn;
				cmd.CommandType = CommandType.Text;
				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				dataFillFunc(da);
			}
			catch (SystemException e)
			{
				throw new ServiceException(exceptionMessageOnError, e);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}

        /// <summary>
        /// Expects exactly one row with exactly one integer column, as in SELECT COUNT(*) FROM t,
        /// which returns, say, 42. Zero rows, two rows, or zero or several columns each raise a
        /// ServiceException naming the problem.
        /// </summary>
        public int RunQueryCount(string query)
        {
            IDbConnection conn = null;
            IDataReader reader = null;

            try
            {
                conn = SqlManager.CreateConnection();
                IDbCommand cmd = SqlManager.CreateDBCommand();
                cmd.CommandText = query;
                cmd.Connection = conn;
                cmd.CommandType = CommandType.Text;
                // The reader is closed before the connection in finally.
                reader = SqlManager.ExecuteReader(cmd);

                if (reader.Read())
                {
                    if (reader.FieldCount == 0)
                    {
                        throw new ServiceException("No columns returned");
                    }
                    if (reader.FieldCount > 1)
                    {
                        throw new ServiceException("More than one column returned");
                    }
                    int count = reader.GetInt32(0);

                    // A second successful Read means more than one row, so the check is made after
                    // reading the value.
                    if (reader.Read())
                    {
                        throw new ServiceException("More than one row returned");
                }

                    return count;
                }

                throw new ServiceException("No rows returned");
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to obtain count", e);
            }
            finally
            {
                if (reader != null)
                { 
                    reader.Dispose(); 
                }

                if (conn != null)
                {
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the qp_id reported by the internal overload, or 0 if it processed no query rows.
        /// Any failure rolls back every query and parameter write made in the call.
        /// </summary>
        public int UpdateQuery(QueryDataset dsQuery)
        {
            int qp_id = 0;
            IDbConnection conn = null;
            IDbTransaction transaction = null;
            
			try
			{
				conn = SqlManager.CreateConnection();
				transaction = conn.BeginTransaction();
                qp_id = UpdateQuery(dsQuery, transaction);
				transaction.Commit();
			}
            catch (System.SystemException e)
            {
				try
				{
                    transaction.Rollback();
                }
                catch { }

                throw new ServiceException("Unable to update query record", e);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }
			
			return qp_id;
        }

        /// <summary>
        /// Saves pending query rows and then parameter rows on the caller's transaction. Each Added
        /// or Modified UserQuery row calls gsp_sys_qp_Update with action "Add" or "Modify".
        /// Unchanged, Deleted and Detached rows fall to default and are skipped by continue.
        /// </summary>
        internal int UpdateQuery(QueryDataset dsQuery, IDbTransaction tran)
        {
            IDbCommand cmd = null;
            StoredProcStatement sp = null;
            string action = "";
            int qp_id = 0;

            foreach (var dr in dsQuery.UserQuery)
            {
                switch (dr.RowState)
                {
                    case DataRowState.Added:
                        action = "Add";
                        break;
                    case DataRowState.Modified:
                        action = "Modify";
                        break;
                    default:
                        continue;
                }

                sp = new StoredProcStatement("gsp_sys_qp_Update");
                sp.Parameters.Add(new Parameter("p_action", action));
                sp.Parameters.Add(new Parameter("p_qp_act_date", dr.qp_act_date));
                sp.Parameters.Add(new Parameter("p_qp_act_user", dr.qp_act_user));
                sp.Parameters.Add(new Parameter("p_qp_auto_height", dr.qp_auto_height));
                sp.Parameters.Add(new Parameter("p_qp_description", dr.qp_description));
                sp.Parameters.Add(new Parameter("p_qp_format_data", dr.qp_format_data));
                sp.Parameters.Add(new Parameter("p_qp_group", dr.qp_group));
                // qp_id is InputOutput, so the procedure can return an id to the caller through
                // the same parameter.
                sp.Parameters.Add(new Parameter("p_qp_id", dr.qp_id, ParameterDirection.InputOutput));
                sp.Parameters.Add(new Parameter("p_qp_menu", dr.qp_menu));
                sp.Parameters.Add(new Parameter("p_qp_options", dr.qp_options));
                sp.Parameters.Add(new Parameter("p_qp_password", dr.qp_password));
                sp.Parameters.Add(new Parameter("p_qp_proc_no", dr.qp_proc_no));
                sp.Parameters.Add(new Parameter("p_qp_prompt_parameters", dr.qp_prompt_parameters));
                sp.Parameters.Add(new Parameter("p_qp_sql", dr.qp_sql));
                sp.Parameters.Add(new Parameter("p_qp_title", dr.qp_title));
                sp.Parameters.Add(new Parameter("p_qp_menu_header", dr.qp_menu_header));
                sp.Parameters.Add(new Parameter("p_qp_website_view", dr.qp_website_view));
                sp.Parameters.Add(new Parameter("p_qp_powerBi_navigation_view", dr.qp_powerBi_navigation_view));
                cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;

                SqlManager.ExecuteNonQuery(cmd);

                IDataParameter qp_id_param = (IDataParameter)cmd.Parameters["@p_qp_id"];

                // A DBNull result leaves qp_id as it was. With several rows, the method returns
                // the id from the last row that reported one.
                if (qp_id_param.Value != System.DBNull.Value)
                {
                    // The cast requires the provider to hand back a boxed Int32. Any other numeric
                    // type throws InvalidCastException, which the wrapper turns into a rollback.
                    qp_id = (int)qp_id_param.Value;
                }
            }

            foreach (var dr in dsQuery.QueryParameters)
            {
                // Every parameter row that is not Deleted is sent, including Unchanged rows, and
                // the action is always "Add".
                if (dr.RowState != DataRowState.Deleted)
                {
                    sp = new StoredProcStatement("gsp_sys_pp_Update");
                    sp.Parameters.Add(new Parameter("p_action", "Add"));
                    sp.Parameters.Add(new Parameter("p_pp_act_date", dr.pp_act_date));
                    sp.Parameters.Add(new Parameter("p_pp_act_user", dr.pp_act_user));
                    sp.Parameters.Add(new Parameter("p_pp_default", dr.pp_default));
                    sp.Parameters.Add(new Parameter("p_pp_help", dr.pp_help));
                    sp.Parameters.Add(new Parameter("p_pp_id", dr.pp_ID));
                    sp.Parameters.Add(new Parameter("p_pp_label", dr.pp_label));
                    sp.Parameters.Add(new Parameter("p_pp_options", dr.pp_options));
                    sp.Parameters.Add(new Parameter("p_pp_order", dr.pp_order));
                    sp.Parameters.Add(new Parameter("p_pp_prg_code", dr.pp_prg_code));
                    sp.Parameters.Add(new Parameter("p_pp_token", dr.pp_token));
                    sp.Parameters.Add(new Parameter("p_pp_type", dr.pp_type));
                    cmd = sp.Command;
                    cmd.Connection = tran.Connection;
                    cmd.Transaction = tran;

                    SqlManager.ExecuteNonQuery(cmd);
                }
            }

            return qp_id;
        }

        /// <summary>
        /// Runs every delete in one transaction. One failing row rolls back the deletes before it,
        /// and the error is rethrown as a ServiceException.
        /// </summary>
        public void DeleteQuery(DeleteDataSet dds)
        {
            IDbConnection conn = null;
            IDbTransaction transaction = null;

            try
            {
                conn = SqlManager.CreateConnection();
                transaction = conn.BeginTransaction();
                DeleteQuery(dds, transaction);
                transaction.Commit();
            }
            catch (System.SystemException e)
            {
                try
                {
                    transaction.Rollback();
                }
                catch { }
                
				throw new ServiceException("Unable to delete query record", e);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }
        }

        internal void DeleteQuery(DeleteDataSet dds, IDbTransaction tran)
        {
            // Makes one gsp_sys_qp_Delete call per row of the Delete table, whatever the row's
            // state, using the id, user and date stored on that row.
            foreach (DeleteDataSet.DeleteRow dr in dds.Delete.Rows)
            {
                StoredProcStatement sp = new StoredProcStatement("gsp_sys_qp_Delete");
                sp.Parameters.Add(new Parameter("p_action", "Delete"));
                sp.Parameters.Add(new Parameter("p_qp_act_date", dr.act_date));
                sp.Parameters.Add(new Parameter("p_qp_act_user", dr.act_user));
                sp.Parameters.Add(new Parameter("p_qp_id", dr.id));
                IDbCommand cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;

                SqlManager.ExecuteNonQuery(cmd);
            }
        }

        public DataSet GetLmObjects()
        {
            DataSet ds = new DataSet();
            // Passes null as the parameter set, and fills an untyped DataSet with whatever tables
            // the procedure returns. Connection handling is left to SqlHelper.FillData.
            SqlHelper.FillData("usp_sys_qp_GetObjects", null, da => da.Fill(ds), "Unable to query records.");
            return ds;
        }
    }
}
