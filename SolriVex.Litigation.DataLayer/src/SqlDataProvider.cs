namespace SolriVex.Litigation.DataLayer
{
	using System;
	using System.Data;
	using System.Data.SqlClient;

	using SolriVex.Sql;

	/// <summary>
	/// A var&iuml;&#129;&#189;on for interfacing with a SQL Server database. This provider
	/// is explicitly for use with <see cref="IDataProvider">abstractions
	/// over specific data providers</see> wherein <see cref="CommandType.Text">
	/// SQL commands as text</see> are used.
	/// </summary>
	/// <remarks>
	/// This is dependent upon knowing what the DBMS is on startup.
	/// Write new providers for other DBMSs using completely different
	/// commands, in order to interface with other databases.
	/// </remarks>
	public sealed class SqlDataProvider : IDataProvider
	{
		public SqlDataProvider()
		{
		}

		public IDbDataAdapter CreateAdapter(IDbCommand selectCommand)
		{
			// The "as" cast passes null when the command is not a SqlCommand, which leaves the
			// adapter without a select command.
			return new SqlDataAdapter(selectCommand as SqlCommand);
		}

		/// <summary>
		/// Builds an adapter with only insert and update commands, so it has no select or delete
		/// command.
		/// </summary>
		public IDbDataAdapter CreateAdapter(IDbCommand insertCommand,
			IDbCommand updateCommand)
		{
			IDbDataAdapter adapter = new SqlDataAdapter();
			adapter.InsertCommand = insertCommand;
			adapter.UpdateCommand = updateCommand;

			return adapter;
		}

		public IDbConnection CreateConnection()
		{
			return SqlManager.CreateConnection(false);
		}

		public IDbCommand CreateCommand(string commandText)
		{
			return CreateCommand(commandText, CommandType.Text);
		}

		public IDbCommand CreateCommand(string commandText, CommandType commandType)
		{
			return CreateCommand(commandText, commandType, null, null);
		}

		public IDbCommand CreateCommand(
			string commandText, CommandType commandType, IDbConnection connection)
		{
			return CreateCommand(commandText, commandType, connection, null);
		}

		public IDbCommand CreateCommand(string commandText,
			CommandType commandType, IDbConnection connection,
			IDbTransaction transaction)
		{
			// A connection or transaction of another provider type becomes null through "as"
			// rather than throwing.
			IDbCommand command = new SqlCommand(commandText,
				connection as SqlConnection, transaction as SqlTransaction);
			command.CommandType = commandType;

			return command;
		}

		public IDbDataParameter CreateParameter(string parameterName, object value)
		{
			return CreateParameter(parameterName, value, ParameterDirection.Input);
		}

		public IDbDataParameter CreateParameter(
			string parameterName, object value, ParameterDirection direction)
		{
			IDbDataParameter parameter = new SqlParameter(
				CheckParameterName(parameterName), value);
			parameter.Direction = direction;

			return parameter;
		}

		public IDbDataParameter CreateParameter(
			string parameterName, SqlDbType dbType, int size, string sourceColumn)
		{
			return CreateParameter(parameterName, dbType, size, sourceColumn, ParameterDirection.Input);
		}

		public IDbDataParameter CreateParameter(string parameterName,
			SqlDbType dbType, int size, string sourceColumn,
			ParameterDirection direction)
		{
			IDbDataParameter parameter = new SqlParameter(
				CheckParameterName(parameterName), dbType, size, sourceColumn);
			parameter.Direction = direction;

			return parameter;
		}

		public bool IsDuplicateKeyException(Exception exception)
		{
			SqlException e = exception as SqlException;
			if (e == null)
			{
				return false;
			}

			// 2627 is SQL Server's error number for a unique or primary key constraint violation.
			return (e.Number == 2627);
		}

		private static string CheckParameterName(string parameterName)
		{
			if (!parameterName.StartsWith("@"))
			{
				parameterName = String.Format("@{0}", parameterName);
			}
			return parameterName;
		}
	}
}
