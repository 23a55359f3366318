/*
 * Reads and writes matter costs, invoices, billing history, sub-matters, disbursement sources and
 * recurring charges by running named stored procedures and filling typed or plain DataSets from
 * their results. Most public methods get a connection from SqlManager.CreateConnection(true), bind
 * each StoredProcStatement's command to it, fill, wrap any SystemException in a ServiceException
 * and close the connection in a finally block. Several public methods instead begin a transaction
 * and delegate to an internal overload that takes an IDbTransaction. That overload binds the
 * command to tran.Connection and tran, so other internal code can run several of these steps
 * inside one shared transaction. The caller that began the transaction commits it, or rolls it
 * back on failure.
 */
namespace SolriVex.PracticeManagement.ApplicationService.Matter
{
    using System;
    using System.Data;
    using System.Data.Common;
    using SolriVex.Sql;
    using SolriVex.Sql.Statements;
    using SolriVex.Sql.Clauses;
    using SolriVex.Sql.Tokens;
    using SolriVex.Common;
    using SolriVex.PracticeManagement.DataSets;
    using SolriVex.PracticeManagement.ApplicationService.Exception;
    using SolriVex.LogProvider;


    public partial class MatterManager: MarshalByRefObject
    {

        /// <summary>
        /// Runs one delete procedure call for each row in dds.Delete, passing that row's id and its
        /// action date and user. Every call uses the caller's transaction, and nothing is committed
        /// or rolled back here. An empty Delete table makes no calls. Any failure propagates
        /// unwrapped, leaving the caller to roll back deletes that already ran.
        /// </summary>
        internal void DeleteTransitReg(DeleteDataSet dds, IDbTransaction tran)
        {
            foreach (DeleteDataSet.DeleteRow dr in dds.Delete.Rows)
            {
                StoredProcStatement sp = new StoredProcStatement("gsp_ma_cmt_Delete");
                sp.Parameters.Add(new Parameter("p_action", "Delete"));
                sp.Parameters.Add(new Parameter("p_cmt_act_date", dr.act_date));
                sp.Parameters.Add(new Parameter("p_cmt_act_usr", dr.act_user));
                sp.Parameters.Add(new Parameter("p_cmt_id", dr.id));

                IDbCommand cmd = sp.Command;
                // Both the transaction and its own connection are set, so the command runs on the
                // same connection as the rest of the caller's work.
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;

                SqlManager.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Shared by the costs searches. It takes a statement whose parameters are already added,
        /// runs it on a fresh connection and fills only the MatterCosts table. CreateConnection is
        /// called before the try, so an exception from it reaches the caller without the
        /// ServiceException wrapper. The connection is closed whether or not the fill succeeds.
        /// </summary>
        private MatterCostsDataSet ExecuteCostsSearch(StoredProcStatement sp)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            MatterCostsDataSet ds = new MatterCostsDataSet();
            try
            {
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter dap = SqlManager.CreateDataAdapter(cmd);
                dap.Fill(ds.MatterCosts);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Matter Costs Search Error", e);
            }
            finally
            {
                if (conn != null) { conn.Close(); }
            }
            return ds;
        }

        /// <summary>
        /// Returns creditor rows in the same MatterCosts table shape that the other costs searches
        /// use, so callers can bind them the same way.
        /// </summary>
        public MatterCostsDataSet GetMatterCreditors(int Matter )
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_mc_GetMatterCreditors");
            sp.Parameters.Add(new Parameter("p_mc_matter", Matter));
            return ExecuteCostsSearch(sp);
        }

