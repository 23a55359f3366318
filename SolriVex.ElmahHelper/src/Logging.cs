using System;
using Elmah;

namespace SolriVex.ElmahHelper
{
    /// <summary>
    /// Encapsulates error logging to the pre-configured Elmah logger.
    /// Accepts an exception or an error message and sends it to the Elmah default error logger.
    /// </summary>
    public class Logging
    {
        public static void LogError(Exception ex)
        {
            // Grabs the 'default' configured ErrorLog, but doesn't tie it back to the HttpContext
            // so that it can be called from a service migrated to WCF
            var log = Elmah.ErrorLog.GetDefault(null);
            // Failures from the log store are not caught here and reach the caller.
            log.Log(new Elmah.Error(ex));
        }

        public static void LogError(String errorMsg)
        {
            // The message is wrapped in a fresh, never-thrown Exception so both overloads share
            // one logging path; its stack trace stays empty.
            Exception e = new Exception(errorMsg);
            LogError(e);
        }




    }
}
