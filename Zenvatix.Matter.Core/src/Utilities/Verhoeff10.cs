/*
 * The Verhoeff check digit over decimal digits (dihedral group D5), as the Matter manual pairing
 * code uses it for its last digit.
 */
namespace Zenvatix.Matter.Core.Utilities
{
    public static class Verhoeff10
    {
        private static readonly int[,] MULTIPLY =
        {
            { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, { 1, 2, 3, 4, 0, 6, 7, 8, 9, 5 }, { 2, 3, 4, 0, 1, 7, 8, 9, 5, 6 },
            { 3, 4, 0, 1, 2, 8, 9, 5, 6, 7 }, { 4, 0, 1, 2, 3, 9, 5, 6, 7, 8 }, { 5, 9, 8, 7, 6, 0, 4, 3, 2, 1 },
            { 6, 5, 9, 8, 7, 1, 0, 4, 3, 2 }, { 7, 6, 5, 9, 8, 2, 1, 0, 4, 3 }, { 8, 7, 6, 5, 9, 3, 2, 1, 0, 4 },
            { 9, 8, 7, 6, 5, 4, 3, 2, 1, 0 }
        };

        private static readonly int[,] PERMUTE =
        {
            { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, { 1, 5, 7, 6, 2, 8, 3, 0, 9, 4 }, { 5, 8, 0, 3, 7, 9, 6, 1, 4, 2 },
            { 8, 9, 1, 6, 0, 4, 3, 5, 2, 7 }, { 9, 4, 5, 3, 1, 2, 6, 8, 7, 0 }, { 4, 2, 8, 6, 5, 7, 3, 9, 0, 1 },
            { 2, 7, 9, 3, 8, 0, 6, 4, 1, 5 }, { 7, 0, 4, 6, 9, 1, 3, 2, 5, 8 }
        };

        private static readonly int[] INVERSE = { 0, 4, 3, 2, 1, 5, 6, 7, 8, 9 };

        /// <summary>
        /// The digit to append to <paramref name="digits" />.
        /// </summary>
        public static int ComputeCheckDigit(string digits)
        {
            return INVERSE[Checksum(digits, 1)];
        }

        /// <summary>
        /// True when the last digit of <paramref name="digits" /> is the check digit of the others.
        /// </summary>
        public static bool IsValid(string digits)
        {
            return Checksum(digits, 0) == 0;
        }

        private static int Checksum(string digits, int offset)
        {
            int c = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                c = MULTIPLY[c, PERMUTE[(i + offset) % 8, digits[digits.Length - 1 - i] - '0']];
            }
            return c;
        }
    }
}
