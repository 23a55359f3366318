/*
 * An obsolete builder that wraps a BaseCreateRequest, sets its workflow to VicSection32OffPlanEcos
 * and turns the request-signatures step off. It fills only the "Vendor" party group: one call sets
 * the group's solicitor representative, and the others append vendor parties, each given an
 * ordinal from UpdateOrdinal. Execute sends the request with the caller's access token.
 */
using System;
using System.Collections.Generic;
using PelvaNix.SignIt.Client.Enums;
using PelvaNix.SignIt.Client.Models;
using PelvaNix.SignIt.Client.Responses;

namespace PelvaNix.SignIt.Client.Requests
{
    [Obsolete]
    public class VicEcosSection32Request
    {
        private readonly BaseCreateRequest _baseRequest;

        /// <summary>
        /// A null base request is rejected with ArgumentNullException before any document field is
        /// touched.
        /// </summary>
        public VicEcosSection32Request(BaseCreateRequest baseRequest)
        {
            if (baseRequest == null)
            {
                throw new ArgumentNullException(nameof(baseRequest));
            }
            
            _baseRequest = baseRequest;
            _baseRequest.Request.Document.ShowRequestSignatures = false;
            _baseRequest.Request.Document.Workflow = Workflow.VicSection32OffPlanEcos;
        }


        /// <summary>
        /// Replaces any existing Vendor representative on each call. The new one is always a Signer
        /// of type VendorSolicitor.
        /// </summary>
        public VicEcosSection32Request SetVendorSolicitor(string name, string email)
        {
            _baseRequest.GetPartyGroup("Vendor").GroupRepresentative = new Party
            {
                Name = name,
                Email = email,
                Role = PartyRole.Signer,
                Type = PartyType.VendorSolicitor
            };
            return this;
        }

        /// <summary>
        /// Copies only the name, email, type, role and sign order of each given party. Other
        /// fields, such as Phone, anchors and the party's own Ordinal, are dropped, and a new
        /// ordinal is assigned instead. A null sequence throws as soon as the foreach starts.
        /// </summary>
        public VicEcosSection32Request AddVendors(IEnumerable<Party> parties)
        {
            foreach (var p in parties)
            {
                AddVendor(p.Name, p.Email, p.Type, p.Role, p.SignOrder);
            }
            return this;
        }

        /// <summary>
        /// The ordinal is taken from UpdateOrdinal for the Vendor group at the moment each vendor
        /// is added.
        /// </summary>
        public VicEcosSection32Request AddVendor(string name, string email, PartyType type, PartyRole role = PartyRole.Signer,
            int signOrder = 0)
        {
            _baseRequest.GetPartyGroup("Vendor").Parties.Add(new Party
            {
                Name = name,
                Email = email,
                Role = role,
                Type = type,
                Ordinal = _baseRequest.UpdateOrdinal("Vendor"),
                SignOrder = signOrder
            });
            return this;
        }

        public CreateDocumentResponse Execute(string accessToken)
        {
            return _baseRequest.Execute(accessToken);
        }

        public CreateDocumentRequest CreateDocumentRequest => _baseRequest.Request;
    }
}
