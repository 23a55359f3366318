/*
 * Holds a document's numeric ID, its status and its list of parties.
 */
using PelvaNix.SignIt.Client.Enums;
using System.Collections.Generic;

namespace PelvaNix.SignIt.Client.Models
{
    public class SignItDocument
    {
        public int Id { get; set; }
        public DocumentStatus Status { get; set; }
        public IList<SignItParty> SignItParties { get; set; }
    }
}
