/*
 * Serves search-provider data for the practice management service. It reads provider settings
 * stored as XML in a parameter row, and evaluates a matter's mapped template variables into a
 * dictionary keyed by provider variable. It also saves search result rows, records a disbursement
 * against a matter, and maintains the mapping and variable tables. Reads go through
 * SqlHelper.FillDataTable, while writes build StoredProcStatement commands and run them through
 * SqlManager on connections from SqlManager.CreateConnection. RecordDisbursement calls
 * GetCostJournalNo first, which commits on its own connection before the disbursement is written.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Data;

using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Tokens;
using SolriVex.Sql.Statements;


using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.ApplicationService.Resources;
using SolriVex.PracticeManagement.ApplicationService.TaskManagement;



namespace SolriVex.PracticeManagement.ApplicationService.SearchProvider
{
    /// <summary>
    /// Derives from MarshalByRefObject, so code in another application domain reaches an instance
    /// through a proxy rather than a copy. The only instance state is the parameter type code
    /// below; every method creates its own managers and connections.
    /// </summary>
    public class SearchProviderManager : MarshalByRefObject
    {
        /// <summary>
        /// Parameter type passed to ParametersManager.SearchByParTypeAndCode by
        /// GetProviderProperties, paired with the caller's provider code.
        /// </summary>
        string _ParTypeSpr = "SPR";


        #region Service

        /// <summary>
        /// Maps each provider variable to the evaluated value of its template variable for one
        /// matter. Each mapping row supplies a template variable, the matter's work type and the
        /// provider variable name. The template variable is evaluated through
        /// TaskManagementManager.EvaluateString with the "M" indicator. An empty mapping table
        /// gives an empty dictionary.
        /// </summary>
        public Dictionary<string, string> GetMatterMappedData(string userId, int matterNo, string parCode)
        {
            DataTable dt = GetSearchProviderMappings(matterNo, parCode);

            Dictionary<string, string> dictData = new Dictionary<string, string>();
            TaskManagementManager mngTsk = new TaskManagementManager();

            foreach (DataRow drTemp in dt.Rows)
            {
                // Columns are read by name and converted with ToString, so a DBNull column becomes
                // an empty string rather than null.
                string templateVariable = drTemp["spm_variable"].ToString();
                string work_type = drTemp["cma_work_typ"].ToString();
                string proVariable = drTemp["spm_pro_variable"].ToString();

                // Evaluation runs before the duplicate check, so a duplicate row is still
                // evaluated before the call fails.
                string result = mngTsk.EvaluateString(userId, "M", matterNo, work_type, templateVariable);
                // Two rows that target the same provider variable abort the whole call, and no
                // partial dictionary is returned. Without this check, Dictionary.Add would throw
                // an ArgumentException instead of a ServiceException. For example, with rows
                // mapping two template variables to one provider variable, the second row throws.
                if (dictData.ContainsKey(proVariable))
                {
                    throw new ServiceException("More than one mapping exists for " + proVariable);
                }
                dictData.Add(proVariable, result);

            }

            return dictData;
        }


        /// <summary>
        /// Reads the provider's parameter row and turns the XML held in its par_details7 field into
        /// name/value pairs. It expects at least one matching row and uses only the first.
        /// </summary>
        public Dictionary<string, string> GetProviderProperties(string par_code)
        {

            ParametersManager prm = new ParametersManager();
            // Get the parameter
            ParametersDataSet dsPar = prm.SearchByParTypeAndCode(_ParTypeSpr, par_code);
            String xml_con_idn = dsPar.Parameters[0].par_details7;

            Dictionary<string, string> dict = new Dictionary<string, string>();
            // An empty details field returns an empty dictionary without calling XElement.Parse,
            // which requires well-formed XML.
            if (xml_con_idn == "") return dict;

            // The root element's name is not checked; only its direct children named Property are
            // read. For example, a root holding Property name="A" with text x and Property
            // name="B" with no text yields one entry, A = x.
            XElement xmlParameters = XElement.Parse(xml_con_idn);

            foreach (XElement xmlProperty in xmlParameters.Elements("Property"))
            {
                // Properties with empty text are left out, so a missing key can mean either absent
                // or blank. A Property without a name attribute makes Attribute return null and
                // throws. A repeated name makes Dictionary.Add throw.
                if (xmlProperty.Value != "")
                {
                    dict.Add(xmlProperty.Attribute("name").Value, xmlProperty.Value);
                }
            }


            return dict;

        }

        /// <summary>
        /// Starts from the XML properties. When ResourcesManager has a saved search login for this
        /// provider and user, it sets UserName and Password from that login. The indexer assignment
        /// replaces any values for those keys that came from the XML, where Add would throw.
        /// Without a saved login, the XML properties are returned unchanged.
        /// </summary>
        public Dictionary<string, string> GetProviderProperties(string parCode, string user)
        {
            Dictionary<string, string> dict = GetProviderProperties(parCode);

            ResourcesManager rman = new ResourcesManager();

            var l = rman.GetSavedSearchLoginForCurrentUser(parCode, user);


            if (l != null && dict != null)
            {
                dict["UserName"] = l.User;
                dict["Password"] = l.Password;
            }
            return dict;


        }

        #endregion






        #region Searches

        /// <summary>
        /// Writes each Added or Modified search result row through gsp_ma_sr_Update, with action
        /// "Add" or "Modify". Rows in any other state are skipped. Each row runs in its own
        /// transaction on the one connection and is committed before the next row starts, so rows
        /// written before a failure stay saved. Row states are not accepted here, so the rows still
        /// report as changed after the call.
        /// </summary>
        public void UpdateSearchResults(SearchesDataSet.Search_ResultsDataTable dtSearchMetaData)
        {
            // Open a connection and a transaction       
            IDbConnection conn = SqlManager.CreateConnection(true);
            // Stays null until the first row that needs writing; a table with no Added or Modified
            // rows never begins a transaction.
            IDbTransaction tran = null;

            try
            {
                foreach (SearchesDataSet.Search_ResultsRow row in dtSearchMetaData.Rows)
                {

                    string action = "";

                    switch (row.RowState)
                    {

                        case DataRowState.Added:
                            action = "Add";

                            // New rows are stamped with this machine's local time before the
                            // parameters are built, so the value sent and the value left in the
                            // row match. Modified rows keep the act date they already carry.
                            row.sr_act_date = DateTime.Now;
                            break;
                        case DataRowState.Modified:
                            action = "Modify";
                            break;

                        default:
                            // Inside the foreach, continue leaves the switch and moves to the next
                            // row, so no statement is built for that row.
                            continue;
                    }


                    // Create the Command object
                    StoredProcStatement stmt = new StoredProcStatement("gsp_ma_sr_Update");

                    // Specify the parameters that are usually passed to an update stored procedure

                    stmt.Parameters.Add(new Parameter("p_action", action));
                    // Most columns are read straight from the typed row properties.
                    stmt.Parameters.Add(new Parameter("p_sr_act_date", row.sr_act_date));
                    stmt.Parameters.Add(new Parameter("p_sr_act_user", row.sr_act_user));

                    // Folio number, provider, cost id and search date are the only columns checked
                    // for null; each is sent as DBNull.Value when empty.
                    if (row.Issr_folio_noNull())
                       stmt.Parameters.Add(new Parameter("p_sr_folio_no", DBNull.Value));
                    else
                        stmt.Parameters.Add(new Parameter("p_sr_folio_no", row.sr_folio_no));
                    stmt.Parameters.Add(new Parameter("p_sr_id", row.sr_id));
                    stmt.Parameters.Add(new Parameter("p_sr_input_parameters", row.sr_input_parameters));
                    stmt.Parameters.Add(new Parameter("p_sr_matter_id", row.sr_matter_id));
                    stmt.Parameters.Add(new Parameter("p_sr_method_name", row.sr_method_name));
                    stmt.Parameters.Add(new Parameter("p_sr_output", row.sr_output));
                    stmt.Parameters.Add(new Parameter("p_sr_provider_reference", row.sr_provider_reference));
                    stmt.Parameters.Add(new Parameter("p_sr_status", row.sr_status));
                    stmt.Parameters.Add(new Parameter("p_sr_zsm_id", row.sr_zsm_id));
                    stmt.Parameters.Add(new Parameter("p_sr_client_reference", row.sr_client_reference));
                    stmt.Parameters.Add(new Parameter("p_sr_status_details", row.sr_status_details));
                    stmt.Parameters.Add(new Parameter("p_sr_online_url", row.sr_online_url));
                    stmt.Parameters.Add(new Parameter("p_sr_search_user", row.sr_search_user));

                    if (row.Issr_providerNull())
                        stmt.Parameters.Add(new Parameter("p_sr_provider", DBNull.Value));
                    else
                        stmt.Parameters.Add(new Parameter("p_sr_provider", row.sr_provider));

                    if (row.Issr_cost_idNull())
                        stmt.Parameters.Add(new Parameter("p_sr_cost_id", DBNull.Value));
                    else
                        stmt.Parameters.Add(new Parameter("p_sr_cost_id", row.sr_cost_id));

                    if (row.Issr_search_dateNull())
                        stmt.Parameters.Add(new Parameter("p_sr_search_date", DBNull.Value));
                    else
                        stmt.Parameters.Add(new Parameter("p_sr_search_date", row.sr_search_date));


                    // The transaction begins after the statement is built, once per row. The
                    // command is bound to the transaction's connection, which is the connection
                    // opened at the top.
                    tran = conn.BeginTransaction();
                    IDbCommand cmd = stmt.Command;
                    cmd.Transaction = tran;
                    cmd.Connection = tran.Connection;

                    // Perform the update
                    SqlManager.ExecuteNonQuery(cmd);

                    // Commit changes
                    tran.Commit();

                }
            }
            catch (ServiceException serviceEx)
            {
                // Rollback
                tran.Rollback();

                // A ServiceException rolls back the current row's transaction, leaving rows
                // committed earlier in place, and is rethrown.
                throw serviceEx;
            }
            finally
            {
                // The connection is closed only when it reports Open.
                if (conn != null)
                {
                    // If the state is broken or open then it needs to be closed
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }

        }


        /// <summary>
        /// Posts one disbursement against a matter through srvcm_record_disb and returns the value
        /// the procedure leaves in its w_mc_id output parameter. The expense date and posting
        /// period come from the first row of the parameter with type "00" and code "YBD". Units are
        /// fixed at 1, and the provider string is sent as the remarks. The command runs on its own
        /// connection without an explicit transaction.
        /// </summary>
        public int RecordDisbursement(
            int matterNo,
            string actUser,
            string author,
            string confirmReference,
            string narrative,
            decimal cost,
            decimal gst,
            string provider,
            string expenseType,
            string disbType,
            string supplier,
            string bank,
            string paymentMethod
            )
        {
            // Starts at 0 and is only replaced after the procedure runs and its output is read.
            int cost_id = 0;
            IDbCommand cmd = null;
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                String action = "Add";
                ParametersManager prm = new ParametersManager();
                var dsPar = prm.SearchByParTypeAndCode("00", "YBD");
                // Par_Date and Par_Num2 of that parameter row become the w_ybd and w_pno values
                // sent below.
                DateTime expenseDate = dsPar.Parameters[0].Par_Date;
                int postingPeriod = dsPar.Parameters[0].Par_Num2;

                // GetCostJournalNo commits in its own connection and transaction. A later failure
                // in this method does not roll the journal number back.
                string jrnl = GetCostJournalNo();

                // Create the Command object
                StoredProcStatement stmt = new StoredProcStatement("srvcm_record_disb");

                // Specify the parameters that are usually passed to an update stored procedure
                stmt.Parameters.Add(new Parameter("w_action", action));
                stmt.Parameters.Add(new Parameter("w_disb_type", disbType));
                stmt.Parameters.Add(new Parameter("w_disb_bank", bank));
                stmt.Parameters.Add(new Parameter("w_disb_supplier", supplier));
                stmt.Parameters.Add(new Parameter("w_disb_payment_method", paymentMethod));

                stmt.Parameters.Add(new Parameter("w_exp_typ", expenseType));
                stmt.Parameters.Add(new Parameter("w_matter", matterNo));
                stmt.Parameters.Add(new Parameter("w_amount", cost));
                stmt.Parameters.Add(new Parameter("w_gst_paid", gst));
                stmt.Parameters.Add(new Parameter("w_act_user", actUser));
                stmt.Parameters.Add(new Parameter("w_details", narrative));
                stmt.Parameters.Add(new Parameter("w_jrnl_no", jrnl));
                stmt.Parameters.Add(new Parameter("w_user", author));

                stmt.Parameters.Add(new Parameter("w_mc_ref_no", confirmReference));
                stmt.Parameters.Add(new Parameter("w_mc_remarks", provider));
                // The unit count is the constant 1 whatever the cost.
                stmt.Parameters.Add(new Parameter("w_units", 1));
                stmt.Parameters.Add(new Parameter("w_ybd", expenseDate));
                stmt.Parameters.Add(new Parameter("w_pno", postingPeriod));

                // The output parameter is seeded with -1 and read back after execution.
                stmt.Parameters.Add(new Parameter("w_mc_id", -1, ParameterDirection.Output));

                cmd = stmt.Command;
                cmd.Connection = conn;
                // Perform the update
                SqlManager.ExecuteNonQuery(cmd);

                // The parameter added as w_mc_id is looked up under the name @w_mc_id. If the
                // procedure leaves it DBNull, the int cast throws InvalidCastException, which the
                // catch below wraps.
                IDataParameter outputParam = (IDataParameter)cmd.Parameters["@w_mc_id"];
                cost_id = (int)outputParam.Value;

            }
            catch (SystemException se)
            {
                // Only exceptions derived from SystemException are wrapped as ServiceException
                // with the original as the inner exception; other exceptions pass through
                // unchanged.
                throw new ServiceException("Unable to record disbursement", se);
            }
            finally
            {
                if (conn != null)
                {
                    // The connection is closed whenever it was created, whatever its state.
                    conn.Close();
                }
            }

            return cost_id;


        }




        #endregion
        #region JournalNo

        /// <summary>
        /// Gets the next journal number from srvsys_journalno for application "CJ" in its own
        /// connection and transaction, and returns it as a string. The output parameter is declared
        /// with size 9, which bounds the length of the returned string.
        /// </summary>
        public string GetCostJournalNo()
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;
            string journalNo = string.Empty;

            try
            {
                // Open a connection and a transaction       
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();

                // Create the Command object
                StoredProcStatement stmt = new StoredProcStatement("srvsys_journalno");

                stmt.Parameters.Add(new Parameter("w_application", "CJ"));
                stmt.Parameters.Add(new Parameter("w_journal_no", "", ParameterDirection.Output, 9));
                // Add the sql statement into the command

                IDbCommand cmd = stmt.Command;
                cmd.Connection = conn;
                cmd.Transaction = tran;
                // Perform the get
                IDataReader dr = SqlManager.ExecuteReader(cmd);
                // The reader must be closed before the output parameter is read, because ADO.NET
                // fills output parameter values only once the command's reader is closed.
                dr.Close();

                IDataParameter outputParam = (IDataParameter)cmd.Parameters["@w_journal_no"];
                // ToString turns a DBNull output into an empty string rather than throwing.
                journalNo = outputParam.Value.ToString();

                // Commit changes
                tran.Commit();
            }

            catch (SystemException se)
            {
                // Rollback

                try { tran.Rollback(); }
                catch { }

                // The rollback sits in its own try. If it fails, or tran is still null because
                // opening the transaction failed, the original error is still raised as the inner
                // exception.
                throw new ServiceException("Unable to refund Matter Bill", se);
            }

            finally
            {

                if (conn != null)
                {
                    // If the state is broken or open then it needs to be closed
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }

            return journalNo;

        }





        #endregion
        #region Search Provider Mappings



        /// <summary>
        /// Executes the specified sql statement.
        /// </summary>
        /// <param name="command">command</param>
        /// <param name="tran">transaction</param>
        internal void Execute(IDbCommand command, IDbTransaction tran)
        {
            // Binds the command to the given transaction and to that transaction's connection, so
            // callers pass only the transaction. It neither commits nor closes anything; both stay
            // with the caller.
            IDbCommand cmd = command;
            cmd.Transaction = tran;
            cmd.Connection = tran.Connection;
            SqlManager.ExecuteNonQuery(cmd);          
        }


        /// <summary>
        /// Retrieves the search provider mappings for the template.
        /// </summary>
        public SearchProviderDataSet.SearchProviderMappingsDataTable GetSearchProviderMappings(string template)
        {
            // Fills the typed mappings table from usp_ma_spm_GetByTemplate, with the template as
            // its only parameter.
            return SqlHelper.FillDataTable<SearchProviderDataSet.SearchProviderMappingsDataTable>(
            "usp_ma_spm_GetByTemplate",
            new Dictionary<string, object>()

            {  { "p_spm_template", template }

            }
            ,
            "Unable to retrieve data",
            null);

        }

        public DataTable GetSearchProviderMappings(int matter_no, string spm_provider)
        {
            // Returns an untyped table for one matter and provider. GetMatterMappedData reads its
            // spm_variable, cma_work_typ and spm_pro_variable columns by name, so the procedure's
            // result must keep those columns.
            return SqlHelper.FillDataTable<DataTable>(
                "usp_ma_spm_GetByMatterNoAndProvider",
                new Dictionary<string, object>()   
                
                {
                    {"p_matter_no",matter_no},
                    {"p_spm_provider",spm_provider}

                }
                ,
                "Unable to retrieve data",
                null);
        }




        /// <summary>
        /// Retrieves search provider mapping by id.
        /// </summary>        
        public SearchProviderDataSet.SearchProviderMappingsDataTable GetSearchProviderMapping(int id)
        {
            // Fills the typed mappings table from usp_ma_spm_GetByID for a single mapping id.
            return SqlHelper.FillDataTable<SearchProviderDataSet.SearchProviderMappingsDataTable>(
                   "usp_ma_spm_GetByID",
                    new Dictionary<string, object>()   
                    {
                        {"p_spm_id",id}

                    }
                   ,
                   "Unable to retrieve data",
                   null);
        }


         public SearchProviderDataSet.SearchProviderMappingsDataTable GetSearchProviderValues(string user,  string fileInd, int fileNo)
        {
            // Fetches values for a user and a file indicator and number through
            // usp_ma_spm_GetValues, loaded into the mappings table type.
            return SqlHelper.FillDataTable<SearchProviderDataSet.SearchProviderMappingsDataTable>(
                   "usp_ma_spm_GetValues",
                    new Dictionary<string, object>()   
                    {
                        {"p_user",user},
                        {"p_file_ind",fileInd},
                        {"p_file_no",fileNo}

                    }

                   ,
                   "Unable to retrieve data",
                   null);
        }


        /// <summary>
        /// Updates the search provider mappings
        /// </summary>
        public void UpdateSearchProviderMappings(SearchProviderDataSet.SearchProviderMappingsDataTable dt)
        {
            // Open a connection and a transaction       
            IDbConnection conn = SqlManager.CreateConnection(true);
            // Stays null until BeginTransaction succeeds; the guarded rollback below copes with
            // that case.
            IDbTransaction tran = null;

            try
            {

                // Begin transaction. All methods must participate in the same transaction !!!
                tran = conn.BeginTransaction();


                // Every row shares one transaction begun before the loop, so a failure on any row
                // rolls back all mapping writes from this call. Rows that are neither Added nor
                // Modified are skipped; removals go through DeleteSearchProviderMapping.
                foreach (SearchProviderDataSet.SearchProviderMappingsRow row in dt.Rows)
                {

                    string action = "";

                    switch (row.RowState)
                    {

                        case DataRowState.Added:
                            action = "Add";
                            break;
                        case DataRowState.Modified:
                            action = "Modify";
                            break;
                        default:
                            continue;
                    }

                    // Create the Command object
                    StoredProcStatement stmt = new StoredProcStatement("gsp_ma_spm_Update");

                    // Specify the parameters that are usually passed to an update stored procedure
                    stmt.Parameters.Add(new Parameter("p_action", action));
                    stmt.Parameters.Add(new Parameter("p_spm_id", row.spm_id));
                    stmt.Parameters.Add(new Parameter("p_spm_template", row.spm_template));
                    stmt.Parameters.Add(new Parameter("p_spm_variable", row.spm_variable));
                    stmt.Parameters.Add(new Parameter("p_spm_pro_variable", row.spm_pro_variable));
                    stmt.Parameters.Add(new Parameter("p_spm_act_user", row.spm_act_user));
                    // The act user and date are sent as the row holds them; nothing here stamps
                    // them.
                    stmt.Parameters.Add(new Parameter("p_spm_act_date", row.spm_act_date));
                    stmt.Parameters.Add(new Parameter("p_spm_provider", row.spm_provider));



                    IDbCommand cmd = stmt.Command;
                    cmd.Transaction = tran;
                    cmd.Connection = tran.Connection;
                    // Perform the update
                    SqlManager.ExecuteNonQuery(cmd);

                }

                // Commit changes
                tran.Commit();

            }

            catch (SystemException se)
            {
                // Rollback
                try { tran.Rollback(); }
                catch { }

                // The rollback error, if any, is swallowed so the original exception becomes the
                // inner exception of this ServiceException.
                throw new ServiceException("Unable to add/update the Search Provider Mapping", se);
            }
            finally
            {
                // If the state is broken or open then it needs to be closed
                if (conn.State.Equals(ConnectionState.Open))
                {
                    // The connection is created before the try block, so it is never null here; it
                    // is closed only when open.
                    conn.Close();
                }
            }
        }


        /// <summary>
        /// Deletes the search provider mapping.
        /// </summary>        
        public void DeleteSearchProviderMapping(DeleteDataSet dds)
        {
            // Open a connection and a transaction
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {

                // One transaction covers every delete row, so they commit or roll back together.
                tran = conn.BeginTransaction();

                // The internal overload takes a transaction, so the same deletes can also run
                // inside a transaction opened by other code in this assembly.
                DeleteSearchProviderMapping(dds, tran); // simply forward the call

                // Commit 
                tran.Commit();

            }
            catch (SystemException se)
            {
                // Rollback
                try { tran.Rollback(); }
                catch { }

                throw new ServiceException("Unable to delete Search Provider Mapping", se);
            }
            finally
            {
                // If the state is broken or open then it needs to be closed
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

        }


        /// <summary>
        /// Deletes the search provider mapping.
        /// </summary>
        internal void DeleteSearchProviderMapping(DeleteDataSet dds, IDbTransaction tran)
        {
            // Each row of the Delete table becomes one gsp_ma_spm_Delete call carrying the row's
            // act date, act user and id. The DeleteDataSet itself is left unchanged. An empty
            // table issues no calls, and the caller still commits.
            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                // call the delete stored procedure immediately to avoid foreign key restriction violations
                // DO NOT UPDATE THE DATASET

                // Create the Command object
                StoredProcStatement stmt = new StoredProcStatement("gsp_ma_spm_Delete");
                // Specify the parameters that are usually passed to a delete stored procedure
                stmt.Parameters.Add(new Parameter("p_action", "Delete"));
                stmt.Parameters.Add(new Parameter("p_spm_act_date", row.act_date));
                stmt.Parameters.Add(new Parameter("p_spm_act_user", row.act_user));
                stmt.Parameters.Add(new Parameter("p_spm_id", row.id));
                // Execute binds the command to tran's connection. Commit or rollback is left to
                // the caller.
                this.Execute((IDbCommand)stmt.Command, tran);

            }
        }

        #endregion

        #region Search Provider Variables

        /// <summary>
        /// Retrieves variables for the search provider.
        /// </summary>        
        public SearchProviderDataSet.SearchProviderVariablesDataTable GetSearchProviderVariables(string provider)
        {
            // Fills the typed variables table with every variable recorded for one provider.
            return SqlHelper.FillDataTable<SearchProviderDataSet.SearchProviderVariablesDataTable>(
            "usp_ma_spv_GetByProvider",
            new Dictionary<string, object>()

            {  { "p_spv_provider", provider }

            }
            ,
            "Unable to retrieve data",
            null);

        }


        /// <summary>
        /// Retrieves search provider variable by id.
        /// </summary>        
        public SearchProviderDataSet.SearchProviderVariablesDataTable GetSearchProviderVariable(int id)
        {
            // Fills the typed variables table from usp_ma_spv_GetByID for a single variable id.
            return SqlHelper.FillDataTable<SearchProviderDataSet.SearchProviderVariablesDataTable>(
                   "usp_ma_spv_GetByID",
                    new Dictionary<string, object>()   
                    {
                        {"p_spv_id",id}

                    }
                   ,
                   "Unable to retrieve data",
                   null);
        }



        /// <summary>
        /// Retrieves the provider variable by name.
        /// </summary>
        public SearchProviderDataSet.SearchProviderVariablesDataTable GetSearchProviderVariable(string provider, string variable)
        {
            // Looks up a variable by provider and variable name together; the result comes back as
            // a table, which may hold no rows.
            return SqlHelper.FillDataTable<SearchProviderDataSet.SearchProviderVariablesDataTable>(
                   "usp_ma_spv_GetByName",
                    new Dictionary<string, object>()   
                    {
                         { "p_spv_provider", provider },
                         { "p_spv_variable", variable }

                    }
                   ,
                   "Unable to retrieve data",
                   null);
        }

        /// <summary>
        /// Updates the search provider variables
        /// </summary>
        public void UpdateSearchProviderVariables(SearchProviderDataSet.SearchProviderVariablesDataTable dt)
        {
            // Open a connection and a transaction       
            IDbConnection conn = SqlManager.CreateConnection(true);
            // Stays null until BeginTransaction succeeds, as in the mappings update.
            IDbTransaction tran = null;

            try
            {

                // Begin transaction. All methods must participate in the same transaction !!!
                tran = conn.BeginTransaction();


                // All Added or Modified variable rows are written in one transaction, and any
                // failure rolls back the whole batch. Other row states are skipped; removals use
                // DeleteSearchProviderVariable.
                foreach (SearchProviderDataSet.SearchProviderVariablesRow row in dt.Rows)
                {

                    string action = "";

                    switch (row.RowState)
                    {

                        case DataRowState.Added:
                            action = "Add";
                            break;
                        case DataRowState.Modified:
                            action = "Modify";
                            break;
                        default:
                            continue;
                    }

                    // Create the Command object
                    StoredProcStatement stmt = new StoredProcStatement("gsp_ma_spv_Update");

                    // Specify the parameters that are usually passed to an update stored procedure
                    stmt.Parameters.Add(new Parameter("p_action", action));
                    stmt.Parameters.Add(new Parameter("p_spv_id", row.spv_id));
                    stmt.Parameters.Add(new Parameter("p_spv_provider", row.spv_provider));
                    stmt.Parameters.Add(new Parameter("p_spv_variable", row.spv_variable));
                    stmt.Parameters.Add(new Parameter("p_spv_description", row.spv_description));
                    stmt.Parameters.Add(new Parameter("p_spv_act_user", row.spv_act_user));
                    // Act user and date go to the procedure exactly as the row carries them.
                    stmt.Parameters.Add(new Parameter("p_spv_act_date", row.spv_act_date));


                    IDbCommand cmd = stmt.Command;
                    cmd.Transaction = tran;
                    cmd.Connection = tran.Connection;
                    // Perform the update
                    SqlManager.ExecuteNonQuery(cmd);

                }

                // Commit changes
                tran.Commit();

            }

            catch (SystemException se)
            {
                // Rollback
                try { tran.Rollback(); }
                catch { }

                // The original exception is kept as the inner exception; rollback errors are
                // discarded.
                throw new ServiceException("Unable to add/update the Search Provider Variable", se);
            }
            finally
            {
                // If the state is broken or open then it needs to be closed
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }


        /// <summary>
        /// Deletes the search provider variable.
        /// </summary>        
        public void DeleteSearchProviderVariable(DeleteDataSet dds)
        {
            // Open a connection and a transaction
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                // Begin transaction. All methods must 
                // participate in the same transaction !!!
                tran = conn.BeginTransaction();

                // Forwards to the overload that takes a transaction, so these deletes can also
                // join a transaction opened elsewhere in the assembly.
                DeleteSearchProviderVariable(dds, tran); // simply forward the call

                // Commit 
                tran.Commit();

            }
            catch (SystemException se)
            {
                // Rollback
                try { tran.Rollback(); }
                catch { }

                throw new ServiceException("Unable to delete Search Provider Variable", se);
            }
            finally
            {
                // If the state is broken or open then it needs to be closed
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

        }


        /// <summary>
        /// Deletes the search provider variable.
        /// </summary>
        internal void DeleteSearchProviderVariable(DeleteDataSet dds, IDbTransaction tran)
        {
            // One gsp_ma_spv_Delete call is made per Delete row, inside the caller's transaction,
            // and the DeleteDataSet is not modified.
            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                // call the delete stored procedure immediately to avoid foreign key restriction violations
                // DO NOT UPDATE THE DATASET

                // Create the Command object
                StoredProcStatement stmt = new StoredProcStatement("gsp_ma_spv_Delete");
                // Specify the parameters that are usually passed to a delete stored procedure
                stmt.Parameters.Add(new Parameter("p_action", "Delete"));
                stmt.Parameters.Add(new Parameter("p_spv_act_date", row.act_date));
                stmt.Parameters.Add(new Parameter("p_spv_act_user", row.act_user));
                stmt.Parameters.Add(new Parameter("p_spv_id", row.id));
                // Execute attaches the command to tran and its connection; this overload never
                // commits, so the caller decides the outcome.
                this.Execute((IDbCommand)stmt.Command, tran);

            }
        
        
        
        }


        #endregion

    }
}
