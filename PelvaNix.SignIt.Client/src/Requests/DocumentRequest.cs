using PelvaNix.SignIt.Client.Enums;
using PelvaNix.SignIt.Client.Models;
using System;
using System.Collections.Generic;

namespace PelvaNix.SignIt.Client.Requests
{
    /// <summary>
    /// Payload for a document, sent inside CreateDocumentRequest and FeeRequest.
    /// </summary>
    public class DocumentRequest
    {
        public string ClientReference { get; set; }
        public string RetailerReference { get; set; }
        public Workflow? Workflow { get; set; }

        public string NotifyUrl { get; set; }
        public string SignerStatusNotifyUrl { get; set; }
        public string ContractStatusNotifyUrl { get; set; }
        public int? RelatedOrderId { get; set; }
        public int? OrderId { get; set; }
        /// <summary>
        /// ExtraProperties has no initialiser and stays null until a caller assigns it.
        /// </summary>
        public IDictionary<string, object> ExtraProperties { get; set; }
        public string DocumentDescription { get; set; }
        public string FreeSignItIdentify { get; set; }
        public string UpdateCallbackUrl { get; set; }
        public int? BrandId { get; set; }
        public bool? DisableEmail { get; set; }
        public string DragAndDropRedirectUrl { get; set; }
        public string SigningRedirectUrl { get; set; }
        public string ConsumerKey { get; set; }
        public string SenderName { get; set; }
        public string DisplayEmail { get; set; }
        public string SigningEmailTemplateId { get; set; }
        public string CompletedEmailTemplateId { get; set; }
        public string DeclinedEmailTemplateId { get; set; }
        public string DisplayUrl { get; set; }
        public string BccEmail { get; set; }
        public string BccDisplayName { get; set; }
        public string ServiceIdentifierOverride { get; set; }
        public bool IsSplitDocuments { get; set; }
        public bool HideDocumentsFromNotPresentSigners { get; set; }
        public EnvelopeType EnvelopeType { get; set; }
        public string MatterReferenceUrl { get; set; }
        public int? FileId { get; set; }
        public string TemplateId { get; set; }
        /// <summary>
        /// A null SigningProvider reads as the enum default, so it counts as InfoSign only when
        /// that default is InfoSign.
        /// </summary>
        public bool IsInfoSign => SigningProvider.GetValueOrDefault() == Enums.SigningProvider.InfoSign;
        public int? DraftOrderId { get; set; }
        public OrderSource? OrderSource { get; set; }


        #region Obsolete parameters

        /// <summary>
        /// PartyGroups and ContractViewers start as empty lists, so builders add to them without
        /// null checks.
        /// </summary>
        public IList<PartyGroup> PartyGroups { get; set; } = new List<PartyGroup>();

        [Obsolete("This property will be removed in a future version")]
        public string PropertyAddress { get; set; }

        [Obsolete("This property will be removed in a future version")]
        public bool SignInSameSession { get; set; }

        public IList<SignItViewer> ContractViewers { get; set; } = new List<SignItViewer>();

        [Obsolete("This property will be removed in a future version")]
        public bool RequiresSetup { get; set; }

        [Obsolete("This property will be removed in a future version")]
        public bool UseEmbeddedSigning { get; set; }

        [Obsolete("This property will be removed in a future version")]
        public string PurchaserSolicitorName { get; set; }

        [Obsolete("This property will be removed in a future version")]
        public string PurchaserSolicitorEmail { get; set; }

        [Obsolete("This property will be removed in a future version")]
        public string VendorSolicitorName { get; set; }

        [Obsolete("This property will be removed in a future version")]
        public string VendorSolicitorEmail { get; set; }

        [Obsolete("This property will be removed in a future version")]
        public string S3BucketName { get; set; }

        [Obsolete("This property will be removed in a future version")]
        public string SigningEmailSubject { get; set; }
        [Obsolete("This property will be removed in a future version")]

        public string SigningEmailBody { get; set; }
        [Obsolete("This property will be removed in a future version")]

        public string CompleteEmailSubject { get; set; }
        [Obsolete("This property will be removed in a future version")]
        public string CompleteEmailBody { get; set; }

        [Obsolete("This property will be removed in a future version")]
        public bool UpdateEnvelope { get; set; }

        [Obsolete("This property will be removed in a future version")]
        public string State { get; set; }

        [Obsolete("This property will be removed in a future version")]
        public int? OldOrderId { get; set; }

        [Obsolete("This property will be removed in a future version")]
        public bool SignSection32Here { get; set; }

        [Obsolete("This property will be removed in a future version")]
        public int? LoginId { get; set; }

        [Obsolete("This property will be removed in a future version")]
        public string LotNumber { get; set; }

        /// <summary>
        /// DocumentFiles is a single string, not a list, and is sent as given.
        /// </summary>
        [Obsolete("This property will be removed in a future version")]
        public string DocumentFiles { get; set; }

        /// <summary>
        /// making each signer's screen (on-screen signing page) display
        /// signature pages first. 
        /// if the contract needs counter signature then this should be set to false.
        /// In this case, signature tabs only available on contract section for other parties.
        /// </summary>
        public bool ShowRequestSignatures { get; set; } = true;

        /// <summary>
        /// enable wet signing option on the signer's page, default is true
        /// </summary>
        public bool EnableWetSign { get; set; } = true;

        /// <summary>
        /// website display-name or person's name that the operative is acting as
        /// </summary>
        [Obsolete("This property will be removed in a future version")]
        public string FromDisplayName { get; set; }

        /// <summary>
        /// The email that all the emails will be reply to.
        /// </summary>
        [Obsolete("This property will be removed in a future version")]
        public string ReplyToEmail { get; set; }
        
        /// <summary>
        /// Specifies the signing provider for the document
        /// </summary>
        public SigningProvider? SigningProvider { get; set; } = Enums.SigningProvider.DocuSign;

        /// <summary>
        /// if access code is required to view/update the contract.
        /// Otherwise, the signing site will directly pop-up when using embedded-signing is enabled.
        /// </summary>
        [System.Obsolete("This property will be removed in a future version")]
        public bool IsRequiredLoginToViewStatus { get; set; } = true;

        /// <summary>
        /// the contract completion date that arrange by customer's purchase contract. in the days' numbers.
        /// </summary>
        [System.Obsolete("This property will be removed in a future version")]
        public int CompletionDate { get; set; } = 42;
        #endregion
    }
}
