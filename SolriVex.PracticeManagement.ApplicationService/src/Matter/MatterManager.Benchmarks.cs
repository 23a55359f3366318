/*
 * Reads, saves and deletes benchmark headers and details, loads benchmark performance figures,
 * fetches label and matter-closed report rows, and builds and runs a matter search filtered by
 * work attributes. The reads open a connection through SqlManager, run a named stored procedure,
 * fill a typed or untyped data set through a data adapter, wrap SystemException failures in
 * ServiceException and close the connection in a finally block. The writes make one stored
 * procedure call per row inside a single transaction, which is committed after the last row and
 * rolled back on failure. The attribute search is the one path that runs generated SQL text.
 * GenerateSqlSearchByWorkAttributes assembles that text from a fixed column list, fragments
 * produced by TaskManagementManager, and file-state and security filters.
 */
using System;
using System.Data;
using System.Data.Common;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using System.Xml.Linq;
using SolriVex.PracticeManagement.ApplicationService.TaskManagement;
using static SolriVex.PracticeManagement.ApplicationService.TaskManagement.TaskManagementManager;


namespace SolriVex.PracticeManagement.ApplicationService.Matter
{
    public partial class MatterManager : MarshalByRefObject
    {
        /// <summary>
        /// Search for a Benchmark
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public BenchmarksDataSet GetBenchmarkDetail(int id)
        {
            // The connection is created before the try block, so a failure to create it reaches
            // the caller unwrapped rather than as a ServiceException.
            IDbConnection conn = SqlManager.CreateConnection(true);
            BenchmarksDataSet ds = new BenchmarksDataSet();

            try
            {
                // Get the details
                StoredProcStatement s = new StoredProcStatement("usp_ma_bd_GetBenchmarkDetail");
                // Looks detail rows up by numeric id; GetBenchmarkDetails does the same by code,
                // and both fill the same table so callers read the results identically.
                s.Parameters.Add(new Parameter("p_bd_id", id));
                IDbCommand c = s.Command;
                c.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(c);

                // With no matching rows, the returned data set holds an empty Bench_Mark_Detail
                // table rather than null.
                da.Fill(ds.Bench_Mark_Detail);

            }
            catch (SystemException e)
            {
                // Only SystemException-derived failures are wrapped, which includes ADO.NET
                // database errors; the original stays as the inner exception.
                throw new ServiceException("Get Benchmark Detail error", e);
            }
            finally
            {
                if (conn != null)
                {
                    // Runs whether the fill succeeded or threw, so the connection is released
                    // before the data set is returned or the ServiceException escapes.
                    conn.Close();
                }
            }

            return ds;
        }

