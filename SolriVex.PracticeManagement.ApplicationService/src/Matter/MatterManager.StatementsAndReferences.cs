/*
 * Runs stored procedures for matter print forms: transaction statements, RWT certificates, trust
 * statements, printed matters and file notes. Also covers bill invoice and folio numbers, matter
 * references, matter party searches and matter attendance lookups. Most methods follow one
 * pattern: get a connection from SqlManager.CreateConnection, build a StoredProcStatement with
 * named parameters, then either fill one table of a typed DataSet or run a non-query. They wrap
 * any SystemException in a ServiceException and close the connection in finally. Transactional
 * work is split in two: a public overload begins a transaction, calls an internal overload that
 * takes the IDbTransaction and uses its Connection, then commits, or rolls back on failure.
 * Boolean options reach the procedures as "Y"/"N" strings.
 */
#region Using Directives
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;

using Dapper;

using SolriVex.Sql;
using SolriVex.Sql.Tokens;
using SolriVex.Sql.Statements;

using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.GeneralLedger;
#endregion

namespace SolriVex.PracticeManagement.ApplicationService.Matter
{
    /// <summary>
    /// MatterManager contains matter related functions.
    /// </summary>
    public partial class MatterManager : MarshalByRefObject
    {
        #region Forms
        #region Transaction Statement
        /// <summary>
        /// Gets the matter transaction statement data
        /// </summary>
        /// <param name="matterf"></param>
        /// <param name="mattert"></param>
        /// <param name="dt"></param>
        /// <param name="includeTime"></param>
        /// <param name="option"></param>
        /// <returns></returns>
        public FormsDataSet GetTransStatementData(int matterf, int mattert, DateTime dt, bool includeTime, string option)
        {
            // The connection is created before the try, so a failure in CreateConnection is not
            // wrapped in ServiceException and leaves nothing to close.
            IDbConnection conn = SqlManager.CreateConnection();

            // Callers receive this FormsDataSet; only its FormData table is filled, with whatever
            // columns the procedure returns.
            FormsDataSet dsMatterInfo = new FormsDataSet();

            try
            {
                // matterf and mattert go to the procedure as two separate matter parameters. The
                // cut-off date and the option string are passed through unchanged.
                StoredProcStatement sp = new StoredProcStatement("srvcm_cmpsl");
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("w_matterf", matterf));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("w_mattert", mattert));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("w_mc_date", dt));
                // The procedure takes the time flag as a one-character string, so true becomes "Y"
                // and false becomes "N".
                string sTime = (includeTime ? "Y" : "N");
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("w_time", sTime));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("w_option", option));
                IDbCommand oCmd = sp.Command;
                // The command runs on the shared connection with no transaction, because this is a
                // read-only fill.
                oCmd.Connection = conn;
                // no trans

                DbDataAdapter oAdapter = SqlManager.CreateDataAdapter(oCmd);
                // Fill dataset
                oAdapter.Fill(dsMatterInfo.FormData);
            }
            catch (SystemException ex)
            {
                // unexpected exception
                throw new ServiceException("Unable to obtain matter transaction statement data to print", ex);
            }
            finally
            {
                // The null check lets the same finally shape be reused. Close is still called on a
                // connection the adapter may already have closed, which Close tolerates.
                if (conn != null)
                {
                    conn.Close();
                }
            }

            // Returned after the finally, so the connection is already closed; the DataSet is
            // disconnected and safe to hand back.
            return dsMatterInfo;
        }

        /// <summary>
        /// Set trust statement last date
        /// </summary>
        /// <param name="matter"></param>
        /// <param name="setToClosedDate"></param>
        /// <param name="statementDate"></param>
        public void SetTrustStatementLastDate(int matter, bool setToClosedDate, DateTime statementDate)
        {
            // The connection and transaction are held outside the try so that both catch and
            // finally can reach them.
            IDbConnection conn = SqlManager.CreateConnection();
            // Stays null until BeginTransaction succeeds. The catch relies on this to know whether
            // a rollback is possible.
            IDbTransaction trans = null;

            try
            {
                // Execute SP
                StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_UpdateMatterTrustStatementLastDate");
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_matter_no", matter));
                // setToClosedDate is sent as "Y"/"N". statementDate is sent either way, and the
                // procedure decides which value to apply.
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_set_date_to_closed_date", setToClosedDate ? "Y" : "N"));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_statement_date", statementDate));
                IDbCommand oCmd = sp.Command;
                // BeginTransaction is called without an explicit Open, so CreateConnection has to
                // return a connection ready for a transaction.
                trans = conn.BeginTransaction();
                oCmd.Connection = conn;
                // Both Connection and Transaction must be set on the command. A SqlClient command
                // on a connection with a pending transaction fails if its Transaction does not
                // match.
                oCmd.Transaction = trans;
                // The update goes through SqlManager.ExecuteNonQuery rather than straight to the
                // command, so any shared handling there, such as timeouts, applies.
                SqlManager.ExecuteNonQuery(oCmd);

                // commit transaction
                trans.Commit();
            }
            catch (SystemException ex)
            {
                // trans is null if building the parameters or beginning the transaction threw, so
                // a rollback is only attempted when a transaction exists.
                if (trans != null)
                {
                    trans.Rollback();
                }

                // unexpected exception
                throw new ServiceException("Failed to update matter last trust statement date", ex);
            }
            finally
            {
                // Closing the connection after a commit or rollback ends its use for this call.
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }
        #endregion

        #region RWTCert Statement
        /// <summary>
        /// Get RWT Certificates
        /// </summary>
        /// <param name="clientList"></param>
        /// <param name="dtFrom"></param>
        /// <param name="dtTo"></param>
        /// <param name="summary"></param>
        /// <returns></returns>
        public FormsDataSet GetRWTCertificateData(string clientList, DateTime dtFrom, DateTime dtTo, bool summary = false)
        {
            // Fills FormData for the RWT certificate form in either mode; only the procedure and
            // its parameter list change.
            FormsDataSet dsMatterInfo = new FormsDataSet();
            IDbConnection conn = SqlManager.CreateConnection();

            try
            {
                StoredProcStatement sp = new StoredProcStatement();
                // The summary flag picks between two procedures with different signatures.
                if (summary)
                {
                    // In summary mode clientList is ignored completely, so the summary spans every
                    // client for the date range.
                    sp.Name = "srvcm_rwtcert_summary";
                    // Summary one doesn't accept Client list
                }
                else
                {
                    // In detail mode the client list string is passed as a single parameter; its
                    // format is whatever the procedure parses.
                    sp.Name = "srvcm_rwtcerts";
                    sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_client_list", clientList));
                }

                // The date range is added after the mode-specific parameter and applies in both
                // modes.
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_date_from", dtFrom));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_date_to", dtTo));

                IDbCommand oCmd = sp.Command;
                oCmd.Connection = conn;

                DbDataAdapter oAdapter = SqlManager.CreateDataAdapter(oCmd);
                // Fill dataset
                oAdapter.Fill(dsMatterInfo.FormData);
            }
            catch (SystemException ex)
            {
                // unexpected exception
                throw new ServiceException("Unable to obtain matter RWT certificates data to print", ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return dsMatterInfo;
        }

        /// <summary>
        /// Get RWT Certificates Records
        /// </summary>
        /// <param name="From"></param>
        /// <param name="To"></param>
        /// <param name="MaxRecords"></param>
        /// <returns></returns>
        public RWTCertDataSet SearchRWTCerts(DateTime From, DateTime To, int MaxRecords)
        {
            // Unlike the form methods, this fills the RWTCertificates table of a dedicated
            // RWTCertDataSet.
            RWTCertDataSet ds = new RWTCertDataSet();
            IDbConnection conn = SqlManager.CreateConnection();

            try
            {
                StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_SearchMattersForRWTCerts");
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_date_from", From));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_date_to", To));
                // MaxRecords is passed to the procedure, which limits the result size; no limit is
                // applied on the client side.
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_max_records", MaxRecords));

                IDbCommand oCmd = sp.Command;
                oCmd.Connection = conn;
                // no trans

                DbDataAdapter oAdapter = SqlManager.CreateDataAdapter(oCmd);
                // Fill dataset
                oAdapter.Fill(ds.RWTCertificates);
            }
            catch (SystemException ex)
            {
                // unexpected exception
                throw new ServiceException("Unable to obtain matter RWT certificates data", ex);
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

        #region Trust Statement
        /// <summary>
        /// Get Trust Statement Data Set
        /// </summary>
        /// <param name="matter"></param>
        /// <param name="dtFrom"></param>
        /// <param name="dtTo"></param>
        /// <param name="bankCode"></param>
        /// <returns></returns>
        public FormsDataSet GetTrustStatementData(int matter, DateTime dtFrom, DateTime dtTo, string bankCode)
        {
            // Single-matter trust statement. A bank code narrows it to one trust bank, and both
            // ends of the date range are passed.
            FormsDataSet dsMatterInfo = new FormsDataSet();
            IDbConnection conn = SqlManager.CreateConnection();

            try
            {
                // Uses the single-matter procedure; the string-list overload below calls a
                // different procedure with a different parameter set.
                StoredProcStatement sp = new StoredProcStatement("srvcm_cmpts");
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("w_cma_matter", matter));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("w_mc_date", dtFrom));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("w_mc_date_to", dtTo));
                // bankCode is passed as given; this method does not validate or default it.
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("w_bank", bankCode));

                IDbCommand oCmd = sp.Command;
                oCmd.Connection = conn;
                // no trans

                DbDataAdapter oAdapter = SqlManager.CreateDataAdapter(oCmd);
                // Fill dataset
                oAdapter.Fill(dsMatterInfo.FormData);
            }
            catch (SystemException ex)
            {
                // unexpected exception
                throw new ServiceException("Unable to obtain matter trust statement data to print", ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return dsMatterInfo;
        }

        /// <summary>
        /// Get Trust Statement Data Set
        /// </summary>
        /// <param name="mattersList"></param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <returns></returns>
        public FormsDataSet GetTrustStatementData(string mattersList, DateTime dateFrom, DateTime dateTo)
        {
            // Overload for many matters at once. The matters come as one string and no bank code
            // is sent, so the two overloads cannot be swapped.
            FormsDataSet dsMatterInfo = new FormsDataSet();
            IDbConnection conn = SqlManager.CreateConnection();

            try
            {
                // Both overloads fill the same FormData table, so consumers get the same table
                // shape from either.
                StoredProcStatement sp = new StoredProcStatement("srvcm_cmpts2");
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_matter_list", mattersList));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_date_from", dateFrom));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_date_to", dateTo));

                IDbCommand oCmd = sp.Command;
                oCmd.Connection = conn;
                // no trans

                DbDataAdapter oAdapter = SqlManager.CreateDataAdapter(oCmd);
                // Fill dataset
                oAdapter.Fill(dsMatterInfo.FormData);
            }
            catch (SystemException ex)
            {
                // unexpected exception
                throw new ServiceException("Unable to obtain matter trust statement data to print", ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return dsMatterInfo;
        }
        #endregion

        #region Print Matter
        /// <summary>
        /// Get Print Matter Dataset
        /// </summary>
        /// <param name="matters"></param>
        /// <returns></returns>
        public FormsDataSet GetPrintMatterData(string matters)
        {
            // Fills FormData for printing one or more matters named in a single list string.
            FormsDataSet dsMatterInfo = new FormsDataSet();
            IDbConnection conn = SqlManager.CreateConnection();

            try
            {
                StoredProcStatement sp = new StoredProcStatement("srvcm_print_matter");
                // The whole list travels as one string parameter; splitting it is left to the
                // procedure.
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("w_list", matters));

                IDbCommand oCmd = sp.Command;
                oCmd.Connection = conn;
                // no trans

                DbDataAdapter oAdapter = SqlManager.CreateDataAdapter(oCmd);
                // Fill dataset
                oAdapter.Fill(dsMatterInfo.FormData);
            }
            catch (SystemException ex)
            {
                // unexpected exception
                throw new ServiceException("Unable to obtain print matter data", ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return dsMatterInfo;
        }
        #endregion

        #region File Note
        /// <summary>
        /// Get Print File Note Dataset
        /// </summary>
        /// <param name="matter"></param>
        /// <param name="author"></param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <param name="fileNotesPerPage"></param>
        /// <param name="includeEmails"></param>
        /// <returns></returns>
        public FormsDataSet GetMatterPrintFileNoteData(int matter, string author, DateTime dateFrom, 
            DateTime dateTo, string fileNotesPerPage, bool includeEmails)
        {
            // Builds the file note print data for one matter, optionally limited to one author and
            // a date range.
            FormsDataSet dsMatterInfo = new FormsDataSet();
            IDbConnection conn = SqlManager.CreateConnection();

            try
            {
                StoredProcStatement sp = new StoredProcStatement("srvcm_cmpfn");
                // The matter number is sent as w_file_no and the author as w_res_no.
                // fileNotesPerPage goes in as the w_option string.
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("w_file_no", matter));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("w_res_no", author));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("w_date_From", dateFrom));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("w_date_To", dateTo));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("w_option", fileNotesPerPage));
                // includeEmails is sent as "Y"/"N", like the other flags in this class.
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("w_include_emails", includeEmails ? "Y" : "N"));

                IDbCommand oCmd = sp.Command;
                oCmd.Connection = conn;
                // no trans

                DbDataAdapter oAdapter = SqlManager.CreateDataAdapter(oCmd);
                // Fill dataset
                oAdapter.Fill(dsMatterInfo.FormData);
            }
            catch (SystemException ex)
            {
                // unexpected exception
                throw new ServiceException("Unable to obtain matter print file note data", ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return dsMatterInfo;
        }
        #endregion

        #endregion

        #region Billing
        #region Bill Invoice
        /// <summary>
        /// Get next bill invoice number
        /// </summary>
        /// <returns></returns>
        public string GetNextBillInvoiceNo()
        {
            #region Conditions
            #endregion

            // Only the call to JournalManager is wrapped. Its SystemExceptions become a
            // ServiceException whose message also carries the inner message.
            try
            {
				// A new JournalManager is created on each call. Invoice numbers come from the
				// shared journal numbering under the "BI" code.
				JournalManager journalMan = new JournalManager();
				return journalMan.GetNextJournalNo("BI");
            }
            catch (SystemException ex)
            {
                // unexpected exception
                throw new ServiceException("MatterManager.GetNextBillInvoiceNo Error:\n" + ex.Message, ex);
            }
        }

        /// <summary>
        /// GetPreviousBillsByMatterno
        /// </summary>
        /// <param name="matter"></param>
        /// <param name="maxRecords"></param>
        /// <returns></returns>
        public MatterDataSet GetPreviousBillsByMatter(int matter, int maxRecords)
        {
            // Reads previous bills for one matter into the PreviousBills table of a MatterDataSet.
            MatterDataSet ds = new MatterDataSet();
            IDbConnection conn = SqlManager.CreateConnection();

            try
            {
                StoredProcStatement sp = new StoredProcStatement("usp_ma_mb_GetPreviousBillsByMatter");
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_matter", matter));
                // maxRecords is passed straight to the procedure, which limits how many bills come
                // back.
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_max_records", maxRecords));

                IDbCommand oCmd = sp.Command;
                oCmd.Connection = conn;
                // no trans

                DbDataAdapter oAdapter = SqlManager.CreateDataAdapter(oCmd);
                // Fill dataset
                oAdapter.Fill(ds.PreviousBills);
            }
            catch (SystemException ex)
            {
                // unexpected exception
                throw new ServiceException("Unable to obtain previous bills", ex);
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

        #region Bill Folio
        /// <summary>
        /// Save Folio Reference
        /// </summary>
        /// <param name="billRefNo"></param>
        /// <param name="folioNo"></param>
        /// <param name="userId"></param>
        public void SaveBillFolioReference(string billRefNo, int folioNo, string userId)
        { 
            // No transaction and no catch: any failure reaches the caller unwrapped, not as a
            // ServiceException.
            IDbConnection conn = SqlManager.CreateConnection();

            try
            {
                StoredProcStatement sp = new StoredProcStatement("usp_cm_bf_Insert");
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_mbf_ref_no", billRefNo));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_mbf_folio_no", folioNo));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_mbf_act_user", userId));
                IDbCommand oCmd = sp.Command;
                // Only the connection is set on the command; the insert commits on its own.
                oCmd.Connection = conn;

                // Runs the command directly rather than through SqlManager.ExecuteNonQuery, so any
                // handling SqlManager adds is bypassed here.
                oCmd.ExecuteNonQuery();
            }
            finally
            {
                // Closes the connection whether the insert succeeded or threw.
                if (conn != null)
                    conn.Close();
            }
        }
		
		 /// <summary>
        /// Get Folio Numbers
        /// </summary>
        /// <param name="billRefNo"></param>
        /// <returns></returns>
        public List<int> GetFoliosByBillNo(string billRefNo)
        {
            // The using block disposes the connection. Dapper's Query opens a closed connection
            // for the call and closes it again.
            using (var conn = SqlManager.CreateConnection())
            {
                // Returns the folio numbers for one bill reference, highest first. The refNo
                // parameter is bound through Dapper, and a bill with no folios gives an empty
                // list.
                return conn.Query<int>(@"SELECT mbf_folio_no FROM bill_folio
						WHERE mbf_ref_no = @refNo 
                        ORDER BY mbf_folio_no desc"
                    , new { refNo = billRefNo }, commandTimeout: SqlManager.CommandTimeoutStandard).ToList();
            }
        }
        #endregion

        #region Matter Reference
        /// <summary>
        /// Get single matter reference
        /// </summary>
        /// <param name="cmrf_id"></param>
        /// <returns></returns>
        public MatterReferenceDataSet GetMatterRefRecord(int cmrf_id)
        {
            // Public entry point: begins its own transaction around the transaction-taking
            // overload, so the read takes part in a transaction exactly as callers with one do.
            IDbConnection conn = SqlManager.CreateConnection();
            // Stays null if BeginTransaction throws. The catch then hits a null reference inside
            // its own try and swallows it.
            IDbTransaction trans = null;

            // The return happens inside the try after the commit, and the finally still closes the
            // connection.
            try
            {
                trans = conn.BeginTransaction();
                MatterReferenceDataSet ds = GetMatterRefRecord(cmrf_id, trans);
                // commit transaction
                trans.Commit();

                // The DataSet was filled before the commit and stays valid after the connection
                // closes.
                return ds;
            }
            catch (SystemException ex)
            {
                //Rollback transaction
                try { trans.Rollback(); }
                catch { }

                // unexpected exception
                throw new Exception.ServiceException("Get matter references error", ex);
            }
            finally
            {
                // The connection is closed only when it reports Open; a connection that was never
                // opened or already closed is left alone.
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary> that takes Transaction
        /// Get single matter reference
        /// </summary>
        /// <param name="cmrf_id"></param>
        /// <returns></returns>
        internal MatterReferenceDataSet GetMatterRefRecord(int cmrf_id, IDbTransaction tran)
        {
            // Needs a live transaction. The command takes both its Transaction and its Connection
            // from tran, so a null tran throws before anything runs.
            MatterReferenceDataSet ds = new MatterReferenceDataSet();

            // Execute SP
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cmrf_GetMatterRefRecord");
            // Looks the reference up by its own row id, not by matter number.
            sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_id", cmrf_id));
            IDbCommand oCmd = sp.Command;
            oCmd.Transaction = tran;
            // Using tran.Connection keeps the command on the same connection as the transaction.
            oCmd.Connection = tran.Connection;
            DbDataAdapter oAdapter = SqlManager.CreateDataAdapter(oCmd);

            // Fill dataset
            oAdapter.Fill(ds.MatterReferences);

            // No matching row counts as an error and is thrown as a ServiceException, so callers
            // never get an empty MatterReferences table back.
            if (ds.MatterReferences.Rows.Count == 0)
            {
                throw new Exception.ServiceException("Matter References record not found");
            }

            return ds;
        }

        /// <summary>
        /// Get matter reference by type and matter number
        /// </summary>
        /// <param name="matter"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public MatterReferenceDataSet GetMatterRefRecordByType(int matter, string type)
        {
            // Reads references for one matter and one type code. Unlike GetMatterRefRecord, no
            // rows gives an empty table, not an exception.
            IDbConnection conn = SqlManager.CreateConnection();
            MatterReferenceDataSet ds = new MatterReferenceDataSet();

            try
            {
                // Execute SP
                StoredProcStatement sp = new StoredProcStatement("usp_ma_cmrf_GetMatterRefRecordByType");
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_matter", matter));
                // type is passed as given, so an empty or unknown type simply matches whatever the
                // procedure matches.
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_type", type));
                IDbCommand oCmd = sp.Command;
                oCmd.Connection = conn;

                // This read has no transaction, unlike the by-id lookup above.
                DbDataAdapter oAdapter = SqlManager.CreateDataAdapter(oCmd);

                // Fill dataset
                oAdapter.Fill(ds.MatterReferences);
            }
            catch (SystemException ex)
            {
                // unexpected exception
                throw new Exception.ServiceException("Matter references get error", ex);
            }
            finally
            {
                // Close is called with no null or state check; the connection is always created
                // before the try, so it is never null here.
                conn.Close();
            }

            return ds;
        }

        /// <summary>
        /// Saves one reference value of a given type for a matter, recording the acting user. No
        /// transaction is used, so the call commits on its own.
        /// </summary>
        public void SaveMatterRefRecord(int matter, string type, string val, string user)
        {
            // Created before the try, so the unconditional Close in finally is always reached with
            // a real connection.
            IDbConnection conn = SqlManager.CreateConnection();

            try
            {
                // Execute SP
                StoredProcStatement sp = new StoredProcStatement("usp_ma_cmrf_SaveMatterRefRecord");
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_matter", matter));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_type", type));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_ref", val));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_act_usr", user));
                IDbCommand oCmd = sp.Command;
                oCmd.Connection = conn;

                // A failure here is wrapped as a ServiceException with a save-specific message.
                SqlManager.ExecuteNonQuery(oCmd);
            }
            catch (SystemException ex)
            {
                // unexpected exception
                throw new Exception.ServiceException("Matter references save error", ex);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Get new instance of matter reference dataset
        /// </summary>
        /// <returns></returns>
        public MatterReferenceDataSet GetNewMatterReference()
        {
            // Builds a blank reference the client can fill in before calling
            // UpdateMatterReference.
            MatterReferenceDataSet dsMatterReference = new MatterReferenceDataSet();
            // The row is created from the typed table so that it has every column of that table.
            MatterReferenceDataSet.MatterReferencesRow drMatterReference = dsMatterReference.MatterReferences.NewMatterReferencesRow();
            // Each typed field gets a value, so reading the row later will not throw for a DBNull
            // field.
            drMatterReference.cmrf_act_date = DateTime.Now;
            drMatterReference.cmrf_act_usr = "";
            drMatterReference.cmrf_details7 = "";
            // Id 0 marks the record as new; the update procedure returns the real id through its
            // InputOutput parameter.
            drMatterReference.cmrf_id = 0;
            drMatterReference.cmrf_matter = 0;
            drMatterReference.cmrf_ref = "";
            drMatterReference.cmrf_remarks = "";
            drMatterReference.cmrf_type = "";
            // Adding the row gives it RowState Added, which UpdateMatterReference turns into the
            // "Add" action.
            dsMatterReference.MatterReferences.AddMatterReferencesRow(drMatterReference);

            return dsMatterReference;
        }

        /// <summary>
        /// Get list of matter reference
        /// </summary>
        /// <param name="sp"></param>
        /// <returns></returns>
        private MatterReferenceSearchDataSet ExecuteMatterRefSearch(StoredProcStatement sp)
        {
            // Shared by the reference searches: callers build the procedure and parameters, and
            // this method runs it and fills the VMatter_Ref table.
            IDbConnection conn = SqlManager.CreateConnection();

            MatterReferenceSearchDataSet ds = new MatterReferenceSearchDataSet();

            try
            {
                IDbCommand oCmd = sp.Command;
                // The caller's StoredProcStatement supplies the command; only the connection is
                // attached here.
                oCmd.Connection = conn;

                DbDataAdapter oAdapter = SqlManager.CreateDataAdapter(oCmd);

                // Fill dataset
                oAdapter.Fill(ds.VMatter_Ref);
            }
            catch (SystemException ex)
            {
                // unexpected exception
                throw new Exception.ServiceException("Matter references search error", ex);
            }
            finally
            {
                if (conn != null)
                { conn.Close(); }
            }

            return ds;
        }

        /// <summary>
        /// Searches references by matter number through the shared search helper, so errors come
        /// back with its "search error" message.
        /// </summary>
        public MatterReferenceSearchDataSet SearchMatterRefByMatterNo(int matterNo)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cmrf_SearchByMatterNo");
            sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_matter", matterNo));

            // The statement is handed over fully built; the helper owns connection creation and
            // cleanup.
            return ExecuteMatterRefSearch(sp);
        }

        /// <summary>
        /// Update matter references record
        /// </summary>
        /// <param name="dsMatterReference"></param>
        /// <returns></returns>
        public int UpdateMatterReference(MatterReferenceDataSet dsMatterReference)
        {
            // Starts at 0, which is returned as-is if the transaction fails before any row is
            // sent.
            int retVal = 0;

            // Begins a transaction around every row update, so if any row fails all earlier rows
            // are rolled back too.
            IDbConnection conn = SqlManager.CreateConnection();
            IDbTransaction trans = null;

            try
            {
                // As in the other wrappers, a failure in BeginTransaction leaves trans null, and
                // the swallowed rollback error keeps the original exception as the one reported.
                trans = conn.BeginTransaction();
                retVal = UpdateMatterReference(dsMatterReference, trans);
                // commit transaction
                trans.Commit();
            }
            catch (SystemException ex)
            {
                //Rollback transaction
                try { trans.Rollback(); }
                catch { }

                // unexpected exception
                throw new Exception.ServiceException("Unable to add/update matter reference", ex);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                { conn.Close(); }
            }

            // The value is the id returned for the last row sent, not a count of rows saved.
            return retVal;
        }

        /// <summary> that takes Transaction
        /// Update matter references record
        /// </summary>
        /// <param name="dsMatterReference"></param>
        /// <returns></returns>
        internal int UpdateMatterReference(MatterReferenceDataSet dsMatterReference, IDbTransaction trans)
        {
            // Stays 0 when the table is empty or every row is Deleted.
            int retVal = 0;

            // Walks every row of the table in order. Each row that is not deleted goes to the
            // update procedure in turn, on the caller's transaction.
            foreach (MatterReferenceDataSet.MatterReferencesRow drMatterReference in dsMatterReference.MatterReferences)
            {
                string action = "";

                // The row state decides the action string sent to the procedure.
                switch (drMatterReference.RowState)
                {
                    case DataRowState.Added:
                        action = "Add";
                        break;
                    case DataRowState.Modified:
                        action = "Modify";
                        break;
                    case DataRowState.Deleted:
                        // Deleted rows are skipped before any field is read, because reading
                        // fields of a deleted row throws. Deletions go through
                        // DeleteMatterReference instead.
                        continue;
                }

                // Execute SP
                StoredProcStatement sp = new StoredProcStatement("gsp_ma_cmrf_Update");
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_action", action));
                // Read through the untyped indexer, so a DBNull act date passes through as DBNull
                // instead of making the typed property throw.
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_act_date", drMatterReference["cmrf_act_date"]));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_act_usr", drMatterReference.cmrf_act_usr));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_details7", drMatterReference.cmrf_details7));
                // InputOutput lets the procedure overwrite the id. For an added row holding 0, the
                // new id comes back in the same parameter.
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_id", drMatterReference.cmrf_id, ParameterDirection.InputOutput));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_matter", drMatterReference.cmrf_matter));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_ref", drMatterReference.cmrf_ref));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_remarks", drMatterReference.cmrf_remarks));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_type", drMatterReference.cmrf_type));
                IDbCommand oCmd = sp.Command;
                oCmd.Transaction = trans;
                // The command takes its connection from the transaction, so every row runs on the
                // caller's connection and transaction.
                oCmd.Connection = trans.Connection;

                SqlManager.ExecuteNonQuery(oCmd);

                // The output is read back under the "@p_cmrf_id" name, so the built command must
                // carry its parameter names with the @ prefix. Each row overwrites retVal, so with
                // rows A then B only B's id is returned.
                retVal = (int)((IDataParameter)oCmd.Parameters["@p_cmrf_id"]).Value;
            }

            return retVal;
        }

        /// <summary>
        /// Delete matter reference
        /// </summary>
        /// <param name="dds"></param>
        public void DeleteMatterReference(DeleteDataSet dds)
        {
            // Runs every delete row in one transaction, so the batch is all or nothing.
            IDbConnection conn = SqlManager.CreateConnection();
            IDbTransaction trans = null;

            try
            {
                trans = conn.BeginTransaction();
                DeleteMatterReference(dds, trans);
                // commit transaction
                trans.Commit();
                // Returns from inside the try after the commit; the finally block still runs and
                // closes the connection.
                return;
            }
            catch (SystemException ex)
            {
                //Rollback transaction
                try { trans.Rollback(); }
                catch { }

                // unexpected exception
                throw new Exception.ServiceException("Delete matter reference", ex);
            }
            finally
            {
                // As in the other wrappers, the connection is closed only when it reports Open.
                if (conn.State.Equals(ConnectionState.Open))
                { conn.Close(); }
            }
        }

        /// <summary> that takes Transaction
        /// Delete matter reference
        /// </summary>
        /// <param name="dds"></param>
        internal void DeleteMatterReference(DeleteDataSet dds, IDbTransaction tran)
        {
            // Each row of the Delete table becomes one call to the delete procedure, in table
            // order; an empty table sends nothing.
            foreach (DeleteDataSet.DeleteRow deleteRow in dds.Delete.Rows)
            {
                // Call SP
                StoredProcStatement sp = new StoredProcStatement("gsp_ma_cmrf_Delete");
                // The procedure gets an explicit "Delete" action even though it is a separate
                // delete procedure.
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_action", "Delete"));
                // An act_date equal to the date parsed from "01/01/01" is treated as no date and
                // sent as DBNull. DateTime.Parse uses the current culture, so the compared value
                // depends on it.
                if (deleteRow.act_date == DateTime.Parse("01/01/01"))
                {
                    sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_act_date", DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_act_date", deleteRow.act_date));
                }
                // The acting user and the row id are sent as they are, with no check for an empty
                // user or a zero id.
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_act_usr", deleteRow.act_user));
                sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_cmrf_id", deleteRow.id));
                IDbCommand oCmd = sp.Command;
                oCmd.Transaction = tran;
                // As with updates, the command takes its connection and transaction from tran, so
                // a null tran throws before any delete runs.
                oCmd.Connection = tran.Connection;

                SqlManager.ExecuteNonQuery(oCmd);
            }
        }
        #endregion

        #region Matter Party
        /// <summary>
        /// Get list of matter party
        /// </summary>
        /// <param name="sp"></param>
        /// <returns></returns>
        private PartyDataSet ExecuteMatterPartySearch(StoredProcStatement sp)
        {
            // Shared by the party searches: callers build the procedure and parameters, and this
            // method fills the VMatterParty1 table.
            PartyDataSet ds = new PartyDataSet();

            // Unlike most methods here, the connection is created inside the try, so a failure in
            // CreateConnection is also wrapped as a ServiceException. That is why the null check
            // in finally matters.
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection();

                IDbCommand oCmd = sp.Command;

                oCmd.Connection = conn;

                DbDataAdapter oAdapter = SqlManager.CreateDataAdapter(oCmd);

                // Fill dataset
                oAdapter.Fill(ds.VMatterParty1);
            }
            catch (SystemException ex)
            {
                // unexpected exception
                throw new Exception.ServiceException("Matter party search error", ex);
            }
            finally
            {
                if (conn != null)
                { conn.Close(); }
            }

            return ds;
        }
 
        /// <summary>
        /// Finds the matter parties linked to one entity. The acting user and security levels are
        /// passed so the procedure can filter what that user may see.
        /// </summary>
        public PartyDataSet SearchMatterPartiesByEntityNo(string entityNo, string userID, string securityLevels)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cmp_SearchMatterPartyByEntityNo");
            sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_entity_no", entityNo));
            sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_act_user", userID));
            // securityLevels goes through as one string; its format is whatever the procedure
            // expects.
            sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("p_sec_levels", securityLevels));

            return ExecuteMatterPartySearch(sp);
        }
        #endregion

        #region Matter Attendance
        /// <summary>
        /// Get single matter attendance record
        /// </summary>
        /// <param name="cmat_id"></param>
        /// <returns></returns>
        public MatterAttendancesDataSet GetMatterAttendancesRecord(int cmat_id)
        {
            // Same wrapper shape as GetMatterRefRecord: begins a transaction, calls the
            // transaction-taking overload, commits, and returns the DataSet.
            IDbConnection conn = SqlManager.CreateConnection();
            IDbTransaction trans = null;

            try
            {
                // If BeginTransaction throws, trans stays null and the rollback attempt in the
                // catch fails silently inside its own try.
                trans = conn.BeginTransaction();
                MatterAttendancesDataSet ds = GetMatterAttendancesRecord(cmat_id, trans);
                // commit transaction
                trans.Commit();

                return ds;
            }
            catch (SystemException ex)
            {
                //Rollback transaction
                try { trans.Rollback(); }
                catch { }

                // unexpected exception
                throw new Exception.ServiceException("Get matter attendance error", ex);
            }
            finally
            {
                // The connection is closed only when it reports Open, after a commit or a
                // rollback.
                if (conn.State.Equals(ConnectionState.Open))
                { conn.Close(); }
            }
        }
        #endregion
        #endregion
    }
}
