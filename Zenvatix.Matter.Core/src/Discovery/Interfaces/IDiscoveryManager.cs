using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zenvatix.Matter.Core.Discovery.Interfaces;

/// <summary>
/// Unified discovery manager that handles both mDNS and BLE discovery
/// </summary>
public interface IDiscoveryManager : IDisposable
{
    /// <summary>
    /// Discovers all available Matter devices (IP and BLE)
    /// </summary>
    /// <param name="timeoutSeconds">Time to wait for responses</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Collection of discovered devices</returns>
    Task<IEnumerable<Models.DiscoveredDevice>> DiscoverDevicesAsync(
        int timeoutSeconds = 30, 
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Starts continuous discovery that will trigger events as devices are found
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Task that completes when discovery is stopped</returns>
    Task StartContinuousDiscoveryAsync(CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Stops continuous discovery
    /// </summary>
    void StopDiscovery();
    
    /// <summary>
    /// Event raised when a new device is discovered
    /// </summary>
    event EventHandler<Models.DiscoveredDevice>? DeviceDiscovered;
    
    /// <summary>
    /// Event raised when a device is no longer visible
    /// </summary>
    event EventHandler<Models.DiscoveredDevice>? DeviceLost;
    
    /// <summary>
    /// Gets currently discovered devices
    /// </summary>
    IEnumerable<Models.DiscoveredDevice> DiscoveredDevices { get; }
}
