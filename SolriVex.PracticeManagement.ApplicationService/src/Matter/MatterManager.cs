/*
 * Loads, creates, updates, re-opens and deletes matter records by calling stored procedures and
 * filling MatterDataSet tables, wrapping any SystemException in a ServiceException with a short
 * message. Public methods each open their own connection and close it in finally, and the write
 * paths run inside one transaction that is committed on success and rolled back on failure.
 * Internal overloads take the caller's IDbTransaction and use its connection, so several updates
 * and deletes can share one commit. UpdateMatter sends each row by its RowState: added and
 * modified rows go to one update procedure, and deleted rows go to DeleteMatter.
 */
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.General;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.DataSets.DefaultValuesExtensions;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SolriVex.Models.Matter;

namespace SolriVex.PracticeManagement.ApplicationService.Matter
{
    public partial class MatterManager : MarshalByRefObject
    {
        /// <summary>
        /// Builds an in-memory matter that is not yet saved: one new row with its defaults applied.
        /// Because AddMattersRow leaves the row in the Added state, passing this dataset to
        /// UpdateMatter later takes the "Add" path.
        /// </summary>
        public MatterDataSet GetMatter()
        {
            MatterDataSet ds = new MatterDataSet();
            MatterDataSet.MattersRow dr = ds.Matters.NewMattersRow();
            dr.SetDefaults();
            ds.Matters.AddMattersRow(dr);
            return ds;
        }

        #region GetMatter(int matterNo)

        /// <summary>
        /// Find a specific Matter by supplying its key column
        /// </summary>
        public MatterDataSet GetMatter(int matterNo)
        {
            // The connection is closed in finally whether Fill succeeds or throws, so callers get
            // back a dataset that is detached from the database.
            IDbConnection conn = SqlManager.CreateConnection(true);
            MatterDataSet mds = new MatterDataSet();
            try
            {
                StoredProcStatement stmt = new StoredProcStatement("usp_ma_cma_GetMatter");
                stmt.Parameters.Add(new Parameter("p_cma_matter", matterNo));

                IDbCommand cmd = stmt.Command;
                cmd.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                // A matter number with no match leaves Matters empty rather than throwing, and
                // IsMatterOpen depends on that empty result.
                da.Fill(mds.Matters);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve matter", e);
            }
            finally
            {
                if (conn != null) conn.Close();
            }
            return mds;
        }

