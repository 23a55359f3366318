/*
 * Holds the authentication settings kept as the extensible parameter record of type "HH" and code
 * "AUTH": the chosen authentication type plus one group of ADFS settings and one of Azure SSO
 * settings. Both group getters create a group with empty strings when the field is null, so
 * reading either group never yields null, even after it has been set to null.
 */
using System;
using System.Xml.Serialization;
using SolriVex.PracticeManagement.ApplicationService.Parameters;

namespace SolriVex.PracticeManagement.ApplicationService.Security
{
    [Serializable]
    public class AuthenticationParameters : ExtensibleParameter
    {
        public AuthenticationType Type { get; set; }

        private ADFSParameters _adfsParameters;

        public ADFSParameters AdfsParameters
        {
            get
            {
                if (_adfsParameters == null)
                {
                    _adfsParameters = new ADFSParameters(){ADFSServerName = string.Empty, ADFSServerFixedCertificateThumbPrint = string.Empty };
                }

                return _adfsParameters;
            }
            set => _adfsParameters = value;
        }

        private AzureSSOParameters _azureSsoParameters;

        public AzureSSOParameters AzureSsoParameters
        {
            get
            {
                if (_azureSsoParameters == null)
                {
                    _azureSsoParameters = new AzureSSOParameters()
                    {
                        RedirectUrl = string.Empty, ClientId = string.Empty, TenantId = string.Empty
                    };
                }

                return _azureSsoParameters;
            }
            set => _azureSsoParameters = value;
        }

        /// <summary>
        /// These three overrides give the type, code and description that identify this record
        /// among the extensible parameters.
        /// </summary>
        protected override string DefaultParType { get; } = "HH";
        protected override string DefaultParCode { get; } = "AUTH";
        protected override string DefaultParDescription { get; } = "Authentication Options";

        public enum AuthenticationType
        {
            Adfs,
            Windows,
            AzureSSO
        }
    }

    /// <summary>
    /// A plain holder serialized along with AuthenticationParameters; its strings start empty only
    /// when the lazy getter creates it.
    /// </summary>
    [Serializable]
    public class ADFSParameters
    {
        public string ADFSServerName { get; set; }
        public string ADFSServerFixedCertificateThumbPrint { get; set; }
    }

    [Serializable]
    public class AzureSSOParameters
    {
        public string RedirectUrl { get; set; }
        public string ClientId { get; set; }
        public string TenantId { get; set; }
    }
}
