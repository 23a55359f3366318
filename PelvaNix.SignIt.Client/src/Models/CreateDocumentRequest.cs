using System.Collections.Generic;

namespace PelvaNix.SignIt.Client.Models
{
    /// <summary>
    /// Whole request body; it is serialised as is, so property names here become the JSON field
    /// names the service reads.
    /// </summary>
    public class CreateDocumentRequest
    {
        /// <summary>
        /// Both members start non-null, so an empty request serialises as an empty document and an
        /// empty file list rather than nulls.
        /// </summary>
        public DocumentRequest Document { get; set; } = new DocumentRequest();

        public List<FileParam> Files { get; set; } = new List<FileParam>();

        public class DocumentRequest
        {
            /// <summary>
            /// Client Order Number - use for your order id
            /// </summary>
            public string ClientReference { get; set; }

            /// <summary>
            /// Used by PelvaNix to link back to my Order package docket 
            /// </summary>
            public string RetailerReference { get; set; }

            /// <summary>
            /// Property description e.g lot, street and suburb
            /// </summary>
            public string PropertyAddress { get; set; }

            /// <summary>
            /// Requires additional logic to edit document (e.g section 32 permission to edits, etc)
            /// </summary>
            public bool RequiresSetup { get; set; }

            /// <summary>
            /// Use Embedded Signing - Show option "Do you want to 'Download/Print', 'Sign Document NOW', 'Send by email'  
            /// </summary>
            public bool UseEmbeddedSigning { get; set; }

            /// <summary>
            /// Nullable so that leaving it unset sends null instead of the first enum value.
            /// </summary>
            public Workflow? Workflow { get; set; }

            /// <summary>
            /// Notify URL to call once envelope is signed, passed back as a HTTP Post
            /// </summary>
            public string NotifyUrl { get; set; }

            /// <summary>
            /// Name of PurchaserSolicitor.
            /// </summary>
            public string PurchaserSolicitorName { get; set; }

            /// <summary>
            /// Email of the Purchaser's solicitor
            /// </summary>
            public string PurchaserSolicitorEmail { get; set; }

            /// <summary>
            /// Name of the Vendor's solicitor.
            /// </summary>
            public string VendorSolicitorName { get; set; }

            /// <summary>
            /// Emailof the Vendor's solicitor.
            /// </summary>
            public string VendorSolicitorEmail { get; set; }

            public string S3BucketName { get; set; }

            /// <summary>
            /// Document Description: e.g. the supplier name for capability certificate
            /// </summary>
            public string DocumentDescription { get; set; }

            /// <summary>
            /// Email Subject for email sent to all signers if sent by email, good place to include the property address
            /// </summary>
            public string SigningEmailSubject { get; set; }

            /// <summary>
            /// Email Body for email sent to all signers if sent by email
            /// </summary>
            public string SigningEmailBody { get; set; }

            /// <summary>
            /// Email Subject for email sent once all signers have singed document
            /// </summary>
            public string CompleteEmailSubject { get; set; }

            /// <summary>
            /// Email Body for email sent once all signers have singed document
            /// </summary>
            public string CompleteEmailBody { get; set; }


            /// <summary>
            /// Instead of creating a new envelope, can refer to our parties based on roles resuse the same envelope
            /// </summary>
            public bool UpdateEnvelope { get; set; }

            public string State { get; set; }

            /// <summary>
            /// Nullable so that no prior order can be sent as null rather than as zero.
            /// </summary>
            public int? OldOrderId { get; set; }

            /// <summary>
            /// Whether the workflow to have purchasers sign Section 32
            /// </summary>
            public bool SignSection32Here { get; set; }

            /// <summary>
            /// Used to record the person requesting the document
            /// </summary>
            public int? LoginId { get; set; }

            /// <summary>
            /// Land Parcel - Used to record the Land Parcel against the document
            /// </summary>
            public string LotNumber { get; set; }

            /// <summary>
            /// OPTIONAL - Date of completion, used to colour document orange if printed 
            /// eg 42 days after execution
            /// </summary>
            public int CompletionDate { get; set; } = 42;

            /// <summary>
            /// Determines if the docusign workflow should show request signatures
            /// </summary> 
            public bool ShowRequestSignatures { get; set; } = true;

            /// <summary>
            /// Starts as an empty list; parties are added here rather than by replacing the list.
            /// </summary>
            public IList<PartyGroup> PartyGroups { get; set; } = new List<PartyGroup>();
        }
    }

    /// <summary>
    /// Values are set explicitly and are not contiguous, so the numbers, not the order, are what
    /// get serialised; new members need their own numbers.
    /// </summary>
    public enum Workflow
    {
        NSW_ContractOfSale_Solictor = 1,
        Generic = 12,
        GenericSetup = 16,
        OffPlanEcos = 18,
        VicSection32OffPlanEcos = 21,
        GenericOffPlanEcos = 22,
        GenericNotify = 23
    }

    public enum EmailContentType
    {
        SigningEmailSubject,
        SigningEmailBody,
        CompleteEmailSubject,
        CompleteEmailBody
    }

    public enum WitnessingMode
    {
        /// <summary>
        /// Manual witnessing mode
        /// </summary>
        DocuSignAsWitness,
        /// <summary>
        /// No additional details are provided, need to manually associate
        /// </summary>
        AnyAsWitness,
        /// <summary>
        /// If you have the information, you can then pass in witness details
        /// </summary>
        KnownWitness
    }

    /// <summary>
    /// Plain strings for party roles, so spelling must match what the service expects.
    /// </summary>
    public static class KnownParties
    {
        public const string Purchaser = "Purchaser";

        public const string Vendor = "Vendor";

        public const string Guarantor = "Guarantor";

        public const string PurchaserSolicitor = "PurchaserSolicitor";

        public const string VendorSolicitor = "VendorSolicitor";

        public const string Generic = "Generic";

        public const string VendorAgent = "VendorAgent";
    }
}
