/*
 * Encrypts or decrypts byte spans in place with AES in counter mode. A 16-byte counter block
 * seeded from the nonce is encrypted under the key to make a keystream block, and that block is
 * XORed into the data byte by byte. The counter and the position in the current keystream block
 * carry over between calls, so several EncryptDecrypt calls on one instance continue a single
 * stream. Encrypting and decrypting are the same operation. Dispose releases the cipher and zeroes
 * the counter and keystream.
 */
using System;
using System.Security.Cryptography;

namespace Zenvatix.Matter.Core.Cryptography
{
    /// <summary>
    /// Implements AES-CTR encryption and decryption.
    /// </summary>
    internal class AesCtr : IDisposable
    {
        private const int AES_BLOCK_SIZE = 16; // Block size in bytes
        private const int COUNTER_START_INDEX = 15; // Last byte of the counter array
        private readonly Aes _aes;
        private readonly byte[] _counter;
        private readonly byte[] _keystream;
        private int _keystreamUsed;

        /// <summary>
        /// Initialises a new instance of the <see cref="AesCtr"/> class.
        /// </summary>
        /// <param name="key">The encryption key.</param>
        /// <param name="nonce">The initial counter value.</param>
        public AesCtr(byte[] key, byte[] nonce)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            if (nonce == null)
                throw new ArgumentNullException(nameof(nonce));

            _aes = Aes.Create();
            _aes.Key = key;
            _aes.Mode = CipherMode.ECB; // ECB mode to encrypt individual blocks
            _aes.Padding = PaddingMode.None;

            _counter = new byte[AES_BLOCK_SIZE];
            // A nonce shorter than 16 bytes leaves the remaining counter bytes at zero, and any
            // nonce bytes past the sixteenth are ignored.
            Array.Copy(nonce, 0, _counter, 0, Math.Min(nonce.Length, AES_BLOCK_SIZE));

            _keystream = new byte[AES_BLOCK_SIZE];
            _keystreamUsed = AES_BLOCK_SIZE; // Initialises with a fresh keystream
        }

        /// <summary>
        /// Encrypts or decrypts the data.
        /// </summary>
        /// <param name="data">The data to encrypt or decrypt.</param>
        /// <returns>The transformed data.</returns>
        public Span<byte> EncryptDecrypt(Span<byte> data)
        {
            // The returned span is the same memory as data, already transformed. An empty span
            // comes back unchanged and uses up no keystream.
            for (int i = 0; i < data.Length; i++)
            {
                // Generate a new keystream block if the current one is fully used
                if (_keystreamUsed >= AES_BLOCK_SIZE)
                {
                    // Keystream bytes left over from an earlier call are used first. For example,
                    // after a 20-byte call, 12 bytes of the second block remain for the next call.
                    GenerateKeystream();
                    _keystreamUsed = 0;
                }

                // XOR data with the keystream byte
                data[i] ^= _keystream[_keystreamUsed++];
            }

            return data;
        }

        /// <summary>
        /// Releases all resources used by the <see cref="AesCtr"/> class.
        /// </summary>
        public void Dispose()
        {
            _aes?.Dispose();
            Array.Clear(_counter, 0, _counter.Length);
            Array.Clear(_keystream, 0, _keystream.Length);
        }

        /// <summary>
        /// Generates the next block of keystream.
        /// </summary>
        private void GenerateKeystream()
        {
            using (var encryptor = _aes.CreateEncryptor())
            {
                // Encrypt the current counter value
                encryptor.TransformBlock(_counter, 0, AES_BLOCK_SIZE, _keystream, 0);
            }

            // Increment the counter for the next block
            IncrementCounter();
        }

        /// <summary>
        /// Increments the counter array.
        /// </summary>
        private void IncrementCounter()
        {
            // Increments the whole 16-byte block as one big-endian number, so ...00 FF becomes
            // ...01 00, and a block of all 0xFF wraps to all zeros.
            for (int i = COUNTER_START_INDEX; i >= 0; i--)
            {
                _counter[i]++;

                if (_counter[i] != 0)
                    break; // Stop if no overflow occurs

                // If overflow, move to the next byte
            }
        }
    }
}
