/*
 * Loads, summarises and adjusts matter financial data. Most methods open their own connection from
 * SqlManager, run one stored procedure or query, and close the connection in a finally block, and
 * each one rethrows a SystemException as a ServiceException. GetMatterEventSummary and
 * ReCostSearch hand that work to SqlHelper.FillDataTable. ReCostApply is the only method that
 * writes several rows: inside one transaction it reverses each selected cost and saves a re-priced
 * copy of it, and it commits only after every id is done.
 */
using SolriVex.Common;
using SolriVex.Model.Matter;
using SolriVex.PracticeManagement.ApplicationService.Accounting;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sinks;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using Microsoft.SqlServer.Server;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using static SolriVex.PracticeManagement.DataSets.MatterDataSet;

namespace SolriVex.PracticeManagement.ApplicationService.Matter
{
    public partial class MatterManager : MarshalByRefObject
    {
        /// <summary>
        /// Sends the opening balances for one matter to srvsys_zzbfbal in a single call: work in
        /// progress, disbursements, debtors and trust, each with its own date. The year start date
        /// and the pno value go with them. The procedure parameters are bound by name, so they do
        /// not have to follow the order of the method arguments.
        /// </summary>
        public void BringForwardMatterBalances(
            DateTime ybd,
            int pno,
            string user,
            int matter,
            DateTime wipDate,
            decimal wipExGst,
            decimal wipGst,
            DateTime disDate,
            decimal disExGst,
            decimal disGst,
            DateTime debtorsDate,
            decimal debtorsFees,
            decimal debtorsDis,
            decimal debtorsGst,
            DateTime trustDate,
            decimal trustBalance
        )
        {
            // The connection is created before the try block, so a failure while opening it
            // reaches the caller as the original exception and is not wrapped in a
            // ServiceException.
            IDbConnection conn = SqlManager.CreateConnection(true);
            try
            {
                var statement = new StoredProcStatement("srvsys_zzbfbal");
                statement.Parameters.Add(new Parameter("w_ybd", ybd));
                statement.Parameters.Add(new Parameter("w_pno", pno));
                statement.Parameters.Add(new Parameter("w_login_user", user));
                statement.Parameters.Add(new Parameter("w_old_matter", ""));
                statement.Parameters.Add(new Parameter("w_cma_matter", matter));
                statement.Parameters.Add(new Parameter("w_wip_date", wipDate));
                statement.Parameters.Add(new Parameter("w_wip_ex", wipExGst));
                statement.Parameters.Add(new Parameter("w_wip_gst", wipGst));
                statement.Parameters.Add(new Parameter("w_dis_date", disDate));
                statement.Parameters.Add(new Parameter("w_dis_ex", disExGst));
                statement.Parameters.Add(new Parameter("w_dis_gst", disGst));
                statement.Parameters.Add(new Parameter("w_deb_date", debtorsDate));
                statement.Parameters.Add(new Parameter("w_deb_fees", debtorsFees));
                statement.Parameters.Add(new Parameter("w_deb_gst", debtorsGst));
                statement.Parameters.Add(new Parameter("w_deb_dis", debtorsDis));
                statement.Parameters.Add(new Parameter("w_tr_date", trustDate));
                statement.Parameters.Add(new Parameter("w_tr_bal", trustBalance));
                var command = statement.Command;
                command.Connection = conn;
                SqlManager.ExecuteNonQuery(command);
            }
            catch (SystemException se)
            {
                // Only SystemException is wrapped here, with the matter number added to the
                // message. Any other exception type passes through unchanged.
                throw new ServiceException("Unable to bring forward matter balances from Matter: " + matter.ToString(), se);

            }
            finally
            {
                // The connection is closed only if it is still open, so a connection that failed
                // or was already closed is left as it is.
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns the cma_office value of the matter as a string, or an empty string when the
        /// scalar result is null. A NULL column value comes back as DBNull, and DBNull.ToString
        /// also gives an empty string.
        /// </summary>
        public string GetWorkUnit(int matter)
        {
            IDbConnection conn = null;
            try
            {
                conn = SqlManager.CreateConnection(true);
                IDbCommand cmd = conn.CreateCommand();
                cmd.CommandText = string.Format(@"select cma_office from matter where cma_matter = @matter");
                SqlParameter p1 = new SqlParameter("matter", matter);
                cmd.Parameters.Add(p1);
                object result = SqlManager.ExecuteScalar(cmd);
                string w_work_unit = string.Empty;
                if (result != null)
                {
                    w_work_unit = result.ToString();
                }
                return w_work_unit;
            }
            catch (SystemException se)
            {
                throw new ServiceException("Get work unit failed", se);
            }
            finally
            {
                // conn is assigned inside the try block, so it is still null here if
                // CreateConnection threw. The null check covers that case.
                if (conn != null)
                {
                    conn.Close();
                }
            }
            
        }

        /// <summary>
        /// DataAdapter.Fill adds one table to the DataSet for each result set that
        /// usp_ma_GetFinancialSummary returns, so callers must know the order of those result sets.
        /// </summary>
        public DataSet GetFinancialSummary(int Matter)
        {
            DataSet ds = new DataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement dbCommand = new StoredProcStatement("usp_ma_GetFinancialSummary");
                dbCommand.Parameters.Add(new Parameter("p_cma_matter", Matter));
                IDbCommand cmd = dbCommand.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds);
            }
            catch (SystemException se)
            {
                throw new Exception.ServiceException("Unable to obtain Financial Summary for Matter: " + Matter.ToString(), se);

            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
            return ds;
        }

        /// <summary>
        /// Fee and disbursement cut-off dates are passed separately, so fees and disbursements can
        /// be summarised to different dates. billOption and final go to usp_ma_GetBillSummary
        /// exactly as given.
        /// </summary>
        public DataSet GetBillSummary(int matter, DateTime feeDate, DateTime disbursementDate, string billOption, string final)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            DataSet ds = new DataSet();
            try
            {
                StoredProcStatement command = new StoredProcStatement("usp_ma_GetBillSummary");
                command.Parameters.Add(new Parameter("p_matter", matter));
                command.Parameters.Add(new Parameter("p_bill_datef", feeDate));
                command.Parameters.Add(new Parameter("p_bill_dated", disbursementDate));
                command.Parameters.Add(new Parameter("p_bill_opt", billOption));
                command.Parameters.Add(new Parameter("p_final", final));
                IDbCommand cmd = command.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Get Bill Summary Search Error", se);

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

        /// <summary>
        /// Fills the typed trust statement table from usp_ma_cma_SearchMattersForTrustStatements.
        /// maxRecords is passed to the procedure, which applies the limit.
        /// </summary>
        public MattersForTrustStatementsDataTable SearchMattersForTrustStatements(bool noStatementSinceMatterClose, DateTime noStatementSinceDate, DateTime ledgerOpenedBefore, DateTime zeroBalanceTransactionsAfter, DateTime transactionsSinceStatementAfter, bool excludeEFTOnly, int maxRecords)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            MattersForTrustStatementsDataTable dt = new MattersForTrustStatementsDataTable();
            try 
	        {
                StoredProcStatement command = new StoredProcStatement("usp_ma_cma_SearchMattersForTrustStatements");
                // The procedure takes its flags as the strings "Y" and "N", so each bool is
                // converted here. For example, noStatementSinceMatterClose = true is sent as "Y".
                command.Parameters.Add(new Parameter("p_no_statement_since_matter_close", noStatementSinceMatterClose ? "Y" : "N"));
                command.Parameters.Add(new Parameter("p_no_statement_since_date", noStatementSinceDate));
                command.Parameters.Add(new Parameter("p_ledger_opened_before", ledgerOpenedBefore));
                command.Parameters.Add(new Parameter("p_zero_balance_transactions_after", zeroBalanceTransactionsAfter));
                command.Parameters.Add(new Parameter("p_transactions_since_statement_after", transactionsSinceStatementAfter));
                command.Parameters.Add(new Parameter("p_exclude_eft_only", excludeEFTOnly ? "Y" : "N"));
                command.Parameters.Add(new Parameter("p_max_records", maxRecords));
                IDbCommand cmd = command.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(dt);
            }
	        catch (SystemException se)
	        {
		        throw new ServiceException("Search Matters for Trust Statements Error", se);

	        }
	        finally
	        {
                if (conn != null)
                {
                    conn.Close();
                }
	        }
            return dt;
        }

        /// <summary>
        /// Passes the matter number as p_id and a fixed empty p_userid, and returns whatever table
        /// the workflow procedure produces. SqlHelper uses the given text as its error message.
        /// </summary>
        public DataTable GetMatterEventSummary(int matterNo)
        {
            return
                SqlHelper.FillDataTable<DataTable>("service_workflow_getbycwamatter",
                                                  new Dictionary<string, object>
                                                  {
                                                      {"p_userid",""},
                                                      {"p_id", matterNo}
                                                  },
                                                  "Unable to retrieve matter event summary");
        }

        /// <summary>
        /// w_scale is always null here, so this search is driven by the author (resourceId)
        /// together with the date range, the user and the record limit.
        /// </summary>
        public DataTable ReCostSearch(string resourceId, DateTime dateFrom, DateTime dateTo, string loggedInUser, int maxRecords)
        {
            return
                SqlHelper.FillDataTable<DataTable>("srvcm_recost_by_scale_or_author",
                                                  new Dictionary<string, object>
                                                  {
                                                      {"w_scale", null},
                                                      {"w_author", resourceId},
                                                      {"w_date_from", dateFrom},
                                                      {"w_date_to", dateTo},
                                                      {"w_login_user", loggedInUser},
                                                      {"w_max_records", maxRecords}
                                                  },
                                                  "Matter Re-Cost Search Error");
        }

        /// <summary>
        /// Re-prices each selected cost history record at the current charge rate. All the
        /// reversals and new journal rows go through wholeTran. If any id fails, the using block
        /// disposes the transaction without Commit, so none of the changes from this call are
        /// committed.
        /// </summary>
        public void ReCostApply(IEnumerable<int> selectedIds, string loggedInUser)
        {
            try
            {
                var costManager = new CostManager();

                using (var wholeConn = SqlManager.CreateConnection(true))
                using (var wholeTran = wholeConn.BeginTransaction())
                {
                    foreach (var id in selectedIds)
                    {
                        // The cost history and matter lookups are not given wholeTran. Rows[0] and
                        // Matters[0] expect at least one row. When a row is missing, the index
                        // error is a SystemException, so it ends up in the catch block below.
                        var costHistory = costManager.GetCostHistory(id);
                        var costHistoryRow = (CostHistoryDataSet.Cost_HistoryRow)costHistory.Cost_History.Rows[0];
                        var matter = GetMatter(costHistoryRow.mc_matter).Matters[0];

                        // The rate comes from the cost's own person, expense type, units and date,
                        // but from the matter's current scale and charge type. A change to the
                        // matter's scale therefore changes the new amount.
                        var charge = GetChargeRateEx(
                            costHistoryRow.mc_ppl,
                            matter.cma_scale,
                            matter.cma_chg_type,
                            costHistoryRow.mc_exp_type,
                            costHistoryRow.mc_units,
                            costHistoryRow.mc_scale_units,
                            costHistoryRow.mc_date);

                        // Reverse the cost
                        costManager.ReverseCosts(id, loggedInUser, wholeTran);

                        // Add the new costs
                        var newCosts = costManager.DuplicateCostHistoryRecord(costHistoryRow);
                        // The duplicated row keeps every field of the original except the ones set
                        // here: the actual cost, the acting user, the amount, the remarks, the
                        // scale amount and the work value.
                        newCosts.Cost_History[0].mc_act_cost = charge.ActCost;
                        newCosts.Cost_History[0].mc_act_user = loggedInUser;
                        newCosts.Cost_History[0].mc_amount = charge.Amount;
                        newCosts.Cost_History[0].mc_remarks = "Transaction re-costed";
                        newCosts.Cost_History[0].mc_scale_amount = charge.ScaleAmount;
                        newCosts.Cost_History[0].mc_work_value = charge.WorkValue;
                        costManager.UpdateCostJournal(newCosts, wholeTran);
                    }

                    // Commit runs only after the loop has finished, so the changes are kept only
                    // if every selected id was processed.
                    wholeTran.Commit();
                }
            }
            catch (SystemException se)
            {
                // Only the messages of the exception and its inner exception are carried into the
                // ServiceException. When there is no inner exception, the null-conditional gives
                // null, which adds nothing to the concatenated text.
                var msg = "Unable to Re-Cost selected records\n\n" + se.Message + "\n\n" + se.InnerException?.Message;
                throw new ServiceException(msg);
            }
        }
    }
}
