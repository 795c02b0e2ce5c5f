/*
 * Unwraps TLV elements into plain values through as-casts. A null element, or one of another
 * element type, becomes null and then throws NullReferenceException when its Value is read;
 * TlvSafeReader relies on catching that. Narrowing conversions cast without a range check.
 */
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

public static class TlvConverter
{
    public static ushort ConvertToUshort(this ATlvElement tlv)
    {
        TlvUnsignedInteger uint16 = tlv as TlvUnsignedInteger;
        // Under the default unchecked context, a stored 70000 comes back as 4464 (70000 − 65536)
        // rather than failing.
        return (ushort)uint16.Value;
    }
    
    public static uint ConvertToUint(ATlvElement tlv)
    {
        TlvUnsignedInteger uint32 = tlv as TlvUnsignedInteger;
        return (uint)uint32.Value;
    }
    
    public static ulong ConvertToUlong(ATlvElement tlv)
    {
        TlvUnsignedInteger uint64 = tlv as TlvUnsignedInteger;
        return uint64.Value;
    }

    public static bool ConvertToBool(ATlvElement tlv)
    {
        var boole = tlv as TlvBoolean;
        return boole.Value;
    }

    public static int ConvertToInt(ATlvElement tlv)
    {
        TlvSignedInteger int32 = tlv as TlvSignedInteger;
        // The long is cut to 32 bits the same way, so values outside int's range wrap.
        return (int) int32.Value;
    }

    public static long ConvertToLong(ATlvElement tlv)
    {
        TlvSignedInteger int64 = tlv as TlvSignedInteger;
        return int64.Value;
    }

    public static byte[] ConvertToByteArray(this ATlvElement tlv)
    {
        TlvOctetString octetString = tlv as TlvOctetString;
        return octetString.Value;
    }

    public static string ConvertToString(ATlvElement tlv)
    {
        TlvUtf8String strg = tlv as TlvUtf8String;
        return strg.Value;
    }

    public static double ConvertToDouble(ATlvElement tlv)
    {
        TlvFloat flt = tlv as TlvFloat;
        return flt.Value;
    }
}
