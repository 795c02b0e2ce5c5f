using System;
using System.Globalization;
using System.Linq;

namespace Zenvatix.Matter.Core.Ble;

/// <summary>
/// MAC address utilities.
/// </summary>
public static class MacAddressUtility
{
    /// <summary>
    /// Parse MAC address string to ulong.
    /// Supports formats: "AA:BB:CC:DD:EE:FF" or "AABBCCDDEEFF"
    /// </summary>
    /// <param name="address">MAC address string</param>
    /// <returns>MAC address as ulong</returns>
    public static ulong ParseMacAddress(string address)
    {
        if (string.IsNullOrEmpty(address))
            return 0;

        // Remove colons and parse as hex
        var cleanAddress = address.Replace(":", string.Empty);
        if (ulong.TryParse(cleanAddress, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var result))
            return result;

        return 0;
    }

    /// <summary>
    /// Format ulong MAC address to hex string.
    /// </summary>
    /// <param name="address">MAC address as ulong</param>
    /// <returns>Formatted MAC address string</returns>
    public static string FormatMacAddress(ulong address)
    {
        var bytes = BitConverter.GetBytes(address);
        return string.Join(":", Enumerable.Range(0, 6).Reverse().Select(i => bytes[i].ToString("X2")));
    }
}
