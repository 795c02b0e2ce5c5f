using System;

namespace Zenvatix.Matter.Core.Utilities.Onboarding
{
    /// <summary>
    ///     Matter QR Code setup payload (Chapter 5, "QR Code", spec NN.2.4): a `MT:` prefixed
    ///     Base38 string of 88 bits carrying the Setup PIN Code, a discriminator, vendor and
    ///     product IDs, the commissioning flow and the transports the device advertises.
    ///     <para>
    ///         The bit layout, which differs from the byte oriented TLV used elsewhere:
    ///     </para>
    ///     <para>
    ///         Here 3 bits + 16 + 16 + 2 + 8 + 12 + 27 + 4 are packed bit by bit,
    ///         least significant first, LSB of each field at bit 0 of its byte.
    ///         <list type="bullet">
    ///             <item>
    ///                 <description>
    ///                     version 3 (bits 0 to 2), vendor id 16 (3 to 18), product id 16 (19 to 34),
    ///                     commissioning flow 2 (35 to 36), discovery capabilities 8 (37 to 44),
    ///                     discriminator 12 (45 to 56), passcode 27 (57 to 83) and four bits of
    ///                     padding - 88 bits, or 11 bytes.
    ///                 </description>
    ///             </item>
    ///         </list>
    ///     </para>
    ///     <para>
    ///         Use <see cref="TryParse" /> when the input may not be a QR code at all, as with an
    ///         arbitrary scanned barcode - a rejection is normal rather than exceptional.
    ///     </para>
    /// </summary>
    public class QrCodePayload : ASetupPayload
    {
        public const string PREFIX = "MT:";

        /// <summary>
        ///     <b>In bits, not bytes</b> - the payload fields are counted bit by bit from here.
        /// </summary>
        private const int VERSION_BITS = 3;

        private const int VENDOR_ID_BITS = 16;
        private const int PRODUCT_ID_BITS = 16;
        private const int COMMISSIONING_FLOW_BITS = 2;
        private const int DISCOVERY_CAPABILITIES_BITS = 8;
        private const int DISCRIMINATOR_BITS = 12;
        private const int PASSCODE_BITS = 27;
        private const int PADDING_BITS = 4;

        /// <summary>
        ///     Every field including padding: 3 + 16 + 16 + 2 + 8 + 12 + 27 + 4.
        /// </summary>
        private const int TOTAL_BITS = 88;

        private const int TOTAL_BYTES = 11;

        /// <summary>
        ///     Payload layout version; only 0 exists.
        /// </summary>
        public byte Version { get; }

        public SetupFlow Flow { get; }

        public DiscoveryCapability DiscoveryCapabilities { get; }

        /// <summary>
        ///     The full 12 bit discriminator, unlike the manual pairing code's short form.
        /// </summary>
        public ushort Discriminator { get; }

        public bool SupportsBle => (DiscoveryCapabilities & DiscoveryCapability.Ble) != 0;
        public bool SupportsOnNetwork => (DiscoveryCapabilities & DiscoveryCapability.OnNetwork) != 0;
        public bool SupportsSoftAccessPoint => (DiscoveryCapabilities & DiscoveryCapability.SoftAccessPoint) != 0;

        private QrCodePayload(uint passcode, ushort discriminator, ushort vendorId, ushort productId,
            byte version, SetupFlow flow, DiscoveryCapability discoveryCapabilities)
            : base(passcode, vendorId, productId, hasVendorAndProductId: true)
        {
            Discriminator = discriminator;
            Version = version;
            Flow = flow;
            DiscoveryCapabilities = discoveryCapabilities;
        }

        /// <summary>
        ///     A QR code carries the full discriminator, so only an exact match counts.
        /// </summary>
        public override bool MatchesDiscriminator(ushort fullDiscriminator) =>
            fullDiscriminator == Discriminator;

