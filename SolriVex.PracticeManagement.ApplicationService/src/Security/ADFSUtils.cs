/*
 * Works with an ADFS server in four independent steps: reading its federation metadata to get the
 * signing certificates, requesting a token over WS-Trust 1.3 with the caller's Windows
 * credentials, parsing token XML into a SAML token, and validating a token against allowed
 * certificate thumbprints. The only shared state is the relying-party constant, which ties the
 * requested token's scope to the audience that validation demands.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Metadata;
using System.IdentityModel.Protocols.WSTrust;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Xml;

namespace SolriVex.PracticeManagement.ApplicationService.Security
{
    public class ADFSUtils
    {
        /// <summary>
        /// Sent as AppliesTo when requesting a token and required as the audience when validating,
        /// so a requested token validates only while both uses match.
        /// </summary>
        private const string SolriVexEndpoint = "https://practicemanagementv10.example";

        public List<X509Certificate2> GetSigningCertificates(string serverName)
        {
            var certificates = new List<X509Certificate2>();
            var metadataEndpoint = "https://" + serverName + "/federationmetadata/2007-06/federationmetadata.xml";
            using (var reader = XmlReader.Create(metadataEndpoint))
            {
                var serializer = new MetadataSerializer();
                serializer.CertificateValidationMode = X509CertificateValidationMode.None;
                // The `as` cast gives null when the metadata root is not an entity descriptor,
                // which sends control to the exception below.
                var entityDescriptor = serializer.ReadMetadata(reader) as EntityDescriptor;
                if (entityDescriptor != null)
                {
                    var descriptor = entityDescriptor.RoleDescriptors.OfType<SecurityTokenServiceDescriptor>().First();
                    if (descriptor == null)
                        throw new InvalidOperationException("There is no RoleDescriptor of type SecurityTokenServiceType in the metadata");

                    // Keeps keys marked for signing or with no stated use, dropping encryption
                    // keys; for each one the first raw X509 clause is taken, and First throws if a
                    // key has none.
                    var securityKeys = descriptor.Keys
                        .Where(key => key.KeyInfo != null && (key.Use == KeyType.Signing || key.Use == KeyType.Unspecified))
                        .Select(key => key.KeyInfo.OfType<X509RawDataKeyIdentifierClause>().First());
                    // Each certificate is built from the clause's raw certificate bytes.
                    certificates.AddRange(securityKeys.Select(token => new X509Certificate2(token.GetX509RawData())));
                }
                else
                    throw new System.Exception("Invalid Federation Metadata document");
            }

            return certificates;
        }

        public GenericXmlSecurityToken GetSecurityToken(string serverName)
        {
            // Transport security with a Windows credential means HTTPS plus integrated
            // authentication as the running process's identity.
            var binding = new WS2007HttpBinding(SecurityMode.Transport);
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;

            var factory = new WSTrustChannelFactory(binding, new EndpointAddress("https://" + serverName + "/adfs/services/trust/13/windowstransport"))
            {
                TrustVersion = TrustVersion.WSTrust13
            };

            // Asks for an issued bearer token, which carries no proof key, scoped to the relying
            // party.
            var rst = new RequestSecurityToken
            {
                RequestType = "http://schemas.microsoft.com/idfx/requesttype/issue",
                KeyType = "http://schemas.microsoft.com/idfx/keytype/bearer",
                AppliesTo = new EndpointReference(SolriVexEndpoint),
            };
            var channel = factory.CreateChannel();
            var token = channel.Issue(rst);

            // The cast throws InvalidCastException if the channel returns another token type.
            return (GenericXmlSecurityToken)token;
        }

        public SamlSecurityToken DeserializeXmlToken(string xml)
        {
            var handlers = SecurityTokenHandlerCollection.CreateDefaultSecurityTokenHandlerCollection();

            var securityToken = handlers.ReadToken(new XmlTextReader(new StringReader(xml)));

            // Throws if the handler that read the XML produced something other than a SAML 1.1
            // token.
            return (SamlSecurityToken)securityToken;
        }
        
        public System.Security.Claims.ClaimsIdentity ValidateSamlToken(SecurityToken securityToken, IEnumerable<string> allowedCertificateThumbprints)
        {
            // With AudienceMode Always, a token must name the relying-party endpoint as its
            // audience or validation fails.
            var configuration = new SecurityTokenHandlerConfiguration
            {
                AudienceRestriction =
                {
                    AudienceMode = AudienceUriMode.Always,
                    AllowedAudienceUris = { new Uri(SolriVexEndpoint) }
                },
                CertificateValidationMode = X509CertificateValidationMode.None,
                RevocationMode = X509RevocationMode.NoCheck,
                CertificateValidator = X509CertificateValidator.None
            };

            // Each thumbprint is registered under the same issuer name, so a token whose signing
            // certificate is not listed gets no issuer and is rejected; an empty list rejects
            // every token.
            var issuerNameRegistry = new ConfigurationBasedIssuerNameRegistry();
            foreach (var allowedCertificateThumbprint in allowedCertificateThumbprints)
            {
                issuerNameRegistry.AddTrustedIssuer(allowedCertificateThumbprint, "Acceptable Issuer Name");
            }

            configuration.IssuerNameRegistry = issuerNameRegistry;

            var sth = SecurityTokenHandlerCollection.CreateDefaultSecurityTokenHandlerCollection(configuration);

            // Validation errors propagate as exceptions; only the first identity the handler
            // returns is kept.
            var claimsIdentity = sth.ValidateToken(securityToken).First();
            
            return claimsIdentity;
        }
    }
}
