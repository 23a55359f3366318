/*
 * Reads and writes new-client enquiry records in the database, mostly through stored procedures
 * and once through generated SQL. Each public method opens its own connection with SqlManager,
 * runs its command (one per row in Save), and closes the connection in a finally block. Any
 * SystemException raised inside is wrapped in a ServiceException whose message names the failed
 * operation. FetchNewRecord builds an unsaved row in memory, and Save later sends it through
 * GetUpdateProc, which chooses Add or Update from the row's state. Delete and Save run inside a
 * transaction and roll it back on failure; the class keeps no fields, so calls share no state.
 */
namespace SolriVex.PracticeManagement.ApplicationService.NewClientEnquiry
{
    using System;
    using System.Data;
    using System.Xml.Linq;
    using SolriVex.PracticeManagement.ApplicationService.Exception;
    using SolriVex.PracticeManagement.ApplicationService.Parameters;
    using SolriVex.PracticeManagement.ApplicationService.TaskManagement;
    using SolriVex.PracticeManagement.DataSets;
    using SolriVex.Sql;
    using SolriVex.Sql.Statements;
    using SolriVex.Sql.Tokens;

    /// <summary>
    /// Deriving from MarshalByRefObject lets callers in another application domain use an instance
    /// by reference, with each method call running where the object lives.
    /// </summary>
    public class NewClientManager : MarshalByRefObject
    {
        #region METHODS
        /// <summary>
        /// Gets the update proc.
        /// </summary>
        /// <param name="dataRow">The data row.</param>
        /// <param name="user">The user.</param>
        private static StoredProcStatement GetUpdateProc(NewClientDataSet.NewClientRow dataRow, string user)
        {
            // Builds the insert-or-update call for one row: every column the procedure takes
            // becomes a named parameter, so the procedure's parameter list and this method must
            // change together.
            var proc = new StoredProcStatement("gsp_nce_nce_Update");
            string actionString = "Add";
            // The action follows the row state, so a row from FetchNewRecord (state Added) is sent
            // as "Add", and any other state reaching here, Modified or Unchanged, is sent as
            // "Update".
            if (dataRow.RowState != DataRowState.Added)
            {
                actionString = "Update";
            }

            proc.Parameters.Add(new Parameter("p_action", actionString));

            // All Non-Nullable Columns
            proc.Parameters.Add(new Parameter("p_nce_act_date", dataRow.nce_act_date, ParameterDirection.InputOutput));
            // The acting user is the caller's user argument, not the row's nce_act_user value, so
            // the last saver is recorded whatever the row holds.
            proc.Parameters.Add(new Parameter("p_nce_act_user", user));
            proc.Parameters.Add(new Parameter("p_nce_author", dataRow.nce_author));
            proc.Parameters.Add(new Parameter("p_nce_decline_remarks", dataRow.nce_decline_remarks));
            proc.Parameters.Add(new Parameter("p_nce_details", dataRow.nce_details));
            proc.Parameters.Add(new Parameter("p_nce_enq_inj_party", dataRow.nce_enq_inj_party));
            proc.Parameters.Add(new Parameter("p_nce_enq_no", dataRow.nce_enq_no));
            proc.Parameters.Add(new Parameter("p_nce_est_fees", dataRow.nce_est_fees));
            proc.Parameters.Add(new Parameter("p_nce_first_names", dataRow.nce_first_names));
            proc.Parameters.Add(new Parameter("p_nce_id", dataRow.nce_id));
            proc.Parameters.Add(new Parameter("p_nce_interview_remarks", dataRow.nce_interview_remarks));
            proc.Parameters.Add(new Parameter("p_nce_post_code", dataRow.nce_post_code));
            proc.Parameters.Add(new Parameter("p_nce_proceed", dataRow.nce_proceed));
            proc.Parameters.Add(new Parameter("p_nce_refer_code", dataRow.nce_refer_code));
            proc.Parameters.Add(new Parameter("p_nce_refer_remarks", dataRow.nce_refer_remarks));
            proc.Parameters.Add(new Parameter("p_nce_refer_type", dataRow.nce_refer_type));
            proc.Parameters.Add(new Parameter("p_nce_referred_to", dataRow.nce_referred_to));
            proc.Parameters.Add(new Parameter("p_nce_status", dataRow.nce_status));
            proc.Parameters.Add(new Parameter("p_nce_status_date", dataRow.nce_status_date));
            proc.Parameters.Add(new Parameter("p_nce_suburb", dataRow.nce_suburb));
            proc.Parameters.Add(new Parameter("p_nce_surname", dataRow.nce_surname));
            proc.Parameters.Add(new Parameter("p_nce_title", dataRow.nce_title));
            proc.Parameters.Add(new Parameter("p_nce_type", dataRow.nce_type));
            proc.Parameters.Add(new Parameter("p_nce_work_unit", dataRow.nce_work_unit));

            proc.Parameters.Add(new Parameter("p_nce_appointment_id", dataRow.nce_appointment_id));
            proc.Parameters.Add(new Parameter("p_nce_appointment_calendar", dataRow.nce_appointment_calendar));

            // This parameter always receives an empty string and takes nothing from the row.
            proc.Parameters.Add(new Parameter("p_nce_wit", string.Empty));

            proc.Parameters.Add(new Parameter("p_nce_street_address", dataRow.nce_street_address));
            proc.Parameters.Add(new Parameter("p_nce_street_address_extra_info", dataRow.nce_street_address_extra_info));
            proc.Parameters.Add(new Parameter("p_nce_country_code", dataRow.nce_country_code));
            proc.Parameters.Add(new Parameter("p_nce_country", dataRow.nce_country));
            proc.Parameters.Add(new Parameter("p_nce_gender", dataRow.nce_gender));
            proc.Parameters.Add(new Parameter("p_nce_state", dataRow.nce_state));
            proc.Parameters.Add(new Parameter("p_nce_email", dataRow.nce_email));
            proc.Parameters.Add(new Parameter("p_nce_phone_number", dataRow.nce_phone_number));
            proc.Parameters.Add(new Parameter("p_nce_mobile_phone_number", dataRow.nce_mobile_phone_number));

            // Nullable Columns
            if (dataRow.Isnce_clientNull())
            {
                // Each nullable column is tested first, because reading a null column through its
                // typed property throws; a null is sent as DBNull.Value instead.
                proc.Parameters.Add(new Parameter("p_nce_client", DBNull.Value));
            }
            else
            {
                // nce_client is null only if it was explicitly set null; FetchNewRecord sets it to
                // an empty string, so a new row sends an empty string here, not DBNull.
                proc.Parameters.Add(new Parameter("p_nce_client", dataRow.nce_client));
            }

            if (dataRow.Isnce_interview_assignedNull())
            {
                proc.Parameters.Add(new Parameter("p_nce_interview_assigned", DBNull.Value));
            }
            else
            {
                proc.Parameters.Add(new Parameter("p_nce_interview_assigned", dataRow.nce_interview_assigned));
            }

            if (dataRow.Isnce_interview_dateNull())
            {
                proc.Parameters.Add(new Parameter("p_nce_interview_date", DBNull.Value));
            }
            else
            {
                proc.Parameters.Add(new Parameter("p_nce_interview_date", dataRow.nce_interview_date));
            }

            if (dataRow.Isnce_matterNull())
            {
                proc.Parameters.Add(new Parameter("p_nce_matter", DBNull.Value));
            }
            else
            {
                proc.Parameters.Add(new Parameter("p_nce_matter", dataRow.nce_matter));
            }

            // The statement is returned unbound; Save attaches the connection and transaction
            // before running it.
            return proc;
        }

