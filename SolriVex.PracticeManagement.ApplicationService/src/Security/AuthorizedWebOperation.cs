/*
 * Describes one access rule for a web service and tests a requested web operation against it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SolriVex.Common.Enums;

namespace SolriVex.PracticeManagement.ApplicationService.Security
{
    public class AuthorizedWebOperation
    {
        public WebService Service { get; }
        public string RouteRegex { get; }
        public string MethodRegex { get; }
        public IEnumerable<UserRoles> UserRoles { get; }
        
        public AuthorizedWebOperation(WebService service, string routeRegex, string methodRegex, IEnumerable<UserRoles> userRoles)
        {
            Service = service;
            RouteRegex = routeRegex;
            MethodRegex = methodRegex;
            UserRoles = userRoles;
        }

        /// <summary>
        /// All four conditions must hold: the same service, a route and an HTTP method that each
        /// match their regex anywhere in the text without regard to case, and at least one of the
        /// user's access strings equal, case included, to the code of one of the rule's roles.
        /// </summary>
        public bool Allows(WebOperation requestedOperation, IEnumerable<string> requestingUserSystemAccess)
        {
            return requestedOperation.Service.Equals(Service)
                && Regex.IsMatch(requestedOperation.Route, RouteRegex, RegexOptions.IgnoreCase) 
                && Regex.IsMatch(requestedOperation.HttpMethod, MethodRegex, RegexOptions.IgnoreCase)
                && requestingUserSystemAccess.Intersect(UserRoles.Select(role => role.GetCode())).Any();
        }
    }
}
