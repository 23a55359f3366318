/*
 * Gives the practice-management service layer its data access for client entities: searches,
 * detail reads, adds, updates, deletes, bulk cleansing changes, financial lookups and photo
 * storage. Nearly every method builds a StoredProcStatement, adds named parameters, attaches the
 * command to a connection from SqlManager.CreateConnection(true), then fills a typed DataSet
 * through a DbDataAdapter or runs a scalar or non-query call. Most single-shot searches share
 * ExecuteSearch, which always fills the Clients table of an EntitySearchDataSet. Writes that touch
 * several rows or statements open one transaction, pass it down to UpdateEntity or DeleteEntity,
 * commit at the end, and roll back on a SystemException. Database and runtime errors caught in
 * these methods are rethrown as ServiceException with a short message and the original exception
 * as the inner exception.
 */
namespace SolriVex.PracticeManagement.ApplicationService.Entity
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.SqlClient;
    using Sql;
    using Sql.Statements;
    using Sql.Tokens;
    using PracticeManagement.DataSets;
    using DataSets;
    using DataSets.DefaultValuesExtensions;
    using Exception;
    using Parameters;
    using System.Collections.Generic;
    using System.Data.Common;
    using Matter;
    using General;
    using System.Linq;
    using Dapper;
    using System.Text;
    using System.IO;

    /// <summary>
    /// Entity Manager class
    /// </summary>
    public class EntityManager : MarshalByRefObject
    {
        #region Public Methods
        #region Search Methods

        /// <summary>
        /// Search by and entity ID.
        /// </summary>
        /// <param name="entityID">The Entity ID.</param>
        /// <param name="maxRecords">The max records.</param>
        /// <returns>Entity Search DataSet</returns>
        public EntitySearchDataSet SearchByEntityID(string entityID, int maxRecords)
        {
            // Delegates with exact set to true, so the ID string reaches the procedure untouched,
            // with no trimming and no wildcard characters added.
            return SearchByEntityID(entityID, true, maxRecords);
        }

        /// <summary>
        /// Search by and entity ID.
        /// </summary>
        /// <param name="entityID">The Entity ID.</param>
        /// <param name="exact">if set to <c>true</c> [The Entity ID search criteria is exact].</param>
        /// <param name="maxRecords">The max records.</param>
        /// <returns>Entity Search DataSet</returns>
        public EntitySearchDataSet SearchByEntityID(string entityID, bool exact, int maxRecords)
        {
            // When exact is false the ID becomes a SQL wildcard pattern. For example "AB 12" turns
            // into "AB%12%": each space becomes % and one % is appended. A null entityID with
            // exact false throws NullReferenceException here, before any database call and outside
            // any ServiceException wrapping.
            if (!exact)
            {
                // Only spaces are rewritten; leading or trailing spaces are not trimmed first, so
                // " AB" becomes "%AB%" and widens the match at the front as well.
                entityID = entityID.Replace(" ", "%") + "%";
            }

            // The procedure receives the ID under p_cm_client_no plus the row cap. Parameter names
            // must match the procedure's declared parameters exactly, as they do in every search
            // below.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_SearchByID");
            sp.Parameters.Add(new Parameter("p_cm_client_no", entityID));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            // ExecuteSearch opens its own connection, fills the Clients table and wraps any
            // failure as ServiceException "Entity Search Error".
            return this.ExecuteSearch(sp);
        }

        /// <summary>
        /// Search by a list of entity IDs.
        /// </summary>
        /// <param name="list">The Entity ID list.</param>
        /// <param name="maxRecords">The max records.</param>
        /// <returns>Entity Search DataSet</returns>
        public EntitySearchDataSet SearchByEntityIds(string list, int maxRecords)
        {
            // The list goes to the procedure as one string. This method neither splits nor checks
            // it, so whatever separator format the procedure expects must already be in place.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_SearchByIds");
            sp.Parameters.Add(new Parameter("p_cm_client_list", list));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return this.ExecuteSearch(sp);
        }
    
        /// <summary>
        /// Search by attribute.
        /// </summary>
        /// <param name="attribute">The attribute String.</param>
        /// <param name="maxRecords">The max records.</param>
        /// <returns>Entity Search DataSet</returns>
        public EntitySearchDataSet SearchByAttribute(string attribute, int maxRecords)
        {
            // Unlike the short-name search, the attribute string is passed as given, with no
            // trimming and no wildcard rewriting.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_SearchByAttribute");
            sp.Parameters.Add(new Parameter("p_attribute", attribute));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            return this.ExecuteSearch(sp);
        }

        /// <summary>
        /// Search by short name
        /// </summary>
        /// <param name="shortName">The short name.</param>
        /// <param name="maxRecords">The max records.</param>
        /// <returns>Entity Search DataSet</returns>
        public EntitySearchDataSet SearchByShortName(string shortName, int maxRecords)
        {
            // Trims first, then rewrites spaces and appends a trailing %. For example " smi jo "
            // becomes "smi jo" and then "smi%jo%", so the leading characters are anchored while
            // anything may follow. A null shortName throws NullReferenceException here, before any
            // database work.
            shortName = shortName.Trim().Replace(" ", "%") + "%";
            StoredProcStatement sp = new StoredProcStatement("usp_cm_SearchByShortName");
            sp.Parameters.Add(new Parameter("p_cm_sname", shortName));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            return this.ExecuteSearch(sp);
        }

        /// <summary>
        /// Search by Alias
        /// </summary>
        /// <param name="alias">The alias.</param>
        /// <param name="maxRecords">The max records.</param>
        /// <returns>Entity Search DataSet</returns>
        public EntitySearchDataSet SearchByAlias(string alias, int maxRecords)
        {
            // The alias is passed as given. Any wildcard behaviour is left to the caller or the
            // procedure.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_SearchByAlias");
            sp.Parameters.Add(new Parameter("p_cm_alias", alias));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Search by added date range
        /// </summary>
        /// <param name="from">From date.</param>
        /// <param name="to">To date.</param>
        /// <param name="maxRecords">The max records.</param>
        /// <returns>Entity Search DataSet</returns>
        public EntitySearchDataSet SearchByAddedDateRange(DateTime from, DateTime to, int maxRecords)
        {
            // Both bounds go through as full DateTime values, time part included. Whether the
            // range is inclusive is decided by the procedure.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_SearchByAddedDateRange");
            sp.Parameters.Add(new Parameter("p_date_from", from));
            sp.Parameters.Add(new Parameter("p_date_to", to));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            return this.ExecuteSearch(sp);
        }

        /// <summary>
        /// Search by last assured date.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="maxRecords">The max records.</param>
        /// <returns>Entity Search DataSet</returns>
        public EntitySearchDataSet SearchByLastAssured(DateTime date, int maxRecords)
        {
            // Takes one cut-off date plus the row cap and otherwise follows the same ExecuteSearch
            // path as the other searches.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_SearchByLastAssured");

            sp.Parameters.Add(new Parameter("p_date", date));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return this.ExecuteSearch(sp);
        }

        /// <summary>
        /// Search by missing Attributes
        /// </summary>
        /// <param name="attributes">The Attribute list.</param>
        /// <param name="maxRecords">The max records.</param>
        /// <returns>Entity Search DataSet</returns>
        public EntitySearchDataSet SearchByMissingAttributes(List<object> attributes, int maxRecords)
        {
            // Builds a comma-separated list from each attribute's ToString. For example ["A", "B"]
            // first yields "A,B," and the trailing comma is then stripped to give "A,B".
            StringBuilder sb = new StringBuilder();
            foreach (object attribute in attributes)
            {
                // A null element in the list throws NullReferenceException at ToString, and that
                // is not wrapped in ServiceException because it happens before ExecuteSearch.
                sb.Append(attribute.ToString() + ",");
            }

            // Guards the trim so an empty list leaves an empty string instead of calling Remove
            // with a negative index.
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }

            // This procedure takes w_-prefixed parameter names rather than the p_ prefix used by
            // most other searches, so the names must stay exactly as written.
            StoredProcStatement sp = new StoredProcStatement("srvcm_cmcwoa");
            sp.Parameters.Add(new Parameter("w_attr_list", sb.ToString()));
            sp.Parameters.Add(new Parameter("w_max_records", maxRecords));

            return this.ExecuteSearch(sp);
        }
        
        /// <summary>
        /// Search by top clients
        /// </summary>
        /// <param name="from">The from date</param>
        /// <param name="to">The to date</param>
        /// <param name="type">The <see cref="TopClientType"/> type of client</param>
        /// <param name="maxRecords">The max records.</param>
        /// <param name="useCreditControlRelation">if set to <c>true</c> then the algorithm used in the original Visual Basic System will determine credit control relationships and use these in place of entities directly involved in matters for revenue attribution</param>
        /// <returns>The list of top client searched by date and type of client</returns>
        public EntitySearchDataSet SearchByTopClients(DateTime from, DateTime to, TopClientType type, int maxRecords, bool useCreditControlRelation = false)
        {
            StoredProcStatement sp = new StoredProcStatement("srvcm_cmpkeyc");
            sp.Parameters.Add(new Parameter("w_datef", from));
            sp.Parameters.Add(new Parameter("w_datet", to));
            // Maps the enum to a single character. TopClientType.Value sends "V", and every other
            // value of the enum sends "N".
            sp.Parameters.Add(new Parameter("w_valnum", type == TopClientType.Value ? "V" : "N"));
            sp.Parameters.Add(new Parameter("w_max_records", maxRecords));
            // The optional flag defaults to false, which sends "N". Only true sends "Y".
            sp.Parameters.Add(new Parameter("w_use_credit_control_relation", useCreditControlRelation ? "Y" : "N"));
            return this.ExecuteSearch(sp);
        }

        /// <summary>
        /// Search by form.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="title1">The title1.</param>
        /// <param name="firmRelationship">The firm relationship.</param>
        /// <param name="acn">The ACN.</param>
        /// <param name="abn">The ABN.</param>
        /// <param name="refer_type">The refer_type.</param>
        /// <param name="refer_by">The refer_by.</param>
        /// <param name="dx_no">The dx_no.</param>
        /// <param name="dx_town">The dx_town.</param>
        /// <param name="db_acct">The db_acct.</param>
        /// <param name="db_name">The db_name.</param>
        /// <param name="db_br">The db_br.</param>
        /// <param name="db_bank">The db_bank.</param>
        /// <param name="credit_limitf">The credit_limitf.</param>
        /// <param name="credit_limitt">The credit_limitt.</param>
        /// <param name="credit_status">The credit_status.</param>
        /// <param name="credit_terms">The credit_terms.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="statement">The statement.</param>
        /// <param name="allow_matters">The allow_matters.</param>
        /// <param name="gl_acct">The gl_acct.</param>
        /// <param name="bypass_overdue">The bypass_overdue.</param>
        /// <param name="gst_exempt">The gst_exempt.</param>
        /// <param name="retain_flag">The retain_flag.</param>
        /// <param name="alert_flag">The alert_flag.</param>
        /// <param name="website">The website.</param>
        /// <param name="maxRecords">The max records.</param>
        /// <returns>Entity search dataset</returns>
        public EntitySearchDataSet SearchByForm(
            string type, 
            string title1, 
            string firmRelationship, 
            string acn,
            string abn,
            string refer_type,
            string refer_by,
            string dx_no,
            string dx_town,
            string db_acct,
            string db_name,
            string db_br,
            string db_bank,
            decimal credit_limitf,
            decimal credit_limitt,
            string credit_status,
            string credit_terms,
            string scale,
            string statement,
            string allow_matters,
            string gl_acct,
            string bypass_overdue,
            string gst_exempt,
            string retain_flag,
            string alert_flag,
            string website, 
            string customer_no, 
            int maxRecords)
        {
            // Every form field is always sent. An empty or null argument still reaches the
            // procedure as a parameter, and the procedure decides which ones act as filters.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_SearchByForm");

            sp.Parameters.Add(new Parameter("p_cm_type", type));
            sp.Parameters.Add(new Parameter("p_cm_title1", title1));
            sp.Parameters.Add(new Parameter("p_cm_firm_classification", firmRelationship));
            sp.Parameters.Add(new Parameter("p_cm_acn", acn));
            sp.Parameters.Add(new Parameter("p_cm_abn", abn));
            sp.Parameters.Add(new Parameter("p_cm_refer_type", refer_type));
            sp.Parameters.Add(new Parameter("p_cm_refer_by", refer_by));
            sp.Parameters.Add(new Parameter("p_cm_dx_no", dx_no));
            sp.Parameters.Add(new Parameter("p_cm_dx_town", dx_town));
            sp.Parameters.Add(new Parameter("p_cm_db_acct", db_acct));
            sp.Parameters.Add(new Parameter("p_cm_db_name", db_name));
            sp.Parameters.Add(new Parameter("p_cm_db_br", db_br));
            sp.Parameters.Add(new Parameter("p_cm_db_bank", db_bank));

            // The credit limit range goes in as two decimals, credit_limitf and credit_limitt.
            // Their roles as lower and upper bound are settled by the procedure.
            sp.Parameters.Add(new Parameter("p_cm_credit_limitf", credit_limitf));
            sp.Parameters.Add(new Parameter("p_cm_credit_limitt", credit_limitt));
            sp.Parameters.Add(new Parameter("p_cm_credit_status", credit_status));
            sp.Parameters.Add(new Parameter("p_cm_credit_terms", credit_terms));
            sp.Parameters.Add(new Parameter("p_cm_scale", scale));
            sp.Parameters.Add(new Parameter("p_cm_statement", statement));
            sp.Parameters.Add(new Parameter("p_cm_allow_matters", allow_matters));
            sp.Parameters.Add(new Parameter("p_cm_def_gl_acct", gl_acct));
            sp.Parameters.Add(new Parameter("p_cm_bypass_overdue", bypass_overdue));
            sp.Parameters.Add(new Parameter("p_cm_gst_exempt", gst_exempt));
            sp.Parameters.Add(new Parameter("p_cm_retain_flag", retain_flag));
            sp.Parameters.Add(new Parameter("p_cm_alert_flag", alert_flag));
            // The office filter is always sent as an empty string; no argument of this method
            // feeds it.
            sp.Parameters.Add(new Parameter("p_cm_office", string.Empty));
            sp.Parameters.Add(new Parameter("p_cm_website", website));
            sp.Parameters.Add(new Parameter("p_cm_customer_no", customer_no));

            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return this.ExecuteSearch(sp);
        }

        /// <summary>
        /// Search Entity by Matter.
        /// </summary>
        /// <param name="matterNo">The matter no.</param>
        /// <param name="relatedEntities">if set to <c>true</c> [related entities].</param>
        /// <param name="maxRecords">The max records.</param>
        /// <returns>Entity Search DataSet</returns>
        public EntitySearchDataSet SearchByMatter(int matterNo, bool relatedEntities, int maxRecords)
        {
            // Searches entities linked to a matter number. relatedEntities chooses, through the
            // Y/N flag, whether related entities are included as well.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_SearchByMatter");
            sp.Parameters.Add(new Parameter("p_cma_matter", matterNo));
            // Converts the bool to "Y" or "N" because the procedure takes a character flag. The
            // same convention is used for the deed search below.
            sp.Parameters.Add(new Parameter("p_related_entities", relatedEntities ? "Y" : "N"));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            return this.ExecuteSearch(sp);
        }

        /// <summary>
        /// Search entity by deed.
        /// </summary>
        /// <param name="rsn">The RSN.</param>
        /// <param name="relatedEntities">if set to <c>true</c> [related entities].</param>
        /// <param name="maxRecords">The max records.</param>
        /// <returns>Entity Search DataSet</returns>
        public EntitySearchDataSet SearchByDeed(int rsn, bool relatedEntities, int maxRecords)
        {
            // Mirrors the matter search but keys on the deed RSN and the p_dr_rsn parameter.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_SearchByDeed");
            sp.Parameters.Add(new Parameter("p_dr_rsn", rsn));
            sp.Parameters.Add(new Parameter("p_related_entities", relatedEntities ? "Y" : "N"));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            return this.ExecuteSearch(sp);
        }
        #endregion

        /// <summary>
        /// Search by Expert Witness
        /// </summary>
        /// <param name="expertType">Type of Expert</param>
        /// <param name="location">Location of Expert</param>
        /// <param name="maxRecords">The max record.</param>
        /// <returns>Entity Search DataSet</returns>
        public EntitySearchDataSet SearchByExpertWitness(string expertType, string location, int maxRecords)
        {
            // Both filters are passed as given. No wildcards are added to the expert type or the
            // location.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_SearchByExpertWitness");
            sp.Parameters.Add(new Parameter("p_expert", expertType));
            sp.Parameters.Add(new Parameter("p_location", location));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            return this.ExecuteSearch(sp);
        }

        /// <summary>
        /// Search By Marketing
        /// </summary>
        /// <param name="ht">Hashtable with the parameters</param>
        /// <param name="MaxRecords">Maximum no of records to show in the search results</param>
        /// <returns>Entity Search DataSet</returns>
        public EntitySearchDataSet SearchByMarketing(Hashtable ht, int MaxRecords)
        {
            // Each value is read from the Hashtable by key. A missing key returns null from the
            // Hashtable indexer, so that parameter is sent with a null value rather than causing
            // an error here.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_SearchByMarketing");
            sp.Parameters.Add(new Parameter("p_search_attr", ht["p_search_attr"]));
            sp.Parameters.Add(new Parameter("p_not1", ht["p_not1"]));
            sp.Parameters.Add(new Parameter("p_attr1", ht["p_attr1"]));
            sp.Parameters.Add(new Parameter("p_condition2", ht["p_condition2"]));
            sp.Parameters.Add(new Parameter("p_not2", ht["p_not2"]));
            sp.Parameters.Add(new Parameter("p_attr2", ht["p_attr2"]));
            sp.Parameters.Add(new Parameter("p_condition3", ht["p_condition3"]));
            sp.Parameters.Add(new Parameter("p_not3", ht["p_not3"]));
            sp.Parameters.Add(new Parameter("p_attr3", ht["p_attr3"]));
            sp.Parameters.Add(new Parameter("p_condition4", ht["p_condition4"]));
            sp.Parameters.Add(new Parameter("p_not4", ht["p_not4"]));
            sp.Parameters.Add(new Parameter("p_attr4", ht["p_attr4"]));
            sp.Parameters.Add(new Parameter("p_condition5", ht["p_condition5"]));
            sp.Parameters.Add(new Parameter("p_not5", ht["p_not5"]));
            sp.Parameters.Add(new Parameter("p_attr5", ht["p_attr5"]));
            sp.Parameters.Add(new Parameter("p_search_fees", ht["p_search_fees"]));
            sp.Parameters.Add(new Parameter("p_last_year_from", ht["p_last_year_from"]));
            sp.Parameters.Add(new Parameter("p_last_year_to", ht["p_last_year_to"]));
            sp.Parameters.Add(new Parameter("p_this_year_from", ht["p_this_year_from"]));
            sp.Parameters.Add(new Parameter("p_this_year_to", ht["p_this_year_to"]));
            sp.Parameters.Add(new Parameter("p_search_work_types", ht["p_search_work_types"]));
            sp.Parameters.Add(new Parameter("p_since_work_type", ht["p_since_work_type"]));
            sp.Parameters.Add(new Parameter("p_work_type1", ht["p_work_type1"]));
            sp.Parameters.Add(new Parameter("p_work_type2", ht["p_work_type2"]));
            sp.Parameters.Add(new Parameter("p_work_type3", ht["p_work_type3"]));
            sp.Parameters.Add(new Parameter("p_search_work_units", ht["p_search_work_units"]));
            sp.Parameters.Add(new Parameter("p_since_work_unit", ht["p_since_work_unit"]));
            sp.Parameters.Add(new Parameter("p_work_unit1", ht["p_work_unit1"]));
            sp.Parameters.Add(new Parameter("p_work_unit2", ht["p_work_unit2"]));
            sp.Parameters.Add(new Parameter("p_work_unit3", ht["p_work_unit3"]));
            sp.Parameters.Add(new Parameter("p_search_entity_name", ht["p_search_entity_name"]));
            sp.Parameters.Add(new Parameter("p_entity_name_from", ht["p_entity_name_from"]));
            sp.Parameters.Add(new Parameter("p_entity_name_to", ht["p_entity_name_to"]));
            sp.Parameters.Add(new Parameter("p_search_entity_relationship", ht["p_search_entity_relationship"]));
            // The procedure parameter p_entity_relationship_code is read from the Hashtable key
            // "p_entity_relationship", so callers must store the relationship code under that
            // shorter key.
            sp.Parameters.Add(new Parameter("p_entity_relationship_code", ht["p_entity_relationship"]));
            // The row cap comes from the MaxRecords argument, not from the Hashtable.
            sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));

            return this.ExecuteSearch(sp);
        }

        /// <summary>
        /// Get Special Labels
        /// </summary>
        /// <param name="entities">List of Entites</param>
        /// <returns>Forms Data Set</returns>
        public FormsDataSet GetAddressLabels(string entities)
        {
            // Label rows go into the FormData table of a FormsDataSet rather than an entity search
            // table, so this method does its own fill instead of using ExecuteSearch.
            FormsDataSet ds = new FormsDataSet();
            IDbConnection conn = null;

            try
            {
                // The connection is created inside the try, so a failure to create it is also
                // wrapped as ServiceException. The catch handles only SystemException.
                conn = SqlManager.CreateConnection(true);
                StoredProcStatement sp = new StoredProcStatement("srvsys_label");
                sp.Parameters.Add(new Parameter("p_list", entities));
                // p_option is always an empty string; no argument controls it.
                sp.Parameters.Add(new Parameter("p_option", string.Empty));
                IDbCommand command = sp.Command;
                command.Connection = conn;
                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                // The adapter runs the procedure on the already attached connection and loads the
                // first result set into FormData.
                adapter.Fill(ds.FormData);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to obtain the address labels", e);
            }
            finally
            {
                // Closes only a connection that exists and is still open. A null connection means
                // creation failed, so there is nothing to close.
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
        /// Search client by word in the text using the Client_Search table
        /// </summary>
        /// <param name="action">Action to perform</param>
        /// <param name="maxRecords">max no of rows to return</param>
        /// <param name="search1">Search string</param>
        /// <param name="useSoundex">Y if use soundex search</param>
        /// <param name="previousChanges">Y if need to show previous changes</param>
        /// <param name="getDistinctClientIds">Get distinct client Ids</param>
        /// <returns>search result</returns>
        public EntitySearchDataSet SearchByWordsInText(string action, int maxRecords, string search1, string useSoundex, string previousChanges, bool getDistinctClientIds = false)
        { 
            // Unlike the other Y/N flags in this class, useSoundex and previousChanges arrive as
            // strings and are forwarded unchanged, so callers must supply the exact values the
            // procedure expects.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_SearchByWordsInText");
            sp.Parameters.Add(new Parameter("p_action", action));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            sp.Parameters.Add(new Parameter("p_search1", search1));
            sp.Parameters.Add(new Parameter("p_use_soundex", useSoundex));
            sp.Parameters.Add(new Parameter("p_include_previous_changes", previousChanges));
            // This flag is passed as a bool, not converted to "Y" or "N" like the other flags, so
            // the procedure's parameter type decides how it is read.
            sp.Parameters.Add(new Parameter("p_get_distinct_client_ids", getDistinctClientIds));

            return this.ExecuteSearch(sp);
        }
        /// <summary>
        /// Search the entities by name and input date
        /// </summary>
        /// <param name="search">search string</param>
        /// <param name="inputDateFrom">search from date</param>
        /// <param name="inputDateTo">search to date</param>
        /// <param name="maxRecords">max no of records</param>
        /// <returns>EntitySearchDataSet</returns>
        public EntitySearchDataSet SearchByNameAndInputDate(string search, DateTime? inputDateFrom, DateTime? inputDateTo, int maxRecords)
        {
            // The search string and row cap are always sent. The two optional dates follow below.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_SearchByNameAndInputDate");
            sp.Parameters.Add(new Parameter("p_search", search));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            // Each optional date is sent either as its value or as DBNull.Value, so the procedure
            // always receives both parameters and can treat a database NULL as no bound.
            if (inputDateFrom.HasValue)
            {
                sp.Parameters.Add(new Parameter("p_ins_date_from", inputDateFrom.Value));
            }
            else
            {
                // DBNull.Value is used explicitly so the parameter carries a database NULL rather
                // than a C# null.
                sp.Parameters.Add(new Parameter("p_ins_date_from", DBNull.Value));
            }

            if (inputDateTo.HasValue)
            {
                sp.Parameters.Add(new Parameter("p_ins_date_to", inputDateTo.Value));
            }
            else
            {
                sp.Parameters.Add(new Parameter("p_ins_date_to", DBNull.Value));
            }

            return this.ExecuteSearch(sp);
        }

        /// <summary>
        /// Search the entities by id and name.
        /// </summary>
        /// <param name="search">search string</param>
        /// <param name="maxRecords">max no of records</param>
        /// <param name="omniSearch">If omni search</param>
        /// <returns>EntitySearchDataSet</returns>
        public EntitySearchDataSet SearchByIdAndName(string search, int maxRecords, bool omniSearch)
        {
            // Builds the statement itself instead of calling ExecuteSearch, because the table that
            // receives the rows depends on omniSearch.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_SearchByIdAndName");
            sp.Parameters.Add(new Parameter("p_search", search));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            sp.Parameters.Add(new Parameter("p_for_omnisearch", omniSearch));

            // The connection steps repeat those in ExecuteSearch; only the choice of target table
            // differs.
            EntitySearchDataSet ds = new EntitySearchDataSet();
            IDbConnection conn = null;
            try
            {
                IDbCommand command = sp.Command;
                conn = SqlManager.CreateConnection(true);
                command.Connection = conn;
                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                // An omni search fills ClientsOmniSearch; otherwise rows land in Clients, just as
                // in ExecuteSearch. The other table stays empty in each case.
                if (omniSearch)
                {
                    adapter.Fill(ds.ClientsOmniSearch);
                }
                else
                {
                    adapter.Fill(ds.Clients);
                }
            }
            catch (Exception ex)
            {
                // Catches every Exception, not only SystemException, and wraps it with the same
                // message ExecuteSearch uses, so callers see one error text for all entity
                // searches.
                throw new ServiceException("Entity Search Error", ex);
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
        #endregion

        #region Private Methods
        /// <summary>
        /// Execute Search
        /// </summary>
        /// <param name="sp">The statement</param>
        /// <returns>The data returned from the store procedure. E.g search results</returns>
        private EntitySearchDataSet ExecuteSearch(StoredProcStatement sp)
        {
            // Shared fill for the simple searches. Each result lands in a fresh
            // EntitySearchDataSet's Clients table, and the method owns the connection from
            // creation to close.
            EntitySearchDataSet ds = new EntitySearchDataSet(); 
            IDbConnection conn = null;
            try 
            {
                IDbCommand command = sp.Command;
                // CreateConnection runs inside the try, so a connection failure is also reported
                // as "Entity Search Error".
                conn = SqlManager.CreateConnection(true);
                command.Connection = conn;
                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                // Only the first result set is mapped into Clients. Any further result sets the
                // procedure returns are not loaded into a named table here.
                adapter.Fill(ds.Clients);
            }
            catch (Exception ex)
            {
                // Catches the base Exception, so any failure, not only a SystemException, surfaces
                // to callers as ServiceException with the inner exception kept.
                throw new ServiceException("Entity Search Error", ex);
            }
            finally
            {
                // Close runs in finally whenever a connection was created, on both success and
                // failure.
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return ds;
        }

        /// <summary>
        /// Search By Client Manager
        /// </summary>
        /// <param name="clientManager">Name of Client Manager</param>
        /// <param name="maxRecords">Maximum no of records to show in the search results</param>
        /// <returns>Entity Search DataSet</returns>
        public EntitySearchDataSet SearchByClientManager(object clientManager, int maxRecords)
        {
            // The manager value is typed as object and forwarded unchanged, so its runtime type
            // must be one the parameter layer can bind to the procedure's parameter.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_SearchByClientManager");
            sp.Parameters.Add(new Parameter("p_manager", clientManager));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            return this.ExecuteSearch(sp);
        }
        #endregion
        #region Get Methods

        /// <summary>
        /// Gets the new entity details.
        /// </summary>
        /// <param name="actUser">The act user.</param>
        /// <returns>Entity details dataset</returns>
        public EntityDetailsDataSet GetNewEntityDetails(string actUser)
        {
            // Builds a blank entity row in memory only. Nothing is written to the database until
            // AddEntityDetails is called with this dataset.
            EntityDetailsDataSet ds = new EntityDetailsDataSet();
            EntityDetailsDataSet.EntityRow dr = ds.Entity.NewEntityRow();

            ParametersManager parMgr = new ParametersManager();
            // Reads the system parameter with type "CA" and code "LCNO". Its Par_Flag decides the
            // default for cm_allow_matters.
            ParametersDataSet parDS = parMgr.SearchByParTypeAndCode("CA", "LCNO");

            bool LegalCostControl = false;
            if (parDS.Parameters.Rows.Count > 0)
            {
                // Compares case-insensitively by upper-casing, so "y" and "Y" both count. When no
                // parameter row exists the default stays false, which gives "N".
                LegalCostControl = parDS.Parameters[0].Par_Flag.ToUpper() == "Y";         
            }

            // SetDefaults runs before the explicit assignments so that cm_allow_matters and the
            // user fields set below overwrite whatever the defaults put there.
            dr.SetDefaults();
            dr.cm_allow_matters = LegalCostControl ? "Y" : "N";

            // The same user is stored as both the last-acting user and the inserting user for a
            // new row.
            dr.cm_act_user = actUser;
            dr.cm_ins_user = actUser;
            
            // The row has to be added to the Entity table; callers and AddEntityDetails read it
            // back as Entity[0].
            ds.Entity.AddEntityRow(dr);

            return ds;
        }

        /// <summary>
        /// Gets the entity details.
        /// </summary>
        /// <param name="clientNo">Client/Entity No.</param>
        /// <param name="tran">Db transaction if present</param>
        /// <returns>Entity details dataset</returns>
        public EntityDetailsDataSet GetEntityDetails(string clientNo, IDbTransaction tran = null)
        {
            // With a transaction the method borrows that transaction's connection and records its
            // current state; otherwise it creates its own connection and treats it as initially
            // closed, which marks it as owned here.
            IDbConnection conn;
            ConnectionState cs = ConnectionState.Closed;
            if (tran != null)
            {
                conn = tran.Connection;
                // The recorded state decides in finally whether to close. A caller's open
                // transactional connection is recorded as Open and is therefore left open.
                cs = tran.Connection.State;
            }
            else
            {
                conn = SqlManager.CreateConnection(true);
                cs = ConnectionState.Closed;
            }

            EntityDetailsDataSet ds = new EntityDetailsDataSet();
            try
            {
                StoredProcStatement sp = new StoredProcStatement("usp_cm_GetEntityDetails");
                sp.Parameters.Add(new Parameter("p_cm_client_no", clientNo));
                IDbCommand command = sp.Command;
                command.Connection = conn;
                // Enlists the command in the caller's transaction so the read sees that
                // transaction's uncommitted writes. GetShortName relies on this during an add.
                if (tran != null)
                {
                    command.Transaction = tran;
                }

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                // The procedure returns two result sets. The adapter's default names "Table" and
                // "Table1" are mapped so the first fills Entity and the second fills
                // RelatedEntities.
                adapter.TableMappings.Add("Table", "Entity");
                adapter.TableMappings.Add("Table1", "RelatedEntities");
                // Filling the whole dataset with these mappings loads both tables in one round
                // trip.
                adapter.Fill(ds);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve entity details", e);
            }
            finally
            {
                // Closes only a connection this method created. A borrowed transactional
                // connection remains open for the caller to commit or roll back.
                if (cs.Equals(ConnectionState.Closed))
                {
                    conn.Close();
                }
            }

            return ds;
        }

        /// <summary>
        /// Gets the abridged entity details.
        /// </summary>
        /// <param name="clientNo">Client/Entity No.</param>
        /// <returns>Entity details dataset (abridged details only)</returns>
        public EntityDetailsDataSet GetEntityDetailsAbridged(string clientNo)
        {
            // The connection is created outside the try, so a failure to create it propagates
            // without ServiceException wrapping.
            IDbConnection conn = SqlManager.CreateConnection(true);
            EntityDetailsDataSet ds = new EntityDetailsDataSet();
            try
            {
                StoredProcStatement sp = new StoredProcStatement("usp_cm_GetEntityDetailsAbridged");
                sp.Parameters.Add(new Parameter("p_cm_client_no", clientNo));
                IDbCommand command = sp.Command;
                command.Connection = conn;

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                // Fills only the AbridgedEntity table. Entity and RelatedEntities in the returned
                // dataset stay empty.
                adapter.Fill(ds.AbridgedEntity);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve abridged entity details", e);
            }
            finally
            {
                // Closes only if the connection is still open.
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

            return ds;
        }

        /// <summary>
        /// Gets the contact details.
        /// </summary>
        /// <param name="entityID">Client/Entity No.</param>
        /// <returns>Entity Contact dataset</returns>
        public EntityContactDataSet GetContactDetails(string entityID)
        {
            // The statement is built before the try, so only connection and fill errors are
            // wrapped. The cl_ parameter prefix differs from the cm_ prefix used for entity
            // details.
            IDbConnection conn = null;
            EntityContactDataSet ds = new EntityContactDataSet();
            StoredProcStatement sp = new StoredProcStatement("usp_cm_GetContactDetails");
            sp.Parameters.Add(new Parameter("p_cl_client_no", entityID));
            try
            {
                conn = SqlManager.CreateConnection(true);
                IDbCommand command = sp.Command;
                command.Connection = conn;

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                // Contact rows for the one entity go into ContactDetails.
                adapter.Fill(ds.ContactDetails);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve entity contact details", e);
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
        /// Get entity address details.
        /// </summary>
        /// <param name="entityId">Client/Entity No</param>
        /// <param name="useMailingAsDefaultAndFilterDuplicates"> whether to use mailing address as default or not.</param>
        /// <returns>List of Entity Addresses</returns>
        public EntityAddressStruct[] GetAddresses(string entityId, bool useMailingAsDefaultAndFilterDuplicates = true)
        {
            // Returns plain structs rather than a DataSet, projecting each row into a type number
            // and an address string.
            StoredProcStatement sp = new StoredProcStatement("usp_en_cm_GetAddresses");
            sp.Parameters.Add(new Parameter("p_cm_client_no", entityId));
            // The same bool is sent to the procedure and also controls the in-memory
            // de-duplication below, so both behaviours are always switched together.
            sp.Parameters.Add(new Parameter("p_use_mailing_as_default", useMailingAsDefaultAndFilterDuplicates));
            // using disposes the connection on every path. ExecuteReader is called on the
            // connection as returned by CreateConnection(true), with no Open call here.
            using (var conn = SqlManager.CreateConnection(true))
            {
                var command = sp.Command;
                command.Connection = conn;
             
                // ExecuteReader sits outside the try, so procedure errors surface as the raw
                // database exception, while load and projection errors are wrapped.
                using (var reader = command.ExecuteReader())
                {
                    try
                    {
                        DataTable dt = new DataTable();
                        dt.Load(reader);
                        // Field<EntityAddressType> unboxes type_no straight into the enum, so the
                        // column's stored type must match the enum's underlying type or the
                        // projection throws InvalidCastException. A NULL address becomes a null
                        // string.
                        EnumerableRowCollection<EntityAddressStruct> resultsEnum = dt.AsEnumerable().Select(r => new EntityAddressStruct()
                                    {
                                        TypeNo = r.Field<EntityAddressStruct.EntityAddressType>("type_no"),
                                        Address = r.Field<string>("address"),
                                    });

                        // The Select above is deferred, so the projection actually runs during
                        // ToArray inside this try and its cast errors are wrapped as
                        // ServiceException.
                        if (useMailingAsDefaultAndFilterDuplicates)
                        {
                            // Keeps the first row for each distinct address text, in first-seen
                            // order. For example rows (1,"A"), (2,"B"), (3,"A") yield (1,"A"),
                            // (2,"B"). The comparison is ordinal and case-sensitive, so "a" and
                            // "A" both survive.
                            return resultsEnum.GroupBy(p => p.Address).Select(g => g.FirstOrDefault()).ToArray();
                        }

                        // Without de-duplication every row is returned in reader order.
                        return resultsEnum.ToArray();
                    }
                    catch (SystemException e)
                    {
                        // Only SystemException is wrapped here; the using blocks still dispose the
                        // reader and connection as the exception leaves.
                        throw new ServiceException("Unable to retrieve entity addresses", e);
                    }
                }
            }
        }

        /// <summary>
        /// Get expert witness locations
        /// </summary>
        /// <param name="expertType">Expert type</param>
        /// <param name="locationCode">Location code</param>
        /// <returns>Expert witness location details</returns>
        public DataSet GetExpertWitnessLocations(string expertType, string locationCode)
        {
            IDbConnection conn = null;
            DataSet ds = new DataSet();
            // Returns an untyped DataSet whose tables carry the adapter's default names ("Table",
            // "Table1" and so on) because no mappings are added.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_GetExpertWitnessLocations");
            sp.Parameters.Add(new Parameter("p_expert", expertType));
            sp.Parameters.Add(new Parameter("p_location_type", locationCode));
            try
            {
                conn = SqlManager.CreateConnection(true);
                IDbCommand command = sp.Command;
                command.Connection = conn;

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                // Filling the whole DataSet keeps every result set the procedure returns.
                adapter.Fill(ds);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve locations", e);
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
        /// Gets the attributes.
        /// </summary>
        /// <param name="entityID">Client/Entity No.</param>
        /// <returns>Entity attributes dataset</returns>
        public EntityAttributeDataSet GetAttributes(string entityID)
        {
            IDbConnection conn = null;
            EntityAttributeDataSet ds = new EntityAttributeDataSet();
            // Uses the cl_ prefixed client parameter, like the contact details read.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_GetAttributes");
            sp.Parameters.Add(new Parameter("p_cl_client_no", entityID));
            try
            {
                IDbCommand command = sp.Command;
                conn = SqlManager.CreateConnection(true);
                command.Connection = conn;

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                // Attribute rows for the one entity fill EntityAttributes.
                adapter.Fill(ds.EntityAttributes);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve entity attribute details", e);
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
        /// Deeds for an entity.
        /// </summary>
        /// <param name="entityID">Client/Entity No.</param>
        /// <returns>Deeds for an entity</returns>
        public EntityDeedDataSet GetDeeds(string entityID)
        {
            IDbConnection conn = null;
            EntityDeedDataSet ds = new EntityDeedDataSet();
            // The deed procedure keys on the client through p_dr_client.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_GetDeeds");
            sp.Parameters.Add(new Parameter("p_dr_client", entityID));
            try
            {
                conn = SqlManager.CreateConnection(true);
                IDbCommand command = sp.Command;
                command.Connection = conn;

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                // Deed rows fill the Deeds table of the typed dataset.
                adapter.Fill(ds.Deeds);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve deeds", e);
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
        /// Gets the conflicts for an entity.
        /// </summary>
        /// <param name="entityID">Client/Entity No.</param>
        /// <returns>Conflicts dataset</returns>
        public ConflictDataSet GetConflicts(string entityID)
        {
            IDbConnection conn = null;
            ConflictDataSet ds = new ConflictDataSet();
            // The entity ID is sent as p_cmp_person for the conflicts lookup.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_GetConflicts");
            sp.Parameters.Add(new Parameter("p_cmp_person", entityID));
            try
            {
                IDbCommand command = sp.Command;
                conn = SqlManager.CreateConnection(true);
                command.Connection = conn;

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                // Conflict rows fill the Conflicts table.
                adapter.Fill(ds.Conflicts);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve conflicts for the entity", e);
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
        /// Financial Summary of the entity   
        /// </summary>
        /// <param name="entityID">Client/Entity No.</param>
        /// <returns>Financial summary dataset</returns>
        public DataSet GetFinancialSummary(string entityID)
        {
            IDbConnection conn = null;
            DataSet ds = new DataSet();
            // An untyped DataSet receives every result set under the adapter's default table
            // names, and the w_ prefixed parameter name must be kept.
            StoredProcStatement sp = new StoredProcStatement("usp_sys_finsummary");
            sp.Parameters.Add(new Parameter("w_entity_id", entityID));
            try
            {
                IDbCommand command = sp.Command;
                conn = SqlManager.CreateConnection(true);
                command.Connection = conn;

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                // Callers index the returned tables by position or by the default names "Table",
                // "Table1" and so on.
                adapter.Fill(ds);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve financial summary for the entity", e);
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
        /// Get address changes for an entity
        /// </summary>
        /// <param name="entityID">Client/Entity No.</param>
        /// <returns>Address changes dataset for an entity</returns>
        public DataSet GetAddressChanges(string entityID)
        {
            IDbConnection conn = null;
            DataSet ds = new DataSet();
            // Address history comes back in an untyped DataSet under default table names.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_cmna_GetAddressChanges");
            sp.Parameters.Add(new Parameter("p_cmna_client_no", entityID));
            try
            {
                IDbCommand command = sp.Command;
                conn = SqlManager.CreateConnection(true);
                command.Connection = conn;

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                // Every result set from the procedure is kept.
                adapter.Fill(ds);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve address changes for the entity", e);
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
        /// Retrieve the Entity number passing File no.
        /// </summary>
        /// <param name="cmFileNo">The FILE_NO field from an entity.</param>
        /// <returns>The entity no.</returns>
        public string GetEntityIdByFileNo(int cmFileNo)
        {
            // Inline parameterised SQL run through Dapper rather than a stored procedure.
            // @CmFileNo is bound from the anonymous object's property of the same name.
            var sp = @"SELECT cm_client_no FROM Client WHERE cm_file_no = @CmFileNo;";
            using (SqlConnection conn = SqlManager.CreateConnection(true))
            {
                // QueryFirstOrDefault returns null when no row matches. Passing null as the
                // transaction runs the query outside any transaction, with SqlManager's standard
                // timeout.
                var entityId = conn.QueryFirstOrDefault<string>(sp, new { CmFileNo = cmFileNo }, null, SqlManager.CommandTimeoutStandard);
                return entityId;
            }
        }
        #endregion

        #region Add Methods
        #region Supplier use only: START
        /// <summary>
        /// Gets the short name.
        /// </summary>
        /// <param name="dr">The dr.</param>
        /// <returns>Short name</returns>
        private string GetShortName(EntityDetailsDataSet.EntityRow dr, IDbTransaction tran = null)
        {
            // Computes the short name from the surname, or for a joint entity from the first
            // listed member, possibly recursing through that member's own details.
            string sname = "";
            // An empty joint list means a single entity, so the short name comes from its own
            // surname.
            if (dr.cm_joint_list.Length == 0)
            {
                // Keeps only letters and digits. For example "O'Brien-Smith" becomes
                // "OBrienSmith".
                for (int index = 0; index < dr.cm_surname1.Length; index++)
                {
                    char c = dr.cm_surname1[index];
                    if (char.IsLetterOrDigit(c))
                    {
                        sname = sname + c;
                    }
                }

                // Caps the result at 16 characters. Case is kept as entered; AddEntityDetails
                // upper-cases only the two-letter prefix it takes from this value.
                if (sname.Length > 16)
                {
                    sname = sname.Substring(0, 16);
                }
            }
            else
            {
                // Splits the joint list on commas and uses only the first ID; the other members do
                // not affect the short name.
                string[] jl = dr.cm_joint_list.Split(',');
                // Passes the transaction through so that a member added earlier in the same
                // uncommitted transaction can still be read.
                EntityDetailsDataSet lds = this.GetEntityDetails(jl[0], tran);
                if (lds.Entity.Rows.Count > 0)
                {
                    // Recurses on the member's row, so if that member is itself joint, its first
                    // listed member is used in turn. When the member is not found the short name
                    // stays empty.
                    sname = this.GetShortName(lds.Entity[0], tran);
                }
            }

            // An empty string comes back when the surname has no letters or digits or the joint
            // member is missing.
            return sname;
        }
        #endregion

        /// <summary>
        /// Add entity details
        /// </summary>
        /// <param name="dsEntity">The entity dataset.</param>
        /// <param name="actUser">The act user.</param>
        /// <returns>The entity id</returns>
        public string AddEntityDetails(EntityDetailsDataSet dsEntity, string actUser)
        {
            // Generates the file number and client number for a new entity, stores it through
            // UpdateEntity with action "Add", and returns the new client number. All steps share
            // one transaction.
            ParametersManager pm = new ParametersManager();
            EntityDetailsDataSet.EntityDataTable dtEntity = dsEntity.Entity;
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                // All steps run under one ReadUncommitted transaction, so the sequence reads, the
                // office lookup, the joint-member read in GetShortName and the insert commit or
                // roll back together.
                tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
                // The "SF" sequence supplies cm_file_no for the first row. Only dtEntity[0] is
                // used; an empty table throws here and the add is rolled back and wrapped.
                dtEntity[0].cm_file_no = pm.GetNextSequenceNumber("SF", tran);

                string shortOffice;
                StoredProcStatement sp = new StoredProcStatement("usp_par_GetOffice");
                IDbCommand command = sp.Command;
                command.Connection = conn;
                command.Transaction = tran;
                // The office code comes from a scalar procedure and is cast to string. A null
                // result gives a null string, which string concatenation then treats as empty.
                shortOffice = (string)SqlManager.ExecuteScalar(command);

                // The "CL" sequence number is padded to at least six digits. For example 42
                // becomes "000042".
                string temp = pm.GetNextSequenceNumber("CL", tran).ToString("000000");
                // Keeps the last six characters, so a number longer than six digits is cut from
                // the left. For example 1234567 gives "234567".
                string fileNo = temp.Substring(temp.Length - 6, 6);
                // The short name is stored on the row here; UpdateEntity computes it again from
                // the same row when it builds its parameters.
                dtEntity[0].cm_sname = this.GetShortName(dtEntity[0], tran);
                string shortNamePrefix = "XX";
                // A short name of fewer than two characters uses the prefix "XX", which prevents
                // Substring from throwing on an empty or one-character name.
                if (dtEntity[0].cm_sname.Length >= 2)
                {
                    shortNamePrefix = dtEntity[0].cm_sname.Substring(0, 2).ToUpper();
                }

                // The client number is prefix + six digits + office. For example short name
                // "Smith", sequence 42 and office "W" give "SM000042W".
                dtEntity[0].cm_client_no = shortNamePrefix + fileNo + shortOffice;

                // The "Add" action tells the shared update procedure to insert instead of update,
                // on the same transaction.
                this.UpdateEntity("Add", dtEntity, actUser, tran);
                // Commit comes before reading the client number back. The value read back is the
                // one assigned above, not one re-read from the database.
                tran.Commit();
                return dsEntity.Entity[0].cm_client_no;
            }
            catch (SystemException e)
            {
                // Rollback errors are swallowed so the original failure is what gets reported. If
                // BeginTransaction itself failed, tran is null and the resulting exception is
                // swallowed too.
                try
                {
                    tran.Rollback();
                }
                catch
                {
                }

                // Only SystemException is handled. Anything else propagates unwrapped with no
                // rollback attempt.
                throw new ServiceException("Unable to add entity", e);
            }
            finally
            {
                // Closes only an open connection; closing the connection also ends any transaction
                // still pending on it.
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }
        #endregion
        #region Update Methods

        /// <summary>
        /// Update Entity details.
        /// </summary>
        /// <param name="dsEntity">The dataset containing the entity.</param>
        /// <param name="actUser">The act user.</param>
        public void UpdateEntityDetails(EntityDetailsDataSet dsEntity, string actUser)
        {
            EntityDetailsDataSet.EntityDataTable dtEntity = dsEntity.Entity;
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                // Uses the provider's default isolation level, unlike the add, which asks for
                // ReadUncommitted.
                tran = conn.BeginTransaction();
                // Only the first row of the Entity table is written, with action "Update". Other
                // rows in the table are ignored.
                this.UpdateEntity("Update", dtEntity, actUser, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                // Rollback failures are swallowed so the caller sees the original exception inside
                // the ServiceException.
                try
                {
                    tran.Rollback();
                }
                catch 
                {
                }

                throw new ServiceException("Failed to update the entity", e);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }
        #endregion

        #region Delete Methods

        /// <summary>
        /// Deletes the entity.
        /// </summary>
        /// <param name="dds">The dds.</param>
        public void DeleteEntity(DeleteDataSet dds)
        {
            // The public overload owns the connection and transaction; the private overload below
            // does the per-row work on whatever transaction it is given.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                // One transaction covers every row in the delete dataset, so either all deletes
                // commit or none do.
                tran = conn.BeginTransaction();
                // The overloads differ only by the transaction argument. This call resolves to the
                // private per-row method.
                this.DeleteEntity(dds, tran);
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

                throw new ServiceException("Unable to delete entity", e);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }
        #endregion

        #region Private Methods
            /// <summary>
            /// Delete Entity
            /// </summary>
            /// <param name="dds">Deete Dataset</param>
            /// <param name="tran">Transaction</param>
            private void DeleteEntity(DeleteDataSet dds, IDbTransaction tran)
            {
                // Runs one delete per row of the Delete table. An empty table performs no calls,
                // and the caller still commits.
                foreach (DeleteDataSet.DeleteRow dr in dds.Delete.Rows)
                {
                    StoredProcStatement sp = new StoredProcStatement("gsp_en_cm_Delete");
                    sp.Parameters.Add(new Parameter("p_action", "Delete"));
                    // Each row supplies its own act date and act user alongside the ID, so a row's
                    // values must be taken from the record being deleted.
                    sp.Parameters.Add(new Parameter("p_cm_act_date", dr.act_date));
                    sp.Parameters.Add(new Parameter("p_cm_act_user", dr.act_user));
                    sp.Parameters.Add(new Parameter("p_cm_id", dr.id));
                    IDbCommand command = sp.Command;
                    // Both the transaction and its connection are taken from tran, so tran must
                    // not be null here.
                    command.Transaction = tran;
                    command.Connection = tran.Connection;
                    SqlManager.ExecuteNonQuery(command);
                }
            }

            /// <summary>
            /// Update Entity
            /// </summary>
            /// <param name="action">Update / Add</param>
            /// <param name="entity">The entity datatable.</param>
            /// <param name="actUser">The act user.</param>
            /// <param name="tran">Transaction</param>
            public void UpdateEntity(string action, EntityDetailsDataSet.EntityDataTable entity, string actUser, IDbTransaction tran) 
            {
                // Writes the first row of the table through the shared procedure that both adds
                // and updates, chosen by the action string. The caller owns the transaction and
                // its commit.
                StoredProcStatement sp = new StoredProcStatement("gsp_en_cm_Update");
                sp.Parameters.Add(new Parameter("p_action", action));
                // Every column is sent on every call, so an update overwrites all of these fields
                // with the row's current values, not only the changed ones.
                sp.Parameters.Add(new Parameter("p_cm_abn", entity[0].cm_abn));
                sp.Parameters.Add(new Parameter("p_cm_acn", entity[0].cm_acn));
                sp.Parameters.Add(new Parameter("p_cm_act_date", entity[0].cm_act_date));
                // The act user comes from the argument, not from the row's cm_act_user column.
                sp.Parameters.Add(new Parameter("p_cm_act_user", actUser));
                sp.Parameters.Add(new Parameter("p_cm_address1", entity[0].cm_address1));
                sp.Parameters.Add(new Parameter("p_cm_alert_flag", entity[0].cm_alert_flag));
                sp.Parameters.Add(new Parameter("p_cm_alias", entity[0].cm_alias));
                sp.Parameters.Add(new Parameter("p_cm_allow_matters", entity[0].cm_allow_matters));
                sp.Parameters.Add(new Parameter("p_cm_bus_phone", entity[0].cm_bus_phone));
                sp.Parameters.Add(new Parameter("p_cm_bus_phone_comment", entity[0].cm_bus_phone_comment));
                sp.Parameters.Add(new Parameter("p_cm_bypass_overdue", entity[0].cm_bypass_overdue));
                sp.Parameters.Add(new Parameter("p_cm_ch_name1", entity[0].cm_ch_name1));
                sp.Parameters.Add(new Parameter("p_cm_client_no", entity[0].cm_client_no));
                sp.Parameters.Add(new Parameter("p_cm_commission_rate", entity[0].cm_commission_rate));
                sp.Parameters.Add(new Parameter("p_cm_credit_limit", entity[0].cm_credit_limit));
                sp.Parameters.Add(new Parameter("p_cm_credit_status", entity[0].cm_credit_status));
                sp.Parameters.Add(new Parameter("p_cm_credit_terms", entity[0].cm_credit_terms));
                sp.Parameters.Add(new Parameter("p_cm_customer_no", entity[0].cm_customer_no));
                sp.Parameters.Add(new Parameter("p_cm_db_acct", entity[0].cm_db_acct));
                sp.Parameters.Add(new Parameter("p_cm_db_bank", entity[0].cm_db_bank));
                sp.Parameters.Add(new Parameter("p_cm_db_br", entity[0].cm_db_br));
                sp.Parameters.Add(new Parameter("p_cm_db_name", entity[0].cm_db_name));
                sp.Parameters.Add(new Parameter("p_cm_def_gl_acct", entity[0].cm_def_gl_acct));
                sp.Parameters.Add(new Parameter("p_cm_dir_phone", entity[0].cm_dir_phone));
                sp.Parameters.Add(new Parameter("p_cm_dir_phone_comment", entity[0].cm_dir_phone_comment));
                // Date of birth and death are read through the untyped indexer so that a DBNull
                // value is passed through as a database NULL instead of going through the typed
                // property.
                sp.Parameters.Add(new Parameter("p_cm_dob1", entity[0]["cm_dob1"]));
                sp.Parameters.Add(new Parameter("p_cm_dod1", entity[0]["cm_dod1"]));
                sp.Parameters.Add(new Parameter("p_cm_dx_no", entity[0].cm_dx_no));
                sp.Parameters.Add(new Parameter("p_cm_dx_town", entity[0].cm_dx_town));
                sp.Parameters.Add(new Parameter("p_cm_email_address", entity[0].cm_email_address));
                sp.Parameters.Add(new Parameter("p_cm_email_address_comment", entity[0].cm_email_address_comment));
                sp.Parameters.Add(new Parameter("p_cm_email_address1", entity[0].cm_email_address1));
                sp.Parameters.Add(new Parameter("p_cm_email_address1_comment", entity[0].cm_email_address1_comment));
                sp.Parameters.Add(new Parameter("p_cm_firm_classification", entity[0].cm_firm_classification));
                sp.Parameters.Add(new Parameter("p_cm_ext_name", entity[0].cm_ext_name));
                sp.Parameters.Add(new Parameter("p_cm_fax_no", entity[0].cm_fax_no));
                sp.Parameters.Add(new Parameter("p_cm_fax_no_comment", entity[0].cm_fax_no_comment));
                sp.Parameters.Add(new Parameter("p_cm_file_no", entity[0].cm_file_no));
                sp.Parameters.Add(new Parameter("p_cm_id", entity[0].cm_ID));
                sp.Parameters.Add(new Parameter("p_cm_init_name", entity[0].cm_init_name));
                sp.Parameters.Add(new Parameter("p_cm_mcountry", entity[0].cm_mcountry));
                sp.Parameters.Add(new Parameter("p_cm_mcountry_code", entity[0].cm_mcountry_code));
                sp.Parameters.Add(new Parameter("p_cm_mobile_phone", entity[0].cm_mobile_phone));
                sp.Parameters.Add(new Parameter("p_cm_mobile_phone_comment", entity[0].cm_mobile_phone_comment));
                sp.Parameters.Add(new Parameter("p_cm_mobile_phone1", entity[0].cm_mobile_phone1));
                sp.Parameters.Add(new Parameter("p_cm_mobile_phone1_comment", entity[0].cm_mobile_phone1_comment));
                sp.Parameters.Add(new Parameter("p_cm_mpost_code", entity[0].cm_mpost_code));
                sp.Parameters.Add(new Parameter("p_cm_mstate", entity[0].cm_mstate));
                sp.Parameters.Add(new Parameter("p_cm_mstreet_name1", entity[0].cm_mstreet_name1));
                sp.Parameters.Add(new Parameter("p_cm_mstreet_name2", entity[0].cm_mstreet_name2));
                sp.Parameters.Add(new Parameter("p_cm_msuburb", entity[0].cm_msuburb));
                sp.Parameters.Add(new Parameter("p_cm_name", entity[0].cm_name));
                sp.Parameters.Add(new Parameter("p_cm_office", entity[0].cm_office));
                sp.Parameters.Add(new Parameter("p_cm_payment_method", entity[0].cm_payment_method));
                sp.Parameters.Add(new Parameter("p_cm_profile7", entity[0].cm_profile7));
                sp.Parameters.Add(new Parameter("p_cm_prv_phone", entity[0].cm_prv_phone));
                sp.Parameters.Add(new Parameter("p_cm_prv_phone_comment", entity[0].cm_prv_phone_comment));
                sp.Parameters.Add(new Parameter("p_cm_rcountry", entity[0].cm_rcountry));
                sp.Parameters.Add(new Parameter("p_cm_rcountry_code", entity[0].cm_rcountry_code));
                sp.Parameters.Add(new Parameter("p_cm_refer_by", entity[0].cm_refer_by));
                sp.Parameters.Add(new Parameter("p_cm_refer_type", entity[0].cm_refer_type));
                sp.Parameters.Add(new Parameter("p_cm_remarks", entity[0].cm_remarks));
                sp.Parameters.Add(new Parameter("p_cm_retain_flag", entity[0].cm_retain_flag));
                sp.Parameters.Add(new Parameter("p_cm_rpost_code", entity[0].cm_rpost_code));
                sp.Parameters.Add(new Parameter("p_cm_rstate", entity[0].cm_rstate));
                sp.Parameters.Add(new Parameter("p_cm_rstreet_name1", entity[0].cm_rstreet_name1));
                sp.Parameters.Add(new Parameter("p_cm_rstreet_name2", entity[0].cm_rstreet_name2));
                sp.Parameters.Add(new Parameter("p_cm_rsuburb", entity[0].cm_rsuburb));
                sp.Parameters.Add(new Parameter("p_cm_salutatn", entity[0].cm_salutatn));
                sp.Parameters.Add(new Parameter("p_cm_salutatn1", entity[0].cm_salutatn1));
                sp.Parameters.Add(new Parameter("p_cm_salutatn2", entity[0].cm_salutatn2));
                sp.Parameters.Add(new Parameter("p_cm_scale", entity[0].cm_scale));
                sp.Parameters.Add(new Parameter("p_cm_scountry", entity[0].cm_scountry));
                sp.Parameters.Add(new Parameter("p_cm_scountry_code", entity[0].cm_scountry_code));
                // The short name is always recomputed from the surname or joint list. Any cm_sname
                // value already on the row is not sent.
                sp.Parameters.Add(new Parameter("p_cm_sname", GetShortName(entity[0], tran)));
                // The soundex parameter is always an empty string; no row column feeds it.
                sp.Parameters.Add(new Parameter("p_cm_soundex", string.Empty));
                sp.Parameters.Add(new Parameter("p_cm_spost_code", entity[0].cm_spost_code));
                sp.Parameters.Add(new Parameter("p_cm_sstate", entity[0].cm_sstate));
                sp.Parameters.Add(new Parameter("p_cm_sstreet_name1", entity[0].cm_sstreet_name1));
                sp.Parameters.Add(new Parameter("p_cm_sstreet_name2", entity[0].cm_sstreet_name2));
                sp.Parameters.Add(new Parameter("p_cm_ssuburb", entity[0].cm_ssuburb));
                sp.Parameters.Add(new Parameter("p_cm_statement", entity[0].cm_statement));
                sp.Parameters.Add(new Parameter("p_cm_surname1", entity[0].cm_surname1));
                // cm_tax_country and cm_verified_date also use the raw indexer so DBNull passes
                // through, while cm_tax_country2 further down uses the typed property.
                sp.Parameters.Add(new Parameter("p_cm_tax_country", entity[0]["cm_tax_country"]));
                sp.Parameters.Add(new Parameter("p_cm_tax_file_no", entity[0].cm_tax_file_no));
                sp.Parameters.Add(new Parameter("p_cm_title1", entity[0].cm_title1));
                sp.Parameters.Add(new Parameter("p_cm_type", entity[0].cm_type));
                sp.Parameters.Add(new Parameter("p_cm_verified_date", entity[0]["cm_verified_date"]));
                sp.Parameters.Add(new Parameter("p_cm_verified_user", entity[0].cm_verified_user));
                sp.Parameters.Add(new Parameter("p_cm_website", entity[0].cm_website));
                sp.Parameters.Add(new Parameter("p_cm_website_comment", entity[0].cm_website_comment));
                sp.Parameters.Add(new Parameter("p_cm_gst_exempt", entity[0].cm_gst_exempt));
                sp.Parameters.Add(new Parameter("p_cm_rwt", entity[0].cm_rwt));
                sp.Parameters.Add(new Parameter("p_cm_bill_type", entity[0].cm_bill_type));
                sp.Parameters.Add(new Parameter("p_cm_joint_list", entity[0].cm_joint_list));
                sp.Parameters.Add(new Parameter("p_cm_client_manager", entity[0].cm_client_manager));
                sp.Parameters.Add(new Parameter("p_cm_pref_sms", entity[0].cm_pref_sms));
                sp.Parameters.Add(new Parameter("p_cm_pref_doc", entity[0].cm_pref_doc));
                sp.Parameters.Add(new Parameter("p_cm_db_particulars", entity[0].cm_db_particulars));
                sp.Parameters.Add(new Parameter("p_cm_db_analysis", entity[0].cm_db_analysis));
                sp.Parameters.Add(new Parameter("p_cm_db_reference", entity[0].cm_db_reference));
                sp.Parameters.Add(new Parameter("p_cm_global_intermediary_id_no", entity[0].cm_global_intermediary_id_no));
                sp.Parameters.Add(new Parameter("p_cm_tax_country2", entity[0].cm_tax_country2));
                sp.Parameters.Add(new Parameter("p_cm_tax_file_no2", entity[0].cm_tax_file_no2));
                sp.Parameters.Add(new Parameter("p_cm_abn2", entity[0].cm_abn2));
                sp.Parameters.Add(new Parameter("p_cm_acn2", entity[0].cm_acn2));

                // Takes the connection from the transaction, so a null tran throws before anything
                // is executed.
                IDbCommand command = sp.Command;
                command.Connection = tran.Connection;
                command.Transaction = tran;
                // Calls ExecuteNonQuery on the command directly instead of through
                // SqlManager.ExecuteNonQuery, which the delete path uses.
                command.ExecuteNonQuery();
            }
        #endregion

        #region Entity Cleansing
        /// <summary>
        /// Changes the identifier.
        /// </summary>
        /// <param name="newIdentifier">New identifier.</param>
        /// <param name="oldIdentifier">Old identifier.</param>
        /// <param name="actUser">The act user.</param>
        public void ChangeIdentifier(string newIdentifier, string oldIdentifier, string actUser)
        {
            // Sends the "amend" action to the shared change procedure, which receives the new and
            // old identifiers.
            this.ChangeEntity(newIdentifier, oldIdentifier, actUser, "amend");
        }

        /// <summary>
        /// Combines the entity.
        /// </summary>
        /// <param name="newIdentifier">New identifier.</param>
        /// <param name="oldIdentifier">Old identifier.</param>
        /// <param name="actUser">The act user.</param>
        public void CombineEntity(string newIdentifier, string oldIdentifier, string actUser)
        {
            // Same path as ChangeIdentifier with the "combine" action; both old and new
            // identifiers go to the procedure.
            this.ChangeEntity(newIdentifier, oldIdentifier, actUser, "combine");
        }

        /// <summary>
        /// Where used search for entity
        /// </summary>
        /// <param name="entityIdentifier">The entity identifier to search</param>
        /// <param name="allEntities">whether to search all entities</param>
        /// <returns>list of matching entity ids.</returns>
        public string[] EntityWhereUsed(string entityIdentifier, bool allEntities)
        {
            // The connection is created outside the try, so a failure to create it is not wrapped.
            IDbConnection conn = SqlManager.CreateConnection(true);
            StoredProcStatement sp = new StoredProcStatement("usp_cm_EntityWhereUsed");
            sp.Parameters.Add(new Parameter("p_cm_client_no", entityIdentifier));
            // allEntities sends "A", otherwise "E".
            sp.Parameters.Add(new Parameter("p_option", allEntities ? "A" : "E"));

            try
            {
                IDbCommand command = sp.Command;
                command.Connection = conn;
                // The procedure returns one comma-separated string as a scalar. A null scalar
                // throws NullReferenceException at ToString, which is caught and wrapped below.
                string results = SqlManager.ExecuteScalar(command).ToString();
                // For example "AB000001W,CD000002W" becomes two IDs. An empty or DBNull result
                // yields an array holding one empty string, not an empty array.
                return results.Split(',');
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to find where entity is used", e);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Amend scale on matters attached to entity
        /// </summary>
        /// <param name="clientNo">client no</param>
        /// <param name="scale">new fee scale</param>
        /// <param name="actUser">user who performs this operation</param>
        public void AmendScaleForMatters(string clientNo, string scale, string actUser)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                // One transaction covers reading the matters and updating each of them, so the
                // scale change applies to all matched matters or none.
                tran = conn.BeginTransaction();
                MatterManager mm = new MatterManager();
                // The matter read is enlisted in the transaction so it shares the same connection
                // as the updates that follow.
                MatterDataSet mds = mm.GetMattersByEntity(clientNo, tran);
                foreach (DataSets.MatterDataSet.MattersRow dr in mds.Matters.Rows)
                {
                    // Only the scale and act user change on each matter row; every other field is
                    // written back as read.
                    dr.cma_scale = scale;
                    dr.cma_act_user = actUser;
                    // Each matter is saved through MatterManager on this transaction; a failure on
                    // any one rolls back all of them.
                    mm.UpdateMatter(dr, actUser, tran);
                }

                // An entity with no matters commits an empty transaction.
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

                throw new ServiceException("Error amending scale on current matters.", e);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Amend the organisation name for the given entities.
        /// </summary>
        /// <param name="entities">Entities to amedn</param>
        /// <param name="organisationName">New organisation name.</param>
        /// <param name="actUser">the act user.</param>
        public void AmendOrganisation(List<string> entities, string organisationName, string actUser)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                // The updates share one transaction, so the new organisation name applies to every
                // listed entity or to none.
                tran = conn.BeginTransaction();
                // A second EntityManager instance does the reads. It holds no state, so it behaves
                // the same as calling this instance.
                EntityManager em = new EntityManager();
                foreach (string entity in entities)
                {
                    // Passing null makes each read open and close its own connection outside the
                    // transaction; only the writes are enlisted.
                    EntityDetailsDataSet ds = em.GetEntityDetails(entity, null);
                    // Entity IDs that return no row are skipped silently.
                    if (ds.Entity.Rows.Count > 0)
                    {
                        // The organisation name is stored in cm_address1.
                        ds.Entity[0].cm_address1 = organisationName;
                        // The full row, including the recomputed short name, is written back
                        // through UpdateEntity with action "Update" inside the shared transaction.
                        this.UpdateEntity("Update", ds.Entity, actUser, tran);
                    }
                }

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

                throw new ServiceException("Error amending organisation name.", e);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Change attributes for entities.
        /// </summary>
        /// <param name="entities">Entities to amend</param>
        /// <param name="type">AttributeChangeType to modify</param>
        /// <param name="attrType">Attribute name</param>
        /// <param name="attrCode">New attribute value</param>
        /// <param name="oldAttrCode">Old attribute value</param>
        /// <param name="actUser">the act user.</param>
        public void ChangeAttributeForEntities(List<string> entities, AttributeChangeType type, string attrType, string attrCode, string oldAttrCode, string actUser)
        {
            IDbTransaction tran = null;
            IDbConnection conn = SqlManager.CreateConnection(true);
            try
            {
                // ReadUncommitted isolation, as in AddEntityDetails.
                tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
                // The enum member's name is sent as the action string, so renaming an
                // AttributeChangeType member changes what the procedure receives.
                string action = type.ToString();
                foreach (string entity in entities)
                {
                    // One call per entity, each with the same attribute type, new code, old code
                    // and user.
                    StoredProcStatement sp = new StoredProcStatement("usp_cm_ChangeAttributes");
                    sp.Parameters.Add(new Parameter("p_action", action));
                    sp.Parameters.Add(new Parameter("p_cl_client_no", entity));
                    sp.Parameters.Add(new Parameter("p_cl_attr_type", attrType));
                    sp.Parameters.Add(new Parameter("p_cl_attr_code", attrCode));
                    sp.Parameters.Add(new Parameter("p_old_cl_attr_code", oldAttrCode));
                    sp.Parameters.Add(new Parameter("p_act_user", actUser));

                    IDbCommand command = sp.Command;
                    command.Transaction = tran;
                    command.Connection = conn;
                    SqlManager.ExecuteNonQuery(command);
                }

                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    // Only SystemException from Rollback is swallowed here, whereas the other
                    // write methods swallow any exception on rollback.
                    tran.Rollback();
                }
                catch (SystemException)
                {
                }

                throw new ServiceException("Error setting attribute for entities", e);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Gets the financial analysis.
        /// </summary>
        /// <param name="entityNo">Client/Entity No</param>
        /// <param name="fromDate">The from date.</param>
        /// <param name="toDate">The to date.</param>
        /// <param name="fromPeriod">From period.</param>
        /// <param name="toPeriod">To period.</param>
        /// <returns>Financial analysis dataset for the entity</returns>
        public FinancialAnalysisDataSet GetFinancialAnalysis(string entityNo, DateTime fromDate, DateTime toDate, int fromPeriod, int toPeriod)
        {
            IDbConnection conn = null;
            FinancialAnalysisDataSet ds = new FinancialAnalysisDataSet();
            try
            {
                // The two date bounds are sent as full DateTime values under the year parameters,
                // together with the two period numbers.
                StoredProcStatement sp = new StoredProcStatement("usp_wtf_ClientFinancialAnalysis");
                sp.Parameters.Add(new Parameter("p_wtf_client", entityNo));
                sp.Parameters.Add(new Parameter("p_from_year", fromDate));
                sp.Parameters.Add(new Parameter("p_from_pno", fromPeriod));
                sp.Parameters.Add(new Parameter("p_to_year", toDate));
                sp.Parameters.Add(new Parameter("p_to_pno", toPeriod));

                // The statement is built inside the try, before the connection is created, so
                // every step is wrapped.
                conn = SqlManager.CreateConnection(true);
                IDbCommand command = sp.Command;
                command.Connection = conn;

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                // Rows fill the FinancialAnalysis table of the typed dataset.
                adapter.Fill(ds.FinancialAnalysis);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to retrieve financial analysis details", e);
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
        /// Cost non chargeable matters
        /// </summary>
        /// <param name="entities">List of client
        /// </param>
        /// <param name="chargeType">Charge type filter (See CostNonChargeableMatterType for valid values)</param>
        /// <param name="from">Date from</param>
        /// <param name="to">Date to</param>
        /// <param name="scale">Scale</param>
        /// <returns>DataSet of CNCM records</returns>
        public CNCMDataSet GetCostNonChargeableMatters(List<string> entities, string chargeType, DateTime from, DateTime to, string scale)
        {
            IDbConnection conn = null;
            CNCMDataSet ds = new CNCMDataSet();
            try
            {
                // One connection is reused for every client in the list and closed once in
                // finally.
                conn = SqlManager.CreateConnection(true);
                // Runs the procedure once per client with the same filters. An empty list returns
                // an empty dataset without calling the database.
                foreach (string client in entities)
                {
                    StoredProcStatement sp = new StoredProcStatement("usp_cm_CostNonChargeableMatters");
                    sp.Parameters.Add(new Parameter("p_client_no", client));
                    sp.Parameters.Add(new Parameter("p_chg_type", chargeType));
                    sp.Parameters.Add(new Parameter("p_date_from", from));
                    sp.Parameters.Add(new Parameter("p_date_to", to));
                    sp.Parameters.Add(new Parameter("p_scale", scale));
                    IDbCommand command = sp.Command;
                    command.Connection = conn;

                    DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                    // Each Fill adds rows to the same CNCM table, so results for all clients
                    // accumulate. If the table defines a primary key, a later row with the same
                    // key replaces the earlier one rather than adding a duplicate.
                    adapter.Fill(ds.CNCM);
                }
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to calculate non chargeable matters", e);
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
        /// Gets the print details.
        /// </summary>
        /// <param name="entityList">Client/Entity List</param>
        /// <returns>Forms dataset for the entities.</returns>
        public FormsDataSet GetPrintDetails(string entityList)
        {
            IDbConnection conn = null;
            FormsDataSet ds = new FormsDataSet();
            try
            {
                // The entity list goes as one string, like the label lookup, and the output fills
                // the FormData table.
                StoredProcStatement sp = new StoredProcStatement("usp_cm_PrintEntity");
                sp.Parameters.Add(new Parameter("p_list", entityList));
                conn = SqlManager.CreateConnection(true);
                IDbCommand command = sp.Command;
                command.Connection = conn;

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                adapter.Fill(ds.FormData);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Entity Print Details", e);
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
        /// Resolve the entity no 
        /// </summary>
        /// <param name="entityNo">Client no</param>
        /// <returns>Entity id as int.</returns>
        public int ResolveEntityNo(string entityNo)
        {
            // The connection is created outside the try, and finally closes it unconditionally.
            IDbConnection conn = SqlManager.CreateConnection(true);
            int entityId = 0;
            try
            {
                StoredProcStatement sp = new StoredProcStatement("usp_cm_ResolveEntityNo");
                sp.Parameters.Add(new Parameter("p_cm_client_no", entityNo));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                // The scalar result is checked rather than cast directly.
                object result = SqlManager.ExecuteScalar(cmd);
                // Only a boxed int is accepted. null, DBNull or another numeric type such as long
                // or decimal leaves the result at 0, so callers cannot tell "not found" from a
                // wrong result type.
                if (result is int)
                {
                    entityId = (int)result;
                }
            }
            catch (SystemException e)
            {
                throw new ServiceException("Resolve Entity No for Entity", e);
            }
            finally
            { 
                // Close runs even if the procedure failed.
                conn.Close();
            }

            return entityId;
        }

        /// <summary>
        /// Resolve File no for the client (FINAL ENTITIES ONLY)
        /// </summary>
        /// <param name="fileNo">The file no</param>
        /// <returns>The client number</returns>
        public string ResolveFileNo(int fileNo)
        {
            // Created outside the try; finally always closes it.
            IDbConnection conn = SqlManager.CreateConnection(true);

            try
            {
                string entityNo = string.Empty;
                StoredProcStatement sp = new StoredProcStatement("usp_cm_ResolveFileNo");
                sp.Parameters.Add(new Parameter("p_cm_file_no", fileNo));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                
                // A null scalar leaves the empty string. DBNull.ToString also gives an empty
                // string, so callers see "" for no match in both cases.
                object result = SqlManager.ExecuteScalar(cmd);
                // Any non-null result is converted with ToString, whatever its database type.
                if (result != null)
                {
                    entityNo = result.ToString();
                }

                return entityNo;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Resolve File No for Entity", e);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Gets the salutations.
        /// </summary>
        /// <param name="type">The salutation type.</param>
        /// <param name="entity">The entity.</param>
        /// <returns>Entity salutations</returns>
        public EntitySalutationsDataSet.EntitySalutationsDataTable GetSalutations(string type, string entity)
        {
            IDbConnection conn = null;
            // Fills a standalone typed table rather than a whole dataset and returns that table.
            EntitySalutationsDataSet.EntitySalutationsDataTable dtSalutations = new EntitySalutationsDataSet.EntitySalutationsDataTable();
            try
            {
                StoredProcStatement sp = new StoredProcStatement("srven_salutation");
                sp.Parameters.Add(new Parameter("p_type", type));
                sp.Parameters.Add(new Parameter("p_entity", entity));
                conn = SqlManager.CreateConnection(true);
                IDbCommand command = sp.Command;
                command.Connection = conn;

                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                // Only the first result set is loaded into the salutations table.
                adapter.Fill(dtSalutations);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Get Salutations", e);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return dtSalutations;
        }

        #region PrivateMethods
        /// <summary>
        /// Change entity
        /// </summary>
        /// <param name="newIdentifier">The new identifier.</param>
        /// <param name="oldIdentifier">The old identifier.</param>
        /// <param name="actUser">The act user.</param>
        /// <param name="action">The action.</param>
        private void ChangeEntity(string newIdentifier, string oldIdentifier, string actUser, string action)
        {
            // The connection is created outside the try; no transaction is opened, so the
            // procedure runs under its own control.
            IDbConnection conn = SqlManager.CreateConnection(true);

            try 
            { 
                // Both the amend and combine operations go through this one procedure call.
                StoredProcStatement sp = new StoredProcStatement("usp_cm_ChangeEntity");
                sp.Parameters.Add(new Parameter("w_new_entity", newIdentifier));
                sp.Parameters.Add(new Parameter("w_old_client_no", oldIdentifier));
                // The action string, "amend" or "combine", selects the behaviour inside the
                // procedure.
                sp.Parameters.Add(new Parameter("w_action", action));
                sp.Parameters.Add(new Parameter("w_login_user", actUser));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                // Returns nothing. Success is signalled only by the absence of an exception.
                SqlManager.ExecuteNonQuery(cmd);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Error changing entity identifier", e);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }
        #endregion
        #endregion

        #region Entity Control
        #region Search Methods

        /// <summary>
        /// Execute Search
        /// </summary>
        /// <param name="sp">The statement</param>
        /// <returns>The data returned from the store procedure. E.g search results</returns>
        private EntityControlDataSet ExecuteControlSearch(StoredProcStatement sp)
        {
            // Shared by the control searches. It mirrors ExecuteSearch but fills the EntityControl
            // table.
            EntityControlDataSet ds = new EntityControlDataSet();
            IDbConnection conn = null;
            try
            {
                conn = SqlManager.CreateConnection(true);
                IDbCommand command = sp.Command;
                command.Connection = conn;
                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                // Only the first result set is mapped, into EntityControl.
                adapter.Fill(ds.EntityControl);
            }
            catch (SystemException e)
            {
                // Catches only SystemException, unlike ExecuteSearch, which wraps every Exception.
                throw new ServiceException("Entity Search Error", e);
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
        /// Search by and entity ID.
        /// </summary>
        /// <param name="entityID">The Entity ID.</param>
        /// <returns>Entity Search DataSet</returns>
        public EntityControlDataSet SearchControlByEntityID(string entityID)
        {
            // Sends the client number under p_cmc_client_no and routes through
            // ExecuteControlSearch.
            StoredProcStatement sp = new StoredProcStatement("usp_cm_cmc_SearchByEntityId");
            sp.Parameters.Add(new Parameter("p_cmc_client_no", entityID));

            return this.ExecuteControlSearch(sp);
        }
        #endregion

        /// <summary>
        /// Delete matter party entity ['PERMANENT']
        /// </summary>
        /// <param name="entityDT">Client Datatable</param>
        /// <param name="userID">User Id</param>
        public void DeleteMatterPartyEntity(EntityCleansingDataSet.EntityDataTable entityDT, string userID)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                // One transaction covers every row, so all listed matter-party entities are
                // removed or none are.
                tran = conn.BeginTransaction();
                foreach (EntityCleansingDataSet.EntityRow dr in entityDT)
                {
                    // For each row the matter-party link is removed first by wt_id, and then the
                    // entity itself is deleted, both inside the same transaction.
                    StoredProcStatement sp = new StoredProcStatement("usp_en_cm_DeleteMatterParty");
                    sp.Parameters.Add(new Parameter("p_entity_id", dr.wt_id));
                    IDbCommand command = sp.Command;
                    command.Transaction = tran;
                    command.Connection = conn;
                    SqlManager.ExecuteNonQuery(command);

                    // Builds a one-row delete dataset from the row's cm_id and cm_act_date and the
                    // acting user, so the row must carry the entity's current act date.
                    DeleteDataSet dds = GeneralManager.GetDeleteDataSet(dr.cm_id, dr.cm_act_date, userID);
                    // Reuses the private per-row delete on the same transaction, so a failure on
                    // any entity rolls back the matter-party removals made for earlier rows.
                    this.DeleteEntity(dds, tran);
                }


                // An empty table commits without any database changes.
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

                throw new ServiceException("Unable to delete matter party entity", e);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Unused entities
        /// </summary>
        /// <param name="maxRecords">The max records.</param>
        /// <returns>Dataset</returns>
        public EntityCleansingDataSet.EntityDataTable GetUnusedEntities(int maxRecords)
        {
            EntityCleansingDataSet.EntityDataTable dt = new EntityCleansingDataSet.EntityDataTable();
            IDbConnection conn = null;
            try
            {
                // Builds the statement inside the try, so every step is wrapped.
                StoredProcStatement sp = new StoredProcStatement("usp_en_cm_GetUnused");
                sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
                IDbCommand command = sp.Command;
                conn = SqlManager.CreateConnection(true);
                command.Connection = conn;
                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                adapter.Fill(dt);
                // Marks every returned row with the action "Delete" so it arrives ready for the
                // cleansing flow.
                foreach (EntityCleansingDataSet.EntityRow dr in dt)
                {
                    dr.wt_action = "Delete";
                }

                // AcceptChanges sets the rows to Unchanged, so the pre-filled action is not
                // reported as a user edit by GetChanges or RowState.
                dt.AcceptChanges();
            }
            catch (Exception ex)
            {
                // Catches every Exception, unlike most of the other readers, which catch
                // SystemException.
                throw new ServiceException("Unused entities search error", ex);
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
        /// Duplicate Entities
        /// </summary>
        /// <param name="useSoundex">if set to <c>true</c> [use soundex].</param>
        /// <param name="matchFirstInitial">if set to <c>true</c> [match first initial].</param>
        /// <param name="maxRecords">The max records.</param>
        /// <param name="strengthOfMatch">The strength of match.</param>
        /// <returns>Entity Cleansing DataSet</returns>
        public EntityCleansingDataSet.EntityDataTable GetDuplicateEntities(bool useSoundex, bool matchFirstInitial, int maxRecords, int strengthOfMatch)
        {
            // The connection is created outside the try; finally closes it only if it is still
            // open.
            IDbConnection conn = SqlManager.CreateConnection(true);
            EntityCleansingDataSet.EntityDataTable dt = new EntityCleansingDataSet.EntityDataTable();
            try
            {
                StoredProcStatement sp = new StoredProcStatement("usp_en_cm_GetDuplicates");
                // Both bools are converted to "Y" or "N"; strengthOfMatch and maxRecords go
                // through as integers.
                sp.Parameters.Add(new Parameter("p_soundex", useSoundex ? "Y" : "N"));
                sp.Parameters.Add(new Parameter("p_match_initials", matchFirstInitial ? "Y" : "N"));
                sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
                sp.Parameters.Add(new Parameter("p_strength_of_match", strengthOfMatch));
                IDbCommand command = sp.Command;
                command.Connection = conn;
                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                adapter.Fill(dt);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Duplicate entities search error", e);
            }
            finally
            {
                // The null check cannot fail here because the connection was assigned before the
                // try; only the open-state test matters.
                if (conn != null)
                {
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Get potential duplicate entities
        /// </summary>
        /// <param name="maxRecords">maxim number of data to be fetched</param>
        /// <param name="strengthOfMatch">strengthOfMatch</param>
        /// <param name="surname">surname</param>
        /// <param name="firstName">first name</param>
        /// <param name="type">entity type</param>
        /// <param name="streetName1">street name</param>
        /// <param name="postCode">post code</param>
        /// <param name="entityId">entity id</param>
        /// <returns>List of entities</returns>
        public EntityCleansingDataSet.EntityDataTable GetDuplicateEntitiesForAdd(int maxRecords, int strengthOfMatch, string surname, string firstName, string type, string streetName1, string postCode, int entityId)
        {
            // Sends the candidate entity's name, type, street and postcode so the procedure can
            // look for likely duplicates before an add.
            IDbConnection conn = SqlManager.CreateConnection(true);
            EntityCleansingDataSet.EntityDataTable dt = new EntityCleansingDataSet.EntityDataTable();
            try
            {
                StoredProcStatement sp = new StoredProcStatement("usp_en_cm_GetDuplicatesForAdd");
                sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
                sp.Parameters.Add(new Parameter("p_strength_of_match", strengthOfMatch));
                sp.Parameters.Add(new Parameter("p_surname", surname));
                sp.Parameters.Add(new Parameter("p_firstname", firstName));
                sp.Parameters.Add(new Parameter("p_type", type));
                sp.Parameters.Add(new Parameter("p_streetName1", streetName1));
                sp.Parameters.Add(new Parameter("p_postcode", postCode));
                // The existing entity ID is sent as well, so the procedure can use it when
                // comparing against stored entities.
                sp.Parameters.Add(new Parameter("p_existing_entity_id", entityId));
                IDbCommand command = sp.Command;
                command.Connection = conn;
                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                adapter.Fill(dt);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Duplicate entities for add search error", e);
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

            return dt;
        }

        /// <summary>
        /// Closed matter party entities.
        /// </summary>
        /// <param name="maxRecords">The max records.</param>
        /// <returns>Entity Cleansing DataSet</returns>
        public EntityCleansingDataSet.EntityDataTable GetClosedMatterPartyEntities(int maxRecords)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            EntityCleansingDataSet.EntityDataTable dt = new EntityCleansingDataSet.EntityDataTable();
            try
            {
                // Fetches entities tied to closed matters, capped at maxRecords.
                StoredProcStatement sp = new StoredProcStatement("usp_en_cm_ClosedMatterParty");
                sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
                IDbCommand command = sp.Command;
                command.Connection = conn;
                DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
                adapter.Fill(dt);
                // Pre-marks each row for deletion, just like the unused-entities search.
                foreach (EntityCleansingDataSet.EntityRow dr in dt)
                {
                    dr.wt_action = "Delete";
                }

                // Accepting changes makes the "Delete" marker part of the row's original state,
                // not a pending edit.
                dt.AcceptChanges();
            }
            catch (SystemException e)
            {
                throw new ServiceException("Closed matter party entities search error", e);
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

            return dt;
        }
        #endregion


        /// <summary>
        /// Title: Save Entit photo. If the entity does not have a photo a new one is added.
        /// </summary>
        /// <param name="entityNo">The C/Entity No.</param>
        /// <param name="imageBlob">New binary data to upload.</param>
        /// <param name="user">The originating user.</param>
        /// <returns>Returns the image serial number or -1 if the image was not stored.</returns>
        public int SavePhoto(string entityNo, object imageBlob, string user)
        {
            // Starts at -1 and returns that value unless the procedure sets an int output ID.
            int result = -1;
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_cm_ci_SavePhoto");
                sp.Parameters.Add(new Parameter("p_client_no", entityNo));
                sp.Parameters.Add(new Parameter("p_user", user));
                // Binary with size -1 lets the image parameter carry data of unlimited length.
                sp.Parameters.Add(new Parameter("p_image", imageBlob, ParameterDirection.Input, DbType.Binary, -1));
                // Declares the output parameter that receives the saved image's ID. Its initial
                // value is DBNull.
                sp.Parameters.Add(new Parameter("p_ci_id", DBNull.Value, ParameterDirection.Output, DbType.Int32));

                IDbCommand dbCommand = sp.Command;
                dbCommand.Connection = conn;

                SqlManager.ExecuteNonQuery(dbCommand);

                // Reads the output back by name with an @ prefix, so this lookup depends on that
                // exact parameter name being present in the command.
                SqlParameter saveResult = dbCommand.Parameters["@p_ci_id"] as SqlParameter;
                // A DBNull or non-int output leaves the result at -1.
                if (saveResult.Value is int)
                { 
                    result = (int)saveResult.Value; 
                }
            }
            catch (SystemException systemEx)
            {
                throw new ServiceException("Failed to save photo", systemEx);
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
        /// Fetch the binary data for an entity.
        /// </summary>
        /// <param name="entityId">The client/entity no.</param>
        /// <returns>Returns the binary image or NULL.</returns>
        public byte[] FetchPhoto(string entityId)
        {
            // Uses inline SQL rather than a procedure and returns the raw bytes.
            byte[] dbValue = null;
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                IDbCommand dbCommand = conn.CreateCommand();
                // If several images exist for one client, ExecuteScalar returns only the first
                // column of the first row.
                dbCommand.CommandText = "select ci_image from client_image where ci_client_no = @p_ci_client_no";
                dbCommand.Parameters.Add(new SqlParameter("p_ci_client_no", entityId));

                // No row gives null, and a DBNull value also gives null through the as cast, so
                // callers check for null in both cases.
                dbValue = SqlManager.ExecuteScalar(dbCommand) as byte[];
            }
            catch (SystemException systemEx)
            {
                throw new ServiceException("Failed to fetch photo", systemEx);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return dbValue;
        }

        /// <summary>
        /// Validate given NZ bank no.
        /// </summary>
        /// <param name="nzBankNo">NZ bank no.</param>
        /// <returns>Returns whether given NZ bank no is valid or not.</returns>
        public bool IsNzBankNo(string nzBankNo)
        {
            // Validation is done by a scalar SQL function, so each check costs one database round
            // trip.
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                // The command comes from SqlManager and is attached to the connection only after
                // its text and parameter are set.
                IDbCommand dbCommand = SqlManager.CreateDBCommand();
                dbCommand.CommandText = "select dbo.fn_nz_bank_no(@p_bankNumber)";
                // The parameter is typed as NVarChar(100), so a longer input can be truncated to
                // 100 characters.
                dbCommand.Parameters.Add(new SqlParameter("@p_bankNumber", SqlDbType.NVarChar, 100)
                {
                    Value = nzBankNo
                });
                dbCommand.Connection = conn;
                dbCommand.CommandType = CommandType.Text;

                // Only an exact "Y" counts as valid. A null result, "N", a lower-case "y" or any
                // other text returns false.
                return dbCommand.ExecuteScalar()?.ToString() == "Y";
            }
            catch (SystemException systemEx)
            {
                throw new ServiceException("Failed to verify NZ Bank No.", systemEx);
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
    }
}
