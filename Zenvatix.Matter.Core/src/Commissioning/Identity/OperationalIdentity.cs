/*
 * Computes the 8-byte compressed fabric identifier locally with HKDF-SHA256, then formats it with
 * a node id into the name an operational node advertises over mDNS. ExpectedInstanceName chains
 * the two steps. The parameterless CompressedFabricIdentifier reads the root key pair held by
 * RootCertificate and the fabric id bytes held by CoreNodeCertificate, strips the point marker,
 * and hands both to the internal overload that runs the derivation. Because it depends on that
 * shared static state, the root certificate must be loaded before either parameterless path is
 * called. The two-argument overload and NodeMdnsIdentifier depend only on their arguments.
 */
using System;
using System.Linq;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Zenvatix.Matter.Core.Commissioning.OperationalCredentials;

namespace Zenvatix.Matter.Core.Commissioning.Identity
{
    /// <summary>
    /// Derives a device's fabric-specific (operational) identity: the compressed fabric identifier and the
    /// operational mDNS instance name a commissioned Matter accessory advertises.
    /// </summary>
    /// <remarks>
    /// Controllers locate a commissioned node over mDNS using <code>CompressedFabricID-NodeID</code>
    /// (Matter spec 4.3.1.2). The compressed fabric identifier is deterministic — HKDF-SHA256 of the
    /// fabric's root public key with its fabric id as the salt (Matter spec 2.9.2) — so it can be
    /// computed locally without asking the device.
    /// </remarks>
    public static class OperationalIdentity
    {
        /// <summary>The length of a compressed fabric identifier (Matter spec 2.9.2).</summary>
        private const int COMPRESSED_FABRIC_ID_LENGTH = 8;

        /// <summary>The HKDF <c>info</c>/context parameter of the compressed fabric identifier derivation.</summary>
        private const string COMPRESSED_FABRIC_INFO = "CompressedFabric";

        /// <summary>
        /// The mDNS instance name of an operational node: the compressed fabric identifier and the node id,
        /// each as uppercase hexadecimal digits, joined by a hyphen.
        /// </summary>
        /// <param name="compressedFabricIdentifier">The 8-byte compressed fabric identifier.</param>
        /// <param name="nodeId">The node id; takes its full 64-bit (16 hex digit) width.</param>
        public static string NodeMdnsIdentifier(byte[] compressedFabricIdentifier, ulong nodeId)
        {
            // The identifier is only checked for null. An empty array is accepted and yields a
            // name that begins with the hyphen.
            if (compressedFabricIdentifier == null)
            {
                throw new ArgumentNullException(nameof(compressedFabricIdentifier));
            }

            // BitConverter.ToString renders each byte as two uppercase hex digits joined by
            // hyphens, e.g. {0x87, 0xE1} gives "87-E1". Removing the hyphens leaves "87E1", so an
            // 8-byte identifier becomes 16 digits.
            string fabric = BitConverter.ToString(compressedFabricIdentifier).Replace("-", string.Empty);
            // X16 pads the node id with leading zeros to 16 uppercase digits, so node id 1 becomes
            // 0000000000000001. With an 8-byte fabric identifier the whole name is 16 digits, a
            // hyphen, then 16 digits.
            return $"{fabric}-{nodeId:X16}";
        }

        /// <summary>
        /// The compressed fabric identifier of this client's fabric. Requires the fabric's root
        /// certificate to have been loaded (<see cref="FabricManager.GetCoreCertificates"/>).
        /// </summary>
        /// <exception cref="InvalidOperationException">The root certificate has not been loaded.</exception>
        public static byte[] CompressedFabricIdentifier()
        {
            // The pattern match is false both when the public key is null and when it is not an EC
            // key, so either case is reported as the certificate not being loaded.
            if (!(RootCertificate.RootCertKeyPair.Public is ECPublicKeyParameters publicKey))
            {
                throw new InvalidOperationException("The root certificate has not been loaded; call FabricManager.GetCoreCertificates first.");
            }

            // The root *public key* is the uncompressed SEC1 point with its leading 0x04 marker removed
            // (65 -> 64 bytes); the fabric id is the client node certificate's.
            byte[] rootPublicKey = publicKey.Q.GetEncoded().Skip(1).ToArray();
            // The fabric id is used byte for byte as the HKDF salt, so the byte order held by
            // CoreNodeCertificate directly determines the result.
            return CompressedFabricIdentifier(rootPublicKey, CoreNodeCertificate.FabricIdBytes);
        }

        /// <summary>
        /// The compressed fabric identifier of a fabric (Matter spec 2.9.2): HKDF-SHA256 (RFC 5869) with
        /// the fabric root public key as the input keying material, the fabric id as the salt and
        /// "CompressedFabric" as the info input, producing 8 bytes.
        /// </summary>
        internal static byte[] CompressedFabricIdentifier(byte[] rootPublicKey, byte[] fabricId)
        {
            // The info string is encoded as ASCII with no terminator, giving the 16 bytes of
            // "CompressedFabric".
            byte[] info = System.Text.Encoding.ASCII.GetBytes(COMPRESSED_FABRIC_INFO);
            // HkdfBytesGenerator performs both the extract step (HMAC of the key material keyed by
            // the salt) and the expand step, so only the output length has to be chosen here.
            HkdfBytesGenerator hkdf = new(new Sha256Digest());
            hkdf.Init(new HkdfParameters(rootPublicKey, fabricId, info));

            // Only 8 bytes of expand output are requested. HKDF output is prefix-stable, so a
            // longer request would begin with the same 8 bytes.
            byte[] compressedFabricId = new byte[COMPRESSED_FABRIC_ID_LENGTH];
            hkdf.GenerateBytes(compressedFabricId, 0, COMPRESSED_FABRIC_ID_LENGTH);
            return compressedFabricId;
        }

        /// <summary>
        /// The mDNS instance name a Matter accessory commissioned into this client's fabric advertises,
        /// and which this client browses for when locating it: <see cref="NodeMdnsIdentifier"/> applied to
        /// the client's compressed fabric identifier and the supplied node id (Matter spec 4.3.1.2).
        /// </summary>
        public static string ExpectedInstanceName(ulong nodeId) =>
            NodeMdnsIdentifier(CompressedFabricIdentifier(), nodeId);
    }
}
