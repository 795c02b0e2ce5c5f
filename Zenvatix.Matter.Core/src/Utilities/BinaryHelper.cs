/*
 * Reads and writes 16, 32 and 64-bit unsigned integers in byte spans, in little-endian or
 * big-endian order. The little-endian methods check the span length first and throw
 * ArgumentOutOfRangeException when it is too short. The big-endian methods index directly and fail
 * on the first byte out of range. Bytes past the value are ignored in both cases.
 */
using System;

namespace Zenvatix.Matter.Core.Utilities
{
    internal static class BinaryHelper
    {
        private const int UINT16_SIZE_BYTES = sizeof(ushort); // Payload length (UInt16)
        private const int UINT32_SIZE_BYTES = sizeof(uint);   // Counter (UInt32)
        private const int UINT64_SIZE_BYTES = sizeof(ulong);  // Node ID (UInt64)
        /// <summary>
        /// The high 32 bits of a little-endian 64-bit value start at byte 4.
        /// </summary>
        private const int UINT64_HIGH_OFFSET = sizeof(uint);   // High 32 bits offset for UInt64
        private const int BYTE_SHIFT_8 = 8;   // Byte shift for the second byte
        private const int BYTE_SHIFT_16 = 16; // Byte shift for the third byte
        private const int BYTE_SHIFT_24 = 24; // Byte shift for the fourth byte
        private const int BYTE_SHIFT_32 = 32; // Byte shift for UInt64 conversion
        private const int ARRAY_INDEX_0 = 0;  // Array index for Byte 0
        private const int ARRAY_INDEX_1 = 1;  // Array index for Byte 1
        private const int ARRAY_INDEX_2 = 2;  // Array index for Byte 2
        private const int ARRAY_INDEX_3 = 3;  // Array index for Byte 3

        public static ushort ReadUInt16LittleEndian(ReadOnlySpan<byte> source)
        {
            if (source.Length < UINT16_SIZE_BYTES)
                throw new ArgumentOutOfRangeException(nameof(source));

            // For example, the bytes 34 12 give 0x1234.
            return (ushort)(source[ARRAY_INDEX_0] |
                            (source[ARRAY_INDEX_1] << BYTE_SHIFT_8));
        }

        public static uint ReadUInt32LittleEndian(ReadOnlySpan<byte> source)
        {
            if (source.Length < UINT32_SIZE_BYTES)
                throw new ArgumentOutOfRangeException(nameof(source));

            // The shifts run in int, so a top byte of 0x80 gives a negative int, but the cast back
            // to uint keeps the bit pattern 0x80000000.
            return (uint)(source[ARRAY_INDEX_0] |
                         (source[ARRAY_INDEX_1] << BYTE_SHIFT_8) |
                         (source[ARRAY_INDEX_2] << BYTE_SHIFT_16) |
                         (source[ARRAY_INDEX_3] << BYTE_SHIFT_24));
        }

        public static ulong ReadUInt64LittleEndian(ReadOnlySpan<byte> source)
        {
            if (source.Length < UINT64_SIZE_BYTES)
                throw new ArgumentOutOfRangeException(nameof(source));

            uint low = ReadUInt32LittleEndian(source);
            uint high = ReadUInt32LittleEndian(source.Slice(UINT64_HIGH_OFFSET));

            // For example, the bytes 01 00 00 00 02 00 00 00 give low 1 and high 2, so the result
            // is 0x0000000200000001.
            return ((ulong)high << BYTE_SHIFT_32) | low;
        }

        /// <summary>
        /// There is no length check: a span shorter than two bytes throws IndexOutOfRangeException.
        /// </summary>
        public static ushort ReadUInt16BigEndian(ReadOnlySpan<byte> data) =>
            (ushort)((data[ARRAY_INDEX_0] << BYTE_SHIFT_8) | data[ARRAY_INDEX_1]);

        public static void WriteUInt16BigEndian(Span<byte> dest, ushort value)
        {
            dest[ARRAY_INDEX_0] = (byte)(value >> BYTE_SHIFT_8);
            dest[ARRAY_INDEX_1] = (byte)(value & 0xFF);
        }

        public static uint ReadUInt32BigEndian(ReadOnlySpan<byte> data) =>
            (uint)(data[ARRAY_INDEX_0] << BYTE_SHIFT_24 |
                   data[ARRAY_INDEX_1] << BYTE_SHIFT_16 |
                   data[ARRAY_INDEX_2] << BYTE_SHIFT_8 |
                   data[ARRAY_INDEX_3]);

        public static void WriteUInt32BigEndian(Span<byte> dest, uint value)
        {
            dest[ARRAY_INDEX_0] = (byte)(value >> BYTE_SHIFT_24);
            dest[ARRAY_INDEX_1] = (byte)(value >> BYTE_SHIFT_16);
            dest[ARRAY_INDEX_2] = (byte)(value >> BYTE_SHIFT_8);
            dest[ARRAY_INDEX_3] = (byte)(value & 0xFF);
        }

        /// <summary>
        /// Each pass shifts the result left one byte and ORs in the next byte, so eight bytes
        /// ending 01 02 give 0x0102. A span of fewer than eight bytes throws on indexing.
        /// </summary>
        public static ulong ReadUInt64BigEndian(ReadOnlySpan<byte> data)
        {
            ulong value = 0;
            for (int i = 0; i < 8; i++)
            {
                value = (value << BYTE_SHIFT_8) | data[i];
            }
            return value;
        }

        public static void WriteUInt64BigEndian(Span<byte> dest, ulong value)
        {
            // Fills from the last byte backwards, taking the low byte each time, so 0x0102 gives
            // 00 00 00 00 00 00 01 02.
            for (int i = 7; i >= 0; i--)
            {
                dest[i] = (byte)(value & 0xFF);
                value >>= BYTE_SHIFT_8;
            }
        }

        public static void WriteUInt16LittleEndian(Span<byte> destination, ushort value)
        {
            if (destination.Length < UINT16_SIZE_BYTES)
                throw new ArgumentOutOfRangeException(nameof(destination));

            destination[ARRAY_INDEX_0] = (byte)(value);
            destination[ARRAY_INDEX_1] = (byte)(value >> BYTE_SHIFT_8);
        }

        public static void WriteUInt32LittleEndian(Span<byte> destination, uint value)
        {
            if (destination.Length < UINT32_SIZE_BYTES)
                throw new ArgumentOutOfRangeException(nameof(destination));

            destination[ARRAY_INDEX_0] = (byte)(value);
            destination[ARRAY_INDEX_1] = (byte)(value >> BYTE_SHIFT_8);
            destination[ARRAY_INDEX_2] = (byte)(value >> BYTE_SHIFT_16);
            destination[ARRAY_INDEX_3] = (byte)(value >> BYTE_SHIFT_24);
        }

        /// <summary>
        /// Writes the low half at bytes 0-3 and the high half at bytes 4-7, matching
        /// ReadUInt64LittleEndian.
        /// </summary>
        public static void WriteUInt64LittleEndian(Span<byte> destination, ulong value)
        {
            if (destination.Length < UINT64_SIZE_BYTES)
                throw new ArgumentOutOfRangeException(nameof(destination));

            // Write low 32 bits
            WriteUInt32LittleEndian(destination, (uint)value);

            // Write high 32 bits
            WriteUInt32LittleEndian(destination.Slice(UINT64_HIGH_OFFSET), (uint)(value >> BYTE_SHIFT_32));
        }

    }
}
