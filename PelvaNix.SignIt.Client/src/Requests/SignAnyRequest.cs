/*
 * A fluent builder for a generic signing document that wraps a BaseCreateRequest and writes
 * straight into its Request.Document. Each setter returns the same instance so calls can be
 * chained, and most forward to the matching BaseCreateRequest method, with every party added here
 * typed PartyType.GenericParty. Both constructors turn the request-signatures step off, so
 * ShowRequestSignaturesStep must be called afterwards to turn it back on. The builder holds no
 * state beyond the wrapped request. Execute, ExecuteAsync and the fee calls hand that request to
 * the base request, and CreateDocumentRequest exposes it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelvaNix.SignIt.Client.Enums;
using PelvaNix.SignIt.Client.Models;
using PelvaNix.SignIt.Client.Responses;

namespace PelvaNix.SignIt.Client.Requests
{
    public class SignAnyRequest
    {
        /// <summary>
        /// This is the caller's own object, not a copy, so every change made through this builder
        /// also shows in any other code holding the same BaseCreateRequest.
        /// </summary>
        private readonly BaseCreateRequest _baseRequest;

        /// <summary>
        /// Accepts only the four workflows in the switch. Any other value throws ArgumentException
        /// before a workflow is written, but ShowRequestSignatures has already been set to false by
        /// then.
        /// </summary>
        public SignAnyRequest(BaseCreateRequest baseRequest, Workflow workFlow)
        {
            _baseRequest = baseRequest;
            _baseRequest.Request.Document.ShowRequestSignatures = false;

            switch (workFlow)
            {
                case Workflow.GenericNotify:
                    _baseRequest.Request.Document.Workflow = Workflow.GenericNotify;
                    break;
                case Workflow.Generic:
                    _baseRequest.Request.Document.Workflow = Workflow.Generic;
                    break;
                case Workflow.GenericSetup:
                    _baseRequest.Request.Document.Workflow = Workflow.GenericSetup;
                    break;
                case Workflow.Securexchange:
                    _baseRequest.Request.Document.Workflow = Workflow.Securexchange;
                    break;
                default:
                    throw new ArgumentException("Document Type not supported");
            }
        }

        /// <summary>
        /// Sets Workflow.Generic with no check.
        /// </summary>
        public SignAnyRequest(BaseCreateRequest baseRequest)
        {
            _baseRequest = baseRequest;
            _baseRequest.Request.Document.ShowRequestSignatures = false;
            _baseRequest.Request.Document.Workflow = Workflow.Generic;
        }

        /// <summary>
        /// Always adds the party with PartyRole.Signer. A null signTagAchors is passed on as it is.
        /// </summary>
        public SignAnyRequest AddSigner(string partyGroupName, string name, string email, int signOrder = 0, List<SignTagAnchor> signTagAchors = null)
        {
            _baseRequest.AddParty(partyGroupName, name, email, PartyRole.Signer, PartyType.GenericParty, signOrder, null, signTagAchors);
            return this;
        }

        /// <summary>
        /// Unlike AddSigner, the caller chooses the role, and no anchors are passed.
        /// </summary>
        public SignAnyRequest AddParty(string partyGroupName, string name, string email, PartyRole role, int signOrder = 0)
        {
            _baseRequest.AddParty(partyGroupName, name, email, role, PartyType.GenericParty, signOrder);
            return this;
        }

        /// <summary>
        /// Same as the overload above, but it also forwards the phone number through the named
        /// phone argument.
        /// </summary>
        public SignAnyRequest AddParty(string partyGroupName, string name, string email, string phoneNumber, PartyRole role, int signOrder = 0)
        {
            _baseRequest.AddParty(partyGroupName, name, email, role, PartyType.GenericParty, signOrder, phone: phoneNumber);
            return this;
        }


        public SignAnyRequest SetIsSplitDocuments(bool splitDocuments)
        {
            _baseRequest.SetIsSplitDocuments(splitDocuments);
            return this;
        }

        public SignAnyRequest SetHideDocumentsFromNotPresentSigners(bool hideDocumentsFromNotPresentSigners)
        {
            _baseRequest.SetHideDocumentsFromNotPresentSigners(hideDocumentsFromNotPresentSigners);
            return this;
        }

        public SignAnyRequest SetServiceIdentifierOverride(string serviceIdentifier)
        {
            _baseRequest.SetServiceIdentifierOverride(serviceIdentifier);
            return this;
        }

        public SignAnyRequest SetRelatedOrderId(int relatedOrderId)
        {
            _baseRequest.SetRelatedOrderId(relatedOrderId);
            return this;
        }

        public SignAnyRequest ApplyBranding(int brandId)
        {
            _baseRequest.ApplyBranding(brandId);
            return this;
        }

        /// <summary>
        /// Each of the four content types writes one document field and replaces any earlier value.
        /// Any other type changes nothing but still returns the builder.
        /// </summary>
        public SignAnyRequest AddEmailContent(EmailContentType contentType, string content)
        {
            if (contentType == EmailContentType.SigningEmailSubject)
            {
                _baseRequest.Request.Document.SigningEmailSubject = content;
            }
            if (contentType == EmailContentType.SigningEmailBody)
            {
                _baseRequest.Request.Document.SigningEmailBody = content;
            }
            if (contentType == EmailContentType.CompleteEmailSubject)
            {
                _baseRequest.Request.Document.CompleteEmailSubject = content;
            }
            if (contentType == EmailContentType.CompleteEmailBody)
            {
                _baseRequest.Request.Document.CompleteEmailBody = content;
            }
            return this;
        }

        /// <summary>
        /// A null, empty or whitespace-only url is ignored, so any URL set earlier is kept rather
        /// than cleared.
        /// </summary>
        public SignAnyRequest AddDragAndDropRedirectUrl(string url)
        {
            if (!string.IsNullOrWhiteSpace(url))
            {
                _baseRequest.Request.Document.DragAndDropRedirectUrl = url;
            }

            return this;
        }

        /// <summary>
        /// Follows the same rule as the drag-and-drop URL: blank input leaves the existing value in
        /// place.
        /// </summary>
        public SignAnyRequest AddSigningRedirectUrl(string url)
        {
            if (!string.IsNullOrWhiteSpace(url))
            {
                _baseRequest.Request.Document.SigningRedirectUrl = url;
            }

            return this;
        }

        /// <summary>
        /// This is the only way to turn the request-signatures step back on, because both
        /// constructors set it to false.
        /// </summary>
        public SignAnyRequest ShowRequestSignaturesStep(bool show)
        {
            _baseRequest.Request.Document.ShowRequestSignatures = show;
            return this;
        }

        /// <summary>
        /// Passes an explicit access token. The parameterless Execute and ExecuteAsync take no
        /// token here.
        /// </summary>
        [Obsolete("This method is scheduled for deprecation. Please migrate to Execute() or ExecuteAsync() by the end of October 2025.")]
        public CreateDocumentResponse Execute(string accessToken)
            => _baseRequest.Execute(accessToken);

        public CreateDocumentResponse Execute()
            => _baseRequest.Execute();

        public Task<CreateDocumentResponse> ExecuteAsync()
            => _baseRequest.ExecuteAsync();

        /// <summary>
        /// GetFee and GetFeeV2 only forward the access token to the base request method of the same
        /// name.
        /// </summary>
        [Obsolete("This method is now deprecated. Use GetFeeV2 instead.")]
        public FeeResponse GetFee(string accessToken)
            => _baseRequest.GetFee(accessToken);

        public FeeResponse GetFeeV2(string accessToken)
            => _baseRequest.GetFeeV2(accessToken);

        /// <summary>
        /// Returns the live request object rather than a snapshot, so any change made to it is a
        /// change to this builder's request.
        /// </summary>
        public CreateDocumentRequest CreateDocumentRequest => _baseRequest.Request;

        public SignAnyRequest SetSigningProvider(SigningProvider signingProvider)
        {
            _baseRequest.SetSigningProvider(signingProvider);
            return this;
        }
    }
}
