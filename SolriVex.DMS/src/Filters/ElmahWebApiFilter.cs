/*
 * Turns any unhandled action exception into a 500 response that carries the exception's message.
 * The exception is logged first unless it is a ServiceException.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http.Filters;
using SolriVex.PracticeManagement.ApplicationService.Exception;

namespace SolriVex.DMS.Filters
{
    public class ElmahWebApiFilter : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext actionExecutedContext)
        {
            // ServiceException is never logged. A failure while logging is swallowed, so the error
            // response is still produced.
            if (!(actionExecutedContext.Exception is ServiceException))
            {
                try
                {
                    ElmahHelper.Logging.LogError(actionExecutedContext.Exception);
                }
                catch (Exception)
                {
                }
            }
            var message = actionExecutedContext.Exception.Message;
            // With an inner exception, the innermost message is appended after a blank line. For
            // example, "Save failed", then a blank line, then "Timeout".
            if (actionExecutedContext.Exception.InnerException != null)
            {
                message += Environment.NewLine + Environment.NewLine;
                message += actionExecutedContext.Exception.GetBaseException().Message;
            }
            actionExecutedContext.Response = actionExecutedContext.Request.CreateErrorResponse(
                HttpStatusCode.InternalServerError, message);
        }
    }
}