        /// <summary>
        /// Both out values come from the first row of the first result set. If the procedure
        /// returns no rows, Rows[0] throws IndexOutOfRangeException, which is a SystemException and
        /// so surfaces as a ServiceException.
        /// </summary>
        public void GetMatterDescAndEntity(int matterNo, out string matterDesc, out string clientName)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            try
            {
                StoredProcStatement stmt = new StoredProcStatement("usp_ma_cma_GetMatterAndEntity");
                stmt.Parameters.Add(new Parameter("p_cma_matter", matterNo));

                IDbCommand cmd = stmt.Command;
                cmd.Connection = conn;
                DataSet ds = new DataSet();
                DataTable dt = new DataTable();

                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds, "results");
                dt = ds.Tables["results"];
                DataRow dr = dt.Rows[0];
                matterDesc = dr["cma_desc"].ToString();
                clientName = dr["cm_init_name"].ToString();

            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve matter", e);
            }
            finally
            {
                if (conn != null) conn.Close();
            }
        }

        /// <summary>
        /// Returns the single scalar from the procedure as text. The result is an empty string when
        /// the call returns null, and also when it returns DBNull, because DBNull.Value.ToString()
        /// is empty.
        /// </summary>
        public string GetWTaxParty(int matterNo)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            string wTaxParty = "";
            try
            {
                StoredProcStatement stmt = new StoredProcStatement("usp_ma_GetWTaxParty");
                stmt.Parameters.Add(new Parameter("p_matter_id", matterNo));

                IDbCommand cmd = stmt.Command;
                cmd.Connection = conn;

                object obj = SqlManager.ExecuteScalar(cmd);
                if (obj != null)
                {
                    wTaxParty = obj.ToString();
                }
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve Withholding Tax Party for Matter", e);
            }
            finally
            {
                if (conn != null) conn.Close();
            }
            return wTaxParty;
        }

        /// <summary>
        /// Same scalar pattern as GetWTaxParty, keyed by the ADI code rather than a matter number.
        /// A missing result gives an empty string, not null.
        /// </summary>
        public string GetAdiDefaultPaymentMethod(string ADI)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            string ADIDefaultPayMethod = "";
            try
            {
                StoredProcStatement stmt = new StoredProcStatement("usp_ma_cma_GetAdiDefaultDepositCode");
                stmt.Parameters.Add(new Parameter("ADI", ADI));

                IDbCommand cmd = stmt.Command;
                cmd.Connection = conn;

                object obj = SqlManager.ExecuteScalar(cmd);
                if (obj != null)
                {
                    ADIDefaultPayMethod = obj.ToString();
                }
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve Default Payment Method for Approved Deposit Institute", e);
            }
            finally
            {
                if (conn != null) conn.Close();
            }
            return ADIDefaultPayMethod;
        }

        /// <summary>
        /// Security-aware lookup. Along with the rows, the procedure writes the output parameter
        /// p_found, and foundMatter is true only when it reads exactly "Y".
        /// </summary>
        public MatterDataSet GetMatter(int matterNo, string secLevels, string actUser, out bool foundMatter)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            MatterDataSet mds = new MatterDataSet();
            foundMatter = false;

            try
            {
                StoredProcStatement stmt = new StoredProcStatement("usp_mw_GetMatter");
                stmt.Parameters.Add(new Parameter("p_cma_matter", matterNo));
                stmt.Parameters.Add(new Parameter("p_sec_levels", secLevels));
                stmt.Parameters.Add(new Parameter("p_act_user", actUser));
                // The output parameter is declared as a string, with an empty starting value, so
                // the procedure can write its flag into it.
                stmt.Parameters.Add(new Parameter("p_found", string.Empty) { Type = DbType.String, Direction = ParameterDirection.Output });

                IDbCommand cmd = stmt.Command;
                cmd.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(mds.Matters);

                // The value is read back under the "@"-prefixed name after Fill has run, and the
                // cast assumes a SqlClient command. foundMatter stays false if the procedure
                // leaves the value anything other than "Y".
                foundMatter = ((System.Data.SqlClient.SqlParameter)(cmd.Parameters["@p_found"])).Value.ToString() == "Y";
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve matter", e);
            }
            finally
            {
                if (conn != null) conn.Close();
            }
            return mds;
        }
        #endregion

        #region GetMatter(int matterNo, string matterDefault)
        /// <summary>
        /// Creates a new, unsaved matter preset from a named default set. The procedure returns the
        /// defaults as one scalar string for the code matterDefault, and SetDefaultValues applies
        /// it to a fresh row from GetMatter().
        /// </summary>
        public MatterDataSet GetMatter(int matterNo, string matterDefault)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);

            try
            {
                StoredProcStatement stmt = new StoredProcStatement("usp_ma_cma_GetDefaultValues");
                stmt.Parameters.Add(new Parameter("p_par_code", matterDefault));

                IDbCommand cmd = stmt.Command;
                cmd.Connection = conn;
                // If the procedure returns no value, ToString on null throws
                // NullReferenceException, and the catch below reports it as a ServiceException.
                string values = SqlManager.ExecuteScalar(cmd).ToString();

                MatterDataSet mds = GetMatter();
                SetDefaultValues(values, mds.Matters[0]);
                // The matter number is set after the defaults are applied, so a number held in the
                // default string cannot override it. The row stays in the Added state.
                mds.Matters[0].cma_matter = matterNo;
                return mds;

            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve default values", e);
            }
            finally
            {
                // Unlike most methods here, finally closes the connection only when it is open.
                if (conn.State.Equals(System.Data.ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }
        #endregion

        #region GetClientMatterDescription
        /// <summary>
        /// Returns one display string for the matter, filtered by the caller's security levels and
        /// user. The concatenate flag is passed straight to the procedure as p_concat_flag.
        /// </summary>
        public string GetClientMatterDescription(int matterNo, bool concatenate, string secLevels, string actUser)
        {
            IDbConnection conn = null;
            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement stmt = new StoredProcStatement("usp_ma_cma_GetClientMatterDesc");
                stmt.Parameters.Add(new Parameter("p_cma_matter", matterNo));
                stmt.Parameters.Add(new Parameter("p_concat_flag", concatenate));
                stmt.Parameters.Add(new Parameter("p_sec_levels", secLevels));
                stmt.Parameters.Add(new Parameter("p_act_user", actUser));


                IDbCommand cmd = stmt.Command;
                cmd.Connection = conn;
                object value = SqlManager.ExecuteScalar(cmd);
                string s = null;
                // A DBNull result, or null when the procedure returns no rows, stays null, and
                // GetMatterDescriptionList relies on that to skip the matter.
                if (value != null && value != System.DBNull.Value)
                {
                    s = value.ToString();
                }
                return s;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve matter description", e);
            }
            finally
            {
                if (conn != null) conn.Close();
            }
        }

        /// <summary>
        /// Makes one database round trip per matter number, using the concatenated form. Matters
        /// with no description for this user are left out, so the list can be shorter than the
        /// input. For example, the input [5, 7, 9] where 7 has no description gives two records.
        /// </summary>
        public List<MatterDescription> GetMatterDescriptionList(IEnumerable<int> matterList, string secLevels, string user)
        {
            List<MatterDescription> DescriptionRecords = new List<MatterDescription>();

            foreach (int matterno in matterList)
            {
                string description = GetClientMatterDescription(matterno, true, secLevels, user);
                if (description != null)
                {
                    DescriptionRecords.Add(new MatterDescription() { MatterNo = matterno, Description = description });
                }
            }
            return DescriptionRecords;
        }
        #endregion

        #region IsMatterOpen
        /// <summary>
        /// A matter counts as open only when it exists and its close date (cma_date_cl) is null. An
        /// unknown matter number gives an empty table and so returns false.
        /// </summary>
        public bool IsMatterOpen(int matterNo)
        {
            bool isMatterOpen = false;
            try
            {
                MatterDataSet mds = GetMatter(matterNo);

                if (mds.Matters.Rows.Count > 0)
                {
                    if (mds.Matters[0].Iscma_date_clNull())
                    {
                        isMatterOpen = true;
                    }
                }
            }
            catch (System.Exception e)
            {
                throw new ServiceException("Unable to retrieve matter status details", e);
            }

            return isMatterOpen;
        }
        #endregion

        #region GetMattersByEntity
        /// <summary>
        /// Loads every open matter for one client entity inside the caller's transaction. The
        /// caller owns the connection and transaction and must commit or close them; this method
        /// does neither.
        /// </summary>
        internal MatterDataSet GetMattersByEntity(string entityNo, IDbTransaction tran)
        {
            StoredProcStatement stmt = new StoredProcStatement("usp_ma_cma_SearchAllOpenByEntity");
            stmt.Parameters.Add(new Parameter("p_cma_client", entityNo));

            IDbCommand cmd = stmt.Command;
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;

            MatterDataSet mds = new MatterDataSet();
            DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
            da.Fill(mds.Matters);
            return mds;
        }
        #endregion

        #region ReOpenMatter
        /// <summary>
        /// Runs one procedure with no result set inside its own transaction, and rolls back only if
        /// the transaction was actually started.
        /// </summary>
        public void ReOpenMatter(int matterNo, string actUser)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                StoredProcStatement stmt = new StoredProcStatement("srvcm_reopen_matter");
                stmt.Parameters.Add(new Parameter("p_cma_matter", matterNo));
                stmt.Parameters.Add(new Parameter("p_act_user", actUser));

                IDbCommand cmd = stmt.Command;

                // The transaction is begun on the connection after the statement is built, and the
                // command must be given both the connection and the transaction before it
                // executes.
                tran = conn.BeginTransaction();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                SqlManager.ExecuteNonQuery(cmd);

                tran.Commit();
            }
            catch (SystemException e)
            {
                if (tran != null) tran.Rollback();
                throw new ServiceException("Failed to re-open matter", e);
            }
            finally
            {
                if (conn != null) conn.Close();
            }
        }
        #endregion

        #region UpdateMatter
        /// <summary>
        /// Saves only the first row of ds.Matters, inside a single transaction, and returns the
        /// matter number that the procedure writes back.
        /// </summary>
        public int UpdateMatter(MatterDataSet ds, string actUser)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            int ret = 0;
            try
            {
                tran = conn.BeginTransaction();

                MatterDataSet.MattersRow dr = ds.Matters[0];
                ret = UpdateMatter(dr, actUser, tran);

                tran.Commit();
            }
            catch (SystemException e)
            {
                // Rollback is wrapped so a failure there is discarded and the original exception
                // is still the one reported.
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Failed to update matter", e);
            }
            finally
            {
                if (conn.State.Equals(System.Data.ConnectionState.Open))
                {
                    conn.Close();
                }
            }
            return ret;
        }

        /// <summary>
        /// Sends one row by its RowState. Added and Modified rows build one long parameter list for
        /// the update procedure and return the matter number written back. Deleted rows are removed
        /// through DeleteMatter. Unchanged and Detached rows are skipped and return 0. All work
        /// runs inside trans.
        /// </summary>
        internal int UpdateMatter(MatterDataSet.MattersRow dr, string actUser, IDbTransaction trans)
        {
            string action;
            switch (dr.RowState)
            {
                case DataRowState.Added:
                    action = "Add";
                    break;
                case DataRowState.Modified:
                    action = "Modify";
                    break;
                case DataRowState.Deleted:
                    // The row is marked Deleted, so its field values cannot be read as current
                    // values. RejectChanges restores them, which is why it runs before cma_matter
                    // and cma_act_date are read.
                    dr.RejectChanges();
                    // After RejectChanges the row is back in the Unchanged state with its original
                    // values, so cma_matter and cma_act_date identify the stored record and its
                    // last action date for the delete.
                    DeleteMatter(GeneralManager.GetDeleteDataSet(dr.cma_matter, dr.cma_act_date, actUser), trans);
                    return dr.cma_matter;
                default:
                    return 0;
            }

            StoredProcStatement stmt = new StoredProcStatement("gsp_ma_cma_Update");
            stmt.Parameters.Add(new Parameter("p_action", action));
            // Nullable columns are sent as DBNull.Value when the typed row reports them null.
            // Reading a typed accessor on a null column would throw StrongTypingException.
            if (dr.Iscma_account_toNull())
            {
                stmt.Parameters.Add(new Parameter("p_cma_account_to", DBNull.Value));
            }
            else
            {
                stmt.Parameters.Add(new Parameter("p_cma_account_to", dr.cma_account_to));
            }
            stmt.Parameters.Add(new Parameter("p_cma_act_date", dr.cma_act_date));
            stmt.Parameters.Add(new Parameter("p_cma_act_user", actUser));
            stmt.Parameters.Add(new Parameter("p_cma_alert_flag", dr.cma_alert_flag));
            stmt.Parameters.Add(new Parameter("p_cma_arch_no", dr.cma_arch_no));
            stmt.Parameters.Add(new Parameter("p_cma_bc_no", dr.cma_bc_no));
            if (dr.Iscma_bill_entityNull())
            {
                stmt.Parameters.Add(new Parameter("p_cma_bill_entity", DBNull.Value));
            }
            else
            {
                stmt.Parameters.Add(new Parameter("p_cma_bill_entity", dr.cma_bill_entity));
            }
            stmt.Parameters.Add(new Parameter("p_cma_bill_key", dr.cma_bill_key));
            stmt.Parameters.Add(new Parameter("p_cma_bill_type", dr.cma_bill_type));
            stmt.Parameters.Add(new Parameter("p_cma_calc_fid", dr.cma_calc_fid));
            stmt.Parameters.Add(new Parameter("p_cma_chg_type", dr.cma_chg_type));
            stmt.Parameters.Add(new Parameter("p_cma_client", dr.cma_client));
            stmt.Parameters.Add(new Parameter("p_cma_client_ref", dr.cma_client_ref));
            stmt.Parameters.Add(new Parameter("p_cma_client_web_access", dr.cma_client_web_access));
            stmt.Parameters.Add(new Parameter("p_cma_collection", dr.cma_collection));
            stmt.Parameters.Add(new Parameter("p_cma_commission", dr.cma_commission));
            if (dr.Iscma_contact_idNull())
            {
                stmt.Parameters.Add(new Parameter("p_cma_contact_id", DBNull.Value));
            }
            else
            {
                stmt.Parameters.Add(new Parameter("p_cma_contact_id", dr.cma_contact_id));
            }
            stmt.Parameters.Add(new Parameter("p_cma_contact_no", dr.cma_contact_no));
            if (dr.Iscma_date_clNull())
            {
                stmt.Parameters.Add(new Parameter("p_cma_date_cl", DBNull.Value));
            }
            else
            {
                stmt.Parameters.Add(new Parameter("p_cma_date_cl", dr.cma_date_cl));
            }

            if (dr.Iscma_date_opNull())
            {
                stmt.Parameters.Add(new Parameter("p_cma_date_op", DBNull.Value));
            }
            else
            {
                stmt.Parameters.Add(new Parameter("p_cma_date_op", dr.cma_date_op));
            }
            if (dr.Iscma_dd_dateNull())
            {
                stmt.Parameters.Add(new Parameter("p_cma_dd_date", DBNull.Value));
            }
            else
            {
                stmt.Parameters.Add(new Parameter("p_cma_dd_date", dr.cma_dd_date));
            }
            if (dr.Iscma_dd_last_pay_dateNull())
            {
                stmt.Parameters.Add(new Parameter("p_cma_dd_last_pay_date", DBNull.Value));
            }
            else
            {
                stmt.Parameters.Add(new Parameter("p_cma_dd_last_pay_date", dr.cma_dd_last_pay_date));
            }
            if (dr.Iscma_dd_notice_dateNull())
            {
                stmt.Parameters.Add(new Parameter("p_cma_dd_notice_date", DBNull.Value));
            }
            else
            {
                stmt.Parameters.Add(new Parameter("p_cma_dd_notice_date", dr.cma_dd_notice_date));
            }
            stmt.Parameters.Add(new Parameter("p_cma_dd_payment_remarks", dr.cma_dd_payment_remarks));
            stmt.Parameters.Add(new Parameter("p_cma_dd_repayments", dr.cma_dd_repayments));
            stmt.Parameters.Add(new Parameter("p_cma_deb_flag", dr.cma_deb_flag));
            stmt.Parameters.Add(new Parameter("p_cma_desc", dr.cma_desc));
            if (dr.Iscma_destroy_dateNull())
            {
                stmt.Parameters.Add(new Parameter("p_cma_destroy_date", DBNull.Value));
            }
            else
            {
                stmt.Parameters.Add(new Parameter("p_cma_destroy_date", dr.cma_destroy_date));
            }

            if (dr.Iscma_destroy_date_actualNull())
            {
                stmt.Parameters.Add(new Parameter("p_cma_destroy_date_actual", DBNull.Value));
            }
            else
            {
                stmt.Parameters.Add(new Parameter("p_cma_destroy_date_actual", dr.cma_destroy_date_actual));
            }
            stmt.Parameters.Add(new Parameter("p_cma_details7", dr.cma_details7));
            stmt.Parameters.Add(new Parameter("p_cma_disb_lim", dr.cma_disb_lim));
            if (dr.Iscma_est_bill_dateNull())
            {
                stmt.Parameters.Add(new Parameter("p_cma_est_bill_date", DBNull.Value));
            }
            else
            {
                stmt.Parameters.Add(new Parameter("p_cma_est_bill_date", dr.cma_est_bill_date));
            }
            stmt.Parameters.Add(new Parameter("p_cma_est_fee", dr.cma_est_fee));
            stmt.Parameters.Add(new Parameter("p_cma_ext_desc", dr.cma_ext_desc));
            stmt.Parameters.Add(new Parameter("p_cma_gst_exempt", dr.cma_gst_exempt));
            stmt.Parameters.Add(new Parameter("p_cma_install_amt", dr.cma_install_amt));
            if (dr.Iscma_int_dateNull())
            {
                stmt.Parameters.Add(new Parameter("p_cma_int_date", DBNull.Value));
            }
            else
            {
                stmt.Parameters.Add(new Parameter("p_cma_int_date", dr.cma_int_date));
            }
            if (dr.Iscma_limit_dateNull())
            {
                stmt.Parameters.Add(new Parameter("p_cma_limit_date", DBNull.Value));
            }
            else
            {
                stmt.Parameters.Add(new Parameter("p_cma_limit_date", dr.cma_limit_date));
            }
            stmt.Parameters.Add(new Parameter("p_cma_location", dr.cma_location));
            stmt.Parameters.Add(new Parameter("p_cma_master", dr.cma_master));
            // InputOutput lets the procedure return the matter number, which the code reads back
            // after execution, for example when a row is added.
            stmt.Parameters.Add(new Parameter("p_cma_matter", dr.cma_matter, ParameterDirection.InputOutput));
            stmt.Parameters.Add(new Parameter("p_cma_missing", dr.cma_missing));
            stmt.Parameters.Add(new Parameter("p_cma_mop", dr.cma_mop));
            stmt.Parameters.Add(new Parameter("p_cma_office", dr.cma_office));
            stmt.Parameters.Add(new Parameter("p_cma_op_ref", dr.cma_op_ref));
            stmt.Parameters.Add(new Parameter("p_cma_orig_deb", dr.cma_orig_deb));
            stmt.Parameters.Add(new Parameter("p_cma_partner", dr.cma_partner));
            stmt.Parameters.Add(new Parameter("p_cma_payment_remarks", dr.cma_payment_remarks));
            if (dr.Iscma_plan_dateNull())
            {
                stmt.Parameters.Add(new Parameter("p_cma_plan_date", DBNull.Value));
            }
            else
            {
                stmt.Parameters.Add(new Parameter("p_cma_plan_date", dr.cma_plan_date));
            }
            stmt.Parameters.Add(new Parameter("p_cma_ppl", dr.cma_ppl));
            stmt.Parameters.Add(new Parameter("p_cma_refer_by", dr.cma_refer_by));
            stmt.Parameters.Add(new Parameter("p_cma_refer_type", dr.cma_refer_type));
            if (dr.Iscma_review_dateNull())
            {
                stmt.Parameters.Add(new Parameter("p_cma_review_date", DBNull.Value));
            }
            else
            {
                stmt.Parameters.Add(new Parameter("p_cma_review_date", dr.cma_review_date));
            }
            stmt.Parameters.Add(new Parameter("p_cma_scale", dr.cma_scale));
            stmt.Parameters.Add(new Parameter("p_cma_sec_level", dr.cma_sec_level));
            stmt.Parameters.Add(new Parameter("p_cma_security", dr.cma_security));
            stmt.Parameters.Add(new Parameter("p_cma_security_details", dr.cma_security_details));
            stmt.Parameters.Add(new Parameter("p_cma_size", dr.cma_size));
            stmt.Parameters.Add(new Parameter("p_cma_status", dr.cma_status));
            stmt.Parameters.Add(new Parameter("p_cma_trf_matter", dr.cma_trf_matter));
            stmt.Parameters.Add(new Parameter("p_cma_trt_bank", dr.cma_trt_bank));
            stmt.Parameters.Add(new Parameter("p_cma_upfront_payment", dr.cma_upfront_payment));
            stmt.Parameters.Add(new Parameter("p_cma_wip_limit", dr.cma_wip_limit));
            stmt.Parameters.Add(new Parameter("p_cma_work_typ", dr.cma_work_typ));
            stmt.Parameters.Add(new Parameter("p_cma_dd_mop", dr.cma_dd_mop));
            stmt.Parameters.Add(new Parameter("p_cma_dd_int_type", dr.cma_dd_int_type));
            stmt.Parameters.Add(new Parameter("p_cma_dd_freq", dr.cma_dd_freq));
            // These six columns are not sent as DBNull when null. Instead they fall back to fixed
            // values: an empty string for text, 0 for the quantum, and "N" for the retain flag.
            stmt.Parameters.Add(new Parameter("p_cma_bill_freq", dr.Iscma_bill_freqNull() ? "" : dr.cma_bill_freq));
            stmt.Parameters.Add(new Parameter("p_cma_fee_basis", dr.Iscma_fee_basisNull() ? "" : dr.cma_fee_basis));
            stmt.Parameters.Add(new Parameter("p_cma_paralegal", dr.Iscma_paralegalNull() ? "" : dr.cma_paralegal));
            stmt.Parameters.Add(new Parameter("p_cma_quantum", dr.Iscma_quantumNull() ? 0 : dr.cma_quantum));
            stmt.Parameters.Add(new Parameter("p_cma_retain", dr.Iscma_retainNull() ? "N" : dr.cma_retain));
            stmt.Parameters.Add(new Parameter("p_cma_security_type", dr.Iscma_security_typeNull() ? "" : dr.cma_security_type));

            IDbCommand cmd = stmt.Command;

            cmd.Transaction = trans;
            cmd.Connection = trans.Connection;
            SqlManager.ExecuteNonQuery(cmd);
            // The output is read under the "@"-prefixed parameter name once ExecuteNonQuery has
            // returned.
            IDataParameter mnoParam = (IDataParameter)cmd.Parameters["@p_cma_matter"];

            int matterNo = 0;
            // TryParse leaves 0 when the text is not an integer. An output of "1234" returns 1234,
            // while a DBNull output turns into "" and returns 0.
            int.TryParse(mnoParam.Value.ToString(), out matterNo);

            return matterNo;
        }
        #endregion

        #region UpdateMatters

        /// <summary>
        /// Saves every row of ds.Matters in one transaction at ReadUncommitted isolation, so either
        /// all rows commit or none do. The return value is only the result for the last row. For
        /// example, rows in the states Modified and then Unchanged return 0.
        /// </summary>
        public int UpdateMatters(MatterDataSet ds, string actUser)
        {
            MatterDataSet.MattersDataTable dt = ds.Matters;

            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            int ret = 0;

            try
            {
                tran = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);

                foreach (MatterDataSet.MattersRow dr in dt)
                {
                    ret = UpdateMatter(dr, actUser, tran);
                }

                tran.Commit();
            }
            catch (SystemException e)
            {
                // tran is null only if BeginTransaction itself failed. A failing rollback is
                // swallowed so the original error is the one that gets wrapped.
                if (tran != null)
                {
                    try
                    {
                        tran.Rollback();
                    }
                    catch (SystemException) { }
                }
                throw new ServiceException("Unable to add/update matter", e);
            }
            finally
            {
                if (conn.State.Equals(System.Data.ConnectionState.Open))
                {
                    conn.Close();
                }
            }

            return ret;
        }
        #endregion

        #region DeleteMatter
        /// <summary>
        /// Deletes every row of the DeleteDataSet inside one new transaction, so a failure on any
        /// row rolls back the deletes that came before it.
        /// </summary>
        public void DeleteMatter(DeleteDataSet dds)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
                DeleteMatter(dds, tran);

                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Unable to delete matter", e);
            }
            finally
            {
                if (conn.State.Equals(System.Data.ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Calls the delete procedure once per row in dds.Delete, using each row's id, act_date and
        /// act_user. It runs inside the caller's transaction and does not commit or close anything,
        /// and an empty Delete table runs no commands.
        /// </summary>
        internal void DeleteMatter(DeleteDataSet dds, IDbTransaction trans)
        {
            foreach (DeleteDataSet.DeleteRow dr in dds.Delete.Rows)
            {
                StoredProcStatement stmt = new StoredProcStatement("gsp_ma_cma_Delete");
                stmt.Parameters.Add(new Parameter("p_action", "Delete"));
                stmt.Parameters.Add(new Parameter("p_cma_act_date", dr.act_date));
                stmt.Parameters.Add(new Parameter("p_cma_act_user", dr.act_user));
                stmt.Parameters.Add(new Parameter("p_cma_matter", dr.id));
                IDbCommand cmd = stmt.Command;

                cmd.Transaction = trans;
                cmd.Connection = trans.Connection;
                SqlManager.ExecuteNonQuery(cmd);
            }
        }
        #endregion
    }
}
