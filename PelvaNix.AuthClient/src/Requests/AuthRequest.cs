/*
 * Binds a host-carrying BaseRequest to a client id and secret, then hands itself to
 * ResourceOwnerReqeust, which can read all three through the internal properties.
 */
using System;

namespace PelvaNix.AuthClient.Requests
{
    public class AuthRequest
    {
        private readonly BaseRequest _baseRequest;
        private readonly string      _clientId;
        private readonly string      _clientSecret;

        /// <summary>
        /// Repeats the checks made in BaseRequest.Auth, so an AuthRequest built directly inside the
        /// assembly keeps the same rule: an empty string throws ArgumentNullException just as null
        /// does.
        /// </summary>
        internal AuthRequest(BaseRequest baseRequest, String clientId, String clientSecret)
        {
            if (String.IsNullOrEmpty(clientId))
            {
                throw new ArgumentNullException("clientId");
            }

            if (String.IsNullOrEmpty(clientSecret))
            {
                throw new ArgumentNullException("clientSecret");
            }

            _baseRequest = baseRequest;
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        internal BaseRequest BaseReqeust
        {
            get { return _baseRequest; }
        }

        internal String ClientId
        {
            get { return _clientId; }
        }

        internal String ClientSecret
        {
            get { return _clientSecret; }
        }

        /// <summary>
        /// Each call creates a new ResourceOwnerReqeust that holds a reference to this instance
        /// rather than its own copies of the values.
        /// </summary>
        public ResourceOwnerReqeust ResourceOwnerFlow()
        {
            return new ResourceOwnerReqeust(this);
        }
    }
}
