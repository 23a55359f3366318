/*
 * Runs the matter module's searches and lookups by building a named stored-procedure call per
 * request and loading its rows into a typed dataset. The public search methods only gather
 * parameters, then pass the statement to ExecuteSearch or ExecuteTrustSearch, which attach a
 * connection from SqlManager, fill one table and close the connection in a finally block. A
 * SystemException from data access is rethrown as a ServiceException carrying the original error,
 * while other exception types pass through unwrapped. Matter component deletion is the exception
 * to this pattern: it runs on the caller's transaction and leaves commit, rollback and connection
 * closing to the caller.
 */
namespace SolriVex.PracticeManagement.ApplicationService.Matter
{
	using System;
	using System.Data;
	using System.Data.Common;

	using SolriVex.Common;
    using SolriVex.Sql;
    using SolriVex.Sql.Tokens;
    using SolriVex.Sql.Statements;
	using SolriVex.PracticeManagement.ApplicationService.Exception;
    using SolriVex.PracticeManagement.DataSets;

    public partial class MatterManager : MarshalByRefObject
    {
        #region Component Operations

        /// <summary>
        /// Issues one delete procedure call per row of dds.Delete, each bound to the caller's
        /// transaction and its connection, so all deletes commit or roll back together under the
        /// caller's control. An empty Delete table makes no database call. If one call fails, the
        /// exception leaves the loop unwrapped and earlier deletes stay pending in the transaction
        /// until the caller rolls it back.
        /// </summary>
        internal void DeleteMatterComponent(DeleteDataSet dds, IDbTransaction trans)
        {
            foreach (DeleteDataSet.DeleteRow deleteRow in dds.Delete)
            {
                // A new statement is built for every row because each row carries its own id and
                // audit values; the action parameter is always the literal "Delete".
                SolriVex.Sql.Statements.StoredProcStatement sp = new StoredProcStatement("gsp_ma_mcc_Delete");
                sp.Parameters.Add(new Parameter("p_action", "Delete"));
                sp.Parameters.Add(new Parameter("p_mcc_act_date", deleteRow.act_date));
                sp.Parameters.Add(new Parameter("p_mcc_act_user", deleteRow.act_user));
                sp.Parameters.Add(new Parameter("p_mcc_id", deleteRow.id));

                IDbCommand spComm = sp.Command;
                // Binding both Connection and Transaction is needed; a command on a connection
                // with an open transaction must be enlisted in it.
                spComm.Connection = trans.Connection;
                spComm.Transaction = trans;
                SqlManager.ExecuteNonQuery(spComm);
            }
        }

        /// <summary>
        /// Maps a single-letter component base to a two-letter code: "D" gives "DC", "T" gives "RE"
        /// and "S" gives "AC". Matching is exact and case-sensitive, so "d", an empty string or
        /// null matches no case.
        /// </summary>
        private string GetComponentParType(string componentBase)
        {
            switch (componentBase)
            {
                case "D":
                    return "DC";
                case "T":
                    return "RE";
                case "S":
                    return "AC";
            }
            // Reached for every unmatched value, including null, so callers get a ServiceException
            // rather than a default code.
            throw new ServiceException("Invalid component base");
        }
        #endregion

        #region Matter Search

        /// <summary>
        /// Shared runner for every search that returns rows into MatterSearchDataSet.Matters. It
        /// takes a fully parameterised statement, binds a new connection to it, fills only the
        /// Matters table and returns the dataset. Other tables in the result stay empty. The
        /// connection is owned and closed here, so callers must not expect it to remain open.
        /// </summary>
        private MatterSearchDataSet ExecuteSearch(SolriVex.Sql.Statements.StoredProcStatement sp)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            MatterSearchDataSet result = new MatterSearchDataSet();
            try
            {
                IDbCommand com = sp.Command;
                com.Connection = conn;
                
                DbDataAdapter da = SqlManager.CreateDataAdapter(com);
                // Fill appends rows to the existing Matters table; since result is always new, the
                // table holds only this call's rows.
                da.Fill(result.Matters);
            }
            catch (SystemException sex)
            {
                throw new ServiceException("Matter Search Error", sex);
            }
            finally
            {
                // The null check guards the finally block; Close runs whether the fill succeeded
                // or threw.
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Lookup by matter number alone, with no row limit, security level or user parameters; the
        /// four-argument overload below calls a different procedure that takes those.
        /// </summary>
        public MatterSearchDataSet SearchByMatterNo(int cma_matter)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_SearchByMatterNo");
            sp.Parameters.Add(new Parameter("p_cma_matter", cma_matter));
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Loads a single matter into OpenMatterDataSet rather than a search result. It manages its
        /// own connection like ExecuteSearch but fills the whole dataset instead of one table, so
        /// it cannot reuse that helper. The returned dataset is created inside try, so a failure
        /// never hands back a partial result.
        /// </summary>
        public OpenMatterDataSet OpenMatter(int matterNo, string secLevels, string actUser)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_OpenMatter");
            sp.Parameters.Add(new Parameter("p_cma_matter", matterNo));
            sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Parameter("p_act_user", actUser));

