/*
 * One party's state within a document summary: contact details, status and its date, type, role,
 * ordering and witness link.
 */
using System;
using PelvaNix.SignIt.Client.Enums;

namespace PelvaNix.SignIt.Client.Responses
{
    public class PartySummary
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public DateTime? DateSignedOrDeclined { get; set; }
        public PartyStatus Status { get; set; }
        public string AccessCode { get; set; }
        public PartyType Type { get; set; }
        public PartyRole Role { get; set; }
        public bool RequiresWitnessSetup { get; set; }
        public bool IsRepresentative { get; set; }
        /// <summary>
        /// Ordinal is nullable, while SignOrder is a plain int that defaults to 0.
        /// </summary>
        public int? Ordinal { get; set; }
        public int SignOrder { get; set; }
        public int? WitnessForId { get; set; }
    }
}
