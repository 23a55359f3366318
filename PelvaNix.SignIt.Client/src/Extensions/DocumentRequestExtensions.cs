/*
 * Looks up a party group on a document request by its PartiesType string and returns either that
 * group's representative or its parties. The two private helpers do the lookup, and the five
 * obsolete public methods only fix the group name to "Vendor", "Purchaser" or "Guarantor" and
 * forward to them. Only the first group whose PartiesType equals the name exactly is used, and the
 * comparison is case-sensitive.
 */
using System.Collections.Generic;
using System.Linq;
using PelvaNix.SignIt.Client.Models;
using PelvaNix.SignIt.Client.Requests;

namespace PelvaNix.SignIt.Client.Extensions
{
    public static class DocumentRequestExtensions
    {
        /// <summary>
        /// Returns null when no group matches, and also when the matching group has no
        /// representative set, so callers cannot tell these two cases apart.
        /// </summary>
        private static Party GetGroupRepresentative(this DocumentRequest request, string partyGroupName)
        {
            var matchingGroup = request.PartyGroups.FirstOrDefault(partyGroup =>
                partyGroup.PartiesType == partyGroupName);

            return matchingGroup?.GroupRepresentative;
        }
        /// <summary>
        /// Never returns null. A missing group, or a group whose Parties is null, yields an empty
        /// sequence; otherwise the group's own list comes back as an IEnumerable.
        /// </summary>
        private static IEnumerable<Party> GetParties(this DocumentRequest request, string partyGroupName)
        {
            var partyGroup = request.PartyGroups.FirstOrDefault(x => x.PartiesType == partyGroupName)?.Parties;
            return partyGroup ?? Enumerable.Empty<Party>();
        }

        [System.Obsolete("Please use GetGroupRepresentative")]
        public static Party GetVendorSolicitor(this DocumentRequest request)
        {
            return GetGroupRepresentative(request, "Vendor");
        }

        [System.Obsolete("Please use GetGroupRepresentative")]
        public static Party GetPurchaserSolicitor(this DocumentRequest request)
        {
            return GetGroupRepresentative(request, "Purchaser");
        }
        [System.Obsolete("Please use GetParties")]
        public static IEnumerable<Party> GetVendors(this DocumentRequest request)
        {
            return GetParties(request, "Vendor");
        }

        [System.Obsolete("Please use GetParties")]
        public static IEnumerable<Party> GetPurchasers(this DocumentRequest request)
        {
            return GetParties(request, "Purchaser");
        }

        [System.Obsolete("Please use GetParties")]
        public static IEnumerable<Party> GetGuarantors(this DocumentRequest request)
        {
            return GetParties(request, "Guarantor");
        }
    }
}
