/*
 * Runs named stored procedures through `SqlManager` and returns their results to callers as typed
 * or plain `DataSet`s, dictionaries, strings, numbers or summary objects. Almost every public
 * method follows the same path: it opens its own connection, builds a `StoredProcStatement` with
 * named `Parameter`s, attaches the statement's command to the connection, then fills a table,
 * reads a scalar or reads output parameters. It then closes the connection in a `finally` block.
 * System-level failures are rethrown as `ServiceException` with a short message. Writes and the
 * single-record properties read run inside a transaction, and their internal overloads accept an
 * existing `IDbTransaction` so they can join a wider unit of work. The class keeps no fields, so
 * its calls do not depend on each other and need no set order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using SolriVex.PracticeManagement.ApplicationService.Entity;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.RecordsManagement;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.ApplicationService.Employee;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;


namespace SolriVex.PracticeManagement.ApplicationService.General
{
	/// <summary>
	/// Deriving from `MarshalByRefObject` lets an instance be used by reference across an
	/// application-domain or remoting boundary. Because there is no instance state, one shared
	/// instance can serve any number of calls.
	/// </summary>
	public class GeneralManager : MarshalByRefObject
	{
		#region Public Methods

        /// <summary>
        /// Asks the server for the name of the database the pooled connection is bound to. The
        /// `using` blocks dispose both the command and the connection even when the query throws.
        /// Unlike the other methods, exceptions here are not wrapped in `ServiceException`.
        /// </summary>
        public string GetDatabaseName()
        {
            using (SqlConnection conn = SqlManager.CreateConnection(true))
            {
                using (SqlCommand command = conn.CreateCommand())
                {
                    // `DB_NAME()` with no argument returns the current database of this
                    // connection. The command is run without an explicit `Open`, which relies on
                    // `CreateConnection(true)` returning a connection that is already open.
                    command.CommandText = "SELECT DB_NAME()";
                    object result = command.ExecuteScalar();
                    return (string)result;
                }
            }
        }

		/// <summary>
		/// Get the context help strings
		/// </summary>
		/// <returns></returns>
		public Dictionary<string, string> GetContextHelpMappings()
		{
			// Maps a form key (`hlp_form`) to its help topic (`hlp_topic`). The map is returned
			// empty, not null, when the procedure yields no rows.
			Dictionary<string, string> helpMappings = new Dictionary<string, string>();
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				ContextHelpDataSet helpDS = new ContextHelpDataSet();

				StoredProcStatement query = new StoredProcStatement("usp_lm_GetContextHelp");
				IDbCommand command = query.Command;
				command.Connection = conn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(command);
				da.Fill(helpDS.ContextHelp);

				foreach (ContextHelpDataSet.ContextHelpRow helpRow in helpDS.ContextHelp.Rows)
				{
					// Add to dictionary
					if (!helpMappings.ContainsKey(helpRow.hlp_form))
					{
						helpMappings.Add(helpRow.hlp_form, helpRow.hlp_topic);
					}
				}
			}
			catch (System.SystemException e)
			{
				// Only exceptions deriving from `System.SystemException`, such as `SqlException`
				// or `InvalidCastException`, are wrapped here. Other exception types pass through
				// unchanged.
				throw new ServiceException("Unable to retrieve context help mapping", e);
			}
			finally
			{
				// If CreateConnection throws, conn is still null here, so Close is skipped.
				if (conn != null)
				{
					conn.Close();
				}
			}

			return helpMappings;
		}

		/// <summary>
		/// To merge check against reverse templates
		/// </summary>
		/// <returns>Reverse merge field records</returns>
		public ZlmPropertiesDataSet.ReverseMergeFieldsDataTable GetReverseMergeFields()
		{
			ZlmPropertiesDataSet ds = new ZlmPropertiesDataSet();

			StoredProcStatement query = new StoredProcStatement("usp_lm_GetReverseMergeFields");
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				IDbCommand command = query.Command;
				command.Connection = conn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(command);
				da.Fill(ds.ReverseMergeFields);
			}
			catch (System.SystemException e)
			{
				throw new ServiceException("Failed to get Reverse Merge Fields", e);
			}
			finally
			{
				if (conn != null)
				{
					// This method closes the connection only when it is still open. Other methods
					// in this class call `Close` unconditionally. Both patterns release the
					// connection once the work is done.
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}

			// The returned table still belongs to `ds`, so the caller can reach the whole data set
			// through its `DataSet` property.
			return ds.ReverseMergeFields;
		}

		/// <summary>
		/// Get the labels
		/// </summary>
		/// <returns></returns>
		public LabelCollection GetLabels()
		{
			LabelCollection labels;
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				DataSet ds = new DataSet();

				StoredProcStatement query = new StoredProcStatement("usp_lm_GetLabels");
				IDbCommand command = query.Command;
				command.Connection = conn;
				DbDataAdapter cmd = SqlManager.CreateDataAdapter(command);
				cmd.Fill(ds);

				// The collection is sized from the row count so it is not regrown while the rows
				// are added.
				labels = new LabelCollection(ds.Tables[0].Rows.Count);
				foreach (DataRow row in ds.Tables[0].Rows)
				{
					// Labels are read by column position, not by name. The first result column
					// becomes the key and the second the text. `DBNull` values become empty
					// strings through `ToString`.
					labels.Add(row[0].ToString(), row[1].ToString());
				}
			}
			catch (System.SystemException e)
			{
				throw new ServiceException("Unable to retrieve labels", e);
			}
			finally
			{
				// As in GetContextHelpMappings, a failed CreateConnection leaves conn null, and
				// Close is then skipped.
				if (conn != null)
				{
					conn.Close();
				}
			}

			return labels;
		}

		/// <summary>
		/// Get the help string
		/// </summary>
		/// <returns></returns>
		public string GetHelpString(string fieldName)
		{
			IDbConnection conn = null;
			// Fixed reply when no usable text exists: `No help available.`
			String helpString = "";

			try
			{
				ZlmPropertiesDataSet propertiesDS = new ZlmPropertiesDataSet();
				conn = SqlManager.CreateConnection(true);

				StoredProcStatement query = new StoredProcStatement("usp_lm_SearchByFieldName");
				// `fieldName` is passed as the single search value. Only the first row returned is
				// used, even if the procedure matches several.
				query.Parameters.Add(new Parameter("p_lm_name", fieldName));

				IDbCommand command = query.Command;
				command.Connection = conn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(command);
				da.Fill(propertiesDS.ZLM_Properties);

				if (propertiesDS.ZLM_Properties.Rows.Count > 0)
				{
					ZlmPropertiesDataSet.ZLM_PropertiesRow row = ((ZlmPropertiesDataSet.ZLM_PropertiesRow)(propertiesDS.ZLM_Properties.Rows[0]));
					// The text is chosen in order: description, then label, then the fixed reply.
					// For example, a row with an empty description and the label `Client No`
					// yields `Client No`.
					if (!row.lm_description.ToString().Length.Equals(0))
					{
						helpString = row.lm_description;
					}
					else if (!row.lm_label.ToString().Length.Equals(0))
					{
						helpString = row.lm_label;
					}
					else
					{
						helpString = "No help available.";
					}
				}
				else
				{
					helpString = "No help available.";
				}
			}
			catch (System.SystemException e)
			{
				throw new ServiceException("Unable to retrieve labels", e);
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}
			}

			return helpString;
		}

		/// <summary>
		/// Get help strings
		/// </summary>
		/// <returns></returns>
		public Hashtable GetHelpStrings(List<String> fieldNames)
		{
			Hashtable helpHash = new Hashtable();
			IDbConnection conn = null;
			// The names are joined with commas and no spaces, so `["a","b","c"]` becomes `"a,b,c"`
			// and an empty list becomes `""`. A name that itself contains a comma would be split
			// apart by any consumer that splits on commas.
			string fieldNamesString = "";

			// First build up comma-delimited string of field names..
			for (int index = 0; index < fieldNames.Count; index++)
			{
				fieldNamesString = fieldNamesString + fieldNames[index];
				if (index != fieldNames.Count - 1)
				{
					fieldNamesString = fieldNamesString + ",";
				}
			}

			// Now get the data...
			try
			{
				ZlmPropertiesDataSet propertiesDS = new ZlmPropertiesDataSet();
				conn = SqlManager.CreateConnection(true);

				StoredProcStatement query = new StoredProcStatement("usp_lm_SearchByFieldNames");
				// The whole comma-joined list is sent as one parameter, so a single round trip
				// fetches the help for every requested field.
				query.Parameters.Add(new Parameter("p_lm_names", fieldNamesString));

				IDbCommand command = query.Command;
				command.Connection = conn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(command);
				da.Fill(propertiesDS.ZLM_Properties);

				if (propertiesDS.ZLM_Properties.Rows.Count > 0)
				{
					foreach (ZlmPropertiesDataSet.ZLM_PropertiesRow row in propertiesDS.ZLM_Properties.Rows)
					{
						// The same description, then label, then fixed-reply order as
						// `GetHelpString` is applied to each returned row.
						if (row.lm_description.Length > 0)
						{
							// `Hashtable.Add` throws `ArgumentException` if the same `lm_name`
							// arrives twice. That exception derives from `SystemException`, so it
							// surfaces as `ServiceException`.
							helpHash.Add(row.lm_name, row.lm_description);
						}
						else if (row.lm_label.Length > 0)
						{
							helpHash.Add(row.lm_name, row.lm_label);
						}
						else
						{
							helpHash.Add(row.lm_name, "No help available.");
						}
						// This modifies the caller's list. Each name found in the results is
						// removed (first exact, case-sensitive match), so afterwards `fieldNames`
						// holds only the names that had no row.
						fieldNames.Remove(row.lm_name);
					}
				}

				// Every requested name that the procedure did not return still gets an entry. For
				// a request of `a,b` where only `a` matches, `b` maps to `No help available.`
				foreach (string fieldName in fieldNames)
				{
					helpHash.Add(fieldName, "No help available.");
				}
			}
			catch (System.SystemException e)
			{
				throw new ServiceException("Unable to retrieve help strings", e);
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}
			}

			return helpHash;
		}

		/// <summary>
		/// Get the users email address
		/// </summary>
		/// <param name="userid"></param>
		/// <returns></returns>
		public string GetResourceEmailAddress(string userid)
		{
			string emailAddress;
			IDbConnection conn = null;

			// `userid` is sent as the resource number. The statement is built before the
			// connection so that building it cannot leave an open connection behind.
			StoredProcStatement query = new StoredProcStatement("usp_re_GetEmailAddress");
			query.Parameters.Add(new Parameter("p_re_res_no", userid));
			
			try
			{
				conn = SqlManager.CreateConnection(true);
				IDbCommand command = query.Command;
				command.Connection = conn;
				// The result is cast directly to `string`. A `DBNull` result would make the cast
				// throw `InvalidCastException`, which the catch wraps.
				emailAddress = (string)SqlManager.ExecuteScalar(command);
			}
			catch (System.SystemException e)
			{
				throw new ServiceException("Unable to retrieve users emal address", e);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}

			return emailAddress;
		}


		/// <summary>
		/// Get attributes
		/// </summary>
		/// <returns></returns>
		public AttributesDataSet GetAttributes()
		{
			AttributesDataSet ds = new AttributesDataSet();

			StoredProcStatement query = new StoredProcStatement("usp_par_GetAttributes");
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				IDbCommand command = query.Command;
				command.Connection = conn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(command);
				da.Fill(ds.Attributes);
			}
			catch (System.SystemException e)
			{
				throw new ServiceException("Failed to retrieve attributes", e);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}

			return ds;
		}

        /// <summary>
        /// Change password
        /// </summary>
        public void ChangePassword(string userid, string newPassword)
        {
            // The update runs inside its own transaction, so the password change is either
            // committed in full or rolled back.
            IDbConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                conn = SqlManager.CreateConnection(true);
                // `BeginTransaction` is called right away, which relies on
                // `CreateConnection(true)` returning an open connection.
                tran = conn.BeginTransaction();

                StoredProcStatement query = new StoredProcStatement("usp_re_re_ChangePassword");
                query.Parameters.Add(new Parameter("p_re_res_no", userid));
                query.Parameters.Add(new Parameter("p_re_password", newPassword));

                IDbCommand command = query.Command;
                command.Connection = conn;
                // The command must be enlisted in the transaction explicitly. `SqlCommand` refuses
                // to run on a connection that has a pending local transaction unless its
                // `Transaction` property is set.
                command.Transaction = tran;
                SqlManager.ExecuteNonQuery(command);

                tran.Commit();
            }
            catch (System.SystemException e)
            {
                try
                {
                    // The empty catch keeps a failed rollback from replacing the original error.
                    // This includes the case where `tran` was never assigned because the
                    // connection or transaction could not be created.
                    tran.Rollback();
                }
                catch
                {
                }
                throw new ServiceException("Unable to change password", e);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State.Equals(ConnectionState.Open))
                    {
                        conn.Close();
                    }
                }
            }
        }

		/// <summary>
		/// Executes payroll password
		/// </summary>
		public DataSet PayrollPassword(string action, string userid, string password)
		{
			DataSet ds = new DataSet();
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);

				// An empty table with a `Password` column is created before filling. `Fill` then
				// maps a result column of that name into it and adds any other result columns
				// itself.
				ds.Tables.Add();
				ds.Tables[0].Columns.Add("Password");

				StoredProcStatement query = new StoredProcStatement("srvsys_plogin");
				// `action`, `userid` and `password` are passed through unchanged. What the action
				// values mean is decided by the procedure.
				query.Parameters.Add(new Parameter("p_action",action));
				query.Parameters.Add(new Parameter("p_userid",userid));
				query.Parameters.Add(new Parameter("p_password",password));

				IDbCommand command = query.Command;
				command.Connection = conn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(command);
				da.Fill(ds.Tables[0]);
			}
			catch (System.SystemException e)
			{
				throw new ServiceException("Payroll password", e);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}

			return ds;
		}

		/// <summary>
		/// Get background image
		/// </summary>
		public string GetBackgroundImage()
		{
			IDbConnection conn = null;
			string filename = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
		
				StoredProcStatement query = new StoredProcStatement("usp_ls_par_GetBackgroundImage");

				IDbCommand command = query.Command;
				command.Connection = conn;
				// Returns the first column of the first row as the image file name. A `DBNull`
				// value would fail the string cast and be wrapped as `ServiceException`.
				filename = (string)SqlManager.ExecuteScalar(command);
			}
			catch (System.SystemException e)
			{
				throw new ServiceException("Unable to retrieve background image", e);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}

			return filename;
		}

		/// <summary>
		/// Get a properties records
		/// </summary>
		/// <param name="lm_id"></param>
		/// <returns></returns>
		public ZlmPropertiesDataSet GetPropertiesRecord(int lm_id)
		{
			// This public wrapper only owns the connection and transaction. The lookup and the
			// not-found check live in the internal overload that takes a transaction.
			ZlmPropertiesDataSet zlmPropertiesDataSet = new ZlmPropertiesDataSet();
			IDbConnection conn = null;
			IDbTransaction tran = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				tran = conn.BeginTransaction();

				// Get the properties record
				zlmPropertiesDataSet = GetPropertiesRecord(lm_id, tran);

				// The commit ends a read-only transaction. It still has to run so the transaction
				// is finished before the connection is closed.
				tran.Commit();
			}
			catch (System.SystemException e)
			{
				try
				{
					// A rollback that fails is ignored so the `ServiceException` carries the
					// original cause.
					tran.Rollback();
				}
				catch
				{
				}
				throw new ServiceException("Get property error", e);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}

			return zlmPropertiesDataSet;
		}

		/// <summary>
		/// Runs on the caller's transaction, so it sees uncommitted changes made earlier in that
		/// same transaction. The caller must pass a transaction whose connection is open, and it
		/// keeps ownership of both the transaction and the connection.
		/// </summary>
		internal ZlmPropertiesDataSet GetPropertiesRecord(int lm_id, IDbTransaction tran)
		{
			ZlmPropertiesDataSet zlmPropertiesDataSet = new ZlmPropertiesDataSet();

			// Get the audit properties record
			StoredProcStatement query = new StoredProcStatement("usp_lm_GetPropertyRecord");
			query.Parameters.Add(new Parameter("p_lm_id", lm_id));

			IDbCommand command = query.Command;
			// The connection is taken from the transaction, so the command and the transaction
			// always share one connection.
			command.Connection = tran.Connection;
			command.Transaction = tran;
			DbDataAdapter da = SqlManager.CreateDataAdapter(command);
			da.Fill(zlmPropertiesDataSet.ZLM_Properties);

			// An empty result throws `ServiceException` with no inner exception. A caller can
			// therefore tell a missing `lm_id` apart from a database error.
			if (zlmPropertiesDataSet.ZLM_Properties.Rows.Count == 0)
			{
				throw new ServiceException("Properties record not found", null);
			}

			return zlmPropertiesDataSet;
		}

		/// <summary>
		/// Create a new audit properties record
		/// </summary>
		public ZlmPropertiesDataSet GetNewPropertyRecord()
		{
			try
			{
				ZlmPropertiesDataSet.ZLM_PropertiesRow ZLM_PropertiesRow = null;
				ZlmPropertiesDataSet zlmPropertiesDataSet = new ZlmPropertiesDataSet();
				// Builds a detached row with defaults. No database is touched here.
				ZLM_PropertiesRow = zlmPropertiesDataSet.ZLM_Properties.NewZLM_PropertiesRow();
				ZLM_PropertiesRow.lm_allow_delete = "N";
				ZLM_PropertiesRow.lm_audit = "N";
				ZLM_PropertiesRow.lm_description = "";
				ZLM_PropertiesRow.lm_func_group = "";
				ZLM_PropertiesRow.lm_generate = "Y";
				// An `lm_id` of 0 marks the record as new. Defaults also include `lm_type` 1, the
				// `Y`/`N` flags shown, and empty strings for the text fields.
				ZLM_PropertiesRow.lm_id = 0;
				ZLM_PropertiesRow.lm_label = "";
				ZLM_PropertiesRow.lm_name = "";
				ZLM_PropertiesRow.lm_type = 1;
				ZLM_PropertiesRow.lm_date_only = "N";
				ZLM_PropertiesRow.lm_merge = "N";
				ZLM_PropertiesRow.lm_par_type = "";
				
				// Adding the row gives it the `Added` state. Passing this data set to
				// `UpdateProperties` therefore sends `p_action` `Add` with `p_lm_id` 0.
				zlmPropertiesDataSet.ZLM_Properties.Rows.Add(ZLM_PropertiesRow);
				return zlmPropertiesDataSet;
			}
			catch (System.SystemException e)
			{
				throw new ServiceException("Create property error", e);
			}
		}

		/// <summary>
		/// Execute the filterable statement and retrieve full metadata
		/// </summary>
		/// <param name="sp"></param>
		/// <returns></returns>
		private ZlmPropertiesSearchDataSet ExecuteFullPropertiesSearch(StoredProcStatement sp)
		{
			// Shared by the two property searches. Each search builds its own statement with its
			// parameter, and this method runs it and fills the search table.
			ZlmPropertiesSearchDataSet zlmPropertiesSearchDataSet = new ZlmPropertiesSearchDataSet();
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				IDbCommand command = sp.Command;
				command.Connection = conn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(command);
				da.Fill(zlmPropertiesSearchDataSet.ZLM_Properties);
			}
			catch (System.SystemException e)
			{
				throw new ServiceException("Properties search error", e);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}

			return zlmPropertiesSearchDataSet;
		}

		/// <summary>
		/// Search by table
		/// </summary>
		/// <returns></returns>
		public ZlmPropertiesSearchDataSet SearchPropertiesByTables(string resNo)
		{
			StoredProcStatement query = new StoredProcStatement("usp_lm_SearchByTables");
			query.Parameters.Add(new Parameter("p_res_No", resNo));
			// `resNo` is passed as the procedure's `p_res_No` parameter. What it filters is
			// decided by the procedure.
			return ExecuteFullPropertiesSearch(query);
		}

		/// <summary>
		/// Search by fields
		/// </summary>
		/// <returns></returns>
		public ZlmPropertiesSearchDataSet SearchPropertiesByFields(string tableName)
		{
			StoredProcStatement query = new StoredProcStatement("usp_lm_SearchByFields");
			query.Parameters.Add(new Parameter("p_table", tableName));
			// The same search path as `SearchPropertiesByTables`, but with a table name as the
			// filter.
			return ExecuteFullPropertiesSearch(query);
		}

		/// <summary>
		/// Update properties records
		/// </summary>
		/// <param name="dsProperties"></param>
		public void UpdateProperties(ZlmPropertiesDataSet dsProperties)
		{
			// Wraps the row-by-row writes in one transaction, so either every added or modified
			// row is saved or none are.
			IDbConnection conn = null;
			IDbTransaction tran = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				tran = conn.BeginTransaction();

				//Insert new and updates
				UpdateProperties(dsProperties, tran);

				// The commit happens only after every row has been sent. Any failing row makes the
				// catch roll back all rows written before it.
				tran.Commit();
			}
			catch (System.SystemException e)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}
				throw new ServiceException("Unable to update properties", e);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}

		/// <summary>
		/// The caller supplies and owns the transaction and its open connection. The method does
		/// not call `AcceptChanges`, so the rows keep their `Added` or `Modified` state after the
		/// commit and would be sent again on another call.
		/// </summary>
		internal void UpdateProperties(ZlmPropertiesDataSet dsProperties, IDbTransaction tran)
		{
			// A null table means there is nothing to write, and the method returns without sending
			// anything.
			if (dsProperties.ZLM_Properties == null)
				return;

			foreach (ZlmPropertiesDataSet.ZLM_PropertiesRow row in dsProperties.ZLM_Properties.Rows)	//Insert new
			{
				string action = "";
				// The row state picks the action sent to the single update procedure. `Added` maps
				// to `Add` and `Modified` maps to `Modify`.
				switch (row.RowState)
				{
					case DataRowState.Added:
						action = "Add";
						break;
					case DataRowState.Modified:
						action = "Modify";
						break;
					// `Unchanged`, `Deleted` and `Detached` rows are skipped. Skipping them also
					// avoids reading field values from a deleted row, which would throw.
					default:
						continue;	//Note that we do not currently support delete in audit properties                    
				}

				StoredProcStatement query = new StoredProcStatement("usp_lm_UpdateParameters");
				query.Parameters.Add(new Parameter("p_action", action));
				query.Parameters.Add(new Parameter("p_lm_id", row.lm_id));
				query.Parameters.Add(new Parameter("p_lm_type", row.lm_type));
				query.Parameters.Add(new Parameter("p_lm_name", row.lm_name));
				query.Parameters.Add(new Parameter("p_lm_description", row.lm_description));
				query.Parameters.Add(new Parameter("p_lm_label", row.lm_label));
				query.Parameters.Add(new Parameter("p_lm_generate", row.lm_generate));
				query.Parameters.Add(new Parameter("p_lm_audit", row.lm_audit));
				query.Parameters.Add(new Parameter("p_lm_func_group", row.lm_func_group));
				query.Parameters.Add(new Parameter("p_lm_allow_delete", row.lm_allow_delete));
				query.Parameters.Add(new Parameter("p_lm_date_only", row.lm_date_only));

				// Merge and parameter type are sent only when the row holds a value. When they are
				// null the parameters are left out entirely, not sent as `DBNull`.
				if (!row.Islm_mergeNull())
				{
					query.Parameters.Add(new Parameter("p_lm_merge", row.lm_merge));
				}
				if (!row.Islm_par_typeNull())
				{
					query.Parameters.Add(new Parameter("p_lm_par_type", row.lm_par_type));
				}

				IDbCommand command = query.Command;
				command.Connection = tran.Connection;
				command.Transaction = tran;
				// One procedure call is made per changed row. For example, two added rows and one
				// modified row produce three calls within the same transaction.
				SqlManager.ExecuteNonQuery(command);
			}
		}

		/// <summary>
		/// Retrieve user security summary
		/// </summary>
		/// <returns>SecuritySummaryDataSet of required security records</returns>
		public SecuritySummaryDataSet GetUserSecuritySummary(string user, string flag)
		{
			SecuritySummaryDataSet ds = new SecuritySummaryDataSet();
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);

				StoredProcStatement query = new StoredProcStatement("usp_zz_ss_GetUserSecuritySummary");
				query.Parameters.Add(new Parameter("p_user", user));
				// `flag` is passed as `p_include_internal`. Its accepted values are decided by the
				// procedure.
				query.Parameters.Add(new Parameter("p_include_internal", flag));

				IDbCommand command = query.Command;
				command.Connection = conn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(command);
				da.Fill(ds.Security_Summary);
			}
			catch (System.SystemException e)
			{
				throw new ServiceException("Query search error", e);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}

			return ds;
		}

		/// <summary>
		/// Calculate interest
		/// </summary>
		/// <param name="InterestRateCode"></param>
		/// <param name="DateFrom"></param>
		/// <param name="DateTo"></param>
		/// <param name="Amount"></param>
		/// <returns></returns>
        public DataSet CalculateInterest(string InterestRateCode, DateTime DateFrom, DateTime DateTo, decimal Amount)
        {
        	DataSet ds = new DataSet();
        	IDbConnection conn = null;

        	try
        	{
        		conn = SqlManager.CreateConnection(true);

        		StoredProcStatement query = new StoredProcStatement("srvsys_interest");
        		query.Parameters.Add(new Parameter("p_par_code", InterestRateCode));
        		query.Parameters.Add(new Parameter("p_date_from", DateFrom));
        		query.Parameters.Add(new Parameter("p_date_to", DateTo));
        		query.Parameters.Add(new Parameter("p_amount", Amount));

        		IDbCommand command = query.Command;
        		command.Connection = conn;
        		DbDataAdapter da = SqlManager.CreateDataAdapter(command);
        		// Filling an untyped data set creates one table per result set, named `Table`,
        		// `Table1` and so on. The caller has to know the shape of the result.
        		da.Fill(ds);
        	}
        	catch (SystemException e)
        	{
        		throw new ServiceException("Unable to calculate interest", e);
        	}
        	finally
        	{
        		if (conn != null)
        		{
        			if (conn.State.Equals(ConnectionState.Open))
        			{
        				conn.Close();
        			}
        		}
        	}

        	return ds;
        }

		/// <summary>
		/// Retrieve amortisation values where option is known duration
		/// </summary>
		/// <returns></returns>
        public DataSet GetAmortisationKnownDuration(decimal Principal, decimal InterestRate, int Years, string RepaymentFrequency, DateTime StartDate)
        {
            // Option `I` sends the term in years and a zero repayment, so the procedure is given
            // the duration and a zero payment.
            return GetAmortisationDetails("I", Principal, InterestRate, Years, RepaymentFrequency, 0, StartDate);
        }

        /// <summary>
        /// Retrieve amortisation values whre option is known repayment
        /// </summary>
        /// <returns></returns>
        public DataSet GetAmortisationKnownRepayment(decimal Principal, decimal InterestRate, string RepaymentFrequency, decimal Repayment, DateTime StartDate)
        {
            // Option `S` sends a zero term and the given repayment, which is the reverse of
            // `GetAmortisationKnownDuration`.
            return GetAmortisationDetails("S", Principal, InterestRate, 0, RepaymentFrequency, Repayment, StartDate);
        }

		/// <summary>
		/// Retrieve amortisation values
		/// </summary>
		/// <param name="Option"></param>
		/// <param name="Principal"></param>
		/// <param name="InterestRate"></param>
		/// <param name="Years"></param>
		/// <param name="RepaymentFrequency"></param>
		/// <param name="Repayment"></param>
		/// <param name="StartDate"></param>
		/// <returns></returns>
        private DataSet GetAmortisationDetails(string Option, decimal Principal, decimal InterestRate, int Years, string RepaymentFrequency, decimal Repayment, DateTime StartDate)
        {
        	DataSet ds = new DataSet();
        	IDbConnection conn = null;

        	try
        	{
        		conn = SqlManager.CreateConnection(true);

        		StoredProcStatement query = new StoredProcStatement("srvsys_amort");
        		// Both public amortisation calls arrive here. Only the values of `Option`, `Years`
        		// and `Repayment` differ between them.
        		query.Parameters.Add(new Parameter("w_option", Option));
        		query.Parameters.Add(new Parameter("w_ppl", Principal));
        		query.Parameters.Add(new Parameter("w_intr", InterestRate));
        		query.Parameters.Add(new Parameter("w_yrs", Years));
        		query.Parameters.Add(new Parameter("w_incr", RepaymentFrequency));
        		query.Parameters.Add(new Parameter("w_pmt", Repayment));
        		query.Parameters.Add(new Parameter("w_sdate", StartDate));

        		IDbCommand command = query.Command;
        		command.Connection = conn;
        		DbDataAdapter da = SqlManager.CreateDataAdapter(command);
        		da.Fill(ds);
        	}
        	catch (SystemException e)
        	{
        		throw new ServiceException("Unable to calculate Amortisation", e);
        	}
        	finally
        	{
        		if (conn != null)
        		{
        			if (conn.State.Equals(ConnectionState.Open))
        			{
        				conn.Close();
        			}
        		}
        	}

        	return ds;
        }

		/// <summary>
		/// Retrieve audit trail
		/// </summary>
		/// <returns></returns>
        public AuditTrailDataSet GetAuditTrail(string Table, int ID, string UserID)
        {
        	AuditTrailDataSet ds = new AuditTrailDataSet();
        	IDbConnection conn = null;

        	try
        	{
        		conn = SqlManager.CreateConnection(true);

        		StoredProcStatement query = new StoredProcStatement("usp_zz_GetAuditTrail");
        		query.Parameters.Add(new Parameter("p_table", Table));
        		query.Parameters.Add(new Parameter("p_id", ID));
        		// `p_key` is always sent as an empty string, so callers can only look up audit
        		// rows by table and numeric id.
        		query.Parameters.Add (new Parameter ("p_key", ""));
        		query.Parameters.Add(new Parameter("p_user_id", UserID));

        		IDbCommand command = query.Command;
        		command.Connection = conn;
        		DbDataAdapter da = SqlManager.CreateDataAdapter(command);
        		da.Fill(ds.AuditTrail);
        	}
        	catch (SystemException e)
        	{
        		throw new ServiceException("Unable to retrieve audit trail for table:" + Table, e);
        	}
        	finally
        	{
        		if (conn != null)
        		{
        			if (conn.State.Equals(ConnectionState.Open))
        			{
        				conn.Close();
        			}
        		}
        	}

        	return ds;
        }

		/// <summary>
		/// Retrieves resource budget audit trail
		/// </summary>
		/// <param name="yearInd"></param>
		/// <param name="resource"></param>
		/// <param name="uptoDate"></param>
		/// <returns></returns>
        public DataSet GetResourceBudgetAuditTrail(string yearInd, string resource, DateTime uptoDate)
        {
        	DataSet ds = new DataSet();
        	IDbConnection conn = null;

        	try
        	{
        		conn = SqlManager.CreateConnection(true);

        		StoredProcStatement query = new StoredProcStatement("usp_re_rt_AuditAll");
        		query.Parameters.Add(new Parameter("p_rt_act_date", uptoDate));
        		query.Parameters.Add(new Parameter("p_year_ind", yearInd));
        		// The same resource is sent as both ends of the range, which limits the audit to
        		// that one resource.
        		query.Parameters.Add(new Parameter("p_res_no_from", resource));
        		query.Parameters.Add(new Parameter("p_res_no_to", resource));

        		IDbCommand command = query.Command;
        		command.Connection = conn;
        		DbDataAdapter da = SqlManager.CreateDataAdapter(command);
        		da.Fill(ds);
        	}
        	catch (SystemException e)
        	{
        		throw new ServiceException("Unable to retrieve resource budget audit trail for resource: " + resource, e);
        	}
        	finally
        	{
        		if (conn != null)
        		{
        			if (conn.State.Equals(ConnectionState.Open))
        			{
        				conn.Close();
        			}
        		}
        	}

        	return ds;
        }

		/// <summary>
		/// Change locations
		/// </summary>
		/// <returns></returns>
        public ChangeLocationsDataSet ChangeLocations(string UserID)
        {
			StoredProcStatement query;
			IDbCommand command;
			ChangeLocationsDataSet ds = new ChangeLocationsDataSet();
        	IDbConnection conn = null;

        	try
        	{
        		conn = SqlManager.CreateConnection(true);

        		query = new StoredProcStatement("usp_sys_ChangeLocations");
        		query.Parameters.Add(new Parameter("w_login_user", UserID));

				command = query.Command;
        		command.Connection = conn;
        		DbDataAdapter da = SqlManager.CreateDataAdapter(command);
        		// The procedure's result is filled into the `ChangeLocations` table. The `UserID`
        		// argument is sent as `w_login_user`.
        		da.Fill(ds.ChangeLocations);
        	}
        	catch (SystemException e)
        	{
        		throw new ServiceException("Unable to change locations", e);
        	}
        	finally
        	{
				// conn is null if CreateConnection threw, so Close is then skipped.
				if (conn != null)
				{
					conn.Close();
				}
			}

        	return ds;
        }

		/// <summary>
		/// Get a deletion data set
		/// </summary>
		/// <returns></returns>
		public static DeleteDataSet GetDeleteDataSet(int id, DateTime act_date, string act_user)
		{
			// Static and free of database access. It only packages an id, action date and user
			// into a one-row delete data set.
			DeleteDataSet ds = new DeleteDataSet();
			DeleteDataSet.DeleteRow drDelete = ds.Delete.NewDeleteRow();
			drDelete.id = id;
			drDelete.act_date = act_date;
			drDelete.act_user = act_user;

			// `AddDeleteRow` attaches the row, so the returned data set always holds exactly one
			// `Delete` row.
			ds.Delete.AddDeleteRow(drDelete);

			return ds;
		}

		#region Cashbook

		/// <summary>
		/// Gets the interest rate based on a mode of payment
		/// </summary>
		/// <param name="mop">Mode of payment</param>
		/// <returns>Interest rate to apply based on the mode of payment</returns>
		public decimal GetInterestRate(string mop)
		{
			// The connection is created outside the `try`, so a failure to connect propagates as
			// the original exception, not as `ServiceException`.
			IDbConnection conn = SqlManager.CreateConnection(true);

			try
			{
				StoredProcStatement query = new StoredProcStatement("srvcm_get_rate");
				query.Parameters.Add(new Parameter("p_mop", mop));

				// Two output parameters are declared with `DBNull` as their starting value. The
				// type output is sized to 4 characters. Only the rate is read back after the call.
				query.Parameters.Add(new Parameter("p_int_type", System.DBNull.Value, ParameterDirection.Output, DbType.String, 4));
				query.Parameters.Add(new Parameter("p_int_rate", System.DBNull.Value, ParameterDirection.Output, DbType.Decimal, 0));

				IDbCommand command = query.Command;
				command.Connection = conn;

				SqlManager.ExecuteNonQuery(command);

				// Output values are read by their `@`-prefixed names. `Convert.ToDecimal` throws
				// `InvalidCastException` on `DBNull`, and that is wrapped below.
				decimal interestRate = System.Convert.ToDecimal(((IDbDataParameter)command.Parameters["@p_int_rate"]).Value);

				return interestRate;
			}
			catch (System.SystemException e)
			{
				throw new ServiceException("Failed to get interest rate for mop", e);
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
		/// Gets an interest and final repayment summary, given the total repayment
		/// amount, the frequency of repayment, and the size per repayment.
		/// </summary>
		/// <param name="repayAmount">Total repayment amount</param>
		/// <param name="interestCode">Code for the level of interest</param>
		/// <param name="increment">Frequency of repayments (M=Month, Q=Quarter)</param>
		/// <param name="installAmount">Size of repayments</param>
		/// <param name="startDate">Starting date of repayments</param>
		/// <returns></returns>
		public RepaymentInfo GetRepaymentSummary(decimal repayAmount, string interestCode, string increment, decimal installAmount, DateTime startDate)
		{
			// As in `GetInterestRate`, a connection failure is not wrapped because
			// `CreateConnection` runs before the `try`.
			IDbConnection conn = SqlManager.CreateConnection(true);

			try
			{
				StoredProcStatement query = new StoredProcStatement("srvsys_amortsum");
				// The option is fixed to `S`, so the procedure solves from a known instalment
				// amount.
				query.Parameters.Add(new Parameter("w_option", "S"));
				query.Parameters.Add(new Parameter("w_ppl", repayAmount));
				query.Parameters.Add(new Parameter("w_int_type", interestCode));
				query.Parameters.Add(new Parameter("w_incr", increment));
				query.Parameters.Add(new Parameter("w_pmt", installAmount));
				query.Parameters.Add(new Parameter("w_sdate", startDate));

				// Four outputs are declared: rate, term, end date and total interest. Their values
				// are read back after `ExecuteNonQuery` returns.
				query.Parameters.Add(new Parameter("w_intr", 0, ParameterDirection.Output, DbType.Currency));
				query.Parameters.Add(new Parameter("w_trm", 0, ParameterDirection.Output, DbType.Int32));
				query.Parameters.Add(new Parameter("w_edate", System.DBNull.Value, ParameterDirection.Output, DbType.DateTime));
				query.Parameters.Add(new Parameter("w_interest", 0, ParameterDirection.Output, DbType.Currency));

				IDbCommand command = query.Command;
				command.Connection = conn;

				SqlManager.ExecuteNonQuery(command);

				// The outputs go to `RepaymentInfo` in this order: rate, term, end date, interest.
				// The direct casts throw `InvalidCastException` if any output comes back as
				// `DBNull` or with another type, and the catch wraps that.
				RepaymentInfo summary = new RepaymentInfo((decimal)((IDbDataParameter)command.Parameters["@w_intr"]).Value,
						(int)((IDbDataParameter)command.Parameters["@w_trm"]).Value,
						(DateTime)((IDbDataParameter)command.Parameters["@w_edate"]).Value,
						(decimal)((IDbDataParameter)command.Parameters["@w_interest"]).Value);

				return summary;
			}
			catch (System.SystemException e)
			{
				throw new ServiceException("Failed to get repayment summary", e);
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}
			}
		}
		#endregion Cashbook

		#region Document Management

            /// <summary>
            /// Returns all the document servers (mnemonics) configured
            /// </summary>
            /// <returns></returns>
            public ParametersDataSet GetDocumentServers() 
            {
                  ParametersManager parametersManager = new ParametersManager();
                  // Document servers are stored as parameters of type `DS`. This method only
                  // delegates to `ParametersManager` and adds no handling of its own.
                  ParametersDataSet ds = parametersManager.SearchByParType("DS", "ASC", true);

                  return ds;
            }

		/// <summary>
		/// Globally move documents based on mnemonic
		/// </summary>
		/// <returns></returns>
        public string GloballyMoveDocuments(string sourceFolder, string destinationFolder, string archiveSourceFolder, string archiveDestinationFolder, string mnemonicFrom, string mnemonicTo, string user)
        {
        	string returnValue = string.Empty;
        	// A connection failure propagates unwrapped because `CreateConnection` runs before the
        	// `try`.
        	IDbConnection conn = SqlManager.CreateConnection(true);

        	try
        	{
        		StoredProcStatement query = new StoredProcStatement("srvdm_dmmove");
        		query.Parameters.Add(new Parameter("w_from", sourceFolder));
        		query.Parameters.Add(new Parameter("w_to", destinationFolder));
        		query.Parameters.Add(new Parameter("w_from_archive", archiveSourceFolder));
        		query.Parameters.Add(new Parameter("w_to_archive", archiveDestinationFolder));
        		query.Parameters.Add(new Parameter("w_ds_from", mnemonicFrom));
        		query.Parameters.Add(new Parameter("w_ds_to", mnemonicTo));
        		query.Parameters.Add(new Parameter("w_login_user", user));

        		IDbCommand command = query.Command;
        		command.Connection = conn;
        		// The reader is disposed at the end of the `using` block, before `finally` closes
        		// the connection.
        		using (IDataReader reader = SqlManager.ExecuteReader(command))
                  {
        			if (reader.Read())
        			{
        				// Only the first column of the first row is read. If the procedure returns
        				// no rows, the method returns an empty string.
        				returnValue = reader.GetString(0);
        			}
        		}
        	}
        	catch (SystemException e)
        	{
        		throw new ServiceException("Failed to globally move documents", e);
        	}
        	finally
        	{
        		if (conn != null)
        		{
        			conn.Close();
        		}
        	}
        	return returnValue;
        }

		/// <summary>
		/// Given a file indicator and some file number in non-normal format, will return the normalised file number.
		/// </summary>
		/// <param name="fileInd">File indicator</param>
		/// <param name="fileNo">The file number for which to return the normalised file</param>
		/// <returns></returns>
        public int ResolveFileNo(string fileInd, string fileNo)
        {
        	// 0 is the result for an empty file number and for an unrecognised number that cannot
        	// be parsed.
        	int normalFileNo = 0;
        	// An empty `fileNo` returns 0 without calling any manager. A null `fileNo` throws
        	// `NullReferenceException` here.
        	if (fileNo.Length > 0)
        	{
        		// The indicator picks a resolver: `P` uses the employee manager, `C` the entity
        		// manager and `D` the records manager for packet numbers.
        		switch (fileInd)
        		{
        			case "P":
        				{
        					EmployeeManager empManager = new EmployeeManager();
        					normalFileNo = empManager.ResolveEmployeeNo(fileNo);
        					break;
        				}
        			case "C":
        				{
        					EntityManager entityManager = new EntityManager();
        					normalFileNo = entityManager.ResolveEntityNo(fileNo);
        					break;
        				}
        			case "D":
        				{
        					RecordsManagementManager recordsManager = new RecordsManagementManager();
        					normalFileNo = recordsManager.ResolvePacketNo(fileNo);
        					break;
        				}
        			default:
        				{
        					try
        					{
        						// Any other indicator treats `fileNo` as a plain integer. For
        						// example, `"123"` gives 123, `"12a"` hits `FormatException`, and
        						// `"99999999999"` hits `OverflowException`. Both failures leave
        						// the result at 0.
        						normalFileNo = Int32.Parse(fileNo);
        					}
        					catch (FormatException)
        					{
        					}
        					catch (OverflowException)
        					{
        					}
        					break;
        				}
        		}
        	}
        	return normalFileNo;
        }
		#endregion Document Management

		#endregion Public Methods
	}
}
