using System;

namespace Zenvatix.Matter.Core.Ble;

/// <summary>
/// Event args for BLE advertisement received.
/// </summary>
public class BleAdvertisementReceivedEventArgs : EventArgs
{
    /// <summary>Device Bluetooth address</summary>
    public ulong DeviceAddress { get; }

    /// <summary>Raw advertisement data</summary>
    public byte[] ServiceData { get; }

    /// <summary>Received Signal Strength Indicator (dBm)</summary>
    public short SignalStrength { get; }

    /// <summary>Timestamp of reception</summary>
    public DateTime ReceivedAt { get; }

    public BleAdvertisementReceivedEventArgs(ulong deviceAddress, byte[] serviceData, short signalStrength)
    {
        DeviceAddress = deviceAddress;
        ServiceData = serviceData ?? throw new ArgumentNullException(nameof(serviceData));
        SignalStrength = signalStrength;
        ReceivedAt = DateTime.UtcNow;
    }
}

/// <summary>
/// Event args for BLE data received.
/// </summary>
public class BleDataReceivedEventArgs : EventArgs
{
    /// <summary>Received data</summary>
    public byte[] Data { get; }

    /// <summary>Timestamp of reception</summary>
    public DateTime ReceivedAt { get; }

    public BleDataReceivedEventArgs(byte[] data)
    {
        Data = data ?? throw new ArgumentNullException(nameof(data));
        ReceivedAt = DateTime.UtcNow;
    }
}

/// <summary>
/// Event args for BLE disconnection.
/// </summary>
public class BleDisconnectedEventArgs : EventArgs
{
    /// <summary>Whether the disconnection was expected</summary>
    public bool Expected { get; }

    /// <summary>Optional reason for disconnection</summary>
    public string? Reason { get; }

    public BleDisconnectedEventArgs(bool expected, string? reason)
    {
        Expected = expected;
        Reason = reason;
    }
}
