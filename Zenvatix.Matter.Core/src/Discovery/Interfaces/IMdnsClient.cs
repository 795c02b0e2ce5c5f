using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zenvatix.Matter.Core.Discovery.Interfaces;

/// <summary>
/// Interface for mDNS service discovery specific to Matter protocol
/// </summary>
public interface IMdnsClient : IDisposable
{
    /// <summary>
    /// Discovers all Matter devices on the network
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Collection of discovered Matter devices</returns>
    Task<IEnumerable<Models.DiscoveredDevice>> BrowseAllMatterServicesAsync(CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Discovers specific service types
    /// </summary>
    /// <param name="serviceType">Service type to search for (e.g., "_matter._tcp")</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Collection of discovered services</returns>
    Task<IEnumerable<Models.DiscoveredDevice>> BrowseServicesAsync(string serviceType, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Event raised when a new device is discovered
    /// </summary>
    event EventHandler<Models.DiscoveredDevice>? DeviceDiscovered;
    
    /// <summary>
    /// Event raised when a device is no longer visible
    /// </summary>
    event EventHandler<Models.DiscoveredDevice>? DeviceLost;
    
    /// <summary>
    /// Starts continuous browsing for Matter devices
    /// </summary>
    /// <param name="serviceType">Service type to browse (e.g., "_matter._tcp")</param>
    /// <param name="cancellationToken">Cancellation token</param>
    Task StartBrowsingAsync(string serviceType, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Stops all active browsing
    /// </summary>
    void StopBrowsing();
}
