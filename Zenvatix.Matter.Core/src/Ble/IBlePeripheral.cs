/*
 * Contract for one Bluetooth LE peripheral used during onboarding. Callers open it with a timeout,
 * subscribe for indications and write byte arrays. Received data arrives through
 * IndicationReceived, and loss of the link is reported through Disconnected.
 */
using System;
using System.Threading.Tasks;

namespace Zenvatix.Matter.Core.Ble;

public interface IBlePeripheral : IDisposable
{
    ulong DeviceAddress{get;}
    bool Connected { get; }
    /// <summary>
    /// Attribute MTU reported by the link, available to callers that size the frames they pass to
    /// WriteAsync.
    /// </summary>
    int AttributeMtu { get; }

    event EventHandler<BleDataReceivedEventArgs>? IndicationReceived;
    event EventHandler<BleDisconnectedEventArgs>? Disconnected;

    /// <summary>
    /// Whether SubscribeAsync must be called BEFORE the first WriteAsync.
    /// True  - BlueZ Device1 path (Linux): D-Bus proxy must be alive when
    ///         PropertiesChanged signals arrive; subscribing after means missing
    ///         early indications.
    /// False - WinRT GattCharacteristic.Value path: subscribe AFTER the write
    ///         response is received, matching the original working Windows code.
    /// </summary>
    bool SubscribeBeforeFirstWrite { get; }

    Task OpenAsync(int timeoutMs);
    Task SubscribeAsync(int timeoutMs);
    Task WriteAsync(byte[] data);
    Task CloseAsync();
}
