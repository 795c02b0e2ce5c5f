/*
 * Parses hex text into bytes, either as separated pairs such as BitConverter's "0A-FF" or as an
 * unbroken string such as "0AFF"; both give 0A FF. ToByteArray throws on an odd length because its
 * last pair is cut short.
 */
using System;
using System.Linq;

namespace Zenvatix.Matter.Core.Utilities
{
    public static class HexHelper
    {
        public static byte[] HexToBytes(string hex)
        {
            // Split by hyphens
            var hexBytes = hex.Split(['-', '\u0001'])
                              .Select(b => Convert.ToByte(b, 16))
                              .ToArray();
            return hexBytes;
        }

        public static byte[] ToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                            .Where(x => x % 2 == 0)
                            .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                            .ToArray();
        }
    }
}
