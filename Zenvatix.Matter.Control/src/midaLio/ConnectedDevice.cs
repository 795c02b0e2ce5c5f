/*
 * Wraps one commissioned Matter node reached over an established CASE session: it holds the
 * session keys, connection and exchange manager, discovers the node's endpoint and cluster
 * topology, and builds per-endpoint ClusterSubscription objects from that topology. Incoming bytes
 * enter through OnDataReceived, which filters repeated frames, decrypts the rest and passes each
 * one to an open exchange or to unsolicited handling. Subscription reports are parsed into
 * attribute and event blocks and dispatched to the matching endpoint objects. Invokes are
 * serialised by one semaphore and, like writes, may retry once after the hub reconnects. A
 * separate lock guards the subscription liveness state, which UpdateSession resets whenever the
 * session is replaced; topology must be discovered before cluster interfaces are created or
 * attached.
 */
namespace midaLio;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenvatix.Matter.Control;
using Zenvatix.Matter.Control.Control;
using Zenvatix.Matter.Core.Commissioning;
using Zenvatix.Matter.Core.Commissioning.Case.Status;
using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Connection.Protocol;
using Zenvatix.Matter.Core.Pase.Connection.Events;
using Zenvatix.Matter.Core.Pase.Connection.Transport;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Cryptography;
using Zenvatix.Matter.Core.Utilities.Icd;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.MessageFrames.InformationBlocks;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

/// <summary>
///     Represents a commissioned Matter device with an active CASE session.
///     Provides attribute reads, invoke commands, and subscriptions.
/// </summary>
internal sealed partial class ConnectedDevice : AResult, IConnectedDevice
{
    /// <summary>
    /// Lower bound of the extra grace that GetLivenessOverdue adds past MaxInterval. For short
    /// intervals this 60 seconds dominates: a MaxInterval of 120 s gives max(60 s, 30 s) = 60 s of
    /// grace.
    /// </summary>
    private static readonly TimeSpan MinimumProbeGrace = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Single-permit semaphore used by InvokeLockedAsync and InvokeCommandDirectAsync, so only one
    /// invoke request from those paths is in flight per device at a time.
    /// </summary>
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    /// <summary>
    /// Created once in the constructor; IsLicenced reads it and Dispose releases it.
    /// </summary>
    private readonly IDeviceLicence _licence;

    private CommissionedDevice _commissionedDevice;
    private ExchangeManager _exchangeManager;
    private IConnection _connection;
    private byte[] _resumptionId;
    private Dictionary<ushort, ClusterSubscription> _endpoints;
    private Dictionary<ushort, Cluster[]> _topology;
    /// <summary>
    /// Payload sent back when a frame arrives with a repeated message counter; while it is null,
    /// repeats are dropped without a reply.
    /// </summary>
    private byte[] _statusResponsePayload;
    /// <summary>
    /// Highest event number seen so far. Once the baseline flag is set, DispatchEvents forwards
    /// only events numbered above it.
    /// </summary>
    private ulong _lastEventNumber;
    /// <summary>
    /// Stays false until a batch passes through DispatchEvents (even an empty one) or a non-empty
    /// list passes through RecordEventNumbers. Until then, events only advance _lastEventNumber and
    /// are not delivered.
    /// </summary>
    private bool _eventBaselineEstablished;
    private EventHandler<DataReceivedEventArgs> _dataReceivedHandler;
    private bool _isSubscribed;
    /// <summary>
    /// Most recent secured frame accepted by OnDataReceived. It is used to detect a repeated
    /// message counter and to find the exchange for a resent status response.
    /// </summary>
    private MessageFrame _lastFrame;
    /// <summary>
    /// Subscription ID expected in incoming reports; while it is null, reports from any
    /// subscription count as activity.
    /// </summary>
    private uint? _subscriptionId;
    private TimeSpan _maxInterval;
    /// <summary>
    /// Set by TryBeginResubscribe and cleared by SetSubscription, NoteSubscriptionReport and
    /// UpdateSession, so at most one liveness resubscribe is marked as in progress at a time.
    /// </summary>
    private bool _resubscribePending;

    /// <summary>
    /// Updated for each decrypted secured frame whose opcode is not a status response. It is
    /// distinct from _lastSubscriptionActivity, which only matching subscription reports move.
    /// </summary>
    private DateTime _lastReportTime = DateTime.MinValue;
    /// <summary>
    /// Guards _lastReportTime, _subscriptionId, _maxInterval, _lastSubscriptionActivity and
    /// _resubscribePending.
    /// </summary>
    private readonly object _livenessLock = new();
    private DateTime _lastSubscriptionActivity = DateTime.MinValue;
    private bool _disposed;

    /// <summary>
    /// Stores the session objects, hooks the exchange manager's timeout event and also copies the
    /// resumption ID onto the device record. Endpoint and topology maps start empty, so cluster
    /// queries return false until DiscoverTopologyAsync has run.
    /// </summary>
    public ConnectedDevice(EncryptionKeys encryptionKeys, CommissionedDevice device, ushort sessionId,
        ExchangeManager exchangeManager, IConnection connection, byte[] resumptionId) : base(sessionId,
        encryptionKeys, device.NodeId)
    {
        this.SetDevice(device);
        this.SetExchangeManager(exchangeManager);
        this.GetExchangeManager()
            .OnExchangeTimeout += this.OnExchangeTimeout;
        this.SetConnection(connection);
        this.SetResumptionId(resumptionId);
        this.GetDevice()
            .ResumptionId = resumptionId;
        this.SetEndpoints(new Dictionary<ushort, ClusterSubscription>());
        this.SetTopology(new Dictionary<ushort, Cluster[]>());
        this._licence = MatterPlatform.CreateDeviceLicence();
    }

    /// <summary>Gets the underlying commissioned device descriptor.</summary>
    public CommissionedDevice GetDevice()
    {
        return _commissionedDevice;
    }

    /// <summary>Sets the underlying commissioned device descriptor.</summary>
    public void SetDevice(CommissionedDevice commissionedDevice)
    {
        _commissionedDevice = commissionedDevice;
    }

    /// <summary>Gets the exchange manager.</summary>
    public ExchangeManager GetExchangeManager()
    {
        return _exchangeManager;
    }

    /// <summary>Sets the exchange manager.</summary>
    public void SetExchangeManager(ExchangeManager exchangeManager)
    {
        _exchangeManager = exchangeManager;
    }

    /// <summary>Gets the underlying connection.</summary>
    public IConnection GetConnection()
    {
        return _connection;
    }

    /// <summary>Sets the underlying connection.</summary>
    public void SetConnection(IConnection connection)
    {
        _connection = connection;
    }

    /// <summary>Gets the CASE resumption ID for this session.</summary>
    public byte[] GetResumptionId()
    {
        return _resumptionId;
    }

    /// <summary>Sets the CASE resumption ID.</summary>
    public void SetResumptionId(byte[] resumptionId)
    {
        _resumptionId = resumptionId;
    }

    /// <summary>Gets the endpoint-to-cluster-interface mapping.</summary>
    private Dictionary<ushort, ClusterSubscription> GetEndpoints()
    {
        return _endpoints;
    }

