/*
 * Reads and writes matter-level records through stored procedures: recurring charges and their
 * allocations, estimated disbursements, status history and benchmark headers, plus an installment
 * audit history read. The internal recurring-charge methods join a transaction the caller owns and
 * never commit it. The public write methods open their own connection, begin a transaction, send
 * one stored-procedure call per row and commit once after the loop, rolling back and wrapping the
 * error in a ServiceException if a call fails. The read methods fill a typed table, or a plain
 * DataSet, through a data adapter and close the connection in a finally block.
 * UpdateRecurringCharges writes the charge rows before the allocation rows, because a charge id
 * returned by the procedure is first copied into the pending allocations that point at it.
 */
using System;
using System.Data;
using System.Data.Common;

using SolriVex.Protect;

using SolriVex.Common;
using SolriVex.PracticeManagement.ApplicationService;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.General;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using SolriVex.DocumentManagement.Models;
using System.Linq;

namespace SolriVex.PracticeManagement.ApplicationService.Matter
{
    public partial class MatterManager : MarshalByRefObject
    {

        /// <summary>
        /// Works in two passes inside the caller's transaction: first every charge row, then every
        /// allocation row. Row states are read but never accepted, so the caller's dataset keeps
        /// its Added, Modified and Deleted marks after this returns. Deleted charge rows are
        /// skipped, so removing a charge goes through DeleteRecurringCharges instead.
        /// </summary>
        internal void UpdateRecurringCharges(RecurringChDataSet dsRecurring, IDbTransaction trans)
        {
            foreach (RecurringChDataSet.Recurring_ChRow row in dsRecurring.Recurring_Ch)
            {

                // Unchanged rows match no case in the switch below, so they keep this empty action
                // and are still sent to the update procedure.
                var operation = "";
                // The id is captured before the call so it can be compared with the id the
                // procedure returns. Reading rc_ID on a Deleted row would throw, because a deleted
                // row has no current version, hence the 0 for that state.
                var originalRcId = row.RowState == DataRowState.Deleted ? 0 : row.rc_ID;
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        // The activity date is written into the dataset row itself, so the
                        // caller's row keeps the timestamp that was sent.
                        row.rc_act_date = DateTime.Now;
                        operation = "Add";
                        break;
                    case DataRowState.Modified:
                        operation = "Modify";
                        break;
                    case DataRowState.Deleted:
                        continue;
                }


                // Nullable columns are tested with their Is...Null methods first, because a typed
                // row's property throws when the stored value is DBNull. Those columns get
                // DBNull.Value, while the other columns are read directly and must hold values.
                StoredProcStatement s = new StoredProcStatement("gsp_ma_rc_Update");
                s.Parameters.Add(new Parameter("p_action", operation));
                s.Parameters.Add(new Parameter("p_rc_act_date", row.rc_act_date));
                s.Parameters.Add(new Parameter("p_rc_act_user", row.rc_act_user));
                s.Parameters.Add(new Parameter("p_rc_amount", row.rc_amount));
                // Both branches are cast to object so the conditional expression has one type that
                // can carry either DBNull or the amount.
                s.Parameters.Add(new Parameter("p_rc_initial_amount", row.Isrc_initial_amountNull() ? (object)DBNull.Value : (object)row.rc_initial_amount));
                s.Parameters.Add(new Parameter("p_rc_final_amount", row.Isrc_final_amountNull() ? (object)DBNull.Value : (object)row.rc_final_amount));
                s.Parameters.Add(new Parameter("p_rc_comments", row.rc_comments));
                s.Parameters.Add(new Parameter("p_rc_date_fi", row.rc_date_fi));
                if (row.Isrc_date_lcNull())
                {
                    s.Parameters.Add(new Parameter("p_rc_date_lc", DBNull.Value));
                }
                else
                {
                    s.Parameters.Add(new Parameter("p_rc_date_lc", row.rc_date_lc));
                }
                s.Parameters.Add(new Parameter("p_rc_date_re", row.rc_date_re));
                s.Parameters.Add(new Parameter("p_rc_date_st", row.rc_date_st));
                s.Parameters.Add(new Parameter("p_rc_dd_ref", row.rc_dd_ref));
                s.Parameters.Add(new Parameter("p_rc_details", row.rc_details));
                s.Parameters.Add(new Parameter("p_rc_exp_type", row.rc_exp_type));
                s.Parameters.Add(new Parameter("p_rc_freq", row.rc_freq));
                s.Parameters.Add(new Parameter("p_rc_freq_ind", row.rc_freq_ind));
                // InputOutput lets the procedure send back the id it settled on. That value is
                // read from the command after the call rather than from the row.
                s.Parameters.Add(new Parameter("p_rc_id", row.rc_ID, ParameterDirection.InputOutput));
                s.Parameters.Add(new Parameter("p_rc_matter", row.rc_matter));
                if (row.Isrc_supplierNull())
                {
                    s.Parameters.Add(new Parameter("p_rc_supplier", DBNull.Value));
                }
                else
                {
                    s.Parameters.Add(new Parameter("p_rc_supplier", row.rc_supplier));
                }
                if (row.Isrc_tr_typeNull())
                {
                    s.Parameters.Add(new Parameter("p_rc_tr_type", DBNull.Value));
                }
                else
                {
                    s.Parameters.Add(new Parameter("p_rc_tr_type", row.rc_tr_type));
                }

                IDbCommand cmd = s.Command;
                cmd.Transaction = trans;
                cmd.Connection = trans.Connection;
                SqlManager.ExecuteNonQuery(cmd);

                // The returned id is looked up in the command's parameters as "@p_rc_id" and cast
                // to int, so a DBNull coming back there would make the cast throw.
                var newRcId = (int)((IDataParameter)cmd.Parameters["@p_rc_id"]).Value;

                // For example, a new charge held with id -1 that comes back as 57 has every
                // allocation with rca_rc_id -1 repointed to 57. Only Added or Modified allocations
                // are changed, and the second pass then sends them with the real charge id.
                if (originalRcId != newRcId)
                {
                    foreach (
                        var allocated in
                            dsRecurring.Recurring_Ch_Allocations.Where(
                                r =>
                                r.rca_rc_id == originalRcId && r.RowState != DataRowState.Deleted &&
                                r.RowState != DataRowState.Unchanged))
                    {
                        // Setting the column keeps an Added row Added and a Modified row Modified,
                        // so the action chosen in the second pass does not change.
                        allocated.rca_rc_id = newRcId;
                    }
                }
            }

