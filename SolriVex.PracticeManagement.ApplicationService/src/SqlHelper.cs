/*
 * Wraps ADO.NET access to SQL Server stored procedures and ad hoc queries. Typed DataTables and
 * DataSets can be filled from the database, and changed rows can be written back. Most methods
 * build a StoredProcStatement from a procedure name and a parameter dictionary, attach a
 * connection from SqlManager or a supplied IConnectionManager, run it, and wrap failures in
 * ServiceException with the caller's message. The FillData overloads are the shared read path,
 * taking a callback that decides what the adapter fills. The ExecuteWithSafeConnection overloads
 * are the shared path for writes and scalars: one runs the callback inside a transaction and
 * commits afterwards, the other passes a bare connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using SolriVex.Common;
using SolriVex.Common.ExtensionMethods;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using Dapper;
using NLog;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.PracticeManagement.ApplicationService
{
	public class SqlHelper
    {
        /// <summary>
        /// Within this class the logger is used only to write the text of ad hoc queries run by
        /// FillData.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        // Methods
        public static T FillDataTable<T>(
            string storedProcedureName, 
            Dictionary<string, object> parameters = null, 
            string errorMessage = "Unable to retrieve data", 
            IConnectionManager connectionManager = null, 
            int commandTimeout = 0) 
            where T : DataTable, new()
        {
            // The typed table starts empty and is filled by the adapter. FillData opens and closes
            // the connection, so the table comes back disconnected.
            var retval = new T();
            FillData(storedProcedureName, parameters, dataAdapter => { dataAdapter.Fill(retval); }, errorMessage, connectionManager, commandTimeout);
            return retval;
        }

        public static T FillDataTableFromQuery<T>(
            string sqlQuery, 
            Dictionary<string, object> parameters = null, 
            string errorMessage = "Unable to retrieve data", 
            IConnectionManager connectionManager = null) 
            where T : DataTable, new()
        {
            var retval = new T();
            // A null procedure name sends FillData down its text-query branch, so sqlQuery is what
            // runs.
            FillData(null, sqlQuery, parameters, dataAdapter => { dataAdapter.Fill(retval); }, errorMessage, connectionManager);
            return retval;
        }

        public static TDataSet FillDataTable<TDataSet, TDataTable>(
            string storedProcedureName, 
            Dictionary<string, object> parameters = null,
            string errorMessage = "Unable to retrieve data")
            where TDataSet : DataSet, new()
            where TDataTable : DataTable, new()
        {
            String dataTableName;
            // The typed table is created only to read its default TableName. The dataset must
            // already hold a table of that name, because only that table is filled, and a dataset
            // without it makes the fill fail.
            using (TDataTable newTable = new TDataTable())
                dataTableName = newTable.TableName;

            var retval = new TDataSet();
            FillData(storedProcedureName, parameters, dataAdapter => { dataAdapter.Fill(retval.Tables[dataTableName]); }, errorMessage);
            return retval;
        }

        public static T FillDataSet<T>(
            string storedProcedureName,
            Dictionary<string, object> parameters = null,
            string errorMessage = "Unable to retrieve data")
            where T : DataSet, new()
        {
            T result = new T();
            // The result sets are mapped in order onto the dataset's tables by
            // FillDataSetFromDataAdapter.
            FillData(storedProcedureName, parameters, dataAdapter => { FillDataSetFromDataAdapter(dataAdapter, result); }, errorMessage);
            return result;
        }

        public static void FillData(
            string storedProcedureName,
            Dictionary<string, object> parameters,
            Action<DbDataAdapter> fillFunc,
            string errorMessage,
            IConnectionManager connectionManager = null,
            int commandTimeout = 0)
        {
            // Procedure-only form, forwarding a null query text.
            FillData(storedProcedureName, null, parameters, fillFunc, errorMessage, connectionManager, commandTimeout);
        }

        /// <summary>
        /// Central read routine. It builds either a stored procedure command or a text command,
        /// applies the timeout and connection, and hands the adapter to fillFunc, which decides
        /// what is filled.
        /// </summary>
        public static void FillData(
            string storedProcedureName,
            string sqlQuery,
            Dictionary<string, object> parameters,
            Action<DbDataAdapter> fillFunc,
            string errorMessage,
            IConnectionManager connectionManager = null,
            int commandTimeout = 0)
        {
            if (connectionManager == null) connectionManager = new SqlManager();

            // The connection is created before the try block, so an exception from creating it
            // reaches the caller unwrapped rather than as ServiceException.
            IDbConnection conn = connectionManager.CreateConnection(true);
            IDbCommand cmd = null;
            try
            {
                // A procedure name that passes IsNotNullOrEmpty wins, and sqlQuery is ignored;
                // otherwise the query text runs.
                if (storedProcedureName.IsNotNullOrEmpty())
                {
                    var storedProcedure = new StoredProcStatement(storedProcedureName);
                    if (parameters != null)
                        foreach (KeyValuePair<string, object> pair in parameters)
                            storedProcedure.Parameters.Add(new Parameter(pair.Key, pair.Value));

                    cmd = storedProcedure.Command;
                }
                else
                {
                    SqlCommand sqlCmd = SqlManager.CreateDBCommand();
                    sqlCmd.CommandText = sqlQuery;
                    sqlCmd.CommandType = CommandType.Text;

                    // AddWithValue uses the dictionary keys as-is, so they must match the
                    // parameter names in the SQL text, for example "@id".
                    if (parameters != null)
                        foreach (KeyValuePair<string, object> pair in parameters)
                            sqlCmd.Parameters.AddWithValue(pair.Key, pair.Value);

                    cmd = sqlCmd;
                    _logger.Debug(sqlCmd.CommandText);
                }

                // Zero keeps the command's default timeout; any other value overrides it.
                if (commandTimeout != 0)
                    cmd.CommandTimeout = commandTimeout;
                cmd.Connection = conn;
                DbDataAdapter dataAdapter = connectionManager.CreateDataAdapter(cmd);
                // Any exception from building the command or from the callback is rethrown as
                // ServiceException carrying errorMessage.
                fillFunc(dataAdapter);
            }
            catch (System.Exception ex)
            {
                throw new ServiceException(errorMessage, ex);
            }
            finally
            {
                // Runs whether the fill succeeded or failed, so the command is disposed and the
                // connection closed in both cases.
                if (cmd != null)
                    cmd.Dispose();
                if (conn != null)
                    conn.Close();
            }
        }

        /// <summary>
        /// The adapter names incoming result sets "Table", "Table1", "Table2" and so on. Mapping
        /// them in the order of result.Tables sends each result set into the matching table. For
        /// example, tables Client and Address map "Table" to Client and "Table1" to Address.
        /// </summary>
        private static void FillDataSetFromDataAdapter(DbDataAdapter dataAdapter, DataSet result)
        {
            int count = 0;
            foreach (DataTable table in result.Tables)
            {
                string sqlTableName = "Table" + (count > 0 ? count.ToString() : "");
                dataAdapter.TableMappings.Add(sqlTableName, table.TableName);
                count++;
            }
            dataAdapter.Fill(result);
        }

        /// <summary>
        /// Runs a procedure and returns one named output parameter. That parameter must be in the
        /// dictionary to be marked Output, with its type and optional size.
        /// </summary>
        public static T ExecuteNonQuery<T>(string storedProcedureName,
            Dictionary<string, object> parameters,
            string outputParameterName,
            DbType outputParameterType,
            int? outputParameterSize = null,
            string errorMessage = "Unable to execute query"
            )
        {
            return ExecuteWithSafeConnection<T>(conn =>
            {
                var storedProcedure = new StoredProcStatement(storedProcedureName);
                if (parameters != null)
                {
                    foreach (KeyValuePair<string, object> pair in parameters)
                    {
                        var parameter = new Parameter(pair.Key, pair.Value);
                        if (pair.Key.Equals(outputParameterName))
                        {
                            parameter.Direction = ParameterDirection.Output;
                            parameter.Type = outputParameterType;
                            if (outputParameterSize.HasValue)
                                parameter.Size = outputParameterSize.Value;
                        }
                        storedProcedure.Parameters.Add(parameter);
                    }
                }

                IDbCommand cmd = storedProcedure.Command;
                cmd.Connection = conn;
                SqlManager.ExecuteNonQuery(cmd);

                // The output parameter is looked up under its name with "@" in front.
                var output = (IDbDataParameter)cmd.Parameters["@" + outputParameterName];
                if (output.Value == DBNull.Value)
                {
                    // default(T) is null only for reference types and Nullable<T>, so those return
                    // null on DBNull. Other value types, such as int, get the exception instead.
                    if (default(T) == null)
                        return default(T);
                    throw new ServiceException(string.Format("Procedure {0} returned a null value, but specified type {1} is not nullable", storedProcedureName, typeof(T)));
                }
                // This cast unboxes, so the stored value's runtime type must match T exactly; an
                // int output read as long fails.
                return (T)output.Value;
            }, errorMessage);

        }

        /// <summary>
        /// Runs a procedure with no transaction and no result, over the bare-connection path.
        /// </summary>
        public static void ExecuteNonQuery(
            string storedProcedureName,
            Dictionary<string, object> parameters = null,
            string errorMessage = "Unable to execute query")
        {
            ExecuteWithSafeConnection(conn =>
            {
                var storedProcedure = new StoredProcStatement(storedProcedureName);
                if (parameters != null)
                    foreach (KeyValuePair<string, object> pair in parameters)
                        storedProcedure.Parameters.Add(new Parameter(pair.Key, pair.Value));

                IDbCommand cmd = storedProcedure.Command;
                cmd.Connection = conn;
                SqlManager.ExecuteNonQuery(cmd);

            }, errorMessage);
        }

        /// <summary>
        /// Used for SQL commands that are NOT stored procedures
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="connectionManager"></param>
        /// <param name="parameters"></param>
        /// <param name="errorMessage"></param>
        public static void ExecuteNonQuery(
            string sql,
            IConnectionManager connectionManager,
            Dictionary<string, object> parameters = null,
            string errorMessage = "Unable to execute query")
        {
            // Runs ad hoc SQL in its own transaction with a 600-second timeout, committing only if
            // execution succeeds. Exceptions are rethrown as they are, not wrapped in
            // ServiceException, and connectionManager must be supplied because it is not
            // defaulted.
            IDbConnection connection = null;
            IDbTransaction transaction = null;
            try
            {
                connection = connectionManager.CreateConnection(true);
                transaction = connection.BeginTransaction();

                var sqlCommand = new SqlCommand(sql);

                if (parameters != null)
                    foreach (KeyValuePair<string, object> pair in parameters)
                        sqlCommand.Parameters.AddWithValue(pair.Key, pair.Value);

                IDbCommand command = sqlCommand;
                command.Connection = transaction.Connection;
                command.Transaction = transaction;
                command.CommandTimeout = 600;
                connectionManager.ExecuteNonQuery(command);

                transaction.Commit();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs after both success and failure, handing the transaction and connection to
                // SqlManager for disposal.
                SqlManager.DisposeConnectionSafely(transaction, connection);
            }
        }

        /// <summary>
        /// Use this method if you just want to update a DataTable into the database
        /// It is always assumed the procedure takes an operation parameter (ie add,modify,drop) 
        ///          and all the parameters are named as data column name with p_ prefix
        /// Note: Additionally, if id column name is supplied it will return the id passed back by procedure
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <param name="dt"></param>
        /// <param name="errorMessage"></param>
        /// <param name="idColumnName"></param>
        /// <returns></returns>
        public static int UpdateRecords(
            string storedProcedureName,
            DataTable dt,
            string errorMessage = "Unable to update record(s)",
            string idColumnName = "",
            List<string> columnsToIgnore = null,
            IConnectionManager connectionManager = null)
        {
            // Writes back each Added or Modified row of the table, all inside one transaction. It
            // returns the id from the last row processed when idColumnName is given, otherwise 0.
            if (connectionManager == null) connectionManager = new SqlManager();

            IDbConnection conn = null;
            IDbTransaction tran = null;
            int result = 0;
            try
            {
                // Lowercasing the list makes the ignore check case-insensitive against the
                // lowercased column names below.
                if (columnsToIgnore != null)
                    columnsToIgnore = columnsToIgnore.Select(c => c.ToLower()).ToList();

                conn = connectionManager.CreateConnection(true);
                tran = conn.BeginTransaction();

                // Only Added and Modified rows are sent; Unchanged, Deleted and Detached rows are
                // skipped.
                foreach (DataRow dr in dt.Rows)
                {
                    string action;
                    if (dr.RowState == DataRowState.Added)
                        action = "Add";
                    else if (dr.RowState == DataRowState.Modified)
                        action = "Modify";
                    else
                        continue;

                    // Don't update:
                    //      (1) columns starting w_
                    //      (2) columns listed in columnsToIgnore
                    //      (3) columns with names *_ins_date, *_ins_user, *_ins_usr
                    var updateColumns =
                        (from DataColumn c in dt.Columns
                         where
                            !c.ColumnName.ToLower().StartsWith("w_") &&
                            !(columnsToIgnore != null && columnsToIgnore.Contains(c.ColumnName.ToLower())) &&
                            !c.ColumnName.ToLower().EndsWith("_ins_date") &&
                            !c.ColumnName.ToLower().EndsWith("_ins_user") &&
                            !c.ColumnName.ToLower().EndsWith("_ins_usr")
                         select c.ColumnName).ToList();

                    // Each row gets its own procedure call, with p_action set to "Add" or
                    // "Modify".
                    var storedProcedure = new StoredProcStatement(storedProcedureName);
                    storedProcedure.Parameters.Add(new Parameter("p_action", action));

                    foreach (string column in updateColumns)
                    {
                        // Each parameter name is "p_" plus the column name and takes the row's
                        // current value; column cl_name becomes p_cl_name.
                        var parameter = new Parameter("p_" + column, dr[column]);
                        // The id column is matched without regard to case and marked InputOutput,
                        // so the procedure can send back a generated id.
                        if (!string.IsNullOrWhiteSpace(idColumnName) && column.Equals(idColumnName, StringComparison.OrdinalIgnoreCase))
                            parameter.Direction = ParameterDirection.InputOutput;

                        storedProcedure.Parameters.Add(parameter);
                    }

                    IDbCommand cmd = storedProcedure.Command;
                    cmd.Connection = tran.Connection;
                    cmd.Transaction = tran;
                    connectionManager.ExecuteNonQuery(cmd);

                    // The id is read after every row, so the final result is the id of the last
                    // Added or Modified row. It stays 0 when no row qualifies.
                    if (!string.IsNullOrWhiteSpace(idColumnName))
                    {
                        IDataParameter parameter = cmd.Parameters["@p_" + idColumnName] as IDataParameter;
                        if (parameter == null)
                            throw new ApplicationException("Could not fetch parameter for id column '" + idColumnName + "'");
                        // Only a boxed int passes; DBNull or a long fails here.
                        if (parameter.Value.GetType() != typeof(int))
                            throw new ApplicationException("ID parameter was not of expected type 'int'");
                        result = (int)parameter.Value;
                    }
                }
                // Commits only after every row has succeeded; any failure skips this and ends up
                // as ServiceException.
                tran.Commit();
            }
            catch (System.Exception ex)
            {
                throw new ServiceException(errorMessage, ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(tran, conn);
            }
            return result;
        }


        /// <summary>
        /// Use this method if you just want to delete a DataSet into the database
        /// It is always assumed the deletion will be described in a dataset of format:
        ///   via Dataset Designer select Data->Schemas->Import Existing XML File ->
        ///   ...\ApplicationService\DataSets\Schema.DeleteDataSet.xml
        /// 
        /// Use the data set as the template for your outermost table; see Court.DataSet.xsd
        /// for guidance limit any nested tables record count to a SQL IN clause.. set
        /// MaxRecordCount as you need but default is 50
        /// 
        /// For each table row, the procedure is called with identical parameters:
        ///         xxx_act_date, xxx_act_user, and xxx_id
        ///         where xxx is an entity specific name like cs, an underscore
        ///         and a job module code like INST ==  cs_INST_id
        /// Note:   All parameter names are case sensitive
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <param name="delDS"></param>
        /// <param name="errorMessage"></param>
        public static void DeleteRecords(string storedProcedureName,
            DeleteDataSet delDS,
            string actDateParameterName, 
            string actUserParameterName,
            string idParameterName,
            string errorMessage = "Unable to delete record(s)"
            )
        {
            // Every row in the Delete table runs through the same procedure inside one
            // transaction, which commits after the last row.
            ExecuteWithSafeConnection((conn, tran) =>
                {
                    foreach (DeleteDataSet.DeleteRow row in delDS.Delete)
                    {
                        StoredProcStatement procedure = new StoredProcStatement(storedProcedureName);
                        procedure.Parameters.Add(new Parameter("p_action", "delete"));
                        procedure.Parameters.Add(new Parameter(actDateParameterName, row.act_date));
                        procedure.Parameters.Add(new Parameter(actUserParameterName, row.act_user));
                        procedure.Parameters.Add(new Parameter(idParameterName, row.id));

                        var nonQuery = procedure.Command;
                        // The command uses the transaction's own connection so that every delete
                        // belongs to that one transaction.
                        nonQuery.Connection = tran.Connection;
                        nonQuery.Transaction = tran;

                        SqlManager.ExecuteNonQuery(nonQuery);
                    }
                }, errorMessage);
        }


        /// <summary>
        /// Runs a procedure and returns its scalar result on a bare connection, with no
        /// transaction.
        /// </summary>
        public static T ExecuteScalar<T>(
            string storedProcedureName,
            Dictionary<string, object> parameters = null,
            string errorMessage = "Unable to retrieve value")
        {
            return ExecuteWithSafeConnection<T>(conn =>
            {
                StoredProcStatement procedure = new StoredProcStatement(storedProcedureName);

                if (parameters != null)
                    foreach (KeyValuePair<string, object> pair in parameters)
                        procedure.Parameters.Add(new Parameter(pair.Key, pair.Value));

                IDbCommand nonQuery = procedure.Command;
                nonQuery.Connection = conn;

                object scalarValue = SqlManager.ExecuteScalar(nonQuery);
                // A null or DBNull result becomes default(T), so a query returning no rows gives 0
                // for int and null for string. Any other value is unboxed and must match T
                // exactly.
                return (T)((scalarValue != null && !Convert.IsDBNull(scalarValue)) ? scalarValue : default(T));

            }, errorMessage);
        }

        /// <summary>
        /// Reads an output parameter from a command that has already run. The name is used as
        /// given, so the caller includes any "@" prefix.
        /// </summary>
        public static T GetOutputParameter<T>(IDbCommand cmd, string parameterName)
        {
            object outputValue = ((IDataParameter)cmd.Parameters[parameterName]).Value;
            if (outputValue == null || outputValue == DBNull.Value)
            {
                // Null is allowed only for reference types and Nullable<T>: int throws here, int?
                // returns null.
                if (typeof(T).IsValueType && (Nullable.GetUnderlyingType(typeof(T)) == null))
                    throw new System.Exception("Output parameter was null, and cannot be assigned to result variable");
                return default(T);
            }
            return (T)outputValue;
        }

        /// <summary>
        /// Opens a connection and transaction, runs the action, then commits. Any exception becomes
        /// ServiceException, and disposal is left to SqlManager.DisposeConnectionSafely.
        /// </summary>
        public static void ExecuteWithSafeConnection(
            Action<IDbConnection, IDbTransaction> action,
            string error)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;
            try
            {
                conn = SqlManager.CreateConnection(true);
                tran = conn.BeginTransaction();

                action.Invoke(conn, tran);

                tran.Commit();
            }
            catch (System.Exception ex)
            {
                throw new ServiceException(error, ex);
            }
            finally
            {
                SqlManager.DisposeConnectionSafely(tran, conn);
            }
        }

        /// <summary>
        /// Gives the action a bare connection with no transaction and returns its result. Only
        /// exceptions derived from SystemException are wrapped in ServiceException; the connection
        /// is disposed in every case.
        /// </summary>
        public static T ExecuteWithSafeConnection<T>(
            Func<SqlConnection, T> action,
            string error)
        {
            SqlConnection conn = null;
            try
            {
                conn = SqlManager.CreateConnection(true);
                return action.Invoke(conn);
            }
            catch (SystemException ex)
            {
                throw new ServiceException(error, ex);
            }
            finally
            {
                conn?.Dispose();
            }
        }

        public static void ExecuteWithSafeConnection(Action<SqlConnection> action, string error)
        {
            // Adapts a void action to the generic overload; the returned 1 is discarded.
            ExecuteWithSafeConnection<int>(conn =>
            {
                action.Invoke(conn);
                return 1;
            }, error);
        }
    }   
}
