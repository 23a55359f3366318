/*
 * Draft-bill and billing operations for matters, each run as one stored procedure call through
 * SqlManager. Every public method follows the same pattern: build a StoredProcStatement with named
 * parameters, attach its command to a connection from SqlManager.CreateConnection(true), then
 * either fill a dataset table through a data adapter or run ExecuteNonQuery. Any SystemException
 * is wrapped in a ServiceException carrying an operation-specific message, and the connection is
 * closed in a finally block. The three searches share ExecuteDraftBillSearch. The public
 * SaveDraftBill opens a transaction and hands it to the internal overload, which other code in the
 * assembly can call with a transaction it already holds.
 */
using System ;
using System.Data ;
using System.Data.Common ;
using SolriVex.Sql ;
using SolriVex.Sql.Statements ;
using SolriVex.Sql.Tokens ;
using SolriVex.PracticeManagement.DataSets ;
using SolriVex.PracticeManagement.ApplicationService ;
using SolriVex.PracticeManagement.ApplicationService.Exception ;

namespace SolriVex.PracticeManagement.ApplicationService.Matter
{
    public partial class MatterManager : MarshalByRefObject 
    {

        /// <summary>
        /// Finds draft bills for one matter number, with the row count capped by maxRecords through
        /// the procedure's p_max_records parameter; the rows come back in the DraftBillSearch table
        /// of a new MatterDataSet.
        /// </summary>
        public MatterDataSet SearchDraftBillByMatter(int matter, int maxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_mdb_SearchByMatterNo") ;
            sp.Parameters.Add(new Parameter("p_mdb_matter_no", matter)) ;
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords)) ;
          
