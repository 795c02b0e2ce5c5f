namespace Zenvatix.Matter.Core.Utilities.Onboarding
{
    /// <summary>
    ///     A parsed Matter setup payload: what a commissioner learns from a QR code or a
    ///     manual pairing code. Both payloads share <see cref="Passcode" />,
    ///     <see cref="VendorId" /> and <see cref="ProductId" />.
    /// </summary>
    public abstract class ASetupPayload
    {
        /// <summary>
        ///     The 27-bit Setup PIN Code the commissioner proves knowledge of.
        /// </summary>
        public uint Passcode { get; }

        /// <summary>
        ///     <see cref="Passcode" /> rendered as the fixed eight digit string used in PASE.
        /// </summary>
        public string PasscodeString { get; }

        /// <summary>
        ///     Vendor ID, or 0 when the payload does not carry one (short manual pairing code).
        /// </summary>
        public ushort VendorId { get; }

        /// <summary>
        ///     Product ID, or 0 when the payload does not carry one.
        /// </summary>
        public ushort ProductId { get; }

        /// <summary>
        ///     True when the payload carries <see cref="VendorId" /> and <see cref="ProductId" />.
        /// </summary>
        public bool HasVendorAndProductId { get; }

        /// <summary>
        ///     Returns true when this payload's discriminator matches the full 12 bit value
        ///     a DNS-SD browser read off the wire - which for a short manual pairing code is only
        ///     the top four bits, so browsing must continue after the first match.
        /// </summary>
        public abstract bool MatchesDiscriminator(ushort fullDiscriminator);

        protected ASetupPayload(uint passcode, ushort vendorId, ushort productId, bool hasVendorAndProductId)
        {
            Passcode = passcode;
            PasscodeString = passcode.ToString("D8");
            VendorId = vendorId;
            ProductId = productId;
            HasVendorAndProductId = hasVendorAndProductId;
        }
    }
}
