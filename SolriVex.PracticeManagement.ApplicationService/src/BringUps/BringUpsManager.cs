/*
 * Reads, creates, searches, updates and deletes bring-up (to-do) records and recurring bring-ups
 * by calling stored procedures and filling typed DataSets through data adapters. Most public
 * methods open a connection and a transaction, hand that transaction to an internal overload that
 * binds each command to tran.Connection, and commit; a SystemException triggers a rollback and is
 * rethrown wrapped in ServiceException. The search methods run through ExecuteSearch on a plain
 * connection with no transaction. The bulk edits (transfer, assign or unassign the delegated user,
 * client web access) reload rows by an id list, change them in memory and save them through
 * UpdateBringUps, which writes only Added or Modified rows. Handle reacts to a created folio by
 * building a new bring-up with GetNewBringUpRecord and saving it through UpdateBringUps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using SolriVex.Common.Enums;
using SolriVex.Models.Folio;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Interfaces;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Notifications;
using SolriVex.PracticeManagement.ApplicationService.Matter;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.DataSets.DefaultValuesExtensions;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;

namespace SolriVex.PracticeManagement.ApplicationService.BringUps
{
    /// <summary>
    /// Inherits MarshalByRefObject, so a remote caller in another application domain works with
    /// this instance by reference instead of a serialized copy. It has no fields: each call opens
    /// and closes its own connection, so calls share no state and need no set-up order.
    /// </summary>
    public class BringUpsManager : MarshalByRefObject, IEventHandler<ItemCreated<FolioNotificationEvent>>
    {
        #region - GetBringUpRecord -

        public BringUpsDataSet GetBringUpRecord(int tdl_item_no)
        {
            // Declared outside the try so the catch and finally blocks can reach the connection
            // and transaction that were opened inside it.
            IDbConnection conn = null;
            IDbTransaction tran = null;
            try
            {
                //Get a connection
                conn = SqlManager.CreateConnection(true);

                //Get a transaction
                tran = conn.BeginTransaction();

                //Call the transactional method
                BringUpsDataSet ds = GetBringUpRecord(tdl_item_no, tran);

                //Commit the transaction
                tran.Commit();

                // The return sits inside the try, but the finally still runs first and closes the
                // connection; the DataSet is disconnected, so it stays usable after the close.
                return ds;
            }
            catch (System.SystemException ex)
            {
                //Rollback the transaction
                try { tran.Rollback(); }
                catch { };

                //Rethrow the exception
                throw new ServiceException("Get Bringup Error", ex);
            }
            finally
            {
                //Close the connection
                if (conn.State.Equals(ConnectionState.Open))
                {
                    // Closes only an open connection, so a connection that is already closed is
                    // left alone.
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// The transactional worker behind GetBringUpRecord. The caller owns the transaction and
        /// must commit or roll it back; this method never commits, so it can run inside a larger
        /// unit of work.
        /// </summary>
        internal BringUpsDataSet GetBringUpRecord(int tdl_item_no, IDbTransaction tran)
        {
            //Create the DataSet
            var ds = new BringUpsDataSet();

            //Create the DbCommand
            var sp = new StoredProcStatement("usp_cm_tdl_GetBringUpRecord");
            // One input parameter keyed by item number; the procedure returns the matching
            // To_Do_List rows.
            sp.Parameters.Add(new Parameter("p_tdl_item_no", tdl_item_no));
            var command = sp.Command;
            // Binding the command to the caller's transaction and that transaction's connection
            // makes the read part of the same unit of work, so it can see rows the caller wrote
            // earlier in that transaction.
            command.Transaction = tran;
            command.Connection = tran.Connection;

            //Instantiate the DataAdapter
            DbDataAdapter da = SqlManager.CreateDataAdapter(command);

            //Fill the dataset using the DataAdapter
            da.Fill(ds.To_Do_List);
            // An empty result is an error here, not an empty DataSet, so a caller that gets a
            // result back has at least one row in To_Do_List.
            if (ds.To_Do_List.Rows.Count == 0) { throw new ServiceException("Bringup record not found"); }

            //Return the dataset
            return ds;
        }

        /// <summary>
        /// Same flow as GetBringUpRecord, but for several records. The ids string goes to the
        /// procedure unchanged as one parameter, and the procedure interprets its format.
        /// </summary>
        public BringUpsDataSet GetBringUpRecords(string ids)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;
            try
            {
                //Get a connection
                conn = SqlManager.CreateConnection(true);

                //Get a transaction
                tran = conn.BeginTransaction();

                //Call the transactional method
                BringUpsDataSet ds = GetBringUpRecords(ids, tran);

                //Commit the transaction
                tran.Commit();

                // As in the single-record version, the finally still closes the connection after
                // this return and before the caller gets the DataSet.
                return ds;
            }
            catch (System.SystemException ex)
            {
                //Rollback the transaction
                try { tran.Rollback(); }
                catch { };

                //Rethrow the exception
                throw new ServiceException("Get Bringup Error", ex);
            }
            finally
            {
                //Close the connection
                if (conn.State.Equals(ConnectionState.Open))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// The transactional worker for the multi-id read. It enlists in the caller's transaction
        /// and throws when the procedure returns no rows at all, not when only some of the ids are
        /// missing.
        /// </summary>
        internal BringUpsDataSet GetBringUpRecords(string ids, IDbTransaction tran)
        {
            //Create the DataSet
            BringUpsDataSet ds = new BringUpsDataSet();

            //Create the DbCommand
            StoredProcStatement sp = new StoredProcStatement("usp_cm_tdl_GetBringUpRecords");
            // The whole id list goes in one parameter, so the number of ids does not change the
            // number of parameters.
            sp.Parameters.Add(new Parameter("p_ids", ids));
            IDbCommand command = sp.Command;
            command.Transaction = tran;
            command.Connection = tran.Connection;

            //Instantiate the DataAdapter
            DbDataAdapter da = SqlManager.CreateDataAdapter(command);

            //Fill the dataset using the DataAdapter
            da.Fill(ds.To_Do_List);
            // Throws only when the result is fully empty. If some requested ids match and others
            // do not, the partial set is returned without complaint.
            if (ds.To_Do_List.Rows.Count == 0) { throw new ServiceException("Bringup records not found"); }

            //Return the dataset
            return ds;
        }

        #endregion

        #region - GetNewBringUpRecord -

        // get a new bringup reference from the number sequence & 
        // insert in dataset
        public BringUpsDataSet GetNewBringUpRecord()
        {
            // The connection is created before the try, so a failure while connecting escapes
            // unwrapped instead of as a ServiceException.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                // begin a transaction
                tran = conn.BeginTransaction();

                // get number within transaction
                BringUpsDataSet ds = GetNewBringUpRecord(tran);

                // commit the transaction
                tran.Commit();

                // return the dataset
                return ds;
            }
            catch (System.SystemException e)
            {
                // Rollback the transaction
                try
                {
                    // Any failure of the rollback itself is swallowed, so the original exception
                    // is the one wrapped and rethrown below.
                    tran.Rollback();
                }
                catch
                {
                    // ignored
                }

                // Rethrow the exception
                throw new ServiceException("Create bringup record error",
                    e);
            }
            finally
            {
                // Close the connection
                if (conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }
        }

        /// <summary>
        /// Draws the next number from the "TO" sequence through ParametersManager, within the
        /// caller's transaction, and returns a one-row DataSet that holds no database record yet.
        /// Saving it is a separate step through UpdateBringUps.
        /// </summary>
        internal BringUpsDataSet GetNewBringUpRecord(IDbTransaction tran)
        {
            // get a new number within transaction
            ParametersManager pm = new ParametersManager();
            // The sequence read shares the caller's transaction. The returned value becomes the
            // item number of the new row.
            int newNum = pm.GetNextSequenceNumber("TO", tran);

            // create the dataset & a row to insert
            BringUpsDataSet ds = new BringUpsDataSet();
            // NewTo_Do_ListRow creates a detached row that has the table's schema. SetDefaults
            // fills its columns before the item number is set.
            BringUpsDataSet.To_Do_ListRow tdlr = ds.To_Do_List.NewTo_Do_ListRow();

            // set defaults for the row
            tdlr.SetDefaults();

            // set then number in the row
            tdlr.tdl_item_no = newNum;

            // insert the row
            ds.To_Do_List.Rows.Add(tdlr);

            // Because the row was added with Rows.Add, its RowState is Added. UpdateBringUps
            // relies on that state to send "Add" and to stamp tdl_act_date.
            return ds;
        }

        #endregion

        #region - Search -

        /// <summary>
        /// A multi-filter search. Each argument left at its default goes to the procedure as null,
        /// or as "N" / 0 for the non-nullable ones, and SqlHelper.FillDataTable runs the procedure
        /// instead of ExecuteSearch.
        /// </summary>
        public BringUpsSearchDataSet SearchByVarious(
            int? bringUpId = null, string fileInd = null, string fileNo = null,
            DateTime? dateFrom = null, DateTime? dateTo = null, bool showActioned = false,
            bool? clientWebAccessFlag = null, string delegatedUser = null, string owner = null,
            int maxRecords = 0, string filterUser = null
            )
        {
            // Keys are procedure parameter names. showActioned becomes "Y"/"N".
            // clientWebAccessFlag has three states: null passes null, true passes "Y" and false
            // passes "N". maxRecords is passed as given, including its default of 0.
            var parameters = new Dictionary<string, object>
                            {
                                {"p_tdl_item_no", bringUpId },
                                {"p_tdl_ref_ind", fileInd},
                                {"p_tdl_ref_no", fileNo},                 
                                {"p_tdl_limit_date_from",  dateFrom},
                                {"p_tdl_limit_date_to", dateTo},
                                {"p_show_actioned", showActioned ? "Y" : "N"},
                                {"p_client_web_access_flag", clientWebAccessFlag == null ? null : (bool) clientWebAccessFlag ? "Y" : "N"},
                                {"p_tdl_officer", delegatedUser},
                                {"p_tdl_owner", owner},
                                {"p_max_records", maxRecords },                                  
                                {"p_filter_user",filterUser}
                            };
            // Fills the BringUps table of a new BringUpsSearchDataSet from the procedure. The last
            // argument is the error text used when the call fails.
            return SqlHelper.FillDataTable<BringUpsSearchDataSet, BringUpsSearchDataSet.BringUpsDataTable>("usp_cm_tdl_SearchByVarious", parameters, "Error performing bring-up search");
        }
     

        /// <summary>
        /// The shared runner for the Search* methods that build a StoredProcStatement. It opens a
        /// connection with no transaction, fills ds.BringUps, wraps a SystemException in
        /// ServiceException and closes the connection. An empty result comes back as an empty
        /// table, not as an error.
        /// </summary>
        private BringUpsSearchDataSet ExecuteSearch(StoredProcStatement sp)
        {
            // Starts as null so the finally closes the connection only if CreateConnection
            // succeeded.
            IDbConnection conn = null;

            //Create the DataSet
            var ds = new BringUpsSearchDataSet();

            try
            {
                //Get a connection
                conn = SqlManager.CreateConnection(true);

                //Get the command & assign the connection to it
                var command = sp.Command;
                // The command is given only a connection; no transaction is attached because the
                // search only reads.
                command.Connection = conn;

                //Create the DataAdapter
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);

                //Fill the dataset
                da.Fill(ds.BringUps);
            }
            catch (System.SystemException e)
            {
                //Rethrow the exception
                throw new ServiceException("Bring-up Search Error", e);
            }
            finally
            {
                //Close the connection
                if (conn != null) { conn.Close(); }
            }

            // Returned after the finally has closed the connection. The caller gets whatever rows
            // the procedure produced, possibly none.
            return ds;
        }

        /// <summary>
        /// A search by item number. The security class and user go to the procedure with the item
        /// number, and the procedure uses them when returning results.
        /// </summary>
        public BringUpsSearchDataSet SearchByItemNo(int tdl_item_no, string secClass, string secUser)
        {
            //Get the read proc
            var sp = new StoredProcStatement("usp_cm_tdl_SearchByItemNo");

            //Set the parameter within the parameter collection & add it to the procedures parameters
            sp.Parameters.Add(new Parameter("p_tdl_item_no", tdl_item_no));
            // secClass and secUser are passed through unchanged here and in every other Search*
            // method; this class does no security filtering of its own.
            sp.Parameters.Add(new Parameter("p_sec_class", secClass));
            sp.Parameters.Add(new Parameter("p_sec_user", secUser));

            //Get the data
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// A search by file reference within a limit-date range. Both range ends are sent exactly
        /// as given, time of day included, unlike SearchByAllDebtors, which truncates to dates.
        /// </summary>
        public BringUpsSearchDataSet SearchByFileNo(string tdl_file_ind, string tdl_file_no, DateTime tdl_limit_date_from, DateTime tdl_limit_date_to, bool showActioned, int max_records, string userId, string secClass, string secUser)
        {
            //Get the read proc
            var sp = new StoredProcStatement("usp_cm_tdl_SearchByFileNo");

            //Set the parameter within the parameter collection & add it to the procedures parameters
            sp.Parameters.Add(new Parameter("p_tdl_ref_ind", tdl_file_ind));
            sp.Parameters.Add(new Parameter("p_tdl_ref_no", tdl_file_no));
            sp.Parameters.Add(new Parameter("p_tdl_limit_date_from", tdl_limit_date_from));
            sp.Parameters.Add(new Parameter("p_tdl_limit_date_to", tdl_limit_date_to));
            // The bool becomes "Y" or "N" because the procedure takes a character flag; all the
            // search methods use the same mapping.
            sp.Parameters.Add(new Parameter("p_show_actioned", showActioned ? "Y" : "N"));
            // The row cap goes to the procedure, which decides how a value of 0 or less is
            // treated.
            sp.Parameters.Add(new Parameter("p_max_records", max_records));
            // userId is sent as p_user_id, separate from the security user secUser below.
            sp.Parameters.Add(new Parameter("p_user_id", userId));
            sp.Parameters.Add(new Parameter("p_sec_class", secClass));
            sp.Parameters.Add(new Parameter("p_sec_user", secUser));

            //Get the data
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Returns the audit history for a file reference as an untyped DataSet. Fill(DataSet)
        /// creates one table for each result set the procedure returns (Table, Table1, and so on),
        /// so callers index tables by position or by those generated names.
        /// </summary>
        public DataSet AuditHistoryByFile(string tdl_file_ind, string tdl_file_no, int max_records, string secClass, string secUser)
        {
            // Null until CreateConnection succeeds, so the finally closes only a connection that
            // exists.
            IDbConnection conn = null;

            //Create the DataSet
            var ds = new DataSet();

            //Create the proc statement
            var sp = new StoredProcStatement("usp_cm_tdl_AuditHistoryByFile");
            // The parameters are added before the connection is opened, so building the statement
            // needs no database access.
            sp.Parameters.Add(new Parameter("p_tdl_ref_ind", tdl_file_ind));
            sp.Parameters.Add(new Parameter("p_tdl_ref_no", tdl_file_no));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));
            sp.Parameters.Add(new Parameter("p_sec_class", secClass));
            sp.Parameters.Add(new Parameter("p_sec_user", secUser));

            // A SystemException thrown by connecting or filling is wrapped as a ServiceException
            // with an audit-specific message.
            try
            {
                //Get the command & assign the connection to it
                var command = sp.Command;

                //Get a connection
                conn = SqlManager.CreateConnection(true);

                //Assign the connection
                command.Connection = conn;

                //Create the DataAdapter
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);

                //Fill the dataset
                da.Fill(ds);
            }
            catch (System.SystemException e)
            {
                //Rethrow the exception
                throw new ServiceException("BringUp Audit History Search Error", e);
            }
            finally
            {
                //Close the connection
                if (conn != null) { conn.Close(); }
            }

            // An empty DataSet, or tables with no rows, comes back without error when no audit
            // history matches.
            return ds;
        }

        /// <summary>
        /// The debtor counterpart of AuditHistoryByFile. It keys on matter and client numbers and
        /// otherwise follows the same connect, fill and close flow into an untyped DataSet.
        /// </summary>
        public DataSet AuditHistoryByDebtor(string tdl_matter_no, string tdl_client_no, int max_records, string secClass, string secUser)
        {
            //Create the DataSet
            var ds = new DataSet();
            IDbConnection conn = null;

            //Create the proc statement
            var sp = new StoredProcStatement("usp_cm_tdl_AuditHistoryByDebtor");
            // The matter number comes in as a string here, while SearchByDebtor takes an int for
            // the same parameter name.
            sp.Parameters.Add(new Parameter("p_tdl_matter_no", tdl_matter_no));
            sp.Parameters.Add(new Parameter("p_tdl_client_no", tdl_client_no));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));
            sp.Parameters.Add(new Parameter("p_sec_class", secClass));
            sp.Parameters.Add(new Parameter("p_sec_user", secUser));

            try
            {
                //Get the command & assign the connection to it
                var command = sp.Command;

                //Get a connection
                conn = SqlManager.CreateConnection(true);

                //Assign the connection
                command.Connection = conn;

                //Create the DataAdapter
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);

                //Fill the dataset
                da.Fill(ds);
            }
            catch (System.SystemException e)
            {
                //Rethrow the exception
                throw new ServiceException("BringUp Audit History Search Error", e);
            }
            finally
            {
                //Close the connection
                if (conn != null) { conn.Close(); }
            }

            // Tables are generated from the procedure's result sets, as in AuditHistoryByFile.
            return ds;
        }

        /// <summary>
        /// Fills FormsDataSet.FormData with print data for one delegated user's bring-ups in a date
        /// range. It uses a plain connection and no transaction.
        /// </summary>
        public FormsDataSet PrintBringupsByDelegatedUser(string tdl_officer, DateTime tdl_limit_date_from, DateTime tdl_limit_date_to, string secClass, string secUser)
        {
            //Create the DataSet
            var ds = new FormsDataSet();

            //Get a connection
            IDbConnection conn = SqlManager.CreateConnection(true);

            // The connection is created before this try, so a failure to connect is not wrapped in
            // the "Unable to obtain bringup data to print" exception.
            try
            {
                //Get the read proc
                var sp = new StoredProcStatement("srvcm_print_bup");

                //Set the parameter within the parameter collection & add it to the procedures parameters
                sp.Parameters.Add(new Parameter("p_tdl_officer", tdl_officer));
                // The date range goes to the procedure with its time of day intact.
                sp.Parameters.Add(new Parameter("p_tdl_limit_date_from", tdl_limit_date_from));
                sp.Parameters.Add(new Parameter("p_tdl_limit_date_to", tdl_limit_date_to));
                sp.Parameters.Add(new Parameter("p_sec_class", secClass));
                sp.Parameters.Add(new Parameter("p_sec_user", secUser));

                //Get the command & assign the connection to it
                var command = sp.Command;
                // The connection is attached only after all parameters are set, just before the
                // adapter fills.
                command.Connection = conn;

                //Create the DataAdapter
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);

                //Fill the dataset
                da.Fill(ds.FormData);
            }
            catch (System.SystemException e)
            {
                //Rethrow the exception
                throw new ServiceException("Unable to obtain bringup data to print", e);
            }
            finally
            {
                //Close the connection
                if (conn != null) { conn.Close(); }
            }

            // Returned after the connection closes, possibly with no rows in FormData.
            return ds;
        }

        /// <summary>
        /// Searches by delegated user (officer) within a limit-date range. It also sends userID and
        /// a row cap, and runs through ExecuteSearch.
        /// </summary>
        public BringUpsSearchDataSet SearchByDelegatedUser(string tdl_officer, DateTime tdl_limit_date_from, DateTime tdl_limit_date_to, bool showActioned, string userID, int max_records, string secClass, string secUser)
        {
            //Get the read proc
            var sp = new StoredProcStatement("usp_cm_tdl_SearchByDelegatedUser");

            //Set the parameter within the parameter collection & add it to the procedures parameters
            sp.Parameters.Add(new Parameter("p_tdl_officer", tdl_officer));
            sp.Parameters.Add(new Parameter("p_tdl_limit_date_from", tdl_limit_date_from));
            sp.Parameters.Add(new Parameter("p_tdl_limit_date_to", tdl_limit_date_to));
            // Maps to "Y" or "N", as in the other searches.
            sp.Parameters.Add(new Parameter("p_show_actioned", showActioned ? "Y" : "N"));
            // The user id is sent apart from the security user; the procedure decides what each
            // one does.
            sp.Parameters.Add(new Parameter("p_user_id", userID));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));
            sp.Parameters.Add(new Parameter("p_sec_class", secClass));
            sp.Parameters.Add(new Parameter("p_sec_user", secUser));

            //Get the data
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Searches by owner instead of officer. The parameter set matches SearchByDelegatedUser,
        /// but p_max_records and p_user_id are added in the opposite order.
        /// </summary>
        public BringUpsSearchDataSet SearchByOwner(string tdl_owner, DateTime tdl_limit_date_from, DateTime tdl_limit_date_to, bool showActioned, int max_records, string userId, string secClass, string secUser)
        {
            //Get the read proc
            var sp = new StoredProcStatement("usp_cm_tdl_SearchByOwner");

            //Set the parameter within the parameter collection & add it to the procedures parameters
            sp.Parameters.Add(new Parameter("p_tdl_owner", tdl_owner));
            // The limit-date range is sent untruncated.
            sp.Parameters.Add(new Parameter("p_tdl_limit_date_from", tdl_limit_date_from));
            sp.Parameters.Add(new Parameter("p_tdl_limit_date_to", tdl_limit_date_to));
            sp.Parameters.Add(new Parameter("p_show_actioned", showActioned ? "Y" : "N"));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));
            sp.Parameters.Add(new Parameter("p_user_id", userId));
            sp.Parameters.Add(new Parameter("p_sec_class", secClass));
            sp.Parameters.Add(new Parameter("p_sec_user", secUser));

            //Get the data
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Searches by work unit. The officer argument is sent under p_tdl_officer, and no user id
        /// parameter is added, unlike the delegated-user search.
        /// </summary>
        public BringUpsSearchDataSet SearchByWorkUnit(string tdl_officer, DateTime tdl_limit_date_from, DateTime tdl_limit_date_to, bool showActioned, int max_records, string secClass, string secUser)
        {
            //Get the read proc
            var sp = new StoredProcStatement("usp_cm_tdl_SearchByWorkUnit");

            //Set the parameter within the parameter collection & add it to the procedures parameters
            sp.Parameters.Add(new Parameter("p_tdl_officer", tdl_officer));
            // Dates are sent as given, time of day included.
            sp.Parameters.Add(new Parameter("p_tdl_limit_date_from", tdl_limit_date_from));
            sp.Parameters.Add(new Parameter("p_tdl_limit_date_to", tdl_limit_date_to));
            sp.Parameters.Add(new Parameter("p_show_actioned", showActioned ? "Y" : "N"));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));
            sp.Parameters.Add(new Parameter("p_sec_class", secClass));
            sp.Parameters.Add(new Parameter("p_sec_user", secUser));


            //Get the data
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Searches across all bring-ups by limit-date range alone, with no reference, officer or
        /// owner filter, so the row cap and the procedure's own filtering bound the result.
        /// </summary>
        public BringUpsSearchDataSet SearchByCriticalDates(DateTime tdl_limit_date_from, DateTime tdl_limit_date_to, bool showActioned, int max_records, string secClass, string secUser)
        {
            //Get the read proc
            var sp = new StoredProcStatement("usp_cm_tdl_SearchByCriticalDates");

            //Set the parameter within the parameter collection & add it to the procedures parameters
            sp.Parameters.Add(new Parameter("p_tdl_limit_date_from", tdl_limit_date_from));
            // The end of the range is sent untruncated; any time component reaches the procedure.
            sp.Parameters.Add(new Parameter("p_tdl_limit_date_to", tdl_limit_date_to));
            sp.Parameters.Add(new Parameter("p_show_actioned", showActioned ? "Y" : "N"));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));
            sp.Parameters.Add(new Parameter("p_sec_class", secClass));
            sp.Parameters.Add(new Parameter("p_sec_user", secUser));

            //Get the data
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Searches by entity. The entityNo argument is sent as p_client_no.
        /// </summary>
        public BringUpsSearchDataSet SearchByEntity(string entityNo, bool showActioned, int maxRecords, string secClass, string secUser)
        {
            //Get the read proc
            var sp = new StoredProcStatement("usp_cm_tdl_SearchByEntity");

            //Set the parameter within the parameter collection & add it to the procedures parameters
            sp.Parameters.Add(new Parameter("p_client_no", entityNo));
            // Actioned items are included only when showActioned is true ("Y").
            sp.Parameters.Add(new Parameter("p_show_actioned", showActioned ? "Y" : "N"));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            sp.Parameters.Add(new Parameter("p_sec_class", secClass));
            sp.Parameters.Add(new Parameter("p_sec_user", secUser));

            //Get the data
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Searches by reference and by next-action, next-task and template values, which the
        /// procedure treats as a mask. It takes no row cap, unlike most other searches.
        /// </summary>
        public BringUpsSearchDataSet SearchByMask(string tdl_ref_ind, string tdl_ref_no, string tdl_nxt_act, string tdl_nxt_task, string tdl_override_template, bool showActioned, string secClass, string secUser)
        {
            //Get the read proc
            var sp = new StoredProcStatement("usp_cm_tdl_SearchByMask");

            //Set the parameter within the parameter collection & add it to the procedures parameters
            sp.Parameters.Add(new Parameter("p_tdl_ref_ind", tdl_ref_ind));
            // Each mask field is passed as given; how null or partial values match is up to the
            // procedure.
            sp.Parameters.Add(new Parameter("p_tdl_ref_no", tdl_ref_no));
            sp.Parameters.Add(new Parameter("p_tdl_nxt_act", tdl_nxt_act));
            sp.Parameters.Add(new Parameter("p_tdl_nxt_task", tdl_nxt_task));
            sp.Parameters.Add(new Parameter("p_tdl_override_template", tdl_override_template));
            sp.Parameters.Add(new Parameter("p_show_actioned", showActioned ? "Y" : "N"));
            sp.Parameters.Add(new Parameter("p_sec_class", secClass));
            sp.Parameters.Add(new Parameter("p_sec_user", secUser));

            //Get the data
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Searches bring-ups for one debtor, keyed by an int matter number and a string client
        /// number.
        /// </summary>
        public BringUpsSearchDataSet SearchByDebtor(int matterNo, string clientNo, bool showActioned, int maxRecords, string secClass, string secUser)
        {
            //Get the read proc
            var sp = new StoredProcStatement("usp_cm_tdl_SearchByDebtor");

            //Set the parameter within the parameter collection & add it to the procedures parameters
            sp.Parameters.Add(new Parameter("p_tdl_matter_no", matterNo));
            // The client number stays a string while the matter number is an int.
            sp.Parameters.Add(new Parameter("p_tdl_client_no", clientNo));
            sp.Parameters.Add(new Parameter("p_show_actioned", showActioned ? "Y" : "N"));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            sp.Parameters.Add(new Parameter("p_sec_class", secClass));
            sp.Parameters.Add(new Parameter("p_sec_user", secUser));

            //Get the data
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Searches debtor bring-ups across all debtors within a date range. Both ends are
        /// truncated to midnight with .Date, so only whole days reach the procedure.
        /// </summary>
        public BringUpsSearchDataSet SearchByAllDebtors(DateTime dateFrom, DateTime dateTo, bool showActioned, int maxRecords, string secClass, string secUser)
        {
            //Get the read proc
            var sp = new StoredProcStatement("usp_cm_tdl_SearchAllDebtors");

            //Set the parameter within the parameter collection & add it to the procedures parameters
            sp.Parameters.Add(new Parameter("p_tdl_limit_date_from", dateFrom.Date));
            // .Date drops the time part: a dateTo of 14:30 is sent as 00:00 of that same day, so
            // the procedure gets the start of the day, not its end.
            sp.Parameters.Add(new Parameter("p_tdl_limit_date_to", dateTo.Date));
            sp.Parameters.Add(new Parameter("p_show_actioned", showActioned ? "Y" : "N"));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));
            sp.Parameters.Add(new Parameter("p_sec_class", secClass));
            sp.Parameters.Add(new Parameter("p_sec_user", secUser));

            //Get the data
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Searches bring-ups whose text contains searchText, scoped by officer and user id,
        /// through the usp_cm_tdl_SearchByWIT procedure.
        /// </summary>
        public BringUpsSearchDataSet SearchByWordInText(string tdl_officer, string searchText, bool showActioned, string userID, int max_records, string secClass, string secUser)
        {
            //Get the read proc
            var sp = new StoredProcStatement("usp_cm_tdl_SearchByWIT");

            //Set the parameter within the parameter collection & add it to the procedures parameters
            sp.Parameters.Add(new Parameter("p_tdl_officer", tdl_officer));
            // The search text is sent as one parameter value and is not concatenated into SQL
            // here.
            sp.Parameters.Add(new Parameter("p_search_text", searchText));
            sp.Parameters.Add(new Parameter("p_show_actioned", showActioned ? "Y" : "N"));
            sp.Parameters.Add(new Parameter("p_user_id", userID));
            sp.Parameters.Add(new Parameter("p_max_records", max_records));
            sp.Parameters.Add(new Parameter("p_sec_class", secClass));
            sp.Parameters.Add(new Parameter("p_sec_user", secUser));

            //Get the data
            return ExecuteSearch(sp);
        }

        #endregion

        #region - Transfer BringUp -

        /// <summary>
        /// Moves the listed bring-ups onto a matter inside one transaction. It reloads the rows by
        /// id, points each at the matter, stamps the acting user and saves through the
        /// transactional UpdateBringUps, so either all listed rows move or none do.
        /// </summary>
        public void TransferItemsToMatter(string ids, string userid, int matter)
        {
            // Created before the try, so a failure to connect is not wrapped in the transfer
            // error.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                // The read and the later updates share this transaction, so the rows saved are the
                // same ones just read.
                tran = conn.BeginTransaction();

                // Instantiate the data set
                BringUpsDataSet ds = new BringUpsDataSet();

                // create the data adapter & associate it with the connection
                StoredProcStatement sp = new StoredProcStatement("usp_cm_tdl_GetBringupRecords");
                // The whole id list is one parameter value, as in GetBringUpRecords.
                sp.Parameters.Add(new Parameter("p_ids", ids));

                IDbCommand command = sp.Command;
                command.Connection = conn;
                // Enlisting the read in the transaction keeps it in the same unit of work as the
                // writes that follow.
                command.Transaction = tran;

                // The adapter fills rows in the Unchanged state; the assignments in the loop below
                // change them to Modified, which makes UpdateBringUps send them as "Modify".
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);

                // fill the dataset using the data adapter
                da.Fill(ds.To_Do_List);

                // When no ids match, the loop does nothing, UpdateBringUps sends nothing and the
                // empty transaction commits without error.
                foreach (BringUpsDataSet.To_Do_ListRow row in ds.To_Do_List)
                {

                    row.tdl_act_user = userid;
                    // The reference indicator is set to the literal "M" together with the matter
                    // number below.
                    row.tdl_ref_ind = "M";
                    // The int matter number is stored in the string reference column, so 1234
                    // becomes "1234".
                    row.tdl_ref_no = matter.ToString();
                }

                // update the bringup
                UpdateBringUps(ds, tran);

                // commit the transaction
                tran.Commit();
            }
            catch (System.SystemException e)
            {
                //Rollback the transaction
                try { tran.Rollback(); }
                catch { };

                //Rethrow the exception
                throw new ServiceException("Unable to transfer bringup items.", e);
            }
            finally
            {
                // Close the connection
                if (conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }
        }

        #endregion

        #region - UpdateBringUps -

        /// <summary>
        /// Use this overload when the stamp and item number written by the save are not needed; the
        /// two locals only satisfy the ref parameters and are thrown away.
        /// </summary>
        public void UpdateBringUps(BringUpsDataSet dsBringUps)
        {
            // dummy parameters
            DateTime actDate = DateTime.Now;
            // Starting at 0 (and at DateTime.Now above) means these values stay as set here if no
            // row is Added or Modified.
            int bupItemNo = 0;
            UpdateBringUps(dsBringUps, ref actDate, ref bupItemNo);
        }

        /// <summary>
        /// Public save that runs the transactional UpdateBringUps and commits. actDate and
        /// bupItemNo return the stamp and item number the procedure gave back for the last row
        /// written; if no row was written they keep the values passed in.
        /// </summary>
        public void UpdateBringUps(BringUpsDataSet dsBringUps, ref DateTime actDate,
            ref int bupItemNo)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                //Get a transaction
                tran = conn.BeginTransaction();

                // The transactional overload writes every Added or Modified row in this one
                // transaction, so a failure on any row rolls back all of them.
                UpdateBringUps(dsBringUps, tran, ref actDate, ref bupItemNo);

                //Commit the transaction
                tran.Commit();
            }
            catch (System.SystemException ex)
            {
                //Rollback the transaction
                try { tran.Rollback(); }
                catch { };
                // Unlike the read wrappers, this catch has no separate comment line; the wrapped
                // exception keeps the original as its inner exception.
                throw new ServiceException("Unable to update Bringup", ex);
            }
            finally
            {
                //Close the connection
                if (conn.State.Equals(ConnectionState.Open))
                {
                    // Closed only when open; the transaction has already been committed or rolled
                    // back by this point.
                    conn.Close();
                }
            }
        }

        #endregion

        #region - UpdateSequence -

        /// <summary>
        /// Sends a reordering list to usp_cm_tdo_order with the login user. There is no
        /// transaction, and the list string's format belongs to the procedure.
        /// </summary>
        public void UpdateSequence(string list, string user)
        {
            // Created outside the try, so a failure to connect escapes without being wrapped in
            // the sequence-order error.
            IDbConnection conn = SqlManager.CreateConnection(true);
            try
            {

                StoredProcStatement sp = new StoredProcStatement("usp_cm_tdo_order");
                sp.Parameters.Add(new Parameter("p_list", list));
                sp.Parameters.Add(new Parameter("p_login_user", user));
                // The command gets only a connection; the single procedure call runs without a
                // transaction from this code.
                IDbCommand command = sp.Command;
                command.Connection = conn;
                SqlManager.ExecuteNonQuery(command);
            }
            catch (System.SystemException ex)
            {
                // Only SystemException is wrapped; other exception types leave without the "Unable
                // to update Bringup sequence order" message.
                throw new ServiceException("Unable to update Bringup sequence order", ex);
            }
            finally
            {
                //Close the connection
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        #endregion

        #region - I/TA UpdateBringUps -

        /// <summary>
        /// Transactional save for callers that already hold a transaction and do not need the
        /// output values, such as TransferItemsToMatter and the assign methods.
        /// </summary>
        internal void UpdateBringUps(BringUpsDataSet dsBringUps, IDbTransaction tran)
        {
            // dummy parameters
            DateTime actDate = DateTime.Now;
            // Placeholder that receives the output values, which this overload ignores.
            int bupItemNo = 0;
            UpdateBringUps(dsBringUps, tran, ref actDate, ref bupItemNo);
        }

        /// <summary>
        /// The core save loop. Each To_Do_List row is sent to gsp_cm_tdl_Update with an action
        /// chosen from its RowState, inside the caller's transaction. The item number and act date
        /// that come back are copied into the ref arguments, so after several rows only the last
        /// row's values remain.
        /// </summary>
        internal void UpdateBringUps(BringUpsDataSet dsBringUps, IDbTransaction tran, ref DateTime actDate,
            ref int bupItemNo)
        {
            //Checks
            if (dsBringUps.To_Do_List == null)
            {
                // A null table means nothing to save, and the method returns without touching the
                // transaction.
                return;
            }

            // save changes to database
            foreach (BringUpsDataSet.To_Do_ListRow row in dsBringUps.To_Do_List.Rows)
            {
                // set the status & current date
                string status = "";
                // RowState picks the action. Rows are not accepted afterwards, so they keep their
                // state; passing the same DataSet again sends the same rows again.
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        // A new row is sent with action "Add".
                        status = "Add";
                        // Added rows are stamped with the current time before sending, replacing
                        // whatever SetDefaults or the caller put in tdl_act_date.
                        row.tdl_act_date = DateTime.Now;
                        break;
                    case DataRowState.Modified:
                        // A modified row keeps its loaded tdl_act_date, which goes to the
                        // procedure as input for the update.
                        status = "Modify";
                        break;
                    default:
                        // Unchanged, Deleted and Detached rows are skipped; continue here moves on
                        // to the next row of the foreach, not out of the switch.
                        continue;
                }

                // A new statement is built for each row, so parameters never carry over between
                // rows.
                StoredProcStatement sp = new StoredProcStatement("gsp_cm_tdl_Update");
                sp.Parameters.Add(new Parameter("p_action", status));
                // InputOutput lets the procedure send back the act date it stored; that value is
                // read from the command after the call.
                sp.Parameters.Add(new Parameter("p_tdl_act_date", row.tdl_act_date, ParameterDirection.InputOutput));
                sp.Parameters.Add(new Parameter("p_tdl_client_web_access", row.tdl_client_web_access));
                // InputOutput lets the procedure return the item number it used, which is read
                // back after the call.
                sp.Parameters.Add(new Parameter("p_tdl_item_no", row.tdl_item_no, ParameterDirection.InputOutput));
                sp.Parameters.Add(new Parameter("p_tdl_act_user", row.tdl_act_user));
                sp.Parameters.Add(new Parameter("p_tdl_details", row.tdl_details));
                sp.Parameters.Add(new Parameter("p_tdl_limit_date", row.tdl_limit_date));
                sp.Parameters.Add(new Parameter("p_tdl_nxt_act", row.tdl_nxt_act));
                sp.Parameters.Add(new Parameter("p_tdl_nxt_task", row.tdl_nxt_task));
                sp.Parameters.Add(new Parameter("p_tdl_orig_officer", row.tdl_orig_officer));
                // The typed getter for a null column throws, so the null check comes first and
                // DBNull is sent in its place.
                if (row.Istdl_orig_limit_dateNull())
                {
                    sp.Parameters.Add(new Parameter("p_tdl_orig_limit_date", System.DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new Parameter("p_tdl_orig_limit_date", row.tdl_orig_limit_date));
                }
                sp.Parameters.Add(new Parameter("p_tdl_officer", row.tdl_officer));
                sp.Parameters.Add(new Parameter("p_tdl_ol_ref", row.tdl_ol_ref));
                sp.Parameters.Add(new Parameter("p_tdl_priority", row.tdl_priority));
                sp.Parameters.Add(new Parameter("p_tdl_ref_ind", row.tdl_ref_ind));
                sp.Parameters.Add(new Parameter("p_tdl_ref_no", row.tdl_ref_no));
                sp.Parameters.Add(new Parameter("p_tdl_est_time", row.tdl_est_time));
                sp.Parameters.Add(new Parameter("p_tdl_owner", row.tdl_owner));
                sp.Parameters.Add(new Parameter("p_tdl_override_template", row.tdl_override_template));
                // The same null guard inline; the (object) cast gives both branches of the
                // conditional a common type.
                sp.Parameters.Add(new Parameter("p_tdl_reminder_datetime", row.Istdl_reminder_datetimeNull() ? System.DBNull.Value : (object)row.tdl_reminder_datetime));
                sp.Parameters.Add(new Parameter("p_tdl_reminder_flag", row.tdl_reminder_flag));

                // Each command joins the caller's transaction through the transaction's own
                // connection.
                IDbCommand command = sp.Command;
                command.Transaction = tran;
                command.Connection = tran.Connection;

                // After the call, the InputOutput parameters hold the values the procedure
                // returned.
                SqlManager.ExecuteNonQuery(command);

                //Set the version
                actDate = (DateTime)((IDataParameter)command.Parameters["@p_tdl_act_date"]).Value;
                // Output parameters are looked up under an "@"-prefixed name, although they were
                // added as "p_..."; the lookup depends on that naming. Each row overwrites
                // bupItemNo, so after three written rows it holds the third row's item number.
                bupItemNo = (int)(((IDataParameter)command.Parameters["@p_tdl_item_no"]).Value);
            }
        }

        #endregion

        #region - DeleteBringUp -

        /// <summary>
        /// Deletes every row listed in the DeleteDataSet inside one transaction, so one failed
        /// delete rolls back all the earlier ones.
        /// </summary>
        public void DeleteBringUp(DeleteDataSet dds)
        {
            // Created before the try; a failure to connect is not wrapped in "Delete Bringup
            // Error".
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            // Commit is reached only after every row's delete procedure has returned.
            try
            {
                // Get a transaction
                tran = conn.BeginTransaction();

                // update the data using the pasted stamps
                DeleteBringUp(dds, tran);

                // Commit the transaction
                tran.Commit();
            }
            catch (System.SystemException ex)
            {
                // Rollback the transaction
                try { tran.Rollback(); }
                catch { }

                // Rethrow the exception
                throw new ServiceException("Delete Bringup Error", ex);
            }
            finally
            {
                // Close the connection
                if (conn.State.Equals(ConnectionState.Open)) { conn.Close(); }
            }
        }

        /// <summary>
        /// For each DeleteDataSet row, calls gsp_cm_tdl_Delete with the row's id, act date and act
        /// user in the caller's transaction. An empty Delete table sends nothing.
        /// </summary>
        internal void DeleteBringUp(DeleteDataSet dds, IDbTransaction tran)
        {
            // Rows are processed in table order; there is no RowState filter, so every row in the
            // table is sent.
            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                StoredProcStatement sp = new StoredProcStatement("gsp_cm_tdl_Delete");
                sp.Parameters.Add(new Parameter("p_action", "Delete"));
                // The act date from the delete row is passed to the procedure along with the user
                // and id.
                sp.Parameters.Add(new Parameter("p_tdl_act_date", row.act_date));
                sp.Parameters.Add(new Parameter("p_tdl_act_user", row.act_user));
                // The generic id column holds the bring-up item number.
                sp.Parameters.Add(new Parameter("p_tdl_item_no", row.id));

                IDbCommand command = sp.Command;
                command.Transaction = tran;
                command.Connection = tran.Connection;

                // One procedure call per row; nothing is read back.
                SqlManager.ExecuteNonQuery(command);
            }
        }

        #endregion

        #region - Action Bringups -

        /// <summary>
        /// Runs usp_cm_tdl_ActionDebtBringUp for one item on a plain connection with no
        /// transaction; the procedure does the work.
        /// </summary>
        public void ActionDebtBringUp(int ItemNo, string UserID)
        {
            // Null until connected, so the finally closes only a connection that was opened.
            IDbConnection conn = null;
            try
            {
                //Get a connection
                conn = SqlManager.CreateConnection(true);

                // get the read proc
                StoredProcStatement sp = new StoredProcStatement("usp_cm_tdl_ActionDebtBringUp");

                // set the parameter within the parameter collection & add it to the procedures parameters
                sp.Parameters.Add(new Parameter("p_tdl_item_no", ItemNo));
                // Both the item number and the acting user go to the procedure.
                sp.Parameters.Add(new Parameter("p_tdl_act_user", UserID));

                // get the command & assign the connection to it
                IDbCommand command = sp.Command;
                // No transaction is attached; the single call depends on the procedure's own
                // atomicity.
                command.Connection = conn;

                //Do it
                SqlManager.ExecuteNonQuery(command);
            }
            catch (System.SystemException e)
            {
                // rethrow the exception
                throw new ServiceException("Action Debt Bringup Error", e);
            }
            finally
            {
                // Closed whenever a connection object exists, regardless of its state.
                if (conn != null)
                { conn.Close(); }
            }
        }

        // action a bring up
        public void ActionBringUp(int ItemNo, string UserID, System.DateTime dateTime)
        {
            // Runs the same gsp_cm_tdl_Delete procedure as DeleteBringUp, but for one item,
            // without a transaction and with an extra p_audit_action parameter.
            IDbConnection conn = null;
            try
            {
                //Get a connection
                conn = SqlManager.CreateConnection(true);

                // get the read proc
                StoredProcStatement sp = new StoredProcStatement("gsp_cm_tdl_Delete");

                // set the parameter within the parameter collection & add it to the procedures parameters
                sp.Parameters.Add(new Parameter("p_action", "Delete"));
                // The item, user and date go under the same names DeleteBringUp uses.
                sp.Parameters.Add(new Parameter("p_tdl_item_no", ItemNo));
                sp.Parameters.Add(new Parameter("p_tdl_act_user", UserID));
                sp.Parameters.Add(new Parameter("p_tdl_act_date", dateTime));
                // Convert.ToChar('A') returns the same char 'A'; the value is sent as a char, not
                // a string.
                sp.Parameters.Add(new Parameter("p_audit_action", Convert.ToChar('A')));

                // get the command & assign the connection to it
                IDbCommand command = sp.Command;
                // The command gets only a connection, as in ActionDebtBringUp.
                command.Connection = conn;

                //Do it
                SqlManager.ExecuteNonQuery(command);
            }
            catch (System.SystemException e)
            {
                // rethrow the exception
                throw new ServiceException("Action Bringup Error", e);
            }
            finally
            {
                // Closes the connection if one was created, whether the call succeeded or threw.
                if (conn != null)
                { conn.Close(); }
            }
        }

        #endregion

        #region - Assign Delegated User -

        /// <summary>
        /// Reassigns each listed bring-up to delegatedUser and stamps user as the actor, by
        /// reloading the rows in one transaction and saving them through the transactional
        /// UpdateBringUps.
        /// </summary>
        public void AssignDelegatedUser(string ids, string delegatedUser, string user)
        {
            // The connection is opened outside the try; a failure there is not wrapped.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                // The read and the save below share this transaction.
                tran = conn.BeginTransaction();

                // get the records to be updated
                BringUpsDataSet ds = new BringUpsDataSet();
                // The whole id list is one parameter value.
                StoredProcStatement sp = new StoredProcStatement("usp_cm_tdl_GetBringupRecords");
                sp.Parameters.Add(new Parameter("p_ids", ids));

                IDbCommand command = sp.Command;
                command.Connection = conn;
                // The reload is enlisted in the same transaction as the updates that follow.
                command.Transaction = tran;

                // Filled rows start Unchanged and become Modified through the assignments below.
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);

                // fill the dataset using the data adapter
                da.Fill(ds.To_Do_List);

                // Every loaded row is reassigned, including any already assigned to delegatedUser.
                foreach (BringUpsDataSet.To_Do_ListRow row in ds.To_Do_List)
                {
                    // Changing the officer is the reassignment; the owner stays as it was.
                    row.tdl_officer = delegatedUser;
                    // Records who made the change; this is also sent to the procedure as
                    // tdl_act_user.
                    row.tdl_act_user = user;
                }

                // update the bringup
                UpdateBringUps(ds, tran);

                // commit the transaction
                tran.Commit();
            }
            catch (System.SystemException e)
            {
                //Rollback the transaction
                try { tran.Rollback(); }
                catch { };

                //Rethrow the exception
                throw new ServiceException("Unable to update Recurring Bringup", e);
            }
            finally
            {
                // Close the connection
                if (conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }
        }

        #endregion

        #region - UnassignDelegatedUser -

        /// <summary>
        /// Hands each listed bring-up back to its owner by setting the officer equal to the owner,
        /// stamping user as the actor, and saving in one transaction.
        /// </summary>
        public void UnassignDelegatedUser(string ids, string user)
        {
            // Connection created before the try, as in the other bulk edits.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                //Get a transaction
                tran = conn.BeginTransaction();

                //Get the records to be updated
                BringUpsDataSet ds = new BringUpsDataSet();
                // Reloads the current rows by id inside the transaction, so the owner used below
                // is the stored value.
                StoredProcStatement sp = new StoredProcStatement("usp_cm_tdl_GetBringupRecords");
                sp.Parameters.Add(new Parameter("p_ids", ids));

                IDbCommand command = sp.Command;
                command.Connection = conn;
                // Enlisting in the transaction keeps the read and the writes together.
                command.Transaction = tran;

                // Filled rows are Unchanged; the loop's assignments mark them Modified for
                // UpdateBringUps.
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);

                // fill the dataset using the data adapter
                da.Fill(ds.To_Do_List);

                // With no matching ids, nothing is modified and the commit does nothing.
                foreach (BringUpsDataSet.To_Do_ListRow row in ds.To_Do_List)
                {
                    // Copies the owner into the officer, so a row whose officer already equals its
                    // owner is rewritten with the same value.
                    row.tdl_officer = row.tdl_owner;
                    row.tdl_act_user = user;
                }

                //Update the bring-ups
                UpdateBringUps(ds, tran);

                //Commit the transaction
                tran.Commit();
            }
            catch (System.SystemException ex)
            {
                //Rollback the transaction
                try { tran.Rollback(); }
                catch { };
                // Any SystemException during the read or the save is rolled back and then wrapped.
                throw new ServiceException("Unable to update bring-ups", ex);
            }
            finally
            {
                //Close the connection
                if (conn.State.Equals(ConnectionState.Open))
                {
                    // The connection is closed only if it is still open.
                    conn.Close();
                }
            }
        }

        #endregion

        #region - AssignClientWebAccessFlag -

        /// <summary>
        /// Sets tdl_client_web_access to "Y" or "N" on the listed bring-ups, changing only rows
        /// whose value differs, and saves them in one transaction.
        /// </summary>
        public void AssignClientWebAccessFlag(string ids, bool enabled, string user)
        {
            // Connection opened before the try; a failure to connect is not wrapped.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                // get a tran
                tran = conn.BeginTransaction();

                // get the records to be updated
                BringUpsDataSet ds = new BringUpsDataSet();
                // Reloads the listed rows by id within the transaction.
                StoredProcStatement sp = new StoredProcStatement("usp_cm_tdl_GetBringupRecords");
                sp.Parameters.Add(new Parameter("p_ids", ids));

                IDbCommand command = sp.Command;
                command.Connection = conn;
                // The reload and the updates share the transaction.
                command.Transaction = tran;

                // Rows arrive Unchanged, so any row the loop leaves alone is skipped by
                // UpdateBringUps.
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);

                // fill the dataset using the data adapter
                da.Fill(ds.To_Do_List);

                // determine the value to change bring-ups to
                string cwLit = enabled ? "Y" : "N";

                // update the bring-ups
                foreach (BringUpsDataSet.To_Do_ListRow row in ds.To_Do_List)
                {
                    // only update items that will change
                    if (row.tdl_client_web_access != cwLit)
                    {
                        // Only rows with a different stored value are assigned; when enabled is
                        // true, rows already at "Y" stay Unchanged and are not written.
                        row.tdl_client_web_access = cwLit;
                        // The actor is stamped only on rows that actually change, so untouched
                        // rows keep their previous tdl_act_user.
                        row.tdl_act_user = user;
                    }
                }

                // update the bringup
                UpdateBringUps(ds, tran);

                // commit the transaction
                tran.Commit();
            }
            catch (System.SystemException e)
            {
                //Rollback the transaction
                try { tran.Rollback(); }
                catch { };

                //Rethrow the exception
                throw new ServiceException("Unable to update bring-ups", e);
            }
            finally
            {
                // Close the connection
                if (conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }
        }

        #endregion

        #region - Search for Bringups with reminders -

        /// <summary>
        /// Finds bring-ups with reminders for one user at a given reminder time, through
        /// ExecuteSearch with no transaction.
        /// </summary>
        public BringUpsSearchDataSet SearchByReminderTime(string userID, DateTime reminderTime, string secClass, string secUser)
        {
            // One procedure handles the reminder-time filter.
            var sp = new StoredProcStatement("usp_cm_tdl_SearchByReminderTime");
            // The user is sent as p_user, separate from the security user below.
            sp.Parameters.Add(new Parameter("p_user", userID));
            // The reminder time is sent with its full time of day.
            sp.Parameters.Add(new Parameter("p_reminder_datetime", reminderTime));
            sp.Parameters.Add(new Parameter("p_sec_class", secClass));
            sp.Parameters.Add(new Parameter("p_sec_user", secUser));
            // No rows comes back as an empty table, not as an error.
            return ExecuteSearch(sp);
        }
        #endregion

        #region - Recurring Bringups -

        #region - GetRecurringBringupRecord -

        /// <summary>
        /// Reads one recurring bring-up by id through the transactional overload and commits; a
        /// SystemException is rolled back and wrapped with a recurring-specific message.
        /// </summary>
        public RecurringBringupDataSet GetRecurringBringupRecord(int rbu_ID)
        {
            //Declare variables
            IDbConnection conn = null;
            // Null until BeginTransaction runs, so the catch has a variable to roll back.
            IDbTransaction tran = null;
            // The connection is created inside the try here, unlike the update and delete wrappers
            // that create it before.
            try
            {
                //Get a connection
                conn = SqlManager.CreateConnection(true);

                //Get a transaction
                tran = conn.BeginTransaction();

                //Call the transactional method
                var ds = GetRecurringBringupRecord(rbu_ID, tran);

                //Commit the transaction
                tran.Commit();

                // The finally closes the connection after this return and before the caller gets
                // the DataSet.
                return ds;
            }
            catch (System.SystemException ex)
            {
                //Rollback the transaction
                try { tran.Rollback(); }
                catch { };

                //Rethrow the exception
                throw new ServiceException("Get Recurring Bringup Error", ex);
            }
            finally
            {
                //Close the connection
                if (conn.State.Equals(ConnectionState.Open))
                {
                    // Closed only if still open.
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// The transactional worker for one recurring bring-up. It fills Recurring_Bringup within
        /// the caller's transaction and throws when no row matches.
        /// </summary>
        internal RecurringBringupDataSet GetRecurringBringupRecord(int rbu_ID, IDbTransaction tran)
        {
            //Create the DataSet
            var ds = new RecurringBringupDataSet();

            //Create the DbCommand
            var sp = new StoredProcStatement("usp_en_rbu_GetRecurringBringupRecord");
            // A single id parameter selects the record.
            sp.Parameters.Add(new Parameter("p_rbu_ID", rbu_ID));
            var command = sp.Command;
            command.Transaction = tran;
            // The command joins the caller's transaction through that transaction's connection.
            command.Connection = tran.Connection;

            //Instantiate the DataAdapter
            DbDataAdapter da = SqlManager.CreateDataAdapter(command);

            //Fill the dataset using the DataAdapter
            da.Fill(ds.Recurring_Bringup);
            // An empty result is an error, so a returned DataSet has at least one
            // Recurring_Bringup row.
            if (ds.Recurring_Bringup.Rows.Count == 0) { throw new ServiceException("Recurring Bringup record not found"); }

            //Return the dataset
            return ds;
        }

        #endregion

        #region - GetRecurringBringupRecords -

        /// <summary>
        /// Lists up to maxRecords recurring bring-ups on a plain connection. There is no catch, so
        /// errors reach the caller as they are, not wrapped in ServiceException.
        /// </summary>
        public RecurringBringupDataSet GetRecurringBringupRecords(int maxRecords)
        {
            // Null until connected, so the finally closes only a real connection.
            IDbConnection conn = null;

            // try/finally only: the connection is released, but exceptions are not translated.
            try
            {
                //Get a connection
                conn = SqlManager.CreateConnection(true);

                //Create the data set
                var ds = new RecurringBringupDataSet();

                //Create the command
                var sp = new StoredProcStatement("usp_en_rbu_GetRecords");
                // The cap is passed to the procedure, which decides what 0 means.
                sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

                //Get the command & assign the connection to it
                var command = sp.Command;
                // The command gets no transaction; this is a read-only listing.
                command.Connection = conn;

                //Create the DataAdapter
                DbDataAdapter da = SqlManager.CreateDataAdapter(command);

                //Fill the dataset
                da.Fill(ds.Recurring_Bringup);

                //Return the dataset
                return ds;
            }
            finally
            {
                //Close the connection
                if (conn != null) { conn.Close(); }
            }
        }

        #endregion

        #region - UpdateRecurringBringup -

        /// <summary>
        /// Saves added or modified recurring bring-ups in one transaction through the transactional
        /// overload and commits; a failure rolls back every row.
        /// </summary>
        public void UpdateRecurringBringup(RecurringBringupDataSet dsRecurringBringup)
        {
            // Created outside the try, so a failure to connect escapes unwrapped.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                //Get a transaction
                tran = conn.BeginTransaction();

                // All rows are written within this one transaction before the commit.
                UpdateRecurringBringup(dsRecurringBringup, tran);

                //Commit the transaction
                tran.Commit();
            }
            catch (System.SystemException ex)
            {
                //Rollback the transaction
                try { tran.Rollback(); }
                catch { };
                // The original exception is kept as the inner exception.
                throw new ServiceException("Unable to update Recurring Bringup", ex);
            }
            finally
            {
                //Close the connection
                if (conn.State.Equals(ConnectionState.Open))
                {
                    // Closed only when still open.
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Writes each Added or Modified Recurring_Bringup row to gsp_en_rbu_Update in the caller's
        /// transaction. Unlike the bring-up save, no value is read back, and rows keep their
        /// RowState afterwards.
        /// </summary>
        internal void UpdateRecurringBringup(RecurringBringupDataSet dsRecurringBringup, IDbTransaction tran)
        {
            //Checks
            if (dsRecurringBringup.Recurring_Bringup == null) { return; }

            //Save changes to database
            foreach (RecurringBringupDataSet.Recurring_BringupRow row in dsRecurringBringup.Recurring_Bringup.Rows)
            {
                //Set the status & current date
                string status = "";
                // RowState picks the action in the same way as the bring-up save.
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        status = "Add";
                        // New rows get the current time as their act date before sending.
                        row.rbu_act_date = DateTime.Now;
                        break;
                    case DataRowState.Modified:
                        status = "Modify";
                        // Modified rows keep their loaded act date.
                        break;
                    default:
                        // Unchanged, Deleted and Detached rows are skipped.
                        continue;
                }

                //Insert/Update the row
                var sp = new StoredProcStatement("gsp_en_rbu_Update");
                sp.Parameters.Add(new Parameter("p_action", status));
                // Sent as plain input; the procedure's stored stamp is not read back into the row.
                sp.Parameters.Add(new Parameter("p_rbu_act_date", row.rbu_act_date));
                sp.Parameters.Add(new Parameter("p_rbu_act_user", row.rbu_act_user));
                sp.Parameters.Add(new Parameter("p_rbu_details", row.rbu_details));
                sp.Parameters.Add(new Parameter("p_rbu_end_da", row.rbu_end_da));
                sp.Parameters.Add(new Parameter("p_rbu_est_time", row.rbu_est_time));
                sp.Parameters.Add(new Parameter("p_rbu_file_ind", row.rbu_file_ind));
                sp.Parameters.Add(new Parameter("p_rbu_file_ref", row.rbu_file_ref));
                sp.Parameters.Add(new Parameter("p_rbu_freq", row.rbu_freq));
                sp.Parameters.Add(new Parameter("p_rbu_freq_ind", row.rbu_freq_ind));
                // For an Added row, this is whatever id the row already holds; nothing assigns it
                // in this class.
                sp.Parameters.Add(new Parameter("p_rbu_ID", row.rbu_ID));
                // The typed getter throws on null, so a null last-action value is sent as DBNull.
                if (row.Isrbu_last_actNull())
                {
                    sp.Parameters.Add(new Parameter("p_rbu_last_act", System.DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new Parameter("p_rbu_last_act", row.rbu_last_act));
                }
                sp.Parameters.Add(new Parameter("p_rbu_nxt_act", row.rbu_nxt_act));
                sp.Parameters.Add(new Parameter("p_rbu_nxt_task", row.rbu_nxt_task));
                sp.Parameters.Add(new Parameter("p_rbu_officer", row.rbu_officer));
                sp.Parameters.Add(new Parameter("p_rbu_priority", row.rbu_priority));
                sp.Parameters.Add(new Parameter("p_rbu_review_da", row.rbu_review_da));
                // The start date is sent directly; no null check is made for it here.
                sp.Parameters.Add(new Parameter("p_rbu_start_da", row.rbu_start_da));

                var command = sp.Command;
                command.Transaction = tran;
                // Joins the caller's transaction on its connection.
                command.Connection = tran.Connection;
                // One call per row, with no outputs read.
                SqlManager.ExecuteNonQuery(command);
            }
        }

        #endregion

        #region - DeleteRecurringBringup -

        /// <summary>
        /// Deletes every listed recurring bring-up in one transaction; any failure rolls back all
        /// of the deletes.
        /// </summary>
        public void DeleteRecurringBringup(DeleteDataSet dds)
        {
            // Created before the try; a failure to connect is not wrapped.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            // The commit is reached only after every row's delete succeeds.
            try
            {
                // Get a transaction
                tran = conn.BeginTransaction();

                // update the data using the pasted stamps
                DeleteRecurringBringup(dds, tran);

                // Commit the transaction
                tran.Commit();
            }
            catch (System.SystemException ex)
            {
                // Rollback the transaction
                try { tran.Rollback(); }
                catch { }

                // Rethrow the exception
                throw new ServiceException("Delete Recurring Bringup Error", ex);
            }
            finally
            {
                // Close the connection
                if (conn.State.Equals(ConnectionState.Open)) { conn.Close(); }
            }
        }

        /// <summary>
        /// For each Delete row, calls gsp_en_rbu_Delete with its id, act date and act user in the
        /// caller's transaction. The DeleteDataSet rows are read as recurring ids.
        /// </summary>
        internal void DeleteRecurringBringup(DeleteDataSet dds, IDbTransaction tran)
        {
            // Every row in the table is processed; there is no RowState filter.
            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                StoredProcStatement sp = new StoredProcStatement("gsp_en_rbu_Delete");
                sp.Parameters.Add(new Parameter("p_action", "Delete"));
                sp.Parameters.Add(new Parameter("p_rbu_act_date", row.act_date));
                sp.Parameters.Add(new Parameter("p_rbu_act_user", row.act_user));
                // The generic id column is sent as the recurring bring-up id.
                sp.Parameters.Add(new Parameter("p_rbu_ID", row.id));

                IDbCommand command = sp.Command;
                command.Transaction = tran;
                command.Connection = tran.Connection;
                // Nothing is read back from the call.
                SqlManager.ExecuteNonQuery(command);
            }
        }

        #endregion
        #endregion

        #region - Generate Bringups -

        /// <summary>
        /// Generates bring-ups from recurring definitions up to date_to for the user, inside one
        /// transaction, and returns the rows the procedure reports.
        /// </summary>
        public DataSet GenerateBringups(string userid, DateTime date_to)
        {
            // Null until connected inside the try.
            IDbConnection conn = null;
            IDbTransaction tran = null;

            // Connection and transaction are opened inside the try so that SystemException
            // failures there are wrapped as well.
            try
            {
                //Get a connection
                conn = SqlManager.CreateConnection(true);

                //Get a transaction
                tran = conn.BeginTransaction();

                //Call the transactional method
                DataSet ds = GenerateBringups(tran, userid, date_to);

                //Commit the transaction
                tran.Commit();

                // The finally closes the connection after commit and before the caller gets the
                // DataSet.
                return ds;
            }
            catch (System.SystemException ex)
            {
                //Rollback the transaction
                try { tran.Rollback(); }
                catch { };

                //Rethrow the exception
                throw new ServiceException("Generate Bringup's Error", ex);
            }
            finally
            {
                //Close the connection
                if (conn.State.Equals(ConnectionState.Open))
                {
                    // Closed only when open.
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// The transactional worker for generation. It calls srvcm_cmgbup with option "G", fills
        /// the single "Generated_From" table within the caller's transaction, and throws when the
        /// procedure returns no rows.
        /// </summary>
        internal DataSet GenerateBringups(IDbTransaction tran, string userid, DateTime date_to)
        {
            //Create the DataSet
            var ds = new DataSet();
            // The table is added by name first, so the fill below targets it by index 0 instead of
            // letting the adapter create "Table".
            ds.Tables.Add("Generated_From");

            //Create the DbCommand
            var sp = new StoredProcStatement("srvcm_cmgbup");
            sp.Parameters.Add(new Parameter("w_login_user", userid));
            sp.Parameters.Add(new Parameter("w_date", date_to));
            // The option is a literal passed through to the procedure.
            sp.Parameters.Add(new Parameter("w_option", "G"));
            var command = sp.Command;
            command.Transaction = tran;
            // The generation call joins the caller's transaction.
            command.Connection = tran.Connection;

            //Instantiate the DataAdapter
            DbDataAdapter da = SqlManager.CreateDataAdapter(command);

            //Fill the dataset using the DataAdapter
            da.Fill(ds.Tables[0]);
            // An empty result counts as an error here: a run that produces nothing raises
            // ServiceException instead of returning an empty table.
            if (ds.Tables[0].Rows.Count == 0) { throw new ServiceException("No matching Recurring Bring-ups found"); }

            //Return the dataset
            return ds;
        }

        #endregion

        #region - Event Handling -
        /// <summary>
        /// Handles folio creation. For a client-web-access folio on a matter, created by a user
        /// with the client role, it creates a bring-up for the matter's principal lawyer, due today
        /// with an immediate reminder. Each early exit returns a completed Task; all the work runs
        /// synchronously.
        /// </summary>
        public Task Handle(ItemCreated<FolioNotificationEvent> args)
        {
            // Generate a bring up for this folio if it is a client folio
            if (!args.Item.ClientWebAccess || args.Item.ContainerType != FolioContainerType.Matter) { return Task.FromResult(0); }

            // Does the supplied user have client role?
            SecurityManager sm = new SecurityManager();
            // The user's access types string is upper-cased and split on '|', so "a|b" becomes
            // ["A","B"]. The array check below is an exact string match.
            string[] ResourceAccessTypes = sm.GetResourceSystemAccessTypes(args.Item.ActionedByUser).ToUpperInvariant().Split('|');
            // Users without the client role code get no bring-up; Contains compares the code
            // against the upper-cased entries exactly.
            if (!ResourceAccessTypes.Contains(UserRoles.Client.GetCode())) { return Task.FromResult(0); }

            // Get the matter
            MatterManager mm = new MatterManager();
            // The matter is looked up by the folio's container id.
            var matter = mm.GetMatter(args.Item.ContainerId);
            // Proceeds only when exactly one matter row comes back; a null result, a null table,
            // or zero or several rows all end the handler quietly.
            if (matter?.Matters == null || matter.Matters.Count != 1) { return Task.FromResult(0); }
            // Get the matter description and principle lawyer
            var mdesc = matter.Matters[0].cma_desc;
            // The matter's principal lawyer becomes both owner and officer below.
            var pplawyer = matter.Matters[0].cma_ppl;

            // Create a message for this folio
            var sb1 = string.Format("Client added folio {0} for matter {1} - {2}\r\n", args.Item.FolioId, args.Item.ContainerId, mdesc);
            // A summary longer than 128 characters is cut to its first 128 plus a note line: a
            // 200-character summary keeps 128 characters. A summary of exactly 128 is kept whole.
            sb1 += args.Item.FolioSummary.Length > 128 ? args.Item.FolioSummary.Substring(0, 128) + "\r\n(More details in folio)" : args.Item.FolioSummary;

            // Create the bring up and save it
            var bringup = GetNewBringUpRecord();
            // Set the actioned user
            bringup.To_Do_List[0].tdl_act_user = args.Item.ActionedByUser;
            // Set the message
            bringup.To_Do_List[0].tdl_details = sb1;
            // Set the due date (make it due today)
            bringup.To_Do_List[0].tdl_limit_date = DateTime.Today;
            // Give it to the principal lawyer
            bringup.To_Do_List[0].tdl_officer = pplawyer;
            // Owner and officer are the same person, so a later UnassignDelegatedUser on this item
            // writes back an unchanged officer.
            bringup.To_Do_List[0].tdl_owner = pplawyer;
            // Set it to assist with the matter
            bringup.To_Do_List[0].tdl_ref_ind = args.Item.ContainerType.GetCode();
            // The reference indicator is the container type's code and the reference number is the
            // container id as a string, tying the bring-up to the matter.
            bringup.To_Do_List[0].tdl_ref_no = args.Item.ContainerId.ToString();
            // Remind the principle right away
            bringup.To_Do_List[0].tdl_reminder_flag = "Y";
            // The reminder time is set to the moment of creation.
            bringup.To_Do_List[0].tdl_reminder_datetime = DateTime.Now;

            // The row is still Added from GetNewBringUpRecord, so this save sends "Add" and sets
            // tdl_act_date to now. It runs in a new transaction; the one that drew the item number
            // has already committed.
            UpdateBringUps(bringup);
            
            // Returns an already completed task; nothing runs asynchronously.
            return Task.FromResult(0);
        }
        #endregion
    }
}
