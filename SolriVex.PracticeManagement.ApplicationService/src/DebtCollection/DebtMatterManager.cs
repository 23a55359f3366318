/*
 * Reads and writes debt collection matters through stored procedures, passing data in
 * DebtHistoryDataSet typed DataSets and, for statements, a FormsDataSet. New builds an unsaved
 * default DebtMatter row whose matter number comes from MatterManager. Update sends the first
 * DebtMatter row to srvcm_cmdebt with the caller's action and returns the matter number the
 * procedure hands back. GetDebtHistory fills both tables of a DebtHistoryDataSet, and
 * AddHistoryTransaction writes the first DebtHistory row as a new transaction. Each database
 * method makes its own connection, closes it in a finally block and rewraps SystemException
 * failures as ServiceException, so no state is shared between calls.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using NLog;


namespace SolriVex.PracticeManagement.ApplicationService.DebtCollection
{
    /// <summary>
    /// Class handles DebtMatterManager services.
    /// </summary>
    public class DebtMatterManager : MarshalByRefObject
    {
        /// <summary>
        /// Returns a DebtHistory typed DataSet whose DebtMatter table contains one row filled with default values.
        /// </summary>
        public DebtHistoryDataSet New(string clientNo)
        {
            // Only SystemException is caught, so an exception that does not derive from it reaches
            // the caller as it is, without the ServiceException wrapper.
            try
            {
                DebtHistoryDataSet mds = new DebtHistoryDataSet();

                // NewDebtMatterRow creates a detached row with the table's schema, and the row
                // joins the table only when AddDebtMatterRow runs below.
                DebtHistoryDataSet.DebtMatterRow dr = mds.DebtMatter.NewDebtMatterRow();

                // The matter number is copied from the first Matters row that GetMatter returns.
                // If that table is empty, the index throws IndexOutOfRangeException, which is
                // wrapped as a ServiceException.
                MatterDataSet next = new ApplicationService.Matter.MatterManager().GetMatter();
                dr.cma_matter = next.Matters[0].cma_matter;
                dr.cma_desc = "";
                // clientNo is stored as given, with no checks.
                dr.cma_client = clientNo;
                // DateTime.Now keeps the time of day, so the debt date carries the creation time
                // rather than midnight.
                dr.cma_dd_date = DateTime.Now;
                // The notice date starts equal to the debt date, which is the current time.
                dr.cma_dd_notice_date = dr.cma_dd_date;
                dr.cma_est_fee = 0;
                dr.cma_chg_type = "";
                dr.cma_work_typ = "";
                dr.cma_orig_deb = 0;
                dr.cma_commission = 0;
                dr.cma_install_amt = 0;
                dr.cma_dd_repayments = 0;
                dr.cma_dd_payment_remarks = "";
                dr.cma_client_ref = "";
                dr.cma_status = "";
                dr.cma_master = 0;
                // New matters default to method of payment "I". Every other text field starts
                // empty and every amount starts at zero.
                dr.cma_dd_mop = "I";
                dr.cma_dd_int_type = "";
                dr.cma_dd_freq = "";
                dr.cmac_os_deb = 0;
                dr.cmac_os_interest = 0;
                // Debtor_Id starts empty, and Update sends it unchanged as p_debtor_no.
                dr.Debtor_Id = "";
                dr.Debtor_Name = "";
                dr.Legal_Debt = 0;

                // Adding the row gives it RowState Added. cma_dd_last_pay_date is never set here,
                // so Update's null check on that column decides what is sent for it.
                mds.DebtMatter.AddDebtMatterRow(dr);

                return mds;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Failed to create new DebtHistoryDataSet", e);
            }
        }

        /// <summary>
        /// Returns debt data for the given matter.
        /// </summary>
        public DebtHistoryDataSet GetDebtHistory(int matterNumber)
        {
            // Both fills go into this one instance, which is returned with its DebtHistory and
            // DebtMatter tables filled.
            DebtHistoryDataSet ds = new DebtHistoryDataSet();

            // The connection is created outside the try, so a failure here is not wrapped as
            // ServiceException.
            IDbConnection conn = SqlManager.CreateConnection(true);
            try
            {
                // fetch details
                StoredProcStatement sp = new StoredProcStatement("usp_ma_mdh_GetDetails");
                // Both calls use the same procedure and matter number, and only p_flag selects
                // which result comes back.
                sp.Parameters.Add(new Parameter("p_matter", matterNumber));
                // A flag of 1 returns the history rows for the DebtHistory table.
                sp.Parameters.Add(new Parameter("p_flag", 1));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
                // Fill appends rows, so an unknown matter leaves the table empty instead of
                // throwing.
                adapter.Fill(ds.DebtHistory);

                // fetch debt data
                sp = new StoredProcStatement("usp_ma_mdh_GetDetails");
                sp.Parameters.Add(new Parameter("p_matter", matterNumber));
                // A flag of 0 returns the matter's debt details for the DebtMatter table.
                sp.Parameters.Add(new Parameter("p_flag", 0));

                cmd = sp.Command;
                cmd.Connection = conn;

                adapter = SqlManager.CreateDataAdapter(cmd);
                // Both commands run on the one connection, which the finally block closes only
                // after the second fill.
                adapter.Fill(ds.DebtMatter);

                return ds;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Failed to retrieve debt history", e);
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
        /// Adds a transaction to a matter debt history
        /// </summary>
        public void AddHistoryTransaction(DebtHistoryDataSet dataSet, string actionUser)
        {
            // A null DataSet or an empty DebtHistory table makes the method return without
            // touching the database or reporting anything.
            if (dataSet != null && dataSet.DebtHistory.Count > 0)
            {
                IDbConnection conn = SqlManager.CreateConnection(true);
                try
                {
                    // Only the first row is written, and any further rows in DebtHistory are
                    // ignored.
                    DebtHistoryDataSet.DebtHistoryRow row = dataSet.DebtHistory[0];

                    StoredProcStatement sp = new StoredProcStatement("gsp_ma_mdh_Update");
                    sp.Parameters.Add(new Parameter("p_action", "Add"));
                    // The action date and the new id come back as output parameters but are not
                    // read back into the row.
                    sp.Parameters.Add(new Parameter("p_mdh_act_date", DBNull.Value, ParameterDirection.Output, DbType.DateTime));
                    // The user comes from the argument, not from the row.
                    sp.Parameters.Add(new Parameter("p_mdh_act_user", actionUser));
                    sp.Parameters.Add(new Parameter("p_mdh_amount", row.mdh_amount));
                    sp.Parameters.Add(new Parameter("p_mdh_audit_no", row.mdh_audit_no));
                    sp.Parameters.Add(new Parameter("p_mdh_collection_fees", row.mdh_collection_fees));
                    sp.Parameters.Add(new Parameter("p_mdh_date", row.mdh_date));
                    sp.Parameters.Add(new Parameter("p_mdh_details", row.mdh_details));
                    // The row's current id is sent as the starting value of this output parameter.
                    sp.Parameters.Add(new Parameter("p_mdh_id", row.mdh_id, ParameterDirection.Output));
                    sp.Parameters.Add(new Parameter("p_mdh_matter", row.mdh_matter));
                    sp.Parameters.Add(new Parameter("p_mdh_pno", row.mdh_pno));
                    sp.Parameters.Add(new Parameter("p_mdh_ref_no", row.mdh_ref_no));
                    sp.Parameters.Add(new Parameter("p_mdh_type", row.mdh_type));
                    sp.Parameters.Add(new Parameter("p_mdh_ybd", row.mdh_ybd));
                    IDbCommand cmd = sp.Command;
                    cmd.Connection = conn;

                    SqlManager.ExecuteNonQuery(cmd);
                }
                catch (SystemException e)
                {
                    throw new ServiceException("Failed to add debt history transaction", e);
                }
                finally
                {
                    if (conn != null)
                    {
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Sends the first DebtMatter row to srvcm_cmdebt with the given action. It returns the
        /// matter number the procedure reports, or 0 when there is no row or the procedure returns
        /// DBNull.
        /// </summary>
        public int Update(DebtHistoryDataSet dataSet, string action, string actionUser)
        {
            int matterNo = 0;

            // With no row there is no database call, and the method returns the initial 0.
            if (dataSet != null && dataSet.DebtMatter.Count > 0)
            {
                IDbConnection conn = SqlManager.CreateConnection(true);
                try
                {
                    // As in AddHistoryTransaction, only the first row is sent.
                    DebtHistoryDataSet.DebtMatterRow row = dataSet.DebtMatter[0];

                    StoredProcStatement sp = new StoredProcStatement("srvcm_cmdebt");
                    // The action string is passed through unchanged, and this method does not
                    // check it.
                    sp.Parameters.Add(new Parameter("p_action", action));
                    sp.Parameters.Add(new Parameter("p_client_no", row.cma_client));
                    sp.Parameters.Add(new Parameter("p_debtor_no", row.Debtor_Id));
                    // InputOutput sends the row's current matter number and receives the
                    // procedure's value back. The row itself is not updated with that value, and
                    // only the return value carries it.
                    sp.Parameters.Add(new Parameter("p_matter", row.cma_matter, ParameterDirection.InputOutput));
                    sp.Parameters.Add(new Parameter("p_matter_re", row.cma_desc));
                    sp.Parameters.Add(new Parameter("p_work_type", row.cma_work_typ));
                    sp.Parameters.Add(new Parameter("p_client_ref", row.cma_client_ref));
                    sp.Parameters.Add(new Parameter("p_dd_date", row.cma_dd_date));
                    // The amount sent is the outstanding debt, cmac_os_deb, not the original debt.
                    sp.Parameters.Add(new Parameter("p_amount", row.cmac_os_deb));
                    sp.Parameters.Add(new Parameter("p_chg_type", row.cma_chg_type));
                    sp.Parameters.Add(new Parameter("p_est_fee", row.cma_est_fee));
                    sp.Parameters.Add(new Parameter("p_commission", row.cma_commission));
                    sp.Parameters.Add(new Parameter("p_dd_int_type", row.cma_dd_int_type));
                    sp.Parameters.Add(new Parameter("p_dd_mop", row.cma_dd_mop));
                    sp.Parameters.Add(new Parameter("p_orig_deb", row.cma_orig_deb));
                    sp.Parameters.Add(new Parameter("p_dd_payment_remarks", row.cma_dd_payment_remarks));
                    // Null dates have to be checked through the typed Is...Null methods, because
                    // reading a null column from a typed row throws. DBNull is sent in their
                    // place.
                    if (row.Iscma_dd_notice_dateNull())
                    {
                        sp.Parameters.Add(new Parameter("p_dd_notice_date", DBNull.Value));
                    }
                    else
                    {
                        sp.Parameters.Add(new Parameter("p_dd_notice_date", row.cma_dd_notice_date));
                    }
                    sp.Parameters.Add(new Parameter("p_dd_freq", row.cma_dd_freq));
                    if (row.Iscma_dd_last_pay_dateNull())
                    {
                        sp.Parameters.Add(new Parameter("p_dd_last_pay_date", DBNull.Value));
                    }
                    else
                    {
                        sp.Parameters.Add(new Parameter("p_dd_last_pay_date", row.cma_dd_last_pay_date));
                    }
                    sp.Parameters.Add(new Parameter("p_dd_repayments", row.cma_dd_repayments));
                    sp.Parameters.Add(new Parameter("p_install_amt", row.cma_install_amt));
                    sp.Parameters.Add(new Parameter("p_login_user", actionUser));

                    IDbCommand cmd = sp.Command;
                    cmd.Connection = conn;

                    // The output parameter is read back once this call returns.
                    SqlManager.ExecuteNonQuery(cmd);

                    // The parameter is read under its "@"-prefixed name, though it was added as
                    // p_matter. For example, a returned value of 5120 gives matterNo 5120, and
                    // DBNull gives 0.
                    IDataParameter outParam = (IDataParameter)cmd.Parameters["@p_matter"];
                    // The value is parsed from its string form, so any numeric type the provider
                    // returns converts to int.
                    matterNo = outParam.Value.Equals(DBNull.Value) ? 0 : int.Parse(outParam.Value.ToString());
                }
                catch (SystemException e)
                {
                    throw new ServiceException("Failed to update debt matter", e);
                }
                finally
                {
                    if (conn != null)
                    {
                        conn.Close();
                    }
                }
            }
            // The method reaches this point with 0 when the DataSet was null or empty. A failure
            // after the connection was created throws instead of returning.
            return matterNo;
        }

        /// <summary>
        /// The action string is passed through unchanged to srvcm_suspend, and that string selects
        /// between suspending and resuming.
        /// </summary>
        public void SuspendDebt(int matterNumber, string action, string actionUser)
        {
            // The connection is created before the try, so a failure here is not rewrapped.
            IDbConnection conn = SqlManager.CreateConnection(true);
            try
            {
                StoredProcStatement sp = new StoredProcStatement("srvcm_suspend");
                sp.Parameters.Add(new Parameter("p_action", action));
                sp.Parameters.Add(new Parameter("p_matter", matterNumber));
                sp.Parameters.Add(new Parameter("p_login_user", actionUser));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                // Nothing is returned, and a failure is reported only through the wrapped
                // exception.
                SqlManager.ExecuteNonQuery(cmd);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Failed to suspend/unsuspend debt matter", e);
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
        /// Retrieves statement details.
        /// </summary>
        /// <param name="matterNumber">The matter reference.</param>
        public FormsDataSet GetStatementDetails(int matterNumber, string option, string message)
        {
            // Here the connection is created inside the try, so a failure to create it is also
            // rewrapped as ServiceException. The null check in finally covers that case.
            IDbConnection conn = null;
            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("srvcm_cmpdcs");
                // This procedure takes "w_"-prefixed parameter names, and option and message are
                // passed as given.
                sp.Parameters.Add(new Parameter("w_matter", matterNumber));
                sp.Parameters.Add(new Parameter("w_option", option));
                sp.Parameters.Add(new Parameter("w_message", message));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                FormsDataSet ds = new FormsDataSet();

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
                // Rows from the procedure go into FormData. If the procedure returns no rows, the
                // table is left empty and no exception is thrown.
                adapter.Fill(ds.FormData);

                return ds;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to obtain the statement", e);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

    }
}
