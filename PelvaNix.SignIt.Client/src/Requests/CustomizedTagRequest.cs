/*
 * Fluent builder over a shared BaseCreateRequest: each setter writes into the wrapped
 * CreateDocumentRequest or hands off to the base request, then returns the same instance so calls
 * can be chained. The constructor sets the workflow and turns off the request-signatures step,
 * which a later call can turn back on. Signer and representative additions validate their sign tag
 * anchors first. Adding a signer also checks sign-on-behalf against an existing party group.
 * Execute and ExecuteAsync run ValidateBeforeExecute on the whole request before handing off,
 * while GetFee sends it without that check.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelvaNix.SignIt.Client.Enums;
using PelvaNix.SignIt.Client.Models;
using PelvaNix.SignIt.Client.Responses;
using PelvaNix.SignIt.Client.Validations;

namespace PelvaNix.SignIt.Client.Requests
{
    public class CustomizedTagRequest
    {
        /// <summary>
        /// This builder keeps no state of its own; every change lands on this object's Request,
        /// which CreateDocumentRequest exposes, so edits made through either are the same edits.
        /// </summary>
        private readonly BaseCreateRequest _baseRequest;

        public CustomizedTagRequest(BaseCreateRequest baseRequest, Workflow? workflow)
        {
            _baseRequest = baseRequest;
            // Starts with the request-signatures step off; ShowRequestSignaturesStep can switch it
            // back on. A null workflow is stored as null.
            _baseRequest.Request.Document.ShowRequestSignatures = false;
            _baseRequest.Request.Document.Workflow = workflow;
        }

        public CreateDocumentRequest CreateDocumentRequest => _baseRequest.Request;

        public CustomizedTagRequest AddSigner(string partyGroupName, string name, string email, int signOrder = 0, List<SignTagAnchor> signTagAnchors = null,
            string signOnBehalf = null, string signingEmailTemplateId = null, string completedEmailTemplateId = null, string phone = null, bool preventCompletedEmailToSigner = false)
        {
            CustomizedTagRequestValidation.ValidateCustomizeAnchor(signTagAnchors);

            // The sign-on-behalf check runs before this party is added, so it sees only groups
            // created by earlier calls. If no group's PartiesType equals partyGroupName,
            // FirstOrDefault passes null to the validator.
            if (!string.IsNullOrWhiteSpace(signOnBehalf))
                CustomizedTagRequestValidation.ValidateSignOnBehalf(_baseRequest.Request.Document.PartyGroups.FirstOrDefault(partyGroup => partyGroup.PartiesType == partyGroupName), signOnBehalf, signOrder);
            
            // Every signer added here is a GenericParty with the Signer role, whatever the group.
            _baseRequest.AddParty(partyGroupName, name, email, PartyRole.Signer, PartyType.GenericParty, signOrder, signTagAnchors: signTagAnchors, signOnBehalfOf: signOnBehalf, 
                signingEmailTemplateId: signingEmailTemplateId, completedEmailTemplateId: completedEmailTemplateId, phone: phone, preventCompletedEmailToSigner: preventCompletedEmailToSigner);

            return this;
        }

        public CustomizedTagRequest AddParty(string partyGroupName, string name, string email, PartyRole role, int signOrder = 0, string signingEmailTemplateId = null,
            string completedEmailTemplateId = null)
        {
            // Unlike AddSigner, no anchor validation runs here, the role comes from the caller,
            // and the three positional arguments after signOrder are passed as null.
            _baseRequest.AddParty(partyGroupName, name, email, role, PartyType.GenericParty, signOrder, null, null, null, signingEmailTemplateId, completedEmailTemplateId);

            return this;
        }

        public CustomizedTagRequest SetIsSplitDocuments(bool splitDocuments)
        {
            _baseRequest.SetIsSplitDocuments(splitDocuments);

            return this;
        }

        public CustomizedTagRequest SetHideDocumentsFromNotPresentSigners(bool hideDocumentsFromNotPresentSigners)
        {
            _baseRequest.SetHideDocumentsFromNotPresentSigners(hideDocumentsFromNotPresentSigners);

            return this;
        }
        
        public CustomizedTagRequest SetServiceIdentifierOverride(string serviceIdentifier)
        {
            _baseRequest.SetServiceIdentifierOverride(serviceIdentifier);

            return this;
        }
        
        public CustomizedTagRequest SetRelatedOrderId(int relatedOrderId)
        {
            _baseRequest.SetRelatedOrderId(relatedOrderId);
            
            return this;
        }
        
        
        public CustomizedTagRequest AddRepresentative(string partyGroupName, string name, string email, PartyRole role, int signOrder = 0, List<SignTagAnchor> signTagAnchors = null)
        {
            CustomizedTagRequestValidation.ValidateCustomizeAnchor(signTagAnchors);
            _baseRequest.AddRepresentative(partyGroupName, name, email, role, PartyType.GenericParty, signOrder, signTagAnchors: signTagAnchors);
            
            return this;
        }

        public CustomizedTagRequest AddWitnessForPartyGroup(string partyGroupName, List<SignTagAnchor> signTagAnchors, string witnessName = null, string witnessEmail = null)
        {
            // BookingIn is chosen only when both witness name and email are non-blank. For
            // example, a name with a null or whitespace email gives PickUp, and the name and email
            // are still passed on as given.
            var witnessMode = string.IsNullOrWhiteSpace(witnessName) || string.IsNullOrWhiteSpace(witnessEmail) ? WitnessingMode.PickUp : WitnessingMode.BookingIn;

            _baseRequest.AddWitness(witnessMode, WitnessLevel.PartyGroupLevel, partyGroupName, signTagAnchors, witnessName, witnessEmail);

            return this;
        }

        public CustomizedTagRequest AddWitnessForParty(string partyGroupName, List<SignTagAnchor> signTagAnchors, string partyName, string witnessName = null, string witnessEmail = null)
        {
            var witnessMode = string.IsNullOrWhiteSpace(witnessName) || string.IsNullOrWhiteSpace(witnessEmail) ? WitnessingMode.PickUp : WitnessingMode.BookingIn;


            // Uses the same mode rule as AddWitnessForPartyGroup, but at party level and narrowed
            // by partyName within the group.
            _baseRequest.AddWitness(witnessMode, WitnessLevel.PartyLevel, partyGroupName, signTagAnchors, witnessName, witnessEmail, partyName);

            return this;
        }

        public CustomizedTagRequest AllowSignInSameSession(bool isSameSession = true)
        {
            _baseRequest.Request.Document.SignInSameSession = isSameSession;

            return this;
        }

        /// <summary>
        /// The argument is stored as-is: by default login is no longer required, and passing true
        /// keeps it required despite the method name.
        /// </summary>
        public CustomizedTagRequest AllowAnonymousToViewStatus(bool isRequiredLoginToViewStatus = false)
        {
            _baseRequest.Request.Document.IsRequiredLoginToViewStatus = isRequiredLoginToViewStatus;

            return this;
        }

        public CustomizedTagRequest AddEmailContent(EmailContentType contentType, string content)
        {
            // Each content type sets exactly one field. The checks are independent, so any other
            // enum value changes nothing, and a later call for the same type overwrites the
            // earlier content.
            if (contentType == EmailContentType.SigningEmailSubject) _baseRequest.Request.Document.SigningEmailSubject = content;

            if (contentType == EmailContentType.SigningEmailBody) _baseRequest.Request.Document.SigningEmailBody = content;

            if (contentType == EmailContentType.CompleteEmailSubject) _baseRequest.Request.Document.CompleteEmailSubject = content;

            if (contentType == EmailContentType.CompleteEmailBody) _baseRequest.Request.Document.CompleteEmailBody = content;

            return this;
        }

        public CustomizedTagRequest SetPropertyAddress(string propertyAddress)
        {
            _baseRequest.Request.Document.PropertyAddress = propertyAddress;

            return this;
        }

        public CustomizedTagRequest ShowRequestSignaturesStep(bool show)
        {
            // Overrides the false set by the constructor; the last call wins.
            _baseRequest.Request.Document.ShowRequestSignatures = show;

            return this;
        }

        /// <summary>
        /// This method is scheduled for deprecation; use Execute() or ExecuteAsync() instead.
        /// </summary>
        [System.Obsolete("This method is scheduled for deprecation. Please migrate to Execute() or ExecuteAsync() by the end of October 2025.")]
        public CreateDocumentResponse Execute(string accessToken)
        {
            // All three execute paths validate the whole request first and then hand off. This
            // overload passes accessToken through to the base Execute.
            CustomizedTagRequestValidation.ValidateBeforeExecute(_baseRequest.Request);
            return _baseRequest.Execute(accessToken); 
        }

        public CreateDocumentResponse Execute()
        {
            CustomizedTagRequestValidation.ValidateBeforeExecute(_baseRequest.Request);
            return _baseRequest.Execute();
        }

        public async Task<CreateDocumentResponse> ExecuteAsync()
        {
            CustomizedTagRequestValidation.ValidateBeforeExecute(_baseRequest.Request);
            // ConfigureAwait(false) avoids resuming on the caller's synchronization context, which
            // matters to callers that block on this task.
            return await _baseRequest.ExecuteAsync().ConfigureAwait(false); 
        }

        public FeeResponse GetFee(string accessToken)
        {
            // The fee lookup goes through GetFeeV2 and does not run the pre-execute validation
            // that Execute uses.
            return _baseRequest.GetFeeV2(accessToken);
        }

        public CustomizedTagRequest ApplyBranding(int brandId)
        {
            _baseRequest.ApplyBranding(brandId);
            return this;
        }

        public CustomizedTagRequest AddContractViewer(string firstName, string lastName, string email, ContractViewerEmailSubscriptionType subscriptionType,
            string signingEmailTemplateId = null, string completedEmailTemplateId = null, string declinedEmailTemplateId = null)
        {
            _baseRequest.AddContractViewer(firstName, lastName, email, subscriptionType, signingEmailTemplateId, completedEmailTemplateId, declinedEmailTemplateId);
            return this;
        }

        public CustomizedTagRequest SetSigningProvider(SigningProvider signingProvider)
        {
            _baseRequest.SetSigningProvider(signingProvider);
            return this;
        }
    }
}
