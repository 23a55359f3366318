/*
 * Reads and writes investment register and transit register records through stored procedures,
 * passing results around as typed datasets. Public methods open their own connection and, for
 * writes and single-record reads, their own transaction, then hand off to internal overloads that
 * take an IDbTransaction and bind each command to that transaction's connection, so those
 * overloads can also run under a transaction the caller already holds. Searches share private
 * helpers that fill one table from a prepared procedure statement on a fresh connection with no
 * transaction. Saves walk the dataset rows and pick "Add" or "Modify" from each row's RowState, so
 * row states must still be pending when a dataset is saved. SystemExceptions from the data layer
 * are rethrown as ServiceException, after a rollback where a transaction is open.
 */
using System;
using System.ServiceModel;
using System.Data;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using System.Data.Common;
using System.Data.OleDb;
using SolriVex.PracticeManagement.ApplicationService.Entity;

namespace SolriVex.PracticeManagement.ApplicationService.Matter
{
    public partial class MatterManager : MarshalByRefObject
    {

        #region Investment Register
        /// <summary>
        /// Loads one investment row by id inside the caller's transaction, so the transaction and
        /// its connection must still be open. Zero matches and several matches both raise
        /// ServiceException, so a returned dataset always holds exactly one Investments row.
        /// </summary>
        internal InvestmentRegisterDataSet GetInvestmentRegisterRecord(int cmi_id, IDbTransaction tran)
        {
            InvestmentRegisterDataSet dsInvestReg = new InvestmentRegisterDataSet();
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cmi_GetInvestmentRecord");
            sp.Parameters.Add(new Parameter("p_cmi_id", cmi_id));
            IDbCommand cmd = sp.Command;
            cmd.Transaction = tran;
            cmd.Connection = tran.Connection;
            DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
            da.Fill(dsInvestReg.Investments);
            if (dsInvestReg.Investments.Rows.Count != 1)
                throw new ServiceException("Investment register record not found");
            return dsInvestReg;
        }
        /// <summary>
        /// Returns an empty dataset with no rows and does not touch the database.
        /// </summary>
        public InvestmentRegisterDataSet NewInvestmentRegister()
        {
            return new InvestmentRegisterDataSet();
        }
        /// <summary>
        /// Builds one Added Investments row with default values for the matter but does not save
        /// it. The account name default comes from a stored procedure output, worked out from the
        /// matter and the other-investor value. Because the row is in Added state, passing this
        /// dataset to UpdateMatterInvestment sends it as an "Add".
        /// </summary>
        public InvestmentRegisterDataSet GetNewInvestmentRegister(int matter, string otherInvestor)
        {
            IDbConnection conn = null;
            InvestmentRegisterDataSet ds = new InvestmentRegisterDataSet();
            try
            {
                // Acquire a database connection
                conn = SqlManager.CreateConnection(true);
                // Execute the investment register new record stored procedure
                StoredProcStatement sp = new StoredProcStatement("srvget_invest_reg2");
                sp.Parameters.Add(new Parameter("w_cma_matter", matter));
                sp.Parameters.Add(new Parameter("w_other_investor", otherInvestor));
                // Output parameter sized 256; the empty initial value is replaced by whatever the
                // procedure sets.
                sp.Parameters.Add(new Parameter("w_acct_name", "", ParameterDirection.Output, 256));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                // The command is executed only for its side effect of filling the output parameter;
                // no rows are read from it.
                SqlManager.ExecuteNonQuery(cmd);
                // The output is looked up under the name with an '@' prefix; a DBNull result turns
                // into an empty string through ToString.
                IDataParameter input = (IDataParameter)cmd.Parameters["@w_acct_name"];
                string acct_name = input.Value.ToString();
                InvestmentRegisterDataSet.InvestmentsRow dr = ds.Investments.NewInvestmentsRow();
                dr["cmi_acct_nam"] = acct_name;
                dr["cmi_acct_no"] = "";
                // The action date keeps the current clock time, while the investment and maturity
                // dates below are today's date at midnight.
                dr["cmi_act_date"] = DateTime.Now;
                dr["cmi_act_usr"] = "";
                dr["cmi_bank"] = "";
                dr["cmi_date_inv"] = DateTime.Today;
                dr["cmi_details"] = "";
                // Id and cmi_min start at 0 for an unsaved row; on save cmi_min goes out as an
                // input/output parameter, and the value the procedure returns is what
                // UpdateMatterInvestment reports.
                dr["cmi_id"] = 0;
                dr["cmi_int_rate"] = 0M;
                dr["cmi_mat_date"] = DateTime.Today;
                dr["cmi_matter"] = matter;
                dr["cmi_min"] = 0;
                dr["cmi_person"] = "";
                dr["cmi_tax_no"] = "";
                dr["cmi_tax_no2"] = "";
                dr["cmi_type"] = "";
                dr["cmi_pay_acc_no"] = "";
                dr["cmi_pay_acc_nam"] = "";
                dr["cmi_pay_type"] = "";
                // Adding the row leaves it in Added state, which is what the save path checks.
                ds.Investments.AddInvestmentsRow(dr);
            }
            catch (SystemException e)
            {
                // Only SystemException is wrapped; the finally block closes the connection whether
                // or not the call succeeded.
                throw new ServiceException("Unable to create an Investment Register record", e);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return ds;
        }
        /// <summary>
        /// Shared by both GetMatterInvestment overloads: runs whatever procedure and parameters the
        /// caller prepared and fills Investments. The connection is created before the try, so a
        /// failure while creating it reaches the caller unwrapped. No matching rows gives an empty
        /// table, not an error.
        /// </summary>
        private InvestmentRegisterDataSet ExecuteInvestmentSearch(StoredProcStatement sp)
        {
            // Acquire a database connection
            IDbConnection conn = SqlManager.CreateConnection(true);
            InvestmentRegisterDataSet ds = new InvestmentRegisterDataSet();
            try
            {
                // Execute the investment integrator search stored procedure
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Investments);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Investment search error", e);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return ds;
        }
        /// <summary>
        /// Lists investments for a matter, with a fixed record cap passed to the procedure instead
        /// of one the caller supplies.
        /// </summary>
        public InvestmentRegisterDataSet GetMatterInvestment(int Matter)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cmi_SearchByMatter");
            sp.Parameters.Add(new Parameter("p_cmi_matter", Matter));
            sp.Parameters.Add(new Parameter("p_max_records", 9999999));
            return ExecuteInvestmentSearch(sp);
        }
        /// <summary>
        /// Looks up investments by matter and per-matter investment number (cmi_min), the same pair
        /// UpdateMatterInvestment reports after a save.
        /// </summary>
        public InvestmentRegisterDataSet GetMatterInvestment(int Matter, int MatterInvestmentNo)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_GetMatterInvestment");
            sp.Parameters.Add(new Parameter("p_cmi_matter", Matter));
            sp.Parameters.Add(new Parameter("p_cmi_min", MatterInvestmentNo));
            return ExecuteInvestmentSearch(sp);
        }
        /// <summary>
        /// Sends the narrative text for the id and returns the action date the procedure hands back
        /// through the input/output p_act_date, so the result can differ from the actionDate passed
        /// in. If the returned value is not a DateTime, for example DBNull, the cast throws
        /// InvalidCastException, which is wrapped like any other SystemException.
        /// </summary>
        public DateTime UpdateCostNarrative(string text, int id, string user, DateTime actionDate)
        {
            IDbConnection conn = null;
            try
            {
                // Acquire a database connection
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement sp = new StoredProcStatement("srvcm_update_nar");
                sp.Parameters.Add(new Parameter("p_id", id));
                sp.Parameters.Add(new Parameter("p_nar", text));
                sp.Parameters.Add(new Parameter("p_act_date", actionDate, ParameterDirection.InputOutput));
                sp.Parameters.Add(new Parameter("p_login_user", user));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                SqlManager.ExecuteNonQuery(cmd);
                // Read back under the '@'-prefixed name, in the same way as the other output
                // parameters in this class.
                IDataParameter returned = (IDataParameter)cmd.Parameters["@p_act_date"];
                return (DateTime)returned.Value;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Failed to update cost narrative", e);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
        }
        /// <summary>
        /// Saves every Added and Modified investment row in one transaction: either all of the row
        /// calls commit, or on a SystemException the transaction is rolled back and
        /// ServiceException is thrown. Returns the cmi_min reported for the last row saved.
        /// </summary>
        public int UpdateMatterInvestment(InvestmentRegisterDataSet dsInvestReg, string ClientNo)
        {
            // Update dataset using sequential transaction
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            int investmentNo = 0;
            try
            {
                tran = conn.BeginTransaction();
                EntityManager em = new EntityManager();
                EntityDetailsDataSet ds = em.GetEntityDetails(ClientNo, null);
                investmentNo = UpdateMatterInvestment(dsInvestReg, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                // The rollback has its own try so that an error while rolling back cannot replace
                // the original exception, which is carried into ServiceException.
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Unable to update investments", e);
            }
            finally
            {
                // The connection is closed only while it is still open.
                if (conn.State.Equals(System.Data.ConnectionState.Open))
                    conn.Close();
            }
            return investmentNo;
        }

        /// <summary>
        /// Makes one gsp_ma_cmi_Update call per row, in table order, all on the caller's
        /// transaction; Added rows are sent as "Add" and Modified rows as "Modify". Returns the
        /// p_cmi_min value from the last call, or 0 when no row needed saving; with two added rows,
        /// for example, only the second row's returned number comes back. Row states are not reset
        /// here, so saving the same dataset twice sends the same rows again.
        /// </summary>
        internal int UpdateMatterInvestment(InvestmentRegisterDataSet dsInvestReg, IDbTransaction trans)
        {
            int investmentNo = 0;
            foreach (InvestmentRegisterDataSet.InvestmentsRow dr in dsInvestReg.Investments)
            {
                string action = "";
                switch (dr.RowState)
                {
                    case DataRowState.Added:
                        action = "Add";
                        break;
                    case DataRowState.Modified:
                        action = "Modify";
                        break;
                    // Deleted rows are skipped, since reading the current values of a deleted
                    // DataRow throws; removals go through DeleteMatterInvestment with its own
                    // DeleteDataSet.
                    case DataRowState.Deleted:
                        continue;
                    default:
                        continue;
                }
                StoredProcStatement sp = new StoredProcStatement("gsp_ma_cmi_Update");
                sp.Parameters.Add(new Parameter("p_action", action));
                sp.Parameters.Add(new Parameter("p_cmi_acct_nam", dr.cmi_acct_nam));
                sp.Parameters.Add(new Parameter("p_cmi_acct_no", dr.cmi_acct_no));
                // Nullable date columns are tested first because the typed getter throws on a null
                // value; a null goes to the procedure as DBNull.
                if (dr.Iscmi_act_dateNull())
                    sp.Parameters.Add(new Parameter("p_cmi_act_date", DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_cmi_act_date", dr.cmi_act_date));
                sp.Parameters.Add(new Parameter("p_cmi_act_usr", dr.cmi_act_usr));
                sp.Parameters.Add(new Parameter("p_cmi_bank", dr.cmi_bank));
                sp.Parameters.Add(new Parameter("p_cmi_date_inv", dr.cmi_date_inv));
                sp.Parameters.Add(new Parameter("p_cmi_details", dr.cmi_details));
                sp.Parameters.Add(new Parameter("p_cmi_id", dr.cmi_id));
                sp.Parameters.Add(new Parameter("p_cmi_int_rate", dr.cmi_int_rate));
                // A null other-investor value is sent as an empty string rather than as a database
                // null.
                sp.Parameters.Add(new Parameter("p_cmi_other_investor", dr.Iscmi_other_investorNull() ? "" : dr.cmi_other_investor));
                if (dr.Iscmi_mat_dateNull())
                    sp.Parameters.Add(new Parameter("p_cmi_mat_date", DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_cmi_mat_date", dr.cmi_mat_date));
                sp.Parameters.Add(new Parameter("p_cmi_matter", dr.cmi_matter));
                // Input/output: the row's current cmi_min goes in, and the procedure's value is
                // read back after execution.
                sp.Parameters.Add(new Parameter("p_cmi_min", dr.cmi_min, ParameterDirection.InputOutput));
                sp.Parameters.Add(new Parameter("p_cmi_person", dr.cmi_person));
                sp.Parameters.Add(new Parameter("p_cmi_tax_no", dr.cmi_tax_no));
                sp.Parameters.Add(new Parameter("p_cmi_tax_no2", dr.cmi_tax_no2));
                sp.Parameters.Add(new Parameter("p_cmi_type", dr.cmi_type));
                sp.Parameters.Add(new Parameter("p_cmi_pay_type", dr.cmi_pay_type));
                sp.Parameters.Add(new Parameter("p_cmi_pay_acc_no", dr.cmi_pay_acc_no));
                sp.Parameters.Add(new Parameter("p_cmi_pay_acc_nam", dr.cmi_pay_acc_nam));

                IDbCommand cmd = sp.Command;
                cmd.Transaction = trans;
                cmd.Connection = trans.Connection;
                SqlManager.ExecuteNonQuery(cmd);
                // This is overwritten on each row, so only the last row's value survives; the int
                // cast expects the procedure to return an integer and not DBNull.
                investmentNo = (int)((IDataParameter)cmd.Parameters["@p_cmi_min"]).Value;
            }
            return investmentNo;
        }

        /// <summary>
        /// Deletes all rows of the DeleteDataSet in one transaction; any SystemException rolls it
        /// back and is rethrown as ServiceException.
        /// </summary>
        public void DeleteMatterInvestment(DeleteDataSet dds)
        {
            // Update dataset using sequential transaction
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
                DeleteMatterInvestment(dds, tran);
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
                throw new ServiceException("Delete investment", e);
            }
            finally
            {
                if (conn.State.Equals(System.Data.ConnectionState.Open))
                    conn.Close();
            }
            return;
        }

        /// <summary>
        /// One gsp_ma_cmi_Delete call per DeleteRow, carrying the id plus the acting user and date,
        /// all on the caller's transaction, so a failure partway leaves earlier deletes for the
        /// caller to roll back.
        /// </summary>
        internal void DeleteMatterInvestment(DeleteDataSet dds, IDbTransaction tran)
        {
            foreach (DeleteDataSet.DeleteRow r in dds.Delete.Rows)
            {
                StoredProcStatement sp = new StoredProcStatement("gsp_ma_cmi_Delete");
                sp.Parameters.Add(new Parameter("p_action", "Delete"));
                // An act_date equal to the date parsed from "01/01/01" is sent as a database null
                // instead of that date; DateTime.Parse with no format reads the string using the
                // current culture.
                if (r.act_date == DateTime.Parse("01/01/01"))
                {
                    sp.Parameters.Add(new Parameter("p_cmi_act_date", DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new Parameter("p_cmi_act_date", r.act_date));
                }
                sp.Parameters.Add(new Parameter("p_cmi_act_usr", r.act_user));
                sp.Parameters.Add(new Parameter("p_cmi_id", r.id));
                IDbCommand cmd = sp.Command;
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;
                SqlManager.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Reads one history record inside a short transaction that is committed straight after the
        /// read. The connection is created inside the try, so the finally checks it for null before
        /// closing.
        /// </summary>
        public InvestmentRegisterDataSet GetInvestmentHistoryRecord(int cmih_ID)
        {
            // Acquire a database connection
            IDbConnection conn = null;
            IDbTransaction tran = null;
            try
            {
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();
                InvestmentRegisterDataSet dsHistory = GetInvestmentHistoryRecord(cmih_ID, tran);
                tran.Commit();
                return dsHistory;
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
                throw new ServiceException("Get investment transaction error", e);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Same pattern as the investment read, against the History table: exactly one matching row
        /// or ServiceException.
        /// </summary>
        internal InvestmentRegisterDataSet GetInvestmentHistoryRecord(int cmih_ID, IDbTransaction tran)
        {
            InvestmentRegisterDataSet dsHistory = new InvestmentRegisterDataSet();
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cmih_GetInvestmentHistoryRecord");
            sp.Parameters.Add(new Parameter("p_cmih_ID", cmih_ID));
            IDbCommand cmd = sp.Command;
            cmd.Transaction = tran;
            cmd.Connection = tran.Connection;
            DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
            da.Fill(dsHistory.History);
            if (dsHistory.History.Rows.Count != 1)
                throw new ServiceException("Investment transaction record not found");
            return dsHistory;
        }

        /// <summary>
        /// Fills History from a prepared procedure on a fresh connection with no transaction; an
        /// empty result gives an empty table.
        /// </summary>
        private InvestmentRegisterDataSet ExecuteInvestmentHistorySearch(StoredProcStatement sp)
        {
            InvestmentRegisterDataSet ds = new InvestmentRegisterDataSet();
            // Acquire a database connection
            IDbConnection conn = SqlManager.CreateConnection(true);

            try
            {
                // Execute the investment integrator search stored procedure
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.History);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Investment history search error", e);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return ds;
        }

        /// <summary>
        /// History for one matter investment and a date; how the date narrows the rows is left to
        /// the procedure.
        /// </summary>
        public InvestmentRegisterDataSet GetInvestmentHistory(int Matter, int MatterInvestmentNo, DateTime Date)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cmih_GetInvestmentHistory");
            sp.Parameters.Add(new Parameter("p_cmih_matter", Matter));
            sp.Parameters.Add(new Parameter("p_cmih_min", MatterInvestmentNo));
            sp.Parameters.Add(new Parameter("p_cmih_date", Date));
            return ExecuteInvestmentHistorySearch(sp);

        }

        #endregion

        #region Transit Register

        /// <summary>
        /// Wraps the single transit read in a transaction that is committed as soon as the read
        /// succeeds; on failure it is rolled back and ServiceException is thrown.
        /// </summary>
        public TransitRegDataSet GetTransitRegRecord(int cmt_id)
        {
            // Acquire a database connection
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
                TransitRegDataSet ds = GetTransitRegRecord(cmt_id, tran);
                tran.Commit();
                return ds;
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
                throw new ServiceException("Get transit error", e);
            }
            finally
            {
                if (conn.State.Equals(System.Data.ConnectionState.Open))
                    conn.Close();
            }
        }



        /// <summary>
        /// Loads one Transit_Reg row by id on the caller's transaction; zero or several rows raise
        /// ServiceException.
        /// </summary>
        internal TransitRegDataSet GetTransitRegRecord(int cmt_id, IDbTransaction tran)
        {
            TransitRegDataSet ds = new TransitRegDataSet();
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cmt_GetTransitRegRecord");
            sp.Parameters.Add(new Parameter("p_cmt_id", cmt_id));
            IDbCommand cmd = sp.Command;
            cmd.Transaction = tran;
            cmd.Connection = tran.Connection;
            DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
            da.Fill(ds.Transit_Reg);
            if (ds.Transit_Reg.Rows.Count != 1)
                throw new ServiceException("Transit record not found");
            return ds;
        }

        /// <summary>
        /// Builds one Added transit row with default values but does not save it; UpdateTransitReg
        /// later sends it as an "Add". A matterNo of 0 skips the matter lookup. Action must not be
        /// null, because Equals is called on it, and it only decides the date paid; cmt_action is
        /// always "Receipt".
        /// </summary>
        public TransitRegDataSet GetNewTransitReg(int matterNo, string Action)
        {
            MatterDataSet dsMatter = new MatterDataSet();
            if (!matterNo.Equals(0))
                dsMatter = GetMatterControl(matterNo);
            TransitRegDataSet ds = new TransitRegDataSet();
            TransitRegDataSet.Transit_RegRow dr = ds.Transit_Reg.NewTransit_RegRow();
            dr.cmt_act_date = DateTime.Now;
            dr.cmt_act_usr = "";
            dr.cmt_action = "Receipt";
            dr.cmt_audit_no = 0;
            // Date paid starts null and is set to today only when Action is exactly "RECEIPT AND
            // FORWARD", compared with case.
            dr.Setcmt_date_pdNull();
            if (Action.Equals("RECEIPT AND FORWARD"))
                dr.cmt_date_pd = DateTime.Today;
            dr.cmt_date_rec = DateTime.Today;
            dr.cmt_details = "";
            dr.cmt_drawer = "";
            dr.cmt_amount = 0;
            dr.cmt_from = "";
            dr.cmt_id = 0;
            dr.cmt_matter = matterNo;
            dr.cmt_media = "B";
            dr.cmt_min_f = 0;
            dr.cmt_min_r = 0;
            dr.cmt_reference = "";
            // The number is one past the matter control's cmac_no_inx: a value of 12 gives 13, and
            // matter 0 gives 1. For a non-zero matter, GetMatterControl must return at least one
            // MatterControl row, or the [0] index throws. Nothing here writes the new number back
            // to the matter control.
            if (matterNo.Equals(0))
                dr.cmt_mrn = 1;
            else
                dr.cmt_mrn = dsMatter.MatterControl[0].cmac_no_inx + 1;
            
            dr.cmt_paid_to = "";
            ds.Transit_Reg.Rows.Add(dr);
            return ds;
        }

        /// <summary>
        /// Shared by the three transit searches: fills Transit_Reg from a prepared procedure on a
        /// fresh connection with no transaction. A failure while creating the connection happens
        /// before the try and is not wrapped.
        /// </summary>
        private TransitRegDataSet ExecuteTransitRegSearch(StoredProcStatement sp)
        {
            TransitRegDataSet ds = new TransitRegDataSet();

            // Acquire a database connection
            IDbConnection conn = SqlManager.CreateConnection(true);

            try
            {
                // Execute the TransitReg integrator search stored procedure
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Transit_Reg);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Transit search error", e);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return ds;
        }

        /// <summary>
        /// MaxRecords is passed straight to the procedure, which decides how it limits the result.
        /// </summary>
        public TransitRegDataSet SearchTransitRegByMatterNo(int matterNo, int MaxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cmt_SearchByMatterNo");
            sp.Parameters.Add(new Parameter("p_cmt_matter", matterNo));
            sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));
            return ExecuteTransitRegSearch(sp);
        }

        /// <summary>
        /// Searches by received-date range; whether the bounds are inclusive is up to the
        /// procedure.
        /// </summary>
        public TransitRegDataSet SearchTransitDateReceived(DateTime From, DateTime To, int MaxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cmt_SearchByDateRange");
            sp.Parameters.Add(new Parameter("p_date_from", From));
            sp.Parameters.Add(new Parameter("p_date_to", To));
            sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));
            return ExecuteTransitRegSearch(sp);
        }

        /// <summary>
        /// Finds transit rows the procedure treats as not yet forwarded, up to MaxRecords.
        /// </summary>
        public TransitRegDataSet SearchTransitUnforwarded(int MaxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cmt_SearchByUnforwarded");
            sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));
            return ExecuteTransitRegSearch(sp);
        }

        /// <summary>
        /// Saves the transit dataset in one transaction, rolling back and rethrowing as
        /// ServiceException on any SystemException.
        /// </summary>
        public void UpdateTransitReg(TransitRegDataSet dsTransitReg)
        {
            // Update dataset using sequential transaction
            IDbConnection conn = null;
            IDbTransaction tran = null;
            try
            {
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();
                UpdateTransitReg(dsTransitReg, tran);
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
                throw new ServiceException("Unable to add/update transit register", e);
            }
            finally
            {
                if (conn.State.Equals(System.Data.ConnectionState.Open))
                    conn.Close();
            }
        }

        /// <summary>
        /// One gsp_ma_cmt_Update call per row, in table order, on the caller's transaction; deleted
        /// rows are skipped because their current values cannot be read.
        /// </summary>
        internal void UpdateTransitReg(TransitRegDataSet dsTransitReg, IDbTransaction trans)
        {
            foreach (TransitRegDataSet.Transit_RegRow dr in dsTransitReg.Transit_Reg.Rows)
            {
                string action = "";
                switch (dr.RowState)
                {
                    case DataRowState.Added:
                        // Added rows get the action date stamped with the current time just before
                        // sending, replacing the default set by GetNewTransitReg; the stamp is
                        // also written into the caller's dataset. Modified rows keep their
                        // existing date.
                        dr.cmt_act_date = DateTime.Now;
                        action = "Add";
                        break;
                    case DataRowState.Modified:
                        action = "Modify";
                        break;
                    case DataRowState.Deleted:
                        continue;
                        
                }
                
                StoredProcStatement sp = new StoredProcStatement("gsp_ma_cmt_Update");
                sp.Parameters.Add(new Parameter("p_action", action));
                sp.Parameters.Add(new Parameter("p_cmt_act_date", dr.cmt_act_date));
                sp.Parameters.Add(new Parameter("p_cmt_act_usr", dr.cmt_act_usr));
                sp.Parameters.Add(new Parameter("p_cmt_action", dr.cmt_action));
                sp.Parameters.Add(new Parameter("p_cmt_amount", dr.cmt_amount));
                sp.Parameters.Add(new Parameter("p_cmt_audit_no", dr.cmt_audit_no));
                // A null date paid, as left by GetNewTransitReg unless the action was receipt and
                // forward, is sent as DBNull.
                if (dr.Iscmt_date_pdNull())
                    sp.Parameters.Add(new Parameter("p_cmt_date_pd", DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_cmt_date_pd", dr.cmt_date_pd));
                sp.Parameters.Add(new Parameter("p_cmt_date_rec", dr.cmt_date_rec));
                sp.Parameters.Add(new Parameter("p_cmt_details", dr.cmt_details));
                sp.Parameters.Add(new Parameter("p_cmt_drawer", dr.cmt_drawer));
                sp.Parameters.Add(new Parameter("p_cmt_from", dr.cmt_from));
                sp.Parameters.Add(new Parameter("p_cmt_id", dr.cmt_id));
                sp.Parameters.Add(new Parameter("p_cmt_matter", dr.cmt_matter));
                sp.Parameters.Add(new Parameter("p_cmt_media", dr.cmt_media));
                sp.Parameters.Add(new Parameter("p_cmt_min_f", dr.cmt_min_f));
                sp.Parameters.Add(new Parameter("p_cmt_min_r", dr.cmt_min_r));
                sp.Parameters.Add(new Parameter("p_cmt_mrn", dr.cmt_mrn));
                sp.Parameters.Add(new Parameter("p_cmt_paid_to", dr.cmt_paid_to));
                sp.Parameters.Add(new Parameter("p_cmt_reference", dr.cmt_reference));
                IDbCommand cmd = sp.Command;
                cmd.Transaction = trans;
                cmd.Connection = trans.Connection;
                SqlManager.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Passes the delete rows to the overload that takes a transaction, inside one transaction;
        /// it is committed on success, or rolled back with ServiceException thrown on any
        /// SystemException.
        /// </summary>
        public void DeleteTransitReg(DeleteDataSet dds)
        {
            // Update dataset using sequential transaction
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
                DeleteTransitReg(dds, tran);
                tran.Commit();
                return;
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
                throw new ServiceException("Delete transit register", e);
            }
            finally
            {
                if (conn.State.Equals(System.Data.ConnectionState.Open))
                    conn.Close();
            }
        }
        #endregion

    }
}
