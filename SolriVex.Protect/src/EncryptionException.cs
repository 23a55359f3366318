using System;

namespace SolriVex.Protect
{
    /// <summary>
    /// Thrown by ProtectLibrary when a value cannot be encrypted or decrypted (no key, wrong key,
    /// damaged cipher text).
    /// </summary>
    public class EncryptionException : Exception
    {
        public EncryptionException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