    /// <summary>Sets the endpoint-to-cluster-interface mapping.</summary>
    private void SetEndpoints(Dictionary<ushort, ClusterSubscription> endpoints)
    {
        _endpoints = endpoints;
    }

    /// <summary>Gets the topology read from the device.</summary>
    private Dictionary<ushort, Cluster[]> GetTopology()
    {
        return _topology;
    }

    /// <summary>Sets the topology.</summary>
    private void SetTopology(Dictionary<ushort, Cluster[]> topology)
    {
        _topology = topology;
    }

    /// <summary>Gets the status response payload resent for a repeated report.</summary>
    private byte[] GetStatusResponsePayload()
    {
        return _statusResponsePayload;
    }

    /// <summary>Sets the status response payload resent for a repeated report.</summary>
    private void SetStatusResponsePayload(byte[] payload)
    {
        _statusResponsePayload = payload;
    }

    /// <summary>Gets (or creates) the data received event handler.</summary>
    internal EventHandler<DataReceivedEventArgs> GetDataReceivedHandler()
    {
        // Caches the delegate on first use, so UpdateSession adds and removes the same handler
        // instance on each connection's DataReceived event.
        return _dataReceivedHandler ?? (_dataReceivedHandler = OnConnectionDataReceived);
    }

    /// <summary>
    ///     Checks if the device has the ICD Management cluster (0x0046).
    /// </summary>
    internal bool IsIcdDevice()
    {
        // True when any endpoint in the discovered topology lists the cluster; returns false while
        // no topology has been read.
        return GetTopology().Values.Any(clusters => clusters.Contains(Cluster.IcdManagement));
    }

    /// <summary>The device's node ID.</summary>
    public ulong NodeId => this.GetDevice()
        .NodeId;

    /// <summary>The commissioned device ID.</summary>
    public ushort DeviceId => this.GetDevice()
        .DeviceId;

    /// <summary>The Crestron friendly name, or empty.</summary>
    public string FriendlyName => this.GetDevice()
        .FriendlyName;

    /// <summary>Whether the secure channel is currently connected.</summary>
    public bool IsConnected => GetConnection() != null && GetConnection()
        .Connected;

    /// <summary>Whether this device has active subscriptions.</summary>
    public bool IsSubscribed => _isSubscribed;

    /// <summary>Sets the subscription state.</summary>
    internal void SetSubscribed(bool isSubscribed)
    {
        _isSubscribed = isSubscribed;
    }

    /// <summary>Discovered endpoint-cluster topology.</summary>
    public IReadOnlyDictionary<ushort, IReadOnlyList<Cluster>> DiscoveredClusters
    {
        get
        {
            // A new dictionary is built on each read, so callers cannot add or remove endpoints;
            // the cluster arrays inside it are the same instances held in the topology.
            var result = new Dictionary<ushort, IReadOnlyList<Cluster>>();
            foreach (var entry in GetTopology())
            {
                result.Add(entry.Key, entry.Value);
            }

            return result;
        }
    }

    /// <summary>Whether the endpoint supports a specific cluster.</summary>
    internal bool HasCluster(ushort endpoint, Cluster cluster)
    {
        return GetTopology().TryGetValue(endpoint, out var clusters) && clusters.Contains(cluster);
    }

    /// <summary>Whether the endpoint is part of the discovered topology.</summary>
    internal bool HasEndpoint(ushort endpoint)
    {
        return GetTopology().ContainsKey(endpoint);
    }

    /// <summary>Whether the endpoint has an interface instance for the cluster.</summary>
    internal bool HasClusterInterface(ushort endpoint, Cluster cluster)
    {
        // Checks the ClusterSubscription map, not the topology. An endpoint can list a cluster in
        // its server list yet have no interface for it if ClusterFactory could not create one.
        return GetEndpoints().TryGetValue(endpoint, out var endpointInterface) && endpointInterface.Clusters()
            .ContainsKey(cluster);
    }

    /// <summary>
    ///     Reads the Descriptor parts list and the server list of every endpoint.
    /// </summary>
    internal async Task DiscoverTopologyAsync()
    {
        // ReadPartsListAsync throws InvalidOperationException when the read fails. The exception
        // propagates and leaves the existing topology untouched, because SetTopology is only
        // called at the end.
        var endpointIds = await ReadPartsListAsync();
        // Endpoint 0 is read even when the parts list omits it, and inserting at index 0 keeps it
        // first: a parts list of [1, 2] becomes [0, 1, 2].
        if (!endpointIds.Contains(0))
        {
            endpointIds.Insert(0, 0);
        }

        var topology = new Dictionary<ushort, Cluster[]>();
        // One server-list read per endpoint, awaited in order, and a failure on any endpoint
        // aborts the whole discovery. An ID repeated in the parts list overwrites its earlier
        // entry.
        foreach (var endpointId in endpointIds)
        {
            var clusters = await ReadServerListAsync(endpointId);
            topology[endpointId] = clusters;
        }

        SetTopology(topology);
    }

    /// <summary>Whether the device exposes the Bridged Device Basic Information cluster (0x0039).</summary>
    internal bool IsBridge()
    {
        return GetTopology().Values.Any(clusters => clusters.Contains(Cluster.BridgedDeviceBasicInformation));
    }

    internal IReadOnlyList<SubscriptionAttributePath> GetBridgeSubscriptionPaths()
    {
        // Non-bridges get no extra subscription paths.
        if (!IsBridge())
        {
            return [];
        }

        // Both paths pass null as the endpoint. The first names one attribute of its cluster; the
        // second passes null as the attribute, so it covers its whole cluster.
        return
        [
            new SubscriptionAttributePath(null, 0x001D, 3),
            new SubscriptionAttributePath(null, 0x0039, null)
        ];
    }

    internal async Task<List<EndpointInfo>> ReadEndpointTopologyAsync()
    {
        // Reads the Descriptor device type list and, for bridges only, one attribute of the
        // bridged basic information cluster, both with a null endpoint. EndpointTopology.Build
        // then combines these reports with the cached topology.
        var descriptorReports = await ReadAttributeReportsAsync(null, Cluster.Descriptor, (uint)DescriptorAttributes.DeviceTypeList);
        var bridgeReports = IsBridge()
            ? await ReadAttributeReportsAsync(null, Cluster.BridgedDeviceBasicInformation, 5)
            : [];
        return EndpointTopology.Build(GetTopology(), descriptorReports, bridgeReports);
    }

    internal void RemoveEndpoints(IEnumerable<ushort> endpointIds)
    {
        // Works on a copy and swaps it in; IDs that are not present are ignored.
        var endpoints = new Dictionary<ushort, ClusterSubscription>(GetEndpoints());
        foreach (var endpointId in endpointIds)
        {
            endpoints.Remove(endpointId);
        }

        SetEndpoints(endpoints);
    }

