/*
 * Builds an encrypted write request for one or more attribute writes, optionally marked as timed.
 * GetTlvBytes turns each AttributeWrite into a path-and-value pair and always asks for a response.
 * GetEncryptedPayloadBytes puts a payload header in front and encrypts with the i2r key and the
 * packet header's counter, session and node ids. GetMessageBytes prepends the plain packet header.
 */
using Zenvatix.Matter.Core.Connection.Protocol;
using Zenvatix.Matter.Core.Utilities.Cryptography;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using System.Collections.Generic;
using System.Linq;

namespace Zenvatix.Matter.Core.Utilities.MessageFrames
{
    /// <summary>
    /// Write Request Message.
    /// Wire format: WriteRequests is an array (tag 2), each element an anonymous
    /// structure whose elements are a list-tagged AttributePathIB (tag 1) followed
    /// by the attribute value element (itself tagged, tag 2).
    /// </summary>
    public class WriteRequestMessage
    {
        private readonly PacketHeader _packetHeader;
        private readonly byte[] _i2rKey;
        private readonly ushort _exchangeId;
        private readonly IReadOnlyList<AttributeWrite> _writes;
        /// <summary>
        /// Written as the TimedRequest flag (tag 1).
        /// </summary>
        private readonly bool _timed;
        private readonly ExchangeFlags _ack;
        /// <summary>
        /// Passed to the payload header together with the ack flags, so an acknowledgement of an
        /// earlier message travels with this request.
        /// </summary>
        private readonly uint _ackedMessageCounter;

        public WriteRequestMessage(PacketHeader header, byte[] i2rKey, ushort exchangeId,
            IReadOnlyList<AttributeWrite> writes, bool timed = false,
            ExchangeFlags ack = ExchangeFlags.None, uint ackedMessageCounter = 0)
        {
            _packetHeader = header;
            _i2rKey = i2rKey;
            _exchangeId = exchangeId;
            _writes = writes;
            _timed = timed;
            _ack = ack;
            _ackedMessageCounter = ackedMessageCounter;
        }

        public byte[] GetMessageBytes()
        {
            return _packetHeader.ToBytes().Concat(GetEncryptedPayloadBytes()).ToArray();
        }

        public byte[] GetTlvBytes()
        {
            TlvArray writeRequests = new TlvArray(Tag(2));
            // Writes are encoded in list order; an empty list gives an empty array, and a null
            // list throws when enumerated.
            foreach (AttributeWrite write in _writes)
            {
                TlvList attributePath = new TlvList(Tag(1)) // list-tagged AttributePathIB
                {
                    Children =
                    {
                        new TlvUnsignedInteger(write.EndpointId, Tag(2)),
                        new TlvUnsignedInteger(write.ClusterId, Tag(3)),
                        new TlvUnsignedInteger(write.AttributeId, Tag(4))
                    }
                };
                // An appending write adds a null ListIndex (tag 5) after the three path ids.
                if (write.IsListAppend)
                {
                    // ListIndex: null = append to the list.
                    attributePath.Add(new TlvNull(Tag(5)));
                }

                // This sets the tag on the caller's own value element, so after this call the
                // AttributeWrite's value stays tagged 2 wherever else it is used.
                write.Value.Tag = Tag(2);
                writeRequests.Add(new TlvStructure()
                {
                    Children = { attributePath, write.Value }
                });
            }

            TlvStructure message = new TlvStructure()
            {
                Children =
                {
                    new TlvBoolean(false, Tag(0)),     // SuppressResponse=false: always ask for a response
                    new TlvBoolean(_timed, Tag(1)),    // TimedRequest
                    writeRequests,
                    new TlvUnsignedInteger(12, Tag(255)) // InteractionModelRevision
                }
            };
            return TlvSerialiser.Serialise(message);
        }

        private byte[] GetEncryptedPayloadBytes()
        {
            PayloadHeader payloadHeader = new PayloadHeader(
                ExchangeFlags.I | ExchangeFlags.R | _ack, OpCodes.WriteRequestMessage,
                _exchangeId, 1, _ackedMessageCounter, null);
            byte[] payloadBytes = payloadHeader.ToBytes().Concat(GetTlvBytes()).ToArray();
            return Encryption.EncryptPayload(payloadBytes, _i2rKey, _packetHeader.MessageCounter,
                _packetHeader.SessionId, _packetHeader.DestNodeId, _packetHeader.SourceNodeId, SecurityFlags.P);
        }

        /// <summary>
        /// Shorthand for a context-specific tag with the given number.
        /// </summary>
        private static TlvTag Tag(ulong id) => new TlvTag(TagControl.ContextSpecific, id);
    }
}
