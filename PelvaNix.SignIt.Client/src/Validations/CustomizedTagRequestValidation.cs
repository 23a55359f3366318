/*
 * Guard checks run on request data; each method returns nothing and signals the first failed rule
 * by throwing. One checks a represented party and those signing for it, one checks files and
 * parties of a whole create request, and one checks tag anchor labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelvaNix.SignIt.Client.Enums;
using PelvaNix.SignIt.Client.Models;
using PelvaNix.SignIt.Client.Requests;

namespace PelvaNix.SignIt.Client.Validations
{
    public static class CustomizedTagRequestValidation
    {
        /// <summary>
        /// The same exception text is thrown whether the group is null or the name is absent, so
        /// the message alone does not tell the two cases apart.
        /// </summary>
        public static void ValidateSignOnBehalf(PartyGroup partyGroup, string signOnBehalf, int signOrder = 0)
        {
            if (partyGroup == null)
            {
                throw new Exception("Sign on behalf party: " + signOnBehalf + " is not found. Please add the behalf party first.");
            }

            var parties = partyGroup.Parties;
            // Names match ignoring case under the current culture, so "Ann" and "ANN" are the same
            // party.
            if (!parties.Any(d => string.Equals(d.Name, signOnBehalf, System.StringComparison.CurrentCultureIgnoreCase)))
            {
                throw new Exception("Sign on behalf party: " + signOnBehalf + " is not found. Please add the behalf party first.");
            }

            var behalfParty = parties.First(d => string.Equals(d.Name, signOnBehalf, System.StringComparison.CurrentCultureIgnoreCase));
            // Only the Approver and NotSet roles fail this check; any other role passes.
            if (behalfParty.Role == PartyRole.Approver || behalfParty.Role == PartyRole.NotSet)
            {
                throw new Exception("Behalfed party: " + signOnBehalf + " cannot be a signer or approver.");
            }

            // Every party whose SignOnBehalfOf names this party must have SignOrder equal to
            // signOrder; with signOrder 0, a represented signer at order 2 throws. A null
            // SignOnBehalfOf never equals a non-null name, so unrelated parties are skipped.
            if (parties.Where(d => string.Equals(d.SignOnBehalfOf, signOnBehalf, System.StringComparison.CurrentCultureIgnoreCase)).Any(d => d.SignOrder != signOrder))
            {
                throw new Exception("Once sign on behalf is enabled, all represented signers must sign in same order.");
            }
        }

        public static void ValidateBeforeExecute(CreateDocumentRequest request)
        {
            var fileParams = request.Files;
            // A null or empty file collection is rejected before any party is examined.
            if (fileParams == null || !fileParams.Any())
            {
                throw new Exception("File object cannot be null or empty.");
            }
            var partyGroups = request.Document.PartyGroups.ToList();
            // Null members and null representatives are dropped, and Union removes duplicates
            // under the party type's default equality, so a representative also listed as a member
            // counts once. The query is lazy and is re-run by each check below.
            var parties = partyGroups.SelectMany(d => d.Parties).Where(d => d != null).Union(partyGroups.Select(d => d.GroupRepresentative).Where(d => d != null));
            var signers = parties.Where(x => x.Role == PartyRole.Approver || x.Role == PartyRole.Signer);
            // Witnesses are exempt; every other party, whatever its role, needs both a name and an
            // email.
            if (parties.Any(d => (string.IsNullOrEmpty(d.Name) || string.IsNullOrEmpty(d.Email)) && d.Type != PartyType.Witness))
            {
                throw new Exception("Signer or approver's name and email cannot be null or empty.");
            }

            // Keys on the email and name pair using anonymous-type equality, which is
            // case-sensitive; the same email under two names passes, while the exact pair twice
            // throws.
            var duplicateNameAndEmail = signers.GroupBy(r => new { r.Email, r.Name }).Where(d => d.Count() > 1);
            if (duplicateNameAndEmail.Any())
            {
                string devs = string.Join(",", duplicateNameAndEmail.Select(x => x.Key).ToList());
                throw new Exception("Duplicate Name and Email found for signer(s): " + devs);
            }
            // A group with KnownWitnessDetails set may contain only parties with SignOrder 0.
            if (partyGroups.Any(pg => pg.KnownWitnessDetails != null && pg.Parties.Any(p => p.SignOrder != 0)))
            {
                throw new Exception("SignOrder can not be set if there is any witness");
            }
        }

        public static void ValidateCustomizeAnchor(List<SignTagAnchor> signTagAchors)
        {
            if (signTagAchors.Any())
            {
                // Each non-empty ParentLabel must appear as a substring of some anchor's TagLabel;
                // parent "grp" passes if any TagLabel is "grp1". Matching uses Contains, not
                // equality, and may hit the anchor's own TagLabel.
                if (signTagAchors.Any(s => !string.IsNullOrEmpty(s.ParentLabel) && !signTagAchors.Any(st => !string.IsNullOrEmpty(st.TagLabel) && st.TagLabel.Contains(s.ParentLabel))))
                {
                    throw new System.ArgumentException("Non matched parent label", nameof(SignTagAnchor.ParentLabel));
                }
                // This runs only after all parent labels have matched, so a list that breaks both
                // rules reports the parent-label error.
                if (signTagAchors.Any(s => s.Type == TagType.Radio && string.IsNullOrEmpty(s.TagLabel)))
                {
                    throw new System.ArgumentException("Radio tag has to set tag name", nameof(SignTagAnchor.TagLabel));
                }
            }
        }
    }
}
