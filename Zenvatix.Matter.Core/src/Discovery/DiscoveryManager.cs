/*
 * Keeps a table of Matter devices found over mDNS. The table is filled either by a one-time browse
 * that returns a snapshot or by continuous browsing whose results arrive as client events. Both
 * paths key devices by IP address plus device name and, on a repeated key, keep whichever record
 * ShouldPreferNewDevice picks. The _isDiscovering flag stops a continuous start while any browse
 * runs and lets StopDiscovery skip when nothing runs. The manager subscribes to the client in its
 * constructor and disposes that client in Dispose, so the client must not be shared with anything
 * that outlives it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenvatix.Matter.Shared;
using Zenvatix.Matter.Core.Discovery.Interfaces;
using Zenvatix.Matter.Core.Discovery.Models;

namespace Zenvatix.Matter.Core.Discovery
{
    /// <summary>
    /// Manages Matter device discovery operations
    /// </summary>
    public class DiscoveryManager : IDiscoveryManager, IDisposable
    {
        private const string MOD = "Matter/Discovery";
        
        private readonly IMdnsClient _mdnsClient;
        /// <summary>
        /// Keyed by GenerateDeviceKey. The two event handlers also lock on this object, so their
        /// lookup, replace and event raise happen as one step between them.
        /// </summary>
        private readonly ConcurrentDictionary<string, DiscoveredDevice> _discoveredDevices;
        private bool _isDiscovering;
        private bool _disposed;

        /// <summary>
        /// Raised when a new device is discovered
        /// </summary>
        public event EventHandler<DiscoveredDevice>? DeviceDiscovered;

        /// <summary>
        /// Raised when a device is lost
        /// </summary>
        public event EventHandler<DiscoveredDevice>? DeviceLost;

        /// <summary>
        /// Gets the collection of discovered devices
        /// </summary>
        public IEnumerable<DiscoveredDevice> DiscoveredDevices => _discoveredDevices.Values.ToList();

        public DiscoveryManager(IMdnsClient mdnsClient)
        {
            _mdnsClient = mdnsClient ?? throw new ArgumentNullException(nameof(mdnsClient));
            _discoveredDevices = new ConcurrentDictionary<string, DiscoveredDevice>();

            // Subscribe to mDNS client events
            _mdnsClient.DeviceDiscovered += OnDeviceDiscovered;
            _mdnsClient.DeviceLost += OnDeviceLost;
        }

        /// <summary>
        /// Performs a one-time discovery scan for Matter devices
        /// </summary>
        public async Task<IEnumerable<DiscoveredDevice>> DiscoverDevicesAsync(int timeoutSeconds = 30, CancellationToken cancellationToken = default)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(DiscoveryManager));

            // A timeout of zero or less becomes one second.
            var actualTimeout = Math.Max(1, timeoutSeconds);
            Logger.Debug(MOD, "DiscoverDevicesAsync", $"Starting Matter device discovery (timeout: {actualTimeout}s)...");
            
            // Clearing drops everything gathered before, including devices from continuous
            // discovery, without raising DeviceLost for them.
            _discoveredDevices.Clear();
            var wasDiscovering = _isDiscovering;
            _isDiscovering = true;

            try
            {
                // The scan ends at whichever comes first, the caller's token or the timeout.
                using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(actualTimeout));
                using var combinedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);

                // Browse all Matter services at once
                var discoveredDevices = await _mdnsClient.BrowseAllMatterServicesAsync(combinedCts.Token);

                // Process discovered devices
                foreach (var device in discoveredDevices)
                {
                    if (device == null) continue;

                    // Create a unique key for the device allowing multiple addresses for same service
                    string key = GenerateDeviceKey(device);

                    // Add or update device (prefer newer addresses/IPv6)
                    if (_discoveredDevices.TryGetValue(key, out var existingDevice))
                    {
                        // Equal keys mean the same IP and name. The existing record is replaced
                        // only when ShouldPreferNewDevice says so, and TryUpdate does nothing if
                        // an event handler replaced it meanwhile.
                        if (ShouldPreferNewDevice(existingDevice, device))
                        {
                            _discoveredDevices.TryUpdate(key, device, existingDevice);
                        }
                    }
                    else
                    {
                        _discoveredDevices.TryAdd(key, device);
                    }
                }

                Logger.Debug(MOD, "DiscoverDevicesAsync", $"Discovery completed. Found {_discoveredDevices.Count} devices.");
            }
            catch (OperationCanceledException)
            {
                // A cancellation is not an error here. When the caller's token did not fire, the
                // timeout did, which is the normal end of a scan, and the method still returns
                // what the table holds.
                Logger.Debug(MOD, "DiscoverDevicesAsync", cancellationToken.IsCancellationRequested ? "Discovery cancelled by user." : "Discovery completed.");
            }
            catch (Exception ex)
            {
                Logger.Error(MOD, "DiscoverDevicesAsync", $"Discovery failed: {ex.Message}");
                // Other failures are logged and rethrown, while finally still clears the
                // discovering flag unless continuous discovery was already running.
                throw;
            }
            finally
            {
                if (!wasDiscovering)
                    _isDiscovering = false;
            }

            // Returns a fresh snapshot, which can also include devices added through the event
            // handlers while the browse ran.
            return DiscoveredDevices;
        }

        /// <summary>
        /// Starts continuous discovery of Matter devices
        /// </summary>
        public async Task StartContinuousDiscoveryAsync(CancellationToken cancellationToken = default)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(DiscoveryManager));

            // A running one-time scan also sets this flag, so continuous discovery refuses to
            // start during it.
            if (_isDiscovering)
            {
                Logger.Warning(MOD, "StartContinuousDiscoveryAsync", "Discovery is already running.");
                return;
            }

            Logger.Debug(MOD, "StartContinuousDiscoveryAsync", "Starting continuous Matter device discovery...");

            _isDiscovering = true;
            _discoveredDevices.Clear();

            try
            {
                // Start browsing for both commissioned and commissionable services
                var commissionedTask = _mdnsClient.StartBrowsingAsync("_matter._tcp.local", cancellationToken);
                var commissionableTask = _mdnsClient.StartBrowsingAsync("_matterc._udp.local", cancellationToken);

                await Task.WhenAll(commissionedTask, commissionableTask);
            }
            catch (OperationCanceledException)
            {
                Logger.Debug(MOD, "StartContinuousDiscoveryAsync", "Continuous discovery cancelled.");
                // Cancellation is rethrown to the caller. Other failures are logged and swallowed,
                // so callers see a normal return.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error(MOD, "StartContinuousDiscoveryAsync", $"Continuous discovery failed: {ex.Message}");
            }
            finally
            {
                _isDiscovering = false;
                Logger.Debug(MOD, "StartContinuousDiscoveryAsync", "Continuous discovery stopped.");
            }
        }

        /// <summary>
        /// Stops all discovery operations
        /// </summary>
        public void StopDiscovery()
        {
            // Does nothing when no browse is running, so calling it twice, or from Dispose, is
            // harmless.
            if (!_isDiscovering)
                return;

            Logger.Debug(MOD, "StopDiscovery", "Stopping discovery...");

            _mdnsClient.StopBrowsing();
            _isDiscovering = false;
        }

        /// <summary>
        /// Handles device discovery events from mDNS client
        /// </summary>
        private void OnDeviceDiscovered(object? sender, DiscoveredDevice device)
        {
            if (device == null) return;

            // Create a unique key for the device
            string key = GenerateDeviceKey(device);

            // DeviceDiscovered handlers run inside this lock. The event fires both for new devices
            // and for preferred replacements, so subscribers can receive the same key more than
            // once.
            lock (_discoveredDevices)
            {
                if (_discoveredDevices.TryGetValue(key, out var existingDevice))
                {
                    // Update existing device
                    if (ShouldPreferNewDevice(existingDevice, device))
                    {
                        Logger.Debug(MOD, "OnDeviceDiscovered", $"Updating device: {device}");
                        _discoveredDevices[key] = device;
                        DeviceDiscovered?.Invoke(this, device);
                    }
                }
                else
                {
                    // New device
                    Logger.Debug(MOD, "OnDeviceDiscovered", $"Device discovered: {device}");
                    _discoveredDevices[key] = device;
                    DeviceDiscovered?.Invoke(this, device);
                }
            }
        }

        /// <summary>
        /// Handles device lost events from mDNS client
        /// </summary>
        private void OnDeviceLost(object? sender, DiscoveredDevice device)
        {
            if (device == null) return;

            string key = GenerateDeviceKey(device);

            lock (_discoveredDevices)
            {
                // Removal goes by the same key, so a lost record must match the stored one's IP
                // and name. The stored instance, not the incoming one, is passed to DeviceLost.
                if (_discoveredDevices.TryRemove(key, out var removedDevice))
                {
                    Logger.Debug(MOD, "OnDeviceLost", $"Device lost: {removedDevice}");
                    DeviceLost?.Invoke(this, removedDevice);
                }
            }
        }

        /// <summary>
        /// Determines if a new device should replace an existing one
        /// </summary>
        private bool ShouldPreferNewDevice(DiscoveredDevice existing, DiscoveredDevice newDevice)
        {
            // Prefer IPv6 addresses over IPv4
            if (existing.IpAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork &&
                newDevice.IpAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
            {
                return true;
            }

            // Prefer more recent discoveries
            return newDevice.DiscoveredAt > existing.DiscoveredAt;
        }

        /// <summary>
        /// Generates a unique key for a discovered device using IP address and device name
        /// </summary>
        private string GenerateDeviceKey(DiscoveredDevice device)
        {
            // Use IP address and device name for unique identification
            return $"ip_{device.IpAddress}_{device.DeviceName}";
        }

        /// <summary>
        /// Disposes the discovery manager and releases resources
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;

            // Stops browsing before unsubscribing, then disposes the client, which this manager
            // therefore owns.
            StopDiscovery();

            _mdnsClient.DeviceDiscovered -= OnDeviceDiscovered;
            _mdnsClient.DeviceLost -= OnDeviceLost;
            _mdnsClient.Dispose();

            _disposed = true;
        }
    }
}
