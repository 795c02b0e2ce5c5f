/*
 * Builds the controller's own node certificate as shared static state. That state is a key pair,
 * an X.509 certificate signed with the root certificate's private key, and the same certificate
 * re-encoded as TLV in CoreNodeBytes. CreateCertificate makes everything anew in a fixed order:
 * keys, then certificate, then TLV, with a new IPK. LoadCoreCertificate instead reads the
 * certificate, key and IPK from a PEM file and rebuilds the TLV. Both paths set the ID bytes and
 * CoreNodeId from the constant IDs, and both read RootCertificate values, so the root must be
 * available first.
 */
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.IO;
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
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Commissioning.OperationalCredentials
{
    public class CoreNodeCertificate : Certificate
    {
        private const string NODE_ID = "ABABABAB22222222";
        private const string FABRIC_ID = "FAB000000000001C";

        /// <summary>
        /// This identifier is written into tag 4 of the TLV extensions list.
        /// GenerateCoreCertificate sets it, and so does LoadCoreCertificate when the file's
        /// certificate carries the extension; otherwise it keeps its earlier value.
        /// </summary>
        private static byte[]? _subjectKeyIdentifierBytes = null;

        /// <summary>
        /// The installation's identity protection key: CreateCertificate draws it at random and
        /// LoadCoreCertificate reads it back from the file. A file written before the key was kept
        /// has none, and its devices were given this all-zero key, so it stays for them.
        /// </summary>
        public static byte[] IPK = new byte[16] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        public static byte[] NodeIdBytes;
        public static byte[] FabricIdBytes;
        public static byte[] SubjectKeyIdentifierBytes;

        /// <summary>
        /// default! only silences nullable warnings, so this reads as null until CreateCertificate
        /// or LoadCoreCertificate has run.
        /// </summary>
        public static X509Certificate CoreNodeCert = default!;

        public static AsymmetricCipherKeyPair CoreNodeKeys = default!;

        public static byte[] CoreNodeBytes; // the core node cert in TLV form

        /// <summary>
        /// Filled from NodeIdBytes read by BitConverter in the host's byte order, without
        /// reversing.
        /// </summary>
        public static ulong CoreNodeId;

        /// <summary>
        /// Order matters: GenerateCoreCertificate reads CoreNodeKeys and fills NodeIdBytes,
        /// FabricIdBytes and the subject key identifier. GetCertificateTlvBytes and the CoreNodeId
        /// line both read those afterwards.
        /// </summary>
        public static void CreateCertificate()
        {
            var keys = GenerateKeyPair();
            CoreNodeKeys = keys;

            IPK = new byte[16];
            new SecureRandom().NextBytes(IPK);

            var cert = GenerateCoreCertificate();
            CoreNodeCert = cert;

            var signature = GetSignature(cert);

            CoreNodeBytes = GetCertificateTlvBytes(signature);

            CoreNodeId = BitConverter.ToUInt64(NodeIdBytes, 0);
        }

        public static X509Certificate GenerateCoreCertificate()
        {
            // Fixed serial, one above NocBuilder's starting serial, so every generated core
            // certificate carries this same number.
            var certificateSerialNumber = new Org.BouncyCastle.Math.BigInteger("4628173592084719236");

            // The uncompressed point encoding is hashed here for the key identifier and is later
            // stored as the TLV public key.
            var publicKeyBytes = ((ECPublicKeyParameters)CoreNodeKeys.Public).Q.GetEncoded(false);
            byte[] sha1Hash;

            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                sha1Hash = sha1.ComputeHash(publicKeyBytes);
            }

            // SHA-1 output is already 20 bytes, so Take(20) keeps the whole hash.
            byte[] subjectKeyIdentifier = sha1Hash.Take(20).ToArray();

            List<DerObjectIdentifier> nodeAttributeOIDs = new List<DerObjectIdentifier>();
            List<string> nodeAttributeValues = new List<string>();

            nodeAttributeOIDs.Add(new DerObjectIdentifier(MATTER_NODE_OID));
            nodeAttributeOIDs.Add(new DerObjectIdentifier(MATTER_FABRIC_OID));
            nodeAttributeValues.Add(NODE_ID);
            nodeAttributeValues.Add(FABRIC_ID);

            // Filled here because the TLV conversion reads these bytes after this method returns;
            // for example, FABRIC_ID becomes FA B0 00 00 00 00 00 1C.
            NodeIdBytes = HexHelper.ToByteArray(NODE_ID);
            FabricIdBytes = HexHelper.ToByteArray(FABRIC_ID);

            var subject = new X509Name(nodeAttributeOIDs, nodeAttributeValues);

            List<DerObjectIdentifier> rootAttributeOIDs = new List<DerObjectIdentifier>();
            List<string> rootAttributeValues = new List<string>();

            rootAttributeOIDs.Add(new DerObjectIdentifier(MATTER_ROOT_CERTIFICATE_OID));
            rootAttributeValues.Add(NODE_ID);

            // The issuer name carries a single attribute under the root certificate OID.
            var issuer = new X509Name(rootAttributeOIDs, rootAttributeValues);

            // Set certificate fields
            var certGen = new X509V3CertificateGenerator();
            certGen.SetSerialNumber(certificateSerialNumber);
            certGen.SetPublicKey(CoreNodeKeys.Public);
            certGen.SetSubjectDN(subject);
            certGen.SetIssuerDN(issuer);
            // Both bounds come from the current UTC clock, so each generation gets different
            // validity dates.
            certGen.SetNotBefore(DateTime.UtcNow.AddYears(-1));
            certGen.SetNotAfter(DateTime.UtcNow.AddYears(20));

            // X509v3 extensions
            certGen.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false)); // CA:FALSE
            certGen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature));
            certGen.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.id_kp_clientAuth, KeyPurposeID.id_kp_serverAuth));
            
            var subjectKeyIdentifierExt = new SubjectKeyIdentifier(subjectKeyIdentifier);
            // Kept so the TLV extensions list carries the same identifier as this X.509 extension.
            _subjectKeyIdentifierBytes = subjectKeyIdentifierExt.GetKeyIdentifier();
            certGen.AddExtension(X509Extensions.SubjectKeyIdentifier, false, subjectKeyIdentifierExt);
            
            var authorityKeyIdentifierExt = new AuthorityKeyIdentifier(RootCertificate.AuthorityKeyIdentifierBytes);
            certGen.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, authorityKeyIdentifierExt);

            // Signed with the root private key, so RootCertificate.RootCertKeyPair must be
            // populated before this runs.
            var sigFact = new Asn1SignatureFactory("SHA256WITHECDSA", (ECPrivateKeyParameters)RootCertificate.RootCertKeyPair.Private);

            var newCert = certGen.Generate(sigFact);
            // Also stored here, so calling this method alone replaces the shared certificate but
            // leaves CoreNodeBytes and CoreNodeId unchanged.
            CoreNodeCert = newCert;

            return newCert;
        }

        /// <summary>
        /// Expects the PEM file to hold the certificate first and its private key second, because
        /// the reads below take objects in file order.
        /// </summary>
        public static void LoadCoreCertificate(string filePath)
        {
            // Node and fabric IDs come from the constants, not from the loaded certificate's
            // subject.
            NodeIdBytes = HexHelper.ToByteArray(NODE_ID);
            FabricIdBytes = HexHelper.ToByteArray(FABRIC_ID);
            CoreNodeId = BitConverter.ToUInt64(NodeIdBytes, 0);

            CoreNodeKeys = ReadCertificateAndKey(filePath, out CoreNodeCert);

            // The IPK follows the certificate and key as a third PEM block.
            using (var sr = new StreamReader(filePath))
            {
                var pr = new PemReader(sr);
                pr.ReadPemObject();
                pr.ReadPemObject();
                IPK = pr.ReadPemObject()?.Content ?? new byte[16];
            }

            // GetExtensionValue returns an octet string wrapping the DER extension value, so the
            // inner bytes are parsed again to reach the identifier.
            Asn1OctetString skid = CoreNodeCert.GetExtensionValue(X509Extensions.SubjectKeyIdentifier);
            if (skid != null)
            {
                Asn1Object asn1Object = Asn1Object.FromByteArray(skid.GetOctets());
                var subjectKeyIdentifier = SubjectKeyIdentifier.GetInstance(asn1Object);
                _subjectKeyIdentifierBytes = subjectKeyIdentifier.GetKeyIdentifier(); // raw bytes
            }

            byte[] signature = GetSignature(CoreNodeCert);

            CoreNodeBytes = GetCertificateTlvBytes(signature);
        }

        /// <summary>
        /// Reads a PEM file that holds a certificate first and its private key second, in file order.
        /// </summary>
        internal static AsymmetricCipherKeyPair ReadCertificateAndKey(string filePath, out X509Certificate certificate)
        {
            using (var sr = new StreamReader(filePath))
            {
                var pr = new PemReader(sr);

                // Load certificate
                certificate = (X509Certificate)pr.ReadObject();

                // Load private key
                var keyObj = pr.ReadObject();

                // A PEM key block may yield a full key pair or only a private key; a lone private
                // key is paired with the certificate's public key.
                if (keyObj is AsymmetricCipherKeyPair keyPair)
                {
                    return keyPair;
                }
                else if (keyObj is AsymmetricKeyParameter privateKeyParam)
                {
                    return new AsymmetricCipherKeyPair(certificate.GetPublicKey(), privateKeyParam);
                }
                else
                {
                    // Also reached when the file ends after the certificate, since ReadObject then
                    // returns null.
                    throw new InvalidDataException("No valid private key found in PEM file");
                }
            }
        }

        /// <summary>
        /// Re-encodes CoreNodeCert as a TLV structure with context tags 1 to 11 in order, reading
        /// only shared static fields. It must run after the certificate, keys, ID bytes and subject
        /// key identifier are set. The signature argument is the raw r followed by s form from
        /// GetSignature.
        /// </summary>
        private static byte[] GetCertificateTlvBytes(byte[] signature)
        {
            uint notValidBeforeSeconds     = ToEpochTime(new DateTimeOffset(CoreNodeCert.NotBefore));
            uint notValidAfterSeconds      = ToEpochTime(new DateTimeOffset(CoreNodeCert.NotAfter));
            // BouncyCastle's ToByteArray gives signed big-endian bytes, so a serial whose top bit
            // is set gains a leading zero byte.
            byte[] serialNoBytes           = CoreNodeCert.SerialNumber.ToByteArray();

            var tlvStructure = new TlvStructure();
            tlvStructure.Children.Add(new TlvOctetString (serialNoBytes,       new TlvTag(TagControl.ContextSpecific, 1)));                   // Serial No
            tlvStructure.Children.Add(new TlvUnsignedInteger(1,                new TlvTag(TagControl.ContextSpecific, 2)));                   // Signature Algorithm - ECDSA_WITH_SHA256

            // The issuer list holds one entry, tag 20, the root's rcac-id, as in the signed X.509
            // issuer.
            tlvStructure.Children.Add(new TlvList(new TlvTag(TagControl.ContextSpecific, 3))
            {
                Children    = 
                    {
                        new TlvUnsignedInteger(RootCertificate.RootCertMatterId, new TlvTag(TagControl.ContextSpecific, 20)),
                    },
            });            // using root certificate as the issuer, this is the RDN fo the CA
                
            tlvStructure.Children.Add(new TlvUnsignedInteger(notValidBeforeSeconds,   new TlvTag(TagControl.ContextSpecific, 4)));             // Not Before
            tlvStructure.Children.Add(new TlvUnsignedInteger(notValidAfterSeconds,    new TlvTag(TagControl.ContextSpecific, 5)));             // Not After

            // Reversing before BitConverter makes the hex IDs read as big-endian numbers on a
            // little-endian host. For example, FABRIC_ID's bytes FA B0 00 00 00 00 00 1C are
            // reversed and read as 0xFAB000000000001C.
            var subject = new TlvList(new TlvTag(TagControl.ContextSpecific, 6))
            {
                Children    = 
                    {
                        new TlvUnsignedInteger(BitConverter.ToUInt64(NodeIdBytes.Reverse().ToArray(), 0), new TlvTag(TagControl.ContextSpecific, 17)),
                        new TlvUnsignedInteger(BitConverter.ToUInt64(FabricIdBytes.Reverse().ToArray(), 0), new TlvTag(TagControl.ContextSpecific, 21))
                    },
            };

            tlvStructure.Children.Add(subject);                                                                                              // Subject - the RDN of the node this cert is for
            tlvStructure.Children.Add(new TlvUnsignedInteger(1,              new TlvTag(TagControl.ContextSpecific, 7)));                    // Public key algorithm - EC
            tlvStructure.Children.Add(new TlvUnsignedInteger(1,              new TlvTag(TagControl.ContextSpecific, 8)));                    // Elliptic curve ID - prime256v1
            // This is the same uncompressed point that was hashed for the subject key identifier.
            tlvStructure.Children.Add(new TlvOctetString(((ECPublicKeyParameters)CoreNodeKeys.Public).Q.GetEncoded(false), new TlvTag(TagControl.ContextSpecific, 9)));   // Public key
            // The values under tags 2 and 3 are fixed numbers, not derived from the X.509
            // extensions, so changing the key usages in GenerateCoreCertificate needs a matching
            // edit here.
            tlvStructure.Children.Add(new TlvList(new TlvTag(TagControl.ContextSpecific, 10))
            {
                Children    = 
                    {
                        new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1))
                        {
                            // Basic constraints carry only the isCa flag, matching the CA:FALSE
                            // X.509 extension.
                            Children =
                            {
                                new TlvBoolean(false, new TlvTag(TagControl.ContextSpecific, 1)), // isCa FALSE
                            },
                        },
                        new TlvUnsignedInteger(1, new TlvTag(TagControl.ContextSpecific, 2)),
                        new TlvArray(new TlvTag(TagControl.ContextSpecific, 3))
                        {
                            Children =
                            {
                                new TlvUnsignedInteger(2),
                                new TlvUnsignedInteger(1)
                            },
                        },
                        new TlvOctetString(_subjectKeyIdentifierBytes, new TlvTag(TagControl.ContextSpecific, 4)),       // Subject Key Identifier
                        new TlvOctetString(RootCertificate.AuthorityKeyIdentifierBytes, new TlvTag(TagControl.ContextSpecific, 5)), // Authority Key Identifier
                     }
            });
            // Holds the raw r followed by s bytes, not the DER signature stored in the X.509
            // certificate.
            tlvStructure.Children.Add(new TlvOctetString(signature,     new TlvTag(TagControl.ContextSpecific, 11)));                        // Certificate Signature

            TlvStructure tlv = tlvStructure;

            return TlvSerialiser.Serialise(tlv);
        }
    }
}
