using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SolriVex.Protect
{
    /// <summary>
    /// Encrypts values with AES-256 (CBC) and an HMAC-SHA256 seal, under a secret held by the
    /// chosen store, and hashes passwords. The key argument of Encrypt/Decrypt (for instance a
    /// service name) is mixed into the keys, so a value decrypts only with the same store secret
    /// and the same key argument.
    /// </summary>
    public class ProtectLibrary
    {
        /// <summary>Where the secret is kept.</summary>
        public enum Store
        {
            /// <summary>The file SolriVex.Protect.key in the application's base folder.</summary>
            File,
            /// <summary>The file SolriVex.Protect.key in the machine's common application data folder, under SolriVex.</summary>
            SolriVex
        }

        private const string KeyFileName = "SolriVex.Protect.key";
        private const int SaltSize = 16, SubkeySize = 32, Iterations = 10000;

        private readonly string _keyFile;

        public ProtectLibrary(Store store)
        {
            var folder = store == Store.File
                ? AppDomain.CurrentDomain.BaseDirectory
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SolriVex");
            _keyFile = Path.Combine(folder, KeyFileName);
        }

        /// <summary>
        /// Returns base64(IV | cipher text | HMAC). A store without a secret gets a new random one.
        /// </summary>
        public string Encrypt(string text, string key = null)
        {
            try
            {
                byte[] encKey, macKey;
                DeriveKeys(ReadSecret(true), key, out encKey, out macKey);
                using (var aes = Aes.Create())
                {
                    aes.Key = encKey;
                    aes.GenerateIV();
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    byte[] cipher;
                    using (var encryptor = aes.CreateEncryptor())
                    {
                        cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    }
                    byte[] body = aes.IV.Concat(cipher).ToArray();
                    using (var hmac = new HMACSHA256(macKey))
                    {
                        return Convert.ToBase64String(body.Concat(hmac.ComputeHash(body)).ToArray());
                    }
                }
            }
            catch (Exception ex) when (!(ex is EncryptionException))
            {
                throw new EncryptionException("Encryption failed: " + ex.Message, ex);
            }
        }

        public string Decrypt(string cipherText, string key)
        {
            try
            {
                byte[] encKey, macKey;
                DeriveKeys(ReadSecret(false), key, out encKey, out macKey);
                byte[] data = Convert.FromBase64String(cipherText);
                if (data.Length < 16 + 16 + 32)
                {
                    throw new EncryptionException("The encrypted value is too short.");
                }
                byte[] body = data.Take(data.Length - 32).ToArray();
                byte[] seal = data.Skip(data.Length - 32).ToArray();
                using (var hmac = new HMACSHA256(macKey))
                {
                    if (!FixedTimeEquals(hmac.ComputeHash(body), seal))
                    {
                        throw new EncryptionException("The encrypted value does not match this key.");
                    }
                }
                using (var aes = Aes.Create())
                {
                    aes.Key = encKey;
                    aes.IV = body.Take(16).ToArray();
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(body, 16, body.Length - 16));
                    }
                }
            }
            catch (Exception ex) when (!(ex is EncryptionException))
            {
                throw new EncryptionException("Decryption failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// A salted PBKDF2 hash: base64(salt | subkey); each call gives a different string.
        /// </summary>
        public static string HashPassword(string password)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, SaltSize, Iterations))
            {
                return Convert.ToBase64String(pbkdf2.Salt.Concat(pbkdf2.GetBytes(SubkeySize)).ToArray());
            }
        }

        /// <summary>True when the password gives the hash made by HashPassword; false for any other hash.</summary>
        public static bool VerifyHash(string password, string hashedPassword)
        {
            byte[] data;
            try
            {
                data = Convert.FromBase64String(hashedPassword ?? string.Empty);
            }
            catch (FormatException)
            {
                return false;
            }
            if (data.Length != SaltSize + SubkeySize)
            {
                return false;
            }
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, data.Take(SaltSize).ToArray(), Iterations))
            {
                return FixedTimeEquals(pbkdf2.GetBytes(SubkeySize), data.Skip(SaltSize).ToArray());
            }
        }

        /// <summary>
        /// The unsalted SHA1 hash as upper-case hex, the form of the older stored passwords.
        /// </summary>
        public static string HashPasswordForStoringInConfigFile(string password)
        {
            using (var sha1 = SHA1.Create())
            {
                return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString("X2")));
            }
        }

        private byte[] ReadSecret(bool createIfMissing)
        {
            if (!File.Exists(_keyFile))
            {
                if (!createIfMissing)
                {
                    throw new EncryptionException("No key file at " + _keyFile);
                }
                var secret = new byte[32];
                using (var rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(secret);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(_keyFile));
                File.WriteAllText(_keyFile, Convert.ToBase64String(secret));
            }
            return Convert.FromBase64String(File.ReadAllText(_keyFile).Trim());
        }

        private static void DeriveKeys(byte[] secret, string key, out byte[] encKey, out byte[] macKey)
        {
            using (var hmac = new HMACSHA256(secret))
            {
                encKey = hmac.ComputeHash(Encoding.UTF8.GetBytes("enc:" + key));
                macKey = hmac.ComputeHash(Encoding.UTF8.GetBytes("mac:" + key));
            }
        }

        private static bool FixedTimeEquals(byte[] a, byte[] b)
        {
            int diff = a.Length ^ b.Length;
            for (int i = 0; i < a.Length && i < b.Length; i++)
            {
                diff |= a[i] ^ b[i];
            }
            return diff == 0;
        }
    }
}
