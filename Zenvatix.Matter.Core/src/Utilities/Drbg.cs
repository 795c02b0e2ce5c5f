/*
 * Deterministic random byte generator built from HMAC-SHA256. Its state is a key and a value,
 * seeded from the constructor argument. Each Generate call hashes the value repeatedly under the
 * key to produce output, then refreshes both. The same seed and the same sequence of calls always
 * give the same bytes.
 */
using Zenvatix.Matter.Core.Commissioning.Pase.Messages;
using System.Linq;
using System.Security.Cryptography;
using System;

namespace Zenvatix.Matter.Core.Utilities
{
    internal class Drbg
    {
        private byte[] _key;
        private byte[] _value;
        private const int BYTE_LENGTH = 32; // HMAC-SHA256 (32 bytes)

        public Drbg(byte[] seed)
        {
            _key = new byte[BYTE_LENGTH];   // Initial key
            _value = new byte[BYTE_LENGTH]; // Initial value

            // Initialize V = 0x01 * 32 bytes
            for (int i = 0; i < _value.Length; i++)
            {
                _value[i] = 0x01;
            }

            Update(seed); // Update state with seed
        }

        /// <summary>
        /// Runs two rounds. First K = HMAC(K, V || 00 || data) and then V = HMAC(K, V). The same
        /// pair runs again with 01 in place of 00, but only for non-empty data. Null is treated as
        /// empty, so only the first round runs.
        /// </summary>
        private void Update(byte[] data)
        {
            if (data == null)
                data = [];

            HMACSHA256 hmac = new HMACSHA256(_key);
            byte[] temp = _value.Concat(new byte[] { 0x00 }).Concat(data).ToArray();

            _key = hmac.ComputeHash(temp);

            hmac = new HMACSHA256(_key);
            _value = hmac.ComputeHash(_value);

            if (data != null && data.Length != 0)
            {
                // Update #2 (only if data is not empty)
                temp = _value.Concat(new byte[] { 0x01 }).Concat(data).ToArray();
                _key = hmac.ComputeHash(temp);

                hmac = new HMACSHA256(_key);
                _value = hmac.ComputeHash(_value);
            }
        }

        public byte[] Generate(int numBytes, byte[] additionalInput = null)
        {
            if (additionalInput != null && additionalInput.Length > 0)
            {
                Update(additionalInput);
            }

            // Generate output
            HMACSHA256 hmac = new HMACSHA256(_key);
            byte[] output = new byte[numBytes];
            int bytesGenerated = 0;

            // Each pass yields 32 bytes. For 40 requested bytes the loop runs twice, copying 32
            // bytes and then 8, and the rest of the second block is dropped.
            while (bytesGenerated < numBytes)
            {
                _value = hmac.ComputeHash(_value); // V = HMAC(K, V)
                int bytesToCopy = Math.Min(_value.Length, numBytes - bytesGenerated);
                Array.Copy(_value, 0, output, bytesGenerated, bytesToCopy);
                bytesGenerated += bytesToCopy;
            }

            // Final Update
            Update(additionalInput);

            return output;
        }
    }
}