    internal Dictionary<ushort, Cluster[]> GetInterfaceClusters()
    {
        var result = new Dictionary<ushort, Cluster[]>();
        // Lists only the clusters that have interface objects, keyed by each ClusterSubscription's
        // own endpoint ID.
        foreach (var endpointInterface in GetEndpoints()
                     .Values)
        {
            result.Add(endpointInterface.EndpointId(), endpointInterface.Clusters()
                .Keys.ToArray());
        }

        return result;
    }

    /// <summary>
    ///     Gets all endpoint IDs from the Descriptor cluster.
    /// </summary>
    private async Task<List<ushort>> ReadPartsListAsync()
    {
        // The parts list is always read from endpoint 0.
        var report = await ReadAttributeAsync(0, Cluster.Descriptor, (uint)DescriptorAttributes.PartsList);
        return ParseUshortList(report, "Descriptor.PartsList");
    }

    /// <summary>Reads the cluster list for a single endpoint.</summary>
    private async Task<Cluster[]> ReadServerListAsync(ushort endpoint)
    {
        var report = await ReadAttributeAsync(endpoint, Cluster.Descriptor, (uint)DescriptorAttributes.ServerList);
        // Each uint16 is cast straight to Cluster, so IDs with no named member still appear as
        // numeric enum values.
        return ParseUshortList(report, $"Descriptor.ServerList ep={endpoint}")
            .Select(v => (Cluster)v)
            .ToArray();
    }

    /// <summary>
    ///     Parses a TLV array of uint16 values from an attribute report.
    /// </summary>
    private List<ushort> ParseUshortList(AttributeReport attributeReport, string label)
    {
        // Throws when there is no report, when the report is a status rather than data, or when
        // its value is not a TLV container; the label is used only in the exception message.
        if (attributeReport is not { IsStatus: false } || attributeReport.Value is not ATlvContainer values)
        {
            throw new InvalidOperationException(FriendlyName + ": could not read " + label + ".");
        }

        // Children that are not unsigned integers are skipped, and the cast keeps only the low 16
        // bits of each value.
        return values.Children.OfType<TlvUnsignedInteger>()
            .Select(element => (ushort)element.Value)
            .ToList();
    }

    /// <summary>
    ///     Reads a single attribute and returns its report, or null if none matched.
    /// </summary>
    internal async Task<AttributeReport> ReadAttributeAsync(ushort endpoint, Cluster cluster, uint attribute)
    {
        var reports = await ReadAttributeReportsAsync(endpoint, cluster, attribute);
        // Filters on the exact endpoint, cluster and attribute, so reports for other paths in the
        // same response are ignored. Returns null when none match, including when the read yields
        // no reports.
        return reports.FirstOrDefault(report => report.EndpointId == endpoint &&
                                                report.ClusterId == (uint)(int)cluster &&
                                                report.AttributeId == attribute);
    }

    /// <summary>
    /// Moves this device onto a new CASE session in place. Handlers are first detached from the old
    /// connection and exchange manager; then keys, session ID, resumption ID and shared secret are
    /// replaced and subscription state is reset, and only then are handlers attached to the new
    /// objects. Old objects are disposed last and only when they are different instances, so
    /// passing the same connection or manager again just re-registers its handlers.
    /// </summary>
    internal void UpdateSession(CaseResult caseResult, IConnection connection, ExchangeManager exchangeManager)
    {
        var oldConnection = GetConnection();
        var oldExchangeManager = GetExchangeManager();
        if (oldConnection != null)
        {
            oldConnection.DataReceived -= GetDataReceivedHandler();
        }

        if (oldExchangeManager != null)
        {
            oldExchangeManager.OnExchangeTimeout -= OnExchangeTimeout;
        }

        base.EncryptionKeys = caseResult.EncryptionKeys;
        base.SessionId = caseResult.SessionId;
        this.SetResumptionId(caseResult.ResumptionId);
        this.GetDevice()
            .ResumptionId = caseResult.ResumptionId;
        this.GetDevice()
            .SharedSecret = caseResult.SharedSecret;
        // Clearing the last frame keeps a counter from the old session from being mistaken for a
        // repeat.
        _lastFrame = null;
        // After a session change the device counts as unsubscribed, so GetLivenessOverdue returns
        // null until the device is marked subscribed and SetSubscription records a new interval.
        this.SetSubscribed(false);
        lock (_livenessLock)
        {
            _subscriptionId = null;
            _maxInterval = TimeSpan.Zero;
            _lastSubscriptionActivity = DateTime.MinValue;
            _resubscribePending = false;
        }

        this.SetExchangeManager(exchangeManager);
        this.GetExchangeManager()
            .OnExchangeTimeout += OnExchangeTimeout;
        this.SetConnection(connection);
        this.GetConnection()
            .DataReceived += GetDataReceivedHandler();
        if (oldExchangeManager != null && oldExchangeManager != exchangeManager)
        {
            oldExchangeManager.Dispose();
        }

        if (oldConnection != null && oldConnection != connection)
        {
            oldConnection.Dispose();
        }
    }

    /// <summary>
    ///     Creates cluster interface instances for every discovered endpoint cluster not yet present.
    /// </summary>
    internal void CreateClusterInterfaces()
    {
        // Built on a copy and swapped in at the end. Clusters that already have an interface are
        // skipped, so calling this again after a new discovery only adds what is new.
        var endpoints = new Dictionary<ushort, ClusterSubscription>(GetEndpoints());
        foreach (var entry in GetTopology())
        {
            foreach (var cluster in entry.Value)
            {
                if (endpoints.TryGetValue(entry.Key, out var existing) && existing.Clusters()
                        .ContainsKey(cluster))
                {
                    continue;
                }

                // Clusters that the factory cannot create get no interface and are left out
                // without a log entry.
                if (!ClusterFactory.TryCreate(cluster, out var matterCluster))
                {
                    continue;
                }

                matterCluster.SetDeviceIdAndEndpoint(GetDevice()
                    .DeviceId, entry.Key);
                // A ClusterSubscription is created for an endpoint only when its first creatable
                // cluster is found, so endpoints with no creatable clusters get no entry.
                if (!endpoints.TryGetValue(entry.Key, out var endpointInterface))
                {
                    endpointInterface = new ClusterSubscription(entry.Key, this);
                    endpoints.Add(entry.Key, endpointInterface);
                }

                endpointInterface.AddCluster(matterCluster);
            }
        }

        SetEndpoints(endpoints);
        Logger.Info("Device", "Device",
            $"{GetDevice().FriendlyName}: Discovered {GetEndpoints().Values.Sum(e => e.Clusters().Count)} clusters across {GetEndpoints().Count} endpoints");
    }