            // This pass runs only after every charge row has been sent, so the repointed charge
            // ids above are the ones written.
            foreach (RecurringChDataSet.Recurring_Ch_AllocationsRow row in dsRecurring.Recurring_Ch_Allocations)
            {
                if (row.RowState == DataRowState.Deleted)
                {
                    // A deleted allocation has only its Original version, so its id, date and user
                    // are read from that version and packed into a DeleteDataSet. The delete runs
                    // through DeleteRecurringChargesAllocation on the same transaction. The casts
                    // throw if any of those original values is DBNull.
                    DeleteRecurringChargesAllocation(GeneralManager.GetDeleteDataSet((int)row[dsRecurring.Recurring_Ch_Allocations.rca_idColumn, DataRowVersion.Original],
                                                                                     (DateTime)row[dsRecurring.Recurring_Ch_Allocations.rca_act_dateColumn, DataRowVersion.Original],
                                                                                     (string)row[dsRecurring.Recurring_Ch_Allocations.rca_act_userColumn, DataRowVersion.Original]), trans);
                }
                else if (row.RowState == DataRowState.Added || row.RowState == DataRowState.Modified)
                {
                    // Only Added and Modified allocations reach this point. Unchanged rows are not
                    // sent at all, which differs from the charge pass above.
                    StoredProcStatement s = new StoredProcStatement("gsp_ma_rca_Update");
                    s.Parameters.Add(new Parameter("p_action", (row.RowState == DataRowState.Added ? "Add" : "Modify")));
                    s.Parameters.Add(new Parameter("p_rca_act_date", row.rca_act_date, ParameterDirection.InputOutput));
                    s.Parameters.Add(new Parameter("p_rca_act_user", row.rca_act_user));
                    s.Parameters.Add(new Parameter("p_rca_final_amount", row.rca_final_amount));
                    s.Parameters.Add(new Parameter("p_rca_id", row.rca_id, ParameterDirection.InputOutput));
                    s.Parameters.Add(new Parameter("p_rca_initial_amount", row.rca_initial_amount));
                    s.Parameters.Add(new Parameter("p_rca_rc_id", row.rca_rc_id));
                    s.Parameters.Add(new Parameter("p_rca_recurring_amount", row.rca_recurring_amount));
                    s.Parameters.Add(new Parameter("p_rca_resource", row.rca_resource));

                    IDbCommand cmd = s.Command;
                    cmd.Transaction = trans;
                    cmd.Connection = trans.Connection;
                    SqlManager.ExecuteNonQuery(cmd);
                }
            }
        }

