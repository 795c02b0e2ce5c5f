/*
 * Builds an encrypted subscribe request. The caller's endpoint-to-cluster map becomes one
 * attribute path and one event path per cluster, and extra attribute paths are appended after
 * them. The whole request is wrapped in a TLV structure with a fixed interval floor, event filter
 * and revision. GetEncryptedPayloadBytes prefixes the TLV with a payload header and encrypts it
 * with the i2r key, using the counter, session and node ids taken from the packet header.
 * GetMessageBytes puts that plain packet header in front, so header and ciphertext are always
 * built from the same values.
 */
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;
using System.Linq;
using System.Collections.Generic;
using Zenvatix.Matter.Core.Connection.Protocol;
using Zenvatix.Matter.Core.Utilities.Cryptography;

namespace Zenvatix.Matter.Core.Utilities.MessageFrames
{
    /// <summary>
    /// Subscribe Request Message
    /// </summary>
    public class SubscribeRequestMessage
    {
        private const string MOD = "Matter/SubscribeRequestMessage";
        private const bool IS_URGENT = true;
        private const ushort MIN_INTERVAL_FLOOR = 1;
        /// <summary>
        /// Default reporting-interval ceiling, in seconds as the interaction model counts
        /// intervals; the floor is always MIN_INTERVAL_FLOOR.
        /// </summary>
        public const ushort DEFAULT_MAX_INTERVAL = 300;

        private readonly PacketHeader _packetHeader;
        private readonly byte[] _i2rKey;
        private readonly uint _messageCounter;
        private readonly ushort _sessionId;
        private readonly ushort _exchangeId;
        private readonly ulong _destinationNode;
        private readonly ulong _sourceNode;
        private readonly ExchangeFlags _exchangeFlags;
        /// <summary>
        /// Endpoint id mapped to the clusters to subscribe on it; paths are emitted in the
        /// dictionary's enumeration order.
        /// </summary>
        private readonly Dictionary<ushort, Cluster[]> _endpoints;
        private readonly ushort _maxIntervalCeiling;
        private readonly IReadOnlyList<SubscriptionAttributePath> _extraAttributePaths;

        /// <param name="extraAttributePaths">Additional (endpoint, cluster, attribute) read paths appended to the
        /// base message. Paths with <see cref="SubscriptionAttributePath.EndpointId"/> = null will be subscribed
        /// across all endpoints (use when the caller has not yet discovered which endpoints exist).</param>
        public SubscribeRequestMessage(PacketHeader header, byte[] i2rKey, ushort exchangeId, Dictionary<ushort, Cluster[]> endpoints,
            ExchangeFlags ack = ExchangeFlags.None, ushort maxIntervalCeiling = DEFAULT_MAX_INTERVAL,
            IReadOnlyList<SubscriptionAttributePath> extraAttributePaths = null)
        {
            _extraAttributePaths = extraAttributePaths ?? new SubscriptionAttributePath[0];
            _packetHeader = header;
            _i2rKey = i2rKey;
            // Counter, session and node ids come from the header so the values handed to
            // encryption match the header bytes sent in front of the ciphertext.
            _messageCounter = header.MessageCounter;
            _sessionId = header.SessionId;
            _exchangeId = exchangeId;
            _destinationNode = header.DestNodeId;
            _sourceNode = header.SourceNodeId;
            _exchangeFlags = ack;
            _endpoints = endpoints;
            _maxIntervalCeiling = maxIntervalCeiling;
        }

        public byte[] GetMessageBytes()
        {
            return GetHeaderBytes().Concat(GetEncryptedPayloadBytes()).ToArray();
        }
        
