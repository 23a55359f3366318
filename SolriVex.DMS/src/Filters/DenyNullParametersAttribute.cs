/*
 * Rejects an action call with 400 Bad Request when any bound argument is null, unless the action
 * or its controller carries AllowNullParametersAttribute.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http.Filters;
using System.Linq;

namespace SolriVex.DMS.Filters
{
    public class DenyNullParametersAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(System.Web.Http.Controllers.HttpActionContext actionContext)
        {
            // Check that controller/action supports allowing null values
            if (!(actionContext.ActionDescriptor.GetCustomAttributes<AllowNullParametersAttribute>().Any()
               || actionContext.ControllerContext.ControllerDescriptor.GetCustomAttributes<AllowNullParametersAttribute>().Any()))
            {
                // Any null value counts, including parameters declared nullable. For example, an
                // empty body bound to a model class arrives as null.
                if (actionContext.ActionArguments.Any(arg => arg.Value == null))
                {
                    // Setting Response short-circuits the pipeline, so the action method is not
                    // run.
                    actionContext.Response = actionContext.Request.CreateErrorResponse(
                                     HttpStatusCode.BadRequest,
                                     "Server received null input, but expected content. Uploaded data may be mal-formed.");
                }
            }

            base.OnActionExecuting(actionContext);
        }
    }
}
