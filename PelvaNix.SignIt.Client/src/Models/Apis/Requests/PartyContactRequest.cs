/*
 * Carries a party's contact details (name, email, phone and access code) and a resend-email flag.
 * They are plain settable properties with no validation or behaviour of their own.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Net.Http;
using PelvaNix.SignIt.Client.Enums;
using PelvaNix.SignIt.Client.Responses;
using Newtonsoft.Json.Linq;
using PelvaNix.SignIt.Client.Models;
using PelvaNix.SignIt.Client.Validations;
using PelvaNix.SignIt.Client.Constants;
using PelvaNix.SignIt.Client.Helper;
using System.Net.Http.Headers;

namespace PelvaNix.SignIt.Client.Models.Apis.Requests
{
    public class PartyContactRequest
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string AccessCode { get; set; }
        public bool IsResendEmail { get; set; }
    }
}
