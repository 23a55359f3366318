/*
 * Stores and reads search-method definitions, their parameters and saved search results through
 * stored procedures, and runs remote SOAP searches whose replies are recorded as result rows and
 * cost journal entries. A search in CITEC builds its envelope from SoapRequestHeader,
 * SoapRequestProviderSpecific, SoapRequestSpecific and SoapRequestFooter in that order and posts
 * it. It then reads the method's response parameters through GetSearchMetaData, finds or creates a
 * result row with SearchResult and writes it with SaveResults. The row-saving loops pick the "Add"
 * or "Modify" action from each row's DataRowState and skip other states. LoadSearchPackage and
 * DumpSearchPackage turn a package's methods and parameters into XML and back, replacing database
 * IDs with method names. The fields _dsCache and _attachmentType are overwritten during calls and
 * remain set afterwards, so calls on one instance share that state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.ApplicationService.Accounting;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;

namespace SolriVex.PracticeManagement.ApplicationService.Search
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets callers in another application domain use an instance
    /// by reference through remoting rather than receiving a copy.
    /// </summary>
    public class SearchManager : MarshalByRefObject
    {
        /// <summary>
        /// Replaced by a fresh dataset on every GetSearchMetaData call; CITEC reads the method and
        /// response-parameter rows from it right after that call, so it holds only the last load,
        /// not an accumulating cache.
        /// </summary>
        private SearchesDataSet _dsCache = new SearchesDataSet();
        /// <summary>
        /// Set to "pdf" or "tiff" while CITEC scans renderedResults elements, and read later in the
        /// same call to pick the byte signature to look for; it keeps its last value between calls.
        /// </summary>
        private string _attachmentType;
        /// <summary>
        /// Parameter-type key for ParametersManager.SearchByParTypeAndCode; it is used with
        /// _paraSystemCode to load the service credentials and endpoint, and with "GST" to load the
        /// tax rate.
        /// </summary>
        const string _paraSystemType = "00";
        /// <summary>
        /// Serves as the parameter code for the service settings, as the provider name when loading
        /// search metadata in CITEC, and as the remarks text on cost journal entries.
        /// </summary>
        const string _paraSystemCode = "CITEC";
        #region Properties
        #endregion

        #region Constructers
        public SearchManager()
        {
        }
        #endregion

        #region Methods

        #region SaveResults
        /// <summary>
        /// The lower-case member names matter: ToString() on them yields "pdf" and "tiff", which
        /// are compared against _attachmentType and returned to the caller as the "attachmentType"
        /// value.
        /// </summary>
        private enum attachmentType 
        { 
            pdf, tiff
        }

        /// <summary>
        /// Writes every Added or Modified row of Search_Results through gsp_ma_sr_Update, each in
        /// its own transaction; when a positive cost and the standard parameter list are supplied,
        /// a cost journal entry is written in that same transaction. Unchanged and deleted rows are
        /// skipped. UpdateFolioNo calls it with cost 0 and no parameters, and CITEC calls it with
        /// the search's cost and GST.
        /// </summary>
        private void SaveResults(SearchesDataSet dsSearchMetaData, decimal cost, decimal gst, List<KeyValuePair<string, string>> standardParameters, string operationName)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            if (dsSearchMetaData == null || dsSearchMetaData.Search_Results == null)
                return;

            try
            {
                // Rows are handled one at a time, so a failure on a later row leaves rows already
                // committed in place.
                foreach (SearchesDataSet.Search_ResultsRow drRow in dsSearchMetaData.Search_Results.Rows)
                {
                    // The action string tells the procedure whether to insert or update; new rows
                    // get their activity date stamped here, before it is read into the parameter
                    // list below.
                    string action = "";
                    switch (drRow.RowState)
                    {
                        case DataRowState.Added:
                            action = "Add";
                            drRow.sr_act_date = DateTime.Now;
                            break;

                        case DataRowState.Modified:
                            action = "Modify";
                            break;

                        // Unchanged, Deleted and Detached rows produce no database call.
                        default:
                            continue;
                    }

                    StoredProcStatement sp = new StoredProcStatement("gsp_ma_sr_Update");

                    sp.Parameters.Add(new Parameter("p_action", action));
                    sp.Parameters.Add(new Parameter("p_sr_act_date", drRow.sr_act_date));
                    sp.Parameters.Add(new Parameter("p_sr_act_user", drRow.sr_act_user));
                    // Nullable columns are tested with their Is...Null methods first because
                    // reading a null column through a typed-row property throws; DBNull is sent in
                    // its place. The same pattern applies to provider, cost id and search date
                    // below.
                    if (drRow.Issr_folio_noNull()) { sp.Parameters.Add(new Parameter("p_sr_folio_no", DBNull.Value)); }
                    else { sp.Parameters.Add(new Parameter("p_sr_folio_no", drRow.sr_folio_no)); }
                    sp.Parameters.Add(new Parameter("p_sr_id", drRow.sr_id));
                    sp.Parameters.Add(new Parameter("p_sr_input_parameters", drRow.sr_input_parameters));
                    sp.Parameters.Add(new Parameter("p_sr_matter_id", drRow.sr_matter_id));
                    sp.Parameters.Add(new Parameter("p_sr_method_name", drRow.sr_method_name));
                    sp.Parameters.Add(new Parameter("p_sr_output", drRow.sr_output));
                    sp.Parameters.Add(new Parameter("p_sr_provider_reference", drRow.sr_provider_reference));
                    sp.Parameters.Add(new Parameter("p_sr_status", drRow.sr_status));
                    sp.Parameters.Add(new Parameter("p_sr_zsm_id", drRow.sr_zsm_id));
                    sp.Parameters.Add(new Parameter("p_sr_client_reference", drRow.sr_client_reference));
                    sp.Parameters.Add(new Parameter("p_sr_status_details", drRow.sr_status_details));
                    sp.Parameters.Add(new Parameter("p_sr_online_url", drRow.sr_online_url));
                    sp.Parameters.Add(new Parameter("p_sr_search_user", drRow.sr_search_user));
                    if (drRow.Issr_providerNull()) { sp.Parameters.Add(new Parameter("p_sr_provider", DBNull.Value)); }
                    else { sp.Parameters.Add(new Parameter("p_sr_provider", drRow.sr_provider)); }
                    if (drRow.Issr_cost_idNull()) { sp.Parameters.Add(new Parameter("p_sr_cost_id", DBNull.Value)); }
                    else { sp.Parameters.Add(new Parameter("p_sr_cost_id", drRow.sr_cost_id)); }
                    if (drRow.Issr_search_dateNull()) { sp.Parameters.Add(new Parameter("p_sr_search_date", DBNull.Value)); }
                    else { sp.Parameters.Add(new Parameter("p_sr_search_date", drRow.sr_search_date)); }

                    // A new transaction per row ties the row update and its journal entry
                    // together: both commit at the end of this iteration or neither does.
                    tran = conn.BeginTransaction();

                    IDbCommand cmd = sp.Command;
                    cmd.Transaction = tran;
                    // The command takes its connection from the transaction so both run on the
                    // same open connection.
                    cmd.Connection = tran.Connection;

                    SqlManager.ExecuteNonQuery(cmd);

                    // The journal entry is skipped when cost is zero or negative, or when no
                    // standard parameters are given; UpdateFolioNo passes 0 and null so only the
                    // row is written.
                    if (standardParameters != null && cost > 0)
                    {
                        UpdateCostJournal(drRow.sr_matter_id, drRow.sr_act_user, drRow.sr_provider_reference, operationName, cost, gst, standardParameters, tran);
                    }

                    tran.Commit();
                }
            }
            catch (ServiceException et)
            {
                // Only ServiceException is handled here: the current row's transaction is rolled
                // back and the exception rethrown; other exception types leave this method without
                // this rollback.
                tran.Rollback();

                throw et;
            }
            finally
            {
                // The connection is closed only if it is still open; earlier committed row
                // transactions are unaffected.
                if (conn != null)
                {
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }
        }
        #endregion

        #region UpdateFolioNo
        /// <summary>
        /// Sets the folio number on the saved result with the given provider reference. All other
        /// filters are empty or zero and at most one row is asked for; if no row comes back,
        /// nothing is written and no error is raised.
        /// </summary>
        public void UpdateFolioNo(string providerReference, int folioNo, string userId)
        {
            SearchesDataSet dsSearchMetaData = new SearchesDataSet();
            // The empty dataset created above is discarded; the search result replaces it.
            dsSearchMetaData = SearchResult(string.Empty, string.Empty, providerReference,0,string.Empty,
                0, string.Empty, null, null, 1);
            if (dsSearchMetaData != null && dsSearchMetaData.Search_Results != null && dsSearchMetaData.Search_Results.Rows.Count > 0)
            {
                SearchesDataSet.Search_ResultsRow drRow = (SearchesDataSet.Search_ResultsRow)dsSearchMetaData.Search_Results.Rows[0];
                // Assigning to a filled row changes its state to Modified, which is what makes
                // SaveResults send it with the "Modify" action.
                drRow.sr_folio_no = folioNo;
                drRow.sr_act_user = userId;
                SaveResults(dsSearchMetaData, 0, 0, null, string.Empty);
            }
        }
        #endregion

        #region GetDataSets(Search,Browse)
        /// <summary>
        /// Loads method rows and their parameter rows for one provider with two stored procedures
        /// on the same connection, stores the dataset in _dsCache and returns that same instance.
        /// CITEC and DumpSearchPackage call it with zsm_id 0 and then filter the rows themselves.
        /// </summary>
        public SearchesDataSet GetSearchMetaData(string provider, int zsm_id)
        {
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                // A new dataset is created on each call, so a reference returned by an earlier
                // call keeps the old rows rather than seeing the new load.
                _dsCache = new SearchesDataSet();

                //Retrieve the required SearchMethods object
                StoredProcStatement spSearchMethods = new StoredProcStatement("usp_sys_zsm_GetZSearchMethods");
                spSearchMethods.Parameters.Add(new Parameter("p_provider", provider));
                spSearchMethods.Parameters.Add(new Parameter("p_zsm_ID", zsm_id));

                //Retrieve all related SearchParameters
                StoredProcStatement spSearchParameters = new StoredProcStatement("usp_sys_zsp_GetZSearchParameters");
                spSearchParameters.Parameters.Add(new Parameter("p_provider", provider));
                spSearchParameters.Parameters.Add(new Parameter("p_zsp_zsm_ID", zsm_id));

                IDbCommand cmdSearchMethods = spSearchMethods.Command;
                IDbCommand cmdSearchParameters = spSearchParameters.Command;

                cmdSearchMethods.Connection = conn;
                cmdSearchParameters.Connection = conn;

                // DbDataAdapter.Fill opens the connection itself if it is closed and closes it
                // again afterwards, so both fills work whether or not CreateConnection returned an
                // open connection.
                DbDataAdapter dbdSearchMethods = SqlManager.CreateDataAdapter(cmdSearchMethods);
                dbdSearchMethods.Fill(_dsCache.ZSearch_Methods);

                DbDataAdapter dbdSearchParameters = SqlManager.CreateDataAdapter(cmdSearchParameters);
                dbdSearchParameters.Fill(_dsCache.ZSearch_Parameters);

                return _dsCache;
            }
            catch (SystemException se)
            {
                // Only SystemException is wrapped in a ServiceException; other exception types
                // pass through unchanged.
                throw new ServiceException("Unable to get data", se);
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
        /// Returns only method rows, additionally filtered by code, in a new dataset; unlike
        /// GetSearchMetaData it leaves _dsCache untouched and loads no parameters.
        /// </summary>
        public SearchesDataSet GetSearchMethods(string provider, int zsm_id, string zsm_code)
        {
            IDbConnection conn = null;

            try
            {
                SearchesDataSet ds = new SearchesDataSet();

                conn = SqlManager.CreateConnection(true);

                //Retrieve the required SearchMethods object
                StoredProcStatement spSearchMethods = new StoredProcStatement("usp_sys_zsm_GetZSearchMethods");
                spSearchMethods.Parameters.Add(new Parameter("p_provider", provider));
                spSearchMethods.Parameters.Add(new Parameter("p_zsm_ID", zsm_id));
                spSearchMethods.Parameters.Add(new Parameter("p_zsm_code", zsm_code));

                IDbCommand cmdSearchMethods = spSearchMethods.Command;

                cmdSearchMethods.Connection = conn;

                DbDataAdapter dbdSearchMethods = SqlManager.CreateDataAdapter(cmdSearchMethods);
                dbdSearchMethods.Fill(ds.ZSearch_Methods);

                return ds;
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to get data", se);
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
        #endregion

        #region Package
        /// <summary>
        /// Deletes a package with its own connection and no explicit transaction; the private
        /// overload below does the same inside a caller's transaction.
        /// </summary>
        public void DeleteSearchPackage(string packageName, string userId)
        {
            IDbConnection conn = null;
            try
            {
                StoredProcStatement sp = new StoredProcStatement("usp_sys_zsm_DeleteSearchPackage");
                sp.Parameters.Add(new Parameter("p_package", packageName));
                sp.Parameters.Add(new Parameter("p_user_id", userId));
                IDbCommand cmd = sp.Command;
                conn = SqlManager.CreateConnection(true);
                cmd.Connection = conn;
                SqlManager.ExecuteNonQuery(cmd);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to delete search package data", se);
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
        /// Used by LoadSearchPackage so that deleting the old package and inserting the new one
        /// commit or roll back together.
        /// </summary>
        private void DeleteSearchPackage(string packageName, string userId, IDbTransaction tran)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_sys_zsm_DeleteSearchPackage");
            sp.Parameters.Add(new Parameter("p_package", packageName));
            sp.Parameters.Add(new Parameter("p_user_id", userId));

            IDbCommand cmd = sp.Command;
            cmd.Transaction = tran;
            cmd.Connection = tran.Connection;

            SqlManager.ExecuteNonQuery(cmd);
        }
        #endregion

        #region UpdateSearchMetaData
        /// <summary>
        /// Saves changed methods and their parameters in one transaction, commits, then reloads and
        /// returns the provider's metadata. The reload runs after the commit, so the returned rows
        /// carry the IDs the database assigned; it also replaces _dsCache.
        /// </summary>
        public SearchesDataSet UpdateSearchMetaData(SearchesDataSet dsSearchMetaData, string provider, int zsm_id)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();

                // The internal overload does the row-by-row work; this wrapper only owns the
                // connection and transaction.
                UpdateSearchMetaData(dsSearchMetaData, tran);

                tran.Commit();

                return this.GetSearchMetaData(provider, zsm_id);
            }
            catch (SystemException se)
            {
                try
                {
                    // A failed rollback is swallowed so that the original error is the one wrapped
                    // and thrown.
                    tran.Rollback();
                }
                catch { }
                
                throw new ServiceException("Unable to update parameters", se);
            }
            finally
            {
                conn.Close();
            }
        }
        #endregion

        #region UpdateSearchParameter
        /// <summary>
        /// Same transaction wrapper as UpdateSearchMetaData, but for parameter rows only, and with
        /// nothing reloaded or returned.
        /// </summary>
        public void UpdateSearchParameter(SearchesDataSet dsSearchMetaData)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();

                UpdateSearchParameter(dsSearchMetaData, tran);

                tran.Commit();
                return;
            }
            catch (SystemException se)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException("Unable to update parameters", se);
            }
            finally
            {
                conn.Close();
            }
        }
        #endregion

        #region UpdateSearchParameter
        /// <summary>
        /// For each Added or Modified method row, calls gsp_sys_zsm_Update with p_zsm_id as
        /// InputOutput, takes the ID the procedure returns, then saves that method's changed
        /// parameter rows with it. Parameter rows belonging to unchanged methods are not saved
        /// here. Example: a new method row with zsm_ID -1 and two new parameters with zsp_zsm_ID
        /// -1; if the procedure returns 42, both parameters are sent with p_zsp_zsm_id 42.
        /// </summary>
        internal void UpdateSearchMetaData(SearchesDataSet dsSearchMetaData, IDbTransaction tran)
        {
            // Returns without any database work if the dataset or either table is missing.
            if (dsSearchMetaData == null || dsSearchMetaData.ZSearch_Methods == null || dsSearchMetaData.ZSearch_Parameters == null)
                return;

            foreach (SearchesDataSet.ZSearch_MethodsRow rec in dsSearchMetaData.ZSearch_Methods.Rows)
            {
                string action = "";
                switch (rec.RowState)
                {
                    case DataRowState.Added:
                        action = "Add";
                        rec.zsm_act_date = DateTime.Now;
                        break;

                    case DataRowState.Modified:
                        action = "Modify";
                        break;

                    default:
                        continue;
                }

                StoredProcStatement sp = new StoredProcStatement("gsp_sys_zsm_Update");

                sp.Parameters.Add(new Parameter("p_action", action));
                sp.Parameters.Add(new Parameter("p_zsm_act_date", rec.zsm_act_date));
                sp.Parameters.Add(new Parameter("p_zsm_act_user", rec.zsm_act_user));
                sp.Parameters.Add(new Parameter("p_zsm_code", rec.zsm_code));
                sp.Parameters.Add(new Parameter("p_zsm_description", rec.zsm_description));
                // Sent as InputOutput so the procedure can return the ID of a newly inserted
                // method.
                sp.Parameters.Add(new Parameter("p_zsm_id", rec.zsm_ID, ParameterDirection.InputOutput));
                sp.Parameters.Add(new Parameter("p_zsm_name", rec.zsm_name));
                sp.Parameters.Add(new Parameter("p_zsm_visible", rec.zsm_visible));
                
                // A null column is passed as a null value rather than read, because reading a null
                // typed column throws.
                if (rec.Iszsm_dependant_zsm_idsNull()) { sp.Parameters.Add(new Parameter("p_zsm_dependant_zsm_ids", null)); }
                else { sp.Parameters.Add(new Parameter("p_zsm_dependant_zsm_ids", rec.zsm_dependant_zsm_ids)); }

                sp.Parameters.Add(new Parameter("p_zsm_dependant_inputs", rec.zsm_dependant_inputs));

                IDbCommand cmd = sp.Command;
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;

                // The reader is closed before the output parameter is read, since ADO.NET
                // providers make output values available only after the reader is closed.
                IDataReader reader = SqlManager.ExecuteReader(cmd);
                reader.Close();
                // The parameter is looked up under its "@"-prefixed name in the command's
                // collection.
                IDataParameter parameter = (IDataParameter)cmd.Parameters["@p_zsm_id"];
                // A DBNull output, for example on a "Modify" of an existing method, falls back to
                // the row's own zsm_ID.
                object zsm_id = (parameter.Value == DBNull.Value) ? rec.zsm_ID : parameter.Value;

                //Now deal with the related SearchParameters row
                foreach (SearchesDataSet.ZSearch_ParametersRow rec2 in dsSearchMetaData.ZSearch_Parameters.Select("zsp_zsm_ID=" + rec.zsm_ID))
                {
                    // The child filter above uses the method row's in-memory zsm_ID, so new
                    // parameter rows must carry the same key the method row had before saving. The
                    // action variable is reused with the same state rules as the outer loop.
                    switch (rec2.RowState)
                    {
                        case DataRowState.Added:
                            action = "Add";
                            rec2.zsp_act_date = DateTime.Now;
                            break;

                        case DataRowState.Modified:
                            action = "Modify";
                            break;

                        default:
                            continue;
                    }

                    StoredProcStatement sp2 = new StoredProcStatement("gsp_sys_zsp_Update");

                    sp2.Parameters.Add(new Parameter("p_action", action));
                    sp2.Parameters.Add(new Parameter("p_zsp_act_date", rec2.zsp_act_date));
                    sp2.Parameters.Add(new Parameter("p_zsp_act_user", rec2.zsp_act_user));
                    sp2.Parameters.Add(new Parameter("p_zsp_description", rec2.zsp_description));
                    sp2.Parameters.Add(new Parameter("p_zsp_direction", rec2.zsp_direction));
                    sp2.Parameters.Add(new Parameter("p_zsp_display_control_type", rec2.zsp_display_control_type));
                    sp2.Parameters.Add(new Parameter("p_zsp_display_order", rec2.zsp_display_order));
                    sp2.Parameters.Add(new Parameter("p_zsp_id", rec2.zsp_ID));
                    sp2.Parameters.Add(new Parameter("p_zsp_label", rec2.zsp_label));
                    sp2.Parameters.Add(new Parameter("p_zsp_length", rec2.zsp_length));
                    sp2.Parameters.Add(new Parameter("p_zsp_mandatory", rec2.zsp_mandatory));
                    sp2.Parameters.Add(new Parameter("p_zsp_name", rec2.zsp_name));
                    sp2.Parameters.Add(new Parameter("p_zsp_selection_list", rec2.zsp_selection_list));
                    sp2.Parameters.Add(new Parameter("p_zsp_type", rec2.zsp_type));
                    // The ID returned for the parent method is sent, not the row's own zsp_zsm_ID,
                    // so a temporary key on the child is replaced by the database ID.
                    sp2.Parameters.Add(new Parameter("p_zsp_zsm_id", zsm_id));

                    IDbCommand cmd2 = sp2.Command;
                    cmd2.Transaction = tran;
                    cmd2.Connection = tran.Connection;

                    SqlManager.ExecuteNonQuery(cmd2);
                }
            }
        }
        #endregion

        #region UpdateSearchParameter
        /// <summary>
        /// Sends every Added or Modified parameter row with its own zsp_zsm_ID and does no parent
        /// lookup, so each row must already hold a real method ID; LoadSearchPackage fills it from
        /// its name-to-ID map before calling.
        /// </summary>
        internal void UpdateSearchParameter(SearchesDataSet dsSearchMetaData, IDbTransaction tran)
        {
            if (dsSearchMetaData == null || dsSearchMetaData.ZSearch_Parameters == null)
                return;

            foreach (SearchesDataSet.ZSearch_ParametersRow rec in dsSearchMetaData.ZSearch_Parameters.Rows)
            {
                string action = "";
                switch (rec.RowState)
                {
                    case DataRowState.Added:
                        action = "Add";
                        rec.zsp_act_date = DateTime.Now;
                        break;

                    case DataRowState.Modified:
                        action = "Modify";
                        break;

                    default:
                        continue;
                }

                StoredProcStatement sp = new StoredProcStatement("gsp_sys_zsp_Update");

                sp.Parameters.Add(new Parameter("p_action", action));
                sp.Parameters.Add(new Parameter("p_zsp_act_date", rec.zsp_act_date));
                sp.Parameters.Add(new Parameter("p_zsp_act_user", rec.zsp_act_user));
                sp.Parameters.Add(new Parameter("p_zsp_description", rec.zsp_description));
                sp.Parameters.Add(new Parameter("p_zsp_direction", rec.zsp_direction));
                sp.Parameters.Add(new Parameter("p_zsp_display_control_type", rec.zsp_display_control_type));
                sp.Parameters.Add(new Parameter("p_zsp_display_order", rec.zsp_display_order));
                sp.Parameters.Add(new Parameter("p_zsp_id", rec.zsp_ID));
                sp.Parameters.Add(new Parameter("p_zsp_label", rec.zsp_label));
                sp.Parameters.Add(new Parameter("p_zsp_length", rec.zsp_length));
                sp.Parameters.Add(new Parameter("p_zsp_mandatory", rec.zsp_mandatory));
                sp.Parameters.Add(new Parameter("p_zsp_name", rec.zsp_name));
                sp.Parameters.Add(new Parameter("p_zsp_selection_list", rec.zsp_selection_list));
                sp.Parameters.Add(new Parameter("p_zsp_type", rec.zsp_type));
                // Unlike the nested loop in UpdateSearchMetaData, the parent ID comes straight
                // from the row.
                sp.Parameters.Add(new Parameter("p_zsp_zsm_id", rec.zsp_zsm_ID));

                IDbCommand cmd = sp.Command;
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;

                SqlManager.ExecuteNonQuery(cmd);
            }
        }
        #endregion

        #region ExecuteSearch
        /// <summary>
        /// Runs any prepared search statement on a fresh connection and fills Search_Results of a
        /// new dataset; SystemException is wrapped as "Search Error", and the connection is closed
        /// whether or not the fill succeeds.
        /// </summary>
        internal SearchesDataSet ExecuteSearch(StoredProcStatement sp)
        {
            IDbConnection conn = null;
            SearchesDataSet ds = new SearchesDataSet();

            try
            {
                conn = SqlManager.CreateConnection(true);
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                
                DbDataAdapter dda = SqlManager.CreateDataAdapter(cmd);
                dda.Fill(ds.Search_Results);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Search Error", se);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return ds;
        }
        #endregion

        #region Search
        /// <summary>
        /// Passes every filter to usp_ma_sr_SearchResult as given. UpdateFolioNo and CITEC pass
        /// empty strings, zeros and nulls for the filters they do not use, pass 1 for max_records
        /// and read only the first returned row.
        /// </summary>
        public SearchesDataSet SearchResult(string search_name, string provider, string provider_reference, int folio_no, string status, int matter_id , string author, DateTime? date_from, DateTime? date_to, int max_records)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_ma_sr_SearchResult");

            sp.Parameters.Add(new Parameter("p_search_name", search_name));
            sp.Parameters.Add(new Parameter("p_provider_reference", provider_reference));
            sp.Parameters.Add(new Parameter("p_folio_no", folio_no));
            sp.Parameters.Add(new Parameter("p_status", status));
            sp.Parameters.Add(new Parameter("p_matter_id", matter_id));
            sp.Parameters.Add(new Parameter("p_author", author));
            sp.Parameters.Add(new Parameter("p_date_from", date_from));
            sp.Parameters.Add(new Parameter("p_date_to", date_to));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));
            // Parameters are added by name, so provider being added last, unlike its place in the
            // signature, does not change which value it binds to.
            sp.Parameters.Add(new Parameter("p_provider", provider));

            return ExecuteSearch(sp);
        }
        #endregion

        #region Confirm
        /// <summary>
        /// Builds the opening of a SOAP 1.1 envelope: a WS-Security header with a timestamp and a
        /// username token (plain-text password, random nonce, creation time), then an open Body and
        /// an open operation Request element. The Request and Body stay open; SoapRequestSpecific
        /// and SoapRequestFooter close them. Example: operationName "Foo" opens "&lt;FooRequest
        /// xmlns='...'&gt;". Username and password are XML-escaped, but operationName and
        /// packageNamespace are inserted as they are and must already be valid XML.
        /// </summary>
        private string SoapRequestHeader(string operationName, string packageNamespace, string userName, string password)
        {
            DateTime UtcTime = DateTime.UtcNow;

            // Sixteen random bytes become a 24-character Base64 nonce (16 bytes make 6 groups of
            // 3, padded, at 4 characters each).
            byte[] randomBytes = new byte[16];
            RandomNumberGenerator rng = RandomNumberGenerator.Create();
            rng.GetBytes(randomBytes);

            string s = "<s:Envelope xmlns:s='http://schemas.xmlsoap.org/soap/envelope/'>";																		// start envelope
            s = s + "  <s:Header>";																														    // start complex header element (used for authentication)
            s = s + "    <Security xmlns='http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd'>";						            // wss security sub element 
            s = s + "      <wsu:Timestamp xmlns:wsu='http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd'>";					// time stamp element
            // The same UTC instant is used for the timestamp and the token's Created element,
            // formatted with milliseconds and a trailing Z.
            s = s + "        <wsu:Created>" + UtcTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + "</wsu:Created>";
            // The timestamp expires 120 seconds after creation, so the request must reach the
            // service within that window.
            s = s + "        <wsu:Expires>" + UtcTime.AddSeconds(120).ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + "</wsu:Expires>";
            s = s + "      </wsu:Timestamp>";																					                            // timestamp element
            s = s + "      <wsse:UsernameToken xmlns:wsu='http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd' xmlns:wsse='http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd'>";
            s = s + "        <wsse:Username>" + System.Security.SecurityElement.Escape(userName) + "</wsse:Username>";																		                            // citec issued username/password combination 
            s = s + "        <wsse:Password Type='http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText'>" + System.Security.SecurityElement.Escape(password) + "</wsse:Password>";
            s = s + "        <wsse:Nonce EncodingType='http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary'>";
            s = s + Convert.ToBase64String(randomBytes);
            s = s + "</wsse:Nonce>";
            s = s + "        <wsu:Created>" + UtcTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + "</wsu:Created>";
            s = s + "      </wsse:UsernameToken>";
            s = s + "    </Security>";																						                                // closes wss security sub element 
            s = s + "  </s:Header>";																														// closes complex header element
            s = s + "  <s:Body xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'>";
            // The Request element gets the package namespace as its default namespace; the input
            // elements that follow reset it with xmlns=''.
            s = s + "    <" + operationName + "Request xmlns='" + packageNamespace + "'>";

            return s;
        }

        /// <summary>
        /// Adds the standard input block: yourReference is always written, and confirmReference
        /// only when a provider reference is given, which is how a follow-up on an existing search
        /// differs from a new one.
        /// </summary>
        private string SoapRequestProviderSpecific(string yourReference, string providerReference)
        {
            string s = string.Empty;
            s = s + "      <ConfirmStandardFieldsInput xmlns=''>";
            s = s + "        <yourReference>" + System.Security.SecurityElement.Escape(yourReference) + "</yourReference>";
            if (!String.IsNullOrEmpty(providerReference))
            {
                s = s + "        <confirmReference>" + System.Security.SecurityElement.Escape(providerReference) + "</confirmReference>";
            }
            s = s + "      </ConfirmStandardFieldsInput>"; 
            return s;
        }

        /// <summary>
        /// Closes the Request element opened by SoapRequestHeader, first writing an Input element
        /// when there are parameters. Each pair with a non-empty value becomes an element named by
        /// its key; keys are not escaped and must be valid element names. Example:
        /// ("surname","O'Neil") and ("given","") give
        /// "&lt;surname&gt;O&amp;apos;Neil&lt;/surname&gt;" only.
        /// </summary>
        private string SoapRequestSpecific(string operationName, List<KeyValuePair<string, string>> specificParameters)
        {
            string s = string.Empty;

            // With a null or empty list only the closing Request tag is written;
            // GetCitecLookUpList relies on this.
            if (specificParameters == null || specificParameters.Count == 0)
            {
                s = s + "    </" + operationName + "Request>";
                return s;
            }

            s = s + "      <" + operationName + "Input xmlns=''>";

            for (int i = 0; i < specificParameters.Count; i++)
            {
                // Pairs with an empty string value are left out of the request entirely.
                if (specificParameters[i].Value != "")
                {
                    s = s + "   <" + specificParameters[i].Key + ">" + System.Security.SecurityElement.Escape(specificParameters[i].Value) + "</" + specificParameters[i].Key + ">";
                }
            }

            s = s + "      </" + operationName + "Input>";
            s = s + "    </" + operationName + "Request>"; 

            return s;
        }

        /// <summary>
        /// Closes the Body and Envelope opened by SoapRequestHeader, so it must be appended last.
        /// </summary>
        private string SoapRequestFooter()
        {
            string s = string.Empty;

            s = s + "  </s:Body>"; 
            s = s + "</s:Envelope>"; 

            return s;
        }

        #region Calculate GST
        /// <summary>
        /// Returns GST on an amount, rounded to two places. When a "GST" parameter row exists, the
        /// rate after the change date is its Par_Num3 divided by 100 and the change date is its
        /// Par_Date; otherwise the built-in rate and date apply. Example: Par_Num3 10 and amount
        /// 55.00 give 0.10 × 55.00 = 5.50.
        /// </summary>
        private decimal CalculateGST(DateTime date, decimal amount)
        {
            decimal gstRatePre = 0.0m;
            decimal gstRatePost = 0.1m;
            DateTime gstChange = new DateTime(2002, 07, 01);

            ParametersManager pMgr = new ParametersManager();
            // Only the first matching parameter row is used.
            ParametersDataSet psPara = pMgr.SearchByParTypeAndCode(_paraSystemType, "GST");
            if (psPara.Parameters.Count > 0)
            {
                gstRatePost = psPara.Parameters[0].Par_Num3;
                gstChange = psPara.Parameters[0].Par_Date;
                // The pre-change rate starts at zero, so dividing it by 100 leaves it at zero;
                // dates before the change yield no GST in either case.
                gstRatePre = gstRatePre / 100;
                gstRatePost = gstRatePost / 100;
            }

            decimal gst = 0.0m;
            // Dates exactly on the change date fall into the post-change branch.
            if (date < gstChange)
            {
                gst = amount * gstRatePre;
            }
            else {
                gst = amount * gstRatePost;
            }

            // decimal.Round defaults to banker's rounding, so 0.125 becomes 0.12 and 0.135 becomes
            // 0.14.
            return decimal.Round(gst, 2);
        }
        #endregion

        /// <summary>
        /// Runs one remote SOAP search and returns named results ("confirmReference", "error",
        /// "serviceStatus", "attachment" and others) instead of throwing on web or system errors.
        /// standardParameters is positional: [0] matter number, [1] provider reference (empty for a
        /// new search), [2] client reference, [3] to [7] cost journal fields read in
        /// UpdateCostJournal. A reply with a positive confirmReference is saved as a new or updated
        /// result row, and a positive cost adds a journal entry.
        /// </summary>
        public Dictionary<string, string> CITEC(string operationName, List<KeyValuePair<string, string>> specificParameters, 
            List<KeyValuePair<string, string>> standardParameters, string userId)
        {
            Dictionary<string, string> responses = new Dictionary<string, string>();
            string confirmReference = string.Empty;

            try
            {
                ParametersManager parManager = new ParametersManager();
                ParametersDataSet psPara = new ParametersDataSet();

                //Get CITEC username/password
                psPara = parManager.SearchByParTypeAndCode(_paraSystemType, _paraSystemCode);
                // The provider name for the metadata lookup below is the same constant used as the
                // parameter code.
                string provider = _paraSystemCode;
                // The first parameter row supplies username, password and, below, the endpoint in
                // Par_parent; if no row is found, the index access throws and the SystemException
                // handler returns it as an error entry.
                string username = psPara.Parameters[0].par_details_1;            // citec issued username/password combination 
                string password = psPara.Parameters[0].par_details_2;
                // The namespace ends with the first four lower-case characters of operationName,
                // e.g. "NpiiBrowse" gives "npii"; names shorter than four characters throw and
                // come back as an error entry.
                string packageNamespace = "http://www.confirm.citec.com.au/phoenix/ws/schemas/" + operationName.ToLower().Substring(0, 4);
                string soapRequest = string.Empty;

                soapRequest = SoapRequestHeader(operationName, packageNamespace, username, password);

                // yourReference is client reference, matter and user joined by "@", e.g.
                // "abc@42@u1"; standardParameters[1] goes in as confirmReference when non-empty.
                soapRequest = soapRequest + SoapRequestProviderSpecific(standardParameters[2].Value + "@" + standardParameters[0].Value + "@" + userId,
                                          standardParameters[1].Value);

                soapRequest = soapRequest + SoapRequestSpecific(operationName, specificParameters);

                soapRequest = soapRequest + SoapRequestFooter();

                WebRequest request;
                request = WebRequest.Create(psPara.Parameters[0].Par_parent);

                request.Method = "POST";
                request.ContentType = "text/xml; charset=utf-8";

                // Disposing the writer flushes and closes the request stream, which must happen
                // before GetResponse is called.
                using (Stream s = request.GetRequestStream())
                {
                    using (StreamWriter sw = new StreamWriter(s))
                    {
                        sw.Write(soapRequest);
                    }
                }

                // For HTTP error statuses GetResponse throws WebException, which is handled by the
                // first catch below.
                WebResponse wResponse = request.GetResponse();
                // The reply is copied in 256-byte chunks into memory so its raw bytes can be read
                // more than once: as text for XML parsing, as the Base64 output, and again when
                // searching for an attachment.
                MemoryStream bStream = new MemoryStream();

                using (Stream readStream = wResponse.GetResponseStream())
                {
                    byte[] buffer = new byte[256];
                    int bytesRead = readStream.Read(buffer, 0, 256);
                    while (bytesRead > 0)
                    {
                        bStream.Write(buffer, 0, bytesRead);
                        bytesRead = readStream.Read(buffer, 0, 256);
                    }
                }

                // Rewinds after copying so the text reader starts at the first byte.
                bStream.Position = 0;
                StreamReader reader = new StreamReader(bStream);
                String res = reader.ReadToEnd();

                //Remove unwanted xml in the xmlString
                int indexStart = res.IndexOf("<env:Envelope");
                int indexStop = res.IndexOf("</env:Envelope>");
                // Keeps only the text from "<env:Envelope" through the end of its closing tag; 15
                // is the length of "</env:Envelope>". Example: start 100 and closing tag at 900
                // give a substring of 815 characters. If either marker is missing, Substring
                // throws and the call returns an error entry.
                string xmlString = res.Substring(indexStart, (indexStop + 15) - indexStart);

                // Surrounding content in the reply is dropped by the trimming above, so only the
                // envelope has to be well-formed XML.
                XDocument xDoc = XDocument.Parse(xmlString);

                string resultCode = string.Empty;
                string latestStatus = string.Empty;
                string errorMessage = string.Empty;
                bool base64Result = false;
                string base64Value = string.Empty;
                string enquiryDescription = string.Empty;
                string sessionKey = string.Empty;
                decimal cost = 0;
                decimal gst = 0;
                decimal margin = 0;

                int zsm_id = 0;
                //Get ID of search method so that we can determine what type of 
                //response parameters we need to retrieve
                _dsCache = GetSearchMetaData(provider, 0);
                // Finds the method row whose zsm_name equals operationName; if none matches,
                // indexing [0] throws and the call returns an error entry.
                zsm_id = int.Parse(_dsCache.ZSearch_Methods.Select("zsm_name='" + operationName + "'")[0]["zsm_ID"].ToString());

                // get response objects that are outside of <body>
                string browseName = string.Empty;

                // Response parameters of this method that have a selection list name the element
                // whose raw XML is returned as "browseXML"; only the first such parameter is used.
                if (_dsCache.ZSearch_Parameters.Select("zsp_zsm_ID=" + zsm_id.ToString() + "AND zsp_direction='Response' AND zsp_selection_list <>''").Length > 0)
                {
                    browseName = _dsCache.ZSearch_Parameters.Select("zsp_zsm_ID=" + zsm_id.ToString() +
                                                                    "AND zsp_direction='Response' AND zsp_selection_list <>''")[0]["zsp_name"].ToString();

                    string startString = "<" + browseName;
                    string endString = "</" + browseName + ">";
                    // Takes the first opening tag and the last closing tag, so nested or repeated
                    // elements of that name end up inside one fragment.
                    int startQuery = xmlString.IndexOf(startString);
                    int endQuery = xmlString.LastIndexOf(endString);
                    int endQueryLen = endString.Length;
                    // Example: name "Rows", start 200 and last "</Rows>" at 700 give a
                    // 507-character fragment (700 + 7 − 200). Nothing is added if either tag is
                    // absent.
                    if (startQuery > 0 && endQuery > 0 && (endQuery - startQuery) > 0)
                    {
                        string browseXml = xmlString.Substring(startQuery, (endQuery + endQueryLen) - startQuery);
                        responses.Add("browseXML", browseXml);
                    }
                }

                // Response parameters without a selection list are read as plain values, found by
                // element name anywhere in the envelope.
                if (_dsCache.ZSearch_Parameters.Select("zsp_zsm_ID=" + zsm_id.ToString() + "AND zsp_direction='Response' AND zsp_selection_list =''").Length > 0)
                {
                    string responseHeader = string.Empty;

                    foreach (DataRow drWhere in _dsCache.ZSearch_Parameters.Select("zsp_zsm_ID=" + zsm_id.ToString() +
                                                                    "AND zsp_direction='Response' AND zsp_selection_list =''"))
                    {
                        string keyName = drWhere["zsp_name"].ToString();
                        // Descendants with a plain string name matches only elements in no
                        // namespace, so this finds reply elements declared with an empty
                        // namespace.
                        IEnumerable<XElement> result = xDoc.Descendants(keyName);

                        foreach (XElement r in result)
                        {
                            if (!string.IsNullOrEmpty(r.Value))
                            {
                                // A value that is itself a whole XML document is returned as-is
                                // under "responseHeaderXML"; a second such value would make
                                // Dictionary.Add throw and the call return an error entry.
                                if (this.xmlParse(r.Value))
                                {
                                    responses.Add("responseHeaderXML", r.Value);
                                }
                                else
                                {
                                    // Other non-empty values are rewrapped as "<name>value</name>"
                                    // and concatenated; the text is not re-escaped.
                                    responseHeader = responseHeader + "<" + keyName + ">" + r.Value + "</" + keyName + ">";
                                }
                            }
                        }
                    }

                    if (!String.IsNullOrEmpty(responseHeader))
                    {
                        responses.Add("responseHeader", responseHeader);
                    }
                }

                //Process(or) the response values
                IEnumerable<XElement> result1;
                IEnumerable<XElement> result2;
                IEnumerable<XElement> result3;
                IEnumerable<XElement> result4;
                IEnumerable<XElement> result5;
                IEnumerable<XElement> result6;
                IEnumerable<XElement> result7;
                IEnumerable<XElement> result8;
                IEnumerable<XElement> result9;

                //Only CONFIRM will pass confirmReference.
                result1 = xDoc.Descendants("confirmReference");
                // Only the last confirmReference element's value is kept; the same last-wins rule
                // applies to latestStatus, resultCode and enquiryDescription below.
                foreach (XElement r1 in result1)
                { confirmReference = r1.Value; }

                result2 = xDoc.Descendants("latestStatus");
                foreach (XElement r in result2)
                { latestStatus = r.Value; }

                result3 = xDoc.Descendants("resultCode");
                foreach (XElement r in result3)
                { resultCode = r.Value; }

                result4 = xDoc.Descendants("errorMessage");
                // Every error message is kept, each preceded by a newline, so the joined text
                // starts with a newline.
                foreach (XElement r in result4)
                { errorMessage = errorMessage + System.Environment.NewLine + r.Value; }

                result5 = xDoc.Descendants("enquiryDescription");
                foreach (XElement r in result5)
                { enquiryDescription = r.Value; }

                result6 = xDoc.Descendants("valueTotal");
                // All valueTotal elements are summed, as are gstTotal elements below; a value that
                // is not a decimal in the current culture throws and comes back as an error entry.
                foreach (XElement r6 in result6)
                { cost = cost + Decimal.Parse(r6.Value); }

                result7 = xDoc.Descendants("gstTotal");
                foreach (XElement r in result7)
                { gst = gst + Decimal.Parse(r.Value); }

                // An empty provider reference marks a new, chargeable search; a non-empty one was
                // sent as confirmReference, and the cost is then zeroed so no journal entry is
                // written.
                if (String.IsNullOrEmpty(standardParameters[1].Value))
                {
                    margin = this.GetDecryptedProfitMargin();
                    // Adds the margin as a percentage and rounds to cents, e.g. cost 20.00 with
                    // margin 15 gives 20.00 + 3.00 = 23.00; Math.Round uses banker's rounding.
                    cost = Math.Round(cost + (cost / 100 * margin), 2);

                    //Recalculate gst if bigger than 0
                    if (gst != 0)
                    {
                        // GST is recomputed on the marked-up cost only when the reply reported
                        // some GST, e.g. 23.00 at a 10 percent rate gives 2.30; a reply with zero
                        // GST stays at zero.
                        gst = CalculateGST(DateTime.Today, cost);
                    }
                }
                else // if zero submision, cost reset to zero
                {
                    cost = 0;
                    gst = 0;
                }

                result8 = xDoc.Descendants("sessionKey");
                // The session key is returned only for these three operations, matched
                // case-insensitively through ToLower; the last non-empty value is kept.
                if (operationName.ToLower().Equals("npiibrowse") || operationName.ToLower().Equals("npiialiases") || operationName.ToLower().Equals("npiiextract"))
                {
                    foreach (XElement r8 in result8)
                    { sessionKey = r8.Value; }

                    if (!String.IsNullOrEmpty(sessionKey))
                    {
                        responses.Add("sessionKey", sessionKey);
                    }
                }

                // Any non-empty renderedResults element means the raw reply carries a document to
                // extract; with several such elements, the last one sets the type.
                result9 = xDoc.Descendants("renderedResults");
                foreach (XElement r9 in result9)
                {
                    if (r9.IsEmpty == false)
                    {
                        base64Result = true;

                        // The type is tiff if "image/tiff" appears anywhere in the element's
                        // serialized XML, including attributes; otherwise pdf is assumed.
                        if (r9.ToString().Contains("image/tiff"))
                        {
                            _attachmentType = attachmentType.tiff.ToString();
                        }
                        else
                        {
                            _attachmentType = attachmentType.pdf.ToString();
                        }
                    }
                }

                // confirmReference is added even when empty, so callers can read this key without
                // checking for it.
                responses.Add("confirmReference", confirmReference);
                if (!String.IsNullOrEmpty(errorMessage))
                {
                    responses.Add("error", errorMessage);
                }
                if (!String.IsNullOrEmpty(enquiryDescription))
                {
                    responses.Add("enquiryDescription", enquiryDescription);
                }

                bStream.Position = 0;
                byte[] bytes = bStream.ToArray();

                // The whole raw reply, not just the envelope, is Base64-encoded and stored as the
                // result row's output.
                base64Value = System.Convert.ToBase64String(bytes);

                // Searches the raw bytes for the document's first signature ("%PDF-" for pdf, "MM"
                // for tiff) and returns everything from that point to the end of the reply as the
                // attachment.
                if (base64Result == true)
                {
                    //first 15 bytes of xml response is xml declaration. xml contain base64 with tif format. 
                    //find cut off point for base64 value and reconstruct the base64 string.
                    int pdfPosition = 0;
                    long pdfPos = 0;
                    // Replaced by one of the two signatures below; which one depends on
                    // _attachmentType set during the scan above.
                    byte[] pdfList = System.Text.Encoding.UTF8.GetBytes(string.Empty);

                    if (_attachmentType.Equals(attachmentType.pdf.ToString()))
                    {
                        pdfList = System.Text.Encoding.UTF8.GetBytes("%PDF-");
                    }
                    else if (_attachmentType.Equals(attachmentType.tiff.ToString()))
                    {
                        pdfList = System.Text.Encoding.UTF8.GetBytes("MM");
                    }

                    // Rewinds the buffer, since the Base64 conversion above left the position
                    // unchanged but earlier reads may have moved it.
                    bStream.Position = 0;
                    byte[] pdfPosBuffer;
                    bool match;
                    bool found = true;
                    // pdfPos counts bytes consumed and pdfPosition counts how many signature bytes
                    // have matched in a row; a full match ends the loop.
                    do
                    {
                        pdfPosBuffer = new byte[1];
                        bStream.Read(pdfPosBuffer, 0, 1);

                        match = false;

                        // Reads past the end return no data, and the counter keeps growing until
                        // it passes the buffer length, which ends the loop with found set to false
                        // and no attachment.
                        if (pdfPos > bStream.Length)
                        {
                            found = false;
                            break;
                        }
                        if (pdfPosBuffer[0] == pdfList[pdfPosition])
                        {
                            pdfPosition++;
                            pdfPos = pdfPos + 1;
                            if (pdfPosition == (pdfList.Length))
                            {
                                pdfPosition = 0;
                                match = true;
                            }
                        }
                        else
                        {
                            // A mismatch restarts matching from the first signature byte at the
                            // next byte.
                            pdfPos = pdfPos + 1;
                            pdfPosition = 0;
                        }

                    } while (!match);

                    if (found)
                    {
                        if (_attachmentType.Equals(attachmentType.pdf.ToString()))
                        {
                            // pdfPos points one past the last matched byte, so subtracting the
                            // signature length lands on its first byte, e.g. "%PDF-" starting at
                            // offset 300 ends with pdfPos 305 and the position is set to 300.
                            bStream.Position = pdfPos - 5;
                        }
                        else if (_attachmentType.Equals(attachmentType.tiff.ToString()))
                        {
                            // The tiff signature is two bytes long, so the rewind is 2.
                            bStream.Position = pdfPos - 2;
                        }

                        // Copies from the signature to the end of the reply, so any bytes after
                        // the document itself are included in the attachment.
                        byte[] buffer2 = new byte[256];
                        MemoryStream cStream = new MemoryStream();

                        int bytesRead2 = bStream.Read(buffer2, 0, 256);
                        while (bytesRead2 > 0)
                        {
                            cStream.Write(buffer2, 0, bytesRead2);
                            bytesRead2 = bStream.Read(buffer2, 0, 256);
                        }

                        cStream.Position = 0;
                        byte[] dataBytes = cStream.ToArray();

                        string newBase64Value = System.Convert.ToBase64String(dataBytes);

                        responses.Add("attachment", newBase64Value);
                        responses.Add("attachmentType", _attachmentType);
                    }
                }

                // Only a positive numeric confirmReference is saved; a non-numeric one throws in
                // int.Parse and comes back as an error entry.
                if (!String.IsNullOrEmpty(confirmReference) && int.Parse(confirmReference) > 0)
                {
                    SearchesDataSet searchMetaData = new SearchesDataSet();
                    // Looks for an existing result by operation name, provider reference and
                    // matter number, taking at most one row.
                    searchMetaData = this.SearchResult(operationName, String.Empty, confirmReference, 0, String.Empty,
                    int.Parse(standardParameters[0].Value), String.Empty, null, null, 1);

                    //if existing, save as modify
                    if (searchMetaData != null && searchMetaData.Search_Results != null && searchMetaData.Search_Results.Rows.Count > 0)
                    {
                        // For an existing result, status is latestStatus if present, otherwise
                        // resultCode, and the output is replaced with the new raw reply; the
                        // assignments mark the row Modified.
                        SearchesDataSet.Search_ResultsRow drRow = (SearchesDataSet.Search_ResultsRow)searchMetaData.Search_Results.Rows[0];
                        drRow.sr_act_user = userId;
                        drRow.sr_status = latestStatus == string.Empty ? resultCode : latestStatus;
                        drRow.sr_output = base64Value;
                        responses.Add("searchText", this.BuildSearchText(specificParameters));
                        responses.Add("serviceStatus", drRow.sr_status);
                    }
                    //otherwise save as new record
                    else
                    {
                        // The new row is added to the table returned by the search, so SaveResults
                        // receives one dataset whether the row is new or updated.
                        SearchesDataSet.Search_ResultsDataTable dt = searchMetaData.Search_Results;
                        SearchesDataSet.Search_ResultsRow drRow = (SearchesDataSet.Search_ResultsRow)dt.NewRow();
                        drRow.sr_ins_user = userId;
                        drRow.sr_act_user = userId;
                        drRow.sr_ins_date = DateTime.Now;
                        drRow.sr_act_date = DateTime.Now;
                        // A new result has no folio yet; UpdateFolioNo sets it later by provider
                        // reference.
                        drRow.Setsr_folio_noNull();
                        drRow.sr_input_parameters = this.BuildInputParameterXMLString(specificParameters);
                        drRow.sr_output = base64Value;
                        drRow.sr_matter_id = int.Parse(standardParameters[0].Value);
                        drRow.sr_status = latestStatus == string.Empty ? resultCode : latestStatus;
                        drRow.sr_zsm_id = zsm_id;
                        drRow.sr_provider_reference = confirmReference;
                        drRow.sr_client_reference = standardParameters[2].Value;
                        drRow.sr_method_name = operationName;
                        dt.AddSearch_ResultsRow(drRow);
                        responses.Add("searchText", this.BuildSearchText(specificParameters));
                        responses.Add("serviceStatus", drRow.sr_status);
                    }

                    // GetChanges returns null when no row was added, modified or deleted, in which
                    // case nothing is written.
                    if (searchMetaData.GetChanges() != null)
                    {
                        // The computed cost and GST go with the row, so a positive cost writes the
                        // journal entry in the same transaction.
                        SaveResults(searchMetaData, cost, gst, standardParameters, operationName);
                    }
                }

                return responses;
            }
            catch (WebException WebEx)
            {
                // The service's error body, if one came back with the exception, is read as text
                // to look for SOAP fault strings.
                String respHolder = string.Empty;
                if (WebEx.Response != null)
                {
                    using (Stream respStream = WebEx.Response.GetResponseStream())
                    {
                        using (StreamReader rdrStream = new StreamReader(respStream))
                        {
                            respHolder = rdrStream.ReadToEnd();
                        }
                    }
                }

                string errorString;

                //Remove unwanted xml in the xmlString
                int indexStart = respHolder.IndexOf("<env:Envelope");
                int indexStop = respHolder.IndexOf("</env:Envelope>");
                // When neither envelope tag is found, both indexes are -1 and the exception
                // message is returned instead.
                if (indexStop > indexStart)
                {
                    string xmlString = respHolder.Substring(indexStart, (indexStop + 15) - indexStart);
                    XDocument xDoc = XDocument.Parse(xmlString);

                    errorString = string.Empty;
                    IEnumerable<XElement> resultError;
                    // Every faultstring element is joined, each preceded by a newline.
                    resultError = xDoc.Descendants("faultstring");
                    foreach (XElement r in resultError)
                    { errorString = errorString + System.Environment.NewLine + r.Value; }

                    responses.Add("error", errorString);
                    responses.Add("serviceStatus", "Error");
                }
                else
                {
                    responses.Add("error", WebEx.Message);
                    responses.Add("serviceStatus", "Error");
                }

                return responses;
            }
            catch (SystemException se)
            {
                // Concatenating InnerException uses its ToString(), so the stack text of the inner
                // error is included; a null inner exception adds nothing.
                responses.Add("error", se.Message + System.Environment.NewLine + se.InnerException);
                responses.Add("serviceStatus", "Error");
                return responses;
            }
        }

        /// <summary>
        /// Fetches a code list for an operation by sending a request with no specific inputs and
        /// reading every codeElement's code and description into a two-column table. Any failure
        /// adds a single "Service Error" row and returns the table instead of throwing.
        /// </summary>
        public DataTable GetCitecLookUpList(string operationName, List<KeyValuePair<string, string>> standardParameters, string userId)
        {
            DataTable dt = new DataTable();
            DataColumn dcCode = new DataColumn("Code");
            DataColumn dcDescription = new DataColumn("Description");

            dt.Columns.Add(dcCode);
            dt.Columns.Add(dcDescription);

            try
            {
                ParametersManager parManager = new ParametersManager();
                ParametersDataSet psPara = new ParametersDataSet();

                //Get CITEC username/password
                psPara = parManager.SearchByParTypeAndCode(_paraSystemType, _paraSystemCode);
                // Credentials come from the same parameter row as in CITEC, but the endpoint below
                // is fixed in the code rather than read from Par_parent.
                string username = psPara.Parameters[0].par_details_1;             // citec issued username/password combination 
                string password = psPara.Parameters[0].par_details_2;
                string packageNamespace = "http://www.confirm.citec.com.au/phoenix/ws/schemas/" + operationName.ToLower().Substring(0, 4);
                string soapRequest = string.Empty;

                soapRequest = SoapRequestHeader(operationName, packageNamespace, username, password);
                // This reference joins matter and user with "_" rather than "@", e.g. "abc@42_u1".
                soapRequest = soapRequest + SoapRequestProviderSpecific(standardParameters[2].Value + "@" + standardParameters[0].Value + "_" + userId,
                                          standardParameters[1].Value);
                // A null parameter list makes SoapRequestSpecific write only the closing Request
                // tag.
                soapRequest = soapRequest + SoapRequestSpecific(operationName, null);
                soapRequest = soapRequest + SoapRequestFooter();

                WebRequest request;
                request = WebRequest.Create("https://xpt.confirm.citec.com.au/phoenix/ws");

                request.Method = "POST";
                request.ContentType = "text/xml; charset=utf-8";

                using (Stream s = request.GetRequestStream())
                {
                    using (StreamWriter sw = new StreamWriter(s))
                    {
                        sw.Write(soapRequest);
                    }
                }

                WebResponse wResponse = request.GetResponse();
                string response = "";

                // The reply is read straight as text; unlike CITEC, the raw bytes are not kept
                // because no attachment is extracted.
                using (StreamReader sr = new StreamReader(wResponse.GetResponseStream()))
                {
                    response = sr.ReadToEnd();
                }

                //Remove unwanted xml in the xmlString
                int indexStart = response.IndexOf("<env:Envelope");
                int indexStop = response.IndexOf("</env:Envelope>");
                // The same envelope trimming as in CITEC; 15 is the length of the closing tag.
                string xmlString = response.Substring(indexStart, (indexStop + 15) - indexStart);

                XDocument xDoc = XDocument.Parse(xmlString);

                IEnumerable<XElement> result;
                result = xDoc.Descendants("codeElement");
                foreach (XElement r in result)
                { 
                    // XPathSelectElement returns null when a child is missing, so the .Value
                    // access throws and the catch adds the error row after any rows already added.
                    string code = r.XPathSelectElement("code").Value;
                    string description = r.XPathSelectElement("description").Value;

                    DataRow dr = dt.NewRow();
                    dr["Code"] = code;
                    dr["Description"] = description;
                    dt.Rows.Add(dr);
                }

                return dt;
            }
            catch
            {
                // The bare catch handles every exception type, so callers always get a table back
                // and must check for the "Service Error" row.
                DataRow dr = dt.NewRow();
                dr["Code"] = "Service Error";
                dr["Description"] = "Service Error";
                dt.Rows.Add(dr);
                return dt;
            }
        }

        #region Xml
        //Create Xml structure of the parameter parameters used for the search
        private string BuildInputParameterXMLString(List<KeyValuePair<string, string>> specificParameters)
        {
            // Builds the stored record of a search's inputs as "<Parameters>" containing one
            // "<Parameter>key|value</Parameter>" per pair, with values not escaped; e.g. ("a","1")
            // gives "<Parameter>a|1</Parameter>". A null list throws.
            string s = string.Empty;

            s = s + "      <Parameters>";

            for (int i = 0; i < specificParameters.Count; i++)
            {
                s = s + "   <Parameter>" + specificParameters[i].Key + "|" + specificParameters[i].Value + "</Parameter>";
            }

            s = s + "      </Parameters>";

            return s;
        }

        //Used to build the text for the search grid
        private string BuildSearchText(List<KeyValuePair<string, string>> specificParameters)
        {
            // Builds the text shown for a search as comma-separated key=value pairs, e.g.
            // ("a","1") and ("b","2") give "a=1,b=2"; an empty list gives an empty string.
            string s = string.Empty;

            for (int i = 0; i < specificParameters.Count; i++)
            {
                s = s + "," + specificParameters[i].Key + "=" + specificParameters[i].Value;
            }

            // Each pair adds a leading comma, so the first character is removed only when at least
            // one pair was written.
            if (s.Length > 0)
            {
                s = s.Remove(0, 1);
            }

            return s;
        }

        /// <summary>
        /// Reports whether a string parses as a complete XML document; any exception counts as
        /// false, so plain text such as "12.50" returns false and "&lt;a&gt;&lt;b/&gt;&lt;/a&gt;"
        /// returns true.
        /// </summary>
        private bool xmlParse(string xml)
        {
            try
            {
                XDocument xDoc = XDocument.Parse(xml);
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region Cost Journal
        /// <summary>
        /// Builds one debit cost history row from the new-record template and the positional
        /// standard parameters, then writes it through CostManager inside the caller's transaction,
        /// so it commits or rolls back with the search result row. Amount, actual cost and work
        /// value are all set to the cost, with one unit.
        /// </summary>
        private void UpdateCostJournal(int matterNo, string userId, string confirmReference, string operationName, decimal cost, decimal gst, List<KeyValuePair<string, string>> standardParameters, IDbTransaction tran)
        {
            try
            {
                CostManager cMgr = new CostManager();
                // The template dataset is expected to hold at least one row, since every field
                // below is set on index 0.
                CostHistoryDataSet chDataSet = cMgr.NewCostHistoryRecord();

                chDataSet.Cost_History[0].mc_act_user = userId;
                chDataSet.Cost_History[0].mc_act_cost = cost;
                chDataSet.Cost_History[0].mc_amount = cost;
                chDataSet.Cost_History[0].mc_gst_paid = gst;
                chDataSet.Cost_History[0].mc_calc_wip = "";
                // Expense type comes from standardParameters[4] when GST was charged and from [5]
                // otherwise.
                chDataSet.Cost_History[0].mc_exp_type = gst > 0 ? standardParameters[4].Value : standardParameters[5].Value;
                chDataSet.Cost_History[0].mc_jrnl_no = standardParameters[3].Value;
                chDataSet.Cost_History[0].mc_matter = matterNo;
                chDataSet.Cost_History[0].mc_nar = operationName;
                // int.Parse and, below, DateTime.Parse throw FormatException on bad input; that is
                // not a ServiceException, so it leaves this method unhandled.
                chDataSet.Cost_History[0].mc_pno = int.Parse(standardParameters[6].Value);
                chDataSet.Cost_History[0].mc_ppl = userId;
                chDataSet.Cost_History[0].mc_ref_no = confirmReference;
                chDataSet.Cost_History[0].mc_scale_amount = 0.0m;
                chDataSet.Cost_History[0].mc_scale_units = 0.0m;
                chDataSet.Cost_History[0].mc_tr_type = "D";
                chDataSet.Cost_History[0].mc_units = 1.0m;
                chDataSet.Cost_History[0].mc_work_value = cost;
                // The date is parsed with the current culture's format rules.
                chDataSet.Cost_History[0].mc_ybd = DateTime.Parse(standardParameters[7].Value);
                chDataSet.Cost_History[0].mc_remarks = _paraSystemCode;

                cMgr.UpdateCostJournal(chDataSet, tran);
            }
            catch (ServiceException se)
            {
                // Only ServiceException is caught, and it is rethrown unchanged.
                throw se;
            }
        }
        #endregion
        #endregion

        #region General
        /// <summary>
        /// Reads the margin percentage used by CITEC from the first cell of the first table
        /// returned by usp_ma_sr_Margin with p_type "v". No table gives 0; a table without rows or
        /// a non-numeric value throws and is wrapped as a ServiceException.
        /// </summary>
        private decimal GetDecryptedProfitMargin()
        {
            IDbConnection conn = null;

            try
            {
                decimal margin = 0;
                DataSet dsList = new DataSet();
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement spPrompts = new StoredProcStatement("usp_ma_sr_Margin");
                spPrompts.Parameters.Add(new Parameter("p_type", "v"));

                IDbCommand cmdPrompts = spPrompts.Command;

                cmdPrompts.Connection = conn;

                DbDataAdapter dbdActiveCat = SqlManager.CreateDataAdapter(cmdPrompts);
                dbdActiveCat.Fill(dsList);

                if (dsList != null && dsList.Tables.Count > 0)
                {
                    // The cell is converted through its string form and parsed with the current
                    // culture.
                    margin = Decimal.Parse(dsList.Tables[0].Rows[0][0].ToString());
                }

                return margin;
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to get data", se);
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
        #endregion

        #region Search Result Folio
        /// <summary>
        /// Passes the procedure name, the provider, matter and guid filters, and an error message
        /// to SqlHelper.FillDataTable and returns its typed table.
        /// </summary>
        public SearchResultFoliosDataSet.Search_Result_FoliosDataTable GetSearchResultFolio(string provider, int matterNo, string guid)
        {
            return SqlHelper.FillDataTable<SearchResultFoliosDataSet.Search_Result_FoliosDataTable>(
                "usp_ma_srf_GetByMatterAndGuid", 
                new Dictionary<string, object>() { { "p_srf_provider", provider }, 
                                                   { "p_srf_matter", matterNo }, 
                                                   { "p_srf_guid", guid }},
                "Unable to retrieve data");
        }

        /// <summary>
        /// Saves Added or Modified folio rows through gsp_ma_srf_Update with the same row-state
        /// rules and per-row transaction as SaveResults, but writes no journal entries.
        /// </summary>
        public void UpdateSearchResultFolio(SearchResultFoliosDataSet.Search_Result_FoliosDataTable dt)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            if (dt == null)
                return;

            try
            {
                // Each row commits on its own, so earlier rows stay saved if a later one fails.
                foreach (SearchResultFoliosDataSet.Search_Result_FoliosRow drRow in dt.Rows)
                {
                    string action = "";
                    switch (drRow.RowState)
                    {
                        case DataRowState.Added:
                            action = "Add";
                            drRow.srf_act_date = DateTime.Now;
                            break;

                        case DataRowState.Modified:
                            action = "Modify";
                            break;

                        default:
                            continue;
                    }

                    StoredProcStatement sp = new StoredProcStatement("gsp_ma_srf_Update");

                    sp.Parameters.Add(new Parameter("p_action", action));
                    sp.Parameters.Add(new Parameter("p_srf_act_date", drRow.srf_act_date));
                    sp.Parameters.Add(new Parameter("p_srf_act_user", drRow.srf_act_user));
                    sp.Parameters.Add(new Parameter("p_srf_id", drRow.srf_id));
                    sp.Parameters.Add(new Parameter("p_srf_guid", drRow.srf_guid));
                    sp.Parameters.Add(new Parameter("p_srf_matter", drRow.srf_matter));
                    sp.Parameters.Add(new Parameter("p_srf_provider", drRow.srf_provider));
                    sp.Parameters.Add(new Parameter("p_srf_folio_no", drRow.srf_folio_no));

                    tran = conn.BeginTransaction();

                    IDbCommand cmd = sp.Command;
                    cmd.Transaction = tran;
                    cmd.Connection = tran.Connection;

                    SqlManager.ExecuteNonQuery(cmd);

                    tran.Commit();
                }
            }
            catch (ServiceException et)
            {
                tran.Rollback();

                throw et;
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
        #endregion

        #region Search Setting

        /// <summary>
        /// Reads the saved search settings for one user through SqlHelper.FillDataTable.
        /// </summary>
        public SavedSearchSettingsDataSet.Saved_Search_SettingsDataTable GetSavedSearchSettings(string user)
        {
            return SqlHelper.FillDataTable<SavedSearchSettingsDataSet.Saved_Search_SettingsDataTable>(
                "usp_ma_sss_getByUser",
                new Dictionary<string, object>() { { "p_user", user } },
                "Unable to retrieve saved search settings");
        }

        /// <summary>
        /// Same as GetSavedSearchSettings, but filtered by setting ID as well as user.
        /// </summary>
        public SavedSearchSettingsDataSet.Saved_Search_SettingsDataTable GetSavedSearchSettingsById(int id, string user)
        {
            return SqlHelper.FillDataTable<SavedSearchSettingsDataSet.Saved_Search_SettingsDataTable>(
                "usp_ma_sss_getById",
                new Dictionary<string, object>() { { "p_sss_id", id }, { "p_user", user }},
                "Unable to retrieve saved search settings");
        }

        public int UpdateSavedSearchSettings(SavedSearchSettingsDataSet.Saved_Search_SettingsDataTable dt)
        {
            // Passes the update procedure, the table, an error message and "sss_id" as the key
            // column name to SqlHelper.UpdateRecords and returns the row count it reports.
            int rows = SqlHelper.UpdateRecords("gsp_ma_sss_Update", dt, "Unable to update record(s)", "sss_id", null, null);

            return rows;
        }

        public void DeleteSavedSearchSettings(DeleteDataSet dds)
        {
            // Passes the delete procedure, the rows to delete and the names of the date, user and
            // ID parameters to SqlHelper.DeleteRecords.
            SqlHelper.DeleteRecords("gsp_ma_sss_Delete", dds, "p_sss_act_date", "p_sss_act_user", "p_sss_id", "Unable to delete record(s)");
        }

        #endregion Search Setting

        #region Package Loader

        //Allows for importation of a search package
        public void LoadSearchPackage(string package, string userId, string loadXml)
        {
            // Replaces a package's methods and parameters with those in an XML dump made by
            // DumpSearchPackage. The document is checked first (root element, version "1.0",
            // package name, methods element) and each failed check throws before any database
            // work. Then, in one transaction, the old package is deleted, methods are inserted,
            // dependencies are rewritten as new IDs, and parameters are inserted.
            XDocument xDoc = XDocument.Parse(loadXml);

            // Malformed XML has already thrown from XDocument.Parse above; a well-formed document
            // with a different root element is rejected here.
            XElement rootEl = xDoc.Element("solrivex_search_methods_dump");
            if (rootEl == null)
            {
                throw new ServiceException("Import data is missing solrivex_search_methods_dump element");
            }

            XAttribute verAttrib = rootEl.Attribute("version");
            if (verAttrib == null)
            {
                throw new ServiceException("Import data is missing version attribute");
            }
            // Only the exact string "1.0" is accepted.
            if (verAttrib.Value !="1.0")
            {
                throw new ServiceException(string.Format("Import data is of unexpected version. Expected {0}, found {1}.", "1.0", verAttrib.Value));
            }

            XAttribute packageAttrib = rootEl.Attribute("package");
            if (packageAttrib == null)
            {
                throw new ServiceException("Import data is missing package attribute");
            }
            // The package name is compared ignoring case, so a dump can be loaded under a
            // differently cased name.
            if (!packageAttrib.Value.Equals(package, StringComparison.OrdinalIgnoreCase))
            {
                throw new ServiceException(string.Format("Import data is for unexpected package. Expected {0}, found {1}.", package, packageAttrib.Value));
            }

            XElement methodsEl = rootEl.Element("methods");
            if (methodsEl == null)
            {
                throw new ServiceException("Import data contains no methods");
            }

            // The parameters element is not checked here; if it is absent, the later loop over it
            // throws inside the try and the whole import rolls back.
            XElement paramsEl = rootEl.Element("parameters");

            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                // Deleting inside this transaction means a failed import leaves the old package as
                // it was.
                tran = conn.BeginTransaction();

                //Now delete existing package
                this.DeleteSearchPackage(package, userId, tran);


                //Insert methods (This logic is based on the exiting save actions of SearchesDataSetGUI.UpdateSearchMetaData and the .GUI editor
                Dictionary<string, int> methodMap = new Dictionary<string, int>();
                //store dependant ids
                Dictionary<int, List<string>> methodDependancies = new Dictionary<int, List<string>>();
                // Collects only the methods that have dependencies, so they can be updated once
                // every method's new ID is known.
                var searchMetaData = new SearchesDataSet();
                foreach (var methodEl in methodsEl.Elements("method"))
                {
                    // Casting a missing element to string yields null rather than throwing, so
                    // absent fields are sent as nulls.
                    string zsm_name = (string)methodEl.XPathSelectElement("zsm_name");
                    string zsm_description = (string)methodEl.XPathSelectElement("zsm_description");
                    string zsm_code = (string)methodEl.XPathSelectElement("zsm_code");
                    string zsm_visible = (string)methodEl.XPathSelectElement("zsm_visible");
                    string zsm_dependant_inputs = (string)methodEl.XPathSelectElement("zsm_dependant_inputs");

                    var sp = new StoredProcStatement("gsp_sys_zsm_Update");

                    sp.Parameters.Add(new Parameter("p_action", "Add"));
                    // Sent as InputOutput so the activity date the procedure stores can be copied
                    // to the in-memory row below.
                    sp.Parameters.Add(new Parameter("p_zsm_act_date", DateTime.Now, ParameterDirection.InputOutput));
                    sp.Parameters.Add(new Parameter("p_zsm_act_user", userId));
                    sp.Parameters.Add(new Parameter("p_zsm_code", zsm_code));
                    sp.Parameters.Add(new Parameter("p_zsm_dependant_inputs", zsm_dependant_inputs));
                    sp.Parameters.Add(new Parameter("p_zsm_dependant_zsm_ids", string.Empty));
                    sp.Parameters.Add(new Parameter("p_zsm_description", zsm_description));
                    // The -1 is only a starting value; the procedure's output is read back and
                    // cast to int, and a DBNull result makes the cast throw and the import roll
                    // back.
                    sp.Parameters.Add(new Parameter("p_zsm_id", -1, ParameterDirection.Output));
                    sp.Parameters.Add(new Parameter("p_zsm_name", zsm_name));
                    sp.Parameters.Add(new Parameter("p_zsm_visible", zsm_visible));

                    IDbCommand cmd = sp.Command;
                    cmd.Transaction = tran;
                    cmd.Connection = tran.Connection;

                    SqlManager.ExecuteNonQuery(cmd);

                    IDataParameter idParam = (IDataParameter)cmd.Parameters["@p_zsm_id"];
                    IDataParameter actdateParam = (IDataParameter)cmd.Parameters["@p_zsm_act_date"];

                        // Dictionary.Add throws on a repeated method name, so a dump with two
                        // methods of the same name is rolled back.
                        methodMap.Add(zsm_name, (int)idParam.Value);

                        // Every method element must have a dependant_methods child; a missing one
                        // throws and rolls back the import.
                        var dependancyNames = from el in methodEl.Element("dependant_methods").Elements("method_name")
                                              select el.Value;
                        // Dependencies are stored by name and resolved only after the loop,
                        // because a method may depend on one that appears later in the file.
                        if (dependancyNames.Count() > 0)
                        {
                            methodDependancies.Add((int)idParam.Value, dependancyNames.ToList());

                            // The row is built with the ID already assigned, so it describes a
                            // method that now exists in the database.
                            var newRow = searchMetaData.ZSearch_Methods.NewZSearch_MethodsRow();
                            newRow.zsm_ID = (int)idParam.Value;
                            newRow.zsm_name = zsm_name;
                            newRow.zsm_description = zsm_description;
                            newRow.zsm_code = zsm_code;
                            newRow.zsm_ins_date = DateTime.Now;
                            newRow.zsm_ins_user = userId;
                            newRow.zsm_act_date = (DateTime)actdateParam.Value;
                            newRow.zsm_act_user = userId;
                            newRow.zsm_visible = zsm_visible;
                            newRow.zsm_dependant_zsm_ids = string.Empty;
                            newRow.zsm_dependant_inputs = zsm_dependant_inputs;
                            searchMetaData.ZSearch_Methods.AddZSearch_MethodsRow(newRow);
                        }
                }

                // Marking these rows unchanged means the edits below set them to Modified, so
                // UpdateSearchMetaData sends "Modify" for methods that were just inserted instead
                // of inserting them again.
                searchMetaData.AcceptChanges();

                //resplice dependancies
                foreach (var rec in searchMetaData.ZSearch_Methods)
                {
                    // Joins dependency names to the new IDs; names with no method in this file are
                    // dropped. Example: a method depending on "A" (new ID 7) and "X" (not in the
                    // file) gets "7".
                    var depIds = from m in methodMap
                                 join d in methodDependancies[rec.zsm_ID] on m.Key equals d
                                 select m.Value;
                    // IDs are stored as one comma-separated string, the same form
                    // DumpSearchPackage splits when exporting.
                    rec.zsm_dependant_zsm_ids = string.Join(",", depIds);
                }

                // This dataset's parameter table is empty, so only the dependency updates are sent
                // here.
                UpdateSearchMetaData(searchMetaData, tran);

                //Insert parameters (This logic is based on the exiting save actions of SearchesDataSetGUI.UpdateSearchParameter and the .GUI editor
                var paramsDataSet = new SearchesDataSet();

                // Each parameter is added as a new row so that UpdateSearchParameter sends it with
                // the "Add" action.
                foreach (var paramEl in paramsEl.Elements("parameter"))
                {
                    string zsp_name = (string)paramEl.XPathSelectElement("zsp_name");
                    string zsp_label = (string)paramEl.XPathSelectElement("zsp_label");
                    string zsp_description = (string)paramEl.XPathSelectElement("zsp_description");
                    string zsp_type = (string)paramEl.XPathSelectElement("zsp_type");
                    // Casting a missing element to int throws, and a non-numeric value throws
                    // FormatException; either rolls back the whole import.
                    int zsp_length = (int)paramEl.XPathSelectElement("zsp_length");
                    string zsp_mandatory = (string)paramEl.XPathSelectElement("zsp_mandatory");
                    string zsp_display_control_type = (string)paramEl.XPathSelectElement("zsp_display_control_type");
                    int zsp_display_order = (int)paramEl.XPathSelectElement("zsp_display_order");
                    string zsp_selection_list = (string)paramEl.XPathSelectElement("zsp_selection_list");
                    string zsp_direction = (string)paramEl.XPathSelectElement("zsp_direction");
                    // The parent is named, not numbered, so it is looked up in methodMap below.
                    string parentMethod = (string)paramEl.XPathSelectElement("parent_method");

                    // Values go to the typed row factory in positional order, which must match the
                    // table's column order. A parent_method not inserted by this import makes
                    // methodMap throw and rolls everything back.
                    paramsDataSet.ZSearch_Parameters.AddZSearch_ParametersRow(
                        zsp_name,
                        zsp_label,
                        zsp_description,
                        zsp_type,
                        zsp_length,
                        zsp_mandatory,
                        zsp_display_control_type,
                        zsp_display_order,
                        zsp_selection_list,
                        zsp_direction,
                        methodMap[parentMethod],
                        DateTime.Now,
                        userId,
                        DateTime.Now,
                        userId);
                }

                // Parameters are inserted after all methods, in the same transaction, so their
                // parent IDs already exist.
                UpdateSearchParameter(paramsDataSet, tran);

                tran.Commit();
            }
            catch (System.Exception)
            {
                // tran is null only if creating the connection or starting the transaction failed;
                // otherwise the whole import is rolled back.
                if (tran != null)
                {
                    tran.Rollback();
                    tran = null;
                }
                // A bare throw rethrows the original exception with its stack trace.
                throw;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                    // The connection is disposed as well as closed, unlike the other methods in
                    // this class.
                    conn.Dispose();
                    conn = null;
                }
            }
        }

        /// <summary>
        /// Exports a package's methods and parameters as the XML read by LoadSearchPackage,
        /// replacing IDs with method names so the dump can be loaded into a database with different
        /// IDs. Methods belong to the package when their zsm_code equals the package name, ignoring
        /// case.
        /// </summary>
        public string DumpSearchPackage(string package, string paraType)
        {

            var parManager = new ParametersManager();
            ParametersDataSet psPara = parManager.SearchByParTypeAndCode(paraType, package);

            // The first parameter row found by paraType and package supplies the provider name
            // used for the metadata load; if none is found, the index access throws.
            string username = psPara.Parameters[0].par_details_1;

            // Loading through GetSearchMetaData also replaces _dsCache.
            SearchesDataSet searchTables = GetSearchMetaData(username, 0);

            // This query is re-run over the loaded rows each time it is enumerated, including in
            // every FirstOrDefault call below.
            var methodsForPackage = from m in searchTables.ZSearch_Methods
                         where m.zsm_code.Equals(package, StringComparison.OrdinalIgnoreCase)
                         select m;

            // Parameters are limited to those whose method is in the package.
            var paramsForPackage = from p in searchTables.ZSearch_Parameters
                                join m in methodsForPackage on p.zsp_zsm_ID equals m.zsm_ID                                    
                                select p;


            XDocument xDoc = new XDocument();
            // The root name, version and package attributes are exactly what LoadSearchPackage
            // checks.
            xDoc.Add(new XElement("solrivex_search_methods_dump"));
            xDoc.Root.Add(new XAttribute("version", "1.0"));
            xDoc.Root.Add(new XAttribute("package", package));

            XElement methodsEl = new XElement("methods");
            xDoc.Root.Add(methodsEl);

            foreach (var method in methodsForPackage)
            {

                var dependantMethodIds = new List<string>();
                // A null dependency list leaves dependant_methods empty.
                if (!method.Iszsm_dependant_zsm_idsNull())
                {
                    // Example: "7,9,x" gives IDs 7 and 9; "x" fails TryParse and is skipped.
                    string[] mids =  method.zsm_dependant_zsm_ids.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string mstr in mids)
                    {
                        int mid;
                        if (int.TryParse(mstr, out mid))
                        {
                            // Only dependencies inside this package are written; IDs of methods
                            // outside it are dropped.
                            var depMethod = methodsForPackage.FirstOrDefault((m) => m.zsm_ID == mid);
                            if (depMethod != null)
                            {
                                dependantMethodIds.Add(depMethod.zsm_name);                                
                            }
                        }
                    }
                }

                // A null zsm_dependant_inputs is written as an empty element, which
                // LoadSearchPackage reads back as an empty string.
                methodsEl.Add(new XElement("method",
                    new XElement("zsm_name", method.zsm_name),
                    new XElement("zsm_description", method.zsm_description),
                    new XElement("zsm_code", method.zsm_code),
                    new XElement("zsm_visible", method.zsm_visible),
                    new XElement("zsm_dependant_inputs", method.Iszsm_dependant_inputsNull()? string.Empty : method.zsm_dependant_inputs),
                    new XElement("dependant_methods", dependantMethodIds.Select(m => new XElement("method_name", m)))
                    ));
            }

            XElement paramsEl = new XElement("parameters");
            xDoc.Root.Add(paramsEl);

            foreach (var param in paramsForPackage)
            {
                // The parent method's name is written so LoadSearchPackage can map the parameter
                // to the method's new ID.
                var method = methodsForPackage.FirstOrDefault((m) => m.zsm_ID == param.zsp_zsm_ID);
                if (method == null)
                {
                    throw new ApplicationException(string.Format("Could not find parent method for parameter {0} - {1}", param.zsp_ID, param.zsp_name));
                }

                // The child element names match the XPath names LoadSearchPackage reads, and both
                // integer fields are written as numbers so its int casts succeed.
                paramsEl.Add(new XElement("parameter",
                    new XElement("zsp_name", param.zsp_name),
                    new XElement("zsp_label", param.zsp_label),
                    new XElement("zsp_description", param.zsp_description),
                    new XElement("zsp_type", param.zsp_type),
                    new XElement("zsp_length", param.zsp_length),
                    new XElement("zsp_mandatory", param.zsp_mandatory),
                    new XElement("zsp_display_control_type", param.zsp_display_control_type),
                    new XElement("zsp_display_order", param.zsp_display_order),
                    new XElement("zsp_selection_list", param.zsp_selection_list),
                    new XElement("zsp_direction", param.zsp_direction),
                    new XElement("parent_method", method.zsm_name)
                ));
            }

            // XDocument.ToString returns indented XML without an XML declaration.
            return xDoc.ToString();

        }
        #endregion

        #endregion
    }
}
