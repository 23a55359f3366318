/*
 * Returns 400 Bad Request with the model-state errors when binding or validation failed. Setting
 * Response keeps the action from running.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http.Filters;

namespace SolriVex.DMS.Filters
{
    public class ModelValidationFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(System.Web.Http.Controllers.HttpActionContext actionContext)
        {
            if (!actionContext.ModelState.IsValid)
            {
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, actionContext.ModelState);
            }

            base.OnActionExecuting(actionContext);
        }
    }
}
