/*
 * Converts byte arrays of one to four bytes into unsigned integers, throwing on other lengths, and
 * rescales a value proportionally from one maximum to another.
 */
using System;

namespace Zenvatix.Matter.Core.Utilities;

public static class SafeDataConversions
{
    public static ushort ConvertToUshort(byte[] data)
    {
        // A single byte is widened with no sign extension.
        if (data.Length == 1)
        {
            return data[0];
        }
        if (data.Length == 2)
        {
            return BitConverter.ToUInt16(data, 0);
        }
        // Empty arrays and arrays longer than two bytes end here. ConvertToUint also sends empty
        // arrays here, so they throw from this method.
        throw new ArgumentException("Data was not a valid ushort - " + BitConverter.ToString(data));
    }

    public static uint ConvertToUint(byte[] data)
    {
        if (data.Length > 4)
        {
            throw new ArgumentException("Data was not a valid uint - " + BitConverter.ToString(data));
        }

        if (data.Length == 4)
        {
            return BitConverter.ToUInt32(data, 0);
        }
        else if (data.Length == 3)
        {
            // Three bytes are assembled least significant first, so {0x01, 0x02, 0x03} gives
            // 0x030201.
            return (uint)(data[0] | (data[1] << 8) | (data[2] << 16));
        }
        else
        {
            return ConvertToUshort(data);
        }
    }

    /// <summary>
    /// For example, 127 on a 254 scale moved to a 100 scale gives 0.5 × 100 = 50. Math.Round's
    /// default rounds midpoints to even, so 1 of 2 moved to a 5 scale gives 2.5, which becomes 2.
    /// </summary>
    public static ushort ScaleValue(ushort valueToScale, ushort currentMaxValue, ushort newMaxValue)
    {
        double fractionalPart = valueToScale / (double)currentMaxValue;
        return (ushort)Math.Round(fractionalPart * newMaxValue);
    }
}
