/*
 * Reads and writes, mostly through stored procedures, the setup and per-matter data of a
 * template-driven task system: work attribute definitions, matter attribute values, matter events
 * and their tasks, checklists, system variables and HotDocs variables. Most public methods open
 * their own connection; most writes begin a transaction, hand it to an internal overload of the
 * same name that does the per-row work, then commit, or roll back and wrap the SystemException in
 * a ServiceException. The internal overloads take an existing transaction so several steps can
 * share one, as DeleteMatterEvent and UpdateAttributeValues do. Update overloads send only Added
 * or Modified DataSet rows, as action "Add" or "Modify". Attribute searches are built as SQL text
 * from an XML filter by a recursive builder, and EvaluateString fills bracketed variable names in
 * text from attribute values or srvsys_getdata. The class derives from MarshalByRefObject, so
 * instances can be used through a remoting proxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using SolriVex.Common;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Clauses;
using SolriVex.Sql.Tokens;
using SolriVex.PracticeManagement.ApplicationService.Matter;
using SolriVex.PracticeManagement.ApplicationService.Party;
using SolriVex.Models;
using SolriVex.Models.Attribute;
using SolriVex.PracticeManagement.ApplicationService.General;

namespace SolriVex.PracticeManagement.ApplicationService.TaskManagement
{
    /// <summary>
    /// Contains classes responsible for creation, retrieval and updating of Work Attributes, Matter Attribute Values
    /// and checklists table.
    /// Remarks: In some classes, the characters "*" will include inactive records in the retrieved data.
    /// </summary>
    public class
        TaskManagementManager : MarshalByRefObject
    {
        /// <summary>
        /// Chooses the SQL shape the attribute filter builders emit. Attribute gives bare
        /// conditions on rows of VMatter_Att_Values, joined by OR. Matter and NewClientEnquiry wrap
        /// each condition in an EXISTS subquery over matter_att_values, tied to the outer row by
        /// cma_matter with file indicator 'M' or by nce_enq_no with 'Q'.
        /// </summary>
        public enum ResultsType
        {
            /// <summary>
            /// Only in this mode does an AttributeUnit's SearchBy="WorkType" switch the subquery to
            /// filter on cma_work_typ instead of joining work_attribute on the unit's template.
            /// </summary>
            Matter,
            /// <summary>
            /// Uses file indicator 'Q' and correlates on nce_enq_no, which the enclosing query must
            /// supply.
            /// </summary>
            NewClientEnquiry,
            /// <summary>
            /// Used by GenerateSqlAttributeSearchByFiles; in this mode the builders never read the
            /// Gate attribute and always join two operands with OR.
            /// </summary>
            Attribute
        }

        /// <summary>
        /// Binds the command to the given transaction and to that transaction's connection before
        /// running it, so the statement takes part in the caller's unit of work and is undone by
        /// its rollback. Most internal write overloads route their stored procedure calls through
        /// here; a few repeat the same two assignments inline.
        /// </summary>
        internal void Execute(IDbCommand command, IDbTransaction tran)
        {
            command.Transaction = tran;
            command.Connection = tran.Connection;
            SqlManager.ExecuteNonQuery(command);
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' literal in generated SQL:
        /// it's becomes it''s. Null comes back as null, which string.Format then renders as empty
        /// text.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Maps the element's Gate attribute to the keyword joining two operands. Surrounding
        /// spaces are trimmed and case is ignored, so " or " gives OR; any other text throws
        /// FormatException, so only AND or OR ever reaches the WHERE clause.
        /// </summary>
        private static string GateOperator(XElement xEle)
        {
            string gate = xEle.Attribute("Gate").Value.Trim();
            if (string.Equals(gate, "AND", StringComparison.OrdinalIgnoreCase)) return "AND";
            if (string.Equals(gate, "OR", StringComparison.OrdinalIgnoreCase)) return "OR";
            throw new FormatException("Unexpected xml schema");
        }

        #region Miscellaneous functions

        /// <summary>
        /// Key value 'ENTITY_TEMPLATE' found in setup_zsys_all table denotes the client template being used
        /// when setting up the HotDocs system.
        /// A client template is identified with a work type code of 'C'.
        /// </summary>

        #region Work Attributes

        /// <summary>
        /// Gets the transaction item on which a checklist is generated.
        /// If the same event is used on different categories of work within a template, a work type
        /// is used to help differentiate the events and tasks.
        /// Work type corresponds to the work category.
        /// Eg EVENT RE - LODGE MORTGAGE RE - EXECMORT corresponds to the:
        /// - EVENT code = RE
        /// - TASK code =  EXECMORT
        /// - WORKTYPE code = RE
        /// - TEMPLATE = LDRE (Real Estate - Leodge Mortgage Matter)
        /// Note: Only 1 template can be allocated to a matter 1, but a matter may have several work types
        /// </summary>
        /// <returns></returns>
        public string GetTemplate(string fileInd, int fileNo)
        {
            // Returns the first column of the first row from srvsys_get_mtm_template for the file;
            // a database NULL there comes back as an empty string through DBNull.ToString.
            var myConnection = SqlManager.CreateConnection(true);
            try
            {
                var stmt = new StoredProcStatement("srvsys_get_mtm_template");
                stmt.Parameters.Add(new Parameter("p_file_ind", fileInd));
                stmt.Parameters.Add(new Parameter("p_file_no", fileNo));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                return SqlManager.ExecuteScalar(cmd).ToString();
            }
            catch (SystemException e)
            {
                // Only SystemException is caught and wrapped; other exception types pass through
                // unchanged, and the finally block still closes the connection in both cases.
                throw new ServiceException("Get Template Error", e);
            }
            finally
            {
                // The connection is closed only if it is still open. The same close-in-finally
                // pattern recurs throughout the class, some methods testing State and others
                // testing for null.
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }
        }

        public string GetVariableTemplate(string fileInd, int fileNo)
        {
            // Same call shape as GetTemplate, against srvsys_get_mtm_variable_template.
            // GetAttributesAvailableForMatters uses this result, with file indicator 'M', as the
            // template whose work attributes a matter can hold.
            var myConnection = SqlManager.CreateConnection(true);
            try
            {
                var stmt = new StoredProcStatement("srvsys_get_mtm_variable_template");
                stmt.Parameters.Add(new Parameter("p_file_ind", fileInd));
                stmt.Parameters.Add(new Parameter("p_file_no", fileNo));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                return SqlManager.ExecuteScalar(cmd).ToString();
            }
            catch (SystemException e)
            {
                throw new ServiceException("Get Variable Template Error", e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }
        }

        public string GetTemplateType(string template)
        {
            var myConnection = SqlManager.CreateConnection(true);
            try
            {
                var stmt = new StoredProcStatement("srvsys_get_mtm_template_type");
                stmt.Parameters.Add(new Parameter("p_template", template));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                object result = SqlManager.ExecuteScalar(cmd);
                // ExecuteScalar gives null when the procedure returns no rows; that case and a
                // database NULL (DBNull.ToString is empty) both yield an empty string.
                string str = (result == null) ? string.Empty : result.ToString();
                return str;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Get Template Type Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
        }

        public string GetEntityTemplate()
        {
            // Looks up the template registered for file type 'C'; GetAttributeVariableValue
            // compares work attribute templates against the result. The third argument to
            // SqlHelper is the error text used for a failure.
            var parameters = new Dictionary<string, object>() { { "p_file_type", "C" } };

            return SqlHelper.ExecuteScalar<string>("srvsys_get_entity_template", parameters, "Get Entity Template Error");
        }

        /// <summary>
        /// Retrieves the work attributes record with a given id.
        /// </summary>
        /// <returns></returns>
        public WorkAttributeDataSet GetNewWorkAttributeRecord(string template, string user)
        {
            try
            {
                // Builds an unsaved row with caf_ID -1 and neutral defaults: not mandatory, prompt
                // 'F', visible 'Y', amount 0 and no initial date. Because the row is added to its
                // table it is in the Added state, so handing the returned dataset to
                // UpdateWorkAttributes sends it with action "Add". Nothing is read from or written
                // to the database here.
                WorkAttributeDataSet.Work_AttributeRow dr = null;
                WorkAttributeDataSet ds = new WorkAttributeDataSet();
                dr = ds.Work_Attribute.NewWork_AttributeRow();

                dr.caf_ID = -1;
                dr.caf_work_type = template;
                dr.caf_field_id = "";
                dr.caf_desc = "";
                dr.caf_data_type = "";
                dr.caf_mandatory = "N";
                dr.caf_act_date = DateTime.Now;
                dr.caf_act_user = user;
                dr.caf_help_text = "";
                dr.caf_party = "";
                dr.caf_init_value = "";
                dr.caf_init_amount = 0.00M;
                // Set through the typed null setter because a DateTime column cannot hold null;
                // UpdateWorkAttributes checks Iscaf_init_dateNull and sends DBNull for it.
                dr.Setcaf_init_dateNull();
                dr.caf_init_entity = "";
                dr.caf_dec_places = 0;
                dr.caf_condition = "";
                dr.caf_action = "";
                dr.caf_prompt = "F";
                dr.caf_visible = "Y";
                dr.caf_par_code = "";

                // A row only created by NewWork_AttributeRow stays detached and does not appear in
                // the table's Rows, so it would never be sent.
                ds.Work_Attribute.Rows.Add(dr);

                return ds;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Create Work_Attribute record error", e);
            }
        }
        /// <summary>
        /// Returns all active work attributes ie where caf_active_ind  in ('Y','A')
        /// If includeZZZZTemplate is true, search both ZZZZ and the passed template
        /// If includeCtypeTemplate is true, search both the CType Template and the passed template
        /// 
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public WorkAttributeDataSet LoadWorkAttributes(string template, Boolean includeZZZZTemplate, Boolean includeCtypeTemplate)
        {
            // Fills only the Work_Attribute table of a fresh dataset. The two booleans become 'Y'
            // or 'N' string arguments, the same form the other Y/N flags in this class take.
            var myConnection = SqlManager.CreateConnection(true);
            var ds = new WorkAttributeDataSet();
            try
            {
                var stmt = new StoredProcStatement("usp_ma_caf_GetByTemplate");
                stmt.Parameters.Add(new Parameter("p_template", template));
                stmt.Parameters.Add(new Parameter("p_include_zzzz", includeZZZZTemplate ? "Y" : "N"));
                stmt.Parameters.Add(new Parameter("p_include_c", includeCtypeTemplate ? "Y" : "N"));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Work_Attribute);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Load Work Attribute Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }
        /// <summary>
        /// usp_ma_caf_GetWorkAttribute
        /// Retrieves by candidateFieldID all available rows where caf_active_ind in ('Y','A')
        /// </summary>
        /// <param name="candidateFieldID">candidateFieldID</param>
        /// <returns>All available rows where caf_active_ind in ('Y','A')</returns>
        public WorkAttributeDataSet LoadWorkAttribute(string candidateFieldID)
        {
            // Matches on field id alone, so a name defined under several templates returns several
            // rows; GetAttributeDtails and GetAttributeVariableValue both narrow the result by
            // caf_work_type.
            var myConnection = SqlManager.CreateConnection(true);
            var ds = new WorkAttributeDataSet();
            try
            {
                var stmt = new StoredProcStatement("usp_ma_caf_GetWorkAttribute");

                stmt.Parameters.Add(new Parameter("p_caf_field_id", candidateFieldID));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Work_Attribute);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Get Work Attribute Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }

        public WorkAttributeDataSet GetWorkAttribute(int id)
        {
            // Returns an empty Work_Attribute table, not an error, when the procedure returns no
            // row for that id.
            var myConnection = SqlManager.CreateConnection(true);
            var ds = new WorkAttributeDataSet();
            try
            {
                var stmt = new StoredProcStatement("usp_ma_caf_GetWorkAttributeById");

                stmt.Parameters.Add(new Parameter("p_caf_id", id));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Work_Attribute);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Get Work Attribute Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }

        public WorkAttributeDataSet GetWorkAttribute(string template, string name)
        {
            // Narrows the name lookup to one template, unlike LoadWorkAttribute which searches by
            // name across all templates.
            var myConnection = SqlManager.CreateConnection(true);
            var ds = new WorkAttributeDataSet();
            try
            {
                var stmt = new StoredProcStatement("usp_ma_caf_GetByTemplateAndName");

                stmt.Parameters.Add(new Parameter("p_caf_work_type", template));
                stmt.Parameters.Add(new Parameter("p_caf_field_id", name));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Work_Attribute);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Get Work Attribute Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }

        public List<WorkAttribute> GetAttributeDtails(IEnumerable<string> attributeNames)
        {
            // Makes one LoadWorkAttribute round trip per name and returns entries, in input order,
            // only for names with at least one definition; names with none are dropped without
            // error.
            var workAttributes = new List<WorkAttribute>();

            foreach (string name in attributeNames)
            {
                var workAttrResult = LoadWorkAttribute(name);

                if (workAttrResult.Work_Attribute.Rows.Count != 0)
                {
                    // With exactly one definition it is used whatever its template; with several,
                    // the first whose caf_work_type is not ZZZZ is taken. For example, Price
                    // defined under ZZZZ and under LDRE yields the LDRE row.
                    WorkAttributeDataSet.Work_AttributeRow drWorkAttribute =
                        workAttrResult.Work_Attribute.Rows.Count == 1 ?
                        (WorkAttributeDataSet.Work_AttributeRow)workAttrResult.Work_Attribute.Rows[0] :
                        (WorkAttributeDataSet.Work_AttributeRow)workAttrResult.Work_Attribute.Select("caf_work_type <> 'ZZZZ'").FirstOrDefault();

                    workAttributes.Add(new WorkAttribute()
                    {
                        AttributeName = name,
                        AttributeId = drWorkAttribute.caf_ID,
                        Description = drWorkAttribute.caf_desc,
                        DataType = drWorkAttribute.caf_data_type,
                        InitialValue = drWorkAttribute.caf_init_value,
                        DecimalPlaces = drWorkAttribute.caf_dec_places,
                        VariablePrompt = drWorkAttribute.caf_prompt,
                        ParCode = drWorkAttribute.caf_par_code
                    });
                }
            }

            return workAttributes;
        }

        public WorkAttributeDataSet.Work_AttributeDataTable GetWorkAttributesByMatterWorkType(string workType)
        {
            // The work type is the only filter; SqlHelper fills and returns a typed Work_Attribute
            // table directly, without a surrounding dataset.
            var parameters = new Dictionary<string, object>() { { "p_work_Type", workType } };

            return SqlHelper.FillDataTable<WorkAttributeDataSet.Work_AttributeDataTable>("usp_ma_caf_GetByMatterWorkType", parameters, "Unable to retrieve work attributes by work type");
        }

        /// <summary>
        /// Updates or adds work attributes.
        /// User must login to the system first before calling this function.
        /// </summary>
        /// <param name="dsWorkAttribute">Reference to the work attributes dataset instance containing the work attributes information to be updated or added.</param>
        /// <returns>void</returns>
        public void UpdateWorkAttributes(WorkAttributeDataSet dsWorkAttribute)
        {
            // Runs all changed rows in one transaction, so either every Added or Modified row
            // reaches gsp_ma_caf_Update or none does.
            var myConnection = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = myConnection.BeginTransaction();
                this.UpdateWorkAttributes(dsWorkAttribute, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    // Errors from Rollback are swallowed, including when no transaction was ever
                    // begun, so the exception wrapped and rethrown is the original one.
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Unable to update work attribute", e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }
        }
        internal void UpdateWorkAttributes(WorkAttributeDataSet dsWorkAttribute, IDbTransaction tran)
        {
            // A null table means nothing to send; the method returns without touching the
            // transaction.
            if (dsWorkAttribute.Work_Attribute == null)
                return;

            foreach (WorkAttributeDataSet.Work_AttributeRow row in dsWorkAttribute.Work_Attribute.Rows)
            {
                string action = "";
                // Only Added and Modified rows are sent; Unchanged and Deleted rows are skipped by
                // the continue, so removals must go through DeleteWorkAttribute instead.
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        action = "Add";
                        // Added rows get a fresh activity timestamp before sending; modified rows
                        // keep the caf_act_date they were loaded with, and the procedure receives
                        // that value.
                        row.caf_act_date = DateTime.Now;
                        break;
                    case DataRowState.Modified:
                        action = "Modify";
                        break;
                    default:
                        continue;
                }

                // Every column is sent for both actions and the procedure acts on p_action. No
                // AcceptChanges call follows, so the caller's rows keep their Added or Modified
                // state after commit.
                var stmt = new StoredProcStatement("gsp_ma_caf_Update");
                stmt.Parameters.Add(new Parameter("p_action", action));
                stmt.Parameters.Add(new Parameter("p_caf_ID", row.caf_ID));
                stmt.Parameters.Add(new Parameter("p_caf_work_type", row.caf_work_type));
                stmt.Parameters.Add(new Parameter("p_caf_field_id", row.caf_field_id));
                stmt.Parameters.Add(new Parameter("p_caf_desc", row.caf_desc));
                stmt.Parameters.Add(new Parameter("p_caf_data_type", row.caf_data_type));
                stmt.Parameters.Add(new Parameter("p_caf_mandatory", row.caf_mandatory));
                stmt.Parameters.Add(new Parameter("p_caf_act_date", row.caf_act_date));
                stmt.Parameters.Add(new Parameter("p_caf_act_user", row.caf_act_user));
                stmt.Parameters.Add(new Parameter("p_caf_help_text", row.caf_help_text));
                // caf_party and caf_init_date are the only columns checked for null in this
                // method; when null they reach the procedure as DBNull.
                stmt.Parameters.Add(new Parameter("p_caf_party", !row.Iscaf_partyNull() ? row.caf_party : (object)DBNull.Value));
                stmt.Parameters.Add(new Parameter("p_caf_par_code", row.caf_par_code));
                stmt.Parameters.Add(new Parameter("p_caf_condition", row.caf_condition));
                stmt.Parameters.Add(new Parameter("p_caf_action", row.caf_action));
                stmt.Parameters.Add(new Parameter("p_caf_prompt", row.caf_prompt));
                stmt.Parameters.Add(new Parameter("p_caf_dec_places", row.caf_dec_places));
                stmt.Parameters.Add(new Parameter("p_caf_init_value", row.caf_init_value));
                stmt.Parameters.Add(new Parameter("p_caf_init_amount", row.caf_init_amount));
                if (row.Iscaf_init_dateNull())
                {
                    stmt.Parameters.Add(new Parameter("p_caf_init_date", DBNull.Value));
                }
                else
                {
                    stmt.Parameters.Add(new Parameter("p_caf_init_date", row.caf_init_date));
                }
                stmt.Parameters.Add(new Parameter("p_caf_init_entity", row.caf_init_entity));
                stmt.Parameters.Add(new Parameter("p_caf_visible", row.caf_visible));

                //Since this function Allows users to add Templates by themselves, operator rights are not applicable.
                this.Execute(stmt.Command, tran);
            }
        }

        public void DeleteWorkAttribute(DeleteDataSet dds)
        {
            // Deletes every row of the DeleteDataSet inside one transaction; a failure on any id
            // undoes the ones already deleted.
            var myConnection = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = myConnection.BeginTransaction();
                this.DeleteWorkAttribute(dds, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Unable to delete work attribute", e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }
        }
        internal void DeleteWorkAttribute(DeleteDataSet dds, IDbTransaction tran)
        {
            // Each DeleteRow carries the id plus the acting user and activity date, all passed to
            // gsp_ma_caf_Delete with action "Delete".
            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                var stmt = new StoredProcStatement("gsp_ma_caf_Delete");
                stmt.Parameters.Add(new Parameter("p_action", "Delete"));
                stmt.Parameters.Add(new Parameter("p_caf_act_date", row.act_date));
                stmt.Parameters.Add(new Parameter("p_caf_act_user", row.act_user));
                stmt.Parameters.Add(new Parameter("p_caf_id ", row.id));

                this.Execute(stmt.Command, tran);
            }
        }
        #endregion

        #region Search matters based on Matter Attributes
        /// <summary>
        /// This function searches matter attribute value records of the given files
        /// using an xml attribute filter.
        /// </summary>
        /// <param name="fileInd">File Indicator.</param>
        /// <param name="fileIds">File Numbers.</param>
        /// <param name="attributeXmlFilter">Attribute filter xml.</param>
        /// <returns>DataSet</returns>
        /// 

        public DataSet SearchWorkAttributesByFiles(string fileInd, IEnumerable<int> fileIds, string attributeXmlFilter)
        {
            // The SQL text is rebuilt on each call from the file ids and the XML filter; only the
            // file indicator travels as a real parameter. Results come back in an untyped DataSet
            // with one table of ma_file_ind, ma_matter, ma_field_id and ma_value, ordered by
            // ma_matter.
            var myConnection = SqlManager.CreateConnection(true);
            var ds = new DataSet();
            try
            {
                //Note: Guys, I am using dynamic SQL here because flexibility 
                //is a must. Please don't take this example as the only way to do search.
                //Rows are long because I want the tabbed grid to display on all 
                //screen resolution.

                IDbCommand cmd = myConnection.CreateCommand();
                cmd.Connection = myConnection;
                // Build errors such as FormatException from a bad filter, XmlException from
                // unparsable text or an empty id list surface as SystemException and are wrapped
                // below like database errors. An ApplicationException for an unknown type or
                // prompt does not derive from SystemException and passes through unwrapped.
                cmd.CommandText = GenerateSqlAttributeSearchByFiles(fileIds, attributeXmlFilter);

                // Bound to the @fileInd placeholder in the generated text, so the indicator never
                // becomes part of the SQL string itself.
                var fileIndParameter = new SqlParameter("fileInd", fileInd);

                cmd.Parameters.Add(fileIndParameter);

                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);

                da.Fill(ds);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Matter Attribute Search Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }

        private string GenerateSqlAttributeSearchByFiles(IEnumerable<int> matterIds, string attributeXmlFilter)
        {
            // Turns the ids into a comma list for the IN clause: 12, 40 and 7 give "12, 40, 7"
            // once the trailing separator is cut. The ids are ints, so their text holds only
            // digits and a minus sign.
            var sbMatterIdCsvList = new StringBuilder();

            foreach (int fileId in matterIds)
            {
                sbMatterIdCsvList.Append(fileId.ToString() + ", ");
            }

            //Remove extra ", " characters at the end of the CSV string.
            sbMatterIdCsvList.Remove(sbMatterIdCsvList.Length - 2, 2);

            // With no ids the builder is empty and Remove(-2, 2) throws
            // ArgumentOutOfRangeException, so at least one id is required. The fixed part selects
            // from the VMatter_Att_Values view for the one file indicator and the listed matters.
            string sql = string.Format(
 @"select 
   ma_file_ind 
   ,ma_matter 
   ,ma_field_id 
   ,ma_value " //current attribute value
+ @"FROM 
   VMatter_Att_Values
WHERE 
   ma_file_ind = @fileInd 
   AND ma_matter in ( {0} )", sbMatterIdCsvList);

            sql += " AND ";
            // The parsed root must have an AttributeFilters child; its tree is rendered in
            // Attribute mode, so every pair of operands is joined with OR whatever their Gate
            // says.
            sql += AttributeWhereClauseRecursiveBuilder(XElement.Parse(attributeXmlFilter).Element("AttributeFilters"), TaskManagementManager.ResultsType.Attribute);

            sql += " ORDER BY ma_matter";

            return sql;
        }

        public string AttributeWhereClauseRecursiveBuilder(XElement xEle, ResultsType resultsType)
        {
            // Accepts four element shapes and rejects the rest: an AttributeFilters holding just
            // one Condition, which it descends into; an AttributeFilters holding just one
            // AttributeUnit, which it renders; any element holding exactly two AttributeUnits,
            // giving "( A gate B )"; and a Condition holding one Condition and one AttributeUnit,
            // giving "( inner gate C )". Longer chains therefore nest to the left: A AND B OR C is
            // a Condition with Gate OR holding a Condition with Gate AND over A and B, plus the
            // unit C.
            string strClause = "";
            string nodeName = "AttributeFilters";
            string nodeNameAttributeUnit = "AttributeUnit";
            string nodeNameCondition = "Condition";

            if (xEle.Name == nodeName &&
                xEle.Elements().Count() == 1 &&
                xEle.Element(nodeNameCondition) != null)
            {
                // A lone Condition child is unwrapped without extra parentheses; the rendering of
                // the Condition itself supplies them.
                strClause = AttributeWhereClauseRecursiveBuilder(xEle.Element(nodeNameCondition), resultsType);
            }
            else if (xEle.Name == nodeName &&
                xEle.Elements().Count() == 1 &&
                xEle.Element(nodeNameAttributeUnit) != null)
            {
                // A single unit is rendered as is, with no gate and no outer parentheses beyond
                // its own.
                strClause = AttributeUnitToSql(xEle.Elements().First(), resultsType);
            }
            else if (xEle.Elements().Count() == 2 &&
                xEle.Elements(nodeNameAttributeUnit).Count() == 2)
            {
                // This shape is tested without checking the element name, so an AttributeFilters
                // or a Condition holding two AttributeUnits both land here. In Matter mode with
                // Gate="AND" the result reads " ( unitA  AND  unitB )", where each unit is an
                // EXISTS clause.
                strClause += string.Format(" ( {0} ", this.AttributeUnitToSql(xEle.Elements().First(), resultsType));
                // In Attribute mode the Gate attribute is not read, so it may be missing; in the
                // other modes GateOperator demands AND or OR, called between rendering the two
                // units.
                strClause += string.Format(" {0} ", resultsType == ResultsType.Attribute ? "OR" : GateOperator(xEle));
                strClause += string.Format(" {0} )", this.AttributeUnitToSql(xEle.Elements().Skip(1).First(), resultsType));
            }
            else if (xEle.Name == nodeNameCondition &&
                xEle.Elements().Count() == 2 &&
                xEle.Element(nodeNameCondition) != null &&
                xEle.Element(nodeNameAttributeUnit) != null)
            {
                // The nested Condition is rendered first and the unit second, regardless of their
                // order in the XML, because each is fetched by element name; recursion depth
                // equals the nesting depth of Conditions.
                strClause = "( " + AttributeWhereClauseRecursiveBuilder(xEle.Element(nodeNameCondition), resultsType);
                strClause += string.Format(" {0} ", resultsType == ResultsType.Attribute ? "OR" : GateOperator(xEle));
                strClause += AttributeUnitToSql(xEle.Element(nodeNameAttributeUnit), resultsType) + " )";
            }
            else
            {
                // Anything else, such as three units under one element, an empty AttributeFilters
                // or a Condition with a single child, is rejected with this exception.
                throw new FormatException("Unexpected xml schema");
            }

            return strClause;
        }

        private string AttributeUnitToSql(XElement xEleAttUnit, ResultsType resultsType)
        {
            // Renders one AttributeUnit as a parenthesised condition: a LIKE match on ma_field_id,
            // then AND, then the value test, optionally negated. Name, Type, Prompt and Template
            // are read with no null check, so each unit must carry all four; SearchBy and WorkType
            // are optional.
            StringBuilder clauseBuilder = new StringBuilder();
            bool AndPrefixSet = false;

            // When a Not child is present the test becomes AND NOT (...), while the name match
            // stays outside the negation, so the unit means a value of this attribute that fails
            // the test rather than the absence of a match.
            XElement xEleNot = xEleAttUnit.Element("Not");
            string name = xEleAttUnit.Attribute("Name").Value;
            string type = xEleAttUnit.Attribute("Type").Value;
            string prompt = xEleAttUnit.Attribute("Prompt").Value;
            string searchBy = xEleAttUnit.Attribute("SearchBy") != null ? xEleAttUnit.Attribute("SearchBy").Value : null;
            string workType = xEleAttUnit.Attribute("WorkType") != null ? xEleAttUnit.Attribute("WorkType").Value : null;
            string template = xEleAttUnit.Attribute("Template").Value;

            string colAttName = "ma_field_id";
            string colAmount = "ma_amount";
            string colDate = "ma_date";
            string colAttValueString = "ma_value";
            string colEntity = "ma_entity";

            if (resultsType == ResultsType.Attribute)
            {
                // Attribute mode tests the current VMatter_Att_Values row directly, so only a
                // bracket is opened and nothing is correlated.
                clauseBuilder.Append(" (");
            }
            else //for Matter or NCE
            {
                // Matter and NewClientEnquiry modes ask whether any matter_att_values row matches;
                // the subquery has no alias and leaves the outer key column unqualified.
                clauseBuilder.Append(" (EXISTS(SELECT 1 FROM matter_att_values ");

                // SearchBy="WorkType" takes effect only in Matter mode; rows are then filtered by
                // cma_work_typ against the unit's WorkType. Otherwise each value row's definition
                // is joined from work_attribute and must belong to the unit's Template.
                if (searchBy != null && searchBy == "WorkType" && resultsType == ResultsType.Matter)
                {
                    clauseBuilder.Append(
                        string.Format("WHERE cma_work_typ = '{0}' AND ", EscapeSqlLiteral(workType)));
                }
                else
                {
                    clauseBuilder.Append(string.Format("INNER JOIN work_attribute ON ma_caf_id = caf_id WHERE caf_work_type = '{0}' AND ", EscapeSqlLiteral(template)));
                }

                // Correlates the subquery with the enclosing row: 'M' with cma_matter for matters,
                // 'Q' with nce_enq_no for new client enquiries. These columns are not defined
                // here, so the caller's query must provide them.
                clauseBuilder.Append(
                    string.Format("ma_file_ind = '{0}' AND ma_matter = {1} AND ",
                    resultsType == ResultsType.NewClientEnquiry ? "Q" : "M",
                    resultsType == ResultsType.NewClientEnquiry ? "nce_enq_no" : "cma_matter"));

            }
            //AttributeValueNameClause
            clauseBuilder.Append(
                string.Format("{0} like '{1}", colAttName, EscapeSqlLiteral(name)));

            // The name is matched with LIKE. For the three-letter types ZAA, ZNA, ZXA, ZPA, ZEA
            // and ZDA a name without a colon gets ":%" appended, so Owner matches Owner:1, Owner:2
            // and so on; a name already containing a colon is matched as given.
            if (type == "ZAA" || type == "ZNA" || type == "ZXA" || type == "ZPA" || type == "ZEA" || type == "ZDA")
            {
                if (!name.Contains(':')) clauseBuilder.Append(":%");
            }

            // Closes the quoted pattern opened with the name, so the ":%" suffix lands inside the
            // quotes.
            clauseBuilder.Append("' ");

            // Opens the value-test bracket, preceded by NOT when a Not child exists.
            clauseBuilder.Append(
                string.Format(" AND {0} (",
                    xEleNot != null ?
                    "NOT" :
                    ""));

            // Starting true means the first setAndPrefix call writes no leading AND, and a true
            // value after the switch shows that no value test was written.
            AndPrefixSet = true;

            // Value elements (From, To, Parameter, Entity) and the text compared are taken from
            // under Not when it exists, otherwise from the unit itself.
            XElement xEle = xEleNot != null ? xEleNot : xEleAttUnit;

            // Each call sets the flag to false, so the next call adds " AND " first. From 10 and
            // To 20 on an amount give "( ma_amount >= '10' AND ma_amount <= '20' )". With neither
            // bound given, a neutral condition is written so only the name is matched.
            Action<string> setAndPrefix = (statement) =>
            {
                if (!AndPrefixSet)
                {
                    clauseBuilder.Append(" AND ");
                    AndPrefixSet = true;
                }

                clauseBuilder.Append(string.Format(" {0} ", statement));

                AndPrefixSet = false;
            };

            // Types are matched case-sensitively here, unlike AttributeDisplayColumns, which
            // upper-cases them first; any other type throws ApplicationException.
            switch (type)
            {
                case "ZA":
                case "ZN":
                case "ZAA":
                case "ZNA":
                    {
                        // Amount types compare ma_amount with From and To given as quoted text,
                        // and either bound may be missing; From 5 alone gives "ma_amount >= '5'".
                        XElement from = xEle.Element("From");
                        if (from != null)
                        {
                            setAndPrefix(
                                string.Format("{0} >= '{1}'",
                                colAmount,
                                EscapeSqlLiteral(from.Value)));
                        }

                        XElement to = xEle.Element("To");
                        if (to != null)
                        {
                            setAndPrefix(
                                string.Format("{0} <= '{1}'",
                                colAmount,
                                EscapeSqlLiteral(to.Value)));
                        }
                    }
                    break;
                case "ZX":
                case "ZXA":
                    {
                        // For text attributes the Prompt attribute picks the comparison, and each
                        // accepted prompt writes exactly one condition.
                        switch (prompt)
                        {
                            case "F":
                                // Free text uses LIKE with * turned into %, so Smi* matches any
                                // value starting with Smi; other LIKE wildcards such as _ pass
                                // through as typed.
                                setAndPrefix(
                                    string.Format("{0} like '{1}'",
                                    colAttValueString,
                                    EscapeSqlLiteral(xEle.Value.Replace('*', '%'))));
                                break;
                            case "Q":
                                // Yes/no prompts accept yes, y, no or n in any case and compare
                                // with the stored 'Y' or 'N'; any other text throws
                                // FormatException.
                                switch (xEle.Value.ToLower())
                                {
                                    case "yes":
                                    case "y":
                                        setAndPrefix(
                                            string.Format("{0} = '{1}'",
                                            colAttValueString,
                                            "Y"));
                                        break;
                                    case "no":
                                    case "n":
                                        setAndPrefix(
                                            string.Format("{0} = '{1}'",
                                            colAttValueString,
                                            "N"));
                                        break;
                                    default:
                                        throw new FormatException("Unexpected value");
                                }
                                break;
                            case "L":
                                setAndPrefix(
                                    string.Format("{0} like '{1}'",
                                    colAttValueString,
                                    EscapeSqlLiteral(xEle.Value.Replace('*', '%'))));
                                break;
                            case "M":
                                // Tests membership: ma_value is passed with '|' to
                                // dbo.fn_splitString2 and the searched value must equal one of the
                                // strings it returns. No * to % conversion is applied here.
                                setAndPrefix(
                                    string.Format("'{1}' in (select strings from dbo.fn_splitString2({0}, '|'))",
                                    colAttValueString,
                                    EscapeSqlLiteral(xEle.Value)));
                                break;
                            case "P":
                                // Unlike F, L and E, this prompt leaves * as typed, so only % and
                                // _ entered by the user act as wildcards.
                                setAndPrefix(
                                    string.Format("{0} like '{1}'",
                                    colAttValueString,
                                    EscapeSqlLiteral(xEle.Value)));
                                break;
                            case "E":
                                setAndPrefix(
                                    string.Format("{0} like '{1}'",
                                    colAttValueString,
                                    EscapeSqlLiteral(xEle.Value.Replace('*', '%'))));
                                break;
                            default:
                                // An unknown prompt throws ApplicationException, which is not a
                                // SystemException, so SearchWorkAttributesByFiles lets it through
                                // unwrapped.
                                throw new ApplicationException("Invalid prompt type " + prompt);
                        }
                    }
                    break;
                case "ZP":
                case "ZPA":
                    // Only prompts L and M add a test, an equality on the Parameter child; any
                    // other prompt adds nothing and the unit then matches on the name alone.
                    if (prompt == "L" || prompt == "M")
                    {
                        XElement parameter = xEle.Element("Parameter");
                        setAndPrefix(
                            string.Format("{0} = '{1}'",
                            colAttValueString,
                            EscapeSqlLiteral(parameter.Value)));
                    }
                    break;
                case "ZE":
                case "ZEA":
                    // Entity types compare ma_entity with the Entity child for prompts A and F;
                    // any other prompt throws ApplicationException.
                    if (prompt == "A" || prompt == "F")
                    {
                        XElement ent = xEle.Element("Entity");
                        setAndPrefix(
                            string.Format("{0} = '{1}'",
                            colEntity,
                            EscapeSqlLiteral(ent.Value)));
                    }
                    else
                    {
                        throw new ApplicationException("Invalid prompt type " + prompt);
                    }
                    break;
                case "ZD":
                case "ZDA":
                    // Dates compare ma_date with From and To as quoted text, leaving conversion to
                    // the database, so the bound text must be in a format the server can parse.
                    // Only prompt F is accepted.
                    if (prompt == "F")
                    {
                        XElement from = xEle.Element("From");
                        if (from != null)
                        {
                            setAndPrefix(
                                string.Format("{0} >= '{1}'",
                                colDate,
                                EscapeSqlLiteral(from.Value)));
                        }

                        XElement to = xEle.Element("To");
                        if (to != null)
                        {
                            setAndPrefix(
                                string.Format("{0} <= '{1}'",
                                colDate,
                                EscapeSqlLiteral(to.Value)));
                        }
                    }
                    else
                    {
                        throw new ApplicationException("Invalid prompt type " + prompt);
                    }
                    break;
                default:
                    throw new ApplicationException("Invalid attribute " + type);
            }
            // No value test was written, so a neutral term keeps the brackets valid. Under NOT it
            // is 1 = 0, and NOT (1 = 0) is true, so like 1 = 1 without NOT the unit matches on the
            // name alone.
            if (AndPrefixSet)
            {
                clauseBuilder.Append(xEleNot != null ? " 1 = 0 " : " 1 = 1 ");
            }
            // Closes the value bracket and the unit bracket; EXISTS mode opened one more, for the
            // subquery, and closes it next. In Matter mode, Price with From 10 ends as "...AND
            // ma_field_id like 'Price'  AND  ( ma_amount >= '10' )))".
            clauseBuilder.Append("))");
            clauseBuilder.Append(resultsType == ResultsType.Attribute ? "" : ")");

            return clauseBuilder.ToString();
        }

        public string AttributeDisplayColumns(XElement xEleDisplayAttributes, ResultsType resultsType)
        {
            // Builds extra select-list columns, one scalar subquery per AttributeUnit child, each
            // starting with a comma so the result can be appended straight after an existing
            // column list. No units yields an empty string.
            string colAttName = "ma_field_id";
            string colAmount = "ma_amount";
            string colDate = "ma_date";
            string colAttValueString = "ma_value";
            string colEntity = "ma_entity";

            string sql = "";

            // Each subquery returns one value of the named attribute for the current outer row,
            // aliased att_display_<name>. Name Price, type ZA and template LDRE give ", (SELECT
            // TOP 1 ma_amount FROM matter_att_values INNER JOIN work_attribute ON ma_caf_id =
            // caf_id WHERE caf_work_type = 'LDRE' AND ma_file_ind = 'M' AND ma_matter = cma_matter
            // AND ma_field_id = 'Price') as 'att_display_Price'".
            Action<string, string, string, string, string> scalerQueries = (attName, colValueName, searchBy, template, workType) =>
            {
                sql +=
                string.Format(
 @", (SELECT TOP 1 
    {0} " //column name for value
+ @"FROM matter_att_values "
                    , colValueName);

                // Same WorkType versus Template choice as in AttributeUnitToSql, again honoured
                // only in Matter mode.
                if (searchBy != null && searchBy == "WorkType" && resultsType == ResultsType.Matter)
                {
                    sql += string.Format("WHERE cma_work_typ = '{0}' ", EscapeSqlLiteral(workType));
                }
                else
                {
                    sql += string.Format("INNER JOIN work_attribute ON ma_caf_id = caf_id WHERE caf_work_type = '{0}' ",
                               EscapeSqlLiteral(template));
                }

                // Unlike the filter, the name is matched with = and never gets ":%", so for a
                // three-letter type the full field id must be given to show a value. The escaped
                // name also becomes the column alias.
                sql += string.Format(
         @"AND 
            ma_file_ind = '{0}' AND "//'{0}' = file indicator - 'M' or 'Q'
       + @"ma_matter = {1} AND {2} = '{3}') as 'att_display_{3}'"//1 = matter number, 2 = attribute name column, 3 = attribute name
                , resultsType == ResultsType.NewClientEnquiry ? "Q" : "M",
                                resultsType == ResultsType.NewClientEnquiry ? "nce_enq_no" : "cma_matter",
                colAttName, EscapeSqlLiteral(attName));
            };

            foreach (XElement att in xEleDisplayAttributes.Elements("AttributeUnit"))
            {
                string name = att.Attribute("Name").Value;
                string type = att.Attribute("Type").Value;
                string searchBy = att.Attribute("SearchBy") != null ? att.Attribute("SearchBy").Value : null;
                string template = att.Attribute("Template").Value;
                string workType = att.Attribute("WorkType") != null ? att.Attribute("WorkType").Value : null;

                // The type is upper-cased before matching and picks the column shown: ma_amount
                // for amounts, ma_value for text and parameters, ma_entity for entities, ma_date
                // for dates. Unknown types throw ApplicationException.
                switch (type.ToUpper())
                {
                    case "ZA":
                    case "ZN":
                    case "ZAA":
                    case "ZNA":
                        {
                            scalerQueries(name, colAmount, searchBy, template, workType);
                        }
                        break;
                    case "ZX":
                    case "ZXA":
                        {
                            scalerQueries(name, colAttValueString, searchBy, template, workType);
                        }
                        break;
                    case "ZP":
                    case "ZPA":
                        {
                            scalerQueries(name, colAttValueString, searchBy, template, workType);
                        }
                        break;
                    case "ZE":
                    case "ZEA":
                        {
                            scalerQueries(name, colEntity, searchBy, template, workType);
                        }
                        break;
                    case "ZD":
                    case "ZDA":
                        {
                            scalerQueries(name, colDate, searchBy, template, workType);
                        }
                        break;
                    default:
                        throw new ApplicationException("Invalid attribute " + type);
                }
            }

            return sql;
        }

        public MatterAttValuesDataSet LoadAttributeValues(string fileInd, int fileNo)
        {
            // Fills the VMatter_Att_Values table with the attribute values held by one file;
            // GetMatterAttribute calls it with 'M' for each matter.
            var myConnection = SqlManager.CreateConnection(true);
            var ds = new MatterAttValuesDataSet();
            try
            {
                var stmt = new StoredProcStatement("usp_ma_ma_SearchByFileNo");
                stmt.Parameters.Add(new Parameter("p_ma_file_ind", fileInd));
                stmt.Parameters.Add(new Parameter("p_ma_file_no", fileNo));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.VMatter_Att_Values);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Load Attribute Values Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }

        public MatterAttValuesDataSet LoadAttributeValues(int fileNo, string fieldId)
        {
            // Searches by field id and file number only; no file indicator is sent to the
            // procedure.
            var myConnection = SqlManager.CreateConnection(true);
            var ds = new MatterAttValuesDataSet();
            try
            {
                var stmt = new StoredProcStatement("usp_ma_ma_SearchByFieldId");
                stmt.Parameters.Add(new Parameter("p_ma_field_id", fieldId));
                stmt.Parameters.Add(new Parameter("p_ma_file_no", fileNo));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.VMatter_Att_Values);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Load Attribute Values Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }

        public MatterAttValuesDataSet LoadAttributeVariableData(int fileNo, string entityAttribute, string attributeVariableName)
        {
            // Unlike the other loaders it fills the Matter_Att_Values table rather than
            // VMatter_Att_Values; GetAttributeVariableValue reads ma_value from its first row.
            var myConnection = SqlManager.CreateConnection(true);
            var ds = new MatterAttValuesDataSet();
            try
            {
                var stmt = new StoredProcStatement("usp_ma_ma_SearchByEntityAttributeVariable");
                stmt.Parameters.Add(new Parameter("p_ma_file_no", fileNo));
                stmt.Parameters.Add(new Parameter("p_entityattribute_field_id", entityAttribute));
                stmt.Parameters.Add(new Parameter("P_attributevariable_field_id", attributeVariableName));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Matter_Att_Values);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Load Attribute Values Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }

        public MatterAttValuesDataSet LoadAttributeValue(int id)
        {
            // Looks up a single value row by its ma_ID; an unknown id gives an empty table.
            var myConnection = SqlManager.CreateConnection(true);
            var ds = new MatterAttValuesDataSet();
            try
            {
                var stmt = new StoredProcStatement("usp_ma_ma_SearchById");
                stmt.Parameters.Add(new Parameter("p_ma_ID", id));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.VMatter_Att_Values);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Load Attribute Values Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }

        public List<int> UpdateAttributeValues(MatterAttValuesDataSet dsMatterAttValues)
        {
            // Returns the ids the procedure reports back for each sent row, in row order. Party
            // records created or deleted on the way share the same transaction, so a failure
            // undoes them together with the values.
            List<int> reqByRowId = new List<int>();
            var myConnection = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = myConnection.BeginTransaction();
                reqByRowId = this.UpdateAttributeValues(dsMatterAttValues, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                // Unlike most wrappers here, the inner exception's message is copied into the
                // ServiceException text.
                throw new ServiceException("Unable to update attribute: " + e.Message, e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }

            return reqByRowId;
        }

        internal List<int> UpdateAttributeValues(MatterAttValuesDataSet dsMatterAttValues, IDbTransaction tran)
        {
            List<int> reqByRowId = new List<int>();

            // A null table returns an empty list without any database call.
            if (dsMatterAttValues.VMatter_Att_Values != null)
            {
                foreach (MatterAttValuesDataSet.VMatter_Att_ValuesRow row in dsMatterAttValues.VMatter_Att_Values.Rows)
                {
                    string action = "";
                    switch (row.RowState)
                    {
                        case DataRowState.Added:
                            action = "Add";
                            // Only new rows get a fresh ma_act_date; modified rows send the date
                            // they were loaded with.
                            row.ma_act_date = DateTime.Now;
                            break;
                        case DataRowState.Modified:
                            action = "Modify";
                            break;
                        default:
                            continue;
                    }

                    var stmt = new StoredProcStatement("gsp_ma_ma_Update");
                    stmt.Parameters.Add(new Parameter("p_action", action));
                    // p_ma_id is InputOutput: the row's id goes in and the procedure's id comes
                    // back, which is how ids of newly added rows reach the caller.
                    stmt.Parameters.Add(new Parameter("p_ma_id", row.ma_ID, ParameterDirection.InputOutput));
                    stmt.Parameters.Add(new Parameter("p_ma_file_ind", row.ma_file_ind));
                    stmt.Parameters.Add(new Parameter("p_ma_matter", row.ma_matter));
                    stmt.Parameters.Add(new Parameter("p_ma_field_id", row.ma_field_id));
                    stmt.Parameters.Add(new Parameter("p_ma_value", row.ma_value));
                    // Null date and null entity are sent as DBNull; the other columns are sent as
                    // the row holds them.
                    stmt.Parameters.Add(new Parameter("p_ma_date", row.Isma_dateNull() ? DBNull.Value : (object)row.ma_date));
                    stmt.Parameters.Add(new Parameter("p_ma_amount", row.ma_amount));
                    stmt.Parameters.Add(new Parameter("p_ma_entity", row.Isma_entityNull() ? DBNull.Value : (object)row.ma_entity));
                    stmt.Parameters.Add(new Parameter("p_ma_act_user", row.ma_act_user));
                    stmt.Parameters.Add(new Parameter("p_ma_act_date", row.ma_act_date));
                    stmt.Parameters.Add(new Parameter("p_ma_caf_ID", row.ma_caf_ID));

                    IDbCommand command = stmt.Command;

                    //Since this function allows the users to change attributes by themselves, operator rights are not applicable.
                    this.Execute(command, tran);

                    // The parameter is read back by its '@'-prefixed name after execution. A
                    // DBNull adds no entry, so the list can be shorter than the number of rows
                    // sent.
                    IDataParameter param = (IDataParameter)command.Parameters["@p_ma_id"];
                    if (param.Value != DBNull.Value)
                    {
                        reqByRowId.Add((int)param.Value);
                    }

                    // Entity-typed values on matter files ('M') also keep the matter's party list
                    // in step. caf_data_type and caf_party are read from the same row, so the
                    // dataset must carry them; a null entity skips this step.
                    if (row.caf_data_type.ToUpper().StartsWith("ZE") && row.ma_file_ind.ToUpper() == "M")
                    {
                        PartyManager partyMgr = new PartyManager();
                        int fileNo = row.ma_matter;
                        if (!row.Isma_entityNull())
                        {
                            string ma_entity = row.ma_entity;
                            string type = row.caf_party;
                            bool newParty = true;
                            // Parties of the attribute's party type on this matter are read inside
                            // the same transaction, so parties written earlier in this loop are
                            // visible.
                            PartyDataSet par = partyMgr.SearchPartiesByFileNoAndType(fileNo, type, tran, "M");

                            //delete all the entity records from the party table.
                            if (row.caf_data_type.ToUpper() == "ZE")
                            {
                                // Type ZE holds a single entity: every existing party of that type
                                // is deleted and newParty stays true, so the new value replaces
                                // them. With parties X and Y and entity Z, X and Y are deleted and
                                // Z is added.
                                foreach (PartyDataSet.VMatterParty1Row xrow in par.VMatterParty1.Rows)
                                {
                                    partyMgr.DeleteParty(GeneralManager.GetDeleteDataSet(xrow.cmp_ID, xrow.cmp_act_date, row.ma_act_user), tran);
                                }
                            }
                            else
                            {
                                // Other ZE-prefixed types, such as ZEA, only add: nothing is
                                // created when a party of that type already has the same person,
                                // compared case-insensitively, so abc matches ABC.
                                foreach (PartyDataSet.VMatterParty1Row xrow in par.VMatterParty1.Rows)
                                {
                                    if (xrow.cmp_person.ToUpper() == ma_entity.ToUpper())
                                    {
                                        newParty = false;
                                        break;
                                    }
                                }
                            }

                            //Create the party record
                            if (newParty)
                            {
                                // The new party goes through PartyManager.UpdateParties on the
                                // shared transaction, with id 0, party indicator 'M', the
                                // attribute's acting user and a remark marking it as created from
                                // attribute input.
                                PartyDataSet party = new PartyDataSet();
                                PartyDataSet.VMatterParty1Row par1Row = (PartyDataSet.VMatterParty1Row)party.VMatterParty1.NewVMatterParty1Row();

                                par1Row.cmp_ID = 0;
                                par1Row.cmp_matter = fileNo;
                                par1Row.cmp_type = type; //Use the party definition
                                par1Row.cmp_person = ma_entity;
                                par1Row.cmp_act_usr = row.ma_act_user;
                                par1Row.cmp_remarks = "Created by Attribute input process";
                                par1Row.cmp_act_date = DateTime.Now;
                                par1Row.cmp_party_ind = "M";

                                party.VMatterParty1.AddVMatterParty1Row(par1Row);
                                partyMgr.UpdateParties(party, tran);
                            }
                        }
                    }
                }
            }

            return reqByRowId;
        }

        public void DeleteMatterAttValue(DeleteDataSet dds)
        {
            // Deletes each listed value row by id in one transaction, passing the acting user and
            // activity date along.
            var myConnection = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = myConnection.BeginTransaction();
                this.DeleteMatterAttValue(dds, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Unable to delete attribute", e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }
        }
        internal void DeleteMatterAttValue(DeleteDataSet dds, IDbTransaction tran)
        {
            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                var stmt = new StoredProcStatement("gsp_ma_ma_Delete");
                stmt.Parameters.Add(new Parameter("p_action", "Delete"));
                stmt.Parameters.Add(new Parameter("p_ma_act_date", row.act_date));
                stmt.Parameters.Add(new Parameter("p_ma_act_user", row.act_user));
                stmt.Parameters.Add(new Parameter("p_ma_id ", row.id));

                //Since this function allows the users to delete attributes by themselves, operator rights are not applicable.
                this.Execute(stmt.Command, tran);
            }
        }

        public void DeleteAttributeValues(string fileInd, int fileNo, string names)
        {
            // Removes the named values of one file with a single usp_ma_ma_DeleteList call; the
            // names go as one string in the list form that procedure expects.
            var myConnection = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = myConnection.BeginTransaction();
                var stmt = new StoredProcStatement("usp_ma_ma_DeleteList");
                stmt.Parameters.Add(new Parameter("p_file_ind", fileInd));
                stmt.Parameters.Add(new Parameter("p_file_no", fileNo));
                stmt.Parameters.Add(new Parameter("p_names", names));

                //Since this function allows the users to delete attributes by themselves, operator rights are not applicable.
                this.Execute(stmt.Command, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Unable to delete attribute values", e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }
        }

        public List<MatterAttribute> GetAttributesAvailableForMatters(IEnumerable<int> matters)
        {
            // For each matter two round trips run: the variable template for file 'M', then its
            // work attributes plus the ZZZZ ones, without the C-type template. Each matter number
            // is paired with each defined field id, and ToList runs all queries before returning.
            var attributes = matters.SelectMany(matterNo =>
            {
                var wkResult = LoadWorkAttributes(GetVariableTemplate("M", matterNo), true, false);
                return wkResult.Work_Attribute
                .Cast<WorkAttributeDataSet.Work_AttributeRow>()
                .Select(attRow => new MatterAttribute() { MatterNo = matterNo, AttributeName = attRow.caf_field_id });
            }).ToList();

            return attributes;
        }

        public List<MatterAttribute> GetMatterAttribute(IEnumerable<int> matters)
        {
            // Lists the values actually stored for each matter, one query per matter, carrying the
            // value row id; GetAttributesAvailableForMatters instead lists what could be stored.
            var attributes = new List<MatterAttribute>();

            foreach (int matterNo in matters)
            {
                var attributeValues = LoadAttributeValues("M", matterNo);

                attributes.AddRange(attributeValues.VMatter_Att_Values.Select(r => new MatterAttribute()
                {
                    MatterAttributeId = r.ma_ID,
                    MatterNo = r.ma_matter,
                    AttributeName = r.ma_field_id,
                }));
            }

            return attributes;
        }
        #endregion

        #region Print Form Utility Functions

        public FormsDataSet GetPrintData(string template)
        {
            // The same template is passed as both ends of srvcm_cmmtep's from/to range, which
            // selects that one template.
            var myConnection = SqlManager.CreateConnection(true);
            try
            {
                FormsDataSet ds = new FormsDataSet();
                var stmt = new StoredProcStatement("srvcm_cmmtep");

                stmt.Parameters.Add(new Parameter("p_template_from", template));
                stmt.Parameters.Add(new Parameter("p_template_to", template));

                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;

                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.FormData);

                return ds;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Failed to get the data to be printed", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }

        }
        #endregion

        #endregion

        #region Matter Events

        /// <summary>
        /// Retrieves the matter events and tasks record with a given id.
        /// </summary>
        /// <returns></returns>
        public MatterEventsDataSet GetNewMatterEventRecord(string user)
        {
            try
            {
                // Creates an unsaved Matter_Events row with id -1, flags 'N' and empty texts,
                // already added to its table so UpdateMatterEvent sends it as "Add"; type and
                // event code are left blank for the caller to fill.
                MatterEventsDataSet.Matter_EventsRow dr = null;
                MatterEventsDataSet ds = new MatterEventsDataSet();
                dr = ds.Matter_Events.NewMatter_EventsRow();

                dr.mpd_ID = -1;
                dr.mpd_client_web_desc = "";
                dr.mpd_type = "";
                dr.mpd_event = "";
                dr.mpd_desc = "";
                dr.mpd_act_date = DateTime.Now;
                dr.mpd_act_usr = user;
                dr.mpd_event_flag = "N";
                dr.mpd_details7 = "";
                dr.mpd_condition = "";
                dr.mpd_auto_flag = "N";
                dr.mpd_nest_type = "";
                dr.mpd_nest_event = "";

                ds.Matter_Events.Rows.Add(dr);

                return ds;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Create Matter_Events record error", e);
            }
        }
        /// <summary>
        /// Updates or adds matter events-tasks.
        /// User must login to the system first before calling this function.
        /// </summary>
        /// <param name="dsMatterEvent">Reference to the matter events-tasks dataset instance containing the matter events-tasks information to be updated or added.</param>
        /// <returns>void</returns>
        /// 
        public void UpdateMatterEventsAndTasks(MatterEventsDataSet dsMatterEvent)
        {
            var myConnection = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                // Serializable isolation keeps the ranges these statements read locked until
                // commit, and events are written before tasks, so a failure in the task step
                // undoes the event writes too.
                tran = myConnection.BeginTransaction(IsolationLevel.Serializable);
                this.UpdateMatterEvent(dsMatterEvent, tran);
                // The RecordDetails returned by the task step is discarded here.
                this.UpdateMatterEventTask(dsMatterEvent, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Unable to update Matter Events and Tasks", e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }

        }

        public void UpdateMatterEvent(MatterEventsDataSet dsMatterEvent)
        {
            // Writes only the events table of the dataset, in a transaction of default isolation;
            // tasks in the same dataset are ignored.
            var myConnection = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = myConnection.BeginTransaction();
                this.UpdateMatterEvent(dsMatterEvent, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Unable to update matter event", e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }

        }

        internal void UpdateMatterEvent(MatterEventsDataSet dsMatterEvent, IDbTransaction tran)
        {
            // A null table means nothing to send; the method returns without touching the
            // transaction.
            if (dsMatterEvent.Matter_Events == null)
                return;

            foreach (MatterEventsDataSet.Matter_EventsRow row in dsMatterEvent.Matter_Events.Rows)
            {
                string action = "";
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        action = "Add";
                        // Added rows get a fresh activity timestamp; modified rows send the date
                        // they were loaded with.
                        row.mpd_act_date = DateTime.Now;
                        break;
                    case DataRowState.Modified:
                        action = "Modify";
                        break;
                    default:
                        continue;
                }

                // Every column is sent for both actions; unlike the task update, no value is read
                // back from this procedure.
                var stmt = new StoredProcStatement("gsp_ma_mpd_Update");
                stmt.Parameters.Add(new Parameter("p_action", action));
                stmt.Parameters.Add(new Parameter("p_mpd_ID", row.mpd_ID));
                stmt.Parameters.Add(new Parameter("p_mpd_client_web_desc", row.mpd_client_web_desc));
                stmt.Parameters.Add(new Parameter("p_mpd_type", row.mpd_type));
                stmt.Parameters.Add(new Parameter("p_mpd_event", row.mpd_event));
                stmt.Parameters.Add(new Parameter("p_mpd_desc", row.mpd_desc));
                stmt.Parameters.Add(new Parameter("p_mpd_act_usr", row.mpd_act_usr));
                stmt.Parameters.Add(new Parameter("p_mpd_event_flag", row.mpd_event_flag));
                stmt.Parameters.Add(new Parameter("p_mpd_details7", row.mpd_details7));
                stmt.Parameters.Add(new Parameter("p_mpd_condition", row.mpd_condition));
                stmt.Parameters.Add(new Parameter("p_mpd_auto_flag", row.mpd_auto_flag));
                stmt.Parameters.Add(new Parameter("p_mpd_act_date", row.mpd_act_date));
                stmt.Parameters.Add(new Parameter("p_mpd_nest_type", row.mpd_nest_type));
                stmt.Parameters.Add(new Parameter("p_mpd_nest_event", row.mpd_nest_event));

                //Since this function Allows users to change events themselves, operator rights are not applicable.
                this.Execute(stmt.Command, tran);
            }
        }

        public void DeleteMatterEvent(int mpd_id, DateTime actDate, string actUser, MatterEventsDataSet dsMatterEventTask)
        {
            var myConnection = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            // Deletes the given tasks and then the event itself in one serializable transaction,
            // so they go together or not at all. The tasks removed are exactly the rows of the
            // caller's dataset; none are looked up here.
            DeleteDataSet dds = new DeleteDataSet();
            try
            {
                tran = myConnection.BeginTransaction(IsolationLevel.Serializable);
                // Each task row is deleted by its met_ID and met_act_date, recorded against
                // actUser.
                this.DeleteMatterEventTask(dsMatterEventTask, actUser, tran);

                // A one-row DeleteDataSet is built so the shared internal delete can serve a
                // single event.
                DeleteDataSet.DeleteRow dr = (DeleteDataSet.DeleteRow)dds.Delete.NewDeleteRow();
                dr.id = mpd_id;
                dr.act_date = actDate;
                dr.act_user = actUser;

                dds.Delete.AddDeleteRow(dr);
                this.DeleteMatterEvent(dds, tran);

                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Unable to delete Matter Event", e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }
        }

        internal void DeleteMatterEvent(DeleteDataSet dds, IDbTransaction tran)
        {
            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                var stmt = new StoredProcStatement("gsp_ma_mpd_Delete");
                stmt.Parameters.Add(new Parameter("p_action", "Delete"));
                stmt.Parameters.Add(new Parameter("p_mpd_act_date", row.act_date));
                stmt.Parameters.Add(new Parameter("p_mpd_act_usr", row.act_user));
                stmt.Parameters.Add(new Parameter("p_mpd_id ", row.id));

                //Since this function Allows users to delete events themselves, operator rights are not applicable.
                this.Execute(stmt.Command, tran);
            }
        }

        public MatterEventsDataSet LoadEventsAndTasks(string type)
        {
            // Two procedures run one after the other on the same connection, filling the events
            // table and the tasks table of one dataset for the same type.
            var myConnection = SqlManager.CreateConnection(true);
            MatterEventsDataSet ds = new MatterEventsDataSet();
            try
            {
                StoredProcStatement stmt = new StoredProcStatement("usp_ma_mpd_GetByType");
                stmt.Parameters.Add(new Parameter("p_mpd_type", type));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Matter_Events);

                stmt = new StoredProcStatement("usp_ma_met_GetByType");
                stmt.Parameters.Add(new Parameter("p_met_type", type));
                cmd = stmt.Command;
                cmd.Connection = myConnection;
                da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Matter_Event_Tasks);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Load Event Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }

        /// <summary>
        /// Get the last MAX(Matter_Events.mpd_act_date, Matter_Event_Tasks.met_act_date)
        /// for the work type passed in template
        /// </summary>
        /// <param name="template"></param>
        /// <param name="includeZZZZ">If true, include both 'ZZZZ' and the template</param>
        public DateTime GetWorkAttributesLastUpdateDate(string template, Boolean includeZZZZ)
        {
            DateTime lastUpdateDate = DateTime.Now;

            var myConnection = SqlManager.CreateConnection(true);
            try
            {
                var stmt = new StoredProcStatement("usp_ma_caf_GetLastUpdateDate");

                stmt.Parameters.Add(new Parameter("p_caf_work_type", template));
                stmt.Parameters.Add(new Parameter("p_include_zzzz", includeZZZZ ? "Y" : "N"));
                // The date comes back through this output parameter after a non-query call; a NULL
                // output fails the DateTime cast, and that InvalidCastException is wrapped like
                // the other failures.
                stmt.Parameters.Add(new Parameter("p_act_date", DBNull.Value, ParameterDirection.Output, DbType.DateTime));

                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                SqlManager.ExecuteNonQuery(cmd);
                lastUpdateDate = (DateTime)((IDbDataParameter)cmd.Parameters["@p_act_date"]).Value;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Failed to get the last update date/time for the template", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }

            return lastUpdateDate;
        }

        /// <summary>
        /// Get the last MAX(Matter_Events.mpd_act_date, Matter_Event_Tasks.met_act_date)
        /// for the type passed in
        /// </summary>
        /// <param name="type"></param>
        public DateTime GetTemplateLastUpdateDate(string type)
        {
            // Same output-parameter pattern as GetWorkAttributesLastUpdateDate, keyed by event
            // type through usp_ma_mpd_GetLastUpdateDate.
            DateTime lastUpdateDate = DateTime.Now;
            
            var myConnection = SqlManager.CreateConnection(true);
            try
            {
                StoredProcStatement stmt = new StoredProcStatement("usp_ma_mpd_GetLastUpdateDate");

                stmt.Parameters.Add(new Parameter("p_mpd_type", type));
                stmt.Parameters.Add(new Parameter("p_act_date", DBNull.Value, ParameterDirection.Output, DbType.DateTime));

                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                SqlManager.ExecuteNonQuery(cmd);
                lastUpdateDate = (DateTime)((IDbDataParameter)cmd.Parameters["@p_act_date"]).Value;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Failed to get the last update date/time for the template", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }

            return lastUpdateDate;
        }

        public MatterEventsDataSet LoadEventsAndTasks2(string type)
        {
            var myConnection = SqlManager.CreateConnection(true);
            MatterEventsDataSet ds = new MatterEventsDataSet();
            try
            {
                StoredProcStatement stmt = new StoredProcStatement("usp_ma_mpd_GetByType2");
                stmt.Parameters.Add(new Parameter("p_mpd_type", type));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                // The procedure returns two result sets, which the adapter names Table and Table1
                // by default; these mappings steer them into the typed events and tasks tables in
                // one round trip.
                da.TableMappings.Add("Table", "Matter_Events");
                da.TableMappings.Add("Table1", "Matter_Event_Tasks");
                da.Fill(ds);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Load Event Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;

        }

        public MatterEventsDataSet LoadEvents(string type)
        {
            // Fills only the events table for the type; LoadEventsAndTasks runs this same
            // procedure and then the task query as well.
            var myConnection = SqlManager.CreateConnection(true);
            MatterEventsDataSet ds = new MatterEventsDataSet();
            try
            {
                StoredProcStatement stmt = new StoredProcStatement("usp_ma_mpd_GetByType");
                stmt.Parameters.Add(new Parameter("p_mpd_type", type));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Matter_Events);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Load Event Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }

        public MatterEventsDataSet LoadEvent(string type, string evnt)
        {
            // Narrows to one event code within the type.
            var myConnection = SqlManager.CreateConnection(true);
            var ds = new MatterEventsDataSet();
            try
            {
                StoredProcStatement stmt = new StoredProcStatement("usp_ma_mpd_GetByTypeEvent");
                stmt.Parameters.Add(new Parameter("p_mpd_type", type));
                stmt.Parameters.Add(new Parameter("p_mpd_event", evnt));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Matter_Events);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Load Events Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }

        public MatterEventsDataSet GetUnactionedEvents(string fileInd, int fileNo)
        {
            // Fills the events table with the rows usp_ma_mpd_GetUnactioned returns for the one
            // file.
            var myConnection = SqlManager.CreateConnection(true);
            MatterEventsDataSet ds = new MatterEventsDataSet();
            try
            {
                StoredProcStatement stmt = new StoredProcStatement("usp_ma_mpd_GetUnactioned");
                stmt.Parameters.Add(new Parameter("p_file_ind", fileInd));
                stmt.Parameters.Add(new Parameter("p_file_no", fileNo));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Matter_Events);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Load Unactioned Events Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }
        #endregion

        #region Matter Event Tasks

        /// <summary>
        /// Retrieves the matter events and tasks record with a given id.
        /// </summary>
        /// <returns></returns>
        public MatterEventsDataSet GetNewMatterEventTaskRecord(string user)
        {
            try
            {
                MatterEventsDataSet.Matter_Event_TasksRow dr = null;
                MatterEventsDataSet ds = new MatterEventsDataSet();
                // Unsaved task row with id -1, not mandatory and auto flag 'N', added to its table
                // so UpdateMatterEventTask sends it as "Add" and reads the new id back.
                dr = ds.Matter_Event_Tasks.NewMatter_Event_TasksRow();

                dr.met_ID = -1;
                dr.met_client_web_desc = "";
                dr.met_type = "";
                dr.met_desc = "";
                dr.met_event = "";
                dr.met_task = "";
                dr.met_act_date = DateTime.Now;
                dr.met_act_usr = user;
                dr.met_script = "";
                dr.met_mandatory = "N";
                dr.met_auto_flag = "N";

                ds.Matter_Event_Tasks.Rows.Add(dr);
                return ds;
            }
            catch (SystemException e)
            {
                throw new ServiceException("Create Matter_Event_Tasks record error", e);
            }
        }
        /// <summary>
        /// Updates or adds matter events-tasks.
        /// User must login to the system first before calling this function.
        /// </summary>
        /// <param name="dsMatterEvent">Reference to the dataset instance containing the matter events/tasks information to be updated or added.</param>
        /// <returns></returns>
        /// 
        public RecordDetails UpdateMatterEventTask(MatterEventsDataSet dsMatterEvent)
        {
            // Commits the changed task rows in one transaction and returns the id and date of the
            // last row sent.
            RecordDetails recordDetails = new RecordDetails();
            var myConnection = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = myConnection.BeginTransaction();
                recordDetails = this.UpdateMatterEventTask(dsMatterEvent, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Unable to update matter event task", e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }

            return recordDetails;
        }

        internal RecordDetails UpdateMatterEventTask(MatterEventsDataSet dsMatterEventTask, IDbTransaction tran)
        {
            // With several changed rows each overwrites the previous details, so only the last
            // row's id and date come back; with none the default RecordDetails is returned.
            RecordDetails recordDetails = new RecordDetails();

            if (dsMatterEventTask.Matter_Event_Tasks == null)
                return recordDetails;

            foreach (MatterEventsDataSet.Matter_Event_TasksRow row in dsMatterEventTask.Matter_Event_Tasks.Rows)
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

                var stmt = new StoredProcStatement("gsp_ma_met_Update");
                stmt.Parameters.Add(new Parameter("p_action", action));
                // The id's direction follows the row state: input for an update, output for an
                // insert so the procedure can supply the new id.
                if (row.RowState == DataRowState.Modified)
                {
                    stmt.Parameters.Add(new Parameter("p_met_ID", row.met_ID));
                }
                else if (row.RowState == DataRowState.Added)
                {
                    stmt.Parameters.Add(new Parameter("p_met_ID", row.met_ID, ParameterDirection.Output));
                }
                stmt.Parameters.Add(new Parameter("p_met_client_web_desc", row.met_client_web_desc));
                stmt.Parameters.Add(new Parameter("p_met_type", row.met_type));
                stmt.Parameters.Add(new Parameter("p_met_desc", row.met_desc));
                stmt.Parameters.Add(new Parameter("p_met_act_usr", row.met_act_usr));
                stmt.Parameters.Add(new Parameter("p_met_task", row.met_task));
                stmt.Parameters.Add(new Parameter("p_met_script", row.met_script));
                stmt.Parameters.Add(new Parameter("p_met_mandatory", row.met_mandatory));
                stmt.Parameters.Add(new Parameter("p_met_auto_flag", row.met_auto_flag));
                stmt.Parameters.Add(new Parameter("p_met_event", row.met_event));
                // p_met_act_date is InputOutput and the value the procedure returns becomes
                // RecordDetails.dateTime; unlike events, new task rows are not stamped with a
                // fresh date here.
                stmt.Parameters.Add(new Parameter("p_met_act_date", row.met_act_date, ParameterDirection.InputOutput));

                IDbCommand command = stmt.Command;
                command.Transaction = tran;
                command.Connection = tran.Connection;
                SqlManager.ExecuteNonQuery(command);

                // Starts from the row's own id and replaces it with the output id for inserts; a
                // DBNull output keeps the row's value, -1 for a row from
                // GetNewMatterEventTaskRecord.
                recordDetails.id = row.met_ID;
                IDataParameter param = (IDataParameter)command.Parameters["@p_met_act_date"];
                if (param.Value != DBNull.Value)
                {
                    recordDetails.dateTime = (DateTime)param.Value;
                }

                if (row.RowState == DataRowState.Added)
                {
                    param = (IDataParameter)command.Parameters["@p_met_ID"];
                    if (param.Value != DBNull.Value)
                    {
                        recordDetails.id = (int)param.Value;
                    }
                }
            }

            return recordDetails;
        }

        /// <summary>
        /// Deletes a matter events/task record.
        /// User must login to the system first before calling this function.
        /// </summary>
        /// <param name="dsMatterEventTask">Reference to the dataset instance containing the matter events/task information to be deleted.</param>

        /// <returns>void</returns>
        public void DeleteMatterEventTask(MatterEventsDataSet dsMatterEventTask, string user)
        {
            // A null table returns before any connection is opened.
            if (dsMatterEventTask.Matter_Event_Tasks == null)
                return;

            var myConnection = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = myConnection.BeginTransaction();
                this.DeleteMatterEventTask(dsMatterEventTask, user, tran);

                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Unable to delete matter event task", e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }

        }

        internal void DeleteMatterEventTask(MatterEventsDataSet dsMatterEventTask, string user, IDbTransaction tran)
        {
            if (dsMatterEventTask.Matter_Event_Tasks == null)
                return;

            // Each row becomes its own one-row DeleteDataSet through
            // GeneralManager.GetDeleteDataSet, carrying met_ID, met_act_date and the acting user.
            foreach (MatterEventsDataSet.Matter_Event_TasksRow row in dsMatterEventTask.Matter_Event_Tasks.Rows)
            {
                this.DeleteMatterEventTask(GeneralManager.GetDeleteDataSet(row.met_ID, row.met_act_date, user), tran);
            }
        }

        public void DeleteMatterEventTask(DeleteDataSet dds)
        {
            var myConnection = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = myConnection.BeginTransaction();
                this.DeleteMatterEventTask(dds, tran);

                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Unable to delete Matter Event Task", e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }
        }

        internal void DeleteMatterEventTask(DeleteDataSet dds, IDbTransaction tran)
        {
            // Each id is deleted by a separate gsp_ma_met_Delete call on the shared transaction,
            // so a later failure rolls back earlier deletes.
            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                var stmt = new StoredProcStatement("gsp_ma_met_Delete");
                stmt.Parameters.Add(new Parameter("p_action", "Delete"));
                stmt.Parameters.Add(new Parameter("p_met_act_date", row.act_date));
                stmt.Parameters.Add(new Parameter("p_met_act_usr", row.act_user));
                stmt.Parameters.Add(new Parameter("p_met_id", row.id));

                //Since this function allows users to delete matter event-tasks themselves, operator rights are not applicable.
                this.Execute(stmt.Command, tran);
            }
        }

        public MatterEventsDataSet LoadTasks(string type)
        {
            var myConnection = SqlManager.CreateConnection(true);
            MatterEventsDataSet ds = new MatterEventsDataSet();
            try
            {
                // Fills only the tasks table, with every task of the type across all its events.
                StoredProcStatement stmt = new StoredProcStatement("usp_ma_met_GetByType");
                stmt.Parameters.Add(new Parameter("p_met_type", type));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Matter_Event_Tasks);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Load Event Tasks Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }

        public MatterEventsDataSet LoadTasks(string type, string evnt)
        {
            var myConnection = SqlManager.CreateConnection(true);
            MatterEventsDataSet ds = new MatterEventsDataSet();
            try
            {
                // Narrows the task list to one event within the type.
                StoredProcStatement stmt = new StoredProcStatement("usp_ma_met_GetByTypeEvent");
                stmt.Parameters.Add(new Parameter("p_met_type", type));
                stmt.Parameters.Add(new Parameter("p_met_event", evnt));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Matter_Event_Tasks);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Load Event Tasks Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }

        public MatterEventsDataSet LoadTask(int id)
        {
            var myConnection = SqlManager.CreateConnection(true);
            MatterEventsDataSet ds = new MatterEventsDataSet();
            try
            {
                // Looks up a single task by met_ID; an unknown id gives an empty table.
                StoredProcStatement stmt = new StoredProcStatement("usp_ma_met_GetByMetID");
                stmt.Parameters.Add(new Parameter("p_met_ID", id));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Matter_Event_Tasks);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Load Event Task Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }

        public MatterEventsDataSet LoadTask(string type, string evnt, string task)
        {
            var myConnection = SqlManager.CreateConnection(true);
            MatterEventsDataSet ds = new MatterEventsDataSet();
            try
            {
                // Looks up one task by its type, event and task codes together.
                StoredProcStatement stmt = new StoredProcStatement("usp_ma_met_GetByTypeEventTask");
                stmt.Parameters.Add(new Parameter("p_met_type", type));
                stmt.Parameters.Add(new Parameter("p_met_event", evnt));
                stmt.Parameters.Add(new Parameter("p_met_task", task));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Matter_Event_Tasks);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Load Task Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }
        #endregion

        #region Checklist

        public MatterCheckListDataSet LoadCheckList(string fileInd, int fileNo)
        {
            // Fills the typed checklist table with every checklist row of one file.
            var myConnection = SqlManager.CreateConnection(true);
            MatterCheckListDataSet ds = new MatterCheckListDataSet();
            try
            {
                StoredProcStatement stmt = new StoredProcStatement("usp_ma_mcl_SearchbyFileNo");
                stmt.Parameters.Add(new Parameter("p_file_ind", fileInd));
                stmt.Parameters.Add(new Parameter("p_file_no", fileNo));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Matter_Check_List);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Load Checklist Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }

        /// <summary>
        /// This function fetches the information of a checklist when supplied with the transaction meant to be
        /// ticked off.
        /// This function is used on the ActionEvent Screen.
        /// </summary>
        /// <param name="fileInd">File Indicator</param>
        /// <param name="fileNo">File Number</param>
        /// <param name="evnt">Event</param>
        /// <param name="task">Task</param>
        /// <returns></returns>
        public MatterCheckListDataSet LoadCheckList(string fileInd, int fileNo, string type, string evnt, string task)
        {
            var myConnection = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            MatterCheckListDataSet ds = new MatterCheckListDataSet();
            try
            {
                // A transaction is opened only because the internal overload reads through one; it
                // is committed straight after the read.
                tran = myConnection.BeginTransaction();
                ds = this.LoadCheckList(fileInd, fileNo, type, evnt, task, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Unable to load check list", e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }
            return ds;
        }

        internal MatterCheckListDataSet LoadCheckList(string fileInd, int fileNo, string type, string evnt, string task, IDbTransaction tran)
        {
            // Runs on the caller's transaction so CreateCheckList can read the existing checklist
            // row and then write it under the same transaction.
            MatterCheckListDataSet ds = new MatterCheckListDataSet();
            StoredProcStatement stmt = new StoredProcStatement("usp_ma_mcl_SearchbyEventAndTask");
            stmt.Parameters.Add(new Parameter("p_file_ind", fileInd));
            stmt.Parameters.Add(new Parameter("p_file_no", fileNo));
            stmt.Parameters.Add(new Parameter("p_mcl_type", type));
            stmt.Parameters.Add(new Parameter("p_mcl_event", evnt));
            stmt.Parameters.Add(new Parameter("p_mcl_task", task));
            IDbCommand cmd = stmt.Command;
            cmd.Transaction = tran;
            cmd.Connection = tran.Connection;
            DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
            da.Fill(ds.Matter_Check_List);
            return ds;
        }

        public DataSet LoadExtendedCheckList(string fileInd, int fileNo)
        {
            // Fills an untyped DataSet with whatever result sets usp_ma_mcl_SearchExtendedbyFileNo
            // returns, named Table, Table1 and so on.
            var myConnection = SqlManager.CreateConnection(true);
            DataSet ds = new DataSet();
            try
            {
                StoredProcStatement stmt = new StoredProcStatement("usp_ma_mcl_SearchExtendedbyFileNo");
                stmt.Parameters.Add(new Parameter("p_file_ind", fileInd));
                stmt.Parameters.Add(new Parameter("p_file_no", fileNo));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Load Checklist Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }

        public DataSet LoadCheckListHistory(string fileInd, int fileNo, string evnt, string task)
        {
            // History for one event and task of a file, returned untyped.
            var myConnection = SqlManager.CreateConnection(true);
            DataSet ds = new DataSet();
            try
            {
                StoredProcStatement stmt = new StoredProcStatement("usp_ma_clh_SearchbyFileNo");
                stmt.Parameters.Add(new Parameter("p_file_ind", fileInd));
                stmt.Parameters.Add(new Parameter("p_file_no", fileNo));
                stmt.Parameters.Add(new Parameter("p_event", evnt));
                stmt.Parameters.Add(new Parameter("p_task", task));
                IDbCommand cmd = stmt.Command;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Load Checklist History Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }


        public void CreateCheckList(string userid, string fileInd, int fileNo, string template, string evnt, string task, string desc, string clientWebDesc)
        {
            // Marks a checklist item done for one event and task of a file, creating the row when
            // none exists; the template is stored as mcl_type.
            var myConnection = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = myConnection.BeginTransaction();
                MatterCheckListDataSet ds = this.LoadCheckList(fileInd, fileNo, template, evnt, task, tran);
                // No existing row: a new one is added with id -1, done 'Y', the current time and
                // the given remarks, then sent as "Add".
                if (ds.Matter_Check_List.Rows.Count == 0)
                {
                    MatterCheckListDataSet.Matter_Check_ListRow dr;
                    dr = ds.Matter_Check_List.NewMatter_Check_ListRow();
                    dr.mcl_ID = -1;
                    dr.mcl_act_date = DateTime.Now;
                    dr.mcl_act_user = userid;
                    dr.mcl_file_ind = fileInd;
                    dr.mcl_matter = fileNo;
                    dr.mcl_type = template;
                    dr.mcl_event = evnt;
                    dr.mcl_task = task;
                    dr.mcl_done = "Y";
                    dr.mcl_remarks = desc;
                    dr.mcl_client_web_remarks = clientWebDesc;
                    ds.Matter_Check_List.AddMatter_Check_ListRow(dr);
                }
                else
                {
                    // Existing row: only the first match is marked done and re-attributed to the
                    // user; its remarks are left alone, and any further matching rows stay
                    // unchanged and are not sent.
                    ds.Matter_Check_List[0].mcl_done = "Y";
                    ds.Matter_Check_List[0].mcl_act_user = userid;
                }
                this.UpdateMatterCheckList(ds, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Unable to create the checklist", e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }
        }

        /// <summary>
        /// Updates the IsDone of a checkList field. No amendment of the other none key fields, are carried out, besides mcl_done.
        /// </summary>
        /// <param name="ds"></param>
        public void UpdateMatterCheckList(MatterCheckListDataSet ds)
        {
            var myConnection = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = myConnection.BeginTransaction();
                this.UpdateMatterCheckList(ds, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Unable to update check list", e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }
        }

        internal void UpdateMatterCheckList(MatterCheckListDataSet ds, IDbTransaction tran)
        {
            // Sends Added rows as "Add" and Modified rows as "Modify", with fees and disbursements
            // always DBNull; other row states are skipped.
            foreach (MatterCheckListDataSet.Matter_Check_ListRow row in ds.Matter_Check_List.Rows)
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


                var stmt = new StoredProcStatement("gsp_ma_mcl_Update");
                stmt.Parameters.Add(new Parameter("p_action", action));
                stmt.Parameters.Add(new Parameter("p_mcl_ID", row.mcl_ID));
                stmt.Parameters.Add(new Parameter("p_mcl_file_ind", row.mcl_file_ind));
                stmt.Parameters.Add(new Parameter("p_mcl_matter", row.mcl_matter));
                stmt.Parameters.Add(new Parameter("p_mcl_type", row.mcl_type));
                stmt.Parameters.Add(new Parameter("p_mcl_event", row.mcl_event));
                stmt.Parameters.Add(new Parameter("p_mcl_task", row.mcl_task));
                stmt.Parameters.Add(new Parameter("p_mcl_done", row.mcl_done));
                stmt.Parameters.Add(new Parameter("p_mcl_act_date", row.mcl_act_date));
                stmt.Parameters.Add(new Parameter("p_mcl_act_user", row.mcl_act_user));
                stmt.Parameters.Add(new Parameter("p_mcl_client_web_remarks", row.mcl_client_web_remarks));
                stmt.Parameters.Add(new Parameter("p_mcl_remarks", row.mcl_remarks));
                stmt.Parameters.Add(new Parameter("p_mcl_fees", DBNull.Value));
                stmt.Parameters.Add(new Parameter("p_mcl_disb", DBNull.Value));

                IDbCommand command = stmt.Command;
                command.Transaction = tran;
                command.Connection = tran.Connection;
                SqlManager.ExecuteNonQuery(command);
            }
        }


        public void UpdateMatterCheckListClientWebRemarks(int checkListID, string remarks)
        {
            var myConnection = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                // Changes only the client web remarks of one checklist row by id, in its own
                // transaction.
                tran = myConnection.BeginTransaction();
                var stmt = new StoredProcStatement("usp_ma_mcl_UpdateClientWebRemarks");

                stmt.Parameters.Add(new Parameter("p_mcl_ID", checkListID));
                stmt.Parameters.Add(new Parameter("p_mcl_client_web_remarks", remarks));

                IDbCommand cmd = stmt.Command;
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;
                SqlManager.ExecuteNonQuery(cmd);

                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Unable to update client web access remarks", e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }
        }
        #endregion

        #region SystemVariable

        public ZSysVarDataSet LoadSystemVariables()
        {
            // Fills the typed system variable table; the procedure takes no arguments.
            var myConnection = SqlManager.CreateConnection(true);
            ZSysVarDataSet ds = new ZSysVarDataSet();
            try
            {
                var stmt = new StoredProcStatement("usp_zz_GetSystemVariables");
                IDbCommand cmd = stmt.Command; ;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.ZSysVar);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Load System Variables Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }

        public void GetData(string user, string directive, string fileInd, int fileNo,
            string writeTo, int selectedAddress, string packetNumber,
            string dataOption, int folioNo, out string missingFields, out string outputString)
        {
            // Calls srvsys_getdata and reads only the first row: column 0 as the missing fields
            // text, column 1 as the output text. No row, or NULL in a column, leaves that output
            // empty; EvaluateString calls this with a variable's directive.
            var myConnection = SqlManager.CreateConnection(true);
            try
            {
                // Both out parameters are set before the call so they are defined even when the
                // procedure returns no row.
                missingFields = "";
                outputString = "";

                var stmt = new StoredProcStatement("srvsys_getdata");

                stmt.Parameters.Add(new Parameter("p_user", user));
                stmt.Parameters.Add(new Parameter("p_directive", directive));
                stmt.Parameters.Add(new Parameter("p_file_ind", fileInd));
                stmt.Parameters.Add(new Parameter("p_file_no", fileNo));
                stmt.Parameters.Add(new Parameter("p_write_to", writeTo));
                stmt.Parameters.Add(new Parameter("p_selected_address", selectedAddress));
                stmt.Parameters.Add(new Parameter("p_packet_no", packetNumber));
                stmt.Parameters.Add(new Parameter("p_data_option", dataOption));
                stmt.Parameters.Add(new Parameter("p_folio_no", folioNo));

                IDbCommand cmd = stmt.Command; ;
                cmd.Connection = myConnection;
                IDataReader reader = SqlManager.ExecuteReader(cmd);
                if (reader.Read())
                {
                    if (!reader.IsDBNull(0)) missingFields = reader.GetString(0);
                    if (!reader.IsDBNull(1)) outputString = reader.GetString(1);
                }
            }
            catch (SystemException e)
            {
                throw new ServiceException("Get Data Error", e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }
        }
        /// <summary>
        /// When searching for a "Ctype" system variable, search using User Defined Template Work Type = 'C'
        /// otherwise search Where Entity_Template_Work_Type = LOCAL_CAF_WORK_TYPE
        /// 
        /// appCode     &variable       &dir&ctype &walias &wfield &print
        /// WP          ENTITY_TEMPLATE    V   '0'     NULL    Y       Y
        /// </summary>
        /// <param name="name">Name of variable</param>
        /// <param name="workType">Work type eg RE (for system variales, we pass in the setup_zsys_ pram_code)</param>
        /// <param name="directive">Directive of variable. if null, just checks variable name exists</param>
        /// <returns></returns>
        public bool LoadVariable(string name, string workType, out string directive, out string validationMessage)
        {
            // Both outputs start empty, so a false return from the catch leaves the directive
            // empty.
            directive = "";
            validationMessage = "";
            var myConnection = SqlManager.CreateConnection(true);
            try
            {
                StoredProcStatement stmt = new StoredProcStatement("srvsys_sysvar");
                stmt.Parameters.Add(new Parameter("w_variable", name));
                stmt.Parameters.Add(new Parameter("w_local_caf_work_type", workType));
                // The two output parameters are declared with size 1024.
                stmt.Parameters.Add(new Parameter("w_directive", "", ParameterDirection.Output, 1024));
                stmt.Parameters.Add(new Parameter("w_warning_prompt", "", ParameterDirection.Output, 1024));

                IDbCommand cmd = stmt.Command; ;
                cmd.Connection = myConnection;
                // The output values are read once the reader is closed, with no rows consumed. Both
                // stay empty when the procedure returns null.
                SqlManager.ExecuteReader(cmd).Close();
                IDataParameter param = (IDataParameter)cmd.Parameters["@w_directive"];
                if (param.Value != DBNull.Value)
                {
                    directive = (string)param.Value;
                }

                param = (IDataParameter)cmd.Parameters["@w_warning_prompt"];
                if (param.Value != DBNull.Value)
                {
                    validationMessage = (string)param.Value;
                }
            }
            catch (SystemException e)
            {
                // The procedure's error text is matched exactly. "Identifier not found" means the
                // variable does not exist and returns false. A duplicate C-type parameter returns
                // false with a readable message. Any other error is wrapped and rethrown.
                // Mono's SqlException.Message repeats the error's text after its own: compare the error's.
                string message = e is SqlException sqlException && sqlException.Errors.Count > 0 ? sqlException.Errors[0].Message : e.Message;
                if ("Identifier not found" == message)
                {
                    return false;
                }
                else if ("Multiple C type TM Parameters" == message)
                {
                    validationMessage = "Multiple Entity Template Types found";
                    return false;
                }
                throw new ServiceException("Failed to load system variable " + name + " in template " + workType, e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Directive is a System Variable in these format:
        /// 
        /// $PARAM$ = Forms, Entity & Entities and Attribute Variable Type
        /// $MODULE$ = Plugin
        /// $PARAMTAB$ = Param and Indirect Param
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string EvaluateString(string user, string fileInd, int fileNo, string entity, string workType, string text)
        {
            int pos = 0;
            // Replaces each [name] in text whose name srvsys_sysvar accepts. The value comes from
            // a matter attribute variable when GetAttributeVariableValue finds one, otherwise from
            // GetData run with the variable's directive, writing to entity. Unknown names and
            // blank brackets are left as written; null text returns null.
            if (text != null)
            {
                while (pos < text.Length)
                {
                    // Trace: "To [Client] at [Site]" with Client giving ABC finds '[' at 3 and ']'
                    // at 10; text becomes "To ABC at [Site]" and pos moves to 6, past the inserted
                    // value, so brackets inside a value are never expanded again.
                    pos = text.IndexOf('[', pos);
                    if (pos < 0)
                    {
                        break;
                    }

                    // With no closing bracket after the '[' the loop stops and the rest of the
                    // text is returned unchanged.
                    int endPos = text.IndexOf(']', pos);
                    if (endPos > 0)
                    {
                        string ctlVariable = text.Substring(pos + 1, endPos - pos - 1);
                        if (!String.IsNullOrWhiteSpace(ctlVariable))
                        {
                            string prompt,
                                   validationMessage;

                            if (this.LoadVariable(ctlVariable, workType, out prompt, out validationMessage))
                            {
                                string missingFields = "";
                                string ctlValue = "";

                                // Attribute variables take priority; GetData runs only when no
                                // stored attribute value was found for this file.
                                if (!GetAttributeVariableValue(ctlVariable, fileNo, out ctlValue))
                                {
                                    this.GetData(user, prompt, fileInd, fileNo, entity, 0, "", "", 0, out missingFields, out ctlValue);
                                }

                                // Replace changes every occurrence of the same [name] at once, so
                                // later copies are already filled when the scan reaches them.
                                text = text.Replace("[" + ctlVariable + "]", ctlValue);
                                pos += ctlValue.Length;
                            }
                            else
                            {
                                // An unknown name moves pos to just before the ']', so the next
                                // search for '[' continues from inside the old brackets.
                                pos += endPos - pos - 1;
                            }
                        }
                        else
                        {
                            // A blank name such as [] or [ ] moves pos to the ']' itself.
                            pos += endPos - pos;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return text;
        }

        private bool GetAttributeVariableValue(string variable, int fileNo, out string attributeVariableValue)
        {
            // Splits the variable at dots and uses the first two parts, each cut at its first
            // underscore: Party_1.Code_2 gives name Party and attribute Code. A variable without a
            // dot has no attribute and returns false without any query.
            attributeVariableValue = "";
            bool isAttributeVariable = false;

            string[] entityAttribute = variable.Split('.');

            string name = entityAttribute[0];
            if (name.Contains("_"))
            {
                name = name.Substring(0, name.IndexOf("_"));
            }

            string attribute = entityAttribute.Length > 1 ? entityAttribute[1] : "";
            if (attribute.Contains("_"))
            {
                attribute = attribute.Substring(0, attribute.IndexOf("_"));
            }

            // It counts as an attribute variable only if one of the attribute's definitions
            // belongs to the 'C' entity template and a stored value exists for this file number;
            // then ma_value of the first row is returned. A match costs three queries, and the
            // file indicator plays no part.
            if (attribute != string.Empty)
            {
                var workAttribute = LoadWorkAttribute(attribute);
                var template = GetEntityTemplate();

                if (workAttribute.Work_Attribute.Any(r => r.caf_work_type == template))
                {
                    var matterAttributeValue = LoadAttributeVariableData(fileNo, name, attribute);
                    if (matterAttributeValue.Matter_Att_Values.Rows.Count != 0)
                    {
                        attributeVariableValue = matterAttributeValue.Matter_Att_Values[0].ma_value;
                        isAttributeVariable = true;
                    }
                }
            }
            return isAttributeVariable;
        }

        /// <summary>
        /// Same as the six-argument EvaluateString with an empty entity, which GetData receives as
        /// its write-to target.
        /// </summary>
        public string EvaluateString(string user, string fileInd, int fileNo, string workType, string text)
        {
            //Directive is a System Variable in these format:
            //
            // $PARAM$ = Forms, Entity & Entities and Attribute Variable Type
            // $MODULE$ = Plugin
            // $PARAMTAB$ = Param and Indirect Param

            return this.EvaluateString(user, fileInd, fileNo, "", workType, text);
        }
        #endregion

        #region HotDocs Variables

        public HotdocsVariablesDataSet GetHotdocsVariable(int id)
        {
            // Looks up one HotDocs variable by id; an unknown id gives an empty table.
            var myConnection = SqlManager.CreateConnection(true);
            HotdocsVariablesDataSet ds = new HotdocsVariablesDataSet();
            try
            {
                var stmt = new StoredProcStatement("usp_dm_hdv_GetByID");
                stmt.Parameters.Add(new Parameter("p_hdv_id", id));
                IDbCommand cmd = stmt.Command; ;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Hotdocs_Variables);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Get Hotdocs Variable Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }

            return ds;
        }

        public HotdocsVariablesDataSet GetHotdocsVariables(string template)
        {
            // Fills the typed table with every variable registered for the template.
            var myConnection = SqlManager.CreateConnection(true);
            HotdocsVariablesDataSet ds = new HotdocsVariablesDataSet();
            try
            {
                var stmt = new StoredProcStatement("usp_dm_hdv_GetByTemplate");
                stmt.Parameters.Add(new Parameter("p_hdv_template", template));
                IDbCommand cmd = stmt.Command; ;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Hotdocs_Variables);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Get Hotdocs Variables Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }

            return ds;
        }

        public HotdocsVariablesDataSet GetHotdocsValues(string user, string fileInd, int fileNo)
        {
            // Fills the same typed table with the rows usp_dm_hdv_GetValues returns for the user
            // and file.
            var myConnection = SqlManager.CreateConnection(true);
            HotdocsVariablesDataSet ds = new HotdocsVariablesDataSet();
            try
            {
                var stmt = new StoredProcStatement("usp_dm_hdv_GetValues");
                stmt.Parameters.Add(new Parameter("p_user", user));
                stmt.Parameters.Add(new Parameter("p_file_ind", fileInd));
                stmt.Parameters.Add(new Parameter("p_file_no", fileNo));
                IDbCommand cmd = stmt.Command; ;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Hotdocs_Variables);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Get Hotdocs Valuables Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }

            return ds;
        }

        /// <summary>
        /// Updates or adds Hotdocs Variables.
        /// User must login to the system first before calling this function.
        /// </summary>
        /// <param name="ds">Reference to the Hotdocs Variables dataset instance containing the Hotdocs Variables information to be updated or added.</param>
        /// <returns>void</returns>
        public void UpdateHotdocsVariables(HotdocsVariablesDataSet ds)
        {
            // Unlike the other updates this one has no internal overload: the row loop runs inline
            // in its own transaction, so it cannot join a caller's transaction. Only Added and
            // Modified rows are sent, and hdv_act_date goes as the row holds it, without
            // restamping.
            var myConnection = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = myConnection.BeginTransaction();
                foreach (HotdocsVariablesDataSet.Hotdocs_VariablesRow row in ds.Hotdocs_Variables.Rows)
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

                    var stmt = new StoredProcStatement("gsp_dm_hdv_Update");
                    stmt.Parameters.Add(new Parameter("p_action", action));
                    stmt.Parameters.Add(new Parameter("p_hdv_id", row.hdv_id));
                    stmt.Parameters.Add(new Parameter("p_hdv_template", row.hdv_template));
                    stmt.Parameters.Add(new Parameter("p_hdv_import", row.hdv_import));
                    stmt.Parameters.Add(new Parameter("p_hdv_variable", row.hdv_variable));
                    stmt.Parameters.Add(new Parameter("p_hdv_app_variable", row.hdv_app_variable));
                    stmt.Parameters.Add(new Parameter("p_hdv_app_variable_type", row.hdv_app_variable_type));
                    stmt.Parameters.Add(new Parameter("p_hdv_app_variable_description", row.hdv_app_variable_description));
                    stmt.Parameters.Add(new Parameter("p_hdv_app_variable_repeat_field", row.hdv_app_variable_repeat_field));
                    stmt.Parameters.Add(new Parameter("p_hdv_app_variable_options", row.hdv_app_variable_options));
                    stmt.Parameters.Add(new Parameter("p_hdv_directive", row.hdv_directive));
                    stmt.Parameters.Add(new Parameter("p_hdv_act_user", row.hdv_act_user));
                    stmt.Parameters.Add(new Parameter("p_hdv_act_date", row.hdv_act_date));

                    IDbCommand command = stmt.Command;
                    command.Transaction = tran;
                    command.Connection = tran.Connection;
                    SqlManager.ExecuteNonQuery(command);
                }
                // Commit comes after the loop, so all changed variables are saved together or, on
                // any failure, none are.
                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Unable to add/update the Hotdocs Variables", e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }
        }


        public void DeleteHotdocsVariable(DeleteDataSet dds)
        {
            // Deletes the listed variables by id in one transaction through the internal overload.
            var myConnection = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = myConnection.BeginTransaction();
                this.DeleteHotdocsVariable(dds, tran);
                tran.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }
                throw new ServiceException("Unable to delete Hotdocs Variable", e);
            }
            finally
            {
                if (myConnection.State.Equals(ConnectionState.Open))
                {
                    myConnection.Close();
                }
            }
        }

        internal void DeleteHotdocsVariable(DeleteDataSet dds, IDbTransaction tran)
        {
            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                var stmt = new StoredProcStatement("gsp_dm_hdv_Delete");

                stmt.Parameters.Add(new Parameter("p_action", "Delete"));
                stmt.Parameters.Add(new Parameter("p_hdv_act_date", row.act_date));
                stmt.Parameters.Add(new Parameter("p_hdv_act_user", row.act_user));
                stmt.Parameters.Add(new Parameter("p_hdv_id", row.id));

                this.Execute(stmt.Command, tran);
            }
        }

        public DataSet RegisterHotdocsVariables(string template, string user, string hotdocsVariable)
        {
            // Registers one variable name for a template and user and returns whatever result sets
            // the procedure produces as an untyped DataSet; it runs without a transaction.
            var myConnection = SqlManager.CreateConnection(true);
            DataSet ds = new DataSet();
            try
            {
                var stmt = new StoredProcStatement("usp_dm_hdv_Register");

                stmt.Parameters.Add(new Parameter("p_hdv_template", template));
                stmt.Parameters.Add(new Parameter("p_hdv_act_user", user));
                stmt.Parameters.Add(new Parameter("p_hdv_app_variable", hotdocsVariable));

                IDbCommand cmd = stmt.Command; ;
                cmd.Connection = myConnection;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds);
            }
            catch (SystemException e)
            {
                throw new ServiceException("Register Hotdocs Variables Error", e);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            return ds;
        }
        #endregion
    }
}
