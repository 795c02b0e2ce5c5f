/*
 * Runs the initiator side of a SPAKE2+ exchange on the secp256r1 curve. It derives w0 and w1 from
 * the passcode, produces the share pA, builds the transcript TT from the exchange messages and
 * both shares, and derives Ke and the confirmation values cA and cB from TT. The instance keeps
 * _w0, _w1, _x and _m between calls, so PakeValueEncodedInitiator must run before CreateTT on the
 * same object. CreateTT's output then feeds ComputeSecretAndVerifiers. ValidateCbValue compares a
 * received value byte for byte.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Buffers.Binary;
using System.Text;
using Zenvatix.Matter.Core.Pase.Messages;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Math;
using ECPoint = Org.BouncyCastle.Math.EC.ECPoint;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Asn1.X509;
using System.Linq;
using Zenvatix.Matter.Core.Commissioning.Pase.Messages;
using Org.BouncyCastle.Utilities;

namespace Zenvatix.Matter.Core.Cryptography
{
    internal class Spake2Plus
    {
        private readonly X9ECParameters _curve = ECNamedCurveTable.GetByName("secp256r1");
        private const int PBKDF_MULTIPLIER = 2; // For w0 and w1

        private BigInteger _w0;
        private BigInteger _w1;
        /// <summary>
        /// _w0, _w1 and _x are set together by PakeValuesInitiator, and a second call replaces all
        /// three, so a transcript must use the pA from the latest call.
        /// </summary>
        private BigInteger _x;
        private ECPoint _m;

        // Method to generate PAKE1 message and export as byte[]
        public byte[] PakeValueEncodedInitiator(uint passcode, uint iterations, byte[] salt)
        {
            ECPoint pake1Point = PakeValuesInitiator(passcode, iterations, salt);
            return pake1Point.GetEncoded();
        }

        // computes pA = x*P + w0*M
        private ECPoint PakeValuesInitiator(uint passcode, uint iterations, byte[] salt)
        {
            if (_curve == null)
            {
                throw new Exception("Curve not found");
            }

            if (_curve.G == null)
            {
                throw new Exception("Generator point G not found");
            }

            // Derive w0 and w1
            DeriveW0W1(passcode, iterations, salt, _curve, out _w0, out _w1);

            var mBytes = new byte[]
            {
                0x02, 0x88, 0x6e, 0x2f, 0x97, 0xac, 0xe4, 0x6e, 0x55, 0xba, 0x9d, 0xd7, 0x24, 0x25, 0x79, 0xf2,
                0x99, 0x3b, 0x64, 0xe1, 0x6e, 0xf3, 0xdc, 0xab, 0x95, 0xaf, 0xd4, 0x97, 0x33, 0x3d, 0x8f, 0xa1,
                0x2f
            };

            // DecodePoint throws if the fixed bytes do not describe a point on the curve; the
            // decoded point is multiplied by w0 below.
            _m = _curve.Curve.DecodePoint(mBytes);

            // Generate ephemeral private key x (passcodeVerifier)
            byte[] xBytes = new byte[32]; // 256 bits
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(xBytes);
            }

            _x = new BigInteger(1, xBytes).Mod(_curve.N); // Keep x within the curve's order

            // Compute X = (x * P) + (w0 * M)
            ECPoint pA = _curve.G.Multiply(_x).Add(_m.Multiply(_w0)).Normalize();

            return pA; // Return the computed point
        }

        // derives w0 and w1 from passcode
        internal static void DeriveW0W1(uint passcode, uint iterations, byte[] salt, X9ECParameters curve, out BigInteger w0, out BigInteger w1)
        {
            // Convert passcode to byte[] (little-endian)
            byte[] passcodeBytes = new byte[4];
            // For example, passcode 20202021 (0x01344225) becomes the bytes 25 42 34 01.
            BinaryPrimitives.WriteUInt32LittleEndian(passcodeBytes, passcode);

            // Derive 80 bytes (640 bits) using PBKDF2
            byte[] derivedKey = Crypto.Pbkdf(passcodeBytes, salt, iterations, 640);

            // Split into w0 and w1
            BigInteger wFirst = new BigInteger(1, derivedKey.AsSpan(0, 40).ToArray(), true);
            // Each 40-byte half is read as an unsigned big-endian number, longer than N, before
            // the mod N reduction below.
            BigInteger wSecond = new BigInteger(1, derivedKey.AsSpan(40, 40).ToArray(), true);

            // Reduce modulo group order N
            w0 = wFirst.Mod(curve.N);
            w1 = wSecond.Mod(curve.N);
        }

        /// <summary>
        /// Builds the transcript TT. It reads _w0, _w1 and _x, so PakeValueEncodedInitiator must
        /// already have run on this instance, and pA must be the bytes it returned. Every field
        /// except the 16 zero bytes of ca is preceded by a PadLength length, in this order:
        /// context, ca, _m, nPoint, pA, pB, Z, V, w0.
        /// </summary>
        internal byte[] CreateTT(PbkdfParamReq request, PbkdfParamResp response, byte[] pA, byte[] pB)
        {
            var mBytes = new byte[]
            {
                0x02, 0x88, 0x6e, 0x2f, 0x97, 0xac, 0xe4, 0x6e, 0x55, 0xba, 0x9d, 0xd7, 0x24, 0x25, 0x79, 0xf2,
                0x99, 0x3b, 0x64, 0xe1, 0x6e, 0xf3, 0xdc, 0xab, 0x95, 0xaf, 0xd4, 0x97, 0x33, 0x3d, 0x8f, 0xa1,
                0x2f
            };

            _m = _curve.Curve.DecodePoint(mBytes);

            // Reference context prelude (fixed string)
            var contextPrelude = Encoding.ASCII.GetBytes("CHIP PAKE V1 Commissioning");
            byte[] context;
            using (var sha256 = SHA256.Create())
            {
                // The context hash covers the fixed prelude, then the request's TLV bytes, then
                // the response payload. Any change to those bytes changes TT and so every value
                // derived from it.
                context = sha256.ComputeHash([.. contextPrelude, .. request.GetTlvBytes(), .. response.Payload]);
            }
            var ca = new byte[16];

            X9ECParameters curve = ECNamedCurveTable.GetByName("secp256r1");
            var pBPoint = curve.Curve.DecodePoint(pB); //P
            // N = 03 d8bb d6c639c6 2937b04d 997f38c3 770719c6 29d7014d 49a24b4f 98baa129 2b49
            var nBytes = new byte[]
            {
                0x03, 0xd8, 0xbb, 0xd6, 0xc6, 0x39, 0xc6, 0x29, 0x37, 0xb0, 0x4d, 0x99, 0x7f, 0x38, 0xc3, 0x77,
                0x07, 0x19, 0xc6, 0x29, 0xd7, 0x01, 0x4d, 0x49, 0xa2, 0x4b, 0x4f, 0x98, 0xba, 0xa1, 0x29, 0x2b,
                0x49
            };
            var nPoint = curve.Curve.DecodePoint(nBytes);
            // tmp = pB - w0·nPoint; Z and V are both computed from it.
            var tmp = pBPoint.Add(nPoint.Multiply(_w0).Negate());
            var Z = CalculateZ(tmp, curve);
            var V = CalculateV(tmp, curve);

            // BitConverter uses the host's byte order, so these lengths are little-endian only on
            // little-endian hosts.
            byte[] lenX = BitConverter.GetBytes(context.Length);

            // Writes w0 as exactly 32 big-endian bytes, left-padded with zeros when the value is
            // smaller.
            byte[] w0bytes = BigIntegers.AsUnsignedByteArray(32, _w0);
            byte[] lenW0 = BitConverter.GetBytes(w0bytes.Length);
            byte[] TT = [.. PadLength(lenX), .. context, .. ca,
            .. PadLength(BitConverter.GetBytes(_m.GetEncodedLength(false))),
                .. _m.GetEncoded(),
            ..PadLength(BitConverter.GetBytes(nPoint.GetEncodedLength(false))),
            .. nPoint.GetEncoded(),
            ..PadLength(BitConverter.GetBytes(pA.Length)),
            ..pA, ..PadLength(BitConverter.GetBytes(pB.Length)), .. pB,
            ..PadLength(BitConverter.GetBytes(Z.GetEncodedLength(false))),
            ..Z.GetEncoded(),
            ..PadLength(BitConverter.GetBytes(V.GetEncodedLength(false))),
            ..V.GetEncoded(),
            ..PadLength(lenW0), ..w0bytes];

            return TT;
        }

        /// <summary>
        /// Widens a 4-byte length to 8 bytes by appending four zeros. For example, 65 on a
        /// little-endian host becomes 41 00 00 00 00 00 00 00.
        /// </summary>
        private byte[] PadLength(byte[] length)
        {
            byte[] zeroPad = new byte[4];
            return [.. length, .. zeroPad];
        }

        /// <summary>
        /// Hashes TT with SHA-256 into K. The first half of K, Ka, feeds HKDF for the two
        /// confirmation keys, and the second half is returned as Ke. cA is the HMAC of pB under
        /// KcA, and cB is the HMAC of pA under KcB.
        /// </summary>
        internal (byte[] Ke, byte[] cA, byte[] cB) ComputeSecretAndVerifiers(
            byte[] TT, byte[] pA, byte[] pB)
        {
            // 1️⃣ Compute K with SHA-256
            byte[] K;
            using (var sha256 = SHA256.Create())
            {
                K = sha256.ComputeHash(TT);
            }

            // 2️⃣ Split K into Ka and Ke
            byte[] Ka = K.AsSpan(0, 16).ToArray();
            byte[] Ke = K.AsSpan(16, 16).ToArray();

            // An empty salt gives the HKDF extract step an empty HMAC key, which HMAC pads with
            // zeros.
            byte[] salt = Array.Empty<byte>();

            byte[] confInfo = Encoding.ASCII.GetBytes("ConfirmationKeys");

            // 4️⃣ Derive KcA + KcB (each 16 bytes)
            var hkdfKc = new HkdfBytesGenerator(new Sha256Digest());
            hkdfKc.Init(new HkdfParameters(Ka, salt, confInfo));
            byte[] KcAB = new byte[32];
            hkdfKc.GenerateBytes(KcAB, 0, KcAB.Length);

            byte[] KcA = KcAB.AsSpan(0, 16).ToArray();
            byte[] KcB = KcAB.AsSpan(16, 16).ToArray();

            // 5️⃣ Compute cA and cB using HMAC-SHA256
            byte[] cA, cB;
            using (var hmac = new HMACSHA256(KcA))
            {
                cA = hmac.ComputeHash(pB); // Note swapped params per spec
            }
            using (var hmac = new HMACSHA256(KcB))
            {
                cB = hmac.ComputeHash(pA);
            }

            return (Ke, cA, cB);
        }

        private ECPoint CalculateZ(ECPoint y, X9ECParameters curve)
        {
            // Multiplies by the cofactor H (1 for secp256r1) and then by x, giving Z = h·x·tmp.
            var v = y.Multiply(curve.H).Multiply(_x).Normalize();
            return v;
        }

        private ECPoint CalculateV(ECPoint y, X9ECParameters curve)
        {
            var v = y.Multiply(_w1);
            return v;
        }

        /// <summary>
        /// Compares element by element, so arrays that differ in length or content return false,
        /// and two nulls return true.
        /// </summary>
        public bool ValidateCbValue(Zenvatix.Matter.Core.Commissioning.Pase.Messages.Pake2 pake2, byte[] hBx)
        {
            if (StructuralComparisons.StructuralEqualityComparer.Equals(pake2.CB, hBx))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
