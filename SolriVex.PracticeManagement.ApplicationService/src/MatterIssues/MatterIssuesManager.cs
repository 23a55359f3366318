/*
 * Reads, creates, updates and deletes matter issue records and their history rows by calling
 * stored procedures through SqlManager and filling typed DataSets. Most public methods open a
 * connection, begin a transaction, pass that transaction to an internal overload, then commit. If
 * a SystemException is raised, they try to roll back and rethrow it wrapped in a ServiceException,
 * and in finally they close the connection if it is still open. The internal overloads take the
 * transaction and run on its Connection, so other service code can group several of these
 * operations into one transaction. The two searches run without a transaction through shared
 * private helpers, and GetNewMatterIssuesRecord builds a default row in memory for later saving
 * through UpdateMatterIssues.
 */
#region Using Directives

using SolriVex.PracticeManagement.ApplicationService.MatterIssues;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Tokens;
using System;
using System.Data;
using System.Data.Common;

#endregion

namespace SolriVex.PracticeManagement.ApplicationService.MatterIssues
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets remoting callers in another application domain use an
    /// instance by reference instead of receiving a serialized copy.
    /// </summary>
    public class MatterIssuesManager : MarshalByRefObject
    {

        #region GetMatterIssueRecord

        /// <summary>
        /// Loads one issue inside its own short transaction and returns the filled dataset only
        /// after the commit succeeds.
        /// </summary>
        public MatterIssuesDataSet GetMatterIssueRecord(int mis_issue_no)
        {

            // BeginTransaction is called on this connection with no Open call first, so the
            // connection from CreateConnection(true) must already be open.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
                MatterIssuesDataSet ds = this.GetMatterIssueRecord(mis_issue_no, tran);
                tran.Commit();
                return ds;
            }
            catch (SystemException sysEx)
            {
                // If BeginTransaction itself failed, tran is still null and Rollback throws
                // NullReferenceException; the empty catch swallows it so that the original failure
                // is the one wrapped below.
                try { tran.Rollback(); }
                catch { }
                // The caught exception becomes the inner exception, so the database error stays
                // reachable through the ServiceException.
                throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Get matter isssues error",sysEx);
            }
            finally
            {
                // CLOSE THE CONNECTION FOR THIS QUERY
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Requires a non-null transaction whose Connection is open, because the command takes both
        /// from it; a missing issue is reported by exception, never by an empty table.
        /// </summary>
        internal MatterIssuesDataSet GetMatterIssueRecord(int mis_issue_no, IDbTransaction tran)
        {
            MatterIssuesDataSet ds = new MatterIssuesDataSet();
            SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("usp_ma_mis_GetMatterIssuesRecord");
            sp.Parameters.Add(new Parameter("p_mis_issue_no", mis_issue_no));

            IDbCommand selectCmd = sp.Command;
            // Binding the command to the transaction and to that transaction's own connection
            // keeps it inside the caller's unit of work; most ADO.NET providers reject a command
            // whose transaction belongs to another connection.
            selectCmd.Transaction = tran;
            selectCmd.Connection = tran.Connection;

            DbDataAdapter adapter = SqlManager.CreateDataAdapter(selectCmd);

            adapter.Fill(ds.Matter_Issues);

            // Zero rows means no issue exists for mis_issue_no; the ServiceException here carries
            // no inner exception because no database error occurred.
            if (ds.Matter_Issues.Rows.Count == 0)
            {
                throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Matter Issues record not found",null);
            }

            return ds;
        }
        #endregion

        #region
        /// <summary>
        /// History counterpart of GetMatterIssueRecord, keyed by mis_ID instead of an issue number,
        /// with the same transaction, rollback and close steps.
        /// </summary>
        public MatterIssuesHistoryDataSet GetMatterIssueHistoryRecord(int mis_ID)
        {

            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
                MatterIssuesHistoryDataSet ds = this.GetMatterIssueHistoryRecord(mis_ID, tran);
                tran.Commit();
                return ds;
            }
            catch (SystemException sysEx)
            {
                try { tran.Rollback(); }
                catch { }
                throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Get matter issues history error", sysEx);
            }
            finally
            {
                // CLOSE THE CONNECTION FOR THIS QUERY
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Same pattern as the issue lookup: fills Matter_Issue_His on the caller's transaction and
        /// throws when no history row matches mis_ID.
        /// </summary>
        internal MatterIssuesHistoryDataSet GetMatterIssueHistoryRecord(int mis_ID, IDbTransaction tran)
        {
            MatterIssuesHistoryDataSet ds = new MatterIssuesHistoryDataSet();
            SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("usp_ma_mih_GetMatterIssueHistoryRecord");
            sp.Parameters.Add(new Parameter("p_mis_ID", mis_ID));

            IDbCommand selectCmd = sp.Command;
            selectCmd.Transaction = tran;
            selectCmd.Connection = tran.Connection;

            DbDataAdapter adapter = SqlManager.CreateDataAdapter(selectCmd);

            adapter.Fill(ds.Matter_Issue_His);

            if (ds.Matter_Issue_His.Rows.Count == 0)
            {
                throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Matter Issues History record not found",null);
            }

            return ds;
        }
        #endregion

        #region GetNewMatterIssuesRecord

        /// <summary>
        /// Builds an unsaved dataset with one default row and never touches the database; the
        /// caller edits the row and passes the dataset to UpdateMatterIssues.
        /// </summary>
        public MatterIssuesDataSet GetNewMatterIssuesRecord()
        {
            try
            {
                MatterIssuesDataSet.Matter_IssuesRow dr = null;
                 
                MatterIssuesDataSet ds = new MatterIssuesDataSet();

                dr = ds.Matter_Issues.NewMatter_IssuesRow();
                // This timestamp is provisional: UpdateMatterIssues overwrites mis_act_date with
                // the current time when it saves a row in the Added state.
                dr.mis_act_date = DateTime.Now;
                dr.mis_act_user = "";
                dr.mis_action = "";
                dr.mis_date = DateTime.Today;
                dr.mis_details = "";
                // Issue and matter numbers start at 0; the caller must set the matter number
                // before saving.
                dr.mis_issue_no = 0;
                dr.mis_matter_no = 0;
                dr.mis_status = "1";
                dr.mis_status_date = DateTime.Today;
                dr.mis_summary = "";
                dr.mis_type = "E";
                // Adding the row to the table gives it RowState Added, which is what makes
                // UpdateMatterIssues send it with action "Add".
                ds.Matter_Issues.Rows.Add(dr);

                


                return ds;
            }
            catch (SystemException sysEx)
            {
                throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Create matter issues record error", sysEx);
            }
        }
        #endregion


        #region ExecuteSearchIssues
        /// <summary>
        /// Shared by SearchByMatterNo and the other issue searches; no transaction is used, and an
        /// empty result returns an empty table instead of throwing.
        /// </summary>
        private MatterIssuesDataSet ExecuteSearchIssues(SolriVex.Sql.Statements.StoredProcStatement sp)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            MatterIssuesDataSet ds = new MatterIssuesDataSet();
            try
            {
                IDbCommand cmd = sp.Command;
                // Only a connection is assigned, so the procedure runs outside any transaction.
                cmd.Connection = conn;

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
                adapter.Fill(ds.Matter_Issues);
            }
            catch (SystemException sysEx)
            {
                throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Matter issues search error", sysEx);
            }
            finally
            {
                // The connection is closed whether Fill succeeded or not.
                if (conn != null)
                {
                    conn.Close();
                }
            }
            return ds;
        }
        #endregion

        #region ExecuteSearchHistory

        /// <summary>
        /// History twin of ExecuteSearchIssues, filling Matter_Issue_His instead of Matter_Issues.
        /// </summary>
        private MatterIssuesHistoryDataSet ExecuteSearchHistory(SolriVex.Sql.Statements.StoredProcStatement sp)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            MatterIssuesHistoryDataSet ds = new MatterIssuesHistoryDataSet();
            try
            {
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
                adapter.Fill(ds.Matter_Issue_His);
            }
            catch (SystemException sysEx)
            {
                throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Matter issues history search error", sysEx);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
            return ds;
        }
        #endregion

        #region SearchByMatterNo

        /// <summary>
        /// Returns every issue row that the procedure finds for matterNo, possibly none.
        /// </summary>
        public MatterIssuesDataSet SearchByMatterNo(int matterNo)
        {
            SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("usp_ma_mis_SearchByMatterNo");
            sp.Parameters.Add(new Parameter("p_mis_matter_no", matterNo));
            return this.ExecuteSearchIssues(sp);
        }
        #endregion

        #region SearchHistoryByMatterNo

        /// <summary>
        /// The history procedure takes the same p_mis_matter_no parameter name as the issue search.
        /// </summary>
        public MatterIssuesHistoryDataSet SearchHistoryByMatterNo(int matterNo)
        {
            SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("usp_ma_mih_SearchByMatterNo");
            sp.Parameters.Add(new Parameter("p_mis_matter_no", matterNo));
            return this.ExecuteSearchHistory(sp);
        }
        #endregion



        #region ReviewIssue

        /// <summary>
        /// Runs one stored procedure with the matter number, login user and review date inside its
        /// own transaction; no dataset is read or returned.
        /// </summary>
        public void ReviewIssue(int w_matter, string w_login_user, DateTime w_review_date)
        {

            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("srvupd_matter_issues1");

                sp.Parameters.Add(new Parameter("w_matter ", w_matter));
                sp.Parameters.Add(new Parameter("w_login_user ", w_login_user));
                sp.Parameters.Add(new Parameter("w_review_date ", w_review_date));

                // The transaction starts only after the parameters are built, so a failure before
                // this point leaves tran null and the rollback attempt is silently skipped.
                tran = conn.BeginTransaction();

                IDbCommand updateCmd = sp.Command;
                updateCmd.Transaction = tran;
                // conn is the same connection the transaction was begun on, so this matches
                // tran.Connection.
                updateCmd.Connection = conn;

                SqlManager.ExecuteNonQuery(updateCmd);

                tran.Commit();
                return;
            }
            catch (SystemException sysEx)
            {
                try { tran.Rollback(); }
                catch { }
                throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Failed to set matter issue review date", sysEx);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        #endregion


        #region UpdateMatterIssues

        /// <summary>
        /// Saves every pending row in one transaction: if any row's procedure call fails, the
        /// earlier rows are rolled back too.
        /// </summary>
        public void UpdateMatterIssues(MatterIssuesDataSet dsIssues)
        {

            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
                this.UpdateMatterIssues(dsIssues, tran);
                tran.Commit();
                return;
            }
            catch (SystemException sysEx)
            {
                try { tran.Rollback(); }
                catch { }
                throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Unable to update matter issues", sysEx);
            }
            finally
            {
                // CLOSE THE CONNECTION FOR THIS QUERY
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// A null dataset is a no-op. Row states are not reset after saving, so passing the same
        /// dataset again resends its Added and Modified rows.
        /// </summary>
        internal void UpdateMatterIssues(MatterIssuesDataSet dsIssues, IDbTransaction tran)
        {

            if (dsIssues == null)
                return;

            foreach (MatterIssuesDataSet.Matter_IssuesRow drIssues in dsIssues.Matter_Issues.Rows)
            {

                string action = "";

                switch (drIssues.RowState)
                {
                    case DataRowState.Added:
                        action = "Add";
                        // Only new rows are stamped at save time; modified rows keep whatever
                        // mis_act_date they already hold.
                        drIssues.mis_act_date = System.DateTime.Now;
                        break;

                    case DataRowState.Modified:
                        action = "Modify";
                        break;

                    // Unchanged, Deleted and Detached rows are skipped; deletions go through
                    // DeleteMatterIssue with a DeleteDataSet instead.
                    default:
                        continue;

                }

                SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("gsp_ma_mis_Update");

                sp.Parameters.Add(new Parameter("p_action", action));
                // The untyped indexer returns DBNull for a null date instead of throwing, as the
                // typed property would.
                sp.Parameters.Add(new Parameter("p_mis_act_date", drIssues["mis_act_date"]));
                sp.Parameters.Add(new Parameter("p_mis_act_user", drIssues.mis_act_user));
                sp.Parameters.Add(new Parameter("p_mis_action", drIssues.mis_action));

                // mis_date may be null, and its typed getter throws StrongTypingException on null,
                // so DBNull is passed explicitly.
                if (drIssues.Ismis_dateNull())
                {
                    sp.Parameters.Add(new Parameter("p_mis_date", DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new Parameter("p_mis_date", drIssues.mis_date));
                }                

                // These fields are read through typed getters, so a null value raises
                // StrongTypingException, a SystemException; the public overload then rolls back
                // every row saved so far.
                sp.Parameters.Add(new Parameter("p_mis_details", drIssues.mis_details));
                sp.Parameters.Add(new Parameter("p_mis_issue_no", drIssues.mis_issue_no));
                sp.Parameters.Add(new Parameter("p_mis_matter_no", drIssues.mis_matter_no));
                sp.Parameters.Add(new Parameter("p_mis_status", drIssues.mis_status));


                // Same null handling as mis_date, for the status date.
                if (drIssues.Ismis_status_dateNull())
                {
                    sp.Parameters.Add(new Parameter("p_mis_status_date", DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new Parameter("p_mis_status_date", drIssues.mis_status_date));
                }

                sp.Parameters.Add(new Parameter("p_mis_summary", drIssues.mis_summary));
                sp.Parameters.Add(new Parameter("p_mis_type", drIssues.mis_type));

                // A fresh statement and command are built for each row, and all of them share the
                // caller's transaction.
                IDbCommand updateCmd = sp.Command;
                updateCmd.Transaction = tran;
                updateCmd.Connection = tran.Connection;

                SqlManager.ExecuteNonQuery(updateCmd);

            }
        }
        #endregion

        #region DeleteMatterIssue

        /// <summary>
        /// Deletes every issue listed in dds as a single unit of work, with the same rollback and
        /// close steps as UpdateMatterIssues.
        /// </summary>
        public void DeleteMatterIssue(DeleteDataSet dds)
        {

            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
                this.DeleteMatterIssue(dds, tran);
                tran.Commit();
                return;
            }
            catch (SystemException sysEx)
            {
                try { tran.Rollback(); }
                catch { }
                throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Unable to delete matter issue", sysEx);
            }
            finally
            {
                // CLOSE THE CONNECTION FOR THIS QUERY
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

        }

        /// <summary>
        /// Each Delete row removes one issue, with id passed as p_mis_issue_no. There is no null
        /// check, so a null dds raises NullReferenceException, which the public overload rolls back
        /// and wraps.
        /// </summary>
        internal void DeleteMatterIssue(DeleteDataSet dds, IDbTransaction tran)
        {
            
            foreach (DeleteDataSet.DeleteRow drDelete in dds.Delete.Rows)
            {
                SolriVex.Sql.Statements.StoredProcStatement sp = new SolriVex.Sql.Statements.StoredProcStatement("gsp_ma_mis_Delete");

                // The action is fixed to "Delete", and the acting user and date come from the
                // DeleteDataSet row, not from the issue itself.
                sp.Parameters.Add(new Parameter("p_action", "Delete"));
                sp.Parameters.Add(new Parameter("p_mis_act_date", drDelete.act_date));
                sp.Parameters.Add(new Parameter("p_mis_act_user", drDelete.act_user));
                sp.Parameters.Add(new Parameter("p_mis_issue_no", drDelete.id));
                
                IDbCommand deleteCmd = sp.Command;
                deleteCmd.Transaction = tran;
                deleteCmd.Connection = tran.Connection;

                SqlManager.ExecuteNonQuery(deleteCmd);
            }
        }
        #endregion
    }
}
