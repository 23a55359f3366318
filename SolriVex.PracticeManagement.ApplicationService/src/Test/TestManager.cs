/*
 * Reads and writes test modules, test cases, test parameters, test results and stored-procedure
 * metadata by calling stored procedures through SolriVex.Sql. Each method builds a
 * StoredProcStatement, adds its named parameters and binds the resulting command to a connection
 * from SqlManager.CreateConnection(true). Read methods fill one table of a new TestDataSet and
 * close the connection in a finally block. Batch update methods send every row over one shared
 * connection and transaction. Add and delete methods run a single non-query. An exception derived
 * from SystemException inside a method's try is rethrown as ServiceException, with the original as
 * its inner exception.
 */
using System;
using System.Data;
using System.Data.Common;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;

namespace SolriVex.PracticeManagement.ApplicationService.Test
{
	/// <summary>
	/// Deriving from MarshalByRefObject lets callers in another application domain use an instance
	/// through a proxy, so each call runs where the object was created.
	/// </summary>
	public class TestManager : MarshalByRefObject
	{
		public TestManager() { }


		/// <summary>
		/// Returns a new TestDataSet in which only test_modules is filled, so callers get a
		/// separate copy on each call.
		/// </summary>
		public TestDataSet GetTestModules()
		{
			var testDataSet = new TestDataSet();
			// The connection is created before the try, so an exception from CreateConnection
			// reaches the caller unwrapped and the finally block does not run.
			IDbConnection connection = SqlManager.CreateConnection(true);

			try
			{
				StoredProcStatement statement = new StoredProcStatement("usp_tst_LoadTestModules");
				IDbCommand command = statement.Command;
				command.Connection = connection;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
				// Fill adds the rows the procedure returns to test_modules; an empty result leaves
				// that table with no rows rather than raising an error.
				adapter.Fill(testDataSet.test_modules);
			}
			catch (SystemException sysEx)
			{
				throw new ServiceException("Load Test Modules Error", sysEx);
			}
			finally
			{
				// Closing in finally releases the connection whether Fill succeeds or throws, and
				// the null check skips Close when no connection object was returned.
				connection?.Close();
			}

			return testDataSet;
		}


		/// <summary>
		/// Fills test_cases with the rows returned for one case id; other tables in the returned
		/// set stay empty.
		/// </summary>
		public TestDataSet GetTestCase(int caseId)
		{
			var testDataSet = new TestDataSet();
			IDbConnection connection = SqlManager.CreateConnection(true);

			try
			{
				StoredProcStatement statement = new StoredProcStatement("usp_tst_LoadTestCase");
				statement.Parameters.Add(new Parameter("p_case_id", caseId));
				IDbCommand command = statement.Command;
				command.Connection = connection;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
				adapter.Fill(testDataSet.test_cases);
			}
			catch (SystemException sysEx)
			{
				// This uses the same message as GetTestCases, so the inner exception, not the
				// text, shows which call failed.
				throw new ServiceException("Load Test Cases Error", sysEx);
			}
			finally
			{
				connection?.Close();
			}

			return testDataSet;
		}


		/// <summary>
		/// Fills test_cases with the rows the procedure returns for the given module id, using the
		/// same table that GetTestCase fills.
		/// </summary>
		public TestDataSet GetTestCases(int moduleId)
		{
			var testDataSet = new TestDataSet();
			IDbConnection connection = SqlManager.CreateConnection(true);

			try
			{
				StoredProcStatement statement = new StoredProcStatement("usp_tst_LoadTestCases");
				statement.Parameters.Add(new Parameter("p_module_id", moduleId));
				IDbCommand command = statement.Command;
				command.Connection = connection;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
				adapter.Fill(testDataSet.test_cases);
			}
			catch (SystemException sysEx)
			{
				throw new ServiceException("Load Test Cases Error", sysEx);
			}
			finally
			{
				connection?.Close();
			}

			return testDataSet;
		}


		/// <summary>
		/// Fills test_parameters for one case; the rows can later be edited and passed to
		/// UpdateTestParameters, which acts on their RowState.
		/// </summary>
		public TestDataSet GetTestParameters(int caseId)
		{
			var testDataSet = new TestDataSet();
			IDbConnection connection = SqlManager.CreateConnection(true);

			try
			{
				StoredProcStatement statement = new StoredProcStatement("usp_tst_LoadTestParameters");
				statement.Parameters.Add(new Parameter("p_case_id", caseId));
				IDbCommand command = statement.Command;
				command.Connection = connection;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
				adapter.Fill(testDataSet.test_parameters);
			}
			catch (SystemException sysEx)
			{
				throw new ServiceException("Load Test Parameters Error", sysEx);
			}
			finally
			{
				connection?.Close();
			}

			return testDataSet;
		}


