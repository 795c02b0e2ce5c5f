using System;
using System.IO;
using System.Security.Cryptography;

namespace Zenvatix.Matter.Core.Utilities.Onboarding
{
    /// <summary>
    ///     Freshly generated onboarding values: the passcode and discriminator, plus the PBKDF
    ///     salt and iteration count used by PASE.
    /// </summary>
    public class SetupCode
    {
        /// <summary>
        ///     The setup passcode proven during PASE.
        /// </summary>
        public uint Passcode { get; set; }

        /// <summary>
        ///     The 12 bits looked for in discovery: <i>which</i> device, when there are several.
        /// </summary>
        public ushort Discriminator { get; set; }

        /// <summary>
        ///     The PBKDF salt; 32 bytes when generated.
        /// </summary>
        public byte[] Salt { get; set; }

        /// <summary>
        ///     The PBKDF iteration count.
        /// </summary>
        public uint Iterations { get; set; }
    }

    /// <summary>
    ///     Generates random setup codes: a passcode that avoids the reserved values, a
    ///     discriminator, and a salt with the PBKDF iteration count (1000 iterations, 32 byte salt).
    /// </summary>
    public static class SetupCodeGenerator
    {
        /// <summary>
        ///     The largest passcode allowed.
        /// </summary>
        private const uint MAX_PASSCODE = 99999998;

        /// <summary>
        ///     12 bits: the QR code payload's discriminator is the full 12 (NN.2.4.1), where the
        ///     manual pairing code's would carry only the short four.
        /// </summary>
        private const uint DISCRIMINATOR_LIMIT = 4096;

        private const uint ITERATIONS = 1000;
        private const int SALT_LENGTH = 32;

        /// <summary>
        ///     Trivial passcodes that must not be used.
        /// </summary>
        private static readonly uint[] DisallowedPasscodes =
        {
            11111111, 22222222, 33333333, 44444444, 55555555, 66666666,
            77777777, 88888888, 12345678, 87654321
        };

        /// <summary>
        ///     <see cref="RandomNumberGenerator" /> rather than <see cref="Random" />, because a
        ///     passcode is a credential and a seeded LCG would make the ensuing device PASE
        ///     passwords predictable. A random discriminator stops concurrent commissionings
        ///     mistaking each other's device, and the salt is what the 27 bit passcode needs to be
        ///     resistant to an offline dictionary attack.
        /// </summary>
        public static SetupCode Create()
        {
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                uint passcode;
                // Reserved values are screened out here, so every returned passcode is usable.
                do
                {
                    passcode = RandomBelow(rng, MAX_PASSCODE) + 1;
                } while (!IsValidPasscode(passcode));

                byte[] salt = new byte[SALT_LENGTH];
                rng.GetBytes(salt);

                return new SetupCode
                {
                    Passcode = passcode,
                    Discriminator = (ushort)RandomBelow(rng, DISCRIMINATOR_LIMIT),
                    Salt = salt,
                    Iterations = ITERATIONS
                };
            }
        }

        /// <summary>
        ///     Checks that a passcode is in range and not one of the reserved values.
        /// </summary>
        public static bool IsValidPasscode(uint passcode)
        {
            return passcode >= 1 && passcode <= MAX_PASSCODE && Array.IndexOf(DisallowedPasscodes, passcode) < 0;
        }

        /// <summary>
        ///     Uniform over <c>[0, bound)</c>, by rejection rather than a modulus alone, which
        ///     would over-weight the residues below 2^32 mod <paramref name="bound"/> by one.
        /// </summary>
        private static uint RandomBelow(RandomNumberGenerator rng, uint bound)
        {
            uint limit = uint.MaxValue - (uint.MaxValue % bound);
            byte[] buffer = new byte[sizeof(uint)];
            uint value;
            do
            {
                rng.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            }
            while (value >= limit);
            return value % bound;
        }
    }
}
