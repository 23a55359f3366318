/*
 * Provides the business layer for system data: it reads and writes service templates through
 * stored procedures, writes user and system log entries, returns the service's log file text,
 * reports versions and checks client, service and database compatibility, records newly seen
 * versions in the organisation parameter, looks up module licences and answers pings. Deriving
 * from MarshalByRefObject lets callers in another AppDomain or remoting client use an instance by
 * reference. Each public write opens its own connection and transaction and hands the transaction
 * to an internal overload, so several writes can share one transaction. It commits on success; on
 * SystemException it rolls back and wraps the error in a ServiceException. Version checks draw on
 * three sources: the ZVersion table, the executing assembly's version, and a version string parsed
 * from an embedded upgrade script.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Lifetime;
using System.Text.RegularExpressions;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Remoting;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using NLog;
using NLog.Targets;

namespace SolriVex.PracticeManagement.ApplicationService.Systems
{
    /// <summary>
    /// Business Layer for system data
    /// </summary>
    public class SystemManager: MarshalByRefObject
    {
        /// <summary>
        /// Manifest resource name of the embedded SQL upgrade script read by
        /// GetCompatibleDbSchemaVersion; it must match the embedded resource exactly, because
        /// GetManifestResourceStream returns null for an unknown name and the StreamReader
        /// constructor then throws.
        /// </summary>
        private const string DbUpgradeScriptResourceName = "SolriVex.PracticeManagement.ApplicationService.System.999.999.999.sql";
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        #region service template maintenance
        /// <summary>
        /// Retrieves service template data from the database using a stored procedure
        /// </summary>
        /// <param name="serviceCode">target service code</param>
        /// <returns>A ServiceTemplateDataSet of service templates</returns>
        public ServiceTemplateDataSet GetServiceTemplates(string serviceCode)
        {
            // The connection is created outside the try block so the finally block can close it
            // whether Fill succeeds or throws.
            IDbConnection conn = SqlManager.CreateConnection(true);
            ServiceTemplateDataSet ds = new ServiceTemplateDataSet();
            try
            {
                StoredProcStatement statement = new StoredProcStatement("usp_sys_sdt_GetServiceTemplates");
                // The service code is the only filter passed to the procedure; which rows match is
                // decided by the procedure.
                statement.Parameters.Add(new Parameter("p_sdt_code", serviceCode));

                IDbCommand cmd = statement.Command;
                cmd.Connection = conn;

                var adapter = SqlManager.CreateDataAdapter(cmd);
                // Fill loads results only into the ServiceTemplates table; the data set's other
                // tables stay empty.
                adapter.Fill(ds.ServiceTemplates);
                return ds;
            }
            catch (SystemException ex)
            {
                // Only SystemException is wrapped; exceptions outside that hierarchy reach the
                // caller unchanged, and the connection is still closed by the finally block.
                throw new ServiceException("Unable to retrieve service templates", ex);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Retrieves the service templates of a service code from the database using a stored procedure
        /// </summary>
        /// <param name="serviceCode">target service code</param>
        /// <returns>A ServiceTemplateDataSet of service templates</returns>
        public ServiceTemplateDataSet GetServiceComponents(string serviceCode)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            ServiceTemplateDataSet ds = new ServiceTemplateDataSet();
            try
            {
                StoredProcStatement statement = new StoredProcStatement("usp_sys_sdt_GetServiceTemplates");
                // Takes the same p_sdt_code parameter and fills the same ServiceTemplates table as
                // the lookup above.
                statement.Parameters.Add(new Parameter("p_sdt_code", serviceCode));

                IDbCommand cmd = statement.Command;
                cmd.Connection = conn;

                var adapter = SqlManager.CreateDataAdapter(cmd);
                adapter.Fill(ds.ServiceTemplates);
                return ds;
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to retrieve service templates", ex);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Retrieves a specific service template with its ID
        /// </summary>
        /// <param name="ID">SDT_ID of required record</param>
        /// <returns>A ServiceTemplateDataSet of service templates</returns>
        public ServiceTemplateDataSet GetServiceTemplateByID(int ID)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            ServiceTemplateDataSet ds = new ServiceTemplateDataSet();
            try
            {
                StoredProcStatement statement = new StoredProcStatement("usp_sys_sdt_GetServiceTemplateByID");
                // The integer key is sent as p_sdt_ID, and the returned table holds whatever rows
                // the procedure yields for that key.
                statement.Parameters.Add(new Parameter("p_sdt_ID", ID));

                IDbCommand cmd = statement.Command;
                cmd.Connection = conn;

                var adapter = SqlManager.CreateDataAdapter(cmd);
                adapter.Fill(ds.ServiceTemplates);
                return ds;
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to retrieve service templates", ex);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Update the Service Templates data table
        /// </summary>
        /// <param name="ds">ServiceTemplateDataSet with updated data</param>
        /// <param name="actUser">user responsible for updates</param>
        public void UpdateServiceTemplates(ServiceTemplateDataSet ds, String actUser)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction trans = null;
            try
            {
                // The transaction opened here covers every row write made by the internal
                // overload. For example, if the second of three modified rows fails, the first
                // row's write is rolled back too.
                trans = conn.BeginTransaction();
                UpdateServiceTemplates(ds, actUser, trans);
                trans.Commit();
            }
            catch (SystemException ex)
            {
                // Rollback errors are swallowed here so that the original failure is the one
                // wrapped in the ServiceException below.
                try
                {
                    trans.Rollback();
                }
                catch
                {
                    // rollback failed, however log it in upper exception
                }
                throw new ServiceException("Unable to retrieve service templates", ex);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Updates the service templates table
        /// </summary>
        /// <param name="ds">ServiceTemplateDataSet with updated data</param>
        /// <param name="actUser">user responsible for updates</param>
        /// <param name="trans">current database transaction</param>
        internal void UpdateServiceTemplates(ServiceTemplateDataSet ds, String actUser, IDbTransaction trans)
        {
            // Walks every row in ServiceTemplates and issues one procedure call per added or
            // modified row, all inside the caller's transaction. Row states are not accepted
            // afterwards, so sending the same data set again would repeat the writes.
            foreach (DataRow row1 in ds.ServiceTemplates)
            {
                ServiceTemplateDataSet.ServiceTemplatesRow row =
                    (ServiceTemplateDataSet.ServiceTemplatesRow) row1;
                string strAction = "";

                // Only Added rows map to "Add" and Modified rows to "Modify". Unchanged, Deleted
                // and Detached rows are skipped, so removals must go through
                // DeleteServiceTemplate. A set with one Added, one Unchanged and one Deleted row
                // makes exactly one call.
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        strAction = "Add";
                        break;
                    case DataRowState.Modified:
                        strAction = "Modify";
                        break;
                    default:
                        continue;
                }

                StoredProcStatement statement = new StoredProcStatement("gsp_sys_sdt_Update");
                statement.Parameters.Add(new Parameter("p_action", strAction));
                // The action date comes from the row, while the acting user comes from the actUser
                // argument rather than from the row.
                statement.Parameters.Add(new Parameter("p_sdt_act_date", row.sdt_act_date));
                statement.Parameters.Add(new Parameter("p_sdt_act_user", actUser));
                statement.Parameters.Add(new Parameter("p_sdt_base", row.sdt_base));
                statement.Parameters.Add(new Parameter("p_sdt_code", row.sdt_code));
                statement.Parameters.Add(new Parameter("p_sdt_est_units", row.sdt_est_units));
                statement.Parameters.Add(new Parameter("p_sdt_exp_type", row.sdt_exp_type));
                // The row's ID is sent for both adds and modifies; the procedure decides what to
                // do with it for the "Add" action.
                statement.Parameters.Add(new Parameter("p_sdt_id", row.sdt_ID));
                statement.Parameters.Add(new Parameter("p_sdt_par_type", row.sdt_par_type));
                statement.Parameters.Add(new Parameter("p_sdt_remarks", row.sdt_remarks));

                IDbCommand cmd = statement.Command;
                // The command joins the caller's transaction and borrows its connection, so the
                // caller must keep that transaction open until every row has been sent.
                cmd.Transaction = trans;
                cmd.Connection = trans.Connection;

                SqlManager.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Remove a service template from the service templates database table
        /// </summary>
        /// <param name="dds">DeleteDataSet with record id to be removed</param>
        public void DeleteServiceTemplate(DeleteDataSet dds)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction trans = null;
            try
            {
                trans = conn.BeginTransaction();
                // All rows in the Delete table are removed in this one transaction; if any delete
                // fails, none of them stay deleted.
                DeleteServiceTemplate(dds, trans);
                trans.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    trans.Rollback();
                }
                catch
                {
                    // rollback failed, however log it in upper exception
                }
                throw new ServiceException("Unable to delete service template", ex);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Remove a service template from the service templates database table
        /// </summary>
        /// <param name="dds">DeleteDataSet with record id to be removed</param>
        /// <param name="trans">database transaction</param>
        internal void DeleteServiceTemplate(DeleteDataSet dds, IDbTransaction trans)
        {
            // One procedure call is made per row in the Delete table; an empty table commits a
            // transaction that made no calls.
            foreach (DeleteDataSet.DeleteRow row in dds.Delete)
            {
                StoredProcStatement statement = new StoredProcStatement("gsp_sys_sdt_Delete");

                // The action is always "Delete", and unlike the update path the acting user and
                // date come from each row.
                statement.Parameters.Add(new Parameter("p_action", "Delete"));
                statement.Parameters.Add(new Parameter("p_sdt_act_date", row.act_date));
                statement.Parameters.Add(new Parameter("p_sdt_act_user", row.act_user));
                statement.Parameters.Add(new Parameter("p_sdt_id", row.id));

                IDbCommand cmd = statement.Command;
                cmd.Transaction = trans;
                cmd.Connection = trans.Connection;

                SqlManager.ExecuteNonQuery(cmd);
            }
        }
        #endregion


        /// <summary>
        /// Writes one user log entry in its own short transaction, using the same rollback-and-wrap
        /// handling as the other writes.
        /// </summary>
        public void InsertLog(string userId, string text)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction trans = null;
            try
            {
                trans = conn.BeginTransaction();

                StoredProcStatement statement = new StoredProcStatement("usp_sys_pl_InsertLog");
                statement.Parameters.Add(new Parameter("p_pl_userid", userId));
                statement.Parameters.Add(new Parameter("p_pl_text", text));

                IDbCommand cmd = statement.Command;
                cmd.Transaction = trans;
                cmd.Connection = trans.Connection;

                SqlManager.ExecuteNonQuery(cmd);
                trans.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    trans.Rollback();
                }
                catch
                {
                    // rollback failed, however log it in upper exception
                }
                throw new ServiceException("Unable to insert log", ex);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Writes one system log message through a single procedure call in its own transaction.
        /// </summary>
        public void InsertSystemLogMessage(string application, string dataType, int id, string action, string details, char flag, DateTime date, string userId)
        {
            IDbConnection lyrConn = SqlManager.CreateConnection(true);
            IDbTransaction trans = null;

            try
            {
                trans = lyrConn.BeginTransaction();

                // This procedure's parameter names carry no p_ prefix; they must match the
                // procedure's own names exactly.
                var statement = new StoredProcStatement("usp_AddSystemLogMessage");
                statement.Parameters.Add(new Parameter("application", application));
                statement.Parameters.Add(new Parameter("dataType", dataType));
                statement.Parameters.Add(new Parameter("id", id));
                statement.Parameters.Add(new Parameter("action", action));
                statement.Parameters.Add(new Parameter("details", details));
                // The flag is passed as a single char value.
                statement.Parameters.Add(new Parameter("flag", flag));
                statement.Parameters.Add(new Parameter("date", date));
                statement.Parameters.Add(new Parameter("userName", userId));

                IDbCommand cmd = statement.Command;
                cmd.Transaction = trans;
                cmd.Connection = trans.Connection;

                SqlManager.ExecuteNonQuery(cmd);
                trans.Commit();
            }
            catch (SystemException ex)
            {
                // The null check covers a failure in BeginTransaction, when no transaction exists
                // yet to roll back.
                if (trans != null) { trans.Rollback(); }
                throw new ServiceException("Unable to insert log", ex);
            }
            finally
            {
                if (lyrConn != null && lyrConn.State == ConnectionState.Open)
                {
                    lyrConn.Close();
                }
            }
        }

        /// <summary>
        /// Returns the whole text of the service log file. It looks for the path in three ways, in
        /// order, stopping at the first that yields a path, and returns an empty string if the file
        /// is not there.
        /// </summary>
        public string GetBusinessLayerLog()
        {
            // Starts as null so the first lookup always runs when an NLog configuration is loaded.
            string logFilePath = null;

            // Try to find a log file target named "AppServiceLog".
            if (string.IsNullOrWhiteSpace(logFilePath) && LogManager.Configuration != null)
            {
                // The target name comparison is case-sensitive, so a target named differently in
                // case is not found by this step.
                var logFileTarget = LogManager.Configuration.AllTargets.OfType<FileTarget>().FirstOrDefault(t => t.Name.Equals("AppServiceLog"));
                if (logFileTarget != null)
                {
                    // A file target's FileName is a layout, not a fixed path; rendering it with a
                    // throwaway Info event turns its layout renderers into a concrete path for the
                    // current moment.
                    logFilePath = logFileTarget.FileName.Render(new LogEventInfo(LogLevel.Info, logFileTarget.Name, "Test"));
                }
            }

            // No specific app service log file found.
            // If there's exactly one log file, we'll assume that this is the correct one.
            if (string.IsNullOrWhiteSpace(logFilePath) && LogManager.Configuration != null)
            {
                var logFileTargets = LogManager.Configuration.AllTargets.OfType<FileTarget>();
                // A single file target is used only when exactly one exists; with zero or several
                // file targets this step leaves the path empty.
                if (logFileTargets.Count() == 1)
                {
                    logFilePath = logFileTargets.First().FileName.Render(new LogEventInfo(LogLevel.Info, logFileTargets.First().Name, "Test"));
                }
            }

            // None of the usual suspects could be found.
            // We just fall back to a log file with the well-known name "ApplicationService.log"
            // which was the old standard before NLog. Maybe someone has implemented this name manually.
            // Note: If the process itself is running as a Windows service, the AppDomain will be hosted by the AppHost process.
            // The Remoting.Log.GetLogPath() helper will take care of the path resolution.
            if (string.IsNullOrWhiteSpace(logFilePath))
            {
                logFilePath = Path.Combine(Log.GetLogPath(), "ApplicationService.log");
            }

            // A path that does not exist on disk is not an error; the method then returns an empty
            // string.
            if (!string.IsNullOrWhiteSpace(logFilePath) && File.Exists(logFilePath))
            {
                // FileShare.ReadWrite lets the file open while the logger still holds it open for
                // writing. The whole file is read into one string.
                Stream fs = new FileStream(logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                StreamReader sr = new StreamReader(fs);
                var strResult = sr.ReadToEnd();
                sr.Close();
                fs.Close();
                return strResult;
            }

            return "";
        }

        /// <summary>
        /// Any argument other than the exact, case-sensitive string "Database" returns the business
        /// layer version. In each loop the last row wins, and an empty table leaves the result
        /// null.
        /// </summary>
        public string GetVersion(string strVersionType)
        {
            string strResult = null;
            ZVersionDataSet dsZVersions = RetrieveVersions();
            if (strVersionType == "Database")
            {
                foreach (ZVersionDataSet.ZVersionRow row in dsZVersions.ZVersion)
                {
                    strResult = row.ver_database;
                }
            }
            else
            {
                // The business layer version comes from the row that RetrieveVersions appends,
                // which holds this assembly's own version.
                foreach (ZVersionDataSet.ZVersion_Bus_LayerMinRow row1 in dsZVersions.ZVersion_Bus_LayerMin)
                {
                    strResult = row1.ver_bus_layer;
                }
            }
            return strResult;
        }

        /// <summary>
        /// Loads the ZVersion table, then adds one ZVersion_Bus_LayerMin row for this service: its
        /// assembly version, and the minimum database version taken from the embedded script.
        /// </summary>
        private ZVersionDataSet RetrieveVersions()
        {
            ZVersionDataSet dsZVersions = GetZVersion();
            ZVersionDataSet.ZVersion_Bus_LayerMinRow drZVersion_Bus_Layers = dsZVersions.ZVersion_Bus_LayerMin.NewZVersion_Bus_LayerMinRow();
            drZVersion_Bus_Layers.ver_bus_layer = AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location).Version.ToString();
            drZVersion_Bus_Layers.ver_client = drZVersion_Bus_Layers.ver_bus_layer; // For backwards compatibility, as the column is NOT NULL.
            drZVersion_Bus_Layers.ver_database = GetCompatibleDbSchemaVersion();
            dsZVersions.ZVersion_Bus_LayerMin.AddZVersion_Bus_LayerMinRow(drZVersion_Bus_Layers);

            return dsZVersions;
        }

        /// <summary>
        /// Returns the database schema version this service needs, parsed from the embedded upgrade
        /// script.
        /// </summary>
        private static string GetCompatibleDbSchemaVersion()
        {
            // We parse the upgrade script that is bundled with our assemblies and look for a version number.

            using (Stream fs = Assembly.GetExecutingAssembly().GetManifestResourceStream(DbUpgradeScriptResourceName))
            using (StreamReader sr = new StreamReader(fs))
            {
                var upgradeScriptContent = sr.ReadToEnd();
                var regexMatch = Regex.Match(upgradeScriptContent, @"ver_database\s*=\s*'([^']*)'", RegexOptions.IgnoreCase);
                // When nothing matches, group 1 is unsuccessful and its Value is an empty string,
                // so no exception is thrown here.
                return regexMatch.Groups[1].Value;
            }
        }

        /// <summary>
        /// Compares the client's versions with this service's and the database's in five checks.
        /// Every failing check adds a paragraph to one message, which is thrown as a
        /// ServiceException; the method returns normally when all checks pass.
        /// </summary>
        public void CheckVersions(ZVersionDataSet dsZVersionClient)
        {
            string strResult = "";

            // Add the client versions to the retrieved versions dataset
            ZVersionDataSet dsZVersions = null;
            ZVersionDataSet.ZVersion_ClientMinRow drZVersion_Client = null;
            // RetrieveVersions runs again for each client row, and only the last iteration's data
            // set and client row are kept for the checks below.
            foreach (ZVersionDataSet.ZVersion_ClientMinRow drClient in dsZVersionClient.ZVersion_ClientMin)
            {
                dsZVersions = RetrieveVersions();
                drZVersion_Client = dsZVersions.ZVersion_ClientMin.NewZVersion_ClientMinRow();
                drZVersion_Client.ver_bus_layer = drClient.ver_bus_layer;
                drZVersion_Client.ver_client = drClient.ver_client;
                dsZVersions.ZVersion_ClientMin.AddZVersion_ClientMinRow(drZVersion_Client);
            }
            ZVersionDataSet.ZVersionRow drZVersionApp = null;
            // The last ZVersion row stands for the database's recorded versions.
            foreach (ZVersionDataSet.ZVersionRow row in dsZVersions.ZVersion)
            {
                drZVersionApp = row;
            }

            ZVersionDataSet.ZVersion_Bus_LayerMinRow drZVersionBusLayer = null;
            foreach (ZVersionDataSet.ZVersion_Bus_LayerMinRow row in dsZVersions.ZVersion_Bus_LayerMin)
            {
                drZVersionBusLayer = row;
            }

            // Check client
            if (LargerThan(drZVersionBusLayer.ver_client, drZVersion_Client.ver_client))
            {
                strResult = "Update your Client to version " + VersionNoWithoutRevision(drZVersionBusLayer.ver_client, false) + " or later (required by Application Service).\n(Currently your client is on version " + VersionNoWithoutRevision(drZVersion_Client.ver_client, true) + ")";
            }

            // Check Application Service
            if (LargerThan(drZVersion_Client.ver_bus_layer, drZVersionBusLayer.ver_bus_layer))
            {
                // Messages after the first are separated by a blank line, so each failed check
                // forms its own paragraph.
                if (strResult != "")
                {
                    strResult += "\n\n";
                }
                strResult += "Update your Application Service to version " + VersionNoWithoutRevision(drZVersion_Client.ver_bus_layer, false) + " or later (required by Client).\n(Currently your Application Service is on version " + VersionNoWithoutRevision(drZVersionBusLayer.ver_bus_layer, true) + ")";
            }

            // Check database
            if (LargerThan(drZVersionBusLayer.ver_database, drZVersionApp.ver_database))
            {
                if (strResult != "")
                {
                    strResult += "\n\n";
                }
                strResult += "Update your Database to version " + VersionNoWithoutRevision(drZVersionBusLayer.ver_database, false) + " or later (required by Application Service).\n(Currently your Database is on version " + VersionNoWithoutRevision(drZVersionApp.ver_database, true) + ")";
            }

            // Check Application Service
            if (LargerThan(drZVersionApp.ver_bus_layer, drZVersionBusLayer.ver_bus_layer))
            {
                if (strResult != "")
                {
                    strResult += "\n\n";
                }
                strResult += "Update your Application Service to version " + VersionNoWithoutRevision(drZVersionApp.ver_bus_layer, false) + " or later (required by Database).\n(Currently your Application Service is on version " + VersionNoWithoutRevision(drZVersionBusLayer.ver_bus_layer, true) + ")";
            }

            // Check client
            if (LargerThan(drZVersionApp.ver_client, drZVersion_Client.ver_client))
            {
                if (strResult != "")
                {
                    strResult += "\n\n";
                }
                strResult += "Update your Client to version " + VersionNoWithoutRevision(drZVersionApp.ver_client, false) + " or later (required by Database).\n(Currently your client is on version " + VersionNoWithoutRevision(drZVersion_Client.ver_client, true) + ")";
            }

            // Return the possible error message
            if (strResult != "")
            {
                throw new ServiceException(strResult);
            }
        }

        internal string VersionNoWithoutRevision(string strVersion, bool blnJustSeparate)
        {
            string strResult = "";
            char[] strSeparator = { '.' };
            string[] strArray = strVersion.Split(strSeparator);
            strResult = strArray[0] + "." + strArray[1] + "." + strArray[2];
            if (blnJustSeparate & (strArray.Length >= 4))
            {
                // This is the revision
                strResult = strResult + " (Revision " + strArray[3] + ")";
            }

            return strResult;
        }

        private bool LargerThan(string v1, string v2)
        {
            // Identical strings return false at once, without parsing.
            if (v1 == v2)
            {
                return false;
            }
            char[] strSeparator = { '.' };
            string[] strArrayV1 = v1.Split(strSeparator);
            string[] strArrayV2 = v2.Split(strSeparator);

            for (int i = 0; i <= 2; i++)
            {  // Leave revision out of account!
                // Each of the first three parts must be a valid integer; otherwise Int32.Parse
                // throws FormatException, and missing parts throw IndexOutOfRangeException.
                int intV1 = Int32.Parse(strArrayV1[i]);
                int intV2 = Int32.Parse(strArrayV2[i]);

                if (intV1 > intV2)
                {
                    return true;
                }
                if (intV1 < intV2)
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the organisation parameter's par_details_4 to remember the last service version
        /// seen. It returns an empty data set, or a single unsaved VER row when the version has
        /// changed and the database name matches the production pattern.
        /// </summary>
        public ParametersDataSet CheckForNewVersion(bool blnReset, string userID)
        {
            var dataSet = new ParametersDataSet();
            ParametersManager parameterManager = new ParametersManager();
            ParametersDataSet parameterDataSet = parameterManager.SearchByParTypeAndCode("00", "ORG", true);
            // Assumes the organisation parameter exists; with no row, Rows[0] throws.
            ParametersDataSet.ParametersRow currentOrganisationRow = parameterDataSet.Parameters.Rows[0] as ParametersDataSet.ParametersRow;

            // A reset clears the stored version and saves it, so the next non-reset call treats
            // the current version as new.
            if (blnReset)
            {
                currentOrganisationRow.par_details_4 = "";
                currentOrganisationRow.par_act_usr = userID;
                parameterManager.UpdateParameters(parameterDataSet);
                return dataSet;
            }
            else
            {
                if (currentOrganisationRow.par_details_4 == "")
                {
                    // An empty stored value is replaced by a placeholder so the comparison below
                    // works with a non-empty string.
                    currentOrganisationRow.par_details_4 = "0.0.0.0";
                }

                // Retrieve the actual version
                ZVersionDataSet dsZVersions = GetZVersion();
                // Uses the first ZVersion row, so at least one row must exist; its ver_bus_layer
                // is the version recorded in the database, not this assembly's.
                ZVersionDataSet.ZVersionRow drZVersion = dsZVersions.ZVersion.Rows[0] as ZVersionDataSet.ZVersionRow;
                string strVersion = drZVersion.ver_bus_layer;

                // Compare
                if (strVersion != currentOrganisationRow.par_details_4)
                {
                    // Update parameters table
                    currentOrganisationRow.par_details_4 = strVersion;
                    // This is a plain string inequality rather than LargerThan, so any change,
                    // including a downgrade, is recorded and saved here.
                    currentOrganisationRow.par_act_usr = userID;
                    parameterManager.UpdateParameters(parameterDataSet);

                    // Retrieve database
                    ParametersDataSet parConfig = parameterManager.SearchByParTypeAndCode("00", "DATABASE", true);
                    // The DATABASE parameter must exist too; its par_details_1 holds the name
                    // tested below.
                    ParametersDataSet.ParametersRow currentConfig = parConfig.Parameters.Rows[0] as ParametersDataSet.ParametersRow;
                    // Builds the VER row only for databases whose name starts with "SolriVex" and
                    // ends with "Production". The row is returned to the caller and not saved
                    // here.
                    if (currentConfig.par_details_1.StartsWith("SolriVex") && currentConfig.par_details_1.EndsWith("Production"))
                    {   // Modify the "VER" record in the Parameters; only for "live" database. No "live" database would have different names!

                        // Make sure there is a VER record
                        ParametersDataSet parameter = parameterManager.GetNewParameterRecord(0);
                        // The new VER row copies the description and Par_Num3 from the
                        // organisation row and stamps both dates with the local current time.
                        parameter.Parameters[0].Par_Type = "00";
                        parameter.Parameters[0].Par_Code = "VER";
                        parameter.Parameters[0].par_act_date = DateTime.Now;
                        parameter.Parameters[0].Par_Date = DateTime.Now;
                        parameter.Parameters[0].Par_Descript = currentOrganisationRow.Par_Descript;
                        parameter.Parameters[0].par_details_1 = currentConfig.par_details_1;
                        parameter.Parameters[0].par_details_4 = strVersion;
                        parameter.Parameters[0].Par_Num3 = currentOrganisationRow.Par_Num3;
                        // ImportRow copies the row into the returned data set and keeps its row
                        // state, so the caller decides whether to save it.
                        dataSet.Parameters.ImportRow(parameter.Parameters[0]);
                    }
                }
            }

            return dataSet;
        }

        #region ZVersion maintenance
        /// <summary>
        /// Retrieves ZVersion data from the database using a stored procedure
        /// </summary>
        /// <returns>A ZVersionDataSet of ZVersion columns</returns>
        private ZVersionDataSet GetZVersion()
        {
            // Takes no parameters and fills only the ZVersion table, which the version methods
            // above read by row.
            IDbConnection conn = SqlManager.CreateConnection(true);
            ZVersionDataSet ds = new ZVersionDataSet();
            try
            {
                StoredProcStatement statement = new StoredProcStatement("usp_zz_ver_GetZVersion");

                IDbCommand cmd = statement.Command;
                cmd.Connection = conn;

                var adapter = SqlManager.CreateDataAdapter(cmd);
                adapter.Fill(ds.ZVersion);
                return ds;
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to retrieve ZVersion data", ex);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Update the ZVersion data table
        /// </summary>
        /// <param name="ds">ZVersionDataSet with updated data</param>
        private void UpdateZVersion(ZVersionDataSet ds)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction trans = null;
            try
            {
                // All row writes for ZVersion run in one transaction and are rolled back together
                // if any of them fails.
                trans = conn.BeginTransaction();
                UpdateZVersion(ds, trans);
                trans.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    trans.Rollback();
                }
                catch
                {
                    // rollback failed, however log it in upper exception
                }
                throw new ServiceException("Unable to retrieve ZVersion data", ex);
            }
            finally
            {
                if (conn != null && conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Updates the ZVersion table
        /// </summary>
        /// <param name="ds">ZVersionDataSet with updated data</param>
        /// <param name="trans">current database transaction</param>
        internal void UpdateZVersion(ZVersionDataSet ds, IDbTransaction trans)
        {
            // Follows the same rules as the service template update: only Added and Modified rows
            // are sent, one procedure call each, and row states are left unchanged.
            foreach (DataRow row1 in ds.ZVersion)
            {
                ZVersionDataSet.ZVersionRow row =
                    (ZVersionDataSet.ZVersionRow)row1;
                string strAction = "";

                switch (row.RowState)
                {
                    case DataRowState.Added:
                        strAction = "Add";
                        break;
                    case DataRowState.Modified:
                        strAction = "Modify";
                        break;
                    default:
                        continue;
                }

                StoredProcStatement statement = new StoredProcStatement("usp_zz_ver_Update");
                statement.Parameters.Add(new Parameter("p_action", strAction));
                statement.Parameters.Add(new Parameter("p_ver_database", row.ver_database));
                statement.Parameters.Add(new Parameter("p_ver_bus_layer", row.ver_bus_layer));
                statement.Parameters.Add(new Parameter("p_ver_client", row.ver_client));
                statement.Parameters.Add(new Parameter("p_ver_id", row.ver_id));

                IDbCommand cmd = statement.Command;
                cmd.Transaction = trans;
                cmd.Connection = trans.Connection;

                SqlManager.ExecuteNonQuery(cmd);
            }
        }
        #endregion

        /// <summary>
        /// Checks whether a module code appears in the organisation row's comma-separated list in
        /// par_details7; the match ignores case, and no organisation row means the module is not
        /// licensed.
        /// </summary>
        public bool CheckIfModuleIsLicensed(string moduleCode)
        {
            var parametersManager = new ParametersManager();
            var organizationRow = parametersManager.SearchByParTypeAndCode("00", "ORG").Parameters.FirstOrDefault();
            if (organizationRow == null) return false;

            // Empty entries are dropped but spaces are not trimmed, so "FIN, HR" yields " HR",
            // which does not match "HR", while "fin,hr" matches "HR".
            var licensedModules = organizationRow.par_details7.ToUpper().Split(new[] { ','}, StringSplitOptions.RemoveEmptyEntries);

            return licensedModules.Contains(moduleCode.ToUpper());
        }

        /// <summary>
        /// Check is available
        /// </summary>
        /// <param name="responseDelay">How much time to wait before responding</param>
        public string Ping(TimeSpan responseDelay)
        {
            // Blocks the calling thread for the requested delay before answering, so a caller can
            // test reachability and its own timeouts. A negative delay other than minus one
            // millisecond makes Thread.Sleep throw ArgumentOutOfRangeException.
            System.Threading.Thread.Sleep(responseDelay);
            return "success";
        }
    }
}