    /// <summary>
    ///     Attaches the given cluster instances that belong to this device.
    /// </summary>
    internal void AttachClusters(List<AMatterCluster> clusters)
    {
        // Accepts a cluster only when its device ID matches this device's external ID, its
        // endpoint is in the topology and that endpoint's server list contains the cluster.
        // Clusters for other devices are skipped without a log entry; the other two mismatches log
        // a warning.
        foreach (var matterCluster in clusters)
        {
            if (GetDevice()
                    .CrestronDeviceId != matterCluster.DeviceId)
            {
                continue;
            }

            if (!GetTopology().ContainsKey(matterCluster.Endpoint))
            {
                Logger.Warning("Device", "Device",
                    $"Device {matterCluster.DeviceId:X} @{matterCluster.Endpoint:X} has no Matter Cluster");
                continue;
            }

            if (!GetTopology()[matterCluster.Endpoint]
                    .Contains(matterCluster.Cluster))
            {
                Logger.Warning("Device", "Device",
                    $"Device {matterCluster.DeviceId} @{matterCluster.Cluster:X} has no Matter Cluster cluster");
                continue;
            }

            // Unlike CreateClusterInterfaces, this adds to the current endpoint map in place
            // rather than to a copy.
            if (!GetEndpoints().TryGetValue(matterCluster.Endpoint, out ClusterSubscription endpointInterface))
            {
                endpointInterface = new ClusterSubscription(matterCluster.Endpoint, this);
                GetEndpoints().Add(matterCluster.Endpoint, endpointInterface);
            }

            endpointInterface.AddCluster(matterCluster);
        }
    }

    /// <summary>
    ///     Updates the last attribute report timestamp for liveness tracking.
    /// </summary>
    private void MarkReportReceived()
    {
        lock (_livenessLock)
        {
            _lastReportTime = DateTime.UtcNow;
        }
    }

    /// <summary>
    ///     Gets the maximum reporting interval of the current subscription.
    /// </summary>
    internal TimeSpan GetMaxInterval()
    {
        lock (_livenessLock)
        {
            return _maxInterval;
        }
    }

    /// <summary>
    ///     Stores the subscription ID and maximum interval and restarts the liveness window.
    /// </summary>
    internal void SetSubscription(uint? subscriptionId, TimeSpan maxInterval)
    {
        // Restarting the activity clock here gives a new subscription a full MaxInterval plus
        // grace before GetLivenessOverdue reports it as overdue. A null ID makes
        // NoteSubscriptionReport accept reports from any subscription.
        lock (_livenessLock)
        {
            _subscriptionId = subscriptionId;
            _maxInterval = maxInterval;
            _lastSubscriptionActivity = DateTime.UtcNow;
            _resubscribePending = false;
        }
    }

    /// <summary>
    ///     Marks the subscription baseline and clears a pending reconnect request.
    /// </summary>
    private void NoteSubscriptionReport(MessageFrame messageFrame)
    {
        // Extract SubscriptionId from Report payload field 0
        uint? reportSubscriptionId;
        // Tag 0 of the report payload is read as the subscription ID. A missing structure or any
        // other element type gives null, which is then treated as a match.
        reportSubscriptionId = messageFrame.Payload.PayloadStructure?.GetTlvElement(0) is TlvUnsignedInteger tlvSafe
            ? (uint)tlvSafe.Value
            : null;
        lock (_livenessLock)
        {
            // Reports are ignored only when both IDs are known and differ. With 7 stored, a report
            // for 9 returns early; with nothing stored, or a report that carries no ID, the report
            // counts as activity.
            if (_subscriptionId.HasValue && reportSubscriptionId.HasValue &&
                reportSubscriptionId != _subscriptionId)
            {
                // A report for another subscription does not count as activity.
                return;
            }

            _lastSubscriptionActivity = DateTime.UtcNow;
            _resubscribePending = false;
        }
    }

    /// <summary>
    ///     Returns how far the liveness deadline has been exceeded, or null if it has not.
    ///     The deadline is MaxInterval + max(60s, 25% MaxInterval) after the last subscription activity.
    /// </summary>
    internal TimeSpan? GetLivenessOverdue()
    {
        lock (_livenessLock)
        {
            // Returns null when the device is not subscribed, when no positive MaxInterval is
            // known, or when no activity has been recorded since the last reset.
            if (!IsSubscribed || _maxInterval <= TimeSpan.Zero || _lastSubscriptionActivity == DateTime.MinValue)
            {
                return null;
            }

            // Grace is the larger of 60 seconds and a quarter of MaxInterval. With a MaxInterval
            // of 600 s the grace is 150 s, so the deadline falls 750 s after the last activity,
            // and a check at 800 s returns 50 s.
            var probeTimeout = TimeSpan.FromTicks(Math.Max(MinimumProbeGrace.Ticks, _maxInterval.Ticks / 4));
            var deadline = _lastSubscriptionActivity + _maxInterval + probeTimeout;
            var remaining = DateTime.UtcNow - deadline;
            return remaining > TimeSpan.Zero ? remaining : null;
        }
    }

    /// <summary>
    /// Marks a liveness resubscribe as in progress unless one is already pending.
    /// </summary>
    internal bool TryBeginResubscribe()
    {
        // Returns true to one caller and false to each later caller, until SetSubscription, a
        // matching report or UpdateSession clears the flag.
        lock (_livenessLock)
        {
            if (_resubscribePending)
            {
                return false;
            }

            _resubscribePending = true;
            return true;
        }
    }

    /// <summary>
    /// Gets the time since the last observed attribute report.
    /// Returns <see cref="TimeSpan.Zero"/> if no report has been received.
    /// </summary>
    internal TimeSpan GetTimeSinceLastReport()
    {
        lock (_livenessLock)
        {
            // Zero also means no report has ever arrived, so callers cannot tell that case apart
            // from a report received just now.
            if (_lastReportTime == DateTime.MinValue)
            {
                return TimeSpan.Zero;
            }

            return DateTime.UtcNow - _lastReportTime;
        }
    }

    // ------------------------------------------------------------------
    //  CASE Session: Subscription & Event Routing
    // ------------------------------------------------------------------

    /// <summary>
    /// Processes incoming encrypted data: decrypts, routes to exchange or
    /// ExchangeManager, and sends MRP ACKs.
    /// </summary>
    internal async void OnDataReceived(byte[] data)
    {
        var messageFrame = new MessageFrame(data);
        // Session ID 0 marks an unsecured frame, which here is only acted on if it is an ICD
        // check-in; every other frame is handled as part of this CASE session.
        if (SafeDataConversions.ConvertToUshort(messageFrame.SessionId) == 0)
        {
            this.HandleUnsecuredFrame(messageFrame);
            return;
        }

        // A frame whose message counter equals the previous accepted frame's counter is a repeat.
        // It is neither decrypted nor routed again; the stored status response, if any, is sent
        // back instead.
        if (_lastFrame != null && _lastFrame.MessageCounter != null && messageFrame.MessageCounter != null &&
            _lastFrame.MessageCounter.SequenceEqual(messageFrame.MessageCounter))
        {
            if (GetStatusResponsePayload() != null)
            {
                this.ResendStatusResponse();
            }

            return;
        }

        // Recorded before decryption, so even a frame that fails to decrypt becomes the reference
        // for repeat detection.
        _lastFrame = messageFrame;
        try
        {
            // Decrypts with the R2I key and the device node ID's BitConverter bytes. Any failure
            // from here on is logged and the frame is dropped.
            messageFrame.Payload.DecodePayload(Decryption.DecryptPayload(messageFrame, base.EncryptionKeys
                .R2iKey, true, BitConverter.GetBytes(this.GetDevice()
                .NodeId)));
            // Every successfully decrypted frame counts as peer activity for the exchange manager.
            this.GetExchangeManager()
                .NotePeerActivity();
            // Status responses do not move the report timestamp; every other decrypted opcode
            // does, including standalone acks.
            if (messageFrame.Payload.ProtocolOpcode != (byte)OpCodes.StatusResponseMessage)
            {
                this.MarkReportReceived();
            }

            var onOpenExchange = this.GetExchangeManager()
                .HasExchange(SafeDataConversions.ConvertToUshort(messageFrame.Payload.ExchangeId));
            // A standalone ack with no open exchange has nothing to complete and is dropped.
            if (!onOpenExchange && messageFrame.Payload.ProtocolOpcode == (byte)OpCodes.AckNoData)
            {
                return;
            }

            // Frames on an open exchange are handed to the exchange manager and are not treated as
            // unsolicited.
            if (onOpenExchange)
            {
                GetExchangeManager()
                    .HandleIncomingFrame(messageFrame);
                return;
            }

            // Frames on exchanges that this side has not opened take the unsolicited path.
            await HandleUnsolicitedFrameAsync(messageFrame);
        }
        catch (Exception ex)
        {
            Logger.Error("ConnectedDevice", "PASE", $"Failed to decrypt feedback: {ex}");
        }
    }

