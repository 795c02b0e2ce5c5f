namespace Zenvatix.Matter.Core.Utilities.Onboarding
{
    /// <summary>
    ///     Matter 11-digit or 21-digit Manual Pairing Code (NN.2.3): a decimal string of the
    ///     Setup PIN Code and a discriminator, meant to be typed rather than scanned.
    /// </summary>
    public class ManualPairingCode : ASetupPayload
    {
        private const int DISCRIMINATOR_SHORT_SHIFT = 8;
        private const ushort SHORT_DISCRIMINATOR_MASK = 15;

        /// <summary>
        ///     The top four bits of the 12 bit discriminator: `(value >> 8) & 0x0F`.
        /// </summary>
        public byte ShortDiscriminator { get; }

        internal ManualPairingCode(uint passcode, byte shortDiscriminator, ushort vendorId, ushort productId,
            bool hasVendorAndProductId)
            : base(passcode, vendorId, productId, hasVendorAndProductId)
        {
            ShortDiscriminator = shortDiscriminator;
        }

        public override bool MatchesDiscriminator(ushort fullDiscriminator) =>
            ((fullDiscriminator >> DISCRIMINATOR_SHORT_SHIFT) & SHORT_DISCRIMINATOR_MASK) == ShortDiscriminator;

        public override string ToString() =>
            HasVendorAndProductId
                ? $"Passcode: {PasscodeString}, ShortDiscriminator: {ShortDiscriminator}, VendorId: 0x{VendorId:X4}, ProductId: 0x{ProductId:X4}"
                : $"Passcode: {PasscodeString}, ShortDiscriminator: {ShortDiscriminator}";
    }
}
