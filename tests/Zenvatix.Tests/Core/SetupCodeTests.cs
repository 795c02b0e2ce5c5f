/*
 * Decodes the QR code, and encodes and decodes the manual code, for the same setup values, and
 * checks that a manual code with a wrong check digit is refused.
 */
using System;
using Xunit;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Onboarding;

namespace Zenvatix.Tests.Core
{
    public class SetupCodeTests
    {
        [Fact]
        public void QrPayloadGivesBackPasscodeDiscriminatorVendorAndProduct()
        {
            QrCodePayload payload = QrCodePayload.Parse("MT:Y.K90AFN00KA0648G00");
            Assert.Equal(20202021u, payload.Passcode);
            Assert.Equal((ushort)3840, payload.Discriminator);
            Assert.Equal((ushort)0xFFF1, payload.VendorId);
            Assert.Equal((ushort)0x8000, payload.ProductId);
        }

        [Fact]
        public void ManualCodeGivesBackPasscodeAndShortDiscriminator()
        {
            Assert.Equal("34970112332", ManualPasscodeCalculator.Encode(20202021, 3840));
            ManualPairingCode code = ManualPasscodeCalculator.Parse("3497-011-2332");
            Assert.Equal(20202021u, code.Passcode);
            // The manual code carries only the top 4 of the 12 discriminator bits: 3840 is 0xF00,
            // so 3840 >> 8 gives 15.
            Assert.Equal((byte)15, code.ShortDiscriminator);
            Assert.True(code.MatchesDiscriminator(3840));
        }

        [Fact]
        public void ManualCodeWithWrongCheckDigitIsRefused()
        {
            // Only the final check digit differs from the valid code: 3 or 1 in place of 2. Parse
            // throws and TryParse returns false.
            Assert.Throws<ArgumentException>(() => ManualPasscodeCalculator.Parse("34970112333"));
            Assert.False(ManualPasscodeCalculator.TryParse("34970112331", out _));
        }
    }
}