    /// <summary>
    /// Resends the stored status response on the exchange of the last received report.
    /// </summary>
    private async void ResendStatusResponse()
    {
        // Uses the exchange of _lastFrame, which at this point is the earlier frame with the same
        // counter, because the repeat was never stored. The two exchange ID bytes are read with
        // BitConverter; as an async void method, failures are not returned to the caller.
        var exchangeId = BitConverter.ToUInt16(this
            ._lastFrame.Payload
            .ExchangeId, 0);
        await GetExchangeManager()
            .JoinExchange(GetConnection(), exchangeId)
            .SendRequestAsync(GetStatusResponsePayload());
    }

    /// <summary>
    ///     Handles an unsecured frame; an ICD check-in message triggers the hub's check-in handling.
    /// </summary>
    private void HandleUnsecuredFrame(MessageFrame messageFrame)
    {
        try
        {
            // Unsecured frames are not encrypted, so the full payload bytes are decoded directly;
            // any opcode other than ICD check-in is ignored.
            messageFrame.Payload.DecodePayload(messageFrame.Payload.FullPayloadBytes);
            if (messageFrame.Payload.ProtocolOpcode != (byte)OpCodes.IcdCheckIn)
            {
                return;
            }

            var icdKey = this.GetDevice()
                .IcdSymmetricKey;
            // Handling stops with a warning when the key is missing or is not exactly 16 bytes
            // long.
            if (icdKey == null || icdKey.Length != 16)
            {
                Logger.Warning("ConnectedDevice", "CheckIn",
                    "No ICD key for " + this.GetDevice().FriendlyName + ", ignoring check-in.");
                return;
            }

            uint counter = 0;
            if (!CheckInMessage.TryParse(messageFrame.Payload.PayloadBytes, icdKey, out counter))
            {
                Logger.Warning("ConnectedDevice", "CheckIn",
                    "Invalid check-in message from " + this.GetDevice().FriendlyName + ".");
                return;
            }

            // A counter equal to the stored one is treated as a repeat and dropped. Any other
            // value is stored and passed on to the hub.
            if (counter == this.GetDevice()
                    .IcdCheckInCounter)
            {
                return;
            }

            this.GetDevice()
                .IcdCheckInCounter = counter;
            Logger.Info("ConnectedDevice", "CheckIn",
                $"{this.GetDevice().FriendlyName} checked in (counter {counter})");
            MatterHub.Current.OnCheckIn(this);
        }
        catch (Exception ex)
        {
            Logger.Error("ConnectedDevice", "CheckIn", "Failed to handle check-in: " + ex.Message);
        }
    }

    /// <summary>
    ///     Processes subscription report frames in the same order they were received.
    /// </summary>
    internal void ProcessReportFrames(List<MessageFrame> frames)
    {
        // Reports from all frames are collected first; then events are dispatched before
        // attributes, each in one batch. This method always dispatches attributes as subscription
        // reports, so the PartsList hook in DispatchAttributes is never triggered from here.
        var attributes = new List<AttributeDataIb>();
        var events = new List<EventDataIb>();
        foreach (var messageFrame in frames)
        {
            var tlvStructure = messageFrame.Payload.PayloadStructure;
            if (tlvStructure == null)
            {
                Logger.Debug("Device", "Device", "Report: NO TLV structure");
                continue;
            }

            // Tag 1 holds attribute reports and tag 2 holds event reports; a frame may carry
            // either, both or neither.
            if (tlvStructure.TryGetTlvElement(1uL, out var attributeReportsElement) &&
                attributeReportsElement is ATlvContainer attributeReports)
            {
                attributes.AddRange(ParseAttributeReports(attributeReports));
            }

            if (!tlvStructure.TryGetTlvElement(2uL, out var eventReportsElement) ||
                !(eventReportsElement is ATlvContainer eventReports))
            {
                continue;
            }

            events.AddRange(ParseEventReports(eventReports));
        }

        DispatchEvents(events);
        DispatchAttributes(attributes, true);
    }

    /// <summary>
    ///     Parses event data information blocks from a TLV EventReports container.
    /// </summary>
    private List<EventDataIb> ParseEventReports(ATlvContainer eventReports)
    {
        List<EventDataIb> result = [];
        foreach (var child in eventReports.Children)
        {
            try
            {
                // The first child that is not a container ends parsing and returns what has been
                // collected so far; later children are not examined.
                if (child is not ATlvContainer eventReport)
                {
                    return result;
                }

                // Event status entries carry no event data.
                if (eventReport.TryGetTlvElement(0uL, out _))
                {
                    continue;
                }

                // Entries without event data at tag 1 are skipped as well.
                if (!eventReport.TryGetTlvElement(1uL, out var eventDataElement))
                {
                    continue;
                }

                // If the data element is not a container, the cast gives null and the next access
                // throws; the catch logs this and moves on to the next child.
                var eventData = eventDataElement as ATlvContainer;
                EventPathIB eventPath = null;
                if (eventData.TryGetTlvElement(0uL, out var pathElement))
                {
                    var path = pathElement as ATlvContainer;
                    // Path fields are tag 1 endpoint, 2 cluster, 3 event ID and 4 urgent flag, and
                    // absent fields default to 0 or false. The event ID goes through a 16-bit
                    // conversion before being widened to uint.
                    var endpoint = path.TryGetTlvElement(1uL, out var endpointElement)
                        ? TlvConverter.ConvertToUshort(endpointElement)
                        : (ushort)0;
                    var cluster = (Cluster)(path.TryGetTlvElement(2uL, out var clusterElement)
                        ? TlvConverter.ConvertToUshort(clusterElement)
                        : 0);
                    var eventId = (uint)(path.TryGetTlvElement(3uL, out var eventIdElement)
                        ? TlvConverter.ConvertToUshort(eventIdElement)
                        : 0);
                    var isUrgent = path.TryGetTlvElement(4uL, out var urgentElement) &&
                                   TlvConverter.ConvertToBool(urgentElement);
                    eventPath = new EventPathIB(endpoint, cluster, eventId, isUrgent);
                }

                // The event number at tag 1 defaults to 0 and the priority at tag 2 defaults to
                // DEBUG. The payload at tag 7 is null when it is missing or is not a container.
                var eventNumber = 0uL;
                if (eventData.TryGetTlvElement(1uL, out var eventNumberElement))
                {
                    eventNumber = TlvConverter.ConvertToUlong(eventNumberElement);
                }

                var eventPriority = EventPriority.DEBUG;
                if (eventData.TryGetTlvElement(2uL, out var priorityElement))
                {
                    eventPriority = (EventPriority)TlvConverter.ConvertToUshort(priorityElement);
                }

                ATlvContainer data = null;
                if (eventData.TryGetTlvElement(7uL, out var dataElement))
                {
                    data = dataElement as ATlvContainer;
                }

                var item = new EventDataIb(eventPath, eventNumber, eventPriority, data);
                result.Add(item);
            }
            catch (Exception ex)
            {
                Logger.Error("ConnectedDevice", "ConnectedDevice",
                    $"Error extracting event data: {ex}");
            }
        }

        return result;
    }

