using System;
using System.Data;
using System.Data.Common;

using SolriVex.Sql;
using SolriVex.PracticeManagement.DataSets;


using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;


namespace SolriVex.PracticeManagement.ApplicationService.Programs
{
    /// <summary>
    /// Derives from MarshalByRefObject so callers in another application domain reach one instance
    /// through a proxy, while the datasets passed in and out are sent by value.
    /// </summary>
    public class ProgramsManager : MarshalByRefObject
    {
        /// <summary>
		/// Method will get the Programs record specified
		/// </summary>
		/// <param name="prg_id">Id of the program</param>
		public ProgramsDataSet GetProgramsRecord(int prg_id)
		{
			IDbConnection conn = SqlManager.CreateConnection(true);
			IDbTransaction tran = null;
			try
			{
				tran = conn.BeginTransaction();
				ProgramsDataSet dsReturn = GetProgramsRecord(prg_id, tran);
				tran.Commit();
                // Return the dataset result
                return dsReturn;
            }
			catch (SystemException se)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Unable to get program record", se);
			}
			finally
			{
				if (conn != null)
				{
				    if (!conn.State.Equals(ConnectionState.Closed))
				    {
				        conn.Close();
				    }
				}
			}
		}

		/// <summary>
		/// Method will get the Programs record specified
		/// </summary>
		/// <param name="prg_id">Id of the program</param>
		/// <param name="tran">Transaction to run within</param>
		internal ProgramsDataSet GetProgramsRecord(int prg_id, IDbTransaction tran)
		{
			ProgramsDataSet dsData = new ProgramsDataSet();
			StoredProcStatement sp =
				new StoredProcStatement("usp_zz_prg_SearchById");
			sp.Parameters.Add(new Parameter("p_prg_ID", prg_id));
			IDbCommand command = sp.Command;
			command.Transaction = tran;
			command.Connection = tran.Connection;
			DbDataAdapter da = SqlManager.CreateDataAdapter(command);
			da.Fill(dsData.Programs);

            // Parameters are linked to a program by code, not by id, so they can only be fetched
            // after the program row has supplied its code.
            if (dsData.Programs.Rows.Count > 0)
            {
                sp = new StoredProcStatement("usp_zz_pp_SearchByProgramCode");
                // Only the first row is used; the search by id is expected to return at most one
                // program.
                sp.Parameters.Add(new Parameter("p_prg_code", dsData.Programs[0].prg_code));
                command = sp.Command;
                command.Transaction = tran;
                command.Connection = tran.Connection;
                da = SqlManager.CreateDataAdapter(command);
                da.Fill(dsData.ProgramParameters);
            }

			// This is a SystemException on purpose, so the public overload catches it, rolls back
			// and rethrows it as a ServiceException like any database failure.
			if (dsData.Programs.Rows.Count.Equals(0))
			{
				throw new SystemException("Invalid program, does not exist. Please contact the SolriVex Pty Ltd Help Desk.", null);
			}

			// Return successful result
			return dsData;
		}

		/// <summary>
		/// Method will execute a search for Program records and return a ProgramDataSet
		/// </summary>
		/// <param name="sp">Search statement to execute</param>
		/// <param name="allowDuplicates">Whether duplicate program rows are allowed</param>
		private ProgramsDataSet ExecuteSearch(StoredProcStatement sp, bool allowDuplicates = false)
		{
			IDbConnection conn = null;
			ProgramsDataSet dsReturn = new ProgramsDataSet();

            // With a primary key in place, Fill merges rows whose key matches into one row.
            // Clearing the key keeps every row the procedure returns, even rows with the same key.
            if (allowDuplicates)
            {
                dsReturn.Programs.PrimaryKey = null;
            }

			try
			{
				conn = SqlManager.CreateConnection(true);
				IDbCommand command = sp.Command;
				command.Connection = conn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(command);
				da.Fill(dsReturn.Programs);
			}
			catch (SystemException se)
			{
				throw new ServiceException("Unable to obtain program records", se);
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}
			}