        /// <summary>
        /// creates a matter table and populates it with  data from a matched new client table entry
        /// </summary>
        /// <param name="enquiryNo">The enquiry number.</param>
        /// <param name="user">The user.</param>
        /// <returns>returns the updated matter_master.matt_number</returns>
        /// <exception cref="ServiceException">New Client Manager: Create Matter Failed</exception>
        public int CreateMatter(int enquiryNo, string user)
        {
            // Declared outside the try so the finally block can close it even when the connection
            // was never opened.
            IDbConnection cn = null;

            try
            {
                // The true argument is passed to SqlManager.CreateConnection unchanged in every
                // method of this class.
                cn = SqlManager.CreateConnection(true);
                var proc = new StoredProcStatement("srvnce_add_matter");

                proc.Parameters.Add(new Parameter("p_enq_no", enquiryNo));
                proc.Parameters.Add(new Parameter("p_login_user", user));
                // The matter number is returned through this output parameter; the initial 0 only
                // gives it a typed starting value.
                proc.Parameters.Add(new Parameter("p_matter", 0, ParameterDirection.Output));

                IDbCommand cd = proc.Command;
                cd.Connection = cn;

                // The procedure runs without an explicit transaction.
                SqlManager.ExecuteNonQuery(cd);

                // The output value is read back from the built command, where the parameter
                // appears under the name "@p_matter".
                var param = cd.Parameters["@p_matter"] as IDbDataParameter;
                // A null or non-int value makes this cast throw a SystemException, which the catch
                // below wraps like any database error.
                return (int)param.Value;
            }
            catch (SystemException e)
            {
                // The original exception is kept as the inner exception, so callers can still
                // inspect the database error.
                ServiceException se = new ServiceException("New Client Manager: Create Matter Failed", e);
                throw (se);
            }
            finally
            {
                // The finally block runs after the return above, so the connection is closed on
                // success as well as on failure.
                if (cn != null)
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Searches the specified option.
        /// </summary>
        /// <param name="option">The option.</param>
        /// <param name="searchText">The search text.</param>
        /// <param name="maxRecords">The max records.</param>
        public NewClientDataSet.NewClientDataTable Search(string option, string searchText, int maxRecords)
        {
            IDbConnection cn = null;
            try
            {
                cn = SqlManager.CreateConnection(true);

                // The option, search text and record limit are passed straight to the procedure,
                // which decides how they are applied.
                StoredProcStatement proc = new StoredProcStatement("usp_nce_nce_Search");
                proc.Parameters.Add(new Parameter("p_option", option));
                proc.Parameters.Add(new Parameter("p_search", searchText));
                proc.Parameters.Add(new Parameter("p_max_records", maxRecords));

                IDbCommand cd = proc.Command;
                cd.Connection = cn;

                NewClientDataSet.NewClientDataTable dataTable = new NewClientDataSet.NewClientDataTable();
                var da = SqlManager.CreateDataAdapter(cd);
                // Fill maps the result columns onto the typed table by name, so the procedure's
                // column names must match the NewClientDataTable columns.
                da.Fill(dataTable);

                return dataTable;
            }
            catch (SystemException e)
            {
                ServiceException se = new ServiceException("New Client Manager: Search Failed", e);
                throw (se);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Searches the by enquiry no.
        /// </summary>
        /// <param name="enquiryNo">The enquiry no.</param>
        public NewClientDataSet.NewClientDataTable SearchByEnquiryNo(int enquiryNo)
        {
            IDbConnection cn = null;
            try
            {
                cn = SqlManager.CreateConnection(true);

                // Looks up enquiries by number alone; an unknown number gives an empty table
                // rather than an error.
                StoredProcStatement proc = new StoredProcStatement("usp_nce_nce_SearchByEnquiryNo");
                proc.Parameters.Add(new Parameter("p_enq_no", enquiryNo));

                IDbCommand cd = proc.Command;
                cd.Connection = cn;

                NewClientDataSet.NewClientDataTable dataTable = new NewClientDataSet.NewClientDataTable();

                var da = SqlManager.CreateDataAdapter(cd);
                da.Fill(dataTable);

                return dataTable;
            }
            catch (SystemException e)
            {
                ServiceException se = new ServiceException("New Client Manager: Failed to search by enquiry number", e);
                throw (se);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Fetches the work units.
        /// </summary>
        /// <param name="workUnitMask">The work unit mask.</param>
        public DataSet FetchWorkUnits(string workUnitMask)
        {
            IDbConnection cn = null;
            try
            {
                cn = SqlManager.CreateConnection(true);

                StoredProcStatement proc = new StoredProcStatement("usp_nce_SearchWorkUnits");
                proc.Parameters.Add(new Parameter("p_work_unit_mask", workUnitMask));

                IDbCommand cd = proc.Command;
                cd.Connection = cn;

                // An untyped DataSet is filled, so Fill creates one table per result set returned
                // by the procedure, with columns taken from the results.
                DataSet ds = new DataSet();
                var da = SqlManager.CreateDataAdapter(cd);
                da.Fill(ds);

                return ds;
            }
            catch (SystemException e)
            {
                ServiceException se = new ServiceException("New Client Manager: Fetch Work Units Failed", e);
                throw (se);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Fetches the resources by work unit.
        /// </summary>
        /// <param name="workUnit">The work unit.</param>
        public DataSet FetchResourcesByWorkUnit(string workUnit)
        {
            IDbConnection cn = null;
            try
            {
                cn = SqlManager.CreateConnection(true);

                StoredProcStatement proc = new StoredProcStatement("usp_nce_SearchResources");
                proc.Parameters.Add(new Parameter("p_work_unit", workUnit));

                IDbCommand cd = proc.Command;
                cd.Connection = cn;

                // As in FetchWorkUnits, the returned DataSet's tables and columns are whatever the
                // procedure returns.
                DataSet ds = new DataSet();
                var da = SqlManager.CreateDataAdapter(cd);
                da.Fill(ds);

                return ds;
            }
            catch (SystemException e)
            {
                ServiceException se = new ServiceException("New Client Manager: Fetch Resources by Work Unit Failed", e);
                throw (se);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Gets the print details.
        /// </summary>
        /// <param name="enquiryList">The enquiry list.</param>
        public FormsDataSet GetPrintDetails(string enquiryList)
        {
            IDbConnection cn = null;

            try
            {
                cn = SqlManager.CreateConnection(true);
                StoredProcStatement proc = new StoredProcStatement("srvnce_print_details");
                // The enquiry list is passed as one string, so how it is split into enquiries is
                // left to the procedure.
                proc.Parameters.Add(new Parameter("w_list", enquiryList));

                IDbCommand cd = proc.Command;
                cd.Connection = cn;

                FormsDataSet dataTable = new FormsDataSet();

                var da = SqlManager.CreateDataAdapter(cd);
                // Only the FormData table is filled, but the whole FormsDataSet is returned; its
                // other tables stay empty.
                da.Fill(dataTable.FormData);

                return dataTable;
            }
            catch (SystemException e)
            {
                ServiceException se = new ServiceException("New Client Manager: Failed to retrieve print details", e);
                throw (se);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Fetches the new record.
        /// </summary>
        /// <param name="user">The user.</param>
        public NewClientDataSet.NewClientDataTable FetchNewRecord(string user)
        {
            try
            {
                // No connection is opened here; the only other service used is the sequence-number
                // lookup below.
                ParametersManager parameterManager = new ParametersManager();

                NewClientDataSet.NewClientDataTable dataTable = new NewClientDataSet.NewClientDataTable();

                var row = dataTable.NewNewClientRow();
                // The id is set to -1 because the row has no database id yet; on save it is sent
                // as p_nce_id together with the "Add" action.
                row.nce_id = -1;
                row.nce_act_date = DateTime.Now;
                row.nce_act_user = user;
                row.nce_author = string.Empty;
                // Text columns are set to empty strings rather than left null, since reading an
                // unset column through its typed property would throw in GetUpdateProc.
                row.nce_client = string.Empty;
                row.nce_decline_remarks = string.Empty;
                row.nce_details = string.Empty;
                row.nce_enq_inj_party = string.Empty;
                // The enquiry number is taken from the "NC" sequence when the blank record is
                // built, before anything is saved.
                row.nce_enq_no = parameterManager.GetNextSequenceNumber("NC");
                row.nce_est_fees = decimal.Zero;
                row.nce_first_names = string.Empty;
                row.nce_ins_date = DateTime.Now;
                row.nce_ins_user = string.Empty;
                // These three columns are marked null on purpose, so GetUpdateProc sends
                // DBNull.Value for them when the row is first saved.
                row.Setnce_interview_assignedNull();
                row.Setnce_interview_dateNull();
                row.nce_interview_remarks = string.Empty;
                row.Setnce_matterNull();
                row.nce_post_code = string.Empty;
                // nce_proceed "Y" and nce_status "1" are the starting values every new enquiry
                // gets.
                row.nce_proceed = "Y";
                row.nce_refer_code = string.Empty;
                row.nce_refer_remarks = string.Empty;
                row.nce_refer_type = string.Empty;
                row.nce_referred_to = string.Empty;
                row.nce_status = "1";
                row.nce_status_date = DateTime.Now;
                row.nce_suburb = string.Empty;
                row.nce_surname = string.Empty;
                row.nce_title = string.Empty;
                row.nce_type = string.Empty;
                row.nce_work_unit = string.Empty;
                row.nce_street_address = string.Empty;
                row.nce_street_address_extra_info = string.Empty;
                row.nce_country_code = string.Empty;
                row.nce_country = string.Empty;
                row.nce_gender = string.Empty;
                row.nce_state = string.Empty;
                row.nce_email = string.Empty;
                row.nce_phone_number = string.Empty;
                row.nce_mobile_phone_number = string.Empty;
                row.nce_appointment_calendar = string.Empty;

                // Adding the row gives it RowState Added, which is what makes a later Save send it
                // with the "Add" action.
                dataTable.AddNewClientRow(row);

                return dataTable;
            }
            catch (SystemException e)
            {
                // Failures such as one from the sequence-number lookup arrive here and are wrapped
                // like the database errors in the other methods.
                ServiceException se = new ServiceException("New Client Manager: Failed to Fetch new record", e);
                throw (se);
            }
        }

        /// <summary>
        /// Deletes the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="actionDate">The action date.</param>
        /// <param name="user">The user.</param>
        /// <exception cref="ServiceException">New Client Manager: Failed to delete record</exception>
        public void Delete(int id, DateTime actionDate, string user)
        {
            IDbConnection cn = null;
            IDbTransaction myTrans = null;
            try
            {
                cn = SqlManager.CreateConnection(true);
                // The transaction is begun on the same connection and must be given to the command
                // below, or the command runs outside it.
                myTrans = cn.BeginTransaction();

                StoredProcStatement proc = new StoredProcStatement("gsp_nce_nce_Delete");
                // The delete procedure receives the action date and user together with the id.
                proc.Parameters.Add(new Parameter("p_action", string.Empty));
                proc.Parameters.Add(new Parameter("p_nce_act_date", actionDate));
                proc.Parameters.Add(new Parameter("p_nce_act_user", user));
                proc.Parameters.Add(new Parameter("p_nce_id", id));

                IDbCommand cd = proc.Command;
                cd.Connection = cn;
                cd.Transaction = myTrans;

                SqlManager.ExecuteNonQuery(cd);

                // Nothing is committed until the procedure returns without error.
                myTrans.Commit();
            }
            catch (SystemException e)
            {
                if (myTrans != null)
                {
                    // myTrans is still null if opening the connection failed, so rollback is
                    // attempted only once a transaction exists.
                    myTrans.Rollback();
                }

                ServiceException se = new ServiceException("New Client Manager: Failed to delete record", e);
                throw (se);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Saves the specified data table.
        /// </summary>
        /// <param name="dataTable">The data table.</param>
        /// <param name="user">The user.</param>
        /// <exception cref="ArgumentNullException">
        /// dataTable
        /// or
        /// user
        /// </exception>
        /// <exception cref="ServiceException">New Client Manager: Failed to save new client data</exception>
        public void Save(NewClientDataSet.NewClientDataTable dataTable, string user)
        {
            #region CONTRACTS
            // The argument checks sit outside the try block, so these exceptions reach the caller
            // unwrapped rather than as ServiceException.
            if (dataTable == null)
            {
                throw new ArgumentNullException("dataTable");
            }

            // An empty user name is rejected the same way as null.
            if (string.IsNullOrEmpty(user))
            {
                throw new ArgumentNullException("user");
            }
            #endregion

            IDbConnection cn = null;
            IDbTransaction myTrans = null;

            try
            {
                cn = SqlManager.CreateConnection(true);
                // One transaction covers every row, so a failure on any row rolls back all earlier
                // rows in the same call.
                myTrans = cn.BeginTransaction();

                // Enumerating the table includes rows marked Deleted; a row that was Added and
                // then deleted is removed from the table and is not seen here.
                foreach (var row in dataTable)
                {
                    StoredProcStatement proc;
                    // Only the Deleted state is tested, so every other row, Unchanged ones
                    // included, goes to GetUpdateProc and is written.
                    if (row.RowState == DataRowState.Deleted)
                    {
                        proc = new StoredProcStatement("gsp_nce_nce_Delete");
                        proc.Parameters.Add(new Parameter("p_action", string.Empty));
                        // A deleted row's current values cannot be read, so the id and action date
                        // come from the Original version.
                        proc.Parameters.Add(new Parameter("p_nce_act_date", row["nce_act_date", DataRowVersion.Original]));
                        proc.Parameters.Add(new Parameter("p_nce_act_user", user));
                        proc.Parameters.Add(new Parameter("p_nce_id", row["nce_id", DataRowVersion.Original]));
                    }
                    else
                    {
                        // For example, a row from FetchNewRecord arrives here as Added and is sent
                        // with the "Add" action, while an edited loaded row is sent with "Update".
                        proc = GetUpdateProc(row, user);
                    }
                    var cd = proc.Command;
                    cd.Connection = cn;
                    // Each command is bound to the shared connection and transaction before it
                    // runs.
                    cd.Transaction = myTrans;
                    SqlManager.ExecuteNonQuery(cd);
                }

                // Committing does not call AcceptChanges, so the rows keep their Added, Modified
                // and Deleted states after this method returns.
                myTrans.Commit();
            }
            catch (SystemException e)
            {
                if (myTrans != null)
                {
                    // After a rollback none of the rows in this call are saved.
                    myTrans.Rollback();
                }

                ServiceException se = new ServiceException("New Client Manager: Failed to save new client data", e);
                throw (se);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Performs a new client enquiry entity attribute sql search
        /// </summary>
        /// <param name="maxRecords">Number of records to return</param>
        /// <param name="attributeXmlFilter">The attribute XML filter.</param>
        public NewClientDataSet.NewClientDataTable SearchByWorkAttributes(int maxRecords, string attributeXmlFilter)
        {
            // The connection is opened before the try block, so a failure while opening it is not
            // wrapped in ServiceException.
            IDbConnection cn = SqlManager.CreateConnection(true);
            NewClientDataSet.NewClientDataTable dt = new NewClientDataSet.NewClientDataTable();

            try
            {
                IDbCommand cd = cn.CreateCommand(); // Gives us the correct type of command object
                cd.Connection = cn;
                // The command runs plain SQL text built from the XML filter instead of a stored
                // procedure, and no parameters are added.
                cd.CommandText = GenerateSqlSearchByWorkAttributes(maxRecords, attributeXmlFilter);

                var da = SqlManager.CreateDataAdapter(cd);
                // Fill maps the selected columns by name; columns the view returns that the typed
                // table lacks are handled by the adapter's default schema action.
                da.Fill(dt);
            }
            catch (SystemException e)
            {
                ServiceException se = new ServiceException("New Client Entity Attribute Search Error", e);
                throw (se);
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }

            // The table is returned after the finally block has closed the connection, which is
            // fine because the filled table no longer needs it.
            return dt;
        }

        /// <summary>
        /// Generates the SQL search by work attributes.
        /// </summary>
        /// <param name="maxRecords">The max records.</param>
        /// <param name="attributeXmlFilter">The attribute XML filter.</param>
        private string GenerateSqlSearchByWorkAttributes(int maxRecords, string attributeXmlFilter)
        {
            // SET ROWCOUNT caps the rows returned by the SELECT that follows it; for maxRecords =
            // 50 the text starts "SET ROWCOUNT 50 SELECT [nce_id] ...".
            string sql = string.Format(
                    "SET ROWCOUNT {0} SELECT " +
                    "[nce_id] ,[nce_enq_no] ,[nce_ins_date] ,[nce_ins_user] ,[nce_act_date] ,[nce_act_user] " +
                    ",[nce_status] ,[nce_status_date] ,[nce_title] ,[nce_first_names] ,[nce_surname] ,[nce_details] " +
                    ",[nce_type] ,[nce_suburb] ,[nce_post_code] ,[nce_refer_type] ,[nce_refer_code] ,[nce_refer_remarks] " +
                    ",[nce_proceed] ,[nce_enq_inj_party] ,[nce_client] ,w_client_name ,[nce_decline_remarks] ,[nce_referred_to] " +
                    ",[nce_work_unit] ,[nce_author] ,[nce_interview_date] ,[nce_interview_assigned] ,[nce_interview_remarks] " +
                    ",[nce_matter] ,[nce_est_fees] ,[Type_Desc] ,[Status_Desc] ,[Work_Unit_Desc] ,[Referred_By_Type] ,[Referred_By_Desc] " +
                    ",[Author_Name] ,[nce_appointment_id] ,[nce_appointment_calendar] ,[nce_street_address] ,[nce_street_address_extra_info], [nce_gender] " +
                    ",[nce_state] ,[nce_email] ,[nce_phone_number] ,[nce_mobile_phone_number] ,Work_Unit_Mask " +
                    "FROM VNew_Client_Enquiry", maxRecords);

            // The Where Clause Attribute Filter
            sql += " WHERE ";

            // The WHERE condition comes entirely from TaskManagementManager, which is told these
            // results are new-client enquiries.
            var mgr = new TaskManagementManager();
            // XElement.Parse throws XmlException on malformed XML, and Element returns null when
            // the root has no AttributeFilters child, in which case null is what the builder
            // receives.
            sql += mgr.AttributeWhereClauseRecursiveBuilder(
                    XElement.Parse(attributeXmlFilter).Element("AttributeFilters"),
                    TaskManagementManager.ResultsType.NewClientEnquiry);

            // The Order by Clause
            sql += " ORDER BY nce_enq_no";

            // The returned text always has SELECT, WHERE and ORDER BY parts, and results are
            // sorted by enquiry number.
            return sql;
        }
        #endregion
    }
}