    /// <summary>
    ///     Parses attribute data information blocks from a TLV AttributeReports container.
    /// </summary>
    private List<AttributeDataIb> ParseAttributeReports(ATlvContainer attributeReports)
    {
        List<AttributeDataIb> result = [];
        foreach (var child in attributeReports.Children)
        {
            try
            {
                // Children that are not containers, or that have no attribute data at tag 1, are
                // skipped without a log entry.
                if (child is ATlvContainer attributeReport && attributeReport.TryGetTlvElement(1uL, out var attributeDataElement))
                {
                    var attributeData = attributeDataElement as ATlvContainer;
                    var endpoint = (ushort)0;
                    var cluster = Cluster.Unknown;
                    ushort attribute = 0;
                    ATlvElement data = null;
                    // Path fields are tag 2 endpoint, 3 cluster and 4 attribute, each defaulting
                    // to 0. A missing path leaves the cluster as Unknown, while a path without a
                    // cluster tag gives (Cluster)0.
                    if (attributeData.TryGetTlvElement(1uL, out var pathElement))
                    {
                        var path = pathElement as ATlvContainer;
                        endpoint = path.TryGetTlvElement(2uL, out var endpointElement)
                            ? TlvConverter.ConvertToUshort(endpointElement)
                            : (ushort)0;
                        var clusterId = path.TryGetTlvElement(3uL, out var clusterElement)
                            ? TlvConverter.ConvertToUshort(clusterElement)
                            : 0;
                        cluster = (Cluster)clusterId;
                        attribute = path.TryGetTlvElement(4uL, out var attributeElement)
                            ? TlvConverter.ConvertToUshort(attributeElement)
                            : (ushort)0;
                    }

                    // The value at tag 2 is kept as any TLV element, not only as a container.
                    if (attributeData.TryGetTlvElement(2uL, out var dataElement))
                    {
                        data = dataElement;
                    }

                    var item = new AttributeDataIb(endpoint, cluster, attribute, data);
                    result.Add(item);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ConnectedDevice", "ConnectedDevice",
                    "Error extracting attribute data: " + ex.Message);
            }
        }

        return result;
    }

    /// <summary>
    ///     Parses each attribute into its Cluster interface.
    /// </summary>
    private void DispatchAttributes(List<AttributeDataIb> attributes, bool isSubscriptionReport)
    {
        foreach (var attributeData in attributes)
        {
            try
            {
                // The PartsList hook fires only for a non-subscription report of the endpoint 0
                // Descriptor PartsList, and normal dispatch still follows it.
                if (!isSubscriptionReport && attributeData.Endpoint == 0 && attributeData.Cluster == Cluster.Descriptor &&
                    attributeData.Attribute == (ushort)DescriptorAttributes.PartsList)
                {
                    MatterHub.Current?.OnPartsListChanged(GetDevice().NodeId);
                }

                // Attributes for endpoints that have an interface go to it. Otherwise only
                // bridged-device basic information is forwarded through the static publisher, and
                // anything else is dropped. Each attribute has its own try block, so one failure
                // does not stop the rest.
                if (GetEndpoints().TryGetValue(attributeData.Endpoint, out var endpointInterface))
                {
                    endpointInterface.ProcessData(attributeData.Cluster, attributeData.Attribute, attributeData.Data);
                    continue;
                }

                if (attributeData.Cluster == Cluster.BridgedDeviceBasicInformation)
                {
                    ClusterSubscription.PublishAttribute(GetDevice().NodeId, attributeData.Endpoint, attributeData.Cluster, attributeData.Attribute,
                        attributeData.Data);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ConnectedDevice", "ConnectedDevice",
                    $"Error dispatching Attribute: {attributeData.Cluster}.{attributeData.Attribute} ep={attributeData.Endpoint}: {ex}");
            }
        }
    }

    /// <summary>
    ///     Dispatches events to the correct endpoint and fires OnEvent.
    /// </summary>
    private void DispatchEvents(List<EventDataIb> events)
    {
        // Sorting by event number makes the high-water mark rise in order within a batch. The
        // first batch only sets the baseline: events 5 and 7 set it to 7 and deliver nothing, and
        // a later batch of 6, 8 and 9 skips 6 and delivers 8 and 9. An empty first batch sets the
        // baseline at 0.
        foreach (var eventData in events.OrderBy(e => e.EventNumber))
        {
            if (!_eventBaselineEstablished)
            {
                if (eventData.EventNumber > _lastEventNumber)
                {
                    _lastEventNumber = eventData.EventNumber;
                }

                continue;
            }

            // An event for an endpoint with no interface still advances the mark, so it is not
            // delivered later either.
            if (eventData.EventNumber > _lastEventNumber)
            {
                _lastEventNumber = eventData.EventNumber;
                if (GetEndpoints().TryGetValue(eventData.Path.Endpoint, out var endpointInterface))
                {
                    endpointInterface.ProcessEvent(eventData.Path.Cluster, eventData.Path.Event, eventData.Data);
                }
            }
        }

        _eventBaselineEstablished = true;
    }

    /// <summary>
    ///     Records event numbers delivered by this live report frame.
    /// </summary>
    private void RecordEventNumbers(List<EventDataIb> list)
    {
        // Raises the mark and sets the baseline without delivering anything; a null or empty list
        // leaves both unchanged.
        if (list == null || list.Count == 0)
        {
            return;
        }

        foreach (var eventData in list)
        {
            if (eventData.EventNumber > _lastEventNumber)
            {
                _lastEventNumber = eventData.EventNumber;
            }
        }

        _eventBaselineEstablished = true;
    }

    /// <summary>
    ///     Logs an exchange timeout reported by the exchange manager.
    /// </summary>
    private void OnExchangeTimeout()
    {
        Logger.Warning("ConnectedDevice", "ConnectedDevice", "Exchange timed out.");
    }

