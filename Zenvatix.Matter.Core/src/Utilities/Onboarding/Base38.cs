using System;
using System.Collections.Generic;
using System.Text;

namespace Zenvatix.Matter.Core.Utilities.Onboarding
{
    /// <summary>
    ///     Base38 as required by Matter: QR codes (NN.2.4.2) carry Base38 text.
    ///     <para>
    ///         The alphabet is '0'-'9', 'A'-'Z', '-' and '.', and a character's numeric value
    ///         is its index in the alphabet.
    ///     </para>
    ///     <para>
    ///         Bytes are packed little-endian in groups of three into five characters, with a
    ///         final partial group of 1-3 bytes taking 2, 4 or 5 characters ("base 38 chunks"),
    ///         little-endian as well. A lone trailing byte therefore takes two characters and a
    ///         lone trailing character on its own is invalid.
    ///     </para>
    /// </summary>
    public static class Base38
    {
        private const string ALPHABET = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-.";

        private const int RADIX = 38;

        /// <summary>
        ///     Characters spent on 1, 2 and 3 trailing bytes - the "base 38 chunks" of the spec.
        /// </summary>
        private static readonly int[] CHARACTERS_PER_CHUNK = { 2, 4, 5 };

        private const int MAX_BYTES_PER_CHUNK = 3;

        /// <summary>
        ///     Decodes a Base38 string.
        /// </summary>
        /// <param name="encoded">The encoded data to decode</param>
        public static byte[] Decode(string encoded)
        {
            if (encoded == null) throw new ArgumentNullException(nameof(encoded));

            var bytes = new List<byte>();
            var index = 0;
            while (index < encoded.Length)
            {
                // Full chunks in the middle of the string hold five characters and produce
                // three bytes; whatever remains is decoded as a partial chunk.
                var chunkCharacters = Math.Min(CHARACTERS_PER_CHUNK[MAX_BYTES_PER_CHUNK - 1], encoded.Length - index);
                var chunkBytes = BytesForCharacters(chunkCharacters);
                if (chunkBytes < 0)
                {
                    throw new FormatException(
                        $"A Base38 string cannot end with a group of {chunkCharacters} characters - a group is 2, 4 or 5.");
                }

                // The first character is the least significant digit, so the last one carries
                // the big end of the value.
                long value = 0;
                for (var i = chunkCharacters - 1; i >= 0; i--)
                {
                    var character = encoded[index + i];
                    var digit = ALPHABET.IndexOf(character);
                    if (digit < 0) throw new FormatException($"'{character}' is not a Base38 character.");
                    value = value * RADIX + digit;
                }

                for (var i = 0; i < chunkBytes; i++)
                {
                    bytes.Add((byte)(value & 0xFF));
                    value >>= 8;
                }

                // A group of characters can hold a larger value than the bytes it stands for
                // (38^5 > 256^3), so anything left after the byte split means the group was not
                // a valid encoding.
                if (value != 0)
                {
                    throw new FormatException(
                        $"A Base38 group of {chunkCharacters} characters overflows the {chunkBytes} bytes it encodes.");
                }

                index += chunkCharacters;
            }

            return bytes.ToArray();
        }

        public static bool TryDecode(string encoded, out byte[] decoded)
        {
            try
            {
                decoded = Decode(encoded);
                return true;
            }
            catch (ArgumentException)
            {
                decoded = null;
                return false;
            }
            catch (FormatException)
            {
                decoded = null;
                return false;
            }
        }

        public static string Encode(byte[] bytes)
        {
            if (bytes == null) throw new ArgumentNullException(nameof(bytes));

            var encoded = new StringBuilder();
            for (var offset = 0; offset < bytes.Length; offset += MAX_BYTES_PER_CHUNK)
            {
                var chunkBytes = Math.Min(MAX_BYTES_PER_CHUNK, bytes.Length - offset);
                long value = 0;
                for (var i = chunkBytes - 1; i >= 0; i--)
                {
                    value = (value << 8) | bytes[offset + i];
                }

                var chunkCharacters = CHARACTERS_PER_CHUNK[chunkBytes - 1];
                for (var i = 0; i < chunkCharacters; i++)
                {
                    encoded.Append(ALPHABET[(int)(value % RADIX)]);
                    value /= RADIX;
                }
            }

            return encoded.ToString();
        }

        /// <summary>
        ///     How many bytes a partial chunk of the given width encodes, or -1 when no partial
        ///     chunk is that wide.
        /// </summary>
        private static int BytesForCharacters(int characters)
        {
            for (var bytes = 1; bytes <= MAX_BYTES_PER_CHUNK; bytes++)
            {
                if (CHARACTERS_PER_CHUNK[bytes - 1] == characters) return bytes;
            }

            return -1;
        }
    }
}