			// Return the result
			return dsReturn;
		}

		#region SP wrappers
        public ProgramsDataSet SearchByUserType(string prg_user, int maxRecords)
        {
            // Get program related to user and user's level of licensing
            StoredProcStatement sp =
                new StoredProcStatement("usp_zz_prg_SearchByUserType");
            sp.Parameters.Add(new Parameter("p_prg_user", prg_user));
            sp.Parameters.Add(new Parameter("p_max_records", maxRecords));

            // Execute the statement and return the result
            return ExecuteSearch(sp);
        }

		public ProgramsDataSet SearchByProgramTitle(string program_name, string user_id, bool filterByLicencesAndSecurity)
		{
			// Take care of NULL parameter
			if (program_name == null || program_name.Length.Equals(0))
			{
				// A null or empty title becomes "%", so the procedure always gets a pattern and
				// never a null name.
				program_name = "%";
			}
			// Get program related to user and user's level of licensing
			StoredProcStatement sp =
				new StoredProcStatement("usp_zz_prg_SearchByProgramTitle");
            sp.Parameters.Add(new Parameter("p_user_id", user_id));
            sp.Parameters.Add(new Parameter("p_program_name", program_name));
            sp.Parameters.Add(new Parameter("p_filter_security", filterByLicencesAndSecurity));

			// Execute the statement and return the result
			return ExecuteSearch(sp, true);
		}

        public ProgramsDataSet SearchByProgramCodes(string programCodes)
        {
            StoredProcStatement sp =
               new StoredProcStatement("usp_zz_prg_SearchByProgramCodes");
            sp.Parameters.Add(new Parameter("p_program_codes", programCodes));

            // Execute the statement and return the result
            return ExecuteSearch(sp);
        }
		#endregion

		/// <summary>
		/// Method will update the Programs and Program Parameters tables
		/// </summary>
		/// <param name="dsPrograms">Programs and parameters to save</param>
		public void UpdateProgramsAndParameters(ProgramsDataSet dsPrograms)
		{
			// Programs and their parameters are saved in one transaction, so a failure in either
			// leaves both tables unchanged.
			IDbConnection conn = null;
			IDbTransaction tran = null;
			try
			{
				conn = SqlManager.CreateConnection(true);
				tran = conn.BeginTransaction();
				// Update changes to Programs table
				UpdatePrograms(dsPrograms, tran);
				// Update changes to Program Parameters table
				UpdateProgramParameters(dsPrograms, tran);
				// Persist data to database
				tran.Commit();
			}
			catch (SystemException se)
			{
				// Errors from Rollback are swallowed so that the original exception is the one
				// wrapped and rethrown. Only SystemException is caught; other exceptions pass
				// through unwrapped and without a rollback.
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new
					ServiceException("Unable to update program records", se);
			}
			finally
			{
				if (conn != null)
				{
                    if (!conn.State.Equals(ConnectionState.Closed))
                    {
                        conn.Close();
                    }
				}
			}
		}

		/// <summary>
		/// Method will update a row in the Programs table
		/// </summary>
		/// <param name="dsPrograms">Programs to save</param>
		public void UpdatePrograms(ProgramsDataSet dsPrograms)
		{
			IDbConnection conn = SqlManager.CreateConnection(true);
			IDbTransaction tran = null;
			try
			{
				tran = conn.BeginTransaction();
				// Update changes to Programs table
				UpdatePrograms(dsPrograms, tran);
				// Persist data to database
				tran.Commit();
			}
			catch (SystemException se)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new
					ServiceException("Unable to update programs", se);
			}
			finally
			{
				if (conn != null)
				{
                    if (!conn.State.Equals(ConnectionState.Closed))
                    {
                        conn.Close();
                    }
				}
			}
		}
		/// <summary>
		/// Method will update a row in the Programs table
		/// </summary>
		/// <param name="dsPrograms">Programs to save</param>
		/// <param name="tran">Transaction to run within</param>
		internal void UpdatePrograms(ProgramsDataSet dsPrograms, IDbTransaction tran)
		{
			foreach (ProgramsDataSet.ProgramsRow row in dsPrograms.Programs.Rows)
			{
				string mode = "";

				switch (row.RowState)
				{
					// Only added and modified rows are sent. Unchanged rows are skipped, and
					// deleted rows are skipped as well, because removal goes through
					// DeleteProgram.
					case (DataRowState.Added):
						mode = "Add";
						// New rows are stamped with the local server time before saving. Modified
						// rows keep whatever act date the caller set.
						row.prg_act_date = DateTime.Now;
						break;
					case (DataRowState.Modified):
						mode = "Modify";
						break;
					default:
						continue;
				}
				StoredProcStatement sp =
					new StoredProcStatement("gsp_zz_prg_Update");
				sp.Parameters.Add(new Parameter("p_action", mode));
				sp.Parameters.Add(new Parameter("p_prg_act_date", row.prg_act_date));
				sp.Parameters.Add(new Parameter("p_prg_act_user", row.prg_act_user));
				sp.Parameters.Add(new Parameter("p_prg_code", row.prg_code));
				sp.Parameters.Add(new Parameter("p_prg_help", row.prg_help));
				// The id is sent on both add and modify; the procedure picks the action from
				// p_action.
				sp.Parameters.Add(new Parameter("p_prg_id", row.prg_ID));
				sp.Parameters.Add(new Parameter("p_prg_image", row.prg_image));
                sp.Parameters.Add(new Parameter("p_prg_internal", row.prg_internal));
				sp.Parameters.Add(new Parameter("p_prg_options", row.prg_options));
				sp.Parameters.Add(new Parameter("p_prg_password", row.prg_password));
				sp.Parameters.Add(new Parameter("p_prg_program", row.prg_program));
				sp.Parameters.Add(new Parameter("p_prg_select", row.prg_select));
				sp.Parameters.Add(new Parameter("p_prg_title", row.prg_title));
				sp.Parameters.Add(new Parameter("p_prg_type", row.prg_type));
				sp.Parameters.Add(new Parameter("p_prg_user", row.prg_user));

				IDbCommand command = sp.Command;
				command.Transaction = tran;
				command.Connection = tran.Connection;
				SqlManager.ExecuteNonQuery(command);
			}
		}
		/// <summary>
		/// Method will delete the program specified
		/// </summary>
		/// <param name="dds">Programs to delete</param>
		public void DeleteProgram(DeleteDataSet dds)
		{

			IDbConnection conn = null;
			IDbTransaction tran = null;
			try
			{
				conn = SqlManager.CreateConnection(true);
				tran = conn.BeginTransaction();
				DeleteProgram(dds, tran);
				tran.Commit();
			}
			catch (SystemException se)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}

				throw new
					ServiceException("Unable to delete program", se);
			}
			finally
			{
				if (conn != null)
				{
                    if (!conn.State.Equals(ConnectionState.Closed))
                    {
                        conn.Close();
                    }
				}
			}
		}
		/// <summary>
		/// Method will delete the program specified
		/// </summary>
		/// <param name="dds">Programs to delete</param>
		/// <param name="tran">Transaction to run within</param>
		internal void DeleteProgram(DeleteDataSet dds, IDbTransaction tran)
		{

			// Each row of the DeleteDataSet deletes one program by id in the shared transaction.
			// An empty dataset commits with no changes.
			foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
			{
				StoredProcStatement sp =
				new StoredProcStatement("gsp_zz_prg_Delete");
				sp.Parameters.Add(new Parameter("p_action", "Delete"));
				sp.Parameters.Add(new Parameter("p_prg_act_date", row.act_date));
				sp.Parameters.Add(new Parameter("p_prg_act_user", row.act_user));
				sp.Parameters.Add(new Parameter("p_prg_id", row.id));
				IDbCommand command = sp.Command;
				command.Transaction = tran;
				command.Connection = tran.Connection;
				SqlManager.ExecuteNonQuery(command);
			}
		}

		/// <summary>
		/// Method will execute a search for Program Parameter records and return a ProgramsDataSet
		/// </summary>
		/// <param name="sp">Search statement to execute</param>
		private ProgramsDataSet ExecuteParameterSearch(StoredProcStatement sp)
		{
			ProgramsDataSet dsReturn = new ProgramsDataSet();
			IDbConnection conn = SqlManager.CreateConnection(true);
			try
			{
				IDbCommand command = sp.Command;
				command.Connection = conn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(command);
				da.Fill(dsReturn.ProgramParameters);
			}
			catch (SystemException se)
			{
				throw new ServiceException("Unable to obtain Program Parameters", se);
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}
			}

			// Return the result
			return dsReturn;
		}
		public ProgramsDataSet SearchByProgramCode(string prg_code)
		{
			// Get program related to program code
			StoredProcStatement sp =
			new StoredProcStatement("usp_zz_pp_SearchByProgramCode");
			sp.Parameters.Add(new Parameter("p_prg_code", prg_code));
			// Execute the statement and return the result
			return ExecuteParameterSearch(sp);
		}

		/// <summary>
		/// Method will update a row in the Program Parameter table
		/// </summary>
		/// <param name="ds">Program parameters to save</param>
		/// <param name="tran">Transaction to run within</param>
		internal void UpdateProgramParameters(ProgramsDataSet ds, IDbTransaction tran)
		{
			foreach (ProgramsDataSet.ProgramParametersRow row in ds.ProgramParameters.Rows)
			{
				// Every row that is not deleted is sent with the "Add" action, whatever its row
				// state, unchanged rows included. Deleted rows are skipped because their column
				// values can no longer be read.
				if (!row.RowState.Equals(DataRowState.Deleted))
				{
					StoredProcStatement sp =
					new StoredProcStatement("gsp_zz_pp_Update");
					sp.Parameters.Add(new Parameter("p_action", "Add"));
					sp.Parameters.Add(new Parameter("p_pp_act_date", row.pp_act_date));
					sp.Parameters.Add(new Parameter("p_pp_act_user", row.pp_act_user));
					sp.Parameters.Add(new Parameter("p_pp_default", row.pp_default));
					sp.Parameters.Add(new Parameter("p_pp_help", row.pp_help));
					sp.Parameters.Add(new Parameter("p_pp_id", row.pp_ID));
					sp.Parameters.Add(new Parameter("p_pp_label", row.pp_label));
					sp.Parameters.Add(new Parameter("p_pp_options", row.pp_options));
					sp.Parameters.Add(new Parameter("p_pp_order", row.pp_order));
					sp.Parameters.Add(new Parameter("p_pp_prg_code", row.pp_prg_code));
					sp.Parameters.Add(new Parameter("p_pp_token", row.pp_token));
					sp.Parameters.Add(new Parameter("p_pp_type", row.pp_type));
					IDbCommand command = sp.Command;
					command.Transaction = tran;
					command.Connection = tran.Connection;
					SqlManager.ExecuteNonQuery(command);
				}
			}
		}

		/// <summary>
		/// Method will delete a row from the Program Layout table
		/// </summary>
		/// <param name="dds">Program layouts to delete</param>
		public void DeleteProgramLayout(DeleteDataSet dds)
		{
			IDbConnection conn = null;
			try
			{
				conn = SqlManager.CreateConnection(true);
				// No transaction is used here, so each layout delete takes effect on its own. If a
				// later row fails, the rows before it stay deleted.
				foreach (DeleteDataSet.DeleteRow row in dds.Delete.Rows)
				{
					StoredProcStatement sp =
					new StoredProcStatement("gsp_zz_pl_Delete");
					sp.Parameters.Add(new Parameter("p_action", "Delete"));
					// The row's id column holds the layout code.
					sp.Parameters.Add(new Parameter("p_pl_code", row.id));
					sp.Parameters.Add(new Parameter("p_pl_act_date", row.act_date));
					sp.Parameters.Add(new Parameter("p_pl_act_user", row.act_user));
					IDbCommand command = sp.Command;
					command.Connection = conn;
					SqlManager.ExecuteNonQuery(command);
				}
			}
			catch (SystemException se)
			{
				throw new
					ServiceException("Unable to delete Program Layout", se);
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
		/// Method will get the Program Layout record specified
		/// </summary>
		/// <param name="code">Code of the program layout</param>

		public ProgramsDataSet GetProgramLayout(string code)
		{
			ProgramsDataSet dsData = new ProgramsDataSet();
			IDbConnection conn = null;
			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement sp =
				new StoredProcStatement("usp_zz_pl_SearchByCode");
				sp.Parameters.Add(new Parameter("p_pl_code", code));
				IDbCommand command = sp.Command;
				command.Connection = conn;
				DbDataAdapter da = SqlManager.CreateDataAdapter(command);
				// An unknown code gives an empty ProgramLayout table, not an exception.
				da.Fill(dsData.ProgramLayout);
			}
			catch (SystemException se)
			{
				throw new ServiceException("Unable to get Program Layout", se);
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}
			}
			return dsData;
		}

		public void UpdateProgramLayout(ProgramsDataSet dsPrograms)
		{
			// As with layout deletes, each row is saved on its own without a transaction. A
			// failure part way through keeps the rows already written.
			IDbConnection conn = SqlManager.CreateConnection(true);
			try
			{
				foreach (ProgramsDataSet.ProgramLayoutRow row in dsPrograms.ProgramLayout.Rows)
				{
					string mode = "";

					switch (row.RowState)
					{
						case (DataRowState.Added):
							mode = "Add";
							// New layouts get the local server time as their act date. Modified
							// layouts keep the date the caller supplied.
							row.pl_act_date = DateTime.Now;
							break;
						case (DataRowState.Modified):
							mode = "Modify";
							break;
						// Unchanged and deleted layout rows are not sent. Deleting a layout goes
						// through DeleteProgramLayout.
						default:
							continue;
					}

					StoredProcStatement sp =
					new StoredProcStatement("gsp_zz_pl_Update");
					sp.Parameters.Add(new Parameter("p_action", mode));
					sp.Parameters.Add(new Parameter("p_pl_code", row.pl_code));
					sp.Parameters.Add(new Parameter("p_pl_layout", row.pl_layout));
					sp.Parameters.Add(new Parameter("p_pl_act_date", row.pl_act_date));
					sp.Parameters.Add(new Parameter("p_pl_act_user", row.pl_act_user));
					IDbCommand command = sp.Command;
					command.Connection = conn;
					SqlManager.ExecuteNonQuery(command);
				}
			}
			catch (SystemException se)
			{
				// Failures while saving are reported with this message as well.
				throw new ServiceException("Unable to obtain Program Layout", se);
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}
			}
		}
    }
}
