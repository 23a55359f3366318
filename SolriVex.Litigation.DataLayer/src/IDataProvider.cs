/*
 * Declares a provider-neutral factory for connections, commands, parameters and data adapters, so
 * callers can build database work without naming a concrete provider. It also declares a check for
 * duplicate-key errors.
 */
using System;
using System.Data;

namespace SolriVex.Litigation.DataLayer
{
    public interface IDataProvider
    {
        IDbDataParameter CreateParameter(string parameterName, object value);
        IDbDataParameter CreateParameter(string parameterName, object value, ParameterDirection direction);
        /// <summary>
        /// These overloads take a SqlDbType, a size and a source column name rather than a value.
        /// </summary>
        IDbDataParameter CreateParameter(string parameterName, SqlDbType dbType, int size, string sourceColumn);
        IDbDataParameter CreateParameter(string parameterName, SqlDbType dbType, int size, string sourceColumn, System.Data.ParameterDirection direction);
        IDbCommand CreateCommand(string commandText);
        IDbCommand CreateCommand(string commandText, CommandType commandType);
        IDbCommand CreateCommand(string commandText, CommandType commandType, IDbConnection connection);
        IDbCommand CreateCommand(string commandText, CommandType commandType, IDbConnection connection, IDbTransaction transaction);
        IDbConnection CreateConnection();
        IDbDataAdapter CreateAdapter(IDbCommand selectCommand);
        IDbDataAdapter CreateAdapter(IDbCommand insertCommand, IDbCommand updateCommand);
        /// <summary>
        /// Lets callers tell a duplicate-key failure apart from other exceptions.
        /// </summary>
        bool IsDuplicateKeyException(Exception exception);
    }
}
