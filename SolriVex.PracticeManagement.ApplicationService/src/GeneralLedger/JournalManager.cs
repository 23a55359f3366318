/*
 * Posts general ledger journals, asset depreciation journals, matter interest and credit card
 * surcharges through stored procedures, and reads two ledger posting flags from practice
 * parameters. The public wrappers around the internal overloads open a connection and a
 * transaction, pass the transaction down, commit on success, and on a caught failure attempt a
 * rollback, rethrow a ServiceException and close the connection. The internal overloads take an
 * open IDbTransaction so that several steps share one unit of work. Each journal gets its number
 * from GetNextJournalNo, which is either stamped on the rows or passed to the procedure before
 * anything is written. SaveGlRecords turns input lines into ledger rows, adding a GST row straight
 * after its amount row where needed, and hands them to SaveGLJournal, whose UpdateGLJournal links
 * each such GST row to the row inserted just before it.
 */
using Dataset = SolriVex.PracticeManagement.DataSets;
using SolriVex.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SqlToken = SolriVex.Sql.Tokens;
using SqlStatement = SolriVex.Sql.Statements;
using SqlManager = SolriVex.Sql.SqlManager;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.ApplicationService.Assets;

namespace SolriVex.PracticeManagement.ApplicationService.GeneralLedger
{
    /// <summary>
    /// Summary description for JournalManager.
    /// </summary>
    public class JournalManager : MarshalByRefObject
    {
        /// <summary>
        /// Each instance holds its own GlobalParameters. It supplies the current financial period
        /// (year beginning date and period number) and the GST rate used by SaveGlRecords and
        /// ReverseAssetDepreciation.
        /// </summary>
        private readonly GlobalParameters _parameters;

        #region constructors and destructors

        public JournalManager()
        {
            _parameters = new GlobalParameters();
        }
        #endregion

        #region public methods