        /// <summary>
        /// Search for a Benchmark Details
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public BenchmarksDataSet GetBenchmarkDetails(string code)
        {
            // Same flow as GetBenchmarkDetail, but the procedure selects detail rows by a
            // benchmark code string.
            IDbConnection conn = SqlManager.CreateConnection(true);
            BenchmarksDataSet ds = new BenchmarksDataSet();

            try
            {
                // Get the details
                StoredProcStatement s = new StoredProcStatement("usp_ma_bd_GetBenchmarkDetails");
                s.Parameters.Add(new Parameter("p_bd_code", code));
                IDbCommand c = s.Command;
                c.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(c);

                // Rows land in Bench_Mark_Detail, the same table GetBenchmarkDetail and
                // UpdateBenchmarkDetails work with.
                da.Fill(ds.Bench_Mark_Detail);

            }
            catch (SystemException e)
            {
                throw new ServiceException("Benchmark details search error", e);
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
        /// Delete a Benchmark and associated Benchmark Details
        /// </summary>
        /// <param name="dds"></param>
        public void DeleteBenchmarks(DeleteDataSet dds)
        {
            // Both start as null and are assigned inside try, so that the catch and finally blocks
            // can still be reached when creating either one fails.
            IDbConnection connection = null;
            IDbTransaction transaction = null;

            try
            {
                // Get the connection
                connection = SolriVex.Sql.SqlManager.CreateConnection(true);

                // Create a transaction
                transaction = connection.BeginTransaction();

                // Loop through and delete each row
                foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
                {
                    // Use the delete action
                    StoredProcStatement checkStatement = new StoredProcStatement("gsp_ma_bh_Delete");
                    // Each Delete row becomes one gsp_ma_bh_Delete call carrying the row's act
                    // date, act user and id; three rows give three calls on the same connection
                    // and transaction, and an empty table commits an empty transaction.
                    checkStatement.Parameters.Add(new Parameter("p_action", "Delete"));
                    checkStatement.Parameters.Add(new Parameter("p_bh_act_date", row.act_date));
                    checkStatement.Parameters.Add(new Parameter("p_bh_act_user", row.act_user));
                    checkStatement.Parameters.Add(new Parameter("p_bh_id", row.id));

                    IDbCommand checkCommand = checkStatement.Command;
                    checkCommand.Connection = connection;
                    // Enlisting the command ties this row's delete to the single commit or
                    // rollback for the whole batch.
                    checkCommand.Transaction = transaction;
                    // The affected-row count is not checked, so a call that removes nothing does
                    // not stop the loop; only an exception does.
                    SolriVex.Sql.SqlManager.ExecuteNonQuery(checkCommand);
                }

                // Commit the transaction
                transaction.Commit();
            }
            catch (System.Exception e)
            {
                try
                {
                    // Undoes every delete issued before the failing row, keeping the batch
                    // all-or-nothing; errors from Rollback are swallowed, including the one raised
                    // when transaction is still null because the connection never opened, so the
                    // original failure is what gets reported.
                    transaction.Rollback();
                }
                catch
                {
                }

                // Any Exception is caught here, while the update methods catch only
                // SystemException.
                throw new ServiceException("Unable to delete benchmark", e);
            }
            finally
            {
                if (connection != null)
                {
                    // Close runs only for an Open connection; a connection in any other state is
                    // left as it is.
                    if (connection.State.Equals(ConnectionState.Open))
                    {
                        connection.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Delete a Benchmark Detail
        /// </summary>
        /// <param name="dds"></param>
        public void DeleteBenchmarkDetails(DeleteDataSet dds)
        {
            // Mirrors DeleteBenchmarks for detail rows: the same Delete table goes to
            // gsp_ma_bd_Delete with bd-prefixed parameter names, all in one transaction.
            IDbConnection connection = null;
            IDbTransaction transaction = null;

            try
            {
                // Get the connection
                connection = SolriVex.Sql.SqlManager.CreateConnection(true);

                // Create a transaction
                transaction = connection.BeginTransaction();

                // Loop through and delete each row
                foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
                {
                    // Use the delete action
                    StoredProcStatement checkStatement = new StoredProcStatement("gsp_ma_bd_Delete");
                    // The generic act_date, act_user and id columns let one DeleteDataSet layout
                    // serve header and detail deletes; only the procedure and the parameter prefix
                    // differ.
                    checkStatement.Parameters.Add(new Parameter("p_action", "Delete"));
                    checkStatement.Parameters.Add(new Parameter("p_bd_act_date", row.act_date));
                    checkStatement.Parameters.Add(new Parameter("p_bd_act_user", row.act_user));
                    checkStatement.Parameters.Add(new Parameter("p_bd_id", row.id));

                    IDbCommand checkCommand = checkStatement.Command;
                    checkCommand.Connection = connection;
                    checkCommand.Transaction = transaction;
                    // A failure on any row jumps to the catch before Commit, so no earlier detail
                    // delete is kept.
                    SolriVex.Sql.SqlManager.ExecuteNonQuery(checkCommand);
                }

                // Commit the transaction
                transaction.Commit();
            }
            catch (System.Exception e)
            {
                try
                {
                    // Rollback errors are ignored so that the ServiceException below carries the
                    // original cause.
                    transaction.Rollback();
                }
                catch
                {
                }

                throw new ServiceException("Unable to delete benchmark details", e);
            }
            finally
            {
                if (connection != null)
                {
                    // Close runs only for an Open connection, as in DeleteBenchmarks.
                    if (connection.State.Equals(ConnectionState.Open))
                    {
                        connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Update changes to the benchmark data set
        /// </summary>
        /// <param name="ds"></param>
        public void UpdateBenchmarks(BenchmarksDataSet ds)
        {
            // Both start as null so the catch and finally blocks can run even when connecting or
            // starting the transaction fails.
            IDbConnection connection = null;
            IDbTransaction transaction = null;

            try
            {
                // Get the connection
                connection = SqlManager.CreateConnection(true);

                // Create a transaction
                transaction = connection.BeginTransaction();

                // Loop through and update each row
                foreach (BenchmarksDataSet.Bench_Mark_HeaderRow row in ds.Bench_Mark_Header.Rows)
                {
                    // A new statement is built for each row, so no parameters carry over from the
                    // previous row.
                    StoredProcStatement checkStatement = new StoredProcStatement("gsp_ma_bh_Update");

                    // Check if benchmark header has been added
                    if (row.RowState.Equals(DataRowState.Added))
                    {
                        // Rows created since the data set last accepted changes have RowState
                        // Added and are sent with action Add.
                        checkStatement.Parameters.Add(new Parameter("p_action", "Add"));
                    }
                    else
                    {
                        // Every other row, Unchanged ones included, is sent with action Modify, so
                        // the whole Bench_Mark_Header table is written back, not only edited rows.
                        checkStatement.Parameters.Add(new Parameter("p_action", "Modify"));
                    }
                    // bh_id is sent for Add rows as well, with whatever value the new row holds.
                    checkStatement.Parameters.Add(new Parameter("p_bh_id", row.bh_id));
                    checkStatement.Parameters.Add(new Parameter("p_bh_code", row.bh_code));
                    checkStatement.Parameters.Add(new Parameter("p_bh_work_type", row.bh_work_type));
                    checkStatement.Parameters.Add(new Parameter("p_bh_status", row.bh_status));
                    checkStatement.Parameters.Add(new Parameter("p_bh_description", row.bh_description));
                    checkStatement.Parameters.Add(new Parameter("p_bh_measure_group", row.bh_measure_group));
                    checkStatement.Parameters.Add(new Parameter("p_bh_act_date", row.bh_act_date));
                    checkStatement.Parameters.Add(new Parameter("p_bh_act_user", row.bh_act_user));
                    checkStatement.Parameters.Add(new Parameter("p_bh_days", row.bh_days));
                    checkStatement.Parameters.Add(new Parameter("p_bh_size", row.bh_size));

                    IDbCommand checkCommand = checkStatement.Command;
                    checkCommand.Connection = connection;
                    checkCommand.Transaction = transaction;
                    // All header rows share one transaction, so a failure on row three leaves rows
                    // one and two uncommitted and they are rolled back below.
                    SqlManager.ExecuteNonQuery(checkCommand);
                }

                // Commit the transaction
                transaction.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    // Rollback errors are swallowed so the original exception is what the caller
                    // sees.
                    transaction.Rollback();
                }
                catch
                {
                }

                throw new ServiceException("Unable to update benchmark", e);
            }
            finally
            {
                if (connection != null)
                {
                    // Close runs regardless of connection state, unlike the delete methods, which
                    // check for Open first.
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Update changes to the benchmark details data set
        /// </summary>
        /// <param name="ds"></param>
        public void UpdateBenchmarkDetails(BenchmarksDataSet ds)
        {
            IDbConnection connection = null;
            IDbTransaction transaction = null;

            try
            {
                // Get the connection
                connection = SqlManager.CreateConnection(true);

                // Create a transaction
                transaction = connection.BeginTransaction();

                // Loop through and update each row
                foreach (BenchmarksDataSet.Bench_Mark_DetailRow row in ds.Bench_Mark_Detail.Rows)
                {
                    // Same Add/Modify scheme as UpdateBenchmarks, applied to every
                    // Bench_Mark_Detail row through gsp_ma_bd_Update.
                    StoredProcStatement checkStatement = new StoredProcStatement("gsp_ma_bd_Update");

                    if (row.RowState.Equals(DataRowState.Added))
                    {
                        // An Added detail row is sent as Add; any other state, Unchanged included,
                        // falls to Modify below.
                        checkStatement.Parameters.Add(new Parameter("p_action", "Add"));
                    }
                    else
                    {
                        checkStatement.Parameters.Add(new Parameter("p_action", "Modify"));
                    }
                    // The detail's code, template type, event, sequence, day count, work value and
                    // disbursement are sent as they sit in the row, with no checks made here.
                    checkStatement.Parameters.Add(new Parameter("p_bd_id", row.bd_id));
                    checkStatement.Parameters.Add(new Parameter("p_bd_code", row.bd_code));
                    checkStatement.Parameters.Add(new Parameter("p_bd_template_type", row.bd_template_type));
                    checkStatement.Parameters.Add(new Parameter("p_bd_event", row.bd_event));
                    checkStatement.Parameters.Add(new Parameter("p_bd_event_seq", row.bd_event_seq));
                    checkStatement.Parameters.Add(new Parameter("p_bd_no_days", row.bd_no_days));
                    checkStatement.Parameters.Add(new Parameter("p_bd_work_value", row.bd_work_value));
                    checkStatement.Parameters.Add(new Parameter("p_bd_disbursement", row.bd_disbursement));
                    checkStatement.Parameters.Add(new Parameter("p_bd_act_date", row.bd_act_date));
                    checkStatement.Parameters.Add(new Parameter("p_bd_act_user", row.bd_act_user));

                    IDbCommand checkCommand = checkStatement.Command;
                    checkCommand.Connection = connection;
                    checkCommand.Transaction = transaction;
                    // Every detail row runs in the same transaction, so the details are saved
                    // together or not at all.
                    SqlManager.ExecuteNonQuery(checkCommand);
                }

                // Commit the transaction
                transaction.Commit();
            }
            catch (SystemException e)
            {
                try
                {
                    // Errors from Rollback itself are discarded so the ServiceException wraps the
                    // first failure.
                    transaction.Rollback();
                }
                catch
                {
                }

                throw new ServiceException("Unable to update benchmark details", e);
            }
            finally
            {
                if (connection != null)
                {
                    // The connection is closed unconditionally after commit or rollback.
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Load Benchmark Performance data
        /// </summary>
        /// <param name="matter"></param>
        /// <param name="matterSubStatus"></param>
        /// <param name="matterStatus"></param>
        /// <param name="allEvents"></param>
        /// <param name="exceptionOnly"></param>
        /// <param name="exceptionPercentage"></param>
        /// <param name="productionTolerance"></param>
        /// <param name="missingEvent"></param>
        /// <param name="outOfSequenceEvent"></param>
        /// <param name="noBenchMarkDetailsExist"></param>
        /// <param name="lastEventNotActioned"></param>
        /// <param name="benchmarkCode"></param>
        /// <param name="benchmarkDescription"></param>
        /// <param name="measureGroup"></param>
        /// <param name="benchmarkDuration"></param>
        /// <param name="benchmarkSize"></param>
        /// <returns></returns>
        public BenchmarksDataSet GetMatterBenchmarkPerformance(int matter, string matterSubStatus, string matterStatus
                , bool allEvents, bool exceptionOnly, decimal exceptionPercentage, decimal productionTolerance
                , out string missingEvent, out string outOfSequenceEvent, out string noBenchMarkDetailsExist, out string lastEventNotActioned
                , out string benchmarkCode, out string benchmarkDescription, out string measureGroup, out int benchmarkDuration, out string benchmarkSize)
        {
            // Opened before the try, so connection failures escape unwrapped, as in the other
            // benchmark reads.
            IDbConnection conn = SqlManager.CreateConnection(true);
            BenchmarksDataSet ds = new BenchmarksDataSet();

            try
            {
                // Each out parameter gets a default first so that all are definitely assigned;
                // benchmarkDuration keeps its 0 if the later parse fails.
                missingEvent = "";
                outOfSequenceEvent = "";
                noBenchMarkDetailsExist = "";
                lastEventNotActioned = "";
                benchmarkCode = "";
                benchmarkDescription = "";
                measureGroup = "";
                benchmarkDuration = 0;
                benchmarkSize = "";

                StoredProcStatement s = new StoredProcStatement("srvcm_cmbmpf");
                s.Parameters.Add(new Parameter("p_matter_no", matter));
                s.Parameters.Add(new Parameter("p_status", matterSubStatus));
                s.Parameters.Add(new Parameter("p_open", matterStatus));
                // The booleans become one-letter codes: exceptionOnly true sends Y and false sends
                // N; allEvents true sends A for p_data and false sends C.
                s.Parameters.Add(new Parameter("p_exception", exceptionOnly ? "Y" : "N"));
                s.Parameters.Add(new Parameter("p_exception_pc", exceptionPercentage));
                s.Parameters.Add(new Parameter("p_data", allEvents ? "A" : "C"));
                s.Parameters.Add(new Parameter("p_production_tolerance", productionTolerance));
                // Output parameters follow the inputs, each starting empty with
                // ParameterDirection.Output, and the procedure sets their values during the fill.
                s.Parameters.Add(new Parameter("w_missing_error", "", System.Data.ParameterDirection.Output, 9));
                s.Parameters.Add(new Parameter("w_seq_error", "", System.Data.ParameterDirection.Output, 9));
                s.Parameters.Add(new Parameter("w_bm_error", "", System.Data.ParameterDirection.Output, 1));
                s.Parameters.Add(new Parameter("w_finish_error", "", System.Data.ParameterDirection.Output, 1));
                s.Parameters.Add(new Parameter("bh_code", "", System.Data.ParameterDirection.Output, 4));
                s.Parameters.Add(new Parameter("bh_description", "", System.Data.ParameterDirection.Output, 50));
                s.Parameters.Add(new Parameter("bh_measure_group", "", System.Data.ParameterDirection.Output, 1));
                // bh_days is given DbType.Int32 where the other outputs are given a number, which
                // matches its later parse into an int.
                s.Parameters.Add(new Parameter("bh_days", "", System.Data.ParameterDirection.Output, DbType.Int32));
                s.Parameters.Add(new Parameter("bh_size", "", System.Data.ParameterDirection.Output, 4));

                IDbCommand c = s.Command;
                c.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(c);
                // Output values are read only after Fill, because a command's output parameters
                // are set once it has run and its result set has been consumed.
                da.Fill(ds.Bench_Mark_Performance);

                // The lookups use an @ prefix that the names given to the statement do not carry,
                // so these keys must match the names on the built command or the indexer finds
                // nothing.
                IDataParameter dp = (IDataParameter)c.Parameters["@w_missing_error"];
                // ToString on a database null (DBNull) gives an empty string, so an unset output
                // arrives as "" rather than null.
                missingEvent = dp.Value.ToString();

                dp = (IDataParameter)c.Parameters["@w_seq_error"];
                outOfSequenceEvent = dp.Value.ToString();

                dp = (IDataParameter)c.Parameters["@w_bm_error"];
                noBenchMarkDetailsExist = dp.Value.ToString();

                dp = (IDataParameter)c.Parameters["@w_finish_error"];
                lastEventNotActioned = dp.Value.ToString();

                dp = (IDataParameter)c.Parameters["@bh_code"];
                benchmarkCode = dp.Value.ToString();

                dp = (IDataParameter)c.Parameters["@bh_description"];
                benchmarkDescription = dp.Value.ToString();

                dp = (IDataParameter)c.Parameters["@bh_measure_group"];
                measureGroup = dp.Value.ToString();

                dp = (IDataParameter)c.Parameters["@bh_days"];
                try
                {
                    // Parse failures are swallowed: "15" gives 15, while "" from a null or any
                    // non-integer text leaves benchmarkDuration at 0.
                    benchmarkDuration = int.Parse(dp.Value.ToString());
                }
                catch
                {
                }

                dp = (IDataParameter)c.Parameters["@bh_size"];
                benchmarkSize = dp.Value.ToString();

            }
            catch (SystemException e)
            {
                // Failures in the fill or the output reads are wrapped, and the out values set so
                // far do not reach the caller because the method throws.
                throw new ServiceException("Matter benchmark performance search error", e);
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
        /// Load Benchmark Performance data
        /// </summary>
        /// <param name="workUnitFrom"></param>
        /// <param name="workUnitTo"></param>
        /// <param name="matterSubStatus"></param>
        /// <param name="matterStatus"></param>
        /// <param name="fromDate"></param>
        /// <param name="exceptionOnly"></param>
        /// <param name="exceptionPercentage"></param>
        /// <param name="productionTolerance"></param>
        /// <returns></returns>
        public DataSet GetBenchmarkPerformance(string workUnitFrom, string workUnitTo, string matterSubStatus, string matterStatus, DateTime fromDate
                , bool exceptionOnly, decimal exceptionPercentage, decimal productionTolerance)
        {
            // Unlike the single-matter version, this uses no output parameters and fills an
            // untyped DataSet, so each result set becomes its own table, named Table, Table1 and
            // so on by the adapter.
            IDbConnection conn = SqlManager.CreateConnection(true);
            DataSet dataSet = new DataSet();

            try
            {
                StoredProcStatement s = new StoredProcStatement("srvcm_cmbmpfb");
                // Both work unit bounds, the status strings and fromDate go through unchanged;
                // only exceptionOnly is converted, to Y or N below.
                s.Parameters.Add(new Parameter("p_work_unitf", workUnitFrom));
                s.Parameters.Add(new Parameter("p_work_unitt", workUnitTo));
                s.Parameters.Add(new Parameter("p_status", matterSubStatus));
                s.Parameters.Add(new Parameter("p_open", matterStatus));
                s.Parameters.Add(new Parameter("p_date", fromDate));
                s.Parameters.Add(new Parameter("p_exception", exceptionOnly ? "Y" : "N"));
                s.Parameters.Add(new Parameter("p_exception_pc", exceptionPercentage));
                s.Parameters.Add(new Parameter("p_production_tolerance", productionTolerance));

                IDbCommand c = s.Command;
                c.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(c);

                // Filling the whole DataSet rather than one named table is what lets several
                // result sets come back.
                da.Fill(dataSet);

            }
            catch (SystemException e)
            {
                throw new ServiceException("Benchmark performance search error", e);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            // Returned after the finally block has closed the connection; the tables are already
            // in memory.
            return dataSet;
        }

        /// <summary>
        /// Get the label detail
        /// </summary>
        /// <param name="matterFrom"></param>
        /// <param name="matterTo"></param>
        /// <param name="office"></param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <param name="partNo"></param>
        /// <param name="user"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public FormsDataSet GetLabelData(int matterFrom, int matterTo, string office, DateTime dateFrom, DateTime dateTo, int partNo, string user, string type)
        {
            // The connection is created inside try, so a failure to connect is also wrapped in
            // ServiceException, and the null check in finally is needed.
            FormsDataSet ds = new FormsDataSet();
            IDbConnection conn = null;

            try
            {

                // Get the connection
                conn = SqlManager.CreateConnection(true);

                // Get the data
                StoredProcStatement s = new StoredProcStatement("srvcm_cmmlabel");
                // The matter range, office, date range, part number, user and type are passed
                // through as given, with no range or null checks made here.
                s.Parameters.Add(new Parameter("w_matter_from", matterFrom));
                s.Parameters.Add(new Parameter("w_matter_to", matterTo));
                s.Parameters.Add(new Parameter("w_nof", office));
                s.Parameters.Add(new Parameter("w_date_from", dateFrom));
                s.Parameters.Add(new Parameter("w_date_to", dateTo));
                s.Parameters.Add(new Parameter("w_part_no", partNo));
                s.Parameters.Add(new Parameter("w_login_user", user));
                s.Parameters.Add(new Parameter("w_type", type));

                IDbCommand c = s.Command;
                c.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(c);

                // Rows go into FormData, the same table GetMatterClosedData fills.
                da.Fill(ds.FormData);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to Get label data", se);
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
        /// Search by Attribites
        /// </summary>
        /// <returns></returns>
        public MatterSearchDataSet SearchByWorkAttributes(int maxRecords, string secLevels, string actUser, string attributeSearchXml, MatterFileSelection matterFileSelection)
        {

            // Runs the generated SQL directly instead of a stored procedure; the connection is
            // opened before the try, like the benchmark reads.
            IDbConnection conn = SqlManager.CreateConnection(true);
            MatterSearchDataSet ds = new MatterSearchDataSet();

            try
            {
                // Get the details
                
                IDbCommand command = conn.CreateCommand();
                command.Connection = conn;

                // The text runs as a plain command batch; malformed search XML makes
                // XElement.Parse throw XmlException, a SystemException, so it is wrapped like a
                // database error.
                command.CommandText = GenerateSqlSearchByWorkAttributes(maxRecords,secLevels,actUser,attributeSearchXml, matterFileSelection);
                DbDataAdapter dataAdapter = SqlManager.CreateDataAdapter(command);
                // By default the adapter adds any returned columns that Matters lacks, such as the
                // attribute display columns.
                dataAdapter.Fill(ds.Matters);

            }
            catch (System.SystemException e)
            {
                throw new ServiceException("Matter Attribute Search Error", e);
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
        /// Builds, without running, the SQL text for the attribute search: a row limit, the fixed
        /// columns plus optional attribute columns, the VMatter5 view, file-state and security
        /// filters, the attribute filters and an ordering by matter number.
        /// </summary>
        public string GenerateSqlSearchByWorkAttributes(int maxRecords, string secLevels, string actUser, string attributeSearchXml, MatterFileSelection matterFileSelection)
        {
            // The XML must be one well-formed element; its DisplayAttributes and AttributeFilters
            // children drive the column list and the filter.
            XElement t_attributeSearch = XElement.Parse(attributeSearchXml);

            // new class for building query qont the selected attributes
            TaskManagementManager tmMgr = new TaskManagementManager();

            // Escape values placed inside SQL string literals
            string safeSecLevels = secLevels?.Replace("'", "''");
            // Doubling single quotes keeps a value such as a'b inside its literal as 'a''b'; a
            // null input stays null and interpolates as an empty literal ''.
            string safeActUser = actUser?.Replace("'", "''");

            // Define SQL query fetch all the work record and filter it based on attributes
            // @maxRecords defined the number of record
            string sqlCommandText = $"SET ROWCOUNT {(maxRecords):0} ";
            // Format 0 writes maxRecords as a whole number, so 200 gives SET ROWCOUNT 200, which
            // stops the SELECT after 200 rows, the lowest 200 matter numbers given the ORDER BY; 0
            // sets no limit. In the fixed list, a cmac_last_activity of 1/1/1900 comes back as
            // NULL.
            sqlCommandText += " SELECT	" +
" cma_account_to " +
",cma_act_date " +
",cma_act_user " +
",cma_alert_flag " +
",cma_arch_no " +
",cma_bc_no " +
",cma_bill_entity " +
",cma_bill_key " +
",cma_bill_type " +
",cma_calc_fid " +
",cma_chg_type " +
",cma_client " +
",cma_client_ref " +
",cma_client_web_access " +
",cma_collection " +
",cma_commission " +
",cma_contact_id " +
",cma_contact_no " +
",cma_date_cl " +
",cma_date_op " +
",cma_dd_date " +
",cma_dd_last_pay_date " +
",cma_dd_notice_date " +
",cma_dd_payment_remarks " +
",cma_dd_repayments " +
",cma_deb_flag " +
",cma_desc " +
",cma_destroy_date " +
",cma_details7 " +
",cma_disb_lim " +
",cma_est_bill_date " +
",cma_est_fee " +
",cma_ext_desc " +
",cma_gst_exempt " +
",cma_install_amt " +
",cma_int_date " +
",cma_limit_date " +
",cma_location " +
",cma_master " +
",cma_matter " +
",cma_mop " +
",cma_office " +
",cma_op_ref " +
",cma_orig_deb " +
",cma_dd_freq" +
", cma_dd_mop" +
", cma_dd_int_type " +
",cma_partner " +
",cma_payment_remarks " +
",cma_plan_date " +
",cma_ppl " +
",cma_refer_by " +
",cma_refer_type " +
",cma_review_date " +
",cma_scale " +
",cma_sec_level " +
",cma_security " +
",cma_security_details " +
",cma_size " +
",cma_status " +
",cma_trf_matter " +
",cma_trt_bank " +
",cma_upfront_payment " +
",cma_wip_limit " +
",cma_work_typ " +
",cmac_act_cost " +
",cmac_act_date " +
",cmac_advance_bal " +
",cmac_bar_os " +
",cmac_bill_seq " +
",cmac_cst_dis " +
",cmac_cst_fee " +
",cmac_cst_wo " +
",cmac_deb_ac " +
",cmac_deb_bf " +
",cmac_deb_tot " +
",cmac_dis_billed " +
",cmac_dis_date " +
",cmac_fee_date " +
",cmac_fees_billed " +
",cmac_grant " +
",cmac_grant_adv " +
",cmac_id_cost " +
",cmac_int_date " +
",cmac_inv_tot " +
",(CASE WHEN cmac_last_activity = '1/1/1900' THEN NULL ELSE cmac_last_activity END) AS cmac_last_activity " +
",cmac_last_advance " +
",cmac_last_service " +
",cmac_last_tr_receipt " +
",cmac_last_trans " +
",cmac_lst_act " +
",cmac_lst_date " +
",cmac_matter " +
",cmac_no_inv " +
",cmac_no_inx " +
",cmac_nxt_act " +
",cmac_nxt_date " +
",cmac_op_trt " +
",cmac_part_no " +
",cmac_tr_ccd " +
",cmac_trt_tot " +
",cmac_wip_dis " +
",cmac_wip_fees " +
",cmac_xfr_tot " +
",cmac_os_deb,cmac_os_interest" +
",cmac_dd_int_date " +
",wt_actual_fees " +
",wt_bill_matter " +
",wt_cleared_funds " +
",wt_client_name " +
",wt_contact_name " +
",wt_credit_status " +
",wt_deb_flag " +
",wt_debtor_name " +
",wt_draft_bill_count " +
",wt_event_desc " +
",wt_file_no " +
",wt_master " +
",wt_mtm_template " +
",wt_notes " +
",wt_of_desc " +
",wt_partner_desc " +
",wt_pc_complete " +
",wt_ppl_desc " +
",wt_template " +
",wt_trust_flag " +
",wt_trust_trans " +
",wt_variance " +
",wt_wt_desc " +
",wt_sub_status " +
",cma_bill_freq " +
",cma_fee_basis " +
",cma_paralegal " +
",cma_quantum " +
",cma_retain " +
",cma_security_type " +
",cmac_act_cost " +
",wt_fees_profitability " +
",cmac_cst_dis " +
",wt_est_disb " +
",wt_disb_variance " +
",cmac_act_costd " +
",wt_disb_profitability " +
",dbo.fn_get_referral(cma_refer_type, cma_refer_by, 'N') AS 'wt_referral_desc' " +
",dbo.fn_get_referral_type(cma_refer_type) AS 'wt_referral_type_desc' "
                                                                       ;

            // DisplayAttributes is optional; its column text is appended right after
            // wt_referral_type_desc, which has no trailing comma, so the appended text has to open
            // with its own separator.
            if (t_attributeSearch.Element("DisplayAttributes") != null)
            {
                sqlCommandText += tmMgr.AttributeDisplayColumns(t_attributeSearch.Element("DisplayAttributes"), ResultsType.Matter);
            }

            // The FROM clause comes after any attribute columns so that they stay inside the
            // select list.
            sqlCommandText += " FROM VMatter5 ";
            // The file-selection letter is compared with itself: for Closed the clause reads ('C'
            // = 'A' OR ('C' = 'C' AND cma_date_cl IS NOT NULL) OR ...), keeping only rows with a
            // close date. A row also passes security only if dbo.fn_lookup on its sec level and
            // the comma-separated levels returns above zero, or if its level is '$' and the user
            // is its ppl or partner.
            sqlCommandText += $" WHERE	('{ToString(matterFileSelection)}' = 'A' OR ('{ToString(matterFileSelection)}' = 'C' AND cma_date_cl IS NOT NULL) OR ('{ToString(matterFileSelection)}' = 'O' AND cma_date_cl IS NULL)) AND ((dbo.fn_lookup(cma_sec_level, '{safeSecLevels}', ',') > 0) OR (cma_sec_level = '$' AND (cma_ppl = '{safeActUser}' OR cma_partner = '{safeActUser}')))";
            // The builder's text follows AND directly, so it has to form a complete condition for
            // the query to parse.
            sqlCommandText += " AND ";
            sqlCommandText += tmMgr.AttributeWhereClauseRecursiveBuilder(t_attributeSearch.Element("AttributeFilters"), ResultsType.Matter);
            // The ordering gives the results a fixed order and decides which rows ROWCOUNT keeps.
            sqlCommandText += " ORDER BY cma_matter";

            // Only the text is returned; SearchByWorkAttributes owns the connection that runs it.
            return sqlCommandText;
        }

        /// <summary>
        /// Get the matter closed report data
        /// </summary>
        /// <param name="matterNo"></param>
        /// <returns></returns>
        public FormsDataSet GetMatterClosedData(int matterNo)
        {
            // Starts as null because the connection is opened inside try, so connect failures are
            // wrapped too.
            IDbConnection conn = null;
            FormsDataSet formsDataSet = new FormsDataSet();

            try
            {
                // Get the connection
                conn = SqlManager.CreateConnection(true);

                // Get the data
                StoredProcStatement s = new StoredProcStatement("srvcm_matter_closed_report");
                // The procedure takes only the matter number.
                s.Parameters.Add(new Parameter("p_cma_matter", matterNo));

                IDbCommand c = s.Command;
                c.Connection = conn;
                DbDataAdapter da = SqlManager.CreateDataAdapter(c);

                // Rows go into FormData, the same table GetLabelData fills.
                da.Fill(formsDataSet.FormData);
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to retrieve Matter Close Report data", se);
            }
            finally
            {
                if (conn != null)
                {
                    // Close runs only for an Open connection, as in the delete methods.
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }

            return formsDataSet;
        }

        /// <summary>
        /// Maps the selection to the letter the search SQL compares against: Open gives O, Closed
        /// gives C, and any other value gives A, which applies no close-date filter.
        /// </summary>
        private string ToString(MatterFileSelection fileSelection)
        {
            switch (fileSelection)
            {
                case MatterFileSelection.Open:
                    return "O";
                case MatterFileSelection.Closed:
                    return "C";
                default:
                    return "A";
            }
        }
        /// <summary>
        /// Gives Y for true and N for false, the same coding the performance methods write inline
        /// for exceptionOnly.
        /// </summary>
        private string ToString(bool b)
        {
            return b ? "Y" : "N";
        }
    }
}