        /// <summary>
        /// Wraps the internal overload in its own connection and transaction, so every row in dds
        /// is deleted or none is. BeginTransaction is called on the connection exactly as
        /// CreateConnection returns it.
        /// </summary>
        public void DeleteRecurringCharges(DeleteDataSet dds)
        {
            IDbConnection cn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                tran = cn.BeginTransaction();

                DeleteRecurringCharges(dds, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    // A failing rollback is swallowed, so the exception that gets wrapped is the
                    // original one. If BeginTransaction itself threw, tran is still null and the
                    // resulting NullReferenceException is swallowed the same way.
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Delete recurring charge", e);
            }
            finally
            {
                // The connection is closed only if it is still open.
                if (cn.State.Equals(ConnectionState.Open))
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Sends one gsp_ma_rc_Delete call per row in the caller's transaction and leaves the
        /// commit to the caller. An empty Delete table sends nothing.
        /// </summary>
        internal void DeleteRecurringCharges(DeleteDataSet dds, IDbTransaction tran)
        {
            foreach (DeleteDataSet.DeleteRow row in dds.Delete)
            {
                StoredProcStatement s = new StoredProcStatement("gsp_ma_rc_Delete");
                s.Parameters.Add(new Parameter("p_action", "Delete"));
                // An act_date equal to the date parsed from "01/01/01" is treated as no date and
                // sent as DBNull. DateTime.Parse reads that string using the current culture.
                if (row.act_date == DateTime.Parse("01/01/01"))
                {
                    s.Parameters.Add(new Parameter("p_rc_act_date", DBNull.Value));
                }
                else
                {
                    s.Parameters.Add(new Parameter("p_rc_act_date", row.act_date));
                }
                s.Parameters.Add(new Parameter("p_rc_act_user", row.act_user));
                s.Parameters.Add(new Parameter("p_rc_id", row.id));

                IDbCommand cmd = s.Command;
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;
                SqlManager.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Works like DeleteRecurringCharges for allocation rows, but act_date is always sent as it
        /// is, with no check for the "01/01/01" date.
        /// </summary>
        internal void DeleteRecurringChargesAllocation(DeleteDataSet dds, IDbTransaction tran)
        {
            foreach (DeleteDataSet.DeleteRow row in dds.Delete)
            {
                StoredProcStatement s = new StoredProcStatement("gsp_ma_rca_Delete");
                s.Parameters.Add(new Parameter("p_action", "Delete"));
                s.Parameters.Add(new Parameter("p_rca_act_date", row.act_date));
                s.Parameters.Add(new Parameter("p_rca_act_user", row.act_user));
                s.Parameters.Add(new Parameter("p_rca_id", row.id));

                IDbCommand cmd = s.Command;
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;
                SqlManager.ExecuteNonQuery(cmd);
            }
        }


        /// <summary>
        /// Returns an untyped DataSet. Fill adds one table for each result set the procedure
        /// returns, under the adapter's default table names, so callers must not rely on any typed
        /// schema.
        /// </summary>
        public DataSet GetInstallmentAuditHistory(int MatterNo, string actUser)
        {
            // The connection is created before the try block, so an error while creating it
            // reaches the caller without being wrapped in a ServiceException.
            IDbConnection cn = SqlManager.CreateConnection(true);
            DataSet result = new DataSet();

            try
            {
                StoredProcStatement s = new StoredProcStatement("usp_ma_ins_Audit");
                s.Parameters.Add(new Parameter("p_ins_matter", MatterNo));
                s.Parameters.Add(new Parameter("p_ins_act_user", actUser));
                IDbCommand cmd = s.Command;
                cmd.Connection = cn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(result);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Could not retrieve Matter Installment Audit History", e);
            }
            finally
            {
                if (cn != null)
                {
                    if (cn.State.Equals(ConnectionState.Open))
                    {
                        cn.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Fills only the Matter_Est_Disbursements table, which stays empty if no row has that id.
        /// With the adapter's default settings the filled rows are Unchanged, and
        /// UpdateEstimatedDisbursement sends Unchanged rows as "Modify".
        /// </summary>
        public SolriVex.PracticeManagement.DataSets.EstimatedDisbursementsDataSet GetEstimatedDisbursement(int id)
        {
            IDbConnection cn = SqlManager.CreateConnection(true);
            // The typed dataset is built before the try block and returned even if its table is
            // empty.
            SolriVex.PracticeManagement.DataSets.EstimatedDisbursementsDataSet dataSet = new SolriVex.PracticeManagement.DataSets.EstimatedDisbursementsDataSet();

            try
            {
                StoredProcStatement s = new StoredProcStatement("usp_ma_mde_SearchByID");
                s.Parameters.Add(new Parameter("p_mde_id", id));

                IDbCommand cmd = s.Command;
                cmd.Connection = cn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(dataSet.Matter_Est_Disbursements);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Estimated disbursements search error", e);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
            return dataSet;
        }

        /// <summary>
        /// Works like GetEstimatedDisbursement, but matches rows on the file indicator and file
        /// number pair, and may return any number of rows.
        /// </summary>
        public SolriVex.PracticeManagement.DataSets.EstimatedDisbursementsDataSet GetEstimatedDisbursements(string fileInd, int fileNo)
        {
            IDbConnection cn = SqlManager.CreateConnection(true);
            SolriVex.PracticeManagement.DataSets.EstimatedDisbursementsDataSet dataSet = new SolriVex.PracticeManagement.DataSets.EstimatedDisbursementsDataSet();

            try
            {
                StoredProcStatement s = new StoredProcStatement("usp_ma_mde_SearchByFileNo");
                s.Parameters.Add(new Parameter("p_mde_file_ind", fileInd));
                s.Parameters.Add(new Parameter("p_mde_file_no", fileNo));

                IDbCommand cmd = s.Command;
                cmd.Connection = cn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(dataSet.Matter_Est_Disbursements);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Estimated disbursements search error", e);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
            return dataSet;
        }

        /// <summary>
        /// Every row in the table is sent, deleted rows to the delete procedure and unchanged rows
        /// as "Modify", inside one transaction that commits only after all rows succeed.
        /// </summary>
        public void UpdateEstimatedDisbursement(SolriVex.PracticeManagement.DataSets.EstimatedDisbursementsDataSet ds)
        {
            IDbConnection cn = null;
            IDbTransaction tran = null;

            try
            {
                // The connection is created inside the try block, so cn can still be null when
                // finally runs, which is why that null check is needed here.
                cn = SqlManager.CreateConnection(true);
                tran = cn.BeginTransaction();

                foreach (SolriVex.PracticeManagement.DataSets.EstimatedDisbursementsDataSet.Matter_Est_DisbursementsRow matterDisRow in ds.Matter_Est_Disbursements)
                {
                    if (matterDisRow.RowState.Equals(DataRowState.Deleted))
                    {
                        // A deleted row exposes only its Original version, so its key and audit
                        // fields are read from that version for the delete procedure.
                        StoredProcStatement d = new StoredProcStatement("gsp_ma_mde_Delete");
                        d.Parameters.Add(new Parameter("p_action", "Delete"));
                        d.Parameters.Add(new Parameter("p_mde_act_date", matterDisRow["mde_act_date", DataRowVersion.Original]));
                        d.Parameters.Add(new Parameter("p_mde_act_user", matterDisRow["mde_act_user", DataRowVersion.Original]));
                        d.Parameters.Add(new Parameter("p_mde_id", matterDisRow["mde_id", DataRowVersion.Original]));

                        IDbCommand dcmd = d.Command;
                        dcmd.Connection = cn;
                        dcmd.Transaction = tran;
                        SqlManager.ExecuteNonQuery(dcmd);
                        continue;
                    }
                    StoredProcStatement s = new StoredProcStatement("gsp_ma_mde_Update");
                    // Any state other than Added maps to "Modify".
                    if (matterDisRow.RowState.Equals(DataRowState.Added)) s.Parameters.Add(new Parameter("p_action", "Add"));
                    else s.Parameters.Add(new Parameter("p_action", "Modify"));
                    // mde_id is a plain input even for "Add", so any id the procedure assigns is
                    // not written back into the dataset row.
                    s.Parameters.Add(new Parameter("p_mde_id", matterDisRow.mde_id));
                    s.Parameters.Add(new Parameter("p_mde_file_ind", matterDisRow.mde_file_ind));
                    s.Parameters.Add(new Parameter("p_mde_file_no", matterDisRow.mde_file_no));
                    s.Parameters.Add(new Parameter("p_mde_code", matterDisRow.mde_code));
                    s.Parameters.Add(new Parameter("p_mde_units", matterDisRow.mde_units));
                    s.Parameters.Add(new Parameter("p_mde_amount", matterDisRow.mde_amount));
                    s.Parameters.Add(new Parameter("p_mde_remarks", matterDisRow.mde_remarks));
                    s.Parameters.Add(new Parameter("p_mde_act_date", matterDisRow.mde_act_date));
                    s.Parameters.Add(new Parameter("p_mde_act_user", matterDisRow.mde_act_user));

                    IDbCommand cmd = s.Command;
                    cmd.Connection = cn;
                    cmd.Transaction = tran;
                    SqlManager.ExecuteNonQuery(cmd);
                }
                // The commit runs only after the whole loop, because any failed call throws out of
                // it first. The dataset's row states are not accepted afterwards.
                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    // As in the other write methods, a rollback failure is swallowed, including
                    // the null tran left when the connection or the transaction could not be
                    // created.
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Unable to update estimated disbursement", e);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Deletes each DeleteDataSet row by id with its activity date and user in a single
        /// transaction. Unlike the update methods, this one catches every System.Exception before
        /// rolling back and wrapping.
        /// </summary>
        public void DeleteEstimatedDisbursement(DeleteDataSet dds)
        {
            IDbConnection cn = null;
            IDbTransaction tran = null;

            try
            {
                cn = SqlManager.CreateConnection(true);
                tran = cn.BeginTransaction();

                // Rows are sent in table order, and one failure stops the loop and rolls back the
                // deletes already sent.
                foreach (DeleteDataSet.DeleteRow row in dds.Delete)
                {
                    StoredProcStatement s = new StoredProcStatement("gsp_ma_mde_Delete");
                    s.Parameters.Add(new Parameter("p_action", "Delete"));
                    s.Parameters.Add(new Parameter("p_mde_act_date", row.act_date));
                    s.Parameters.Add(new Parameter("p_mde_act_user", row.act_user));
                    s.Parameters.Add(new Parameter("p_mde_id", row.id));

                    IDbCommand cmd = s.Command;
                    cmd.Connection = cn;
                    cmd.Transaction = tran;
                    SqlManager.ExecuteNonQuery(cmd);
                }
                tran.Commit();
            }
            catch (System.Exception e)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Unable to delete Estimated Disbursement", e);
            }
            finally
            {
                if (cn != null)
                {
                    if (cn.State.Equals(ConnectionState.Open))
                    {
                        cn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Fills Matter_Status_History with the rows matching one history id. The rows arrive
        /// Unchanged, and UpdateStatusHistory would send them back as "Modify".
        /// </summary>
        public MatterStatusHistoryDataSet GetStatusHistory(int id)
        {
            IDbConnection cn = SqlManager.CreateConnection(true);
            MatterStatusHistoryDataSet dataSet = new MatterStatusHistoryDataSet();

            try
            {
                StoredProcStatement s = new StoredProcStatement("usp_ma_msh_SearchByID");
                s.Parameters.Add(new Parameter("p_msh_id", id));

                IDbCommand cmd = s.Command;
                cmd.Connection = cn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(dataSet.Matter_Status_History);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Status history search error", e);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
            return dataSet;
        }

        /// <summary>
        /// Mirrors DeleteEstimatedDisbursement for status history rows: one gsp_ma_msh_Delete call
        /// per DeleteDataSet row in one transaction, with any exception rolled back and wrapped.
        /// </summary>
        public void DeleteStatusHistory(DeleteDataSet dds)
        {
            IDbConnection cn = null;
            IDbTransaction tran = null;

            try
            {
                cn = SqlManager.CreateConnection(true);
                tran = cn.BeginTransaction();

                foreach (DeleteDataSet.DeleteRow row in dds.Delete)
                {
                    StoredProcStatement s = new StoredProcStatement("gsp_ma_msh_Delete");
                    s.Parameters.Add(new Parameter("p_action", "Delete"));
                    s.Parameters.Add(new Parameter("p_msh_act_date", row.act_date));
                    s.Parameters.Add(new Parameter("p_msh_act_user", row.act_user));
                    s.Parameters.Add(new Parameter("p_msh_id", row.id));

                    IDbCommand cmd = s.Command;
                    cmd.Connection = cn;
                    cmd.Transaction = tran;
                    SqlManager.ExecuteNonQuery(cmd);
                }
                tran.Commit();
            }
            catch (System.Exception e)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Unable to delete Status History", e);
            }
            finally
            {
                if (cn != null)
                {
                    if (cn.State.Equals(ConnectionState.Open))
                    {
                        cn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Sends every Matter_Status_History row in one transaction, and the commit happens only
        /// after all of them succeed. As elsewhere, only SystemException-derived errors trigger the
        /// rollback and the ServiceException wrapper.
        /// </summary>
        public void UpdateStatusHistory(MatterStatusHistoryDataSet ds)
        {
            IDbConnection cn = null;
            IDbTransaction tran = null;

            try
            {
                cn = SqlManager.CreateConnection(true);
                tran = cn.BeginTransaction();

                // Rows map the same way as in UpdateEstimatedDisbursement: deleted rows go to the
                // delete procedure, only Added sends "Add", and every other state sends "Modify".
                foreach (MatterStatusHistoryDataSet.Matter_Status_HistoryRow matterDisRow in ds.Matter_Status_History)
                {
                    if (matterDisRow.RowState.Equals(DataRowState.Deleted))
                    {
                        // A deleted row exposes only its Original version, so its key and audit
                        // fields are read from that version for the delete procedure.
                        StoredProcStatement d = new StoredProcStatement("gsp_ma_msh_Delete");
                        d.Parameters.Add(new Parameter("p_action", "Delete"));
                        d.Parameters.Add(new Parameter("p_msh_act_date", matterDisRow["msh_act_date", DataRowVersion.Original]));
                        d.Parameters.Add(new Parameter("p_msh_act_user", matterDisRow["msh_act_user", DataRowVersion.Original]));
                        d.Parameters.Add(new Parameter("p_msh_id", matterDisRow["msh_id", DataRowVersion.Original]));

                        IDbCommand dcmd = d.Command;
                        dcmd.Connection = cn;
                        dcmd.Transaction = tran;
                        SqlManager.ExecuteNonQuery(dcmd);
                        continue;
                    }
                    StoredProcStatement s = new StoredProcStatement("gsp_ma_msh_Update");
                    if (matterDisRow.RowState.Equals(DataRowState.Added)) s.Parameters.Add(new Parameter("p_action", "Add"));
                    else s.Parameters.Add(new Parameter("p_action", "Modify"));
                    // The id is sent as a plain input, so an id assigned on "Add" does not come
                    // back into the row.
                    s.Parameters.Add(new Parameter("p_msh_id", matterDisRow.msh_id));
                    s.Parameters.Add(new Parameter("p_msh_file_ind", matterDisRow.msh_file_ind));
                    s.Parameters.Add(new Parameter("p_msh_file_no", matterDisRow.msh_file_no));
                    s.Parameters.Add(new Parameter("p_msh_status", matterDisRow.msh_status));
                    s.Parameters.Add(new Parameter("p_msh_start_date", matterDisRow.msh_start_date));
                    s.Parameters.Add(new Parameter("p_msh_end_date", matterDisRow["msh_end_date"])); //this is done ONLY for null values to work. matterDisRow.msh_end_date dosen't insert DBNull if set to null. This setting up will avoid that
                    // Unlike the end date, these typed accessors throw if the column holds DBNull,
                    // so the start date and activity fields must have values.
                    s.Parameters.Add(new Parameter("p_msh_act_date", matterDisRow.msh_act_date));
                    s.Parameters.Add(new Parameter("p_msh_act_user", matterDisRow.msh_act_user));

                    IDbCommand cmd = s.Command;
                    cmd.Connection = cn;
                    cmd.Transaction = tran;
                    SqlManager.ExecuteNonQuery(cmd);
                }
                // Row states in ds are left as they were after the commit.
                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Unable to update status history", e);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Works like GetStatusHistory(int), but selects every history row for a file indicator and
        /// file number pair.
        /// </summary>
        public MatterStatusHistoryDataSet GetStatusHistory(string fileInd, int fileNo)
        {
            IDbConnection cn = SqlManager.CreateConnection(true);
            MatterStatusHistoryDataSet dataSet = new MatterStatusHistoryDataSet();

            try
            {
                StoredProcStatement s = new StoredProcStatement("usp_ma_msh_SearchByFileNo");
                s.Parameters.Add(new Parameter("p_msh_file_ind", fileInd));
                s.Parameters.Add(new Parameter("p_msh_file_no", fileNo));

                IDbCommand cmd = s.Command;
                cmd.Connection = cn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(dataSet.Matter_Status_History);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Status history search error", e);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
            return dataSet;
        }

        /// <summary>
        /// Fills only Bench_Mark_Header for one benchmark id. Any other tables in the returned
        /// dataset stay empty.
        /// </summary>
        public SolriVex.PracticeManagement.DataSets.BenchmarksDataSet GetBenchmark(int id)
        {
            IDbConnection cn = SqlManager.CreateConnection(true);
            SolriVex.PracticeManagement.DataSets.BenchmarksDataSet dataSet = new SolriVex.PracticeManagement.DataSets.BenchmarksDataSet();

            try
            {
                StoredProcStatement s = new StoredProcStatement("usp_ma_bh_GetBenchmark");
                s.Parameters.Add(new Parameter("p_bh_id", id));

                IDbCommand cmd = s.Command;
                cmd.Connection = cn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(dataSet.Bench_Mark_Header);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Get Benchmark error", e);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
            return dataSet;
        }

        /// <summary>
        /// The procedure is called with no parameters and its rows go into Bench_Mark_Header, the
        /// only table filled.
        /// </summary>
        public SolriVex.PracticeManagement.DataSets.BenchmarksDataSet GetBenchmarks()
        {
            IDbConnection cn = SqlManager.CreateConnection(true);
            SolriVex.PracticeManagement.DataSets.BenchmarksDataSet dataSet = new SolriVex.PracticeManagement.DataSets.BenchmarksDataSet();

            try
            {
                StoredProcStatement s = new StoredProcStatement("usp_ma_bh_GetBenchmarks");

                IDbCommand cmd = s.Command;
                cmd.Connection = cn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(dataSet.Bench_Mark_Header);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Benchmark search error", e);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
            return dataSet;
        }

        /// <summary>
        /// Works like GetBenchmarks, filtered by work type. Errors are wrapped with the same
        /// message, so the two cannot be told apart by message alone.
        /// </summary>
        public BenchmarksDataSet GetBenchmarksByWorkType(string workType)
        {
            var cn = SqlManager.CreateConnection(true);
            var dataSet = new BenchmarksDataSet();

            try
            {
                var s = new StoredProcStatement("usp_ma_bh_GetBenchmarksByWorkType");
                s.Parameters.Add(new Parameter("p_bh_work_type", workType));

                var cmd = s.Command;
                cmd.Connection = cn;
                var da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(dataSet.Bench_Mark_Header);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Benchmark search error", e);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
            return dataSet;
        }
    }
}