    /// <summary>
    ///     Invokes a Matter command on the device, reconnecting once if there is no response.
    /// </summary>
    internal async Task<MessageFrame> InvokeAsync(ushort endpoint, Cluster cluster, byte command,
        TlvStructure fields, bool timed)
    {
        // A null result from the first attempt leads to a single reconnect through the hub. The
        // second attempt's result is returned as it is, and a missing hub or a failed reconnect
        // gives null.
        var messageFrame = await InvokeLockedAsync(endpoint, cluster, command, fields, timed);
        if (messageFrame != null)
        {
            return messageFrame;
        }

        var hub = MatterHub.Current;
        if (hub == null || !await hub.TryReconnectAsync(this, true))
        {
            return null;
        }

        return await InvokeLockedAsync(endpoint, cluster, command, fields, timed);
    }

    /// <summary>
    /// Invokes a Matter command and returns the decoded response result.
    /// </summary>
    internal async Task<MatterInvokeResult> InvokeCommandAsync(ushort endpoint, Cluster cluster, byte command,
        TlvStructure fields, bool timed)
    {
        // The licence is checked before any send, so an unlicensed device returns Unlicenced
        // rather than a null frame that would be reported as NoResponse.
        if (!IsLicenced)
        {
            return MatterInvokeResult.Fail(MatterInvokeStatus.Unlicenced,
                "Matter device licence is not authorized.");
        }

        var messageFrame = await InvokeAsync(endpoint, cluster, command, fields, timed);
        return ParseInvokeResponse(messageFrame, cluster, command);
    }

    /// <summary>
    ///     Invokes a Matter command on the device without reconnecting and decodes the response.
    /// </summary>
    internal async Task<MatterInvokeResult> InvokeCommandDirectAsync(ushort endpoint, Cluster cluster,
        byte command, TlvStructure fields, bool timed)
    {
        // Takes the send lock like InvokeLockedAsync but checks no licence and never triggers a
        // reconnect, so a missing response comes straight back as NoResponse.
        await _sendLock.WaitAsync();
        MessageFrame messageFrame;
        try
        {
            messageFrame = await SendInvokeRequestAsync(endpoint, cluster, command, fields, timed);
        }
        finally
        {
            _sendLock.Release();
        }

        return ParseInvokeResponse(messageFrame, cluster, command);
    }

    private MatterInvokeResult ParseInvokeResponse(MessageFrame messageFrame, Cluster cluster, byte command)
    {
        if (messageFrame == null)
        {
            return MatterInvokeResult.Fail(MatterInvokeStatus.NoResponse,
                GetDevice().FriendlyName + " did not respond.");
        }

        try
        {
            var invokeRequestResponse = new InvokeRequestResponse(messageFrame, EncryptionKeys.R2iKey, true, true,
                this.GetDevice()
                    .NodeId);
            // A response that carries command fields is reported as Success with those fields.
            // Otherwise the response value is read as a StatusCode and an optional
            // cluster-specific status is attached; parsing errors become Failed instead of
            // throwing.
            if (invokeRequestResponse.TryGetCommandFields(out ATlvContainer responseFields))
            {
                return MatterInvokeResult.Ok(StatusCode.Success, messageFrame, responseFields);
            }

            var result = MatterInvokeResult.Ok(
                (StatusCode)(int)TlvConverter.ConvertToUshort(invokeRequestResponse.GetResponseValue()), messageFrame,
                null);
            if (invokeRequestResponse.TryGetClusterStatus(out byte clusterStatus))
            {
                result.ClusterStatus = clusterStatus;
            }

            return result;
        }
        catch (Exception ex)
        {
            Logger.Error("ConnectedDevice", "ConnectedDevice",
                $"Error parsing Invoke response for {command}/0x{cluster:X4}: {ex.Message}");
            return MatterInvokeResult.Fail(MatterInvokeStatus.Failed, "Matter invoke response could not be parsed.");
        }
    }

    private async Task<MessageFrame> InvokeLockedAsync(ushort endpoint, Cluster cluster, byte command,
        TlvStructure fields, bool timed)
    {
        // When unlicensed, returns null without taking the lock, which callers see the same as no
        // response.
        if (!IsLicenced)
        {
            Logger.Error("ConnectedDevice", "ConnectedDevice", "Device not licenced, cannot invoke command.");
            return null;
        }

        // Release sits in finally, so a throwing send cannot leave the semaphore at zero and block
        // every later invoke.
        await _sendLock.WaitAsync();
        try
        {
            return await SendInvokeRequestAsync(endpoint, cluster, command, fields, timed);
        }
        finally
        {
            _sendLock.Release();
        }
    }

    /// <summary>
    ///     Sends a timed request prefix on the given exchange and checks the response status.
    /// </summary>
    private async Task<uint?> SendTimedRequestAsync(Exchange exchange, Cluster cluster, ushort timeout)
    {
        // Sends the timed request on the caller's exchange; a missing response or a failure status
        // gives null.
        var request = MessageBuilder.BuildTimedMessageRequest(this, exchange, cluster, timeout, this.GetDevice()
            .NodeId);
        var messageFrame = await exchange.SendRequestAsync(request);
        if (messageFrame == null)
        {
            Logger.Warning("ConnectedDevice", "ConnectedDevice", "No timed request response from " +
                                                                     this.GetDevice()
                                                                         .FriendlyName + ".");
            return null;
        }

        if (IsStatusFailure(messageFrame, out var status))
        {
            Logger.Warning("ConnectedDevice", "ConnectedDevice",
                $"Timed request rejected by {this.GetDevice().FriendlyName}: status={status}");
            return null;
        }

        // On success, returns the response's message counter read from its first four bytes with
        // BitConverter.
        return BitConverter.ToUInt32(messageFrame.MessageCounter, 0);
    }

    /// <summary>
    ///     Checks if a response MessageFrame is a status response with non-success status.
    /// </summary>
    private bool IsStatusFailure(MessageFrame messageFrame, out ulong status)
    {
        status = 0uL;
        try
        {
            // Constructed only for its parsing and then discarded. If it or the status read
            // throws, the frame is logged at debug level and reported as not a failure.
            new InvokeRequestResponse(messageFrame, EncryptionKeys.R2iKey, true, true, this.GetDevice()
                .NodeId);
            // A nonzero unsigned value at payload tag 0 is a failure, and that value is passed
            // out; zero or any other element type means not a failure.
            if (messageFrame.Payload.PayloadStructure?.GetTlvElement(0) is TlvUnsignedInteger tlvSafe &&
                tlvSafe.Value != 0L)
            {
                status = tlvSafe.Value;
                return true;
            }
        }
        catch (Exception ex)
        {
            Logger.Debug("ConnectedDevice", "ConnectedDevice",
                "Failed to parse as status: " + FriendlyName + " - " + ex.Message);
        }

        return false;
    }

