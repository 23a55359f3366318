/*
 * Exception type that writes an NLog error entry about itself and its innermost cause whenever it
 * is built with a message. The entry gains SQL-specific detail when that cause is a SqlException.
 * Logging is skipped when error-level logging is off or for SQL error numbers 50000 and 7619. Any
 * failure while logging is swallowed, so the constructor does not throw because of logging.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using NLog;

namespace SolriVex.PracticeManagement.ApplicationService.Exception
{
	#region ServiceException

	/// <summary>
	/// SolriVex service exception class.
	/// </summary>
	[Serializable]
	public class ServiceException : System.Exception
	{
		#region Constructors

		/// <summary>
		/// The parameterless and deserialization constructors do not log; only the two message
		/// constructors call LogError.
		/// </summary>
		public ServiceException()
		{
		}
		public ServiceException(string message)
			: base(message)
		{
			LogError();
		}
		public ServiceException(string message, System.Exception innerException)
			: base(message, innerException)
		{
			LogError();
		}
		protected ServiceException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		#region PrivateMethods

		private void LogError()
		{
			if (log.IsErrorEnabled)
			{
				try
				{
					// GetBaseException follows the InnerException chain to its end and returns
					// this when there is no inner exception, which the ReferenceEquals check below
					// relies on.
					var baseException = GetBaseException();
					var sqlEx = baseException as SqlException;
					if (sqlEx != null)
					{
						// These two SQL error numbers return early and produce no log entry.
						switch (sqlEx.Number)
						{
							case 50000:
							case 7619:
								return;
						}
					}

					var text = new StringBuilder();
					text.AppendLine("========================");
					// The version is read from the assembly file on disk; if that lookup throws,
					// the catch below drops the whole entry.
					text.AppendLine("ApplicationService version: v" + AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location).Version);
					text.AppendLine("Outer Exception Message: " + Message);
					text.AppendLine("Outer Exception Source: " + Source);
					text.AppendLine("Outer Exception Trace: " + StackTrace);
					text.AppendLine("Outer Exception Target: " + TargetSite);
					if (sqlEx != null)
					{
						text.AppendLine("Inner Sql Exception Message: " + sqlEx.Message);
						text.AppendLine("Inner Sql Exception Source: " + sqlEx.Source);
						text.AppendLine("Inner Sql Exception Procedure: " + sqlEx.Procedure);
						text.AppendLine("Inner Sql Exception Target: " + sqlEx.TargetSite);
						text.AppendLine("Inner Sql Exception Number: " + sqlEx.Number);
						text.AppendLine("Inner Sql Exception Line Number: " + sqlEx.LineNumber);
						text.AppendLine("Inner Sql Exception Class: " + sqlEx.Class);
					}
					else if (!ReferenceEquals(baseException, this))
					{
						text.AppendLine("Inner Exception Message: " + baseException.Message);
						text.AppendLine("Inner Exception Source: " + baseException.Source);
						text.AppendLine("Inner Exception Trace: " + baseException.StackTrace);
						text.AppendLine("Inner Exception Target: " + baseException.TargetSite);
					}
					text.AppendLine("");
					// Passing the base exception lets NLog attach it to the event alongside the
					// assembled text.
					log.Error(baseException, text.ToString());
				}
				catch
				{
					// ignored
				}
			}
		}

		#endregion

		#region PrivateFields

		/// <summary>
		/// One logger, named after this class, is shared by all instances.
		/// </summary>
		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		#endregion
	}

	#endregion
}
