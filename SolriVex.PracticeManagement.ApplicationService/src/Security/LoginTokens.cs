/*
 * Issues and checks encrypted forms-authentication tickets that carry a user ID upper-cased with
 * the current culture.
 */
using System;
using System.Web.Security;

namespace SolriVex.PracticeManagement.ApplicationService.Security
{
    public class LoginTokens
    {
        public bool IsValid(string loginToken)
        {
            FormsAuthenticationTicket _;
            return IsValid(loginToken, out _);
        }

        public bool IsValid(string loginToken, out FormsAuthenticationTicket decryptedToken)
        {
            decryptedToken = FormsAuthentication.Decrypt(loginToken);
            // A token is valid only when it decrypts to a ticket that has not yet expired.
            return decryptedToken != null && !decryptedToken.Expired;
        }

        public string Create(string userId)
        {
            return Create(userId, TimeSpan.FromDays(1));
        }

        public string Create(string userId, TimeSpan expireAfter)
        {
            // The ticket is version 1, not persistent and has no user data; it expires expireAfter
            // from now, which is one day by default.
            var ticket = new FormsAuthenticationTicket(1, userId.ToUpper(), DateTime.Now, DateTime.Now.Add(expireAfter), false, string.Empty);
            var encryptedToken = FormsAuthentication.Encrypt(ticket);
            return encryptedToken;
        }
    }
}
