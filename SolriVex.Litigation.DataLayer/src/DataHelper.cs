namespace SolriVex.Litigation.DataLayer
{
	using System;
	using System.Data;
	using System.Data.Common;
	using System.Data.SqlClient;

	using SolriVex.PracticeManagement.ApplicationService.Exception;
	using SolriVex.Sql;

	/// <summary>
	/// Sumbolises a data access object for handling data sets and running commands.
	/// </summary>
	public sealed class DataHelper
	{
		/// <summary>
		/// Private constructor.
		/// </summary>
		private DataHelper()
		{
		}

		/// <summary>
		/// Allows the caller to determine whether a duplicate key exception has occurred.
		/// </summary>
		/// <param name="exception">
		/// The exception.
		/// </param>
		/// <returns>
		/// <c>true</c> if exception is duplicate key exception; otherwise, <c>false</c>.
		/// </returns>
		public static bool DuplicateKeyException(Exception exception)
		{
			// Any other exception type, or null, is never counted as a duplicate key.
			SqlException e = exception as SqlException;
			if (e == null)
			{
				return false;
			}
			// 2627 is SQL Server's error number for a unique or primary key constraint violation.
			return (e.Number == 2627);
		}

		/// <summary>
		/// Closes the connection.
		/// </summary>
		/// <param name="connection">
		/// The connection.
		/// </param>
		public static void CloseConnection(IDbConnection connection)
		{
			if (connection != null)
			{
				connection.Close();
			}
		}

		/// <summary>
		/// Fill data set
		/// </summary>
		/// <param name="dataSet">
		/// Data set
		/// </param>
		/// <param name="storedProcedure">
		/// Stored procedure
		/// </param>
		/// <param name="errorMessage">
		/// Error message
		/// </param>
		/// <returns>
		/// Data set
		/// </returns>
		public static DataSet FillDataSet(DataSet dataSet,
			StoredProcedure storedProcedure, string errorMessage)
		{
			// Validated before a connection is created, so bad arguments never open a connection.
			if (dataSet == null)
			{
				throw new ArgumentNullException("dataSet");
			}
			if (storedProcedure == null)
			{
				throw new ArgumentNullException("storedProcedure");
			}
			// Each call uses its own connection, which the finally block closes on both success
			// and failure.
			IDbConnection connection = SqlManager.CreateConnection(false);
			storedProcedure.Command.Connection = connection;
			try
			{
				connection.Open();
				DataAdapter adapter = SqlManager.CreateDataAdapter(
					storedProcedure.Command);
				adapter.Fill(dataSet);
				return dataSet;
			}
			catch (Exception e)
			{
				// Every failure, including a failure to open the connection, is wrapped using the
				// caller's message.
				throw new ServiceException(errorMessage, e);
			}
			finally
			{
				CloseConnection(connection);
			}
		}

		/// <summary>
		/// Fills the data table.
		/// </summary>
		/// <param name="dataTable">
		/// Data table
		/// </param>
		/// <param name="storedProcedure">
		/// Stored procedure
		/// </param>
		/// <param name="errorMessage">
		/// Error message
		/// </param>
		/// <returns>
		/// Data table
		/// </returns>
		public static DataTable FillDataTable(DataTable dataTable,
			StoredProcedure storedProcedure, string errorMessage)
		{
			if (dataTable == null)
			{
				throw new ArgumentNullException("dataTable");
			}
			if (storedProcedure == null)
			{
				throw new ArgumentNullException("storedProcedure");
			}
			IDbConnection connection = SqlManager.CreateConnection(false);
			storedProcedure.Command.Connection = connection;
			try
			{
				connection.Open();
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(
					storedProcedure.Command);
				adapter.Fill(dataTable);
				return dataTable;
			}
			catch (Exception e)
			{
				throw new ServiceException(errorMessage, e);
			}
			finally
			{
				CloseConnection(connection);
			}
		}

		/// <summary>
		/// Updates the specified stored procedure.
		/// </summary>
		/// <param name="storedProcedure">
		/// The stored procedure.
		/// </param>
		/// <param name="errorMessage">
		/// The error message.
		/// </param>

		public static void Update(StoredProcedure storedProcedure, string errorMessage)
		{
			if (storedProcedure == null)
			{
				throw new ArgumentNullException("storedProcedure");
			}
			IDbConnection connection = SqlManager.CreateConnection(false);
			IDbTransaction transaction = null;
			try
			{
				connection.Open();

				// Begun only after Open succeeds; if Open throws, the transaction is still null
				// and there is nothing to roll back.
				transaction = connection.BeginTransaction();
				storedProcedure.Command.Connection = connection;
				storedProcedure.Command.Transaction = transaction;

				storedProcedure.ExecuteNonQuery();

				transaction.Commit();
			}
			catch (Exception e)
			{
				// The rollback comes before the rethrow so the wrapped exception leaves no partial
				// changes behind.
				if (transaction != null)
				{
					transaction.Rollback();
				}
				throw new ServiceException(errorMessage, e);
			}
			finally
			{
				CloseConnection(connection);
			}
		}

		public static IDbCommand CreateCommand()
		{
			return new SqlCommand();
		}

		public static IDbCommand CreateCommand(string commandText)
		{
			return new SqlCommand(commandText);
		}

		public static IDbCommand CreateCommand(string commandText,
			IDbConnection connection)
		{
			// The cast throws InvalidCastException unless the connection is a SqlConnection.
			return new SqlCommand(commandText, (SqlConnection) connection);
		}

		public static IDbCommand CreateCommand(string commandText,
			IDbConnection connection, IDbTransaction transaction)
		{
			return new SqlCommand(commandText, (SqlConnection) connection,
				(SqlTransaction) transaction);
		}

		/// <summary>
		/// Unlike StoredProcedure and SqlDataProvider, these methods use the name exactly as given
		/// and add no "@".
		/// </summary>
		public static IDbDataParameter CreateParameter(string parameterName, object value)
		{
			return new SqlParameter(parameterName, value);
		}

		public static IDbDataParameter CreateParameter(string parameterName, 
			object value, ParameterDirection direction)
		{
			IDbDataParameter parameter = new SqlParameter(parameterName, value);
			parameter.Direction = direction;
			return parameter;
		}

		public static IDbDataParameter CreateParameter(string parameterName,
			SqlDbType dbType, int size, string sourceColumn)
		{
			return new SqlParameter(parameterName, dbType, size, sourceColumn);
		}

		public static IDbDataParameter CreateParameter(string parameterName,
			SqlDbType dbType, int size, string sourceColumn, ParameterDirection direction)
		{
			IDbDataParameter parameter = new SqlParameter(parameterName, dbType,
				size, sourceColumn);
			parameter.Direction = direction;
			return parameter;
		}
	}
}
