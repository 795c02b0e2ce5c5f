/*
 * Converts between manual pairing codes and their passcode, discriminator bits and optional vendor
 * and product ids. Parse strips dashes and spaces, then checks the length and the check digit. It
 * requires the flag in the first digit to agree with the length, then DecodeGroups unpacks the
 * digit groups with range checks. TryParse turns Parse's argument and format errors into false.
 * Encode only ever builds the 11-digit form, and Decode reads a short code's passcode without
 * checking the check digit or group ranges.
 */
using System;
using System.Globalization;
using Zenvatix.Matter.Core.Utilities.Onboarding;

namespace Zenvatix.Matter.Core.Utilities
{
    /// <summary>
    /// Parses and encodes Matter manual pairing codes (the 11 or 21 digit setup codes
    /// written beneath the QR code, Matter Core Specification &#167;5.1.4.1).
    /// </summary>
    /// <remarks>
    /// Layout of the 11 digit short form, most significant digit first:
    ///   digit 1     : vendor and product id flag + discriminator bits 11:10 (chunk 1)
    ///   digits 2..6 : discriminator bits 9:8 + passcode bits 13:0 (chunk 2)
    ///   digits 7..10: passcode bits 26:14 (chunk 3)
    ///   digit 11    : Verhoeff10 check digit
    ///
    /// The 21 digit long form appends a 5 digit vendor id and a 5 digit product id before
    /// the check digit, and is selected when the vendor and product id flag is true.
    /// Discriminator bits 7:0 are not carried on the code and arrive in the onboarding data.
    /// </remarks>
    public class ManualPasscodeCalculator
    {
        private const int SHORT_FORM_LENGTH = 11;
        private const int LONG_FORM_LENGTH = 21;

        // Digit group widths for the 11 digit short form.
        private const int GROUP1_LENGTH = 1;
        private const int GROUP2_LENGTH = 5;
        private const int GROUP3_LENGTH = 4;

        // The long form adds 10 vendor and product id digits before the check digit.
        private const int VENDOR_ID_LENGTH = 5;
        private const int PRODUCT_ID_LENGTH = 5;

        // Largest value a 5 digit group can hold is 99,999 which is above the 16 bit maximum,
        // so group range checks are performed explicitly rather than relying on the digit count.
        private const uint GROUP2_MAX = 65535;
        /// <summary>
        /// Four digits could hold up to 9999, so DecodeGroups rejects values from 8192 upward when
        /// it checks ranges.
        /// </summary>
        private const uint GROUP3_MAX = 8191; // Passcode bits 26:14 (13 bits).
        /// <summary>
        /// 16383 is 2^14 - 1, which keeps the 14 passcode bits that share group 2 with two
        /// discriminator bits.
        /// </summary>
        private const uint PASSCODE_LOW_MASK = 16383; // Bits 13:0 of the passcode.

        private const int PASSCODE_HIGH_SHIFT = 14; // Pins passcode bits 26:14 into group 3.

        private const int SHORT_DISCRIMINATOR_HIGH_SHIFT = 2; // Bits 11:10 of the 12 bit discriminator.
        /// <summary>
        /// In group 1, bits 1:0 hold discriminator bits 11:10 and bit 2 holds the flag, so a first
        /// digit of 4 to 7 sets it.
        /// </summary>
        private const int VID_PID_PRESENT_SHIFT = 2;          // Vendor and product id flag sits on bit 2 of group 1.

