/*
 * Runs the stored procedures behind trust accounting: controlled-fund clearance, trust history and
 * journal posting, requisitions, investment register searches, possible trust transfers and trust
 * overdraw checks. It also logs overdraw messages when payment voucher or receipt reversal events
 * arrive. Most methods open their own connection through SqlManager.CreateConnection(true) and
 * close it in a finally block, and several writes run in a transaction that is rolled back on
 * failure. Internal overloads taking an IDbTransaction let a caller run several steps inside one
 * transaction it commits itself. Failures are mostly rethrown as ServiceException, and the only
 * instance state is the event service used to raise notifications.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using SolriVex.Common.ExtensionMethods;
using SolriVex.Models.Accounting;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Helpers;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Interfaces;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Notifications;
using SolriVex.PracticeManagement.ApplicationService.GeneralLedger;
using SolriVex.PracticeManagement.ApplicationService.Matter;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.ApplicationService.Systems;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;

namespace SolriVex.PracticeManagement.ApplicationService.Accounting
{
    /// <summary>
    /// Manages trust accounting operations: fund clearance, trust journals,
    /// requisitions, investments and trust transfers.
    /// </summary>
    public class TrustManager : MarshalByRefObject, 
        IEventHandler<ItemCreated<PaymentVoucher>>, 
        IEventHandler<ItemReversed<Receipt>>, 
        IEventHandler<VouchersPaidNotification>
    {
        /// <summary>
        /// Event service through which UpdateRequisition raises VouchersPaidNotification and
        /// AmendTrustTransfer raises TrustTransferNotification; it is set once in the constructor
        /// and never replaced.
        /// </summary>
        private readonly IEventService _eventService;

        /// <summary>
        /// Every instance builds its own TemporaryEventService, so no other event service can be
        /// supplied from outside.
        /// </summary>
        public TrustManager()
        {
            _eventService = new TemporaryEventService();
        }


        /// <summary>
        /// This method updates the trust fund details for a Matter
        /// </summary>
        /// <param name="Action">Operation to perform "CLEAR" or "UPDATE"</param>
        /// <param name="Matter">Matter Number</param>
        /// <param name="FundNo">Trust Fund Number</param>
        /// <param name="Days">In the case of CLEAR, the number of days to clear the funds for</param>
        /// <param name="Amount">In the case of UPDATE, the adjustment to the fund amount (may be negative)</param>
        /// <param name="CurrentClearanceDate">Current Fund Date</param>
        public void FundClearance(string Action, int Matter, string FundNo,
                                    int Days, decimal Amount, DateTime CurrentClearanceDate)
        {

            // Both locals start as null so the catch and finally blocks can tell how far setup got
            // before a failure.
            IDbConnection oConn = null;
            IDbTransaction tran = null;

            try
            {
                oConn = SqlManager.CreateConnection(true);
                tran = oConn.BeginTransaction();

                // A single call to usp_ma_mtc_FundClearance. All six values are always sent, and
                // whether Days or Amount matters depends on the Action the procedure receives, as
                // the parameter docs describe.
                StoredProcStatement spsOper = new StoredProcStatement("usp_ma_mtc_FundClearance");

                spsOper.Parameters.Add(new Parameter("p_action", Action));
                spsOper.Parameters.Add(new Parameter("p_mtc_matter", Matter));
                spsOper.Parameters.Add(new Parameter("p_mtc_fund_no", FundNo));
                spsOper.Parameters.Add(new Parameter("p_days", Days));
                spsOper.Parameters.Add(new Parameter("p_alter_amount", Amount));
                spsOper.Parameters.Add(new Parameter("p_current_cl_date", CurrentClearanceDate));

                IDbCommand cmd = spsOper.Command;
                // The command borrows the transaction's connection and is enlisted in the
                // transaction, so nothing is permanent until the commit below.
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;
                SqlManager.ExecuteNonQuery(cmd);

                tran.Commit();
            }
            catch (SystemException e)
            {
                // Rollback sits inside its own empty catch. If the failure came before
                // BeginTransaction, tran is still null and the resulting NullReferenceException is
                // swallowed here, so the ServiceException below carries the original error as its
                // inner exception.
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }

                // Only SystemException-derived errors reach this wrap; any other exception type
                // leaves the method unchanged, though the finally block still closes the
                // connection.
                throw new ServiceException("Unable to " + Action + " controlled fund for Matter: " +
                    Matter.ToString(), e);
            }
            finally
            {
                // Closing is skipped when the connection was never created or is no longer open,
                // so the finally block does not throw on a connection that failed to open.
                if (oConn != null)
                {
                    if (oConn.State.Equals(ConnectionState.Open))
                    {
                        oConn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// This method updates the trust fund details for a list of Matters
        /// </summary>
        /// <param name="Action">Operation to perform "CLEAR" or "UPDATE"</param>
        /// <param name="Matters">Array of Matter Numbers</param>
        /// <param name="Funds">Array of Trust Fund Numbers</param>
        /// <param name="Days">In the case of CLEAR, the number of days to clear the funds for</param>
        /// <param name="Amount">In the case of UPDATE, the adjustment to the fund amount (may be negative)</param>
        /// <param name="CurrentClearanceDate">Array of Current Fund Dates</param>
        public void FundClearance(string Action, int[] Matters, string[] Funds,
                                    int Days, decimal[] Amount, DateTime[] CurrentClearanceDate)
        {

            // Batch form of the single-matter overload. Matters, Funds, Amount and
            // CurrentClearanceDate are parallel arrays read at the same index, while Action and
            // Days apply to every entry.
            IDbConnection oConn = null;
            IDbTransaction tran = null;

            try
            {
                oConn = SqlManager.CreateConnection(true);
                tran = oConn.BeginTransaction();

                // The loop length comes from Matters alone. A shorter Funds, Amount or date array
                // raises IndexOutOfRangeException, a SystemException, so the whole batch is rolled
                // back and wrapped. An empty Matters array runs no commands and commits an empty
                // transaction.
                for (int i = 0; i < Matters.Length; i++)
                {
                    // A fresh statement is built per entry because each carries its own parameter
                    // values; all of them share the one transaction.
                    StoredProcStatement spsOper = new StoredProcStatement("usp_ma_mtc_FundClearance");

                    spsOper.Parameters.Add(new Parameter("p_action", Action));
                    spsOper.Parameters.Add(new Parameter("p_mtc_matter", Matters[i]));
                    spsOper.Parameters.Add(new Parameter("p_mtc_fund_no", Funds[i]));
                    spsOper.Parameters.Add(new Parameter("p_days", Days));
                    spsOper.Parameters.Add(new Parameter("p_alter_amount", Amount[i]));
                    spsOper.Parameters.Add(new Parameter("p_current_cl_date", CurrentClearanceDate[i]));

                    IDbCommand cmd = spsOper.Command;
                    cmd.Connection = tran.Connection;
                    cmd.Transaction = tran;
                    SqlManager.ExecuteNonQuery(cmd);
                }

                // Commit happens once after the loop, so either every matter's fund change is kept
                // or, on any failure, none is.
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

                throw new ServiceException("Unable to update requisition", e);
            }
            finally
            {
                if (oConn != null)
                {
                    if (oConn.State.Equals(ConnectionState.Open))
                    {
                        oConn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// This method returns the total cleared funds on a given matter
        /// </summary>
        /// <param name="matter">Matter number</param>
        /// <param name="fundNo">Trust fund name</param>
        /// <param name="balance">Fund balance</param>
        /// <param name="clearedBalance">Amount of cleared funds</param>
        public void GetClearedBalance(int matter, string fundNo, out decimal balance, out decimal clearedBalance)
        {
            // Read-only: no transaction is opened, and the two results come back as output
            // parameters rather than as a result set.
            IDbConnection oConn = null;

            try
            {
                oConn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_ma_mt_GetClearedBalance");
                sp.Parameters.Add(new Parameter("matterNo", matter));
                sp.Parameters.Add(new Parameter("fundName", fundNo));
                // Output parameters are declared with a null value and Decimal type; the procedure
                // fills them and they are read back after execution.
                sp.Parameters.Add(new Parameter("clearedBalance", null, ParameterDirection.Output, DbType.Decimal));
                sp.Parameters.Add(new Parameter("balance", null, ParameterDirection.Output, DbType.Decimal));
                IDbCommand cmd = sp.Command;
                cmd.Connection = oConn;

                // ExecuteReader is what runs the procedure here; no rows are read, only the output
                // parameters afterwards.
                SqlManager.ExecuteReader(cmd);

                // Lookup names carry an "@" prefix, the same form used elsewhere in this class
                // when reading cmd.Parameters by name, for example "@p_warning".
                clearedBalance = SqlHelper.GetOutputParameter<decimal>(cmd, "@" + "clearedBalance");
                balance = SqlHelper.GetOutputParameter<decimal>(cmd, "@" + "balance");
            }
            catch (SystemException e)
            {
                // The out parameters are left unset on this path, which the language allows only
                // because the method throws.
                throw new ServiceException("Unable to determine cleared funds for Matter: " + matter.ToString() +
                    " fund: " + fundNo, e);
            }
            finally
            {
                if (oConn != null)
                {
                    if (oConn.State == ConnectionState.Open)
                    {
                        oConn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Matter-wide counterpart of GetClearedBalance that sends no fund name to
        /// usp_ma_mt_GetMatterTrustBalance. It is static so the static overdraw helpers below can
        /// call it from the event handlers without an instance.
        /// </summary>
        private static void GetMatterTrustOveralBalance(int matter, out decimal balance, out decimal clearedBalance)
        {
            IDbConnection oConn = null;

            try
            {
                oConn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_ma_mt_GetMatterTrustBalance");

                sp.Parameters.Add(new Parameter("matterNo", matter));
                sp.Parameters.Add(new Parameter("clearedBalance", null, ParameterDirection.Output, DbType.Decimal));
                sp.Parameters.Add(new Parameter("balance", null, ParameterDirection.Output, DbType.Decimal));
                IDbCommand cmd = sp.Command;
                cmd.Connection = oConn;

                SqlManager.ExecuteReader(cmd);

                clearedBalance = SqlHelper.GetOutputParameter<decimal>(cmd, "@" + "clearedBalance");
                balance = SqlHelper.GetOutputParameter<decimal>(cmd, "@" + "balance");
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to determine cleared funds for Matter: " + matter.ToString(), e);
            }
            finally
            {
                if (oConn != null)
                {
                    if (oConn.State == ConnectionState.Open)
                    {
                        oConn.Close();
                    }
                }
            }
        }


        /// <summary>
        ///  This method Retrieves the Trust History data and returns a dataset
        /// </summary>
        private MatterTrustFundsDataSet ExecuteTrustHistorySearch(StoredProcStatement sp)
        {

            // Shared runner for trust history searches. The caller builds the stored procedure and
            // its parameters, and this method attaches a connection and fills the History table of
            // a new dataset.
            MatterTrustFundsDataSet ds = new MatterTrustFundsDataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                // DbDataAdapter.Fill opens a closed connection itself and closes it again
                // afterwards, so the close in the finally block only matters if the connection was
                // left open.
                da.Fill(ds.History);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Trust history search error", e);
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
            // Returned even when no rows match, in which case History is simply empty.
            return ds;
        }

        /// <summary>
        /// Retrieves the Trust History data for a Matter
        /// </summary>
        /// <param name="matterNo">Matter number</param>
        /// <param name="date">History entries on or after this date</param>
        public MatterTrustFundsDataSet SearchTrustHistoryByMatterNo(int matterNo, DateTime date)
        {

            // Trust history for one matter from the given date onward, filled through
            // ExecuteTrustHistorySearch.
            StoredProcStatement proc = new StoredProcStatement("usp_ma_mt_SearchByMatterNo");
            proc.Parameters.Add(new Parameter("p_mt_matter", matterNo));
            proc.Parameters.Add(new Parameter("p_mt_date", date));

            return ExecuteTrustHistorySearch(proc);
        }

        /// <summary>
        ///  This method processes the Trust Maintenance data stored in a dataset
        /// </summary>
        public string SaveTrustJournal(MatterTrustFundsDataSet ds, bool ignoreTrustOverdraw)
        {
            // Stays empty until a journal number is drawn; on success the drawn number is returned
            // so the caller can reference the posted journal.
            string tr_jrnl_no = "";
            IDbConnection oConn = null;
            IDbTransaction tran = null;

            try
            {
                oConn = SqlManager.CreateConnection(true);
                tran = oConn.BeginTransaction();

                // Get the next Journal number.
                SolriVex.PracticeManagement.ApplicationService.GeneralLedger.JournalManager jm = new SolriVex.PracticeManagement.ApplicationService.GeneralLedger.JournalManager();
                // The "TJ" journal number is requested with the same transaction that the history
                // writes below use, so both sit under the one commit or rollback of this method.
                tr_jrnl_no = jm.GetNextJournalNo("TJ", tran);

                // Now assign the journal number to each row in the dataset.
                List<int> matters = new List<int>();
                // Only rows the caller added or modified are stamped with the new journal number;
                // rows in other states keep whatever journal number they already hold.
                foreach (MatterTrustFundsDataSet.HistoryRow dr in ds.History.Rows)
                {
                    if ((dr.RowState == DataRowState.Added) || (dr.RowState == DataRowState.Modified))
                    {
                        dr.mt_jrnl_no = tr_jrnl_no;
                        if (matters.Contains(dr.mt_matter) == false)
                        {
                            matters.Add(dr.mt_matter); ;
                        }
                    }
                }

                // All history rows are written through the internal helper on this transaction,
                // and the commit runs only if every row succeeds, so a journal is posted whole or
                // not at all.
                UpdateTrustJournal(ds, ignoreTrustOverdraw, tran);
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
                throw new ServiceException("Unable to save the trust journal", e);
            }
            finally
            {
                if (oConn != null)
                {
                    if (oConn.State.Equals(ConnectionState.Open))
                    {
                        oConn.Close();
                    }
                }
            }

            // Reached only after a successful commit; any failure has already thrown.
            return tr_jrnl_no;
        }


        /// <summary>
        ///  This helper method processes the Trust Maintenance data stored in a dataset
        /// </summary>
        internal void UpdateTrustJournal(MatterTrustFundsDataSet ds, bool ignoreTrustOverdraw, IDbTransaction tran)
        {
            // Writes every History row through gsp_ma_mt_Update on the caller's transaction.
            // Before each write it builds the row's narrative by appending a note about the
            // journal's matters. It never commits or rolls back; SaveTrustJournal owns that.
            IDbCommand cmd = null;
            string sJournallingNarrative = string.Empty;

            // The narrative template comes from the parameters table (type "00", code "TRUST_NAR",
            // field par_details7) and is read without the transaction. If no such row exists the
            // template stays empty and rows fall back to the plain matter label built below.
            ParametersDataSet.ParametersRow dr = new ParametersManager().SearchByParTypeAndCode("00", "TRUST_NAR").Parameters.FirstOrDefault();
            if (dr != null)
            {
                sJournallingNarrative = dr.par_details7;
            }

            // One MatterDetails entry is collected per distinct matter among Added or Modified
            // rows, so the matter lookup runs once per matter rather than once per row.
            List<MatterDetails> MatterDetailsList = new List<MatterDetails>();
            foreach (MatterTrustFundsDataSet.HistoryRow drHistory in ds.History.Rows)
            {
                if ((drHistory.RowState.Equals(DataRowState.Added)) || (drHistory.RowState.Equals(DataRowState.Modified)))
                {
                    if (!MatterDetailsList.Any(m => m.matterNo == drHistory.mt_matter))
                    {
                        string clientName, matterDesc;
                        new MatterManager().GetMatterDescAndEntity(drHistory.mt_matter, out clientName, out matterDesc);
                        // Both texts are cut to 100 characters before use, keeping each matter's
                        // share of the narrative bounded ahead of the 1024-character limit applied
                        // later.
                        if (clientName.Length > 100) clientName = clientName.Substring(0, 100);
                        if (matterDesc.Length > 100) matterDesc = matterDesc.Substring(0, 100);

                        MatterDetailsList.Add(new MatterDetails(drHistory.mt_matter, clientName, matterDesc));
                    }
                }
            }

            // Builds a label of all journal matters in ascending order. Rows for matters 205 and
            // 17 give "Matters: 17, 205", and rows for matter 17 alone give "Matter: 17". With no
            // added or modified rows the label stays empty.
            var thisMatter = "";
            var sMattersOrderedByNumber = MatterDetailsList.OrderBy(o => o.matterNo).ToList();

            if (MatterDetailsList.Count > 0)
            {
                foreach (MatterDetails aMatter in sMattersOrderedByNumber)
                {
                    if (thisMatter.Length > 0) { thisMatter = thisMatter + ", "; };
                    thisMatter = thisMatter + aMatter.matterNo.ToString();
                }

                // Singular or plural is decided by whether a comma was added, which happens only
                // with two or more matters.
                if (thisMatter.Contains(","))
                {
                    thisMatter = "Matters: " + thisMatter;
                }
                else
                {
                    thisMatter = "Matter: " + thisMatter;
                }

            }


            try
            {

                // Every row in the table is sent, whatever its state. Added rows use action
                // "AddJournal" when the caller asked to ignore trust overdraw and "Add" otherwise,
                // and every other row is sent as "Modify".
                foreach (MatterTrustFundsDataSet.HistoryRow row in ds.History.Rows)
                {
                    StoredProcStatement sp = new StoredProcStatement("gsp_ma_mt_Update");

                    if (row.RowState.Equals(DataRowState.Added))
                    {
                        if (ignoreTrustOverdraw)
                        {
                            sp.Parameters.Add(new Parameter("p_action", "AddJournal"));
                        }
                        else
                        {
                            sp.Parameters.Add(new Parameter("p_action", "Add"));
                        }
                    }
                    else
                    {
                        sp.Parameters.Add(new Parameter("p_action", "Modify"));
                    }

                    // Built only when a template exists. The template is filled once for each
                    // journal matter other than this row's own matter, and the results are joined
                    // by spaces. With template "Tfr [MatterNo]" and matters 17 and 205, the row
                    // for 17 gets "Tfr 205".
                    string sPerMatterNarrative = "";
                    if (sJournallingNarrative.Length > 0)
                    {
                        foreach (MatterDetails DetailAMatter in sMattersOrderedByNumber)
                        {
                            if (DetailAMatter.matterNo != row.mt_matter)
                            {
                                // [MatterNo] is replaced on the template itself, while the
                                // [MatterDesc] and [ClientName] replacements run over the whole
                                // accumulated string, taking their values from the fields stored
                                // in MatterDetails.
                                sPerMatterNarrative = sPerMatterNarrative + sJournallingNarrative.Replace("[MatterNo]", DetailAMatter.matterNo.ToString());
                                sPerMatterNarrative = sPerMatterNarrative.Replace("[MatterDesc]", DetailAMatter.matterDesc.ToString());
                                sPerMatterNarrative = sPerMatterNarrative.Replace("[ClientName]", DetailAMatter.clientName.ToString());
                                sPerMatterNarrative = sPerMatterNarrative + " ";
                            }
                        }
                    }
                    // Drops the space left after the last matter's segment.
                    sPerMatterNarrative = sPerMatterNarrative.TrimEnd();

                    string thisRowjournalLine = row.mt_nar;
                    string thisAllJournalLines;

                    // The row's suffix is the per-matter narrative when there is one. Otherwise it
                    // is the "Matter:"/"Matters:" label, for example when there is no template or
                    // when the journal touches only this row's matter.
                    if (sPerMatterNarrative.Length > 0)
                    {
                        thisAllJournalLines = sPerMatterNarrative;
                    }
                    else
                    {
                        thisAllJournalLines = thisMatter;
                    }

                    // One separating space goes between the row's own narrative and the suffix
                    // unless the narrative already ends with a space.
                    string spaceChar;
                    if (thisRowjournalLine.EndsWith(" "))
                    {
                        spaceChar = "";
                    }
                    else
                    {
                        spaceChar = " ";
                    };

                    // With a 1000-character narrative and a 30-character suffix, 1000 + 30 + 1 =
                    // 1031. The narrative is cut to 1024 − 30 − 2 = 992 characters, and the joined
                    // line is 992 + 1 + 30 = 1023. Entering this branch means the narrative is at
                    // least 1024 − suffix length long, so the cut length is always shorter than it
                    // and Substring cannot overrun.
                    if (thisRowjournalLine.Length + thisAllJournalLines.Length + 1 > 1024)
                    {
                        // Two characters are held back instead of one, so the joined line stays at
                        // least one character under 1024. When the matter text alone leaves no
                        // room, the narrative is dropped.
                        var reduceJournalLine = thisRowjournalLine.Substring(0, Math.Max(0, 1024 - thisAllJournalLines.Length - 2));
                        // The cut can end on a space, in which case no extra separator is added.
                        if (reduceJournalLine.EndsWith(" "))
                        {
                            spaceChar = "";
                        };
                        thisRowjournalLine = reduceJournalLine + spaceChar + thisAllJournalLines;
                    }
                    else if (thisRowjournalLine.Length > 0)
                    {
                        thisRowjournalLine = thisRowjournalLine + spaceChar + thisAllJournalLines;
                    }
                    else
                    {
                        thisRowjournalLine = thisAllJournalLines;
                    };

                    // This cap applies when the suffix by itself exceeds 1024 characters, for
                    // example a journal spanning very many matters; the tail of the suffix is then
                    // lost.
                    if (thisRowjournalLine.Length > 1024)
                    {
                        thisRowjournalLine = thisRowjournalLine.Substring(0, 1024);
                    };
                    // A line that ends in a space gets one more space appended; this step runs
                    // after the 1024 cap.
                    if (thisRowjournalLine.EndsWith(" "))
                    {
                        thisRowjournalLine = thisRowjournalLine + " ";
                    };

                    // The narrative sent is the assembled line, not the row's mt_nar; the dataset
                    // row itself is left unchanged.
                    sp.Parameters.Add(new Parameter("p_mt_nar", thisRowjournalLine));

                    sp.Parameters.Add(new Parameter("p_mt_act_date", row.mt_act_date));
                    sp.Parameters.Add(new Parameter("p_mt_act_user", row.mt_act_user));
                    sp.Parameters.Add(new Parameter("p_mt_amount", row.mt_amount));
                    sp.Parameters.Add(new Parameter("p_mt_audit_no", row.mt_audit_no));
                    sp.Parameters.Add(new Parameter("p_mt_bnk_bal", row.mt_bnk_bal));
                    sp.Parameters.Add(new Parameter("p_mt_bnk_no", row.mt_bnk_no));
                    // Typed dataset properties throw StrongTypingException when read on a null
                    // column, so a missing clearance date is sent as DBNull without reading the
                    // property.
                    if (row.Ismt_cl_dateNull())
                    {
                        sp.Parameters.Add(new Parameter("p_mt_cl_date", DBNull.Value));
                    }
                    else
                    {
                        sp.Parameters.Add(new Parameter("p_mt_cl_date", row.mt_cl_date));
                    }
                    sp.Parameters.Add(new Parameter("p_mt_date", row.mt_date));
                    sp.Parameters.Add(new Parameter("p_mt_db_acct", row.mt_db_acct));
                    sp.Parameters.Add(new Parameter("p_mt_db_bank", row.mt_db_bank));
                    sp.Parameters.Add(new Parameter("p_mt_db_br", row.mt_db_br));
                    sp.Parameters.Add(new Parameter("p_mt_db_name", row.mt_db_name));
                    sp.Parameters.Add(new Parameter("p_mt_flag", row.mt_flag));
                    // The "[FIRM]" fund, in any letter case, is stored as an empty fund number;
                    // any other fund name is passed through unchanged.
                    if (row.mt_fund_no.ToString().Equals("[FIRM]", StringComparison.OrdinalIgnoreCase))
                    {
                        sp.Parameters.Add(new Parameter("p_mt_fund_no", ""));
                    }
                    else
                    {
                        sp.Parameters.Add(new Parameter("p_mt_fund_no", row.mt_fund_no));
                    }
                    sp.Parameters.Add(new Parameter("p_mt_gst", row.mt_gst));
                    sp.Parameters.Add(new Parameter("p_mt_id", row.mt_ID));
                    sp.Parameters.Add(new Parameter("p_mt_jrnl_no", row.mt_jrnl_no));
                    sp.Parameters.Add(new Parameter("p_mt_matter", row.mt_matter));
                    sp.Parameters.Add(new Parameter("p_mt_mrn", row.mt_mrn));
                    sp.Parameters.Add(new Parameter("p_mt_name", row.mt_name));
                    sp.Parameters.Add(new Parameter("p_mt_person_no", row.mt_person_no));
                    sp.Parameters.Add(new Parameter("p_mt_pno", row.mt_pno));
                    sp.Parameters.Add(new Parameter("p_mt_ref_no", row.mt_ref_no));
                    sp.Parameters.Add(new Parameter("p_mt_source_no", row.mt_source_no));
                    sp.Parameters.Add(new Parameter("p_mt_sys", row.mt_sys));
                    sp.Parameters.Add(new Parameter("p_mt_tr_type", row.mt_tr_type));
                    sp.Parameters.Add(new Parameter("p_mt_trt_bal", row.mt_trt_bal));
                    sp.Parameters.Add(new Parameter("p_mt_voucher", row.mt_voucher));
                    sp.Parameters.Add(new Parameter("p_mt_ybd", row.mt_ybd));

                    // The command is enlisted in the caller's transaction on that transaction's
                    // connection, so these writes commit or roll back with the rest of the
                    // journal.
                    cmd = sp.Command;
                    cmd.Connection = tran.Connection;
                    cmd.Transaction = tran;
                    SqlManager.ExecuteNonQuery(cmd);
                }
            }
            catch (SystemException e)
            {
                // An error on any row stops the loop, and rows already sent stay pending in the
                // caller's transaction until it rolls back.
                throw new ServiceException("Unable to update Trust History", e);
            }
        }

        /// <summary>
        /// Include a transfer in tomorrow's trust balance
        /// Remove a previously included transfer from tomorrow's trust balance
        /// </summary>
        /// <param name="Action">Accil Function</param>
        /// <param name="ID">Trust History Key</param>
        /// <param name="UserID">Authorizer</param>
        public void IncludeExcludeTrust(string Action, int ID, string UserID)
        {
            // Message text for the ServiceException raised if the update fails.
            string exceptionMessage = "";
            IDbConnection conn = null;
            IDbTransaction tran = null;
            IDbCommand cmd = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();

                // One call to srvcm_trustupd in its own transaction. The narrative is always empty
                // and the date is today with no time part, while Action selects include or exclude
                // as the summary describes.
                StoredProcStatement spTstSel = new StoredProcStatement("srvcm_trustupd");
                spTstSel.Parameters.Add(new Parameter("w_action", Action));
                spTstSel.Parameters.Add(new Parameter("w_id", ID));
                spTstSel.Parameters.Add(new Parameter("w_nar", ""));
                spTstSel.Parameters.Add(new Parameter("w_date", DateTime.Today));
                spTstSel.Parameters.Add(new Parameter("w_login_user", UserID));

                cmd = spTstSel.Command;
                cmd.Connection = conn;
                cmd.Transaction = tran;
                SqlManager.ExecuteNonQuery(cmd);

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

                exceptionMessage += "JournalManager.IncludeExcludeTrust: Unable to update Trust History.\n";
                throw new ServiceException(exceptionMessage, e);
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
        }

        /// <summary>
        /// This method update a requisition and associate it with a folio.
        /// </summary>
        /// <param name="dsRequisition">Dataset containing requisition to update</param>
        /// <param name="folioNo">The folio number to update requisition with</param>
        public void UpdateRequisition(RequisitionDataSet dsRequisition, int folioNo)
        {
            // Saves the requisition through the single-row overload first, which uses its own
            // connection and no shared transaction, then records the folio link as a separate
            // call. If the link fails, the requisition stays saved and only the link is reported
            // as failed.
            this.UpdateRequisition(dsRequisition);

            // Associate the requisition with the folio
            try
            {
                // Row 0 is read again after the save; its voucher number is the one the first step
                // just wrote, so the link points at that requisition.
                RequisitionDataSet.RequisitionRow row = dsRequisition.Requisition.Rows[0] as RequisitionDataSet.RequisitionRow;
                var parameters = new Dictionary<string, object>();
                parameters.Add("p_trf_voucher_no", row.tr_voucher_no);
                parameters.Add("p_trf_folio_no", folioNo);
                parameters.Add("p_trf_act_user", row.tr_act_user);

                // SqlHelper.ExecuteNonQuery is given the procedure name, a name-to-value
                // dictionary and an error message, and runs without a connection from this method.
                SqlHelper.ExecuteNonQuery("usp_ma_trf_Update", parameters, "Unable to execute query");
            }
            catch (SystemException e)
            {
                throw new ServiceException("Failed to associate Folio with Requisition.", e);
            }
        }

        /// <summary>
        /// This method update a requisition(s) using the contents of the dataset.
        /// </summary>
        /// <param name="dsRequisition">Dataset containing requisitions to update</param>
        public void UpdateRequisition(RequisitionDataSet dsRequisition)
        {
            // One requisition per call: a second row is rejected before any database work, and
            // only row 0 is ever written. An empty table reaches Rows[0] and fails with
            // IndexOutOfRangeException, which is wrapped as a ServiceException below.
            if (dsRequisition.Requisition.Count > 1)
                throw new ArgumentException("Can't update more than on requsition", "dsRequisition");

            IDbConnection conn = null;

            try
            {
                RequisitionDataSet.RequisitionRow row = dsRequisition.Requisition.Rows[0] as RequisitionDataSet.RequisitionRow;
                string sAction = "";

                conn = SqlManager.CreateConnection(true);

                // The row state picks the procedure action. Added rows get the current time as
                // their activity date before being sent, and rows in any state other than Added or
                // Modified are sent with an empty action.
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        {
                            row.tr_act_date = DateTime.Now;
                            sAction = "Add";
                            break;
                        }
                    case DataRowState.Modified:
                        {
                            sAction = "Modify";
                            break;
                        }
                }

                // "[FIRM]" in any case becomes an empty fund number, the same mapping
                // UpdateTrustJournal applies to history rows.
                string sMtFundNo = row.tr_fund_no.ToUpper() == "[FIRM]" ? string.Empty : row.tr_fund_no;

                StoredProcStatement sp = new StoredProcStatement("gsp_ma_tr_Update");
                sp.Parameters.Add(new Parameter("p_action", sAction));
                sp.Parameters.Add(new Parameter("p_tr_abn_no", row.tr_abn_no));
                sp.Parameters.Add(new Parameter("p_tr_tax_file_no", row.tr_tax_file_no));
                sp.Parameters.Add(new Parameter("p_tr_act_date", row.tr_act_date));
                sp.Parameters.Add(new Parameter("p_tr_act_user", row.tr_act_user));
                sp.Parameters.Add(new Parameter("p_tr_amount", row.tr_amount));
                sp.Parameters.Add(new Parameter("p_tr_bank_no", row.tr_bank_no));
                sp.Parameters.Add(new Parameter("p_tr_details", row.tr_details));
                sp.Parameters.Add(new Parameter("p_tr_gst", row.tr_gst));
                sp.Parameters.Add(new Parameter("p_tr_matter_no", row.tr_matter_no));
                sp.Parameters.Add(new Parameter("p_tr_media", row.tr_media));
                // Read through the untyped indexer so a null pay date is passed on as DBNull
                // instead of throwing from the typed property; records from
                // GetNewRequisitionRecord start with this column null.
                sp.Parameters.Add(new Parameter("p_tr_pay_date", row["tr_pay_date"]));
                sp.Parameters.Add(new Parameter("p_tr_pay_usr", row.tr_pay_usr));
                sp.Parameters.Add(new Parameter("p_tr_payee", row.tr_payee));
                sp.Parameters.Add(new Parameter("p_tr_person_id", row.tr_person_id));
                sp.Parameters.Add(new Parameter("p_tr_reduce_mc_id", row.tr_reduce_mc_id));
                sp.Parameters.Add(new Parameter("p_tr_reduce_to", row.tr_reduce_to));
                sp.Parameters.Add(new Parameter("p_tr_ref_no", row.tr_ref_no));
                sp.Parameters.Add(new Parameter("p_tr_voucher_no", row.tr_voucher_no));
                sp.Parameters.Add(new Parameter("p_tr_type", row.tr_type));
                sp.Parameters.Add(new Parameter("p_tr_date_required", row.tr_date_required));
                sp.Parameters.Add(new Parameter("p_tr_instructions", row.tr_instructions));
                sp.Parameters.Add(new Parameter("p_tr_disb_code", row.tr_disb_code));
                sp.Parameters.Add(new Parameter("p_tr_db_particulars", row.tr_db_particulars));
                sp.Parameters.Add(new Parameter("p_tr_db_analysis", row.tr_db_analysis));
                sp.Parameters.Add(new Parameter("p_tr_db_reference", row.tr_db_reference));
                // A null or zero tr_min is sent as a null value, so 0 never reaches the procedure;
                // new records start at 0 and therefore send null.
                int? min = null;
                sp.Parameters.Add(new Parameter("p_tr_min", row.Istr_minNull() || row.tr_min == 0 ? min : row.tr_min));
                sp.Parameters.Add(new Parameter("p_tr_fund_no", sMtFundNo));

                // Runs on a plain connection; no transaction is opened for this write.
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                SqlManager.ExecuteNonQuery(cmd);
                
                // After saving, a requisition with a voucher number above zero is checked against
                // its payment voucher. Only a voucher that exists and is marked paid raises a
                // VouchersPaidNotification through the event service.
                if (row.tr_voucher_no > 0)
                {
                    PaymentVoucher voucher = new AccountsPayableManager().GetVoucherDto(row.tr_voucher_no);
                    if (voucher != null && voucher.IsPaid)
                    {
                        _eventService.Raise(new VouchersPaidNotification(voucher));
                    }
                }
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to update requisition", e);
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
        }

        /// <summary>
        /// This method deletes a requisition or list of requisitions from the Data Access layer
        /// </summary>
        /// <param name="dds">a dataset containing the requisition(s) to delete</param>
        public void DeleteRequisitions(DeleteDataSet dds)
        {
            // Transaction wrapper around the internal overload, so all listed requisitions are
            // deleted together or, on any failure, none are.
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();
                this.DeleteRequisitions(dds, tran);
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
                throw new ServiceException("Delete requisition error", e);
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
        }

        /// <summary>
        /// Deletes each row of the Delete table with gsp_ma_tr_Delete on the caller's transaction,
        /// passing the row's id as the voucher number together with its activity date and user. An
        /// empty table sends nothing, and the method never commits.
        /// </summary>
        internal void DeleteRequisitions(DeleteDataSet dds, IDbTransaction tran)
        {
            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                StoredProcStatement dDelete = new StoredProcStatement("gsp_ma_tr_Delete");
                dDelete.Parameters.Add(new Parameter("p_action", "Delete"));
                dDelete.Parameters.Add(new Parameter("p_tr_act_date", row.act_date));
                dDelete.Parameters.Add(new Parameter("p_tr_act_user", row.act_user));
                dDelete.Parameters.Add(new Parameter("p_tr_voucher_no", row.id));

                IDbCommand cmd = dDelete.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;
                SqlManager.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// This method retrieves requisition(s) for a given list and returns a filled Forms dataset 
        /// </summary>
        /// <param name="list">A comma delimited string of Requisition key keys (tr_voucher_no)</param>
        /// <returns>Returns a Forms Dataset</returns>
        public FormsDataSet PrintRequisitions(string list)
        {

            // The list is handed to srvcp_cpitreq exactly as given, with no parsing or checking
            // here, and the printable rows come back in FormData.
            FormsDataSet forms = new FormsDataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("srvcp_cpitreq");
                sp.Parameters.Add(new Parameter("w_list", list));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(forms.FormData);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to print requisition(s).", e);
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
            return forms;
        }

        /// <summary>
        /// This method creates a new requisition record and returns it
        /// in a dataset with a single requisition entity
        /// </summary>
        /// <returns>Returns a dataset with a single requisition entity</returns>
        public RequisitionDataSet GetNewRequisitionRecord()
        {
            // A transaction wraps this build because drawing the voucher number is the one write
            // involved, and it is committed before the new record is returned.
            RequisitionDataSet dsRequisition = new RequisitionDataSet();
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();
                dsRequisition = this.GetNewRequisitionRecord(tran);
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
                throw new ServiceException("Get voucher number error", e);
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
            return dsRequisition;
        }

        /// <summary>
        /// Draws the next "VN" sequence number on the caller's transaction and returns a one-row
        /// dataset whose row is Added, with every other column set to an empty or zero default.
        /// </summary>
        internal RequisitionDataSet GetNewRequisitionRecord(IDbTransaction tran)
        {
            ParametersManager pm = new ParametersManager();
            int voucherNo = pm.GetNextSequenceNumber("VN", tran);
            RequisitionDataSet dsRequisition = new RequisitionDataSet();
            RequisitionDataSet.RequisitionRow row = dsRequisition.Requisition.NewRequisitionRow();

            row.tr_abn_no = "";
            row.tr_tax_file_no = "";
            row.tr_act_date = DateTime.Now;
            row.tr_act_user = "";
            row.tr_amount = 0;
            row.tr_bank_no = "";
            row.tr_details = "";
            row.tr_gst = 0;
            row.tr_ins_usr = "";
            row.tr_matter_no = 0;
            row.tr_media = "";
            row.tr_reduce_mc_id = 0;
            // Pay date starts null, which is why UpdateRequisition reads it through the untyped
            // indexer.
            row.Settr_pay_dateNull();
            row.tr_pay_usr = "";
            row.tr_payee = "";
            row.tr_person_id = "";
            row.tr_reduce_to = 0;
            row.tr_ref_no = "";
            row.wt_status = "";
            // The drawn number is the requisition's key; UpdateRequisition later uses it for the
            // folio link and the paid-voucher check.
            row.tr_voucher_no = voucherNo;
            row.wt_bank_details = "";
            row.tr_ins_date = DateTime.Now;
            // New records are always of type "Trust".
            row.tr_type = "Trust";
            row.tr_date_required = DateTime.Today;
            row.tr_instructions = "";
            row.tr_disb_code = "";
            row.cmac_bar_os = 0;
            row.cmac_trt_tot = 0;
            row.tr_fund_no = string.Empty; 
            row.tr_db_particulars = string.Empty;
            row.tr_db_analysis = string.Empty;
            row.tr_db_reference = string.Empty;
            // UpdateRequisition sends this zero as a null value.
            row.tr_min = 0;

            // Adding the row leaves it in the Added state, which UpdateRequisition turns into the
            // "Add" action.
            dsRequisition.Requisition.Rows.Add(row);
            return dsRequisition;
        }

        /// <summary>
        ///  This method Retrieves the Requisition Data and returns a dataset 
        /// </summary>
        private RequisitionDataSet ExecuteRequisitionSearch(StoredProcStatement sp)
        {

            // Shared runner for the requisition searches below. The caller supplies the procedure
            // and its filters, and the results fill the Requisition table.
            RequisitionDataSet ds = new RequisitionDataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Requisition);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Requisition search error", e);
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
            return ds;
        }

        /// <summary>
        /// This method retrieves requisition(s) for a given Payee Id,
        /// requisition(s) returned in a Requisition Dataset
        /// </summary>
        /// <param name="payeeId">Specified Payee Id</param>
        /// <param name="status">Specified status</param>
        /// <param name="maxRecords">Maximum number of records</param>
        public RequisitionDataSet SearchRequisitionsByPayeeId(string payeeId, string status, int maxRecords)
        {

            // Filter values, including status and the record limit, are passed straight through;
            // matching and limiting happen in the procedure.
            StoredProcStatement proc = new StoredProcStatement("usp_ma_tr_SearchByPayeeId");
            proc.Parameters.Add(new Parameter("p_tr_person_id", payeeId));
            proc.Parameters.Add(new Parameter("w_status", status));
            proc.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return ExecuteRequisitionSearch(proc);
        }

        /// <summary>
        /// This method retrieves all requisition(s) for a given requisitioner 
        /// requisition(s) returned in a Requisition Dataset
        /// </summary>
        /// <param name="user">Specified requisitioner</param>
        /// <param name="status">Specified status</param>
        /// <param name="maxRecords">Maximum number of records to be returned</param>
        public RequisitionDataSet SearchRequisitionsByRequisitioner(string user, string status, int maxRecords)                             
        {

            // Same pattern, keyed on the user who entered the requisition (p_tr_ins_usr).
            StoredProcStatement proc = new StoredProcStatement("usp_ma_tr_SearchByRequisitioner");
            proc.Parameters.Add(new Parameter("p_tr_ins_usr", user));
            proc.Parameters.Add(new Parameter("w_status", status));
            proc.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return ExecuteRequisitionSearch(proc);
        }

        /// <summary>
        /// This method retrieves all requisition(s) for a given Matter Number
        /// requisition(s) returned in a Requisition Dataset
        /// </summary>
        /// <param name="matterNo">Specified Matter Number</param>
        /// <param name="status">Specified status</param>
        /// <param name="maxRecords">Maximum number of records to be returned</param>
        public RequisitionDataSet SearchRequisitionsByMatterNo(int matterNo, string status, int maxRecords)
        {

            // Same pattern, keyed on matter number.
            StoredProcStatement proc = new StoredProcStatement("usp_ma_tr_SearchByMatterNo");
            proc.Parameters.Add(new Parameter("p_tr_matter_no", matterNo));
            proc.Parameters.Add(new Parameter("w_status", status));
            proc.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return ExecuteRequisitionSearch(proc);
        }

        /// <summary>
        /// This method retrieves all requisition(s) based on Status, returned in a Requisition Dataset
        /// </summary>
        /// <param name="status">Specified status</param>
        /// <param name="maxRecords">Maximum number of records to be returned</param>
        public RequisitionDataSet SearchRequisitionsByStatus(string status, int maxRecords)
        {

            // Status-only variant with no key filter.
            StoredProcStatement proc = new StoredProcStatement("usp_ma_tr_SearchByStatus");
            proc.Parameters.Add(new Parameter("w_status", status));
            proc.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return ExecuteRequisitionSearch(proc);
        }


        /// <summary>
        /// This method retrieves the requisition for a given key.
        /// </summary>
        /// <param name="tr_voucher_no">The key of the requisition to get</param>
        public RequisitionDataSet GetRequisition(int tr_voucher_no)
        {
            // Runs inside a transaction so that the internal overload, which needs an
            // IDbTransaction, can be shared with callers that already hold one.
            RequisitionDataSet dsRequisition = new RequisitionDataSet();
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();

                dsRequisition = this.GetRequisition(tr_voucher_no, tran);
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

                throw new ServiceException("Get requisition error", e);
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

            return dsRequisition;
        }

        /// <summary>
        /// Fills one requisition by voucher number on the caller's transaction and connection.
        /// </summary>
        internal RequisitionDataSet GetRequisition(int tr_voucher_no, IDbTransaction tran)
        {
            RequisitionDataSet dsRequisition = new RequisitionDataSet();
            StoredProcStatement spsSel = new StoredProcStatement("usp_ma_tr_GetTrustRequisitionRecord");
            spsSel.Parameters.Add(new Parameter("p_tr_voucher_no", tr_voucher_no));

            IDbCommand cmd = spsSel.Command;
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;
            DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
            da.Fill(dsRequisition.Requisition);

			// Exactly one row must come back; zero or several rows raise a ServiceException with
			// no inner exception.
			if (dsRequisition.Requisition.Rows.Count != 1)
				throw new ServiceException("Requisition record not found", null);

			return dsRequisition;
        }

		/// <summary>
		/// This method retrieves a dataset containing investments for a given matter number.
		/// </summary>
		/// <param name="Matter">The matter number.</param>
		/// <param name="MaxRecords">The maximum number of records to return.</param>
		public InvestmentRegisterDataSet GetInvestmentsByMatter(int Matter, int MaxRecords)
		{
			// The investment searches share one shape: open a connection, call a usp_ma_cmi_*
			// procedure with the filters and a record limit, fill the Investments table, then
			// close.
			InvestmentRegisterDataSet ds = new InvestmentRegisterDataSet();
			IDbConnection conn = null;

			try
			{
				conn =SqlManager.CreateConnection(true);
				StoredProcStatement sp = new StoredProcStatement("usp_ma_cmi_SearchByMatter");
				sp.Parameters.Add(new Parameter("p_cmi_matter", Matter));
				sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));

				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Investments);
			}
			catch (SystemException e)
			{
				throw new ServiceException("Unable to retrieve Investments for Matter: " + 
                Matter.ToString(), e);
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

			return ds;
		}

		/// <summary>
		/// This method retrieves a dataset containing investments by body and date.
		/// </summary>
		/// <param name="InvestedWith">The body with whom the deposit is invested.</param>
		/// <param name="InvestmentDate">The investment date.</param>
		/// <param name="MaxRecords">The maximum number of records to return.</param>
		public InvestmentRegisterDataSet GetInvestmentsByBodyAndDate(string InvestedWith, DateTime InvestmentDate, int MaxRecords)
		{
			// Filters on the body the deposit is invested with and on the investment date.
			InvestmentRegisterDataSet ds = new InvestmentRegisterDataSet();
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement sp = new StoredProcStatement("usp_ma_cmi_SearchByBodyAndDate");
				sp.Parameters.Add(new Parameter("p_cmi_person", InvestedWith));
				sp.Parameters.Add(new Parameter("p_cmi_date_inv", InvestmentDate));
				sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));

				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Investments);
			}
			catch (SystemException e)
			{
				// The error message includes the body name and the date in the current culture's
				// short date format.
				throw new ServiceException("Unable to retrieve Investments invested with: " + 
                InvestedWith + " on " + InvestmentDate.ToShortDateString(), e);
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
			return ds;
		}

		/// <summary>
		/// This method retrieves a dataset containing investments that mature on or
		/// after a given date.
		/// </summary>
		/// <param name="MaturityDate">The maturity date.</param>
		/// <param name="MaxRecords">The maximum number of records to return.</param>
		public InvestmentRegisterDataSet GetInvestmentsByMaturityDate(DateTime MaturityDate, int MaxRecords)
		{
			// Per its summary, this returns investments maturing on or after the date; the
			// comparison itself happens in the procedure.
			InvestmentRegisterDataSet ds = new InvestmentRegisterDataSet();
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement sp = new StoredProcStatement("usp_ma_cmi_SearchByMaturityDate");
				sp.Parameters.Add(new Parameter("p_cmi_mat_date", MaturityDate));
				sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));

				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Investments);
			}
			catch (SystemException e)
			{
				throw new ServiceException("Unable to retrieve Investments maturing on or after " + 
                MaturityDate.ToShortDateString(), e);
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
			return ds;
		}

		/// <summary>
		/// This method retrieves a dataset containing investments that are current.
		/// </summary>
		/// <param name="MaxRecords">The maximum number of records to return.</param>
		public InvestmentRegisterDataSet GetInvestmentsCurrent(int MaxRecords)
		{
			// Only a record limit is sent; what counts as current is decided by the procedure.
			InvestmentRegisterDataSet ds = new InvestmentRegisterDataSet();
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement sp = new StoredProcStatement("usp_ma_cmi_CurrentInvestments");
				sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));

				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Investments);
			}
			catch (SystemException e)
			{
				throw new ServiceException("Unable to retrieve Current Investments", e);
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
			return ds;
		}


        #region Transfers from fees (old way)

        /// <summary>
        /// Runs srvcp_cpttgen to post a trust transfer for a matter and returns the warning text
        /// the procedure reports, empty when there is none. The connection is created before the
        /// try, so a failure to open it reaches the caller unwrapped.
        /// </summary>
        public string AmendTrustTransfer(string userId, int matter, string reference, decimal amount, string narrative,
                                         decimal interest, decimal fees, decimal disbursement, decimal gst, bool skipWarnings = false)
        {
          IDbConnection conn = SqlManager.CreateConnection(true);
		            
			try
			{
                string warning = string.Empty;

				StoredProcStatement stp = new StoredProcStatement("srvcp_cpttgen");
				stp.Parameters.Add(new Parameter("p_login_user", userId));
				stp.Parameters.Add(new Parameter("p_cma_matter", matter));
				stp.Parameters.Add(new Parameter("p_ref_no", reference));
				// The amount is sent as an input-output parameter of size 15.
				stp.Parameters.Add(new Parameter("p_trust_cr", amount, ParameterDirection.InputOutput, 15));
				stp.Parameters.Add(new Parameter("p_narrative", narrative));
				stp.Parameters.Add(new Parameter("p_interest", interest));
				stp.Parameters.Add(new Parameter("p_fees", fees));
                stp.Parameters.Add(new Parameter("p_disbursements", disbursement));
                stp.Parameters.Add(new Parameter("p_gst", gst));
                stp.Parameters.Add(new Parameter("p_skipWarnings", skipWarnings));
                // Warning text comes back through a 1024-character output parameter.
                stp.Parameters.Add(new Parameter("p_warning", warning, ParameterDirection.Output, DbType.String, 1024));

                
				IDbCommand cmd = stp.Command;
				cmd.Connection = conn;
				SqlManager.ExecuteNonQuery(cmd);
                // Read back by its "@"-prefixed name; a DBNull value converts to an empty string
                // through ToString.
                warning = ((IDataParameter)cmd.Parameters["@p_warning"]).Value.ToString();

                // The transfer notification is raised when the caller chose to skip warnings or
                // when no warning came back. If a warning is returned without skipping, no
                // notification is raised and the caller gets the warning text to act on.
                if (skipWarnings || string.IsNullOrEmpty(warning))
                {
                    var args = new TrustTransferNotification
                    {
                        MatterNo = matter,
                        Reference = reference,
                        Amount = amount,
                        Description = narrative,
                        Interest = interest,
                        Fees = fees,
                        Disbursements = disbursement,
                        Gst = gst,
                        ActionedByUser = userId
            };
                    _eventService?.Raise(args);
                }

                return warning;
			}
			catch (SystemException e)
			{
				// The amount in the error message is formatted as currency for the current
				// culture.
				throw new ServiceException("Unable to amend trust transfers for Matter: " +
					matter.ToString() + " Amount: " + amount.ToString("c"), e);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State == ConnectionState.Open)
					{
						conn.Close();
					}
				}
			}
        }

        /// <summary>
        /// This method generates the transfer for the first item
        /// of a possible transfers list
        /// </summary>
        public string GenerateTrustTransfers(MatterTrustFundsDataSet.PossibleTransfersDataTable table, string userId, bool skipWarnings = false)
        {
            // Only the first row of the table is used. An empty table fails on Rows[0] with
            // IndexOutOfRangeException, which this method does not catch, and a row of another
            // type makes the cast yield null and triggers the exception below.
            var row = table.Rows[0] as MatterTrustFundsDataSet.PossibleTransfersRow;
            if (row == null)
            {
                throw new System.Exception("Developer's error. Can't customise a row to PossibleTransfersRow type");
            }

				// The transfer narrative is the TrustTransferNarrative setting loaded from the
				// database for userId.
				ExtensibleParameter param = ExtensibleParameter.FromDatabase<TrustTransferNarrative>(userId);

            // Transfers the row's suggested amount, with interest, fees, disbursements and GST all
            // zero.
            return this.AmendTrustTransfer(
					userId,
													row.wt_matter,
													row.wt_ref_no,
													row.wt_suggested_transfer,
                                                    param.Narrative,
                                                    0,
													0,
													0,
													0, skipWarnings);
        }

        /// <summary>
        /// This method retrieves a dataset containing possible trust transfers for a given matter.
        /// </summary>
        /// <param name="Matter">The matter number.</param>
        public MatterTrustFundsDataSet GetTrustTransfersByMatter(int Matter)
        {

            // The four possible-transfer queries share srvcp_cpttib and differ only in w_action
            // ("Matter", "Lawyer", "WorkUnit", "All") and the key sent with it; the matter number
            // is sent as text.
            MatterTrustFundsDataSet ds = new MatterTrustFundsDataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement sp = new StoredProcStatement("srvcp_cpttib");
                sp.Parameters.Add(new Parameter("w_action", "Matter"));
                sp.Parameters.Add(new Parameter("w_key", Matter.ToString()));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.PossibleTransfers);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve Possible Trust Transfers for Matter: " +
                Matter.ToString(), e);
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

            return ds;
        }

        /// <summary>
        /// This method retrieves a dataset containing possible trust transfers for a given lawyer.
        /// </summary>
        /// <param name="Lawyer">The lawyer initials.</param>
        public MatterTrustFundsDataSet GetTrustTransfersByLawyer(string Lawyer)
        {

            MatterTrustFundsDataSet ds = new MatterTrustFundsDataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                // Same procedure, keyed on lawyer initials.
                StoredProcStatement sp = new StoredProcStatement("srvcp_cpttib");
                sp.Parameters.Add(new Parameter("w_action", "Lawyer"));
                sp.Parameters.Add(new Parameter("w_key", Lawyer));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.PossibleTransfers);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve Possible Trust Transfers for Lawyer: " +
                Lawyer, e);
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

            return ds;
        }

        /// <summary>
        /// This method retrieves a dataset containing possible trust transfers for a given work unit.
        /// </summary>
        /// <param name="WorkUnit">The work unit</param>
        public MatterTrustFundsDataSet GetTrustTransfersByWorkUnit(string WorkUnit)
        {

            MatterTrustFundsDataSet ds = new MatterTrustFundsDataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                // Same procedure, keyed on work unit.
                StoredProcStatement sp = new StoredProcStatement("srvcp_cpttib");
                sp.Parameters.Add(new Parameter("w_action", "WorkUnit"));
                sp.Parameters.Add(new Parameter("w_key", WorkUnit));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.PossibleTransfers);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve Possible Trust Transfers for Work Unit: " +
                WorkUnit, e);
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

            return ds;
        }

        /// <summary>
        /// This method retrieves a dataset containing all possible trust transfers.
        /// </summary>
        public MatterTrustFundsDataSet GetTrustTransfersAll()
        {

            MatterTrustFundsDataSet ds = new MatterTrustFundsDataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement sp = new StoredProcStatement("srvcp_cpttib");
                // "All" is sent with an empty key, so no key filter applies.
                sp.Parameters.Add(new Parameter("w_action", "All"));
                sp.Parameters.Add(new Parameter("w_key", ""));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.PossibleTransfers);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve Possible Trust Transfers", e);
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
            return ds;
        }   

        #endregion

        /// <summary>
        /// Asks usp_GetMessagesIfNotEnoughFundsInTrust whether an amount can be taken from a
        /// matter's trust fund on a bank. Returns true when no error message comes back. A warning
        /// can still be set when it returns true, so callers must check warningMsg separately.
        /// </summary>
        public bool GetMessagesIfNotEnoughFundsInTrust(string bankNumber, decimal requiredAmount,
            int matterNo, string trustFundName, out string warningMsg, out string errorMsg)
        {
            // The outs start empty so they are set before the call, and they also supply the
            // initial values of the output parameters.
            warningMsg = string.Empty;
            errorMsg = string.Empty;
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement sp = new StoredProcStatement("usp_GetMessagesIfNotEnoughFundsInTrust");
                sp.Parameters.Add(new Parameter("bankNumber", bankNumber));
                sp.Parameters.Add(new Parameter("requiredAmount", requiredAmount));
                sp.Parameters.Add(new Parameter("matterNo", matterNo));
                sp.Parameters.Add(new Parameter("trustFundName", trustFundName));
                // This path is always a withdrawal check that includes the bank balance:
                // isReceiptReversal is false and checkBankBalance is true.
                sp.Parameters.Add(new Parameter("isReceiptReversal", false));
                sp.Parameters.Add(new Parameter("checkBankBalance", true));
                sp.Parameters.Add(new Parameter("errorMsg", errorMsg, ParameterDirection.Output, DbType.String, 1024));
                sp.Parameters.Add(new Parameter("warningMsg", warningMsg, ParameterDirection.Output, DbType.String, 1024));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                SqlManager.ExecuteNonQuery(cmd);

                // A DBNull output becomes an empty string, so no message and an empty message look
                // the same.
                warningMsg = ((IDataParameter)cmd.Parameters["@warningMsg"]).Value.ToString();
                errorMsg = ((IDataParameter)cmd.Parameters["@errorMsg"]).Value.ToString();
            }
            catch (SystemException e)
            {
                throw new ServiceException("Failed to check whether the amount can be withdrawn from a trust", e);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                }
            }

            // Compared with string.Empty, so only an exactly empty error string counts as success.
            return errorMsg == string.Empty;
        }

		/// <summary>
		/// This method retrieves a dataset containing investments by other investor.
		/// </summary>
		/// <param name="otherInvestor">Other investor name</param>
		/// <param name="maxRecords">The maximum number of records to return.</param>
		public InvestmentRegisterDataSet GetInvestmentsByOtherInvestor(string otherInvestor, int maxRecords)
		{
			// Searches by the other investor's name, with a record limit.
			InvestmentRegisterDataSet ds = new InvestmentRegisterDataSet();
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement sp = new StoredProcStatement("usp_ma_cmi_SearchByOtherInvestor");
                sp.Parameters.Add(new Parameter("p_cmi_other_investor", otherInvestor));
				sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
				da.Fill(ds.Investments);
			}
			catch (SystemException e)
			{
                throw new ServiceException("Unable to retrieve Investments for Other Investor: " + otherInvestor, e);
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

			return ds;
		}

		/// <summary>
		/// Returns one message for each matter whose trust bank cannot be changed. An empty result
		/// means every listed matter may change, and an empty input returns an empty array.
		/// </summary>
		public string[] CanChangeTrustBankForMatters(int[] matterIds)
		{
		    List<string> resultArray = new List<string>();

            foreach (var matterId in matterIds)
		    {
                string balanceType = "";
                // A missing matter-control row throws a plain System.Exception that is not wrapped
                // as a ServiceException, and more than one row makes SingleOrDefault throw.
                var matterControlRow = new MatterManager().GetMatterControl(matterId).MatterControl.SingleOrDefault();
                if (matterControlRow == null)
                {
                    throw new System.Exception($"Can't get matter details for matter #{matterId}");
                }
                // Any non-zero trust total blocks the change, whether positive or negative.
                if (matterControlRow.cmac_trt_tot != 0)
		        {
		            balanceType = "trust balance";
                }

                // Investment balances are checked only when the configured country is New Zealand;
                // int.MaxValue as the limit fetches every investment of the matter.
                if (new GlobalParameters().Country.IsNewZealand)
                {
                    var investments = this.GetInvestmentsByMatter(matterId, int.MaxValue).Investments;
                    foreach (InvestmentRegisterDataSet.InvestmentsRow dr in investments)
                    {
                        // The first investment of type "O" with a non-zero amount adds "investment
                        // balance" and ends the scan. A matter with trust total 50 and such an
                        // investment gives "trust balance and investment balance"; with only the
                        // investment it gives "investment balance".
                        if (dr.cmi_type == "O" && dr.cmic_amount != 0)
                        {
                            balanceType = (balanceType.IsNullOrEmpty() ? "" : balanceType + " and ") + "investment balance";
                            break;
                        }
                    }
                }

		        if (!balanceType.IsNullOrEmpty())
                {
                    string errorMsg;
                    // With several matters, the message names the matter number and its trust bank
                    // so each can be told apart; with one matter, a short message without them is
                    // used. A missing matter row leaves the bank blank through the
                    // null-conditional.
                    if (matterIds.Length > 1)
                    {
                        var matterRow = new MatterManager().GetMatter(matterId).Matters.SingleOrDefault();
                        errorMsg = $"Cannot change trust bank {matterRow?.cma_trt_bank} (matter #{matterId}) with {balanceType }";
                    }
                    else
                    {
                        errorMsg = "Cannot change trust bank with " + balanceType;
                    }

                    resultArray.Add(errorMsg);
                }
            }

		    return resultArray.ToArray();
		}

		#region Private methods

	    #region Notifications -> List of messages if overdrawn

	    /// <summary>
	    /// Value holder for one matter's number and the two texts that fill the [MatterDesc] and
	    /// [ClientName] placeholders in UpdateTrustJournal.
	    /// </summary>
	    private class MatterDetails
        {
            public int matterNo;
            public string clientName;
            public string matterDesc;

            public MatterDetails(int matterNo, string matterDesc, string clientName)
            {
                this.matterNo = matterNo;
                this.matterDesc = matterDesc;
                this.clientName = clientName;
            }

        }


        /// <summary>
        /// A newly created payment voucher and a paid-voucher notification go through the same
        /// check, which ignores vouchers that are unpaid or not drawn on a trust bank.
        /// </summary>
        public Task Handle(ItemCreated<PaymentVoucher> args)
        {
            return HandlePaidTrustVoucherNotifications(args.Item);
        }

        public Task Handle(VouchersPaidNotification args)
        {
            return HandlePaidTrustVoucherNotifications(args.Item);
        }

        /// <summary>
        /// Runs on a thread-pool task. The lambda returns a completed Task, so Task.Run unwraps it
        /// and the returned task finishes once the checks and logging are done. An exception
        /// inside, for example from Single when the bank lookup does not return exactly one row,
        /// faults the returned task rather than throwing to the caller.
        /// </summary>
        private static Task HandlePaidTrustVoucherNotifications(PaymentVoucher voucher)
        {
            return Task.Run(() =>
            {
                var bank = new AccountingManager().GetBankDetails(voucher.Bank).Single();

                // Non-trust banks and unpaid vouchers end the check with nothing logged.
                if (bank.Type != BankBalanceDetails.Types.Trust)
                {
                    return Task.FromResult(0);
                }

                if (voucher.IsPaid == false)
                {
                    return Task.FromResult(0);
                }

                List<string> messages = new List<string>();

                // One bank-level message, comparing the voucher's GST-inclusive amount with the
                // bank's overdrawn balance.
                string msg = GetBankBalanceOverdrawnMsg(voucher.AmountInclGst, bank,
                    "Payment Voucher " + voucher.VoucherId);

                if (!string.IsNullOrEmpty(msg))
                {
                    messages.Add(msg);
                }

                // Each matter named in the voucher's allocations is checked once, however many
                // allocations it has; allocations without a matter are skipped.
                var matters = voucher?.Allocations
                    .Where(a => a.MatterNo != null)
                    .Select(a => a.MatterNo.Value)
                    .Distinct();

                foreach (var matterNo in matters)
                {
                    msg = GetMatterTrustOverdrawnMsgs(matterNo,
                        "Payment Voucher " + voucher.VoucherId);
                    if (!string.IsNullOrEmpty(msg))
                    {
                        messages.Add(msg);
                    }
                }

                var sm = new SystemManager();
                // Every collected message becomes a system log entry with action "Add" and type
                // 'C' under the voucher id, using 0 when the voucher has no id.
                messages.ForEach(m => sm.InsertSystemLogMessage("SYSTEM", "", voucher.VoucherId.GetValueOrDefault(), "Add", m, 'C', DateTime.Now, voucher.CurrentUser));
                return Task.FromResult(0);
            });
        }

        /// <summary>
        /// Receipt-reversal counterpart of the voucher handler. It covers trust banks only, runs a
        /// bank-level check on the receipt amount plus per-matter checks, and logs under action
        /// "Reversed".
        /// </summary>
        public Task Handle(ItemReversed<Receipt> args)
	    {
            return Task.Run(() =>
            {
                // Single throws unless exactly one bank matches the receipt's bank number, which
                // faults the returned task.
                var bank = new AccountingManager().GetBankDetails(args.Item.BankNo).Single();

                if (bank.Type != BankBalanceDetails.Types.Trust)
                {
                    return Task.FromResult(0);
                }

                List<string> messages = new List<string>();

                string msg = GetBankBalanceOverdrawnMsg(args.Item.Amount, bank,
                                                "Reversed receipt " + args.Item.ReceiptTransNo);

                if (!string.IsNullOrEmpty(msg))
                {
                    messages.Add(msg);
                }

                // Only allocations with a matter and a negative amount are checked, each matter
                // once.
                var matters = args.Item.Allocations
                    .Where(a => a.MatterNo != null && a.Amount < 0)
                    .Select(a => a.MatterNo.Value)
                    .Distinct();

                foreach (var matterNo in matters)
                {
                    msg = GetMatterTrustOverdrawnMsgs(matterNo,
                        "Reversed receipt " + args.Item.ReceiptTransNo);
                    if (!string.IsNullOrEmpty(msg))
                    {
                        messages.Add(msg);
                    }
                }

                var sm = new SystemManager();
                messages.ForEach(m => sm.InsertSystemLogMessage("SYSTEM", "", args.Item.ReceiptTransNo, "Reversed", m, 'C', DateTime.Now, args.Item.CurrentUser));
                return Task.FromResult(0);
            });
	    }

	    /// <summary>
	    /// Returns empty unless the bank is flagged overdrawn. Otherwise the amount is compared
	    /// with the size of the overdrawn balance. With a balance of -500, an item of 200 gives 200
	    /// &lt; 500, so the item was allocated against an already overdrawn bank. An item of 800 is
	    /// at least the overdraft, so the message says the bank was overdrawn as a result of it.
	    /// </summary>
	    private static string GetBankBalanceOverdrawnMsg(decimal compareValue, BankBalanceDetails bankBalanceDetails,
	        string itemName)
        {
            if (!bankBalanceDetails.IsOverdrawn)
            {
                return string.Empty;
            }

            if (compareValue < Math.Abs(bankBalanceDetails.BankBalaceForCurrentBankType))
            {
                return $"{itemName} was allocated against overdrawn Trust Bank {bankBalanceDetails.BankNo}";
            }

            return $"Trust Bank {bankBalanceDetails.BankNo} - {bankBalanceDetails.BankTitle} has been overdrawn as a result of {itemName}";
	    }

        /// <summary>
        /// Uses the matter-wide balance from GetMatterTrustOveralBalance, which opens its own
        /// connection on each call. The code treats a balance above zero as overdrawn and returns
        /// an empty string otherwise.
        /// </summary>
        private static string GetMatterTrustOverdrawnMsgs(int matterNo, string itemName)
        {
            decimal balance, clearedBalance;
            GetMatterTrustOveralBalance(matterNo, out balance, out clearedBalance);

            if (balance > 0)
            {
                return $"The Trust Balance on Matter {matterNo} has been overdrawn as a result of " + itemName;
            }

            return string.Empty;
        }

        #endregion

		#endregion

	    
	}
}