         public byte[] GetTlvBytes()
         {
            TlvArray attributePaths = new TlvArray(new TlvTag(TagControl.ContextSpecific, 3));
            TlvArray eventPaths = new TlvArray(new TlvTag(TagControl.ContextSpecific, 4));

            foreach (KeyValuePair<ushort, Cluster[]> entry in _endpoints)
            {
                ushort endpoint = entry.Key;
                foreach (Cluster cluster in entry.Value)
                {
                    Logger.Debug(MOD, nameof(GetTlvBytes), $"Adding {endpoint}, {cluster} to subscribe message");
                    // No attribute tag (4) is written, so this path covers every attribute of the
                    // cluster on that endpoint.
                    attributePaths.Add(new TlvList()
                    {
                        Children =
                        {
                            new TlvUnsignedInteger(endpoint, new TlvTag(TagControl.ContextSpecific, 2)),
                            new TlvUnsignedInteger((ushort)cluster, new TlvTag(TagControl.ContextSpecific, 3))
                        }
                    });
                    
                    // The event path carries only the endpoint (tag 1) and an urgent flag (tag 4),
                    // so it is the same for every cluster of one endpoint: an endpoint with three
                    // clusters adds this path three times.
                    eventPaths.Add(new TlvList()
                    {
                        Children =
                        {
                            new TlvUnsignedInteger(endpoint, new TlvTag(TagControl.ContextSpecific, 1)),
                            new TlvBoolean(true, new TlvTag(TagControl.ContextSpecific, 4))
                        }
                    });
                }
            }

            // Append the optional extra attribute paths supplied by the caller.
            foreach (SubscriptionAttributePath extra in _extraAttributePaths)
            {
                TlvList path = new TlvList();
                // A null attribute id likewise omits tag 4, so the path covers every attribute of
                // the cluster; ClusterId is always written.
                if (extra.EndpointId.HasValue)
                {
                    path.Add(new TlvUnsignedInteger(extra.EndpointId.Value, new TlvTag(TagControl.ContextSpecific, 2)));
                }
                path.Add(new TlvUnsignedInteger(extra.ClusterId, new TlvTag(TagControl.ContextSpecific, 3)));
                if (extra.AttributeId.HasValue)
                {
                    path.Add(new TlvUnsignedInteger(extra.AttributeId.Value, new TlvTag(TagControl.ContextSpecific, 4)));
                }
                attributePaths.Add(path);
            }

            // Children go in ascending context-tag order (0 to 5, then 7 and 255);
            // KeepSubscriptions false asks the device to drop earlier subscriptions from this
            // controller.
            TlvStructure requestMessage = new TlvStructure()
             {
                 Children =
                 {
                     // KeepSubscriptions
                     new TlvBoolean(false, new TlvTag(TagControl.ContextSpecific, 0)),
                     // MinIntervalFloor
                     new TlvUnsignedInteger(MIN_INTERVAL_FLOOR, new TlvTag(TagControl.ContextSpecific, 1)),
                     // MaxIntervalCeiling (uint16)
                     new TlvUnsignedInteger(_maxIntervalCeiling, new TlvTag(TagControl.ContextSpecific, 2)),
                     // AttributeRequests: [paths], -- List of AttributePathIB.
                     attributePaths,
                     eventPaths,
                     // EventFilters
                     new TlvArray(new TlvTag(TagControl.ContextSpecific, 5))
                     {
                         Children =
                         {
                             new TlvStructure()
                             {
                                 // A single event filter whose tag 1 holds 1.
                                 Children =
                                 {
                                     new TlvUnsignedInteger(1, new TlvTag(TagControl.ContextSpecific, 1))
                                 }
                             }
                         }
                     },
                     // isFabricFiltered
                     new TlvBoolean(true, new TlvTag(TagControl.ContextSpecific, 7)),
                     // InteractionModelRevision
                     new TlvUnsignedInteger(12, new TlvTag(TagControl.ContextSpecific, 255))
                 },
            };

            return TlvSerialiser.Serialise(requestMessage);
        }
        
        public byte[] GetEncryptedPayloadBytes()
        {
            ExchangeFlags ackFlag = ExchangeFlags.I | _exchangeFlags;

            PayloadHeader payloadHeader = new PayloadHeader(ackFlag, OpCodes.SubscribeRequestMessage,
                _exchangeId, 1, 0, null);
            byte[] payloadHeaderBytes = payloadHeader.ToBytes();

            byte[] payloadBytes = payloadHeaderBytes.Concat(GetTlvBytes()).ToArray();

            // Payload header and TLV are encrypted together with the i2r key and the header's
            // counter, session and node ids; the packet header itself stays plain.
            byte[] encPayloadBytes = Encryption.EncryptPayload(payloadBytes, _i2rKey, _messageCounter, _sessionId, _destinationNode, _sourceNode, SecurityFlags.P);
            return encPayloadBytes;
        }

        private byte[] GetHeaderBytes()
        {
            return _packetHeader.ToBytes();
        }
    }

    /// <summary>
    /// Describes additional (endpoint, cluster, attribute) tuples to subscribe to along with the standard
    /// endpoint/cluster pairs.
    /// </summary>
    public class SubscriptionAttributePath
    {
        public SubscriptionAttributePath(ushort? endpointId, uint clusterId, uint? attributeId)
        {
            EndpointId = endpointId;
            ClusterId = clusterId;
            AttributeId = attributeId;
        }

        /// <summary>
        /// A null value means the path omits that tag.
        /// </summary>
        public ushort? EndpointId { get; private set; }
        public uint ClusterId { get; private set; }
        public uint? AttributeId { get; private set; }
    }
}