		/// <summary>
		/// Runs one procedure call with no explicit transaction, so it commits or fails as a single
		/// statement on the server side.
		/// </summary>
		public void DeleteTestModule(int moduleId)
		{
			try
			{
				StoredProcStatement statement = new StoredProcStatement("usp_tst_DeleteTestModule");
				statement.Parameters.Add(new Parameter("p_module_id", moduleId));
				IDbCommand command = statement.Command;
				command.Connection = SqlManager.CreateConnection(true);

				SqlManager.ExecuteNonQuery(command);
			}
			catch (SystemException sysEx)
			{
				throw new ServiceException("Unable to update delete test module", sysEx);
			}
		}


		/// <summary>
		/// Same pattern as DeleteTestModule, keyed by case id.
		/// </summary>
		public void DeleteTestCase(int caseId)
		{
			try
			{
				StoredProcStatement statement = new StoredProcStatement("usp_tst_DeleteTestCase");
				statement.Parameters.Add(new Parameter("p_case_id", caseId));
				IDbCommand command = statement.Command;
				command.Connection = SqlManager.CreateConnection(true);

				SqlManager.ExecuteNonQuery(command);
			}
			catch (SystemException sysEx)
			{
				throw new ServiceException("Unable to update delete test case", sysEx);
			}
		}


		/// <summary>
		/// Inserts only the first row of test_modules, ignores any later rows, and returns the
		/// procedure's return value. Example: an empty table skips the call and returns -1.
		/// </summary>
		public int AddTestModule(TestDataSet ds)
		{
			// -1 is what the caller gets when there is no row to insert.
			int retVal = -1;

			try
			{
				if (ds.test_modules.Rows.Count > 0)
				{
					TestDataSet.test_modulesRow testModuleRow = (TestDataSet.test_modulesRow) ds.test_modules.Rows[0];

					StoredProcStatement statement = new StoredProcStatement("usp_tst_InsertTestModule");
					statement.Parameters.Add(new Parameter("p_module_name", testModuleRow.module_name));
					statement.Parameters.Add(new Parameter("p_module_desc", testModuleRow.module_desc));
					// A ReturnValue parameter carries no input; its value is written by the
					// provider after the command runs, which is why it starts as null.
					statement.Parameters.Add(new Parameter("retVal", null, ParameterDirection.ReturnValue));
					IDbCommand command = statement.Command;
					command.Connection = SqlManager.CreateConnection(true);

					SqlManager.ExecuteNonQuery(command);

					// The lookup uses "@retVal" while the parameter was added as "retVal", so it
					// depends on the built command naming it with an "@" prefix.
					IDataParameter retValParameter = (IDataParameter) command.Parameters["@retVal"];
					// The cast needs the return value to arrive as a boxed int; anything else
					// throws here, and that exception is wrapped as ServiceException below.
					retVal = (int) retValParameter.Value;
				}
			}
			catch (SystemException sysEx)
			{
				throw new ServiceException("Unable to add test module", sysEx);
			}

			return retVal;
		}


