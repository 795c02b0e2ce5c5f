/*
 * Produces the stored verifier for a passcode. It runs the same DeriveW0W1 derivation the
 * initiator uses, so both sides get the same w0 and w1 from the same passcode, salt and
 * iterations. It then concatenates w0 with the point L = w1·G.
 */
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Utilities;

namespace Zenvatix.Matter.Core.Cryptography
{
    /// <summary>
    /// Computes SPAKE2+ verifiers (w0 || L) from a passcode, per Matter spec §3.10.
    /// </summary>
    public static class Spake2PlusVerifier
    {
        /// <summary>
        /// Length in bytes of the encoded w0 for 256-bit curves.
        /// </summary>
        private const int W0_LENGTH = 32;

        /// <summary>
        /// Compute the concatenated verifier (w0 || L) for the given passcode and PBKDF parameters.
        /// </summary>
        /// <param name="passcode">Setup passcode as a 27-bit integer (0..99,999,999).</param>
        /// <param name="salt">Salt from PBKDFParamResponse (16-32 bytes).</param>
        /// <param name="iterations">PBKDF iteration count from PBKDFParamResponse (>=1000).</param>
        /// <returns>Concatenated w0 || L. Length = 32 + 65 = 97 bytes
        /// for P-256 uncompressed (2x32 + 1 prefix byte).</returns>
        public static byte[] Compute(uint passcode, byte[] salt, uint iterations)
        {
            // The curve is fetched on every call; DeriveW0W1 uses its order N to reduce w0 and w1.
            var curve = ECNamedCurveTable.GetByName("secp256r1");

            // PBKDF-derived w0, w1 via Crypto.Pbkdf + Spake2Plus.DeriveW0W1
            Spake2Plus.DeriveW0W1(passcode, iterations, salt, curve, out var w0, out var w1);

            // w0 encoded as big-endian of exactly W0_LENGTH bytes
            var w0Bytes = BigIntegers.AsUnsignedByteArray(W0_LENGTH, w0);

            // L = G * w1 (uncompressed, 0x04 || X || Y)
            var L = curve.G.Multiply(w1).Normalize();
            // The uncompressed encoding gives L a fixed length, so the verifier always splits into
            // w0 and L at byte 32.
            var Lbytes = L.GetEncoded(compressed: false);

            // Verifier = w0 || L
            return [.. w0Bytes, .. Lbytes];
        }
    }
}
