using PelvaNix.SignIt.Client.Enums;
using System.Collections.Generic;

namespace PelvaNix.SignIt.Client.Models
{
    /// <summary>
    /// One person on a document, as sent to the service.
    /// </summary>
    public class Party
    {
        public Party()
        {
            // SignerTags always starts as an empty list. SignTagAnchors and Witnesses start null.
            SignerTags = new List<string>();
            NumberOfWitnesses = 0;
        }

        public string Email { get; set; }
        public string Name { get; set; }
        public string BccEmail { get; set; }
        public string BccDisplayName { get; set; }
        public string Phone { get; set; }
        public int? Ordinal { get; set; }
        [System.Obsolete("This property will be removed in a future version. Please use SignerTags instead")]
        public List<string> SignTags { get; set; }
        public PartyRole Role { get; set; }
        public PartyType Type { get; set; }

        [System.Obsolete("This property will be removed in a future version")]
        public PartyStatus Status { get; set; }
        public int SignOrder { get; set; }
        public string AccessCode { get; set; }
        /// <summary>
        /// Marked as an error, so any use fails to compile. The misspelled name is kept so the type
        /// still has it.
        /// </summary>
        [System.Obsolete("Use SignTagAnchors instead", true)]
        public List<SignTagAnchor> SignTagAchors { get; set; }
        public List<SignTagAnchor> SignTagAnchors { get; set; }
        public string SignOnBehalfOf { get; set; }
        [System.Obsolete("This property will be removed in a future version")]
        public bool Unspecified { get; set; }
        public string SigningEmailTemplateId { get; set; }
        public string CompletedEmailTemplateId { get; set; }
        public string DeclinedEmailTemplateId { get; set; }

        public Dictionary<string, object> ExtraProperties { get; set; }

        /// <summary>
        /// Null leaves the choice to the service. It is not the same as false.
        /// </summary>
        public bool? IsOptional { get; set; }

        /// <summary>
        /// Prevent system email with link for view final signed copy on submitted to signer's email address
        /// </summary>
        public bool PreventCompletedEmailToSigner { get; set; }

        public List<Witness> Witnesses { get; set; }

        public List<string> SignerTags { get; set; }

        /// <summary>
        /// Instructions to signers on the document (Max 280 chars)
        /// </summary>
        public string Instructions { get; set; }

        /// <summary>
        /// Set to 0 by the constructor, but it can be set back to null.
        /// </summary>
        public int? NumberOfWitnesses { get; set; }
        public int? CoverLetterFileId { get; set; }

        /// <summary>
        /// Enables SMS 2FA verification for a signer (only applies when using InfoSign provider).
        /// Sends a text message for 2fA to the signer's phone number when the signer opens the document.
        /// </summary>
        public bool? IsInfoSign2FAEnabled { get; set; }
    }
}
