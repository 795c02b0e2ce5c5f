/*
 * Holds the fabric's root CA certificate (RCAC) as shared static state: a key pair, a self-signed
 * X.509 certificate and the same certificate as TLV in RootCertBytes. CreateCertificate makes them
 * anew; LoadRootCertificate reads the certificate and key from the PEM file FabricManager writes.
 * Both then set the key identifier and TLV from the certificate. The root must be ready
 * before the core node certificate or any NOC is made, as it signs them.
 */
using System;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Commissioning.OperationalCredentials
{
    public class RootCertificate : Certificate
    {
        public static X509Certificate RootCert = default!;
        public static AsymmetricCipherKeyPair RootCertKeyPair = default!;
        public static byte[] RootCertBytes; // the root cert in TLV form

        /// <summary>
        /// The root's subject key identifier, which every certificate it signs carries as its
        /// authority key identifier.
        /// </summary>
        public static byte[] AuthorityKeyIdentifierBytes;

        /// <summary>
        /// The rcac-id of the root's subject and of its certificates' issuer. It equals the
        /// controller's own node id, so AddNOC also sends it as the CASE admin subject.
        /// </summary>
        public static readonly ulong RootCertMatterId = Convert.ToUInt64(ROOT_CERTIFICATE_ID, 16);

        public static void CreateCertificate()
        {
            RootCertKeyPair = GenerateKeyPair();
            byte[] keyIdentifier = System.Security.Cryptography.SHA1.HashData(((ECPublicKeyParameters)RootCertKeyPair.Public).Q.GetEncoded(false));
            var name = new X509Name(new List<DerObjectIdentifier> { new DerObjectIdentifier(MATTER_ROOT_CERTIFICATE_OID) }, new List<string> { ROOT_CERTIFICATE_ID });

            var certGen = new X509V3CertificateGenerator();
            certGen.SetSerialNumber(new Org.BouncyCastle.Math.BigInteger(ROOT_CERTIFICATE_SERIAL_NO));
            certGen.SetPublicKey(RootCertKeyPair.Public);
            certGen.SetSubjectDN(name);
            certGen.SetIssuerDN(name);
            certGen.SetNotBefore(DateTime.UtcNow.AddYears(-1));
            certGen.SetNotAfter(DateTime.UtcNow.AddYears(20));

            // Same extensions, in the same order, as the TLV list in SetFromCertificate.
            certGen.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true)); // CA:TRUE
            certGen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign));
            certGen.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifier(keyIdentifier));
            certGen.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifier(keyIdentifier));

            RootCert = certGen.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", RootCertKeyPair.Private));
            SetFromCertificate();
        }

        /// <summary>
        /// Expects the certificate first and its private key second, as SaveCertificateToFile
        /// writes them.
        /// </summary>
        public static void LoadRootCertificate(string filePath)
        {
            RootCertKeyPair = CoreNodeCertificate.ReadCertificateAndKey(filePath, out RootCert);
            SetFromCertificate();
        }

        private static void SetFromCertificate()
        {
            AuthorityKeyIdentifierBytes = SubjectKeyIdentifier.GetInstance(X509ExtensionUtilities.FromExtensionValue(RootCert.GetExtensionValue(X509Extensions.SubjectKeyIdentifier))).GetKeyIdentifier();

            RootCertBytes = GetTlvBytes(RootCert,
                new TlvList { Children = { new TlvUnsignedInteger(RootCertMatterId, new TlvTag(TagControl.ContextSpecific, 20)) } },
                new TlvList { Children = { new TlvUnsignedInteger(RootCertMatterId, new TlvTag(TagControl.ContextSpecific, 20)) } },
                new TlvList
                {
                    Children =
                    {
                        new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1)) { Children = { new TlvBoolean(true, new TlvTag(TagControl.ContextSpecific, 1)) } }, // isCa TRUE
                        new TlvUnsignedInteger(0x60, new TlvTag(TagControl.ContextSpecific, 2)),                   // keyCertSign | cRLSign
                        new TlvOctetString(AuthorityKeyIdentifierBytes, new TlvTag(TagControl.ContextSpecific, 4)), // Subject Key Identifier
                        new TlvOctetString(AuthorityKeyIdentifierBytes, new TlvTag(TagControl.ContextSpecific, 5)), // Authority Key Identifier
                    },
                });
        }
    }
}
