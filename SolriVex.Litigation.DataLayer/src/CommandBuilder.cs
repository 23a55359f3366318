using System;
using System.Data;
using System.Data.Common;

using SolriVex.Sql;

namespace SolriVex.Litigation.DataLayer
{
	/// <summary>
	/// Builds the insert, update and delete stored-procedure commands a data adapter needs to save
	/// one table, all bound to the same connection and transaction so a save commits or rolls back
	/// as one.
	/// </summary>
	public class CommandBuilder
	{
		private StoredProcedure insert;
		private StoredProcedure update;
		private StoredProcedure delete;

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="connection">
		/// The database connection.
		/// </param>
		/// <param name="transaction">
		/// The database transaction.
		/// </param>
		/// <param name="group">
		/// The stored procedure group; for example, "cr" for a Contact Record.
		/// </param>
		/// <param name="type">
		/// The stored procedure type; for example, "Address" for an Address.
		/// </param>
		/// <param name="actionUser">
		/// The action user for the action.
		/// </param>
		public CommandBuilder
		(IDbConnection connection,
		IDbTransaction transaction,
		string group,
		string type,
		string actionUser)
		{
			// Insert and update both call the "_update" procedure; the "p_action" parameter ("Add"
			// or "Modify") tells the procedure which work to do.
			this.insert = new StoredProcedure("gsp_" + group + "_" + type + "_update", connection, transaction);
			this.update = new StoredProcedure("gsp_" + group + "_" + type + "_update", connection, transaction);
			this.delete = new StoredProcedure("gsp_" + group + "_" + type + "_delete", connection, transaction);

			// For group "ls" and type "dt" this builds "gsp_ls_dt_update" with "@p_action",
			// "@p_dt_act_user", "@p_dt_act_date" and "@p_dt_id".
			SetBaseParameters(this.insert, type, "Add", type + "_id", actionUser, true, type + "_act_user");
			SetBaseParameters(this.update, type, "Modify", type + "_id", actionUser, true, type + "_act_user");
			SetBaseParameters(this.delete, type, "Delete", type + "_id", actionUser, false, type + "_act_user");
		}

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="connection">
		/// The database connection.
		/// </param>
		/// <param name="group">
		/// The stored procedure group; for example, "cr" for a Contact Record.
		/// </param>
		/// <param name="type">
		/// The stored procedure type; for example, "Address" for an Address.
		/// </param>
		/// <param name="actionUser">
		/// The action user for the action.
		/// </param>
		/// <param name="idField">
		/// The table identifier field.
		/// </param>
		public CommandBuilder
		(IDbConnection connection,
		IDbTransaction transaction,
		string group,
		string type,
		string actionUser,
		string idField)
		{
			// Same as the constructor above, except the key column name comes from the caller
			// rather than being built as type + "_id".
			this.insert = new StoredProcedure("gsp_" + group + "_" + type + "_update",
				connection, transaction);
			this.update = new StoredProcedure("gsp_" + group + "_" + type + "_update",
				connection, transaction);
			this.delete = new StoredProcedure("gsp_" + group + "_" + type + "_delete",
				connection, transaction);

			// Only insert and update send the key back as output, so a new row picks up the
			// identifier the procedure assigns.
			SetBaseParameters(this.insert, type, "Add", idField, actionUser, true, type + "_act_user");
			SetBaseParameters(this.update, type, "Modify", idField, actionUser,	true, type + "_act_user");
			SetBaseParameters(this.delete, type, "Delete", idField, actionUser, false, type + "_act_user");
		}

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="connection">
		/// The database connection.
		/// </param>
		/// <param name="group">
		/// The stored procedure group; for example, "cr" for a Contact Record.
		/// </param>
		/// <param name="type">
		/// The stored procedure type; for example, "Address" for an Address.
		/// </param>
		/// <param name="actionUser">
		/// The action user for the action.
		/// </param>
		/// <param name="idField">
		/// The table identifier field.
		/// </param>
		/// <param name="actUserColumn">
		/// The action user column name.
		/// </param>
		public CommandBuilder
		(IDbConnection connection,
		IDbTransaction transaction,
		string group,
		string type,
		string actionUser,
		string idField,
		string actUserColumn)
		{
			// Same as the constructor above, but the caller also names the action-user column
			// instead of type + "_act_user".
			this.insert = new StoredProcedure("gsp_" + group + "_" + type + "_update",
				connection, transaction);
			this.update = new StoredProcedure("gsp_" + group + "_" + type + "_update",
				connection, transaction);
			this.delete = new StoredProcedure("gsp_" + group + "_" + type + "_delete",
				connection, transaction);

			SetBaseParameters(this.insert, type, "Add", idField, actionUser, true, actUserColumn);
			SetBaseParameters(this.update, type, "Modify", idField, actionUser, true, actUserColumn);
			SetBaseParameters(this.delete, type, "Delete", idField,	actionUser, false, actUserColumn);
		}

