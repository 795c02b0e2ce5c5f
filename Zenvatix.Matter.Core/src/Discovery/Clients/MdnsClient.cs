/*
 * Discovers devices advertising the `_matter._tcp.local` and `_matterc._udp.local` mDNS service
 * types, and turns each advertised service and its TXT records into a `DiscoveredDevice`. Every
 * browse goes through the static `Zenvatix.Protocol.Mdns.MdnsManager`, so its initialisation, its
 * `MdnsUpdate` event and `CloseServers` are shared across the whole process, not held per
 * instance. One-shot browses initialise, listen for 30 seconds, read `MdnsManager.Services` and
 * on exit close the servers unless another browse in the process still runs. Continuous browsing
 * keeps the manager open and tracks devices from live updates. A 30-second timer drops any
 * tracked device that has not been refreshed for 60 seconds and raises `DeviceLost` for it.
 */
using Zenvatix.Matter.Core.Discovery.Interfaces;
using Zenvatix.Matter.Core.Discovery.Models;
using Zenvatix.Matter.Shared;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace Zenvatix.Matter.Core.Discovery.Clients
{
    /// <summary>
    /// Implementation of mDNS client for Matter device discovery using mDNS library
    /// </summary>
    public class MdnsClient : IMdnsClient
    {
        /// <summary>
        /// Module tag passed as the first argument of every `Logger` call in this class.
        /// </summary>
        private const string MOD = "Matter/MdnsClient";
        private readonly object _lockObject = new object();
        /// <summary>
        /// Holds the latest device seen for each `DeviceId`. `TrackDevice` fills it from live mDNS
        /// updates, the cleanup timer removes stale entries, and `Dispose` clears it.
        /// </summary>
        private readonly ConcurrentDictionary<string, DiscoveredDevice> _trackedDevices = new ConcurrentDictionary<string, DiscoveredDevice>();
        private bool _disposed = false;
        /// <summary>
        /// Written under `_lockObject`. The continuous-browse loop polls it about once a second, so
        /// clearing it ends that loop.
        /// </summary>
        private bool _isBrowsing = false;
        /// <summary>
        /// Created by `StartDeviceCleanupTimer` and disposed and nulled by
        /// `StopDeviceCleanupTimer`.
        /// </summary>
        private Timer _deviceCleanupTimer;
        /// <summary>
        /// Set at most once, by the constructor through `FindNonLocalIpAddress`. It keeps its
        /// initial value if no interface qualifies.
        /// </summary>
        string _nonLocalIpAddress = string.Empty;
        /// <summary>
        /// The browses running in the process, over every instance; the shared servers are closed
        /// only when the last of them ends.
        /// </summary>
        private static int _runningBrowses;
        private static readonly object _runningBrowsesLock = new object();

        /// <summary>
        /// Walks the network interfaces in the order the OS reports them, looking only at the first
        /// unicast address of each. It keeps the first 20 characters of the first address that
        /// qualifies. Any exception ends the search and is logged, never thrown.
        /// </summary>
        private void FindNonLocalIpAddress()
        {
            try
            {
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    var ipAddr = ni.GetIPProperties().UnicastAddresses[0].Address;
                    if (ipAddr.IsIPv6LinkLocal) continue;
                    if (ipAddr.ToString().Length < 20) continue;

                    _nonLocalIpAddress = ipAddr.ToString().Substring(0, 20); // Store the first non-link-local address
                    break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(MOD, nameof(FindNonLocalIpAddress), $"Error finding nonLocalAddress {ex}");
            }
        }

        /// <summary>
        /// The address lookup runs once, when the client is constructed.
        /// </summary>
        public MdnsClient()
        {
            FindNonLocalIpAddress();
        }

        /// <summary>
        /// Event raised when a new device is discovered
        /// </summary>
        public event EventHandler<DiscoveredDevice> DeviceDiscovered;

        /// <summary>
        /// Event raised when a device is lost
        /// </summary>
        public event EventHandler<DiscoveredDevice> DeviceLost;

        /// <summary>
        /// Browse for all Matter services using real mDNS and aggregate results from both service types
        /// </summary>
        public async Task<IEnumerable<DiscoveredDevice>> BrowseAllMatterServicesAsync(CancellationToken cancellationToken = default)
        {
            // Once `Dispose` has set `_disposed`, every browse entry point refuses to run.
            if (_disposed)
                throw new ObjectDisposedException(nameof(MdnsClient));

            Logger.Debug(MOD, nameof(BrowseAllMatterServicesAsync),
                        "mDNS client browsing for all Matter service types");

            // Starts empty. If cancellation happens before or during the 30-second wait, this
            // empty list is what gets returned.
            var devices = new List<DiscoveredDevice>();

            // Initialises both Matter service types whatever the caller wants, then subscribes to
            // updates, waits 30 seconds and reads the services collected by the shared manager.
            lock (_runningBrowsesLock) _runningBrowses++;
            try
            {
                // Initialise mDNS service with retry policy
                await RetryPolicies.MdnsInitialisationRetry
                    .ExecuteAsync(() =>
                    {
                        try
                        {
                            // Initialise mDNS to browse for Matter service types
                            var serviceTypes = new[] { "_matter._tcp.local", "_matterc._udp.local" };
                            // Always registers both service types with the manager; 10000 is
                            // passed through as given.
                            Zenvatix.Protocol.Mdns.MdnsManager.Initialise(serviceTypes, 10000);

                            return Task.CompletedTask;
                        }
                        catch (Exception ex)
                        {
                            // Wraps any initialisation error in
                            // `MatterMdnsInitialisationException` so that
                            // `RetryPolicies.MdnsInitialisationRetry` sees a single exception
                            // type.
                            throw new MatterMdnsInitialisationException(
                                "Failed to initialise mDNS for Matter services", ex);
                        }
                    }, cancellationToken);

                // Subscribe to mDNS updates for service discovery
                Zenvatix.Protocol.Mdns.MdnsManager.MdnsUpdate += OnMdnsUpdate;

                // Browse for 30 seconds to find all Matter services
                await Task.Delay(TimeSpan.FromSeconds(30), cancellationToken);

                // Get discovered services and convert to Matter devices
                foreach (var service in Zenvatix.Protocol.Mdns.MdnsManager.Services)
                {
                    // The service type string decides which converter runs, as in `OnMdnsUpdate`
                    var device = ConvertToDiscoveredDevice(service, DetermineServiceType(service));

                    if (device != null)
                    {
                        // While this browse runs, `OnMdnsUpdate` is also subscribed, so live
                        // updates feed `_trackedDevices` and raise `DeviceDiscovered` too.
                        devices.Add(device);
                    }
                }

                Logger.Debug(MOD, nameof(BrowseAllMatterServicesAsync),
                           $"Real mDNS client found {devices.Count} total Matter devices");
            }
            catch (OperationCanceledException)
            {
                // Unlike `BrowseServicesAsync`, this method swallows cancellation and returns
                // normally with whatever is in `devices`.
                Logger.Debug(MOD, nameof(BrowseAllMatterServicesAsync),
                           "mDNS browsing completed within timeout");
            }
            catch (MatterException)
            {
                // Re-throw our custom exceptions
                throw;
            }
            catch (Exception ex)
            {
                // Anything that is not a cancellation or a `MatterException` is wrapped, keeping
                // the original as the inner exception.
                throw new MatterDiscoveryException(
                    "mDNS browsing failed for Matter services", ex);
            }
            finally
            {
                // Unsubscribe from events and cleanup mDNS resources
                Zenvatix.Protocol.Mdns.MdnsManager.MdnsUpdate -= OnMdnsUpdate;
                // Runs on every exit path, including cancellation and failure. The process-wide
                // mDNS servers close only if no other browse, on any instance, still uses them.
                CloseServersIfLastBrowse();
            }

            // Each call returns a fresh list, and that list is never added to `_trackedDevices`.
            return devices;
        }

        /// <summary>
        /// Browse for Matter services of a specific type using real mDNS
        /// </summary>
        public async Task<IEnumerable<DiscoveredDevice>> BrowseServicesAsync(string serviceType, CancellationToken cancellationToken = default)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(MdnsClient));

            // A null service type is rejected before any mDNS work begins.
            if (serviceType == null)
                throw new ArgumentNullException(nameof(serviceType));

            Logger.Debug(MOD, nameof(BrowseServicesAsync), 
                        $"Real mDNS client browsing for service type: {serviceType}");

            // Holds only services that pass `ServiceMatchesType` for the requested type and that
            // convert successfully.
            var devices = new List<DiscoveredDevice>();
            
            // Follows the same initialise, wait 30 seconds, collect and close sequence as
            // `BrowseAllMatterServicesAsync`, but filters the results by type.
            lock (_runningBrowsesLock) _runningBrowses++;
            try
            {
                // Initialise mDNS service with retry policy
                await RetryPolicies.MdnsInitialisationRetry
                    .ExecuteAsync(() =>
                    {
                        try
                        {
                            // Initialise mDNS to browse for Matter service types
                            var serviceTypes = new[] { "_matter._tcp.local", "_matterc._udp.local" };
                            // Registers both types even when only one is requested; the filter in
                            // the loop below narrows the results.
                            Zenvatix.Protocol.Mdns.MdnsManager.Initialise(serviceTypes, 10000);
                            
                            return Task.CompletedTask;
                        }
                        catch (Exception ex)
                        {
                            throw new MatterMdnsInitialisationException(
                                $"Failed to initialise mDNS for service {serviceType}", ex);
                        }
                    }, cancellationToken);

                // Subscribe to mDNS updates for service discovery
                Zenvatix.Protocol.Mdns.MdnsManager.MdnsUpdate += OnMdnsUpdate;

                // Browse for 30 seconds to find Matter services
                await Task.Delay(TimeSpan.FromSeconds(30), cancellationToken);

                // Get discovered services and convert to Matter devices
                foreach (var service in Zenvatix.Protocol.Mdns.MdnsManager.Services)
                {
                    // Filter for the requested service type by checking the service type string
                    if (ServiceMatchesType(service, serviceType))
                    {
                        // The requested type decides which converter runs, so a service matched as
                        // `_matterc` is always built as a commissionable device.
                        var device = ConvertToDiscoveredDevice(service, serviceType);
                        if (device != null)
                        {
                            devices.Add(device);
                        }
                    }
                }

                Logger.Debug(MOD, nameof(BrowseServicesAsync), 
                           $"Real mDNS client found {devices.Count} devices for service type: {serviceType}");
            }
            catch (OperationCanceledException)
            {
                Logger.Info(MOD, nameof(BrowseServicesAsync), "mDNS browsing was cancelled");
                // Cancellation is logged and rethrown here, so the caller receives no partial
                // results.
                throw;
            }
            catch (MatterException)
            {
                // Re-throw our custom exceptions
                throw;
            }
            catch (Exception ex)
            {
                // Other non-Matter failures become a `MatterDiscoveryException` that names the
                // requested service type.
                throw new MatterDiscoveryException(
                    $"mDNS browsing failed for service {serviceType}", ex);
            }
            finally
            {
                // Unsubscribe from events and cleanup mDNS resources
                Zenvatix.Protocol.Mdns.MdnsManager.MdnsUpdate -= OnMdnsUpdate;
                CloseServersIfLastBrowse();
            }

            return devices;
        }

        /// <summary>
        /// Start continuous browsing for Matter services using real mDNS
        /// </summary>
        public async Task StartBrowsingAsync(string serviceType, CancellationToken cancellationToken = default)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(MdnsClient));

            if (serviceType == null)
                throw new ArgumentNullException(nameof(serviceType));

            // The check and the set happen together under the lock, so only one continuous browse
            // runs per instance. A second call returns at once as a completed task.
            lock (_lockObject)
            {
                if (_isBrowsing)
                    return;
                
                _isBrowsing = true;
            }

            // The `serviceType` argument is used only for logging and error messages; both Matter
            // types are always browsed.
            Logger.Debug(MOD, nameof(StartBrowsingAsync), 
                        $"Real mDNS client starting continuous browsing for: {serviceType}");

            // Order matters here. Initialisation must succeed before the update subscription and
            // the cleanup timer start; if it fails, the `finally` block still resets the flag and
            // closes the servers.
            lock (_runningBrowsesLock) _runningBrowses++;
            try
            {
                // Initialise mDNS service with retry policy
                await RetryPolicies.MdnsInitialisationRetry
                    .ExecuteAsync(() =>
                    {
                        try
                        {
                            // Initialise mDNS to browse for Matter service types
                            var serviceTypes = new[] { "_matter._tcp.local", "_matterc._udp.local" };
                            Zenvatix.Protocol.Mdns.MdnsManager.Initialise(serviceTypes, 10000);
                            
                            return Task.CompletedTask;
                        }
                        catch (Exception ex)
                        {
                            throw new MatterMdnsInitialisationException(
                                $"Failed to initialise mDNS for service {serviceType}", ex);
                        }
                    }, cancellationToken);

                // Subscribe to mDNS updates for service discovery
                Zenvatix.Protocol.Mdns.MdnsManager.MdnsUpdate += OnMdnsUpdate;

                // Start periodic cleanup timer to detect lost devices
                StartDeviceCleanupTimer();

                // Keep browsing until cancelled
                while (!cancellationToken.IsCancellationRequested && _isBrowsing)
                {
                    // The one-second delay sets how long it takes `StopBrowsing` to take effect.
                    // Cancelling the token throws `OperationCanceledException` from this delay.
                    await Task.Delay(1000, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is the normal way to end a continuous browse, and it is still
                // rethrown to the caller.
                Logger.Info(MOD, nameof(StartBrowsingAsync), 
                           "Continuous mDNS browsing was cancelled");
                throw;
            }
            catch (MatterException)
            {
                // Re-throw our custom exceptions
                throw;
            }
            catch (Exception ex)
            {
                // Unexpected failures are logged with the message only, then wrapped and thrown.
                Logger.Error(MOD, nameof(StartBrowsingAsync), 
                           $"Continuous mDNS browsing failed: {ex.Message}");
                throw new MatterDiscoveryException(
                    $"Continuous mDNS browsing failed for service {serviceType}", ex);
            }
            finally
            {
                // Clearing the flag under the lock lets a later `StartBrowsingAsync` call begin a
                // new browse.
                lock (_lockObject)
                {
                    _isBrowsing = false;
                }

                // Stop cleanup timer and unsubscribe from events
                StopDeviceCleanupTimer();
                Zenvatix.Protocol.Mdns.MdnsManager.MdnsUpdate -= OnMdnsUpdate;
                // Tears down in this order: the timer is stopped before unsubscribing and closing
                // the shared mDNS servers, if no other browse uses them.
                CloseServersIfLastBrowse();
            }
        }

        /// <summary>
        /// Ends one browse; the last one running in the process closes the shared servers.
        /// </summary>
        private static void CloseServersIfLastBrowse()
        {
            lock (_runningBrowsesLock)
            {
                if (--_runningBrowses == 0)
                    Zenvatix.Protocol.Mdns.MdnsManager.CloseServers();
            }
        }

        /// <summary>
        /// Stop browsing for services
        /// </summary>
        public void StopBrowsing()
        {
            // Only clears the flag and does no teardown itself. The running `StartBrowsingAsync`
            // loop notices within about a second and its `finally` block stops the timer and
            // closes the servers if no other browse uses them. One-shot browses are not affected.
            lock (_lockObject)
            {
                if (_isBrowsing)
                {
                    Logger.Debug(MOD, nameof(StopBrowsing), "Real mDNS client stopping browsing");
                    _isBrowsing = false;
                }
            }
        }

        /// <summary>
        /// Check if an mDNS service matches the requested service type
        /// </summary>
        private bool ServiceMatchesType(Zenvatix.Protocol.Mdns.ServiceDescriptionEventArgs service, string requestedServiceType)
        {
            // A service with no type string never matches any requested type.
            if (service.Type == null)
                return false;

            // Check if this is a commissionable device type
            if (requestedServiceType == "_matterc._udp.local")
            {
                // Substring test, so a type such as "_matterc._udp.local" matches here.
                return service.Type.Contains("_matterc");
            }
            
            // Check if this is a commissioned device type
            if (requestedServiceType == "_matter._tcp.local")
            {
                // "_matter" is also a substring of "_matterc", so commissionable services must be
                // excluded explicitly. For example, "_matter._tcp.local" matches and
                // "_matterc._udp.local" does not.
                return service.Type.Contains("_matter") && !service.Type.Contains("_matterc");
            }

            // Any other requested type never matches, so `BrowseServicesAsync` returns an empty
            // list for it.
            return false;
        }

        /// <summary>
        /// Convert mDNS service to our DiscoveredDevice format
        /// </summary>
        private DiscoveredDevice ConvertToDiscoveredDevice(Zenvatix.Protocol.Mdns.ServiceDescriptionEventArgs service, string serviceType)
        {
            try
            {
                // Only the exact string "_matter._tcp.local" selects the commissioned path; any
                // other value, including unknown types, is built as commissionable.
                bool isCommissionedDevice = serviceType == "_matter._tcp.local";
                
                if (isCommissionedDevice)
                {
                    return CreateCommissionedDevice(service);
                }
                
                return CreateCommissionableDevice(service);
            }
            catch (Exception ex)
            {
                // Conversion errors are logged and turned into null, and every caller skips null
                // devices.
                Logger.Warning(MOD, nameof(ConvertToDiscoveredDevice), 
                              $"Failed to convert mDNS service to Matter device {service.FullName}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Builds a device marked as commissioned. It returns null when the service has neither an
        /// IPv6 nor an IPv4 address.
        /// </summary>
        private DiscoveredDevice CreateCommissionedDevice(Zenvatix.Protocol.Mdns.ServiceDescriptionEventArgs service)
        {
            // Extract hostname and IP address from service
            var hostname = service.HostName ?? "Unknown Device";
            // IPv6 is preferred; IPv4 is used only when no IPv6 address is present.
            var ipAddress = service.AddressV6 ?? service.Address;

            if (ipAddress == null)
            {
                Logger.Debug(MOD, nameof(CreateCommissionedDevice), 
                    $"No valid IP address for commissioned device {hostname}");
                return null;
            }

            // Extract TXT record data
            var txtRecords = service.Text ?? new Dictionary<string, string>();

            // Missing host names become "Unknown Device". A missing TXT dictionary is replaced
            // with an empty one, so every lookup below simply misses.
            var builder = DiscoveredDevice.Create()
                .WithDeviceName(hostname)
                .WithIpAddress(ipAddress)
                .WithPort(service.Port)
                .WithIsCommissioned(true);

            // Parse TXT record data for commissioned device fields
            if (txtRecords.TryGetValue("D", out var discStr) && ushort.TryParse(discStr, out var disc))
            {
                // Unlike `TryParseDiscriminator`, this path accepts a discriminator of 0. A value
                // that is not a valid `ushort` is left out silently.
                builder.WithDiscriminator(disc);
            }

            if (txtRecords.TryGetValue("VP", out var vpStr))
            {
                // The "VP" field must be exactly two `ushort` values joined by '+'. For example,
                // "12+34" gives vendor 12 and product 34, while "12", "12+34+5" or "70000+1" set
                // neither.
                var parts = vpStr.Split('+');
                if (parts.Length == 2 && ushort.TryParse(parts[0], out var vendorId) && 
                    ushort.TryParse(parts[1], out var productId))
                {
                    builder.WithVendorId(vendorId).WithProductId(productId);
                }
            }

            if (txtRecords.TryGetValue("DT", out var dtStr))
            {
                // The device type is stored as the raw TXT string; on this path it is set only
                // when present.
                builder.WithDeviceType(dtStr);
            }

            // The session intervals are set on the built device, not through the builder.
            var device = builder.Build();

            // Extract MRP session intervals when present.
            device.SessionIdleIntervalMs = ReadMilliseconds(txtRecords, "SII");
            // Each interval is optional and independent; an absent or malformed field leaves that
            // property null.
            device.SessionActiveIntervalMs = ReadMilliseconds(txtRecords, "SAI");
            device.SessionActiveThresholdMs = ReadMilliseconds(txtRecords, "SAT");

            return device;
        }

        /// <summary>
        /// Parses an optional Matter TXT field whose value is a base-10 millisecond count,
        /// returning null when the field is absent or malformed.
        /// </summary>
        private static uint? ReadMilliseconds(Dictionary<string, string> txtRecords, string key)
        {
            // For example, "SII"="5000" gives 5000, while "-1", "abc" or a missing key give null,
            // because `uint.TryParse` rejects negative and non-numeric text.
            return txtRecords.TryGetValue(key, out var raw) && uint.TryParse(raw, out var ms)
                ? ms
                : null;
        }

        /// <summary>
        /// Builds a device marked as not commissioned. Like the commissioned path, it returns null
        /// when no address is present.
        /// </summary>
        private DiscoveredDevice CreateCommissionableDevice(Zenvatix.Protocol.Mdns.ServiceDescriptionEventArgs service)
        {
            // Extract hostname and IP address from service
            var hostname = service.HostName ?? "Unknown Device";
            var txtRecords = service.Text ?? new Dictionary<string, string>();
            // Logs all TXT keys and then all values as two separate comma-joined lines.
            Logger.Debug(MOD, nameof(CreateCommissionableDevice), string.Join(", ", txtRecords.Keys));
            Logger.Debug(MOD, nameof(CreateCommissionableDevice), string.Join(", ", txtRecords.Values));
            // Same preference as the commissioned path: IPv6 first, then IPv4.
            var ipAddress = service.AddressV6 ?? service.Address;

            if (ipAddress == null)
            {
                Logger.Debug(MOD, nameof(CreateCommissionableDevice), 
                    $"No valid IP address for commissionable device {hostname}");
                return null;
            }

            // Extract device type from TXT record data
            var deviceType = txtRecords.ContainsKey("DT") ? txtRecords["DT"] : "Unknown Device Type";

            // The device type always has a value here; "Unknown Device Type" is used when "DT" is
            // absent.
            var builder = DiscoveredDevice.Create()
                .WithDeviceName(hostname)
                .WithIpAddress(ipAddress)
                .WithPort(service.Port)
                .WithDeviceType(deviceType)
                .WithIsCommissioned(false);

            // Parse TXT record data for commissionable device fields
            if (TryParseDiscriminator(txtRecords, hostname, out var discriminator))
            {
                // The discriminator is left unset when it is missing, zero or not a valid
                // `ushort`.
                builder.WithDiscriminator(discriminator);
            }

            // Optional fields are applied to the builder before `Build`, so they appear on the
            // returned device.
            ParseOptionalFields(txtRecords, builder);

            return builder.Build();
        }

        /// <summary>
        /// Each TXT field is handled independently, and a field that is absent or fails to parse is
        /// skipped without logging. "CM", "DN", "RI", "TH" and "W" are passed on as raw strings;
        /// "PH" and "CW" must parse as `ushort`.
        /// </summary>
        private void ParseOptionalFields(Dictionary<string, string> txtRecords, DiscoveredDevice.Builder builder)
        {
            if (txtRecords.TryGetValue("CM", out var cmStr))
            {
                builder.WithCommissioningMode(cmStr);
            }

            if (txtRecords.TryGetValue("DN", out var dnStr))
            {
                builder.WithDeviceInstanceName(dnStr);
            }

            if (txtRecords.TryGetValue("RI", out var riStr))
            {
                builder.WithRotatingDeviceId(riStr);
            }

            if (txtRecords.TryGetValue("PH", out var phStr) && ushort.TryParse(phStr, out var ph))
            {
                builder.WithPairingHint(ph);
            }

            if (txtRecords.TryGetValue("CW", out var cwStr) && ushort.TryParse(cwStr, out var cw))
            {
                builder.WithCommissioningWindow(cw);
            }

            if (txtRecords.TryGetValue("TH", out var thStr))
            {
                builder.WithThreadNetworkData(thStr);
            }

            if (txtRecords.TryGetValue("W", out var wStr))
            {
                builder.WithWifiNetworkData(wStr);
            }

            if (txtRecords.TryGetValue("VP", out var vpStr))
            {
                // Uses the same two-part '+' rule as the commissioned path, and zero IDs are
                // accepted here.
                var parts = vpStr.Split('+');
                if (parts.Length == 2 && ushort.TryParse(parts[0], out var vendorId) && 
                    ushort.TryParse(parts[1], out var productId))
                {
                    builder.WithVendorId(vendorId).WithProductId(productId);
                }
            }
        }

        /// <summary>
        /// For example, "3840" returns true with 3840. "0", "abc" and "70000" return false, the
        /// last because it overflows `ushort`. Every rejection is logged at debug level.
        /// </summary>
        private bool TryParseDiscriminator(Dictionary<string, string> txtRecords, string deviceName, out ushort discriminator)
        {
            discriminator = 0;

            if (!txtRecords.TryGetValue("D", out var discStr))
            {
                Logger.Debug(MOD, nameof(TryParseDiscriminator), 
                    $"Missing discriminator for commissionable device {deviceName}");
                return false;
            }

            // Zero is rejected explicitly even though it parses; on failure the out value can be
            // nonzero only when the parsed value was valid but zero, which is impossible, so a
            // false result always comes with a 0 out value.
            if (!ushort.TryParse(discStr, out discriminator) || discriminator == 0)
            {
                Logger.Debug(MOD, nameof(TryParseDiscriminator), 
                    $"Invalid discriminator '{discStr}' for commissionable device {deviceName}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// A stricter parser than the inline "VP" handling: it also rejects a vendor or product ID
        /// of 0 and logs why.
        /// </summary>
        private bool TryParseVendorProduct(Dictionary<string, string> txtRecords, string deviceName, out ushort vendorId, out ushort productId)
        {
            vendorId = 0;
            productId = 0;

            if (!txtRecords.TryGetValue("VP", out var vpStr))
            {
                Logger.Debug(MOD, nameof(TryParseVendorProduct), 
                    $"Missing vendor/product ID for commissionable device {deviceName}");
                return false;
            }

            var parts = vpStr.Split('+');
            if (parts.Length != 2 || !ushort.TryParse(parts[0], out vendorId) || 
                !ushort.TryParse(parts[1], out productId) || vendorId == 0 || productId == 0)
            {
                Logger.Debug(MOD, nameof(TryParseVendorProduct), 
                    $"Invalid vendor/product ID '{vpStr}' for commissionable device {deviceName}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handle mDNS service updates for real-time device discovery
        /// </summary>
        private void OnMdnsUpdate(object sender, Zenvatix.Protocol.Mdns.ServiceDescriptionEventArgs e)
        {
            // Runs on whatever thread raises `MdnsUpdate`. Every exception, including ones thrown
            // by `DeviceDiscovered` subscribers, is logged here and never reaches the mDNS
            // manager.
            try
            {
                // Determine service type based on the service name
                string serviceType = DetermineServiceType(e);

                // The type is inferred from the service itself, because this handler serves
                // browses for either type.
                var device = ConvertToDiscoveredDevice(e, serviceType);
                if (device != null)
                {
                    // The device is tracked before the event is raised, so subscribers already see
                    // it in the tracked set. Repeat updates for the same device raise
                    // `DeviceDiscovered` again.
                    TrackDevice(device);
                    DeviceDiscovered?.Invoke(this, device);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(MOD, nameof(OnMdnsUpdate), $"Error handling mDNS update: {ex.Message}");
            }
        }

        /// <summary>
        /// Determine the Matter service type from the mDNS service
        /// </summary>
        private string DetermineServiceType(Zenvatix.Protocol.Mdns.ServiceDescriptionEventArgs service)
        {
            // Check if the service type string contains matterc
            if (service.Type?.Contains("_matterc") == true)
            {
                return "_matterc._udp.local";
            }
            // Anything without "_matterc", including a null type, is treated as a commissioned
            // service.
            return "_matter._tcp.local";
        }

        /// <summary>
        /// Track discovered device for lost device detection
        /// </summary>
        private void TrackDevice(DiscoveredDevice device)
        {
            // Devices with the same `DeviceId` share one slot.
            var deviceKey = device.DeviceId;
            // Always stores the newest instance. The lost-device check reads `DiscoveredAt` from
            // whichever instance is stored, so each update replaces what that check sees.
            _trackedDevices.AddOrUpdate(deviceKey, device, (existingKey, existingDevice) => device);
        }

        /// <summary>
        /// Start timer to periodically check for lost devices
        /// </summary>
        private void StartDeviceCleanupTimer()
        {
            // Fires first after 30 seconds and then every 30 seconds on a thread-pool thread, so
            // it can run at the same time as `OnMdnsUpdate`.
            _deviceCleanupTimer = new Timer(CheckForLostDevices, null, 
                TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Stop device cleanup timer
        /// </summary>
        private void StopDeviceCleanupTimer()
        {
            // Safe to call repeatedly; the second call finds null and does nothing.
            _deviceCleanupTimer?.Dispose();
            _deviceCleanupTimer = null;
        }

        /// <summary>
        /// Check for devices that are no longer present (lost devices)
        /// </summary>
        private void CheckForLostDevices(object state)
        {
            // A tick that was already queued can still arrive after browsing stops or the client
            // is disposed; this check makes such ticks do nothing.
            if (!_isBrowsing || _disposed)
                return;

            try
            {
                // Worked example: a device stored at t=0 with no updates is kept at the t=30 and
                // t=60 checks, because `DiscoveredAt` is not earlier than the cutoff, and is
                // removed at t=90.
                var cutoffTime = DateTime.UtcNow.AddSeconds(-60); // Consider lost after 60 seconds
                var devicesToRemove = new List<DiscoveredDevice>();

                // `ConcurrentDictionary` allows removal while it is being enumerated, so entries
                // are removed during the sweep.
                foreach (var kvp in _trackedDevices)
                {
                    if (kvp.Value.DiscoveredAt < cutoffTime)
                    {
                        // `TryRemove` ensures each device is reported lost at most once, even if a
                        // removal races with something else.
                        if (_trackedDevices.TryRemove(kvp.Key, out var removedDevice))
                        {
                            devicesToRemove.Add(removedDevice);
                        }
                    }
                }

                // Raise events for lost devices
                foreach (var lostDevice in devicesToRemove)
                {
                    Logger.Debug(MOD, nameof(CheckForLostDevices),
                        $"Device lost: {lostDevice}");
                    // Events are raised on the timer thread after the sweep, and a `DeviceLost`
                    // subscriber that throws stops the remaining notifications for that tick.
                    DeviceLost?.Invoke(this, lostDevice);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so the timer keeps firing.
                Logger.Error(MOD, nameof(CheckForLostDevices), 
                    $"Error checking for lost devices: {ex.Message}");
            }
        }

        /// <summary>
        /// Dispose of resources
        /// </summary>
        public void Dispose()
        {
            // A second `Dispose` call returns immediately.
            if (_disposed)
                return;

            // A running continuous browse also stops the timer and closes the servers in its own
            // `finally` block, so those steps can run twice.
            StopBrowsing();
            StopDeviceCleanupTimer();
            
            // Cleanup mDNS resources if initialised and no browse, on any instance, still uses them
            lock (_runningBrowsesLock)
            {
                if (_runningBrowses == 0)
                    Zenvatix.Protocol.Mdns.MdnsManager.CloseServers();
            }
            
            // Lost-device events are not raised for devices cleared here.
            _trackedDevices.Clear();
            // Set last, after teardown; from then on the browse methods throw
            // `ObjectDisposedException`.
            _disposed = true;
        }
    }
}
