/*
 * Validates a CreateDocumentRequest used for an update and throws on the first rule that fails. It
 * runs the same file, name and email, duplicate-signer and witness checks in the same order as
 * CustomizedTagRequestValidation.ValidateBeforeExecute, then also requires an order id on the
 * document.
 */
using System;
using System.Linq;
using PelvaNix.SignIt.Client.Enums;
using PelvaNix.SignIt.Client.Requests;

namespace PelvaNix.SignIt.Client.Validations
{
    public static class UpdateRequestValidation
    {
        public static void ValidateBeforeExecute(CreateDocumentRequest request)
        {
            var fileParams = request.Files;
            if (fileParams == null || !fileParams.Any())
            {
                throw new Exception("File object cannot be null or empty.");
            }
            var partyGroups = request.Document.PartyGroups.ToList();
            // Null entries are filtered, and representatives already listed as members are merged
            // by Union, so each party is checked once.
            var parties = partyGroups.SelectMany(d => d.Parties).Where(d => d != null).Union(partyGroups.Select(d => d.GroupRepresentative).Where(d => d != null));
            var signers = parties.Where(x => x.Role == PartyRole.Approver || x.Role == PartyRole.Signer);
            if (parties.Any(d => (string.IsNullOrEmpty(d.Name) || string.IsNullOrEmpty(d.Email)) && d.Type != PartyType.Witness))
            {
                throw new Exception("Signer or approver's name and email cannot be null or empty.");
            }

            // A signer and an approver with the identical email and name pair also count as
            // duplicates, because both roles are grouped together.
            var duplicateNameAndEmail = signers.GroupBy(r => new { r.Email, r.Name }).Where(d => d.Count() > 1);
            if (duplicateNameAndEmail.Any())
            {
                string devs = string.Join(",", duplicateNameAndEmail.Select(x => x.Key).ToList());
                throw new Exception("Duplicate Name and Email found for signer(s): " + devs);
            }
            if (partyGroups.Any(pg => pg.KnownWitnessDetails != null && pg.Parties.Any(p => p.SignOrder != 0)))
            {
                throw new Exception("SignOrder can not be set if there is any witness");
            }

            // This check runs last, so a request with invalid parties and no order id reports the
            // party error first.
            if (!request.Document.OrderId.HasValue)
            {
                throw new Exception("Order Id can not be null");
            }
        }
    }
}
