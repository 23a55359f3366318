/*
 * A fluent builder that turns a BaseCreateRequest into an update of an existing order. The
 * constructor writes the order ID and workflow onto Request.Document, and each Add or Set call
 * forwards to the base request and returns this instance for chaining. Signer and representative
 * anchors go through CustomizedTagRequestValidation first, and a sign-on-behalf name is checked
 * against the party group as it stands at that moment. Both execute paths run
 * UpdateRequestValidation.ValidateBeforeExecute on the whole request before sending it.
 */
using System.Collections.Generic;
using System.Linq;
using PelvaNix.SignIt.Client.Enums;
using PelvaNix.SignIt.Client.Models;
using PelvaNix.SignIt.Client.Responses;
using PelvaNix.SignIt.Client.Validations;

namespace PelvaNix.SignIt.Client.Requests
{
    public class UpdateDocumentRequest
    {
        private readonly BaseCreateRequest _baseRequest;
        /// <summary>
        /// Defaults to false. Only ExecuteAsUpdateCommand reads it, so Execute sends without it.
        /// </summary>
        private bool _enableSignerDetailUpdates;

        /// <summary>
        /// The workflow defaults to Generic. Unlike SignAnyRequest, no workflow is rejected here
        /// and ShowRequestSignatures is left as it was.
        /// </summary>
        public UpdateDocumentRequest(int orderId, BaseCreateRequest baseRequest, Workflow workflow = Workflow.Generic)
        {
            _baseRequest = baseRequest;

            _baseRequest.Request.Document.OrderId = orderId;
            _baseRequest.Request.Document.Workflow = workflow;
        }

        public UpdateDocumentRequest AddSigner(string partyGroupName, string name, string email, int signOrder = 0, List<SignTagAnchor> signTagAnchors = null,
            string signOnBehalf = null)
        {
            // The anchors are validated before anything is added, so if the check throws, the
            // request is left unchanged.
            CustomizedTagRequestValidation.ValidateCustomizeAnchor(signTagAnchors);

            // The group lookup matches PartiesType exactly and yields null if no such group exists
            // yet; that null is passed to ValidateSignOnBehalf as it is. Because the check runs
            // before the new signer is added, it sees only parties that are already in the group.
            if (!string.IsNullOrWhiteSpace(signOnBehalf))
            {
                var partyGroup = _baseRequest.Request.Document.PartyGroups.FirstOrDefault(d => d.PartiesType == partyGroupName);
                CustomizedTagRequestValidation.ValidateSignOnBehalf(partyGroup, signOnBehalf, signOrder);
            }

            _baseRequest.AddParty(partyGroupName, name, email, PartyRole.Signer, PartyType.GenericParty, signOrder, null, signTagAnchors, signOnBehalf);
            return this;
        }

        /// <summary>
        /// Adds a party with any role, with no anchors and no validation.
        /// </summary>
        public UpdateDocumentRequest AddParty(string partyGroupName, string name, string email, PartyRole role, int signOrder = 0)
        {
            _baseRequest.AddParty(partyGroupName, name, email, role, PartyType.GenericParty, signOrder);
            return this;
        }

        public UpdateDocumentRequest AddContractViewer(string firstName, string lastName, string email, ContractViewerEmailSubscriptionType subscriptionType, string signingEmailTemplateId = null, string completedEmailTemplateId = null, string declinedEmailTemplateId = null)
        {
            _baseRequest.AddContractViewer(firstName, lastName, email, subscriptionType, signingEmailTemplateId, completedEmailTemplateId, declinedEmailTemplateId);
            return this;
        }

        public UpdateDocumentRequest AddRepresentative(string partyGroupName, string name, string email, PartyRole role, int signOrder = 0
            , List<SignTagAnchor> signTagAnchors = null)
        {
            // The anchors are validated before the representative is handed to the base request.
            CustomizedTagRequestValidation.ValidateCustomizeAnchor(signTagAnchors);

            _baseRequest.AddRepresentative(partyGroupName, name, email, role, PartyType.GenericParty, signOrder, signTagAnchors: signTagAnchors);
            return this;
        }
        /// <summary>
        /// Both a name and an email are needed for PresetWitnessParty; if either is null or empty,
        /// the mode is KnownWitness. For example, witnessName "A" with witnessEmail null gives
        /// KnownWitness.
        /// </summary>
        public UpdateDocumentRequest AddWitnessForPartyGroup(string partyGroupName, List<SignTagAnchor> signTagAnchors, string witnessName = null, string witnessEmail = null)
        {
            var witnessMode = string.IsNullOrEmpty(witnessName) || string.IsNullOrEmpty(witnessEmail) ? WitnessingMode.KnownWitness : WitnessingMode.PresetWitnessParty;
            _baseRequest.AddWitness(witnessMode, WitnessLevel.PartyGroupLevel, partyGroupName, signTagAnchors, witnessName, witnessEmail);
            return this;
        }

        /// <summary>
        /// Uses IsNullOrWhiteSpace, so a whitespace-only name or email also selects KnownWitness
        /// here. For example, witnessEmail " " gives KnownWitness in this method but
        /// PresetWitnessParty in AddWitnessForPartyGroup.
        /// </summary>
        public UpdateDocumentRequest AddWitnessForParty(string partyGroupName, List<SignTagAnchor> signTagAnchors, string partyName, string witnessName = null, string witnessEmail = null)
        {
            var witnessMode = string.IsNullOrWhiteSpace(witnessName) || string.IsNullOrWhiteSpace(witnessEmail) ? WitnessingMode.KnownWitness : WitnessingMode.PresetWitnessParty;
            _baseRequest.AddWitness(witnessMode, WitnessLevel.PartyLevel, partyGroupName, signTagAnchors, witnessName, witnessEmail, partyName);
            return this;
        }

        public UpdateDocumentRequest AddFileAsDownloadUrl(string downloadUrl)
        {
            _baseRequest.AddFileAsDownloadUrl(downloadUrl);
            return this;
        }

        public UpdateDocumentRequest AddFileAsByteArray(byte[] data, string fileName)
        {
            _baseRequest.AddFileAsByteArray(data, fileName);
            return this;
        }

        public UpdateDocumentRequest AddFileAsTemplate(string templateId)
        {
            _baseRequest.AddFileAsTemplate(templateId);
            return this;
        }

        public UpdateDocumentRequest SetCallbackUrl(string callbackUrl)
        {
            _baseRequest.UpdateCallbackUrl(callbackUrl);
            return this;
        }

        /// <summary>
        /// Only stores the flag. It can be changed at any point before ExecuteAsUpdateCommand,
        /// which is where it is read.
        /// </summary>
        public UpdateDocumentRequest SetEnableSignerDetailUpdateFlag(bool enableSignerDetailUpdates)
        {
            _enableSignerDetailUpdates = enableSignerDetailUpdates;
            return this;
        }

        /// <summary>
        /// Validates the whole request, then sends it as an update command together with the stored
        /// signer-detail flag.
        /// </summary>
        public CreateDocumentResponse ExecuteAsUpdateCommand(string accessToken)
        {
            UpdateRequestValidation.ValidateBeforeExecute(_baseRequest.Request);
            return _baseRequest.UpdateDocumentAsCommand(accessToken, _enableSignerDetailUpdates);
        }
        /// <summary>
        /// Runs the same validation, then sends through UpdateDocument. The signer-detail flag is
        /// not passed on this path.
        /// </summary>
        public CreateDocumentResponse Execute(string accessToken)
        {
            UpdateRequestValidation.ValidateBeforeExecute(_baseRequest.Request);
            return _baseRequest.UpdateDocument(accessToken);
        }
    }
}
