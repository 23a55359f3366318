/*
 * Marker attribute: DenyNullParametersAttribute skips its null-argument check on any action or
 * controller carrying it.
 */
using System.Web.Http.Filters;

namespace SolriVex.DMS.Filters
{
    public class AllowNullParametersAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(System.Web.Http.Controllers.HttpActionContext actionContext)
        {
            base.OnActionExecuting(actionContext);
        }
    }
}