		/// <summary>
		/// Adds a parameter.
		/// </summary>
		/// <param name="parameterName">
		/// Name of the parameter.
		/// </param>
		/// <param name="dbType">
		/// The DbType.
		/// </param>
		/// <param name="size">
		/// The parameter size.
		/// </param>
		/// <param name="sourceColumn">
		/// The source column name
		/// </param>
		public void AddParameter
			(string parameterName, SqlDbType dbType, int size, string sourceColumn)
		{
			// Column parameters go only on insert and update; delete needs only the key, date and
			// user set up in SetBaseParameters.
			this.insert.AddParameter(parameterName, dbType, size, sourceColumn);
			this.update.AddParameter(parameterName, dbType, size, sourceColumn);
		}

		/// <summary>
		/// Adds a parameter.
		/// </summary>
		/// <param name="parameterName">
		/// Name of the parameter.
		/// </param>
		/// <param name="dbType">
		/// The DbType.
		/// </param>
		/// <param name="size">
		/// The parameter size.
		/// </param>
		/// <param name="sourceColumn">
		/// The source column name
		/// </param>
		/// <param name="direction">
		/// The direction.
		/// </param>
		public void AddParameter
			(string parameterName, SqlDbType dbType, int size, string sourceColumn,
			ParameterDirection direction)
		{
			this.insert.AddParameter(parameterName, dbType, size, sourceColumn, direction);
			this.update.AddParameter(parameterName, dbType, size, sourceColumn, direction);
		}

		/// <summary>
		/// Updates a data set.
		/// </summary>
		/// <param name="ds">
		/// The data set.
		/// </param>
		/// <param name="sourceTable">
		/// The source table.
		/// </param>
		/// <returns>
		/// The data set.
		/// </returns>
		public DataSet Update(DataSet ds, string sourceTable)
		{
			// The three commands must already share this builder's connection and transaction; the
			// caller opens, commits and closes them.
			DbDataAdapter adapter = SqlManager.CreateDataAdapter(this.insert.Command,
				this.update.Command, this.delete.Command);
			adapter.Update(ds, sourceTable);
			return ds;
		}

		/// <summary>
		/// Adds the parameters that every generated procedure takes. The action-date parameter is
		/// InputOutput, so the date the procedure writes back is copied into the row, where it can
		/// be compared on the next save.
		/// </summary>
		private static void SetBaseParameters
			(StoredProcedure sp, string type, string action, string idField,
			string actionUser, bool idOutput, string actUserColumn)
		{
			string actionDateField = "p_" + type + "_act_date";

			sp.AddParameter("p_action", action);
			sp.AddParameter("p_" + actUserColumn, actionUser);
			sp.AddParameter(actionDateField, SqlDbType.DateTime, 0,
				type + "_act_date", ParameterDirection.InputOutput);
			// Delete sends the key as input only; nothing needs to come back from it.
			if (idOutput)
			{
				sp.AddParameter("p_" + idField, SqlDbType.Int, 0, 
					idField, ParameterDirection.InputOutput);
			}
			else
			{
				sp.AddParameter("p_" + idField, SqlDbType.Int, 0, idField);
			}
		}
	}
}
