/*
 * Checks each Web API request against the authorisation repository before the action runs. The
 * authenticated user name, the service, the route template and the HTTP method are combined into a
 * WebOperation. If the user lacks permission for it, the filter returns 403 Forbidden without
 * running the action; otherwise it calls the continuation. Requests with no user name skip the
 * check and go straight through.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using SolriVex.PracticeManagement.ApplicationService;
using SolriVex.PracticeManagement.ApplicationService.Security;

namespace SolriVex.Web.Helpers
{
    public class AuthorizationFilter : IAuthorizationFilter
    {
        /// <summary>
        /// Names the service that every WebOperation built by this filter belongs to, alongside the
        /// route and method.
        /// </summary>
        private readonly WebService _service;

        /// <summary>
        /// True lets this filter be registered more than once for the same action.
        /// </summary>
        public bool AllowMultiple { get; } = true;

        public AuthorizationFilter(WebService service)
        {
            _service = service;
        }        

        public Task<HttpResponseMessage> ExecuteAuthorizationFilterAsync(HttpActionContext actionContext, CancellationToken cancellationToken,
            System.Func<Task<HttpResponseMessage>> continuation)
        {
            AuthorisationRepository authorisationRepository = new AuthorisationRepository();

            // The null-conditional chain yields null when the context, principal or identity is
            // missing, and the empty check below then lets the request through.
            string user = actionContext.RequestContext?.Principal?.Identity?.Name;

            if (!string.IsNullOrEmpty(user))
            {
                var wo = new WebOperation(_service, actionContext.RequestContext?.RouteData.Route.RouteTemplate,
                    actionContext.Request.Method.Method);

                if (!authorisationRepository.UserIsAuthorisedFor(user, wo))
                {
                    // Returns an already completed task holding the 403 response; the continuation
                    // is never called, so the action never runs.
                    return Task.FromResult(actionContext.Request.CreateErrorResponse(HttpStatusCode.Forbidden, 
                        "You do not have permission to perform this operation"));
                }
            }

            // Perform the operation
            return continuation();
        }
    }
}
