/*
 * Builds an encrypted invoke request for one command. GetTlvBytes writes the InvokeRequestMessage
 * TLV with one CommandDataIB (path and the caller's command fields, tagged 1);
 * GetEncryptedPayloadBytes puts a payload header in front and encrypts with the i2r key.
 * GetMessageBytes prepends the plain packet header.
 */
using System.Linq;
using Zenvatix.Matter.Core.Connection.Protocol;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Cryptography;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Utilities.MessageFrames
{
    /// <summary>
    /// Invoke Request Message.
    /// </summary>
    public class InvokeRequestMessage
    {
        private readonly PacketHeader _packetHeader;
        private readonly byte[] _i2rKey;
        private readonly Cluster _cluster;
        private readonly byte _command;
        private readonly ushort _exchangeId;
        private readonly TlvStructure _commandFields;
        private readonly ushort _endpoint;
        private readonly bool _timed;
        /// <summary>
        /// Extra exchange flags (R, A) added to I; with A, _ackCounter is acknowledged.
        /// </summary>
        private readonly ExchangeFlags _ack;
        private readonly uint _ackCounter;

        /// <summary>
        /// Only stores its inputs: GetMessageBytes serialises and encrypts anew on each call, so
        /// repeated calls give identical bytes for the same header and counter.
        /// </summary>
        public InvokeRequestMessage(PacketHeader header, byte[] i2rKey, Cluster cluster, byte command, ushort exchangeId,
            TlvStructure commandFields, ushort endpoint, bool timed, ExchangeFlags ack, uint ackCounter)
        {
            _packetHeader = header;
            _i2rKey = i2rKey;
            _cluster = cluster;
            _command = command;
            _exchangeId = exchangeId;
            _commandFields = commandFields;
            _endpoint = endpoint;
            _timed = timed;
            _ack = ack;
            _ackCounter = ackCounter;
        }

        public byte[] GetMessageBytes()
        {
            // The packet header goes on the wire unencrypted and is followed by the ciphertext and
            // 16-byte MIC from GetEncryptedPayloadBytes.
            return _packetHeader.ToBytes().Concat(GetEncryptedPayloadBytes()).ToArray();
        }

        public byte[] GetTlvBytes()
        {
            // The CommandPathIB is a list tagged 0 holding endpoint (0), cluster id (1) and
            // command id (2); the command id is a byte, so only ids 0 to 255 fit.
            TlvList commandPath = new TlvList(Tag(0))
            {
                Children =
                {
                    new TlvUnsignedInteger(_endpoint, Tag(0)),
                    new TlvUnsignedInteger((uint)_cluster, Tag(1)),
                    new TlvUnsignedInteger(_command, Tag(2))
                }
            };
            TlvStructure message = new TlvStructure()
            {
                Children =
                {
                    new TlvBoolean(false, Tag(0)),     // SuppressResponse
                    new TlvBoolean(_timed, Tag(1)),    // TimedRequest
                    new TlvArray(Tag(2))
                    {
                        Children = { new TlvStructure() { Children = { commandPath, _commandFields ?? new TlvStructure(Tag(1)) } } }
                    },
                    new TlvUnsignedInteger(12, Tag(255)) // InteractionModelRevision
                }
            };
            return TlvSerialiser.Serialise(message);
        }

        private byte[] GetEncryptedPayloadBytes()
        {
            // Exchange flags are always I, plus R or A from _ack; _ackCounter is the counter
            // acknowledged when A is set.
            PayloadHeader payloadHeader = new PayloadHeader(ExchangeFlags.I | _ack, OpCodes.InvokeRequestMessage,
                _exchangeId, 1, _ackCounter, null);
            // The payload header and the TLV body are encrypted together as one plaintext.
            byte[] payloadBytes = payloadHeader.ToBytes().Concat(GetTlvBytes()).ToArray();
            // Encryption rebuilds the associated data and nonce from these header fields with
            // message flags 0x05 (S | DSIZ8), so _packetHeader must carry the same values for the
            // device to verify the MIC.
            return Encryption.EncryptPayload(payloadBytes, _i2rKey, _packetHeader.MessageCounter,
                _packetHeader.SessionId, _packetHeader.DestNodeId, _packetHeader.SourceNodeId, 0x05);
        }

        /// <summary>
        /// Every tag in this message is context-specific, so the ids here are the field numbers.
        /// </summary>
        private static TlvTag Tag(ulong id) => new TlvTag(TagControl.ContextSpecific, id);
    }
}
