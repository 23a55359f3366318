using System;
using System.Data;

using SolriVex.Common;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Exception;

namespace SolriVex.PracticeManagement.ApplicationService.NewClientEnquiry 
{
	/// <summary>
	/// Provides methods to manage file alerts
	/// </summary>
	public class FileAlertManager : MarshalByRefObject
	{
		/// <summary>
		/// constructs the update proc statement for the specified data row. 
		/// Converts RowState to the appropriate Action string
		/// </summary>
		/// <param name="dataRow"></param>
		/// <param name="user"></param>
		/// <returns></returns>
		private static StoredProcStatement GetUpdateProc(NewClientDataSet.FileAlertsRow dataRow, string user)
		{
			// Any row that is not Added is sent as "Update", including Unchanged rows; Save sends
			// Deleted rows to the delete procedure instead.
			// Each call builds a new statement, so rows never share parameters.
			StoredProcStatement procStmt = new StoredProcStatement("gsp_nce_al_Update");

			string action = "Add";

			if (dataRow.RowState != DataRowState.Added)
			{
				action = "Update";
			}

			procStmt.Parameters.Add(new Parameter("p_action", action));
			// The action date is sent as InputOutput, so the procedure can pass back a new value
			// in this parameter. The row itself is not updated from it here.
			procStmt.Parameters.Add(new Parameter("p_al_act_date", dataRow.al_act_date, System.Data.ParameterDirection.InputOutput));
			// The user given to this method is recorded, not the al_act_user stored on the row.
			procStmt.Parameters.Add(new Parameter("p_al_act_user", user));
			procStmt.Parameters.Add(new Parameter("p_al_details", dataRow.al_details));
			procStmt.Parameters.Add(new Parameter("p_al_file_ind", dataRow.al_file_ind));
			procStmt.Parameters.Add(new Parameter("p_al_file_no", dataRow.al_file_no));
			procStmt.Parameters.Add(new Parameter("p_al_id", dataRow.al_id));

			return procStmt;
		}

		/// <summary>
		/// Searches and returns all the alerts
		/// </summary>
		/// <param name="maxRecords"></param>
		/// <returns></returns>
		public NewClientDataSet.FileAlertsDataTable Search(int maxRecords)
		{
			IDbConnection conn = null;

			try
			{
				conn = SolriVex.Sql.SqlManager.CreateConnection(true);

				StoredProcStatement procStmt = new StoredProcStatement("usp_nce_al_SearchAll");

				procStmt.Parameters.Add(new Parameter("p_max_records", maxRecords));

				IDbCommand objCmd = procStmt.Command;
                objCmd.Connection = conn;

				NewClientDataSet.FileAlertsDataTable resultDataTable = new NewClientDataSet.FileAlertsDataTable();

                System.Data.Common.DbDataAdapter objAdapter = SolriVex.Sql.SqlManager.CreateDataAdapter(objCmd);
				objAdapter.Fill(resultDataTable);

				return resultDataTable;
			}
			catch (SystemException e)
			{
				throw new ServiceException("File Alert Manager: Search Failed", e);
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
		/// Deletes the specified file alert
		/// </summary>
		/// <param name="id"></param>
		/// <param name="actionDate"></param>
		/// <param name="user"></param>
		public void Delete(int id, DateTime actionDate, string user)
		{
			IDbConnection conn = null;
			IDbTransaction trans = null;

			try
			{
				conn = SolriVex.Sql.SqlManager.CreateConnection(true);
				trans = conn.BeginTransaction();

				StoredProcStatement procStmt = new StoredProcStatement("gsp_nce_al_Delete");
				// The delete procedure gets an empty action string, unlike the revenue and matter
				// deletes, which send "Delete".
				procStmt.Parameters.Add(new Parameter("p_action", ""));
				procStmt.Parameters.Add(new Parameter("p_al_act_date", actionDate));
				procStmt.Parameters.Add(new Parameter("p_al_act_user", user));
				procStmt.Parameters.Add(new Parameter("p_al_id", id));

                IDbCommand cmd = procStmt.Command;
                cmd.Connection = conn;
                cmd.Transaction = trans;

                SolriVex.Sql.SqlManager.ExecuteNonQuery(cmd);

				trans.Commit();
			}
			catch (SystemException e)
			{
				if (trans != null)
				{
					// Rollback is skipped when BeginTransaction was never reached. Unlike the
					// revenue manager, a failing Rollback here is not caught and takes the place
					// of the original exception.
					trans.Rollback();
				}

				throw new ServiceException("File Alert Manager: Failed to delete record", e);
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
		/// Saves the file alert records
		/// </summary>
		/// <param name="dataTable"></param>
		public void Save(NewClientDataSet.FileAlertsDataTable dataTable, string user)
		{
			if (dataTable == null)
			{
				throw new ArgumentNullException("dataTable");
			}

			// An empty user counts as missing, because every saved row stamps this value as its
			// acting user.
			if (string.IsNullOrEmpty(user))
			{
				throw new ArgumentNullException("user");
			}

			IDbConnection conn = null;
			IDbTransaction trans = null;

			try
			{
				conn = SolriVex.Sql.SqlManager.CreateConnection(true);
				trans = conn.BeginTransaction();

				// Every row in the table is sent, deleted rows through the delete procedure, and all
				// of them are committed or rolled back together.
				foreach (NewClientDataSet.FileAlertsRow dataRow in dataTable)
				{
					StoredProcStatement procStmt;
					if (dataRow.RowState == DataRowState.Deleted)
					{
						procStmt = new StoredProcStatement("gsp_nce_al_Delete");
						procStmt.Parameters.Add(new Parameter("p_action", ""));
						procStmt.Parameters.Add(new Parameter("p_al_act_date", dataRow["al_act_date", DataRowVersion.Original]));
						procStmt.Parameters.Add(new Parameter("p_al_act_user", user));
						procStmt.Parameters.Add(new Parameter("p_al_id", dataRow["al_id", DataRowVersion.Original]));
					}
					else
					{
						procStmt = GetUpdateProc(dataRow, user);
					}

					IDbCommand objCmd = procStmt.Command;
                    objCmd.Connection = conn;
                    objCmd.Transaction = trans;

                    SolriVex.Sql.SqlManager.ExecuteNonQuery(objCmd);
				}

				trans.Commit();
			}
			catch (SystemException e)
			{
				if (trans != null)
				{
					trans.Rollback();
				}

				throw new ServiceException("File Alert Manager: Failed to save alert data", e);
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