		/// <summary>
		/// Sends every row of test_modules to the update procedure, whatever its RowState, inside
		/// one transaction, so either all rows are written or none.
		/// </summary>
		public void UpdateTestModules(TestDataSet ds)
		{
			IDbConnection connection = SqlManager.CreateConnection(true);
			IDbTransaction transaction = null;

			try
			{
				transaction = connection.BeginTransaction();

				foreach (TestDataSet.test_modulesRow testModuleRow in ds.test_modules.Rows)
				{
					StoredProcStatement statement = new StoredProcStatement("usp_tst_UpdateTestModule");
					statement.Parameters.Add(new Parameter("p_module_id", testModuleRow.module_id));
					statement.Parameters.Add(new Parameter("p_module_name", testModuleRow.module_name));
					statement.Parameters.Add(new Parameter("p_module_desc", testModuleRow.module_desc));
					IDbCommand command = statement.Command;
					// Each command must be enlisted in the shared transaction on the same
					// connection; otherwise it would run outside it and survive a rollback.
					command.Transaction = transaction;
					command.Connection = connection;

					SqlManager.ExecuteNonQuery(command);
				}

				// Commit is reached only after every row's call has returned without throwing.
				transaction.Commit();
			}
			catch (SystemException sysEx)
			{
				// Rollback is attempted in its own try so that a failing rollback cannot replace
				// the original exception reported to the caller; transaction stays null if
				// BeginTransaction itself threw.
				try
				{
					transaction?.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Unable to update test modules", sysEx);
			}
			finally
			{
				connection.Close();
			}
		}


		/// <summary>
		/// Inserts only the first row of test_cases, including its module_id, and returns the
		/// procedure's return value. The method returns -1 when the table has no rows.
		/// </summary>
		public int AddTestCase(TestDataSet ds)
		{
			int retVal = -1;

			try
			{
				if (ds.test_cases.Rows.Count > 0)
				{
					TestDataSet.test_casesRow testCaseRow = (TestDataSet.test_casesRow) ds.test_cases.Rows[0];

					StoredProcStatement statement = new StoredProcStatement("usp_tst_InsertTestCase");
					statement.Parameters.Add(new Parameter("p_case_name", testCaseRow.case_name));
					statement.Parameters.Add(new Parameter("p_case_desc", testCaseRow.case_desc));
					statement.Parameters.Add(new Parameter("p_case_manager", testCaseRow.case_manager));
					statement.Parameters.Add(new Parameter("p_case_program", testCaseRow.case_program));
					statement.Parameters.Add(new Parameter("p_case_order", testCaseRow.case_order));
					statement.Parameters.Add(new Parameter("p_case_type", testCaseRow.case_type));
					statement.Parameters.Add(new Parameter("p_module_id", testCaseRow.module_id));
					statement.Parameters.Add(new Parameter("retVal", null, ParameterDirection.ReturnValue));
					IDbCommand command = statement.Command;
					command.Connection = SqlManager.CreateConnection(true);

					SqlManager.ExecuteNonQuery(command);

					IDataParameter retValParameter = (IDataParameter)command.Parameters["@retVal"];
					// As in AddTestModule, this reads the value the provider wrote into the
					// "@retVal" return parameter after execution.
					retVal = (int)retValParameter.Value;
				}
			}
			catch (SystemException sysEx)
			{
				throw new ServiceException("Unable to add test case", sysEx);
			}

			return retVal;
		}


		/// <summary>
		/// Writes every row of test_cases with its id and all seven fields in one transaction; a
		/// failure on any row rolls back the rows already sent.
		/// </summary>
		public void UpdateTestCases(TestDataSet ds)
		{
			IDbConnection connection = SqlManager.CreateConnection(true);
			IDbTransaction transaction = null;

			try
			{
				transaction = connection.BeginTransaction();

				foreach (TestDataSet.test_casesRow testCaseRow in ds.test_cases.Rows)
				{
					StoredProcStatement statement = new StoredProcStatement("usp_tst_UpdateTestCase");
					statement.Parameters.Add(new Parameter("p_case_id", testCaseRow.case_id));
					statement.Parameters.Add(new Parameter("p_case_name", testCaseRow.case_name));
					statement.Parameters.Add(new Parameter("p_case_desc", testCaseRow.case_desc));
					statement.Parameters.Add(new Parameter("p_case_manager", testCaseRow.case_manager));
					statement.Parameters.Add(new Parameter("p_case_program", testCaseRow.case_program));
					statement.Parameters.Add(new Parameter("p_case_order", testCaseRow.case_order));
                    statement.Parameters.Add(new Parameter("p_case_type", testCaseRow.case_type));
					statement.Parameters.Add(new Parameter("p_module_id", testCaseRow.module_id));
					IDbCommand command = statement.Command;
					command.Transaction = transaction;
					command.Connection = connection;

					SqlManager.ExecuteNonQuery(command);
				}

				// The commit covers all rows; nothing is visible as committed until this call
				// succeeds.
				transaction.Commit();
			}
			catch (SystemException sysEx)
			{
				try
				{
					transaction?.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Unable to update test case", sysEx);
			}
			finally
			{
				connection.Close();
			}
		}

		/// <summary>
		/// Sends only new and changed rows of test_parameters, tagging each with an action string,
		/// inside one transaction. Example: rows in states Added, Unchanged and Modified produce
		/// two procedure calls, one with "Add" and one with "Modify".
		/// </summary>
		public void UpdateTestParameters(TestDataSet ds)
		{
			IDbConnection connection = SqlManager.CreateConnection(true);
			IDbTransaction transaction = null;

			try
			{
				transaction = connection.BeginTransaction();

				foreach (TestDataSet.test_parametersRow testParameterRow in ds.test_parameters.Rows)
				{
					// The empty default never reaches the procedure, because every state other
					// than Added and Modified leaves the loop body through continue.
					string action = "";

					switch (testParameterRow.RowState)
					{
						case DataRowState.Added:
							action = "Add";
							break;
						case DataRowState.Modified:
							action = "Modify";
							break;
						// Unchanged, Deleted and Detached rows are skipped, so removing a row from
						// the table sends nothing to the database here.
						default:
							continue;
					}

					StoredProcStatement statement = new StoredProcStatement("usp_tst_UpdateTestParameter");
					statement.Parameters.Add(new Parameter("p_action", action));
					// For an Added row the id sent is whatever value the row currently holds; the
					// procedure receives it together with the "Add" action.
					statement.Parameters.Add(new Parameter("p_parameter_id", testParameterRow.parameter_id));
					statement.Parameters.Add(new Parameter("p_parameter_name", testParameterRow.parameter_name));
					statement.Parameters.Add(new Parameter("p_parameter_type", testParameterRow.parameter_type));
					statement.Parameters.Add(new Parameter("p_parameter_value", testParameterRow.parameter_value));
					statement.Parameters.Add(new Parameter("p_case_id", testParameterRow.case_id));
					IDbCommand command = statement.Command;
					command.Transaction = transaction;
					command.Connection = connection;

					SqlManager.ExecuteNonQuery(command);
				}

				// RowState is not reset after the commit, so the caller's rows still read as Added
				// or Modified and would be sent again by a second call.
				transaction.Commit();
			}
			catch (SystemException sysEx)
			{
				// The rollback failure is swallowed for the same reason as in UpdateTestModules,
				// keeping the original exception as the inner one.
				try
				{
					transaction?.Rollback();
				}
				catch
				{
				}

				throw new ServiceException("Unable to update test parameters", sysEx);
			}
			finally
			{
				connection.Close();
			}
		}


		/// <summary>
		/// Inserts the first row of test_results, if there is one, and reads no return value; an
		/// empty table makes the method do nothing.
		/// </summary>
		public void AddTestResult(TestDataSet ds)
		{
			try
			{
				if (ds.test_results.Rows.Count > 0)
				{
					TestDataSet.test_resultsRow testResultRow = (TestDataSet.test_resultsRow) ds.test_results.Rows[0];

					StoredProcStatement statement = new StoredProcStatement("usp_tst_InsertTestResult");
					statement.Parameters.Add(new Parameter("p_result_command", testResultRow.result_command));
					statement.Parameters.Add(new Parameter("p_result_return_value", testResultRow.result_return_value));
					statement.Parameters.Add(new Parameter("p_result_error_text", testResultRow.result_error_text));
					statement.Parameters.Add(new Parameter("p_result_start_time", testResultRow.result_start_time));
					statement.Parameters.Add(new Parameter("p_result_end_time", testResultRow.result_end_time));
					// The success flag is sent alongside the start and end times as recorded in
					// the row; no value is computed here.
					statement.Parameters.Add(new Parameter("p_result_success_ind", testResultRow.result_success_ind));
					statement.Parameters.Add(new Parameter("p_case_id", testResultRow.case_id));
					IDbCommand command = statement.Command;
					command.Connection = SqlManager.CreateConnection(true);

					SqlManager.ExecuteNonQuery(command);
				}
			}
			catch (SystemException sysEx)
			{
				throw new ServiceException("Unable to add test result", sysEx);
			}
		}


		/// <summary>
		/// Fills test_results with the rows the procedure returns for one case id.
		/// </summary>
		public TestDataSet GetTestResultsByCase(int caseId)
		{
			var testDataSet = new TestDataSet();
			IDbConnection connection = SqlManager.CreateConnection(true);

			try
			{
				StoredProcStatement statement = new StoredProcStatement("usp_tst_GetTestResultsByCase");
				statement.Parameters.Add(new Parameter("p_case_id", caseId));
				IDbCommand command = statement.Command;
				command.Connection = connection;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
				adapter.Fill(testDataSet.test_results);
			}
			catch (SystemException sysEx)
			{
				throw new ServiceException("Get test results error", sysEx);
			}
			finally
			{
				connection?.Close();
			}

			return testDataSet;
		}


		/// <summary>
		/// Fills the same test_results table as GetTestResultsByCase, with rows selected by module
		/// id.
		/// </summary>
		public TestDataSet GetTestResultsByModule(int moduleId)
		{
			var testDataSet = new TestDataSet();
			IDbConnection connection = SqlManager.CreateConnection(true);

			try
			{
				StoredProcStatement statement = new StoredProcStatement("usp_tst_GetTestResultsByModule");
				statement.Parameters.Add(new Parameter("p_module_id", moduleId));
				IDbCommand command = statement.Command;
				command.Connection = connection;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
				adapter.Fill(testDataSet.test_results);
			}
			catch (SystemException sysEx)
			{
				throw new ServiceException("Get test results error", sysEx);
			}
			finally
			{
				connection?.Close();
			}

			return testDataSet;
		}


		/// <summary>
		/// Removes one result by its id in a single call.
		/// </summary>
		public void DeleteTestResult(int resultId)
		{
			try
			{
				StoredProcStatement statement = new StoredProcStatement("usp_tst_DeleteTestResult");
				statement.Parameters.Add(new Parameter("p_result_id", resultId));
				IDbCommand command = statement.Command;
				command.Connection = SqlManager.CreateConnection(true);

				SqlManager.ExecuteNonQuery(command);
			}
			catch (SystemException sysEx)
			{
				throw new ServiceException("Unable to delete result", sysEx);
			}
		}


		/// <summary>
		/// Removes the results of one case; the message shares its text with
		/// DeleteTestResultsByModule, so the inner exception tells the two apart.
		/// </summary>
		public void DeleteTestResultsByCase(int caseId)
		{
			try
			{
				StoredProcStatement statement = new StoredProcStatement("usp_tst_DeleteTestResultsByCase");
				statement.Parameters.Add(new Parameter("p_case_id", caseId));
				IDbCommand command = statement.Command;
				command.Connection = SqlManager.CreateConnection(true);

				SqlManager.ExecuteNonQuery(command);
			}
			catch (SystemException sysEx)
			{
				throw new ServiceException("Unable to add delete results", sysEx);
			}
		}


		/// <summary>
		/// Removes the results selected by module id.
		/// </summary>
		public void DeleteTestResultsByModule(int moduleId)
		{
			try
			{
				StoredProcStatement statement = new StoredProcStatement("usp_tst_DeleteTestResultsByModule");
				statement.Parameters.Add(new Parameter("p_module_id", moduleId));
				IDbCommand command = statement.Command;
				command.Connection = SqlManager.CreateConnection(true);

				SqlManager.ExecuteNonQuery(command);
			}
			catch (SystemException sysEx)
			{
				throw new ServiceException("Unable to add delete results", sysEx);
			}
		}


		/// <summary>
		/// Fills test_stored_procedures from a procedure that takes no parameters.
		/// </summary>
		public TestDataSet GetStoredProcedures()
		{
			var testDataSet = new TestDataSet();
			IDbConnection connection = SqlManager.CreateConnection(true);

			try
			{
				StoredProcStatement statement = new StoredProcStatement("usp_tst_GetStoredProcedures");
				IDbCommand command = statement.Command;
				command.Connection = connection;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
				adapter.Fill(testDataSet.test_stored_procedures);
			}
			catch (SystemException sysEx)
			{
				throw new ServiceException("Load Stored Procedures Error", sysEx);
			}
			finally
			{
				connection?.Close();
			}

			return testDataSet;
		}


		/// <summary>
		/// Fills test_stored_procedure_parameters for one procedure name. The name is passed as a
		/// parameter value, not spliced into SQL text.
		/// </summary>
		public TestDataSet GetStoredProcedureParameters(string procedureName)
		{
			var testDataSet = new TestDataSet();
			IDbConnection connection = SqlManager.CreateConnection(true);

			try
			{
				StoredProcStatement statement = new StoredProcStatement("usp_tst_GetStoredProcedureParameters");
				statement.Parameters.Add(new Parameter("p_stored_procedure_name", procedureName));
				IDbCommand command = statement.Command;
				command.Connection = connection;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(command);
				adapter.Fill(testDataSet.test_stored_procedure_parameters);
			}
			catch (SystemException sysEx)
			{
				throw new ServiceException("Load Stored Procedure Parameters Error", sysEx);
			}
			finally
			{
				connection?.Close();
			}

			return testDataSet;
		}


	}

}
