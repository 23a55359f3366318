/*
 * Describes one party on a document: its ID, name, email, status, role, type name as a string,
 * optional ordinal, optional signed-or-declined time and expiring signer token.
 */
using System;
using PelvaNix.SignIt.Client.Enums;

namespace PelvaNix.SignIt.Client.Models
{
    public class SignItParty
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public DateTime? DateSignedOrDeclined { get; set; }
        public PartyStatus Status { get; set; }
        public string PartyTypeName { get; set; }
        public PartyRole Role { get; set; }
        public int? Ordinal { get; set; }
        public SignItSignerToken SignerExpiringToken { get; set; }
    }
}
