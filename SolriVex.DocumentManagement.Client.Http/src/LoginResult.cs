/*
 * Carries the outcome of a login: a success flag and an authentication token.
 */
using System.Net.Http.Formatting;

namespace SolriVex.DocumentManagement.Client.Http
{
    public class LoginResult
    {
        public bool OK { get; set; }
        public string AuthenticationToken { get; set; }
    }
}
