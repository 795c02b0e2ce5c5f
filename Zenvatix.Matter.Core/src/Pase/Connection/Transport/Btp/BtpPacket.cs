/*
 * Models one BTP segment and converts it to and from wire bytes. Parse reads left to right: the
 * flags byte, then an acknowledgement byte only when that flag is set, the sequence number, the
 * two-byte total length only when Beginning is set, and the rest as payload. ToBytes writes the
 * same fields in the same order into a buffer sized by HeaderSizeFor. BtpSegmenter produces
 * instances for sending, and BtpReassembler consumes parsed ones through the flag-testing Is*
 * properties.
 */
using System;

namespace Zenvatix.Matter.Core.Pase.Connection.Transport.Btp
{
    /// <summary>
    /// A single BTP segment: a small header wrapped around payload bytes.
    /// </summary>
    /// <remarks>
    /// Wire layout, multi-byte fields little-endian:
    ///
    ///   [flags: 1][ack: 0..1][sequence: 1][totalLength: 0..2][payload: n]
    ///
    /// The acknowledgement number is omitted when no acknowledgement flag is set, and the total
    /// message length is present only on a datagram's beginning segment. This class encapsulates
    /// both decisions, so callers work with values rather than offsets.
    ///
    /// A BTP packet is never larger than one attribute MTU. Segmentation and reassembly live
    /// elsewhere; this type describes exactly one segment.
    /// </remarks>
    internal class BtpPacket
    {
        internal const int FLAGS_SIZE = 1;
        internal const int ACKNOWLEDGEMENT_SIZE = 1;
        internal const int SEQUENCE_NUMBER_SIZE = 1;
        internal const int TOTAL_LENGTH_SIZE = 2;

        /// <summary>
        /// Largest header this implementation will ever produce, used to size buffers.
        /// </summary>
        internal const int MAX_HEADER_SIZE = FLAGS_SIZE + ACKNOWLEDGEMENT_SIZE + SEQUENCE_NUMBER_SIZE + TOTAL_LENGTH_SIZE;

        /// <summary>Control flags for this segment.</summary>
        internal BtpFlags Flags { get; }

        /// <summary>Sequence number of this segment. Acks and data share one sequence space.</summary>
        internal byte SequenceNumber { get; }

        /// <summary>
        /// Sequence number being acknowledged, or null when this segment carries no ack.
        /// </summary>
        internal Byte? Acknowledgement { get; }

        /// <summary>
        /// Total length of the complete message, declared only on the beginning segment.
        /// Zero for segments that do not carry one.
        /// </summary>
        internal UInt16 TotalMessageLength { get; }

        /// <summary>Payload bytes carried by this segment. Empty for an ack-only segment.</summary>
        internal byte[] Payload { get; }

        /// <summary>
        /// Each property tests a single bit, and several can be true at once: a message that fits
        /// in one segment has both Beginning and Ending set.
        /// </summary>
        internal bool IsBeginning => (Flags & BtpFlags.Beginning) == BtpFlags.Beginning;
        internal bool IsContinuing => (Flags & BtpFlags.Continuing) == BtpFlags.Continuing;
        internal bool IsEnding => (Flags & BtpFlags.Ending) == BtpFlags.Ending;
        internal bool HasAcknowledgement => (Flags & BtpFlags.Acknowledgement) == BtpFlags.Acknowledgement;
        internal bool IsHandshake => (Flags & BtpFlags.Handshake) == BtpFlags.Handshake;

        /// <summary>
        /// True when this segment carries no payload, only an acknowledgement.
        /// </summary>
        internal bool IsStandaloneAcknowledgement => HasAcknowledgement && !IsBeginning && !IsContinuing && !IsEnding;

        /// <summary>
        /// Values are stored as given, without cross-checking flags against fields; a null payload
        /// becomes an empty array, so Payload is never null.
        /// </summary>
        internal BtpPacket(BtpFlags flags, byte sequenceNumber, Byte? acknowledgement, UInt16 totalMessageLength, byte[] payload)
        {
            Flags = flags;
            SequenceNumber = sequenceNumber;
            Acknowledgement = acknowledgement;
            TotalMessageLength = totalMessageLength;
            Payload = payload ?? Array.Empty<byte>();
        }

        /// <summary>
        /// Number of header bytes a segment with the given shape occupies.
        /// </summary>
        internal static int HeaderSizeFor(bool isBeginning, bool hasAcknowledgement)
        {
            // Beginning with an ack is 5 bytes, beginning without one is 4, a continuing or ending
            // segment without an ack is 2, and an ack-only segment is 3.
            int size = FLAGS_SIZE + SEQUENCE_NUMBER_SIZE;
            if (hasAcknowledgement) size += ACKNOWLEDGEMENT_SIZE;
            if (isBeginning) size += TOTAL_LENGTH_SIZE;
            return size;
        }

