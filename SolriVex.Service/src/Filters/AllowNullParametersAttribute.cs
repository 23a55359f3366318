using System.Web.Http.Filters;

namespace SolriVex.Service.Filters
{
    /// <summary>
    /// Marks actions whose optional parameters may arrive as null; it lets the call through unchanged.
    /// </summary>
    public class AllowNullParametersAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(System.Web.Http.Controllers.HttpActionContext actionContext)
        {
            base.OnActionExecuting(actionContext);
        }
    }
}
