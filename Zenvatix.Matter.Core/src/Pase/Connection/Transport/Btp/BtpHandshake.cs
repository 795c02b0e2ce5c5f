/*
 * Encodes the nine-byte BTP handshake request and checks the six-byte response, turning it into a
 * BtpHandshakeResponse with the negotiated version, fragment size and window size. BuildRequest
 * writes version 4 into slot 0 of the four-bit version array through SetSupportedVersion, then
 * appends the MTU in little-endian order and the window size. ParseResponse checks the length, the
 * flags and opcode prefix, the exact version and the lower bounds on fragment and window size
 * before it builds the result. IsHandshakeResponse is a cheap prefix test that lets a caller send
 * an incoming segment to ParseResponse rather than treat it as a data packet.
 */
using System;

namespace Zenvatix.Matter.Core.Pase.Connection.Transport.Btp
{
    /// <summary>
    /// The BTP handshake payload: how a session picks a protocol version, a fragment size and a
    /// window size.
    /// </summary>
    /// <remarks>
    /// The handshake request is nine bytes: the flags byte, the client opcode, then the three
    /// fields below in order, multi-byte values little-endian. The four supported-versions bytes
    /// carry eight four-bit slots, unused slots left zero.
    ///
    /// The handshake is never segmented and its response is never acknowledged, so it is the one
    /// exchange a session owns directly rather than going through the segmenter and reassembler.
    /// </remarks>
    internal static class BtpHandshake
    {
        /// <summary>Flags byte preceding a handshake request or response.</summary>
        internal const byte HANDSHAKE_FLAGS = 0x65;

        /// <summary>Opcode a central uses in its handshake request.</summary>
        internal const byte HANDSHAKE_OPCODE = 0x6C;

        /// <summary>
        /// Request: 2 prefix bytes + 4 version bytes + 2 MTU bytes + 1 window byte = 9. Response: 2
        /// prefix bytes + 1 version byte + 2 fragment-size bytes + 1 window byte = 6.
        /// </summary>
        internal const int REQUEST_LENGTH = 9;
        internal const int RESPONSE_LENGTH = 6;

        /// <summary>The eight version slots the request has room for.</summary>
        internal const int SUPPORTED_VERSION_SLOTS = 8;

        /// <summary>Bytes the supported-versions array occupies: two versions per byte.</summary>
        internal const int SUPPORTED_VERSIONS_SIZE = SUPPORTED_VERSION_SLOTS / 2;

        /// <summary>The only BTP version this implementation speaks.</summary>
        internal const byte PROTOCOL_VERSION = 4;

        /// <summary>
        /// Builds a handshake request advertising BTP v4 only, at the requested MTU and window size.
        /// </summary>
        /// <remarks>
        /// The device picks its own MTU and window size in the response, so the values given here
        /// are an upper bound it may lower rather than a value it must accept as-is.
        /// </remarks>
        internal static byte[] BuildRequest(ushort attributeMtu, byte windowSize)
        {
            // Byte layout: 0 flags, 1 opcode, 2 to 5 versions, 6 and 7 MTU, 8 window.
            var request = new byte[REQUEST_LENGTH];
            int i = 0;
            request[i++] = HANDSHAKE_FLAGS;
            request[i++] = HANDSHAKE_OPCODE;

            // Slot 0 holds the preferred version; the rest stay zero to mean "not supported".
            var versions = new byte[SUPPORTED_VERSIONS_SIZE];
            // On a zeroed array, slot 0 is the low nibble of byte 0, so request bytes 2 to 5 come
            // out as 0x04, 0x00, 0x00, 0x00.
            SetSupportedVersion(versions, 0, PROTOCOL_VERSION);
            Array.Copy(versions, 0, request, i, versions.Length);
            i += versions.Length;

            // Low byte first: an MTU of 247 (0x00F7) writes 0xF7 at byte 6 and 0x00 at byte 7.
            request[i++] = (byte)(attributeMtu & 0xFF);
            request[i++] = (byte)((attributeMtu >> 8) & 0xFF);
            // The last byte, so i is not advanced; it stops at 8.
            request[i] = windowSize;

            return request;
        }

        /// <summary>
        /// Writes one version into the four-bit slot at the given index, leaving the others intact.
        /// </summary>
        /// <remarks>
        /// Slot 0 is the low nibble of the first byte, slot 1 the high nibble, slot 2 the low
        /// nibble of the second byte, and so on.
        /// </remarks>
        internal static void SetSupportedVersion(byte[] versions, int index, byte version)
        {
            if (versions == null) throw new ArgumentNullException(nameof(versions));
            if (index < 0 || index >= SUPPORTED_VERSION_SLOTS)
                throw new ArgumentOutOfRangeException(nameof(index));

            // Two slots per byte. Index 3 gives byteIndex 1 and is odd, so version 4 makes
            // versions[1] equal to (old & 0x0F) | 0x40.
            int byteIndex = index / 2;
            if (index % 2 == 0)
            {
                // The mask keeps the neighbouring slot, and the version is cut to four bits, so
                // 0x14 is stored as 4.
                versions[byteIndex] = (byte)((versions[byteIndex] & 0xF0) | (version & 0x0F));
            }
            else
            {
                versions[byteIndex] = (byte)((versions[byteIndex] & 0x0F) | ((version & 0x0F) << 4));
            }
        }