            IDbConnection conn = SqlManager.CreateConnection(true);

            try
            {
                OpenMatterDataSet result = new OpenMatterDataSet();
                IDbCommand com = sp.Command;
                com.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(com);
                // A data adapter names the first result set "Table"; this mapping sends those rows
                // into the dataset's OpenMatter table instead of a new table named "Table". Only
                // that first result set is mapped.
                da.TableMappings.Add("Table", "OpenMatter");
                da.Fill(result);
                // Returning from inside try still runs the finally block, so the connection is
                // closed before the caller receives the dataset.
                return result;
            }
            catch (SystemException sex)
            {
                throw new ServiceException("Failed to retrieve matter record", sex);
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
        /// Search matters by matter number
        /// </summary>
        public MatterSearchDataSet SearchByMatterNo(int matter, int maxRecords, string secLevels, string actUser)
        {
            // Same search key as the single-argument overload, but this procedure also receives
            // the row cap and the caller's security levels and user.
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_SearchByMatterNo2");
            sp.Parameters.Add(new Parameter("p_cma_matter", matter));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Parameter("p_act_user", actUser));
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Search matters by matter ids
        /// </summary>
        public MatterSearchDataSet SearchByMatterIds(string list, int maxRecords, string secLevels, string actUser)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_SearchByMatterIds");
            sp.Parameters.Add(new Parameter("p_list", list));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Parameter("p_act_user", actUser));
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Search matter by entity
        /// </summary>
        public MatterSearchDataSet SearchByEntity(string entityNo, string matterRe, MatterFileSelection fileSelection, string entityType, string securityLevels, string userId, int maxRecords)
        {
            matterRe = "%" + matterRe.Replace(" ", "%") + "%";
            
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_SearchByEntity");
            sp.Parameters.Add(new Parameter("p_cma_client", entityNo));
            sp.Parameters.Add(new Parameter("p_cma_desc", matterRe));
            // This method sends the enum's own name via fileSelection.ToString(), unlike the other
            // searches, which format the selection through this class's ToString(fileSelection)
            // helper.
            sp.Parameters.Add(new Parameter("p_option", fileSelection.ToString()));
            sp.Parameters.Add(new Parameter("p_entity_type", entityType));
            sp.Parameters.Add(new Parameter("p_sec_levels", securityLevels));
            sp.Parameters.Add(new Parameter("p_act_user", userId));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Search matter by entity
        /// </summary>
        public MatterSearchDataSet SearchByEntity(string entityNo, string matterRe, MatterFileSelection fileSelection, string securityLevels, string userId, int maxRecords)
        {
            return SearchByEntity(entityNo, matterRe, fileSelection, "CLIENT", securityLevels, userId, maxRecords);
        }

        /// <summary>
        /// Search matters by lawyer
        /// </summary>
        public MatterSearchDataSet SearchByLawyer(string lawyer, MatterFileSelection fileSelection,
            DateTime earliestDate, string workType, bool trust, bool unbilledBalances, bool debtorBalances, bool trustTranfers,
            decimal wip, decimal disb, int maxRecords, string secLevels, string actUser)
        {
            object date;
            // DateTime.MinValue acts as "no date given": for example, a default(DateTime) argument
            // is sent as a null parameter rather than year 1, so the procedure receives no
            // earliest date.
            if (earliestDate == DateTime.MinValue)
            {
                date = null;
            }
            else
            {
                date = earliestDate;
            }

            StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_SearchByLawyer");
            sp.Parameters.Add(new Parameter("p_cma_ppl", lawyer));
            sp.Parameters.Add(new Parameter("p_option", ToString(fileSelection)));
            sp.Parameters.Add(new Parameter("p_cma_date_op", date));
            sp.Parameters.Add(new Parameter("p_cma_work_type", workType));
            // Each boolean flag goes through the ToString(bool) helper rather than being bound as
            // a bool, so the procedure receives that helper's text form.
            sp.Parameters.Add(new Parameter("p_trust", ToString(trust)));
            sp.Parameters.Add(new Parameter("p_unbilled_bal", ToString(unbilledBalances)));
            sp.Parameters.Add(new Parameter("p_debtor_bal", ToString(debtorBalances)));
            sp.Parameters.Add(new Parameter("p_trust_transfers", ToString(trustTranfers)));
            sp.Parameters.Add(new Parameter("p_wip", wip));
            sp.Parameters.Add(new Parameter("p_disb", disb));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Parameter("p_act_user", actUser));            

            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Search matters by Lawyer and client and description
        /// </summary>
        public MatterSearchDataSet SearchByLawyer(string Lawyer, MatterFileSelection fileSelection, string Client, string Desc, int maxRecords, string secLevels, string actUser)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_SearchByLawyer1");
            sp.Parameters.Add(new Parameter("p_cma_ppl", Lawyer));
            sp.Parameters.Add(new Parameter("p_status", ToString(fileSelection)));
            // Null client or description is replaced with an empty string, so the procedure always
            // receives a string for these two filters.
            sp.Parameters.Add(new Parameter("p_cma_client", Client == null ? "" : Client));
            sp.Parameters.Add(new Parameter("p_cma_desc", Desc == null ? "" : Desc));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Parameter("p_act_user", actUser));
            
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Search matter by work unit
        /// </summary>
        public MatterSearchDataSet SearchByWorkUnit(string workUnit, MatterFileSelection fileSelection, DateTime earliestDate,
            string workType, bool trust, bool unbilledBalances, bool debtorBalances, bool trustTranfers, decimal wip,
            decimal disb, int maxRecords, string secLevels, string actUser)
        {
            object date;
            if (earliestDate == DateTime.MinValue)
            {
                date = null;
            }
            else
            {
                date = earliestDate;
            }

            StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_SearchByWorkUnit");
            sp.Parameters.Add(new Parameter("p_cma_office", workUnit));
            sp.Parameters.Add(new Parameter("p_option", ToString(fileSelection)));
            sp.Parameters.Add(new Parameter("p_cma_date_op", date));
            sp.Parameters.Add(new Parameter("p_cma_work_type", workType));
            sp.Parameters.Add(new Parameter("p_trust", ToString(trust)));
            sp.Parameters.Add(new Parameter("p_unbilled_bal", ToString(unbilledBalances)));
            sp.Parameters.Add(new Parameter("p_debtor_bal", ToString(debtorBalances)));
            sp.Parameters.Add(new Parameter("p_trust_transfers", ToString(trustTranfers)));
            sp.Parameters.Add(new Parameter("p_wip", wip));
            sp.Parameters.Add(new Parameter("p_disb", disb));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Parameter("p_act_user", actUser));
            
