/*
 * Pays an anticipated disbursement and searches anticipated disbursements by running stored
 * procedures over connections and data adapters from SqlManager. PayAnticipatedDisbursement sends
 * the payment fields and reads back a new voucher number and a warning text from output
 * parameters. On success it copies the second result set into a FormsDataSet and raises an
 * item-created event for the voucher through RaiseVoucherCreatedNotification. The four search
 * methods fill the Anticipated_DisbursementSearch table from a procedure that takes no filter or
 * one filter. Every public method wraps SystemException in ServiceException and closes its own
 * connection in finally; the event service field is the only state shared between calls.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using SolriVex.Common.ExtensionMethods;
using SolriVex.Models.Accounting;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Interfaces;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Notifications;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Statements;

namespace SolriVex.PracticeManagement.ApplicationService.Accounting
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets remoting callers in another application domain use an
    /// instance by reference rather than by copy.
    /// </summary>
    public class AnticipatedDisbursementsManager : MarshalByRefObject
    {
        /// <summary>
        /// Set once in the constructor and read only by RaiseVoucherCreatedNotification.
        /// </summary>
        private readonly IEventService _eventService;

        public AnticipatedDisbursementsManager()
        {
            // There is no constructor that accepts another IEventService, so every instance raises
            // events through TemporaryEventService.
            _eventService = new TemporaryEventService();
        }

        //Pay AD
        public FormsDataSet PayAnticipatedDisbursement(string userId, DateTime actDate, int id, string bank, string fund, DateTime supplyDate,
            string supplier, string name, string refNo, string details, decimal grossAmount, decimal nettAmount, decimal gst,
            int chequeNo, string payMethod, DateTime dueDate, decimal reduceToAmount, string office, out string warningMsg, bool skipWarnings = false)
        {
            // dataSet is what a successful payment returns, while ds receives every raw result set
            // the procedure produces.
            var dataSet = new FormsDataSet();
            var ds = new DataSet();
            IDbConnection cnn = null;
            // An out parameter must be assigned before the method can return, so it starts empty
            // and is overwritten by the procedure's warning after Fill.
            warningMsg = string.Empty;

            try
            {

                cnn = SqlManager.CreateConnection();

                // The parameter order follows the method signature, but several names differ: id
                // is sent as w_mc_reduce_mc_id, supplyDate as w_payc_date and payMethod as
                // w_payc_manual.
                var stmt = new StoredProcStatement("srvpu_puchq");
                stmt.Parameters.Add(new Sql.Tokens.Parameter("w_login_user", userId));
                stmt.Parameters.Add(new Sql.Tokens.Parameter("w_mc_act_date", actDate));
                stmt.Parameters.Add(new Sql.Tokens.Parameter("w_mc_reduce_mc_id", id));
                stmt.Parameters.Add(new Sql.Tokens.Parameter("w_payc_bank_no", bank));
                stmt.Parameters.Add(new Sql.Tokens.Parameter("w_fund_no", fund));
                stmt.Parameters.Add(new Sql.Tokens.Parameter("w_payc_date", supplyDate));
                stmt.Parameters.Add(new Sql.Tokens.Parameter("w_supplier", supplier));
                stmt.Parameters.Add(new Sql.Tokens.Parameter("w_cm_name", name));
                stmt.Parameters.Add(new Sql.Tokens.Parameter("w_payc_ref_no", refNo));
                stmt.Parameters.Add(new Sql.Tokens.Parameter("w_payc_details", details));
                stmt.Parameters.Add(new Sql.Tokens.Parameter("w_payc_amount", grossAmount));
                stmt.Parameters.Add(new Sql.Tokens.Parameter("w_nett_amount", nettAmount));
                stmt.Parameters.Add(new Sql.Tokens.Parameter("w_gst", gst));
                stmt.Parameters.Add(new Sql.Tokens.Parameter("w_payc_chq_no", chequeNo));
                stmt.Parameters.Add(new Sql.Tokens.Parameter("w_payc_manual", payMethod));
                stmt.Parameters.Add(new Sql.Tokens.Parameter("w_payc_due_dat", dueDate));
                stmt.Parameters.Add(new Sql.Tokens.Parameter("w_reduce_to_amt", reduceToAmount));
                stmt.Parameters.Add(new Sql.Tokens.Parameter("w_office", office));
                // p_new_voucher and p_warning are output parameters, so the values passed for them
                // are ignored; the warning buffer is sized at 1024 characters.
                stmt.Parameters.Add(new Sql.Tokens.Parameter("p_new_voucher", null, ParameterDirection.Output, DbType.Int32));
                stmt.Parameters.Add(new Sql.Tokens.Parameter("p_skipWarnings", skipWarnings));
                stmt.Parameters.Add(new Sql.Tokens.Parameter("p_warning", null, ParameterDirection.Output, DbType.String, 1024));


                //Return the ds with data
                var command = stmt.Command;
                command.Connection = cnn;

                var da = SqlManager.CreateDataAdapter(command);

                // Fill executes the procedure, and output parameter values can only be read after
                // execution, so both reads must come after this call.
                da.Fill(ds);
                var newVoucherNo = SqlHelper.GetOutputParameter<int?>(command, "@p_new_voucher");
                warningMsg = SqlHelper.GetOutputParameter<string>(command, "@p_warning");

                // A voucher number that is null or not positive means no voucher was produced, and
                // the method returns null. For example, voucher 5012 with a non-empty warning and
                // skipWarnings false also returns null, leaving the caller to show warningMsg and
                // repeat the call with skipWarnings true.
                if (newVoucherNo != null && (newVoucherNo > 0))
                {
                    // When skipWarnings is true, any warning text is still passed back through
                    // warningMsg, but the form data is returned as well.
                    if (skipWarnings || string.IsNullOrEmpty(warningMsg))
                    {
                        //copy 2nd table(formdata) from DS. so it can be use for Forms generation
                        if (ds.Tables.Count > 1)
                        {
                            // FormData takes the columns of the second result set, in its order.
                            foreach (DataColumn column in ds.Tables[1].Columns) dataSet.FormData.Columns.Add(column.ColumnName, column.DataType);
                            // ItemArray copies values by position, so each source row must match
                            // the column order added above; a fresh FormsDataSet per call keeps
                            // the columns from being added twice.
                            foreach (DataRow row in ds.Tables[1].Rows)
                            {
                                var dsRow = dataSet.FormData.NewFormDataRow();
                                // Copies values by position.
                                dsRow.ItemArray = row.ItemArray;
                                dataSet.FormData.AddFormDataRow(dsRow);
                            }

                        }

                        // The returned Task is not awaited. Only exceptions thrown while the event
                        // is being built reach the catch below, and those occur after the
                        // procedure has already run.
                        RaiseVoucherCreatedNotification(bank, newVoucherNo.Value);
                        return dataSet;
                    }
                }

                // Callers receive null in two cases: no voucher was created, or warnings came back
                // and were not skipped.
                return null;
            }
            catch (SystemException e)
            {
                // Only SystemException-derived errors are wrapped; any other exception type
                // propagates unchanged.
                throw new ServiceException("Unable to pay anticipated disbursement", e);
            }
            finally
            {
                // The connection is closed only if it is still open, whether Fill or an exception
                // left it in that state.
                if (cnn != null && cnn.State == ConnectionState.Open)
                    cnn.Close();
            }
        }

        /// <summary>
        /// Looks up the new voucher by bank and number and maps its first table to a
        /// PaymentVoucher. Allocations come from the same search result or, when that result has
        /// none, from a separate GetVoucherAllocations query. The event built from the voucher is
        /// then handed to the event service.
        /// </summary>
        private Task RaiseVoucherCreatedNotification(string bankNo, int voucherId)
        {
            var manager = new AccountsPayableManager();
            var voucher = manager.SearchVouchersByVoucherNo(bankNo, voucherId, 1);
            // SingleOrDefault throws if the search returns more than one voucher row and yields
            // null if it returns none, in which case the Allocations assignment below throws.
            var paymentVoucher = voucher.Voucher.FromDataTable<PaymentVoucher>(true).SingleOrDefault();
            // Any() picks the source: at least one allocation row in the search result is used
            // directly; zero rows triggers the second query for the same bank and voucher.
            paymentVoucher.Allocations = voucher.Allocations.Any()
                ? voucher.Allocations.FromDataTable<VoucherAllocation>(true)
                : manager.GetVoucherAllocations(bankNo, voucherId).Allocations.FromDataTable<VoucherAllocation>(true);

            return _eventService.Raise(new ItemCreated<PaymentVoucher>(paymentVoucher));
        }




        //search all
        public AnticipatedDisbursementsDataSet SearchAll()
        {
            // Runs with no parameters and returns every row the procedure selects.
            var stmt = new StoredProcStatement("usp_ma_mc_SearchADAll");
            var dataSet = new AnticipatedDisbursementsDataSet();
            IDbConnection cnn = null;

            try
            {
                cnn = SqlManager.CreateConnection();
                var command = stmt.Command;
                command.Connection = cnn;
                var da = SqlManager.CreateDataAdapter(command);

                // Rows are loaded into the typed search table, so the result columns must fit that
                // table's schema.
                da.Fill(dataSet.Anticipated_DisbursementSearch);
            }
            catch (SystemException se)
            {
                // The same message is used by all four searches, so the inner exception is the
                // only way to tell which procedure failed.
                throw new ServiceException("Anticipated Disbursement search error", se);
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State.Equals(ConnectionState.Open))
                        cnn.Close();
                }
            }

            // Returned even when no rows match, so callers check the row count rather than null.
            return dataSet;
        }





        //search by supplier
        public AnticipatedDisbursementsDataSet SearchBySupplier(string mc_person_no)
        {
            var stmt = new StoredProcStatement("usp_ma_mc_SearchADBySupplier");
            // The supplier is matched through a person number passed as p_mc_person_no.
            stmt.Parameters.Add(new Sql.Tokens.Parameter("p_mc_person_no", mc_person_no));
            var dataSet = new AnticipatedDisbursementsDataSet();
            IDbConnection cnn = null;

            try
            {
                cnn = SqlManager.CreateConnection();
                var command = stmt.Command;
                command.Connection = cnn;
                var da = SqlManager.CreateDataAdapter(command);

                da.Fill(dataSet.Anticipated_DisbursementSearch);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Anticipated Disbursement search error", se);
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State.Equals(ConnectionState.Open))
                        cnn.Close();
                }
            }

            return dataSet;
        }




        //search adv by matter
        public AnticipatedDisbursementsDataSet SearchByMatter(int mc_matter)
        {
            var stmt = new StoredProcStatement("usp_ma_mc_SearchADByMatter");
            // Differs from SearchBySupplier only in the procedure and its single integer filter.
            stmt.Parameters.Add(new Sql.Tokens.Parameter("p_mc_matter", mc_matter));
            var dataSet = new AnticipatedDisbursementsDataSet();
            IDbConnection cnn = null;

            try
            {
                cnn = SqlManager.CreateConnection();
                var command = stmt.Command;
                command.Connection = cnn;
                var da = SqlManager.CreateDataAdapter(command);

                da.Fill(dataSet.Anticipated_DisbursementSearch);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Anticipated Disbursement search error", se);
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State.Equals(ConnectionState.Open))
                        cnn.Close();
                }
            }

            return dataSet;

        }





        //search adv by id
        public AnticipatedDisbursementsDataSet SearchById(int id)
        {
            var stmt = new StoredProcStatement("usp_ma_mc_SearchADByID");
            // Fills the same search table as the other searches, so callers read the match from a
            // table rather than from a single returned record.
            stmt.Parameters.Add(new Sql.Tokens.Parameter("p_mc_id", id));
            var dataSet = new AnticipatedDisbursementsDataSet();
            IDbConnection cnn = null;

            try
            {
                cnn = SqlManager.CreateConnection();
                var command = stmt.Command;
                command.Connection = cnn;
                var da = SqlManager.CreateDataAdapter(command);

                da.Fill(dataSet.Anticipated_DisbursementSearch);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Anticipated Disbursement search error", se);
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State.Equals(ConnectionState.Open))
                        cnn.Close();
                }
            }

            return dataSet;
        }


    }
}
