/*
 * Memoizes one thumbprint list against the last AuthenticationParameters instance seen, calling
 * the caller's factory only when a different instance arrives or nothing is cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace SolriVex.PracticeManagement.ApplicationService.Security
{
    public class ADFSAllowedCertificateThumbprintCache
    {
        #region cachedOptionsElements

        private AuthenticationParameters _cachedOptions = null;
        private IEnumerable<string> _cachedResult = null;

        #endregion cachedOptionsElements

        public IEnumerable<string> GetOrAdd(AuthenticationParameters authOptions, Func<AuthenticationParameters, IEnumerable<string>> resultFactory)
        {
            lock (_lock)
            {
                // This is an identity check, so an equal but separate options object still
                // recomputes, and a null factory result forces a recompute on the next call.
                if (!object.ReferenceEquals(authOptions, _cachedOptions) || _cachedResult == null)
                {
                    _cachedResult = resultFactory(authOptions);
                    _cachedOptions = authOptions;
                }
                return _cachedResult;
            }
        }

        /// <summary>
        /// Guards both cached fields so options and result change together.
        /// </summary>
        private readonly object _lock = new object();
    }
}
