/*
 * Builder for a create-document request under the GenericOffPlanEcos workflow, or a workflow the
 * caller supplies, writing into a shared BaseCreateRequest. Parties go into groups whose names
 * come from their PartyType, optionally overridden by a caller-supplied list of preferred group
 * names. Setters fill document fields such as solicitors, lot number and login id. Execute sends
 * the request with an access token and runs no validation here.
 */
using PelvaNix.SignIt.Client.Enums;
using PelvaNix.SignIt.Client.Models;
using PelvaNix.SignIt.Client.Responses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelvaNix.SignIt.Client.Requests
{
    [Obsolete]
    public class GenericOffPlanEcosRequest
    {
        private readonly BaseCreateRequest _baseRequest;

        public GenericOffPlanEcosRequest(BaseCreateRequest baseRequest)
        {
            if (baseRequest == null)
            {
                // Null is rejected before anything is touched, because the constructor writes to
                // the request straight away.
                throw new ArgumentNullException("baseRequest");
            }

            _baseRequest = baseRequest;
            _baseRequest.Request.Document.ShowRequestSignatures = false;
            // Reads through the CreateDocumentRequest property, which needs _baseRequest to be
            // assigned on the line before.
            CreateDocumentRequest.Document.Workflow = Workflow.GenericOffPlanEcos;
        }

        public GenericOffPlanEcosRequest(BaseCreateRequest baseRequest, Workflow workflow) : this(baseRequest)
        {
            // The chained constructor has already set GenericOffPlanEcos; this overwrites it with
            // the caller's workflow.
            CreateDocumentRequest.Document.Workflow = workflow;
        }

        public GenericOffPlanEcosRequest SetPropertyAddress(string propertyAddress)
        {
            _baseRequest.Request.Document.PropertyAddress = propertyAddress;
            return this;
        }

        public GenericOffPlanEcosRequest AddParties(IEnumerable<Party> parties)
        {
            foreach (Party p in parties)
            {
                // The group name is derived only from PartyType, and each party's own access code
                // is passed through.
                _baseRequest.AddParty(BaseCreateRequest.GetPartyGroupNameByType(p.Type), p.Name, p.Email, p.Role, p.Type, p.SignOrder, p.AccessCode);
            }
            return this;
        }

        public GenericOffPlanEcosRequest AddParties(IEnumerable<Party> parties, List<KeyValuePair<PartyType, string>> preferedPartyGroups)
        {
            foreach (Party p in parties)
            {
                _baseRequest.AddParty(GetPartyGroupNameByType(p.Type, preferedPartyGroups), p.Name, p.Email, p.Role, p.Type, p.SignOrder, p.AccessCode);
            }
            return this;
        }

        private string GetPartyGroupNameByType(PartyType partyType, List<KeyValuePair<PartyType, string>> preferedPartyGroups)
        {
            // The first entry whose key matches wins, so later duplicates are ignored, and a null
            // list throws from Where. For example, two entries for the same type, "A" then "B",
            // give "A".
            var prefered = preferedPartyGroups.Where(x => x.Key == partyType).Select(x => x.Value).FirstOrDefault();
            // A missing match and a null value both fall back to the standard group name for the
            // type.
            if (prefered != null)
            {
                return prefered;
            }

            return BaseCreateRequest.GetPartyGroupNameByType(partyType);
        }

        public GenericOffPlanEcosRequest SetMinimumSignersOfEachGroup(IDictionary<string, int?> minimumSignersOfEachGroup)
        {
            _baseRequest.SetMinimumSignersOfEachGroup(minimumSignersOfEachGroup);
            return this;
        }

        public GenericOffPlanEcosRequest SetSignSection32Here(bool signSection32Here)
        {
            _baseRequest.Request.Document.SignSection32Here = signSection32Here;
            return this;
        }

        public GenericOffPlanEcosRequest SetLoginId(int? loginId)
        {
            _baseRequest.Request.Document.LoginId = loginId;
            return this;
        }

        public GenericOffPlanEcosRequest SetLotNumber(string lotNumber)
        {
            _baseRequest.Request.Document.LotNumber = lotNumber;
            return this;
        }

        public GenericOffPlanEcosRequest SetSolicitors(string purchaserSolicitorName, string purchaserSolicitorEmail, string vendorSolicitorName, string vendorSolicitorEmail)
        {
            _baseRequest.Request.Document.PurchaserSolicitorName = purchaserSolicitorName;
            _baseRequest.Request.Document.PurchaserSolicitorEmail = purchaserSolicitorEmail;
            _baseRequest.Request.Document.VendorSolicitorName = vendorSolicitorName;
            _baseRequest.Request.Document.VendorSolicitorEmail = vendorSolicitorEmail;
            return this;
        }

        public GenericOffPlanEcosRequest SetDocumentFiles(string documentFiles)
        {
            _baseRequest.Request.Document.DocumentFiles = documentFiles;
            return this;
        }

        public CreateDocumentResponse Execute(string accessToken)
        {
            // Sends the request as it has been built, with nothing validated first.
            return _baseRequest.Execute(accessToken);
        }

        public CreateDocumentRequest CreateDocumentRequest => _baseRequest.Request;

    }
}
