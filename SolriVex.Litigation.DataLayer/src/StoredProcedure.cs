/*
 * Wraps one IDbCommand set to run as a stored procedure, built as a SqlCommand through DataHelper,
 * and puts '@' in front of each parameter name it receives. Callers may leave the connection unset
 * and attach it later through Command, as DataHelper.FillDataTable and Update do, before executing
 * through SqlManager or filling a DataSet or DataTable.
 */
using System.Data;
using SolriVex.Sql;

namespace SolriVex.Litigation.DataLayer
{
	public class StoredProcedure
	{
		private IDbCommand _command;

		public StoredProcedure()
		{
			_command = DataHelper.CreateCommand();
			_command.CommandType = CommandType.StoredProcedure;
		}

		public StoredProcedure(string storedProcName)
		{
			_command = DataHelper.CreateCommand(storedProcName);
			_command.CommandType = CommandType.StoredProcedure;
		}

		/// <summary>
		/// DataHelper casts the connection to SqlConnection, so any other non-null connection type
		/// throws InvalidCastException.
		/// </summary>
		public StoredProcedure(string storedProcName, IDbConnection connection)
		{
			_command = DataHelper.CreateCommand(storedProcName, connection);
			_command.CommandType = CommandType.StoredProcedure;
		}

		public StoredProcedure(
			string storedProcName, IDbConnection connection, IDbTransaction transaction)
		{
			_command = DataHelper.CreateCommand(storedProcName, connection, transaction);
			_command.CommandType = CommandType.StoredProcedure;
		}

		/// <summary>
		/// Exposed so callers can set Connection and Transaction after construction; executing and
		/// filling use whatever the command holds at that moment.
		/// </summary>
		public IDbCommand Command
		{
			get { return this._command; }
		}

		public void AddParameter(string parameterName, object value)
		{
			_command.Parameters.Add(
				DataHelper.CreateParameter(TranslateParameter(parameterName), value));
		}

		public void AddParameter(
			string parameterName, object value, ParameterDirection direction)
		{
			_command.Parameters.Add(DataHelper.CreateParameter(
				TranslateParameter(parameterName), value, direction));
		}

		public void AddParameter(string parameterName, SqlDbType dbType, int size,
			string sourceColumn)
		{
			_command.Parameters.Add(DataHelper.CreateParameter(TranslateParameter(parameterName),
				dbType, size, sourceColumn));
		}

		public void AddParameter(string parameterName, SqlDbType dbType, int size,
			string sourceColumn, ParameterDirection direction)
		{
			_command.Parameters.Add(DataHelper.CreateParameter(TranslateParameter(parameterName),
				dbType, size, sourceColumn, direction));
		}

		public void ExecuteNonQuery()
		{
			SqlManager.ExecuteNonQuery(_command);
		}

		public IDataReader ExecuteReader()
		{
			return SqlManager.ExecuteReader(_command);
		}

		public object ExecuteScalar()
		{
			return SqlManager.ExecuteScalar(_command);
		}

		public void Fill(System.Data.DataSet ds)
		{
			System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(_command);
			adapter.Fill(ds);
		}

		public void Fill(System.Data.DataTable dt)
		{
			System.Data.Common.DbDataAdapter adapter = SqlManager.CreateDataAdapter(_command);
			adapter.Fill(dt);
		}

		private static string TranslateParameter(string parameterName)
		{
			return "@" + parameterName;
		}
	}
}
