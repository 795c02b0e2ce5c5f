/*
 * Key derivation for PASE and CASE: PBKDF2-HMAC-SHA256 for the SPAKE2+ w0/w1 material, and
 * HKDF-SHA256 for the 48 bytes of session keys.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Zenvatix.Matter.Core.Utilities.Cryptography;

namespace Zenvatix.Matter.Core.Cryptography
{
    public static class Crypto
    {
        /// <summary>
        /// PBKDF2-HMAC-SHA256, giving lengthInBits / 8 bytes.
        /// </summary>
        public static byte[] Pbkdf(byte[] password, byte[] salt, uint iterations, int lengthInBits)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password, salt, (int)iterations, HashAlgorithmName.SHA256, lengthInBits / 8);
        }

        /// <summary>
        /// HKDF-SHA256 of 48 bytes: I2R key, R2I key and attestation challenge, 16 bytes each.
        /// </summary>
        public static EncryptionKeys CreateSessionKeys(byte[] secret, byte[] salt, string info)
        {
            byte[] keys = HKDF.DeriveKey(HashAlgorithmName.SHA256, secret, 48, salt, Encoding.UTF8.GetBytes(info));
            return new EncryptionKeys(keys.Take(16).ToArray(), keys.Skip(16).Take(16).ToArray(), keys.Skip(32).ToArray());
        }
    }
}
