/*
 * Gives the application layer its folio data access. Each public method builds a
 * StoredProcStatement or a SqlHelper call, runs it on a newly created connection, and returns a
 * typed DataSet, a scalar or nothing; any SystemException is rethrown as a ServiceException with a
 * short message. Multi-row writes run in one transaction through internal overloads that take an
 * IDbTransaction, so the batch flag updates can read with GetFoliosRecord and write with
 * UpdateFolios on the same transaction. The public UpdateFolios raises created or modified
 * notifications after its commit. Static permission checks compare a folio's level and author with
 * a user's levels, and the indexing helpers turn free search text into an array of terms and
 * operators.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SolriVex.Common;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Interfaces;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Notifications;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.DataSets.DefaultValuesExtensions;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using NLog;
using System;

namespace SolriVex.PracticeManagement.ApplicationService.Folios
{
    using Helpers.Events;

    /// <summary>
    /// Derives from MarshalByRefObject so an instance can be used by reference across application
    /// domain or remoting boundaries. It keeps no connection between calls: every method creates,
    /// uses and closes its own connection or borrows the one behind a transaction passed in.
    /// </summary>
    public class FoliosManager : MarshalByRefObject
    {
        /// <summary>
        /// Used only by the debug traces in the indexing search methods. Each trace is guarded by
        /// IsDebugEnabled, so the log call is skipped entirely when debug logging is off.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Receives the events raised by RaiseFolioNotifications. Set once in the constructor and
        /// never replaced.
        /// </summary>
        private readonly IEventService _eventService;

        /// <summary>
        /// The event service cannot be supplied from outside; every instance creates its own
        /// TemporaryEventService.
        /// </summary>
        public FoliosManager()
        {
            _eventService = new TemporaryEventService();
        }

        #region Folios Record

        /// <summary>
        /// Reads one folio inside its own transaction, commits when the read succeeds, and on a
        /// SystemException rolls back before rethrowing it as a ServiceException. The work itself
        /// is done by the transactional overload below.
        /// </summary>
        public FoliosDataSet GetFoliosRecord(int Folio_No)
        {
            var conn = SqlManager.CreateConnection(true);
            // Declared outside the try so that the catch block can reach it for the rollback.
            IDbTransaction tran = null;

            try
            {
                tran = conn.BeginTransaction();
                var foliosInfo = GetFoliosRecord(Folio_No, tran);
                tran.Commit();
                return foliosInfo;
            }
            catch (System.SystemException ex)
            {
                try
                {
                    // A failing rollback is swallowed so that the ServiceException thrown next
                    // still carries the original error as its inner exception, not the rollback
                    // error.
                    tran.Rollback();
                }
                catch
                {
                    //Cannot rollback
                }
                // Only SystemException and its subtypes are caught here; the original exception is
                // kept as the inner exception of the ServiceException.
                throw new ServiceException("Get Folio Error", ex);
            }
            finally
            {
                // Closes the connection only while it is still open. BeginTransaction is called on
                // it straight after CreateConnection(true), so it is expected to be open at this
                // point.
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Transactional read used by the public overload and by the batch flag updates. The
        /// command joins the caller's transaction and its connection. A folio number with no row
        /// ends in a ServiceException, so callers may read Folios[0] without checking.
        /// </summary>
        internal FoliosDataSet GetFoliosRecord(int Folio_No, IDbTransaction tran)
        {
            FoliosDataSet ds = new FoliosDataSet();
            var sp = new StoredProcStatement("usp_rm_mfo_GetFoliosRecord");
            sp.Parameters.Add(new Parameter("p_Folio_No", Folio_No));
            IDbCommand cmd = sp.Command;
            // Transaction and Connection are both taken from tran. A command run on a connection
            // that has an open transaction must be enlisted in it, and taking the connection from
            // tran keeps the two consistent.
            cmd.Transaction = tran;
            cmd.Connection = tran.Connection;
            var da = SqlManager.CreateDataAdapter(cmd);
            da.Fill(ds.Folios);

            // An unknown folio number gives an empty table rather than an error from the fill, so
            // emptiness is checked here and turned into an exception.
            if (ds.Folios.Rows.Count == 0)
            {
                throw new ServiceException("Folio record not found");
            }

            return ds;
        }

        #endregion

        #region Version Information

        /// <summary>
        /// Runs the later-version check on a plain connection and unboxes the scalar directly to
        /// bool. The procedure must return a boolean-typed value. A null result raises
        /// NullReferenceException and any other type raises InvalidCastException; both are
        /// SystemExceptions and are wrapped below.
        /// </summary>
        public bool CheckIfLaterVersionFolioExists(int folioNo)
        {
            var conn = SqlManager.CreateConnection(true);

            try
            {
                var sp = new StoredProcStatement("usp_rm_mfo_CheckForLaterVersion");
                sp.Parameters.Add(new Parameter("p_folio_no", folioNo));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                return ((bool)SqlManager.ExecuteScalar(cmd));
            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Failed to check for later folio version", ex);
            }
            finally
            {
                // Close runs whether or not the command succeeded.
                conn.Close();
            }
        }

        /// <summary>
        /// Counts the versions that share an original folio number. The scalar is turned into text
        /// and then parsed, so any integer-like type the procedure returns is accepted; for
        /// example, a long 3 becomes "3" and then 3.
        /// </summary>
        public int GetVersionCount(int mfo_orig_fol_no)
        {
            var conn = SqlManager.CreateConnection(true);

            try
            {
                var sp = new StoredProcStatement("usp_rm_mfo_GetVersionCount");
                sp.Parameters.Add(new Parameter("p_mfo_orig_fol_no", mfo_orig_fol_no));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                // A DBNull scalar converts to an empty string, which int.Parse rejects with a
                // FormatException. A null scalar throws NullReferenceException. Both are
                // SystemExceptions and surface as the ServiceException below.
                return int.Parse(SqlManager.ExecuteScalar(cmd).ToString());
            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Failed to get version information", ex);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Looks up the newest folio number in a version chain by its original folio number. It
        /// uses the same parse-from-text conversion as GetVersionCount, so a null or non-numeric
        /// result ends in the same ServiceException path.
        /// </summary>
        public int GetLatestFolio(int mfo_orig_fol_no)
        {
            var conn = SqlManager.CreateConnection(true);

            try
            {
                var sp = new StoredProcStatement("usp_rm_mfo_GetLatestFolio");
                sp.Parameters.Add(new Parameter("p_mfo_orig_fol_no", mfo_orig_fol_no));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                return int.Parse(SqlManager.ExecuteScalar(cmd).ToString());
            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Failed to get latest folio", ex);
            }
            finally
            {
                conn.Close();
            }
        }

        #endregion

        #region Retention

        /// <summary>
        /// Passes the delegated user, retention value, instructions, acting user and folio list
        /// straight into one procedure call, with no transaction. folioList is a single string, so
        /// how the folio numbers inside it are separated is agreed between the caller and the
        /// procedure.
        /// </summary>
        public void CreateRetentionBringups(string delegatedUser, string retention, string instructions, string user, string folioList)
        {
            var conn = SqlManager.CreateConnection(true);

            try
            {
                var sp = new StoredProcStatement("usp_rm_mfo_CreateRetentionBringups");
                sp.Parameters.Add(new Parameter("p_tdl_officer", delegatedUser));
                sp.Parameters.Add(new Parameter("p_retention", retention));
                sp.Parameters.Add(new Parameter("p_tdl_details", instructions));
                sp.Parameters.Add(new Parameter("p_tdl_act_user", user));
                sp.Parameters.Add(new Parameter("p_tdl_ref_nos", folioList));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                SqlManager.ExecuteNonQuery(cmd);
            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Failed to create retention bringups", ex);
            }
            finally
            {
                conn.Close();
            }
            return;
        }
        #endregion

        #region Forms
        /// <summary>
        /// Fills the FormData table of a new FormsDataSet for one matter and one info type. A query
        /// that finds nothing returns an empty table, not an error.
        /// </summary>
        public FormsDataSet GetInfoTypeDetails(int matter, string infoType)
        {
            var conn = SqlManager.CreateConnection(true);

            FormsDataSet ds = new FormsDataSet();
            try
            {
                var sp = new StoredProcStatement("usp_rm_mfo_GetInfoTypesForForm");
                sp.Parameters.Add(new Parameter("p_matter", matter));
                sp.Parameters.Add(new Parameter("p_info_type", infoType));

                IDbCommand cmd = sp.Command;

                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.FormData);

                return ds;
            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Failed to get latest folio", ex);
            }
            finally
            {
                conn.Close();
            }
        }
        #endregion

        #region Folio Signing
        /// <summary>
        /// Stores a signed URL for a folio using the "Add" action. The activity date is the
        /// server's local DateTime.Now, not a value from the caller, and expiryHours is stored
        /// exactly as given.
        /// </summary>
        public void CreateSignedURL(int folioNo, string signedURL, int expiryHours, string actUser)
        {
            var conn = SqlManager.CreateConnection(true);

            try
            {
                // Sent as the record id input for the Add action.
                int id = 0;
                var sp = new StoredProcStatement("gsp_sys_mfs_Update");
                sp.Parameters.Add(new Parameter("p_action", "Add"));
                sp.Parameters.Add(new Parameter("p_mfs_act_date", DateTime.Now));
                sp.Parameters.Add(new Parameter("p_mfs_act_user", actUser));
                sp.Parameters.Add(new Parameter("p_mfs_folio_no", folioNo));
                sp.Parameters.Add(new Parameter("p_mfs_signed_url", signedURL));
                sp.Parameters.Add(new Parameter("p_mfs_expiry_hours", expiryHours));
                sp.Parameters.Add(new Parameter("p_mfs_id", id));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                SqlManager.ExecuteNonQuery(cmd);
            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Failed to create signed URL", ex);
            }
            finally
            {
                conn.Close();
            }
            return;
        }

        /// <summary>
        /// Resolves a signed URL back to its folio number by parsing the scalar's text. If the
        /// procedure returns no row or a null value, the conversion fails and the caller receives
        /// the ServiceException instead of a number.
        /// </summary>
        public int GetSignedURLFolio(string signedURL)
        {
            var conn = SqlManager.CreateConnection(true);

            try
            {
                var sp = new StoredProcStatement("usp_sys_mfs_GetSignedURLFolio");
                sp.Parameters.Add(new Parameter("p_signedURL", signedURL));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                int folioNo = int.Parse(SqlManager.ExecuteScalar(cmd).ToString());
                return folioNo;
            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Failed to get signed URL", ex);
            }
            finally
            {
                conn.Close();
            }       
        }
        #endregion


        #region New Record

        /// <summary>
        /// Reserves a new folio number and returns an unsaved row that carries it. The transaction
        /// makes whatever GetNextSequenceNumber does with it commit or roll back as one unit.
        /// Nothing is written to the folios table here.
        /// </summary>
        public FoliosDataSet GetNewFolioRecord()
        {
            var conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                tran = conn.BeginTransaction();
                var foliosInfo = GetNewFolioRecord(tran);
                tran.Commit();
                return foliosInfo;
            }
            catch (System.SystemException ex)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                    //Cannot rollback
                }
                throw new ServiceException("Get folio number error", ex);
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
        /// Builds the new row in memory. SetDefaults runs first and the sequence number is assigned
        /// afterwards, so the number replaces any default that SetDefaults might give Folio_No.
        /// </summary>
        internal FoliosDataSet GetNewFolioRecord(IDbTransaction tran)
        {
            FoliosDataSet ds = new FoliosDataSet();
            FoliosDataSet.FoliosRow folio = ds.Folios.NewFoliosRow();
            folio.SetDefaults();

            ParametersManager parMgr = new ParametersManager();
            folio.Folio_No = parMgr.GetNextSequenceNumber("FO", tran);
            // Adding the row leaves it in the Added state. A later UpdateFolios call therefore
            // sends it with the "Add" action and copies back the folio number the procedure
            // returns.
            ds.Folios.Rows.Add(folio);

            return ds;
        }

        #endregion

        #region Search

        /// <summary>
        /// Shared runner for the search methods below. It opens a connection, fills the Folios
        /// table of a new FoliosDataSet, and closes the connection whether or not the fill
        /// succeeds; callers only supply the statement with its parameters loaded. Any
        /// SystemException is reported as "Folio Search Error".
        /// </summary>
        private FoliosDataSet ExecuteSearch(StoredProcStatement sp)
        {
            IDbConnection conn = null;
            FoliosDataSet ds = new FoliosDataSet();

            try
            {
                // The connection is created inside the try so that a failure to connect is wrapped
                // as well. In that case conn stays null, which is why the finally block checks it.
                conn = SqlManager.CreateConnection(true);

                var cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Folios);

                return ds;
            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Folio Search Error", ex);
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
        /// Runs one SearchByFolioNo query per number, each with the same security levels and user.
        /// The first row of each result is copied into one combined set, in input order. Numbers
        /// with no visible match are skipped silently, and an empty array returns an empty set.
        /// Each number costs its own connection and round trip.
        /// </summary>
        public FoliosDataSet SearchByFolioNos(int[] folios, string secLevels, string userid)
        {
            FoliosDataSet combinedSearchResults = new FoliosDataSet();
            foreach (int folioNo in folios)
            {
                // Fetch single matching folio by PK
                var searchResult = SearchByFolioNo(folioNo, secLevels, userid);

                // Extract first matching row in dataset
                var foliosrow = searchResult.Folios.FirstOrDefault();

                // Skips numbers the search did not return, whether the folio does not exist or the
                // user's levels hide it.
                if (foliosrow == null)
                {
                    // Ignore non-matching folio
                    continue;
                }

                // Remap row correctly
                var newRow = combinedSearchResults.Folios.NewFoliosRow();
                // A row that belongs to another DataSet cannot be added to this table directly, so
                // its values are copied through ItemArray into a new row here. Both tables are
                // FoliosDataSet.Folios, so the column order matches.
                newRow.ItemArray = foliosrow.ItemArray.Clone() as object[];
                // The copy enters the combined table in the Added state, not Unchanged.
                combinedSearchResults.Folios.AddFoliosRow(newRow);
            }

            return combinedSearchResults;
        }

        /// <summary>
        /// Unlike the other searches, this one goes through SqlHelper.FillDataTable and returns an
        /// untyped DataTable. Each optional filter is placed in the dictionary as given, nulls
        /// included, and maxRecords defaults to 0. The last argument is the message text handed to
        /// SqlHelper.
        /// </summary>
        public DataTable SearchByVarious(int? folioNo = null, string fileInd = null, int? fileNo = null, string author = null, int maxRecords = 0, string filterUser = null, string filterUserCwa = null)
        {
            return SqlHelper.FillDataTable<DataTable>(
                "usp_rm_mfo_SearchByVarious",
                new Dictionary<string, object>
                {
                    { "p_folio_no", folioNo },
                    { "p_mfo_file_ind", fileInd },
                    { "p_mfo_matter", fileNo },
                    { "p_mfo_author", author },
                    { "p_max_records", maxRecords },
                    { "p_filter_user", filterUser },
                    { "p_filter_user_cwa", filterUserCwa }
                },
                "Error searching folios."
            );
        }

        /// <summary>
        /// Matches folios by mail checksum, optionally narrowed by sent date. Both checksum and
        /// checksum_original go to the procedure, which decides how they are compared. A null
        /// mailSentOn is sent as DBNull.Value.
        /// </summary>
        public FoliosDataSet SearchByMailChecksum(string sec_levels, string userid, string checksum, DateTime? mailSentOn, string checksum_original)
        {
            var sp = new StoredProcStatement("usp_rm_mfo_SearchByMailChecksum");

            sp.Parameters.Add(new Parameter("p_sec_levels", sec_levels));
            sp.Parameters.Add(new Parameter("p_userid", userid));
            sp.Parameters.Add(new Parameter("p_checksum", checksum));
            // The value is boxed to object because the conditional needs one type for both
            // branches, and DateTime and DBNull have no common type otherwise.
            sp.Parameters.Add(new Parameter("p_mail_sent_on", mailSentOn.HasValue ? (object)mailSentOn.Value : DBNull.Value));
            sp.Parameters.Add(new Parameter("p_checksum_orig", checksum_original));

            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Matches folios whose archive directory starts with the given text, limited by security
        /// levels, user and a record cap.
        /// </summary>
        public FoliosDataSet SearchByArchiveDirectory(string mfo_archive_directory,
                                                                                    string sec_levels,
                                                                                    string userid,
                                                                                    int max_records)
        {

            var sp = new StoredProcStatement("usp_rm_mfo_SearchByArchiveDirectory");

            // A percent sign is appended, so the procedure receives a prefix pattern; for example,
            // "abc" becomes "abc%". Percent or underscore characters already in the input are
            // passed through untouched.
            sp.Parameters.Add(new Parameter("p_mfo_archive_directory", mfo_archive_directory + "%"));
            sp.Parameters.Add(new Parameter("p_sec_levels", sec_levels));
            sp.Parameters.Add(new Parameter("p_userid", userid));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));

            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Searches by author within a date range and a set of register types, limited by security
        /// levels, user and a record cap. Every value passes unchanged to ExecuteSearch.
        /// </summary>
        public FoliosDataSet SearchByAuthor(string mfo_author,
                                                                        DateTime date_from,
                                                                        DateTime date_to,
                                                                        string mfo_reg_types,
                                                                        string sec_levels,
                                                                        string userid,
                                                                        int max_records)
        {

            var sp = new StoredProcStatement("usp_rm_mfo_SearchByAuthor");

            sp.Parameters.Add(new Parameter("p_mfo_author", mfo_author));
            sp.Parameters.Add(new Parameter("p_date_from", date_from));
            sp.Parameters.Add(new Parameter("p_date_to", date_to));
            sp.Parameters.Add(new Parameter("p_mfo_reg_types", mfo_reg_types));
            sp.Parameters.Add(new Parameter("p_sec_levels", sec_levels));
            sp.Parameters.Add(new Parameter("p_userid", userid));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));

            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Matches a folio by external reference number and provider. It sends no security levels
        /// or user id, so no per-user filter is passed to the procedure.
        /// </summary>
        public FoliosDataSet SearchBySearchProviderAndReferenceNo(string referenceNo, string searchProvider)
        {
            var sp = new StoredProcStatement("usp_rm_mfo_SearchByReferenceAndProvider");

            sp.Parameters.Add(new Parameter("p_mfo_ref_no", referenceNo));
            sp.Parameters.Add(new Parameter("p_provider", searchProvider));

            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Searches by entity ID under the caller's security levels and user, returning at most
        /// max_records rows as far as the procedure applies the cap.
        /// </summary>
        public FoliosDataSet SearchByEntityID(string EntityID,
                                                                        string sec_levels,
                                                                        string userid,
                                                                        int max_records)
        {

            var sp = new StoredProcStatement("usp_rm_mfo_SearchByEntityID");

            sp.Parameters.Add(new Parameter("p_entity_id", EntityID));
            sp.Parameters.Add(new Parameter("p_sec_levels", sec_levels));
            sp.Parameters.Add(new Parameter("p_userid", userid));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));

            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Searches by date of writing between date_from and date_to for the given register types,
        /// with the usual security levels, user and record cap.
        /// </summary>
        public FoliosDataSet SearchByDateOfWriting(string mfo_reg_types,
                                                                                DateTime date_from,
                                                                                DateTime date_to,
                                                                                string sec_levels,
                                                                                string userid,
                                                                                int max_records)
        {

            var sp = new StoredProcStatement("usp_rm_mfo_SearchByDateOfWriting");

            sp.Parameters.Add(new Parameter("p_mfo_reg_types", mfo_reg_types));
            sp.Parameters.Add(new Parameter("p_date_from", date_from));
            sp.Parameters.Add(new Parameter("p_date_to", date_to));
            sp.Parameters.Add(new Parameter("p_sec_levels", sec_levels));
            sp.Parameters.Add(new Parameter("p_userid", userid));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));

            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Same parameter set as SearchByDateOfWriting, but sent to the procedure that searches by
        /// date sent or received.
        /// </summary>
        public FoliosDataSet SearchByDateSentReceived(string mfo_reg_types,
                                                                                DateTime date_from,
                                                                                DateTime date_to,
                                                                                string sec_levels,
                                                                                string userid,
                                                                                int max_records)
        {

            var sp = new StoredProcStatement("usp_rm_mfo_SearchByDateSentReceived");

            sp.Parameters.Add(new Parameter("p_mfo_reg_types", mfo_reg_types));
            sp.Parameters.Add(new Parameter("p_date_from", date_from));
            sp.Parameters.Add(new Parameter("p_date_to", date_to));
            sp.Parameters.Add(new Parameter("p_sec_levels", sec_levels));
            sp.Parameters.Add(new Parameter("p_userid", userid));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));

            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Looks up one folio by number, filtered by the caller's security levels and user.
        /// SearchByFolioNos(int[]) calls this once for each number.
        /// </summary>
        public FoliosDataSet SearchByFolioNo(int Folio_No,
                                                                        string sec_levels,
                                                                        string userid)
        {

            var sp = new StoredProcStatement("usp_rm_mfo_SearchByFolioNo");

            sp.Parameters.Add(new Parameter("p_Folio_No", Folio_No));
            sp.Parameters.Add(new Parameter("p_sec_levels", sec_levels));
            sp.Parameters.Add(new Parameter("p_userid", userid));

            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Retrives a single folio by folio number using the stored proc
        /// 'usp_rm_mfo_SearchByFolioNoAndAuthorise'. 'skipUpdateAuthorisationRulesCheck'
        /// flag determines whether update authorisation conditions are to be considered or not.
        /// </summary>
        /// <param name="folioNo">Folio number to fetch folio details.</param>
        /// <param name="userId">Current user id.</param>
        /// <param name="skipUpdateAuthorisationCheck">Skip update authorisation logic</param>
        public FoliosDataSet SearchByFolioNo(int folioNo, string userId, bool skipUpdateAuthorisationCheck = false)
        {
            // Uses a different procedure from the other SearchByFolioNo overload and sends no
            // security levels; access is decided from the user id and the authorisation flag.
            var sp = new StoredProcStatement("usp_rm_mfo_SearchByFolioNoAndAuthorise");

            sp.Parameters.Add(new Parameter("p_folio_no", folioNo));
            sp.Parameters.Add(new Parameter("p_userid", userId));
            // The flag is inverted: the procedure is told to evaluate the update authorisation
            // rules unless the caller asked to skip them, so the default of false means the rules
            // are evaluated.
            sp.Parameters.Add(new Parameter("p_evaluate_update_authorisation_rules", !skipUpdateAuthorisationCheck));

            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Reads one folio through SqlHelper, sending only the folio number with no security levels
        /// or user. The rows go into the Folios table of a new FoliosDataSet, and the last argument
        /// is the message text handed to SqlHelper.
        /// </summary>
        public FoliosDataSet GetByFolioNo(int folioNo)
        {
            return SqlHelper.FillDataTable<FoliosDataSet, FoliosDataSet.FoliosDataTable>(
                "usp_rm_mfo_GetByFolioNo",
                new Dictionary<string, object>
                {
                    { "p_folio_no", folioNo }
                },
                "Error getting folio data");
        }

        /// <summary>
        /// Finds folios linked to a storage ID, filtered by security levels and user.
        /// </summary>
        public FoliosDataSet SearchByStorageID(int Storage_ID,
                                                                        string sec_levels,
                                                                        string userid)
        {

            var sp = new StoredProcStatement("usp_rm_mfo_SearchByStorageId");

            sp.Parameters.Add(new Parameter("p_Storage_ID", Storage_ID));
            sp.Parameters.Add(new Parameter("p_sec_levels", sec_levels));
            sp.Parameters.Add(new Parameter("p_userid", userid));

            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Finds folios created from a document template within a date range, with security levels,
        /// user and a record cap.
        /// </summary>
        public FoliosDataSet SearchByDocumentTemplate(string Document_Template,
                                                                        DateTime date_from,
                                                                        DateTime date_to,
                                                                        string sec_levels,
                                                                        string userid,
                                                                        int max_records)
        {

            var sp = new StoredProcStatement("usp_rm_mfo_SearchByDocumentTemplate");

            sp.Parameters.Add(new Parameter("p_document_template", Document_Template));
            sp.Parameters.Add(new Parameter("p_date_from", date_from));
            sp.Parameters.Add(new Parameter("p_date_to", date_to));
            sp.Parameters.Add(new Parameter("p_sec_levels", sec_levels));
            sp.Parameters.Add(new Parameter("p_userid", userid));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));

            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Finds folios by the to/from party text within a date range and register types, with
        /// security levels, user and a record cap.
        /// </summary>
        public FoliosDataSet SearchByParty(string mfo_to_from,
                                                                DateTime date_from,
                                                                DateTime date_to,
                                                                string mfo_reg_types,
                                                                string sec_levels,
                                                                string userid,
                                                                int max_records)
        {

            var sp = new StoredProcStatement("usp_rm_mfo_SearchByParty");

            sp.Parameters.Add(new Parameter("p_mfo_to_from", mfo_to_from));
            sp.Parameters.Add(new Parameter("p_date_from", date_from));
            sp.Parameters.Add(new Parameter("p_date_to", date_to));
            sp.Parameters.Add(new Parameter("p_mfo_reg_types", mfo_reg_types));
            sp.Parameters.Add(new Parameter("p_sec_levels", sec_levels));
            sp.Parameters.Add(new Parameter("p_userid", userid));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));

            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Finds folios by matter and file number for the debtor search, with security levels, user
        /// and a record cap.
        /// </summary>
        public FoliosDataSet SearchByDebtor(int matter_no,
                                                                    int file_no,
                                                                    string sec_levels,
                                                                    string userid,
                                                                     int max_records)
        {

            var sp = new StoredProcStatement("usp_rm_mfo_SearchByDebtor");

            sp.Parameters.Add(new Parameter("p_matter_no", matter_no));
            sp.Parameters.Add(new Parameter("p_file_no", file_no));
            sp.Parameters.Add(new Parameter("p_sec_levels", sec_levels));
            sp.Parameters.Add(new Parameter("p_userid", userid));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));

            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Unread folios for one user. The user id is sent as the author parameter, and the
        /// security levels go under p_mfo_sec_levels, a different name from the other searches,
        /// together with a free filter string.
        /// </summary>
        public FoliosDataSet SearchByUnread(string userId, string secLevels, string filter)
        {
            var sp = new StoredProcStatement("usp_rm_mfo_SearchByUnread");
            sp.Parameters.Add(new Parameter("p_mfo_author", userId));
            sp.Parameters.Add(new Parameter("p_mfo_sec_levels", secLevels));
            sp.Parameters.Add(new Parameter("p_filter", filter));
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Office overload, chosen by argument types (string, DateTime, int against string, string,
        /// string). The office code goes to p_sc_work_unit, from is sent as p_sc_date_sr, and
        /// maxRecords caps the result.
        /// </summary>
        public FoliosDataSet SearchByUnread(string office, DateTime from, int maxRecords)
        {
            var sp = new StoredProcStatement("usp_rm_mfo_SearchByOfficeUnread");
            sp.Parameters.Add(new Parameter("p_sc_work_unit", office));
            sp.Parameters.Add(new Parameter("p_sc_date_sr", from));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Finds folios by client for the access-information search, with security levels and user.
        /// </summary>
        public FoliosDataSet SearchByClientAccessInfo(string client, string secLevels, string userId)
        {
            var sp = new StoredProcStatement("usp_rm_mfo_SearchAccessInfo");
            sp.Parameters.Add(new Parameter("p_client", client));
            sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Parameter("p_userid", userId));
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Gets last folio within specified register by matter number
        /// </summary>
        /// <param name="file_ind">File Indicator</param>
        /// <param name="matter">Matter no</param>
        /// <param name="register">Folio register</param>
        public FoliosDataSet GetLastByMatterNoAndRegister(string file_ind, int matter, string register)
        {

            // Repeats ExecuteSearch's steps inline with the same error text, so a failure looks
            // the same to callers as any other folio search. Whatever rows the procedure returns
            // are passed back, whether none, one or more.
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                FoliosDataSet ds = new FoliosDataSet();

                var sp = new StoredProcStatement("usp_rm_mfo_GetLastByMatterNoAndRegister");

                sp.Parameters.Add(new Parameter("p_file_ind", file_ind));
                sp.Parameters.Add(new Parameter("p_matter", matter));
                sp.Parameters.Add(new Parameter("p_register", register));

                var cmd = sp.Command;
                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Folios);

                return ds;
            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Folio Search Error", ex);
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
        /// Searches by original folio number, the same key that GetVersionCount and GetLatestFolio
        /// use, under the caller's security levels and user.
        /// </summary>
        public FoliosDataSet SearchByOriginalFolioNo(int originalFolioNo, string secLevels, string userId)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_rm_mfo_SearchByOrigFolioNo");

            sp.Parameters.Add(new Parameter("p_orig_folio_no", originalFolioNo));
            sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Parameter("p_userid", userId));

            return ExecuteSearch(sp);
        }

        #endregion

        #region Reports

        /// <summary>
        /// Runs a print procedure with one file note's details: its text and two expense lines,
        /// each with type, units, narrative and amount, plus scale units. The rows come back in
        /// FormData. Every value is sent unchanged, and startTime travels as a string.
        /// </summary>
        public FormsDataSet GetFileNoteForPrinting( int matter,
                                                                                string startTime,
                                                                                string author,
                                                                                DateTime dateTime,
                                                                                string text,
                                                                                string expType1, decimal units1, string narrative1, decimal amount1,
                                                                                string expType2, decimal units2, string narrative2, decimal amount2,
                                                                                decimal scaleunits1)
        {
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                FormsDataSet ds = new FormsDataSet();

                StoredProcStatement sp = new StoredProcStatement("srvcm_cmpfns");

                sp.Parameters.Add(new Parameter("w_matter_no", matter));
                sp.Parameters.Add(new Parameter("w_dis_start", startTime));
                sp.Parameters.Add(new Parameter("w_author", author));
                sp.Parameters.Add(new Parameter("w_date", dateTime));
                sp.Parameters.Add(new Parameter("w_text", text));
                sp.Parameters.Add(new Parameter("w_exp_type1", expType1));
                sp.Parameters.Add(new Parameter("w_units1", units1));
                sp.Parameters.Add(new Parameter("w_nar1", narrative1));
                sp.Parameters.Add(new Parameter("w_amount1", amount1));
                sp.Parameters.Add(new Parameter("w_exp_type2", expType2));
                sp.Parameters.Add(new Parameter("w_units2", units2));
                sp.Parameters.Add(new Parameter("w_nar2", narrative2));
                sp.Parameters.Add(new Parameter("w_amount2", amount2));
                sp.Parameters.Add(new Parameter("w_scale_units1", scaleunits1));

                IDbCommand cmd = sp.Command;

                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.FormData);

                return ds;
            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Create matter folio print information", ex);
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
        /// Prints several notes at once. The folios are passed as one list string, and the
        /// procedure's rows are returned in FormData.
        /// </summary>
        public FormsDataSet GetFileNotesForPrinting(string folioList)
        {
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                FormsDataSet ds = new FormsDataSet();

                StoredProcStatement sp = new StoredProcStatement("srvcm_cmpfnl");

                sp.Parameters.Add(new Parameter("w_list ", folioList));

                IDbCommand cmd = sp.Command;

                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.FormData);

                return ds;
            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Create matter folio print information", ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        #endregion

        #region Matter Workbench

        /// <summary>
        /// Saves a workbench time entry in one procedure call and returns the folio number the
        /// procedure reports. folioNo goes in and comes back through the same InputOutput
        /// parameter. Booleans become "Y" or "N" strings. There is no transaction here, so the
        /// procedure alone decides how atomic the save is.
        /// </summary>
        public int UpdateTimeEntryTables(   string user, string ppl, int matter, string costJournalNo, int folioNo, DateTime folioDate, DateTime startDate,
                                                                    int startTime, int endTime, string text, string securityLevel,
                                                                    bool discoverable, bool important, bool print,
                                                                    string timeExpenseType, string timeNarrative, decimal timeUnits, decimal timeScaleUnits, decimal timeAmount, decimal timeCost, decimal timeValue,
                                                                    decimal scaleAmount,
                                                                    string disbursementExpenseType, string disbursementNarrative, decimal disbursementUnits, decimal disbursementAmount)
        {
            var conn = SqlManager.CreateConnection(true);

            // Stays 0 unless the procedure sets the output parameter to a non-null value.
            int generatedFolioNo = 0;

            try
            {
                StoredProcStatement sp = new StoredProcStatement("srvcm_cmlwbu");

                sp.Parameters.Add(new Parameter("w_login_user", user));
                sp.Parameters.Add(new Parameter("w_mct_matter", matter));
                sp.Parameters.Add(new Parameter("w_mct_ppl", ppl));
                sp.Parameters.Add(new Parameter("w_mct_date", startDate));
                sp.Parameters.Add(new Parameter("w_mct_time_from", startTime));
                sp.Parameters.Add(new Parameter("w_mct_time_to", endTime));
                sp.Parameters.Add(new Parameter("w_mfo_text_word7_h", text));
                sp.Parameters.Add(new Parameter("w_mfo_sec_level", securityLevel));
                // Flags are sent as "Y" or "N", the same convention the folio flag updates in this
                // class write to the row.
                sp.Parameters.Add(new Parameter("w_mfo_discoverable", discoverable ? "Y" : "N"));
                sp.Parameters.Add(new Parameter("w_mfo_importance", important ? "Y" : "N"));
                sp.Parameters.Add(new Parameter("w_mfo_print", print ? "Y" : "N"));
                sp.Parameters.Add(new Parameter("w_mct_jrnl_no", costJournalNo));
                sp.Parameters.Add(new Parameter("w_folio_no", folioNo, ParameterDirection.InputOutput));
                // The folio time is always sent as 0; the entry's own times travel as startTime
                // and endTime.
                sp.Parameters.Add(new Parameter("w_mfo_time", 0));
                sp.Parameters.Add(new Parameter("w_mfo_act_date", folioDate));
                sp.Parameters.Add(new Parameter("w_mct_exp_type1", timeExpenseType));
                sp.Parameters.Add(new Parameter("w_mct_nar1", timeNarrative));
                sp.Parameters.Add(new Parameter("w_mct_units1", timeUnits));
                sp.Parameters.Add(new Parameter("w_mct_scale_units1", timeScaleUnits));
                sp.Parameters.Add(new Parameter("w_mct_amount1", timeAmount));
                sp.Parameters.Add(new Parameter("w_mct_act_cost1", timeCost));
                sp.Parameters.Add(new Parameter("w_mct_work_value", timeValue));
                sp.Parameters.Add(new Parameter("w_mct_scale_amount", scaleAmount));
                sp.Parameters.Add(new Parameter("w_mct_exp_type2", disbursementExpenseType));
                sp.Parameters.Add(new Parameter("w_mct_nar2", disbursementNarrative));
                sp.Parameters.Add(new Parameter("w_mct_units2", disbursementUnits));
                sp.Parameters.Add(new Parameter("w_mct_amount2", disbursementAmount));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                SqlManager.ExecuteNonQuery(cmd);

                // The output is read back under the @-prefixed name, so the parameters are
                // expected to be registered with that prefix. The cast to int needs a boxed Int32;
                // any other type throws inside the try and is wrapped.
                IDataParameter outputFolioNo = (IDataParameter)cmd.Parameters["@w_folio_no"];

                if (outputFolioNo.Value != DBNull.Value)
                {
                    generatedFolioNo = (int)outputFolioNo.Value;
                }

            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Unable to save matter workbench entry", ex);
            }
            finally
            {
                conn.Close();
            }
            return generatedFolioNo;
        }

        /// <summary>
        /// Mobile variant of UpdateTimeEntryTables using a different procedure. It sends no time
        /// amount, cost, work value or scale amount, and it returns nothing, so callers do not get
        /// the folio number back.
        /// </summary>
        public void UpdateMobileTimeEntryTables(string user, string ppl, int matter, string costJournalNo, int folioNo, DateTime folioDate, DateTime startDate,
                                                  int startTime, int endTime, string text, string securityLevel,
                                                  bool discoverable, bool important, bool print,
                                                  string timeExpenseType, string timeNarrative, decimal timeUnits, decimal timeScaleUnits,
                                                  string disbursementExpenseType, string disbursementNarrative, decimal disbursementUnits, decimal disbursementAmount)
        {
            var conn = SqlManager.CreateConnection(true);

            try
            {
                var sp = new StoredProcStatement("srvcm_cmwlwbu");

                sp.Parameters.Add(new Parameter("w_login_user", user));
                sp.Parameters.Add(new Parameter("w_mct_matter", matter));
                sp.Parameters.Add(new Parameter("w_mct_ppl", ppl));
                sp.Parameters.Add(new Parameter("w_mct_date", startDate));
                sp.Parameters.Add(new Parameter("w_mct_time_from", startTime));
                sp.Parameters.Add(new Parameter("w_mct_time_to", endTime));
                sp.Parameters.Add(new Parameter("w_mfo_text_word7_h", text));
                sp.Parameters.Add(new Parameter("w_mfo_sec_level", securityLevel));
                sp.Parameters.Add(new Parameter("w_mfo_discoverable", discoverable ? "Y" : "N"));
                sp.Parameters.Add(new Parameter("w_mfo_importance", important ? "Y" : "N"));
                sp.Parameters.Add(new Parameter("w_mfo_print", print ? "Y" : "N"));
                sp.Parameters.Add(new Parameter("w_mct_jrnl_no", costJournalNo));
                sp.Parameters.Add(new Parameter("w_folio_no", folioNo, ParameterDirection.InputOutput));
                sp.Parameters.Add(new Parameter("w_mfo_time", 0));
                sp.Parameters.Add(new Parameter("w_mfo_act_date", folioDate));
                sp.Parameters.Add(new Parameter("w_mct_exp_type1", timeExpenseType));
                sp.Parameters.Add(new Parameter("w_mct_nar1", timeNarrative));
                sp.Parameters.Add(new Parameter("w_mct_units1", timeUnits));
                sp.Parameters.Add(new Parameter("w_mct_scale_units1", timeScaleUnits));

                sp.Parameters.Add(new Parameter("w_mct_exp_type2", disbursementExpenseType));
                sp.Parameters.Add(new Parameter("w_mct_nar2", disbursementNarrative));
                sp.Parameters.Add(new Parameter("w_mct_units2", disbursementUnits));
                sp.Parameters.Add(new Parameter("w_mct_amount2", disbursementAmount));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                SqlManager.ExecuteNonQuery(cmd);
            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Unable to save matter workbench entry", ex);
            }
            finally
            {
                conn.Close();
            }
        }

        #endregion

        #region Outlook Sync

        /// <summary>
        /// Records the sync time for a user. The stored value is the procStartDateTime passed in,
        /// such as the procStartDate returned by GetFoliosToBeSynced, not the time of this call.
        /// </summary>
        public void UpdateOutlookSyncTime(string userId, DateTime procStartDateTime)
        {
            var conn = SqlManager.CreateConnection(true);

            try
            {
                var sp = new StoredProcStatement("usp_re_re_UpdateOutlookSyncDate");

                sp.Parameters.Add(new Parameter("p_process_date", procStartDateTime));
                sp.Parameters.Add(new Parameter("p_user", userId));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                SqlManager.ExecuteNonQuery(cmd);
            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Failed to update Outlook Sync Datetime", ex);
            }
            finally
            {
                conn.Close();
            }
        }

        #endregion

        #region Save Record

        /// <summary>
        /// Saves folio rows and their storage rows in one ReadUncommitted transaction: folios
        /// first, then FoliosStorageManager on the same transaction, then a single commit. A
        /// SystemException in either step rolls back both. No notifications are raised here, unlike
        /// the public UpdateFolios.
        /// </summary>
        public void UpdateFoliosAndAttachments(string user, FoliosDataSet dsFolios, FoliosStorageDataSet dsFolioStorage)
        {
            IDbTransaction tran = null;
            var conn = SqlManager.CreateConnection(true);

            try
            {
                // The isolation level applies to every read made on this transaction, by
                // UpdateFolios and by the storage manager alike.
                tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
                UpdateFolios(dsFolios, user, tran);

                FoliosStorageManager foliosStorageManager = new FoliosStorageManager();
                foliosStorageManager.UpdateFoliosStorage(dsFolioStorage, user, tran);

                tran.Commit();
            }
            catch (System.SystemException ex)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                    //Cannot rollback
                }

                throw new ServiceException("Unable to update Folios.", ex);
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
        /// Moves every listed folio to one file part within a single ReadUncommitted transaction,
        /// loading, changing and saving each folio in turn. A SystemException on any folio rolls
        /// back the ones already saved. An empty list commits an empty transaction.
        /// </summary>
        public void UpdateFilePart(List<int> folioList, string userid, int filePart)
        {
            IDbTransaction tran = null;

            var conn = SqlManager.CreateConnection(true);

            try
            {
                tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

                for (int i = 0; i < folioList.Count; i++)
                {
                    int folioNo = folioList[i];
                    // The folio is loaded on the same transaction so that the read and the write
                    // share one connection. GetFoliosRecord throws if the number does not exist,
                    // which guarantees that Folios[0] below exists.
                    FoliosDataSet dsFolios = GetFoliosRecord(folioNo, tran);

                    // Fill leaves rows Unchanged, and setting a value marks the row Modified. That
                    // state is what makes UpdateFolios send the row with the "Modify" action; an
                    // Unchanged row would be skipped.
                    dsFolios.Folios[0].mfo_part_no = filePart;
                    dsFolios.Folios[0].mfo_act_user = userid;

                    // userid is also passed as the acting user parameter, so the row's
                    // mfo_act_user and the p_mfo_act_user sent to the procedure both hold the same
                    // value.
                    UpdateFolios(dsFolios, userid, tran);
                }

                tran.Commit();
            }
            catch (System.SystemException ex)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                    //Cannot rollback
                }
                throw new ServiceException("Unable to update folio file part", ex);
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
        /// Uses the same load, change and save loop as UpdateFilePart within one ReadUncommitted
        /// transaction, writing the discoverable flag and the acting user on each listed folio.
        /// </summary>
        public void UpdateDiscoverable(List<int> folioList, string userid, bool setFlag)
        {
            IDbTransaction tran = null;

            var conn = SqlManager.CreateConnection(true);

            try
            {
                tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

                for (int i = 0; i < folioList.Count; i++)
                {
                    int folioNo = folioList[i];
                    FoliosDataSet dsFolios = GetFoliosRecord(folioNo, tran);
                    FoliosDataSet.FoliosDataTable foliosTable = dsFolios.Folios;

                    // Maps the flag to the "Y" or "N" text the column stores; false gives "N".
                    string flagValue = "N";
                    if (setFlag == true)
                    {
                        flagValue = "Y";
                    }

                    foliosTable[0].mfo_discoverable = flagValue;
                    foliosTable[0].mfo_act_user = userid;

                    UpdateFolios(dsFolios, userid, tran);
                }

                tran.Commit();
            }
            catch (System.SystemException ex)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                    //Cannot rollback
                }
                throw new ServiceException("Unable to update folio discoverable flag information.", ex);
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
        /// Uses the same loop as UpdateDiscoverable, but writes mfo_privileged as "Y" when setFlag
        /// is true and "N" otherwise.
        /// </summary>
        public void UpdatePrivileged(List<int> folioList, string userid, bool setFlag)
        {
            IDbTransaction tran = null;

            var conn = SqlManager.CreateConnection(true);

            try
            {
                tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

                for (int i = 0; i < folioList.Count; i++)
                {
                    int folioNo = folioList[i];
                    FoliosDataSet dsFolios = GetFoliosRecord(folioNo, tran);
                    FoliosDataSet.FoliosDataTable foliosTable = dsFolios.Folios;

                    string flagValue = "N";
                    if (setFlag == true)
                    {
                        flagValue = "Y";
                    }

                    foliosTable[0].mfo_privileged = flagValue;
                    foliosTable[0].mfo_act_user = userid;

                    UpdateFolios(dsFolios, userid, tran);
                }

                tran.Commit();
            }
            catch (System.SystemException ex)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                    //Cannot rollback
                }
                throw new ServiceException("Unable to update folio discoverable flag information.", ex);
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
        /// Same loop again for the disclosed flag, which also keeps the disclosure date in step
        /// with the flag.
        /// </summary>
        public void UpdateDisclosed(List<int> folioList, string userid, bool setFlag)
        {
            IDbTransaction tran = null;

            var conn = SqlManager.CreateConnection(true);

            try
            {
                tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

                foreach (int folioNo in folioList)
                {
                    FoliosDataSet dsFolios = GetFoliosRecord(folioNo, tran);
                    FoliosDataSet.FoliosDataTable foliosTable = dsFolios.Folios;

                    string flagValue = "N";
                    if (setFlag == true)
                    {
                        flagValue = "Y";
                    }

                    foliosTable[0].mfo_disclosed = flagValue;
                    foliosTable[0].mfo_act_user = userid;

                    if (setFlag == true)
                    {
                        // Disclosing stamps today's date with no time part. Clearing the flag
                        // nulls the date, which UpdateFolios then sends as DBNull.
                        foliosTable[0].mfo_date_disclosed = DateTime.Today;
                    }
                    else
                    {
                        foliosTable[0].Setmfo_date_disclosedNull();
                    }

                    UpdateFolios(dsFolios, userid, tran);
                }

                tran.Commit();
            }
            catch (System.SystemException ex)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                    //Cannot rollback
                }
                throw new ServiceException("Unable to update folio discoverable flag information.", ex);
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
        /// Public save. It writes every Added or Modified row in one transaction at the default
        /// isolation level, commits, and only then raises notifications, so no event is sent for a
        /// save that was rolled back. Returns the number given to the last newly added row, or 0
        /// when no row was added.
        /// </summary>
        public int UpdateFolios(FoliosDataSet dsFolios, string user)
        {
            int folioNo = 0;

            var conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
                folioNo = UpdateFolios(dsFolios, user, tran);
                tran.Commit();
            }
            catch (System.SystemException ex)
            {
                try
                {
                    // tran is null if BeginTransaction itself failed, in which case there is
                    // nothing to roll back.
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                    //Cannot rollback
                }

                throw new ServiceException("Unable to save folios", ex);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }

            // Runs after the finally block has closed the connection, and blocks until the task
            // completes. Rows keep their Added or Modified state after the save, so the events can
            // still tell created rows from changed ones, and added rows already carry their new
            // numbers. A failure in the event service escapes as an AggregateException, not a
            // ServiceException.
            RaiseFolioNotifications(dsFolios.Folios).Wait();

            return folioNo;
        }

        /// <summary>
        /// Writes one Outlook sync record through SqlHelper. The action string is passed through as
        /// given, along with the user, message hash, folio and sent date, and the last argument is
        /// the message text handed to SqlHelper.
        /// </summary>
        public void UpdateFolioForOutlookSync(string action, string userId, string messageHash, int folioNo, DateTime emailSentDate)
        {
            SqlHelper.ExecuteNonQuery(
                        "usp_rm_fos_Update",
                        new Dictionary<string, object>
                        {
                            { "p_action", action },
                            { "p_ins_user", userId },
                            { "p_fos_checksum", messageHash },
                            { "p_fos_folio_no", folioNo },
                            { "p_fos_email_sent_date", emailSentDate }
                        },
                        "Unable to execute query");
        }

        /// <summary>
        /// Builds a FolioNotificationEvent from a row's number, text, container type, container
        /// number, acting user and web access flag. Added rows raise ItemCreated, Modified rows
        /// raise ItemModified, and rows in any other state are skipped. When no row is Added or
        /// Modified, a completed task is returned.
        /// </summary>
        public Task RaiseFolioNotifications(FoliosDataSet.FoliosDataTable folios)
        {
            foreach (FoliosDataSet.FoliosRow folio in folios.Rows)
            {
                // ClientWebAccess is true for "Y" in any case, for example "y"; any other non-null
                // value gives false.
                var folioEvent = new FolioNotificationEvent
                {
                    FolioId = folio.Folio_No,
                    FolioSummary = folio.wt_text,
                    ContainerType = FolioNotificationEvent.GetByCode(folio.mfo_file_ind),
                    ContainerId = folio.mfo_matter,
                    ActionedByUser = folio.mfo_act_user,
                    ClientWebAccess = string.Equals(folio.mfo_client_web_access, "Y", StringComparison.InvariantCultureIgnoreCase),
                };

                switch (folio.RowState)
                {
                    case DataRowState.Added:
                        return _eventService.Raise(new ItemCreated<FolioNotificationEvent>(folioEvent));
                    case DataRowState.Modified:
                        return _eventService.Raise(new ItemModified<FolioNotificationEvent>(folioEvent));
                    default:
                        continue;
                }
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// Sends each Added row with action "Add" and each Modified row with "Modify" through
        /// gsp_rm_mfo_Update on the caller's transaction. Unchanged, Deleted and Detached rows are
        /// skipped before any column is read, which matters for Deleted rows, whose current values
        /// cannot be read. Returns the last added folio number, or 0.
        /// </summary>
        internal int UpdateFolios(FoliosDataSet dsFolios, string user, IDbTransaction tran)
        {
            // A null table returns 0 without touching the transaction; an empty table also returns
            // 0, after the loop finds nothing.
            if (dsFolios.Folios == null)
            {
                return 0;
            }

            int newFolioNo = 0;

            foreach (FoliosDataSet.FoliosRow row in dsFolios.Folios.Rows)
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

                var sp = new StoredProcStatement("gsp_rm_mfo_Update");

                sp.Parameters.Add(new Parameter("p_action", action));
                // InputOutput lets the procedure hand back the number it assigns to an added row;
                // for a modified row the parameter carries the existing number.
                sp.Parameters.Add(new Parameter("p_folio_no", row.Folio_No, ParameterDirection.InputOutput));
                sp.Parameters.Add(new Parameter("p_mfo_act_date", row.mfo_act_date));
                // The acting user comes from the method argument, not from the row's mfo_act_user
                // column.
                sp.Parameters.Add(new Parameter("p_mfo_act_user", user));
                sp.Parameters.Add(new Parameter("p_mfo_archive_directory", row.mfo_archive_directory));
                sp.Parameters.Add(new Parameter("p_mfo_author", row.mfo_author));
                sp.Parameters.Add(new Parameter("p_mfo_client_web_access", row.mfo_client_web_access));
                sp.Parameters.Add(new Parameter("p_mfo_date_crt", row.mfo_date_crt));

                // Nullable columns are tested with the typed Is...Null methods because reading a
                // DBNull column through its typed property throws StrongTypingException. Such
                // columns are sent as DBNull.Value instead. Columns read without this test must
                // hold a value.
                if (row.Ismfo_date_srNull())
                {
                    sp.Parameters.Add(new Parameter("p_mfo_date_sr", DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new Parameter("p_mfo_date_sr", row.mfo_date_sr));
                }

                if (row.Ismfo_date_trfNull())
                {
                    sp.Parameters.Add(new Parameter("p_mfo_date_trf", DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new Parameter("p_mfo_date_trf", row.mfo_date_trf));
                }

                sp.Parameters.Add(new Parameter("p_mfo_discoverable", row.mfo_discoverable));
                sp.Parameters.Add(new Parameter("p_mfo_event", row.mfo_event));
                sp.Parameters.Add(new Parameter("p_mfo_event_task", row.mfo_event_task));
                sp.Parameters.Add(new Parameter("p_mfo_event_type", row.mfo_event_type));
                sp.Parameters.Add(new Parameter("p_mfo_file_ind", row.mfo_file_ind));
                sp.Parameters.Add(new Parameter("p_mfo_importance", row.mfo_importance));
                sp.Parameters.Add(new Parameter("p_mfo_matter", row.mfo_matter));
                sp.Parameters.Add(new Parameter("p_mfo_memo_amount", row.mfo_memo_amount));
                sp.Parameters.Add(new Parameter("p_mfo_milestone_flag", row.mfo_milestone_flag));
                sp.Parameters.Add(new Parameter("p_mfo_orig_fol", row.mfo_orig_fol));
                sp.Parameters.Add(new Parameter("p_mfo_print", row.mfo_print));
                sp.Parameters.Add(new Parameter("p_mfo_privileged", row.mfo_privileged));
                sp.Parameters.Add(new Parameter("p_mfo_reg_type", row.mfo_reg_type));

                if (row.Ismfo_ret_dateNull())
                {
                    sp.Parameters.Add(new Parameter("p_mfo_ret_date", DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new Parameter("p_mfo_ret_date", row.mfo_ret_date));
                }

                sp.Parameters.Add(new Parameter("p_mfo_sec_level", row.mfo_sec_level));
                sp.Parameters.Add(new Parameter("p_mfo_status", row.mfo_status));
                sp.Parameters.Add(new Parameter("p_mfo_text_word7", row.wt_text)); // Truncated Text Indexing Colomn
                sp.Parameters.Add(new Parameter("p_mfo_time", row.mfo_time));
                sp.Parameters.Add(new Parameter("p_mfo_to_from", row.mfo_to_from));
                sp.Parameters.Add(new Parameter("p_mfo_type", row.mfo_type));

                // The same null guard with the test inverted; the outcome matches the other
                // nullable columns.
                if (!row.Ismfo_part_noNull())
                {
                    sp.Parameters.Add(new Parameter("p_mfo_part_no", row.mfo_part_no));
                }
                else
                {
                    sp.Parameters.Add(new Parameter("p_mfo_part_no", DBNull.Value));
                }


                sp.Parameters.Add(new Parameter("p_mfo_orig_fol_no", row.mfo_orig_fol_no));
                sp.Parameters.Add(new Parameter("p_mfo_ver_no", row.mfo_ver_no));

                if (!row.Ismfo_based_on_fol_noNull())
                {
                    sp.Parameters.Add(new Parameter("p_mfo_based_on_fol_no", row.mfo_based_on_fol_no));
                }
                else
                {
                    sp.Parameters.Add(new Parameter("p_mfo_based_on_fol_no", DBNull.Value));
                }

                sp.Parameters.Add(new Parameter("p_mfo_info_type", row.mfo_info_type));
                sp.Parameters.Add(new Parameter("p_mfo_ref_no", row.mfo_ref_no));

                if (row.Ismfo_date_disclosedNull())
                {
                    sp.Parameters.Add(new Parameter("p_mfo_date_disclosed", DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new Parameter("p_mfo_date_disclosed", row.mfo_date_disclosed));
                }

                sp.Parameters.Add(new Parameter("p_mfo_retention_type", row.mfo_retention_type));
                sp.Parameters.Add(new Parameter("p_mfo_disclosed", row.mfo_disclosed));
                sp.Parameters.Add(new Parameter("p_mfo_destroyed", row.mfo_destroyed));
                sp.Parameters.Add(new Parameter("p_mfo_destroyed_user", row.mfo_destroyed_user));

                if (row.Ismfo_date_destroyedNull())
                {
                    sp.Parameters.Add(new Parameter("p_mfo_date_destroyed", DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new Parameter("p_mfo_date_destroyed", row.mfo_date_destroyed));
                }

                sp.Parameters.Add(new Parameter("p_mfo_location", row.mfo_location));
                sp.Parameters.Add(new Parameter("p_mfo_Signature_status", row.mfo_signature_status));


                IDbCommand cmd = sp.Command;
                // Transaction and connection both come from tran, so every row in the loop runs on
                // one connection and commits or rolls back together.
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;

                SqlManager.ExecuteNonQuery(cmd);

                // The row is still Added after the call, because nothing in this loop accepts
                // changes. For example, if the procedure returns 5012 for a new row, row.Folio_No
                // becomes 5012, and if that is the last added row, so does the return value.
                if (row.RowState == DataRowState.Added)
                {
                    // The output is read under "@p_folio_no" and must be a boxed int; a DBNull
                    // output would fail the cast inside the caller's try.
                    row.Folio_No = (int)((IDataParameter)(cmd.Parameters["@p_folio_no"])).Value;
                    newFolioNo = row.Folio_No;
                }
            }

            return newFolioNo;
        }

        #endregion

        #region Delete Record

        /// <summary>
        /// Deletes each folio listed in the delete data set
        /// </summary>
        /// <param name="dds">Data set containing the folio numbers to delete plus the 
        /// action date and user</param>
        public void DeleteFolio(DeleteDataSet dds)
        {
            // Runs every deletion in one transaction, so either all the listed folios are deleted
            // or, on a SystemException, none are.
            var conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                tran = conn.BeginTransaction();
                DeleteFolio(dds, tran);
                tran.Commit();
            }
            catch (System.SystemException ex)
            {
                try
                {
                    tran.Rollback();
                }
                catch
                {
                    //Cannot rollback
                }
                throw new ServiceException("Delete Folio Error", ex);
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
        /// Makes one gsp_rm_mfo_Delete call per row of the Delete table, using that row's own date
        /// and user. The rows are read as data and not removed from dds, and an empty table makes
        /// no calls.
        /// </summary>
        internal void DeleteFolio(DeleteDataSet dds, IDbTransaction tran)
        {
            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                var sp = new StoredProcStatement("gsp_rm_mfo_Delete");
                sp.Parameters.Add(new Parameter("p_action", "Delete"));
                sp.Parameters.Add(new Parameter("p_folio_no", row.id));
                sp.Parameters.Add(new Parameter("p_mfo_act_date", row.act_date));
                sp.Parameters.Add(new Parameter("p_mfo_act_user", row.act_user));

                IDbCommand cmd = sp.Command;
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;
                SqlManager.ExecuteNonQuery(cmd);
            }
        }
        #endregion

        #region Create Note

        /// <summary>
        /// Creates a note and, optionally, a bring-up in one procedure call. createBringup is sent
        /// as "Y" or "N", and the bring-up officer, event, details and date are sent even when no
        /// bring-up is requested.
        /// </summary>
        public void AddAbridgedNote(string user,
                                        string fileInd,
                                        int fileNo,
                                        string noteAuthor,
                                        DateTime date,
                                        string note,
                                        bool createBringup,
                                        string bupOfficer,
                                        string bupNextEvent,
                                        string bringupDetails,
                                        DateTime bringupDate)
        {
            IDbConnection conn = null;

            try
            {
                var sp = new StoredProcStatement("srvrm_create_note");
                sp.Parameters.Add(new Parameter("w_login_user", user));
                sp.Parameters.Add(new Parameter("w_file_ind", fileInd));
                sp.Parameters.Add(new Parameter("w_file_no", fileNo));
                sp.Parameters.Add(new Parameter("w_date", date));
                sp.Parameters.Add(new Parameter("w_note_author", noteAuthor));
                sp.Parameters.Add(new Parameter("w_note", note));
                sp.Parameters.Add(new Parameter("w_create_bup", createBringup ? "Y" : "N"));
                sp.Parameters.Add(new Parameter("w_bup_officer", bupOfficer));
                sp.Parameters.Add(new Parameter("w_bup_event", bupNextEvent));
                sp.Parameters.Add(new Parameter("w_bup_details", bringupDetails));
                sp.Parameters.Add(new Parameter("w_bup_date", bringupDate));
                // Both numbers are registered as Output parameters with a starting value of 0; the
                // method itself returns nothing.
                sp.Parameters.Add(new Parameter("w_folio_no", 0, ParameterDirection.Output));
                sp.Parameters.Add(new Parameter("w_item_no", 0, ParameterDirection.Output));

                // The connection is created only after the statement is built, so a failure while
                // building the parameters leaves conn null with nothing to close.
                conn = SqlManager.CreateConnection(true);
                var cmd = sp.Command;
                cmd.Connection = conn;

                SqlManager.ExecuteNonQuery(cmd);

            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Failed to add abridged note to folio", ex);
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
        /// Sets the signature status of one folio, passing the status string as given along with
        /// the user.
        /// </summary>
        public void UpdateSignITStatus(int folioNo, string status, string user)
        {
            IDbConnection conn = null;

            try
            {
                var sp = new StoredProcStatement("usp_rm_mfo_SetSignatureStatus");
                sp.Parameters.Add(new Parameter("p_Folio_No", folioNo));
                sp.Parameters.Add(new Parameter("p_Signature_Status", status));
                sp.Parameters.Add(new Parameter("p_login_user", user));

                conn = SqlManager.CreateConnection(true);
                var cmd = sp.Command;
                cmd.Connection = conn;

                SqlManager.ExecuteNonQuery(cmd);

            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Failed to set signature status", ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        #endregion

        #region Archive Search

        /// <summary>
        /// Follows the same steps as ExecuteSearch but uses its own error text, "Matter folio
        /// search". Only SearchByArchiveFileInd uses it.
        /// </summary>
        private FoliosDataSet ExecuteArchiveSearch(StoredProcStatement sp)
        {
            IDbConnection conn = null;
            FoliosDataSet ds = new FoliosDataSet();

            try
            {
                var cmd = sp.Command;
                conn = SqlManager.CreateConnection(true);

                cmd.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.Folios);

                return ds;
            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Matter folio search", ex);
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
        /// Sends file_ind and file_no under w_-prefixed names to usp_rm_mfo_GetFileIndFolios,
        /// without security levels or user.
        /// </summary>
        public FoliosDataSet SearchByArchiveFileInd(string file_ind, int file_no)
        {

            StoredProcStatement sp = new StoredProcStatement("usp_rm_mfo_GetFileIndFolios");

            sp.Parameters.Add(new Parameter("w_file_ind", file_ind));
            sp.Parameters.Add(new Parameter("w_file_no", file_no));

            return ExecuteArchiveSearch(sp);

        }
        
        /// <summary>
        /// Splits a comma list of levels, dropping empty entries, and hands the result to the
        /// collection overload; for example, "A,,B" becomes ["A","B"]. Spaces are kept, so "A, B"
        /// yields " B", which would not match a level of "B".
        /// </summary>
        public static bool UserHasFolioPermission(DmsDataSet.FolioDocumentRow documentRow, string user, string userSecLevels)
        {
            return UserHasFolioPermission(documentRow, user, userSecLevels.Split(new []{','}, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Takes the level and author from a document row and hands them to the collection overload
        /// below.
        /// </summary>
        public static bool UserHasFolioPermission(DmsDataSet.FolioDocumentRow documentRow, string user, ICollection<string> userSecLevels)
        {
            return UserHasFolioPermission(documentRow.mfo_sec_level, documentRow.mfo_author, user, userSecLevels);
        }

        /// <summary>
        /// String form of the check: splits the comma list in the same way as the row overload
        /// above.
        /// </summary>
        public static bool UserHasFolioPermission(string folioSecLevel, string folioAuthor, string user, string userSecLevels)
        {
            return UserHasFolioPermission(folioSecLevel, folioAuthor, user, userSecLevels.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Grants access when the user's levels contain the folio's level (for a string array this
        /// is an exact, case-sensitive match), or when the folio's level is "$" and its author
        /// equals the user, ignoring case. For example, levels ["A","B"] with folio level "B" give
        /// true, and a "$" folio authored by "USER1" gives true for the user "user1".
        /// </summary>
        public static bool UserHasFolioPermission(string folioSecLevel, string folioAuthor, string user, ICollection<string> userSecLevels)
        {
            return (userSecLevels.Contains(folioSecLevel) ||
                        (folioSecLevel == "$" && folioAuthor.Equals(user, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Fetches many folios in one query by joining the numbers into a comma list; for example,
        /// [12, 7, 30] becomes "12,7,30". The trailing comma is removed, and an empty list sends an
        /// empty string. Rows come back in the procedure's order unless keepFolioNosOrder is set.
        /// </summary>
        public FoliosDataSet SearchByFolioNos(List<int> folioNos, string sec_levels, string userid, bool keepFolioNosOrder = false)
        {
            var sbFolioNos = new StringBuilder();
            foreach (int s in folioNos)
            {
                sbFolioNos.Append(s.ToString());
                sbFolioNos.Append(",");
            }

            if (sbFolioNos.Length > 0)
                sbFolioNos.Remove(sbFolioNos.Length - 1, 1);

            var sp = new StoredProcStatement("usp_rm_mfo_SearchByFolioNos");

            sp.Parameters.Add(new Parameter("p_list", sbFolioNos.ToString()));
            sp.Parameters.Add(new Parameter("p_sec_levels", sec_levels));
            sp.Parameters.Add(new Parameter("p_userid", userid));

            var result = ExecuteSearch(sp);

            // Rebuilds the result in the order of folioNos. Numbers the query did not return are
            // left out, and ImportRow copies each row's values and row state into the new set.
            if (keepFolioNosOrder)
            {
                var ordededFoliosDs = new FoliosDataSet();

                foreach (var folioNo in folioNos)
                {
                    var matchingRow = result.Folios.FirstOrDefault(f => f.Folio_No == folioNo);

                    if (matchingRow != null)
                    {
                        ordededFoliosDs.Folios.ImportRow(matchingRow);
                    }
                }

                return ordededFoliosDs;
            }

            return result;
        }

        /// <summary>
        /// Fills an untyped DataSet with every table the procedure returns, and reports through
        /// procStartDate the local time taken straight after the fill.
        /// </summary>
        public DataSet GetFoliosToBeSynced(string userid, out DateTime procStartDate)
        {

            IDbConnection conn = SqlManager.CreateConnection(true);

            var ds = new DataSet();

            try
            {
                var sp = new StoredProcStatement("usp_rm_fos_GetFoliosToBeSynced");

                sp.Parameters.Add(new Parameter("p_user", userid));

                var cmd = sp.Command;
                cmd.Connection = conn;
                var da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds);

                // Taken after the query has run, so this time is slightly later than the moment
                // the procedure read its data.
                procStartDate = DateTime.Now;

                return ds;
            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Failed to get latest folio", ex);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Looks up folios by mail checksum alone, with security levels and user. Unlike
        /// SearchByMailChecksum, it sends no sent date and no original checksum.
        /// </summary>
        public FoliosDataSet GetFoliosByMailChecksum(string sec_levels, string userid, string checksum)
        {

            var sp = new StoredProcStatement("usp_rm_mfo_GetFolioByMailChecksum");

            sp.Parameters.Add(new Parameter("p_sec_levels", sec_levels));
            sp.Parameters.Add(new Parameter("p_userid", userid));
            sp.Parameters.Add(new Parameter("p_checksum", checksum));

            return ExecuteSearch(sp);
        }

        #endregion

        #region Search Text Indexing

        /// <summary>
        /// Lists the folios the procedure finds for a file indicator and number; no security levels
        /// or user are sent.
        /// </summary>
        public FoliosDataSet SearchByFileNo(string fileInd, int fileNo)
        {
            var sp = new StoredProcStatement("usp_rm_mfo_SearchByFileNo");

            sp.Parameters.Add(new Parameter("p_file_ind", fileInd));
            sp.Parameters.Add(new Parameter("p_file_no", fileNo));

            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Full-text search that returns whole folio rows. It calls the same procedure as
        /// SearchByFileWordInTextTruncated but with p_truncated_data set to "N", and the results
        /// fill the Folios table through ExecuteSearch. Null dates are sent as DBNull.Value.
        /// </summary>
        public FoliosDataSet SearchByFileWordInText(string searchText,
                                                    string regTypes,
                                                    DateTime? dateFrom,
                                                    DateTime? dateTo,
                                                    string fileInd,
                                                    int fileNo,
                                                    string precedentType,
                                                    string secLevels,
                                                    string userID,
                                                    int maxRecords)
        {
            var sp = new StoredProcStatement("usp_rm_mfo_SearchByFileWordInText");

            sp.Parameters.Add(new Parameter("p_wt_text", searchText));
            sp.Parameters.Add(new Parameter("p_mfo_reg_types", regTypes));
            sp.Parameters.Add(new Parameter("p_date_from", dateFrom.HasValue ? (object)dateFrom.Value : DBNull.Value));
            sp.Parameters.Add(new Parameter("p_date_to", dateTo.HasValue ? (object)dateTo.Value : DBNull.Value));
            sp.Parameters.Add(new Parameter("p_file_ind", fileInd));
            sp.Parameters.Add(new Parameter("p_file_no", fileNo));
            sp.Parameters.Add(new Parameter("p_precedent_type", precedentType));
            sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Parameter("p_userid", userID));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            sp.Parameters.Add(new Parameter("p_truncated_data", "N"));

            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Takes the same parameters as SearchByFileWordInText but with p_truncated_data set to
        /// "Y". The rows go into a standalone FoliosTextSearchDataTable instead of the Folios
        /// table, and a failure is reported as "Folio Search Error".
        /// </summary>
        public FoliosDataSet.FoliosTextSearchDataTable SearchByFileWordInTextTruncated(string searchText,
                                                                               string regTypes,
                                                                               DateTime? dateFrom,
                                                                               DateTime? dateTo,
                                                                               string fileInd,
                                                                               int fileNo,
                                                                               string precedentType,
                                                                               string secLevels,
                                                                               string userID,
                                                                               int maxRecords)
        {
            IDbConnection conn = null;

            FoliosDataSet.FoliosTextSearchDataTable foliosTextSearch = new FoliosDataSet.FoliosTextSearchDataTable();

            var sp = new StoredProcStatement("usp_rm_mfo_SearchByFileWordInText");

            sp.Parameters.Add(new Parameter("p_wt_text", searchText));
            sp.Parameters.Add(new Parameter("p_mfo_reg_types", regTypes));
            sp.Parameters.Add(new Parameter("p_date_from", dateFrom.HasValue ? (object)dateFrom.Value : DBNull.Value));
            sp.Parameters.Add(new Parameter("p_date_to", dateTo.HasValue ? (object)dateTo.Value : DBNull.Value));
            sp.Parameters.Add(new Parameter("p_file_ind", fileInd));
            sp.Parameters.Add(new Parameter("p_file_no", fileNo));
            sp.Parameters.Add(new Parameter("p_precedent_type", precedentType));
            sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Parameter("p_userid", userID));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            sp.Parameters.Add(new Parameter("p_truncated_data", "Y"));
            try
            {
                conn = SqlManager.CreateConnection(true);

                var cmd = sp.Command;
                cmd.Connection = conn;
                var da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(foliosTextSearch);
            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Folio Search Error", ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return foliosTextSearch;
        }



        /// <summary>
        /// Searches by a list of file names on one server. The names are joined with commas; for
        /// example, ["a.doc", "b.doc"] becomes "a.doc,b.doc", and an empty sequence sends an empty
        /// string. The other filters match the text search, and rows fill a
        /// FoliosTextSearchDataTable.
        /// </summary>
        public FoliosDataSet.FoliosTextSearchDataTable SearchByFileNames(IEnumerable<string> filenames,
                                                               string server,
                                                               string regTypes,
                                                               DateTime? dateFrom,
                                                               DateTime? dateTo,
                                                               string fileInd,
                                                               int fileNo,
                                                               string precedentType,
                                                               string secLevels,
                                                               string userID,
                                                               int maxRecords)
        {
            var sbFileNames = new StringBuilder();
            foreach (string s in filenames)
                sbFileNames.Append(s).Append(",");

            // Removes the comma appended after the last name.
            if (sbFileNames.Length > 0)
                sbFileNames.Remove(sbFileNames.Length - 1, 1);


            IDbConnection conn = null;

            FoliosDataSet.FoliosTextSearchDataTable foliosTextSearch = new FoliosDataSet.FoliosTextSearchDataTable();

            var sp = new StoredProcStatement("usp_rm_mfo_SearchFoliosByFileName");
            sp.Parameters.Add(new Parameter("p_list", sbFileNames.ToString()));
            sp.Parameters.Add(new Parameter("p_server", server));
            sp.Parameters.Add(new Parameter("p_mfo_reg_types", regTypes));
            sp.Parameters.Add(new Parameter("p_date_from", dateFrom.HasValue ? (object)dateFrom.Value : DBNull.Value));
            sp.Parameters.Add(new Parameter("p_date_to", dateTo.HasValue ? (object)dateTo.Value : DBNull.Value));
            sp.Parameters.Add(new Parameter("p_file_ind", fileInd));
            sp.Parameters.Add(new Parameter("p_file_no", fileNo));
            sp.Parameters.Add(new Parameter("p_precedent_type", precedentType));
            sp.Parameters.Add(new Parameter("p_sec_levels", secLevels));
            sp.Parameters.Add(new Parameter("p_userid", userID));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            try
            {
                conn = SqlManager.CreateConnection(true);

                var cmd = sp.Command;
                cmd.Connection = conn;
                var da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(foliosTextSearch);
            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Folio Search Error", ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return foliosTextSearch;
        }
        #endregion

        #region Indexing Search

        /// <summary>
        /// Returns true if Wildcard is available and set in Registers.
        /// </summary>
        private bool WildcardEnabled(bool blnSQLSearch)
        {
            ParametersManager mgr = new ParametersManager();
            // Reads the parameter of type "00" with code "WILDCARD". Only its first row is used,
            // and a null or empty result means wildcards are off.
            ParametersDataSet ds = mgr.SearchByParTypeAndCode("00", "WILDCARD", true);

            if (ds != null
                && ds.Parameters != null
                && ds.Parameters.Rows.Count > 0)
            {
                ParametersDataSet.ParametersRow row = ds.Parameters[0];

                // For SQL searches the Par_Flag column decides: "Y", in any case, turns wildcards
                // on. For the other form, Par_parent must be "ES", again in any case.
                if (blnSQLSearch)
                {
                    if (row.Par_Flag.ToUpper() == "Y")
                    {
                        return true;
                    }
                }
                else if (row.Par_parent.ToUpper() == "ES")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Splits search text into segments that contain operators and segments that contain 
        /// words and phrases and checks the validity of the operators in relation to the words
        /// </summary>
        /// <param name="searchText">Text string to split. Not case sensitive</param>
        /// <returns>An array of search text segments where each segment contains either an operator or a group of words.
        /// The array is delimited by ASCII code 0</returns>
        /// <remarks>The split Search Text array is re-formatted so that each item in the array contains a complete
        /// search phrase, operator or group of words. Double quotes must be closed.
        /// The Wildcard Indicator determines whether an asterisk is appended to each word</remarks>
        private string[] SplitOnDoubleQuotes(string searchText, bool blnSQLSearch, bool blnDisableWildCards)
        {
            // Tokens treated as operators: a token matching one of these, ignoring case, is copied
            // through unchanged and suppresses the implicit AND before the next word.
            string[] splitClauses = new string[] { "AND", "AND NOT", "NEAR", "NOT", "OR", "\"", "(", ")" };
            if (log.IsDebugEnabled) log.Debug("Indexing Search. Start of SplitOnDoubleQuotes search text : {0}", searchText);
            // True while the last item emitted was an operator, or while nothing has been emitted
            // yet. A word or phrase that follows a non-operator gets an "AND" inserted before it,
            // so "cat dog" becomes cat, AND, dog.
            bool blnPreviousClause = true;
            bool blnWildcards = false;
            // Wildcards apply only when the WILDCARD parameter enables them for this search form
            // and the caller has not disabled them; ESString disables them on its second pass.
            if (WildcardEnabled(blnSQLSearch) && !blnDisableWildCards)
            {
                blnWildcards = true;
            }
            // Built as one string with NUL characters between items and split on NUL at the end.
            // "\0AND" adds a separator and the AND item in one step.
            string strReturn = "";

            // Splitting on double quotes alternates outside and inside text: parts at even
            // positions lie outside any quote pair, and parts at odd positions lie between a pair.
            // For example, a "b c" d gives ["a ", "b c", " d"].
            string[] strParts = searchText.Split('"');
            bool Outsidequotes = true;

            foreach (string strPart in strParts)
            {
                // After this toggle the flag is false for even-position parts and true for
                // odd-position parts, so the branch taken when it is true handles the quoted text.
                if (Outsidequotes) { Outsidequotes = false; } else { Outsidequotes = true; }

                // Empty parts, such as the one before a leading quote or between two adjacent
                // quotes, add nothing but still toggle the flag, which keeps the alternation
                // correct.
                if (strPart.Length > 0)
                {
                    //Strings in quotes are not touched. they ae hard searches
                    if (Outsidequotes == true)
                    {
                        // In the non-SQL form, a quoted single word that contains an asterisk is
                        // escaped rather than re-quoted, so its asterisk stays a wildcard: angle
                        // brackets are removed and the listed symbols get a backslash, so ab+c*
                        // becomes ab\+c*. The backslash is doubled first, so the backslashes added
                        // later are not doubled again.
                        if (blnSQLSearch == false && strPart.Contains("*") && !strPart.Contains(" "))
                        {
                            if (strReturn == "")
                            {
                                strReturn = strPart.Replace(">", "").Replace("<", "").Replace(@"\", @"\\").Replace("+", @"\+").Replace("-", @"\-").Replace("=", @"\=").Replace("&&", @"\&&").Replace("||", @"\||").Replace("!", @"\!").Replace("{", @"\{").Replace("}", @"\}").Replace("[", @"\[").Replace("]", @"\]").Replace("^", @"\^").Replace("~", @"\~").Replace(":", @"\:").Replace("/", @"\/");
                            }
                            else
                            {
                                if (blnPreviousClause == false)
                                {
                                    strReturn += "\0AND";
                                }
                                strReturn = strReturn + "\x0" + strPart.Replace(">", "").Replace("<", "").Replace(@"\", @"\\").Replace("+", @"\+").Replace("-", @"\-").Replace("=", @"\=").Replace("&&", @"\&&").Replace("||", @"\||").Replace("!", @"\!").Replace("{", @"\{").Replace("}", @"\}").Replace("[", @"\[").Replace("]", @"\]").Replace("^", @"\^").Replace("~", @"\~").Replace(":", @"\:").Replace("/", @"\/");
                            }
                        }
                        else
                        {
                            // Every other quoted part is wrapped back in quotes and kept as one
                            // phrase; for example, b c becomes "b c" with its quotes.
                            if (strReturn == "")
                            {
                                strReturn = "\"" + strPart + "\"";
                            }
                            else
                            {
                                if (blnPreviousClause == false)
                                {
                                    strReturn += "\0AND";
                                }
                                strReturn = strReturn + "\x0\"" + strPart + "\"";
                            }
                        }
                        // A quoted phrase counts as a word, so the next word or phrase gets an
                        // implicit AND before it.
                        blnPreviousClause = false;
                    }
                    else
                    {
                        //Strings Outside of quotes are operators

                        string strLastPreviousPart = "";


                        //remove special characters from searches other than the * and ? wildcard characters
                        string strSearchText = strPart.Replace("(", " ( ").Replace(")", "  ) ").Replace(">", "").Replace("<", "").Replace("&", "").Replace("|", "").Replace("{", "").Replace("}", "").Replace("[", "").Replace("]", "");
                        // The line above pads brackets with spaces, so (a) splits into (, a and ),
                        // and drops < > & | { } [ ]. The non-SQL form also collapses double spaces
                        // and backslash-escapes the listed symbols, with the backslash handled
                        // first.
                        if (blnSQLSearch == false)
                        {
                            strSearchText = strSearchText.Replace("  ", " ").Replace(@"\", @"\\").Replace("+", @"\+").Replace("-", @"\-").Replace("=", @"\=").Replace("!", @"\!").Replace("^", @"\^").Replace("~", @"\~").Replace(":", @"\:").Replace("/", @"\/");
                        }
                        // Splitting with RemoveEmptyEntries discards the extra spaces left by the
                        // bracket padding.
                        string[] strParts2 = strSearchText.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (string strPart2 in strParts2)
                        {
                            if (strPart2.Length > 0)
                            {

                                // NOT that does not follow AND becomes the single item "AND NOT",
                                // so cat not dog gives cat, AND NOT, dog, while cat and not dog
                                // keeps cat, and, not, dog. strLastPreviousPart holds the previous
                                // item as emitted and is reset for each unquoted part.
                                if (strLastPreviousPart.ToUpper() != "AND" && strPart2.ToUpper() == "NOT")
                                {
                                    strLastPreviousPart = "AND NOT";
                                }
                                else
                                {
                                    strLastPreviousPart = strPart2;
                                }

                                // Percent signs become asterisks, so cat% is treated like cat*
                                // from here on.
                                strLastPreviousPart = strLastPreviousPart.Replace("%", "*");

                                // Operators are matched ignoring case but emitted in the user's
                                // case; for example, or stays or.
                                if (((IList)splitClauses).Contains(strLastPreviousPart.ToUpper()))
                                {
                                    blnPreviousClause = true;
                                }
                                else
                                {
                                    if (blnPreviousClause == false)
                                    {
                                        strReturn += "\0AND";
                                    }
                                    // With wildcards on, the SQL form quotes each word and adds a
                                    // trailing asterisk unless it already has one: cat becomes
                                    // "cat*" and ca*t becomes "ca*t". The non-SQL form simply
                                    // appends an asterisk, so cat becomes cat*.
                                    if (blnWildcards)
                                    {
                                        if (blnSQLSearch)
                                        {
                                            if (!strLastPreviousPart.Contains("*"))
                                            {
                                                strLastPreviousPart = "\"" + strLastPreviousPart + "*\"";
                                            }
                                            else
                                            {
                                                strLastPreviousPart = "\"" + strLastPreviousPart + "\"";
                                            }
                                        }
                                        else
                                        {
                                            strLastPreviousPart += "*";
                                        }
                                    }
                                    else if (blnSQLSearch && strLastPreviousPart.Contains("*"))
                                    {
                                        strLastPreviousPart = "\"" + strLastPreviousPart + "\"";
                                    }

                                    blnPreviousClause = false;
                                }


                                // The first item is stored without a leading separator, so the
                                // final split yields no empty first entry.
                                if (strReturn == "")
                                {
                                    strReturn = strLastPreviousPart;
                                }
                                else
                                {
                                    strReturn = strReturn + "\x0" + strLastPreviousPart;
                                }
                            }
                            else
                                strReturn += "\0AND";

                        }
                    }
                }
            }

            // Still true after the loop only when the split produced an even number of parts,
            // which means an odd number of quote characters. For example, a "b splits into two
            // parts and is rejected.
            if (Outsidequotes)
            {
                throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Double Quotes MUST be Closed.");
            }

            if (log.IsDebugEnabled) log.Debug("Indexing Search. End of SplitOnDoubleQuotes search text : {0}", strReturn);
            // Splitting on NUL returns the items in order; an empty search text returns a single
            // empty string.
            return strReturn.Split('\x0');
        }

        /// <summary>
        /// Builds text for a SQL full-text condition. The items come from SplitOnDoubleQuotes in
        /// SQL mode with wildcards allowed, are validated, and are joined with single spaces, so
        /// cat dog becomes cat AND dog, or "cat*" AND "dog*" when wildcards are on. Empty text is
        /// returned unchanged without calling the splitter.
        /// </summary>
        public string SQLContainsString(string searchText)
        {
            string returnValue = searchText;

            if (searchText.Length > 0)
            {
                string[] retAr = SplitOnDoubleQuotes(searchText, true, false);
                string previous = "";

                foreach (string strPart in retAr)
                {
                    // An item passes when the text after its first asterisk is empty or only the
                    // closing quote. Quoted "cat*" leaves a lone quote after the asterisk and
                    // passes, while "ca*t" leaves t and a quote and is rejected. A leading
                    // asterisk, as in *cat, leaves a single piece and passes.
                    string[] strParts = strPart.Split(new Char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
                    if (strParts.Count() > 1 && strParts[1].Length > 0 && strParts[1] != "\"")
                    {
                        throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Multiple Asterisks can't be used in a word. An Asterisk can only be used at the end of a word/phrase within SQL Queries.");
                    }

                    // Compared with the previous item, so NEAR in any case directly after a close
                    // bracket is rejected.
                    if (previous.ToUpper() == ")" && strPart.ToUpper() == "NEAR")
                    {
                        throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("The 'NEAR' operator can't be used immediately after a Close Bracket within SQL Queries.");
                    }
                    previous = strPart;
                }
                // The items are joined with single spaces in the order the splitter produced them.
                returnValue = string.Join(" ", retAr);
            }

            if (log.IsDebugEnabled) log.Debug("Indexing Search. End of SQLContainsString search text : {0}", returnValue);

            return returnValue;
        }

        /// <summary>
        /// Builds the item array for the non-SQL search form with wildcards allowed. If any item is
        /// NEAR, in any case, the text is split again with wildcards disabled and that array is
        /// returned. The loop keeps walking the first array even after retAr is replaced, because
        /// foreach evaluated it once at the start.
        /// </summary>
        public string[] ESString(string searchText)
        {
            string[] retAr = SplitOnDoubleQuotes(searchText, false, false);
            foreach (string strPart in retAr)
            {
                if (strPart.ToUpper() == "NEAR")
                {
                    //For Elasticsearch "NEAR" does not work, must wrap SplitonDoubleQuotes in quotes to get it to work.
                    retAr = SplitOnDoubleQuotes(searchText, false, true);
                }
            }

            // The joined string feeds only the debug log; callers receive the array.
            string ret = string.Join("(char)0", retAr);
            if (log.IsDebugEnabled) log.Debug("Indexing Search. End of ESString search text : {0}", ret);

            return retAr;
        }

        #endregion
    }
}