        /// <summary>Reads the version in the four-bit slot at the given index.</summary>
        internal static byte GetSupportedVersion(byte[] versions, int index)
        {
            // Reverses SetSupportedVersion: with versions[0] = 0x54, index 0 reads 4 and index 1
            // reads 5.
            int byteIndex = index / 2;
            return (index % 2 == 0)
                ? (byte)(versions[byteIndex] & 0x0F)
                : (byte)((versions[byteIndex] >> 4) & 0x0F);
        }

        /// <summary>
        /// Parses the six-byte handshake response, validating everything the rest of the session
        /// depends on.
        /// </summary>
        /// <exception cref="BtpException">
        /// The peripheral selected a version, fragment size or window size this implementation
        /// cannot work with.
        /// </exception>
        internal static BtpHandshakeResponse ParseResponse(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            // Longer input is accepted, and bytes after the sixth are ignored.
            if (data.Length < RESPONSE_LENGTH)
            {
                throw new BtpException(
                    $"BTP handshake response is {data.Length} bytes; expected at least {RESPONSE_LENGTH}.");
            }

            if (data[0] != HANDSHAKE_FLAGS || data[1] != HANDSHAKE_OPCODE)
            {
                throw new BtpException(
                    $"BTP handshake response has flags 0x{data[0]:X2} opcode 0x{data[1]:X2}; " +
                    $"expected 0x{HANDSHAKE_FLAGS:X2} 0x{HANDSHAKE_OPCODE:X2}.");
            }

            byte version = data[2];
            // Little-endian: data[3] = 0xF4 and data[4] = 0x00 give a fragment size of 244.
            ushort fragmentSize = (ushort)(data[3] | (data[4] << 8));
            byte windowSize = data[5];

            // Only an exact match is accepted; any other version the device picks ends the
            // handshake.
            if (version != PROTOCOL_VERSION)
            {
                throw new BtpException(
                    $"Device selected BTP protocol version {version}; this implementation speaks version {PROTOCOL_VERSION}.");
            }

            // A fragment must be able to hold the header plus at least one payload byte, or both
            // ends are committed to looping without ever making progress.
            if (fragmentSize < 6)
            {
                // 6 is BtpPacket.MAX_HEADER_SIZE (5) plus one payload byte, the same bound
                // BtpSegmenter applies when it requires a fragment larger than a 5-byte header.
                throw new BtpException(
                    $"Device selected a fragment size of {fragmentSize}, too small to carry a BTP header and any payload.");
            }

            if (windowSize == 0)
            {
                throw new BtpException("Device selected a window size of zero, which would deadlock the session.");
            }

            // Reached only after every check has passed, so a returned response always has version
            // 4, a fragment size of at least 6 and a window size of at least 1.
            return new BtpHandshakeResponse(version, fragmentSize, windowSize);
        }

        /// <summary>
        /// True when the given segment is a handshake response rather than a data packet.
        /// </summary>
        /// <remarks>
        /// A data packet's first byte is a flags bitfield whose top two bits are always clear, so
        /// it can never match the 0x65 handshake flags prefix.
        /// </remarks>
        internal static bool IsHandshakeResponse(byte[] data)
        {
            // Needs only two bytes, so a short array with the right prefix passes here and is then
            // rejected by ParseResponse's length check.
            return data != null && data.Length >= 2 && data[0] == HANDSHAKE_FLAGS && data[1] == HANDSHAKE_OPCODE;
        }
    }

    /// <summary>The negotiated result of the BTP handshake.</summary>
    internal class BtpHandshakeResponse
    {
        /// <summary>The BTP version the peripheral selected. Always <see cref="BtpHandshake.PROTOCOL_VERSION"/>.</summary>
        internal byte Version { get; }

        /// <summary>Maximum bytes a single BTP segment may occupy, header included.</summary>
        /// <remarks>
        /// Despite the name this is the whole fragment, not just its payload — see the note on
        /// <see cref="BtpSegmenter"/>.
        /// </remarks>
        internal ushort FragmentSize { get; }

        /// <summary>Unacknowledged fragments a session may have in flight at once.</summary>
        internal byte WindowSize { get; }

        internal BtpHandshakeResponse(byte version, ushort fragmentSize, byte windowSize)
        {
            Version = version;
            FragmentSize = fragmentSize;
            WindowSize = windowSize;
        }

        /// <summary>
        /// For example, "BTP v4, fragment size 244, window 6".
        /// </summary>
        public override string ToString() => $"BTP v{Version}, fragment size {FragmentSize}, window {WindowSize}";
    }
}
