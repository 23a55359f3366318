/*
 * Reads and writes the shared parameters table and a set of processing-option procedures, all
 * through stored procedures on ADO.NET connections. Lookups by type, code, mask, account or
 * request type pass through one of two ExecuteSearch helpers: one runs on its own connection with
 * no transaction, the other on a transaction the caller supplies. Writes send Added and Modified
 * rows to gsp_sys_par_Update and deletions to gsp_sys_par_Delete. Multi-step operations such as
 * LoadParameters, BulkDelete and UpdateResourceBillingTemplate pass one transaction to the
 * internal overloads, so all their steps commit together. Typed helpers for the posting threshold,
 * financial period, folio templates and GST accounts are built on SearchByParTypeAndCode. Most
 * public methods open a connection, wrap any SystemException in ServiceException after a guarded
 * rollback, and dispose the connection in finally.
 */
using SolriVex.Common;
using SolriVex.Common.GlobalParameters;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.General;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.DataSets.DefaultValuesExtensions;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SolriVex.PracticeManagement.ApplicationService.Parameters
{
    /// <summary>
    /// Server-side access to the stored parameters table, sequence numbers and the processing
    /// option procedures. Because it derives from MarshalByRefObject, callers in another
    /// application domain use it through a proxy rather than a copy.
    /// </summary>
    public class ParametersManager : MarshalByRefObject, IParametersManager
    {
        /// <summary>
        /// Holds the manager used for the injected paths. It is set once in the constructor and
        /// cannot be null afterwards, because a null argument is replaced before the assignment.
        /// </summary>
        private readonly IConnectionManager _connectionManager;

        /// <summary>
        /// Lets a caller supply its own connection manager. Only the injected paths use it: the
        /// non-transactional search and both UpdateParameters overloads. Connections for every
        /// other operation still come from the static SqlManager.
        /// </summary>
        public ParametersManager(IConnectionManager connectionManager)
        {
            // A null manager falls back to a new SqlManager, and the parameterless constructor
            // depends on this. Only ExecuteSearch(sp), UpdateParameters(ds) and
            // UpdateParameters(ds, tran) go through the injected manager. Every other method calls
            // SqlManager directly.
            if (connectionManager == null)
            {
                connectionManager = new SqlManager();
            }

            // Readonly, so one instance keeps the same manager for its whole lifetime, including
            // across remoting calls made through a proxy.
            _connectionManager = connectionManager;
        }

        /// <summary>
        /// Chains to the main constructor with null so the default SqlManager is used.
        /// </summary>
        public ParametersManager()
            : this(null)
        {
        }

        #region Comprehensive Get functions

        /// <summary>
        /// Gets a parameter record by its id within its own transaction
        /// </summary>
        /// <param name="par_id"></param>
        /// <returns></returns>
        public ParametersDataSet GetParameterRecord(Int32 par_id)
        {
            // Replaced inside the callback. This initial empty set is returned only if the
            // callback never assigns it.
            ParametersDataSet ds = new ParametersDataSet();

            // The helper supplies the connection and transaction. The lookup runs inside them and
            // no transaction is exposed to the caller.
            SqlHelper.ExecuteWithSafeConnection((conn, tran) =>
            {
                // Any exception from the inner overload leaves the callback inside
                // ExecuteWithSafeConnection, which was given "Get parameter error" as its message.
                // This includes the ServiceException thrown for a missing id.
                ds = GetParameterRecord(par_id, tran);
            }, "Get parameter error");

            // The lambda captures the local variable itself, not a copy of its value. The
            // assignment made inside the callback is therefore what this line returns.
            return ds;
        }

        /// <summary>
        /// Used internally
        /// </summary>
        /// <param name="par_id"></param>
        /// <param name="tran"></param>
        /// <returns></returns>
        internal ParametersDataSet GetParameterRecord(Int32 par_id, IDbTransaction tran)
        {
            // A fresh typed set is created for each call. Rows from earlier lookups never carry
            // over.
            ParametersDataSet ds = new ParametersDataSet();
            // Takes a single argument, the id, named p_par_id.
            StoredProcStatement sp = new StoredProcStatement("usp_sys_par_GetParameterRecord");
            sp.Parameters.Add(new Parameter("p_par_id", par_id));
            IDbCommand cmd = sp.Command;
            // Both the transaction and its connection are set on the command. The read therefore
            // runs inside the caller's unit of work. tran must be non-null, because its Connection
            // property is read on the next line.
            cmd.Transaction = tran;
            cmd.Connection = tran.Connection;
            // The adapter comes from the static SqlManager, not the injected manager, so replacing
            // the manager does not change this lookup.
            var adapter = SqlManager.CreateDataAdapter(cmd);
            // Only the typed Parameters table is filled. Its schema comes from the dataset, so the
            // procedure's columns must match it.
            adapter.Fill(ds.Parameters);
            // A missing id is an error here, not an empty result. Callers never receive an empty
            // set from this method.
            if (ds.Parameters.Rows.Count == 0)
            {
                // Thrown inside the caller's transaction scope. The public overload passes it
                // through ExecuteWithSafeConnection, and transactional callers receive it
                // directly.
                throw new ServiceException("Parameters record not found");
            }
            // At this point the set holds at least one row, so callers can read Parameters[0]
            // without another check.
            return ds;
        }

        /// <summary>
        /// Returns the prior posting period threshold held in Par_Num1 of the type 00, code PPP
        /// record. The record is read through the non-transactional exact search.
        /// </summary>
        public Int32 GetPriorPostingThreshold()
        {
            /* Gets the Prior Posting Period Threshold */
            ParametersDataSet ds = SearchByParTypeAndCode("00", "PPP");
            // If no 00/PPP record exists the threshold is 0. Par_Num1 is converted with
            // Convert.ToInt32, which rounds a fractional value rather than truncating it.
            if (ds.Parameters.Rows.Count != 0)
            {
                // Worked example: a Par_Num1 of 3 returns 3. Convert.ToInt32 rounds halves to the
                // even neighbour, so 2.5 returns 2 and 3.5 returns 4.
                return Convert.ToInt32(ds.Parameters[0].Par_Num1);
            }
            else
            {
                // The search is an exact match on type and code, so a record with a similar code
                // does not count. Only a real 00/PPP row changes the result.
                return 0;
            }
        }

        /// <summary>
        /// Builds the current financial period from the 00/YBD record. The read goes through the
        /// search that opens its own connection, so an uncommitted change to that record on another
        /// transaction is not part of the result.
        /// </summary>
        public FinancialPeriod GetCurrentFinancialPeriod()
        {
            // Expects the 00/YBD record to exist. If the search returns no rows, indexing row 0
            // throws. Only a flag of exactly "Y" counts as true; any other value, including "y",
            // gives false.
            ParametersDataSet ds = SearchByParTypeAndCode("00", "YBD");
            // The first row's Par_Date, Par_Num2 and Par_Num3 are passed in that order. Par_Num3
            // is rounded to an int by Convert.ToInt32, while Par_Num2 is passed as stored. The
            // flag comparison is case-sensitive, as the comment above notes.
            return
                new FinancialPeriod(ds.Parameters[0].Par_Date, ds.Parameters[0].Par_Num2,
                                    Convert.ToInt32(ds.Parameters[0].Par_Num3), ds.Parameters[0].Par_Flag == "Y");
        }

        /// <summary>
        /// Gets the next sequence number for the application within its own transaction
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public Int32 GetNextSequenceNumber(string application)
        {
            // -1 is only an initial value. It stays -1 only if the callback never assigns the
            // result.
            int seq = -1;

            // The helper supplies the connection and transaction. The number is drawn inside them
            // and no transaction is exposed to the caller.
            SqlHelper.ExecuteWithSafeConnection((conn, tran) =>
            {
                // seq is captured by the lambda and assigned here, which is how the result leaves
                // the callback.
                seq = GetNextSequenceNumber(application, tran);
            }, "Get parameter error");

            // Returns the value assigned inside the callback.
            return seq;
        }

        /// <summary>
        /// Used internally and it also returns a new value even in a Tran within the scope of the request
        /// </summary>
        /// <param name="application"></param>
        /// <param name="tran"></param>
        /// <returns></returns>
        internal Int32 GetNextSequenceNumber(string application, IDbTransaction tran)
        {
            // srvsys_nextnoc takes the application name as w_application and is read with
            // ExecuteScalar, so only the first column of the first row of its result is used.
            StoredProcStatement spNextSequence = new StoredProcStatement("srvsys_nextnoc");
            spNextSequence.Parameters.Add(new Parameter("w_application", application));
            IDbCommand cmd = spNextSequence.Command;
            // Reuses the caller's connection instead of opening another. tran must not be null,
            // because its Connection is read here.
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;
            // The cast requires the procedure to return a boxed Int32. A null or any other numeric
            // type throws here instead of being converted.
            return (Int32)SqlManager.ExecuteScalar(cmd);
        }

        /// <summary>
        /// Uses its own connection and transaction, so the reporting number is committed on its
        /// own, apart from any work the caller is doing.
        /// </summary>
        public Int32 GetNextSequentialReportingNumber(string reportType)
        {
            // Every path that skips the scalar assignment ends in an exception: the catch always
            // rethrows, and other exception types propagate. The -1 is therefore never returned.
            Int32 sequence = -1;

            // Declared outside the try so that the catch and finally blocks can see them. Both
            // stay null if CreateConnection throws.
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                // The true argument is passed to every CreateConnection call in this class and
                // must stay consistent with them.
                conn = SqlManager.CreateConnection(true);
                // If BeginTransaction throws, tran is still null and the catch below skips the
                // rollback.
                tran = conn.BeginTransaction();

                // Takes the report type as p_report_type and returns a single Int32 scalar.
                StoredProcStatement spNextSequence = new StoredProcStatement("srvsys_next_report_no");
                spNextSequence.Parameters.Add(new Parameter("p_report_type", reportType));
                IDbCommand cmd = spNextSequence.Command;
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;
                // This goes through SqlManager.ExecuteScalar. The unboxing cast throws
                // InvalidCastException for a null or non-Int32 result. That exception is a
                // SystemException, so it reaches the catch, which rolls back and wraps it.
                sequence = (Int32)SqlManager.ExecuteScalar(cmd);

                // Commit comes after the scalar is read, so a failed read never consumes a number.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                // Any rollback failure is swallowed so that the ServiceException below, carrying
                // the original error, is the one that reaches the caller.
                try
                {
                    if (tran != null)
                    {
                        // Undoes the work of this method only. Nothing outside this connection is
                        // affected.
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                // Only SystemException-derived errors are caught here. Other exceptions propagate
                // without the rollback, but the finally block still disposes the connection.
                throw new ServiceException("Get Sequential Reporting Number Error", ex);
            }
            finally
            {
                // Runs on success and on failure. On success the transaction has already been
                // committed, and on failure the rollback has already been attempted, before the
                // connection is disposed.
                SqlManager.DisposeConnectionSafely(conn);
            }

            return sequence;
        }

        /// <summary>
        /// Used by UpdateFolioParameters when a folio record is missing. The returned set holds
        /// exactly one Added row at index 0.
        /// </summary>
        public ParametersDataSet GetNewParameterRecord()
        {
            // An id of 0 marks a new record.
            return GetNewParameterRecord(0);
        }

        /// <summary>
        /// Get Empty parameter record with default new values
        /// </summary>
        /// <param name="parID"></param>
        /// <returns></returns>
        public ParametersDataSet GetNewParameterRecord(Int32 parID)
        {
            try
            {
                // Assigned once below. It is only used inside this try block.
                ParametersDataSet.ParametersRow record = null;
                // A new, empty typed set. The row added below is its only content.
                var ds = new ParametersDataSet();

                // The row is created detached and is only added to the table after its defaults
                // and id are set.
                record = ds.Parameters.NewParametersRow();

                // Runs while the row is still detached. Any SystemException it raises is wrapped
                // as "Create parameters error".
                record.SetDefaults();
                // Assigned after SetDefaults so that the defaults cannot overwrite the requested
                // id.
                record.Par_ID = parID;

                // Adding the row puts it in the Added state, so UpdateParameters will send it with
                // the "Add" action.
                ds.Parameters.Rows.Add(record);
                // Example: GetNewParameterRecord(0) returns one Added row with the defaults set
                // and Par_ID 0. Callers such as UpdateFolioParameters then fill in the type, code
                // and description before saving.
                return ds;
            }
            catch (SystemException ex)
            {
                // Only SystemException-derived failures are wrapped here. Other exception types
                // pass through unchanged.
                throw new ServiceException("Create parameters error", ex);
            }
        }

        /// <summary>
        /// Enlists in the caller's transaction. It neither commits nor disposes anything, so the
        /// caller owns the connection.
        /// </summary>
        private ParametersDataSet ExecuteSearch(StoredProcStatement sp, IDbTransaction tran)
        {
            // A new set for each call, so results from separate searches never mix.
            ParametersDataSet ds = new ParametersDataSet();
            IDbCommand cmd = sp.Command;
            // tran.Connection is read, so tran must not be null. The command joins both the
            // caller's connection and its transaction.
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;
           
            // The adapter comes from SqlManager. The non-transactional overload below uses the
            // injected manager instead.
            var adapter = SqlManager.CreateDataAdapter(cmd);
            // There is no try here. Fill errors reach the caller unwrapped, and the caller handles
            // rollback and wrapping.
            adapter.Fill(ds.Parameters);

            // An empty table is a valid result. Callers check the row count themselves.
            return ds;
        }

        /// <summary>
        /// Opens and disposes its own connection, with no transaction, through the injected
        /// manager. Rows committed by other sessions are visible, and this method's own reads do
        /// not take part in any caller's transaction.
        /// </summary>
        private ParametersDataSet ExecuteSearch(StoredProcStatement sp)
        {
            IDbConnection conn = null;
            ParametersDataSet ds = new ParametersDataSet();
            try
            {
                // The injected manager opens the connection. If that fails, the SystemException is
                // wrapped below, and conn stays null for the finally block.
                conn = _connectionManager.CreateConnection(true);
           
                // No transaction is assigned to the command, so the read stands apart from any
                // transaction a caller may hold.
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
          
                // The adapter also comes from the injected manager, so a replaced manager controls
                // both the connection and the fill for every public search.
                var adapter = _connectionManager.CreateDataAdapter(cmd);
                adapter.Fill(ds.Parameters);
            }
            catch (SystemException ex)
            {
                // Wraps fill errors so that callers only see ServiceException.
                throw new ServiceException("Parameters search error", ex);
            }
            finally
            {
                // Disposal uses the static SqlManager helper even though the connection came from
                // the injected manager.
                SqlManager.DisposeConnectionSafely(conn);
            }

            // An empty set is a normal result here. Only GetParameterRecord treats zero rows as an
            // error.
            return ds;
        }

        /// <summary>
        /// Gets only the count
        /// </summary>
        /// <param name="startingID"></param>
        /// <param name="endingID"></param>
        /// <param name="server"></param>
        /// <returns></returns>
        public Int32 CountDocxRetryItems(int startingID, int endingID, string server)
        {
            // Stays 0 only on paths that throw. A successful call always overwrites it.
            Int32 count = 0;
            IDbConnection conn = null;
            try
            {
                // Uses its own connection without a transaction, so the count reflects committed
                // data only.
                conn = SqlManager.CreateConnection(true);

                // The procedure takes a starting and an ending storage id plus a server name. How
                // the bounds compare, and whether they are inclusive, is decided by the procedure.
                StoredProcStatement sp = new StoredProcStatement("usp_sys_par_CountDocxRetryItems");
                sp.Parameters.Add(new Parameter("p_starting_storage_id", startingID));
                sp.Parameters.Add(new Parameter("p_ending_storage_id", endingID));
                sp.Parameters.Add(new Parameter("p_server", server));
                IDbCommand cmd = sp.Command;
                // Only a connection is set on the command, with no transaction.
                cmd.Connection = conn;
                // As with the sequence methods, the scalar must come back as Int32 for the cast to
                // succeed.
                count = (Int32)cmd.ExecuteScalar();
            }
            catch (SystemException ex)
            {
                // Wraps any SystemException, including a failed cast or a failed connection open,
                // as a count error.
                throw new ServiceException("Parameters count error", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }

            return count;
        }

        /// <summary>
        /// The result is a ParametersDataSet filled through ExecuteSearch, returned as a plain
        /// DataSet.
        /// </summary>
        public virtual System.Data.DataSet GetListForSTP2HeathCheckPayments()
        {
            // Takes no arguments, so the procedure alone decides which rows are returned.
            StoredProcStatement sp = new StoredProcStatement("usp_sys_par_GetListForSTP2HeathCheckPayments");
            // ExecuteSearch fills only the typed Parameters table. The procedure's result must
            // therefore fit that table's schema.
            return ExecuteSearch(sp);
        }
        /// <summary>
        /// Same shape as the payments list, run against the deductions procedure. It is also
        /// virtual, so a derived class can replace the lookup.
        /// </summary>
        public virtual System.Data.DataSet GetListForSTP2HeathCheckDeductions()
        {
            // Takes no arguments. The result is filled into the Parameters table and returned as a
            // plain DataSet.
            StoredProcStatement sp = new StoredProcStatement("usp_sys_par_GetListForSTP2HeathCheckDeductions");
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Example: SearchByParType("GS") sends "GS", "ASC" and "%", so it returns visible and
        /// invisible GS rows. Passing includeInvisible false sends "Y" instead, which returns only
        /// rows whose visibility matches "Y". The order text is passed through unchanged for the
        /// procedure to interpret.
        /// </summary>
        public virtual ParametersDataSet SearchByParType(string par_type, string order = "ASC",  bool includeInvisible = true)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_sys_par_SearchByParType");
            sp.Parameters.Add(new Parameter("p_par_type", par_type));
            sp.Parameters.Add(new Parameter("p_order", order));
            // true sends the "%" wildcard so rows match whatever their visibility; false sends "Y"
            // so only visible rows are returned.
            sp.Parameters.Add(new Parameter("p_par_visible", includeInvisible ? "%" : "Y"));
            // Runs on its own connection through the injected manager, with no transaction.
            return ExecuteSearch(sp);
        }

        public virtual ParametersDataSet SearchByParTypeAndCode(string par_type, string par_code)
        {
            // The two-argument overload always searches for an exact code match.
            return SearchByParTypeAndCode(par_type, par_code, true);
        }

        /// <summary>
        /// Returns the first parameter row matching par_type and par_code, or null if there is none
        /// </summary>
        /// <param name="par_type"></param>
        /// <param name="par_code"></param>
        /// <returns></returns>
        private ParametersDataSet.ParametersRow GetParRow(string par_type, string par_code)
        {
            // An exact match on type and code, read on its own connection.
            ParametersDataSet dataSet = SearchByParTypeAndCode(par_type, par_code);
            // Null when nothing matches. Each getter below then returns an empty string.
            ParametersDataSet.ParametersRow row = dataSet.Parameters.FirstOrDefault();
            // Returns null when nothing matches. With several matches, only the first row in the
            // procedure's order is used.
            return row;
        }
        /// <summary>
        /// Returns an empty string, never null, both when no row matches and when the description
        /// column is DBNull.
        /// </summary>
        public string GetParDescript(string par_type, string par_code)
        {
            // Empty string is the default returned when either guard below fails.
            string descript = string.Empty;
            ParametersDataSet.ParametersRow row = GetParRow(par_type, par_code);
            // Both guards are required: the row may be missing, or the column may hold DBNull.
            if (row != null && !Convert.IsDBNull(row.Par_Descript))
            {
                descript = row.Par_Descript;
            }
            return descript;
        }
        /// <summary>
        /// Returns Par_Acct1 of the first row matching type and code, with the same two guards as
        /// GetParDescript, so it gives an empty string when the row or the value is missing.
        /// </summary>
        public string GetParAcct1(string par_type, string par_code)
        {
            string acct1 = string.Empty;
            ParametersDataSet.ParametersRow row = GetParRow(par_type, par_code);
            if (row != null && !Convert.IsDBNull(row.Par_Acct1))
            {
                acct1 = row.Par_Acct1;
            }
            return acct1;
        }
        /// <summary>
        /// Returns par_details_3 of the first matching row, or an empty string when the row is
        /// missing or the column is DBNull.
        /// </summary>
        public string GetParDetails3(string par_type, string par_code)
        {
            string details3 = string.Empty;
            ParametersDataSet.ParametersRow row = GetParRow(par_type, par_code);
            if (row != null && !Convert.IsDBNull(row.par_details_3))
            {
                details3 = row.par_details_3;
            }
            return details3;
        }
        /// <summary>
        /// Returns par_details_4 of the first matching row, under the same rules as the other
        /// getters.
        /// </summary>
        public string GetParDetails4(string par_type, string par_code)
        {
            string details4 = string.Empty;
            ParametersDataSet.ParametersRow row = GetParRow(par_type, par_code);
            if (row != null && !Convert.IsDBNull(row.par_details_4))
            {
                details4 = row.par_details_4;
            }
            return details4;
        }
        /// <summary>
        /// Returns par_details7 of the first matching row. This column name has no underscore
        /// before the digit, unlike par_details_3 and par_details_4.
        /// </summary>
        public string GetParDetails7(string par_type, string par_code)
        {
            string details7 = string.Empty;
            ParametersDataSet.ParametersRow row = GetParRow(par_type, par_code);
            if (row != null && !Convert.IsDBNull(row.par_details7))
            {
                details7 = row.par_details7;
            }
            return details7;
        }

        /// <summary>
        /// Used internally and returns parameters based on a exact matching par_code
        /// </summary>
        /// <param name="par_type"></param>
        /// <param name="par_code"></param>
        /// <returns></returns>
        internal ParametersDataSet SearchByParTypeAndCode(string par_type, string par_code, IDbTransaction tran)
        {
            // Exact match only, on the caller's transaction, so codes written earlier in the same
            // transaction are found.
            return SearchByParTypeAndCode(par_type, par_code, true, tran);
        }

        /// <summary>
        /// The caller chooses the exact flag. Every call inside this class passes true, either
        /// directly or through the two-argument overload.
        /// </summary>
        public ParametersDataSet SearchByParTypeAndCode(string par_type, string par_code, bool exact)
        {
            // The same procedure serves both the transactional and the non-transactional lookup.
            // Only the execution path differs.
            StoredProcStatement sp = new StoredProcStatement("usp_sys_par_SearchByParTypeAndCode");
            sp.Parameters.Add(new Parameter("p_par_type", par_type));
            sp.Parameters.Add(new Parameter("p_par_code", par_code));
            // The procedure takes the match mode as "Y" or "N", not as a boolean.
            sp.Parameters.Add(new Parameter("p_exact", exact ? "Y" : "N"));
            // Runs on its own connection with no transaction, so rows written on an open caller
            // transaction are not part of this read.
            return ExecuteSearch(sp);
        }


        /// <summary>
        /// Used internally and returns parameters based on a exact matching par_code
        /// </summary>
        /// <param name="par_type"></param>
        /// <param name="par_code"></param>
        /// <returns></returns>
        private ParametersDataSet SearchByParTypeAndCode(string par_type, string par_code, bool exact, IDbTransaction tran)
        {
            // The transactional twin of the public three-argument overload. It builds the same
            // three arguments and differs only in running on tran.
            StoredProcStatement sp = new StoredProcStatement("usp_sys_par_SearchByParTypeAndCode");
            sp.Parameters.Add(new Parameter("p_par_type", par_type));
            sp.Parameters.Add(new Parameter("p_par_code", par_code));
            sp.Parameters.Add(new Parameter("p_exact", exact ? "Y" : "N"));
            // Fill errors propagate unwrapped, because the transactional ExecuteSearch has no
            // catch.
            return ExecuteSearch(sp, tran);
        }

        /// <summary>
        /// The mask is sent unchanged. How it is matched against the codes is decided by the
        /// procedure.
        /// </summary>
        public ParametersDataSet SearchByParTypeAndMask(string par_type, string mask, bool include)
        {
            // The include flag is sent as "Y" or "N".
            string _include = include ? "Y" : "N";

            // This overload calls usp_sys_par_SearchByParTypeAndMask. The four-mask overload calls
            // a different procedure.
            StoredProcStatement sp = new StoredProcStatement("usp_sys_par_SearchByParTypeAndMask");
            sp.Parameters.Add(new Parameter("p_par_type", par_type));
            sp.Parameters.Add(new Parameter("p_mask", mask));
            sp.Parameters.Add(new Parameter("p_include", _include));
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// The four masks are sent as given, and an unused mask is passed through unchanged. This
        /// overload uses a different procedure from the three-argument one.
        /// </summary>
        public ParametersDataSet SearchByParTypeAndMask(string par_type, string parDetails1Mask,
          string parDetails2Mask, string parDetails3Mask, string parDetails4Mask)
        {
            // Each mask goes to its own details column argument. The procedure decides how a mask
            // matches its column.
            StoredProcStatement sp = new StoredProcStatement("usp_sys_par_SearchByParTypeAndParDetailsMask");
            sp.Parameters.Add(new Parameter("p_par_type", par_type));
            sp.Parameters.Add(new Parameter("p_par_details_1_mask", parDetails1Mask));
            sp.Parameters.Add(new Parameter("p_par_details_2_mask", parDetails2Mask));
            sp.Parameters.Add(new Parameter("p_par_details_3_mask", parDetails3Mask));
            sp.Parameters.Add(new Parameter("p_par_details_4_mask", parDetails4Mask));
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Returns every code of the type between start_code and end_code. Both LoadParameters and
        /// BulkDelete use it to decide which rows to touch.
        /// </summary>
        public ParametersDataSet DumpParCodes(string par_type, string start_code, string end_code)
        {
            // The start and end codes are sent as text. Whether the range bounds are inclusive is
            // decided by the procedure.
            StoredProcStatement sp = new StoredProcStatement("usp_sys_par_DumpParCodes");
            sp.Parameters.Add(new Parameter("p_par_type", par_type));
            sp.Parameters.Add(new Parameter("p_start_code", start_code));
            sp.Parameters.Add(new Parameter("p_end_code", end_code));
            // LoadParameters and BulkDelete read Par_ID, par_act_date, Par_Type and Par_Code from
            // each returned row, so the procedure must supply those columns.
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// requestType is sent as an int under p_request_type, together with the type.
        /// </summary>
        public ParametersDataSet SearchByParTypeAndRequestType(string par_type, int requestType)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_sys_par_SearchByParTypeAndRequestType");
            sp.Parameters.Add(new Parameter("p_par_type", par_type));
            sp.Parameters.Add(new Parameter("p_request_type", requestType));
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Filters by type and Par_Acct1. It returns an empty set, not an error, when nothing
        /// matches.
        /// </summary>
        public ParametersDataSet SearchByParTypeAndParAcct(string par_type, string par_acct1)
        {
            StoredProcStatement sp = new StoredProcStatement("usp_sys_par_SearchByParTypeAndParAcct");
            sp.Parameters.Add(new Parameter("p_par_type", par_type));
            sp.Parameters.Add(new Parameter("p_par_acct1", par_acct1));
            return ExecuteSearch(sp);
        }

        /// <summary>
        /// Replaces the stored codes in the range with the loaded rows. Deleting the matches and
        /// saving the loaded rows happen in one transaction, so either all of it lands or none of
        /// it does.
        /// </summary>
        public void LoadParameters(string type, string from, string to, string loginUser, ParametersDataSet dsLoadedParameters)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;
            try
            {
                // The range is read on a separate connection before the transaction starts. The
                // delete list is therefore based on committed data as of this read.
                ParametersDataSet ds = DumpParCodes(type, from, to);
                // The transaction's connection is opened only after the range read succeeds. If
                // DumpParCodes fails, conn is still null when finally runs.
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();

                // Example: stored codes A, B and C in the range, with loaded rows for B and C,
                // give deletes for B and C only. A stays, and the loaded rows that are Added or
                // Modified are then written.
                foreach (ParametersDataSet.ParametersRow row in ds.Parameters.Rows)
                {
                    // Single quotes are doubled so that a type or code containing an apostrophe
                    // still forms a valid DataTable filter literal.
                    DataRow[] matches = dsLoadedParameters.Parameters.Select("Par_Type = '" + row.Par_Type.Replace("'", "''") + "' AND Par_Code = '" + row.Par_Code.Replace("'", "''") + "'");
                    // An existing row is deleted only when exactly one loaded row has the same
                    // type and code. With no match or with duplicate loaded rows, the stored row
                    // is kept.
                    if (matches.Length == 1)
                    {
                        // The delete is stamped with the stored row's own act date and the login
                        // user.
                        DeleteParameter(GeneralManager.GetDeleteDataSet(row.Par_ID, row.par_act_date, loginUser), tran);
                    }
                }
                // Runs after the deletes, so re-added codes do not collide with the rows they
                // replace. Only Added and Modified loaded rows are written.
                this.UpdateParameters(dsLoadedParameters, tran);
                // One commit covers every delete and write above. A failure before this point
                // rolls back the deletes already sent.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                // The original exception is kept as the inner exception, whether it came from the
                // delete step or the update step.
                throw new ServiceException("Unable to delete parameters", ex);
            }
            finally
            {
                // Disposes the connection that holds the transaction. The connection used by
                // DumpParCodes was already disposed inside ExecuteSearch.
                SqlManager.DisposeConnectionSafely(conn);
            }
        }

        /// <summary>
        /// Deletes every code of the type in the range in one transaction. An empty range commits
        /// with nothing done.
        /// </summary>
        public void BulkDelete(string type, string from, string to, string loginUser)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;
            try
            {
                // This read happens outside the transaction, on its own connection.
                ParametersDataSet ds =
                    DumpParCodes(type, from, to);
                // Opened after the range is read, so a failing read leaves no connection to clean
                // up.
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();

                // Each stored row in the range produces one delete, stamped with that row's own
                // act date and with loginUser.
                foreach (ParametersDataSet.ParametersRow row in ds.Parameters.Rows)
                {
                    // GetDeleteDataSet builds a DeleteDataSet for this row. The internal
                    // DeleteParameter then sends one gsp_sys_par_Delete call for each row of that
                    // set, all on this transaction.
                    DeleteParameter(GeneralManager.GetDeleteDataSet(row.Par_ID, row.par_act_date, loginUser), tran);
                }

                // A failure on any row prevents this commit, so either all the deletes are kept or
                // none are.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                // Same message as LoadParameters. Only the inner exception shows which call
                // failed.
                throw new ServiceException("Unable to delete parameters", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }

        #endregion

        /// <summary>
        /// Public entry point that wraps the internal overload in its own transaction through the
        /// injected connection manager.
        /// </summary>
        public virtual void UpdateParameters(ParametersDataSet dsParameters)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;
            try
            {
                // The injected manager opens the connection. This matches the injected
                // ExecuteNonQuery that the inner overload uses for every row.
                conn = _connectionManager.CreateConnection(true);
                tran = conn.BeginTransaction();

                // Rows are sent in table order. The first row that fails stops the loop, and the
                // whole batch is rolled back.
                UpdateParameters(dsParameters, tran);

                // AcceptChanges is not called, so the rows keep their Added or Modified state
                // after the commit. Calling this method again with the same set sends them again.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                // Every SystemException from opening, writing or committing is reported with this
                // one message. The cause is in the inner exception.
                throw new ServiceException("Unable to update parameters", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }

        /// <summary>
        /// Only use this call when updating a SINGLE parameter record.
        /// The return is the new version of the parameter
        /// </summary>
        /// <param name="dsParameters"></param>
        /// <returns></returns>
        public ParametersDataSet UpdateSingleParameterRecord(ParametersDataSet dsParameters)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;
            ParametersDataSet ds = null;
            try
            {
                // Exactly one row, in any state, is required. Zero rows or two rows throw before
                // any connection is opened.
                if (dsParameters.Parameters.Rows.Count == 1)
                {
                    // The connection is opened only after the row count check passes.
                    conn = SqlManager.CreateConnection(true);
                    tran = conn.BeginTransaction();

                    // An Unchanged row is skipped by the inner overload. In that case nothing is
                    // written, but the re-read below still runs.
                    UpdateParameters(dsParameters, tran);
                    // The commit happens before the re-read, because the re-read uses a separate
                    // connection that could not see uncommitted changes.
                    tran.Commit();
                    // Re-reads the row after commit, on a separate connection, by exact type and
                    // code. This returns the stored version, including values set by the database.
                    ds = this.SearchByParTypeAndCode(dsParameters.Parameters[0].Par_Type, dsParameters.Parameters[0].Par_Code, true);
                }
                else
                {
                    // tran is still null here, so no rollback is attempted whichever way this
                    // exception travels.
                    throw new ServiceException("Unable to update parameter, this call is only for updating a single parameter");
                }
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                throw new ServiceException("Unable to update parameters", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }

            // This is the set re-read after the commit. It can be empty if no stored row has the
            // same type and code as the row that was sent.
            return ds;
        }

        #region Internal functions so they can have a tran injected from the outer scope

        /// <summary>
        /// Writes changed rows on the caller's transaction. The caller commits or rolls back.
        /// </summary>
        internal void UpdateParameters(ParametersDataSet dsParameters, IDbTransaction tran)
        {
            // A null table means there is nothing to write.
            if (dsParameters.Parameters == null) return;
            // Iterates the live Rows collection. The loop only reads each row's state and sets
            // par_act_date on Added rows, so no rows are added or removed while it runs.
            foreach (ParametersDataSet.ParametersRow row in dsParameters.Parameters.Rows)
            {
                string action = "";
                switch (row.RowState)
                {
                    // Added rows are stamped with the server's local time before they are sent.
                    case DataRowState.Added:
                        action = "Add";
                        // Overwrites any act date set by SetDefaults or by the caller. The new
                        // value stays on the caller's row after the call returns.
                        row.par_act_date = DateTime.Now;
                        break;
                    // Modified rows keep the act date they were loaded with.
                    case DataRowState.Modified:
                        action = "Modify";
                        break;
                    // Unchanged, Deleted and Detached rows are skipped. Deletions go through
                    // DeleteParameter instead.
                    default:
                        continue;
                }

                // One call is made per row, and the action string tells gsp_sys_par_Update whether
                // to insert or modify.
                StoredProcStatement sp = new StoredProcStatement("gsp_sys_par_Update");
                sp.Parameters.Add(new Parameter("p_action", action));
                sp.Parameters.Add(new Parameter("p_par_acct1", row.Par_Acct1));
                // For an Added row this is the time stamped above. For a Modified row it is the
                // act date the row was loaded with.
                sp.Parameters.Add(new Parameter("p_par_act_date", row.par_act_date));
                // par_act_usr comes from the row, so the caller must set it before saving, as
                // UpdateFolioParameters does.
                sp.Parameters.Add(new Parameter("p_par_act_usr", row.par_act_usr));
                sp.Parameters.Add(new Parameter("p_par_code", row.Par_Code));
                // DateTime.MinValue is treated the same as a null date, so the stored value
                // becomes NULL rather than the minimum date.
                if (row.IsPar_DateNull() || row.Par_Date == DateTime.MinValue)
                {
                    sp.Parameters.Add(new Parameter("p_par_date", DBNull.Value));
                }
                else
                {
                    sp.Parameters.Add(new Parameter("p_par_date", row.Par_Date));
                }
                // Values other than Par_Date are sent exactly as the typed row returns them, with
                // no conversion here.
                sp.Parameters.Add(new Parameter("p_par_descript", row.Par_Descript));
                sp.Parameters.Add(new Parameter("p_par_details_1", row.par_details_1));
                sp.Parameters.Add(new Parameter("p_par_details_2", row.par_details_2));
                sp.Parameters.Add(new Parameter("p_par_details_3", row.par_details_3));
                sp.Parameters.Add(new Parameter("p_par_details_4", row.par_details_4));
                sp.Parameters.Add(new Parameter("p_par_details7", row.par_details7));
                sp.Parameters.Add(new Parameter("p_par_flag", row.Par_Flag));
                // Par_ID is sent for both actions. For a new record it is the id given to
                // GetNewParameterRecord, which is 0 by default.
                sp.Parameters.Add(new Parameter("p_par_id", row.Par_ID));
                sp.Parameters.Add(new Parameter("p_par_num1", row.Par_Num1));
                sp.Parameters.Add(new Parameter("p_par_num2", row.Par_Num2));
                sp.Parameters.Add(new Parameter("p_par_num3", row.Par_Num3));
                sp.Parameters.Add(new Parameter("p_par_parent", row.Par_parent));
                sp.Parameters.Add(new Parameter("p_par_type", row.Par_Type));
                sp.Parameters.Add(new Parameter("p_par_visible", row.par_visible));
                sp.Parameters.Add(new Parameter("p_par_tree_parent", row.par_tree_parent));
                IDbCommand cmd = sp.Command;
                cmd.Transaction = tran;
                // Binding both the transaction and its connection keeps every row on the caller's
                // transaction, so a failure on one row lets the caller roll back all of them.
                cmd.Connection = tran.Connection;
                // Uses the injected manager, unlike the delete path, which calls SqlManager
                // directly.
                _connectionManager.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// The connection is opened before the try block, so a failure to open is not wrapped in
        /// ServiceException.
        /// </summary>
        public void DeleteParameter(DeleteDataSet dds)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                // A BeginTransaction failure is inside the try, so it is wrapped. tran stays null
                // and no rollback is attempted.
                tran = conn.BeginTransaction();

                // Every row of the delete set is sent on this one transaction.
                DeleteParameter(dds, tran);

                // A single commit covers all rows of the set.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                // Any SystemException from the deletes or the commit is wrapped here.
                throw new ServiceException("Delete parameter error", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }

        /// <summary>
        /// Sends one delete per row on the caller's transaction. Each row supplies the id, act date
        /// and user.
        /// </summary>
        internal void DeleteParameter(DeleteDataSet dds, IDbTransaction tran)
        {
            // An empty Delete table sends nothing and does not throw, and the public overload
            // still commits.
            foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
            {
                StoredProcStatement sp = new StoredProcStatement("gsp_sys_par_Delete");
                sp.Parameters.Add(new Parameter("p_action", "Delete"));
                // act_date and act_user are sent as stored on the DeleteRow. No timestamp is set
                // here, unlike the Added path of UpdateParameters.
                sp.Parameters.Add(new Parameter("p_par_act_date", row.act_date));
                sp.Parameters.Add(new Parameter("p_par_act_usr", row.act_user));
                sp.Parameters.Add(new Parameter("p_par_id", row.id));
                IDbCommand cmd = sp.Command;
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;
                // Executes through the static SqlManager, not the injected manager used by the
                // update path.
                SqlManager.ExecuteNonQuery(cmd);
            }
        }

        #endregion

        #region Specialized GetParameters

        /// <summary>
        /// The same procedure serves both GET and UPDATE and takes its full argument list either
        /// way. On GET every option is sent as DBNull.
        /// </summary>
        public DataSet GetAccountingProcessingOptions(string UserID)
        {
            DataSet ds = new DataSet();
            // Opened outside the try, so a failure to connect is not wrapped in ServiceException
            // and no rollback is attempted.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                // BeginTransaction is inside the try. If it fails, tran stays null and the catch
                // skips the rollback.
                tran = conn.BeginTransaction();

                // srvsys_zzmacct is called with the login user and the GET action. The remaining
                // arguments use the same names that UPDATE sends, each set to DBNull.
                StoredProcStatement sp = new StoredProcStatement("srvsys_zzmacct");
                sp.Parameters.Add(new Parameter("w_login_user", UserID));
                sp.Parameters.Add(new Parameter("w_action", "GET"));
                sp.Parameters.Add(new Parameter("w_flag_creditors", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_flag_prevent", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_flag_prompt", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_flag_verify_rec", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_flag_verify_chq", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_gl_assets", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_gl_cost", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_gl_debtors", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_gl_investments", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_gl_payroll", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_gl_wip", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_gl_receipts", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_gl_accts_payable", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_one_sided_gl", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_one_sided_trust", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_period", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_postings", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_this_period", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_ybd_date", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_level", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_cost_type", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_allow_rec_no", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_bill_ads_and_creditors", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_tt_method", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_flag_ccsurchg", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_trust_journal_overdraw", DBNull.Value));

                IDbCommand cmd = sp.Command;
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;
                // The adapter comes from SqlManager and fills every result table the procedure
                // returns into the untyped set.
                var adapter = SqlManager.CreateDataAdapter(cmd);
                // Fills an untyped DataSet. UpdateAccountingProcessingOptions reads columns by
                // name from its first table.
                adapter.Fill(ds);
                // The transaction is committed after the read has finished.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                // Shares its message with GetBankAccountingOptions, so only the inner exception
                // tells the two failures apart.
                throw new ServiceException("Unable to obtain Accounting Processing Options", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }

            // Returns the untyped set as filled, with one table for each result set the procedure
            // returned.
            return ds;
        }

        public void UpdateAccountingProcessingOptions(string UserID, DataSet ds)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                // A missing Tables[0] makes the indexer throw IndexOutOfRangeException, a
                // SystemException. It is caught and wrapped like any other failure.
                tran = conn.BeginTransaction();
                // Only Tables[0] is read. Each column name used below must exist in that table or
                // the indexer throws.
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    // Each row of Tables[0] produces one UPDATE call. With several rows, the calls
                    // run in turn on the one transaction.
                    StoredProcStatement sp = new StoredProcStatement("srvsys_zzmacct");
                    sp.Parameters.Add(new Parameter("w_login_user", UserID));
                    sp.Parameters.Add(new Parameter("w_action", "UPDATE"));
                    // Values are read from the row as objects and passed unchanged, DBNull
                    // included, so the row's column types decide the types sent.
                    sp.Parameters.Add(new Parameter("w_flag_creditors", row["w_flag_creditors"]));
                    sp.Parameters.Add(new Parameter("w_flag_prevent", row["w_flag_prevent"]));
                    sp.Parameters.Add(new Parameter("w_flag_prompt", row["w_flag_prompt"]));
                    sp.Parameters.Add(new Parameter("w_flag_verify_rec", row["w_flag_verify_rec"]));
                    sp.Parameters.Add(new Parameter("w_flag_verify_chq", row["w_flag_verify_chq"]));
                    sp.Parameters.Add(new Parameter("w_gl_assets", row["w_gl_assets"]));
                    sp.Parameters.Add(new Parameter("w_gl_cost", row["w_gl_cost"]));
                    sp.Parameters.Add(new Parameter("w_gl_debtors", row["w_gl_debtors"]));
                    // The column and parameter name here is spelled w_gl_Investments, and the
                    // lookup uses exactly that string.
                    sp.Parameters.Add(new Parameter("w_gl_Investments", row["w_gl_Investments"]));
                    sp.Parameters.Add(new Parameter("w_gl_payroll", row["w_gl_payroll"]));
                    sp.Parameters.Add(new Parameter("w_gl_wip", row["w_gl_wip"]));
                    sp.Parameters.Add(new Parameter("w_gl_receipts", row["w_gl_receipts"]));
                    sp.Parameters.Add(new Parameter("w_gl_accts_payable", row["w_gl_accts_payable"]));
                    sp.Parameters.Add(new Parameter("w_one_sided_gl", row["w_one_sided_gl"]));
                    sp.Parameters.Add(new Parameter("w_one_sided_trust", row["w_one_sided_trust"]));
                    sp.Parameters.Add(new Parameter("w_period", row["w_period"]));
                    sp.Parameters.Add(new Parameter("w_postings", row["w_postings"]));
                    sp.Parameters.Add(new Parameter("w_this_period", row["w_this_period"]));
                    sp.Parameters.Add(new Parameter("w_ybd_date", row["w_ybd_date"]));
                    sp.Parameters.Add(new Parameter("w_level", row["w_level"]));
                    sp.Parameters.Add(new Parameter("w_cost_type", row["w_cost_type"]));
                    sp.Parameters.Add(new Parameter("w_allow_rec_no", row["w_allow_rec_no"]));
                    sp.Parameters.Add(new Parameter("w_bill_ads_and_creditors", row["w_bill_ads_and_creditors"]));
                    sp.Parameters.Add(new Parameter("w_tt_method", row["w_tt_method"]));
                    sp.Parameters.Add(new Parameter("w_flag_ccsurchg", row["w_flag_ccsurchg"]));
                    sp.Parameters.Add(new Parameter("w_trust_journal_overdraw", row["w_trust_journal_overdraw"]));
                    IDbCommand cmd = sp.Command;
                    cmd.Transaction = tran;
                    cmd.Connection = tran.Connection;
                    // Executes through SqlManager on this method's transaction.
                    SqlManager.ExecuteNonQuery(cmd);
                }
                // When Tables[0] has no rows, the commit runs with no calls made.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                // Any SystemException, whether from a missing column, a call or the commit, ends
                // here after the rollback is attempted.
                throw new ServiceException("Unable to update Accounting Processing Options", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }

        /// <summary>
        /// Fetches the options for one bank number. Every other argument is a fixed placeholder,
        /// because the procedure expects the full list on GET as well.
        /// </summary>
        public ProcessingOptionsDataSet GetBankAccountingOptions(string UserID, string BankNo)
        {
            // Validation is off for GET.
            string Validate = "N";
            
            // Zero is only a placeholder for the EFT reference argument on GET. The value the
            // procedure returns is read from the filled Bank table.
            int w_eft_ref = 0;

            // Empty strings fill every text argument that GET does not use.
            string GenerateTrust = "";
            string BankType = "";
            string BankName = "";
            string BankNumber = "";
            int LastMatter = 0;
            int LastCheque = 0;
            int LastReceipt = 0;
            // Declared and then assigned in two steps. The value sent is still 0.
            decimal LastBalance;
            LastBalance = 0;
            decimal BankLimit;
            BankLimit = 0;
            string BankCode = "";
            int LastAuth = 0;
            int LastAuthDirect = 0;
            string ReceiptBankCode = "";
            string BankGlAccount = "";
            string CreditorGlAccount = "";
            string investments = "";
            string interest = "";
            string ReceiptsAccount = ""; // Exchange staging for receipts 
            string PaymentsAccount = ""; //Exchange staging for payments
            string LawSocAccount = "";
            string POAccount = ""; //.4 BANKING Optional banking GL account to use 
            string ReceiptAccrualAccount = "";
            string bkff = "";

            // Placeholders for the last two arguments, matching the values UPDATE sends from each
            // row.
            int w_eft_form_prompt = 0;
            string w_bank_entity = "";

            // A typed set whose Bank table receives the result.
            ProcessingOptionsDataSet ds = new ProcessingOptionsDataSet();
            // Opened outside the try, so a connection failure is not wrapped.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();

                StoredProcStatement sp = new StoredProcStatement("srvsys_zzmbank");
                sp.Parameters.Add(new Parameter("w_login_user", UserID));
                sp.Parameters.Add(new Parameter("w_action", "GET"));
                sp.Parameters.Add(new Parameter("w_validate", Validate));
                // BankNo and the login user are the only values the caller supplies to GET.
                sp.Parameters.Add(new Parameter("w_bank", BankNo));
                sp.Parameters.Add(new Parameter("w_gen_trust", GenerateTrust));
                sp.Parameters.Add(new Parameter("w_type", BankType));
                sp.Parameters.Add(new Parameter("w_name", BankName));
                sp.Parameters.Add(new Parameter("w_number", BankNumber));
                sp.Parameters.Add(new Parameter("w_ls_matter", LastMatter));
                sp.Parameters.Add(new Parameter("w_cheque", LastCheque));
                sp.Parameters.Add(new Parameter("w_receipt", LastReceipt));
                sp.Parameters.Add(new Parameter("w_balance", LastBalance));
                sp.Parameters.Add(new Parameter("w_limit", BankLimit));
                sp.Parameters.Add(new Parameter("w_bank_code", BankCode));
                sp.Parameters.Add(new Parameter("w_authority", LastAuth));
                sp.Parameters.Add(new Parameter("w_authorityd", LastAuthDirect));
                sp.Parameters.Add(new Parameter("w_rec_bank", ReceiptBankCode));
                sp.Parameters.Add(new Parameter("w_gl_bank", BankGlAccount));
                sp.Parameters.Add(new Parameter("w_gl_creditor", CreditorGlAccount));
                sp.Parameters.Add(new Parameter("w_gl_investment", investments));
                sp.Parameters.Add(new Parameter("w_gl_interest", interest));
                sp.Parameters.Add(new Parameter("w_gl_receipts", ReceiptsAccount));
                sp.Parameters.Add(new Parameter("w_gl_payments", PaymentsAccount));
                sp.Parameters.Add(new Parameter("w_gl_law_society", LawSocAccount));
                sp.Parameters.Add(new Parameter("w_gl_po", POAccount));
                sp.Parameters.Add(new Parameter("w_gl_receipts_accrual", ReceiptAccrualAccount));
                sp.Parameters.Add(new Parameter("w_bkff", bkff));

                // The row column is w_eft_ref, but the procedure parameter is named w_EFT_ref in
                // both the GET and UPDATE calls.
                sp.Parameters.Add(new Parameter("w_EFT_ref", w_eft_ref));
                sp.Parameters.Add(new Parameter("w_EFT_form_prompt", w_eft_form_prompt));
                sp.Parameters.Add(new Parameter("w_bank_entity", w_bank_entity));
               

                IDbCommand cmd = sp.Command;
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;
                var adapter = SqlManager.CreateDataAdapter(cmd);
                // Only the typed Bank table is filled. UpdateBankAccountingOptions later reads its
                // rows back.
                adapter.Fill(ds.Bank);
                // The commit closes a transaction that held only this read.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                // Shares its message with GetAccountingProcessingOptions. The inner exception
                // carries the cause.
                throw new ServiceException("Unable to obtain Accounting Processing Options", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }

            return ds;
        }

        /// <summary>
        /// Validate and GenerateTrust apply to every row. All other values come from each row. All
        /// rows are written in one transaction that is committed once.
        /// </summary>
        public void UpdateBankAccountingOptions(string UserID, string Validate, string GenerateTrust,
            ProcessingOptionsDataSet ds)
        {
            // Opened outside the try, so a connection failure is not wrapped in ServiceException.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            try
            {
                tran = conn.BeginTransaction();
                // Enumerates the typed Bank table directly. Each BankRow produces one UPDATE call
                // on the shared transaction.
                foreach (ProcessingOptionsDataSet.BankRow row in ds.Bank)
                {
                    StoredProcStatement sp = new StoredProcStatement("srvsys_zzmbank");
                    sp.Parameters.Add(new Parameter("w_login_user", UserID));
                    sp.Parameters.Add(new Parameter("w_action", "UPDATE"));
                    // Validate is passed as given, while GET always sends "N".
                    sp.Parameters.Add(new Parameter("w_validate", Validate));
                    sp.Parameters.Add(new Parameter("w_bank", row.w_bank));
                    // GenerateTrust comes from the argument, so every row is saved with the same
                    // value whatever the row holds.
                    sp.Parameters.Add(new Parameter("w_gen_trust", GenerateTrust));
                    sp.Parameters.Add(new Parameter("w_type", row.w_type));
                    sp.Parameters.Add(new Parameter("w_name", row.w_name));
                    sp.Parameters.Add(new Parameter("w_number", row.w_number));
                    sp.Parameters.Add(new Parameter("w_ls_matter", row.w_ls_matter));
                    sp.Parameters.Add(new Parameter("w_cheque", row.w_cheque));
                    sp.Parameters.Add(new Parameter("w_receipt", row.w_receipt));
                    sp.Parameters.Add(new Parameter("w_balance", row.w_balance));
                    sp.Parameters.Add(new Parameter("w_limit", row.w_limit));
                    sp.Parameters.Add(new Parameter("w_bank_code", row.w_bank_code));
                    sp.Parameters.Add(new Parameter("w_authority", row.w_authority));
                    sp.Parameters.Add(new Parameter("w_authorityd", row.w_authorityd));
                    sp.Parameters.Add(new Parameter("w_rec_bank", row.w_rec_bank));
                    sp.Parameters.Add(new Parameter("w_gl_bank", row.w_gl_bank));
                    sp.Parameters.Add(new Parameter("w_gl_creditor", row.w_gl_creditor));
                    sp.Parameters.Add(new Parameter("w_gl_investment", row.w_gl_investment));
                    sp.Parameters.Add(new Parameter("w_gl_interest", row.w_gl_interest));
                    sp.Parameters.Add(new Parameter("w_gl_receipts", row.w_gl_receipts));
                    sp.Parameters.Add(new Parameter("w_gl_payments", row.w_gl_payments));
                    sp.Parameters.Add(new Parameter("w_gl_law_society", row.w_gl_law_society));
                    sp.Parameters.Add(new Parameter("w_gl_po", row.w_gl_po));
                    sp.Parameters.Add(new Parameter("w_gl_receipts_accrual", row.w_gl_receipts_accrual));
                    sp.Parameters.Add(new Parameter("w_bkff", row.w_bkff));
                    // The row column w_eft_ref goes to the parameter w_EFT_ref, the same parameter
                    // name the GET call uses.
                    sp.Parameters.Add(new Parameter("w_EFT_ref", row.w_eft_ref));
                    sp.Parameters.Add(new Parameter("w_eft_form_prompt", row.w_eft_form_prompt));
                    sp.Parameters.Add(new Parameter("w_bank_entity", row.w_bank_entity));

                    IDbCommand cmd = sp.Command;
                    cmd.Transaction = tran;
                    cmd.Connection = tran.Connection;
                    // Runs through SqlManager on the shared transaction. A failing row stops the
                    // loop before later rows are sent.
                    SqlManager.ExecuteNonQuery(cmd);
                }

                // All rows commit together, or the catch rolls all of them back.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                throw new ServiceException("Unable to update Accounting Processing Options", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }

        /// <summary>
        /// The number of rows returned is capped by the procedure through p_max_records.
        /// </summary>
        public DistributionListDataSet GetDistributionList(string type, int MaxRecords)
        {
            // Opened outside the try, so a failure to connect is not wrapped in ServiceException.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            DistributionListDataSet ds = new DistributionListDataSet();
            try
            {
                // A transaction is begun for the read. On failure, the catch rolls it back
                // explicitly.
                tran = conn.BeginTransaction();
                StoredProcStatement sp = new StoredProcStatement("usp_sys_dl_GetList");
                sp.Parameters.Add(new Parameter("p_dl_type", type));
                // MaxRecords is passed as given. What zero or a negative value means is decided by
                // the procedure.
                sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));
                IDbCommand cmd = sp.Command;
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;
                var adapter = SqlManager.CreateDataAdapter(cmd);
                // Fills only the typed DistributionList table.
                adapter.Fill(ds.DistributionList);
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                throw new ServiceException("Unable to obtain Distribution List from the Database", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }

            // Returns the typed set. Its DistributionList rows are what UpdateDistributionList and
            // DeleteDistributionList expect.
            return ds;
        }

        /// <summary>
        /// Same as the typed overload, but it calls usp_sys_dl_GetAll, which takes no list type and
        /// only the record limit.
        /// </summary>
        public DistributionListDataSet GetDistributionList(int MaxRecords)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            DistributionListDataSet ds = new DistributionListDataSet();
            try
            {
                tran = conn.BeginTransaction();
                // Takes only p_max_records, so rows of every type can come back.
                StoredProcStatement sp = new StoredProcStatement("usp_sys_dl_GetAll");
                sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));
                IDbCommand cmd = sp.Command;
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;
                var adapter = SqlManager.CreateDataAdapter(cmd);
                // Fills the same typed table as the overload that filters by type.
                adapter.Fill(ds.DistributionList);
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                throw new ServiceException("Unable to obtain Distribution List from the Database", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }

            return ds;
        }

        /// <summary>
        /// Added rows are sent as "Add". Every other row state, including Unchanged, is sent as
        /// "Update".
        /// </summary>
        public void UpdateDistributionList(DistributionListDataSet ds, string UserID)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            // Declared outside the loop and reset for each row before the state check.
            string action = "";
            try
            {
                tran = conn.BeginTransaction();
                foreach (DistributionListDataSet.DistributionListRow row in ds.DistributionList.Rows)
                {
                    action = "";
                    // Example: a table with one Added row and one Unchanged row sends "Add" and
                    // then "Update", in table order, on one transaction.
                    if (row.RowState.Equals(DataRowState.Added))
                    {
                        action = "Add";
                    }
                    else
                    {
                        action = "Update";
                    }
                    StoredProcStatement sp = new StoredProcStatement("gsp_sys_dl_Update");
                    sp.Parameters.Add(new Parameter("p_action", action));
                    // dl_act_date is sent as stored on the row. No timestamp is set here.
                    sp.Parameters.Add(new Parameter("p_dl_act_date", row.dl_act_date));
                    // The acting user is always the UserID argument, never a value stored on the
                    // row.
                    sp.Parameters.Add(new Parameter("p_dl_act_user", UserID));
                    // dl_ID identifies the record for both actions.
                    sp.Parameters.Add(new Parameter("p_dl_id", row.dl_ID));
                    sp.Parameters.Add(new Parameter("p_dl_to_ind", row.dl_to_ind));
                    sp.Parameters.Add(new Parameter("p_dl_type", row.dl_type));
                    sp.Parameters.Add(new Parameter("p_dl_userid", row.dl_userid));
                    IDbCommand cmd = sp.Command;
                    cmd.Transaction = tran;
                    cmd.Connection = tran.Connection;
                    // Executes through SqlManager on the shared transaction.
                    SqlManager.ExecuteNonQuery(cmd);
                }
                // Every row's call commits together.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                throw new ServiceException("Unable to update Distribution List from the Database", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }

        /// <summary>
        /// Every row in the table is sent for deletion in one transaction, whatever its row state.
        /// </summary>
        public void DeleteDistributionList(DistributionListDataSet ds, string UserID)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
                // Row states are ignored. Each row present in the table produces one delete call.
                foreach (DistributionListDataSet.DistributionListRow row in ds.DistributionList.Rows)
                {
                    StoredProcStatement sp = new StoredProcStatement("gsp_sys_dl_Delete");
                    sp.Parameters.Add(new Parameter("p_action", "Delete"));
                    // The row supplies the act date, and the UserID argument supplies the acting
                    // user.
                    sp.Parameters.Add(new Parameter("p_dl_act_date", row.dl_act_date));
                    sp.Parameters.Add(new Parameter("p_dl_act_user", UserID));
                    sp.Parameters.Add(new Parameter("p_dl_id", row.dl_ID));
                    IDbCommand cmd = sp.Command;
                    cmd.Transaction = tran;
                    cmd.Connection = tran.Connection;
                    SqlManager.ExecuteNonQuery(cmd);
                }
                // All deletes commit together, or none do if any call fails.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                throw new ServiceException("Unable to delete Distribution List from the Database", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }

        /// <summary>
        /// The values declared below are only placeholders for the GET call. The procedure's result
        /// set is what gets returned.
        /// </summary>
        public DataSet GetPayrollParameters(string userId)
        {
            DataSet ds = new DataSet();
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;

            // Zero placeholders for the unit bounds on GET. The values returned come from the
            // procedure's result.
            decimal PayRollMinUnit;
            PayRollMinUnit = 0;
            decimal PayRollMaxUnit;
            PayRollMaxUnit = 0;
            // Empty strings stand in for the text arguments that GET does not use.
            string PayRollLevel = "";
            // A date is supplied here instead of DBNull. It carries no meaning for GET.
            DateTime PrePayrollDate = DateTime.Now;
            string AuthorisedByField = "";
            string ContactNameField = "";
            string AmpdPathField = "";
            string AccrueLeaveStaffField = "";
            // Zero placeholders for the two session timeout arguments.
            int PayrollSecuritySlidingTimeout = 0;
            int PayrollSecurityAbsoluteTimeout = 0;
            try
            {
                tran = conn.BeginTransaction();

                // GET and UPDATE both pass the same ten option arguments after the user and
                // action.
                StoredProcStatement sp = new StoredProcStatement("srvsys_zzmpayroll");
                sp.Parameters.Add(new Parameter("w_login_user", userId));
                sp.Parameters.Add(new Parameter("w_action", "GET"));
                sp.Parameters.Add(new Parameter("w_minu", PayRollMinUnit));
                sp.Parameters.Add(new Parameter("w_maxu", PayRollMaxUnit));
                sp.Parameters.Add(new Parameter("w_pay_level", PayRollLevel));
                sp.Parameters.Add(new Parameter("w_ybd_date_pp", PrePayrollDate));
                sp.Parameters.Add(new Parameter("w_authorised_by", AuthorisedByField));
                sp.Parameters.Add(new Parameter("w_contact_name", ContactNameField));
                sp.Parameters.Add(new Parameter("w_ampd", AmpdPathField));
                sp.Parameters.Add(new Parameter("w_accrue_leave", AccrueLeaveStaffField));
                sp.Parameters.Add(new Parameter("w_payroll_session_sliding_timeout", PayrollSecuritySlidingTimeout));
                sp.Parameters.Add(new Parameter("w_payroll_session_absolute_timeout", PayrollSecurityAbsoluteTimeout));

                IDbCommand cmd = sp.Command;
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;
                var adapter = SqlManager.CreateDataAdapter(cmd);
                // Fills an untyped DataSet. UpdatePayrollParameters reads the option columns back
                // by name from Tables[0].
                adapter.Fill(ds);
                // The commit ends a transaction that held only this read.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                throw new ServiceException("Unable to obtain Payroll Processing Options", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
            return ds;
        }

        /// <summary>
        /// Sends one UPDATE for each row of Tables[0], with each value passed unchanged. Every
        /// column name used below must exist in that table, or the indexer throws and the batch
        /// rolls back.
        /// </summary>
        public void UpdatePayrollParameters(DataSet ds, string userId)
        {
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
                // A set with no tables makes Tables[0] throw, and that is wrapped like any other
                // failure.
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    StoredProcStatement sp = new StoredProcStatement("srvsys_zzmpayroll");
                    sp.Parameters.Add(new Parameter("w_login_user", userId));
                    sp.Parameters.Add(new Parameter("w_action", "UPDATE"));
                    sp.Parameters.Add(new Parameter("w_minu", row["w_minu"]));
                    sp.Parameters.Add(new Parameter("w_maxu", row["w_maxu"]));
                    sp.Parameters.Add(new Parameter("w_pay_level", row["w_pay_level"]));
                    // The date column is sent as stored on the row, DBNull included.
                    sp.Parameters.Add(new Parameter("w_ybd_date_pp", row["w_ybd_date_pp"]));
                    sp.Parameters.Add(new Parameter("w_authorised_by", row["w_authorised_by"]));
                    sp.Parameters.Add(new Parameter("w_contact_name", row["w_contact_name"]));
                    sp.Parameters.Add(new Parameter("w_ampd", row["w_ampd"]));
                    sp.Parameters.Add(new Parameter("w_accrue_leave", row["w_accrue_leave"]));
                    sp.Parameters.Add(new Parameter("w_payroll_session_sliding_timeout", row["w_payroll_session_sliding_timeout"]));
                    sp.Parameters.Add(new Parameter("w_payroll_session_absolute_timeout", row["w_payroll_session_absolute_timeout"]));
                    IDbCommand cmd = sp.Command;
                    cmd.Transaction = tran;
                    cmd.Connection = tran.Connection;
                    SqlManager.ExecuteNonQuery(cmd);
                }
                // All rows commit together.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                throw new ServiceException("Unable to update Payroll Processing Options", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }

        /// <summary>
        /// Applies the given action to one parameter type and code in its own transaction.
        /// </summary>
        public void UpdateSTPPhase2ReviewedParams(string parType, string parCode, string action, string userid)
        {
            // Opened outside the try, so a connection failure is not wrapped.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
                StoredProcStatement sp = new StoredProcStatement("usp_sys_UpdateSTPPhase2ReviewedParams");
                sp.Parameters.Add(new Parameter("p_par_type", parType));
                sp.Parameters.Add(new Parameter("p_par_code", parCode));
                // action is passed through as text. The values the procedure accepts are defined
                // in the database.
                sp.Parameters.Add(new Parameter("p_action", action));
                sp.Parameters.Add(new Parameter("p_userid", userid));
                IDbCommand cmd = sp.Command;
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;
                SqlManager.ExecuteNonQuery(cmd);
                // A single call, committed on its own.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                throw new ServiceException("Unable to update Payroll Code", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }


        /// <summary>
        /// Read only, so it uses a plain connection with no transaction.
        /// </summary>
        public ProcessingOptionsDataSet GetMarketingOptions(string UserID)
        {
            ProcessingOptionsDataSet ds = new ProcessingOptionsDataSet();
            IDbConnection conn = null;
            try
            {
                // Opened inside the try, so a connection failure is wrapped here, unlike in the
                // accounting and bank reads.
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("srvsys_zzmmk");
                sp.Parameters.Add(new Parameter("w_login_user", UserID));
                sp.Parameters.Add(new Parameter("w_action", "GET"));
                // An empty string, not DBNull, fills the single option argument on GET.
                sp.Parameters.Add(new Parameter("w_market_wt", ""));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                var adapter = SqlManager.CreateDataAdapter(cmd);
                // Only the typed Marketing table is filled.
                adapter.Fill(ds.Marketing);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to obtain Marketing Processing Options", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }

            return ds;
        }

        public void UpdateMarketingOptions(ProcessingOptionsDataSet ds, string UserID)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;
            try
            {
                // Both the connection and the transaction start inside the try, so a failure of
                // either is wrapped.
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();
                // The cast requires rows of the typed Marketing table.
                foreach (DataRow row in ds.Marketing.Rows)
                {
                    ProcessingOptionsDataSet.MarketingRow mkRow = (ProcessingOptionsDataSet.MarketingRow)row;

                    StoredProcStatement sp = new StoredProcStatement("srvsys_zzmmk");
                    sp.Parameters.Add(new Parameter("w_login_user", UserID));
                    sp.Parameters.Add(new Parameter("w_action", "UPDATE"));
                    // Only w_market_wt is taken from each row.
                    sp.Parameters.Add(new Parameter("w_market_wt", mkRow.w_market_wt));
                    IDbCommand cmd = sp.Command;
                    cmd.Transaction = tran;
                    cmd.Connection = tran.Connection;
                    // One UPDATE call per Marketing row, all on the shared transaction.
                    SqlManager.ExecuteNonQuery(cmd);
                }
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                throw new ServiceException("Unable to update Marketing Processing Options", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }

        /// <summary>
        /// GET sends all option arguments as DBNull.
        /// </summary>
        public ProcessingOptionsDataSet GetWPProcessingOptions(string UserID)
        {
            ProcessingOptionsDataSet ds = new ProcessingOptionsDataSet();
            IDbConnection conn = null;
            try
            {
                // Opened inside the try, with no transaction for this read.
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("srvsys_zzmwp");
                sp.Parameters.Add(new Parameter("w_login_user", UserID));
                sp.Parameters.Add(new Parameter("w_action", "GET"));
                // Thirteen option arguments follow the user and action, all DBNull.
                sp.Parameters.Add(new Parameter("w_precd", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_userd", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_macro", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_open_macro", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_help", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_save_name", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_archive", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_document_store", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_default_dms", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_hotdocs_program", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_hotdocs_templates", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_hotdocs_answer_files", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_job_scheduler", DBNull.Value));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                var adapter = SqlManager.CreateDataAdapter(cmd);
                // Only the typed WP table is filled.
                adapter.Fill(ds.WP);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to obtain WP Processing Options", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }

            return ds;
        }

        /// <summary>
        /// Each WP row is sent as one UPDATE, with the same thirteen option arguments that the GET
        /// call names.
        /// </summary>
        public void UpdateWPProcessingOptions(string UserID, ProcessingOptionsDataSet ds)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;
            try
            {
                // Both the connection and the transaction start inside the try, so a failure of
                // either is wrapped.
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();
                foreach (ProcessingOptionsDataSet.WPRow row in ds.WP)
                {
                    StoredProcStatement sp = new StoredProcStatement("srvsys_zzmwp");
                    sp.Parameters.Add(new Parameter("w_login_user", UserID));
                    sp.Parameters.Add(new Parameter("w_action", "UPDATE"));
                    sp.Parameters.Add(new Parameter("w_precd", row.w_precd));
                    sp.Parameters.Add(new Parameter("w_userd", row.w_userd));
                    sp.Parameters.Add(new Parameter("w_macro", row.w_macro));
                    sp.Parameters.Add(new Parameter("w_open_macro", row.w_open_macro));
                    sp.Parameters.Add(new Parameter("w_help", row.w_help));
                    sp.Parameters.Add(new Parameter("w_save_name", row.w_save_name));
                    sp.Parameters.Add(new Parameter("w_archive", row.w_archive));
                    sp.Parameters.Add(new Parameter("w_document_store", row.w_document_store));
                    sp.Parameters.Add(new Parameter("w_default_dms", row.w_default_dms));
                    sp.Parameters.Add(new Parameter("w_hotdocs_program", row.w_hotdocs_program));
                    sp.Parameters.Add(new Parameter("w_hotdocs_templates", row.w_hotdocs_templates));
                    sp.Parameters.Add(new Parameter("w_hotdocs_answer_files", row.w_hotdocs_answer_files));
                    sp.Parameters.Add(new Parameter("w_job_scheduler", row.w_job_scheduler));
                    IDbCommand cmd = sp.Command;
                    cmd.Transaction = tran;
                    cmd.Connection = tran.Connection;
                    // A failing row stops the loop, and the catch rolls back the rows already
                    // sent.
                    SqlManager.ExecuteNonQuery(cmd);
                }
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                throw new ServiceException("Unable to update WP Processing Options", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }

        /// <summary>
        /// Reads one company's options. The connection is opened before the try block, so an open
        /// failure is not wrapped.
        /// </summary>
        public ProcessingOptionsDataSet GetCompanyOptions(string UserID, string Company)
        {
            ProcessingOptionsDataSet ds = new ProcessingOptionsDataSet();
            // Opened before the try, with no transaction used for the read.
            IDbConnection conn = SqlManager.CreateConnection(true);
            try
            {
                StoredProcStatement sp = new StoredProcStatement("srvsys_zzmco");
                sp.Parameters.Add(new Parameter("w_login_user", UserID));
                sp.Parameters.Add(new Parameter("w_action", "GET"));
                sp.Parameters.Add(new Parameter("w_validate", DBNull.Value));
                // Company selects the row. The other option arguments are DBNull.
                sp.Parameters.Add(new Parameter("w_company", Company));
                sp.Parameters.Add(new Parameter("w_entity", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_ded", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_if", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_dep", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_group", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_name", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_trailer", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_net", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_pl", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_prov", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_gst", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_gst_credits", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_wht", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_super", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_clearing", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_dep_rec", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_sale_gain", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_sale_loss", DBNull.Value));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                var adapter = SqlManager.CreateDataAdapter(cmd);
                // Only the typed Company table is filled.
                adapter.Fill(ds.Company);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to obtain Company Code Options", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }

            return ds;
        }

        public void UpdateCompanyOptions(string UserID, ProcessingOptionsDataSet ds)
        {
            // Opened outside the try, so a connection failure is not wrapped.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
                // Each CompanyRow produces one UPDATE call, and the row's own w_company decides
                // which company is saved.
                foreach (ProcessingOptionsDataSet.CompanyRow row in ds.Company)
                {
                    StoredProcStatement sp = new StoredProcStatement("srvsys_zzmco");
                    sp.Parameters.Add(new Parameter("w_login_user", UserID));
                    sp.Parameters.Add(new Parameter("w_action", "UPDATE"));
                    // Saves always run with validation on, while GET passes DBNull.
                    sp.Parameters.Add(new Parameter("w_validate", "Y"));
                    sp.Parameters.Add(new Parameter("w_company", row.w_company));
                    sp.Parameters.Add(new Parameter("w_entity", row.w_entity));
                    sp.Parameters.Add(new Parameter("w_ded", row.w_ded));
                    sp.Parameters.Add(new Parameter("w_if", row.w_if));
                    sp.Parameters.Add(new Parameter("w_dep", row.w_dep));
                    sp.Parameters.Add(new Parameter("w_group", row.w_group));
                    sp.Parameters.Add(new Parameter("w_name", row.w_name));
                    sp.Parameters.Add(new Parameter("w_trailer", row.w_trailer));
                    sp.Parameters.Add(new Parameter("w_net", row.w_net));
                    sp.Parameters.Add(new Parameter("w_pl", row.w_pl));
                    sp.Parameters.Add(new Parameter("w_prov", row.w_prov));
                    sp.Parameters.Add(new Parameter("w_gst", row.w_gst));
                    sp.Parameters.Add(new Parameter("w_gst_credits", row.w_gst_credits));
                    sp.Parameters.Add(new Parameter("w_wht", row.w_wht));
                    sp.Parameters.Add(new Parameter("w_super", row.w_super));
                    sp.Parameters.Add(new Parameter("w_clearing", row.w_clearing));
                    sp.Parameters.Add(new Parameter("w_dep_rec", row.w_dep_rec));
                    sp.Parameters.Add(new Parameter("w_sale_gain", row.w_sale_gain));
                    sp.Parameters.Add(new Parameter("w_sale_loss", row.w_sale_loss));
                    IDbCommand cmd = sp.Command;
                    cmd.Transaction = tran;
                    cmd.Connection = tran.Connection;
                    // All calls share the transaction, so the company rows commit together.
                    SqlManager.ExecuteNonQuery(cmd);
                }
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                throw new ServiceException("Unable to update Company Code Options", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }

        /// <summary>
        /// Like the other GET calls, this passes the full argument list as DBNull, apart from the
        /// user and action.
        /// </summary>
        public ProcessingOptionsDataSet GetMatterClientProcessingOptions(string UserID)
        {
            ProcessingOptionsDataSet ds = new ProcessingOptionsDataSet();
            // Opened before the try, with no transaction used for the read.
            IDbConnection conn = SqlManager.CreateConnection(true);
            try
            {
                StoredProcStatement sp = new StoredProcStatement("srvsys_zzmmatt");
                sp.Parameters.Add(new Parameter("w_login_user", UserID));
                sp.Parameters.Add(new Parameter("w_action", "GET"));
                // Every option argument after the user and action is DBNull on GET.
                sp.Parameters.Add(new Parameter("w_matter", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_mprompt_list", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_archive", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_allow_closed", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_units", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_round", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_units_per_day", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_cost", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_disb", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_fid", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_badt", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_state", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_calc", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_show_all_activities", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_deeds", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_debtor", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_prompt_list", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_minimum_wip", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_print_trust", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_show_trust_credit", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_allow_matters", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_default_master", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_matter_estimated_fee", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_inc_nc", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_bup_filenote", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_exc_ac_deb_bal", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_check_refby", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_matter_mandatory_paralegal", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_matter_mandatory_estfees", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_matter_mandatory_quantum", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_matter_mandatory_estbilldate", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_duplicate_entity_check", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_deed_matters", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_entity_mandatory_classification", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_entity_mandatory_phone_business", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_entity_mandatory_email", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_entity_mandatory_company_no", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_entity_mandatory_wt_code", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_entity_mandatory_scale_of_charges", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_entity_mandatory_bill_type", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_entity_mandatory_gst_status", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_entity_mandatory_client_manager", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_entity_mandatory_commission_rate", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_entity_mandatory_mail_address", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_entity_mandatory_site_address", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_entity_mandatory_site_address_forC", DBNull.Value));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                var adapter = SqlManager.CreateDataAdapter(cmd);
                // Only the typed MatterClient table is filled.
                adapter.Fill(ds.MatterClient);
            }
            catch (SystemException ex)
            {
                // Writes the stack trace to the console before wrapping. This is the only read in
                // this class that does so.
                Console.WriteLine(ex.StackTrace);
                throw new ServiceException("Unable to obtain Matter Client Processing Options", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }

            return ds;
        }

        public void UpdateMatterClientProcessingOptions(string UserID, ProcessingOptionsDataSet ds)
        {
            // Opened outside the try, so a connection failure is not wrapped.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
                // Each MatterClientRow produces one UPDATE call, carrying every option column of
                // that row.
                foreach (ProcessingOptionsDataSet.MatterClientRow row in ds.MatterClient)
                {
                    StoredProcStatement sp = new StoredProcStatement("srvsys_zzmmatt");
                    sp.Parameters.Add(new Parameter("w_login_user", UserID));
                    sp.Parameters.Add(new Parameter("w_action", "UPDATE"));
                    sp.Parameters.Add(new Parameter("w_matter", row.w_matter));
                    sp.Parameters.Add(new Parameter("w_mprompt_list", row.w_mprompt_list));
                    sp.Parameters.Add(new Parameter("w_archive", row.w_archive));
                    sp.Parameters.Add(new Parameter("w_allow_closed", row.w_allow_closed));
                    sp.Parameters.Add(new Parameter("w_units", row.w_units));
                    sp.Parameters.Add(new Parameter("w_round", row.w_round));
                    sp.Parameters.Add(new Parameter("w_units_per_day", row.w_units_per_day));
                    sp.Parameters.Add(new Parameter("w_cost", row.w_cost));
                    sp.Parameters.Add(new Parameter("w_disb", row.w_disb));
                    sp.Parameters.Add(new Parameter("w_fid", row.w_fid));
                    sp.Parameters.Add(new Parameter("w_badt", row.w_badt));
                    sp.Parameters.Add(new Parameter("w_state", row.w_state));
                    sp.Parameters.Add(new Parameter("w_calc", row.w_calc));
                    sp.Parameters.Add(new Parameter("w_show_all_activities", row.w_show_all_activities));
                    sp.Parameters.Add(new Parameter("w_deeds", row.w_deeds));
                    sp.Parameters.Add(new Parameter("w_debtor", row.w_debtor));
                    sp.Parameters.Add(new Parameter("w_prompt_list", row.w_prompt_list));
                    sp.Parameters.Add(new Parameter("w_minimum_wip", row.w_minimum_wip));
                    sp.Parameters.Add(new Parameter("w_print_trust", row.w_print_trust));
                    sp.Parameters.Add(new Parameter("w_show_trust_credit", row.w_show_trust_credit));
                    sp.Parameters.Add(new Parameter("w_allow_matters", row.w_allow_matters));
                    sp.Parameters.Add(new Parameter("w_default_master", row.w_default_master));
                    sp.Parameters.Add(new Parameter("w_matter_estimated_fee", row.w_matter_estimated_fee));
                    sp.Parameters.Add(new Parameter("w_inc_nc", row.w_inc_nc));
                    sp.Parameters.Add(new Parameter("w_bup_filenote", row.w_bup_filenote));
                    sp.Parameters.Add(new Parameter("w_exc_ac_deb_bal", row.w_exc_ac_deb_bal));
                    sp.Parameters.Add(new Parameter("w_check_refby", row.w_check_refby));
                    sp.Parameters.Add(new Parameter("w_matter_mandatory_paralegal", row.w_matter_mandatory_paralegal));
                    sp.Parameters.Add(new Parameter("w_matter_mandatory_estfees", row.w_matter_mandatory_estfees));
                    sp.Parameters.Add(new Parameter("w_matter_mandatory_quantum", row.w_matter_mandatory_quantum));
                    sp.Parameters.Add(new Parameter("w_matter_mandatory_estbilldate",
                        row.w_matter_mandatory_estbilldate));
                    sp.Parameters.Add(new Parameter("w_duplicate_entity_check", row.w_duplicate_entity_check));
                    sp.Parameters.Add(new Parameter("w_deed_matters", row.w_deed_matters));
                    sp.Parameters.Add(new Parameter("w_entity_mandatory_classification",
                        row.w_entity_mandatory_classification));
                    sp.Parameters.Add(new Parameter("w_entity_mandatory_phone_business",
                        row.w_entity_mandatory_phone_business));
                    sp.Parameters.Add(new Parameter("w_entity_mandatory_email", row.w_entity_mandatory_email));
                    sp.Parameters.Add(new Parameter("w_entity_mandatory_company_no", row.w_entity_mandatory_company_no));
                    sp.Parameters.Add(new Parameter("w_entity_mandatory_wt_code", row.w_entity_mandatory_wt_code));
                    sp.Parameters.Add(new Parameter("w_entity_mandatory_scale_of_charges",
                        row.w_entity_mandatory_scale_of_charges));
                    sp.Parameters.Add(new Parameter("w_entity_mandatory_bill_type", row.w_entity_mandatory_bill_type));
                    sp.Parameters.Add(new Parameter("w_entity_mandatory_gst_status", row.w_entity_mandatory_gst_status));
                    sp.Parameters.Add(new Parameter("w_entity_mandatory_client_manager",
                        row.w_entity_mandatory_client_manager));
                    sp.Parameters.Add(new Parameter("w_entity_mandatory_commission_rate",
                        row.w_entity_mandatory_commission_rate));
                    sp.Parameters.Add(new Parameter("w_entity_mandatory_mail_address",
                        row.w_entity_mandatory_mail_address));
                    sp.Parameters.Add(new Parameter("w_entity_mandatory_site_address",
                        row.w_entity_mandatory_site_address));
                    sp.Parameters.Add(new Parameter("w_entity_mandatory_site_address_forC",
                        row.w_entity_mandatory_site_address_forC));
                    IDbCommand cmd = sp.Command;
                    cmd.Transaction = tran;
                    cmd.Connection = tran.Connection;
                    // A failing row stops the loop, and the catch rolls back the rows already
                    // sent.
                    SqlManager.ExecuteNonQuery(cmd);
                }
                // All rows commit together.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                throw new ServiceException("Unable to update Matter Client Processing Options", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }

        public ProcessingOptionsDataSet GetMISCProcessingOptions(string UserID)
        {
            ProcessingOptionsDataSet ds = new ProcessingOptionsDataSet();
            // Opened before the try, with no transaction used for the read.
            IDbConnection conn = SqlManager.CreateConnection(true);
            try
            {
                StoredProcStatement sp = new StoredProcStatement("srvsys_zzmmisc");
                sp.Parameters.Add(new Parameter("w_login_user", UserID));
                sp.Parameters.Add(new Parameter("w_action", "GET"));
                // Seven option arguments follow the user and action, all DBNull on GET.
                sp.Parameters.Add(new Parameter("w_office", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_max", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_sec_levels", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_tapi_device", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_tapi_pre_ph_no", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_tapi_post_ph_no", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_background", DBNull.Value));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                var adapter = SqlManager.CreateDataAdapter(cmd);
                // Only the typed Misc table is filled.
                adapter.Fill(ds.Misc);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to obtain MISC Processing Options", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }

            return ds;
        }

        public void UpdateMISCProcessingOptions(string UserID, ProcessingOptionsDataSet ds)
        {
            // Opened outside the try, so a connection failure is not wrapped.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
                // Each MiscRow produces one UPDATE call with its seven option values.
                foreach (ProcessingOptionsDataSet.MiscRow row in ds.Misc)
                {
                    StoredProcStatement sp = new StoredProcStatement("srvsys_zzmmisc");
                    sp.Parameters.Add(new Parameter("w_login_user", UserID));
                    sp.Parameters.Add(new Parameter("w_action", "UPDATE"));
                    sp.Parameters.Add(new Parameter("w_office", row.w_office));
                    sp.Parameters.Add(new Parameter("w_max", row.w_max));
                    sp.Parameters.Add(new Parameter("w_sec_levels", row.w_sec_levels));
                    sp.Parameters.Add(new Parameter("w_tapi_device", row.w_tapi_device));
                    sp.Parameters.Add(new Parameter("w_tapi_pre_ph_no", row.w_tapi_pre_ph_no));
                    sp.Parameters.Add(new Parameter("w_tapi_post_ph_no", row.w_tapi_post_ph_no));
                    sp.Parameters.Add(new Parameter("w_background", row.w_background));
                    IDbCommand cmd = sp.Command;
                    cmd.Transaction = tran;
                    cmd.Connection = tran.Connection;
                    SqlManager.ExecuteNonQuery(cmd);
                }
                // All rows commit together.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                throw new ServiceException("Unable to update WP Processing Options", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }

        /// <summary>
        /// The login user is DBNull on GET. Only the office code selects the row.
        /// </summary>
        public OfficeParametersDataSet GetOfficeParameters(string office)
        {
            OfficeParametersDataSet ds = new OfficeParametersDataSet();
            // Opened before the try, with no transaction used for the read.
            IDbConnection conn = SqlManager.CreateConnection(true);
            try
            {
                StoredProcStatement sp = new StoredProcStatement("srvsys_zzmof");
                // DBNull is sent for the user on GET, so the result depends only on the office
                // argument.
                sp.Parameters.Add(new Parameter("w_login_user", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_action", "GET"));
                sp.Parameters.Add(new Parameter("w_validate", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_office", office));
                sp.Parameters.Add(new Parameter("w_name", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_bi_ad", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_bi_aw", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_bi_bd", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_bi_bf", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_bi_dc", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_bi_wd", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_bi_wi", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_bi_dr", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_bi_rec", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_bi_rch", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_db_ad", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_db_ai", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_db_af", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_db_bd", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_db_bf", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_db_bi", DBNull.Value));
                sp.Parameters.Add(new Parameter("w_super_acct", DBNull.Value));
                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;
                var adapter = SqlManager.CreateDataAdapter(cmd);
                // Only the typed OfficeParameters table is filled.
                adapter.Fill(ds.OfficeParameters);
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to obtain Office Parameter Options", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }

            return ds;
        }

        public void UpdateOfficeOptions(string UserID, string office, OfficeParametersDataSet ds)
        {
            // Opened outside the try, so a connection failure is not wrapped.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();
                foreach (OfficeParametersDataSet.OfficeParametersRow row in ds.OfficeParameters)
                {
                    StoredProcStatement sp = new StoredProcStatement("srvsys_zzmof");
                    sp.Parameters.Add(new Parameter("w_login_user", UserID));
                    sp.Parameters.Add(new Parameter("w_action", "UPDATE"));
                    // Validation is always on for saves, while GET sends DBNull.
                    sp.Parameters.Add(new Parameter("w_validate", "Y"));
                    // Every row is saved under the office argument, not under any office value on
                    // the row.
                    sp.Parameters.Add(new Parameter("w_office", office));
                    sp.Parameters.Add(new Parameter("w_name", row.w_name));
                    sp.Parameters.Add(new Parameter("w_bi_ad", row.w_bi_ad));
                    sp.Parameters.Add(new Parameter("w_bi_aw", row.w_bi_aw));
                    sp.Parameters.Add(new Parameter("w_bi_bd", row.w_bi_bd));
                    sp.Parameters.Add(new Parameter("w_bi_bf", row.w_bi_bf));
                    sp.Parameters.Add(new Parameter("w_bi_dc", row.w_bi_dc));
                    sp.Parameters.Add(new Parameter("w_bi_wd", row.w_bi_wd));
                    sp.Parameters.Add(new Parameter("w_bi_wi", row.w_bi_wi));
                    sp.Parameters.Add(new Parameter("w_bi_dr", row.w_bi_dr));
                    sp.Parameters.Add(new Parameter("w_bi_rec", row.w_bi_rec));
                    sp.Parameters.Add(new Parameter("w_bi_rch", row.w_bi_rch));
                    sp.Parameters.Add(new Parameter("w_db_ad", row.w_db_ad));
                    sp.Parameters.Add(new Parameter("w_db_af", row.w_db_af));
                    sp.Parameters.Add(new Parameter("w_db_ai", row.w_db_ai));
                    sp.Parameters.Add(new Parameter("w_db_bd", row.w_db_bd));
                    sp.Parameters.Add(new Parameter("w_db_bf", row.w_db_bf));
                    sp.Parameters.Add(new Parameter("w_db_bi", row.w_db_bi));
                    sp.Parameters.Add(new Parameter("w_super_acct", row.w_super_acct));
                    IDbCommand cmd = sp.Command;
                    cmd.Transaction = tran;
                    cmd.Connection = tran.Connection;
                    // Every row runs through SqlManager on the shared transaction.
                    SqlManager.ExecuteNonQuery(cmd);
                }
                tran.Commit();
            }
            catch (SystemException ex)
            {
                if (tran != null && tran != null)
                {
                    // This rollback has no try of its own. If it throws, that exception leaves the
                    // method in place of the wrapped ServiceException.
                    tran.Rollback();
                }
                // The wrapped exception carries the original error as its inner exception.
                throw new ServiceException("Unable to update Work Unit Parameters", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }

        /// <summary>
        /// Saves the template rows and then deletes the listed ones in one transaction, so both
        /// succeed or neither does.
        /// </summary>
        public void UpdateResourceBillingTemplate(ParametersDataSet billingTemplateDS, DeleteDataSet deleteDS)
        {
            // Opened outside the try, so a connection failure is not wrapped.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();

                // Saves run before deletes. Only the Added and Modified template rows are written.
                UpdateParameters(billingTemplateDS, tran);
                // Each row of deleteDS becomes one gsp_sys_par_Delete call on the same
                // transaction.
                DeleteParameter(deleteDS, tran);

                // A single commit makes the saves and deletes land together.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                if (tran != null && tran != null)
                {
                    // As in UpdateOfficeOptions, this rollback has no try of its own, so a
                    // rollback failure replaces the wrapped exception.
                    tran.Rollback();
                }
                throw new ServiceException("Unable to update Resource Billing Template Parameters", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }

        /// <summary>
        /// Builds the folio configuration from four type 00 records. A missing record falls back to
        /// a default instead of failing.
        /// </summary>
        public FolioConfig GetFolioParameters()
        {
            // The list fixes the four codes and the order in which they are looked up.
            List<string> recordTypes = new List<string>() { "FOLIO_ATT", "CABFILNM", "FOLFILNM", "BOOKMKNM" };
            FolioConfig templateData = new FolioConfig();

            foreach (var parcode in recordTypes)
            {
                string parFlag = "";
                // Default template used for any record that does not exist.
                string parDetails1 = "[file_ind][file_no_8]F[folio_no_8]";
                // Each code is a separate exact lookup on its own connection, so building the
                // configuration takes four reads.
                var data = SearchByParTypeAndCode("00", parcode, true);
                // Example: if FOLIO_ATT is missing and CABFILNM exists, the naming method is "S"
                // with the default template, and the cabinet template is the stored par_details_1.
                if (data.Parameters.Count == 0)
                {
                    // Only FOLIO_ATT defaults to flag "S". The other three records default to an
                    // empty flag, and it is unused for them.
                    parFlag = parcode == "FOLIO_ATT" ? "S" : "";
                }
                else
                {
                    // An existing record's flag and details are used as stored.
                    parFlag = data.Parameters[0].Par_Flag;
                    // A stored record's details are used even when empty. The default template
                    // applies only when the record is absent.
                    parDetails1 = data.Parameters[0].par_details_1;
                }

                switch (parcode)
                {
                    case "FOLIO_ATT":
                        // Only FOLIO_ATT supplies the naming method. The other codes use just
                        // their details.
                        templateData.FolioNamingMethod = parFlag;
                        templateData.FolioAttachmentTemplate = parDetails1;
                        break;
                    case "CABFILNM":
                        templateData.CabinetExportTemplate = parDetails1;
                        break;
                    case "FOLFILNM":
                        templateData.FolioExportTemplate = parDetails1;
                        break;
                    case "BOOKMKNM":
                        templateData.BookmarkTemplate = parDetails1;
                        break;
                }
            }

            // Each of the four template properties is always set, from the stored record or from
            // the default.
            return templateData;
        }

        /// <summary>
        /// Each of the four records is saved in its own transaction. A failure part way through
        /// leaves the earlier records saved.
        /// </summary>
        public void UpdateFolioParameters(FolioConfig templateData)
        {
            // Pairs each code with the description that is used only when a missing record is
            // created.
            Dictionary<string, string> recordTypes = new Dictionary<string, string>();
            recordTypes.Add("FOLIO_ATT", "Folio Attachment Options");
            recordTypes.Add("CABFILNM", "Cabinet Export Template");
            recordTypes.Add("FOLFILNM", "Folio Export Template");
            recordTypes.Add("BOOKMKNM", "Bookmark Template");

            foreach (KeyValuePair<string, string> record in recordTypes)
            {
                string parFlag = "";
                string parDetails1 = "";

                // Looked up by exact code under type 00.
                ParametersDataSet ds = SearchByParTypeAndCode("00", record.Key, true);
                if (ds.Parameters.Count == 0)
                {
                    // A missing record is created with defaults and the description from the
                    // dictionary, so the save below inserts it.
                    ds = GetNewParameterRecord();
                    ds.Parameters[0].Par_Type = "00";
                    ds.Parameters[0].Par_Code = record.Key;
                    ds.Parameters[0].Par_Descript = record.Value;
                }

                switch (record.Key)
                {
                    case "FOLIO_ATT":
                        parFlag = templateData.FolioNamingMethod;
                        parDetails1 = templateData.FolioAttachmentTemplate;
                        break;
                    case "CABFILNM":
                        parDetails1 = templateData.CabinetExportTemplate;
                        break;
                    case "FOLFILNM":
                        parDetails1 = templateData.FolioExportTemplate;
                        break;
                    case "BOOKMKNM":
                        parDetails1 = templateData.BookmarkTemplate;
                        break;
                }

                // The user comes from templateData and is stamped on the row, which
                // UpdateParameters sends as p_par_act_usr.
                ds.Parameters[0].par_act_usr = templateData.UserId;
                // Records other than FOLIO_ATT are saved with an empty flag.
                ds.Parameters[0].Par_Flag = parFlag;
                // Only the flag, details and user are written from templateData. Other columns
                // keep their stored or default values.
                ds.Parameters[0].par_details_1 = parDetails1;
                // Calls the public overload, so each record gets its own connection and
                // transaction through the injected manager. An existing row is sent only if it is
                // Added or Modified, because Unchanged rows are skipped.
                UpdateParameters(ds);
            }
        }

        #region DOCX

        public void ClearOrphanDocxIntegrityItems()
        {
            // Opened outside the try, so a connection failure is not wrapped.
            IDbConnection conn = SqlManager.CreateConnection(true);
            IDbTransaction tran = null;
            try
            {
                tran = conn.BeginTransaction();

                // Takes no arguments. The procedure decides which items count as orphaned.
                StoredProcStatement sp = new StoredProcStatement("usp_sys_par_ClearOrphanDocxIntegrityItems");
                IDbCommand cmd = sp.Command;
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;
                SqlManager.ExecuteNonQuery(cmd);
                // Commits the single call on its own transaction.
                tran.Commit();
            }
            catch (SystemException ex)
            {
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                }
                throw new ServiceException("Clear orphan docx integrity items error", ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(conn);
            }
        }
       
        #endregion

        /// <summary>
        /// Expense lookups return par_details7, and any other lookup returns Par_Acct1, both from
        /// the first GS row for the company. When no GS row exists the result is an empty string.
        /// </summary>
        public string GetGstAccountForCompany(bool isExpense, string companyCode)
        {
            // An exact lookup on companyCode under type GS. With several matches, only the first
            // row in the procedure's order is used.
            var gstAccounts = GetGstAccountsForCompany(companyCode);
            if (gstAccounts.Parameters.Count != 0)
            {
                if (isExpense)
                {
                    // The expense account is kept in par_details7, and the other account in
                    // Par_Acct1.
                    return gstAccounts.Parameters[0].par_details7;
                }
                else
                {
                    return gstAccounts.Parameters[0].Par_Acct1;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Exact code match under type GS, run on its own connection with no transaction.
        /// </summary>
        public ParametersDataSet GetGstAccountsForCompany(string companyCode)
        {
            // Exact code match under type GS.
            return SearchByParTypeAndCode("GS", companyCode);
        }

        /// <summary>
        /// Delegates to the static ExtensibleParameter.FromDatabase for the requested type. This
        /// class adds no connection or transaction handling of its own.
        /// </summary>
        public T GetExtensibleParameter<T>(string userId) where T : ExtensibleParameter
        {
            return ExtensibleParameter.FromDatabase<T>(userId);
        }

        /// <summary>
        /// Saves through the parameter object itself, so no connection or transaction from this
        /// class is involved.
        /// </summary>
        public void SaveExtensibleParameter<T>(string userId, T extensibleParameter) where T : ExtensibleParameter
        {
            extensibleParameter.Save(userId);
        }
        #endregion
    }
}
