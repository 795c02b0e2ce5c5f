/*
 * Abstract base holding certificate constants and stateless helpers. The helpers convert a
 * BigInteger to minimal unsigned big-endian bytes, parse a hex string into bytes, count seconds
 * from TIME_OFFSET, and generate an EC key pair for ECDSA. They are instance methods that share no
 * state, so a subclass may call them in any order.
 */
using System;
using System.Formats.Asn1;
using System.Linq;
using System.Numerics;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.EdEC;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Zenvatix.Matter.Core.Utilities;

namespace Zenvatix.Matter.Core.Commissioning.OperationalCredentials
{
    public abstract class ACertificate
    {
        public const int TIME_OFFSET = 946684800;
        public const int OPEN_CLOSE_LENGTH = 2;
        public const string MATTER_NODE_OID = "1.3.6.1.4.1.37244.1.1";
        public const string MATTER_FABRIC_OID = "1.3.6.1.4.1.37244.1.5";
        public const string MATTER_ROOT_CERTIFICATE_OID = "1.3.6.1.4.1.37244.1.4";
        public const string ROOT_CERTIFICATE_ID = "ABABABAB12121212";
        public const string ROOT_CERTIFICATE_SERIAL_NO = "8459372615820471936";

        /// <summary>
        /// Example: 128 gives little-endian {0x80, 0x00}, which is reversed to {0x00, 0x80} and
        /// trimmed to {0x80}. Every leading zero byte is dropped, not just the sign byte.
        /// </summary>
        public byte[] ToUnsignedBigEndian(BigInteger value)
        {
            // Convert BigInteger to big-endian byte array
            var bytes = value.ToByteArray(); // little-endian

            // Ensure minimal unsigned encoding - remove leading zero if needed
            bytes = bytes.Reverse().SkipWhile(b => b == 0).ToArray();

            // In some cases, SkipWhile can give an empty array if value is 0
            if (bytes.Length == 0)
            {
                bytes = new byte[] { 0 };
            }

            return bytes;
        }

        /// <summary>
        /// Reads the string two characters at a time as base-16 bytes, so "0A1B" becomes {0x0A,
        /// 0x1B}. An odd-length string makes the last Substring call throw, and a non-hex character
        /// makes Convert.ToByte throw.
        /// </summary>
        public byte[] ToByteArray(String hex)
        {
            return Enumerable.Range(0, hex.Length)
                  .Where(x => x % 2 == 0)
                  .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                  .ToArray();
        }

        /// <summary>
        /// Counts seconds from TIME_OFFSET rather than from the Unix epoch. The uint result is
        /// meaningful only for times at or after that offset.
        /// </summary>
        public uint ToEpochTime(DateTimeOffset dt)
        {
            return (uint)(dt.ToUnixTimeSeconds() - TIME_OFFSET);
        }

        public AsymmetricCipherKeyPair GenerateKeyPair()
        {
            // This is the named-curve OID for prime256v1. The generator takes the curve's domain
            // parameters from it and draws the private key from SecureRandom.
            var curveOid = new DerObjectIdentifier("1.2.840.10045.3.1.7");
            var random = new SecureRandom();

            var keyGenParams = new ECKeyGenerationParameters(curveOid, random);

            var generator = new ECKeyPairGenerator("ECDSA");
            generator.Init(keyGenParams);

            var keyPair = generator.GenerateKeyPair();
            return keyPair;
        }
    }
}