    /// <summary>
    ///     Writes an attribute on the device.
    /// </summary>
    internal async Task<MatterWriteResult> WriteAttributeAsync(ushort endpoint, Cluster cluster, uint attribute,
        ATlvElement value, bool timed)
    {
        if (!IsLicenced)
        {
            return MatterWriteResult.Fail(MatterInvokeStatus.Unlicenced, "Matter device licence is not authorized.");
        }

        var attributeWrite = new AttributeWrite(endpoint, (uint)(int)cluster, attribute, value, false);
        // Same retry shape as InvokeAsync: one reconnect and one resend when the first attempt
        // returns no frame.
        var messageFrame = await SendWriteRequestAsync(attributeWrite, cluster, timed);
        if (messageFrame == null)
        {
            var hub = MatterHub.Current;
            if (hub != null && await hub.TryReconnectAsync(this, true))
            {
                messageFrame = await SendWriteRequestAsync(attributeWrite, cluster, timed);
            }
        }

        if (messageFrame == null)
        {
            return MatterWriteResult.Fail(MatterInvokeStatus.NoResponse,
                GetDevice().FriendlyName + " did not respond.");
        }

        try
        {
            var writeResponse = new WriteResponseMessage(messageFrame, EncryptionKeys.R2iKey, this.GetDevice().NodeId);
            // Only the status for the exact written path counts; a response without it is reported
            // as malformed.
            var status = writeResponse.Statuses.FirstOrDefault(s => s.EndpointId == endpoint &&
                                                                    s.ClusterId == (uint)(int)cluster &&
                                                                    s.AttributeId == attribute);
            if (status == null)
            {
                return MatterWriteResult.Fail(MatterInvokeStatus.Failed, "Matter write response malformed.");
            }

            // The status and cluster status are passed through unchanged, so a rejection by the
            // device is still an Ok result that carries a non-success code.
            return MatterWriteResult.Ok((StatusCode)(int)status.Status, status.ClusterStatus);
        }
        catch (Exception ex)
        {
            Logger.Error("ConnectedDevice", "PASE",
                $"Failed to parse status response (Attr {attribute} Cl 0x{cluster:X4}): {ex.Message}");
            return MatterWriteResult.Fail(MatterInvokeStatus.Failed, "Matter write response could not be parsed.");
        }
    }

    /// <summary>
    ///     Reads an unsigned integer attribute.
    ///     Returns its value, or null on failure.
    /// </summary>
    internal async Task<ulong?> ReadUnsignedAttributeAsync(ushort endpoint, Cluster cluster, uint attribute)
    {
        var report = await ReadAttributeAsync(endpoint, cluster, attribute);
        // Returns null for no report, for a status report, or for a value that is not an unsigned
        // integer.
        if (report is { IsStatus: false } &&
            report.Value is TlvUnsignedInteger tlvSafe)
        {
            return tlvSafe.Value;
        }

        return null;
    }

    /// <summary>
    ///     Reads the CurrentFabricIndex attribute from the Operational Credentials cluster (endpoint 0).
    ///     Returns the value as byte, or <see langword="null"/> on failure.
    /// </summary>
    private async Task<byte?> ReadCurrentFabricIndexAsync()
    {
        var report = await ReadAttributeAsync(0, Cluster.OperationalCredentials, (uint)OperationalCredentialsClusterAttribute.CurrentFabricIndex);
        if (report is { IsStatus: false } &&
            report.Value is TlvUnsignedInteger tlvSafe)
        {
            // The cast to byte keeps only the low eight bits.
            return (byte)tlvSafe.Value;
        }

        return null;
    }

    /// <summary>
    ///     Sends RemoveFabric for the current fabric index to the Operational Credentials cluster.
    ///     Returns true only if the device reports success.
    /// </summary>
    internal async Task<bool> RemoveFabricAsync()
    {
        try
        {
            // Returns false when the fabric index cannot be read.
            if (await ReadCurrentFabricIndexAsync() is not { } fabricIndex)
            {
                return false;
            }

            // The command fields are one structure with a single field at tag 0 that holds the
            // fabric index; it is sent through the direct path, so there is no reconnect or retry.
            var tlvStructure = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1uL))
            {
                Children =
                {
                    new TlvUnsignedInteger(fabricIndex, new TlvTag(TagControl.ContextSpecific, 0uL))
                }
            };
            var matterInvokeResult =
                await InvokeCommandDirectAsync(0, Cluster.OperationalCredentials, (byte)OperationalCredentialsClusterCommand.RemoveFabric, tlvStructure, false);
            // True only when the response has command fields and tag 0 among them is an unsigned
            // zero; a plain status response, even Success, gives false.
            return matterInvokeResult.ResponseFields?.GetTlvElement(0uL) is TlvUnsignedInteger tlvSafe &&
                   tlvSafe.Value == 0L;
        }
        catch (Exception ex)
        {
            Logger.Warning("ConnectedDevice", "ConnectedDevice",
                "RemoveFabric failed for " + FriendlyName + ": " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// A null licence counts as unlicensed.
    /// </summary>
    public bool IsLicenced => _licence != null && _licence.IsLicenced;

    /// <summary>Detaches the exchange timeout handler and releases the licence.</summary>
    public void Dispose()
    {
        // Second and later calls return immediately. This method releases only the exchange
        // timeout handler and the licence.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        if (GetExchangeManager() != null)
        {
            GetExchangeManager().OnExchangeTimeout -= OnExchangeTimeout;
        }

        _licence?.Dispose();
    }

    /// <summary>
    /// Adapts the connection's event signature to OnDataReceived.
    /// </summary>
    private void OnConnectionDataReceived(object sender, DataReceivedEventArgs args)
    {
        OnDataReceived(args.Data);
    }

    /// <summary>
    ///     Opens a commissioning window on the Administrator Commissioning cluster.
    /// </summary>
    internal Task<MatterInvokeResult> OpenCommissioningWindowAsync(ushort timeout, byte[] verifier,
        ushort discriminator, uint iterations, byte[] salt)
    {
        // Fields at tags 0 to 4 carry timeout, verifier, discriminator, iterations and salt. The
        // command goes out as a timed invoke through the direct path, so there is no licence check
        // or reconnect.
        var request = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1uL))
        {
            Children =
            {
                new TlvUnsignedInteger(timeout, new TlvTag(TagControl.ContextSpecific, 0uL)),
                new TlvOctetString(verifier, new TlvTag(TagControl.ContextSpecific, 1uL)),
                new TlvUnsignedInteger(discriminator, new TlvTag(TagControl.ContextSpecific, 2uL)),
                new TlvUnsignedInteger(iterations, new TlvTag(TagControl.ContextSpecific, 3uL)),
                new TlvOctetString(salt, new TlvTag(TagControl.ContextSpecific, 4uL))
            }
        };
        return InvokeCommandDirectAsync(0, Cluster.AdministratorCommissioning, (byte)AdministratorCommissioningClusterCommand.OpenCommissioningWindow, request, true);
    }

    /// <summary>
    ///     Revokes an open commissioning window on the Administrator Commissioning cluster.
    /// </summary>
    internal Task<MatterInvokeResult> RevokeCommissioningAsync()
    {
        // Carries no command fields and is also sent timed through the direct path.
        return InvokeCommandDirectAsync(0, Cluster.AdministratorCommissioning, (byte)AdministratorCommissioningClusterCommand.RevokeCommissioning, null, true);
    }
}
