/*
 * Base class for the node certificate code, holding the Matter OIDs and static helpers. The
 * helpers convert times to seconds since the TIME_OFFSET epoch and generate key pairs on the
 * PUBLIC_KEY_OID curve. GetSignature reshapes an X.509 ECDSA signature from a DER SEQUENCE of r
 * and s into raw r bytes followed by s bytes, the form that goes into the TLV certificate. The
 * helpers share no mutable state and can be called in any order.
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
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Commissioning.OperationalCredentials
{
    public class Certificate
    {
        protected const string MATTER_NODE_OID            = "1.3.6.1.4.1.37244.1.1";
        protected const string MATTER_FABRIC_OID          = "1.3.6.1.4.1.37244.1.5";
        protected const string MATTER_ROOT_CERTIFICATE_OID= "1.3.6.1.4.1.37244.1.4";
        protected const string PUBLIC_KEY_OID             = "1.2.840.10045.3.1.7";
        protected const string ROOT_CERTIFICATE_ID        = "ABABABAB22222222";
        protected const string ROOT_CERTIFICATE_SERIAL_NO = "8459372615820471936";

        /// <summary>
        /// Computed from a UTC date rather than written as a literal. A time exactly one day after
        /// this epoch gives 86400 from ToEpochTime.
        /// </summary>
        private static readonly long TIME_OFFSET = new DateTimeOffset(2000,1,1,0,0,0,TimeSpan.Zero).ToUnixTimeSeconds();

        /// <summary>
        /// r or s of a P-256 signature: unsigned big-endian, left-padded with zeros to 32 bytes.
        /// </summary>
        protected static byte[] ToSignatureHalf(BigInteger value)
        {
            byte[] bytes = ToUnsignedBigEndian(value);
            return new byte[32 - bytes.Length].Concat(bytes).ToArray();
        }

        /// <summary>
        /// Example: 128 gives little-endian {0x80, 0x00}, which is reversed to {0x00, 0x80} and
        /// trimmed to {0x80}. All leading zero bytes are removed, whatever their number.
        /// </summary>
        protected static byte[] ToUnsignedBigEndian(BigInteger value)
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

        protected static uint ToEpochTime(DateTimeOffset dt)
        {
            // Only times from the epoch up to about 136 years after it fit in the uint result.
            return (uint)(dt.ToUnixTimeSeconds() - TIME_OFFSET);
        }

        protected static AsymmetricCipherKeyPair GenerateKeyPair()
        {
            var curveOid = new DerObjectIdentifier(PUBLIC_KEY_OID);
            var random  = new SecureRandom();

            var keyGenParams = new ECKeyGenerationParameters(curveOid, random);

            var generator = new ECKeyPairGenerator("ECDSA");
            generator.Init(keyGenParams);

            var keyPair = generator.GenerateKeyPair();
            return keyPair;
        }

        /// <summary>
        /// Returns r followed by s, each as 32 unsigned big-endian bytes (the 64-byte TLV form).
        /// </summary>
        protected static byte[] GetSignature(X509Certificate cert)
        {
            byte[] der = cert.GetSignature();

            // Parse the outer SEQUENCE to get to r and s INTEGERs
            AsnDecoder.ReadSequence(der.AsSpan(), AsnEncodingRules.DER, out int offset, out int length, out _);
            
            // Offset and length locate the SEQUENCE contents, which hold the INTEGERs r and s back
            // to back.
            byte[] seqContent = der.AsSpan().Slice(offset, length).ToArray();
            
            BigInteger r = AsnDecoder.ReadInteger(seqContent, AsnEncodingRules.DER, out int readBytes);
            // readBytes from the first read is the size of r's full encoding, so slicing past it
            // starts exactly at s.
            BigInteger s = AsnDecoder.ReadInteger(seqContent.AsSpan().Slice(readBytes), AsnEncodingRules.DER, out _);

            var concatenatedSignatureBytes = ToSignatureHalf(r).Concat(ToSignatureHalf(s));

            return concatenatedSignatureBytes.ToArray();
        }

        /// <summary>
        /// Re-encodes a signed certificate as Matter TLV, context tags 1 to 11. The issuer (3),
        /// subject (6) and extensions (10) lists must carry the X.509's fields in its order, since a
        /// device checks the signature over DER rebuilt from this TLV.
        /// </summary>
        protected static byte[] GetTlvBytes(X509Certificate cert, TlvList issuer, TlvList subject, TlvList extensions)
        {
            issuer.Tag = new TlvTag(TagControl.ContextSpecific, 3);
            subject.Tag = new TlvTag(TagControl.ContextSpecific, 6);
            extensions.Tag = new TlvTag(TagControl.ContextSpecific, 10);
            return TlvSerialiser.Serialise(new TlvStructure
            {
                Children =
                {
                    new TlvOctetString(cert.SerialNumber.ToByteArray(), new TlvTag(TagControl.ContextSpecific, 1)),
                    new TlvUnsignedInteger(1, new TlvTag(TagControl.ContextSpecific, 2)),                       // ECDSA_WITH_SHA256
                    issuer,
                    new TlvUnsignedInteger(ToEpochTime(new DateTimeOffset(cert.NotBefore)), new TlvTag(TagControl.ContextSpecific, 4)),
                    new TlvUnsignedInteger(ToEpochTime(new DateTimeOffset(cert.NotAfter)), new TlvTag(TagControl.ContextSpecific, 5)),
                    subject,
                    new TlvUnsignedInteger(1, new TlvTag(TagControl.ContextSpecific, 7)),                       // EC
                    new TlvUnsignedInteger(1, new TlvTag(TagControl.ContextSpecific, 8)),                       // prime256v1
                    new TlvOctetString(((ECPublicKeyParameters)cert.GetPublicKey()).Q.GetEncoded(false), new TlvTag(TagControl.ContextSpecific, 9)),
                    extensions,
                    new TlvOctetString(GetSignature(cert), new TlvTag(TagControl.ContextSpecific, 11)),
                },
            });
        }
    }
}
