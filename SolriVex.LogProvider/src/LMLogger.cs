/*
 * Writes NLog messages prefixed with the calling member's name, falling back to a shared class
 * logger when the caller passes null. The debug and trace writers first check whether that level
 * is enabled, so the prefixed string is built only when it will be logged. The error and warning
 * writers build and send the message without that check.
 */
using NLog;
using System;
using System.Runtime.CompilerServices;
namespace SolriVex.LogProvider
{
    public static class LMLogger
    {
        /// <summary>
        /// Shared fallback logger, named by NLog after this class, used whenever a caller passes a
        /// null logger.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The compiler fills methodName with the caller's member name, so a call from Save logs
        /// "Save: message".
        /// </summary>
        public static void WriteDebugLog(string message, Logger logger, [CallerMemberName] string methodName = null)
        {
            if (logger == null)
            {
                logger = _logger;
            }
            if (logger.IsDebugEnabled)
            {
                logger.Debug(methodName + ": " + message);
            }
        }

        /// <summary>
        /// Passes the exception to NLog separately from the text, so the configured layout decides
        /// how it is rendered.
        /// </summary>
        public static void WriteErrorLog(Exception exception, string message, Logger logger, [CallerMemberName] string methodName = null)
        {
            if (logger == null)
            {
                logger = _logger;
            }
            {
                logger.Error(exception, methodName + ": " + message);
            }
        }

        public static void WriteErrorLog(string message, Logger logger, [CallerMemberName] string methodName = null)
        {
            if (logger == null)
            {
                logger = _logger;
            }
            logger.Error(methodName + ": " + message);
        }

        public static void WriteTraceLog(Exception exception, string message, Logger logger, [CallerMemberName] string methodName = null)
        {
            if (logger == null)
            {
                logger = _logger;
            }
            if (logger.IsTraceEnabled)
            {
                logger.Trace(exception, methodName + ": " + message);
            }
        }

        public static void WriteTraceLog(string message, Logger logger, [CallerMemberName] string methodName = null)
        {
            if (logger == null)
            {
                logger = _logger;
            }
            if (logger.IsTraceEnabled)
            {
                logger.Trace(methodName + ": " + message);
            }
        }

        /// <summary>
        /// Like the error writers, this skips the enabled check and leaves level filtering to NLog.
        /// </summary>
        public static void WriteWarnLog(Exception exception, string message, Logger logger, [CallerMemberName] string methodName = null)
        {
            if (logger == null)
            {
                logger = _logger;
            }
            {
                logger.Warn(exception, methodName + ": " + message);
            }
        }
    }
}
