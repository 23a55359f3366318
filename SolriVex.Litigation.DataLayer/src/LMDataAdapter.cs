namespace SolriVex.Litigation.DataLayer
{
	using System;
	using System.Data;

	using SolriVex.PracticeManagement.ApplicationService.Exception;
	using SolriVex.Sql;

	/// <summary>
	/// Provides a mechanism for running SQL commands with the benefit of
	/// resolving the data provider at runtime.
	/// </summary>
	public sealed class LMDataAdapter
	{
		/// <summary>
		/// The data provider.
		/// </summary>
		private IDataProvider dataProvider;

		/// <summary>
		/// Custom <see cref="System.Data.IDbDataParameter">parameters</see>.
		/// </summary>
		private LMParameterCollection parameters;

		/// <summary>
		/// Occurs when get transaction.
		/// </summary>

		public event GetTransactionDelegate OnGetTransaction;

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="dataProvider">
		/// The data provider.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// Thrown when the dataProvider argument is null.
		/// </exception>
		public LMDataAdapter(IDataProvider dataProvider)
		{
			if (dataProvider == null)
			{
				throw new ArgumentNullException("dataProvider");
			}

			this.dataProvider = dataProvider;
			// One collection is shared by every command this adapter builds; each command gets its
			// own copies of the parameters.
			parameters = new LMParameterCollection(this.dataProvider);
		}

		/// <summary>
		/// Gets the <see cref="LMParameterCollection"/>.
		/// </summary>
		/// <value>
		/// The <see cref="LMParameterCollection"/>.
		/// </value>
		public LMParameterCollection Parameters
		{
			get { return parameters; }
		}

		/// <summary>
		/// Fills the specified stored procedure name.
		/// </summary>
		/// <param name="storedProcedureName">
		/// Name of the stored procedure.
		/// </param>
		/// <param name="dataSet">
		/// The data set.
		/// </param>
		/// <param name="srcTable">
		/// The source table.
		/// </param>
		/// <param name="errorMessage">
		/// The error message.
		/// </param>
		public void Fill(
			string storedProcedureName, DataSet dataSet, string srcTable, string errorMessage)
		{
			// An empty name is rejected here too, but it still raises ArgumentNullException.
			if (storedProcedureName == null || storedProcedureName.Length == 0)
			{
				throw new ArgumentNullException("storedProcedureName");
			}
			// A data set with no tables is rejected with the same exception as a null one.
			if (dataSet == null || dataSet.Tables.Count == 0)
			{
				throw new ArgumentNullException("dataSet");
			}
			if (srcTable == null || srcTable.Length == 0)
			{
				throw new ArgumentNullException("srcTable");
			}

			IDbConnection connection = dataProvider.CreateConnection();

			try
			{
				connection.Open();

				IDbCommand command = InitialiseCommand(
					"", storedProcedureName, connection, null);

				IDbDataAdapter dataAdapter = dataProvider.CreateAdapter(command);
				// Rows from the first result set, which ADO.NET names "Table" by default, go into
				// srcTable.
				dataAdapter.TableMappings.Add("Table", srcTable);
				dataAdapter.Fill(dataSet);
			}
			catch (Exception exception)
			{
				throw new ServiceException(errorMessage, exception);
			}
			finally
			{
				CloseConnection(connection);
			}
		}


		/// <summary>
		/// Updates the data set.
		/// </summary>
		/// <param name="storedProcedureName">
		/// Name of the stored procedure.
		/// </param>
		/// <param name="dataSet">
		/// The data set.
		/// </param>
		/// <param name="srcTable">
		/// The source table.
		/// </param>
		/// <param name="errorMessage">
		/// The error message.
		/// </param>
		/// <returns> The data set.
		/// </returns>
		public DataSet Update(string storedProcedureName,
			DataSet dataSet, string srcTable, string errorMessage)
		{
			if (storedProcedureName == null || storedProcedureName.Length == 0)
			{
				throw new ArgumentNullException("storedProcedureName");
			}
			if (dataSet == null || dataSet.Tables.Count == 0)
			{
				throw new ArgumentNullException("dataSet");
			}
			if (srcTable == null || srcTable.Length == 0)
			{
				throw new ArgumentNullException("srcTable");
			}

			IDbConnection connection = dataProvider.CreateConnection();
			IDbTransaction transaction = null;

			try
			{
				connection.Open();
				transaction = connection.BeginTransaction();

				IDbDataAdapter dataAdapter = 
					CreateAdapter(storedProcedureName, connection, transaction);
				// Only insert and update commands are set, so a deleted row in the table makes
				// Update throw.
				dataAdapter.TableMappings.Add("Table", srcTable);

				dataAdapter.Update(dataSet);

				transaction.Commit();

				return dataSet;
			}
			catch (Exception e)
			{
				if (transaction != null)
				{
					transaction.Rollback();
				}

				// The caller's message gains ", record already exists." only when SQL Server
				// reports error 2627.
				if (dataProvider.IsDuplicateKeyException(e))
				{
					errorMessage += ", record already exists.";
				}

				throw new ServiceException(errorMessage, e);
			}
			finally
			{
				CloseConnection(connection);
			}
		}

		/// <summary>
		/// Deletes the specified stored procedure name.
		/// </summary>
		/// <param name="storedProcedureName">
		/// Name of the stored procedure.
		/// </param>
		/// <param name="errorMessage">
		/// The error message.
		/// </param>
		public void Delete(string storedProcedureName, string errorMessage)
		{
			if (storedProcedureName == null || storedProcedureName.Length == 0)
			{
				throw new ArgumentNullException("storedProcedureName");
			}

			IDbConnection connection = dataProvider.CreateConnection();
			IDbTransaction transaction = null;

			try
			{
				connection.Open();
				transaction = connection.BeginTransaction();

				// The procedure gets "p_action" = "Delete" plus every known parameter; no adapter
				// or data set is involved.
				IDbCommand command =
					InitialiseCommand("Delete", storedProcedureName, connection, transaction);
				SqlManager.ExecuteNonQuery(command);

				transaction.Commit();
			}
			catch (Exception e)
			{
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

		/// <summary>
		/// A helper method for creating an appropriate data adapter.
		/// </summary>
		/// <param name="storedProcedureName">
		/// Name of the stored procedure.
		/// </param>
		/// <param name="connection">
		/// The connection.
		/// </param>
		/// <param name="transaction">
		/// The transaction.
		/// </param>
		/// <returns>
		/// The data adapter.
		/// </returns>
		private IDbDataAdapter CreateAdapter(
			string storedProcedureName, IDbConnection connection,
			IDbTransaction transaction)
		{
			// Both commands call the same procedure and differ only by the "p_action" value, "Add"
			// or "Modify".
			IDbCommand insertCommand = InitialiseCommand(
				"Add", storedProcedureName, connection, transaction);

			IDbCommand updateCommand = InitialiseCommand(
				"Modify", storedProcedureName, connection, transaction);

			return dataProvider.CreateAdapter(insertCommand, updateCommand);
		}

		/// <summary>
		/// A helper method for closing a connection.
		/// </summary>
		/// <param name="connection">
		/// The connection.
		/// </param>
		private void CloseConnection(IDbConnection connection)
		{
			if (connection != null)
			{
				connection.Close();
			}
		}

		/// <summary>
		/// A helper method for preparing for execution, a command
		/// for inserting or updating. An included custom {@link
		/// action/@value action}, where applicable, will be added
		/// as a parameter. Passing in either a <see cref="CommandType">
		/// command type</see> of Stored Procedure, with names of valid
		/// stored procedures altering persistent entities in the
		/// database.
		/// </summary>
		/// <param name="action">
		/// The action.
		/// </param>
		/// <param name="storedProcedureName">
		/// Name of the stored procedure.
		/// </param>
		/// <param name="connection">
		/// The connection.
		/// </param>
		/// <param name="transaction">
		/// The transaction.
		/// </param>
		/// <returns>
		/// The command.
		/// </returns>
		private IDbCommand InitialiseCommand(
			string action, string storedProcedureName, IDbConnection connection,
			IDbTransaction transaction)
		{
			IDbConnection conn = connection;
			IDbTransaction trnx = transaction;

			// A handler, when one is attached, replaces the connection and transaction passed in.
			// The command then runs on the handler's transaction rather than the one this adapter
			// opened and commits.
			if (this.OnGetTransaction != null)
			{
				trnx = (IDbTransaction) OnGetTransaction();
				conn = trnx.Connection;
			}

			IDbCommand command = dataProvider.CreateCommand(
				storedProcedureName, CommandType.StoredProcedure, conn,
				trnx);

			// An empty action adds no "p_action" parameter; Fill relies on this.
			if (action != null && action.Length > 0)
			{
				command.Parameters.Add(
					(IDbDataParameter) dataProvider.CreateParameter(
					"p_action", action));
			}

			AddKnownParameters(command);

			return command;
		}

		/// <summary>
		/// A helper method that adds <see cref="IDbDataParameter">
		/// known parameters</see> in a list {@link #parameters #parameters}.
		/// </summary>
		/// <param name="command">
		/// The command.
		/// </param>
		private void AddKnownParameters(IDbCommand command)
		{
			// An ADO.NET parameter can belong to only one command, so each command gets a fresh
			// copy of every parameter.
			foreach (IDbDataParameter parameter in parameters)
			{
				IDbDataParameter clone = dataProvider.CreateParameter(
					parameter.ParameterName, parameter.Value);
				clone.DbType = parameter.DbType;
				clone.Direction = parameter.Direction;
				clone.Precision = parameter.Precision;
				clone.Size = parameter.Size;
				clone.SourceColumn = parameter.SourceColumn;
				clone.SourceVersion = parameter.SourceVersion;

				command.Parameters.Add(clone);
			}
		}
	}
}
