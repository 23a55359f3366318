/*
 * Reads, validates, saves, reverses and prints cash receipts and their allocation rows through
 * database stored procedures, and reads and updates bank deposit listings. Most methods open a
 * connection from SqlManager, bind named parameters onto a StoredProcStatement, run it or fill a
 * typed table from it, wrap any SystemException in a ServiceException, and close the connection in
 * finally, so nothing but the event service is kept between calls. UpdateReceipt is the one
 * multi-step write: it saves the receipt row, then its added or modified allocations, then
 * investment history rows for one matter through InvestmentHistoryUpdate, all inside one
 * transaction committed at the end. ReverseReceipt first runs CanReceiptBeReversed, then the
 * reversal procedure, then reloads the receipt with its allocations through the search methods and
 * raises an ItemReversed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using System.Data.Common;
using SolriVex.Models.Accounting;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Helpers;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Notifications;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Interfaces;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events;
using SolriVex.Common;
using SolriVex.Common.ExtensionMethods;

namespace SolriVex.PracticeManagement.ApplicationService.Accounting
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets callers in another application domain use an instance
    /// through a remoting proxy rather than a copy. Each instance holds only its event service;
    /// database connections are created and closed within each call.
    /// </summary>
    public class AccountsReceivableManager : MarshalByRefObject
    {
        #region Fields (1) 

        /// <summary>
        /// Event sink used only by ReverseReceipt to announce a finished reversal; it is set once
        /// in the constructor and not reassigned anywhere in this class.
        /// </summary>
        private readonly IEventService _eventService;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Initializes a new instance of the AccountsReceivableManager class.
        /// </summary>
        public AccountsReceivableManager()
        {
            // Every new manager builds its own TemporaryEventService; the null-conditional call in
            // ReverseReceipt still tolerates the field being null.
            _eventService = new TemporaryEventService();
        }

        #endregion Constructors 

        #region Methods 

        /// <summary>
        /// GetReceipt
        /// </summary>
        public AccountsReceivableDataSet GetReceipt(int ID)
        {
            // The typed dataset is returned even when no row matches the ID: Fill then adds
            // nothing and the Receipt table is simply empty, so callers must test the row count
            // rather than expect an exception.
            AccountsReceivableDataSet ds = new AccountsReceivableDataSet();

            // The state checks here and in finally let this method work whether CreateConnection
            // hands back the connection open or closed; it is closed only if it is open at the
            // end.
            IDbConnection conn = SqlManager.CreateConnection(true);

            try
            {
                if (!conn.State.Equals(ConnectionState.Open))
                {
                    conn.Open();
                }

                StoredProcStatement sp = new StoredProcStatement("usp_cs_csr_GetReceiptByID");
                sp.Parameters.Add(new Parameter("p_csr_id", ID));

                // The command comes from the statement and is given this connection before the
                // adapter is built, so the adapter runs on the connection opened above.
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                // Only the Receipt table of the dataset is filled; allocations are loaded
                // separately through SearchCashAllocationsByTranaction.
                da.Fill(ds.Receipt);
            }
            catch (SystemException ex)
            {
                // Any SystemException raised while opening or filling is rewrapped here with this
                // message and the ID, keeping the original as the inner exception.
                throw new ServiceException("Unable to obtain receipt. Record ID: " + ID + " does not exist in the database", ex);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

            return ds;
        }

        /// <summary>
        /// Draws the next value of the "CS" sequence from ParametersManager, passing the caller's
        /// transaction along with the request. UpdateReceipt calls it only for a receipt row in the
        /// Added state.
        /// </summary>
        private int GetNextReceiptNumber(IDbTransaction tran)
        {
            ParametersManager _par = new ParametersManager();
            return _par.GetNextSequenceNumber("CS", tran);
        }

        /// <summary>
        /// GetLastReceiptByEntity
        /// </summary>
        public AccountsReceivableDataSet GetLastReceiptByEntity(string EntityID, string Media)
        {
            // Fills the Receipt table from the last-receipt lookup keyed by client and media code;
            // an empty table means the procedure found nothing. Same open, fill and close pattern
            // as GetReceipt.
            AccountsReceivableDataSet ds = new AccountsReceivableDataSet();

            IDbConnection conn = SqlManager.CreateConnection(true);

            try
            {
                if (!conn.State.Equals(ConnectionState.Open))
                {
                    conn.Open();
                }

                StoredProcStatement sp = new StoredProcStatement("usp_cs_csr_GetLastReceiptByEntityID");
                sp.Parameters.Add(new Parameter("p_csr_client", EntityID));
                sp.Parameters.Add(new Parameter("p_csr_media", Media));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Receipt);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to obtain details about the previously issued receipt", ex);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

            return ds;
        }

        /// <summary>
        /// GetLastReceiptByBill
        /// </summary>
        public AccountsReceivableDataSet GetLastReceiptByBill(string BillNo, string Media)
        {
            // Same as GetLastReceiptByEntity but keyed on a bill reference number instead of the
            // client; only the first procedure parameter differs.
            AccountsReceivableDataSet ds = new AccountsReceivableDataSet();

            IDbConnection conn = SqlManager.CreateConnection(true);

            try
            {
                if (!conn.State.Equals(ConnectionState.Open))
                {
                    conn.Open();
                }

                StoredProcStatement sp = new StoredProcStatement("usp_cs_csr_GetLastReceiptByBillNo");
                sp.Parameters.Add(new Parameter("p_moi_ref_no", BillNo));
                sp.Parameters.Add(new Parameter("p_csr_media", Media));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Receipt);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to obtain details about the previously issued receipt", ex);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

            return ds;
        }

        /// <summary>
        /// Validate Receipt
        /// </summary>
        public void ValidateReceipt(string bank, string media, string client, string office, decimal amount, int physicalReceiptNumber, string receiptPrintFlag, string drawer, DateTime clearanceDate)
        {
            // Returns nothing, so the only outcome a caller can see is whether it throws: any
            // SystemException from connecting or executing comes back as a ServiceException with a
            // fixed message.
            IDbConnection conn = null;
            try
            {
                // Unlike the read methods, the connection is created inside the try and not opened
                // explicitly here, so the null check in finally also covers a failure in
                // CreateConnection itself.
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("srvcs_receiptv");
                sp.Parameters.Add(new Parameter("w_bank_no", bank));
                sp.Parameters.Add(new Parameter("w_media", media));
                sp.Parameters.Add(new Parameter("w_client", client));
                sp.Parameters.Add(new Parameter("w_office", office));
                sp.Parameters.Add(new Parameter("w_amount", amount));
                sp.Parameters.Add(new Parameter("w_prec_no", physicalReceiptNumber));
                sp.Parameters.Add(new Parameter("w_rpf", receiptPrintFlag));
                sp.Parameters.Add(new Parameter("w_drawer", drawer));
                sp.Parameters.Add(new Parameter("w_date", clearanceDate));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                SqlManager.ExecuteNonQuery(cmd);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to validate receipt header", ex);
            }
            finally
            {
                // Close is called without a state check; closing an ADO.NET connection that is
                // already closed does not throw.
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        public DataSet ValidateReceiptAllocation(string bank, DateTime tranDate, string client, string tranType, string expenseType, int matter, string trustFund, int min, string glAcct, string details, decimal amount)
        {
            // Whatever result sets the validation procedure returns are loaded into this untyped
            // DataSet, one table per set, so callers read the outcome from its tables as well as
            // from any exception.
            DataSet result = new DataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement statement = new StoredProcStatement("srvcs_disbursementv");
                statement.Parameters.Add(new Parameter("w_cstp_bank_no", bank));
                statement.Parameters.Add(new Parameter("w_cstp_date", tranDate));
                statement.Parameters.Add(new Parameter("w_cstp_client", client));
                statement.Parameters.Add(new Parameter("w_cstd_tr_type", tranType));
                statement.Parameters.Add(new Parameter("w_cstd_exp_typ", expenseType));
                statement.Parameters.Add(new Parameter("w_cstd_matter", matter));
                statement.Parameters.Add(new Parameter("w_cstd_trust_fund", trustFund));
                statement.Parameters.Add(new Parameter("w_cstd_min", min));
                statement.Parameters.Add(new Parameter("w_cstd_gl_acct", glAcct));
                statement.Parameters.Add(new Parameter("w_cstd_details", details));
                statement.Parameters.Add(new Parameter("w_cstd_amount", amount));

                IDbCommand cmd = statement.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(result);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to validate Receipt Allocation", ex);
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

            return result;
        }

        /// <summary>
        /// Update a receipt without any allocations
        /// </summary>
        public int UpdateReceipt(AccountsReceivableDataSet ds, string userId)
        {
            // Stays 0 when the dataset has no receipt row, in which case neither the receipt nor
            // its allocations are written.
            int receiptNumber = 0;

            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                // All writes in this method share this one transaction, so the receipt, its
                // allocations and any investment history are committed together at the end or
                // rolled back together on a SystemException.
                tran = conn.BeginTransaction();

                string procedure = "";
                // Only the first receipt row is read; any further receipt rows in the dataset are
                // ignored.
                if (ds.Receipt.Rows.Count > 0)
                {
                    // determine update type
                    switch (ds.Receipt[0].RowState)
                    {
                        case DataRowState.Added: procedure = "Add";
                                                    // A new receipt gets a fresh number from the
                                                    // sequence at save time; any csr_rec_no already on
                                                    // the row is not used.
                                                    receiptNumber = GetNextReceiptNumber(tran);
                            break;
                        case DataRowState.Modified: procedure = "Modify";
                            // An edited receipt keeps the number it was saved with, and that same
                            // number is stamped on every allocation written below.
                            receiptNumber = ds.Receipt[0].csr_rec_no;
                            break;
                        case DataRowState.Unchanged:
                            // An unchanged receipt keeps its empty action, but the allocations
                            // added or edited on it still take its stored number.
                            receiptNumber = ds.Receipt[0].csr_rec_no;
                            break;

                    }

                    // receipt action/update
                    StoredProcStatement statement = new StoredProcStatement("usp_cstp_Update");
                    // The action is "Add" or "Modify" from the switch above, or empty for an
                    // unchanged receipt; the procedure receives it alongside every receipt column.
                    statement.Parameters.Add(new Parameter("p_action", procedure));
                    statement.Parameters.Add(new Parameter("p_csr_act_date", ds.Receipt[0].csr_act_date));
                    statement.Parameters.Add(new Parameter("p_csr_act_usr", userId));
                    statement.Parameters.Add(new Parameter("p_csr_amount", ds.Receipt[0].csr_amount));
                    statement.Parameters.Add(new Parameter("p_csr_bank_no", ds.Receipt[0].csr_bank_no));
                    statement.Parameters.Add(new Parameter("p_csr_chq_bank", ds.Receipt[0].csr_chq_bank));
                    statement.Parameters.Add(new Parameter("p_csr_chq_loc", ds.Receipt[0].csr_chq_loc));
                    statement.Parameters.Add(new Parameter("p_csr_cl_date", ds.Receipt[0].csr_cl_date));
                    statement.Parameters.Add(new Parameter("p_csr_client", ds.Receipt[0].csr_client));
                    statement.Parameters.Add(new Parameter("p_csr_date", ds.Receipt[0].csr_date));
                    statement.Parameters.Add(new Parameter("p_csr_drawer", ds.Receipt[0].csr_drawer));
                    statement.Parameters.Add(new Parameter("p_csr_id", ds.Receipt[0].csr_id));
                    statement.Parameters.Add(new Parameter("p_csr_media", ds.Receipt[0].csr_media));
                    statement.Parameters.Add(new Parameter("p_csr_office", ds.Receipt[0].csr_office));
                    statement.Parameters.Add(new Parameter("p_csr_prec_no", ds.Receipt[0].csr_prec_no));
                    statement.Parameters.Add(new Parameter("p_csr_proc", ds.Receipt[0].csr_proc));
                    // The number decided above is sent instead of the row's own csr_rec_no, which
                    // is how a new receipt receives its sequence number.
                    statement.Parameters.Add(new Parameter("p_csr_rec_no", receiptNumber));
                    statement.Parameters.Add(new Parameter("p_csr_recd_fr", ds.Receipt[0].csr_recd_fr));
                    statement.Parameters.Add(new Parameter("p_csr_rpf", ds.Receipt[0].csr_rpf));

                    IDbCommand cmd = statement.Command;
                    cmd.Connection = conn;
                    // Each command is tied to the transaction explicitly as well as to the
                    // connection, which is how ADO.NET enlists it in the pending local
                    // transaction.
                    cmd.Transaction = tran;
                    SqlManager.ExecuteNonQuery(cmd);

                    // Each allocation is linked to the receipt through receiptNumber rather than
                    // its own cstd_rec_no column, so allocations on a new receipt pick up the
                    // freshly drawn number.
                    foreach (AccountsReceivableDataSet.AllocationsRow row in ds.Allocations.Rows)
                    {
                        procedure = "";

                        switch (row.RowState)
                        {
                            case DataRowState.Added: procedure = "Add"; break;
                            case DataRowState.Modified: procedure = "Modify"; break;
                            // Unchanged, deleted and detached allocation rows are skipped, so this
                            // loop only inserts or updates.
                            default: continue;
                        }

                        statement = new StoredProcStatement("gsp_cs_cstd_Update");
                        statement.Parameters.Add(new Parameter("p_action", procedure));
                        statement.Parameters.Add(new Parameter("p_cstd_act_dat", row.cstd_act_dat));
                        statement.Parameters.Add(new Parameter("p_cstd_act_usr", userId));
                        statement.Parameters.Add(new Parameter("p_cstd_amount", row.cstd_amount));
                        statement.Parameters.Add(new Parameter("p_cstd_apply_inv", row.cstd_apply_inv));
                        statement.Parameters.Add(new Parameter("p_cstd_audit_no", row.cstd_audit_no));
                        statement.Parameters.Add(new Parameter("p_cstd_bank_no", row.cstd_bank_no));
                        statement.Parameters.Add(new Parameter("p_cstd_date", row.cstd_date));
                        statement.Parameters.Add(new Parameter("p_cstd_details", row.cstd_details));
                        statement.Parameters.Add(new Parameter("p_cstd_gl_acct", row.cstd_gl_acct));
                        statement.Parameters.Add(new Parameter("p_cstd_id", row.cstd_ID));
                        statement.Parameters.Add(new Parameter("p_cstd_matter", row.cstd_matter));
                        statement.Parameters.Add(new Parameter("p_cstd_min", row.cstd_min));
                        statement.Parameters.Add(new Parameter("p_cstd_od_ind", row.cstd_od_ind));
                        statement.Parameters.Add(new Parameter("p_cstd_pno", row.cstd_pno));
                        statement.Parameters.Add(new Parameter("p_cstd_rec_no", receiptNumber));
                        statement.Parameters.Add(new Parameter("p_cstd_tr_type", row.cstd_tr_type));
                        statement.Parameters.Add(new Parameter("p_cstd_trust_fund", row.cstd_trust_fund));
                        statement.Parameters.Add(new Parameter("p_cstd_ybd", row.cstd_ybd));

                        // Each allocation runs as its own command on the shared connection and
                        // transaction, so the allocation rows are committed only together with the
                        // receipt.
                        cmd = statement.Command;
                        cmd.Connection = conn;
                        cmd.Transaction = tran;
                        SqlManager.ExecuteNonQuery(cmd);
                    }
                } 

                // Transaction types that can start an investment history update; allocations of
                // any other type never start one.
                var investmentTransactionTypes = new string[] { "TI", "TP", "TT", "TC" };

                foreach (var row in ds.Allocations.Rows)
                {
                    // Allocation rows are walked again here even when the receipt table is empty,
                    // and only rows not deleted whose transaction type is one of the four
                    // investment codes are considered. Contains<object> compares the boxed column
                    // value, so a DBNull or a type held in another case never matches.
                    if (((DataRow)row).RowState != DataRowState.Deleted && investmentTransactionTypes.Contains<object>(((DataRow)row)["cstd_tr_type"]))
                    {
                        // The matter column is unboxed straight to int, so it must hold an int
                        // value for this cast to succeed.
                        var matter = (int)((DataRow)row)["cstd_matter"];
                        string transactionCode = ((DataRow)row)["cstd_bank_no"].ToString();
                        // Looks up the CMTR parameter entries whose code equals this allocation's
                        // bank number; no transaction is passed to this lookup.
                        ParametersDataSet.ParametersDataTable pars = new ParametersManager().SearchByParTypeAndCode("CMTR", transactionCode).Parameters;
                        
                        // When a CMTR entry exists for the bank, an allocation whose matter equals
                        // Par_Num2 of its first row is passed over: for example, if that value is
                        // 500, an allocation on matter 500 is skipped and one on matter 12 goes on
                        // to the history update. With no CMTR entry nothing is passed over.
                        if (pars.Count > 0 && matter == (int) pars.Rows[0]["Par_Num2"])
                        {
                            continue;
                        }
                        
                        // The receipt number is passed as text, and the history is written on the
                        // same connection and transaction, so its rows commit together with the
                        // receipt at the commit below.
                        InvestmentHistoryUpdate(ds, receiptNumber.ToString(), userId, matter, conn, tran);
                        // The loop stops after the first qualifying allocation, so only that
                        // allocation's matter gets history rows; InvestmentHistoryUpdate itself
                        // covers every allocation on that matter.
                        break;
                    }
                }

                // Commit happens only after the receipt, its allocations and any history rows have
                // all been written.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    // A failing rollback is swallowed so the ServiceException below still carries
                    // the original error. If the failure came before BeginTransaction, tran is
                    // null and the resulting NullReferenceException is caught by the same empty
                    // catch.
                    tran.Rollback();
                } 
                catch
                { } 

                throw new ServiceException("Unable to update receipt", ex);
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
            // Returns the number drawn for a new receipt, the stored number for an existing one, or
            // 0 when there was no receipt row.
            return receiptNumber;
        }

        /// <summary>
        /// execute generic Cash Receipt Allocation search
        /// </summary>
        private AccountsReceivableDataSet ExecuteCashReceiptAllocationSearch(StoredProcStatement sp)
        {
            // Shared by the allocation search: the caller builds the procedure and its parameters,
            // and this method only attaches a connection and fills the Allocations table of a
            // fresh dataset. An empty table means no match.
            AccountsReceivableDataSet result = new AccountsReceivableDataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                // Allocation rows go into the typed Allocations table; the Receipt table of the
                // returned dataset stays empty.
                da.Fill(result.Allocations);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Cash receipt allocation search error", ex);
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

            return result;
        }

        /// <summary>
        /// SearchCashAllocationsByTranaction
        /// </summary>
        public AccountsReceivableDataSet SearchCashAllocationsByTranaction(string bankNo, int transNo)
        {
            // Loads the allocation rows of one receipt transaction, identified by bank number and
            // receipt transaction number, through ExecuteCashReceiptAllocationSearch.
            StoredProcStatement sp = new StoredProcStatement("usp_cs_cstd_SearchByTransaction");
            sp.Parameters.Add(new Parameter("p_cstd_bank_no", bankNo));
            sp.Parameters.Add(new Parameter("p_cstd_rec_no", transNo));

            return ExecuteCashReceiptAllocationSearch(sp);
        }

        /// <summary>
        /// execute generic Cash Receipt search
        /// </summary>
        private AccountsReceivableDataSet ExecuteCashReceiptSearch(StoredProcStatement sp)
        {
            // Receipt-table counterpart of ExecuteCashReceiptAllocationSearch, used by every
            // SearchCashReceipts method below; only the Receipt table of the returned dataset is
            // filled.
            AccountsReceivableDataSet result = new AccountsReceivableDataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(result.Receipt);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Cash receipt search error", ex);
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

            return result;
        }

        /// <summary>
        /// SearchCashReceiptsByEntityId
        /// </summary>
        public AccountsReceivableDataSet SearchCashReceiptsByEntityId(string client, DateTime date, int maxRecords)
        {
            // Finds receipts for one client, passing the date and a row limit through to the
            // procedure, which decides how the date filters.
            StoredProcStatement sp = new StoredProcStatement("usp_cs_cstp_SearchByEntityId");
            sp.Parameters.Add(new Parameter("p_csr_client", client));
            sp.Parameters.Add(new Parameter("p_csr_date", date));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return this.ExecuteCashReceiptSearch(sp);
        }

        /// <summary>
        /// SearchCashReceiptsByTranNo
        /// </summary>
        public AccountsReceivableDataSet SearchCashReceiptsByTranNo(string bankNo, int tranNo, int maxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_cs_cstp_SearchByTranNo");
            sp.Parameters.Add(new Parameter("p_csr_bank_no", bankNo));
            sp.Parameters.Add(new Parameter("p_csr_rec_no", tranNo));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return this.ExecuteCashReceiptSearch(sp);
        }

        public Receipt GetReceiptByBankAndReceiptTransaction(int transNo, string bank)
        {
            // int.MaxValue sets no practical row limit, and only the first returned receipt is
            // kept; the result is null when no receipt matches that bank and transaction number.
            var receipt = SearchCashReceiptsByTranNo(bank, transNo, int.MaxValue).Receipt.FromDataTable<Receipt>(true).FirstOrDefault();

            if (receipt != null)
            {
                // The allocations are looked up with the bank and transaction number read back
                // from the found receipt rather than from the arguments, then converted to
                // ReceiptAllocation objects.
                receipt.Allocations =
                    SearchCashAllocationsByTranaction(receipt.BankNo, receipt.ReceiptTransNo).Allocations.FromDataTable
                        <ReceiptAllocation>(true);
            }

            // Null when no receipt matched; otherwise the receipt with its allocations attached.
            return receipt;
        }

        /// <summary>
        /// SearchCashReceiptsByReceiptNo
        /// </summary>
        public AccountsReceivableDataSet SearchCashReceiptsByReceiptNo(string bankNo, int receiptNo, int maxRecords)
        {
            // Searches on p_csr_prec_no, the field ValidateReceipt fills from its
            // physicalReceiptNumber argument, rather than on the transaction number used by
            // SearchCashReceiptsByTranNo.
            StoredProcStatement sp = new StoredProcStatement("usp_cs_cstp_SearchByReceiptNo");
            sp.Parameters.Add(new Parameter("p_csr_bank_no", bankNo));
            sp.Parameters.Add(new Parameter("p_csr_prec_no", receiptNo));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return this.ExecuteCashReceiptSearch(sp);
        }

        /// <summary>
        /// SearchCashReceiptsByTodaysReceipts
        /// </summary>
        public AccountsReceivableDataSet SearchCashReceiptsByTodaysReceipts(string bankNo, int maxRecords)
        {
            // Only the bank and a row limit are sent; which day counts as today is decided by the
            // procedure, not by this code's clock.
            StoredProcStatement sp = new StoredProcStatement("usp_cs_cstp_SearchByTodaysReceipts");
            sp.Parameters.Add(new Parameter("p_csr_bank_no", bankNo));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return this.ExecuteCashReceiptSearch(sp);
        }

        /// <summary>
        /// SearchCashReceiptsByReceivedDate
        /// </summary>
        public AccountsReceivableDataSet SearchCashReceiptsByReceivedDate(DateTime searchReceivedDateFrom, DateTime searchReceivedDateTo, int maxRecords)
        {
            // Both ends of the received-date range are passed as given; whether they are inclusive
            // is left to the procedure.
            StoredProcStatement sp = new StoredProcStatement("usp_cs_cstp_SearchByReceivedDate");
            sp.Parameters.Add(new Parameter("p_received_date_from", searchReceivedDateFrom));
            sp.Parameters.Add(new Parameter("p_received_date_to", searchReceivedDateTo));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return this.ExecuteCashReceiptSearch(sp);
        }

        public AccountsReceivableDataSet SearchCashReceiptsByBankAndOffice(
            string bank, string office, bool excludeReversedReceipts)
        {
            var sp = new StoredProcStatement("usp_cs_cstp_SearchByBankAndOffice");

            sp.Parameters.Add(new Parameter("p_bank", bank));
            sp.Parameters.Add(new Parameter("p_office", office));
            // Unlike the other receipt searches, no row limit is sent; the bool is passed to the
            // procedure to leave out reversed receipts.
            sp.Parameters.Add(new Parameter("p_exclude_reversed_receipts", excludeReversedReceipts));

            return this.ExecuteCashReceiptSearch(sp);
        }

        public AccountsReceivableDataSet SearchCashReceiptsByBankDepositListingId(int listingId, int maxRecords)
        {
            // Lists the receipts attached to one bank deposit listing, up to maxRecords rows.
            StoredProcStatement sp = new StoredProcStatement("usp_cs_cstp_SearchByBankDepositListingId");
            sp.Parameters.Add(new Parameter("p_csr_bdl_id", listingId));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return this.ExecuteCashReceiptSearch(sp);
        }

        /// <summary>
        /// Starts a direct debit batch for receipt IDs passed as one string, then reads three
        /// values back from the procedure: the bank number, which the procedure may change and is
        /// therefore passed by ref, the run number and the count of processed records.
        /// </summary>
        public void GenerateDirectDebitsForReceipts(string receiptIds, string loginUser, ref string bankNo, out int runNumber, out int processedRecords)
        {
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_GenerateDirectDebitBatch");
                sp.Parameters.Add(new Parameter("w_receipt_list", receiptIds));
                // The bank number goes in and comes back through this InputOutput parameter, sized
                // to two characters.
                sp.Parameters.Add(new Parameter("w_bank_no", bankNo, ParameterDirection.InputOutput, DbType.String, 2));
                sp.Parameters.Add(new Parameter("w_login_user", loginUser));
                // DBNull.Value is only the initial value; output parameters are filled by the
                // procedure.
                sp.Parameters.Add(new Parameter("w_run_number", DBNull.Value, ParameterDirection.Output, DbType.Int32));
                sp.Parameters.Add(new Parameter("w_records_processed", DBNull.Value, ParameterDirection.Output, DbType.Int32));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                SqlManager.ExecuteNonQuery(cmd);

                // Output values are read back by name with an "@" prefix, so these names must
                // match the ones added above as they appear in the command's parameter collection.
                bankNo = ((IDataParameter)cmd.Parameters["@w_bank_no"]).Value.ToString();

                var strRunNumber = ((IDataParameter)cmd.Parameters["@w_run_number"]).Value.ToString();
                // A null run number becomes an empty string through ToString, int.Parse then
                // throws a FormatException, and the catch below turns that into a
                // ServiceException.
                runNumber = int.Parse(strRunNumber);

                var strProcessedRecords = ((IDataParameter)cmd.Parameters["@w_records_processed"]).Value.ToString();
                processedRecords = int.Parse(strProcessedRecords);
            }
            catch (SystemException ex)
            {
                // On this path the out values stay unassigned, but callers cannot read them
                // because the method throws.
                throw new ServiceException("Unable to process receipts", ex);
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
        /// GenerateDirectDebitsFile
        /// </summary>
        public DataSet GenerateDirectDebitsFile(int runNo, string bankNo, string loginUser, bool regenerate, out string errorMsg)
        {
            // Set first so it is empty on success; failures in this method do not throw but fill
            // errorMsg and return null.
            errorMsg = string.Empty;

            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("srvcs_csapca");
                sp.Parameters.Add(new Parameter("w_bank_no", bankNo));
                // The processing date comes from this server's local clock at the moment of the
                // call.
                sp.Parameters.Add(new Parameter("w_proc_date", DateTime.Now));
                sp.Parameters.Add(new Parameter("w_db_run", runNo));
                sp.Parameters.Add(new Parameter("w_login_user", loginUser));
                // The flag is sent as a single char, 'Y' to regenerate and 'N' otherwise.
                sp.Parameters.Add(new Parameter("w_regenerate", regenerate ? 'Y' : 'N'));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                var result = new DataSet();
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(result);

                // Returning from inside try still runs finally, so the connection is closed before
                // the caller gets the data.
                return result;
            }
            catch (SystemException ex)
            {
                // Any SystemException is reduced to its message text; the exception object itself
                // is not kept.
                errorMsg = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            // Reached only after a caught failure; a null result paired with a non-empty errorMsg
            // signals it.
            return null;
        }

        public bool CanReceiptBeReversed(string bankNo, int receiptNo, string loginUser, out string warningMsg, out string errorMsg )
        {
            // Both messages start empty so they hold a value on every path, including when the
            // method throws.
            warningMsg = string.Empty;
            errorMsg = string.Empty;
            IDbConnection conn = null;
            try
            {
                conn = SqlManager.CreateConnection(true);

                var sp = new StoredProcStatement("usp_CanReceiptBeReversed");
                sp.Parameters.Add(new Parameter("user", loginUser));
                sp.Parameters.Add(new Parameter("bankNo", bankNo));
                sp.Parameters.Add(new Parameter("receiptNo", receiptNo));
                // The message parameters are output only, up to 1024 characters each; the empty
                // strings passed in serve only as initial values.
                sp.Parameters.Add(new Parameter("errorMsg", errorMsg, ParameterDirection.Output, DbType.String, 1024));
                sp.Parameters.Add(new Parameter("warningMsg", warningMsg, ParameterDirection.Output, DbType.String, 1024));


                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                SqlManager.ExecuteNonQuery(cmd);

                // A null output turns into an empty string through DBNull's ToString, so no
                // message and an empty message read the same.
                warningMsg = ((IDataParameter)cmd.Parameters["@" + "warningMsg"]).Value.ToString();
                errorMsg = ((IDataParameter)cmd.Parameters["@" + "errorMsg"]).Value.ToString();
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Failed to check whether a receipt can be reversed", ex);
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }

            // The answer rests on errorMsg alone: for example an empty errorMsg with a warning set
            // still returns true, leaving the warning for the caller to show.
            return errorMsg == String.Empty;
        }

        public void ReverseReceipt(string bankNo, int receiptTransNo, string loginUser, string reason)
        {
            string warningMsg;
            string errorMsg;

            // The reversal is refused up front when the check reports an error; the warning text
            // is not used here.
            var result = CanReceiptBeReversed(bankNo, receiptTransNo, loginUser, out warningMsg, out errorMsg);

            if (!result)
            {
                // This refusal is a plain System.Exception raised before the try block, so it is
                // not wrapped in a ServiceException like the failures below.
                throw new System.Exception("Failed to reverse a receipt: " + errorMsg);
            }

            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                // The reversal itself: user, bank, receipt transaction number and reason go to one
                // procedure call with no transaction attached.
                var sp = new StoredProcStatement("srvcs_cscnl");

                sp.Parameters.Add(new Parameter("w_login_user", loginUser));
                sp.Parameters.Add(new Parameter("w_bank_no", bankNo));
                sp.Parameters.Add(new Parameter("w_rec_no", receiptTransNo));
                sp.Parameters.Add(new Parameter("w_reason", reason));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                SqlManager.ExecuteNonQuery(cmd);

                // The receipt is reloaded after the reversal procedure has run, so the event
                // carries the receipt and its allocations as the search procedures return them at
                // that point.
                var receipt = GetReceiptByBankAndReceiptTransaction(receiptTransNo, bankNo);
                // Wait blocks until the raised event's work completes; with a null service the
                // whole call, Wait included, is skipped.
                _eventService?.Raise<ItemReversed<Receipt>>(new ItemReversed<Receipt>(receipt)).Wait();
            }
            catch (SystemException ex)
            {
                // Reversal, reload and event failures of type SystemException all come back as
                // ServiceException; nothing in this method undoes the reversal procedure's work if
                // a later step fails.
                throw new ServiceException("Unable to reverse receipt", ex);
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        public FormsDataSet PrintReceipt(string BankNo, int ReceiptNo, string Copy, string LoginUser, string Action)
        {
            // Fills the FormData table of a fresh FormsDataSet with the output of the receipt
            // print procedure; the caller chooses the copy flag and the action.
            FormsDataSet result = new FormsDataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement statement = new StoredProcStatement("srvcs_csrec");
                statement.Parameters.Add(new Parameter("w_bank_no ", BankNo));
                statement.Parameters.Add(new Parameter("w_ref_no ", ReceiptNo));
                statement.Parameters.Add(new Parameter("w_copy ", Copy));
                statement.Parameters.Add(new Parameter("w_login_user ", LoginUser));
                statement.Parameters.Add(new Parameter("w_action ", Action));

                IDbCommand cmd = statement.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(result.FormData);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Print receipt", ex);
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

            return result;
        }

        /// <summary>
        /// Print Receipt with Copy flag = "COPY"
        /// </summary>
        public FormsDataSet PrintReceiptCopy(string BankNo, int receiptNo, string UserID)
        {
            // Same procedure as PrintReceipt, with the copy flag fixed to "COPY" and the action
            // fixed to "SINGLE".
            FormsDataSet result = new FormsDataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement statement = new StoredProcStatement("srvcs_csrec");
                statement.Parameters.Add(new Parameter("w_bank_no", BankNo));
                statement.Parameters.Add(new Parameter("w_ref_no", receiptNo));
                statement.Parameters.Add(new Parameter("w_copy", "COPY"));
                statement.Parameters.Add(new Parameter("w_login_user", UserID));
                statement.Parameters.Add(new Parameter("w_action", "SINGLE"));

                IDbCommand cmd = statement.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(result.FormData);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Print receipt", ex);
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

            return result;
        }

        /// <summary>
        /// Print Selected Receipts
        /// </summary>
        public FormsDataSet PrintSelectedReceipts(string bankNo, string ids, int receiptNo, string loginUser, string action, string office)
        {
            // Batch printing: the receipt IDs travel as one string, together with the first
            // receipt number, the office and the action, to a separate print procedure.
            FormsDataSet result = new FormsDataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement statement = new StoredProcStatement("srvcs_csrecb");
                statement.Parameters.Add(new Parameter("w_action", action));
                statement.Parameters.Add(new Parameter("w_bank_no", bankNo));
                statement.Parameters.Add(new Parameter("w_receipt_list", ids));
                statement.Parameters.Add(new Parameter("w_first_receipt_no", receiptNo));
                statement.Parameters.Add(new Parameter("w_office", office));
                statement.Parameters.Add(new Parameter("w_login_user ", loginUser));

                IDbCommand cmd = statement.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(result.FormData);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Print receipt", ex);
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

            return result;
        }

        public BankDepositListingDataSet.Bank_Deposit_ListingsDataTable SearchBankDepositListings(
            int maxRecords, bool onlyBdlsForFolioGen)
        {
            // The bank deposit listing calls hand the procedure name, a dictionary of named
            // arguments and an error message to SqlHelper, which runs the call and fills the typed
            // table.
            var args = new Dictionary<string, object> { { "p_max_records", maxRecords }, { "p_only_bdls_for_folio_gen", onlyBdlsForFolioGen } };

            return
              SqlHelper.FillDataTable<BankDepositListingDataSet.Bank_Deposit_ListingsDataTable>(
                 "usp_cs_bdl_Search", args, "Unable to retrieve data");
        }

        public void UpdateBankDepositListingFolioNo(int bdlId, int folioNo, string user)
        {
            // Records the folio number on one listing together with the acting user, through
            // SqlHelper with no result returned.
            var args = new Dictionary<string, object> { { "p_bdl_id", bdlId }, { "p_bdl_folio_no", folioNo }, { "p_bdl_act_user", user } };

            SqlHelper.ExecuteNonQuery("usp_cs_bdl_UpdateFolioNo", args, "Unable to execute query");
        }

        public BankDepositListingDataSet.Bank_Deposit_ListingsDataTable GetBankDepositListing(int bdlId)
        {
            // Loads one listing by its ID into the same typed table that SearchBankDepositListings
            // returns.
            var args = new Dictionary<string, object> { { "p_bdl_id", bdlId } };

            return SqlHelper.FillDataTable<BankDepositListingDataSet.Bank_Deposit_ListingsDataTable>("usp_cs_bdl_GetById", args, "Unable to retrieve data");
        }

        #endregion Methods 

        /// <summary>
        /// Writes investment history rows for every non-deleted allocation on one matter, then one
        /// balancing row, on the caller's connection and transaction; nothing is committed here, so
        /// the rows stand or fall with the receipt save.
        /// </summary>
        private void InvestmentHistoryUpdate(AccountsReceivableDataSet _ards, string receiptNumber, string userId, int matter, IDbConnection conn, IDbTransaction tran)
        {
            try
            {
                // Copied into p_cmih_credited of every history row written below, the balancing
                // row included.
                var receivedFrom = _ards.Receipt[0].csr_recd_fr;
                // Deleted allocation rows are not saved, so they are left out of the history. The
                // balancing row takes its fields from the first allocation on this matter.
                var firstRow = _ards.Allocations.First(r => r.RowState != DataRowState.Deleted && r.cstd_matter == matter);

                // Sums the amounts of every allocation on the matter except "TP" rows, including
                // rows whose type is outside the four investment codes.
                decimal interestAmount = 0; 

                var statement = new StoredProcStatement("gsp_ma_cmih_Update");
                IDbCommand cmd = null;

                // Every non-deleted row on the matter gets a history row, not only the four
                // investment types; for any other type the type is copied unchanged and the amount
                // written is 0.
                foreach (AccountsReceivableDataSet.AllocationsRow row in _ards.Allocations.Rows)
                {

                    // Rows on other matters and deleted rows are left out; the current values of a
                    // deleted DataRow cannot be read anyway.
                    if (row.RowState == DataRowState.Deleted || row.cstd_matter != matter)
                    {
                        continue;
                    }

                    if (row.cstd_tr_type != "TP")
                    {
                        interestAmount += row.cstd_amount;
                    }

                    //set investment history transaction type
                    string updTranType = row.cstd_tr_type;
                    decimal whAmount = 0;
                    // Example: a matter with a "TI" allocation of 100 and a "TP" of 40 gives an
                    // "IR" row of 100 and a "W" row of -40; interestAmount is 100, so the
                    // balancing row below is "W" for -100.
                    switch (row.cstd_tr_type)
                    {
                        case "TI": updTranType = "IR";
                            whAmount = row.cstd_amount;
                            break;
                        case "TP": updTranType = "W";
                            // Only "TP" amounts are sign-flipped; the other three types keep the
                            // allocation's sign.
                            whAmount = (-1) * row.cstd_amount;
                            break;
                        case "TT": updTranType = "WT";
                            whAmount = row.cstd_amount;
                            break;
                        case "TC": updTranType = "C";
                            whAmount = row.cstd_amount;
                            break;
                    }

                    // One statement object serves every row, so its parameters are cleared before
                    // each set is added and no earlier row's values are carried along.
                    statement.Parameters.Clear();
                    statement.Parameters.Add(new Parameter("p_action", "Add"));
                    statement.Parameters.Add(new Parameter("p_cmih_act_dat", DBNull.Value));
                    statement.Parameters.Add(new Parameter("p_cmih_act_usr", userId));
                    statement.Parameters.Add(new Parameter("p_cmih_amount", whAmount));
                    statement.Parameters.Add(new Parameter("p_cmih_audit_no", row.cstd_audit_no));
                    // The balance is sent as 0 on every history row, the balancing row included.
                    statement.Parameters.Add(new Parameter("p_cmih_bal", 0));
                    statement.Parameters.Add(new Parameter("p_cmih_date", row.cstd_date));
                    statement.Parameters.Add(new Parameter("p_cmih_details", row.cstd_details));
                    // With action "Add" and ID 0 every history row is written as a new one; no
                    // existing history row is modified here.
                    statement.Parameters.Add(new Parameter("p_cmih_id", 0));
                    statement.Parameters.Add(new Parameter("p_cmih_jrnl_no", "CS SYSTEM"));
                    statement.Parameters.Add(new Parameter("p_cmih_matter", row.cstd_matter));
                    statement.Parameters.Add(new Parameter("p_cmih_min", row.cstd_min));
                    statement.Parameters.Add(new Parameter("p_cmih_pno", row.cstd_pno));
                    // Every history row carries the receipt number as its reference, tying it back
                    // to the saved receipt.
                    statement.Parameters.Add(new Parameter("p_cmih_ref_no", receiptNumber));
                    statement.Parameters.Add(new Parameter("p_cmih_tr_type", updTranType));
                    statement.Parameters.Add(new Parameter("p_cmih_ybd", row.cstd_ybd));
                    statement.Parameters.Add(new Parameter("p_cmih_authorised_by", ""));
                    statement.Parameters.Add(new Parameter("p_cmih_db_acct", ""));
                    statement.Parameters.Add(new Parameter("p_cmih_db_name", ""));
                    statement.Parameters.Add(new Parameter("p_cmih_credited", receivedFrom));
                    statement.Parameters.Add(new Parameter("p_cmih_print", ""));

                    cmd = statement.Command;
                    cmd.Connection = conn;
                    cmd.Transaction = tran;

                    SqlManager.ExecuteNonQuery(cmd);
                }

                // The balancing row is skipped when the non-"TP" amounts net to zero, including
                // when the matter has only "TP" rows.
                if (interestAmount != 0)
                {
                    statement.Parameters.Clear();

                    statement.Parameters.Add(new Parameter("p_action", "Add"));
                    statement.Parameters.Add(new Parameter("p_cmih_act_dat", DBNull.Value));
                    statement.Parameters.Add(new Parameter("p_cmih_act_usr", userId));
                    // The balancing row carries the negated total, so with the example above the
                    // matter's history holds IR 100, W -40 and W -100.
                    statement.Parameters.Add(new Parameter("p_cmih_amount", (-1) * interestAmount));
                    // The audit number, date, min, pno and ybd of the balancing row come from the
                    // first allocation row on this matter that is not deleted.
                    statement.Parameters.Add(new Parameter("p_cmih_audit_no", firstRow.cstd_audit_no));
                    statement.Parameters.Add(new Parameter("p_cmih_bal", 0));
                    statement.Parameters.Add(new Parameter("p_cmih_date", firstRow.cstd_date));
                    statement.Parameters.Add(new Parameter("p_cmih_details", "Net Interest - Investment Withdrawal"));
                    statement.Parameters.Add(new Parameter("p_cmih_id", 0));
                    statement.Parameters.Add(new Parameter("p_cmih_jrnl_no", "CS SYSTEM"));
                    statement.Parameters.Add(new Parameter("p_cmih_matter", matter));
                    statement.Parameters.Add(new Parameter("p_cmih_min", firstRow.cstd_min));
                    statement.Parameters.Add(new Parameter("p_cmih_pno", firstRow.cstd_pno));
                    statement.Parameters.Add(new Parameter("p_cmih_ref_no", receiptNumber));
                    // The balancing row is always typed "W", the same code that "TP" allocations
                    // map to.
                    statement.Parameters.Add(new Parameter("p_cmih_tr_type", "W"));
                    statement.Parameters.Add(new Parameter("p_cmih_ybd", firstRow.cstd_ybd));
                    statement.Parameters.Add(new Parameter("p_cmih_authorised_by", ""));
                    statement.Parameters.Add(new Parameter("p_cmih_db_acct", ""));
                    statement.Parameters.Add(new Parameter("p_cmih_db_name", ""));
                    statement.Parameters.Add(new Parameter("p_cmih_credited", receivedFrom));
                    statement.Parameters.Add(new Parameter("p_cmih_print", ""));

                    cmd = statement.Command;
                    cmd.Connection = conn;
                    cmd.Transaction = tran;

                    SqlManager.ExecuteNonQuery(cmd);
                }
            }
            catch (SystemException ex)
            {
                // Any SystemException from these writes, including First finding no row, is
                // rewrapped as a ServiceException with this message for the caller.
                throw new ServiceException("Unable to save investment close investment history update transactions", ex);
            }
        }
    }
}
