/*
 * Serializable exception for statement errors, offering the usual constructors that pass a message
 * and inner exception to its base.
 */
using System;

namespace SolriVex.Sql.Exception
{
	[Serializable]
	public class SqlStatementException : ApplicationException
	{
		public SqlStatementException()
		{
		}
		public SqlStatementException(string message) : base(message)
		{
		}
		public SqlStatementException(string message, System.Exception innerException) : base(message, innerException)
		{
		}
	}
}
