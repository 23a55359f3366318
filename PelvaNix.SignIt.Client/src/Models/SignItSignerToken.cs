/*
 * Pairs a signer token with its expiry date, both kept as strings.
 */
namespace PelvaNix.SignIt.Client.Models
{
    public class SignItSignerToken
    {
        public string Token { get; set; }
        public string ExpiryDate { get; set; }
    }
}
