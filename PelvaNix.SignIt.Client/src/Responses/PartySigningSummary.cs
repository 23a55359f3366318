/*
 * Per-party signing details: name, email, access code and a signing link.
 */
using System.Dynamic;
using Newtonsoft.Json;

namespace PelvaNix.SignIt.Client.Responses
{
    public class PartySigningSummary
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string AccessCode { get; set; }
        public string SigningLink { get; set; }
    }
}