        /// <summary>
        /// Parses a manual setup code, validating its length, characters and check digit.
        /// </summary>
        /// <param name="manualSetupCode">The 11 or 21 digit manual code, separators allowed.</param>
        /// <returns>The decoded <see cref="ManualPairingCode"/>.</returns>
        public static ManualPairingCode Parse(string manualSetupCode)
        {
            string normalised = Normalise(manualSetupCode);

            // The length is checked after separators are removed, so a code written in dashed
            // groups still counts as 11 digits.
            if (normalised.Length != SHORT_FORM_LENGTH && normalised.Length != LONG_FORM_LENGTH)
            {
                throw new ArgumentException($"Manual setup code must be {SHORT_FORM_LENGTH} or {LONG_FORM_LENGTH} digits long, but was {normalised.Length}.", nameof(manualSetupCode));
            }

            // The check digit covers every preceding digit, so validate it before unpacking.
            if (!Verhoeff10.IsValid(normalised))
            {
                throw new ArgumentException("Manual setup code check digit is incorrect - the code has been mistyped or misread.", nameof(manualSetupCode));
            }

            bool isLongForm = normalised.Length == LONG_FORM_LENGTH;
            uint group1 = ReadGroup(normalised, offset: 0, length: GROUP1_LENGTH);
            // For example, a first digit of 3 (binary 011) has the flag clear, so the code must be
            // 11 digits long.
            bool vendorIdAndProductIdPresent = ((group1 >> VID_PID_PRESENT_SHIFT) & 1) == 1;

            if (vendorIdAndProductIdPresent != isLongForm)
            {
                throw new ArgumentException(vendorIdAndProductIdPresent ? "Manual setup code declares a vendor and product id but is not the 21-digit long form." : "Manual setup code is the 21-digit long form but does not declare a vendor and product id.", nameof(manualSetupCode));
            }

            return DecodeGroups(normalised, isLongForm, validateRanges: true);
        }

        /// <summary>
        /// Validates a manual setup code without throwing.
        /// </summary>
        /// <param name="manualSetupCode">The 11 or 21 digit manual code, separators allowed.</param>
        /// <param name="pairingCode">The decoded pairing code when the code is valid, otherwise null.</param>
        /// <returns>True when the code is well formed and the check digit is correct.</returns>
        public static bool TryParse(string manualSetupCode, out ManualPairingCode pairingCode)
        {
            try
            {
                // Normalise throws ArgumentNullException for null, which is an ArgumentException,
                // so null input also returns false here.
                pairingCode = Parse(manualSetupCode);
                return true;
            }
            catch (ArgumentException)
            {
                pairingCode = null;
                return false;
            }
            catch (FormatException)
            {
                pairingCode = null;
                return false;
            }
        }

