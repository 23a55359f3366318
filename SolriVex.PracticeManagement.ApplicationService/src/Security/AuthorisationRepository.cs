/*
 * Decides whether a user may perform an operation, mostly by passing calls through to
 * SecurityManager. UserIsAuthorisedFor reads the user's system access codes and narrows them to
 * the client role when that role is present. It then applies a fixed rule for each folio
 * operation, or lets any rule in a list of AuthorizedWebOperation grant a web operation.
 * AuthorizationAssertions compares user-supplied values with required ones, filling in blanks and
 * throwing AuthorizationException on a mismatch.
 */
using System.Collections.Generic;
using System.Linq;
using SolriVex.Common.Enums;

namespace SolriVex.PracticeManagement.ApplicationService.Security
{
    public class AuthorisationRepository
    {
        public const string PRGCODE_FORMS_ENQUIRY = "1543";
        public const string PRGCODE_DOCUMENT_TEMPLATES = "157";

        /// <summary>
        /// Each of these three methods creates a fresh SecurityManager and returns its answer
        /// unchanged.
        /// </summary>
        public bool UserIsDesktopClient(string userId)
        {
            var manager = new SecurityManager();
            return manager.CheckResourceSystemAccess(userId, "P");
        }

        public bool UserIsAuthorisedForMenuProgram(string userId, string programCode)
        {
            var manager = new SecurityManager();
            return manager.CheckMenuProgramAuthorisation(userId, programCode);
        }

        public bool UserIsAuthorisedToAssociateFolio(string userId, string fileInd, int fileNo)
        {
            var manager = new SecurityManager();
            return manager.CheckFolioFileAssociationPermission(userId, fileInd, fileNo);
        }

        public bool UserIsAuthorisedFor(string userId, Operation operation)
        {
            userId = (userId ?? "").ToUpperInvariant();
            var manager = new SecurityManager();
            var systemAccess = manager.GetResourceSystemAccessTypes(userId) ?? "";
            // The access types arrive as one pipe-separated string, so "A|B" becomes ["A","B"]; a
            // null result becomes "" and splits into a single empty entry.
            var systemAccessAsArray = systemAccess.ToUpperInvariant().Split('|');

            var clientRole = UserRoles.Client.GetCode();
            var staffRole = UserRoles.Staff.GetCode();
            var serviceRole = UserRoles.Service.GetCode();
            // A user holding the client role is treated as a client only, so any staff or service
            // access alongside it is dropped before the checks below.
            if (systemAccessAsArray.Contains(clientRole)) 
            {
                systemAccessAsArray = new[] { clientRole };
            }

            // The two folio operations are matched by reference against the static instances on
            // Operation.
            if (operation == Operation.SetFolioAuthor) 
                return systemAccessAsArray.Contains(serviceRole);
            
            if (operation == Operation.SetFolioMetadata) 
                return systemAccessAsArray.Contains(staffRole) || systemAccessAsArray.Contains(serviceRole);
            
            // Access is granted when any rule allows it; a service with no rules in the list is
            // always refused.
            if (operation is WebOperation webOperation)
                return _authorizedWebOperations.Any(authorizedOperation =>
                    authorizedOperation.Allows(webOperation, systemAccessAsArray));

            // Any other Operation ends here, including a new instance that is not one of the
            // statics.
            throw new System.ApplicationException($"Unhandled operation for authorization check {operation}");
        }
        
        /// <summary>
        /// Route and method patterns are unanchored and case-insensitive, so "api/V4/matters.*"
        /// matches any route containing that text, and only "^api/folios$" must match the whole
        /// route. Braces such as {folioNo} are not valid quantifiers, so they match as literal
        /// text.
        /// </summary>
        private readonly IEnumerable<AuthorizedWebOperation> _authorizedWebOperations = new List<AuthorizedWebOperation>
        {
            new AuthorizedWebOperation(WebService.Integration, @".*", @".*", new[] { UserRoles.Service }),
            
            new AuthorizedWebOperation(WebService.Integration, "api/V4/matters.*", @".*", new[] { default(UserRoles) }),
            new AuthorizedWebOperation(WebService.Integration, "api/folios/{folioNo}/attachment", @"GET", new[] { default(UserRoles) }),
            new AuthorizedWebOperation(WebService.Integration, @"api/log(in|out)", @".*", new[] { default(UserRoles) }),
            // A signed URL is taken from whoever holds it, signed in or not.
            new AuthorizedWebOperation(WebService.Integration, "api/signedurl/.*", @".*", new[] { UserRoles.Client, UserRoles.Staff }),

            new AuthorizedWebOperation(WebService.DMS, @".*", @".*", new[] { UserRoles.Staff, UserRoles.Service }),
            // Clients file a new folio and download an attachment (Web API's route templates hold no inline constraints).
            new AuthorizedWebOperation(WebService.DMS, @"^api/folios$", @"POST", new[] { default(UserRoles) }),
            new AuthorizedWebOperation(WebService.DMS, "api/folios/{id}/attachment/{chunk}", @"GET", new[] { default(UserRoles) })
        };
    }

    public class AuthorizationAssertions
    {
        /// <summary>
        /// An empty user value is filled with the required one through the setter; any other value
        /// must equal it exactly, case included, or the check throws.
        /// </summary>
        public void Match(string userValue, System.Action<string> setterFunc, string requiredValue, string errorMessage)
        {
            if (string.IsNullOrEmpty(userValue))
            {
                setterFunc(requiredValue);
                return;
            }

            if (userValue != requiredValue) 
                throw new AuthorizationException(errorMessage); 
        }

        /// <summary>
        /// Forwards to the nullable overload, where a DateTime argument always arrives with a
        /// value.
        /// </summary>
        public void Match(System.DateTime userValue, System.Action<System.DateTime> setterFunc, System.DateTime requiredValue, System.TimeSpan allowedVariance, string errorMessage)
        {
            Match(userValue, (System.DateTime? value) => setterFunc(requiredValue), requiredValue, allowedVariance, errorMessage);
        }

        public void Match(System.DateTime? userValue, System.Action<System.DateTime?> setterFunc, System.DateTime requiredValue, System.TimeSpan allowedVariance, string errorMessage)
        {
            if (userValue.HasValue)
            {
                // A value passes when it lies within the variance on either side: with five
                // minutes allowed and 10:00 required, 10:04 passes and 9:54 throws.
                if (System.Math.Abs((userValue.Value - requiredValue).TotalMilliseconds) > allowedVariance.TotalMilliseconds)
                    throw new AuthorizationException(errorMessage);
            }
            else
            {
                setterFunc(requiredValue);
            }
        }

        /// <summary>
        /// Throws when the user supplied any non-empty value.
        /// </summary>
        public void NotSet(string userValue, string errorMessage)
        {
            if (!string.IsNullOrEmpty(userValue)) 
                throw new AuthorizationException(errorMessage);
        }
    }

    public class AuthorizationException : System.Exception
    {
        public AuthorizationException(string message) : base(message)
        {
        }
    }
}
