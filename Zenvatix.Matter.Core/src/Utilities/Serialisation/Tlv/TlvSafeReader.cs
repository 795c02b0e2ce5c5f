/*
 * Reads typed values from a container by tag and returns a caller-supplied fallback instead of
 * throwing. This applies when the element is absent, of another type, or the container itself is
 * null. Each method wraps a GetTlvElement lookup and a TlvConverter call in a catch-all.
 */
using System;
using System.Text;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

public static class TlvSafeReader
{
    public static string TryReadString(ATlvContainer container, ulong tag, string fallback = null)
    {
        try
        {
            var tlv = container.GetTlvElement(tag);
            // A missing element returns the fallback without an exception. A wrong element type
            // throws inside ConvertToString and is caught below.
            return tlv == null ? fallback : TlvConverter.ConvertToString(tlv);
        }
        catch (Exception)
        {
            return fallback;
        }
    }

    /// <summary>
    /// Reads a string whose wire type is Octet String rather than Utf8String
    /// as UTF-8 text, returning <paramref name="fallback"/> when the element
    /// is missing or not an Octet String.
    /// </summary>
    public static string TryReadUtf8FromOctetString(
        ATlvContainer container,
        ulong tag,
        string fallback = "(unreadable)"
    )
    {
        try
        {
            // Encoding.UTF8 replaces invalid byte sequences with U+FFFD rather than throwing, so
            // malformed text still returns a string.
            return Encoding.UTF8.GetString(TlvConverter.ConvertToByteArray(container.GetTlvElement(tag)));
        }
        catch (Exception)
        {
            return fallback;
        }
    }

    /// <summary>
    /// A missing or unconvertible element falls back rather than throwing.
    /// </summary>
    public static ushort TryReadUshort(ATlvContainer container, ulong tag, ushort fallback = 0)
    {
        try
        {
            // Values above 65535 are truncated by the converter rather than falling back.
            return TlvConverter.ConvertToUshort(container.GetTlvElement(tag));
        }
        catch (Exception)
        {
            return fallback;
        }
    }

    public static byte TryReadByte(ATlvContainer container, ulong tag, byte fallback = 0)
    {
        try
        {
            // Goes through a 32-bit value and then truncates, so a stored 300 reads as 44.
            return (byte)TlvConverter.ConvertToUint(container.GetTlvElement(tag));
        }
        catch (Exception)
        {
            return fallback;
        }
    }

    /// <summary>
    /// A signed byte which surfaces as an unsigned integer converts to a
    /// negative one; a signed integer element is read as it stands.
    /// </summary>
    public static int TryReadSignedByte(ATlvContainer container, ulong tag, int fallback = 0)
    {
        try
        {
            // Reinterprets the low byte as signed, so 255 reads as −1 and 200 as −56. A
            // signed-integer element makes ConvertToUint throw, which sends it to ConvertToInt
            // below.
            return (sbyte)TlvConverter.ConvertToUint(container.GetTlvElement(tag));
        }
        catch (Exception)
        {
            try
            {
                return TlvConverter.ConvertToInt(container.GetTlvElement(tag));
            }
            catch (Exception)
            {
                // Reached when the element is missing or is neither an unsigned nor a signed
                // integer.
                return fallback;
            }
        }
    }
}
