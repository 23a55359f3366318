/*
 * Provides two separate string round trips. The first is AES: a key and IV are set once in the
 * constructor, and the ciphertext is returned as Base64. The second is RSA: key XML is read
 * through ParametersManager on every call, and the ciphertext is returned as a URL token.
 * EncryptWithFixedSymmetricKey and DecryptWithFixedSymmetricKey share one algorithm instance and
 * UTF-8 encoding. EncryptForUrl pairs with Decrypt, and the pair only works if the two stored keys
 * match.
 */
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace SolriVex.PracticeManagement.ApplicationService.Security
{
    public class Cryptography
    {
        /// <summary>
        /// Passed as CspParameters.ProviderType whenever Encrypt or Decrypt builds an RSA provider.
        /// </summary>
        private const int _PROV_RSA_FULL = 1;

        /// <summary>
        /// Each call derives a fresh encryptor or decryptor from this one instance, so equal
        /// plaintexts give equal ciphertexts.
        /// </summary>
        private readonly SymmetricAlgorithm _fixedSymmetricKeyAlgorithm;
        private readonly Encoding _encoding;

        /// <summary>
        /// Default constructor
        /// </summary>
        public Cryptography()
        {
            this._fixedSymmetricKeyAlgorithm =
                new AesCryptoServiceProvider()
                    {
                        BlockSize = 128,
                        FeedbackSize = 8,
                        KeySize = 256,
                        Mode = CipherMode.CBC,
                        Padding = PaddingMode.PKCS7,
                        Key = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA="),
                        IV = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAA==")
                    };

            this._encoding = Encoding.UTF8;
        }

        /// <summary>
        /// A null plainText throws from GetBytes. PKCS7 padding rounds the output up to whole
        /// 16-byte blocks, so 5 input bytes give 16 cipher bytes and 24 Base64 characters.
        /// </summary>
        public string EncryptWithFixedSymmetricKey(string plainText)
        {
            using (var memoryStream = new MemoryStream())
            {
                var cryptoStream = new CryptoStream(
                    memoryStream,
                    this._fixedSymmetricKeyAlgorithm.CreateEncryptor(),
                    CryptoStreamMode.Write);

                var plainTextBytes = this._encoding.GetBytes(plainText);

                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                // Without this call the padded last block stays buffered and ToArray misses it.
                cryptoStream.FlushFinalBlock();

                var cipherTextBytes = memoryStream.ToArray();

                return Convert.ToBase64String(cipherTextBytes);
            }
        }

        /// <summary>
        /// Malformed Base64 throws FormatException before any decryption runs. A wrong key or
        /// altered bytes usually makes FlushFinalBlock throw CryptographicException when the
        /// padding check fails.
        /// </summary>
        public string DecryptWithFixedSymmetricKey(string cipherText)
        {
            using (var memoryStream = new MemoryStream())
            {
                var cipherTextBytes = Convert.FromBase64String(cipherText);

                var cryptoStream = new CryptoStream(
                    memoryStream,
                    this._fixedSymmetricKeyAlgorithm.CreateDecryptor(),
                    CryptoStreamMode.Write);

                cryptoStream.Write(cipherTextBytes, 0, cipherTextBytes.Length);
                cryptoStream.FlushFinalBlock();

                return this._encoding.GetString(memoryStream.ToArray());
            }
        }

        /// <summary>
        /// The false argument selects PKCS#1 v1.5 padding, which caps input at the modulus length
        /// minus 11 bytes, for example 245 bytes for a 2048-bit key. Characters outside ASCII
        /// become '?'.
        /// </summary>
        private static byte[] Encrypt(string text)
        {
           
            CspParameters cspparams = null;
            RSACryptoServiceProvider rsaprovider = null;

            cspparams = new CspParameters();
            cspparams.ProviderType = _PROV_RSA_FULL;
            rsaprovider = new RSACryptoServiceProvider(cspparams);

            var parametersManager = new ParametersManager();
            var publicKeyXml = parametersManager.GetParDetails7("00", "PUBKEY");

            rsaprovider.FromXmlString(publicKeyXml);

            var secretMessage = Encoding.ASCII.GetBytes(text);
            var cipherbytes = rsaprovider.Encrypt(secretMessage, false);

            return cipherbytes;
        }

        /// <summary>
        /// UrlTokenEncode swaps '+' and '/' for '-' and '_' and replaces '=' padding with a
        /// trailing count digit.
        /// </summary>
        public static string EncryptForUrl(string text)
        {
            var encryptedDate = Encrypt(text);
            var encriptedKey = HttpServerUtility.UrlTokenEncode(encryptedDate);
            return encriptedKey;
        }

        /// <summary>
        /// Reverses EncryptForUrl: it decodes the token, decrypts with the key fetched under
        /// "PRVKEY" and the same padding flag, then reads the bytes as ASCII.
        /// </summary>
        internal static string Decrypt(string encryptedText)
        {
           

            CspParameters cspparams = null;
            RSACryptoServiceProvider rsaprovider = null;

            cspparams = new CspParameters();
            cspparams.ProviderType = _PROV_RSA_FULL;
            rsaprovider = new RSACryptoServiceProvider(cspparams);

            var parametersManager = new ParametersManager();
            var privateKeyXml = parametersManager.GetParDetails7("00", "PRVKEY");

            rsaprovider.FromXmlString(privateKeyXml);
           
            var lzEncriptedKey = HttpServerUtility.UrlTokenDecode(encryptedText);

            var lzClearKey = rsaprovider.Decrypt(lzEncriptedKey, false);
            return Encoding.ASCII.GetString(lzClearKey);
        }
    }

}