        /// <summary>
        ///     Parses an <c>MT:</c> Matter QR setup payload.
        /// </summary>
        /// <exception cref="ArgumentException">The string is not a Base38 payload carrying the expected fields.</exception>
        public static QrCodePayload Parse(string qrCode)
        {
            if (qrCode == null) throw new ArgumentNullException(nameof(qrCode));

            // Scanners may add whitespace around the code, which is not part of the payload.
            string normalised = qrCode.Trim();
            if (!normalised.StartsWith(PREFIX, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("A Matter QR payload starts with 'MT:'.", nameof(qrCode));
            }

            // Base38 takes upper case only. Folding rather than rejecting the lower case is what
            // a scanner - which chooses its own case - needs.
            byte[] payload = Base38.Decode(normalised.Substring(PREFIX.Length).ToUpperInvariant());
            if (payload.Length < TOTAL_BYTES)
            {
                throw new ArgumentException(
                    $"A Matter QR payload decodes to at least {TOTAL_BYTES} bytes, but this one gave {payload.Length}.",
                    nameof(qrCode));
            }

            int offset = 0;
            // Padding is the last four bits of the 88; a non-zero padding means the fields have
            // been read out of alignment.
            byte version = (byte)ReadBits(payload, ref offset, VERSION_BITS);
            ushort vendorId = (ushort)ReadBits(payload, ref offset, VENDOR_ID_BITS);
            ushort productId = (ushort)ReadBits(payload, ref offset, PRODUCT_ID_BITS);
            byte flow = (byte)ReadBits(payload, ref offset, COMMISSIONING_FLOW_BITS);
            byte discoveryCapabilities = (byte)ReadBits(payload, ref offset, DISCOVERY_CAPABILITIES_BITS);
            ushort discriminator = (ushort)ReadBits(payload, ref offset, DISCRIMINATOR_BITS);
            uint passcode = (uint)ReadBits(payload, ref offset, PASSCODE_BITS);

            if (ReadBits(payload, ref offset, PADDING_BITS) != 0)
            {
                throw new ArgumentException(
                    "Matter QR payload padding is not zero, so the fields have been read out of alignment.",
                    nameof(qrCode));
            }

            return new QrCodePayload(passcode, discriminator, vendorId, productId, version,
                (SetupFlow)flow, (DiscoveryCapability)discoveryCapabilities);
        }

        /// <summary>
        ///     Serialises the payload fields to a <c>MT:</c> Matter QR string.
        /// </summary>
        /// <param name="vendorId">Vendor ID embedded in the code (NN.6.8.2).</param>
        /// <param name="productId">Product ID embedded in the code (NN.6.8.3).</param>
        /// <param name="flow">The commissioning flow (NN.5.5.1 CommissioningFlow).</param>
        /// <param name="discoveryCapabilities">Actual advertised discovery capabilities (NN.5.5.4).</param>
        /// <param name="discriminator">The full 12 bit discriminator.</param>
        /// <param name="passcode">
        ///     A valid passcode must be between 1 and 99999998 and not a trivial
        ///     value. Not checked here; enforcing it is a matter of policy for the caller.
        /// </param>
        public static string Encode(ushort vendorId, ushort productId, SetupFlow flow,
            DiscoveryCapability discoveryCapabilities, ushort discriminator, uint passcode)
        {
            var payload = new byte[TOTAL_BYTES];
            int offset = 0;
            WriteBits(payload, ref offset, 0, VERSION_BITS);
            WriteBits(payload, ref offset, vendorId, VENDOR_ID_BITS);
            WriteBits(payload, ref offset, productId, PRODUCT_ID_BITS);
            WriteBits(payload, ref offset, (byte)flow, COMMISSIONING_FLOW_BITS);
            WriteBits(payload, ref offset, (byte)discoveryCapabilities, DISCOVERY_CAPABILITIES_BITS);
            WriteBits(payload, ref offset, discriminator, DISCRIMINATOR_BITS);
            WriteBits(payload, ref offset, passcode, PASSCODE_BITS);
            // The padding bits are zero, which is what ReadBits back in Parse insists on.
            WriteBits(payload, ref offset, 0, PADDING_BITS);
            return PREFIX + Base38.Encode(payload);
        }

        public static bool TryParse(string qrCode, out QrCodePayload payload)
        {
            try
            {
                payload = Parse(qrCode);
                return true;
            }
            catch (ArgumentException)
            {
                payload = null;
                return false;
            }
            catch (FormatException)
            {
                // Base38 throws on characters outside its alphabet; for a scan that also means
                // the usual case, which is not a QR code at all.
                payload = null;
                return false;
            }
        }

        /// <summary>
        ///     Reads <paramref name="count" /> bits LSB first at <paramref name="offset" />,
        ///     bit 0 of the first byte being the lowest bit of the first field, and advances
        ///     <paramref name="offset" /> past them.
        /// </summary>
        private static ulong ReadBits(byte[] payload, ref int offset, int count)
        {
            ulong value = 0;
            for (int i = 0; i < count; i++)
            {
                int bit = offset + i;
                if ((payload[bit >> 3] & (1 << (bit & 7))) != 0) value |= 1UL << i;
            }

            offset += count;
            return value;
        }

        /// <summary>
        ///     Writes the low <paramref name="count" /> bits of <paramref name="value"/> LSB first
        ///     at <paramref name="offset"/>, and advances it past them.
        /// </summary>
        private static void WriteBits(byte[] payload, ref int offset, ulong value, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (((value >> i) & 1UL) != 0)
                {
                    int bit = offset + i;
                    payload[bit >> 3] |= (byte)(1 << (bit & 7));
                }
            }

            offset += count;
        }

        public override string ToString() =>
            $"Passcode: {PasscodeString}, Discriminator: 0x{Discriminator:X3}, "
            + $"VendorId: 0x{VendorId:X4}, ProductId: 0x{ProductId:X4}, "
            + $"Version: {Version}, Flow: {Flow}, Discovery: {DiscoveryCapabilities}";
    }
}
