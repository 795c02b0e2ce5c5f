using System;

namespace Zenvatix.Matter.Core.Ble;

/// <summary>
/// BLE constants for Matter device commissioning per Matter spec section 5.4.
/// </summary>
public static class BleConstants
{
    /// <summary>Matter BLE Service ID (0xFFF6)</summary>
    public const ushort MATTER_SERVICE_ID = 0xFFF6;

    /// <summary>Matter BLE Service UUID</summary>
    public static readonly Guid MATTER_SERVICE_UUID =
        new Guid("0000FFF6-0000-1000-8000-00805F9B34FB");

    /// <summary>Matter commissionable device service data length</summary>
    public const int ADVERTISEMENT_SERVICE_DATA_LENGTH = 8;

    /// <summary>OpCode for commissionable device</summary>
    public const byte OPCODE_COMMISSIONABLE = 0x00;

    /// <summary>ATT write overhead in bytes</summary>
    public const int ATT_WRITE_OVERHEAD = 3;

    /// <summary>Matter C1 Write UUID</summary>
    public static readonly Guid C1_WRITE_UUID = new Guid("18EE2EF5-263D-4559-959F-4F9C429F9D11");

    /// <summary>Matter C2 Indicate UUID</summary>
    public static readonly Guid C2_INDICATE_UUID = new Guid("18EE2EF5-263D-4559-959F-4F9C429F9D12");

    /// <summary>Matter C3 Additional Data UUID</summary>
    public static readonly Guid C3_ADDITIONAL_DATA_UUID = new Guid("64630238-8772-45F2-B87D-748A83218F04");

    /// <summary>Minimum ATT MTU per Matter spec (23 bytes)</summary>
    public const int MINIMUM_ATT_MTU = 23;
}
