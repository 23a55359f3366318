/*
 * Reads and changes matter cost records by running stored procedures through SqlManager, each
 * method opening and closing its own connection. Reads fill typed datasets, FormsDataSet and
 * CostHistoryDataSet. Most writes come in pairs: the public overload opens a connection and
 * transaction, calls the internal overload that takes an IDbTransaction, and then commits or rolls
 * back. The show, hide, reverse, include, exclude, split and both transfer actions all call
 * srvcm_costupd and are told apart by w_action. ReverseAndRecost chains internal overloads in one
 * transaction: it reverses the original, copies it through DuplicateCostHistoryRecord (which
 * starts from NewCostHistoryRecord), and inserts the copy with UpdateCostJournal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;

namespace SolriVex.PracticeManagement.ApplicationService.Accounting
{
    /// <summary>
    /// Derives from MarshalByRefObject, so a caller in another application domain holds a proxy and
    /// every call runs on this instance. No database connection is kept between calls; only the
    /// fields below carry state from one call to the next.
    /// </summary>
    public class CostManager : MarshalByRefObject
    {
        /// <summary>
        /// These fields are read only by the CostJournal* properties further down.
        /// </summary>
        private decimal _mc_amount;
        private decimal _mc_act_cost;
        private decimal _mc_work_value;
        private string _mc_msgs = "";

        /// <summary>
        /// Runs srvcm_cmpws and loads its result set into FormData, the table the returned
        /// FormsDataSet carries. The matter list goes to the procedure as one string, exactly as it
        /// was passed in.
        /// </summary>
        public FormsDataSet GetCostTransactionsStatementData(string matters, DateTime from, DateTime to, bool show, bool exclude, bool activity)
        {
            IDbConnection connection = null;
            var dataSet = new FormsDataSet();

            try
            {
                connection = SqlManager.CreateConnection(true);

                StoredProcStatement statement = new StoredProcStatement("srvcm_cmpws");

                statement.Parameters.Add(new Parameter("w_matter_list", matters));
                statement.Parameters.Add(new Parameter("w_datef", from));
                statement.Parameters.Add(new Parameter("w_datet", to));
                // The procedure takes its three switches as "Y"/"N" strings, not booleans, so true
                // becomes "Y" and false becomes "N".
                statement.Parameters.Add(new Parameter("w_show", show ? "Y" : "N"));
                statement.Parameters.Add(new Parameter("w_exclude", exclude ? "Y" : "N"));
                statement.Parameters.Add(new Parameter("w_activity", activity ? "Y" : "N"));

                var command = statement.Command;
                command.Connection = connection;

                var adapter = SqlManager.CreateDataAdapter(command);
                adapter.Fill(dataSet.FormData);
            }
            catch (SystemException se)
            {
                // Any SystemException from opening, binding or filling is wrapped, so callers only
                // have to handle ServiceException.
                throw new ServiceException("Unable to retrieve Cost Transactions Statement data", se);
            }
            finally
            {
                // Closes the connection whenever one was created, without checking its state
                // first; the other methods close it only when it is Open.
                if (connection != null)
                {
                    connection.Close();
                }
            }

            return dataSet;
        }

        /// <summary>
        /// Loads the rows that usp_ma_mc_GetCostHistoryRecord returns for one cost id into
        /// Cost_History. With no match the table is simply empty and nothing is thrown.
        /// </summary>
        public CostHistoryDataSet GetCostHistory(int mc_id)
        {

            IDbConnection connection = null;
            var historyDataSet = new CostHistoryDataSet();

            try
            {
                connection = SqlManager.CreateConnection(true);

                StoredProcStatement statement = new StoredProcStatement("usp_ma_mc_GetCostHistoryRecord");

                statement.Parameters.Add(new Parameter("p_mc_id", mc_id));

                var command = statement.Command;
                command.Connection = connection;

                var historyAdapter = SqlManager.CreateDataAdapter(command);
                historyAdapter.Fill(historyDataSet.Cost_History);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to retrieve cost history.", se);
            }
            finally
            {
                if (connection != null)
                {
                    // Close is called only when the connection is Open; a connection that was
                    // created but never opened is left as it is.
                    if (connection.State.Equals(ConnectionState.Open))
                    {
                        connection.Close();
                    }
                }
            }

            return historyDataSet;
        }

        /// <summary>
        /// Runs the SHOW action for one cost id in a transaction of its own. It opens a connection,
        /// calls the internal overload, and commits only when that call returns. HideCosts,
        /// ReverseCosts, IncludeCosts, ExcludeCosts, SplitCosts and both TransferCost* methods wrap
        /// their internal overloads the same way.
        /// </summary>
        public void ShowCosts(int id, string loginUser)
        {
            IDbConnection connection = null;
            IDbTransaction tran = null;

            try
            {
                connection = SqlManager.CreateConnection(true);
                // The transaction is started on this connection and passed down; the internal
                // overload runs its command on tran.Connection, so the two must match.
                tran = connection.BeginTransaction();

                ShowCosts(id, loginUser, tran);

                tran.Commit();
            }
            catch (SystemException se)
            {
                // Rollback sits in its own try with an empty catch, so a failed rollback cannot
                // hide the original error. This also covers tran still being null when
                // CreateConnection or BeginTransaction threw, because tran.Rollback() then throws
                // a NullReferenceException that is absorbed here.
                try { tran.Rollback(); } catch { }
                // Builds the new message from the caught message, a blank line and the inner
                // message. For example "Unable to SHOW cost record" with inner "Timeout" becomes
                // "Unable to SHOW cost record\n\nTimeout". A null inner message adds nothing, so
                // the text then ends in the two line breaks. The original exception is not
                // attached as the inner exception.
                string message = se.Message + "\n\n" + se.InnerException?.Message;
                throw new ServiceException(message);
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
        /// Runs srvcm_costupd with w_action "SHOW" inside a transaction the caller owns. It never
        /// commits or rolls back, so its work can be grouped with other calls and stands or falls
        /// with the caller's commit.
        /// </summary>
        internal void ShowCosts(int id, string loginUser, IDbTransaction tran)
        {

            try
            {
                StoredProcStatement statement = new StoredProcStatement("srvcm_costupd");

                statement.Parameters.Add(new Parameter("w_action", "SHOW"));
                // SHOW works on a single id and sends w_matters as an empty string. SPLIT and both
                // TRANSFER actions use the same parameter for their target.
                statement.Parameters.Add(new Parameter("w_matters", ""));
                statement.Parameters.Add(new Parameter("w_id", id));
                statement.Parameters.Add(new Parameter("w_login_user", loginUser));

                var command = statement.Command;
                // When the connection has a pending local transaction, SqlClient refuses to run a
                // command unless both Connection and Transaction point at it, so both are set from
                // tran.
                command.Connection = tran.Connection;
                command.Transaction = tran;

                SqlManager.ExecuteNonQuery(command);
            }
            catch (SystemException se)
            {
                // The action name goes into the message, so a failure can be traced to SHOW even
                // after the public overload rebuilds the text.
                throw new ServiceException("Unable to SHOW cost record", se);
            }

        }

        /// <summary>
        /// Public HIDE wrapper. Its connection, transaction, rollback and message handling are the
        /// same as in ShowCosts.
        /// </summary>
        public void HideCosts(int id, string loginUser)
        {
            IDbConnection connection = null;
            IDbTransaction tran = null;

            try
            {
                connection = SqlManager.CreateConnection(true);
                tran = connection.BeginTransaction();

                HideCosts(id, loginUser, tran);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try { tran.Rollback(); } catch { }
                string message = se.Message + "\n\n" + se.InnerException?.Message;
                throw new ServiceException(message);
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
        /// Runs srvcm_costupd with w_action "HIDE" for one id on the caller's transaction, without
        /// committing.
        /// </summary>
        internal void HideCosts(int id, string loginUser, IDbTransaction tran)
        {

            try
            {
                StoredProcStatement statement = new StoredProcStatement("srvcm_costupd");

                statement.Parameters.Add(new Parameter("w_action", "HIDE"));
                statement.Parameters.Add(new Parameter("w_matters", ""));
                statement.Parameters.Add(new Parameter("w_id", id));
                statement.Parameters.Add(new Parameter("w_login_user", loginUser));

                var command = statement.Command;
                command.Connection = tran.Connection;
                command.Transaction = tran;

                SqlManager.ExecuteNonQuery(command);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to HIDE cost record", se);
            }
        }

        /// <summary>
        /// Public REVERSE wrapper, committing its own transaction. ReverseAndRecost calls the
        /// internal overload instead, so that the reversal and the re-insert share one transaction.
        /// </summary>
        public void ReverseCosts(int id, string loginUser)
        {
            IDbConnection connection = null;
            IDbTransaction tran = null;

            try
            {
                connection = SqlManager.CreateConnection(true);
                tran = connection.BeginTransaction();

                ReverseCosts(id, loginUser, tran);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try { tran.Rollback(); } catch { }
                string message = se.Message + "\n\n" + se.InnerException?.Message;
                throw new ServiceException(message);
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
        /// Runs srvcm_costupd with w_action "REVERSE" for one id on the caller's transaction.
        /// ReverseAndRecost passes the row's mc_act_user as loginUser.
        /// </summary>
        internal void ReverseCosts(int id, string loginUser, IDbTransaction tran)
        {

            try
            {
                StoredProcStatement statement = new StoredProcStatement("srvcm_costupd");

                statement.Parameters.Add(new Parameter("w_action", "REVERSE"));
                statement.Parameters.Add(new Parameter("w_matters", ""));
                statement.Parameters.Add(new Parameter("w_id", id));
                statement.Parameters.Add(new Parameter("w_login_user", loginUser));

                var command = statement.Command;
                command.Connection = tran.Connection;
                command.Transaction = tran;

                SqlManager.ExecuteNonQuery(command);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to REVERSE cost record", se);
            }
        }

        /// <summary>
        /// Public INCLUDE wrapper with its own transaction; the error text says the cost is
        /// included on the bill.
        /// </summary>
        public void IncludeCosts(int id, string loginUser)
        {
            IDbConnection connection = null;
            IDbTransaction tran = null;

            try
            {
                connection = SqlManager.CreateConnection(true);
                tran = connection.BeginTransaction();

                IncludeCosts(id, loginUser, tran);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try { tran.Rollback(); } catch { }
                string message = se.Message + "\n\n" + se.InnerException?.Message;
                throw new ServiceException(message);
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
        /// Runs srvcm_costupd with w_action "INCLUDE" on the caller's transaction, with w_matters
        /// left empty.
        /// </summary>
        internal void IncludeCosts(int id, string loginUser, IDbTransaction tran)
        {

            try
            {
                StoredProcStatement statement = new StoredProcStatement("srvcm_costupd");

                statement.Parameters.Add(new Parameter("w_action", "INCLUDE"));
                statement.Parameters.Add(new Parameter("w_matters", ""));
                statement.Parameters.Add(new Parameter("w_id", id));
                statement.Parameters.Add(new Parameter("w_login_user", loginUser));

                var command = statement.Command;
                command.Connection = tran.Connection;
                command.Transaction = tran;

                SqlManager.ExecuteNonQuery(command);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to INCLUDE cost on bill", se);
            }
        }

        /// <summary>
        /// Public EXCLUDE wrapper with its own transaction.
        /// </summary>
        public void ExcludeCosts(int id, string loginUser)
        {
            IDbConnection connection = null;
            IDbTransaction tran = null;

            try
            {
                connection = SqlManager.CreateConnection(true);
                tran = connection.BeginTransaction();

                ExcludeCosts(id, loginUser, tran);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try { tran.Rollback(); } catch { }
                string message = se.Message + "\n\n" + se.InnerException?.Message;
                throw new ServiceException(message);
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
        /// Runs srvcm_costupd with w_action "EXCLUDE" on the caller's transaction, with w_matters
        /// left empty.
        /// </summary>
        internal void ExcludeCosts(int id, string loginUser, IDbTransaction tran)
        {

            try
            {
                StoredProcStatement statement = new StoredProcStatement("srvcm_costupd");

                statement.Parameters.Add(new Parameter("w_action", "EXCLUDE"));
                statement.Parameters.Add(new Parameter("w_matters", ""));
                statement.Parameters.Add(new Parameter("w_id", id));
                statement.Parameters.Add(new Parameter("w_login_user", loginUser));

                var command = statement.Command;
                command.Connection = tran.Connection;
                command.Transaction = tran;

                SqlManager.ExecuteNonQuery(command);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to EXCLUDE cost from the bill", se);
            }
        }

        /// <summary>
        /// Public SPLIT wrapper; entity is passed down unchanged and ends up in w_matters.
        /// </summary>
        public void SplitCosts(int id, string entity, string loginUser)
        {
            IDbConnection connection = null;
            IDbTransaction tran = null;

            try
            {
                connection = SqlManager.CreateConnection(true);
                tran = connection.BeginTransaction();

                SplitCosts(id, entity, loginUser, tran);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try { tran.Rollback(); } catch { }
                string message = se.Message + "\n\n" + se.InnerException?.Message;
                throw new ServiceException(message);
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
        /// Runs srvcm_costupd with w_action "SPLIT" on the caller's transaction. Unlike the actions
        /// above, it fills w_matters with the entity argument.
        /// </summary>
        internal void SplitCosts(int id, string entity, string loginUser, IDbTransaction tran)
        {

            try
            {
                StoredProcStatement statement = new StoredProcStatement("srvcm_costupd");

                statement.Parameters.Add(new Parameter("w_action", "SPLIT"));
                // The parameter named w_matters carries the entity here; what the procedure does
                // with it is decided by w_action.
                statement.Parameters.Add(new Parameter("w_matters", entity));
                statement.Parameters.Add(new Parameter("w_id", id));
                statement.Parameters.Add(new Parameter("w_login_user", loginUser));

                var command = statement.Command;
                command.Connection = tran.Connection;
                command.Transaction = tran;

                SqlManager.ExecuteNonQuery(command);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to SPLIT cost record with: " + entity, se);
            }
        }

        /// <summary>
        /// Moves a batch of cost records to one matter. The whole batch is committed once, so it
        /// succeeds or is rolled back as a unit.
        /// </summary>
        public void TransferCostToMatter(List<Tuple<int, DateTime>> idsAndActDates, string matter, string loginUser, bool recost)
        {
            IDbConnection connection = null;
            IDbTransaction tran = null;

            try
            {
                connection = SqlManager.CreateConnection(true);
                tran = connection.BeginTransaction();

                TransferCostToMatter(idsAndActDates, matter, loginUser, recost, tran);

                // Commit comes only after every tuple has been sent. An empty list still begins
                // and commits a transaction that contains no work.
                tran.Commit();
            }
            catch (SystemException se)
            {
                try { tran.Rollback(); } catch { }
                string message = se.Message + "\n\n" + se.InnerException?.Message;
                throw new ServiceException(message);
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
        /// Calls srvcm_costupd once per tuple with w_action "TRANSFER". Item1 is the cost id and
        /// Item2 the action date, and they are sent in list order on the caller's transaction.
        /// </summary>
        internal void TransferCostToMatter(List<Tuple<int, DateTime>> idsAndActDates, string matter, string loginUser, bool recost, IDbTransaction tran)
        {

            try
            {
                // A new statement is built on each pass, so parameters from one id never carry
                // over to the next. The first failure stops the loop, and later tuples are never
                // sent.
                foreach (var idAndActDate in idsAndActDates)
                {
                    StoredProcStatement statement = new StoredProcStatement("srvcm_costupd");

                    statement.Parameters.Add(new Parameter("w_action", "TRANSFER"));
                    statement.Parameters.Add(new Parameter("w_matters", matter));
                    statement.Parameters.Add(new Parameter("w_id", idAndActDate.Item1));
                    statement.Parameters.Add(new Parameter("w_login_user", loginUser));
                    // recost becomes "Y" or "N"; it is sent only for the matter transfer, not for
                    // the author transfer.
                    statement.Parameters.Add(new Parameter("w_recost", recost ? "Y" : "N"));
                    // The per-record action date goes under the p_ prefix, unlike the w_
                    // parameters around it.
                    statement.Parameters.Add(new Parameter("p_mc_act_date", idAndActDate.Item2));

                    var command = statement.Command;
                    command.Connection = tran.Connection;
                    command.Transaction = tran;

                    SqlManager.ExecuteNonQuery(command);
                }
            }
            catch (SystemException se)
            {
                // The error text names the target matter but not which id failed.
                throw new ServiceException("Unable to TRANSFER cost record to MATTER: " + matter, se);
            }
        }

        /// <summary>
        /// Moves a batch of cost records to one author inside a single transaction of its own,
        /// following the same pattern as TransferCostToMatter.
        /// </summary>
        public void TransferCostToAuthor(List<Tuple<int, DateTime>> idsAndActDates, string author, string loginUser)
        {
            IDbConnection connection = null;
            IDbTransaction tran = null;

            try
            {
                connection = SqlManager.CreateConnection(true);
                tran = connection.BeginTransaction();

                TransferCostToAuthor(idsAndActDates, author, loginUser, tran);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try { tran.Rollback(); } catch { }
                string message = se.Message + "\n\n" + se.InnerException?.Message;
                throw new ServiceException(message);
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
        /// Same loop as TransferCostToMatter, but with w_action "TRANSFERU", the author in
        /// w_matters, and no w_recost parameter.
        /// </summary>
        internal void TransferCostToAuthor(List<Tuple<int, DateTime>> idsAndActDates, string author, string loginUser, IDbTransaction tran)
        {
            try
            {
                foreach (var idAndActDate in idsAndActDates)
                {
                    StoredProcStatement statement = new StoredProcStatement("srvcm_costupd");

                    // TRANSFERU is the action that marks this as an author transfer, not a matter
                    // transfer.
                    statement.Parameters.Add(new Parameter("w_action", "TRANSFERU"));
                    statement.Parameters.Add(new Parameter("w_matters", author));
                    statement.Parameters.Add(new Parameter("w_id", idAndActDate.Item1));
                    statement.Parameters.Add(new Parameter("w_login_user", loginUser));
                    statement.Parameters.Add(new Parameter("p_mc_act_date", idAndActDate.Item2));

                    var command = statement.Command;
                    command.Connection = tran.Connection;
                    command.Transaction = tran;

                    SqlManager.ExecuteNonQuery(command);
                }
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to TRANSFER cost record to AUTHOR: " + author, se);
            }
        }

        /// <summary>
        /// Saves the added and modified rows of ds in one transaction and returns the id that the
        /// internal overload reports.
        /// </summary>
        public int UpdateCostJournal(CostHistoryDataSet ds)
        {
            int result = 0;

            IDbConnection connection = null;
            IDbTransaction tran = null;

            try
            {
                connection = SqlManager.CreateConnection(true);
                tran = connection.BeginTransaction();

                result = UpdateCostJournal(ds, tran);

                tran.Commit();
            }
            catch (ServiceException se)
            {
                // This catch takes ServiceException, the type the internal overload wraps its
                // failures in. An error thrown by CreateConnection or BeginTransaction is not
                // caught here and leaves as it is, though the finally block still closes the
                // connection.
                try { tran.Rollback(); } catch { }
                string message = se.Message + "\n\n" + se.InnerException?.Message;
                throw new ServiceException(message);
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

            return result;
        }
        /// <summary>
        /// Sends each Added or Modified row of Cost_History to gsp_ma_mc_Update on the caller's
        /// transaction. It returns the id of the last row sent; with no such rows it returns 0.
        /// Rows are not accepted afterwards, so their RowState is unchanged and a second call would
        /// send them again.
        /// </summary>
        internal int UpdateCostJournal(CostHistoryDataSet ds, IDbTransaction tran)
        {
            int result = 0;
            IDbCommand command = null;

            try
            {
                // Casting to the typed row gives direct access to the mc_* columns below.
                foreach (var row in ds.Cost_History.Rows.Cast<CostHistoryDataSet.Cost_HistoryRow>())
                {
                    string action = "";
                    // RowState picks the procedure's p_action. Added becomes "Add" and Modified
                    // becomes "Modify".
                    switch (row.RowState)
                    {
                        case DataRowState.Added:
                            action = "Add";
                            break;
                        case DataRowState.Modified:
                            action = "Modify";
                            break;
                        // Unchanged, Deleted and Detached rows are skipped before any column is
                        // read. Deleted rows are never sent, so deletions do not reach the
                        // database through this method.
                        default:
                            continue;
                    }

                    // A new statement is built for each row, so no parameter value leaks from one
                    // row into the next.
                    StoredProcStatement statement = new StoredProcStatement("gsp_ma_mc_Update");

                    statement.Parameters.Add(new Parameter("p_action", action));
                    statement.Parameters.Add(new Parameter("p_mc_act_cost", row.mc_act_cost));
                    statement.Parameters.Add(new Parameter("p_mc_act_date", row.mc_act_date));
                    statement.Parameters.Add(new Parameter("p_mc_act_user", row.mc_act_user));
                    statement.Parameters.Add(new Parameter("p_mc_amount", row.mc_amount));
                    statement.Parameters.Add(new Parameter("p_mc_audit_no", row.mc_audit_no));
                    statement.Parameters.Add(new Parameter("p_mc_bank_no", row.mc_bank_no));
                    statement.Parameters.Add(new Parameter("p_mc_bill_flag", row.mc_bill_flag));
                    statement.Parameters.Add(new Parameter("p_mc_bill_seq", row.mc_bill_seq));
                    statement.Parameters.Add(new Parameter("p_mc_binv", row.mc_binv));
                    statement.Parameters.Add(new Parameter("p_mc_calc_wip", row.mc_calc_wip));
                    statement.Parameters.Add(new Parameter("p_mc_date", row.mc_date));
                    statement.Parameters.Add(new Parameter("p_mc_exp_type", row.mc_exp_type));
                    statement.Parameters.Add(new Parameter("p_mc_flag", row.mc_flag));
                    statement.Parameters.Add(new Parameter("p_mc_gst_billed", row.mc_gst_billed));
                    statement.Parameters.Add(new Parameter("p_mc_gst_flag", row.mc_gst_flag));
                    statement.Parameters.Add(new Parameter("p_mc_gst_paid", row.mc_gst_paid));
                    // p_mc_ID is InputOutput: on Modify it names the record to change, and on Add
                    // the procedure can write the new id back into it.
                    statement.Parameters.Add(new Parameter("p_mc_ID", row.mc_ID, ParameterDirection.InputOutput));
                    statement.Parameters.Add(new Parameter("p_mc_jrnl_no", row.mc_jrnl_no));
                    statement.Parameters.Add(new Parameter("p_mc_matter", row.mc_matter));
                    // Remarks for this column are always sent empty, whatever the row holds.
                    statement.Parameters.Add(new Parameter("p_mc_mrc_remarks", ""));
                    statement.Parameters.Add(new Parameter("p_mc_nar", row.mc_nar));
                    statement.Parameters.Add(new Parameter("p_mc_person_no", row.mc_person_no));
                    statement.Parameters.Add(new Parameter("p_mc_pno", row.mc_pno));
                    statement.Parameters.Add(new Parameter("p_mc_ppl", row.mc_ppl));
                    statement.Parameters.Add(new Parameter("p_mc_reduce_amt", row.mc_reduce_amt));
                    statement.Parameters.Add(new Parameter("p_mc_reduce_mc_id", row.mc_reduce_mc_id));
                    statement.Parameters.Add(new Parameter("p_mc_ref_no", row.mc_ref_no));
                    statement.Parameters.Add(new Parameter("p_mc_remarks", row.mc_remarks));
                    statement.Parameters.Add(new Parameter("p_mc_scale_amount", row.mc_scale_amount));
                    statement.Parameters.Add(new Parameter("p_mc_scale_units", row.mc_scale_units));
                    statement.Parameters.Add(new Parameter("p_mc_service_no", row.mc_service_no));
                    statement.Parameters.Add(new Parameter("p_mc_source_no", row.mc_source_no));
                    statement.Parameters.Add(new Parameter("p_mc_sys", row.mc_sys));
                    statement.Parameters.Add(new Parameter("p_mc_time_from", row.mc_time_from));
                    statement.Parameters.Add(new Parameter("p_mc_time_to", row.mc_time_to));
                    statement.Parameters.Add(new Parameter("p_mc_tr_type", row.mc_tr_type));
                    statement.Parameters.Add(new Parameter("p_mc_trf_matter", row.mc_trf_matter));
                    statement.Parameters.Add(new Parameter("p_mc_units", row.mc_units));
                    statement.Parameters.Add(new Parameter("p_mc_voucher", row.mc_voucher));
                    statement.Parameters.Add(new Parameter("p_mc_work_unit", row.mc_work_unit));
                    statement.Parameters.Add(new Parameter("p_mc_work_value", row.mc_work_value));
                    // Only mc_ybd is tested for null before it is bound.
                    // DuplicateCostHistoryRecord sets that column to null, so copied rows reach
                    // this branch and send DBNull.
                    if (row.Ismc_ybdNull())
                    {
                        statement.Parameters.Add(new Parameter("p_mc_ybd", DBNull.Value));
                    }
                    else
                    {
                        statement.Parameters.Add(new Parameter("p_mc_ybd", row.mc_ybd));
                    }
                    

                    command = statement.Command;
                    command.Connection = tran.Connection;
                    command.Transaction = tran;

                    SqlManager.ExecuteNonQuery(command);

                    // Starts from the row's own id, which is enough for a Modify. For an Add it is
                    // replaced below when the procedure returns an id.
                    result = row.mc_ID;

                    // The new id is read from the command parameter, not from the row, and it is
                    // not written back to row.mc_ID. For example, an added row holding 0 whose
                    // procedure sets @p_mc_ID to 42 makes the result 42, while the row still holds
                    // 0.
                    if (row.RowState == DataRowState.Added)
                    {
                        // The lookup uses the name with an "@" prefix, which is how the command
                        // exposes p_mc_ID once it is bound.
                        IDataParameter param = (IDataParameter)command.Parameters["@p_mc_ID"];
                        if (param.Value != DBNull.Value)
                        {
                            result = (int)param.Value;
                        }
                    }
                }
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to update Cost Journal", se);
            }

            return result;
        }

        /// <summary>
        /// These four properties only return the backing fields declared at the top of the class.
        /// </summary>
        public decimal CostJournalAmount => _mc_amount;

        public decimal CostJournalActualCost => _mc_act_cost;

        public decimal CostJournalWorkValue => _mc_work_value;

        public string CostJournalMessages => _mc_msgs;

        /// <summary>
        /// Adds one disbursement through srvcm_add_dis in a transaction of its own. The entry date
        /// is the server's current time, not a value from the caller.
        /// </summary>
        public void AddDisbursement(string user, string ppl, int matter, string costJournalNo, string disbursementExpenseType, string disbursementNarrative, decimal disbursementUnits, decimal disbursementAmount, string supplier, string flag)
        {
            // The connection is created before the try, so a failure to connect escapes unwrapped
            // and no rollback is attempted.
            IDbConnection connection = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                tran = connection.BeginTransaction();

                StoredProcStatement statement = new StoredProcStatement("srvcm_add_dis");

                statement.Parameters.Add(new Parameter("w_login_user", user));
                statement.Parameters.Add(new Parameter("w_mct_matter", matter));
                statement.Parameters.Add(new Parameter("w_mct_ppl", ppl));
                // DateTime.Now includes the time of day, so the entry is stamped with the moment
                // of the call.
                statement.Parameters.Add(new Parameter("w_mct_date", DateTime.Now));
                statement.Parameters.Add(new Parameter("w_mct_jrnl_no", costJournalNo));
                statement.Parameters.Add(new Parameter("w_mct_exp_type2", disbursementExpenseType));
                statement.Parameters.Add(new Parameter("w_mct_nar2", disbursementNarrative));
                statement.Parameters.Add(new Parameter("w_mct_units2", disbursementUnits));
                statement.Parameters.Add(new Parameter("w_mct_amount2", disbursementAmount));
                statement.Parameters.Add(new Parameter("w_mc_person_no", supplier));
                statement.Parameters.Add(new Parameter("w_mc_flag", flag));

                IDbCommand command = statement.Command;
                // The command is enlisted in tran for the same SqlClient reason as in the internal
                // overloads above.
                command.Connection = tran.Connection;
                command.Transaction = tran;

                SqlManager.ExecuteNonQuery(command);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try { tran.Rollback(); } catch { }
                throw new ServiceException("Unable to add disbursement entry", se);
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
        /// Returns a new CostHistoryDataSet holding one row, with every column set to a neutral
        /// default. Because the row is added to the table, its RowState is Added and
        /// UpdateCostJournal will send it as "Add".
        /// </summary>
        public CostHistoryDataSet NewCostHistoryRecord()
        {
            CostHistoryDataSet ds = new CostHistoryDataSet();

            CostHistoryDataSet.Cost_HistoryRow row = ds.Cost_History.NewCost_HistoryRow();

            row.mc_act_cost = 0;
            // The action date carries the current time, while mc_date and mc_ybd below get today's
            // date at midnight.
            row.mc_act_date = DateTime.Now;
            row.mc_act_user = "";
            row.mc_amount = 0;
            row.mc_audit_no = 0;
            row.mc_bank_no = "";
            row.mc_bill_flag = "";
            row.mc_bill_seq = 0;
            row.mc_binv = "";
            row.mc_calc_wip = "";
            row.mc_date = DateTime.Today;
            row.mc_exp_type = "";
            row.mc_flag = "";
            row.mc_gst_billed = 0;
            row.mc_gst_flag = "";
            row.mc_gst_paid = 0;
            // An id of 0 marks the record as not yet stored; on insert the procedure can return
            // the real id through p_mc_ID.
            row.mc_ID = 0;
            row.mc_jrnl_no = "";
            row.mc_matter = 0;
            row.mc_nar = "";
            row.mc_person_no = "";
            row.mc_pno = 0;
            row.mc_ppl = "";
            row.mc_reduce_amt = 0;
            row.mc_reduce_mc_id = 0;
            row.mc_ref_no = "";
            row.mc_remarks = "";
            row.mc_scale_amount = 0;
            row.mc_scale_units = 0;
            row.mc_service_no = 0;
            row.mc_source_no = 0;
            row.mc_sys = "";
            row.mc_time_from = 0;
            row.mc_time_to = 0;
            row.mc_tr_type = "";
            row.mc_trf_matter = 0;
            row.mc_units = 0;
            row.mc_voucher = 0;
            row.mc_work_unit = "";
            row.mc_work_value = 0;
            row.mc_ybd = DateTime.Today;

            // Adding the row to the table is what makes its state Added; a row that is created but
            // never added would be skipped by UpdateCostJournal.
            ds.Cost_History.Rows.Add(row);

            return ds;
        }

        /// <summary>
        /// Runs srvcm_reducead to reduce the amount held against the given id. It runs directly on
        /// the connection, with no explicit transaction.
        /// </summary>
        public void ReduceADAmount(System.DateTime YDB, int PeriodNo, int id, decimal Amount, string UserID)
        {
            IDbConnection connection = null;
            IDbCommand command = null;
            try
            {

                connection = SqlManager.CreateConnection(true);


                StoredProcStatement statement = new StoredProcStatement("srvcm_reducead");

                statement.Parameters.Add(new Parameter("w_login_user", UserID));
                statement.Parameters.Add(new Parameter("w_ybd", YDB));
                statement.Parameters.Add(new Parameter("w_pno", PeriodNo));
                // The audit number is always sent as 0, whatever record is being reduced.
                statement.Parameters.Add(new Parameter("w_audit_no", 0));
                statement.Parameters.Add(new Parameter("w_reduce_ad", id));
                statement.Parameters.Add(new Parameter("w_reduce_amt", Amount));

                command = statement.Command;
                // No transaction is set, so the procedure's changes stand on their own and cannot
                // be joined to a caller's transaction.
                command.Connection = connection;

                SqlManager.ExecuteNonQuery(command);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to reduce the purchase order amount", se);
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
        /// Copies a cost row into a new one-row CostHistoryDataSet, leaving out the id, billing,
        /// audit, period, reduction and ybd columns. The copy is an Added row with mc_ID 0, so
        /// passing it to UpdateCostJournal inserts a new record instead of overwriting the source.
        /// </summary>
        internal CostHistoryDataSet DuplicateCostHistoryRecord(CostHistoryDataSet.Cost_HistoryRow existingRow)
        {
            // Names in this list are compared with the table's column names ignoring case, so
            // "mc_id" also matches a column named mc_ID.
            var columnsToExclude = new[] { "mc_id", "mc_audit_no", "mc_bill_flag", "mc_bill_seq", "mc_bill_inv", "mc_binv", "mc_calc_wip", "mc_gst_billed", "mc_pno", "mc_reduce_amt", "mc_reduce_mc_id", "mc_ybd" };

            CostHistoryDataSet ds = NewCostHistoryRecord();
            CostHistoryDataSet.Cost_HistoryRow newRow = ds.Cost_History[0];

            // Both tables come from the same CostHistoryDataSet schema, so index i refers to the
            // same column in the source row and in the new row.
            for (int i = 0; i < ds.Cost_History.Columns.Count; i++)
            {
                // Excluded columns keep the defaults NewCostHistoryRecord gave them: 0 for ids and
                // amounts, an empty string for flags.
                if (!columnsToExclude.Contains(ds.Cost_History.Columns[i].ColumnName, StringComparer.InvariantCultureIgnoreCase))
                {
                    newRow[i] = existingRow[i];
                }
            }

            // mc_ybd is cleared after the copy, which overrides the date NewCostHistoryRecord set,
            // so UpdateCostJournal sends it as DBNull.
            newRow.Setmc_ybdNull();

            return ds;
        }

        /// <summary>
        /// Replaces a cost record with an edited copy, in one transaction. It reverses the stored
        /// record, then inserts a duplicate built from the edited first row of dsModified, with a
        /// remark naming the original id. Only Cost_History[0] is used, and the dataset must
        /// contain at least that row.
        /// </summary>
        public void ReverseAndRecost(CostHistoryDataSet dsModified)
        {
            try
            {
                // CreateConnection's result is held as a SqlConnection here, so the using block
                // can dispose it and close it however the block is left.
                using (SqlConnection connection = SqlManager.CreateConnection(true))
                {
                    // If anything throws before Commit, disposing the uncommitted SqlTransaction
                    // rolls it back, so neither the reversal nor the insert is kept.
                    using (SqlTransaction tran = connection.BeginTransaction())
                    {
                        //Reverse the transaction
                        ReverseCosts(dsModified.Cost_History[0].mc_ID, dsModified.Cost_History[0].mc_act_user, tran);

                        //Duplicate the transaction
                        var dsDuplicated = DuplicateCostHistoryRecord(dsModified.Cost_History[0]);

                        // Appends a note to any existing remark, adding a space in between; a null
                        // remark gets just the note. For example, remark "Fuel" on cost id 120
                        // becomes "Fuel (Transaction modified from Cost ID 120 on …)" followed by
                        // today's date as dd/MM/yyyy. In a custom format string, "/" is replaced
                        // by the current culture's date separator.
                        dsDuplicated.Cost_History[0].mc_remarks = (dsDuplicated.Cost_History[0].Ismc_remarksNull() ? string.Empty : dsDuplicated.Cost_History[0].mc_remarks + " ")
                            + $"(Transaction modified from Cost ID {dsModified.Cost_History[0].mc_ID} on {DateTime.Now.ToString("dd/MM/yyyy")})";

                        //Update the cost journal
                        UpdateCostJournal(dsDuplicated, tran);

                        // Committing here makes the reversal and the new record permanent
                        // together. The id that UpdateCostJournal returns is not used.
                        tran.Commit();
                    }
                }
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to Re-Cost selected records\n\n" + se.Message + "\n\n" + se.InnerException?.Message);
            }
        }
    }
}
