using System;
using System.Threading.Tasks;

namespace Zenvatix.Matter.Core.Ble;

/// <summary>
/// Abstraction for platform-specific BLE central operations.
/// </summary>
public interface IBleCentral : IDisposable
{
    /// <summary>
    /// Check if BLE radio is available and enabled.
    /// </summary>
    /// <returns>True if BLE radio is available and enabled</returns>
    Task<bool> IsRadioAvailableAsync();

    /// <summary>
    /// Start scanning for BLE devices.
    /// </summary>
    Task StartScanAsync();

    /// <summary>
    /// Stop an active BLE scan.
    /// </summary>
    void StopScan();

    /// <summary>
    /// Whether currently scanning.
    /// </summary>
    bool IsScanning { get; }

    /// <summary>
    /// Event raised when a Matter advertisement is received.
    /// </summary>
    event EventHandler<BleAdvertisementReceivedEventArgs>? AdvertisementReceived;

    /// <summary>
    /// Connect to a discovered BLE device.
    /// </summary>
    /// <param name="lastKnownAddress">Last known MAC address (0 for unknown)</param>
    /// <param name="timeoutMs">Connection timeout in milliseconds</param>
    /// <param name="discriminator">Matter discriminator for identification</param>
    /// <returns>BLE peripheral wrapper</returns>
    Task<IBlePeripheral?> ConnectAsync(ulong lastKnownAddress, int timeoutMs, ushort? discriminator = null);
}