            return ExecuteSearch(sp);
        }


        /// <summary>
        /// Returns an untyped DataSet instead of a MatterSearchDataSet, so it fills the whole
        /// dataset and cannot use ExecuteSearch. With no table mappings, result sets land in tables
        /// the adapter names "Table", "Table1" and so on, and callers must read them by those
        /// names. This procedure's parameters use a w_ prefix, and the three string flags are
        /// passed through unchanged.
        /// </summary>
        public DataSet GetRecentMatters(string UserID, string CheckParameter, string RecentOnly, string IncludeWorkUnit, int MaxRecords)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            DataSet result = new DataSet();
            try
            {
                // The statement is built inside try, so an exception here is also wrapped as a
                // ServiceException and the connection is still closed.
                SolriVex.Sql.Statements.StoredProcStatement sp = new StoredProcStatement("srvcm_lmatters");
                sp.Parameters.Add(new Parameter("w_login_user", UserID));
                sp.Parameters.Add(new Parameter("w_check_parameter", CheckParameter));
                sp.Parameters.Add(new Parameter("w_recent_only", RecentOnly));
                sp.Parameters.Add(new Parameter("w_include_workunit", IncludeWorkUnit));
                sp.Parameters.Add(new Parameter("w_top", MaxRecords));

                IDbCommand com = sp.Command;
                com.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(com);
                da.Fill(result);
            }
            catch (SystemException sex)
            {
                throw new ServiceException("Matter Search Error", sex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Search matters by archive no
        /// </summary>
        public MatterSearchDataSet SearchByArchiveNo(int archiveNoFrom, int maxRecords, string securityLevels, string user)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_SearchByArchiveNo");
            sp.Parameters.Add(new Parameter("p_archive_from", archiveNoFrom));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            sp.Parameters.Add(new Parameter("p_sec_levels", securityLevels));
            sp.Parameters.Add(new Parameter("p_act_user", user));
            return ExecuteSearch(sp);
        }

        #region SearchByReference
        /// <summary>
        /// The match flag is formatted through ToString(bool), like the balance flags in the lawyer
        /// search, and is passed to the procedure with the reference type and value.
        /// </summary>
        public MatterSearchDataSet SearchByMatterReference(string type, string reference,
            bool match, MatterFileSelection fileSelection, int maxRecords, string secLevels, string actUser)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_SearchByMatterReference");
            sp.Parameters.Add(new Parameter("p_cmrf_type", type));
            sp.Parameters.Add(new Parameter("p_cmrf_ref", reference));
            sp.Parameters.Add(new Parameter("p_match", ToString(match)));
            sp.Parameters.Add(new Parameter("p_option", ToString(fileSelection)));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Parameter("p_act_user", actUser));
            return ExecuteSearch(sp);
        }
        #endregion
        #region SearchByMatterRe
        /// <summary>
        /// The description goes to the procedure as p_search exactly as received; unlike
        /// SearchByEntity, no wildcards are added here. The action string is also passed through
        /// unchanged.
        /// </summary>
        public MatterSearchDataSet SearchByMatterRe(string description, MatterFileSelection fileSelection, string client,
             int maxRecords, string secLevels, string actUser, string action)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_SearchByMatterRe");
            sp.Parameters.Add(new Parameter("p_search", description));
            sp.Parameters.Add(new Parameter("p_option", ToString(fileSelection)));
            sp.Parameters.Add(new Parameter("p_client", client));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Parameter("p_act_user", actUser));
            sp.Parameters.Add(new Parameter("p_action", action));
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Nullable dates allow an open-ended range: a missing bound is sent explicitly as
        /// DBNull.Value. For example, dateFrom set and dateTo null searches from that date onward.
        /// </summary>
        public MatterSearchDataSet SearchByMatterReAndDateRange(string description, MatterFileSelection fileSelection, DateTime? dateFrom,
            DateTime? dateTo, int maxRecords, string secLevels, string actUser)
        {
            SolriVex.Sql.Statements.StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_SearchByMatterReAndDateRange");
            sp.Parameters.Add(new Parameter("p_search", description));
            sp.Parameters.Add(new Parameter("p_option", ToString(fileSelection)));
            if (dateFrom.HasValue)
                sp.Parameters.Add(new Parameter("p_date_from", dateFrom.Value));
            else
                sp.Parameters.Add(new Parameter("p_date_from", System.DBNull.Value));

            if (dateTo.HasValue)
                sp.Parameters.Add(new Parameter("p_date_to", dateTo.Value));
            else
                sp.Parameters.Add(new Parameter("p_date_to", System.DBNull.Value));

            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Parameter("p_act_user", actUser));
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Runs its own connection handling instead of ExecuteSearch because the target table
        /// depends on forOmniSearch. The same flag is also sent to the procedure, so the
        /// procedure's row shape and the table filled here are chosen together.
        /// </summary>
        public MatterSearchDataSet SearchByMatterNoAndRe(string description, MatterFileSelection fileSelection, int maxRecords, 
            string secLevels, string actUser, bool forOmniSearch)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_SearchByMatterNoAndRe");
            sp.Parameters.Add(new Parameter("p_search", description));
            sp.Parameters.Add(new Parameter("p_option", ToString(fileSelection)));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Parameter("p_act_user", actUser));
            sp.Parameters.Add(new Parameter("p_for_omnisearch", forOmniSearch));

            IDbConnection conn = SqlManager.CreateConnection(true);
            MatterSearchDataSet result = new MatterSearchDataSet();
            try
            {
                IDbCommand com = sp.Command;
                com.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(com);
                // true fills MattersOs and leaves Matters empty; false fills Matters and leaves
                // MattersOs empty. Callers must read the table that matches the flag they passed.
                if (forOmniSearch)
                {
                    da.Fill(result.MattersOs);
                }
                else
                {
                    da.Fill(result.Matters);
                }
            }
            catch (SystemException sex)
            {
                throw new ServiceException("Matter Search Error", sex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return result;
        }
        #endregion

        #region SearchByDateRange
        /// <summary>
        /// Both bounds are non-nullable and are sent as given, with no MinValue-to-null conversion,
        /// so a caller cannot leave either end open here.
        /// </summary>
        public MatterSearchDataSet SearchByDateRange(DateTime from, DateTime to, int maxRecords, string secLevels, string actUser)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_SearchByDateRange");
            sp.Parameters.Add(new Parameter("p_date_from", from));
            sp.Parameters.Add(new Parameter("p_date_to", to));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Parameter("p_act_user", actUser));

            return ExecuteSearch(sp);
        }
        #endregion

        #region SearchByForm

        /// <summary>
        /// Advanced search that sends every form field to one procedure as a separate parameter.
        /// The mapping is one-to-one, so adding a field means adding a matching parameter to both
        /// this method and the procedure. DateTime and decimal ranges are passed through unchanged,
        /// with no sentinel handling, so a default DateTime.MinValue or zero reaches the procedure
        /// as that actual value. The file selection is bound as p_open here, not p_option.
        /// </summary>
        public MatterSearchDataSet SearchByForm(int maxRecords, string secLevels, string actUser, MatterFileSelection fileSelection, string workType, 
            string description, string trustBank, string referredBy, string referredType, DateTime dateOpenedFrom, 
            DateTime dateOpenedTo, DateTime dateClosedFrom, DateTime dateClosedTo, DateTime estimatedBillDateFrom, 
            DateTime estimatedBillDateTo, DateTime limitDateFrom, DateTime limitDateTo, decimal estimatedFeeFrom, 
            decimal estimatedFeeTo, string chargeType, string gstExempt, string scale, string lawyer, string paralegal, 
            string partner, decimal limitFeeFrom, decimal limitFeeTo, decimal limitDisFrom, decimal limitDisTo, 
            string mop, string otherPartyRef, string billType, string feeBasis, string clientRef, string status,
            string size, string fileSecurity)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_SearchByForm");
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            sp.Parameters.Add(new Parameter("p_act_user", actUser));
            sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Parameter("p_open", ToString(fileSelection)));
            sp.Parameters.Add(new Parameter("p_work_type", workType));
            sp.Parameters.Add(new Parameter("p_desc", description));
            sp.Parameters.Add(new Parameter("p_trust_bank", trustBank));
            sp.Parameters.Add(new Parameter("p_referred_by", referredBy));
            sp.Parameters.Add(new Parameter("p_referred_type", referredType));
            sp.Parameters.Add(new Parameter("p_date_opf", dateOpenedFrom));
            sp.Parameters.Add(new Parameter("p_date_opt", dateOpenedTo));
            sp.Parameters.Add(new Parameter("p_date_clf", dateClosedFrom));
            sp.Parameters.Add(new Parameter("p_date_clt", dateClosedTo));
            sp.Parameters.Add(new Parameter("p_date_ebf", estimatedBillDateFrom));
            sp.Parameters.Add(new Parameter("p_date_ebt", estimatedBillDateTo));
            sp.Parameters.Add(new Parameter("p_date_limf", limitDateFrom));
            sp.Parameters.Add(new Parameter("p_date_limt", limitDateTo));
            sp.Parameters.Add(new Parameter("p_est_feef", estimatedFeeFrom));
            sp.Parameters.Add(new Parameter("p_est_feet", estimatedFeeTo));
            sp.Parameters.Add(new Parameter("p_chg_type", chargeType));
            sp.Parameters.Add(new Parameter("p_gst_ex", gstExempt));
            sp.Parameters.Add(new Parameter("p_scale", scale));
            sp.Parameters.Add(new Parameter("p_lawyer", lawyer));
            sp.Parameters.Add(new Parameter("p_paralegal", paralegal));
            sp.Parameters.Add(new Parameter("p_partner", partner));
            sp.Parameters.Add(new Parameter("p_limit_feef", limitFeeFrom));
            sp.Parameters.Add(new Parameter("p_limit_feet", limitFeeTo));
            sp.Parameters.Add(new Parameter("p_limit_disf", limitDisFrom));
            sp.Parameters.Add(new Parameter("p_limit_dist", limitDisTo));
            sp.Parameters.Add(new Parameter("p_mop", mop));
            sp.Parameters.Add(new Parameter("p_other_party_ref", otherPartyRef));
            sp.Parameters.Add(new Parameter("p_bill_type", billType));
            sp.Parameters.Add(new Parameter("p_fee_basis", feeBasis));
            sp.Parameters.Add(new Parameter("p_client_ref", clientRef));
            sp.Parameters.Add(new Parameter("p_status", status));
            sp.Parameters.Add(new Parameter("p_size", size));
            sp.Parameters.Add(new Parameter("p_file_security", fileSecurity));
            return ExecuteSearch(sp);
        }

        #endregion /*SearchByForm*/
        #endregion /*Matter Search*/

        #region Matter Trust Funds

        /// <summary>
        /// Same pattern as ExecuteSearch, but fills MatterTrustFundsDataSet.TrustControl and wraps
        /// SystemException with a trust-specific message. It owns and closes its connection, and
        /// the dataset's other tables stay empty.
        /// </summary>
        private MatterTrustFundsDataSet ExecuteTrustSearch(SolriVex.Sql.Statements.StoredProcStatement sp)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            MatterTrustFundsDataSet result = new MatterTrustFundsDataSet();
            try
            {
                IDbCommand com = sp.Command;
                com.Connection = conn;

                DbDataAdapter da = SqlManager.CreateDataAdapter(com);
                da.Fill(result.TrustControl);
            }
            catch (SystemException sex)
            {
                throw new ServiceException("Matter Trust Fund Search Error", sex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return result;
        }

        #region  GetMatterTrustFunds
        /// <summary>
        /// Returns every trust fund row for the matter; the overload below calls a different
        /// procedure that narrows the result to one fund number.
        /// </summary>
        public MatterTrustFundsDataSet GetMatterTrustFunds(int Matter)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_GetMatterTrustFunds");
            sp.Parameters.Add(new Parameter("p_mtc_matter", Matter));
            return ExecuteTrustSearch(sp);
        }

        /// <summary>
        /// FundNo is a string and is passed through as given; both overloads fill the same
        /// TrustControl table, so callers read the result the same way.
        /// </summary>
        public MatterTrustFundsDataSet GetMatterTrustFunds(int Matter, string FundNo)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_cma_GetMatterTrustFund");
            sp.Parameters.Add(new Parameter("p_mtc_matter", Matter));
            sp.Parameters.Add(new Parameter("p_mtc_fund_no", FundNo));
            return ExecuteTrustSearch(sp);
        }
        #endregion /*GetMatterTrustFunds*/
        #endregion /*Matter Trust Funds*/

        #region Investment Register
        /// <summary>
        /// Wraps the transactional overload for callers that have no transaction of their own: it
        /// opens a connection, starts a transaction, lets that overload read inside it, then
        /// commits and returns the result. On any SystemException it tries to roll back and
        /// rethrows the cause inside a ServiceException.
        /// </summary>
        public InvestmentRegisterDataSet GetInvestmentRegisterRecord(int cmi_id)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction trans = null;
            try
            {
                // IDbConnection.BeginTransaction requires an open connection; if this call throws,
                // trans is still null when the catch block runs.
                trans = conn.BeginTransaction();
                InvestmentRegisterDataSet irds = GetInvestmentRegisterRecord(cmi_id, trans);
                trans.Commit();
                return irds;
            }
            catch (SystemException sex)
            {
                try
                {
                    // Rollback can itself throw, for example with a null trans after a failed
                    // BeginTransaction or on a broken connection. The empty catch discards that
                    // second error so the caller sees the original failure wrapped below.
                    trans.Rollback();
                }
                catch { }
                throw new ServiceException("Get investment register error", sex);
            }
            finally
            {
                // Closes only an open connection, unlike the search methods, which call Close on
                // any non-null connection.
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }
        #endregion /*Investment Register*/
    }
}
