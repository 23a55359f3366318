/*
 * Reads and writes document template records, their attribute rows, their client rows and their
 * branded variants by calling stored procedures and moving rows between typed datasets and the
 * database. Reads either run a statement through the private ExecuteSearch or an inline data
 * adapter, or go through SqlHelper.FillDataTable, and each fills one table of a fresh dataset
 * while the other tables stay empty. Writes walk a table's rows and call an update procedure with
 * an "Add" or "Modify" action chosen from each row's state, and deletes send one procedure call
 * per DeleteDataSet row. The class keeps no fields, so no state is shared between calls. Methods
 * that build their own commands open their own connection, wrap any SystemException in a
 * ServiceException with a fixed message, and, except for ImportPrecedentReg, use no transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.PracticeManagement.ApplicationService.PrecedentReg
{
    /// <summary>
    /// Provides methods and properties to retrieve and update document templates
    /// and their related entities such as attributes and clients defined for each document template.
    /// </summary>
    public class PrecedentRegManager :  MarshalByRefObject
    {
        /// <summary>
        /// Shared runner for GetById, SearchByDocumentType and SearchByPDFMetaData: it attaches a
        /// new connection to the prepared statement's command and fills only the Precedent_Reg
        /// table. The attribute and client tables of the returned dataset stay empty.
        /// </summary>
        private PrecedentRegSearchDataSet ExecuteSearch(StoredProcStatement sp)
        {
            // A fresh dataset is created on every call, so the results of one search never mix
            // with the rows of an earlier one.
            var ds = new PrecedentRegSearchDataSet();
            // The using block disposes the connection on both the normal path and the exception
            // path.
            using (var conn = SqlManager.CreateConnection(true))
            {
                try
                {
                    // The statement builds the command from the parameters the caller added, so
                    // every parameter must be added before this point.
                    var cmd = sp.Command;
                    cmd.Connection = conn;
                    var dataAdpt = SqlManager.CreateDataAdapter(cmd);
                    // Fill adds one row per result record. When nothing matches, the table is
                    // empty rather than null, and callers can test Count.
                    dataAdpt.Fill(ds.Precedent_Reg);
                }
                catch (SystemException sEx)
                {
                    // The original exception is kept as the inner exception, so the database error
                    // is still available to whoever catches the ServiceException.
                    throw new ServiceException("Document Template Search Error", sEx);
                }
            }

            return ds;
        }

        /// <summary>
        ///     Gets the description for the given precedent type
        /// </summary>
        /// <param name="pre_type">precedent type (aka precedent id)</param>
        /// <returns>precedent description</returns>
        public string GetDescription(string pre_type)
        {
            // Returns a single scalar value rather than a table, so no dataset is involved.
            var sp = new StoredProcStatement("usp_rm_pre_GetDescription");
            // Starts as an empty string so the method returns "" instead of null when the
            // procedure yields no row; ExecuteScalar returns null in that case.
            var result = "";
            // The parameter name is given without a prefix. Later reads of output values look the
            // name up with an "@" prefix.
            sp.Parameters.Add(new Parameter("p_pre_type", pre_type));
            using (var conn = SqlManager.CreateConnection(true))
            {
                try
                {
                    var cmd = sp.Command;
                    cmd.Connection = conn;
                    // ExecuteScalar reads only the first column of the first row and ignores any
                    // further rows or columns.
                    var value = cmd.ExecuteScalar();
                    // A database NULL arrives as DBNull.Value, which passes the null check. Its
                    // ToString is an empty string, so a NULL description also returns "".
                    if (value != null) result = value.ToString();
                }
                catch (SystemException sEx)
                {
                    // Wraps the failure with its own message, which differs from the search
                    // messages so the caller can tell the two operations apart.
                    throw new ServiceException("Get Precedent Description Search Error", sEx);
                }
            }

            // Returns the description, or "" when there is no row or the column is NULL.
            return result;
        }

        /// <summary>
        /// Gets the record of the document template which corresponds to the specified primary key
        /// </summary>
        public PrecedentRegSearchDataSet GetById(int pre_id)
        {
            // Looks up by the integer primary key. The result goes into Precedent_Reg through
            // ExecuteSearch, so a missing id gives an empty table, not an exception.
            var sp = new StoredProcStatement("usp_rm_pre_GetById");
            sp.Parameters.Add(new Parameter("p_pre_id", pre_id));
            // Delegates to ExecuteSearch, which supplies the connection, the fill and the error
            // wrapping.
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Search for the document templates which have the pre_type starting with the specified text
        /// </summary>
        public PrecedentRegSearchDataSet
            SearchByType(string pre_type = "%", int max_records = 0, string fileInd = "", string active = "%", string registerType = "", bool includeBrands = false) =>
            SqlHelper.FillDataTable<PrecedentRegSearchDataSet, PrecedentRegSearchDataSet.Precedent_RegDataTable>("usp_rm_pre_SearchByType",
                new Dictionary<string, object>
                {
                    ["p_pre_type"] = pre_type,
                    ["p_max_records"] = max_records,
                    ["p_file_ind"] = fileInd,
                    ["p_pre_active"] = active,
                    ["p_pre_register"] = registerType,
                    ["p_include_brands"] = includeBrands ? "Y" : "N",
                }, 
                "Document Template Search Error");

        /// <summary>
        /// Returns multiple items, comma separated as id
        /// </summary>
        /// <param name="ids">DmsIds</param>
        /// <param name="maxRecords">max results to return</param>
        public PrecedentRegSearchDataSet
        SearchByDmsIds(IEnumerable<string> ids, int maxRecords) =>
        SqlHelper.FillDataTable<PrecedentRegSearchDataSet, PrecedentRegSearchDataSet.Precedent_RegDataTable>("usp_rm_pre_SearchByDmsIds",
            new Dictionary<string, object>
            {
                ["p_ids"] = string.Join(",", ids),
                ["p_max_records"] = maxRecords
            },
            "Unable to retrieve data");

        /// <summary>
        /// Search for the document template where pre_type equals the specified text
        /// and returns one exact match only
        /// </summary>
        public PrecedentRegSearchDataSet SearchByTypeExact(string pre_type, string brand = "") =>
            string.IsNullOrWhiteSpace(brand) ?
                SqlHelper.FillDataTable<PrecedentRegSearchDataSet, PrecedentRegSearchDataSet.Precedent_RegDataTable>(
                    "usp_rm_pre_SearchByTypeExact", new Dictionary<string, object> { ["p_pre_type"] = pre_type }, "Unable to retrieve data")
                :
                SqlHelper.FillDataTable<PrecedentRegSearchDataSet, PrecedentRegSearchDataSet.Precedent_RegDataTable>("usp_rm_prb_SearchByTypeExact", new Dictionary<string, object>
                {
                    ["p_prb_type"] = pre_type,
                    ["p_prb_brand"] = brand
                }, "Unable to retrieve data");

        /// <summary>
        /// Search for the document template by group
        /// </summary>
        public PrecedentRegSearchDataSet SearchByGroup(string pre_group, bool includeInactive, int max_records = 0, bool includeBrands = false) =>
            SqlHelper.FillDataTable<PrecedentRegSearchDataSet, PrecedentRegSearchDataSet.Precedent_RegDataTable>("usp_rm_pre_SearchByGroup", new Dictionary<string, object>
            {
                ["p_pre_group"] = pre_group,
                ["p_pre_include_inactive"] = includeInactive ? "Y" : "N",
                ["p_max_records"] = max_records,
                ["p_include_brands"] = includeBrands ? "Y" : "N"
            }, "Document Template Search Error");

        /// <summary>
        /// Search for the document templates which have the description starting with the specified text
        /// </summary>
        public PrecedentRegSearchDataSet SearchByDesc(string pre_desc, bool includeInactive = true, bool includeInactiveGroups = true, string fileType = "%", int max_records = 0, bool includeBrands = false) =>
            SqlHelper.FillDataTable<PrecedentRegSearchDataSet, PrecedentRegSearchDataSet.Precedent_RegDataTable>("usp_rm_pre_SearchByDesc", new Dictionary<string, object>
            {
                ["p_pre_desc"] = pre_desc,
                ["p_pre_include_inactive"] = includeInactive ? "Y" : "N",
                ["p_pre_include_inactive_groups"] = includeInactiveGroups ? "Y" : "N",
                ["p_file_type"] = fileType,
                ["p_max_records"] = max_records,
                ["p_include_brands"] = includeBrands ? "Y" : "N"
            }, "Document Template Search Error");


        /// <summary>
        /// Search for the document templates which have the docType
        /// </summary>
        public PrecedentRegSearchDataSet SearchByDocumentType(string docType)
        {
            // Sends the document type unchanged. Whether the match is exact or a pattern match is
            // decided by the procedure.
            var sp = new StoredProcStatement("usp_rm_pre_SearchByDocType");
            sp.Parameters.Add(new Parameter("p_pre_doc_type", docType));
            // The rows arrive in the Precedent_Reg table of a new dataset.
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Search for the document templates which have the metadata matching the specified 'title', 'author', and 'subject'
        /// </summary>
        public PrecedentRegSearchDataSet SearchByPDFMetaData(string title, string author, string subject)
        {
            // All three metadata values are always sent, even when one is null or empty. How
            // blanks are matched is left to the procedure.
            var sp = new StoredProcStatement("usp_rm_pre_SearchByPDFMetaData");
            sp.Parameters.Add(new Parameter("p_pre_import_title", title));
            sp.Parameters.Add(new Parameter("p_pre_import_author", author));
            sp.Parameters.Add(new Parameter("p_pre_import_subject", subject));
            // Shares the fill and error handling of the other single-table searches.
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Gets the description of field titles which are valid for the given document type
        /// </summary>
        public PrecedentFieldListDataSet GetFieldList(string pre_type)
        {
            // Uses PrecedentFieldListDataSet rather than the search dataset, because the field
            // list has its own table shape.
            var ds = new PrecedentFieldListDataSet();
            // Same connection and fill pattern as ExecuteSearch, written inline because the target
            // table belongs to a different dataset type.
            using (var conn = SqlManager.CreateConnection(true))
            {
                try
                {
                    // The statement is built inside the try block, so a failure while building it
                    // is also wrapped in the ServiceException.
                    var sp = new StoredProcStatement("usp_rm_pre_GetFieldList");
                    sp.Parameters.Add(new Parameter("p_pre_type", pre_type));
                    var cmd = sp.Command;
                    cmd.Connection = conn;
                    var dataAdpt = SqlManager.CreateDataAdapter(cmd);
                    // Fills PrecedentFieldList. A template type with no fields gives an empty
                    // table.
                    dataAdpt.Fill(ds.PrecedentFieldList);
                }
                catch (SystemException sEx)
                {
                    // The message names the field-list operation, not the search.
                    throw new ServiceException("Document Get Field List Error", sEx);
                }
            }

            // The caller receives a new dataset on every call.
            return ds;
        }
        /// <summary>
        /// Gets the attributes for the given document type with prefix of "pra_"
        /// </summary>
        public PrecedentRegSearchDataSet GetVariables(string pre_type)
        {
            // Returns a PrecedentRegSearchDataSet in which only Precedent_Reg_Attributes is
            // filled; Precedent_Reg and the client table stay empty.
            var ds = new PrecedentRegSearchDataSet();
            using (var conn = SqlManager.CreateConnection(true))
            {
                try
                {
                    // The attributes are selected by template type, not by the numeric id.
                    var sp = new StoredProcStatement("usp_rm_pra_GetAttributes");
                    sp.Parameters.Add(new Parameter("p_pre_type", pre_type));
                    var cmd = sp.Command;
                    cmd.Connection = conn;
                    var dataAdpt = SqlManager.CreateDataAdapter(cmd);
                    // Each result row becomes one attribute row. The pra_prc_id column links an
                    // attribute to one of the template's client rows.
                    dataAdpt.Fill(ds.Precedent_Reg_Attributes);
                }
                catch (SystemException sEx)
                {
                    // Wrapped with an attribute-specific message.
                    throw new ServiceException("Get Attributes Error", sEx);
                }
            }

            return ds;
        }
        /// <summary>
        /// Gets the clients for the given document type
        /// </summary>
        public PrecedentRegSearchDataSet GetEntities(string pre_type)
        {
            // Same pattern as GetVariables, but only the Precedent_Reg_Client table is filled.
            var ds = new PrecedentRegSearchDataSet();
            using (var conn = SqlManager.CreateConnection(true))
            {
                try
                {
                    // The clients are selected by template type, like the attributes.
                    var sp = new StoredProcStatement("usp_rm_prc_GetEntities");
                    sp.Parameters.Add(new Parameter("p_pre_type", pre_type));
                    var cmd = sp.Command;
                    cmd.Connection = conn;
                    var dataAdpt = SqlManager.CreateDataAdapter(cmd);
                    // The prc_id values read here are the keys that attribute rows point to
                    // through pra_prc_id.
                    dataAdpt.Fill(ds.Precedent_Reg_Client);
                }
                catch (SystemException sEx)
                {
                    // Wrapped with a client-specific message.
                    throw new ServiceException("Get Entities Error", sEx);
                }
            }

            return ds;
        }
        /// <summary>
        /// Creates a new empty document template record
        /// </summary>
        public PrecedentRegSearchDataSet GetNewPrecedentRegRecord(string user)
        {
            // Builds the row entirely in memory and makes no database call. The try block only
            // wraps errors raised by the typed row setters.
            try
            {
                PrecedentRegSearchDataSet.Precedent_RegRow dr = null;
                var ds = new PrecedentRegSearchDataSet();
                // NewPrecedent_RegRow creates a detached row with the table's schema. It only gets
                // the Added state once it is added to Rows below.
                dr = ds.Precedent_Reg.NewPrecedent_RegRow();
                // -1 marks a record that is not stored yet. When the row is saved,
                // gsp_rm_pre_Update receives this value in its InputOutput id parameter and writes
                // the real id back.
                dr.pre_ID = -1;
                // Every string column is set explicitly, because reading an unset column through a
                // typed property throws on DBNull.
                dr.pre_type = "";
                dr.pre_desc = "";
                // Default flag values for a new template. The same "Y"/"N" style is used for the
                // discoverable and active flags below.
                dr.pre_primary_merge = "P";
                // This is local time. UpdatePrecedentReg overwrites pre_act_date for Added rows
                // anyway, so this value mainly serves display before saving.
                dr.pre_act_date = System.DateTime.Now;
                dr.pre_act_user = user;
                // The retention period starts at zero.
                dr.pre_ret_period = 0;
                dr.pre_doc_list = "";
                dr.pre_doc_full_name = "";
                dr.pre_save_name = "";
                dr.pre_Wp_Override = "";
                dr.pre_field_list = "";
                dr.pre_group = "";
                dr.pre_register = "";
                dr.pre_prompt_list = "";
                dr.pre_discoverable = "N";
                dr.pre_active = "Y";
                dr.pre_var_tmp = "";
                dr.pre_reg_user = "";
                dr.pre_to_var = "";
                // New templates default to document type "LM".
                dr.pre_doc_type = "LM";
                dr.pre_info_type = "";
                dr.pre_import_title = "";
                dr.pre_import_author = "";
                dr.pre_import_subject = "";

                // The registration date is left as DBNull rather than given a placeholder date.
                // Save paths check Ispre_reg_dateNull and send DBNull.Value in that case.
                dr.Setpre_reg_dateNull();
                // Adding the row gives it the Added state, so passing this dataset to
                // UpdatePrecedentReg sends it with the "Add" action.
                ds.Precedent_Reg.Rows.Add(dr);
                return ds;
            }
            catch (SystemException sEx)
            {
                // Any failure while building the row is wrapped, in the same way as the database
                // methods.
                throw new ServiceException("Create document template record error", sEx);
            }
        }
        /// <summary>
        /// Import a given document template to the DB
        /// </summary>
        public int ImportPrecedentReg(PrecedentRegSearchDataSet dsImport, bool update)
        {
            // -1 is returned both for an empty import and as the starting value before the
            // database assigns an id.
            var recId = -1;

            // An empty header table returns -1 before any connection is opened. Only row [0] is
            // used later, so extra header rows are ignored.
            if (dsImport.Precedent_Reg.Count == 0)
                return -1;

            // These are declared outside the try block so that the finally block can dispose
            // whatever was created before a failure.
            IDbConnection conn = null;
            IDbTransaction tran = null;
            IDbCommand recCmd = null;
            {
                try
                {
                    conn = SqlManager.CreateConnection(true);
                    // One transaction covers the header write, the deletes, the client inserts and
                    // the attribute inserts. Nothing is committed unless every step succeeds.
                    tran = conn.BeginTransaction();

                    var sp = new StoredProcStatement("gsp_rm_pre_Update");
                    // With update true, the header row's pre_ID picks the record to modify. With
                    // update false, a new record is added and its id comes back through p_pre_id.
                    sp.Parameters.Add(new Parameter("p_action", update ? "Modify" : "Add"));
                    // The header's own act date and user are sent as they are; this path does not
                    // set a new timestamp.
                    sp.Parameters.Add(new Parameter("p_pre_act_date", dsImport.Precedent_Reg[0].pre_act_date));
                    sp.Parameters.Add(new Parameter("p_pre_act_user", dsImport.Precedent_Reg[0].pre_act_user));
                    sp.Parameters.Add(new Parameter("p_pre_active", dsImport.Precedent_Reg[0].pre_active));
                    sp.Parameters.Add(new Parameter("p_pre_desc", dsImport.Precedent_Reg[0].pre_desc));
                    sp.Parameters.Add(new Parameter("p_pre_discoverable", dsImport.Precedent_Reg[0].pre_discoverable));
                    sp.Parameters.Add(new Parameter("p_pre_doc_full_name", dsImport.Precedent_Reg[0].pre_doc_full_name));
                    sp.Parameters.Add(new Parameter("p_pre_doc_list", dsImport.Precedent_Reg[0].pre_doc_list));
                    sp.Parameters.Add(new Parameter("p_pre_field_list", dsImport.Precedent_Reg[0].pre_field_list));
                    sp.Parameters.Add(new Parameter("p_pre_group", dsImport.Precedent_Reg[0].pre_group));
                    // InputOutput lets the procedure return the assigned id for "Add" and echo the
                    // existing id for "Modify".
                    sp.Parameters.Add(new Parameter("p_pre_id", dsImport.Precedent_Reg[0].pre_ID, ParameterDirection.InputOutput));
                    sp.Parameters.Add(new Parameter("p_pre_primary_merge", dsImport.Precedent_Reg[0].pre_primary_merge));
                    sp.Parameters.Add(new Parameter("p_pre_prompt_list", dsImport.Precedent_Reg[0].pre_prompt_list));
                    sp.Parameters.Add(new Parameter("p_pre_register", dsImport.Precedent_Reg[0].pre_register));
                    sp.Parameters.Add(new Parameter("p_pre_ret_period", dsImport.Precedent_Reg[0].pre_ret_period));
                    sp.Parameters.Add(new Parameter("p_pre_save_name", dsImport.Precedent_Reg[0].pre_save_name));
                    sp.Parameters.Add(new Parameter("p_pre_type", dsImport.Precedent_Reg[0].pre_type));
                    sp.Parameters.Add(new Parameter("p_pre_wp_override", dsImport.Precedent_Reg[0].pre_Wp_Override));
                    sp.Parameters.Add(new Parameter("p_pre_var_tmp", dsImport.Precedent_Reg[0].pre_var_tmp));
                    sp.Parameters.Add(new Parameter("p_pre_reg_user", dsImport.Precedent_Reg[0].pre_reg_user));
                    sp.Parameters.Add(new Parameter("p_pre_to_var", dsImport.Precedent_Reg[0].pre_to_var));
                    sp.Parameters.Add(new Parameter("p_pre_doc_type", dsImport.Precedent_Reg[0].pre_doc_type));
                    sp.Parameters.Add(new Parameter("p_pre_info_type", dsImport.Precedent_Reg[0].pre_info_type));
                    sp.Parameters.Add(new Parameter("p_pre_import_title", dsImport.Precedent_Reg[0].pre_import_title));
                    sp.Parameters.Add(new Parameter("p_pre_import_author", dsImport.Precedent_Reg[0].pre_import_author));
                    sp.Parameters.Add(new Parameter("p_pre_import_subject", dsImport.Precedent_Reg[0].pre_import_subject));
                    // A null registration date cannot be read through the typed property, so it is
                    // checked first and sent as DBNull.Value.
                    if (dsImport.Precedent_Reg[0].Ispre_reg_dateNull())
                    {
                        sp.Parameters.Add(new Parameter("p_pre_reg_date", System.DBNull.Value));
                    }
                    else
                    {
                        sp.Parameters.Add(new Parameter("p_pre_reg_date", dsImport.Precedent_Reg[0].pre_reg_date));
                    }

                    recCmd = sp.Command;
                    recCmd.Connection = conn;
                    // Each command must be enlisted in the transaction explicitly, or it would not
                    // run as part of the transaction.
                    recCmd.Transaction = tran;
                    SqlManager.ExecuteNonQuery(recCmd);
                    // Reads back the id written by the procedure. The lookup uses the "@"-prefixed
                    // name, and the cast expects an integer value.
                    recId = (int)((IDataParameter)recCmd.Parameters["@p_pre_id"]).Value;

                    // On update, all existing attributes and clients of the template are removed
                    // and then re-added from the import, so the import replaces them instead of
                    // merging.
                    if (update)
                    {
                        // Attributes are removed before clients, since attribute rows can point to
                        // a client through pra_prc_id.
                        sp = new StoredProcStatement("usp_rm_pra_DeleteAll");
                        sp.Parameters.Clear();
                        sp.Parameters.Add(new Parameter("p_pre_id", recId));
                        recCmd = sp.Command;
                        recCmd.Connection = conn;
                        recCmd.Transaction = tran;
                        SqlManager.ExecuteNonQuery(recCmd);

                        sp = new StoredProcStatement("usp_rm_prc_DeleteAll");
                        sp.Parameters.Clear();
                        sp.Parameters.Add(new Parameter("p_pre_id", recId));
                        recCmd = sp.Command;
                        recCmd.Connection = conn;
                        recCmd.Transaction = tran;
                        SqlManager.ExecuteNonQuery(recCmd);
                    }

                    // Maps each client's prc_id in the imported dataset to the id the database
                    // assigns. For example, an imported client with prc_id 7 that is stored as 152
                    // makes an attribute with pra_prc_id 7 be saved with 152.
                    var dictClientIds = new Dictionary<int, int>();
                    int recNewClientID;
                    // Clients are inserted before attributes, so the map is complete when
                    // attributes look up their client.
                    foreach (var dr in dsImport.Precedent_Reg_Client)
                    {
                        sp = new StoredProcStatement("gsp_rm_prc_Update");
                        sp.Parameters.Clear();
                        sp.Parameters.Add(new Parameter("p_action", "Add"));
                        // -1 with InputOutput asks the procedure to assign a new client id, which
                        // is read back after the call.
                        sp.Parameters.Add(new Parameter("p_prc_id", -1, ParameterDirection.InputOutput));
                        sp.Parameters.Add(new Parameter("p_prc_pre_id", recId));
                        sp.Parameters.Add(new Parameter("p_prc_description", dr.prc_description));
                        sp.Parameters.Add(new Parameter("p_prc_type", dr.prc_type));
                        sp.Parameters.Add(new Parameter("p_prc_party_type", dr.prc_party_type));
                        sp.Parameters.Add(new Parameter("p_prc_number", dr.prc_number));
                        // Client and attribute rows get the current time as act date, but take the
                        // act user from the header row rather than from their own rows.
                        sp.Parameters.Add(new Parameter("p_prc_act_date", System.DateTime.Now));
                        sp.Parameters.Add(new Parameter("p_prc_act_user", dsImport.Precedent_Reg[0].pre_act_user));
                        recCmd = sp.Command;
                        recCmd.Connection = conn;
                        recCmd.Transaction = tran;
                        SqlManager.ExecuteNonQuery(recCmd);
                        recNewClientID = (int)((IDataParameter)recCmd.Parameters["@p_prc_id"]).Value;
                        // Dictionary.Add throws ArgumentException when two imported clients share
                        // a prc_id. That is a SystemException, so it is wrapped below and the
                        // transaction is never committed.
                        dictClientIds.Add(dr.prc_id, recNewClientID);
                    }

                    foreach (var dr in dsImport.Precedent_Reg_Attributes)
                    {
                        sp = new StoredProcStatement("gsp_rm_pra_Update");
                        sp.Parameters.Clear();
                        sp.Parameters.Add(new Parameter("p_action", "Add"));
                        // This id is input only, so the ids assigned to new attributes are not
                        // read back.
                        sp.Parameters.Add(new Parameter("p_pra_id", -1));
                        sp.Parameters.Add(new Parameter("p_pra_pre_id", recId));
                        sp.Parameters.Add(new Parameter("p_pra_field_id", dr.pra_field_id));
                        sp.Parameters.Add(new Parameter("p_pra_form_fields", dr.pra_form_fields));
                        sp.Parameters.Add(new Parameter("p_pra_import", dr.pra_import));
                        sp.Parameters.Add(new Parameter("p_pra_export", dr.pra_export));
                        // An attribute with no client link is stored with a NULL client id.
                        if (dr.Ispra_prc_idNull())
                        {
                            sp.Parameters.Add(new Parameter("p_pra_prc_id", System.DBNull.Value));
                        }
                        else
                        {
                            // The imported client id is translated through the map. A pra_prc_id
                            // that matches no imported client throws KeyNotFoundException, which
                            // also ends the import without a commit.
                            sp.Parameters.Add(new Parameter("p_pra_prc_id", dictClientIds[dr.pra_prc_id]));
                        }
                        sp.Parameters.Add(new Parameter("p_pra_act_date", System.DateTime.Now));
                        sp.Parameters.Add(new Parameter("p_pra_act_user", dsImport.Precedent_Reg[0].pre_act_user));
                        recCmd = sp.Command;
                        recCmd.Connection = conn;
                        recCmd.Transaction = tran;
                        SqlManager.ExecuteNonQuery(recCmd);
                    }

                    // The commit is the last step, so a failure anywhere above leaves the
                    // transaction uncommitted.
                    tran.Commit();
                }
                catch (SystemException sEx)
                {
                    throw new ServiceException("Import document template record error", sEx);
                }
                finally
                {
                    // The null-conditional calls handle failures that happen before an object
                    // exists; if CreateConnection throws, all three are still null.
                    recCmd?.Dispose();
                    tran?.Dispose();
                    conn?.Dispose();
                }
            }

            // Returns the new id for an add, or the existing id for a modify.
            return recId;
        }
        /// <summary>
        /// Updates the document template record
        /// </summary>
        public int UpdatePrecedentReg(PrecedentRegSearchDataSet dsPrecedentReg)
        {
            // Stays 0 when no row has the Added state, so callers get 0 for a save that only
            // modifies rows.
            int recId = 0;
            string action = "";

            using (var conn = SqlManager.CreateConnection(true))
            {
                try
                {
                    // Returns 0 without making any call.
                    if (dsPrecedentReg.Precedent_Reg == null)
                        return 0;

                    // Each row is sent with its own command and no transaction. If a later row
                    // fails, rows already sent stay saved.
                    foreach (PrecedentRegSearchDataSet.Precedent_RegRow dr in dsPrecedentReg.Precedent_Reg.Rows)
                    {
                        // The action is chosen from the row state. Unchanged, Deleted and Detached
                        // rows are skipped before any column is read, which matters because a
                        // Deleted row's current values cannot be read. Deletions go through
                        // DeletePrecedentReg instead.
                        switch (dr.RowState)
                        {
                            case DataRowState.Added:
                                action = "Add";
                                // Added rows are stamped with the current time before sending,
                                // which replaces the default set by GetNewPrecedentRegRecord.
                                // Modified rows keep the act date the caller set.
                                dr.pre_act_date = System.DateTime.Now;
                                break;
                            case DataRowState.Modified:
                                action = "Modify";
                                break;
                            default:
                                continue;
                        }

                        var sp = new StoredProcStatement("gsp_rm_pre_Update");
                        sp.Parameters.Add(new Parameter("p_action", action));
                        sp.Parameters.Add(new Parameter("p_pre_act_date", dr.pre_act_date));
                        sp.Parameters.Add(new Parameter("p_pre_act_user", dr.pre_act_user));
                        sp.Parameters.Add(new Parameter("p_pre_active", dr.pre_active));
                        sp.Parameters.Add(new Parameter("p_pre_desc", dr.pre_desc));
                        sp.Parameters.Add(new Parameter("p_pre_discoverable", dr.pre_discoverable));
                        sp.Parameters.Add(new Parameter("p_pre_doc_full_name", dr.pre_doc_full_name));
                        sp.Parameters.Add(new Parameter("p_pre_doc_list", dr.pre_doc_list));
                        sp.Parameters.Add(new Parameter("p_pre_field_list", dr.pre_field_list));
                        sp.Parameters.Add(new Parameter("p_pre_group", dr.pre_group));
                        // InputOutput, so for an Added row the procedure can return the id it
                        // assigned.
                        sp.Parameters.Add(new Parameter("p_pre_id", dr.pre_ID, ParameterDirection.InputOutput));
                        sp.Parameters.Add(new Parameter("p_pre_primary_merge", dr.pre_primary_merge));
                        sp.Parameters.Add(new Parameter("p_pre_prompt_list", dr.pre_prompt_list));
                        sp.Parameters.Add(new Parameter("p_pre_register", dr.pre_register));
                        sp.Parameters.Add(new Parameter("p_pre_ret_period", dr.pre_ret_period));
                        sp.Parameters.Add(new Parameter("p_pre_save_name", dr.pre_save_name));
                        sp.Parameters.Add(new Parameter("p_pre_type", dr.pre_type));
                        sp.Parameters.Add(new Parameter("p_pre_wp_override", dr.pre_Wp_Override));
                        sp.Parameters.Add(new Parameter("p_pre_var_tmp", dr.pre_var_tmp));
                        sp.Parameters.Add(new Parameter("p_pre_reg_user", dr.pre_reg_user));
                        sp.Parameters.Add(new Parameter("p_pre_to_var", dr.pre_to_var));
                        sp.Parameters.Add(new Parameter("p_pre_doc_type", dr.pre_doc_type));
                        sp.Parameters.Add(new Parameter("p_pre_info_type", dr.pre_info_type));
                        sp.Parameters.Add(new Parameter("p_pre_import_title", dr.pre_import_title));
                        sp.Parameters.Add(new Parameter("p_pre_import_author", dr.pre_import_author));
                        sp.Parameters.Add(new Parameter("p_pre_import_subject", dr.pre_import_subject));
                        // A null registration date is sent as DBNull.Value, because the typed
                        // getter throws on a null column.
                        if (dr.Ispre_reg_dateNull())
                        {
                            sp.Parameters.Add(new Parameter("p_pre_reg_date", System.DBNull.Value));
                        }
                        else
                        {
                            sp.Parameters.Add(new Parameter("p_pre_reg_date", dr.pre_reg_date));
                        }

                        var cmd = sp.Command;
                        cmd.Connection = conn;
                        SqlManager.ExecuteNonQuery(cmd);
                        // The row still has the Added state after the call, since nothing here
                        // accepts changes. The check therefore still identifies rows that were
                        // newly inserted.
                        if (dr.RowState == DataRowState.Added)
                        {
                            // Overwritten for each Added row. If two rows are added, the second
                            // row's id is returned. The new id is not written back into the row;
                            // it reaches the caller only through the return value.
                            recId = (int)((IDataParameter)cmd.Parameters["@p_pre_id"]).Value;
                        }
                    }
                }
                catch (SystemException sEx)
                {
                    // Rows processed before the failure have already been written.
                    throw new ServiceException("Unable to update document template", sEx);
                }
                finally
                {
                    // Closes the connection explicitly when it is open. The using block then
                    // disposes it.
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
                }
            }

            return recId;
        }
        /// <summary>
        /// Deletes the documents template corresponding to the specified record
        /// </summary>
        public void DeletePrecedentReg(DeleteDataSet dds)
        {
            // Sends one delete call per row of the Delete table, with that row's act date, act
            // user and id. An empty table makes no calls.
            using (var conn = SqlManager.CreateConnection(true))
            {
                try
                {
                    // There is no transaction, so rows deleted before a failure stay deleted.
                    foreach (DeleteDataSet.DeleteRow dr in dds.Delete.Rows)
                    {
                        var sp = new StoredProcStatement("gsp_rm_pre_Delete");
                        sp.Parameters.Add(new Parameter("p_action", "Delete"));
                        sp.Parameters.Add(new Parameter("p_pre_act_date", dr.act_date));
                        sp.Parameters.Add(new Parameter("p_pre_act_user", dr.act_user));
                        sp.Parameters.Add(new Parameter("p_pre_id ", dr.id));

                        var cmd = sp.Command;
                        cmd.Connection = conn;
                        SqlManager.ExecuteNonQuery(cmd);
                    }
                }
                catch (SystemException sEx)
                {
                    // Wraps the failure in a ServiceException with a delete-specific message.
                    throw new ServiceException("Unable to delete document template", sEx);
                }
                finally
                {
                    // Same close-then-dispose handling as the update methods.
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
                }
            }
        }
        /// <summary>
        /// Updates the attributes of the document template corresponding to the specified document type
        /// </summary>
        public void UpdatePrecedentRegAttribute(PrecedentRegSearchDataSet ds)
        {
            // Uses the same row-state handling as UpdatePrecedentReg, applied to
            // Precedent_Reg_Attributes.
            string action = "";

            using (var conn = SqlManager.CreateConnection(true))
            {
                try
                {
                    // Unchanged and Deleted attribute rows are skipped; deletions use
                    // DeletePrecedentRegAttribute.
                    foreach (PrecedentRegSearchDataSet.Precedent_Reg_AttributesRow dr in ds.Precedent_Reg_Attributes.Rows)
                    {
                        switch (dr.RowState)
                        {
                            case DataRowState.Added:
                                action = "Add";
                                // Only Added rows get a new act date. Modified rows keep the date
                                // already in the row.
                                dr.pra_act_date = System.DateTime.Now;
                                break;
                            case DataRowState.Modified:
                                action = "Modify";
                                break;
                            default:
                                continue;
                        }

                        var sp = new StoredProcStatement("gsp_rm_pra_Update");
                        sp.Parameters.Add(new Parameter("p_action", action));
                        // The id is passed as input only, so the id the database assigns to a new
                        // attribute is not returned to the caller.
                        sp.Parameters.Add(new Parameter("p_pra_id", dr.pra_id));
                        // The template id is taken from the row, so the caller must set pra_pre_id
                        // to a stored template id before an "Add".
                        sp.Parameters.Add(new Parameter("p_pra_pre_id", dr.pra_pre_id));
                        sp.Parameters.Add(new Parameter("p_pra_field_id", dr.pra_field_id));
                        sp.Parameters.Add(new Parameter("p_pra_form_fields", dr.pra_form_fields));
                        sp.Parameters.Add(new Parameter("p_pra_import", dr.pra_import));
                        sp.Parameters.Add(new Parameter("p_pra_export", dr.pra_export));
                        if (dr.Ispra_prc_idNull())
                        {
                            sp.Parameters.Add(new Parameter("p_pra_prc_id", System.DBNull.Value));
                        }
                        else
                        {
                            // Unlike the import path, the client id is sent as it is, so it must
                            // already be a stored client id.
                            sp.Parameters.Add(new Parameter("p_pra_prc_id", dr.pra_prc_id));
                        }
                        sp.Parameters.Add(new Parameter("p_pra_act_date", dr.pra_act_date));
                        sp.Parameters.Add(new Parameter("p_pra_act_user", dr.pra_act_user));

                        var cmd = sp.Command;
                        cmd.Connection = conn;
                        SqlManager.ExecuteNonQuery(cmd);
                    }
                }
                catch (SystemException sEx)
                {
                    // Attribute rows saved before a failure stay saved, because there is no
                    // transaction.
                    throw new ServiceException("Unable to update document template attribute", sEx);
                }
                finally
                {
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
                }
            }
        }

        /// <summary>
        /// Updates the clients for the document template and document type specified
        /// </summary>
        public void UpdatePrecedentRegClient(PrecedentRegSearchDataSet ds)
        {
            // Uses the same row-state handling, applied to Precedent_Reg_Client.
            string action = "";

            using (var conn = SqlManager.CreateConnection(true))
            {
                try
                {
                    foreach (PrecedentRegSearchDataSet.Precedent_Reg_ClientRow dr in ds.Precedent_Reg_Client.Rows)
                    {
                        switch (dr.RowState)
                        {
                            case DataRowState.Added:
                                action = "Add";
                                // Added client rows are stamped with the current time. Modified
                                // rows keep their existing act date.
                                dr.prc_act_date = System.DateTime.Now;
                                break;
                            case DataRowState.Modified:
                                action = "Modify";
                                break;
                            default:
                                continue;
                        }

                        var sp = new StoredProcStatement("gsp_rm_prc_Update");
                        sp.Parameters.Add(new Parameter("p_action", action));
                        // Input only: a new client's assigned id is not read back, so attributes
                        // that need it must get it from a later read such as GetEntities.
                        sp.Parameters.Add(new Parameter("p_prc_id", dr.prc_id));
                        // The row must already carry the id of a stored template.
                        sp.Parameters.Add(new Parameter("p_prc_pre_id", dr.prc_pre_id));
                        sp.Parameters.Add(new Parameter("p_prc_description", dr.prc_description));
                        sp.Parameters.Add(new Parameter("p_prc_type", dr.prc_type));
                        sp.Parameters.Add(new Parameter("p_prc_party_type", dr.prc_party_type));
                        sp.Parameters.Add(new Parameter("p_prc_number", dr.prc_number));
                        sp.Parameters.Add(new Parameter("p_prc_act_user", dr.prc_act_user));
                        sp.Parameters.Add(new Parameter("p_prc_act_date", dr.prc_act_date));

                        var cmd = sp.Command;
                        cmd.Connection = conn;
                        SqlManager.ExecuteNonQuery(cmd);
                    }
                }
                catch (SystemException sEx)
                {
                    // Client rows saved before a failure stay saved.
                    throw new ServiceException("Unable to update document template client", sEx);
                }
                finally
                {
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
                }
            }
        }

        /// <summary>
        /// Deletes the attribute corresponding to the specified record
        /// </summary>
        public void DeletePrecedentRegAttribute(DeleteDataSet dds)
        {
            // Sends one gsp_rm_pra_Delete call per Delete row, using the same row layout as
            // DeletePrecedentReg.
            using (var conn = SqlManager.CreateConnection(true))
            {
                try
                {
                    foreach (DeleteDataSet.DeleteRow dr in dds.Delete.Rows)
                    {
                        var sp = new StoredProcStatement("gsp_rm_pra_Delete");
                        sp.Parameters.Add(new Parameter("p_action", "Delete"));
                        sp.Parameters.Add(new Parameter("p_pra_act_date", dr.act_date));
                        sp.Parameters.Add(new Parameter("p_pra_act_user", dr.act_user));
                        sp.Parameters.Add(new Parameter("p_pra_id ", dr.id));

                        var cmd = sp.Command;
                        cmd.Connection = conn;
                        SqlManager.ExecuteNonQuery(cmd);
                    }
                }
                catch (SystemException sEx)
                {
                    // Wrapped with an attribute-specific delete message.
                    throw new ServiceException("Unable to delete document template attribute", sEx);
                }
                finally
                {
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
                }
            }
        }
        /// <summary>
        /// Deletes the client corresponding to the specified record
        /// </summary>
        public void DeletePrecedentRegClient(DeleteDataSet dds)
        {
            // Sends one gsp_rm_prc_Delete call per Delete row.
            using (var conn = SqlManager.CreateConnection(true))
            {
                try
                {
                    foreach (DeleteDataSet.DeleteRow dr in dds.Delete.Rows)
                    {
                        var sp = new StoredProcStatement("gsp_rm_prc_Delete");
                        sp.Parameters.Add(new Parameter("p_action", "Delete"));
                        sp.Parameters.Add(new Parameter("p_prc_act_date", dr.act_date));
                        sp.Parameters.Add(new Parameter("p_prc_act_user", dr.act_user));
                        sp.Parameters.Add(new Parameter("p_prc_id ", dr.id));

                        var cmd = sp.Command;
                        cmd.Connection = conn;
                        SqlManager.ExecuteNonQuery(cmd);
                    }
                }
                catch (SystemException sEx)
                {
                    // Wrapped with a client-specific delete message.
                    throw new ServiceException("Unable to delete document template client", sEx);
                }
                finally
                {
                    if (conn.State.Equals(ConnectionState.Open))
                        conn.Close();
                }
            }
        }

        /// <summary>
        /// Uses the single-type FillDataTable overload, so the caller gets the brand table alone
        /// rather than a whole dataset.
        /// </summary>
        public PrecedentRegSearchDataSet.Precedent_Reg_BrandDataTable GetBrandedPrecDetailsById(int prb_id) =>
            SqlHelper.FillDataTable<PrecedentRegSearchDataSet.Precedent_Reg_BrandDataTable>
            ("usp_rm_prb_GetDetailsById", new Dictionary<string, object>
            {
                ["p_prb_id"] = prb_id,
            }, "Unable to retrieve data");

        /// <summary>
        /// Passes null instead of a parameter dictionary, because the procedure takes no arguments.
        /// The rows land in Precedent_Reg.
        /// </summary>
        public PrecedentRegSearchDataSet GetBrandedPrecAll() =>
            SqlHelper.FillDataTable<PrecedentRegSearchDataSet, PrecedentRegSearchDataSet.Precedent_RegDataTable>("usp_rm_prb_GetAll", null, "Unable to retrieve data");

        /// <summary>
        /// Looks up one branded record by id, with the results in Precedent_Reg.
        /// </summary>
        public PrecedentRegSearchDataSet GetBrandedPrecById(int prb_id) =>
            SqlHelper.FillDataTable<PrecedentRegSearchDataSet, PrecedentRegSearchDataSet.Precedent_RegDataTable>
            ("usp_rm_prb_GetById", new Dictionary<string, object>
            {
                ["p_prb_id"] = prb_id,
            }, "Unable to retrieve data");

        /// <summary>
        /// Calls the same procedure with the same parameters that SearchByTypeExact uses when its
        /// brand argument is not blank.
        /// </summary>
        public PrecedentRegSearchDataSet SearchBrandedByTypeExact(string type, string brand) =>
            SqlHelper.FillDataTable<PrecedentRegSearchDataSet, PrecedentRegSearchDataSet.Precedent_RegDataTable>
            ("usp_rm_prb_SearchByTypeExact", new Dictionary<string, object>
            {
                ["p_prb_type"] = type,
                ["p_prb_brand"] = brand
            }, "Unable to retrieve data");

        /// <summary>
        /// Delete rows go through SqlHelper.DeleteRecords, which is given the procedure name and
        /// the names of the date, user and id parameters.
        /// </summary>
        public void DeleteBrandedPrecedentReg(DeleteDataSet dds) =>
            SqlHelper.DeleteRecords("gsp_rm_prb_Delete", dds, "p_prb_act_date", "p_prb_act_user", "p_prb_id", "Unable to delete record(s)");

        /// <summary>
        /// Passes the name of the prb_id column together with the table and procedure. The int
        /// result comes from SqlHelper.UpdateRecords.
        /// </summary>
        public int UpdateBrandedPrecedentReg(PrecedentRegSearchDataSet.Precedent_Reg_BrandDataTable precDT) =>
            SqlHelper.UpdateRecords("gsp_rm_prb_Update", precDT, "Error updating branded precedent", precDT.prb_idColumn.ColumnName);

        /// <summary>
        /// Reuses the template field-list procedure, with an empty template type and the branded id
        /// as the selector.
        /// </summary>
        public PrecedentFieldListDataSet GetBrandedFieldList(int prb_id) =>
            SqlHelper.FillDataTable<PrecedentFieldListDataSet, PrecedentFieldListDataSet.PrecedentFieldListDataTable>
            ("usp_rm_pre_GetFieldList", new Dictionary<string, object>
            {
                ["p_pre_type"] = string.Empty,
                ["p_prb_id"] = prb_id,
            }, "Unable to retrieve data");

        /// <summary>
        /// Returns infoType as given whenever it is not null, even when it is empty. Otherwise it
        /// reads pre_info_type from the exact-match template for mfoType.
        /// </summary>
        public string GetInfoTypeOrDefault(string mfoType, string infoType = null)
        {
            if (infoType != null)
            {
                return infoType;
            }

            // No brand is passed, so this always uses the unbranded exact-match procedure.
            var ds = SearchByTypeExact(mfoType);
            // No matching template gives an empty string rather than null.
            if (ds.Precedent_Reg == null || ds.Precedent_Reg.Rows.Count == 0)
            {
                return string.Empty;
            }

            // Only the first matching row is used.
            infoType = ds.Precedent_Reg.FirstOrDefault().pre_info_type;

            // A null value is turned into an empty string, so the method never returns null.
            return infoType ?? string.Empty;
        }
    }
}
