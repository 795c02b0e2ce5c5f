/*
 * Keeps a registry of live connections to commissioned Matter nodes, keyed by node id, and exposes
 * lookup, command invoke, attribute read/write, fabric removal and commissioning-window sharing on
 * top of it. Saved devices enter through ResumeAsync, which routes, connects, refreshes topology
 * and subscribes them. After that, a 30-second reaper sweep and one-shot per-node timers feed
 * TryReconnectAsync and RefreshTopologyAsync. The m_devices lock guards the device map and the
 * per-node bookkeeping dictionaries. The m_lock semaphore serialises connect, resume, reconnect
 * and topology refresh, and m_reconnectGate serialises the throttle check. Each semaphore is
 * non-reentrant, so code that runs while m_lock is held must not wait on it again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Zenvatix.Matter.Control.Control;
using Zenvatix.Matter.Core.Commissioning;
using Zenvatix.Matter.Core.Commissioning.Case.Status;
using System.Security.Cryptography;
using Zenvatix.Matter.Core.Cryptography;
using Zenvatix.Matter.Core.Utilities.Onboarding;
using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Core.Fabric;
using Zenvatix.Matter.Shared;
using midaLio;

namespace Zenvatix.Matter.Control
{
    /// <summary>
    /// Static service hub; maintains connections to all commissioned devices.
    /// </summary>
    public sealed partial class MatterHub
    {
        /// <summary>
        /// Source tag passed to every Logger call in this class that logs by method name.
        /// </summary>
        private const string LogSource = "MatterHub";

        /// <summary>
        /// Describes a failed request to open a commissioning window.
        /// </summary>
        private static string MapInvokeFailureMessage(
            ConnectedDevice device,
            MatterInvokeResult invokeResult)
        {
            // Builds the user-facing text for a commissioning-window invoke whose Matter status
            // was not success. Only a present cluster status of 2 or 3 picks a fixed suffix
            // appended to the device name; anything else, including a null cluster status, falls
            // through to the formatted message.
            byte? clusterStatus = invokeResult.ClusterStatus;
            if (clusterStatus != null)
            {
                switch (clusterStatus.GetValueOrDefault())
                {
                    // The caller maps this same cluster status 2 to SharingStatus.Busy, so this
                    // message and that status are chosen by the same value.
                    case 2:
                        return device.FriendlyName
                            + "GYZ1WyVOXSAhWyFfOhNgXlxjOWtiXUpU";
                    case 3:
                        return device.FriendlyName +
                            "GYZ1WyVOXSAhWyFfOhNgXlxjHWRgYmZsS0h8PnA9Gw";
                }
            }

            // Format argument 0 is the friendly name and argument 1 is the Matter status of the
            // response.
            return string.Format(
                "GYZ1WyVOXSAhWyFfOhNgXlxjcHttaVJPc2huUmdlK2BkWUBxb10gYXFXW1xqC2lsfikxPGIwLlg",
                device.FriendlyName,
                invokeResult.MatterStatus);
        }

        // Singleton
        private static MatterHub s_current;

        /// <summary>
        /// Singleton reference to the current instance of the MatterHub.
        /// </summary>
        public static MatterHub Current
        {
            // Returns null until the first MatterHub has been constructed.
            get => s_current;
        }

        /// <summary>
        /// Sets the current instance of the MatterHub.
        /// </summary>
        private static void SetCurrent(
            MatterHub hub)
        {
            // A plain overwrite: each constructed hub replaces the previous one, so the most
            // recently constructed instance is the one callers see.
            s_current = hub;
        }

        /// <summary>
        /// Registers a cluster that is attached to every connected device.
        /// </summary>
        internal static void RegisterCluster(AMatterCluster cluster)
        {
            // The bag is only read when ConnectAsync takes its ToList snapshot, so a cluster
            // registered here reaches devices connected afterwards, not ones already in m_devices.
            s_nodeSupervisors.Add(cluster);
        }

        /// <summary>
        /// Subscribers to DeviceUpdated.
        /// </summary>
        private Action<ulong> m_deviceUpdated;

        // Fields

        // Drives the periodic reaper sweep.
        private Timer m_reaperTimer;
        /// <summary>
        /// Connected devices keyed by node id. The lock on this dictionary also guards
        /// m_lastConnectAttempt, m_connectFailures and m_topologyEvictions, so any change to those
        /// dictionaries must take this same lock.
        /// </summary>
        private readonly Dictionary<ulong, ConnectedDevice> m_devices =
            new Dictionary<ulong, ConnectedDevice>();

        // Serialises connecting, resuming and refreshing devices.
        private readonly SemaphoreSlim m_lock = new SemaphoreSlim(1, 1);

        // Time of the last connect attempt per device
        private readonly Dictionary<ulong, DateTime> m_lastConnectAttempt =
            new Dictionary<ulong, DateTime>();

        // ---- Connections and transport state ----

        // Set while a reaper sweep is running.
        private int m_reaperSweepInProgress;

        // Consecutive connection failures per device, bounding retry
        // attempts during network outages.
        private readonly Dictionary<ulong, int> m_connectFailures =
            new Dictionary<ulong, int>();

        // Periodic members
        private readonly Dictionary<ulong, Timer> m_periodicReconnectTimers =
            new Dictionary<ulong, Timer>();

        // Endpoints awaiting removal per device, with the time they were
        // first missed.
        private readonly Dictionary<ulong, Dictionary<ushort, DateTime>>
            m_topologyEvictions =
                new Dictionary<ulong, Dictionary<ushort, DateTime>>();

        // Serialises reconnect throttling decisions.
        private readonly SemaphoreSlim m_reconnectGate =
            new SemaphoreSlim(1, 1);

        /// <summary>
        /// Short delay used for the post-cancellation refresh, and added to the eviction grace
        /// period when a re-check is scheduled.
        /// </summary>
        private static readonly TimeSpan PeriodicRetryDelay =
            TimeSpan.FromSeconds(2);

        // Clusters attached to every connected device
        private static readonly ConcurrentBag<AMatterCluster>
            s_nodeSupervisors = new ConcurrentBag<AMatterCluster>();

        // Time allowed for a device to remove our fabric
        private static readonly TimeSpan RemoveFabricTimeout =
            TimeSpan.FromSeconds(10);

        // Grace period before an endpoint missing from the descriptor is
        // removed
        private static readonly TimeSpan PeriodicRetryInterval =
            TimeSpan.FromSeconds(60);

        // Base of the exponential connect backoff
        private static readonly TimeSpan ConnectBackoffBase =
            TimeSpan.FromMinutes(2);

        // Upper bound of the connect backoff
        private static readonly TimeSpan ConnectBackoffMax =
            TimeSpan.FromMinutes(30);

        // How long a commissioning window stays open for sharing.
        private static readonly TimeSpan SharingWindow = TimeSpan.FromMinutes(
            15);

        // Minimum time between attempts when an immediate reconnect is asked
        // for.
        private static readonly TimeSpan ImmediateReconnectThrottle =
            TimeSpan.FromSeconds(30);

        // Interval between reaper sweeps.
        private static readonly long ReaperIntervalMilliseconds =
            (long)TimeSpan.FromSeconds(30).TotalMilliseconds;

        // Pattern capturing the /64 prefix of a device address.
        private const string RoutePrefixPattern =
            @"^((?:[0-9A-Fa-f]{0,4}:){4})";

        // ---- End of Connections and transport state ----

        /// <summary>
        /// Snapshot of connected devices.
        /// </summary>
        public IReadOnlyCollection<IConnectedDevice> Devices
        {
            get
            {
                // The array is built inside the lock, so callers get a stable copy that later
                // connects or Forget calls do not change.
                lock (m_devices)
                {
                    return m_devices.Values
                        .Cast<IConnectedDevice>()
                        .ToArray();
                }
            }
        }

        /// <summary>
        /// Try to return an IConnected device from the device Id
        /// </summary>
        public bool TryGetDevice(
            ushort deviceId,
            out IConnectedDevice device)
        {
            lock (m_devices)
            {
                // DeviceId is not the dictionary key, so this is a linear scan; when several
                // devices share a DeviceId, the first one the dictionary enumerates is returned.
                ConnectedDevice discovered = m_devices.Values.FirstOrDefault(x =>
                    x.GetDevice().DeviceId == deviceId);
                device = discovered;
                return discovered != null;
            }
        }

        /// <summary>
        /// Try to return an IConnected device from the node Id
        /// </summary>
        public bool TryGetDeviceByNodeId(
            ulong nodeId,
            out IConnectedDevice device)
        {
            lock (m_devices)
            {
                // On a miss, d is null, so device comes back null together with false.
                bool found = m_devices.TryGetValue(nodeId, out ConnectedDevice d);
                device = d;
                return found;
            }
        }

        /// <summary>
        /// Remove device by node Id
        /// </summary>
        public void Forget(ulong nodeId)
        {
            bool removed;
            ConnectedDevice detached;

            // All per-node bookkeeping is dropped in one locked step, so a later resume of the
            // same node starts with no backoff failures, no throttle stamp and no pending endpoint
            // evictions.
            lock (m_devices)
            {
                removed = m_devices.TryGetValue(nodeId, out detached);
                if (!removed)
                {
                    // An unknown node id is a no-op: nothing is logged or disposed.
                    return;
                }

                m_devices.Remove(nodeId);
                m_lastConnectAttempt.Remove(nodeId);
                m_connectFailures.Remove(nodeId);
                m_topologyEvictions.Remove(nodeId);
            }

            // Runs outside the m_devices lock because the timer map has its own lock; it stops a
            // pending refresh from firing for a device that is no longer registered.
            CancelPeriodicReconnect(nodeId);

            // Unhooks the device's handler from its connection before disposal, so data that
            // arrives later is not delivered to the disposed device.
            if (detached.GetConnection() != null)
            {
                detached.GetConnection().DataReceived -= detached.GetDataReceivedHandler();
            }

            // Disposal happens after the device has left m_devices, so concurrent lookups can no
            // longer return it.
            detached.Dispose();
            Logger.Info(
                "GYZ1WyVOXSAhWyFfOhNgXlxjZHl0b0ZxU0p9KFxmcBdPL04_OF8wEzJTGmRuUm4UaFN2DBYjDHdaLAI0YzETOmcbAAA",
                "GYZ1WyVOXSAhWyFfOhNgXlxjZQlvZHZramB6T_",
                string.Format(
                    "GYZ1WyVOXSAhWyFfOhNgXlxjZXttXE1ydDBkeSFbZl01GR9tfXp7a18ZIz1veFsxAAA",
                    nodeId));
        }

        /// <summary>
        /// Called when any device gets updated.
        /// </summary>
        public event Action<ulong> DeviceUpdated
        {
            add
            {
                // Lock-free subscribe: takes the current delegate, builds the combined one, and
                // publishes it only if the field still holds the value that was read. If another
                // thread changed the field in between, CompareExchange returns that newer value
                // and the loop retries with it, so no concurrent add or remove is lost.
                Action<ulong> current = m_deviceUpdated;
                Action<ulong> published;
                do
                {
                    published = current;
                    Action<ulong> replacement =
                        (Action<ulong>)Delegate.Combine(published, value);
                    // CompareExchange returns the value that was in the field. Equality with
                    // published means the swap happened.
                    current = Interlocked.CompareExchange(
                        ref m_deviceUpdated,
                        replacement,
                        published);
                }
                while (!ReferenceEquals(current, published));
            }
            remove
            {
                // Same compare-and-swap retry as add, using Delegate.Remove. Removing a handler
                // that was never added leaves the delegate unchanged.
                Action<ulong> current = m_deviceUpdated;
                Action<ulong> published;
                do
                {
                    published = current;
                    Action<ulong> replacement =
                        (Action<ulong>)Delegate.Remove(published, value);
                    current = Interlocked.CompareExchange(
                        ref m_deviceUpdated,
                        replacement,
                        published);
                }
                while (!ReferenceEquals(current, published));
            }
        }

        /// <summary>
        /// Schedules a refresh of the node shortly after its CASE session is
        /// cancelled.
        /// </summary>
        internal void ReconnectAfterSessionCancellation(ulong nodeId)
        {
            // The topology refresh runs 2 s later on a timer thread, not on the caller's thread.
            ScheduleReconnect(nodeId, PeriodicRetryDelay);
        }

        /// <summary>
        /// Schedules a bounded one-shot reconnect after the requested delay.
        /// </summary>
        private void ScheduleReconnect(ulong nodeId, TimeSpan delay)
        {
            // At most one timer exists per node, so repeated requests move the single due time
            // rather than stacking several refreshes.
            lock (m_periodicReconnectTimers)
            {
                if (m_periodicReconnectTimers.TryGetValue(
                    nodeId,
                    out Timer timer))
                {
                    // A new request replaces the old due time, even when the old one was sooner.
                    // For example, a 62 s request made 1 s after a 2 s request pushes the refresh
                    // out to 62 s.
                    timer.Change(delay, Timeout.InfiniteTimeSpan);
                    return;
                }

                // The node id is passed as the timer state and unboxed in FirePeriodicReconnect. A
                // period of InfiniteTimeSpan makes the timer fire once.
                m_periodicReconnectTimers[nodeId] = new Timer(
                    FirePeriodicReconnect,
                    nodeId,
                    delay,
                    Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Cancels the bounded reconnect timer for the supplied node.
        /// </summary>
        private void CancelPeriodicReconnect(ulong nodeId)
        {
            lock (m_periodicReconnectTimers)
            {
                if (m_periodicReconnectTimers.TryGetValue(
                    nodeId,
                    out Timer timer))
                {
                    // Disposing the timer before removing the entry means a later
                    // ScheduleReconnect creates a fresh timer instead of reusing a dead one.
                    timer.Dispose();
                    m_periodicReconnectTimers.Remove(nodeId);
                }
            }
        }

        /// <summary>
        /// Performs one delayed refresh of the node's endpoint topology.
        /// </summary>
        private async void FirePeriodicReconnect(object state)
        {
            // The state is always the boxed ulong supplied in ScheduleReconnect.
            ulong nodeId = (ulong)state;
            // Removes this timer first, so a reschedule made during the refresh, for example by
            // UpdateTopologyAsync, gets its own new timer.
            CancelPeriodicReconnect(nodeId);
            try
            {
                // This is async void on a timer callback, so every exception must be caught here
                // or it would escape onto the thread pool.
                await RefreshTopologyAsync(nodeId);
            }
            catch (Exception ex)
            {
                Logger.Error(
                    "GYZ1WyVOXSAhWyFfOhNgXlxjZHl0b0ZxU0p9KFxmcBdPL04_OF8wEzJTGmRuVF8UEB0_UBMjYzEZKgY1BhsGMCA5FyRpYmBxVUpiOmxgemIy",
                    "GYZ1WyVOXSAhWyFfOhNgXlxjZQlvZHZramB6T_",
                    string.Format(
                        "GYZ1WyVOXSAhWyFfOhNgXlxjdndkQUpxajFsdlZhK2ZeamcxQkN-WTJySFp2SmMiUP",
                        nodeId,
                        ex.Message));
            }
        }

        /// <summary>
        /// Matter Hub constructor that makes this instance the current one.
        /// </summary>
        public MatterHub()
        {
            // Constructing an instance replaces Current; nothing is connected until
            // ResumeAndSubscribeAllDevicesAsync or ResumeAsync runs.
            SetCurrent(this);
        }

        /// <summary>
        /// Re-reads the endpoint topology of a connected device and
        /// resubscribes when it changed.
        /// </summary>
        private async Task RefreshTopologyAsync(ulong nodeId)
        {
            ConnectedDevice device;
            lock (m_devices)
            {
                // The lookup happens under the map lock, but the device is used after the lock is
                // released; m_lock below then serialises the refresh against connects and
                // reconnects.
                m_devices.TryGetValue(nodeId, out device);
            }

            // A missing or disconnected device is skipped silently. The reaper's reconnect path,
            // not this refresh, deals with lost sessions.
            if (device == null || !device.IsConnected)
            {
                return;
            }

            bool changed;
            // Holding m_lock keeps discovery, merge, save and resubscribe from interleaving with
            // ConnectAsync or ReconnectAsync on the same device.
            await m_lock.WaitAsync();
            try
            {
                await device.DiscoverTopologyAsync();
                // Returns false both when nothing changed and when the read failed, so a failed
                // read never triggers a resubscribe.
                changed = await UpdateTopologyAsync(device);
                if (changed)
                {
                    // Cluster interfaces are rebuilt before the device is saved and resubscribed,
                    // so the new subscription covers the merged endpoint list.
                    device.CreateClusterInterfaces();
                    SaveDevice(device.GetDevice());
                    await SubscribeAsync(nodeId);
                }
            }
            finally
            {
                m_lock.Release();
            }

            // The event is raised after m_lock is released, so a handler that calls back into the
            // hub does not wait on the semaphore this method holds.
            if (changed)
            {
                RaiseDeviceUpdated(nodeId);
            }
        }

        /// <summary>
        /// Refreshes the endpoint list from the device's descriptors and
        /// marks removed endpoints unavailable. Returns true when the
        /// topology changed.
        /// </summary>
        private async Task<bool> UpdateTopologyAsync(ConnectedDevice device)
        {
            ulong nodeId = device.GetDevice().NodeId;
            try
            {
                // Reads the endpoint list over the network before taking any lock, so the
                // m_devices lock is never held across an await.
                List<EndpointInfo> endpoints = await device.ReadEndpointTopologyAsync();
                TopologyChange change;
                lock (m_devices)
                {
                    // The per-node pending map is created on first use and kept between calls. It
                    // records when each missing endpoint was first seen missing, so the grace
                    // period runs across several refreshes.
                    if (!m_topologyEvictions.TryGetValue(
                        nodeId,
                        out Dictionary<ushort, DateTime> pending))
                    {
                        pending = new Dictionary<ushort, DateTime>();
                        m_topologyEvictions[nodeId] = pending;
                    }

                    // Merge is given the saved endpoint map, the fresh list, the pending map, the
                    // current UTC time and a 60 s grace. It returns the merged endpoints, the
                    // removed ones, and whether anything changed or still awaits removal.
                    change = EndpointTopology.Merge(
                        device.GetDevice().EndpointClusters,
                        endpoints,
                        pending,
                        DateTime.UtcNow,
                        PeriodicRetryInterval);
                }

                if (change.PendingRemoval)
                {
                    // Schedules a re-check just after the grace expires. With a 60 s grace and a 2
                    // s delay, the refresh fires 62 s from now, when the pending endpoint can
                    // actually be removed.
                    ScheduleReconnect(
                        nodeId,
                        PeriodicRetryInterval + PeriodicRetryDelay);
                }

                // No change means the saved map is left as it is, and the caller neither saves nor
                // resubscribes.
                if (!change.Changed)
                {
                    return false;
                }

                // The merged map replaces the saved one before the removed endpoints are detached,
                // so later HasEndpoint checks no longer see them.
                device.GetDevice().EndpointClusters = change.Endpoints;
                device.RemoveEndpoints(change.Removed);
                Logger.Info(
                    nameof(UpdateTopologyAsync),
                    LogSource,
                    string.Format(
                        "Topology of {0} changed: {1} endpoints, {2} removed.",
                        device.FriendlyName,
                        change.Endpoints.Count,
                        change.Removed.Count));
                return true;
            }
            catch (Exception ex)
            {
                // Read failures are logged and reported as no change, so ConnectAsync still
                // completes and registers the device.
                Logger.Warning(
                    nameof(UpdateTopologyAsync),
                    LogSource,
                    "Could not read the topology of " + device.FriendlyName
                        + ": " + ex.Message);
                return false;
            }
        }

        // Delegate the callback to subscribers
        private void RaiseDeviceUpdated(ulong nodeId)
        {
            try
            {
                // Reads the field once; a handler that throws is logged and does not stop the
                // caller.
                m_deviceUpdated?.Invoke(nodeId);
            }
            catch (Exception ex)
            {
                Logger.Error(
                    nameof(RaiseDeviceUpdated),
                    LogSource,
                    string.Format(
                        "Device update handler failed for node {0}: {1}",
                        nodeId,
                        ex.Message));
            }
        }

        /// <summary>
        /// Asks the device to remove our fabric.
        /// </summary>
        public async Task<bool> RemoveFabricAsync(ulong nodeId)
        {
            // Fabric removal is only tried on a device that is connected, subscribed and not
            // overdue.
            ConnectedDevice device = GetSubscribedDevice(nodeId);
            if (device == null)
            {
                Logger.Info(
                    nameof(RemoveFabricAsync),
                    LogSource,
                    string.Format(
                        "Node {0} is not reachable; fabric not removed.",
                        nodeId));
                return false;
            }

            // The removal is started once and raced against a 10 s delay; the same task is awaited
            // for its result only when it finished first.
            Task<bool> removal = device.RemoveFabricAsync();
            // Fails when the delay wins, or when the removal finishes with false. A timeout
            // returns false without waiting for the removal to finish.
            bool failed =
                await Task.WhenAny(removal, Task.Delay(RemoveFabricTimeout))
                    != removal
                || !await removal;
            if (failed)
            {
                Logger.Warning(
                    nameof(RemoveFabricAsync),
                    LogSource,
                    device.FriendlyName + " did not remove the fabric.");
                return false;
            }

            Logger.Info(
                nameof(RemoveFabricAsync),
                LogSource,
                "Fabric removed from " + device.FriendlyName + ".");
            return true;
        }

        /// <summary>
        /// Opens a temporary commissioning window so another controller can
        /// share the device.
        /// </summary>
        public async Task<SharingResult> OpenCommissioningWindowAsync(
            ulong nodeId)
        {
            // Sharing needs the same healthy subscription as fabric removal. An unreachable device
            // fails before any attribute is read.
            ConnectedDevice device = GetSubscribedDevice(nodeId);
            if (device == null)
            {
                return SharingResult.Fail(
                    SharingStatus.NotReachable,
                    "The device is not reachable.");
            }

            try
            {
                // Both values are read from endpoint 0 of the Operational Credentials cluster; the
                // local names call them the commissioned and the supported fabric counts.
                ulong? commissionedFabrics = await device.ReadUnsignedAttributeAsync(
                    0,
                    Cluster.OperationalCredentials,
                    3u);
                ulong? supportedFabrics = await device.ReadUnsignedAttributeAsync(
                    0,
                    Cluster.OperationalCredentials,
                    2u);
                // The capacity check only applies when both reads returned a value; if either is
                // null, the check is skipped and the flow continues.
                if (commissionedFabrics.HasValue
                    && supportedFabrics.HasValue
                    && commissionedFabrics.Value >= supportedFabrics.Value)
                {
                    return SharingResult.Fail(
                        SharingStatus.NoRoomForAnotherApp,
                        string.Format(
                            "{0} already has the maximum of {1} fabrics.",
                            device.FriendlyName,
                            supportedFabrics.Value));
                }

                ulong? windowStatus = await device.ReadUnsignedAttributeAsync(
                    0,
                    Cluster.AdministratorCommissioning,
                    0u);
                // Any non-zero status counts as a window already open. A null read lets the
                // attempt go ahead.
                if (windowStatus.HasValue && windowStatus.Value != 0)
                {
                    return SharingResult.Fail(
                        SharingStatus.AlreadyOpen,
                        device.FriendlyName
                            + " already has a commissioning window open.");
                }

                // A fresh setup code is made for every attempt, so a failed or repeated call never
                // reuses a passcode.
                SetupCode setupCode = SetupCodeGenerator.Create();
                // Only the verifier derived from the passcode, salt and iteration count is sent to
                // the device; the passcode itself stays local and goes only into the codes
                // returned to the caller.
                byte[] verifier = Spake2PlusVerifier.Compute(
                    setupCode.Passcode,
                    setupCode.Salt,
                    setupCode.Iterations);
                // The 15 minute window is sent as 900 seconds, which fits in the ushort field.
                MatterInvokeResult result = await device.OpenCommissioningWindowAsync(
                    (ushort)SharingWindow.TotalSeconds,
                    verifier,
                    setupCode.Discriminator,
                    setupCode.Iterations,
                    setupCode.Salt);
                // A failure at the invoke or transport level is reported as NotReachable with the
                // invoke's own message.
                if (result.Status != MatterInvokeStatus.Success)
                {
                    return SharingResult.Fail(
                        SharingStatus.NotReachable,
                        result.Message);
                }

                // The device answered but refused. Cluster status 2 maps to Busy and any other
                // refusal to Rejected.
                if (result.MatterStatus != StatusCode.Success)
                {
                    return SharingResult.Fail(
                        result.ClusterStatus == 2
                            ? SharingStatus.Busy
                            : SharingStatus.Rejected,
                        MapInvokeFailureMessage(device, result));
                }

                // The manual code and the QR payload both carry the same passcode and
                // discriminator that the verifier was computed from, so either one opens this
                // window.
                string manualCode = ManualPasscodeCalculator.Encode(
                    setupCode.Passcode,
                    setupCode.Discriminator);
                string qrCode = QrCodePayload.Encode(
                    device.GetDevice().VendorId,
                    device.GetDevice().ProductId,
                    SetupFlow.Standard,
                    DiscoveryCapability.OnNetwork,
                    setupCode.Discriminator,
                    setupCode.Passcode);
                Logger.Info(
                    nameof(OpenCommissioningWindowAsync),
                    LogSource,
                    string.Format(
                        "Commissioning window opened on {0} for {1} minutes.",
                        device.FriendlyName,
                        SharingWindow.TotalMinutes));
                // The expiry is computed locally in UTC from the time of this response, not read
                // back from the device.
                return SharingResult.Opened(
                    manualCode,
                    qrCode,
                    DateTime.UtcNow + SharingWindow);
            }
            catch (Exception ex)
            {
                // device cannot be null here because the null case returned before the try block.
                Logger.Warning(
                    nameof(OpenCommissioningWindowAsync),
                    LogSource,
                    "Opening a commissioning window on " + device.FriendlyName
                        + " failed: " + ex.Message);
                return SharingResult.Fail(
                    SharingStatus.Failed,
                    "The commissioning window could not be opened.");
            }
        }

        /// <summary>
        /// Closes an open commissioning window. A window that is not open
        /// counts as success.
        /// </summary>
        public async Task<bool> RevokeCommissioningAsync(ulong nodeId)
        {
            // Uses the same reachability gate as sharing; an unreachable device returns false
            // without any invoke.
            ConnectedDevice device = GetSubscribedDevice(nodeId);
            if (device == null)
            {
                return false;
            }

            // The revoke result is checked in two stages: first whether the invoke itself went
            // through, then what status the device returned.
            MatterInvokeResult result = await device.RevokeCommissioningAsync();
            if (result.Status != MatterInvokeStatus.Success)
            {
                return false;
            }

            // Success, or cluster status 4, counts as revoked. The summary treats a window that
            // was not open as success.
            return result.MatterStatus == StatusCode.Success
                || result.ClusterStatus == 4;
        }

        /// <summary>
        /// Returns the device when it is connected with a healthy
        /// subscription, otherwise null.
        /// </summary>
        private ConnectedDevice GetSubscribedDevice(ulong nodeId)
        {
            ConnectedDevice device;
            lock (m_devices)
            {
                m_devices.TryGetValue(nodeId, out device);
            }

            // All four conditions must hold; a device with an overdue liveness value is treated
            // like a disconnected one, even while it is still marked subscribed.
            if (device == null
                || !device.IsConnected
                || !device.IsSubscribed
                || device.GetLivenessOverdue().HasValue)
            {
                return null;
            }

            return device;
        }

        /// <summary>
        /// Invokes a cluster command on a device.
        /// </summary>
        public async Task<MatterInvokeResult> InvokeAsync(
            MatterInvokeRequest request)
        {
            // Each check returns a typed failure instead of throwing, so callers always receive a
            // MatterInvokeResult.
            if (request == null)
            {
                return MatterInvokeResult.Fail(
                    MatterInvokeStatus.Failed,
                    "No request was supplied.");
            }

            ConnectedDevice device;
            lock (m_devices)
            {
                // Same linear DeviceId scan as FindDevice, done inline under the map lock.
                device = m_devices.Values.FirstOrDefault(x =>
                    x.GetDevice().DeviceId == request.DeviceId);
            }

            if (device == null)
            {
                return MatterInvokeResult.Fail(
                    MatterInvokeStatus.DeviceNotFound,
                    string.Format("Device {0} was not found.", request.DeviceId));
            }

            if (!device.IsConnected)
            {
                return MatterInvokeResult.Fail(
                    MatterInvokeStatus.DeviceNotConnected,
                    device.FriendlyName + " is not connected.");
            }

            // Checks run in order: request, device, connection, endpoint, cluster. The first
            // failing check decides the status returned.
            if (!device.HasEndpoint(request.EndpointId))
            {
                return MatterInvokeResult.Fail(
                    MatterInvokeStatus.EndpointNotFound,
                    string.Format(
                        "{0} has no endpoint {1}.",
                        device.FriendlyName,
                        request.EndpointId));
            }

            // The numeric id is cast without a range check. The message below shows both the raw
            // number and the enum form.
            Cluster cluster = (Cluster)request.ClusterId;
            if (!device.HasCluster(request.EndpointId, cluster))
            {
                return MatterInvokeResult.Fail(
                    MatterInvokeStatus.ClusterNotSupported,
                    string.Format(
                        "Endpoint {0} of {1} does not support cluster {2} ({3}).",
                        request.EndpointId,
                        device.FriendlyName,
                        request.ClusterId,
                        cluster));
            }

            // Only requests that passed every check reach the device; the command fields and the
            // timed flag are passed through unchanged.
            return await device.InvokeCommandAsync(
                request.EndpointId,
                cluster,
                request.CommandId,
                request.Fields,
                request.Timed);
        }

        /// <summary>
        /// Writes an attribute on a device.
        /// </summary>
        public async Task<MatterWriteResult> WriteAsync(
            MatterWriteRequest request)
        {
            // A missing request and a null value are both reported as "No value was supplied."
            if (request == null || request.Value == null)
            {
                return MatterWriteResult.Fail(
                    MatterInvokeStatus.Failed,
                    "No value was supplied.");
            }

            // Uses the same validation order as InvokeAsync, with the device found by its ushort
            // DeviceId.
            ConnectedDevice device = FindDevice(request.DeviceId);
            if (device == null)
            {
                return MatterWriteResult.Fail(
                    MatterInvokeStatus.DeviceNotFound,
                    string.Format("Device {0} was not found.", request.DeviceId));
            }

            if (!device.IsConnected)
            {
                return MatterWriteResult.Fail(
                    MatterInvokeStatus.DeviceNotConnected,
                    device.FriendlyName + " is not connected.");
            }

            if (!device.HasEndpoint(request.EndpointId))
            {
                return MatterWriteResult.Fail(
                    MatterInvokeStatus.EndpointNotFound,
                    string.Format(
                        "{0} has no endpoint {1}.",
                        device.FriendlyName,
                        request.EndpointId));
            }

            Cluster cluster = (Cluster)request.ClusterId;
            if (!device.HasCluster(request.EndpointId, cluster))
            {
                return MatterWriteResult.Fail(
                    MatterInvokeStatus.ClusterNotSupported,
                    string.Format(
                        "Endpoint {0} of {1} does not support cluster {2} ({3}).",
                        request.EndpointId,
                        device.FriendlyName,
                        request.ClusterId,
                        cluster));
            }

            // Only a value that passed all checks is written; timed writes are passed through to
            // the device.
            return await device.WriteAttributeAsync(
                request.EndpointId,
                cluster,
                request.AttributeId,
                request.Value,
                request.Timed);
        }

        /// <summary>
        /// Whether the attribute values of a cluster arrive through the
        /// device's subscription.
        /// </summary>
        public bool IsReportedBySubscription(
            ushort deviceId,
            ushort endpointId,
            ushort clusterId)
        {
            // An unknown device id gives false instead of an error.
            ConnectedDevice device = FindDevice(deviceId);
            return device != null
                && device.IsReportedBySubscription(endpointId, (Cluster)clusterId);
        }

        /// <summary>
        /// Reads an attribute from a connected device; null when it cannot be
        /// read.
        /// </summary>
        public async Task<ATlvElement> ReadAttributeAsync(
            ushort deviceId,
            ushort endpointId,
            ushort clusterId,
            uint attributeId)
        {
            ConnectedDevice device = FindDevice(deviceId);
            // Returns null without logging when the device is unknown or disconnected.
            if (device == null || !device.IsConnected)
            {
                return null;
            }

            try
            {
                AttributeReport report = await device.ReadAttributeAsync(
                    endpointId,
                    (Cluster)clusterId,
                    attributeId);
                // A status-only report has no value, so it also yields null, the same as an
                // exception or a missing report.
                return report != null && !report.IsStatus ? report.Value : null;
            }
            catch (Exception ex)
            {
                Logger.Warning(
                    nameof(ReadAttributeAsync),
                    LogSource,
                    string.Format(
                        "Reading attribute {0} of cluster {1} on {2} failed: {3}",
                        attributeId,
                        clusterId,
                        device.FriendlyName,
                        ex.Message));
                return null;
            }
        }

        private ConnectedDevice FindDevice(ushort deviceId)
        {
            // Returns the first device whose DeviceId matches, or null.
            lock (m_devices)
            {
                return m_devices.Values.FirstOrDefault(x =>
                    x.GetDevice().DeviceId == deviceId);
            }
        }

        /// <summary>
        /// Resumes every saved device and subscribes to it.
        /// </summary>
        public async Task ResumeAndSubscribeAllDevicesAsync()
        {
            try
            {
                // Loads every saved device. Each one is resumed one after another, and each resume
                // takes m_lock in turn.
                List<CommissionedDevice> devices =
                    FabricManager.LoadCommissionedDevices();
                // An empty store is only logged with its path; no reaper or connection state is
                // changed.
                if (devices.Count == 0)
                {
                    Logger.Warning(
                        nameof(ResumeAndSubscribeAllDevicesAsync),
                        LogSource,
                        "No commissioned devices found in "
                            + FabricManager.DevicesFilePath + ".");
                    return;
                }

                int resumed = 0;
                List<string> failed = new List<string>();
                foreach (CommissionedDevice device in devices)
                {
                    // One device failing does not stop the loop; its name is collected for a
                    // single summary warning.
                    if (await ResumeAsync(device))
                    {
                        resumed++;
                    }
                    else
                    {
                        failed.Add(DeviceNameForLog(device));
                    }
                }

                if (failed.Count > 0)
                {
                    Logger.Warning(
                        nameof(ResumeAndSubscribeAllDevicesAsync),
                        LogSource,
                        "Could not resume: " + string.Join(", ", failed) + ".");
                }

                Logger.Info(
                    nameof(ResumeAndSubscribeAllDevicesAsync),
                    LogSource,
                    string.Format(
                        "Resumed {0} of {1} devices.",
                        resumed,
                        devices.Count));
            }
            catch (Exception ex)
            {
                // Logs the full exception, not just its message, for failures such as an
                // unreadable device file.
                Logger.Error(
                    nameof(ResumeAndSubscribeAllDevicesAsync),
                    LogSource,
                    string.Format(
                        "Resuming devices from {0} failed: {1}",
                        FabricManager.DevicesFilePath,
                        ex));
            }
        }

        // Try to resume connection to a given device
        public async Task<bool> ResumeAsync(CommissionedDevice device)
        {
            // A null device is rejected before the lock is taken, so it never blocks other
            // resumes.
            if (device == null)
            {
                return false;
            }

            string name = DeviceNameForLog(device);
            // Resuming holds m_lock for the whole connect and subscribe. ConnectAsync and
            // UpdateTopologyAsync do not wait on m_lock, so the non-reentrant semaphore is not
            // taken twice.
            await m_lock.WaitAsync();
            try
            {
                // Devices behind relay hops get a route added before the connect, so the first
                // session attempt can reach them.
                if (device.JumpsRequired != null && device.JumpsRequired.Count > 0)
                {
                    AddThreadRoute(device);
                }

                Logger.Info(
                    nameof(ResumeAsync),
                    LogSource,
                    "Resuming " + name + ".");
                if (!await ConnectAsync(device))
                {
                    Logger.Warning(
                        nameof(ResumeAsync),
                        LogSource,
                        "Could not connect to " + name + ".");
                    return false;
                }

                Logger.Info(
                    nameof(ResumeAsync),
                    LogSource,
                    "Connected to " + name + "; subscribing.");
                // Subscribing comes after ConnectAsync has placed the device in m_devices, since
                // SubscribeAsync is given only the node id.
                await SubscribeAsync(device.NodeId);
                lock (m_devices)
                {
                    // This first stamp is what TryReconnectAsync requires. It is set only after a
                    // successful connect, so a device whose resume never connected stays without
                    // one, and TryReconnectAsync refuses it.
                    m_lastConnectAttempt[device.NodeId] = DateTime.Now;
                }

                Logger.Info(
                    nameof(ResumeAsync),
                    LogSource,
                    "Resumed " + name);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(
                    nameof(ResumeAsync),
                    LogSource,
                    "Resuming " + name + " failed: " + ex.Message);
                return false;
            }
            finally
            {
                m_lock.Release();
            }
        }

        /// <summary>
        /// Connects to a saved device and registers it as connected.
        /// </summary>
        private async Task<bool> ConnectAsync(CommissionedDevice commissionedDevice)
        {
            // A new client is used for each attempt. It is closed on every failure path but not
            // after success.
            CaseClient connector = new CaseClient();
            ConnectedDevice device = null;
            try
            {
                ulong nodeId = commissionedDevice.NodeId;
                // A null device means no session was made. It is logged as a warning and is not an
                // exception.
                device = await connector.ConnectAsync(commissionedDevice);
                if (device == null)
                {
                    Logger.Warning(
                        nameof(ConnectAsync),
                        LogSource,
                        string.Format("No session could be made with node {0}.", nodeId));
                    connector.Close();
                    return false;
                }

                // Topology is discovered and merged before the device is saved, so the stored
                // endpoint map matches what the device reports.
                await device.DiscoverTopologyAsync();
                bool changed = await UpdateTopologyAsync(device);
                SaveDevice(device.GetDevice());
                // The static supervisor bag is copied at this moment, so clusters registered later
                // only apply to later connections.
                device.AttachClusters(s_nodeSupervisors.ToList());
                device.CreateClusterInterfaces();

                ConnectedDevice previous;
                lock (m_devices)
                {
                    // The new device replaces any earlier entry for the node in one locked step,
                    // so lookups never see the node missing.
                    m_devices.TryGetValue(nodeId, out previous);
                    m_devices[nodeId] = device;
                }

                // The replaced device is disposed outside the lock, after it can no longer be
                // found.
                if (previous != null)
                {
                    previous.Dispose();
                }

                // DeviceUpdated is raised only when the topology merge reported a change, not for
                // every successful connect.
                if (changed)
                {
                    RaiseDeviceUpdated(nodeId);
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(
                    nameof(ConnectAsync),
                    LogSource,
                    "Connecting to " + commissionedDevice.FriendlyName
                        + " failed: " + ex.Message);
                // A device created before the failure is disposed so its session does not stay
                // open.
                if (device != null)
                {
                    device.Dispose();
                }

                connector.Close();
                return false;
            }
        }

        /// <summary>
        /// Re-establishes the CASE session of a known device and
        /// resubscribes.
        /// </summary>
        private async Task<bool> ReconnectAsync(ConnectedDevice device)
        {
            bool reconnected = false;
            // Reconnect holds m_lock across address refresh, session resume and resubscribe, so it
            // cannot interleave with a resume or topology refresh of the same hub.
            await m_lock.WaitAsync();
            try
            {
                try
                {
                    ulong nodeId = device.GetDevice().NodeId;
                    // Asks the platform resolver for the current address before the session
                    // attempt; a failure here is only logged.
                    RefreshAddress(device.GetDevice());
                    CaseClient connector = new CaseClient();
                    // Resumes from the stored device state, not by creating a new ConnectedDevice;
                    // the existing object keeps its place in m_devices.
                    CaseResult session =
                        await connector.ResumeAsync(device.GetDevice());
                    // The return inside the inner try still passes through the outer finally, so
                    // m_lock is released on this path.
                    if (session == null)
                    {
                        connector.Close();
                        return false;
                    }

                    // The existing device takes the new session, connection and exchange, so any
                    // references held elsewhere to this device stay valid.
                    device.UpdateSession(
                        session,
                        connector.Connection(),
                        connector.Exchange());
                    await SubscribeAsync(nodeId);
                    // The device is saved only if the new subscription took hold; otherwise the
                    // stored copy is left as it was.
                    if (device.IsSubscribed)
                    {
                        SaveDevice(device.GetDevice());
                    }

                    // Set only when no exception was thrown. A reconnect that resubscribed without
                    // success still counts as reconnected here.
                    reconnected = true;
                }
                catch (Exception ex)
                {
                    Logger.Error(
                        nameof(ReconnectAsync),
                        LogSource,
                        "Reconnecting to " + device.GetDevice().FriendlyName
                            + " failed: " + ex.Message);
                }
            }
            finally
            {
                m_lock.Release();
            }

            return reconnected;
        }

        private static void RefreshAddress(CommissionedDevice device)
        {
            try
            {
                // The resolver is optional; when it is null, nothing is refreshed and the stored
                // address is used.
                MatterPlatform.AddressResolver?.Refresh(device);
            }
            catch (Exception ex)
            {
                Logger.Warning(
                    nameof(RefreshAddress),
                    LogSource,
                    "Could not refresh the address of " + device.FriendlyName
                        + ": " + ex.Message);
            }
        }

        private static string DeviceNameForLog(CommissionedDevice device)
        {
            // Falls back to the node id when the friendly name is null, empty or whitespace.
            if (!string.IsNullOrWhiteSpace(device.FriendlyName))
            {
                return device.FriendlyName;
            }

            return device.NodeId.ToString();
        }

        /// <summary>
        /// Reads the subscription id and the granted maximum interval from a
        /// subscribe response.
        /// </summary>
        private static void ParseSubscribeResponse(
            MessageFrame frame,
            ushort requestedMaxInterval,
            out uint? subscriptionId,
            out TimeSpan maxInterval)
        {
            // The payload structure may be null; the null-conditional calls then leave both
            // elements null.
            ATlvContainer payload = frame.Payload.PayloadStructure;
            TlvUnsignedInteger idElement =
                payload?.GetTlvElement(0) as TlvUnsignedInteger;
            // Element 0, when present as an unsigned integer, is read as the subscription id;
            // otherwise the id is null.
            subscriptionId = idElement != null ? (uint)idElement.Value : null;

            TlvUnsignedInteger intervalElement =
                payload?.GetTlvElement(2) as TlvUnsignedInteger;
            // Element 2 holds the interval in seconds granted by the device. If it is missing, of
            // another type, or zero, the value falls back to 0.
            ulong seconds = intervalElement != null ? intervalElement.Value : 0;
            // A zero value is replaced by the requested interval. For example, a response without
            // element 2 and a request of 60 gives 60 seconds.
            maxInterval = TimeSpan.FromSeconds(
                seconds > 0 ? seconds : requestedMaxInterval);
        }

        /// <summary>
        /// Reconnects a device in the background and saves it.
        /// </summary>
        internal async void ReconnectInBackground(ConnectedDevice device)
        {
            // This is async void for fire-and-forget callers, so every exception must be caught
            // here.
            try
            {
                if (await ReconnectAsync(device))
                {
                    Logger.Info(
                        nameof(ReconnectInBackground),
                        LogSource,
                        "Reconnected to " + device.GetDevice().FriendlyName + ".");
                }
                else
                {
                    Logger.Warning(
                        nameof(ReconnectInBackground),
                        LogSource,
                        "Could not reconnect to " + device.GetDevice().FriendlyName + ".");
                }

                // Saves whatever state the device ended up in, whether the reconnect succeeded or
                // not.
                SaveDevice(device.GetDevice());
            }
            catch (Exception ex)
            {
                Logger.Error(
                    nameof(ReconnectInBackground),
                    LogSource,
                    "Background reconnect failed: " + ex.Message);
            }
        }

        private static byte[] CreateRandomBytes()
        {
            // Each call returns a new 16-byte array filled from the platform's cryptographic
            // random generator.
            byte[] bytes = new byte[16];
            using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(bytes);
            }

            return bytes;
        }

        private static void SaveDevice(CommissionedDevice device)
        {
            try
            {
                // Save failures are logged and never thrown, so connect, refresh and reconnect
                // paths continue even when the store cannot be written.
                if (!FabricManager.SaveCommissionedDevice(device))
                {
                    Logger.Warning(
                        nameof(SaveDevice),
                        LogSource,
                        "Could not save " + device.FriendlyName + ".");
                }
            }
            catch (Exception ex)
            {
                Logger.Warning(
                    nameof(SaveDevice),
                    LogSource,
                    "Saving the device failed: " + ex.Message);
            }
        }

        // Keep the border router's route table in sync: add a /64 route for
        // a device reached through the mesh.
        private void AddThreadRoute(CommissionedDevice device)
        {
            // Routes are only added when a config with a non-empty username exists; the configured
            // password is passed along with it.
            ConfigFile config = FabricManager.LoadConfigFile();
            if (config == null || string.IsNullOrEmpty(config.Username))
            {
                Logger.Warning(
                    nameof(AddThreadRoute),
                    LogSource,
                    "No border router credentials are configured.");
                return;
            }

            // Takes the first four colon-terminated groups of the address as the prefix. For
            // example, fd11:22:33:44:aa:bb:cc:dd gives fd11:22:33:44:, and appending ":/64" makes
            // fd11:22:33:44::/64.
            string prefix = Regex.Match(
                device.IpAddress.ToString(),
                RoutePrefixPattern).Groups[1].Value;
            // The next hop is taken from the device's JumpsRequired list.
            string via = RouteHops.GetVia<string>(device.JumpsRequired);
            if (MatterPlatform.ThreadRouteConfigurator == null)
            {
                Logger.Warning(
                    nameof(AddThreadRoute),
                    LogSource,
                    "No route configurator is available.");
                return;
            }

            // The route is handed to the platform configurator; this method does not check or
            // retry the result.
            MatterPlatform.ThreadRouteConfigurator.AddIpv6Route(
                prefix + ":/64",
                via,
                config.Username,
                config.Password);
        }

        private TimeSpan GetConnectBackoff(ulong nodeId)
        {
            int failures;
            lock (m_devices)
            {
                // A node with no recorded failures reads as 0, which gives the base backoff.
                m_connectFailures.TryGetValue(nodeId, out failures);
            }

            // The backoff doubles per failure from 2 minutes and is capped at 30: 0 failures give
            // 2 min, 1 gives 4, 2 gives 8, 3 gives 16, and 4 gives 32, capped to 30. The exponent
            // is clamped at 10, so the value before the cap never exceeds 2048 minutes.
            return TimeSpan.FromMinutes(Math.Min(
                ConnectBackoffBase.TotalMinutes * Math.Pow(2, Math.Min(failures, 10)),
                ConnectBackoffMax.TotalMinutes));
        }

        private void RecordConnectResult(ConnectedDevice device, bool success)
        {
            lock (m_devices)
            {
                ulong nodeId = device.GetDevice().NodeId;
                // Success clears the counter, so the next backoff starts again at 2 minutes.
                if (success)
                {
                    m_connectFailures.Remove(nodeId);
                    return;
                }

                // A missing entry reads as 0, so the first failure stores 1.
                m_connectFailures.TryGetValue(nodeId, out int failures);
                m_connectFailures[nodeId] = failures + 1;
            }
        }

        /// <summary>
        /// Reconnects a device unless the last attempt was too recent.
        /// </summary>
        internal async Task<bool> TryReconnectAsync(
            ConnectedDevice device,
            bool immediate)
        {
            // The gate makes the throttle check and the new stamp one step, so two concurrent
            // callers for the same device cannot both pass the throttle.
            await m_reconnectGate.WaitAsync();
            try
            {
                DateTime lastAttempt;
                lock (m_devices)
                {
                    // A device with no stamp was never resumed through ResumeAsync, so this method
                    // refuses to reconnect it.
                    if (!m_lastConnectAttempt.TryGetValue(
                        device.GetDevice().NodeId,
                        out lastAttempt))
                    {
                        Logger.Error(
                            nameof(TryReconnectAsync),
                            LogSource,
                            "No previous connect attempt is recorded for the device.");
                        return false;
                    }
                }

                // Immediate requests wait only 30 s between attempts; others use the failure-based
                // backoff.
                TimeSpan throttle = immediate
                    ? ImmediateReconnectThrottle
                    : GetConnectBackoff(device.GetDevice().NodeId);
                // Both the stamp and this subtraction use local time, so they stay comparable.
                TimeSpan elapsed = DateTime.Now - lastAttempt;
                if (elapsed < throttle)
                {
                    // Rounds the remaining wait up; for example, a 30 s throttle with 10.8 s
                    // elapsed logs 20 s.
                    double remainingSeconds =
                        Math.Ceiling((throttle - elapsed).TotalSeconds);
                    Logger.Debug(
                        nameof(TryReconnectAsync),
                        LogSource,
                        string.Format(
                            "Reconnect to {0} deferred for {1} s.",
                            device.GetDevice().FriendlyName,
                            remainingSeconds));
                    return false;
                }

                lock (m_devices)
                {
                    // The attempt is stamped before it runs, so a slow or failed reconnect still
                    // counts towards the next throttle window.
                    m_lastConnectAttempt[device.GetDevice().NodeId] = DateTime.Now;
                }
            }
            finally
            {
                m_reconnectGate.Release();
            }

            Logger.Warning(
                nameof(TryReconnectAsync),
                LogSource,
                "Reconnecting to " + device.GetDevice().FriendlyName + ".");
            // Runs after the gate is released, so a long reconnect does not hold up throttle
            // decisions for other devices; ReconnectAsync takes m_lock itself.
            bool connected = await ReconnectAsync(device);
            // A connection without a working subscription is recorded as a failure, so the backoff
            // keeps growing until reports flow again.
            RecordConnectResult(device, connected && device.IsSubscribed);
            return connected;
        }

        /// <summary>
        /// Starts the periodic reaper sweep.
        /// </summary>
        internal void StartReaper()
        {
            // A second call does nothing while the timer exists.
            if (m_reaperTimer != null)
            {
                return;
            }

            // The first sweep runs 30 s after start, and then every 30 s.
            m_reaperTimer = new Timer(
                OnReaperTick,
                null,
                ReaperIntervalMilliseconds,
                ReaperIntervalMilliseconds);
            Logger.Info(nameof(StartReaper), LogSource, "Reaper started.");
        }

        // Reconnects devices whose session or subscription has lapsed.
        private async void OnReaperTick(object state)
        {
            // Skips this tick when the previous sweep is still awaiting reconnects, so sweeps
            // never overlap.
            if (Interlocked.Exchange(ref m_reaperSweepInProgress, 1) == 1)
            {
                return;
            }

            try
            {
                try
                {
                    List<ConnectedDevice> devices;
                    lock (m_devices)
                    {
                        // The device list is copied under the lock, so reconnect awaits happen
                        // without holding it and devices can be added or forgotten during the
                        // sweep.
                        devices = m_devices.Values.ToList();
                    }

                    foreach (ConnectedDevice device in devices)
                    {
                        if (device.IsSubscribed)
                        {
                            // A subscribed device that is not overdue needs nothing this sweep.
                            if (!device.GetLivenessOverdue().HasValue)
                            {
                                continue;
                            }

                            // The warning is logged only when TryBeginResubscribe returns true;
                            // the reconnect below is attempted in either case.
                            if (device.TryBeginResubscribe())
                            {
                                Logger.Warning(
                                    nameof(OnReaperTick),
                                    LogSource,
                                    string.Format(
                                        "{0} has sent no report for {1} s.",
                                        device.GetDevice().FriendlyName,
                                        device.GetTimeSinceLastReport().TotalSeconds));
                            }
                        }

                        // Both unsubscribed devices and overdue ones reach here; the backoff
                        // throttle decides whether an attempt actually runs.
                        await TryReconnectAsync(device, false);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(
                        nameof(OnReaperTick),
                        LogSource,
                        "Reaper sweep failed: " + ex.Message);
                }
            }
            finally
            {
                // The flag is cleared in finally, so an exception in a sweep does not block all
                // later ticks.
                Interlocked.Exchange(ref m_reaperSweepInProgress, 0);
            }
        }
    }
}
