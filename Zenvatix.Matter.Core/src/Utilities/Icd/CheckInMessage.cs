/*
 * An ICD Check-In message: a 13-byte nonce, then the check-in counter (and any application data)
 * encrypted with AES-128-CCM under the key the client registered, then the 16-byte MIC. The nonce
 * is the first 13 bytes of HMAC-SHA256 of the counter under the same key.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Zenvatix.Matter.Core.Utilities.Cryptography;

namespace Zenvatix.Matter.Core.Utilities.Icd
{
    public static class CheckInMessage
    {
        private const int NONCE_LENGTH = 13;

        /// <summary>
        /// False when the payload is too short, its MIC does not match or its nonce is not the counter's.
        /// </summary>
        public static bool TryParse(byte[] payload, byte[] key, out uint counter)
        {
            counter = 0;
            if (payload == null || payload.Length < NONCE_LENGTH + 4 + 16)
            {
                return false;
            }

            byte[] nonce = payload.Take(NONCE_LENGTH).ToArray();
            byte[] plainText;
            try
            {
                plainText = Decryption.DecryptData(key, payload.Skip(NONCE_LENGTH).ToArray(), nonce, []);
            }
            catch (InvalidCipherTextException)
            {
                return false;
            }

            counter = BitConverter.ToUInt32(plainText, 0);
            return HMACSHA256.HashData(key, BitConverter.GetBytes(counter)).Take(NONCE_LENGTH).SequenceEqual(nonce);
        }
    }
}
