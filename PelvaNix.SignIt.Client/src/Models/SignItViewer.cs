/*
 * Describes a contract viewer by an optional GUID, first and last name and email. It also holds an
 * email subscription type and optional template IDs for the signing, declined and completed
 * emails.
 */
using System;
using PelvaNix.SignIt.Client.Enums;

namespace PelvaNix.SignIt.Client.Models
{
    public class SignItViewer
    {
        public Guid? Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public ContractViewerEmailSubscriptionType EmailSubscriptionType { get; set; }
        public string SigningEmailTemplateId { get; set; }
        public string DeclinedEmailTemplateId { get; set; }
        public string CompletedEmailTemplateId { get; set; }
   }
}
