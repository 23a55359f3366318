/*
 * Turns an exception into the text shown to the user: the caller's message is kept unless debug
 * mode is on or no message was given.
 */
using System;
using System.Web;

namespace ZenvaTra.ApplicationService
{
    public class ExceptionHelper
    {
        public static string ProcessException(Exception ex, string userFacingMessage = "")
        {
            if (ex == null)
                return string.Empty;


            string userFacing = userFacingMessage;

            if (Config.IsDebugMode || userFacingMessage == string.Empty)
            {
                userFacing = ex.Message;

                // The full exception text is appended only in debug mode, and only when an inner
                // exception exists.
                if (Config.IsDebugMode && ex.InnerException != null)
                {
                    userFacing += "<br/>" + ex.ToString();
                }
            }


            return userFacing;
        }
    }
}
