/*
 * Runs stored procedures that add, update and read rows in SQL Server. It builds the command
 * parameters from name/value input and turns result rows into dynamic objects. Each Run method
 * first loads column-mapping metadata for an optional table and reads the procedure's parameter
 * names from the database catalog. It then opens a connection, binds each listed parameter from
 * the input, either directly by name or through the metadata's service-field alias, and executes.
 * Mapped flag columns are Y/N strings in the database and booleans on the service side, and the
 * current user id is sent with every call.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.Service.DataAccess.DataMapping;
using SolriVex.Service.DataAccess.Exceptions;
using SolriVex.Sql;
using System.Data.SqlClient;
using System.Data;

namespace SolriVex.Service.DataAccess
{
    /// <summary>
    /// Typed contract for a data access class: callers work with an id type and a model type, and
    /// subclasses implement the operations on top of the procedure runners inherited from the
    /// non-generic base.
    /// </summary>
    public abstract class DataAccessBase<TIdType, TModelType> : DataAccessBase
    {
        public abstract TIdType Add(TModelType itemToAdd);
        public abstract IEnumerable<object> Get(IEnumerable<KeyValuePair<string, object>> inputParams);
        public abstract IEnumerable<TModelType> Get(TIdType id);
        public abstract void Update(TModelType itemToUpdate);
        public abstract void Delete(TIdType itemToDelete, DateTime concurrencyControlDate);

        public DataAccessBase(string userId)
            : base(userId)
        {
        }
    }

    /// <summary>
    /// Holds the calling user and the shared procedure-running logic; it keeps no connection
    /// between calls, so each Run method opens and disposes its own connections.
    /// </summary>
    public class DataAccessBase
    {
        private string _userId = null;
        /// <summary>
        /// Cache for SecurityClasses; null means not loaded yet, and the UserId setter resets it to
        /// null.
        /// </summary>
        private string _securityClasses = null;

        public string UserId
        {
            get { return _userId; }
            set
            {
                // The null check makes the first assignment always clear the cache; after that,
                // only a change of user clears it, so the next read of SecurityClasses loads the
                // classes for the new user.
                if (_userId == null || value != _userId)
                {
                    _userId = value;
                    _securityClasses = null;
                }
            }
        }

        /// <summary>
        /// Loaded lazily on first read and then reused until UserId changes.
        /// </summary>
        protected string SecurityClasses
        {
            get
            {
                if (_securityClasses == null)
                {
                    RefreshSecurity();
                }
                return _securityClasses;
            }
        }

        /// <summary>
        /// Assigns through the property rather than the field, so the security cache starts empty
        /// and loads on demand.
        /// </summary>
        public DataAccessBase(string userId)
        {
            this.UserId = userId;
        }

        protected void RefreshSecurity()
        {
            SecurityManager sm = new SecurityManager();
            // Reads _userId directly, so the result belongs to whatever user is set when the
            // refresh runs.
            _securityClasses = sm.GetResourceSecurityClass(_userId);
        }

        /// <summary>
        /// Returns the column-to-service-field mapping for a table, or an empty list when no table
        /// name is given; an empty list makes every later mapping lookup miss, so names and values
        /// pass through unchanged.
        /// </summary>
        private List<ZlmPropertiesMapperData> GetTableMetaData(string tableName)
        {
            var mapper = new ZlmPropertiesMapper();
            List<ZlmPropertiesMapperData> tableMetaData = new List<ZlmPropertiesMapperData>();
            if (!string.IsNullOrWhiteSpace(tableName))
            {
                tableMetaData = mapper.GetMetaData(tableName);
            }
            else
            {
                tableMetaData = new List<ZlmPropertiesMapperData>();
            }

            return tableMetaData;
        }

        /// <summary>
        /// Executes the command and turns each row into an ExpandoObject keyed by column name, with
        /// mapped columns renamed to their service field name. For example, a column IS_ACTIVE
        /// mapped to isActive as a flag, holding "y", comes out as isActive = true.
        /// </summary>
        private List<object> ReadFromCommand(SqlCommand cmd, List<ZlmPropertiesMapperData> tableMetaData)
        {
            List<Object> results = new List<object>();
            
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    ExpandoObject obj = new ExpandoObject();
                    IDictionary<string, object> expando = obj;
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string key = reader.GetName(i);
                        object value = reader.GetValue(i);

                        // This aliases the property name from the DB to the API value where a mapping is found
                        ZlmPropertiesMapperData mapped = tableMetaData.FirstOrDefault(b => b.ColumnName.Equals(key, StringComparison.OrdinalIgnoreCase));
                        // The metadata lookup ignores case, so the column name casing returned by
                        // the database does not matter.
                        if (mapped != null)
                        {
                            if (!string.IsNullOrWhiteSpace(mapped.ServiceFieldName))
                            {
                                key = mapped.ServiceFieldName;
                            }

                            // Only string values are converted, and only "Y" in any case becomes
                            // true; any other string becomes false, and a non-string value such as
                            // DBNull is kept as it is.
                            if (mapped.FlagField)
                            {
                                if (value is string)
                                {
                                    value = ((string) value).Equals("Y", StringComparison.OrdinalIgnoreCase);
                                }
                            }
                        }

                        // Adding through the dictionary interface throws on a duplicate key, so
                        // two columns that end up with the same name after aliasing make the read
                        // fail.
                        expando.Add(key, value);
                    }
                    results.Add(obj);
                }
            }

            return results;
        }

        /// <summary>
        /// Asks the catalog for the procedure's declared parameters on a separate, short-lived
        /// connection. The names have the leading @ removed so they can be compared with input
        /// keys.
        /// </summary>
        private List<string> GetStoredProcParameters(string procName)
        {
            List<string> results = new List<string>();
            using (SqlConnection conn = SqlManager.CreateConnection(true))
            {
                using (SqlCommand c = conn.CreateCommand())
                {
                    c.CommandType = CommandType.Text;
                    // Matches on specific_name only, so the procedure name must be given without a
                    // schema prefix; an unknown name gives an empty list, and the procedure is
                    // then called with only the fixed parameters.
                    c.CommandText = "select parameter_name from information_schema.parameters where specific_name = @proc_name";
                    c.Parameters.AddWithValue("proc_name", procName);
                    using (SqlDataReader reader = c.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            results.Add(reader.GetString(0).Replace("@", ""));
                        }
                    }
                }
            }

            return results;
        }

        // Note: This assumes that params from the proc match parameters passed if
        //   1) they match the input key by name
        //   2) if no match exists, a match to the database column name is done
        //        and value coerced if possible
        public virtual string RunAddProc(string procName, IEnumerable<KeyValuePair<string, object>> inputParams,
            string tableForMetaMapping = null)
        {
            // Returned as is if the procedure leaves p_id unset.
            string id = string.Empty;

            List<ZlmPropertiesMapperData> tableMetaData = GetTableMetaData(tableForMetaMapping);

            // Metadata and parameter lookups run before the try, so a SqlException raised here is
            // not wrapped in DataLayerException.
            List<string> procParameters = GetStoredProcParameters(procName);

            try
            {
                using (SqlConnection connection = SqlManager.CreateConnection(true))
                {
                    using (SqlCommand command = connection.CreateCommand())
                    {
                        command.CommandText = procName;
                        command.CommandType = CommandType.StoredProcedure;

                        // id is required
                        var idParam = command.Parameters.Add("p_id", SqlDbType.VarChar, -1);
                        // The procedure writes the new row's id into this output parameter, and it
                        // is read back after execution.
                        idParam.Direction = ParameterDirection.Output;

                        // Everything has an action in this system
                        command.Parameters.AddWithValue("p_action", "Add");
                        command.Parameters.AddWithValue("p_userid", UserId);

                        // A ChangeDate parameter is filled with the server's local time, never
                        // from the input, and it is excluded from the loop below.
                        if (procParameters.Count(p => p.Equals("ChangeDate", StringComparison.OrdinalIgnoreCase)) > 0)
                        {
                            command.Parameters.AddWithValue("Changedate", DateTime.Now);
                        }

                        // The query is deferred and re-run for each parameter it is asked about. A
                        // key matching no ServiceFieldName is dropped, and metadata rows with a
                        // null ServiceFieldName are skipped.
                        var aliasedParams =
                            from p in inputParams
                            join m in tableMetaData.Where(t => t.ServiceFieldName != null) on p.Key.ToLower() equals m.ServiceFieldName.ToLower()
                            select new {
                                ColumnName = m.ColumnName,
                                Value = p.Value,
                                AliasedFlag = m.FlagField
                            };

                        // Every remaining declared parameter must be filled, or the add is refused
                        // before anything executes. The lookup tries an input key equal to the
                        // parameter name first, then an input key whose service field alias maps
                        // to a column with that name.
                        foreach (string par in procParameters.Where(p => !p.Equals("p_id", StringComparison.OrdinalIgnoreCase) &&
                                                                         !p.Equals("p_userid", StringComparison.OrdinalIgnoreCase) &&
                                                                         !p.Equals("p_action", StringComparison.OrdinalIgnoreCase) &&
                                                                         !p.Equals("ChangeDate", StringComparison.OrdinalIgnoreCase)))
                        {
                            var explicitParam = inputParams.Where(p => p.Key.Equals(par,
                                StringComparison.OrdinalIgnoreCase));
                            // Requires exactly one match; two input keys that differ only in case
                            // count as two and fall through to the alias lookup.
                            if (explicitParam.Count() == 1)
                            {
                                command.Parameters.AddWithValue(par, explicitParam.First().Value ?? DBNull.Value);
                                continue;
                            }

                            var tableNameParam = aliasedParams.Where(m => m.ColumnName.Equals(par,
                                StringComparison.OrdinalIgnoreCase));
                            // For example, input "isActive" with metadata isActive → IS_ACTIVE
                            // binds a parameter named IS_ACTIVE. Two metadata rows aliasing the
                            // same column also give a count above one and fall through to the
                            // error.
                            if (tableNameParam.Count() == 1)
                            {
                                var mappedValue = tableNameParam.First();
                                object value;
                                // Flag columns are always stored as "Y" or "N": true or a string
                                // "Y" in any case gives "Y", and everything else, including null,
                                // false and "yes", gives "N".
                                if (mappedValue.AliasedFlag)
                                {
                                    value = "N";
                                    if (mappedValue.Value is bool && (bool) mappedValue.Value)
                                    {
                                        value = "Y";
                                    } 
                                    else if (mappedValue.Value != null && mappedValue.Value.ToString().Equals("Y", StringComparison.OrdinalIgnoreCase))
                                    {
                                        value = "Y";
                                    }
                                }
                                else
                                {
                                    value = mappedValue.Value ?? DBNull.Value;
                                }
                                command.Parameters.AddWithValue(par, value);
                                continue;
                            }

                            // Thrown as ApplicationException, not SqlException, so it passes
                            // through the catch below unwrapped.
                            throw new ApplicationException(
                                string.Format("Under-post exception, input missing value for key '{0}'.", par));
                        }

                        command.ExecuteNonQuery();

                        // Converted with ToString, so the caller receives the id as text whatever
                        // SQL type the procedure assigns.
                        id = command.Parameters["p_id"].Value.ToString();
                    }
                }
            }
            catch (SqlException sex)
            {
                // Only SQL errors from executing the command are wrapped; the original exception
                // is kept as the inner exception.
                throw new DataLayerException("Error running data add", sex);
            }

            return id;
        }

        /// <summary>
        /// Binds parameters in the same way as RunAddProc, with two differences: p_id comes from
        /// the input key "id", and a ChangeDate parameter, if declared, must be supplied by the
        /// input.
        /// </summary>
        public virtual void RunUpdateProc(string procName, IEnumerable<KeyValuePair<string, object>> inputParams, string tableForMetaMapping = null)
        {
            List<ZlmPropertiesMapperData> tableMetaData = GetTableMetaData(tableForMetaMapping);

            List<string> procParameters = GetStoredProcParameters(procName);

            try
            {
                using (SqlConnection connection = SqlManager.CreateConnection(true))
                {
                    using (SqlCommand command = connection.CreateCommand())
                    {
                        command.CommandText = procName;
                        command.CommandType = CommandType.StoredProcedure;

                        // Everything has an action in this system
                        command.Parameters.AddWithValue("p_action", "Update");
                        command.Parameters.AddWithValue("p_userid", UserId);

                        var aliasedParams =
                            from p in inputParams
                            join m in tableMetaData.Where(t => t.ServiceFieldName != null) on p.Key.ToLower() equals m.ServiceFieldName.ToLower()
                            select new
                            {
                                ColumnName = m.ColumnName,
                                Value = p.Value,
                                AliasedFlag = m.FlagField
                            };

                        // Our setters take a p_id parameter which is derived from whatever the service passes as the "id" parameter
                        if (procParameters.Count(p => p.Equals("p_id", StringComparison.OrdinalIgnoreCase)) > 0)
                        {
                            // The key match ignores case, and "Id" and "ID" also qualify; a
                            // missing key or two keys that differ only in case both end in the
                            // under-post error.
                            var matchingInputParams = inputParams.Where(p => p.Key.Equals("id", StringComparison.OrdinalIgnoreCase));
                            if (matchingInputParams.Count() == 1)
                            {
                                command.Parameters.AddWithValue("p_id", matchingInputParams.First().Value);
                            }
                            else
                            {
                                throw new ApplicationException("Under-post exception, Id not specified");
                            }
                        }

                        // p_id, p_userid, and p_action are always in our PKGs and must be set (actually only p_id is explicit, but we've done the others in the DAL)
                        foreach (string par in procParameters.Where(p => !p.Equals("p_id", StringComparison.OrdinalIgnoreCase) &&
                                                                         !p.Equals("p_userid", StringComparison.OrdinalIgnoreCase) &&
                                                                         !p.Equals("p_action", StringComparison.OrdinalIgnoreCase)))
                        {
                            // The lookup order is the same as in RunAddProc: direct name first,
                            // then the aliased column name.
                            var explicitParam = inputParams.Where(p => p.Key.Equals(par,
                                StringComparison.OrdinalIgnoreCase));
                            if (explicitParam.Count() == 1)
                            {
                                command.Parameters.AddWithValue(par, explicitParam.First().Value ?? DBNull.Value);
                                continue;
                            }

                            var tableNameParam = aliasedParams.Where(m => m.ColumnName.Equals(par,
                                StringComparison.OrdinalIgnoreCase));
                            if (tableNameParam.Count() == 1)
                            {
                                var mappedValue = tableNameParam.First();
                                object value;
                                // The Y/N coercion is the same as in RunAddProc, so a flag reads
                                // back true only if it was posted as true or "Y".
                                if (mappedValue.AliasedFlag)
                                {
                                    value = "N";
                                    if (mappedValue.Value is bool && (bool)mappedValue.Value)
                                    {
                                        value = "Y";
                                    }
                                    else if (mappedValue.Value != null && mappedValue.Value.ToString().Equals("Y", StringComparison.OrdinalIgnoreCase))
                                    {
                                        value = "Y";
                                    }
                                }
                                else
                                {
                                    value = mappedValue.Value ?? DBNull.Value;
                                }
                                command.Parameters.AddWithValue(par, value);
                                continue;
                            }

                            throw new ApplicationException(
                                string.Format("Under-post exception, input missing value for key '{0}'.", par));
                        }
                        // The procedure's result is not read back; success is the absence of an
                        // exception.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException sex)
            {
                throw new DataLayerException("Error running data update", sex);
            }
        }

        /// <summary>
        /// Runs a reading procedure, binding every declared parameter by exact input key (no alias
        /// lookup), and returns the rows as ExpandoObjects. The rows are renamed with the table's
        /// metadata when one is given.
        /// </summary>
        public virtual IEnumerable<object> RunProc(string procName, IEnumerable<KeyValuePair<string, object>> inputParams, string id = null, string tableForMetaMapping = null)
        {
            List<Object> results = new List<object>();

            List<ZlmPropertiesMapperData> tableMetaData = GetTableMetaData(tableForMetaMapping);

            List<string> procParameters = GetStoredProcParameters(procName);

            try
            {
                using (SqlConnection connection = SqlManager.CreateConnection(true))
                {
                    using (SqlCommand command = connection.CreateCommand())
                    {
                        command.CommandText = procName;
                        command.CommandType = CommandType.StoredProcedure;
                        
                        // p_id is bound only when an id is supplied; a procedure that declares
                        // p_id but gets no id is called without it.
                        if (!string.IsNullOrWhiteSpace(id))
                        {
                            command.Parameters.AddWithValue("p_id", id);
                        }
                        // Always added, even if the procedure does not declare p_userid.
                        command.Parameters.AddWithValue("p_userid", UserId);

                        // p_id and p_userid are set above, every other proc parameter must come from the input
                        foreach (string par in procParameters.Where(p => !p.Equals("p_id", StringComparison.OrdinalIgnoreCase) &&
                            !p.Equals("p_userid", StringComparison.OrdinalIgnoreCase)))
                        {
                            object paramValue;
                            try
                            {
                                // First throws when no key matches; that error is turned into an
                                // under-post error. A null value is passed as DBNull.
                                paramValue = inputParams.First(p => p.Key.Equals(par, StringComparison.OrdinalIgnoreCase)).Value;
                            }
                            catch (Exception)
                            {
                                throw new ApplicationException(
                                    string.Format("Under-post exception, input missing value for key '{0}'.", par));
                            }
                            command.Parameters.AddWithValue(par, paramValue ?? DBNull.Value);
                        }

                        // The rows are fully read into a list before the connection is disposed,
                        // so the result stays usable after return.
                        results = ReadFromCommand(command, tableMetaData);
                    }
                }
            }
            catch (SqlException sex)
            {
                throw new DataLayerException("Error running data retrieval", sex);
            }

            return results;
        }
    }
}
