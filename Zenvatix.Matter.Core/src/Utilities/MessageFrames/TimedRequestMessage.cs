/*
 * Builds the timed request that opens a timed interaction. The request is a TLV structure with a
 * fixed timeout and revision, placed behind a payload header with the TimedRequest opcode. It is
 * encrypted with the i2r key and the counter, session and node ids copied from the packet header.
 * GetMessageBytes prepends the plain packet header, and GetFullBytes assembles the same TLV
 * without encryption.
 */
using Zenvatix.Matter.Core.Connection.Protocol;
using Zenvatix.Matter.Core.Utilities.Cryptography;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using System.Linq;

namespace Zenvatix.Matter.Core.Utilities.MessageFrames
{
    /// <summary>
    /// Timed Request Message
    /// </summary>
    public class TimedRequestMessage
    {

        private readonly PacketHeader _packetHeader;
        private readonly byte[] _i2rKey;
        private readonly uint _messageCounter;
        private readonly ushort _sessionId;
        private readonly ushort _exchangeId;
        private readonly ulong _destinationNode;
        private readonly ulong _sourceNode;
        private readonly ExchangeFlags _exchangeFlags;

        public TimedRequestMessage(PacketHeader header, byte[] i2rKey, ushort exchangeId, ExchangeFlags ack = ExchangeFlags.None)
        {
            _packetHeader = header;
            _i2rKey = i2rKey;
            // Copied from the header so encryption uses the same values the sent header carries.
            _messageCounter = header.MessageCounter;
            _sessionId = header.SessionId;
            _exchangeId = exchangeId;
            _destinationNode = header.DestNodeId;
            _sourceNode = header.SourceNodeId;
            _exchangeFlags = ack;
        }

        public byte[] GetMessageBytes()
        {
            return GetHeaderBytes().Concat(GetEncryptedPayloadBytes()).ToArray();
        }

        public byte[] GetTlvBytes()
        {
            TlvStructure request = new TlvStructure()
            {
                Children = {
                    //TimeOut
                    new TlvUnsignedInteger(10000, new TlvTag(TagControl.ContextSpecific, 0)),
                    // InteractionModelRevision
                    new TlvUnsignedInteger(12, new TlvTag(TagControl.ContextSpecific, 255))
                }
            };
            return TlvSerialiser.Serialise(request);
        }
        public byte[] GetEncryptedPayloadBytes()
        {
            ExchangeFlags ackFlag = ExchangeFlags.I | _exchangeFlags;

            PayloadHeader payloadHeader = new PayloadHeader(ackFlag, OpCodes.TimedRequest,
                _exchangeId, 1, 0, null);
            byte[] payloadHeaderBytes = payloadHeader.ToBytes();

            byte[] payloadBytes = payloadHeaderBytes.Concat(GetTlvBytes()).ToArray();

            byte[] encPayloadBytes = Encryption.EncryptPayload(payloadBytes, _i2rKey, _messageCounter, _sessionId, _destinationNode, _sourceNode, SecurityFlags.P);
            return encPayloadBytes;
        }

        /// <summary>
        /// Returns packet header, payload header and TLV with no encryption; this payload header
        /// carries the InvokeRequestMessage opcode rather than TimedRequest.
        /// </summary>
        public byte[] GetFullBytes()
        {
            ExchangeFlags ackFlag = ExchangeFlags.I | _exchangeFlags;

            PayloadHeader payloadHeader = new PayloadHeader(ackFlag, OpCodes.InvokeRequestMessage,
                _exchangeId, 1, 0, null);
            byte[] payloadHeaderBytes = payloadHeader.ToBytes();

            byte[] payloadBytes = payloadHeaderBytes.Concat(GetTlvBytes()).ToArray();


            return GetHeaderBytes().Concat(payloadBytes).ToArray();
        }

        private byte[] GetHeaderBytes()
        {
            return _packetHeader.ToBytes();
        }
    }
}