        /// <summary>
        /// Saves the ChartHistory rows of ds as one general journal under a new "GJ" number and
        /// returns that number. The number is drawn through the public GetNextJournalNo, which
        /// opens and commits a connection and transaction of its own. The number is therefore
        /// obtained apart from the transaction that writes the rows.
        /// </summary>
        public string SaveGLJournal(Dataset.GeneralLedgerDataset ds)
        {
            string jrnlNo = "";
            IDbConnection cn = null;
            IDbTransaction tran = null;
            try
            {
                cn = SqlManager.CreateConnection(true);
                tran = cn.BeginTransaction();

                JournalManager jrnlMngr = new JournalManager();
                jrnlNo = jrnlMngr.GetNextJournalNo("GJ");

                foreach (Dataset.GeneralLedgerDataset.ChartHistoryRow dr in ds.ChartHistory.Rows)
                {
                    // Only new or changed rows are stamped with the number. UpdateGLJournal still
                    // sends every row in the table, so any other row keeps the journal number it
                    // already had.
                    if (dr.RowState == DataRowState.Added || dr.RowState == DataRowState.Modified)
                    {
                        dr.glf_jrnl_no = jrnlNo;
                    }
                }

                // The rows are written inside tran, so the commit below makes all of them durable
                // together, or none of them if an exception reaches the catch.
                this.UpdateGLJournal(ds, tran);

                tran.Commit();
            }
            catch (SystemException e)
            {
                // tran is still null if creating the connection failed. The resulting exception,
                // like any other rollback error, is swallowed so that the original failure is the
                // one wrapped.
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Unable to save the GL journal", e);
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
            return jrnlNo;
        }

        /// <summary>
        /// Writes each ChartHistory row through gsp_gl_glf_Update inside the caller's transaction.
        /// It returns the database ids assigned to inserted rows, in insert order. Added rows are
        /// sent as "Add" with p_glf_id as an output, and every other row is sent as "Modify" with
        /// its existing id. The caller owns commit and rollback. Any SystemException is wrapped in
        /// a ServiceException, and rows already written are left for the caller to roll back.
        /// </summary>
        internal List<int> UpdateGLJournal(Dataset.GeneralLedgerDataset ds, IDbTransaction tran)
        {
            IDbCommand cm = null;
            List<int> ids = new List<int>();

            try
            {
                foreach (Dataset.GeneralLedgerDataset.ChartHistoryRow row in ds.ChartHistory.Rows)
                {
                    SqlStatement.StoredProcStatement insertGL = new SqlStatement.StoredProcStatement("gsp_gl_glf_Update");
                    if (row.RowState.Equals(DataRowState.Added))
                    {
                        // An added row with a nonzero parent id is treated as the child of the row
                        // inserted just before it, and its value is replaced by the last id
                        // returned so far. For example, if row 0 is an amount line and row 1 its
                        // GST line, and the procedure returns 801 for row 0, then row 1 is sent
                        // with p_glf_parentId 801. Children must therefore follow their parent in
                        // table order. With no earlier insert, Last() throws and the whole save
                        // fails.
                        if (row.glf_parentId != 0)
                            row.glf_parentId = ids.Last();

                        insertGL.Parameters.Add(new SqlToken.Parameter("p_action", (object)"Add"));
                        insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_id", row.glf_ID, ParameterDirection.Output));
                    }
                    else
                    {
                        insertGL.Parameters.Add(new SqlToken.Parameter("p_action", (object)"Modify"));
                        insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_id", row.glf_ID));
                    }

                    insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_acct_no", row.glf_acct_no));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_act_date", row.glf_act_date));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_act_user", row.glf_act_user));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_amount", row.glf_amount, DbType.Currency));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_audit_no", row.glf_audit_no));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_bank_no", row.glf_bank_no));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_br_trans_no", row.glf_br_trans_no));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_date", row.glf_date));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_jrnl_no", row.glf_jrnl_no));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_nar", row.glf_nar));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_pno", row.glf_pno));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_ref", row.glf_ref));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_source_no", row.glf_source_no));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_type", row.glf_type));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_ybd", row.glf_ybd));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_year_ind", row.glf_year_ind));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_gst_status", row.glf_gst_status));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_glf_parentId", row.glf_parentId));

                    cm = insertGL.Command;
                    // The command joins the caller's connection and transaction, so this write
                    // commits or rolls back with the rest of the journal.
                    cm.Connection = tran.Connection;
                    cm.Transaction = tran;
                    SqlManager.ExecuteNonQuery(cm);

                    // The output id is read back under the @-prefixed name the command uses. It is
                    // recorded only for added rows whose value is not DBNull, and the value must
                    // be a boxed int for the cast to succeed.
                    IDataParameter glIdPrm = (IDataParameter)cm.Parameters["@p_glf_id"];
                    if (row.RowState == DataRowState.Added && glIdPrm.Value != System.DBNull.Value)
                        ids.Add((int)glIdPrm.Value);
                }
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to update General Ledger History", e);
            }

            return ids;
        }

        /// <summary>
        /// This method saves a list of general ledger records that will be posted.
        /// </summary>
        /// <param name="glRecords">A Dataset with a list of General Ledger records to be saved.</param>
        /// <returns>A string value containing the postion journal no for these records.</returns>
        public String SaveGlRecords(GLJrnlInputDataSet glRecords, string userId)
        {
            // Each input line becomes one ChartHistory row, and a line carrying GST may add a
            // second row that posts the GST to the company's GST account. All rows are then saved
            // as a single "GJ" journal by SaveGLJournal.
            var dsGl = new Dataset.GeneralLedgerDataset();
            var financialPeriod = _parameters.FinancialPeriod;
            var gstRate = _parameters.Gst.GetGstRate();

            // brTransId numbers the generated rows 0, 1, 2 and so on in creation order across all
            // input lines. For two input lines where only the first carries GST, the rows get 0
            // (first amount), 1 (its GST) and 2 (second amount).
            var brTransId = 0;
            //build up the chart of accounts rows from the input dataset
            foreach (GLJrnlInputDataSet.JournalInputRow row in glRecords.JournalInput.Rows)
            {
                // "C" marks a line whose year beginning date equals the current financial year's.
                // Any other date, earlier or later, gives "P".
                var yearInd = financialPeriod.YearBeginningDate == row.YearBeginningDate ? "C" : "P";
                var newRow = dsGl.ChartHistory.NewChartHistoryRow(userId);
                newRow.glf_bank_no = "";
                newRow.glf_source_no = 0;
                newRow.glf_date = row.Date;
                newRow.glf_year_ind = yearInd;
                newRow.glf_ybd = row.YearBeginningDate;
                newRow.glf_pno = row.Period;
                newRow.glf_br_trans_no = brTransId++;
                newRow.glf_ref = row.Reference;
                newRow.glf_type = row.TransactionType;
                // For a taxable line the GST portion is removed from the amount, using the rate
                // read once above, because the GST is posted on its own row below. Other lines
                // keep their amount as entered.
                newRow.glf_amount = row.GSTStatusIsTaxable ? SolriVex.Common.GlobalParameters.Gst.GetAmountExcltGst(row.Amount, gstRate) : row.Amount;
                newRow.glf_gst_status = row.GSTStatusCode;
                newRow.glf_nar = row.Description;
                newRow.glf_acct_no = row.Account;
                // Zero marks a top-level row, which UpdateGLJournal leaves unlinked.
                newRow.glf_parentId = 0;
                dsGl.ChartHistory.AddChartHistoryRow(newRow);

                // A GST row is added only when the line's GST amount is nonzero and a non-blank
                // GST account is found for the company that owns the line's account; whether the
                // line is an expense is also passed in choosing it. Otherwise no separate GST row
                // is created. New manager objects are created for each such line.
                if (row.GSTAmount != decimal.Zero)
                {
                    var glManager = new GLManager();
                    var companyNumber = glManager.GetCompanyNumberByAccount(row.Account);

                    var paramManager = new ParametersManager();
                    var gstAcct = paramManager.GetGstAccountForCompany(row.GSTStatusIsExpense, companyNumber);
                    if (!string.IsNullOrWhiteSpace(gstAcct))
                    {
                        // newRow is reused for the GST row. The amount row is already in the
                        // table, so reassigning the variable does not change it.
                        newRow = dsGl.ChartHistory.NewChartHistoryRow(userId);
                        newRow.glf_bank_no = "";
                        newRow.glf_source_no = 0;
                        newRow.glf_date = row.Date;
                        newRow.glf_br_trans_no = brTransId++;
                        newRow.glf_acct_no = gstAcct;
                        newRow.glf_ref = row.Reference;
                        newRow.glf_amount = row.GSTAmount;
                        newRow.glf_nar = row.Description;
                        newRow.glf_type = row.TransactionType;
                        newRow.glf_pno = row.Period;
                        newRow.glf_year_ind = yearInd;
                        newRow.glf_ybd = row.YearBeginningDate;
                        // Only whether this value is nonzero matters. UpdateGLJournal replaces a
                        // nonzero parent id with the database id of the row inserted just before,
                        // which is the amount row added above.
                        newRow.glf_parentId = newRow.glf_ID;
                        dsGl.ChartHistory.AddChartHistoryRow(newRow);
                    }
                }
            }

            //save the list of records to the gl tables and return the journal no :
            var journalNo = this.SaveGLJournal(dsGl);
            // Returns the journal number produced by SaveGLJournal. A failure there surfaces as
            // its ServiceException.
            return journalNo;
        }

        /// <summary>
        /// This method returns True if the Practice allow previous year postings
        /// </summary>
        /// <returns>True if the Practice allow previous year postings</returns>
        public bool AllowPrevYrPostings()
        {
            bool blnFlag = true;
            try
            {
                // Reads the ledger posting parameter with type "00" and code "YBD".
                var paramMngr = new ParametersManager();
                var paramDS = paramMngr.SearchByParTypeAndCode("00",
                    "YBD");  //For Type 00 - Ledger Postings  Code YBD - Permit Last Year  entries
                // With no such parameter row, previous-year postings are refused.
                if (paramDS.Parameters.Rows.Count.Equals(0))
                {
                    blnFlag = false;
                }
                else
                {
                    // Only the first matching row is read. The comparison is exact and
                    // case-sensitive, so only "N" refuses, and any other flag value, such as "n",
                    // "Y" or blank, allows.
                    var paramRow = (DataSets.ParametersDataSet.ParametersRow)paramDS.Parameters.Rows[0];
                    //If Flag = N, then display a message that it is only possible 
                    //to post to the current year.
                    if (paramRow.Par_Flag.Equals("N"))
                        blnFlag = false;
                    else
                        blnFlag = true;
                }
            }
            catch (System.SystemException e)
            {
                blnFlag = false;

                throw new ServiceException("Unable to determine if previous years postings are allowed", e);
            }
            return blnFlag;
        }

        /// <summary>
        /// Applies the same rules as AllowPrevYrPostings to code "JRNL", under type "00", or under
        /// "TJ" when trustjrnl is true. A missing row or the flag "N" gives false, and anything
        /// else gives true.
        /// </summary>
        public bool AllowSingleSideJrnls(bool trustjrnl)
        {
            bool blnFlag = true;
            try
            {
                string type = "00"; // General ledger postings
                if (trustjrnl)
                    type = "TJ"; // Trust account ledger postings

                //For Type                          Code        -Description
                //00 - General ledger postings      JRNL        - Allow 1 sided journals
                //TJ - Trust account ledger postings JRNL        - Allow 1 sided journals
                var paramMngr = new ParametersManager();
                var paramDS = paramMngr.SearchByParTypeAndCode(type, "JRNL");

                if (paramDS.Parameters.Rows.Count.Equals(0))
                {
                    blnFlag = false;
                }
                else
                {
                    var paramRow = (DataSets.ParametersDataSet.ParametersRow)paramDS.Parameters.Rows[0];
                    if (paramRow.Par_Flag.Equals("N"))
                        blnFlag = false;
                    else
                        blnFlag = true;
                }
            }
            catch (System.SystemException e)
            {
                blnFlag = false;

                throw new ServiceException("Unable to determine if single sided are allowed", e);
            }
            return blnFlag;
        }

        /// <summary>
        /// Draws the next number for Application in a transaction of its own, which is committed
        /// before returning. The number is therefore committed independently of any later work by
        /// the caller.
        /// </summary>
        public string GetNextJournalNo(string Application)
        {
            IDbConnection cn = null;
            IDbTransaction tran = null;
            string journalNo = "";
            try
            {
                cn = SqlManager.CreateConnection(true);
                tran = cn.BeginTransaction();
                journalNo = this.GetNextJournalNo(Application, tran);
                tran.Commit();
            }
            catch (System.SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Unable to obtain next Journal No", e);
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
            return journalNo;
        }

        /// <summary>
        /// Calls srvsys_journalnoc within the given transaction and returns its scalar result cast
        /// to string. A null result comes back as null, while a non-string value such as DBNull
        /// makes the cast fail and surfaces as a ServiceException.
        /// </summary>
        internal string GetNextJournalNo(string Application, IDbTransaction Tran)
        {
            string jrnlNo = "";
            string application = Application;
            IDbCommand cm = null;

            // A null or empty application code falls back to "GJ", the general journal series.
            if (application == null || application.Equals(string.Empty))
                application = "GJ";

            try
            {
                SqlStatement.StoredProcStatement journalNoSp = new SqlStatement.StoredProcStatement("srvsys_journalnoc");
                journalNoSp.Parameters.Add(new SqlToken.Parameter("w_application", application));

                cm = journalNoSp.Command;
                cm.Connection = Tran.Connection;
                cm.Transaction = Tran;
                jrnlNo = (string)SqlManager.ExecuteScalar(cm);
            }
            catch (System.SystemException e)
            {
                throw new ServiceException("Get Next Journal No Error", e);
            }
            return jrnlNo;
        }

        /// <summary>
        /// Runs the interest posting in a transaction of its own. If the internal overload fails
        /// with a caught exception, the transaction is rolled back and a ServiceException is
        /// thrown.
        /// </summary>
        public void ApplyInterest(int Matter, string Invoice, DateTime ToDate, string UserID, DateTime YBD, int PeriodNo, decimal interest)
        {
            IDbConnection cn = null;
            IDbTransaction tran = null;
            try
            {
                cn = SqlManager.CreateConnection(true);
                tran = cn.BeginTransaction();
                this.ApplyInterest(Matter, Invoice, ToDate, UserID, YBD, PeriodNo, interest, tran);
                tran.Commit();
            }
            catch (System.SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Failed to apply interest", e);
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
        /// Draws a "BJ" journal number in the same transaction, so a rollback covers both. It then
        /// runs srvcm_interest for the matter and invoice mask up to ToDate in run mode "U".
        /// interest goes in through p_interest and the calculated amount comes back in the same
        /// parameter.
        /// </summary>
        internal void ApplyInterest(int Matter, string Invoice, DateTime ToDate, string UserID, DateTime YBD, int PeriodNo, decimal interest, IDbTransaction tran)
        {
            IDbCommand cm = null;
            try
            {
                string jrnlNo = GetNextJournalNo("BJ", tran);

                SqlStatement.StoredProcStatement apply = new SqlStatement.StoredProcStatement("srvcm_interest");
                apply.Parameters.Add(new SqlToken.Parameter("p_cma_matter", Matter));
                apply.Parameters.Add(new SqlToken.Parameter("p_invoice_mask", Invoice));
                apply.Parameters.Add(new SqlToken.Parameter("p_date", ToDate));
                apply.Parameters.Add(new SqlToken.Parameter("p_run", "U"));
                apply.Parameters.Add(new SqlToken.Parameter("p_login_user", UserID));
                apply.Parameters.Add(new SqlToken.Parameter("p_jrnl_no", jrnlNo));
                apply.Parameters.Add(new SqlToken.Parameter("p_ybd", YBD));
                apply.Parameters.Add(new SqlToken.Parameter("p_pno", PeriodNo));
                apply.Parameters.Add(new SqlToken.Parameter("p_interest", interest, ParameterDirection.InputOutput, DbType.Currency, 15));

                cm = apply.Command;
                cm.Connection = tran.Connection;
                cm.Transaction = tran;
                SqlManager.ExecuteNonQuery(cm);

                IDbDataParameter jp = (IDbDataParameter)cm.Parameters["@p_interest"];
                var calcInterest = Convert.ToDecimal(jp.Value);
                // A requested amount above zero that comes back as zero is reported as not
                // applicable or already applied, and zero in with zero out is reported as nothing
                // calculated. For example, 0 in and 37.50 out passes, 120.00 in and 0 out throws
                // the first message, and a negative amount in with 0 out passes without error.
                if (interest > 0 && calcInterest == 0)
                    throw new ServiceException("Interest is not applicable for this matter, or interest has already been applied");
                else if (interest == 0 && calcInterest == 0)
                    throw new ServiceException("No interest was calculated");
            }
            catch (System.SystemException e)
            {
                throw new ServiceException("Unable to create interest journal", e);
            }
        }

        /// <summary>
        /// Only ServiceException is caught here. Any other exception reaches the caller unwrapped
        /// and without a rollback attempt, though finally still closes the connection.
        /// </summary>
        public void ApplyAccruedInterest(int Matter, string Invoice, DateTime ToDate, string UserID, DateTime YBD, int PeriodNo, decimal interest)
        {
            IDbConnection cn = null;
            IDbTransaction tran = null;
            try
            {
                cn = SqlManager.CreateConnection(true);
                tran = cn.BeginTransaction();
                this.ApplyAccruedInterest(Matter, Invoice, ToDate, UserID, YBD, PeriodNo, interest, tran);
                tran.Commit();
            }
            catch (ServiceException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Failed to apply accrued interest", e);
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
        /// All invoices share one transaction, and each gets its own "BJ" number drawn in turn. A
        /// failure on any invoice therefore rolls back the whole batch. An empty list commits an
        /// empty transaction and draws no numbers. A null list fails at the loop and is wrapped
        /// like any other SystemException.
        /// </summary>
        public void ApplyAccruedInterest(int Matter, List<string> Invoices, DateTime ToDate, string UserID, DateTime YBD, int PeriodNo)
        {
            IDbConnection cn = null;
            IDbTransaction tran = null;
            try
            {
                cn = SqlManager.CreateConnection(true);
                tran = cn.BeginTransaction();

                foreach (string invoiceId in Invoices)
                {
                    this.ApplyAccruedInterest(Matter, invoiceId, ToDate, UserID, YBD, PeriodNo, tran);
                }

                tran.Commit();
            }
            catch (System.SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Failed to apply accrued interest", e);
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
        /// Makes the same srvcm_interest call as ApplyInterest, with p_interest as an output seeded
        /// with 0. The output is not read afterwards, so no check is made on the calculated amount.
        /// This method has no catch of its own, so errors reach the public caller's handler.
        /// </summary>
        internal void ApplyAccruedInterest(int Matter, string Invoice, DateTime ToDate, string UserID, DateTime YBD, int PeriodNo, IDbTransaction tran)
        {
            IDbCommand cm = null;
            // The StringBuilder only holds the journal number, and ToString passes it on
            // unchanged.
            var jrnlNo = new StringBuilder(GetNextJournalNo("BJ", tran));

            SqlStatement.StoredProcStatement apply = new SqlStatement.StoredProcStatement("srvcm_interest");
            apply.Parameters.Add(new SqlToken.Parameter("p_cma_matter", Matter));
            apply.Parameters.Add(new SqlToken.Parameter("p_invoice_mask", Invoice));
            apply.Parameters.Add(new SqlToken.Parameter("p_date", ToDate));
            apply.Parameters.Add(new SqlToken.Parameter("p_run", "U"));
            apply.Parameters.Add(new SqlToken.Parameter("p_login_user", UserID));
            apply.Parameters.Add(new SqlToken.Parameter("p_jrnl_no", jrnlNo.ToString()));
            apply.Parameters.Add(new SqlToken.Parameter("p_ybd", YBD));
            apply.Parameters.Add(new SqlToken.Parameter("p_pno", PeriodNo));
            apply.Parameters.Add(new SqlToken.Parameter("p_interest", (object)0, ParameterDirection.Output, DbType.Currency, 15));

            cm = apply.Command;
            cm.Connection = tran.Connection;
            cm.Transaction = tran;
            SqlManager.ExecuteNonQuery(cm);
        }

        /// <summary>
        /// Differs from the overload above only in seeding p_interest with the caller's amount. The
        /// parameter is still an output, and its value is not read back.
        /// </summary>
        internal void ApplyAccruedInterest(int Matter, string Invoice, DateTime ToDate, string UserID, DateTime YBD, int PeriodNo, decimal interest, IDbTransaction tran)
        {
            IDbCommand cm = null;
            StringBuilder jrnlNo = new StringBuilder(this.GetNextJournalNo("BJ", tran));

            SqlStatement.StoredProcStatement apply = new SqlStatement.StoredProcStatement("srvcm_interest");
            apply.Parameters.Add(new SqlToken.Parameter("p_cma_matter", Matter));
            apply.Parameters.Add(new SqlToken.Parameter("p_invoice_mask", Invoice));
            apply.Parameters.Add(new SqlToken.Parameter("p_date", ToDate));
            apply.Parameters.Add(new SqlToken.Parameter("p_run", "U"));
            apply.Parameters.Add(new SqlToken.Parameter("p_login_user", UserID));
            apply.Parameters.Add(new SqlToken.Parameter("p_jrnl_no", jrnlNo.ToString()));
            apply.Parameters.Add(new SqlToken.Parameter("p_ybd", YBD));
            apply.Parameters.Add(new SqlToken.Parameter("p_pno", PeriodNo));
            apply.Parameters.Add(new SqlToken.Parameter("p_interest", interest, ParameterDirection.Output, DbType.Currency, 15));

            cm = apply.Command;
            cm.Connection = tran.Connection;
            cm.Transaction = tran;
            SqlManager.ExecuteNonQuery(cm);
        }

        /// <summary>
        /// Follows the same pattern as SaveGLJournal for Depreciation rows, using an "AS" number
        /// drawn in its own committed transaction before the rows are written. Added and modified
        /// rows are stamped with that number, and the number is returned.
        /// </summary>
        public String SaveAssetDepreciationJournal(Dataset.AssetsDataSet ds)
        {
            String jrnlNo = "";
            IDbConnection cn = null;
            IDbTransaction tran = null;
            try
            {
                cn = SqlManager.CreateConnection(true);
                tran = cn.BeginTransaction();

                jrnlNo = GetNextJournalNo("AS");

                foreach (Dataset.AssetsDataSet.DepreciationRow dr in ds.Depreciation.Rows)
                {
                    if (dr.RowState == DataRowState.Added || dr.RowState == DataRowState.Modified)
                    {
                        dr.asd_jrnl_no = jrnlNo;
                    }
                }

                this.UpdateAssetDepreciationJournal(ds, tran);

                tran.Commit();
            }
            catch (System.SystemException e)
            {
                try
                {
                    tran.Rollback();

                }
                catch { }
                throw new ServiceException("Unable to save the asset depreciation journal", e);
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
            return jrnlNo;
        }

        /// <summary>
        /// Sends every Depreciation row to gsp_as_asd_Update in the caller's transaction. Added
        /// rows go as "Add", modified rows as "Modify", and rows in any other state with an empty
        /// action. Unlike UpdateGLJournal, ids are passed only as inputs and nothing is read back.
        /// </summary>
        internal void UpdateAssetDepreciationJournal(Dataset.AssetsDataSet ds, IDbTransaction tran)
        {
            IDbCommand cm = null;
            try
            {
                foreach (Dataset.AssetsDataSet.DepreciationRow row in ds.Depreciation.Rows)
                {
                    String action = "";

                    switch (row.RowState)
                    {
                        case DataRowState.Added:
                            action = "Add";
                            break;
                        case DataRowState.Modified:
                            action = "Modify";
                            break;
                        default:
                            break;
                    }

                    SqlStatement.StoredProcStatement insertGL = new SqlStatement.StoredProcStatement("gsp_as_asd_Update");
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_action", (Object)action));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_asd_act_date", row.asd_act_date));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_asd_act_usr", row.asd_act_usr));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_asd_asset_no", row.asd_asset_no));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_asd_audit_no", row.asd_audit_no));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_asd_date", row.asd_date));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_asd_date_fr", row.asd_date_fr));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_asd_dep", row.asd_dep));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_asd_id", row.asd_ID));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_asd_jrnl_no", row.asd_jrnl_no));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_asd_nar", row.asd_nar));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_asd_ybd", row.asd_ybd));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_asd_pno", row.asd_pno));
                    insertGL.Parameters.Add(new SqlToken.Parameter("p_asd_reversal_asd_id", row.asd_reversal_asd_id));

                    cm = insertGL.Command;
                    cm.Connection = tran.Connection;
                    cm.Transaction = tran;
                    SqlManager.ExecuteNonQuery(cm);
                }
            }
            catch (System.SystemException e)
            {
                throw new ServiceException("Unable to update Asset Depreciation Journal", e);
            }
        }

        /// <summary>
        /// Builds a depreciation entry that cancels one existing Asset_dep row, saves it as a new
        /// "AS" journal and returns that number. The original row is loaded by id with a
        /// parameterised query on a separate connection, which is closed before the reversal is
        /// saved.
        /// </summary>
        public string ReverseAssetDepreciation(int depreciationTransactionIdToReverse, string userId)
        {
            AssetsDataSet.DepreciationRow toReverse;
            var ds = new AssetsDataSet();
            SqlConnection cn = SqlManager.CreateConnection(true);
            try
            {
                using (SqlCommand cm = SqlManager.CreateDBCommand())
                {
                    cm.Connection = cn;
                    cm.CommandType = CommandType.Text;
                    cm.CommandText = "SELECT * FROM Asset_dep WHERE asd_ID=@asd_ID";
                    cm.Parameters.AddWithValue("@asd_ID", depreciationTransactionIdToReverse);
                    var da = SqlManager.CreateDataAdapter(cm);
                    da.Fill(ds.Depreciation);
                }
            }
            catch (System.SystemException e)
            {
                throw new ServiceException("JournalManager.ReverseAssetDepreciation Error:\n" + e.Message, e);
            }
            finally
            {
                if (cn != null)
                {
                    ConnectionState state = cn.State;
                    if (state.Equals(ConnectionState.Open))
                    {
                        cn.Close();
                    }
                }
            }

            // Single throws unless exactly one row was loaded. An unknown id therefore fails here
            // with an InvalidOperationException that is not wrapped in a ServiceException.
            toReverse = ds.Depreciation.Single();
            var ds2 = new AssetsDataSet();
            var row = ds2.Depreciation.NewDepreciationRow();
            var now = DateTime.Now;
            var assetsManager = new AssetManager();
            var isPeriodChangeRequired = assetsManager.IsAssetDepreciationPostedToPriorPeriod(toReverse.asd_date, now);
            var isDepreciationTransactionInCurrentFinancialYear = 
                _parameters.FinancialPeriod.YearBeginningDate > toReverse.asd_ybd || _parameters.FinancialPeriod.Period > toReverse.asd_pno;
            // The prior period from GetPriorPeriod is used only when both tests hold. First,
            // AssetManager must report the original date as posted to a prior period as of now.
            // Second, the current position must be past the original: either a later year
            // beginning date or a higher period number. For example, an original in period 3 with
            // the current period 5 passes the second test. In every other case the reversal is
            // dated to the current period.
            if (isPeriodChangeRequired && isDepreciationTransactionInCurrentFinancialYear)
            {
                var priorPeriod = _parameters.FinancialPeriod.GetPriorPeriod();
                row.asd_pno = priorPeriod.Period;
                row.asd_ybd = priorPeriod.YearBeginningDate;
            }
            else
            {
                row.asd_pno = _parameters.FinancialPeriod.Period;
                row.asd_ybd = _parameters.FinancialPeriod.YearBeginningDate;
            }

            row.asd_act_date = now;
            row.asd_act_usr = userId;
            row.asd_asset_no = toReverse.asd_asset_no;
            row.asd_audit_no = 0;
            row.asd_date = toReverse.asd_date;
            row.asd_date_fr = toReverse.asd_date_fr;
            // Negating the amount cancels the original, so 250.00 becomes -250.00. The narrative
            // gets " - Reversal" appended, and asd_reversal_asd_id points back at the original
            // row.
            row.asd_dep = -toReverse.asd_dep;
            row.asd_ID = 0;
            // This copied number does not survive. SaveAssetDepreciationJournal stamps every added
            // row with a newly drawn "AS" number before writing.
            row.asd_jrnl_no = toReverse.asd_jrnl_no;
            row.asd_nar = toReverse.asd_nar + " - Reversal";
            row.asd_reversal_asd_id = toReverse.asd_ID;
            // Adding the row puts it in the Added state, which is what makes the save send it as
            // "Add" and stamp its journal number.
            ds2.Depreciation.Rows.Add(row);
            return SaveAssetDepreciationJournal(ds2);
        }
        /// <summary>
        /// Calls srvcm_surcharge on a plain connection with no transaction, and returns the GST
        /// figure from the output parameter w_gst_paid.
        /// </summary>
        public decimal AddCreditCardSurcharge(string userId, int matterNo, string invoiceNo, string creditCardType,
            decimal surcharge, decimal paymentAmount)
        {
            IDbConnection cn = null;
            try
            {
                cn = SqlManager.CreateConnection(true);

                SqlStatement.StoredProcStatement sp = new SqlStatement.StoredProcStatement("srvcm_surcharge");
                sp.Parameters.Add(new SqlToken.Parameter("w_login_user", userId));
                sp.Parameters.Add(new SqlToken.Parameter("w_matter", matterNo));
                sp.Parameters.Add(new SqlToken.Parameter("w_ref_no", invoiceNo));
                sp.Parameters.Add(new SqlToken.Parameter("w_credit_card", creditCardType));
                sp.Parameters.Add(new SqlToken.Parameter("w_surcharge", surcharge));
                sp.Parameters.Add(new SqlToken.Parameter("w_payment", paymentAmount));
                sp.Parameters.Add(new SqlToken.Parameter("w_gst_paid", (object)0, ParameterDirection.Output));

                IDbCommand cm = sp.Command;
                cm.Connection = cn;
                SqlManager.ExecuteNonQuery(cm);

                // If the output value cannot be converted, for example DBNull, the error is
                // swallowed and 0 is returned. Other failures are wrapped, and the connection is
                // closed in finally whatever its state.
                var gstOwing = default(decimal);
                try
                {
                    gstOwing = Convert.ToDecimal(((IDataParameter) cm.Parameters["@w_gst_paid"]).Value);
                }
                catch { }

                return gstOwing;
            }
            catch (System.SystemException e)
            {
                throw new ServiceException("Failed to add credit card surcharge", e);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
           
        }
        #endregion
    }
}
