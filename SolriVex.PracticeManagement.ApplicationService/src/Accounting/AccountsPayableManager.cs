/*
 * Runs the accounts payable work of the service through stored procedures. This covers voucher
 * searches and reads, saving vouchers with their allocations, paying, cancelling, holding and
 * releasing payments, validation, and fetching cheque, continuation-advice and direct-deposit
 * data. Each public method creates its own connection, builds a StoredProcStatement, and then
 * either fills a typed DataSet or runs a non-query. Any SystemException is rewrapped as a
 * ServiceException, and the connection is closed in a finally block. Writes that touch several
 * rows share one transaction, so they commit or roll back together. Payment and save methods raise
 * created, modified or paid notifications through the event service only after the commit, reading
 * vouchers back with GetVoucherDto or GetVoucherAllocations when the DTO needs them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using SolriVex.Common;
using SolriVex.Common.ExtensionMethods;
using SolriVex.Models.Accounting;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Helpers;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Interfaces;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Notifications;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using Task = System.Threading.Tasks.Task;

namespace SolriVex.PracticeManagement.ApplicationService.Accounting
 {
    /// <summary>
    /// Deriving from MarshalByRefObject means a caller in another application domain works on this
    /// instance by reference rather than on a copy. The only per-instance state is the two fields
    /// set in the constructor. No connection or transaction is kept between calls unless a caller
    /// passes an IDbTransaction to one of the overloads that take one.
    /// </summary>
    public class AccountsPayableManager: MarshalByRefObject	
    {
        /// <summary>
        /// Supplies the current financial period, whose period number and year beginning date
        /// UpdateAccountsPayable writes onto allocations that are not posted to a prior period.
        /// </summary>
        private readonly GlobalParameters _parameters;
        /// <summary>
        /// Receives every created, modified and paid notification raised here. The tasks it returns
        /// are waited on by PayAllItems, PayTheseItems, PayThisItem and UpdateAccountsPayable.
        /// </summary>
        private readonly IEventService _eventService;

        /// <summary>
        /// Both dependencies are built here rather than passed in, so each manager instance has its
        /// own parameters object and event service.
        /// </summary>
        public AccountsPayableManager()
        {
            _parameters = new GlobalParameters();
            _eventService = new TemporaryEventService();
        }

        /// <summary>
        /// Get required data for EFT payment requisition document
        /// </summary>
        /// <param name="bankNo">bank number</param>
        /// <param name="voucherNumbers">commma delimited list of vouchers</param>
        /// <param name="idNumbers">comma delimited list of voucher internal ids</param>
        public FormsDataSet GetEFTPaymentRequisitionData(string bankNo, string voucherNumbers, string idNumbers)
        {
            // The keys must match the procedure's parameter names. The voucher and id lists go
            // through as comma-delimited strings, and any splitting of them happens inside the
            // procedure.
            var storedProcParams = new Dictionary<string, object>()
            {
                {"p_csp_bank_no", bankNo},
                {"p_csp_vouchers", voucherNumbers},
                {"p_csp_ids", idNumbers}
            };
            // FillDataTable runs the named procedure with these parameters and fills the FormData
            // table of a new FormsDataSet. The last argument is the error message it uses when the
            // call fails.
            return SqlHelper.FillDataTable<FormsDataSet, FormsDataSet.FormDataDataTable>("usp_cp_csp_EFTRequisition", storedProcParams, "Error getting EFT Payment Requisition data");
        }


        /// <summary>
        /// Searches for Vouchers based upon Voucher Number and Bank Code
        /// </summary>
        /// <param name="BankNo">Bank Code to search for</param>
        /// <param name="Voucher">Voucher Number to search for</param>
        /// <param name="MaxRecords">Maximum number of records to be returned</param>
        /// <returns>DataSet containing Data Table of results</returns>
        public AccountsPayableDataSet SearchVouchersByVoucherNo(string BankNo, int Voucher, int MaxRecords)
        {
            // The search methods differ only in the procedure name and the parameters they add.
            // Each one hands the prepared statement to ExecutePayHistSearch, which fills the
            // Voucher table of a new AccountsPayableDataSet.
            StoredProcStatement sp = new StoredProcStatement("usp_cp_csp_SearchByVoucherNo");
            sp.Parameters.Add(new Parameter("p_csp_bank_no", BankNo));
            sp.Parameters.Add(new Parameter("p_csp_voucher", Voucher));
            // MaxRecords goes to the procedure unchanged; any limiting of the row count is done
            // there, not in this class.
            sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));

            return ExecutePayHistSearch(sp);
        }

        /// <summary>
        /// Searches for Vouchers based upon Cheque Number and Bank Code
        /// </summary>
        /// <param name="BankNo">Bank Code to search for</param>
        /// <param name="ChequeNo">Cheque Number to search for</param>
        /// <param name="ExactMatch">Search criteria exact match</param>
        /// <param name="MaxRecords">Maximum number of records to be returned</param>
        /// <returns>DataSet containing Data Table of results</returns>
        public AccountsPayableDataSet SearchVouchersByChequeNo(string BankNo, int ChequeNo, bool ExactMatch, int MaxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_cp_csp_SearchByChequeNo");
            sp.Parameters.Add(new Parameter("p_csp_bank_no", BankNo));
            sp.Parameters.Add(new Parameter("p_csp_chq_no", ChequeNo));
            // The boolean is converted to the "Y" or "N" flag form the procedure takes, so true
            // becomes "Y" and false becomes "N".
            sp.Parameters.Add(new Parameter("p_exact_match", ExactMatch == true? "Y" : "N"));
            sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));

            return ExecutePayHistSearch(sp);
        }

        /// <summary>
        /// Searches for Unpaid Vouchers
        /// </summary>
        /// <param name="BankNo">Bank Code to search for</param>
        /// <param name="MaxRecords">Maximum number of records to be returned</param>
        /// <returns>DataSet containing Data Table of results</returns>
        public AccountsPayableDataSet SearchVouchersByUnpaidVouchers(string BankNo, int MaxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_cp_csp_SearchByUnpaidVouchers");
            sp.Parameters.Add(new Parameter("p_csp_bank_no", BankNo));
            // Only the bank number and the row limit are passed, so which vouchers count as unpaid
            // is decided by the procedure.
            sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));

            return ExecutePayHistSearch(sp);
        }

        /// <summary>
        /// Searches for vouchers given the client number, bank number, date, and status
        /// </summary>
        /// <param name="client">Entity's client number</param>
        /// <param name="bankNo">Bank number</param>
        /// <param name="date">Due date</param>
        /// <param name="status">Mail stop code status</param>
        /// <param name="maxRecords">Maximum record count to be retrieved</param>
        /// <returns>Search data based on the given criteria</returns>
        public AccountsPayableDataSet SearchVouchersByEntityAndStatus(string client, string bankNo, System.DateTime date, 
                                                                      string status, int maxRecords)
        {
            var sp = new StoredProcStatement("usp_cp_csp_SearchByEntityAndStatus");
            sp.Parameters.Add(new Parameter("p_csp_client", client));
            sp.Parameters.Add(new Parameter("p_csp_bank_no", bankNo));
            sp.Parameters.Add(new Parameter("p_csp_date", date));
            // This parameter uses the w_ prefix while its neighbours use p_; each name has to
            // match the procedure's declared parameter exactly.
            sp.Parameters.Add(new Parameter("w_status", status));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            
            return ExecutePayHistSearch(sp);
        }


        /// <summary>
        /// Searches by reference number alone: unlike the other searches, no bank number is sent
        /// with it.
        /// </summary>
        public AccountsPayableDataSet SearchVouchersByReferenceNo(string RefNo, int MaxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_cp_csp_SearchByReferenceNo");
            sp.Parameters.Add(new Parameter("p_csp_ref_no", RefNo));
            sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));

            return ExecutePayHistSearch(sp);
        }

        /// <summary>
        /// Ensures that the given voucher and payment is not being posted to an old period.
        /// </summary>
        /// <param name="purchaseDate">Payment date.</param>
        /// <param name="paymentMethodCode">Payment method code.</param>
        /// <param name="today">Today's date.</param>
        /// <param name="bankNo">The bank number for the bank we are checking the older periods</param>
        /// <param name="allocationType">2-character allocation type.</param>
        /// <returns>If the voucher has been allocated for an old period.</returns>
        /// <remarks>Implemented for Issue VMS-630</remarks>
        public bool IsVoucherPostedToPriorPeriod(DateTime purchaseDate, string paymentMethodCode, 
                                                 string bankNo, string allocationType, DateTime today)
        {
            // Declared outside the try so that the finally block can still close the connection
            // when creating the command or running the procedure throws.
            IDbConnection conn = null;
            try
            {
                // This opens a separate connection that is not part of any transaction. When
                // UpdateAccountsPayable calls this method in the middle of its own transaction,
                // the check runs outside that transaction.
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("srvcm_IsPostingToPriorPeriod");
                sp.Parameters.Add(new Parameter("p_date", purchaseDate));
                sp.Parameters.Add(new Parameter("p_payment_method_code", paymentMethodCode));
                sp.Parameters.Add(new Parameter("p_bank_no", bankNo));
                sp.Parameters.Add(new Parameter("p_today", today));
                sp.Parameters.Add(new Parameter("p_tr_type", allocationType));
                // An output parameter named result is declared, but the value returned below comes
                // from ExecuteScalar, that is, the first column of the first row the procedure
                // returns.
                sp.Parameters.Add(new Parameter("result", 0, ParameterDirection.Output));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                var result = SqlManager.ExecuteScalar(cmd);
                // The cast throws InvalidCastException when the scalar is null, DBNull or not a
                // boolean. That exception is a SystemException, so it leaves the method as a
                // ServiceException.
                return (bool)result;
            }
            catch (System.SystemException e)
            {
                throw new ServiceException("Failed to verify if posting to the prior period.", e);
            }
            finally
            {
                // The connection is closed only when it is still open, so a connection that failed
                // to open is left alone.
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }
        }

        /// <summary>
        /// Returns a voucher record based on the Voucher ID
        /// </summary>
        /// <param name="VoucherID">Voucher ID to find</param>
        /// <returns>DataSet containing the results</returns>
        public AccountsPayableDataSet GetVoucher(int VoucherID)
        {
            // Both the voucher and its allocations are filled on this one connection, into two
            // tables of the same DataSet.
            AccountsPayableDataSet ds = new AccountsPayableDataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_cp_csp_GetVoucher");
                sp.Parameters.Add(new Parameter("p_csp_id", VoucherID));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Voucher);

                // Allocations are loaded only when a voucher row came back. They are looked up by
                // that row's bank number and voucher number, not by the id passed in. When no
                // voucher matches, both tables come back empty.
                if (ds.Voucher.Rows.Count > 0)
                {
                    sp = new StoredProcStatement("usp_cp_csp_GetVoucherAllocations");
                    sp.Parameters.Add(new Parameter("p_csp_bank_no", ds.Voucher[0].csp_bank_no));
                    sp.Parameters.Add(new Parameter("p_csp_voucher", ds.Voucher[0].csp_voucher));

                    cmd = sp.Command;
                    cmd.Connection = conn;
                    da = SqlManager.CreateDataAdapter(cmd);
                    da.Fill(ds.Allocations);
                }
            }
            catch (System.SystemException sysExcep)
            {
                throw new ServiceException("Failed to get voucher", sysExcep);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }

            return ds;
        }

        /// <summary>
        /// Returns a payment voucher, specified by the provided identifier.
        /// </summary>
        /// <param name="voucherId">Voucher identifier.</param>
        /// <returns>Payment voucher DTO.</returns>
        public PaymentVoucher GetVoucherDto(int voucherId)
        {
            var data = GetVoucher(voucherId);
            // SingleOrDefault gives null when GetVoucher found no row, and throws
            // InvalidOperationException if the procedure returned more than one row for the id.
            var dto = data.Voucher.FromDataTable<PaymentVoucher>(true).SingleOrDefault();

            if (dto == null)
            {
                // A missing voucher gives null rather than an exception.
                // RaiseVouchersPaidNotifications passes that null on into the notification.
                return null;
            }

            // The allocations come from the same DataSet GetVoucher filled, so they are present
            // only when the voucher row was found.
            dto.Allocations = data.Allocations.FromDataTable<VoucherAllocation>(true);
            return dto;
        }

        /// <summary>
        /// Returns only the Allocations table, looked up by bank and voucher number.
        /// RaiseVoucherPaidNotifications also calls this to fill in allocations that are missing
        /// from a paid voucher. Each call opens its own connection.
        /// </summary>
        public AccountsPayableDataSet GetVoucherAllocations(string Bank, int Voucher)
        {
            AccountsPayableDataSet ds = new AccountsPayableDataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_cp_csp_GetVoucherAllocations");
                sp.Parameters.Add(new Parameter("p_csp_bank_no", Bank));
                sp.Parameters.Add(new Parameter("p_csp_voucher", Voucher));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Allocations);
            }
            catch (System.SystemException sysExcep)
            {
                throw new ServiceException("Unable to obtain Voucher allocations from the database.", sysExcep);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }

            return ds;
        }

        /// <summary>
        /// Collects the matter numbers from the cma_matter column of every row the procedure
        /// returns for the given bank and cheque, in the order returned. The list is empty when
        /// there are no rows.
        /// </summary>
        public List<int> GetClosedMatterAllocations(string bank, int cheque)
        {
            List<int> conNos = new List<int>();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_cp_chq_GetClosedMatterAllocations");
                sp.Parameters.Add(new Parameter("p_chq_bank_no", bank));
                sp.Parameters.Add(new Parameter("p_chq_chq_no", cheque));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DataTable dt = new DataTable();
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(dt);

                foreach (DataRow dr in dt.Rows)
                {
                    // The cast needs a non-null integer in cma_matter. A DBNull there throws
                    // InvalidCastException, which is wrapped as a ServiceException.
                    conNos.Add((int)dr["cma_matter"]);
                }
            }
            catch (System.SystemException sysExcep)
            {
                throw new ServiceException("Unable to obtain cheque voucher allocations from the database.", sysExcep);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }

            return conNos;
        }

        /// <summary>
        /// Fills only the Voucher table for the client, so the Allocations table of the returned
        /// DataSet stays empty.
        /// </summary>
        public AccountsPayableDataSet GetVoucherUnpaidItems(string Client)
        {
            AccountsPayableDataSet ds = new AccountsPayableDataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                ds.Allocations.Clear();

                StoredProcStatement sp = new StoredProcStatement("usp_cp_csp_GetVoucherUnpaidItems");
                sp.Parameters.Add(new Parameter("p_csp_client", Client));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Voucher);
            }
            catch (System.SystemException sysExcep)
            {
                throw new ServiceException("Unable to obtain Unpaid Vouchers from the database.", sysExcep);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }
		
            return ds;
        }
		
        /// <summary>
        /// Runs the cheque batch procedure in LIST mode for a comma-delimited voucher list. The
        /// result comes back either as form data for printing or as a plain DataSet, and a paid
        /// notification is then raised for each voucher. No explicit transaction is used.
        /// </summary>
        public DataSet PayAllItems(string mode, string bank, string vouchers, DateTime dueDate, int startChequeNo, string office, string userId, bool dataSetForPrinting)
        {
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("srvcp_cpbchqi");

                sp.Parameters.Add(new Parameter("w_action", "LIST"));
                sp.Parameters.Add(new Parameter("w_bank_no", bank));
                sp.Parameters.Add(new Parameter("w_voucher_list", vouchers));
                // The w_nof and w_not parameters are always sent as empty strings by this method.
                sp.Parameters.Add(new Parameter("w_nof", ""));
                sp.Parameters.Add(new Parameter("w_not", ""));
                sp.Parameters.Add(new Parameter("w_due_date", dueDate));
                // startChequeNo is passed as the first cheque number of the run.
                sp.Parameters.Add(new Parameter("w_first_chq_no", startChequeNo));
                sp.Parameters.Add(new Parameter("w_login_user", userId));
                sp.Parameters.Add(new Parameter("w_mode", mode));
                sp.Parameters.Add(new Parameter("w_office", office));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

				DataSet ds;
				var da = SqlManager.CreateDataAdapter(cmd);
				// For printing, every row goes into the FormData table of a FormsDataSet.
				// Otherwise a plain DataSet receives one table per result set, which the adapter
				// names Table, Table1 and so on.
				if (dataSetForPrinting)
				{
					ds = new FormsDataSet();
					da.Fill(((FormsDataSet)ds).FormData);
				}
				else
				{
					ds = new DataSet();
					da.Fill(ds);
				}
				// Notifications are raised only after the fill has succeeded. The list is parsed
				// with int.Parse, so "12,15" yields ids 12 and 15, and each voucher is reloaded
				// with GetVoucherDto before its notification is raised. A non-numeric entry throws
				// FormatException after the procedure has already run, and that exception is
				// wrapped as a ServiceException.
				Task.WaitAll(RaiseVouchersPaidNotifications(vouchers));
				return ds;
            }
            catch (System.SystemException sysExcep)
            {
                throw new ServiceException("Unable to obtain pay all items for creditor.", sysExcep);
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }


        /// <summary>
        /// Pays every row of the given voucher table through the private PayThisItem, all on one
        /// transaction. It merges the form rows each payment returns into one FormsDataSet, and
        /// raises paid notifications after the commit. Each voucher is paid with cheque number 0
        /// and an empty office.
        /// </summary>
        public FormsDataSet PayTheseItems(AccountsPayableDataSet.VoucherDataTable vouchers, string method, string userID, DateTime dueDate)
        {
            IDbConnection conn = null;
			// The transaction stays null until BeginTransaction succeeds, which is how the catch
			// block knows whether there is anything to roll back.
			IDbTransaction trans = null;
			var ds = new FormsDataSet();
			
            try
            {
				conn = SqlManager.CreateConnection(true);
				trans = conn.BeginTransaction();

                foreach (AccountsPayableDataSet.VoucherRow voucher in vouchers.Rows)
                {
					// Every voucher is paid on this transaction, so one failure pays none. The
					// returned form rows from every voucher are merged into one DataSet.
					ds.Merge(PayThisItem(voucher.csp_id, 0, voucher.csp_amount, voucher.csp_details, voucher.csp_act_date,
						method, userID, "", dueDate, trans));
                }

				// Committing before the notifications means listeners are told only about payments
				// that have been stored; if any voucher fails, the commit is never reached.
				trans.Commit();
				// Rows without a voucher id get no notification. ToArray makes each raise call
				// happen here, before the wait.
				Task.WaitAll(RaiseVoucherPaidNotifications(vouchers).ToArray());
            }
            catch (System.SystemException sysExcep)
            {
                try
                {
					if (trans != null)
					{
						trans.Rollback();
					}
				}
				catch
                {
                    // We will not trap this error as we really want the original one as it was more important
                }

                // The original exception is kept as the inner exception of the ServiceException,
                // both after a successful rollback and after a failed one.
                throw new ServiceException("Unable to pay items", sysExcep);
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
			return ds;
		}


        /// <summary>
        /// Used to pay a selected item
        /// </summary>
        /// <param name="amount">Amount to pay. This could be zero for a normal payment run</param>
        private FormsDataSet PayThisItem(int voucherId, int chequeNo, decimal amount, string details, DateTime lastUpdated, string method, string userID, string office, DateTime dueDate, IDbTransaction trans)
		{
			// Runs the payment procedure for one voucher on the caller's transaction and returns
			// the form rows it produces. It neither commits nor rolls back, and does not close the
			// connection; the caller owns all three.
			var result = new FormsDataSet();
			try
			{
				StoredProcStatement sp = new StoredProcStatement("srvcp_cppayt");
				sp.Parameters.Add(new Parameter("w_login_user", userID));
				sp.Parameters.Add(new Parameter("w_recid", voucherId));
				// PayTheseItems passes 0 here for every voucher.
				sp.Parameters.Add(new Parameter("w_chq_no", chequeNo));
				sp.Parameters.Add(new Parameter("w_pay_amount", amount));
				sp.Parameters.Add(new Parameter("w_details", details));
				sp.Parameters.Add(new Parameter("w_csp_act_dat", lastUpdated));
				sp.Parameters.Add(new Parameter("w_method", method));
				sp.Parameters.Add(new Parameter("w_office", office));
				sp.Parameters.Add(new Parameter("w_due_date", dueDate));

				IDbCommand cmd = sp.Command;
				// The command takes its connection from the transaction and is enlisted in that
				// transaction, so it runs inside the caller's unit of work.
				cmd.Connection = trans.Connection;
				cmd.Transaction = trans;

				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(result.FormData);
			}
			catch (System.SystemException sysExcep)
			{
				throw new ServiceException("Unable to obtain details to pay this creditor.", sysExcep);
			}
			return result;
		}

        /// <summary>
        /// Pays a single voucher in a transaction of its own, then raises one paid notification for
        /// it once the commit has succeeded.
        /// </summary>
        public FormsDataSet PayThisItem(int voucherId, int chequeNo, decimal amount, string details, DateTime lastUpdated, string method, string office, string userID, DateTime dueDate)
        {
            IDbConnection conn = null;
			IDbTransaction trans = null;
            FormsDataSet ds;
			
            try
            {
				conn = SqlManager.CreateConnection(true);
				trans = conn.BeginTransaction();

                // The arguments are reordered here. This overload takes office before userID,
                // while the private one takes userID before office; both are strings, so a swapped
                // order would still compile.
                ds = PayThisItem(voucherId,chequeNo,amount,details,lastUpdated,method,userID, office, dueDate, trans);

				trans.Commit();
				
				// The lazy sequence holds one id, so enumerating it with SingleOrDefault raises
				// exactly one notification. The ?. only guards against a null result, which
				// SingleOrDefault gives only for an empty sequence.
				var waitFor = RaiseVouchersPaidNotifications(new[]{voucherId}).SingleOrDefault();
				waitFor?.Wait();
			}
            catch (System.SystemException sysExcep)
            {
                try
                {
					if (trans != null)
					{
						trans.Rollback();
					}
				}
				catch
                {
                    // We will not trap this error as we really want the original one as it was more important
                }

                throw new ServiceException("Unable to pay item", sysExcep);
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
			return ds;
        }

        /// <summary>
        /// Wraps the internal overload in a transaction of its own, committing on success and
        /// rolling back on a SystemException.
        /// </summary>
        public void CancelPayment(string Bank, int Voucher, string Reason, string UserID)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();

                CancelPayment(Bank, Voucher, Reason, UserID, tran);

                tran.Commit();
            }
            catch (System.SystemException sysExcep)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                    // We will not trap this error as we really want the original one as it was more important
                }

                throw new ServiceException("Unable to cancel payment for Bank: " + Bank + " and Voucher: " + Voucher.ToString(), sysExcep);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }
        }



        /// <summary>
        /// Runs the cancel procedure on the caller's transaction so that it can be part of a larger
        /// unit of work inside this assembly. It neither commits nor rolls back.
        /// </summary>
        internal void CancelPayment(string Bank, int Voucher, string Reason, string UserID, IDbTransaction tran)
        {
            try
            {
                StoredProcStatement sp = new StoredProcStatement("srvcp_cpcnl");
                sp.Parameters.Add(new Parameter("w_login_user", UserID));
                sp.Parameters.Add(new Parameter("w_bank_no", Bank));
                sp.Parameters.Add(new Parameter("w_voucher", Voucher));
                sp.Parameters.Add(new Parameter("w_reason", Reason));

                IDbCommand cmd = sp.Command;
                // The connection comes from the transaction, so the command runs on the caller's
                // connection.
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;

                SqlManager.ExecuteNonQuery(cmd);
            }
            catch (System.SystemException sysExcep)
            {
                throw new ServiceException("Unable to cancel payment for Bank: " + Bank + " and Voucher: " + Voucher.ToString(), sysExcep);
            }
        }


        /// <summary>
        /// Cancels a cheque with a single procedure call on its own connection, without an explicit
        /// transaction.
        /// </summary>
        public void CancelCheque(string Bank, int ChqNo, string Reason, string UserID)
        {
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("srvcp_cpcnlchq");
                sp.Parameters.Add(new Parameter("w_login_user", UserID));
                sp.Parameters.Add(new Parameter("w_bank_no", Bank));
                sp.Parameters.Add(new Parameter("w_chq_no", ChqNo));
                sp.Parameters.Add(new Parameter("w_reason", Reason));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                SqlManager.ExecuteNonQuery(cmd);
            }
            catch (System.SystemException sysExcep)
            {
                throw new ServiceException("Unable to cancel cheque for Bank: " + Bank + " and Cheque: " + ChqNo.ToString(), sysExcep);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }
        }

        /// <summary>
        /// Calls the hold procedure once for every row in ds.Voucher, whatever that row's RowState.
        /// Because all the calls share one transaction, either every voucher is held or none is.
        /// </summary>
        public void HoldPayments(AccountsPayableDataSet ds, string UserID)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();

                foreach (AccountsPayableDataSet.VoucherRow vr in ds.Voucher)
                {
                    StoredProcStatement sp = new StoredProcStatement("usp_cp_csp_HoldPayments");
                    sp.Parameters.Add(new Parameter("p_csp_id", vr.csp_id));
                    // Each call passes the row's id and its last activity date, along with the
                    // user doing the hold.
                    sp.Parameters.Add(new Parameter("p_csp_act_date", vr.csp_act_date));
                    sp.Parameters.Add(new Parameter("p_csp_act_usr", UserID));

                    IDbCommand cmd = sp.Command;
                    cmd.Connection = conn;
                    cmd.Transaction = tran;

                    SqlManager.ExecuteNonQuery(cmd);
                }

                tran.Commit();
            }
            catch (System.SystemException sysExcep)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                    // We will not trap this error as we really want the original one as it was more important
                }

                throw new ServiceException("Unable to hold payments.", sysExcep);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }
        }

        /// <summary>
        /// Mirrors HoldPayments with the release procedure: one call per voucher row, all in one
        /// transaction, so every payment is released or none is.
        /// </summary>
        public void ReleasePayments(AccountsPayableDataSet ds, string UserID)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();

                foreach (AccountsPayableDataSet.VoucherRow vr in ds.Voucher)
                {
                    StoredProcStatement sp = new StoredProcStatement("usp_cp_csp_ReleasePayments");
                    sp.Parameters.Add(new Parameter("p_csp_id", vr.csp_id));
                    sp.Parameters.Add(new Parameter("p_csp_act_date", vr.csp_act_date));
                    sp.Parameters.Add(new Parameter("p_csp_act_usr", UserID));

                    IDbCommand cmd = sp.Command;
                    cmd.Connection = conn;
                    cmd.Transaction = tran;

                    SqlManager.ExecuteNonQuery(cmd);
                }

                tran.Commit();
            }
            catch (System.SystemException sysExcep)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                    // We will not trap this error as we really want the original one as it was more important
                }

                throw new ServiceException("Unable to release payments.", sysExcep);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }
        }

        /// <summary>
        /// Shared by the search methods. It runs an already prepared statement on a new connection
        /// and fills only the Voucher table of a new AccountsPayableDataSet.
        /// </summary>
        private AccountsPayableDataSet ExecutePayHistSearch(StoredProcStatement sp)
        {
            AccountsPayableDataSet ds = new AccountsPayableDataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Voucher);
            }
            catch (System.SystemException sysExcep)
            {
                throw new ServiceException("Voucher search error", sysExcep);
            }
            finally
            {
                // Unlike most methods here, this closes the connection whenever one was created,
                // without checking its state first.
                if (conn != null)
                    conn.Close();
            }
            return ds;
        }

        /// <summary>
        /// Draws the next number of the "VN" sequence and hands the caller's transaction on to
        /// ParametersManager, so the draw is part of the voucher save.
        /// </summary>
        private int GetNextVoucherNumber(IDbTransaction tran)
        {
            ParametersManager ppm = new ParametersManager();
            return ppm.GetNextSequenceNumber("VN", tran);
        }


        /// <summary>
        /// Same as the two-argument overload with an empty office.
        /// </summary>
        public int UpdateAccountsPayable(AccountsPayableDataSet dsAP)
        {
            return UpdateAccountsPayable(dsAP, "");
        }

        /// <summary>
        /// Saves each voucher row, then its added or modified allocation rows, all in one
        /// transaction. Allocations are stamped with the current or prior financial period before
        /// they are saved. It returns the voucher number of the last row processed, or 0 when the
        /// table has no rows.
        /// </summary>
        public int UpdateAccountsPayable(AccountsPayableDataSet dsAP, string office)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;
            // Holds the number of the voucher row being saved. Allocations are saved under this
            // number, and after the loop it holds the last row's number, which is returned.
            var voucher = 0;

            try
            {
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();
                // One notification task is collected for each voucher row; the tasks are waited on
                // only after the commit.
                var waitPostingORefNoList = new List<Task>();
                foreach (AccountsPayableDataSet.VoucherRow drV in dsAP.Voucher.Rows)
                {
                    // Rows that are neither Added nor Modified are still sent to the update
                    // procedure, with an empty action. An unchanged row keeps its stored voucher
                    // number, which its added or edited allocations are saved under.
                    string action = "";

                    switch (drV.RowState)
                    {
                        case DataRowState.Added:
                            action = "Add";
                            // A new row whose csp_voucher is 0 gets the next sequence number; a
                            // new row with a nonzero number keeps it.
                            voucher = (drV.csp_voucher == 0 ? GetNextVoucherNumber(tran) : drV.csp_voucher);
                            break;

                        case DataRowState.Modified:
                            action = "Modify";
                            voucher = drV.csp_voucher;
                            break;

                        case DataRowState.Unchanged:
                            voucher = drV.csp_voucher;
                            break;

                        default:
                            break;
                    }


                    // Allocations are matched by the row's stored csp_voucher, before any new
                    // number is used. A new voucher with number 0 therefore picks up the
                    // allocations whose payd_voucher is 0, which are then saved under the new
                    // number. For example, if the sequence gives 5012, those allocations are saved
                    // with voucher 5012.
                    AccountsPayableDataSet.AllocationsRow[] allocationsToSave = dsAP.Allocations
                        .Select("payd_voucher = " + drV.csp_voucher.ToString())
                        .Cast<AccountsPayableDataSet.AllocationsRow>()
                        .ToArray();



                    //Insert Voucher
                    StoredProcStatement sp = new StoredProcStatement("usp_cp_payc_Update");
                    sp.Parameters.Add(new Parameter("p_action", action));
                    sp.Parameters.Add(new Parameter("p_csp_abn", drV.csp_abn));
                    sp.Parameters.Add(new Parameter("p_csp_tax_file_no", drV.csp_tax_file_no));
                    sp.Parameters.Add(new Parameter("p_csp_act_date", drV.csp_act_date));
                    sp.Parameters.Add(new Parameter("p_csp_act_usr", drV.csp_act_usr));
                    sp.Parameters.Add(new Parameter("p_csp_amount", drV.csp_amount));
                    sp.Parameters.Add(new Parameter("p_csp_bank_no", drV.csp_bank_no));
                    // A null cheque number is sent as DBNull, because reading csp_chq_no from a
                    // typed row that holds null would throw StrongTypingException.
                    if (drV.Iscsp_chq_noNull())
                    {
                        sp.Parameters.Add(new Parameter("p_csp_chq_no", DBNull.Value));
                    }
                    else
                    {
                        sp.Parameters.Add(new Parameter("p_csp_chq_no", drV.csp_chq_no));
                    }
                    sp.Parameters.Add(new Parameter("p_csp_client", drV.csp_client));
                    sp.Parameters.Add(new Parameter("p_csp_date", drV.csp_date));
                    sp.Parameters.Add(new Parameter("p_csp_details", drV.csp_details));
                    sp.Parameters.Add(new Parameter("p_csp_due_dat", drV.csp_due_dat));
                    sp.Parameters.Add(new Parameter("p_csp_gst_paid", drV.csp_gst_paid));
                    sp.Parameters.Add(new Parameter("p_csp_id", drV.csp_id));

                    var isChequeRequisition = false;
                    //VMS-3355: if the adding new Payment to Third Party manual payment type (csp_manual) will be
                    //changed from "Direct Deposit" to "EFT"
                    foreach (var allocation in allocationsToSave)
                    {
                        // Only the first allocation of type "TP" matters: its matter and
                        // investment ids are added once as override parameters, and the loop stops
                        // there in every case. When there is no such allocation, neither override
                        // parameter is added to the call.
                        if (allocation.payd_tr_type != "TP") continue;
                        sp.Parameters.Add(new Parameter("p_overrideInvestmentMatterId", allocation.payd_matter));
                        sp.Parameters.Add(new Parameter("p_overrideInvestmentId", allocation.payd_min));
                        if (drV.csp_manual != "D") break;
                        isChequeRequisition = true;
                        break;
                    }
                    // Only the value sent changes; the csp_manual field of the row itself is left
                    // as it was.
                    sp.Parameters.Add(new Parameter("p_csp_manual", isChequeRequisition ? "E" : drV.csp_manual));
                    sp.Parameters.Add(new Parameter("p_csp_payee", drV.csp_payee));
                    // A blank or whitespace reference number is replaced by the voucher number as
                    // text, so voucher 5012 is saved with reference "5012".
                    sp.Parameters.Add(new Parameter("p_csp_ref_no", string.IsNullOrWhiteSpace(drV.csp_ref_no) ? voucher.ToString() : drV.csp_ref_no));
                    sp.Parameters.Add(new Parameter("p_csp_voucher", voucher));
                    sp.Parameters.Add(new Parameter("p_office", office));
                    sp.Parameters.Add(new Parameter("p_csp_analysis", drV.csp_analysis));
                    sp.Parameters.Add(new Parameter("p_csp_particulars", drV.csp_particulars));
                    sp.Parameters.Add(new Parameter("p_csp_reference", drV.csp_reference));
                    IDbCommand cmd = sp.Command;
                    cmd.Connection = conn;
                    cmd.Transaction = tran;
                    SqlManager.ExecuteNonQuery(cmd);

                    //Insert Voucher Allocations
                    foreach (AccountsPayableDataSet.AllocationsRow drA in allocationsToSave)
                    {
                        // The action is recomputed for each allocation. Only Added and Modified
                        // rows are saved; Unchanged and Deleted rows are skipped by the continue.
                        action = "";

                        switch (drA.RowState)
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

                        {
                            // Checked for each allocation, using its own date, bank and
                            // transaction type, the voucher's payment method and the current time.
                            // The check runs on a separate connection, outside this transaction.
                            var isPostingToPriorPeriod = IsVoucherPostedToPriorPeriod(drA.payd_date,
                                drV.csp_manual, drA.payd_bank_no, drA.payd_tr_type, DateTime.Now);

                            if (isPostingToPriorPeriod)
                            {
                                // Posting any vouchers to a prior period must use the prior period
                                // for payd_pno and payd_ybd
                                var priorPeriod = _parameters.FinancialPeriod.GetPriorPeriod();
                                // The period number and year beginning date are written back into
                                // the caller's allocation row before it is sent, so the caller's
                                // DataSet holds the stamped values afterwards.
                                drA.payd_pno = priorPeriod.Period;
                                drA.payd_ybd = priorPeriod.YearBeginningDate;
                            }
                            else
                            {
                                drA.payd_pno = _parameters.FinancialPeriod.Period;
                                drA.payd_ybd = _parameters.FinancialPeriod.YearBeginningDate;
                            }
                        }

                        // sp and cmd are reused for each allocation, and each allocation gets its
                        // own statement.
                        sp = new StoredProcStatement("gsp_cp_payd_Update");
                        sp.Parameters.Add(new Parameter("p_action", action));
                        sp.Parameters.Add(new Parameter("p_payd_act_dat", drA.payd_act_dat));
                        sp.Parameters.Add(new Parameter("p_payd_act_usr", drA.payd_act_usr));
                        sp.Parameters.Add(new Parameter("p_payd_amount", drA.payd_amount));
                        sp.Parameters.Add(new Parameter("p_payd_audit_no", drA.payd_audit_no));
                        sp.Parameters.Add(new Parameter("p_payd_bank_no", drA.payd_bank_no));
                        sp.Parameters.Add(new Parameter("p_payd_date", drA.payd_date));
                        sp.Parameters.Add(new Parameter("p_payd_details", drA.payd_details));
                        sp.Parameters.Add(new Parameter("p_payd_exp_typ", drA.payd_exp_typ));
                        sp.Parameters.Add(new Parameter("p_payd_fund_no", drA.payd_fund_no));
                        sp.Parameters.Add(new Parameter("p_payd_gl_acct", drA.payd_gl_acct));
                        sp.Parameters.Add(new Parameter("p_payd_gst_paid", drA.payd_gst_paid));
                        sp.Parameters.Add(new Parameter("p_payd_id", drA.payd_ID));
                        sp.Parameters.Add(new Parameter("p_payd_matter", drA.payd_matter));
                        sp.Parameters.Add(new Parameter("p_payd_min", drA.payd_min));
                        sp.Parameters.Add(new Parameter("p_payd_od_ind", drA.payd_od_ind));
                        sp.Parameters.Add(new Parameter("p_payd_pno", drA.payd_pno));
                        if (drA.Ispayd_po_idNull())
                        {
                            sp.Parameters.Add(new Parameter("p_payd_po_id", DBNull.Value));
                        }
                        else
                        {
                            sp.Parameters.Add(new Parameter("p_payd_po_id", drA.payd_po_id));
                        }
                        sp.Parameters.Add(new Parameter("p_payd_reduce_amt", drA.payd_reduce_amt));
                        sp.Parameters.Add(new Parameter("p_payd_reduce_mc_id", drA.payd_reduce_mc_id));
                        sp.Parameters.Add(new Parameter("p_payd_ref_no", drA.payd_ref_no));
                        sp.Parameters.Add(new Parameter("p_payd_tr_type", drA.payd_tr_type));
                        // The allocation is saved under the number worked out for this voucher,
                        // not under the row's own payd_voucher value.
                        sp.Parameters.Add(new Parameter("p_payd_voucher", voucher));
                        sp.Parameters.Add(new Parameter("p_payd_ybd", drA.payd_ybd));

                        cmd = sp.Command;
                        cmd.Connection = conn;
                        cmd.Transaction = tran;
                        SqlManager.ExecuteNonQuery(cmd);

                    }

                    // Nothing here accepts changes, so each row keeps its Added or Modified state,
                    // which RaiseVoucherNotifications uses to pick the event.
                    waitPostingORefNoList.Add(RaiseVoucherNotifications(voucher, drV, allocationsToSave));
                }

                tran.Commit();
                // Task.WaitAll waits for the notification tasks only after the commit has
                // succeeded.
                Task.WaitAll(waitPostingORefNoList.ToArray());
            }
            catch (System.Exception sysExcep)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                    // We will not trap this error as we really want the original one as it was more important
                }

                throw new ServiceException("Unable to update voucher", sysExcep);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }

            return voucher;
        }

        /// <summary>
        /// Builds a PaymentVoucher DTO from the row, sets its id to the saved voucher number and
        /// attaches the allocations saved with it. It then raises a created event for an Added row,
        /// a modified event for a Modified row, and no event for any other state.
        /// </summary>
        private Task RaiseVoucherNotifications(int voucherId, AccountsPayableDataSet.VoucherRow voucherRow, IEnumerable<AccountsPayableDataSet.AllocationsRow> allocationRows)
        {
            PaymentVoucher dto = voucherRow.FromDataTableRow<PaymentVoucher>(true);

            // When the row does not convert to a DTO, the id and allocations are not set, and the
            // null DTO is still passed to the event.
            if (dto != null)
            {
                dto.VoucherId = voucherId;
                dto.Allocations = allocationRows.FromDataTableRows<VoucherAllocation>(true);
            }

            switch (voucherRow.RowState)
            {
                case DataRowState.Added:
                    return _eventService.Raise(new ItemCreated<PaymentVoucher>(dto));

                case DataRowState.Modified:
                    return _eventService.Raise(new ItemModified<PaymentVoucher>(dto));
            }

            // For rows that are neither Added nor Modified, an already completed task is returned,
            // so waiting on it ends at once.
            return Task.FromResult(0);
        }

        /// <summary>
        /// Splits on commas and parses each part as an int, so "12,15" gives 12 and 15; an empty or
        /// non-numeric part throws FormatException. ToArray runs the lazy sequence once, raising
        /// every notification here.
        /// </summary>
        private Task[] RaiseVouchersPaidNotifications(string vouchers)
        {
            var voucherIds = vouchers.Split(',').Select(int.Parse).ToArray();
            return RaiseVouchersPaidNotifications(voucherIds).ToArray();
        }

        /// <summary>
        /// The sequence is lazy: GetVoucherDto and Raise run only when it is enumerated, and they
        /// run again on each enumeration. Callers therefore enumerate it exactly once.
        /// </summary>
        private IEnumerable<Task> RaiseVouchersPaidNotifications(IEnumerable<int> voucherIds)
        {
            return voucherIds.Select(voucherId =>
            {
                // GetVoucherDto opens its own connection for each voucher. When the voucher is not
                // found, the notification is built with a null DTO.
                var notification = new VouchersPaidNotification(this.GetVoucherDto(voucherId));
                return _eventService.Raise(notification);
            });
        }

        /// <summary>
        /// Converts the caller's voucher table to DTOs and raises a paid notification for each one
        /// that has a voucher id. Allocations missing from a DTO are read from the database before
        /// it is raised.
        /// </summary>
        private IEnumerable<Task> RaiseVoucherPaidNotifications(AccountsPayableDataSet.VoucherDataTable voucherTable)
        {
            var vouchers = voucherTable.FromDataTable<PaymentVoucher>(true);

            return vouchers
                .Where(v => v.VoucherId.HasValue)
                .Select(voucher =>
                {
                    // The lookup is by bank and voucher number, and VoucherId is what is passed as
                    // that number.
                    if (voucher.Allocations == null)
                    {
                        // Allocation data is not present: fetch it from the database
                        var data = GetVoucherAllocations(voucher.Bank, voucher.VoucherId.Value);
                        var allocationTable = data.Allocations;
                        // If the fetched Allocations table is null, the ?. leaves the voucher's
                        // Allocations as null.
                        voucher.Allocations = allocationTable?.FromDataTable<VoucherAllocation>(true);
                    }

                    var notification = new VouchersPaidNotification(voucher);
                    return _eventService.Raise(notification);
                });
        }

        /// <summary>
        /// Raises one paid notification for a voucher DTO the caller already holds.
        /// </summary>
        private Task RaiseVoucherPaidNotifications(PaymentVoucher voucher)
        {
            var notification = new VouchersPaidNotification(voucher);
            return _eventService.Raise(notification);
        }

	    /// <summary>
	    /// Works out an allocation's financial year start and its period number within that year
	    /// from payd_date, using sysFinancialYear as the start of the current year.
	    /// </summary>
	    public static void SetPeriodAndFinancialYear(AccountsPayableDataSet.AllocationsRow drA, DateTime sysFinancialYear)
	    {
            // A payment date before the current year start belongs to the previous year, so the
            // year start is moved back one year.
            drA.payd_ybd = drA.payd_date < sysFinancialYear ? sysFinancialYear.AddYears(-1) : sysFinancialYear;
            // Counts the whole months from the year start to the payment date, plus one. With a
            // year start in month 7 of year Y-1 and a date in month 3 of year Y, this gives
            // |3-7+12|+1 = 9. With a date in month 8 of year Y and a start in month 7 of year Y,
            // it gives 2.
            drA.payd_pno = Math.Abs(drA.payd_date.Month - drA.payd_ybd.Month + 12 * (drA.payd_date.Year - drA.payd_ybd.Year)) + 1;
	    }
		
        /// <summary>
        /// Sends the voucher's header values to the validation procedure, then returns its warning
        /// text and default GL account through the two out parameters. The optional nz values go to
        /// the procedure as empty strings when they are not given.
        /// </summary>
        public void ValidateVoucher(string bank, int voucher, string supplier, string reference, string manual,
            decimal amount, int chequeNumber, DateTime chequeDate,
            out string warning, out string defaultGLAccount, string nzReference = "", string nzAnalysis = "", string nzParticulars = "")
        {
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("srvcp_voucherv");
                sp.Parameters.Add(new Parameter("w_bank_no", bank));
                sp.Parameters.Add(new Parameter("w_voucher", voucher));
                sp.Parameters.Add(new Parameter("w_supplier", supplier));
                sp.Parameters.Add(new Parameter("w_reference", reference));
                sp.Parameters.Add(new Parameter("w_manual", manual));
                sp.Parameters.Add(new Parameter("w_amount", amount));
                sp.Parameters.Add(new Parameter("w_chq_no", chequeNumber));
                sp.Parameters.Add(new Parameter("w_chq_date", chequeDate));
                // Both outputs are declared as string parameters that start as DBNull, with sizes
                // 1024 and 16.
                sp.Parameters.Add(new Parameter("w_warning", DBNull.Value, ParameterDirection.Output, DbType.String, 1024));
                sp.Parameters.Add(new Parameter("w_def_gl_acct", DBNull.Value, ParameterDirection.Output, DbType.String, 16));
                sp.Parameters.Add(new Parameter("w_nz_reference", nzReference));
                sp.Parameters.Add(new Parameter("w_nz_analysis", nzAnalysis));
                sp.Parameters.Add(new Parameter("w_nz_particulars", nzParticulars));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                // The output parameters are read by their "@"-prefixed names after execution. The
                // reader is closed at once, so that the output values are filled in.
                SqlManager.ExecuteReader(cmd).Close();

                IDataParameter param = (IDataParameter)cmd.Parameters["@w_warning"];
                // An output left as DBNull gives an empty string through ToString, so warning is
                // null only when Value itself is null.
                warning = param.Value?.ToString();
                param = (IDataParameter)cmd.Parameters["@w_def_gl_acct"];
                defaultGLAccount = param.Value?.ToString();
            }
            catch (System.SystemException sysExcep)
            {
                throw new ServiceException("Unable to validate voucher", sysExcep);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Validates only the first allocation row of dsAP, passing EntityID as the client, and
        /// returns whatever result sets the procedure gives back.
        /// </summary>
        public DataSet ValidateAllocation(AccountsPayableDataSet dsAP, string EntityID)
        {
            DataSet ds = new DataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                // Indexing an empty Allocations table throws IndexOutOfRangeException, which is
                // wrapped as "Unable to validate Allocation".
                AccountsPayableDataSet.AllocationsRow dr = dsAP.Allocations[0];
                if (dr != null)
                {
                    StoredProcStatement sp = new StoredProcStatement("srvcp_disbursementv");
                    sp.Parameters.Add(new Parameter("w_payc_bank_no", dr.payd_bank_no));
                    sp.Parameters.Add(new Parameter("w_payc_date", dr.payd_date));
                    sp.Parameters.Add(new Parameter("w_payc_client", EntityID));
                    sp.Parameters.Add(new Parameter("w_payd_tr_type", dr.payd_tr_type));
                    sp.Parameters.Add(new Parameter("w_payd_exp_typ", dr.payd_exp_typ));
                    sp.Parameters.Add(new Parameter("w_payd_matter", dr.payd_matter));
                    sp.Parameters.Add(new Parameter("w_payd_fund_no", dr.payd_fund_no));
                    sp.Parameters.Add(new Parameter("w_payd_min", dr.payd_min));
                    sp.Parameters.Add(new Parameter("w_payd_gl_acct", dr.payd_gl_acct));
                    // The reference number is always sent empty, whatever the row holds.
                    sp.Parameters.Add(new Parameter("w_payd_ref_no", ""));
                    sp.Parameters.Add(new Parameter("w_payd_details", dr.payd_details));
                    sp.Parameters.Add(new Parameter("w_payd_amount", dr.payd_amount));
                    sp.Parameters.Add(new Parameter("w_mc_reduce_mc_id", dr.payd_reduce_mc_id));

                    IDbCommand cmd = sp.Command;
                    cmd.Connection = conn;

                    DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                    da.Fill(ds);
                }
            }
            catch (System.SystemException sysExcep)
            {
                throw new ServiceException("Unable to validate Allocation", sysExcep);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }

            return ds;
        }

        /// <summary>
        /// Fetches continuation advice form data for a cheque. The cheque number is sent as text in
        /// the run-number parameter, with the action set to "Cheque".
        /// </summary>
        public FormsDataSet GetContinuationAdvice(string bank, int chequeNo, string user)
        {
            FormsDataSet ds = new FormsDataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("srvcp_cppcca");

                sp.Parameters.Add(new Parameter("w_bank_no", bank));
                sp.Parameters.Add(new Parameter("w_db_run_no", chequeNo.ToString()));
                sp.Parameters.Add(new Parameter("w_login_user", user));
                sp.Parameters.Add(new Parameter("w_Action", "Cheque"));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.FormData);
            }
            catch (System.SystemException sysExcep)
            {
                throw new ServiceException("Unable to obtain continuation advice data", sysExcep);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }

            return ds;
        }

        /// <summary>
        /// Fetches cheque print form data. Every argument, including level and action, is passed
        /// through to the procedure unchanged.
        /// </summary>
        public FormsDataSet GetChequePrintData(string Bank, string ReferenceNo, string Level, string UserID, string Action)
        {
            FormsDataSet ds = new FormsDataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("srvcp_cppchq");

                sp.Parameters.Add(new Parameter("w_bank_no", Bank));
                sp.Parameters.Add(new Parameter("w_ref_no", ReferenceNo));
                sp.Parameters.Add(new Parameter("w_level", Level));
                sp.Parameters.Add(new Parameter("w_login_user", UserID));
                sp.Parameters.Add(new Parameter("w_action", Action));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.FormData);
            }
            catch (System.SystemException sysExcep)
            {
                throw new ServiceException("Unable to obtain cheque data to print", sysExcep);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }

            return ds;
        }

        /// <summary>
        /// Runs the amend procedure for one voucher id. The rows it returns are filled into a local
        /// DataSet that is not returned, so the caller gets no result back.
        /// </summary>
        public void AmendChequeAndDate(int ID, int ChequeNo, DateTime NewDate, string UserID)
        {
            DataSet ds = new DataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("srvcp_cpacntr");

                sp.Parameters.Add(new Parameter("w_login_user", UserID));
                sp.Parameters.Add(new Parameter("w_new_no", ChequeNo));
                sp.Parameters.Add(new Parameter("w_new_date", NewDate));
                sp.Parameters.Add(new Parameter("w_recid", ID));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds);
            }
            catch (System.SystemException sysExcep)
            {
                throw new ServiceException("Unable to amend Cheque Number and Date", sysExcep);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }
        }

        /// <summary>
        /// Returns the ids in the first column of the rows the procedure returns for the bank and
        /// due date. A DBNull in that column throws InvalidCastException, which is wrapped.
        /// </summary>
        public List<int> GetUnpaidVoucherIDs(string bankNo, DateTime dueDate, bool isDirectDeposit, string clientNoFrom = null, string clientNoTo = null)
        {
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_cp_csp_GetUnpaidVoucherIDs");
                sp.Parameters.Add(new Parameter("bankNo", bankNo));
                sp.Parameters.Add(new Parameter("dueDate", dueDate));
                // The flag becomes the text "DirectDeposit" when set and "Cheque" when not.
                sp.Parameters.Add(new Parameter("paymentMethod", isDirectDeposit ? "DirectDeposit" : "Cheque"));
                // A null client bound is left out of the call entirely rather than sent as DBNull;
                // each bound is handled on its own.
                if (clientNoFrom != null)
                {
                    sp.Parameters.Add(new Parameter("clientNoFrom", clientNoFrom));
                }
                if (clientNoTo != null)
                {
                    sp.Parameters.Add(new Parameter("clientNoTo", clientNoTo));
                }


                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DataTable results = new DataTable();
                var adapter = SqlManager.CreateDataAdapter(cmd);
                adapter.Fill(results);

                // Take the first column of the result table and convert each item to an int
                return (from DataRow r in results.AsEnumerable() select r.Field<int>(0)).ToList();
            }
            catch (System.SystemException sysExcep)
            {
                throw new ServiceException("Unable to generate direct bank deposits.", sysExcep);
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <summary>
        /// Runs the direct deposit procedure in LIST mode for a comma-delimited voucher list and
        /// returns its result sets. The run number comes back through dbRunNo, and paid
        /// notifications are raised for the listed vouchers.
        /// </summary>
        public DataSet GenerateDirectDeposits(string bank, string vouchersList, DateTime dueDate,
                                              DateTime procDate, string userId, out int dbRunNo, string mode)
        {
            // An out parameter must be assigned on every path; dbRunNo stays 0 unless it is read
            // from the procedure's output below.
            dbRunNo = 0;
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("srvcp_cpdbd");

                sp.Parameters.Add(new Parameter("w_action", "LIST"));
                sp.Parameters.Add(new Parameter("w_bank_no", bank));
                sp.Parameters.Add(new Parameter("w_voucher_list", vouchersList));
                sp.Parameters.Add(new Parameter("w_nof", ""));
                sp.Parameters.Add(new Parameter("w_not", ""));
                sp.Parameters.Add(new Parameter("w_due_date", dueDate));
                sp.Parameters.Add(new Parameter("w_proc_date", procDate));
                sp.Parameters.Add(new Parameter("w_login_user", userId));
                sp.Parameters.Add(new Parameter("w_db_run", dbRunNo, ParameterDirection.Output));
                sp.Parameters.Add(new Parameter("w_mode", mode));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                var ds = new DataSet();
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds);

                var outputParams = da.GetFillParameters();
                
                // Ten parameters were added. Counting from 0, w_action is 0 and w_mode is 9, so
                // index 8 is w_db_run. If the count differs, dbRunNo stays 0.
                if (outputParams.Length.Equals(10))
                {
                    // The cast throws InvalidCastException when the output comes back as DBNull,
                    // and that exception is wrapped as a ServiceException.
                    dbRunNo = (int)outputParams[8].Value;
                }

                // The notifications are raised when the array inside is built; the returned tasks
                // are not waited on here.
                RaiseVouchersPaidNotifications(vouchersList);
                return ds;
            }
            catch (System.SystemException sysExcep)
            {
                throw new ServiceException("Unable to generate direct bank deposits.", sysExcep);
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <summary>
        /// Passes the from and to bank and voucher pairs, together with the acting user, to the
        /// reissue billing procedure through SqlHelper, along with the error message it reports on
        /// failure.
        /// </summary>
        public void BillForReissuedVoucher(string fromBankNo, int fromVoucher, string toBankNo, int toVoucher, string actUserId)
        {
            var parameters = new Dictionary<string, object>()
            {
                { "p_from_mc_bank_no", fromBankNo },
                { "p_from_mc_voucher", fromVoucher },
                { "p_to_mc_bank_no", toBankNo },
                { "p_to_mc_voucher", toVoucher },
                { "p_act_user", actUserId }
            };
            SqlHelper.ExecuteNonQuery("srvcp_cp_BillForReissuedVoucher", parameters, "Unable to execute query");
        }

    }
}