            return ExecuteDraftBillSearch(sp) ;
        }

        /// <summary>
        /// Finds draft bills by lawyer; the closed string is passed unchanged as
        /// p_include_closed_matters, so its accepted values are whatever the procedure expects.
        /// </summary>
        public MatterDataSet SearchDraftBillByLawyer(string lawyer,
                                                     string closed, 
                                                     int maxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_mdb_SearchByLawyer") ;
            sp.Parameters.Add(new Parameter("p_mdb_lawyer", lawyer)) ;
            sp.Parameters.Add(new Parameter("p_include_closed_matters", closed)) ;
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords)) ;

            return ExecuteDraftBillSearch(sp) ;
        }

        /// <summary>
        /// Same as the lawyer search but keyed on partner, with the same closed-matters flag and
        /// record cap.
        /// </summary>
        public MatterDataSet SearchDraftBillByPartner(string partner, 
                                                      string closed, 
                                                      int maxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_mdb_SearchByPartner") ;
            sp.Parameters.Add(new Parameter("p_mdb_partner", partner)) ;
            sp.Parameters.Add(new Parameter("p_include_closed_matters", closed)) ;
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords)) ;

            return ExecuteDraftBillSearch(sp) ;
        }

        /// <summary>
        /// Shared runner for the three searches: it attaches the prepared command to a fresh
        /// connection and fills only ds.DraftBillSearch, leaving the dataset's other tables empty.
        /// </summary>
        private MatterDataSet ExecuteDraftBillSearch(StoredProcStatement sp)
        {
            MatterDataSet ds = new MatterDataSet() ;
            IDbConnection conn = SqlManager.CreateConnection(true) ;

            try
            {
                // The command is taken from the statement only after all parameters are added by
                // the caller, so the parameter list is complete by the time it is bound to the
                // connection.
                IDbCommand cmd = sp.Command ;
                cmd.Connection = conn ;

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd) ;
                adapter.Fill(ds.DraftBillSearch) ;
            }
            catch(SystemException ex)
            {
                // The original exception is kept as the inner exception, so the provider's error
                // detail is still reachable from the ServiceException.
                throw new ServiceException("Matter Draft Bill Search Error",
                                                               ex) ;
            }
            finally 
            {
                // The finally block runs on success and on failure, so the connection is closed
                // even when Fill throws and the exception is being rethrown as a ServiceException.
                if(conn != null)
                {
                    conn.Close() ;
                }
            }

            return ds ;
        }

        /// <summary>
        /// Raises an advance bill for a matter by running a procedure that returns no rows; the
        /// amount, narrative and acting user are passed straight through, and nothing is returned,
        /// so success is signalled only by the absence of a ServiceException.
        /// </summary>
        public void RaiseAdvanceBill(int matter, decimal amount, string detail, string user)
        {
            IDbConnection conn = SqlManager.CreateConnection(true) ;

            try
            {
                StoredProcStatement sp = new StoredProcStatement("srvcm_cmbilla") ;

                sp.Parameters.Add(new Parameter("w_matter", matter)) ;
                sp.Parameters.Add(new Parameter("w_amount", amount)) ;
                sp.Parameters.Add(new Parameter("w_nar", detail)) ;
                sp.Parameters.Add(new Parameter("w_login_user", user)) ;

                IDbCommand cmd = sp.Command ;
                cmd.Connection = conn ;

                // ExecuteNonQuery is used because only the procedure's side effects matter here.
                SqlManager.ExecuteNonQuery(cmd) ;

            }
            catch(SystemException ex)
            {
                throw new ServiceException("Unable to raise advance bill", ex) ;                                 
            }
            finally 
            {
                // Unlike most methods in this class, the close has no null check, since the
                // connection is created before the try block.
                conn.Close() ;    
            }
        }

        /// <summary>
        /// Loads the draft bill details for one matter into the DraftBillDetails table of a new
        /// MatterDataSet.
        /// </summary>
        public MatterDataSet GetMatterDraftBill(int mdb_matter)
        {
            MatterDataSet ds = new MatterDataSet() ;
            IDbConnection conn = SqlManager.CreateConnection(true) ;

            try
            {
                StoredProcStatement sp = new StoredProcStatement("usp_ma_mdb_GetMatterDraftBill") ;         

                sp.Parameters.Add(new Parameter("p_mdb_matter", mdb_matter)) ;
                   
                IDbCommand cmd = sp.Command ;
                cmd.Connection = conn ;

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd) ;
                adapter.Fill(ds.DraftBillDetails) ;

                // AcceptChanges marks every loaded row Unchanged, so edits the caller makes
                // afterwards show up with a Modified row state.
                ds.DraftBillDetails.AcceptChanges() ;
            }
            catch(SystemException ex)
            {
                throw new ServiceException("Unable to retrieve Matter Draft Bill", 
                                            ex) ;
            }
            finally 
            {
                if(conn != null)
                {
                    conn.Close() ;
                }
            }
            
            return ds ;
        }

        /// <summary>
        /// Fetches billing review data for a matter, with separate cut-off dates for fees and
        /// disbursements plus a transaction type and a final flag, all passed through unchanged.
        /// </summary>
        public DataSet ReviewMatterBill(int  Matter, DateTime FeesDate, DateTime DisbDate, string TranType, string Final)
        {
            DataSet dsReviewMatterBill = new DataSet() ;
            IDbConnection conn = SqlManager.CreateConnection(true) ;

            try
            {
                StoredProcStatement sp = new StoredProcStatement("srvcm_cmrevch") ;

                sp.Parameters.Add(new Parameter("p_cma_matter", Matter)) ;
                sp.Parameters.Add(new Parameter("p_datef", FeesDate)) ;
                sp.Parameters.Add(new Parameter("p_dated", DisbDate)) ;
                sp.Parameters.Add(new Parameter("p_tr_type", TranType)) ;
                sp.Parameters.Add(new Parameter("p_final", Final)) ;

                IDbCommand cmd = sp.Command ;
                cmd.Connection = conn ;

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd) ;
                // Filling an untyped DataSet lets the adapter create one table per result set,
                // named Table, Table1 and so on, so callers depend on the order in which the
                // procedure returns its result sets.
                adapter.Fill(dsReviewMatterBill) ;

                dsReviewMatterBill.AcceptChanges() ;
            }
            catch(SystemException ex)
            {
                // The matter number is appended to the message; for matter 1042 the text ends with
                // "matter: 1042".
                throw new ServiceException("Unable to retrieve billing information for matter: " + Matter.ToString(), ex) ;
            }
            finally 
            {
                if(conn != null)
                {
                    conn.Close() ;
                }
            }
            
            return dsReviewMatterBill ;
        }


        /// <summary>
        /// Defers or writes off a disbursement for a matter and returns the total GST the procedure
        /// reports through its p_total_gst output parameter. The write-off amount and its exempt
        /// part, the deferred amount, and two bill override amounts (including and excluding GST),
        /// each with a companion flag string, are all passed through unchanged. Both narratives,
        /// the cost journal number, ybd, pno and the user go in as well.
        /// </summary>
        public decimal DeferWriteOffDisb(int matter,
                                  string costJournalNo,
                                  DateTime billDate,
                                  string disbCode,
                                  decimal woAmount,
                                  decimal woExempt,
                                  string woNarrative,
                                  decimal deferAmount, 
                                  decimal billOvIncGST, 
                                  string billOvIncGSTSet,
                                  decimal billOvExcGST,
                                  string billOvExcGSTSet,
                                  string deferNarrative,
                                  DateTime ybd,
                                  int pno,
                                  string userID)
        {

            decimal totalGST = 0.0m;
            string errorMessage = "";

            // The connection is declared outside the try and created inside it, so if
            // CreateConnection throws, conn stays null and the null check in finally skips the
            // close.
            IDbConnection conn = null;
            try
            {
                IDbCommand cmd = null ;

                conn = SqlManager.CreateConnection(true) ;

                // execute the sql command
                StoredProcStatement sp = new StoredProcStatement("srvcm_cmdefd") ;

                sp.Parameters.Add(new Parameter("p_matter", matter)) ;
                sp.Parameters.Add(new Parameter("p_bill_dated", billDate)) ;
                sp.Parameters.Add(new Parameter("p_dcode", disbCode)) ;
                sp.Parameters.Add(new Parameter("p_wo", woAmount)) ;
                sp.Parameters.Add(new Parameter("p_wo_exempt", woExempt)) ;
                sp.Parameters.Add(new Parameter("p_defer", deferAmount)) ;
                sp.Parameters.Add(new Parameter("p_bill_or_inc", billOvIncGST)) ;
                sp.Parameters.Add(new Parameter("p_bill_or_inc_set", billOvIncGSTSet)) ;
                sp.Parameters.Add(new Parameter("p_bill_or_exc", billOvExcGST)) ;
                sp.Parameters.Add(new Parameter("p_bill_or_exc_set", billOvExcGSTSet)) ;
                sp.Parameters.Add(new Parameter("p_nard", deferNarrative)) ;
                sp.Parameters.Add(new Parameter("p_narw", woNarrative)) ;
                sp.Parameters.Add(new Parameter("p_mc_jrnl_no", costJournalNo)) ;
                sp.Parameters.Add(new Parameter("p_ybd", ybd)) ;
                sp.Parameters.Add(new Parameter("p_pno", pno)) ;
                sp.Parameters.Add(new Parameter("p_login_user", userID)) ;
                // The output parameter starts at 0 and the procedure writes the GST total into it
                // during execution.
                sp.Parameters.Add(new Parameter("p_total_gst", 0 , ParameterDirection.Output)) ;

                cmd = sp.Command ;
                cmd.Connection = conn ;

                SqlManager.ExecuteNonQuery(cmd) ;

                // The output is read after ExecuteNonQuery returns, through the parameter name
                // with an "@" prefix.
                IDataParameter gstParameter = (IDataParameter) cmd.Parameters["@p_total_gst"] ;
                // The value is turned into a string and parsed back into a decimal; if the
                // procedure leaves it null, DBNull converts to an empty string, decimal.Parse
                // throws a FormatException, and the catch below wraps it like any other failure.
                totalGST = decimal.Parse(gstParameter.Value.ToString()) ;
            }
            catch(SystemException ex)
            {

                // The message is prefixed with the class and method name and ends in a newline.
                errorMessage += "MatterManager.DeferWriteOffDisb: Unable to defer or write off Disbursement.\n" ;
                throw new ServiceException(errorMessage, ex) ;
            }				
            finally 
            {
                if(conn != null)
                {
                    conn.Close() ;
                }
            }

            return totalGST;
        }

       
        /// <summary>
        /// Defers or writes off fees for one author on a matter through a procedure whose
        /// parameters all carry the w_ prefix; the write-off, bill override and defer amounts,
        /// narrative, cost journal number, YBD, PNO and user are passed unchanged, and nothing is
        /// read back.
        /// </summary>
        public void DeferWriteOffFee(int    Matter,
                                    string costJournalNo,
                                    System.DateTime BillDate,
                                    string Author,
                                    decimal   WOAmount,
                                    decimal   BillOverrideAmount,
                                    decimal   DeferAmount,
                                    string Narrative, 
                                    System.DateTime YBD, 
                                    int   PNO,
                                    string UserID)
        {
            IDbConnection conn = SqlManager.CreateConnection(true) ;

            try
            {
                IDbCommand cmd = null ;

                StoredProcStatement sp = new StoredProcStatement("srvcm_cmupdw") ;

                sp.Parameters.Add(new Parameter("w_cma_matter", Matter)) ;
                sp.Parameters.Add(new Parameter("w_bill_datef", BillDate)) ;
                sp.Parameters.Add(new Parameter("w_wppl", Author)) ;
                sp.Parameters.Add(new Parameter("w_wo_or", WOAmount)) ;
                sp.Parameters.Add(new Parameter("w_bill_or", BillOverrideAmount)) ;
                sp.Parameters.Add(new Parameter("w_defer", DeferAmount)) ;
                sp.Parameters.Add(new Parameter("w_nar", Narrative)) ;
                sp.Parameters.Add(new Parameter("w_mc_jrnl_no", costJournalNo)) ;
                sp.Parameters.Add(new Parameter("w_ybd", YBD)) ;
                sp.Parameters.Add(new Parameter("w_pno", PNO)) ;
                sp.Parameters.Add(new Parameter("w_login_user", UserID)) ;

                cmd = sp.Command ;
                cmd.Connection = conn ;

                SqlManager.ExecuteNonQuery(cmd) ;
            }
            catch(SystemException ex)
            {
                string errorMessage = "" ;

                errorMessage = "MatterManager.DeferWriteOffFee: Unable to defer or write off Fee.\n" ;
                throw new ServiceException(errorMessage, ex) ;
            }				
            finally 
            {
                // The connection is created before the try, so it is closed without a null check.
                conn.Close() ;
            }
        }

        /// <summary>
        /// Bills a matter through one procedure call and returns the text the procedure places in
        /// its w_message output parameter, or an empty string when it sets none. A failure while
        /// running the call raises a ServiceException instead, so the caller has to inspect both
        /// the returned text and any exception.
        /// </summary>
        public string BillMatter(int matter, string billEntity, string refNo, string print,
                                DateTime billFees, DateTime billDisb, string billOption, string feeNarrative, 
                                string billType, DateTime dateOnBill, decimal trustCR,
                                string raiseTransfer, string refund, string requestNo, DateTime ybd, int pNo, string userID)
        {

            IDbConnection conn = SqlManager.CreateConnection(true) ;
            string mctJrnlNo = "";
            string errorMessage = "";

            try
            {
                IDbCommand cmd = null ;

                // execute the sql command
                StoredProcStatement sp = new StoredProcStatement("srvcm_cmpmb2") ;
                sp.Parameters.Add(new Parameter("w_login_user", userID)) ;
                sp.Parameters.Add(new Parameter("w_cma_matter", matter)) ;
                sp.Parameters.Add(new Parameter("w_bill_entity", billEntity)) ;
                sp.Parameters.Add(new Parameter("w_ref_no", refNo)) ;
                sp.Parameters.Add(new Parameter("w_print", print)) ;
                sp.Parameters.Add(new Parameter("w_bill_datef", billFees)) ;
                sp.Parameters.Add(new Parameter("w_bill_dated", billDisb)) ;
                sp.Parameters.Add(new Parameter("w_bill_opt", billOption)) ;
                sp.Parameters.Add(new Parameter("w_fee_nar", feeNarrative)) ;
                sp.Parameters.Add(new Parameter("w_bill_type", billType)) ;
                sp.Parameters.Add(new Parameter("w_date_on_bill", dateOnBill)) ;
                sp.Parameters.Add(new Parameter("w_trust_cr", trustCR)) ;
                sp.Parameters.Add(new Parameter("w_raise_transfer", raiseTransfer)) ;
                sp.Parameters.Add(new Parameter("w_refund", refund)) ;
                sp.Parameters.Add(new Parameter("w_ybd", ybd)) ;
                sp.Parameters.Add(new Parameter("w_pno", pNo)) ;
                sp.Parameters.Add(new Parameter("w_request_no", requestNo)) ;
                // The journal number is always sent as the empty string held in mctJrnlNo, because
                // that local is never reassigned.
                sp.Parameters.Add(new Parameter("w_mct_jrnl_no", mctJrnlNo)) ;
                // The message output is declared with a size of 1024, which bounds how much text
                // the procedure can hand back.
                sp.Parameters.Add(new Parameter("w_message", "", ParameterDirection.Output, 1024)) ;

                cmd = sp.Command ;
                cmd.Connection = conn ;

                SqlManager.ExecuteNonQuery(cmd) ;

                IDataParameter msgParameter = (IDataParameter) cmd.Parameters["@w_message"] ;
                // A null output would fail the string cast, so DBNull is checked first and the
                // empty default is kept in that case.
                if(msgParameter.Value != DBNull.Value)
                {
                    errorMessage = (string) msgParameter.Value ;
                }
            }
            catch(SystemException ex)
            {
                string message = "";

                message += "MatterManager.BillMatter: Unable to bill matter.\n";
                throw new ServiceException(message, ex) ;
            }				
            finally 
            {
                conn.Close() ;
            }

            // The return sits after the finally block, so the connection is already closed when
            // the message reaches the caller.
            return errorMessage ;

        }

        /// <summary>
        /// Saves pending draft-bill rows in a single transaction: it opens a connection, starts the
        /// transaction, lets the internal overload send every row, and commits only if all of them
        /// succeed.
        /// </summary>
        public void SaveDraftBill(MatterDataSet ds, string UserID)
        {
            IDbConnection conn = SqlManager.CreateConnection(true) ;
            IDbTransaction tran = null ;

            try
            {  
                // ReadUncommitted lets reads inside this transaction see changes that other
                // transactions have not yet committed.
                tran = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);

                // The overload sends each row on tran.Connection with tran attached, so every
                // update joins this transaction.
                SaveDraftBill(ds, UserID, tran);

                tran.Commit() ;
            }
            catch(SystemException ex)
            {

                // The rollback sits in its own try so that a failing rollback, including one where
                // BeginTransaction threw and tran is still null, cannot hide the exception being
                // reported.
                try
                {
                    tran.Rollback() ;
                }
                catch
                {
                    // do nothing
                }

                throw new ServiceException("Unable to save draft bill",ex);
            }				
            finally 
            {
                // Closing only an open connection avoids a second close when the connection is no
                // longer open.
                if(conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close() ;
                }
            }

        }

        /// <summary>
        /// Sends every Added or Modified row of both DraftBillSearch and DraftBill through the same
        /// update procedure, using a transaction the caller owns. Row states are not reset
        /// afterwards, so the dataset still shows the rows as pending; committing, rolling back and
        /// closing are left to the caller.
        /// </summary>
        internal void SaveDraftBill(MatterDataSet ds, string UserID, IDbTransaction tran)
        {

            IDbCommand cmd = null ;

            try
            {
                // The search table is written first and the DraftBill table second, each row as
                // its own procedure call.
                foreach(MatterDataSet.DraftBillSearchRow row in ds.DraftBillSearch.Rows)
                {
                    // determine the mode we are in
                    string action = "";
                    // The row state selects the action text; for example, a row added on the
                    // client is sent as "Add" and an edited one as "Modify". Rows in any other
                    // state, such as Unchanged, keep an empty action and are still sent.
                    switch(row.RowState)
                    {
                        case System.Data.DataRowState.Added:
                            action = "Add";
                            break ;
                        case System.Data.DataRowState.Modified:
                            action = "Modify";
                            break ;
                        case System.Data.DataRowState.Deleted:
                            // Deleted rows are skipped before any column is read, since reading a
                            // deleted row's current values through the typed accessors throws;
                            // deletions are therefore never written by this method.
                            continue ;
                    }

                    // The procedure takes the full set of draft-bill columns on every call, so an
                    // added row and a modified row send identical parameter lists and differ only
                    // in p_action.
                    StoredProcStatement sp = new StoredProcStatement("gsp_ma_mdb_Update");
				
                    sp.Parameters.Add(new Parameter("p_action", action)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_act_user", UserID)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_act_date", row.mdb_act_date)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_bill_entity", row.mdb_bill_entity)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_bill_opt", row.mdb_bill_opt)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_date", row.mdb_date)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_date_disb", row.mdb_date_disb)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_date_on_bill", row.mdb_date_on_bill)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_disbursement", row.mdb_disbursement)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_fee", row.mdb_fee)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_fee_nar7", row.mdb_fee_nar7)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_final", row.mdb_final)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_gst", row.mdb_gst)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_instructions", row.mdb_instructions)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_matter_no", row.mdb_matter_no)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_print", row.mdb_print)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_ref_no", row.mdb_ref_no)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_trust_cr", row.mdb_trust_cr)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_print_trust", row.mdb_print_trust)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_raise_transfer", row.mdb_raise_transfer)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_raise_refund", row.mdb_raise_refund)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_prop_fee", row.mdb_prop_fee)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_prop_inc_gst", row.mdb_prop_inc_gst)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_prop_disbursement", row.mdb_prop_disbursement)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_bill_basis", row.mdb_bill_basis)) ;
                    // A null rich-text narrative is sent as a zero-length byte array, because
                    // UTF8.GetBytes(string.Empty) returns no bytes; this way the parameter always
                    // carries a byte array.
                    if(row.Ismdb_fee_nar_rtfNull())
                    {
                        sp.Parameters.Add(new Parameter("p_mdb_fee_nar_rtf", System.Text.Encoding.UTF8.GetBytes(string.Empty))) ;
                    }
                    else
                    {
                        sp.Parameters.Add(new Parameter("p_mdb_fee_nar_rtf", (byte[])row.mdb_fee_nar_rtf)) ;
                    }

                    cmd = sp.Command ;
                    // The command runs on the transaction's own connection, so this overload never
                    // opens a connection of its own.
                    cmd.Connection = tran.Connection ;
                    cmd.Transaction = tran;

                    SqlManager.ExecuteNonQuery(cmd) ;
                }

                // This loop repeats the search-table logic for the DraftBill table, with the same
                // row-state rules and the same procedure.
                foreach(MatterDataSet.DraftBillRow row in ds.DraftBill.Rows)
                {
                    // determine the mode we are in
                    string action = "";
                    switch(row.RowState)
                    {
                        case System.Data.DataRowState.Added:
                            action = "Add";
                            break ;
                        case System.Data.DataRowState.Modified:
                            action = "Modify";
                            break ;
                        case System.Data.DataRowState.Deleted:
                            continue ;
                    }

                    StoredProcStatement sp = new StoredProcStatement("gsp_ma_mdb_Update");
				
                    sp.Parameters.Add(new Parameter("p_action", action)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_act_user", UserID)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_act_date", row.mdb_act_date)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_bill_entity", row.mdb_bill_entity)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_bill_opt", row.mdb_bill_opt)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_date", row.mdb_date)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_date_disb", row.mdb_date_disb)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_date_on_bill", row.mdb_date_on_bill)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_disbursement", row.mdb_disbursement)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_fee", row.mdb_fee)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_fee_nar7", row.mdb_fee_nar7)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_final", row.mdb_final)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_gst", row.mdb_gst)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_instructions", row.mdb_instructions)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_matter_no", row.mdb_matter_no)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_print", row.mdb_print)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_ref_no", row.mdb_ref_no)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_trust_cr", row.mdb_trust_cr)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_print_trust", row.mdb_print_trust)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_raise_transfer", row.mdb_raise_transfer)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_raise_refund", row.mdb_raise_refund)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_prop_fee", row.mdb_prop_fee)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_prop_inc_gst", row.mdb_prop_inc_gst)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_prop_disbursement", row.mdb_prop_disbursement)) ;
                    sp.Parameters.Add(new Parameter("p_mdb_bill_basis", row.mdb_bill_basis)) ;

                    if(row.Ismdb_fee_nar_rtfNull())
                    {
                        sp.Parameters.Add(new Parameter("p_mdb_fee_nar_rtf", System.Text.Encoding.UTF8.GetBytes(string.Empty))) ;
                    }
                    else
                    {
                        sp.Parameters.Add(new Parameter("p_mdb_fee_nar_rtf", (byte[])row.mdb_fee_nar_rtf)) ;
                    }

                    cmd = sp.Command ;
                    cmd.Connection = tran.Connection ;
                    cmd.Transaction = tran;

                    SqlManager.ExecuteNonQuery(cmd) ;
                }
            }
            catch(SystemException ex)
            {
                throw new ServiceException("Unable to save draft bill",ex);
            }
        }

        /// <summary>
        /// Builds the data for printing a bill by running the print-data procedure with the same
        /// bill settings the billing call uses, plus the rich-text narrative and three display
        /// options, and fills the FormData table of a new FormsDataSet.
        /// </summary>
        public SolriVex.PracticeManagement.DataSets.FormsDataSet GetBillPrintData(
                     int matter,
           string billingEntity,
           string refNo,
           string print,
           DateTime feeBillDate,
           DateTime disbBillDate,
           string billOption, 
           string narrative ,
           string billType ,
           DateTime dateOnBill,
           string raiseTransfer,
           decimal trustCR,
           string refund ,
           string requestNo,
           byte[] narrativeRtf,
           bool hideTransferredCosts = true,
           string summariseActivityCodes = "F",

        bool hideReversedCosts = false)
        {
            FormsDataSet ds = new FormsDataSet() ;
            IDbConnection conn = SqlManager.CreateConnection(true) ;

            try
            {
                StoredProcStatement sp = new StoredProcStatement("srvcm_cmpmb") ;

                sp.Parameters.Add(new Parameter("w_cma_matter", matter)) ;
                sp.Parameters.Add(new Parameter("w_bill_entity", billingEntity)) ;
                sp.Parameters.Add(new Parameter("w_ref_no", refNo)) ;
                sp.Parameters.Add(new Parameter("w_print", print)) ;
                sp.Parameters.Add(new Parameter("w_bill_datef", feeBillDate)) ;
                sp.Parameters.Add(new Parameter("w_bill_dated", disbBillDate)) ;
                sp.Parameters.Add(new Parameter("w_bill_opt", billOption)) ;
                sp.Parameters.Add(new Parameter("w_fee_nar", narrative)) ;
                sp.Parameters.Add(new Parameter("w_bill_type", billType)) ;
                sp.Parameters.Add(new Parameter("w_date_on_bill", dateOnBill)) ;
                sp.Parameters.Add(new Parameter("w_trust_cr", trustCR)) ;
                sp.Parameters.Add(new Parameter("w_raise_transfer", raiseTransfer)) ;
                sp.Parameters.Add(new Parameter("w_refund", refund)) ;
                sp.Parameters.Add(new Parameter("w_request_no", requestNo)) ;
                sp.Parameters.Add(new Parameter("w_fee_nar_rtf", narrativeRtf)) ;
                // The two bool options become "Y" or "N" strings; with the defaults, transferred
                // costs go in as "Y" and reversed costs as "N", while summariseActivityCodes is
                // passed through as given, "F" by default.
                sp.Parameters.Add(new Parameter("w_hide_transferred_costs", hideTransferredCosts ? "Y" : "N")) ;
                sp.Parameters.Add(new Parameter("w_summarise_act_codes", summariseActivityCodes)) ;
                sp.Parameters.Add(new Parameter("w_hide_reversed_costs", hideReversedCosts ? "Y" : "N")) ;


                IDbCommand cmd = sp.Command ;
                cmd.Connection = conn ;
                DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd) ;
                // Only ds.FormData is filled, so every other table in the returned FormsDataSet
                // stays empty.
                adapter.Fill(ds.FormData) ;
                
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to obtain bill data to print",ex);
            }
            finally 
            {
                if(conn != null)
                {
                    conn.Close() ;
                }
            }
            return ds;
        }

    }
}