        /// <summary>
        /// Serializes this segment to its wire bytes.
        ///
        /// The acknowledgement flag and the beginning flag are applied from this segment's own
        /// properties, so a caller cannot produce a flags/field mismatch by construction.
        /// </summary>
        internal byte[] ToBytes()
        {
            // The header size follows whether an acknowledgement value is present, not the flag
            // bits.
            int headerSize = HeaderSizeFor(IsBeginning, Acknowledgement.HasValue);
            var data = new byte[headerSize + Payload.Length];

            int i = 0;

            // Flags reflect the actual header layout below, so derive them rather than trust the
            // flags this instance was constructed with.
            BtpFlags flags = Flags;
            // The Acknowledgement bit is added whenever a value is present, so the flags byte
            // announces the ack byte that follows it.
            if (Acknowledgement.HasValue) flags |= BtpFlags.Acknowledgement;

            data[i++] = (byte)flags;

            if (Acknowledgement.HasValue)
            {
                data[i++] = Acknowledgement.Value;
            }

            // The ack byte, when present, comes before the sequence number; Parse reads them in
            // the same order.
            data[i++] = SequenceNumber;

            // The length is written only on a beginning segment; on other segments
            // TotalMessageLength is not serialized. A length of 300 is written as 0x2C, 0x01.
            if (IsBeginning)
            {
                data[i++] = (byte)(TotalMessageLength & 0xFF);
                data[i++] = (byte)((TotalMessageLength >> 8) & 0xFF);
            }

            if (Payload.Length > 0)
            {
                Array.Copy(Payload, 0, data, i, Payload.Length);
            }

            return data;
        }

        /// <summary>
        /// Parses a segment from wire bytes.
        /// </summary>
        /// <exception cref="BtpException">The bytes are too short or internally inconsistent.</exception>
        internal static BtpPacket Parse(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            // At minimum a segment has a flags byte and a sequence number.
            if (data.Length < FLAGS_SIZE + SEQUENCE_NUMBER_SIZE)
            {
                throw new BtpException($"BTP packet of {data.Length} bytes is too short to hold a header.");
            }

            int i = 0;
            // The cast keeps every bit of the byte, including bits that BtpFlags may not name.
            var flags = (BtpFlags)data[i++];

            Byte? acknowledgement = null;
            // Each optional field is bounds-checked before it is read, so truncated input throws
            // BtpException rather than IndexOutOfRangeException.
            if ((flags & BtpFlags.Acknowledgement) == BtpFlags.Acknowledgement)
            {
                if (i >= data.Length)
                    throw new BtpException("BTP packet claims an acknowledgement but ends before it.");
                acknowledgement = data[i++];
            }

            if (i >= data.Length)
                throw new BtpException("BTP packet ends before its sequence number.");
            byte sequenceNumber = data[i++];

            UInt16 totalMessageLength = 0;
            if ((flags & BtpFlags.Beginning) == BtpFlags.Beginning)
            {
                if (i + TOTAL_LENGTH_SIZE > data.Length)
                    throw new BtpException("BTP beginning packet ends before its total message length.");
                // Little-endian, the mirror of ToBytes: 0x2C, 0x01 reads as 300.
                totalMessageLength = (UInt16)(data[i] | (data[i + 1] << 8));
                i += TOTAL_LENGTH_SIZE;
            }

            // Everything after the header is payload; it is zero bytes for an ack-only segment or
            // a header-only packet.
            int payloadLength = data.Length - i;
            var payload = new byte[payloadLength];
            if (payloadLength > 0)
            {
                Array.Copy(data, i, payload, 0, payloadLength);
            }

            // Flags are kept exactly as received; TotalMessageLength stays 0 for a segment that is
            // not a beginning segment.
            return new BtpPacket(flags, sequenceNumber, acknowledgement, totalMessageLength, payload);
        }

        public override string ToString()
        {
            // For example, "BTP[Beginning, Ending] seq=3 ack=- len=10 payload=6" for a
            // single-segment message with no ack.
            string ack = Acknowledgement.HasValue ? Acknowledgement.Value.ToString() : "-";
            return $"BTP[{Flags}] seq={SequenceNumber} ack={ack} len={TotalMessageLength} payload={Payload.Length}";
        }
    }
}