        /// <summary>
        /// Filters one matter's costs by invoice reference. MaxRecords is passed to the procedure
        /// unchanged, so the procedure decides how the limit is applied.
        /// </summary>
        public MatterCostsDataSet GetMatterCosts(int Matter, string Invoice, int MaxRecords )
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_mc_GetMatterCostsByInvoice");
            sp.Parameters.Add(new Parameter("p_mc_matter", Matter));
            sp.Parameters.Add(new Parameter("p_mc_ref_no", Invoice));
            sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));
            return ExecuteCostsSearch(sp);
        }

        /// <summary>
        /// Public entry point that supplies its own ReadUncommitted transaction, which lets the
        /// read see rows that other transactions have not yet committed. The real work is in the
        /// transaction-taking overload.
        /// </summary>
        public MatterCostsDataSet GetMatterCosts(string Option, int Matter, DateTime FromDate, DateTime ToDate, string TranType, string ExpType, string BillFlag, string BillInv, string Author, int MaxRecords)
        {
            MatterCostsDataSet ds = new MatterCostsDataSet();
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
                ds = GetMatterCosts(Option, Matter, FromDate, ToDate, TranType, ExpType, BillFlag, BillInv, Author, MaxRecords, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                // The overload below has already rolled back on its own failure, so this second
                // rollback can throw. That error is swallowed, so the original exception stays the
                // inner exception of the ServiceException.
                if (tran != null) { try { tran.Rollback(); } catch (SystemException) {; } }
                throw new ServiceException("Unable to obtain matter costs", e);
            }
            finally
            {
                // The connection is closed only while it is still open, which covers both the
                // committed path and the rolled-back path.
                if (conn.State.Equals(ConnectionState.Open)) { conn.Close(); }
            }
            return ds;
        }

        /// <summary>
        /// Fills MatterCosts through the filtered-costs procedure on the caller's transaction. On
        /// failure it rolls back that transaction itself before throwing, so any earlier work the
        /// caller did in the same transaction is lost, and the caller must not commit after
        /// catching the exception.
        /// </summary>
        internal MatterCostsDataSet GetMatterCosts(string Option, int Matter, DateTime FromDate, DateTime ToDate, string TranType, string ExpType, string BillFlag, string BillInv, string Author, int MaxRecords, IDbTransaction tran)
        {
            MatterCostsDataSet ds = new MatterCostsDataSet();
            ds.Tables.Add();
            try
            {
                StoredProcStatement sp = new StoredProcStatement("usp_ma_mc_GetMatterCostsFiltered");
                sp.Parameters.Add(new Parameter("p_option", Option));
                sp.Parameters.Add(new Parameter("p_matter", Matter));
                sp.Parameters.Add(new Parameter("p_date_from", FromDate));
                sp.Parameters.Add(new Parameter("p_date_to", ToDate));
                sp.Parameters.Add(new Parameter("p_tr_type", TranType));
                sp.Parameters.Add(new Parameter("p_exp_type", ExpType));
                sp.Parameters.Add(new Parameter("p_bill_flag", BillFlag));
                sp.Parameters.Add(new Parameter("p_bill_inv", BillInv));
                sp.Parameters.Add(new Parameter("p_author", Author));
                sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));

                IDbCommand cmd = sp.Command;
                // The connection comes from the transaction rather than from a parameter, so tran
                // must be live and must not be null.
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;

                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.MatterCosts);
            }
            catch (SystemException e)
            {
                try { tran.Rollback(); } catch (SystemException) {; }
                throw new ServiceException("Unable to obtain matter costs", e);
            }
            return ds;
        }

        /// <summary>
        /// Fills an untyped DataSet. The number and names of its tables follow whatever result sets
        /// the to-bill procedure returns (DataAdapter default names such as Table and Table1). Fees
        /// and disbursements each get their own cut-off date.
        /// </summary>
        public DataSet GetMatterCosts(int matter, DateTime feeDate, DateTime disbursementDate, string billOption, string final)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            DataSet costsDS = new DataSet();
            try
            {
                StoredProcStatement sp = new StoredProcStatement("usp_ma_mc_GetMatterCostsToBill");
                sp.Parameters.Add(new Parameter("p_matter", matter));
                sp.Parameters.Add(new Parameter("p_bill_datef", feeDate));
                sp.Parameters.Add(new Parameter("p_bill_dated", disbursementDate));
                sp.Parameters.Add(new Parameter("p_bill_opt", billOption));
                sp.Parameters.Add(new Parameter("p_final", final));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter dap = SqlManager.CreateDataAdapter(cmd);
                dap.Fill(costsDS);                
            }
            catch (SystemException e)
            {
                throw new ServiceException("Get Matter Costs to bill Search Error", e);
            }
            finally
            {
                if (conn != null) { conn.Close(); }
            }
            return costsDS;
        }

        /// <summary>
        /// Returns sub-matters in an untyped DataSet. Unlike most of the other readers, it closes
        /// the connection only when the connection reports the Open state.
        /// </summary>
        public DataSet GetSubMatters(int Matter)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            DataSet cmSubMatterDS = new DataSet();
            try
            {
                StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_GetSubMatters");
                sp.Parameters.Add(new Parameter("p_cma_matter", Matter));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter dap = SqlManager.CreateDataAdapter(cmd);
                dap.Fill(cmSubMatterDS);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Sub Matters Search Error", e);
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
            return cmSubMatterDS;
        }

        /// <summary>
        /// Fills the FormData table of a FormsDataSet for printing anticipated outlays. The option
        /// string is passed to the procedure unchanged.
        /// </summary>
        public FormsDataSet GetAnticipatedOutlaysPrintData(int matter, string option)
        {
            FormsDataSet formsDS = new FormsDataSet();
            IDbConnection conn = SqlManager.CreateConnection(true);
            try
            {
                StoredProcStatement sp = new StoredProcStatement("srvcm_cmpsad");
                sp.Parameters.Add(new Parameter("p_matter", matter));
                sp.Parameters.Add(new Parameter("p_option", option));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter dap = SqlManager.CreateDataAdapter(cmd);
                dap.Fill(formsDS.FormData);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to obtain anticipated outlays data to print", e);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return formsDS;
        }

        /// <summary>
        /// Parses a pipe-delimited "key|value|key|value" string into fields of a matter row. For
        /// example, "Client|C100|Fee|250.50" splits into four parts. At i=1 the key "Client" sets
        /// cma_client to "C100". At i=3 the key "Fee" sets cma_wip_limit to 250.50. Keys must match
        /// exactly, including case and spaces. Unknown keys are skipped. A repeated key overwrites
        /// the earlier value. A null string throws NullReferenceException.
        /// </summary>
        private void SetDefaultValues(string defaultValues, MatterDataSet.MattersRow dr)
        {
            string[] str = defaultValues.Split('|');
            // Starting at 1 and stepping by 2 pairs each key at i-1 with its value at i. A
            // trailing key with no value (odd part count) is ignored. An empty string splits into
            // one part, so nothing is set.
            for (int i = 1; i < str.Length; i += 2)
            {
                switch (str[i - 1])
                {
                    case "Client":
                        dr.cma_client = str[i];
                        break;
                    case "Work Type":
                        dr.cma_work_typ = str[i];
                        break;
                    case "Account To":
                        dr.cma_account_to = str[i];
                        break;
                    case "Gst Exempt":
                        dr.cma_gst_exempt = str[i];
                        break;
                    // The label "Work Unit" is stored in the cma_office column.
                    case "Work Unit":
                        dr.cma_office = str[i];
                        break;
                    case "Contact ID":
                        dr.cma_contact_id = str[i];
                        break;
                    case "Chg Type":
                        dr.cma_chg_type = str[i];
                        break;
                    case "Lawyer":
                        dr.cma_ppl = str[i];
                        break;
                    case "MOP Code":
                        dr.cma_mop = str[i];
                        break;
                    case "Calculate FID":
                        dr.cma_calc_fid = str[i];
                        break;
                    case "Security":
                        dr.cma_sec_level = str[i];
                        break;
                    case "Trust Bank":
                        dr.cma_trt_bank = str[i];
                        break;
                    case "Scale":
                        dr.cma_scale = str[i];
                        break;
                    case "Partner":
                        dr.cma_partner = str[i];
                        break;
                    case "Paralegal":
                        dr.cma_paralegal = str[i];
                        break;
                    case "Bill Entity":
                        dr.cma_bill_entity = str[i];
                        break;
                    case "Default Bill Type":
                        dr.cma_bill_type = str[i];
                        break;
                    // Fee populates the WIP limit column, not a fee column.
                    case "Fee":
                        decimal fd;
                        try
                        {
                            // A blank or whitespace-only value becomes 0 instead of failing. Any
                            // other value is parsed with the current culture, and surrounding
                            // spaces are allowed. Only FormatException is wrapped, so an
                            // OverflowException from a value too large for decimal escapes as is.
                            fd = (str[i].Trim() == "") ? 0 : decimal.Parse(str[i]);
                        }
                        catch(FormatException fe)
                        {
                            throw new ServiceException("Unable to retrieve default values",fe);
                        }
                        dr.cma_wip_limit = fd;
                          break;
                    case "Disbursement":
                        decimal dc;
                        try
                        {
                            // Same blank-to-zero rule as Fee, applied to the disbursement limit.
                            dc = (str[i].Trim() == "") ? 0 : decimal.Parse(str[i]);
                        }
                        catch(FormatException fe)
                        {
                            throw new ServiceException("Unable to retrieve default values", fe);
                        }
                        dr.cma_disb_lim = dc;
                        break;
                    case "Client Ref":
                        dr.cma_client_ref = str[i];
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the disbursement source inside a ReadUncommitted transaction. The table added here
        /// is discarded when the overload's result replaces ds.
        /// </summary>
        public DataSet GetDisbursementSource(string Type, string BankNo, int Voucher)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add();
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
                 ds = GetDisbursementSource(Type, BankNo, Voucher, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                // If BeginTransaction itself failed, tran is still null. The bare catch then
                // absorbs the resulting NullReferenceException along with any rollback error.
                try { tran.Rollback(); } catch { }

                throw new ServiceException("Unable to obtain disbursement source information.", e);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open)) { conn.Close(); }
            }
            return ds;
        }
        
        /// <summary>
        /// Transaction-bound reader with no error handling of its own. Exceptions propagate
        /// unwrapped, and unlike the costs overload it does not roll back, which leaves that
        /// decision to the caller.
        /// </summary>
        internal DataSet GetDisbursementSource(string Type, string BankNo, int Voucher, IDbTransaction tran)
        {
            DataSet ds = new DataSet();
            // The fill below targets Tables[0]. Without this unnamed table, that index would throw
            // IndexOutOfRangeException.
            ds.Tables.Add();
            
            StoredProcStatement sp = new StoredProcStatement("usp_ma_mc_GetDisbursementSource");
            sp.Parameters.Add(new Parameter("p_type", Type));
            sp.Parameters.Add(new Parameter("p_bank_no", BankNo));
            sp.Parameters.Add(new Parameter("p_voucher", Voucher));

            IDbCommand cmd = sp.Command;
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;

            DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
            da.Fill(ds.Tables[0]);

            return ds;
        }

        /// <summary>
        /// Loads open-item invoice rows for a matter. AcceptChanges marks every loaded row
        /// Unchanged, so a later update sends only edits made after loading.
        /// </summary>
        public MatterInvoicesDataSet GetMatterInvoices(int Matter)
        {
            MatterInvoicesDataSet ds = new MatterInvoicesDataSet();
            IDbConnection conn = SqlManager.CreateConnection(true);
            try
            {
                StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_GetMatterInvoices");
                sp.Parameters.Add(new Parameter("p_moi_matter", Matter));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter dap = SqlManager.CreateDataAdapter(cmd);
                dap.Fill(ds.OpenItem);
                ds.OpenItem.AcceptChanges();
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to obtain matter invoices", e);
            }
            finally
            {
                if (conn != null) { conn.Close(); }
            }
            return ds;
        }

        /// <summary>
        /// Capped variant that calls a different procedure from the overload above, with MaxRecords
        /// passed to it unchanged.
        /// </summary>
        public MatterInvoicesDataSet GetMatterInvoices(int Matter, int MaxRecords)
        {
            MatterInvoicesDataSet ds = new MatterInvoicesDataSet();
            IDbConnection conn = SqlManager.CreateConnection(true);
            try
            {
                StoredProcStatement sp = new StoredProcStatement("usp_ma_moi_GetMatterInvoices");
                sp.Parameters.Add(new Parameter("p_moi_matter", Matter));
                sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter dap = SqlManager.CreateDataAdapter(cmd);
                dap.Fill(ds.OpenItem);
                ds.OpenItem.AcceptChanges();
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to obtain matter invoices", e);
            }
            finally
            {
                if (conn != null) { conn.Close(); }
            }
            return ds;
        }

        /// <summary>
        /// Looks up open items by reference number alone; no matter number is passed to the
        /// procedure.
        /// </summary>
        public MatterInvoicesDataSet GetInvoicesByRefNo(string RefNo)
        {
            MatterInvoicesDataSet ds = new MatterInvoicesDataSet();
            IDbConnection conn = SqlManager.CreateConnection(true);
            try
            {
                StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_GetInvoicesByRefNo");
                sp.Parameters.Add(new Parameter("p_moi_ref_no", RefNo));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter dap = SqlManager.CreateDataAdapter(cmd);
                dap.Fill(ds.OpenItem);
                ds.OpenItem.AcceptChanges();
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to obtain matter invoices", e);
            }
            finally
            {
                if (conn != null) { conn.Close(); }
            }
            return ds;
        }

        /// <summary>
        /// Loads transactions for one invoice of a matter into BillHistory, capped by MaxRecords,
        /// and accepts changes so the rows start Unchanged.
        /// </summary>
        public BillHistoryDataSet GetMatterInvoiceTransactions(int Matter, string Invoice, int MaxRecords)
        {
            BillHistoryDataSet ds = new BillHistoryDataSet();
            IDbConnection conn = SqlManager.CreateConnection(true);
            try
            {
                StoredProcStatement sp = new StoredProcStatement("usp_ma_moi_GetTransactions");
                sp.Parameters.Add(new Parameter("p_moi_matter", Matter));
                sp.Parameters.Add(new Parameter("p_invoice", Invoice));
                sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter dap = SqlManager.CreateDataAdapter(cmd);
                dap.Fill(ds.BillHistory);
                ds.BillHistory.AcceptChanges();
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to obtain matter invoice transactions", e);
            }
            finally
            {
                if (conn != null) { conn.Close(); }
            }
            return ds;
        }

        /// <summary>
        /// Runs the unpaid-item procedure in a ReadUncommitted transaction and returns the text the
        /// procedure places in its p_message output parameter.
        /// </summary>
        public string CreateUnpaidItem(int Matter, string Invoice, DateTime InvoiceDate, string UserID)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            string Message = "";
            try
            {
                tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
                
                StoredProcStatement sp = new StoredProcStatement("usp_ma_cm_CreateUnpaidItem");
                sp.Parameters.Add(new Parameter("p_moi_matter", Matter));
                sp.Parameters.Add(new Parameter("p_moi_ref_no", Invoice));
                sp.Parameters.Add(new Parameter("p_moi_date", InvoiceDate));
                sp.Parameters.Add(new Parameter("p_user_id", UserID));
                // The empty Message is only the initial value of the output parameter. The
                // procedure supplies the real text.
                sp.Parameters.Add(new Parameter("p_message", Message, ParameterDirection.Output));

                IDbCommand cmd = sp.Command;
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;
                SqlManager.ExecuteNonQuery(cmd);
                // The provider parameter is looked up as "@p_message", so the Parameter class must
                // add an @ prefix to the name given above. If that name does not match, the cast
                // or the lookup throws, and the work is rolled back.
                IDataParameter outputPara = (IDataParameter)cmd.Parameters["@p_message"];
                // A DBNull output converts to an empty string. The message is read before Commit,
                // so it is returned only if the commit succeeds.
                Message = outputPara.Value.ToString();
                tran.Commit();
            }
            catch (SystemException e)
            {
                // The bare catch also covers a null tran when BeginTransaction failed.
                try { tran.Rollback(); } catch { }

                throw new ServiceException("Unable to calculate interest", e);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open)) { conn.Close(); }
            }
 
            return Message;
        }
        
        /// <summary>
        /// Loads billing history for a matter from FromDate onward, capped by MaxRecords, with the
        /// loaded rows accepted as Unchanged.
        /// </summary>
        public BillHistoryDataSet GetMatterBillHistory(int Matter, DateTime FromDate, int MaxRecords)
        {
            BillHistoryDataSet ds = new BillHistoryDataSet();
            IDbConnection conn = SqlManager.CreateConnection(true);
            try
            {
                StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_GetBillHistory");
                sp.Parameters.Add(new Parameter("p_mb_matter", Matter));
                sp.Parameters.Add(new Parameter("p_mb_date", FromDate));
                sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.BillHistory);
                ds.BillHistory.AcceptChanges();
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to obtain matter billing history", e);
            }
            finally
            {
                if (conn != null) { conn.Close(); }
            }
            return ds;
        }

        /// <summary>
        /// Uses a transaction at the provider's default isolation level, not ReadUncommitted, so
        /// the header and its allocations are read together. The return sits inside the try, so the
        /// commit happens before the finally block closes the connection.
        /// </summary>
        public RecurringChDataSet GetRecurringChargeRecord(int rc_id)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
                RecurringChDataSet ds = GetRecurringChargeRecord(rc_id, tran);
                tran.Commit();
                return ds;
            }
            catch (SystemException e)
            {
                try { tran.Rollback(); } catch { }

                throw new ServiceException("Get recurring charge error", e);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open)) { conn.Close(); }
            }
        }
        
        /// <summary>
        /// Loads one recurring charge header and then its allocation rows into the same dataset,
        /// both on the caller's transaction.
        /// </summary>
        internal RecurringChDataSet GetRecurringChargeRecord(int rc_id, IDbTransaction tran)
        {
            RecurringChDataSet ds = new RecurringChDataSet();

            StoredProcStatement sp = new StoredProcStatement("usp_ma_rc_GetRecurringChargeRecord");
            sp.Parameters.Add(new Parameter("p_rc_id", rc_id));

            IDbCommand cmd = sp.Command;
            cmd.Transaction = tran;
            cmd.Connection = tran.Connection;

            DbDataAdapter dap = SqlManager.CreateDataAdapter(cmd);
            dap.Fill(ds.Recurring_Ch);
            // Exactly one header row is required. Zero rows and duplicate rows both throw before
            // any allocations are read.
            if (ds.Recurring_Ch.Rows.Count != 1)
            {
                throw new ServiceException("Recurring charge record not found");
            }
            // The statement and command variables are reused for the second query. The new command
            // must be bound to the transaction again.
            sp = new StoredProcStatement("usp_ma_rca_GetRecurringChargeAllocations");
            sp.Parameters.Add(new Parameter("p_rca_rc_id", rc_id));

            cmd = sp.Command;
            cmd.Transaction = tran;
            cmd.Connection = tran.Connection;

            // Constraints are turned off before the allocation fill, so allocation rows that break
            // the typed dataset's keys or relations load without throwing. The flag stays false on
            // the returned dataset.
            ds.EnforceConstraints = false;
            dap = SqlManager.CreateDataAdapter(cmd);
            dap.Fill(ds.Recurring_Ch_Allocations);

            return ds;
        }

        /// <summary>
        /// Builds a blank recurring charge in memory without touching the database. The caller must
        /// set rc_matter and the other fields before saving.
        /// </summary>
        public RecurringChDataSet GetNewRecurringCharge()
        {
            RecurringChDataSet ds = new RecurringChDataSet();
            RecurringChDataSet.Recurring_ChRow dr = ds.Recurring_Ch.NewRecurring_ChRow();
            // The action date uses Now, which keeps the time of day. The schedule dates below use
            // Today, which has a midnight time.
            dr.rc_act_date = DateTime.Now;
            dr.rc_act_user = "";
            dr.rc_amount = 0M;
            dr.rc_comments = "";
            // The schedule starts today, its review date falls six months later and rc_date_fi
            // falls one year later. For example, a charge created today has rc_date_re in the same
            // day-of-month six months ahead.
            dr.rc_date_fi = System.DateTime.Today.AddYears(1); // 12 months
            // The rc_date_lc column is explicitly set to null instead of a date, so the new charge
            // starts with no value there.
            dr.Setrc_date_lcNull();
            dr.rc_date_re = System.DateTime.Today.AddMonths(6);
            dr.rc_date_st = System.DateTime.Today;
            dr.rc_dd_ref = "";
            dr.rc_details = "";
            dr.rc_exp_type = "";
            dr.rc_freq = 1;
            dr.rc_freq_ind = "M";
            // rc_ID 0 marks a record that has not been stored yet. Adding the row gives it the
            // Added state.
            dr.rc_ID = 0;
            dr.rc_matter = 0;
            dr.rc_supplier = "";
            dr.rc_tr_type = "DC";
            ds.Recurring_Ch.Rows.Add(dr);
            return ds;
        }

        /// <summary>
        /// Shared by the recurring charge searches. It fills only the Recurring_Ch header table, so
        /// search results carry no allocation rows. GetRecurringChargeRecord loads those for a
        /// single charge.
        /// </summary>
        private RecurringChDataSet ExecuteRecurringChargesSearch(StoredProcStatement sp)
        {
            RecurringChDataSet ds = new RecurringChDataSet();
            IDbConnection conn = SqlManager.CreateConnection(true);
            try
            {
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter dap = SqlManager.CreateDataAdapter(cmd);
                dap.Fill(ds.Recurring_Ch);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Recurring charges search error", e);
            }
            finally
            {
                if (conn != null) { conn.Close(); }
            }
            return ds;
        }
        
        /// <summary>
        /// Finds every recurring charge header whose matter matches matterNo. An unknown matter
        /// returns an empty table, not an error.
        /// </summary>
        public RecurringChDataSet SearchRecurringChargesByMatterNo(int matterNo)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_rc_SearchByMatterNo");
            sp.Parameters.Add(new Parameter("p_rc_matter", matterNo));
            return ExecuteRecurringChargesSearch(sp);
        }

        /// <summary>
        /// Saves all changes in the dataset through the transaction-taking overload inside a single
        /// transaction at the default isolation level. Either every change commits or, on a
        /// SystemException, all of them are rolled back and a ServiceException is thrown.
        /// </summary>
        public void UpdateRecurringCharges(RecurringChDataSet dsRecurring)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
                UpdateRecurringCharges(dsRecurring,tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                // The bare catch keeps a failed rollback, or a null tran from a failed
                // BeginTransaction, from hiding the original error.
                try { tran.Rollback(); } catch { }

                throw new ServiceException("Unable to add/update recurring charges", e);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open)) { conn.Close(); }
            }
        }
    }
}