        /// <summary>
        /// Encodes a passcode and discriminator into an 11 digit manual setup code.
        /// </summary>
        /// <param name="passcode">The setup passcode as a 27 bit integer (0..99,999,999).</param>
        /// <param name="discriminator">The 12 bit discriminator.</param>
        /// <returns>The encoded manual setup code including its check digit.</returns>
        public static string Encode(uint passcode, ushort discriminator)
        {
            // Only the upper four bits of the discriminator fit on the code.
            uint discriminatorHigh = (uint)((discriminator >> 8) & 0xF);

            // Only bits 11:8 are taken, and group 1 gets the top two of them. Bit 2 of group 1
            // therefore stays clear, and the output is always the short form.
            uint group1 = discriminatorHigh >> SHORT_DISCRIMINATOR_HIGH_SHIFT;

            uint passcodeLow = passcode & PASSCODE_LOW_MASK;
            uint passcodeHigh = passcode >> PASSCODE_HIGH_SHIFT;
            // Worked example: passcode 20202021 with discriminator 3840 gives discriminatorHigh
            // 15, group1 3, passcodeLow 549, passcodeHigh 1233 and group2 3·16384 + 549 = 49701.
            // The body is therefore 3497011233 before the check digit.
            uint group2 = ((discriminatorHigh & 0x3) << PASSCODE_HIGH_SHIFT) | passcodeLow;
            // The passcode must be below 2^27 for group 3 to stay within four digits, because "D4"
            // pads but never truncates.
            uint group3 = passcodeHigh;

            // The D formats zero-pad each group to its width, so a group2 of 549 would print as
            // 00549.
            string body = group1.ToString("D" + GROUP1_LENGTH.ToString(), CultureInfo.InvariantCulture) + group2.ToString("D" + GROUP2_LENGTH.ToString(), CultureInfo.InvariantCulture) + group3.ToString("D" + GROUP3_LENGTH.ToString(), CultureInfo.InvariantCulture);

            return body + Verhoeff10.ComputeCheckDigit(body).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Decodes the passcode back out of a manual setup code.
        /// </summary>
        /// <param name="manualSetupCode">The 11 digit manual code, separators allowed.</param>
        /// <returns>The setup passcode as a decimal string, including any leading zeros.</returns>
        public static string Decode(string manualSetupCode)
        {
            string normalised = Normalise(manualSetupCode);

            if (normalised.Length != SHORT_FORM_LENGTH)
            {
                throw new ArgumentException($"Manual setup code must be {SHORT_FORM_LENGTH} digits long.");
            }

            // With validateRanges false, groups above their bit widths are not rejected; a group 3
            // above 8191 sets passcode bits above 26.
            return DecodeGroups(normalised, isLongForm: false, validateRanges: false).PasscodeString;
        }

        private static ManualPairingCode DecodeGroups(string digits, bool isLongForm, bool validateRanges)
        {
            uint group1 = ReadGroup(digits, offset: 0, length: GROUP1_LENGTH);
            uint group2 = ReadGroup(digits, offset: GROUP1_LENGTH, length: GROUP2_LENGTH);
            uint group3 = ReadGroup(digits, offset: GROUP1_LENGTH + GROUP2_LENGTH, length: GROUP3_LENGTH);

            // Group 2 must fit in 16 bits and group 3 in 13 bits, although their decimal widths
            // allow larger values.
            if (validateRanges && (group2 > GROUP2_MAX || group3 > GROUP3_MAX))
            {
                throw new ArgumentException("Manual setup code digit groups are out of range for a valid passcode and discriminator.");
            }

            // Reverses Encode: 49701 & 16383 = 549, OR 1233 << 14 = 20201472, gives passcode
            // 20202021.
            uint passcode = (group2 & PASSCODE_LOW_MASK) | (group3 << 14);
            // & binds tighter than |, so this is group1 bits 1:0 shifted left by 2, OR group2 bits
            // 15:14. For groups 3 and 49701 that is 12 | 3 = 15.
            var discriminatorHigh = (byte)(((group1 & 0x3) << 2) | (group2 >> 14) & 0x3);

            ushort vendorId = 0;
            ushort productId = 0;
            // The long form's vendor and product ids sit in digits 11 to 20, after the ten
            // short-form data digits and before the check digit.
            if (isLongForm)
            {
                int vidOffset = GROUP1_LENGTH + GROUP2_LENGTH + GROUP3_LENGTH;
                uint vendorIdValue = ReadGroup(digits, vidOffset, VENDOR_ID_LENGTH);
                uint productIdValue = ReadGroup(digits, vidOffset + VENDOR_ID_LENGTH, PRODUCT_ID_LENGTH);
                // These checks run even when validateRanges is false, since 99999 would not fit
                // the ushort casts below.
                if (vendorIdValue > GROUP2_MAX || productIdValue > GROUP2_MAX)
                {
                    throw new ArgumentException("Manual setup code vendor or product id is out of range.");
                }

                vendorId = (ushort)vendorIdValue;
                productId = (ushort)productIdValue;
            }

            return new ManualPairingCode(passcode, discriminatorHigh, vendorId, productId, isLongForm);
        }

        private static string Normalise(string manualSetupCode)
        {
            if (manualSetupCode == null)
            {
                throw new ArgumentNullException(nameof(manualSetupCode));
            }

            // Short codes are sometimes split with dashes or spaces, both are insignificant.
            string normalised = manualSetupCode.Replace("-", string.Empty).Replace(" ", string.Empty);

            for (int i = 0; i < normalised.Length; i++)
            {
                if (!IsDecimalDigit(normalised[i]))
                {
                    throw new FormatException($"Manual setup code contains a non-numeric character '{normalised[i]}'.");
                }
            }

            return normalised;
        }

        private static bool IsDecimalDigit(char character)
        {
            // Only ASCII 0-9 pass, which ReadGroup relies on when it subtracts '0' to get each
            // digit's value.
            return character >= '0' && character <= '9';
        }

        private static uint ReadGroup(string digits, int offset, int length)
        {
            uint value = 0;
            for (int i = 0; i < length; i++)
            {
                // Accumulates decimal digits left to right, so "01233" gives 1233; five digits are
                // at most 99999, which cannot overflow uint.
                value = (value * 10) + (uint)(digits[offset + i] - '0');
            }

            return value;
        }
    }
}
