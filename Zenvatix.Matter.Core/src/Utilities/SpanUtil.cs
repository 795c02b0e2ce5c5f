/*
 * Small byte helpers: concatenating arrays in order, and XOR of two equal-length buffers, either
 * in place on a span or into a new array.
 */
using System;

namespace Zenvatix.Matter.Core.Utilities;

internal static class SpanUtil
{
    /// <summary>
    /// Arrays are copied in argument order. A null entry throws NullReferenceException while the
    /// total length is being summed.
    /// </summary>
    public static byte[] Combine(params byte[][] arrays)
    {
        int totalLength = 0;
        foreach (var array in arrays)
            totalLength += array.Length;

        var output = new byte[totalLength];
        int offset = 0;

        foreach (var array in arrays)
        {
            Array.Copy(array, 0, output, offset, array.Length);
            offset += array.Length;
        }

        return output;
    }

    /// <summary>
    /// Overwrites a with a XOR b and returns that same span, leaving b unchanged.
    /// </summary>
    public static Span<byte> Xor(Span<byte> a, ReadOnlySpan<byte> b)
    {
        if (a.Length != b.Length)
            throw new ArgumentException("Spans must be the same length");

        for (int i = 0; i < a.Length; i++)
            a[i] ^= b[i];

        return a;
    }

    /// <summary>
    /// Leaves both inputs untouched and returns a new array.
    /// </summary>
    public static byte[] Xor(byte[] a, byte[] b)
    {
        if (a.Length != b.Length)
        {
            throw new ArgumentException("Arrays must be the same length");
        }

        byte[] result = new byte[a.Length];
        for (int i = 0; i < a.Length; i++)
        {
            result[i] = (byte)(a[i] ^ b[i]);
        }
        return result;
    }
}
