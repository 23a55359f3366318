/*
 * Builder for a create-document request under the NSW contract-of-sale solicitor workflow, writing
 * into a shared BaseCreateRequest. Parties go into party groups looked up by the string names
 * "Vendor", "Purchaser" and "Guarantor", and each party gets an ordinal from the base request as
 * it is added. Solicitors are recorded as group representatives, as document name and email
 * fields, or as both for the purchaser. There is no Execute method; the built request is exposed
 * through CreateDocumentRequest.
 */
using PelvaNix.SignIt.Client.Enums;
using PelvaNix.SignIt.Client.Models;
using PelvaNix.SignIt.Client.Responses;
using System;
using System.Collections.Generic;

namespace PelvaNix.SignIt.Client.Requests
{
    [Obsolete]
    public class NswEcosSolicitorRequest
    {
        private readonly BaseCreateRequest _baseRequest;

        public NswEcosSolicitorRequest(BaseCreateRequest baseRequest)
        {
            if (baseRequest == null)
            {
                throw new ArgumentNullException("baseRequest");
            }

            _baseRequest = baseRequest;
            _baseRequest.Request.Document.ShowRequestSignatures = false;
            // A derived constructor runs after this one and can replace the workflow.
            _baseRequest.Request.Document.Workflow = Workflow.NSW_ContractOfSale_Solictor;
        }

        public NswEcosSolicitorRequest SetPropertyAddress(string propertyAddress)
        {
            _baseRequest.Request.Document.PropertyAddress = propertyAddress;
            return this;
        }

        public NswEcosSolicitorRequest SetDaysToCompletion(int daysAfterExchange)
        {
            // Zero is accepted and only negatives throw. The value replaces the document's default
            // of 42 in CompletionDate.
            if (daysAfterExchange < 0)
            {
                throw new ArgumentException("daysAfterExchange must not be negative number");
            }
            _baseRequest.Request.Document.CompletionDate = daysAfterExchange;
            return this;
        }

        public NswEcosSolicitorRequest SetVendorSolicitor(string name, string email)
        {
            // Replaces any earlier representative of the Vendor group. The role is always Signer
            // here, and no document solicitor fields are set, unlike in SetPurchaserSolicitor.
            _baseRequest.GetPartyGroup("Vendor").GroupRepresentative = new Party { Name = name, Email = email, Role = PartyRole.Signer, Type = PartyType.VendorSolicitor };
            return this;
        }

        public NswEcosSolicitorRequest AddVendors(IEnumerable<Party> parties)
        {
            foreach (Party p in parties)
            {
                AddVendor(p.Name, p.Email, p.Type, p.Role, p.SignOrder, p.AccessCode);
            }
            return this;
        }

        public NswEcosSolicitorRequest AddVendor(string name, string email, PartyType type, PartyRole role = PartyRole.Signer, int signOrder = 0, string accessCode = null)
        {
            AddParty(name, email, type, "Vendor", role, signOrder, accessCode);
            return this;
        }

        public NswEcosSolicitorRequest SetPurchaserSolicitor(string name, string email, PartyRole role = PartyRole.Neutral)
        {
            // Sets the Purchaser group representative and the document's purchaser solicitor
            // fields together. A later SetSolicitors call overwrites only the document fields.
            _baseRequest.GetPartyGroup("Purchaser").GroupRepresentative = new Party { Name = name, Email = email, Role = role, Type = PartyType.PurchaserSolicitor };
            _baseRequest.Request.Document.PurchaserSolicitorName = name;
            _baseRequest.Request.Document.PurchaserSolicitorEmail = email;
            return this;
        }

        public NswEcosSolicitorRequest SetSolicitors(string purchaserSolicitorName, string purchaserSolicitorEmail, string vendorSolicitorName, string vendorSolicitorEmail)
        {
            _baseRequest.Request.Document.PurchaserSolicitorName = purchaserSolicitorName;
            _baseRequest.Request.Document.PurchaserSolicitorEmail = purchaserSolicitorEmail;
            _baseRequest.Request.Document.VendorSolicitorName = vendorSolicitorName;
            _baseRequest.Request.Document.VendorSolicitorEmail = vendorSolicitorEmail;
            return this;
        }

        public NswEcosSolicitorRequest AddPurchasers(IEnumerable<Party> parties)
        {
            foreach (Party p in parties)
            {
                AddPurchaser(p.Name, p.Email, p.Type, p.Role, p.SignOrder, p.AccessCode);
            }
            return this;
        }

        public NswEcosSolicitorRequest AddPurchaser(string name, string email, PartyType type, PartyRole role = PartyRole.Signer, int signOrder = 0, string accessCode = null)
        {
            AddParty(name, email, type, "Purchaser", role, signOrder, accessCode);
            return this;
        }

        public NswEcosSolicitorRequest AddGuarantors(IEnumerable<Party> parties)
        {
            foreach (Party p in parties)
            {
                // Each party's AccessCode is not passed on, so guarantors added in bulk get a null
                // access code.
                AddGuarantor(p.Name, p.Email, p.Type, p.Role, p.SignOrder);
            }
            return this;
        }

        public NswEcosSolicitorRequest AddGuarantor(string name, string email, PartyType type, PartyRole role = PartyRole.Signer, int signOrder = 0)
        {
            AddParty(name, email, type, "Guarantor", role, signOrder);
            return this;
        }

        public NswEcosSolicitorRequest AddParty(string name, string email, PartyType type, string knownParties, PartyRole role = PartyRole.Signer, int signOrder = 0, string accessCode = null,
            string signingEmailTemplateId = null, string completedEmailTemplateId = null, string declinedEmailTemplateId = null)
        {
            // GetPartyGroup is evaluated first, then UpdateOrdinal runs inside the initializer
            // once for each party, before Add. Any group name may be passed as knownParties, not
            // only the three used above.
            _baseRequest.GetPartyGroup(knownParties).Parties.Add(new Party
            {
                Name = name,
                Email = email,
                Role = role,
                Type = type,
                Ordinal = _baseRequest.UpdateOrdinal(knownParties),
                SignOrder = signOrder,
                AccessCode = accessCode,
                SigningEmailTemplateId = signingEmailTemplateId,
                CompletedEmailTemplateId = completedEmailTemplateId,
                DeclinedEmailTemplateId = declinedEmailTemplateId
            });
            return this;
        }

        public NswEcosSolicitorRequest SetDocumentFiles(string documentFiles)
        {
            _baseRequest.Request.Document.DocumentFiles = documentFiles;
            return this;
        }

        public NswEcosSolicitorRequest UpdateEnvelope(bool updateEnvelop)
        {
            // Only stores the flag on the document; nothing else changes.
            _baseRequest.Request.Document.UpdateEnvelope = updateEnvelop;
            return this;
        }

        /// <summary>
        /// This is the same object the setters change, so reading it after setup gives the built
        /// request.
        /// </summary>
        public CreateDocumentRequest CreateDocumentRequest => _baseRequest.Request;

    }
}
