/*
 * Adds the payloads of parsed segments to a MemoryStream, which is sized up front from the length
 * the beginning segment declares, and returns the finished datagram when the ending segment
 * arrives. A non-null _buffer is the only sign that a message is in progress. Overrun,
 * short-ending and completion paths all go through Reset, so the next beginning segment starts
 * from a clean state.
 */
using System;
using System.IO;

namespace Zenvatix.Matter.Core.Pase.Connection.Transport.Btp
{
    /// <summary>
    /// Reassembles BTP segments into the complete datagrams they carry.
    /// </summary>
    /// <remarks>
    /// BLE delivers segments in order over a connection, so this does not try to reorder them;
    /// it does police the structural rules of a sequence:
    ///
    ///   - A message must open with a beginning segment, which declares its total length.
    ///   - Subsequent segments must be continuing segments until the ending segment arrives.
    ///   - Exactly the declared number of payload bytes must accumulate before the ending segment.
    ///
    /// Each call to <see cref="Accept"/> returns a completed datagram once its ending segment has
    /// arrived, and null while the message is still in progress. State is per instance, so a
    /// concurrent BLE notification must be confined to one reassembler — this type is not itself
    /// thread-safe.
    /// </remarks>
    internal class BtpReassembler
    {
        /// <summary>
        /// Null between messages.
        /// </summary>
        private MemoryStream _buffer;
        /// <summary>
        /// Between 1 and 1280 while a message is in progress, 0 otherwise.
        /// </summary>
        private int _declaredLength;

        /// <summary>True while a message has begun but its ending segment has not yet arrived.</summary>
        internal bool InProgress => _buffer != null;

        /// <summary>Payload bytes accumulated so far for the message in progress.</summary>
        internal int BytesReceived => _buffer == null ? 0 : (int)_buffer.Length;

        /// <summary>
        /// Accepts one segment, returning the completed datagram when this segment ends it.
        /// </summary>
        /// <exception cref="BtpException">The segment is out of order, misdeclared, or oversized.</exception>
        internal byte[] Accept(BtpPacket packet)
        {
            if (packet == null) throw new ArgumentNullException(nameof(packet));

            // A beginning segment is accepted only when no message is in progress and its declared
            // length lies between 1 and MAX_MESSAGE_LENGTH (1280).
            if (packet.IsBeginning)
            {
                if (InProgress)
                {
                    throw new BtpException(
                        $"Received a BTP beginning segment while {BytesReceived} bytes of another message were still in progress.");
                }

                if (packet.TotalMessageLength > BtpSegmenter.MAX_MESSAGE_LENGTH)
                {
                    throw new BtpException(
                        $"BTP beginning segment declares {packet.TotalMessageLength} bytes, above the {BtpSegmenter.MAX_MESSAGE_LENGTH}-byte maximum.");
                }

                if (packet.TotalMessageLength == 0)
                {
                    throw new BtpException("BTP beginning segment declares a zero-length message.");
                }

                _declaredLength = packet.TotalMessageLength;
                // The declared length is used as the stream's initial capacity, so a valid message
                // needs no regrowth.
                _buffer = new MemoryStream(_declaredLength);
            }
            else if (!InProgress)
            {
                throw new BtpException(
                    $"Received a BTP {packet.Flags} segment with no message in progress.");
            }

            if (packet.Payload.Length > 0)
            {
                _buffer.Write(packet.Payload, 0, packet.Payload.Length);
            }

            // Catch an overrun as soon as it happens rather than only at the ending segment, so a
            // misbehaving peer cannot make us hold more memory than it declared.
            if (_buffer.Length > _declaredLength)
            {
                int received = (int)_buffer.Length;
                int declared = _declaredLength;
                Reset();
                throw new BtpException(
                    $"BTP message overran its declared length: received {received} bytes for a declared {declared}.");
            }

            // A single-segment message has Beginning and Ending set together, so it is set up,
            // filled and completed in one call.
            if (!packet.IsEnding)
            {
                return null;
            }

            // Example: with 100 bytes declared, an ending segment that brings the total only to 90
            // resets the state and throws.
            if (_buffer.Length != _declaredLength)
            {
                int received = (int)_buffer.Length;
                int declared = _declaredLength;
                Reset();
                throw new BtpException(
                    $"BTP ending segment arrived with {received} of a declared {declared} bytes.");
            }

            // ToArray copies the bytes before Reset disposes the stream.
            var completed = _buffer.ToArray();
            Reset();
            return completed;
        }

        /// <summary>Discards any message in progress, e.g. after a dropped connection.</summary>
        internal void Reset()
        {
            // Safe to call when nothing is in progress; it leaves the same idle state a freshly
            // created instance has.
            _buffer?.Dispose();
            _buffer = null;
            _declaredLength = 0;
        }
    }
}
