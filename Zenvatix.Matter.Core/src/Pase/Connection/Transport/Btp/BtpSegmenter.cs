/*
 * Splits a datagram into BtpPackets, one per call. Each NextSegment call works out the header size
 * for that segment's shape, takes the fragment size minus that header as room for payload, copies
 * the next slice, and sets Beginning on the first call, Ending once the offset reaches the end,
 * and Continuing in between. The caller supplies the sequence number and optional acknowledgement
 * for each segment, so keeping within the window is up to the caller, which calls NextSegment
 * while HasMoreSegments is true.
 */
using System;

namespace Zenvatix.Matter.Core.Pase.Connection.Transport.Btp
{
    /// <summary>
    /// Splits a Matter datagram into a sequence of BTP segments that each fit one fragment.
    /// </summary>
    /// <remarks>
    /// Matter datagrams can exceed a single BLE fragment, so a message is carried as one beginning
    /// segment, zero or more continuing segments, and one ending segment. A message that fits in
    /// one fragment collapses to a single beginning-and-ending segment.
    ///
    /// The declared total length travels only on the beginning segment, so the receiver can
    /// allocate its reassembly buffer up front.
    ///
    /// "Fragment size" here means the whole BLE fragment — the unit negotiated in the BTP
    /// handshake, the same value called the attribute MTU elsewhere in Matter. BTP header bytes
    /// therefore come out of that allowance. Slicing the message into "fragment size minus
    /// header" pieces instead would overrun the peer's buffer by exactly the header length.
    /// </remarks>
    internal class BtpSegmenter
    {
        /// <summary>
        /// Holds the caller's array by reference, so changes made to it after construction show up
        /// in later segments.
        /// </summary>
        private readonly byte[] _message;
        private readonly int _fragmentSize;
        /// <summary>
        /// Count of message bytes already placed into segments.
        /// </summary>
        private int _offset;
        /// <summary>
        /// Separates "not started" from "finished" for a zero-length message, whose offset is
        /// already at the end before anything has been sent.
        /// </summary>
        private bool _startedSending;

        /// <summary>Total length of the datagram being segmented.</summary>
        internal int MessageLength => _message.Length;

        /// <summary>True while some part of the message has not yet been emitted.</summary>
        internal bool HasMoreSegments => !_startedSending || _offset < _message.Length;

        /// <param name="message">The complete datagram to segment.</param>
        /// <param name="fragmentSize">
        /// Negotiated BTP fragment size: the most bytes a single segment, header included, may occupy.
        /// </param>
        internal BtpSegmenter(byte[] message, int fragmentSize)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            if (message.Length > MAX_MESSAGE_LENGTH)
            {
                throw new BtpException(
                    $"Message of {message.Length} bytes exceeds the {MAX_MESSAGE_LENGTH}-byte maximum BTP can carry.");
            }

            // The largest possible header is a beginning-and-ending segment carrying an
            // acknowledgement, so a fragment must be strictly larger than that to carry payload.
            int maxHeader = BtpPacket.HeaderSizeFor(isBeginning: true, hasAcknowledgement: true);
            // maxHeader is 5, so the fragment size must be at least 6; this matches the lower
            // bound in BtpHandshake.ParseResponse.
            if (fragmentSize <= maxHeader)
            {
                throw new BtpException(
                    $"Negotiated fragment size {fragmentSize} leaves no room for payload after a {maxHeader}-byte header.");
            }

            _message = message;
            _fragmentSize = fragmentSize;
        }

        /// <summary>
        /// Builds the next outgoing segment, advancing the internal offset.
        /// </summary>
        /// <param name="sequenceNumber">Sequence number to stamp on this segment.</param>
        /// <param name="acknowledgement">
        /// Sequence number to acknowledge, or null to send no acknowledgement.
        /// </param>
        /// <exception cref="InvalidOperationException">The message has already been fully segmented.</exception>
        internal BtpPacket NextSegment(byte sequenceNumber, Byte? acknowledgement)
        {
            if (!HasMoreSegments)
            {
                throw new InvalidOperationException("The message has already been fully segmented.");
            }

            bool isBeginning = !_startedSending;

            int headerLength = BtpPacket.HeaderSizeFor(isBeginning, acknowledgement.HasValue);
            // Example: fragment size 20, a 40-byte message, no acks. The first segment has a
            // 4-byte header and 16 bytes of payload (offset 16), the second a 2-byte header and 18
            // bytes (offset 34), and the third carries the remaining 6 bytes and is marked Ending.
            int payloadCapacity = _fragmentSize - headerLength;

            int remaining = _message.Length - _offset;
            int payloadLength = Math.Min(payloadCapacity, remaining);

            var payload = new byte[payloadLength];
            Array.Copy(_message, _offset, payload, 0, payloadLength);
            _offset += payloadLength;
            _startedSending = true;

            // Evaluated after the offset moves forward, so a message that fits in the first
            // segment gets both Beginning and Ending.
            bool isEnding = _offset >= _message.Length;

            BtpFlags flags = BtpFlags.None;
            if (isBeginning) flags |= BtpFlags.Beginning;
            if (isEnding) flags |= BtpFlags.Ending;
            // Continuing only for middle segments, so a segment never carries Continuing together
            // with Beginning or Ending.
            if (!isBeginning && !isEnding) flags |= BtpFlags.Continuing;
            if (acknowledgement.HasValue) flags |= BtpFlags.Acknowledgement;

            // The cast cannot lose bits, because the constructor limits the message to 1280 bytes.
            UInt16 totalLength = isBeginning ? (UInt16)_message.Length : (UInt16)0;

            return new BtpPacket(flags, sequenceNumber, acknowledgement, totalLength, payload);
        }

        /// <summary>
        /// Largest datagram BTP will reassemble. Matter caps unsegmented and segmented messages
        /// at the same size, so this bounds the receiver's buffer.
        /// </summary>
        internal const int MAX_MESSAGE_LENGTH = 1280;
    }
}
