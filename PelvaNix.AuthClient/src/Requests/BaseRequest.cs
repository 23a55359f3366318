/*
 * Carries the server host at the start of every request chain. Auth adds client credentials to
 * produce an AuthRequest, and CreateUser produces a CreateLoginRequest; both keep a reference back
 * to this object so that later steps can read Host.
 */
using System;

namespace PelvaNix.AuthClient.Requests
{
    public class BaseRequest
    {
        private readonly String _host;

        /// <summary>
        /// Empty and null hosts both throw ArgumentNullException; any other value is stored as
        /// given, with no format check.
        /// </summary>
        internal BaseRequest(String host)
        {
            if (String.IsNullOrEmpty(host))
            {
                throw new ArgumentNullException("host");
            }
            _host = host;
        }

        public AuthRequest Auth(String clientId, String clientSecret)
        {
            if (String.IsNullOrEmpty(clientId))
            {
                throw new ArgumentNullException("clientId");
            }

            if (String.IsNullOrEmpty(clientSecret))
            {
                throw new ArgumentNullException("clientSecret");
            }

            return new AuthRequest(this, clientId, clientSecret);
        }
        public CreateLoginRequest CreateUser()
        {
            return new CreateLoginRequest(this);
        }

        internal string Host
        {
            get { return _host; }
        } 
    }
}
