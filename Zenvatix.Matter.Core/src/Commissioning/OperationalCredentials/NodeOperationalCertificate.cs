/*
 * Issues a device's node operational certificate (NOC) for the public key in its CSR: the next node
 * id and serial from NocBuilder, the controller's fabric, signed with the root key. NocBytes holds
 * the TLV form sent in AddNOC. RootCertificate and CoreNodeCertificate must be ready first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Commissioning.OperationalCredentials
{
    /// <summary>
    /// All the work happens in the constructor; only NodeId and the TLV bytes are kept on the
    /// instance.
    /// </summary>
    public class NodeOperationalCertificate : Certificate
    {
        public ulong NodeId { get; }
        public byte[] NocBytes { get; } // the NOC in TLV form

        public NodeOperationalCertificate(Pkcs10CertificationRequest csr)
        {
            // IncrementIds advances the two ids through the refs, and the certificate uses the
            // advanced values, not the ones just read.
            ulong nodeId = NocBuilder.LatestNodeId;
            ulong serialNumber = NocBuilder.LatestNodeSerialNumber;
            NocBuilder.IncrementIds(ref nodeId, ref serialNumber);
            NodeId = nodeId;

            // FabricIdBytes is reversed before BitConverter reads it, so on a little-endian
            // machine the bytes are taken as big-endian. For example, bytes 00 00 00 00 00 00 00
            // 01 give fabric id 1.
            ulong fabricId = BitConverter.ToUInt64(CoreNodeCertificate.FabricIdBytes.Reverse().ToArray(), 0);
            var publicKey = (ECPublicKeyParameters)csr.GetPublicKey();
            // The subject key identifier is the SHA-1 of the uncompressed public key point. It is
            // written into both the X.509 extension and the TLV list.
            byte[] subjectKeyIdentifier = System.Security.Cryptography.SHA1.HashData(publicKey.Q.GetEncoded(false));

            var certGen = new X509V3CertificateGenerator();
            certGen.SetSerialNumber(new Org.BouncyCastle.Math.BigInteger(serialNumber.ToString()));
            certGen.SetPublicKey(publicKey);
            // Node and fabric ids enter the subject as 16 uppercase hex digits; for example, node
            // id 26 becomes 000000000000001A.
            certGen.SetSubjectDN(new X509Name(new List<DerObjectIdentifier> { new DerObjectIdentifier(MATTER_NODE_OID), new DerObjectIdentifier(MATTER_FABRIC_OID) }, new List<string> { nodeId.ToString("X16"), fabricId.ToString("X16") }));
            // The issuer uses the same name the root certificate gives itself as subject, which
            // ties this NOC to that root.
            certGen.SetIssuerDN(new X509Name(new List<DerObjectIdentifier> { new DerObjectIdentifier(MATTER_ROOT_CERTIFICATE_OID) }, new List<string> { ROOT_CERTIFICATE_ID }));
            // Validity starts a year back, so a verifying clock up to a year behind still accepts
            // the certificate, and ends 20 years ahead.
            certGen.SetNotBefore(DateTime.UtcNow.AddYears(-1));
            certGen.SetNotAfter(DateTime.UtcNow.AddYears(20));

            // Same extensions, in the same order, as the TLV list below.
            certGen.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false)); // CA:FALSE
            // Key usage is only DigitalSignature, which the TLV list below encodes as the value 1.
            certGen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature));
            certGen.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.id_kp_clientAuth, KeyPurposeID.id_kp_serverAuth));
            certGen.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifier(subjectKeyIdentifier));
            certGen.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifier(RootCertificate.AuthorityKeyIdentifierBytes));

            // The X.509 certificate is signed first, because GetTlvBytes builds the TLV form from
            // this signed cert.
            var cert = certGen.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", RootCertificate.RootCertKeyPair.Private));

            // The first list names the signing root by its rcac-id under tag 20, and the second
            // names this node and fabric under tags 17 and 21. In the third list, the extended key
            // usages are written as 2 then 1, in the same order as clientAuth then serverAuth
            // above.
            NocBytes = GetTlvBytes(cert,
                new TlvList { Children = { new TlvUnsignedInteger(RootCertificate.RootCertMatterId, new TlvTag(TagControl.ContextSpecific, 20)) } },
                new TlvList
                {
                    Children =
                    {
                        new TlvUnsignedInteger(nodeId, new TlvTag(TagControl.ContextSpecific, 17)),
                        new TlvUnsignedInteger(fabricId, new TlvTag(TagControl.ContextSpecific, 21)),
                    },
                },
                new TlvList
                {
                    Children =
                    {
                        new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1)) { Children = { new TlvBoolean(false, new TlvTag(TagControl.ContextSpecific, 1)) } }, // isCa FALSE
                        new TlvUnsignedInteger(1, new TlvTag(TagControl.ContextSpecific, 2)),                                  // digitalSignature
                        new TlvArray(new TlvTag(TagControl.ContextSpecific, 3)) { Children = { new TlvUnsignedInteger(2), new TlvUnsignedInteger(1) } }, // clientAuth, serverAuth
                        new TlvOctetString(subjectKeyIdentifier, new TlvTag(TagControl.ContextSpecific, 4)),
                        new TlvOctetString(RootCertificate.AuthorityKeyIdentifierBytes, new TlvTag(TagControl.ContextSpecific, 5)),
                    },
                });
        }
    }
}
