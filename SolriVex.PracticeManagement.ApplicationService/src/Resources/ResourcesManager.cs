/*
 * Reads and writes resource records and their related skill, budget-day, target, unavailability
 * and favourite rows by calling named stored procedures through the connection manager, and
 * returns the results as typed or plain DataSets. Read methods open a connection, build a
 * StoredProcStatement, attach the connection to its command and fill a table with a DbDataAdapter,
 * turning any SystemException into a ServiceException. Most writes come in pairs: a public method
 * opens a connection and transaction, then calls an internal overload that sends one procedure
 * call per changed row and leaves the commit or rollback to the caller. AddResourceSecurity and
 * CreateUserMatter join the matter, parameter and security managers in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using SolriVex.Common.ExtensionMethods;
using SolriVex.PracticeManagement.ApplicationService.Entity;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Matter;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.DataSets.XML;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;


namespace SolriVex.PracticeManagement.ApplicationService.Resources
{
	/// <summary>
	/// Derives from MarshalByRefObject, so a caller in another application domain works through a
	/// proxy and each method runs where the object lives, while the DataSets it returns cross the
	/// boundary by value. The only state is the connection manager, which is fixed at construction,
	/// so calls do not pass data to one another through the instance.
	/// </summary>
	public class ResourcesManager : MarshalByRefObject
	{
		#region constructors
        /// <summary>
        /// Supplies connections, data adapters and non-query execution for most methods here, and
        /// it is never replaced after construction. GetWorkDays instead uses SqlManager's static
        /// CreateConnection and ExecuteReader. GetFavourites and UpdateResourceEmailSyncOptions go
        /// through SqlHelper, and UpdateSearchLoginsToResources runs its command directly on the
        /// caller's transaction.
        /// </summary>
        private readonly Common.IConnectionManager _connectionManager;

        /// <summary>
        /// A null argument falls back to a new SqlManager, so the field is never null after
        /// construction, which is why no method checks it before use.
        /// </summary>
        public ResourcesManager(Common.IConnectionManager connectionManager)
        {
            _connectionManager = connectionManager ?? new SqlManager();
        }

        /// <summary>
        /// Chains to the injecting constructor with null, which selects the SqlManager default.
        /// </summary>
        public ResourcesManager() : this(null)
        {
        }
		
		#endregion constructors


        /// <summary>
        /// Looks up one resource by its numeric re_id and fills only the Resources table of a new
        /// ResourcesDataSet. An empty result is an error here, whereas GetResourceByResourceNo and
        /// the Search methods return an empty table without complaint.
        /// </summary>
        public ResourcesDataSet GetResourcesRecord(int re_id)
		{
			// Declared outside the try so that the finally block can release whatever connection
			// was created; it stays null when CreateConnection throws, and the finally code must
			// accept that.
			IDbConnection conn = null;

			try
			{
                conn = _connectionManager.CreateConnection();

                StoredProcStatement sp = new StoredProcStatement("usp_re_re_GetResourceRecord");
                sp.Parameters.Add(new Parameter("p_re_id", re_id));
                // The command is taken from the statement, and the connection is attached before
                // the adapter is built so that Fill has a connection to run on.
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                // DbDataAdapter.Fill opens a closed connection itself and returns it to the state
                // it found it in, so this works whether or not CreateConnection hands back an open
                // connection.
                DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);

                ResourcesDataSet res = new ResourcesDataSet();
                da.Fill(res.Resources);

                // Only this by-id read and the two internal single-record reads treat zero rows as
                // an error; every other read returns what the procedure selected, empty or not.
                if (res.Resources.Rows.Count == 0)
                    throw new ServiceException("Resources record not found");
            
				return res;
			}
			catch (SystemException se)
			{
				// Only SystemException-derived failures, which include database and cast errors,
				// are caught here; they are rethrown under a fixed message with the original kept
				// as the inner exception for diagnosis.
				throw new ServiceException("Get resources error", se);
			}
			finally
			{
                // Receives null when CreateConnection failed. This method and the next four
                // release their connection this way, while the later methods close it themselves,
                // mostly only when its state is Open.
                SqlManager.DisposeConnectionSafely(conn);
			}
		}

        /// <summary>
        /// Fills the Summary table of a ResourceCostsDataSet for one user ID, with DateTo as the
        /// date limit; no row count is checked, so an empty Summary table is a normal result.
        /// </summary>
        public ResourceCostsDataSet GetResourceSummary(string UserID, DateTime DateTo)
        {
            IDbConnection conn = null;

            try
            {
                conn = _connectionManager.CreateConnection();

                StoredProcStatement sp = new StoredProcStatement("usp_ma_mc_ResourceSummary");
                sp.Parameters.Add(new Parameter("p_userid", UserID));
                sp.Parameters.Add(new Parameter("p_datet", DateTo));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);

                ResourceCostsDataSet res = new ResourceCostsDataSet();
                da.Fill(res.Summary);

                return res;
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable able to obtain resource time summary", se);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }

        /// <summary>
        /// Returns the rows the procedure selects for the given Action string, which is passed
        /// through unchanged; which rows each action value selects is decided by the procedure.
        /// </summary>
        public ResourcesDataSet GetAllResources(string Action)
        {
            IDbConnection conn = null;

            try
            {
                conn = _connectionManager.CreateConnection();

                StoredProcStatement sp = new StoredProcStatement("usp_re_re_GetAllResources");
                sp.Parameters.Add(new Parameter("p_action", Action));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);

                ResourcesDataSet res = new ResourcesDataSet();
                da.Fill(res.Resources);

                return res;
            }
            catch (SystemException se)
            {
                throw new ServiceException("Get resources error", se);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }

        /// <summary>
        /// Fetches resources by resource number without a row-count check. AddResourceSecurity
        /// requires exactly one row back and GetSavedSearchLoginForCurrentUser reads a row only
        /// when exactly one comes back, so both depend on resource numbers being unique in what
        /// this procedure returns.
        /// </summary>
        public ResourcesDataSet GetResourceByResourceNo(string re_res_no)
        {
            IDbConnection conn = null;

            try
            {
                conn = _connectionManager.CreateConnection();

                StoredProcStatement sp = new StoredProcStatement("usp_re_re_GetResourceByResourceNo");
                sp.Parameters.Add(new Parameter("p_re_res_no", re_res_no));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);

                ResourcesDataSet res = new ResourcesDataSet();
                da.Fill(res.Resources);

                return res;
            }
            catch (SystemException se)
            {
                throw new ServiceException("Get resources error", se);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }

        /// <summary>
        /// Fills PriorPasswords for one resource number; the rows are returned as the procedure
        /// gives them, with no filtering, counting or ordering done here.
        /// </summary>
        public ResourcePriorPasswordsDataSet GetResourcesPriorPasswords(string re_res_no)
        {
            IDbConnection conn = null;

            try
            {
                conn = _connectionManager.CreateConnection();

                StoredProcStatement sp = new StoredProcStatement("srvre_prior_passwords");
                sp.Parameters.Add(new Parameter("p_re_res_no", re_res_no));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);

                ResourcePriorPasswordsDataSet res = new ResourcePriorPasswordsDataSet();
                da.Fill(res.PriorPasswords);

                return res;
            }
            catch (SystemException se)
            {
                throw new ServiceException("Get GetResourcesPriorPasswords error", se);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }


        /// <summary>
        /// Builds an unsaved template resource without touching the database. Every non-null column
        /// gets an empty string, zero or a date, re_fte starts at 1 and re_system_access at "P",
        /// and re_date_terminated, re_limit_po and re_password are left null. The row is added to
        /// its table, so it is in the Added state: after the caller edits it, UpdateResources sends
        /// it with action "Add" and re_id 0.
        /// </summary>
        public ResourcesDataSet GetNewResourcesRecord()
        {
            ResourcesDataSet.ResourcesRow resRow = null;
            ResourcesDataSet res = new ResourcesDataSet();

            resRow = res.Resources.NewResourcesRow();
            // re_act_date gets the full current time here, but UpdateResources overwrites it with
            // DateTime.Now again when it saves an Added row, so the value set here never reaches
            // the procedure.
            resRow.re_act_date = System.DateTime.Now;
            resRow.re_act_rate = 0m;
            resRow.re_act_usr = "";
            resRow.re_bc = 0;
            resRow.re_chg_rate = 0m;
            resRow.re_client_no = "";
            resRow.re_date_pwc = System.DateTime.Today;
            // Nullable columns must be cleared through the typed Set...Null methods.
            // UpdateResources reads re_date_terminated and re_password through the row indexer and
            // re_limit_po after an Is...Null test, so these nulls reach the procedure as DBNull
            // instead of raising StrongTypingException.
            resRow.Setre_date_terminatedNull();
            resRow.re_descript = "";
            resRow.re_eff_date = System.DateTime.Today;
            resRow.re_email_address = "";
            resRow.re_ext_no = "";
            resRow.re_fte = 1;
            resRow.re_id = 0;
            resRow.re_limit = 0;
            resRow.Setre_limit_poNull();
            resRow.re_location = "";
            resRow.re_mob_phone = "";
            resRow.re_office = "";
            resRow.re_old_act_rate = 0m;
            resRow.re_old_chg_rate = 0m;
            resRow.re_old_office = "";
            resRow.re_old_type = "";
            resRow.Setre_passwordNull();
            resRow.re_phone_no = "";
            resRow.re_position = "";
            resRow.re_ppl = "";
            resRow.re_remarks = "";
            resRow.re_res_no = "";
            resRow.re_scan_op_no = 0;
            resRow.re_sdescript = "";
            resRow.re_system_access = "P";
            resRow.re_type = "";
            resRow.wt_default_user = "";
            resRow.wt_is_default_user = "";
            resRow.re_outlooktasks_override = "";
            resRow.re_sync_emails = "";
            resRow.re_2fa_secret = "";


            res.Resources.Rows.Add(resRow);

            return res;
        }
        /// <summary>
        /// Template returned when a year-beginning-date search finds nothing. The thirteen rd_days
        /// columns start at 0, the thirteen rd_first_day columns are null, rd_workdone_pc starts at
        /// 100 and rd_bfwip_pc at 0. rd_ybd is today's date, not the date that was searched, so a
        /// caller that needs the searched date must set it before saving.
        /// </summary>
        private ResDaysDataSet GetNewResDaysRecord()
        {
            ResDaysDataSet.Resource_DaysRow rdRow = null;
            ResDaysDataSet rd = new ResDaysDataSet();

            rdRow = rd.Resource_Days.NewResource_DaysRow();
            rdRow.rd_act_date = System.DateTime.Now;
            rdRow.rd_act_usr = "";
            rdRow.rd_bud = "N";
            rdRow.rd_days_1 = 0;
            rdRow.rd_days_2 = 0;
            rdRow.rd_days_3 = 0;
            rdRow.rd_days_4 = 0;
            rdRow.rd_days_5 = 0;
            rdRow.rd_days_6 = 0;
            rdRow.rd_days_7 = 0;
            rdRow.rd_days_8 = 0;
            rdRow.rd_days_9 = 0;
            rdRow.rd_days_10 = 0;
            rdRow.rd_days_11 = 0;
            rdRow.rd_days_12 = 0;
            rdRow.rd_days_13 = 0;
            rdRow.rd_default_leave = 0;
            rdRow.rd_default_units = 0;
            rdRow.rd_default_wo = 0;
            rdRow.Setrd_first_day_1Null();
            rdRow.Setrd_first_day_2Null();
            rdRow.Setrd_first_day_3Null();
            rdRow.Setrd_first_day_4Null();
            rdRow.Setrd_first_day_5Null();
            rdRow.Setrd_first_day_6Null();
            rdRow.Setrd_first_day_7Null();
            rdRow.Setrd_first_day_8Null();
            rdRow.Setrd_first_day_9Null();
            rdRow.Setrd_first_day_10Null();
            rdRow.Setrd_first_day_11Null();
            rdRow.Setrd_first_day_12Null();
            rdRow.Setrd_first_day_13Null();
            rdRow.rd_ID = 0;
            rdRow.rd_ybd = System.DateTime.Today;
            rdRow.rd_days_wip = 0m;
            rdRow.rd_days_debtors = 0m;
            rdRow.rd_workdone_pc = 100m;
            rdRow.rd_bfwip_pc = 0m;
            
            // Adding the row puts it in the Added state, which UpdateResourceDays turns into
            // action "Add" with rd_ID 0.
            rd.Resource_Days.Rows.Add(rdRow);

            return rd;
        }
        /// <summary>
        /// Shared runner for all the resource Search methods. The caller builds the procedure and
        /// its parameters, and this method supplies the connection, fills the Resources table and
        /// wraps failures. Empty results are returned as they are, and any record limit is applied
        /// by the procedure, since nothing here counts rows.
        /// </summary>
        private ResourcesDataSet ExecuteFullSearch(StoredProcStatement sp)
        {

            ResourcesDataSet DS = new ResourcesDataSet();

            IDbConnection conn = null;
            try
            {
                conn = _connectionManager.CreateConnection();
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);
                da.Fill(DS.Resources);


            }
            catch (SystemException se)
            {
                throw new ServiceException("Resources search error", se);
            }
            finally
            {
                // Fill returns the connection to the state it found it in, so it may already be
                // closed here; the Open test avoids a second close. A null conn means
                // CreateConnection threw and there is nothing to close.
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }

            return DS;
        }

        /// <summary>
        /// Each Search method below only chooses a procedure and names its parameters.
        /// p_max_records is passed through unchanged for the procedure to limit the result, and
        /// zero or negative values are not checked here.
        /// </summary>
        public ResourcesDataSet SearchByShortName(string re_sdescript, int maxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_re_re_SearchByShortName");
            sp.Parameters.Add(new Parameter("p_re_sdescript", re_sdescript));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return ExecuteFullSearch(sp);

        }

        public ResourcesDataSet SearchByLawyerId(string re_ppl, int maxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_re_re_SearchByLawyerId");
            sp.Parameters.Add(new Parameter("p_re_ppl", re_ppl));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return ExecuteFullSearch(sp);
        }

        /// <summary>
        /// Searches on up to three attribute criteria, each made of a type and an attribute. The
        /// first criterion is always sent. The second and third carry a selected flag so the
        /// procedure can ignore them, and each criterion has a not flag. Every bool is sent as 1 or
        /// 0: for example, selected2 false and not3 true give p_selected2 0 and p_not3 1.
        /// </summary>
        public ResourcesDataSet SearchBySkills(bool not1, string rea_type1, string rea_attr1, bool selected2, AttributeCondition condition2, bool not2, string rea_type2, string rea_attr2, bool selected3, AttributeCondition condition3, bool not3, string rea_type3, string rea_attr3, int max_records)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_re_SearchByMultiAttribute");
            sp.Parameters.Add(new Parameter("p_not1", not1 ? 1 : 0));
            sp.Parameters.Add(new Parameter("p_rea_type1", rea_type1));
            sp.Parameters.Add(new Parameter("p_rea_attr1", rea_attr1));
            sp.Parameters.Add(new Parameter("p_selected2", selected2 ? 1 : 0));
            // The AttributeCondition value is reduced to one bit: its zero member becomes 0 and
            // every other member becomes 1, so members other than zero all arrive at the procedure
            // as the same value.
            sp.Parameters.Add(new Parameter("p_condition2", condition2 != 0 ? 1 : 0));
            sp.Parameters.Add(new Parameter("p_not2", not2 ? 1 : 0));
            sp.Parameters.Add(new Parameter("p_rea_type2", rea_type2));
            sp.Parameters.Add(new Parameter("p_rea_attr2", rea_attr2));
            sp.Parameters.Add(new Parameter("p_selected3", selected3 ? 1 : 0));
            sp.Parameters.Add(new Parameter("p_condition3", condition3 != 0 ? 1 : 0));
            sp.Parameters.Add(new Parameter("p_not3", not3 ? 1 : 0));
            sp.Parameters.Add(new Parameter("p_rea_type3", rea_type3));
            sp.Parameters.Add(new Parameter("p_rea_attr3", rea_attr3));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));

            return ExecuteFullSearch(sp);
        }

        /// <summary>
        /// Unlike the other searches, this one filters on the integer re_bc value rather than on a
        /// string.
        /// </summary>
        public ResourcesDataSet SearchByBarcodeNumber(int re_bc, int maxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_re_re_SearchByBarcodeNumber");
            sp.Parameters.Add(new Parameter("p_re_bc", re_bc));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return ExecuteFullSearch(sp);
        }

        public ResourcesDataSet SearchByWorkUnit(string re_office, int maxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_re_re_SearchByWorkUnit");
            sp.Parameters.Add(new Parameter("p_re_office", re_office));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return ExecuteFullSearch(sp);
        }

        public ResourcesDataSet SearchByResourceNo(string re_res_no, int maxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_re_re_SearchByResourceNo");
            sp.Parameters.Add(new Parameter("p_re_res_no", re_res_no));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return ExecuteFullSearch(sp);
        }

        /// <summary>
        /// Takes several resource numbers packed into one string. How they are separated is agreed
        /// between the caller and the procedure, because the string is passed on without being
        /// split or checked.
        /// </summary>
        public ResourcesDataSet SearchByResourceNos(string re_res_nos, int maxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_re_re_SearchByResourceNos");
            sp.Parameters.Add(new Parameter("p_re_res_nos", re_res_nos));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return ExecuteFullSearch(sp);
        }

        /// <summary>
        /// SearchByClientLawyer and SearchByClientWebAccess send the same p_client parameter and
        /// differ only in the procedure they call.
        /// </summary>
        public ResourcesDataSet SearchByClientLawyer(string client, int maxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_re_re_SearchByClientLawyer");
            sp.Parameters.Add(new Parameter("p_client", client));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return ExecuteFullSearch(sp);
        }

        public ResourcesDataSet SearchByClientWebAccess(string client, int maxRecords)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_re_re_SearchByClientWebAccess");
            sp.Parameters.Add(new Parameter("p_client", client));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return ExecuteFullSearch(sp);
        }

        /// <summary>
        /// Sets up login security for an existing resource in one transaction. It can create a user
        /// matter, then saves the new password through UpdateResources and writes one security row
        /// for each chosen option. The resource is read first and must come back as exactly one
        /// row. Security rows are cloned from the template in GetNewSecurityRecord, and the
        /// template is deleted before saving. Any SystemException rolls back all of it, including
        /// the matter.
        /// </summary>
        public void AddResourceSecurity(string re_res_no, bool noLogin, string password, string defaultUser
            , bool createMatter, bool hideEntityTopClientSearch, string loginUser)
        {

            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                // matterNo stays empty unless createMatter is true, and it is read only inside the
                // later createMatter block, so the empty value is never written to a security row.
                string matterNo = "";
                MatterManager mtManager = new MatterManager();
                MatterDataSet mtds = new MatterDataSet();
                MatterSearchDataSet mtSearchDs = new MatterSearchDataSet();
                ParametersManager parManager = new ParametersManager();
                ParametersDataSet parDs = new ParametersDataSet();
                ResourcesDataSet resDs = new ResourcesDataSet();

                // This read happens before the transaction begins and on its own connection, so it
                // sees only committed data; a count other than one stops the method before any
                // write.
                resDs = GetResourceByResourceNo(re_res_no);
                if (resDs.Resources.Rows.Count != 1)
                {
                    throw new ServiceException("Unable to find resource record");
                }
                string UserCode = "";

                conn = _connectionManager.CreateConnection();
                // BeginTransaction is called straight away, so the connection must already be
                // open. Everything written below uses this transaction, so a failure while saving
                // the security rows also undoes the matter and the password.
                tran = conn.BeginTransaction();

                if (createMatter)
                {
                    // Par_Num2 of the single WT/ZZZZ parameter row is used as a matter number to
                    // find a model matter. No rows or several rows stop the whole setup with a
                    // ServiceException before anything is written.
                    parDs = parManager.SearchByParTypeAndCode("WT", "ZZZZ", tran);
                    if (parDs.Parameters.Rows.Count != 1)
                        throw new ServiceException("Work Type 'ZZZZ' does not exist. Please see your System Administrator to create Work Type 'ZZZZ'");
                    int Wt_Num = parDs.Parameters[0].Par_Num2;

                    //get typical values for matter
                    mtSearchDs = mtManager.SearchByMatterNo(Wt_Num);
                    // SearchByMatterNo is not given the transaction, so it runs outside it.
                    // Exactly one model matter is required; its office, trust bank and scale are
                    // copied into the new matter.
                    if (!mtSearchDs.Matters.Rows.Count.Equals(1))
                        throw new ServiceException("Unable to find matter associated with Work Type 'ZZZZ'. Please see your System Administrator.");
                    // Only the first character of cma_trt_bank is kept as the company code, which
                    // is appended to "SOL" to form the MG parameter code. For example, "B2" gives
                    // "B" and the code "SOLB"; a one-character value is kept as it is, and an
                    // empty value gives just "SOL".
                    string Company = mtSearchDs.Matters[0].cma_trt_bank;
                    if (Company.Length > 1)
                        Company = Company.Substring(0, 1);

                    //get user client account from MG parameters
                    parDs = parManager.SearchByParTypeAndCode("MG", "SOL" + Company, tran);
                    if (parDs.Parameters.Rows.Count != 1)
                        throw new ServiceException("Parameter 'MG SOL' missing for company " + Company + ". Please see you System Administrator.");
                    // Par_Acct1 of that single MG parameter row becomes the client of the new user
                    // matter.
                    UserCode = parDs.Parameters[0].Par_Acct1;

                    //create matter
                    mtds = mtManager.GetMatter();
                    // The new matter copies office, trust bank and scale from the model matter,
                    // fixes the charge, bill and fid codes and the work type ZZZZ, and makes the
                    // resource its ppl. Its description is built from the re_descript of the
                    // resource read at the start.
                    mtds.Matters[0].cma_office = mtSearchDs.Matters[0].cma_office;
                    mtds.Matters[0].cma_trt_bank = mtSearchDs.Matters[0].cma_trt_bank;
                    mtds.Matters[0].cma_chg_type = "N";
                    mtds.Matters[0].cma_scale = mtSearchDs.Matters[0].cma_scale;
                    mtds.Matters[0].cma_bill_type = "N";
                    mtds.Matters[0].cma_calc_fid = "N";
                    mtds.Matters[0].cma_work_typ = "ZZZZ";
                    mtds.Matters[0].cma_ppl = re_res_no;
                    mtds.Matters[0].cma_sec_level = "A";
                    mtds.Matters[0].cma_date_op = DateTime.Today;
                    mtds.Matters[0].cma_desc = "User matter for " + resDs.Resources[0].re_descript;
                    mtds.Matters[0].cma_client = UserCode;

                    // matterNo is read from the row after UpdateMatter, so it depends on that call
                    // writing the new matter number back into the row. It later becomes the
                    // sec_program of the security row with sec_ID 3.
                    mtManager.UpdateMatter(mtds.Matters[0], loginUser, tran);
                    matterNo = mtds.Matters[0].cma_matter.ToString();
                }


                //update password
                resDs.Resources[0].re_password = password;

                // Setting re_password marks the fetched row as Modified, so UpdateResources sends
                // it with action "Modify" inside this transaction. Every other column goes back
                // with the value just read.
                UpdateResources(resDs, tran);

                //create security records
                SecurityManager secManager = new SecurityManager();
                // Row 0 of this set serves only as a template. Each option below copies its
                // ItemArray into a new row, so the clones start with all of the template's
                // defaults, and then only the acting user, user id, type, id and program are
                // changed.
                SecurityDataSet scds = secManager.GetNewSecurityRecord();

                //no login record
                if (noLogin)
                {
                    // noLogin writes a row with sec_type "N". When noLogin is true, the
                    // default-user row below is skipped even if defaultUser is set, so the two
                    // rows never appear together.
                    SecurityDataSet.SecurityRow newSec = scds.Security.NewSecurityRow();

                    newSec.ItemArray = scds.Security[0].ItemArray;
                    newSec.sec_act_user = loginUser;
                    newSec.sec_user_id = re_res_no;
                    newSec.sec_type = "N";
                    // sec_ID is fixed for each option, 1 to 4, so the rows written together here
                    // never share an id.
                    newSec.sec_ID = 1;
                    scds.Security.AddSecurityRow(newSec);
                }

                // The default-user row, with sec_type "1" and defaultUser as sec_program, is
                // written only when login is allowed and defaultUser is not the empty string.
                if (!noLogin && defaultUser != "")
                {
                    SecurityDataSet.SecurityRow newSec = scds.Security.NewSecurityRow();

                    newSec.ItemArray = scds.Security[0].ItemArray;
                    newSec.sec_act_user = loginUser;
                    newSec.sec_user_id = re_res_no;
                    newSec.sec_type = "1";
                    newSec.sec_ID = 2;
                    newSec.sec_program = defaultUser;
                    scds.Security.AddSecurityRow(newSec);
                }

                // Uses the matter number captured after UpdateMatter, so this row exists only when
                // the matter was created in the same transaction.
                if (createMatter)
                {
                    SecurityDataSet.SecurityRow newSec = scds.Security.NewSecurityRow();

                    newSec.ItemArray = scds.Security[0].ItemArray;
                    newSec.sec_act_user = loginUser;
                    newSec.sec_user_id = re_res_no;
                    newSec.sec_type = "U";
                    newSec.sec_ID = 3;
                    newSec.sec_program = matterNo;
                    scds.Security.AddSecurityRow(newSec);
                }

                // The hide option is recorded as sec_type "Z" with the fixed program name
                // hide_entity_search_new_clients.
                if (hideEntityTopClientSearch)
                {
                    SecurityDataSet.SecurityRow newSec = scds.Security.NewSecurityRow();

                    newSec.ItemArray = scds.Security[0].ItemArray;
                    newSec.sec_act_user = loginUser;
                    newSec.sec_user_id = re_res_no;
                    newSec.sec_type = "Z";
                    newSec.sec_ID = 4;
                    newSec.sec_program = "hide_entity_search_new_clients";
                    scds.Security.AddSecurityRow(newSec);
                }

                //delete the new row leaving only the required records
                scds.Security[0].Delete();
                // The template is deleted just before this save, so the cloned option rows are
                // what the save is meant to write; when no option was chosen, there are no clones.
                secManager.UpdateSecurity(scds, loginUser, tran);

                // Commit comes last, after the matter, the password and the security rows, so they
                // are saved together or not at all.
                tran.Commit();
            }
            catch (SystemException se)
            {
                // The rollback sits in an empty catch so that its own failure cannot replace the
                // original error. That includes a null tran, left when the connection could not be
                // created. The later write methods repeat this pattern.
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }
                string msg = "Unable to update security records";
                throw new ServiceException(msg, se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }
        }

        /// <summary>
        /// Creates a user matter for a resource, records it as a security row with sec_type "U",
        /// and returns the matter number. It refuses with a ServiceException naming the existing
        /// matter when the resource already has a security row of type U or u. After the duplicate
        /// check and the lookups, the matter and its security row are saved in one transaction.
        /// </summary>
        public int CreateUserMatter(string re_res_no, string re_descript, string UserID)
        {
            int Matter = 0;

            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                //Check if author already has user matter
                SecurityManager secManager = new SecurityManager();
                // The existing-matter check runs before this method opens its own connection or
                // transaction, so it sees only committed rows.
                SecurityDataSet scds = secManager.SearchByUser(re_res_no);
                if (!scds.Security.Rows.Count.Equals(0))
                {
                    // Both cases are listed in the filter so that a lower-case u also counts as an
                    // existing user matter. The first match's sec_program supplies the matter
                    // number shown in the message.
                    DataRow[] secRows = scds.Security.Select("sec_type = 'U' or sec_type = 'u'");
                    if (secRows.Length > 0)
                    {
                        SecurityDataSet.SecurityRow row = (SecurityDataSet.SecurityRow)secRows[0];
                        throw new ServiceException("User " + re_descript + " already has a user matter. Matter No: " + row.sec_program);
                    }
                }

                MatterManager mtManager = new MatterManager();
                ParametersManager parManager = new ParametersManager();

                conn = _connectionManager.CreateConnection();
                tran = conn.BeginTransaction();

                // Same work-type lookup as in AddResourceSecurity: the single WT/ZZZZ parameter
                // row gives, in Par_Num2, the number of the model matter.
                ParametersDataSet parDs = parManager.SearchByParTypeAndCode("WT", "ZZZZ", tran);
                if (parDs.Parameters.Rows.Count != 1)
                    throw new ServiceException("Work Type 'ZZZZ' does not exist. Please see your System Administrator to create Work Type 'ZZZZ'");
                int Wt_Num = parDs.Parameters[0].Par_Num2;

                //get typical values for matter
                MatterSearchDataSet mtSearchDs = mtManager.SearchByMatterNo(Wt_Num);
                if (!mtSearchDs.Matters.Rows.Count.Equals(1))
                    throw new ServiceException("Unable to find matter associated with Work Type 'ZZZZ'. Please see your System Administrator.");
                string Company = mtSearchDs.Matters[0].cma_trt_bank;
                // Same company derivation as in AddResourceSecurity, so "B2" gives "B" and the
                // code "SOLB", a one-character value stays as it is, and an empty cma_trt_bank
                // gives "SOL".
                if (Company.Length > 0)
                    Company = Company.Substring(0, 1);

                //get user client account from MG parameters
                parDs = parManager.SearchByParTypeAndCode("MG", "SOL" + Company, tran);
                if (parDs.Parameters.Rows.Count != 1)
                    throw new ServiceException("Parameter 'MG SOL' missing for company: " + Company + ". Please see your System Administrator.");
                string UserCode = parDs.Parameters[0].Par_Acct1;

                //create matter
                MatterDataSet mtds = mtManager.GetMatter();
                mtds.Matters[0].cma_office = mtSearchDs.Matters[0].cma_office;
                mtds.Matters[0].cma_trt_bank = mtSearchDs.Matters[0].cma_trt_bank;
                mtds.Matters[0].cma_chg_type = "N";
                mtds.Matters[0].cma_scale = mtSearchDs.Matters[0].cma_scale;
                mtds.Matters[0].cma_bill_type = "N";
                mtds.Matters[0].cma_calc_fid = "N";
                mtds.Matters[0].cma_work_typ = "ZZZZ";
                mtds.Matters[0].cma_ppl = re_res_no;
                mtds.Matters[0].cma_sec_level = "A";
                mtds.Matters[0].cma_date_op = System.DateTime.Today;
                // Unlike AddResourceSecurity, the description also includes the resource number;
                // for example, number R01 with description Desc gives "User matter for: R01 -
                // Desc".
                mtds.Matters[0].cma_desc = "User matter for: " + re_res_no + " - " + re_descript;
                mtds.Matters[0].cma_client = UserCode;

                // UpdateMatter's return value is taken as the new matter number. It becomes both
                // this method's result and, as text, the sec_program of the security row.
                Matter = mtManager.UpdateMatter(mtds.Matters[0], UserID, tran);

                //create security record
                scds = secManager.GetNewSecurityRecord();

                scds.Security[0].sec_act_user = UserID;
                scds.Security[0].sec_user_id = re_res_no;
                scds.Security[0].sec_type = "U";
                scds.Security[0].sec_program = Matter.ToString();

                secManager.UpdateSecurity(scds, UserID, tran);

                tran.Commit();
                
            }
            catch (SystemException se)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }
                string msg = "Unable to update security records";
                throw new ServiceException(msg, se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }

            // Every failure path above throws, so the value returned here is whatever UpdateMatter
            // returned.
            return Matter;
        }

        /// <summary>
        /// Reads one integer from the output parameter w_days of srvsys_work_days. The connection
        /// comes from the static SqlManager.CreateConnection rather than the injected manager, so a
        /// manager passed to the constructor has no effect on this method.
        /// </summary>
        public int GetWorkDays()
        {
            int Days = 0;
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection();

                int wDays = 0;
                StoredProcStatement sp = new StoredProcStatement("srvsys_work_days");
                // wDays only supplies the parameter's initial value. The variable is not bound to
                // the parameter, so it is assigned again from the parameter's Value after
                // execution.
                sp.Parameters.Add(new Parameter("w_days", wDays, ParameterDirection.Output));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                // The procedure is run through ExecuteReader, closed at once so that the output
                // parameter read next is filled in.
                SqlManager.ExecuteReader(cmd).Close();

                // The parameter is looked up under its name with a leading @, so the built command
                // must hold it under that form. The value goes through ToString and int.Parse: 21
                // becomes "21" and then 21, while a DBNull value becomes "" and raises a
                // FormatException, which is wrapped below because it is a SystemException.
                IDataParameter paramWDays = (IDataParameter)cmd.Parameters["@w_days"];
                wDays = int.Parse(paramWDays.Value.ToString());

                Days = wDays;
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to retrieve work days", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }

            return Days;
        }

        /// <summary>
        /// Fills CostHistory with cost rows for one author between DateFrom and DateTo. The
        /// transaction-type, expense-type and bill-flag strings are passed through as given, so any
        /// list format inside TranTypes is agreed between the caller and the procedure.
        /// </summary>
        public ResourceCostsDataSet GetResourceCosts(string Action, string Author, DateTime DateFrom, DateTime DateTo, string TranTypes, string ExpType, string BillFlag, int MaxRecords)
        {
            ResourceCostsDataSet DS = new ResourceCostsDataSet();

            IDbConnection conn = null;
            try
            {
                conn = _connectionManager.CreateConnection();

                StoredProcStatement sp = new StoredProcStatement("usp_re_re_GetResourceCosts");
                sp.Parameters.Add(new Parameter("p_action", Action));
                sp.Parameters.Add(new Parameter("p_mc_ppl", Author));
                sp.Parameters.Add(new Parameter("p_mc_date_from", DateFrom));
                sp.Parameters.Add(new Parameter("p_mc_date_to", DateTo));
                sp.Parameters.Add(new Parameter("p_mc_tr_type", TranTypes));
                sp.Parameters.Add(new Parameter("p_mc_exp_type", ExpType));
                sp.Parameters.Add(new Parameter("p_bill_flag", BillFlag));
                sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);
                da.Fill(DS.CostHistory);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to obtain Resource costs from the database.", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }

            return DS;
        }

        /// <summary>
        /// Changes one resource's password through a dedicated procedure and records actUser as the
        /// acting user. The single call still runs in its own transaction, which is committed only
        /// when ExecuteNonQuery returns without throwing.
        /// </summary>
        public void UpdatePassword(string re_res_no, string re_password, string actUser)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = _connectionManager.CreateConnection();
                tran = conn.BeginTransaction();

                StoredProcStatement sp = new StoredProcStatement("usp_re_re_UpdatePassword");
                sp.Parameters.Add(new Parameter("p_re_res_no", re_res_no));
                sp.Parameters.Add(new Parameter("p_re_password", re_password));
                sp.Parameters.Add(new Parameter("p_act_user", actUser));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                // A command run on a connection that has a pending transaction must carry that
                // transaction, so it is set before the call is executed.
                cmd.Transaction = tran;

                _connectionManager.ExecuteNonQuery(cmd);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Unable to update resources", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }
        }

        /// <summary>
        /// Hands a resource's work to another author with a single procedure call; four bools
        /// choose whether bring-ups, folios, diaries and matters move. The bools are passed as bool
        /// values, unlike SearchBySkills, which converts its flags to 1 or 0.
        /// </summary>
        public void TransferUser(string re_res_no, string new_author, string actUser, bool transferBringUps, bool transferFolios, bool transferDiaries, bool transferMatters)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = _connectionManager.CreateConnection();
                tran = conn.BeginTransaction();

                StoredProcStatement sp = new StoredProcStatement("srvre_transfer");
                sp.Parameters.Add(new Parameter("w_re_res_no", re_res_no));
                sp.Parameters.Add(new Parameter("w_new_author", new_author));
                sp.Parameters.Add(new Parameter("w_login_user", actUser));
                sp.Parameters.Add(new Parameter("w_transfer_bringups", transferBringUps));
                sp.Parameters.Add(new Parameter("w_transfer_folios", transferFolios));
                sp.Parameters.Add(new Parameter("w_transfer_diaries", transferDiaries));
                sp.Parameters.Add(new Parameter("w_transfer_matters", transferMatters));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                cmd.Transaction = tran;

                _connectionManager.ExecuteNonQuery(cmd);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Unable to update resources", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }
        }

        /// <summary>
        /// Same shape as TransferUser but with no choice flags: the procedure receives only the old
        /// resource number, the new author and the acting user, inside a transaction of its own.
        /// </summary>
        public void CombineUser(string re_res_no, string new_author, string actUser)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = _connectionManager.CreateConnection();
                tran = conn.BeginTransaction();

                StoredProcStatement sp = new StoredProcStatement("srvre_combine");
                sp.Parameters.Add(new Parameter("w_re_res_no", re_res_no));
                sp.Parameters.Add(new Parameter("w_new_author", new_author));
                sp.Parameters.Add(new Parameter("w_login_user", actUser));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                cmd.Transaction = tran;

                _connectionManager.ExecuteNonQuery(cmd);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Unable to update resources", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }
        }

        /// <summary>
        /// Sends the old resource number, the new work unit, the new contact, location, position
        /// and ppl values, the effective date and the new resource number to srvre_transferwu in
        /// one call. Unlike TransferUser and CombineUser, it starts no transaction, so nothing here
        /// commits or rolls back.
        /// </summary>
        public void TransferWorkUnit(string old_res_no, string new_wu, string new_phone_no, string new_ext_no,
            string new_mob_phone, string new_location, string new_position, 
            string new_ppl, DateTime new_eff_date, string new_res_no, string loginUser)
        {
            IDbConnection conn = null;

            try
            {
                conn = _connectionManager.CreateConnection();

                StoredProcStatement sp = new StoredProcStatement("srvre_transferwu");
                sp.Parameters.Add(new Parameter("w_old_res_no", old_res_no));
                sp.Parameters.Add(new Parameter("w_new_wu", new_wu));
                sp.Parameters.Add(new Parameter("w_new_phone_no", new_phone_no));
                sp.Parameters.Add(new Parameter("w_new_ext_no", new_ext_no));
                sp.Parameters.Add(new Parameter("w_new_mob_phone", new_mob_phone));
                sp.Parameters.Add(new Parameter("w_new_location", new_location));
                sp.Parameters.Add(new Parameter("w_new_position", new_position));
                sp.Parameters.Add(new Parameter("w_new_ppl", new_ppl));
                sp.Parameters.Add(new Parameter("w_new_eff_date", new_eff_date));
                sp.Parameters.Add(new Parameter("w_new_res_no", new_res_no));
                sp.Parameters.Add(new Parameter("w_login_user", loginUser));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                _connectionManager.ExecuteNonQuery(cmd);

            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to transfer author to new work unit", se);
            }
            finally
            {
                // Close is called on any non-null connection without checking its state; calling
                // Close on an already closed ADO.NET connection is allowed.
                if (conn != null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Saves every Added or Modified resource row in one transaction, so either all the rows in
        /// the set are written or none are.
        /// </summary>
        public void UpdateResources(ResourcesDataSet dsResources)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = _connectionManager.CreateConnection();
                tran = conn.BeginTransaction();

                UpdateResources(dsResources, tran);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Unable to update resources", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }
        }

        /// <summary>
        /// Overload that takes a transaction; AddResourceSecurity also uses it to save a password
        /// change together with the matter and security rows. It takes the connection from tran, so
        /// the caller opens, commits and closes. Row changes are not accepted afterwards, so the
        /// rows keep their Added or Modified state in the caller's data set.
        /// </summary>
        internal void UpdateResources(ResourcesDataSet dsResources, IDbTransaction tran)
        {
            if (dsResources.Resources == null)
                return;

            foreach (ResourcesDataSet.ResourcesRow row in dsResources.Resources.Rows)
            {
                string Action = "";
                // Only Added and Modified rows are sent. Unchanged and Deleted rows are skipped,
                // because removals go through DeleteResource with a DeleteDataSet. For an Added
                // row, re_act_date is reset to now before it is read into the parameter; a
                // Modified row sends the date it already holds.
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        Action = "Add";
                        row.re_act_date = DateTime.Now;
                        break;
                    case DataRowState.Modified:
                        Action = "Modify";
                        break;
                    default:
                        continue;
                }

                StoredProcStatement sp = new StoredProcStatement("gsp_re_re_Update");
                sp.Parameters.Add(new Parameter("p_action", Action));
                sp.Parameters.Add(new Parameter("p_re_act_date", row.re_act_date));
                sp.Parameters.Add(new Parameter("p_re_act_rate", row.re_act_rate));
                sp.Parameters.Add(new Parameter("p_re_act_usr", row.re_act_usr));
                sp.Parameters.Add(new Parameter("p_re_bc", row.re_bc));
                sp.Parameters.Add(new Parameter("p_re_chg_rate", row.re_chg_rate));
                sp.Parameters.Add(new Parameter("p_re_client_no", row.re_client_no));
                // A few columns are read through the untyped indexer, which returns DBNull.Value
                // for a null column, whereas a typed property getter throws StrongTypingException.
                // re_limit_po gets an explicit Is...Null test for the same reason. Every column
                // read through a typed property must therefore hold a value.
                sp.Parameters.Add(new Parameter("p_re_date_pwc", row["re_date_pwc"]));
                sp.Parameters.Add(new Parameter("p_re_date_terminated", row["re_date_terminated"]));
                sp.Parameters.Add(new Parameter("p_re_descript", row.re_descript));
                sp.Parameters.Add(new Parameter("p_re_eff_date", row.re_eff_date));
                sp.Parameters.Add(new Parameter("p_re_email_address", row.re_email_address));
                sp.Parameters.Add(new Parameter("p_re_ext_no", row.re_ext_no));
                sp.Parameters.Add(new Parameter("p_re_id", row.re_id));
                sp.Parameters.Add(new Parameter("p_re_limit", row.re_limit));
                if (row.Isre_limit_poNull())
                    sp.Parameters.Add(new Parameter("p_re_limit_po", System.DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_re_limit_po", row.re_limit_po));
                sp.Parameters.Add(new Parameter("p_re_location", row.re_location));
                sp.Parameters.Add(new Parameter("p_re_mob_phone", row.re_mob_phone));
                sp.Parameters.Add(new Parameter("p_re_office", row.re_office));
                sp.Parameters.Add(new Parameter("p_re_old_act_rate", row.re_old_act_rate));
                sp.Parameters.Add(new Parameter("p_re_old_chg_rate", row.re_old_chg_rate));
                sp.Parameters.Add(new Parameter("p_re_old_office", row.re_old_office));
                sp.Parameters.Add(new Parameter("p_re_old_type", row.re_old_type));
                sp.Parameters.Add(new Parameter("p_re_password", row["re_password"]));
                sp.Parameters.Add(new Parameter("p_re_phone_no", row.re_phone_no));
                sp.Parameters.Add(new Parameter("p_re_position", row.re_position));
                sp.Parameters.Add(new Parameter("p_re_ppl", row.re_ppl));
                sp.Parameters.Add(new Parameter("p_re_remarks", row.re_remarks));
                sp.Parameters.Add(new Parameter("p_re_res_no", row.re_res_no));
                sp.Parameters.Add(new Parameter("p_re_scan_op_no", row.re_scan_op_no));
                sp.Parameters.Add(new Parameter("p_re_sdescript", row.re_sdescript));
                sp.Parameters.Add(new Parameter("p_re_system_access", row.re_system_access));
                sp.Parameters.Add(new Parameter("p_re_type", row.re_type));
                sp.Parameters.Add(new Parameter("p_re_fte", row.re_fte));
                sp.Parameters.Add(new Parameter("p_re_outlooktasks_override", row.re_outlooktasks_override));
                sp.Parameters.Add(new Parameter("p_re_2fa_secret", row.re_2fa_secret));
                sp.Parameters.Add(new Parameter("p_re_sync_emails", row.re_sync_emails));


                IDbCommand cmd = sp.Command;
                // The command uses the transaction's connection, so all rows go over the one
                // connection the caller opened, in the caller's transaction.
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;

                // One procedure call per row. If a later row fails, the calls already made are
                // undone only when the caller rolls back.
                _connectionManager.ExecuteNonQuery(cmd);

            }

        }

        /// <summary>
        /// Deletes the resources listed in a DeleteDataSet, where each row gives an id plus the
        /// acting date and user sent with the delete. All rows go in one transaction, so one failed
        /// delete undoes the others.
        /// </summary>
        public void DeleteResource(DeleteDataSet dds)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = _connectionManager.CreateConnection();
                tran = conn.BeginTransaction();

                DeleteResource(dds, tran);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Delete resource error", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }
        }

        internal void DeleteResource(DeleteDataSet dds, IDbTransaction tran)
        {

            // Every row in the Delete table is sent, whatever its row state. An empty table sends
            // nothing, and the outer transaction then commits with no change.
            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                StoredProcStatement sp = new StoredProcStatement("gsp_re_re_Delete");
                sp.Parameters.Add(new Parameter("p_action", "Delete"));
                sp.Parameters.Add(new Parameter("p_re_act_date", row.act_date));
                sp.Parameters.Add(new Parameter("p_re_act_usr", row.act_user));
                sp.Parameters.Add(new Parameter("p_re_id", row.id));

                IDbCommand cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;

                _connectionManager.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Reads one skill record inside a transaction that wraps only a read, using the same open,
        /// call, commit pattern as the writes. The internal overload throws when no row matches the
        /// id.
        /// </summary>
        public ResAttributesDataSet GetResourceSkillRecord(int rea_id)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            ResAttributesDataSet ds = new ResAttributesDataSet();

            try
            {
                conn = _connectionManager.CreateConnection();
                tran = conn.BeginTransaction();

                ds = GetResourceSkillRecord(rea_id, tran);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Get resource skill error", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }

            return ds;
        }

        /// <summary>
        /// Can run inside a caller's transaction, so the read sees changes that transaction has
        /// made but not yet committed.
        /// </summary>
        internal ResAttributesDataSet GetResourceSkillRecord(int rea_id, IDbTransaction tran)
        {
            ResAttributesDataSet ds = new ResAttributesDataSet();

            StoredProcStatement sp = new StoredProcStatement("usp_re_rea_GetResourceAttibuteRecord");
            sp.Parameters.Add(new Parameter("p_rea_id", rea_id));

            IDbCommand cmd = sp.Command;
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;

            DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);
            da.Fill(ds.Resource_Attr);

            if (ds.Resource_Attr.Rows.Count == 0)
                throw new ServiceException("Resource skill record not found");

            return ds;
        }

        /// <summary>
        /// Template skill row with empty strings, rea_ID 0 and today's rea_date. Because it is
        /// added to its table, UpdateResourceSkills saves it with action "Add".
        /// </summary>
        public ResAttributesDataSet GetNewResSkillRecord()
        {
            ResAttributesDataSet.Resource_AttrRow rea = null;
            ResAttributesDataSet ds = new ResAttributesDataSet();

            rea = ds.Resource_Attr.NewResource_AttrRow();
            rea.rea_act_date = System.DateTime.Now;
            rea.rea_act_user = "";
            rea.rea_attr = "";
            rea.rea_date = System.DateTime.Today;
            rea.rea_ID = 0;
            rea.rea_remarks = "";
            rea.rea_res_no = "";
            rea.rea_type = "";
                        
            ds.Resource_Attr.Rows.Add(rea);

            return ds;
        }

        /// <summary>
        /// Fills the ResourceAttr table of the search data set, which is a different table from the
        /// Resource_Attr table of ResAttributesDataSet used for single records and updates.
        /// </summary>
        private ResAttributesSearchDataSet ExecuteSkillSearch(StoredProcStatement sp)
        {

            IDbConnection conn = null;

            ResAttributesSearchDataSet ds = new ResAttributesSearchDataSet();

            try
            {
                conn = _connectionManager.CreateConnection();
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);
                da.Fill(ds.ResourceAttr);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Resource skill search error", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }

            return ds;
        }

        public ResAttributesSearchDataSet SearchSkillsByResource(string rea_res_no)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_re_rea_SearchbyResource");
            sp.Parameters.Add(new Parameter("p_rea_res_no", rea_res_no));

            return ExecuteSkillSearch(sp);
        }

        public void UpdateResourceSkills(ResAttributesDataSet dsResAttributes)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = _connectionManager.CreateConnection();
                tran = conn.BeginTransaction();

                UpdateResourceSkills(dsResAttributes, tran);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Unable to update resource skill", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }
        }

        /// <summary>
        /// Follows the same row-state rules as UpdateResources: an Added row gets rea_act_date
        /// reset to now and action "Add", a Modified row goes as "Modify", and other rows are
        /// skipped. rea_date is the only column tested for null, and it is sent as DBNull when it
        /// is null.
        /// </summary>
        internal void UpdateResourceSkills(ResAttributesDataSet dsResAttributes, IDbTransaction tran)
        {
            if (dsResAttributes.Resource_Attr == null)
                return;

            foreach (ResAttributesDataSet.Resource_AttrRow row in dsResAttributes.Resource_Attr.Rows)
            {
                string Action = "";
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        Action = "Add";
                        row.rea_act_date = DateTime.Now;
                        break;
                    case DataRowState.Modified:
                        Action = "Modify";
                        break;
                    default:
                        continue;
                }

                StoredProcStatement sp = new StoredProcStatement("gsp_re_rea_Update");
                sp.Parameters.Add(new Parameter("p_action", Action));
                sp.Parameters.Add(new Parameter("p_rea_act_date", row.rea_act_date));
                sp.Parameters.Add(new Parameter("p_rea_act_user", row.rea_act_user));
                sp.Parameters.Add(new Parameter("p_rea_attr", row.rea_attr));

                if (row.Isrea_dateNull())
                    sp.Parameters.Add(new Parameter("p_rea_date", System.DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_rea_date", row.rea_date));

                sp.Parameters.Add(new Parameter("p_rea_id", row.rea_ID));
                sp.Parameters.Add(new Parameter("p_rea_remarks", row.rea_remarks));
                sp.Parameters.Add(new Parameter("p_rea_res_no", row.rea_res_no));
                sp.Parameters.Add(new Parameter("p_rea_type", row.rea_type));

                IDbCommand cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;

                _connectionManager.ExecuteNonQuery(cmd);

            }

        }

        /// <summary>
        /// Removes skill records by id in one transaction, following the same pattern as
        /// DeleteResource, with one gsp_re_rea_Delete call per row.
        /// </summary>
        public void DeleteResourceSkill(DeleteDataSet dds)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = _connectionManager.CreateConnection();
                tran = conn.BeginTransaction();

                DeleteResourceSkill(dds, tran);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Delete resource error", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }
        }

        internal void DeleteResourceSkill(DeleteDataSet dds, IDbTransaction tran)
        {

            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                StoredProcStatement sp = new StoredProcStatement("gsp_re_rea_Delete");
                sp.Parameters.Add(new Parameter("p_action", "Delete"));
                sp.Parameters.Add(new Parameter("p_rea_act_date", row.act_date));
                sp.Parameters.Add(new Parameter("p_rea_act_user", row.act_user));
                sp.Parameters.Add(new Parameter("p_rea_id", row.id));

                IDbCommand cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;

                _connectionManager.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Fills VRes_Bill_History for SearchBillHistoryByResource, which filters by resource
        /// number, year beginning date and period number.
        /// </summary>
        private ResBillHistorySearchDataSet ExecuteBillHistorySearch(StoredProcStatement sp)
        {

            IDbConnection conn = null;

            ResBillHistorySearchDataSet ds = new ResBillHistorySearchDataSet();

            try
            {
                conn = _connectionManager.CreateConnection();
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);
                da.Fill(ds.VRes_Bill_History);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Resource bill history search error", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }

            return ds;
        }

        public ResBillHistorySearchDataSet SearchBillHistoryByResource(string rbh_res_no, DateTime rbh_ybd, int rbh_pno)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_re_rbh_SearchbyResource");
            sp.Parameters.Add(new Parameter("p_rbh_res_no", rbh_res_no));
            sp.Parameters.Add(new Parameter("p_rbh_ybd", rbh_ybd));
            sp.Parameters.Add(new Parameter("p_rbh_pno", rbh_pno));

            return ExecuteBillHistorySearch(sp);
        }

        /// <summary>
        /// Fills VRes_Performance for SearchPerformanceByAuthor, which passes only the resource
        /// number to the procedure.
        /// </summary>
        private ResPerformanceSearchDataSet ExecutePerformanceSearch(StoredProcStatement sp)
        {

            IDbConnection conn = null;

            ResPerformanceSearchDataSet ds = new ResPerformanceSearchDataSet();
            // With constraints off, rows that break the typed table's keys, uniqueness or non-null
            // rules still load instead of raising ConstraintException. The setting stays off on
            // the data set returned to the caller.
            ds.EnforceConstraints = false;

            try
            {
                conn = _connectionManager.CreateConnection();
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);
                da.Fill(ds.VRes_Performance);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Resource performance search error", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }

            return ds;
        }

        public ResPerformanceSearchDataSet SearchPerformanceByAuthor(string rep_res_no)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_re_rep_SearchbyAuthorAll");

            sp.Parameters.Add(new Parameter("p_rep_res_no", rep_res_no));


            return ExecutePerformanceSearch(sp);
        }


        /// <summary>
        /// Fills an untyped DataSet, so the adapter turns each result set from the procedure into
        /// its own table, named Table, Table1 and so on. Callers find the data by table position
        /// rather than through a typed table.
        /// </summary>
        public DataSet GetAuthorAgedBalances(string author, DateTime ybd, int period)
        {
            DataSet ds = new DataSet();

            IDbConnection conn = null;
            try
            {
                conn = _connectionManager.CreateConnection();

                StoredProcStatement sp = new StoredProcStatement("usp_re_rep_AuthorAgedBalance");
                sp.Parameters.Add(new Parameter("p_cma_ppl", author));
                sp.Parameters.Add(new Parameter("p_ybd", ybd));
                sp.Parameters.Add(new Parameter("p_pno", period));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);
                da.Fill(ds);

            }
            catch (SystemException se)
            {
                string msg = "Unable able to obtain Author Aged Balances";
                throw new ServiceException(msg, se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }

            return ds;
        }

        /// <summary>
        /// Sends an empty string as p_wu and the author as p_res_no to srvcm_cmctbau, and returns
        /// every result set as an untyped table.
        /// </summary>
        public DataSet GetAuthorAgedWIP(string Author)
        {
            DataSet ds = new DataSet();

            IDbConnection conn = null;
            try
            {
                conn = _connectionManager.CreateConnection();

                StoredProcStatement sp = new StoredProcStatement("srvcm_cmctbau");
                sp.Parameters.Add(new Parameter("p_wu", ""));
                sp.Parameters.Add(new Parameter("p_res_no", Author));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);
                da.Fill(ds);
            }
            catch (SystemException se)
            {
                string msg = "Unable able to obtain Aged WIP";
                throw new ServiceException(msg, se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }

            return ds;
        }

        /// <summary>
        /// Fills Resource_Days for the two year-beginning-date searches; deciding what zero rows or
        /// several rows mean is left to those callers.
        /// </summary>
        private ResDaysDataSet ExecuteDaysSearch(StoredProcStatement sp)
        {

            IDbConnection conn = null;

            ResDaysDataSet ds = new ResDaysDataSet();

            try
            {
                conn = _connectionManager.CreateConnection();
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);
                da.Fill(ds.Resource_Days);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Budget parameter search error", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }

            return ds;
        }

        /// <summary>
        /// Always gives the caller a single row: one match is returned as it is, no match is
        /// replaced by the template from GetNewResDaysRecord, and two or more matches throw. The
        /// template is in the Added state, so saving it through UpdateResourceDays inserts a row
        /// rather than modifying one.
        /// </summary>
        public ResDaysDataSet SearchResDaysByYbd(DateTime rd_ybd)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_re_rd_SearchByYbd");
            sp.Parameters.Add(new Parameter("p_rd_ybd", rd_ybd));

            ResDaysDataSet ds = ExecuteDaysSearch(sp);

            // For example, a date with no stored row returns a template whose rd_ybd is today
            // rather than the date searched, and a date with three stored rows throws.
            if (ds.Resource_Days.Rows.Count == 0)
            {
                ds = GetNewResDaysRecord();
            }
            else if (ds.Resource_Days.Rows.Count > 1)
                throw new ServiceException("More than one record exists for selected year beginning date");

            return ds;
        }

        /// <summary>
        /// Same rules as SearchResDaysByYbd, with the resource number added and different parameter
        /// names, p_ydate and p_res_no. Neither argument is copied into the fallback template.
        /// </summary>
        public ResDaysDataSet SearchResDaysByYbdAuthor(DateTime rd_ybd, string resource)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_re_rd_SearchByYbdAuthor");
            sp.Parameters.Add(new Parameter("p_ydate", rd_ybd));
            sp.Parameters.Add(new Parameter("p_res_no", resource));

            ResDaysDataSet ds = ExecuteDaysSearch(sp);

            if (ds.Resource_Days.Rows.Count == 0)
            {
                ds = GetNewResDaysRecord();
            }
            else if (ds.Resource_Days.Rows.Count > 1)
                throw new ServiceException("More than one record exists for selected year beginning date");

            return ds;
        }

        public void UpdateResourceDays(ResDaysDataSet dsResDays)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = _connectionManager.CreateConnection();
                tran = conn.BeginTransaction();

                UpdateResourceDays(dsResDays, tran);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Unable to update budget parameter", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }
        }


        /// <summary>
        /// Same Add and Modify handling as UpdateResources. The columns that may be null, namely
        /// rd_act_date, rd_bud, rd_default_units and the thirteen rd_first_day columns, are tested
        /// with their Is...Null methods and sent as DBNull. The rest are read through typed
        /// properties and must hold values.
        /// </summary>
        internal void UpdateResourceDays(ResDaysDataSet dsResDays, IDbTransaction tran)
        {
            if (dsResDays.Resource_Days == null)
                return;

            foreach (ResDaysDataSet.Resource_DaysRow row in dsResDays.Resource_Days.Rows)
            {
                string Action = "";
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        Action = "Add";
                        row.rd_act_date = DateTime.Now;
                        break;
                    case DataRowState.Modified:
                        Action = "Modify";
                        break;
                    default:
                        continue;
                }

                StoredProcStatement sp = new StoredProcStatement("gsp_re_rd_Update");
                sp.Parameters.Add(new Parameter("p_action", Action));

                if (row.Isrd_act_dateNull())
                    sp.Parameters.Add(new Parameter("p_rd_act_date", System.DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_rd_act_date", row.rd_act_date));

                sp.Parameters.Add(new Parameter("p_rd_act_usr", row.rd_act_usr));


                if (row.Isrd_budNull())
                    sp.Parameters.Add(new Parameter("p_rd_bud", System.DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_rd_bud", row.rd_bud));

                sp.Parameters.Add(new Parameter("p_rd_days_1", row.rd_days_1));
                sp.Parameters.Add(new Parameter("p_rd_days_10", row.rd_days_10));
                sp.Parameters.Add(new Parameter("p_rd_days_11", row.rd_days_11));
                sp.Parameters.Add(new Parameter("p_rd_days_12", row.rd_days_12));
                sp.Parameters.Add(new Parameter("p_rd_days_13", row.rd_days_13));
                sp.Parameters.Add(new Parameter("p_rd_days_2", row.rd_days_2));
                sp.Parameters.Add(new Parameter("p_rd_days_3", row.rd_days_3));
                sp.Parameters.Add(new Parameter("p_rd_days_4", row.rd_days_4));
                sp.Parameters.Add(new Parameter("p_rd_days_5", row.rd_days_5));
                sp.Parameters.Add(new Parameter("p_rd_days_6", row.rd_days_6));
                sp.Parameters.Add(new Parameter("p_rd_days_7", row.rd_days_7));
                sp.Parameters.Add(new Parameter("p_rd_days_8", row.rd_days_8));
                sp.Parameters.Add(new Parameter("p_rd_days_9", row.rd_days_9));
                sp.Parameters.Add(new Parameter("p_rd_days_debtors", row.rd_days_debtors));
                sp.Parameters.Add(new Parameter("p_rd_days_wip", row.rd_days_wip));
                sp.Parameters.Add(new Parameter("p_rd_default_leave", row.rd_default_leave));

                if (row.Isrd_default_unitsNull())
                    sp.Parameters.Add(new Parameter("p_rd_default_units", System.DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_rd_default_units", row.rd_default_units));

                sp.Parameters.Add(new Parameter("p_rd_default_wo", row.rd_default_wo));

                if (row.Isrd_first_day_1Null())
                    sp.Parameters.Add(new Parameter("p_rd_first_day_1", System.DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_rd_first_day_1", row.rd_first_day_1));

                if (row.Isrd_first_day_2Null())
                    sp.Parameters.Add(new Parameter("p_rd_first_day_2", System.DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_rd_first_day_2", row.rd_first_day_2));

                if (row.Isrd_first_day_3Null())
                    sp.Parameters.Add(new Parameter("p_rd_first_day_3", System.DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_rd_first_day_3", row.rd_first_day_3));

                if (row.Isrd_first_day_4Null())
                    sp.Parameters.Add(new Parameter("p_rd_first_day_4", System.DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_rd_first_day_4", row.rd_first_day_4));


                if (row.Isrd_first_day_5Null())
                    sp.Parameters.Add(new Parameter("p_rd_first_day_5", System.DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_rd_first_day_5", row.rd_first_day_5));


                if (row.Isrd_first_day_6Null())
                    sp.Parameters.Add(new Parameter("p_rd_first_day_6", System.DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_rd_first_day_6", row.rd_first_day_6));


                if (row.Isrd_first_day_7Null())
                    sp.Parameters.Add(new Parameter("p_rd_first_day_7", System.DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_rd_first_day_7", row.rd_first_day_7));


                if (row.Isrd_first_day_8Null())
                    sp.Parameters.Add(new Parameter("p_rd_first_day_8", System.DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_rd_first_day_8", row.rd_first_day_8));


                if (row.Isrd_first_day_9Null())
                    sp.Parameters.Add(new Parameter("p_rd_first_day_9", System.DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_rd_first_day_9", row.rd_first_day_9));

                if (row.Isrd_first_day_10Null())
                    sp.Parameters.Add(new Parameter("p_rd_first_day_10", System.DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_rd_first_day_10", row.rd_first_day_10));


                if (row.Isrd_first_day_11Null())
                    sp.Parameters.Add(new Parameter("p_rd_first_day_11", System.DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_rd_first_day_11", row.rd_first_day_11));

                if (row.Isrd_first_day_12Null())
                    sp.Parameters.Add(new Parameter("p_rd_first_day_12", System.DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_rd_first_day_12", row.rd_first_day_12));

                if (row.Isrd_first_day_13Null())
                    sp.Parameters.Add(new Parameter("p_rd_first_day_13", System.DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_rd_first_day_13", row.rd_first_day_13));

                sp.Parameters.Add(new Parameter("p_rd_id", row.rd_ID));
                sp.Parameters.Add(new Parameter("p_rd_ybd", row.rd_ybd));

                sp.Parameters.Add(new Parameter("p_rd_bfwip_pc", row.rd_bfwip_pc));
                sp.Parameters.Add(new Parameter("p_rd_workdone_pc", row.rd_workdone_pc));

                IDbCommand cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;

                _connectionManager.ExecuteNonQuery(cmd);

            }

        }

        /// <summary>
        /// Runs the srvcm_cmprmr report over the resource range ResourceFrom to ResourceTo, passing
        /// the report, sequence, year indicator, period and level through unchanged. Every result
        /// set comes back as an untyped table, in the order the procedure returns them.
        /// </summary>
        public DataSet SearchReportByResource(string Report, string Sequence, string ResourceFrom, string ResourceTo, string YearInd,
            int Period, int Level)
        {
            DataSet ds = new DataSet();

            IDbConnection conn = null;
            try
            {
                conn = _connectionManager.CreateConnection();

                StoredProcStatement sp = new StoredProcStatement("srvcm_cmprmr");

                sp.Parameters.Add(new Parameter("w_report", Report));
                sp.Parameters.Add(new Parameter("w_seq", Sequence));
                sp.Parameters.Add(new Parameter("w_from", ResourceFrom));
                sp.Parameters.Add(new Parameter("w_to", ResourceTo));
                sp.Parameters.Add(new Parameter("w_year_ind", YearInd));
                sp.Parameters.Add(new Parameter("w_per_no", Period));
                sp.Parameters.Add(new Parameter("w_level", Level));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);
                da.Fill(ds);

            }
            catch (SystemException se)
            {
                throw new ServiceException("Search by report error", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }

            return ds;
        }

        /// <summary>
        /// Template target row: every numeric column starts at 0 except rt_workdone_pc, which
        /// starts at 100. rt_fixed is "N", rt_billing_template is empty, and rt_ybd is the current
        /// date and time rather than today's date alone.
        /// </summary>
        public ResTargetsDataSet GetNewResTargetRecord()
        {
            ResTargetsDataSet.Resource_TargetsRow rt = null;
            ResTargetsDataSet ds = new ResTargetsDataSet();

            // NewRow is cast to the typed row class; this works because a typed table's NewRow
            // creates an instance of that class.
            var tmp = ds.Resource_Targets.NewRow();
            rt = (ResTargetsDataSet.Resource_TargetsRow) tmp;
            rt.rt_act_date = System.DateTime.Now;
            rt.rt_act_rate = 0m;
            rt.rt_act_usr = "";
            rt.rt_fixed = "N";
            rt.rt_gno_days = 0;
            rt.rt_gtarget = 0m;
            rt.rt_gtotal_units = 0m;
            rt.rt_ID = 0;
            rt.rt_no_days_1 = 0;
            rt.rt_no_days_2 = 0;
            rt.rt_no_days_3 = 0;
            rt.rt_no_days_4 = 0;
            rt.rt_no_days_5 = 0;
            rt.rt_no_days_6 = 0;
            rt.rt_no_days_7 = 0;
            rt.rt_no_days_8 = 0;
            rt.rt_no_days_9 = 0;
            rt.rt_no_days_10 = 0;
            rt.rt_no_days_11 = 0;
            rt.rt_no_days_12 = 0;
            rt.rt_no_days_13 = 0;
            rt.rt_op_wip = 0m;
            rt.rt_rate = 0m;
            rt.rt_res_no = "";
            rt.rt_target_1 = 0m;
            rt.rt_target_2 = 0m;
            rt.rt_target_3 = 0m;
            rt.rt_target_4 = 0m;
            rt.rt_target_5 = 0m;
            rt.rt_target_6 = 0m;
            rt.rt_target_7 = 0m;
            rt.rt_target_8 = 0m;
            rt.rt_target_9 = 0m;
            rt.rt_target_10 = 0m;
            rt.rt_target_11 = 0m;
            rt.rt_target_12 = 0m;
            rt.rt_target_13 = 0m;
            rt.rt_total_units_1 = 0m;
            rt.rt_total_units_2 = 0m;
            rt.rt_total_units_3 = 0m;
            rt.rt_total_units_4 = 0m;
            rt.rt_total_units_5 = 0m;
            rt.rt_total_units_6 = 0m;
            rt.rt_total_units_7 = 0m;
            rt.rt_total_units_8 = 0m;
            rt.rt_total_units_9 = 0m;
            rt.rt_total_units_10 = 0m;
            rt.rt_total_units_11 = 0m;
            rt.rt_total_units_12 = 0m;
            rt.rt_total_units_13 = 0m;
            rt.rt_units_1 = 0m;
            rt.rt_units_2 = 0m;
            rt.rt_units_3 = 0m;
            rt.rt_units_4 = 0m;
            rt.rt_units_5 = 0m;
            rt.rt_units_6 = 0m;
            rt.rt_units_7 = 0m;
            rt.rt_units_8 = 0m;
            rt.rt_units_9 = 0m;
            rt.rt_units_10 = 0m;
            rt.rt_units_11 = 0m;
            rt.rt_units_12 = 0m;
            rt.rt_units_13 = 0m;
            rt.rt_wip_1 = 0m;
            rt.rt_wip_2 = 0m;
            rt.rt_wip_3 = 0m;
            rt.rt_wip_4 = 0m;
            rt.rt_wip_5 = 0m;
            rt.rt_wip_6 = 0m;
            rt.rt_wip_7 = 0m;
            rt.rt_wip_8 = 0m;
            rt.rt_wip_9 = 0m;
            rt.rt_wip_10 = 0m;
            rt.rt_wip_11 = 0m;
            rt.rt_wip_12 = 0m;
            rt.rt_wip_13 = 0m;
            rt.rt_wo_pc_1 = 0m;
            rt.rt_wo_pc_2 = 0m;
            rt.rt_wo_pc_3 = 0m;
            rt.rt_wo_pc_4 = 0m;
            rt.rt_wo_pc_5 = 0m;
            rt.rt_wo_pc_6 = 0m;
            rt.rt_wo_pc_7 = 0m;
            rt.rt_wo_pc_8 = 0m;
            rt.rt_wo_pc_9 = 0m;
            rt.rt_wo_pc_10 = 0m;
            rt.rt_wo_pc_11 = 0m;
            rt.rt_wo_pc_12 = 0m;
            rt.rt_wo_pc_13 = 0m;
            rt.rt_ybd = System.DateTime.Now;
            rt.rt_workdone_pc = 100m;
            rt.rt_bfwip_pc = 0m;
            rt.rt_billing_template = "";

            // Adding the row puts it in the Added state, so UpdateResTarget saves it with action
            // "Add" and rt_ID 0.
            ds.Resource_Targets.Rows.Add(rt);

            return ds;
        }

        /// <summary>
        /// Fills Resource_Targets for both target searches and returns the rows as they are;
        /// SearchTargetsByResYbd adds its own count check.
        /// </summary>
        private ResTargetsDataSet ExecuteTargetSearch(StoredProcStatement sp)
        {
            ResTargetsDataSet ds = new ResTargetsDataSet();

            IDbConnection conn = null;

            try
            {
                conn = _connectionManager.CreateConnection();
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);
                da.Fill(ds.Resource_Targets);

            }
            catch (SystemException se)
            {
                throw new ServiceException("Resource target search error", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }

            return ds;
        }

        public ResTargetsDataSet SearchTargetsByResource(string rt_res_no)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_re_rt_SearchByResource");
            sp.Parameters.Add(new Parameter("p_rt_res_no", rt_res_no));

            return ExecuteTargetSearch(sp);
        }

        /// <summary>
        /// Unlike the days searches, zero rows come back as an empty table and are not replaced by
        /// a template. Only more than one row throws.
        /// </summary>
        public ResTargetsDataSet SearchTargetsByResYbd(string rt_res_no, DateTime rt_ybd)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_re_rt_SearchByResYbd");
            sp.Parameters.Add(new Parameter("p_rt_res_no", rt_res_no));
            sp.Parameters.Add(new Parameter("p_rt_ybd", rt_ybd));
            ResTargetsDataSet ds = ExecuteTargetSearch(sp);

            if (ds.Resource_Targets.Rows.Count > 1)
                throw new ServiceException("More than one record exists for the selected resource");

            return ds;
        }

        public void UpdateResTarget(ResTargetsDataSet dsResTarget)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = _connectionManager.CreateConnection();
                tran = conn.BeginTransaction();

                UpdateResTarget(dsResTarget, tran);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Unable to update resource budget", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }
        }

        /// <summary>
        /// Same Add and Modify handling as the other updates. Every column, including all thirteen
        /// period values of no_days, target, total_units, units, wip and wo_pc, is read through
        /// typed properties, so each must hold a value; rows from GetNewResTargetRecord meet this
        /// because every column is set there.
        /// </summary>
        internal void UpdateResTarget(ResTargetsDataSet dsResTarget, IDbTransaction tran)
        {
            if (dsResTarget.Resource_Targets == null)
                return;

            foreach (ResTargetsDataSet.Resource_TargetsRow row in dsResTarget.Resource_Targets.Rows)
            {
                string Action = "";
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        Action = "Add";
                        row.rt_act_date = DateTime.Now;
                        break;
                    case DataRowState.Modified:
                        Action = "Modify";
                        break;
                    default:
                        continue;
                }

                StoredProcStatement sp = new StoredProcStatement("gsp_re_rt_Update");
                sp.Parameters.Add(new Parameter("p_action", Action));
                sp.Parameters.Add(new Parameter("p_rt_act_date", row.rt_act_date));
                sp.Parameters.Add(new Parameter("p_rt_act_rate", row.rt_act_rate));
                sp.Parameters.Add(new Parameter("p_rt_act_usr", row.rt_act_usr));
                sp.Parameters.Add(new Parameter("p_rt_fixed", row.rt_fixed));
                sp.Parameters.Add(new Parameter("p_rt_gno_days", row.rt_gno_days));
                sp.Parameters.Add(new Parameter("p_rt_gtarget", row.rt_gtarget));
                sp.Parameters.Add(new Parameter("p_rt_gtotal_units", row.rt_gtotal_units));
                sp.Parameters.Add(new Parameter("p_rt_id", row.rt_ID));
                sp.Parameters.Add(new Parameter("p_rt_no_days_1", row.rt_no_days_1));
                sp.Parameters.Add(new Parameter("p_rt_no_days_10", row.rt_no_days_10));
                sp.Parameters.Add(new Parameter("p_rt_no_days_11", row.rt_no_days_11));
                sp.Parameters.Add(new Parameter("p_rt_no_days_12", row.rt_no_days_12));
                sp.Parameters.Add(new Parameter("p_rt_no_days_13", row.rt_no_days_13));
                sp.Parameters.Add(new Parameter("p_rt_no_days_2", row.rt_no_days_2));
                sp.Parameters.Add(new Parameter("p_rt_no_days_3", row.rt_no_days_3));
                sp.Parameters.Add(new Parameter("p_rt_no_days_4", row.rt_no_days_4));
                sp.Parameters.Add(new Parameter("p_rt_no_days_5", row.rt_no_days_5));
                sp.Parameters.Add(new Parameter("p_rt_no_days_6", row.rt_no_days_6));
                sp.Parameters.Add(new Parameter("p_rt_no_days_7", row.rt_no_days_7));
                sp.Parameters.Add(new Parameter("p_rt_no_days_8", row.rt_no_days_8));
                sp.Parameters.Add(new Parameter("p_rt_no_days_9", row.rt_no_days_9));
                sp.Parameters.Add(new Parameter("p_rt_op_wip", row.rt_op_wip));
                sp.Parameters.Add(new Parameter("p_rt_rate", row.rt_rate));
                sp.Parameters.Add(new Parameter("p_rt_res_no", row.rt_res_no));
                sp.Parameters.Add(new Parameter("p_rt_target_1", row.rt_target_1));
                sp.Parameters.Add(new Parameter("p_rt_target_10", row.rt_target_10));
                sp.Parameters.Add(new Parameter("p_rt_target_11", row.rt_target_11));
                sp.Parameters.Add(new Parameter("p_rt_target_12", row.rt_target_12));
                sp.Parameters.Add(new Parameter("p_rt_target_13", row.rt_target_13));
                sp.Parameters.Add(new Parameter("p_rt_target_2", row.rt_target_2));
                sp.Parameters.Add(new Parameter("p_rt_target_3", row.rt_target_3));
                sp.Parameters.Add(new Parameter("p_rt_target_4", row.rt_target_4));
                sp.Parameters.Add(new Parameter("p_rt_target_5", row.rt_target_5));
                sp.Parameters.Add(new Parameter("p_rt_target_6", row.rt_target_6));
                sp.Parameters.Add(new Parameter("p_rt_target_7", row.rt_target_7));
                sp.Parameters.Add(new Parameter("p_rt_target_8", row.rt_target_8));
                sp.Parameters.Add(new Parameter("p_rt_target_9", row.rt_target_9));
                sp.Parameters.Add(new Parameter("p_rt_total_units_1", row.rt_total_units_1));
                sp.Parameters.Add(new Parameter("p_rt_total_units_10", row.rt_total_units_10));
                sp.Parameters.Add(new Parameter("p_rt_total_units_11", row.rt_total_units_11));
                sp.Parameters.Add(new Parameter("p_rt_total_units_12", row.rt_total_units_12));
                sp.Parameters.Add(new Parameter("p_rt_total_units_13", row.rt_total_units_13));
                sp.Parameters.Add(new Parameter("p_rt_total_units_2", row.rt_total_units_2));
                sp.Parameters.Add(new Parameter("p_rt_total_units_3", row.rt_total_units_3));
                sp.Parameters.Add(new Parameter("p_rt_total_units_4", row.rt_total_units_4));
                sp.Parameters.Add(new Parameter("p_rt_total_units_5", row.rt_total_units_5));
                sp.Parameters.Add(new Parameter("p_rt_total_units_6", row.rt_total_units_6));
                sp.Parameters.Add(new Parameter("p_rt_total_units_7", row.rt_total_units_7));
                sp.Parameters.Add(new Parameter("p_rt_total_units_8", row.rt_total_units_8));
                sp.Parameters.Add(new Parameter("p_rt_total_units_9", row.rt_total_units_9));
                sp.Parameters.Add(new Parameter("p_rt_units_1", row.rt_units_1));
                sp.Parameters.Add(new Parameter("p_rt_units_10", row.rt_units_10));
                sp.Parameters.Add(new Parameter("p_rt_units_11", row.rt_units_11));
                sp.Parameters.Add(new Parameter("p_rt_units_12", row.rt_units_12));
                sp.Parameters.Add(new Parameter("p_rt_units_13", row.rt_units_13));
                sp.Parameters.Add(new Parameter("p_rt_units_2", row.rt_units_2));
                sp.Parameters.Add(new Parameter("p_rt_units_3", row.rt_units_3));
                sp.Parameters.Add(new Parameter("p_rt_units_4", row.rt_units_4));
                sp.Parameters.Add(new Parameter("p_rt_units_5", row.rt_units_5));
                sp.Parameters.Add(new Parameter("p_rt_units_6", row.rt_units_6));
                sp.Parameters.Add(new Parameter("p_rt_units_7", row.rt_units_7));
                sp.Parameters.Add(new Parameter("p_rt_units_8", row.rt_units_8));
                sp.Parameters.Add(new Parameter("p_rt_units_9", row.rt_units_9));
                sp.Parameters.Add(new Parameter("p_rt_wip_1", row.rt_wip_1));
                sp.Parameters.Add(new Parameter("p_rt_wip_10", row.rt_wip_10));
                sp.Parameters.Add(new Parameter("p_rt_wip_11", row.rt_wip_11));
                sp.Parameters.Add(new Parameter("p_rt_wip_12", row.rt_wip_12));
                sp.Parameters.Add(new Parameter("p_rt_wip_13", row.rt_wip_13));
                sp.Parameters.Add(new Parameter("p_rt_wip_2", row.rt_wip_2));
                sp.Parameters.Add(new Parameter("p_rt_wip_3", row.rt_wip_3));
                sp.Parameters.Add(new Parameter("p_rt_wip_4", row.rt_wip_4));
                sp.Parameters.Add(new Parameter("p_rt_wip_5", row.rt_wip_5));
                sp.Parameters.Add(new Parameter("p_rt_wip_6", row.rt_wip_6));
                sp.Parameters.Add(new Parameter("p_rt_wip_7", row.rt_wip_7));
                sp.Parameters.Add(new Parameter("p_rt_wip_8", row.rt_wip_8));
                sp.Parameters.Add(new Parameter("p_rt_wip_9", row.rt_wip_9));
                sp.Parameters.Add(new Parameter("p_rt_wo_pc_1", row.rt_wo_pc_1));
                sp.Parameters.Add(new Parameter("p_rt_wo_pc_10", row.rt_wo_pc_10));
                sp.Parameters.Add(new Parameter("p_rt_wo_pc_11", row.rt_wo_pc_11));
                sp.Parameters.Add(new Parameter("p_rt_wo_pc_12", row.rt_wo_pc_12));
                sp.Parameters.Add(new Parameter("p_rt_wo_pc_13", row.rt_wo_pc_13));
                sp.Parameters.Add(new Parameter("p_rt_wo_pc_2", row.rt_wo_pc_2));
                sp.Parameters.Add(new Parameter("p_rt_wo_pc_3", row.rt_wo_pc_3));
                sp.Parameters.Add(new Parameter("p_rt_wo_pc_4", row.rt_wo_pc_4));
                sp.Parameters.Add(new Parameter("p_rt_wo_pc_5", row.rt_wo_pc_5));
                sp.Parameters.Add(new Parameter("p_rt_wo_pc_6", row.rt_wo_pc_6));
                sp.Parameters.Add(new Parameter("p_rt_wo_pc_7", row.rt_wo_pc_7));
                sp.Parameters.Add(new Parameter("p_rt_wo_pc_8", row.rt_wo_pc_8));
                sp.Parameters.Add(new Parameter("p_rt_wo_pc_9", row.rt_wo_pc_9));
                sp.Parameters.Add(new Parameter("p_rt_ybd", row.rt_ybd));
                sp.Parameters.Add(new Parameter("p_rt_workdone_pc", row.rt_workdone_pc));
                sp.Parameters.Add(new Parameter("p_rt_bfwip_pc", row.rt_bfwip_pc));
                sp.Parameters.Add(new Parameter("p_rt_billing_template", row.rt_billing_template));

                IDbCommand cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;

                _connectionManager.ExecuteNonQuery(cmd);

            }
        }
        /// <summary>
        /// Same read-inside-a-transaction pattern as GetResourceSkillRecord; the internal overload
        /// throws when no row has the given id.
        /// </summary>
        public ResUnavailabilityDataSet GetResUnavailabilityRecord(int ru_id)
        {
            ResUnavailabilityDataSet ds = new ResUnavailabilityDataSet();

            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = _connectionManager.CreateConnection();
                tran = conn.BeginTransaction();

                ds = GetResUnavailabilityRecord(ru_id, tran);

                tran.Commit();
            }
            catch (SystemException se)
            {

                try
                {
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Get resource unavailability error", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }

            return ds;
        }

        internal ResUnavailabilityDataSet GetResUnavailabilityRecord(int ru_id, IDbTransaction tran)
        {
            ResUnavailabilityDataSet ds = new ResUnavailabilityDataSet();

            StoredProcStatement sp = new StoredProcStatement("usp_re_ru_GetResUnavailabilityRecord");
            sp.Parameters.Add(new Parameter("p_ru_id", ru_id));

            IDbCommand cmd = sp.Command;
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;

            DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);
            da.Fill(ds.Resource_Unavailability);

            if (ds.Resource_Unavailability.Rows.Count == 0)
                throw new ServiceException("Resource unavailability record not found");

            return ds;
        }

        /// <summary>
        /// Fills Resource_Unavailability for SearchUnavilabiltyByResource without checking the row
        /// count, so a resource with no entries gives an empty table.
        /// </summary>
        private ResUnavailabilityDataSet ExecuteUnavailabilitySearch(StoredProcStatement sp)
        {
            ResUnavailabilityDataSet ds = new ResUnavailabilityDataSet();

            IDbConnection conn = null;

            try
            {
                conn = _connectionManager.CreateConnection();
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);
                da.Fill(ds.Resource_Unavailability);

            }
            catch (SystemException se)
            {
                throw new ServiceException("Resource unavailability search error", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }

            return ds;
        }

        public ResUnavailabilityDataSet SearchUnavilabiltyByResource(string ru_res_no)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_re_ru_SearchByResource");
            sp.Parameters.Add(new Parameter("p_ru_res_no", ru_res_no));

            return ExecuteUnavailabilitySearch(sp);
        }

        public void UpdateResUnavailability(ResUnavailabilityDataSet dsResUnavailability)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = _connectionManager.CreateConnection();
                tran = conn.BeginTransaction();

                UpdateResUnavailability(dsResUnavailability, tran);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Unable to update resource unavailability", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }
        }

        /// <summary>
        /// Only ru_date_to is read through the indexer, so it is the only column that may be null,
        /// and it is sent as DBNull. ru_date_from and the other columns are typed reads and must
        /// hold values.
        /// </summary>
        internal void UpdateResUnavailability(ResUnavailabilityDataSet dsResUnavailability, IDbTransaction tran)
        {
            if (dsResUnavailability.Resource_Unavailability == null)
                return;

            foreach (ResUnavailabilityDataSet.Resource_UnavailabilityRow row in dsResUnavailability.Resource_Unavailability.Rows)
            {
                string Action = "";
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        Action = "Add";
                        row.ru_act_date = DateTime.Now;
                        break;
                    case DataRowState.Modified:
                        Action = "Modify";
                        break;
                    default:
                        continue;
                }

                StoredProcStatement sp = new StoredProcStatement("gsp_re_ru_Update");
                sp.Parameters.Add(new Parameter("p_action", Action));
                sp.Parameters.Add(new Parameter("p_ru_act_date", row.ru_act_date));
                sp.Parameters.Add(new Parameter("p_ru_act_usr", row.ru_act_usr));
                sp.Parameters.Add(new Parameter("p_ru_date_from", row.ru_date_from));
                sp.Parameters.Add(new Parameter("p_ru_date_to", row["ru_date_to"]));
                sp.Parameters.Add(new Parameter("p_ru_days", row.ru_days));
                sp.Parameters.Add(new Parameter("p_ru_id", row.ru_ID));
                sp.Parameters.Add(new Parameter("p_ru_pno", row.ru_pno));
                sp.Parameters.Add(new Parameter("p_ru_remarks", row.ru_remarks));
                sp.Parameters.Add(new Parameter("p_ru_res_no", row.ru_res_no));
                sp.Parameters.Add(new Parameter("p_ru_type", row.ru_type));
                sp.Parameters.Add(new Parameter("p_ru_ybd", row.ru_ybd));

                IDbCommand cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;

                _connectionManager.ExecuteNonQuery(cmd);

            }

        }

        /// <summary>
        /// Removes unavailability records by id in one transaction, with one gsp_re_ru_Delete call
        /// per row of the Delete table.
        /// </summary>
        public void DeleteResUnavailability(DeleteDataSet dds)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = _connectionManager.CreateConnection();
                tran = conn.BeginTransaction();

                DeleteResUnavailability(dds, tran);

                tran.Commit();
            }
            catch (SystemException se)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Delete resource unavailability error", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }
        }

        internal void DeleteResUnavailability(DeleteDataSet dds, IDbTransaction tran)
        {

            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                StoredProcStatement sp = new StoredProcStatement("gsp_re_ru_Delete");
                sp.Parameters.Add(new Parameter("p_action", "Delete"));
                sp.Parameters.Add(new Parameter("p_ru_act_date", row.act_date));
                sp.Parameters.Add(new Parameter("p_ru_act_usr", row.act_user));
                sp.Parameters.Add(new Parameter("p_ru_id", row.id));

                IDbCommand cmd = sp.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;

                _connectionManager.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Returns the author's time entries for one year beginning date and period number as
        /// untyped tables, one for each result set the procedure returns.
        /// </summary>
        public DataSet GetAuthorTime(string ppl, DateTime ybd, int pno)
        {
            DataSet ds = new DataSet();

            IDbConnection conn = null;
            try
            {
                conn = _connectionManager.CreateConnection();

                StoredProcStatement sp = new StoredProcStatement("usp_re_rep_AuthorTime");
                sp.Parameters.Add(new Parameter("p_mc_ppl", ppl));
                sp.Parameters.Add(new Parameter("p_mc_ybd", ybd));
                sp.Parameters.Add(new Parameter("p_mc_pno", pno));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);
                da.Fill(ds);

            }
            catch (SystemException se)
            {
                throw new ServiceException("Failed to get the author time entries", se);
            }
            finally
            {
                conn.Close();
            }

            return ds;
        }

        /// <summary>
        /// The connection is created before the try, so a failure in CreateConnection escapes as it
        /// is rather than as a ServiceException, and conn is never null when the finally runs.
        /// </summary>
        public ResDailySummaryDataSet GetAuthorDailySummary(string user)
        {
            ResDailySummaryDataSet sum = new ResDailySummaryDataSet();

            IDbConnection conn = _connectionManager.CreateConnection();

            try
            {
                StoredProcStatement sp = new StoredProcStatement("usp_ma_mc_authorsum");
                sp.Parameters.Add(new Parameter("p_user_id", user));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);
                da.Fill(sum.Details);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to obtain Author Summary", se);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return sum;
        }

        /// <summary>
        /// periodFrom and periodTo are sent as p_nof and p_not to bound the periods covered within
        /// one year beginning date. Nothing here checks that periodFrom is not greater than
        /// periodTo.
        /// </summary>
        public DataSet GetBillAnalysis(string author, DateTime ybd, int periodFrom, int periodTo)
        {
            DataSet DS = new DataSet();

            IDbConnection conn = null;
            try
            {
                conn = _connectionManager.CreateConnection();

                StoredProcStatement sp = new StoredProcStatement("usp_re_GetBillAnalysis");
                sp.Parameters.Add(new Parameter("p_res_no", author));
                sp.Parameters.Add(new Parameter("p_ybd", ybd));
                sp.Parameters.Add(new Parameter("p_nof", periodFrom));
                sp.Parameters.Add(new Parameter("p_not", periodTo));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter da = _connectionManager.CreateDataAdapter(cmd);
                da.Fill(DS);

            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable able to get bill analysis", se);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return DS;
        }

        /// <summary>
        /// Calls srvre_res_rates with p_matter fixed at 0 and p_form fixed at "Y", so only the base
        /// type and scale vary between calls; the rows fill FormData.
        /// </summary>
        public FormsDataSet GetLawyerRates(string baseType, string scale)
        {
            FormsDataSet DS = new FormsDataSet();

            IDbConnection conn = null;

            try
            {
                conn = _connectionManager.CreateConnection();

                StoredProcStatement sp = new StoredProcStatement("srvre_res_rates");
                sp.Parameters.Add(new Parameter("p_base", baseType));
                sp.Parameters.Add(new Parameter("p_matter", 0));
                sp.Parameters.Add(new Parameter("p_scale", scale));
                sp.Parameters.Add(new Parameter("p_form", "Y"));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                DbDataAdapter adapter = _connectionManager.CreateDataAdapter(cmd);
                adapter.Fill(DS.FormData);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to get the lawyers rates.", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
            }

            return DS;
        }

        /// <summary>
        /// Deletes each favourite on its own connection with no transaction, closing that
        /// connection after each row. If one delete fails, those already run stay deleted and the
        /// rest are not attempted. The finally closes only the connection in use at the time.
        /// </summary>
        public void DeleteFavourites(DeleteDataSet dds)
        {
            IDbConnection conn = null;

            try
            {
                foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
                {
                    conn = this._connectionManager.CreateConnection();

                    StoredProcStatement sp = new StoredProcStatement("gsp_re_fav_Delete");
                    sp.Parameters.Add(new Parameter("p_action", "Delete"));
                    sp.Parameters.Add(new Parameter("p_fav_act_date", row.act_date));
                    sp.Parameters.Add(new Parameter("p_fav_act_user", row.act_user));
                    sp.Parameters.Add(new Parameter("p_fav_id", row.id));

                    IDbCommand cmd = sp.Command;
                    cmd.Connection = conn;

                    this._connectionManager.ExecuteNonQuery(cmd);
                    conn.Close();
                }
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to delete the favourites", se);
            }
            finally
            {
                if (conn != null)
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
            }
        }

        /// <summary>
        /// Goes through SqlHelper.FillDataTable with the procedure name and a one-entry parameter
        /// dictionary, and returns the typed VFavourites table itself rather than a data set. No
        /// exception wrapping is done here.
        /// </summary>
        public FavouritesDataSet.VFavouritesDataTable GetFavourites(string res_no)
        {
            return SqlHelper.FillDataTable<FavouritesDataSet.VFavouritesDataTable>("usp_re_fav_GetFavourites", new Dictionary<string, object>
                                                                                             {
                                                                                                 {"p_fav_res_no", res_no}
                                                                                             });
        }

        /// <summary>
        /// Writes Added and Modified favourites in one transaction. Unlike the other update
        /// methods, it catches every Exception, not just SystemException, so any failure rolls back
        /// and surfaces as a ServiceException. fav_act_date and fav_act_user are sent as the row
        /// holds them, with no time stamping here.
        /// </summary>
        public void UpdateFavourites(FavouritesDataSet ds)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;
            try
            {
                conn = this._connectionManager.CreateConnection();
                tran = conn.BeginTransaction();

                foreach (var row in ds.VFavourites)
                {
                    string Action = "";

                    switch (row.RowState)
                    {
                        case DataRowState.Added:    Action = "Add";    break;
                        case DataRowState.Modified: Action = "Modify"; break;
                        default: continue;
                    }

                    StoredProcStatement sp = new StoredProcStatement("gsp_re_fav_Update");

                    sp.Parameters.Add(new Parameter("p_action", Action));
                    sp.Parameters.Add(new Parameter("p_fav_id", row.fav_id));

                    sp.Parameters.Add(new Parameter("p_fav_res_no", row.fav_res_no));
                    sp.Parameters.Add(new Parameter("p_fav_type", row.fav_type));
                    sp.Parameters.Add(new Parameter("p_fav_file_ind", row.fav_file_ind));

                    // The six optional columns are tested one by one and sent as DBNull when null.
                    // The other columns are read through typed properties and must be set before
                    // this is called.
                    if (row.Isfav_file_noNull())
                        sp.Parameters.Add(new Parameter("p_fav_file_no", System.DBNull.Value));
                    else
                        sp.Parameters.Add(new Parameter("p_fav_file_no", row.fav_file_no));

                    if (row.Isfav_programNull())
                        sp.Parameters.Add(new Parameter("p_fav_program", System.DBNull.Value));
                    else
                        sp.Parameters.Add(new Parameter("p_fav_program", row.fav_program));

                    if (row.Isfav_proc_noNull())
                        sp.Parameters.Add(new Parameter("p_fav_proc_no", System.DBNull.Value));
                    else
                        sp.Parameters.Add(new Parameter("p_fav_proc_no", row.fav_proc_no));

                    if (row.Isfav_websiteNull())
                        sp.Parameters.Add(new Parameter("p_fav_website", System.DBNull.Value));
                    else
                        sp.Parameters.Add(new Parameter("p_fav_website", row.fav_website));

                    if (row.Isfav_sss_idNull())
                        sp.Parameters.Add(new Parameter("p_fav_sss_id", System.DBNull.Value));
                    else
                        sp.Parameters.Add(new Parameter("p_fav_sss_id", row.fav_sss_id));

                    if (row.Isfav_descNull())
                        sp.Parameters.Add(new Parameter("p_fav_desc", System.DBNull.Value));
                    else
                        sp.Parameters.Add(new Parameter("p_fav_desc", row.fav_desc));

                    sp.Parameters.Add(new Parameter("p_fav_order", row.fav_order));
                    sp.Parameters.Add(new Parameter("p_fav_auto_open", row.fav_auto_open));
                    sp.Parameters.Add(new Parameter("p_fav_act_date", row.fav_act_date));
                    sp.Parameters.Add(new Parameter("p_fav_act_user", row.fav_act_user));

                    IDbCommand cmd = sp.Command;
                    cmd.Connection = conn;
                    cmd.Transaction = tran;

                    this._connectionManager.ExecuteNonQuery(cmd);
                }

                tran.Commit();
            }
            catch (System.Exception ex)
            {
                try { tran.Rollback(); } catch { }
                throw new ServiceException("Unable to save favourites", ex);
            }
            finally
            {
                if (conn != null)
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
            }
        }

        /// <summary>
        /// Sends the new order as a single comma-joined string of favourite ids: a list of 7, 3 and
        /// 12 becomes "7,3,12", and an empty list becomes an empty string. The connection is
        /// created before the try, so a failure there is not wrapped in a ServiceException.
        /// </summary>
        public void SetFavouritesSortOrder(string resNo, List<int> order, string userId)
        {
            var conn = this._connectionManager.CreateConnection();
            var sp = new StoredProcStatement("usp_re_fav_SetSortOrder");
            sp.Parameters.Add(new Parameter("p_fav_res_no", resNo));
            sp.Parameters.Add(new Parameter("p_fav_ids", String.Join(",", order)));
            sp.Parameters.Add(new Parameter("p_userid", userId));
            try
            {
                var cmd = sp.Command;
                cmd.Connection = conn;
                this._connectionManager.ExecuteNonQuery(cmd);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to set sort order", ex);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Returns the saved login for provider parCode from the user's resource row, or null. The
        /// row's re_search_logins XML is deserialized into a list of SearchLogin, and the entry
        /// whose Provider equals parCode is returned only when both its User and its Password are
        /// non-empty.
        /// </summary>
        public SearchLogin GetSavedSearchLoginForCurrentUser(string parCode, string user)
        {
            List<SearchLogin> searchLogins = null;
            using (ResourcesDataSet dsResources = GetResourceByResourceNo(user))
            {
                Trace.Assert(dsResources.Resources.Count <= 1, "There should not be multiple resources with the same user name");

                // When more than one row comes back, this test fails, so no logins are read and
                // the method returns null.
                if (dsResources.Resources.Count == 1)
                {
                    ResourcesDataSet.ResourcesRow rres = dsResources.Resources[0];
                    // The logins must be non-empty, and re_res_no must match user exactly, with
                    // case sensitivity; a row numbered "abc" does not match a user of "ABC" even
                    // if the procedure returned it.
                    if (rres.re_search_logins != string.Empty && rres.re_res_no == user)
                        searchLogins = XmlConvert.DeserializeObject<List<SearchLogin>>(rres.re_search_logins);
                }
            }
            // SingleOrDefault returns null when no entry has this provider, and throws
            // InvalidOperationException when two entries share it.
            SearchLogin searchLogin = searchLogins != null ? searchLogins.SingleOrDefault((SearchLogin sl) => sl.Provider == parCode) : null;
            if (searchLogin != null && searchLogin.User.IsNotNullOrEmpty<char>() && searchLogin.Password.IsNotNullOrEmpty<char>())
                return searchLogin;
            return null;
        }

        /// <summary>
        /// Keeps the entries that have a user or a password, serializes them to XML and saves the
        /// string against the resource inside the caller's transaction. An entry with a user and no
        /// password is therefore saved, but GetSavedSearchLoginForCurrentUser never returns it,
        /// because that method needs both. When no entry is kept, an empty string is stored, and
        /// the reader treats that as having no saved logins.
        /// </summary>
        public void UpdateSearchLoginsToResources(List<SearchLogin> searchLogins, string selectedResource, IDbTransaction tran)
        {
            List<SearchLogin> loginList = new List<SearchLogin>();
            foreach (SearchLogin sl in searchLogins)
            {
                if (sl.User.IsNotNullOrEmpty<char>() || sl.Password.IsNotNullOrEmpty<char>())
                    loginList.Add(sl);
            }
            string xml = "";
            if (loginList.Count > 0)
                xml = XmlConvert.SerializeObject<List<SearchLogin>>(loginList, (XmlConvertSerializeSettings)null);
            StoredProcStatement sp = new StoredProcStatement("usp_re_UpdateSearchLogins");
            sp.Parameters.Add(new Parameter("p_re_res_no", selectedResource));
            sp.Parameters.Add(new Parameter("p_re_search_logins", xml));
            IDbCommand command = sp.Command;
            command.Connection = tran.Connection;
            command.Transaction = tran;
            // The command is executed directly rather than through the connection manager, and
            // nothing here commits or closes; the caller owns the transaction and its connection.
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Passes only the acting user, so which resources change is decided by the procedure.
        /// SqlHelper is given the message to report if the call fails.
        /// </summary>
        public void UpdateResourceEmailSyncOptions(string userId)
        {
            SqlHelper.ExecuteNonQuery("usp_re_UpdateEmailSyncOptions", new Dictionary<string, object>
                {
                    {"p_act_user", userId}
                }, "Unable to execute query");
        }

        /// <summary>
        /// The SQL text has no WHERE clause, so this sets re_2fa_secret to an empty string on every
        /// row of the Resources table in a single statement. It runs through SqlHelper with this
        /// instance's connection manager and no parameters.
        /// </summary>
        public void Clear2FASecrets()
        {
            SqlHelper.ExecuteNonQuery(@" 
			UPDATE Resources SET re_2fa_secret = ''", this._connectionManager, (Dictionary<string, object>)null, "Unable to update Resource secrets");
        }
    }
}
