/*
 * Decides whether a device's attestation evidence shows an authentic part and returns a verdict
 * with a result code and a development flag. VerifyAsync checks the steps in a fixed order and
 * stops at the first failure: it parses and format-checks the PAI and DAC, compares their vendor
 * and product ids, and checks the device signature. It then looks up the PAA in the trust store by
 * the PAI's authority key id and checks the chain and the nonce. Last, it checks the CMS-wrapped
 * Certification Declaration against a signer from the same store. The nested VendorProduct reads
 * the ids from certificate subjects, either from the Matter OIDs or from legacy CN prefixes.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Zenvatix.Matter.Core.Commissioning.DeviceAttestation
{
    /// <summary>
    /// Device attestation: is this an authentic part?
    ///
    ///   1. The DAC and PAI are well-formed X.509 v3 ECDSA P-256 certificates for their roles.
    ///   2. The DAC and PAI vendor/product IDs agree with each other.
    ///   3. The device signature over the attestation elements and challenge verifies under the DAC key.
    ///   4. The chain DAC → PAI → PAA verifies, anchored to an installed PAA, and the DAC is valid now.
    ///   5. The returned nonce is the one we sent.
    ///   6. The Certification Declaration is signed by a recognised signer and its Vendor/Product IDs
    ///      match the evidence, the DAC and the PAI; its authorised PAA list, when present, names the PAA.
    /// </summary>
    public sealed class DeviceAttestationVerifier
    {
        /// <summary>Matter vendor ID attribute OID.</summary>
        private const string VENDOR_ID_OID = "1.3.6.1.4.1.37244.2.1";
        /// <summary>Matter product ID attribute OID.</summary>
        private const string PRODUCT_ID_OID = "1.3.6.1.4.1.37244.2.2";
        /// <summary>
        /// Used only when a subject has no Matter vendor or product OID; the four hex digits after
        /// the prefix in a CN value give the id.
        /// </summary>
        private const string LEGACY_VENDOR_ID_PREFIX = "Mvid:";
        private const string LEGACY_PRODUCT_ID_PREFIX = "Mpid:";
        private const int ID_HEX_DIGITS = 4;

        private const string ECDSA_WITH_SHA256_OID = "1.2.840.10045.4.3.2"; // Matter attestation signature
        private const string SHA256_OID = "2.16.840.1.101.3.4.2.1";
        private const string ID_DATA_OID = "1.2.840.113549.1.7.1";
        private const string ID_SIGNED_DATA_OID = "1.2.840.113549.1.7.2";

        /// <summary>
        /// The CMS SignedData version the declaration envelope must declare.
        /// </summary>
        private const int CMS_VERSION = 3;
        private const int FORMAT_VERSION = 1;
        /// <summary>Certification types below this value are accepted.</summary>
        private const int CERTIFICATION_TYPE_LIMIT = 3;
        /// <summary>
        /// A declaration of this certification type makes an otherwise successful verdict a
        /// development one.
        /// </summary>
        private const byte DEVELOPMENT_CERTIFICATION_TYPE = 0;
        /// <summary>A raw R‖S Matter attestation signature: two 256-bit integers.</summary>
        private const int RAW_SIGNATURE_LENGTH = 64;
        private const int CERTIFICATE_VERSION = 3;
        /// <summary>
        /// Loaded once and shared; each certificate's public key curve is compared against it.
        /// </summary>
        private static readonly X9ECParameters P256 = ECNamedCurveTable.GetByName("secp256r1");
        /// <summary>
        /// Bit positions in the X.509 KeyUsage array (digitalSignature, keyCertSign, cRLSign), and
        /// the basic-constraints value that marks a certificate that is not a CA.
        /// </summary>
        private const int DIGITAL_SIGNATURE = 0;
        private const int KEY_CERT_SIGN = 5;
        private const int CRL_SIGN = 6;
        private const int NOT_A_CA = -1;

        /// <summary>
        /// May be null; VerifyAsync then fails with NoTrustStore rather than throwing.
        /// </summary>
        private readonly IAttestationTrustStore _trustStore;

        public DeviceAttestationVerifier(IAttestationTrustStore trustStore) => _trustStore = trustStore;

        /// <summary>
        /// Each check returns a failed verdict as soon as it fails, so the result code names the
        /// earliest failing step. Only a full pass reaches the development decision at the end.
        /// </summary>
        public async Task<AttestationVerdict> VerifyAsync(AttestationEvidence evidence)
        {
            if (evidence == null) throw new ArgumentNullException(nameof(evidence));

            // Checked per call, after the evidence null check, so a null evidence throws even when
            // no store is installed.
            if (_trustStore == null) return Fail(AttestationResult.NoTrustStore);

            // ---- The certificates themselves -------------------------------------------------
            if (!TryParse(evidence.Pai, out X509Certificate pai) || !HasValidFormat(pai, CertificateRole.Pai))
                return Fail(AttestationResult.PaiFormatInvalid);
            // The PAI is checked first, so when both certificates are bad the PAI failure is the
            // one reported.
            if (!TryParse(evidence.Dac, out X509Certificate dac) || !HasValidFormat(dac, CertificateRole.Dac))
                return Fail(AttestationResult.DacFormatInvalid);

            // ---- DAC and PAI agree ------------------------------------------------------------
            // (The declaration's own fields are checked once it has been parsed, below.)
            if (!VendorProduct.TryRead(dac, out VendorProduct dacIds)
                || dacIds.VendorId == null || dacIds.ProductId == null)
                return Fail(AttestationResult.DacFormatInvalid);
            // The PAI must carry a vendor id, but its product id is optional; a PAI without one
            // covers every product of that vendor.
            if (!VendorProduct.TryRead(pai, out VendorProduct paiIds)
                || paiIds.VendorId == null)
                return Fail(AttestationResult.PaiFormatInvalid);
            // Both ids are ushort?, and the DAC's were already required non-null, so this compares
            // the values.
            if (dacIds.VendorId != paiIds.VendorId) return Fail(AttestationResult.DacVendorIdMismatch);
            if (paiIds.ProductId != null && paiIds.ProductId != dacIds.ProductId)
                return Fail(AttestationResult.DacProductIdMismatch);

            // ---- The device signature over the attestation elements ---------------------------
            if (!IsSignedByDac(dac, evidence)) return Fail(AttestationResult.AttestationSignatureInvalid);

            // ---- The chain, from an installed PAA ---------------------------------------------
            byte[] paaKeyId = AuthorityKeyId(pai);
            // The PAA is found by the PAI's authority key identifier; a PAI without that extension
            // ends as PaaNotFound without querying the store.
            AttestationTrustAnchor paaAnchor = paaKeyId == null ? null : await _trustStore.FindPaaAsync(paaKeyId).ConfigureAwait(false);
            if (paaAnchor == null || !TryParse(paaAnchor.Certificate, out X509Certificate paa))
                return Fail(AttestationResult.PaaNotFound);
            // A PAA must not carry a product id, and must pass the trust-anchor format check.
            if (!VendorProduct.TryRead(paa, out VendorProduct paaIds) || paaIds.ProductId != null
                || !HasValidFormat(paa, CertificateRole.Paa))
                return Fail(AttestationResult.PaaFormatInvalid);
            // A PAA without a vendor id accepts any PAI vendor; one with a vendor id must match
            // the PAI's.
            if (paaIds.VendorId != null && paaIds.VendorId != paiIds.VendorId)
                return Fail(AttestationResult.PaiVendorIdMismatch);
            // Only the DAC is checked against the current clock here; the PAI and PAA are checked
            // inside IsChain at the DAC's notBefore time.
            if (!dac.IsValidNow) return Fail(AttestationResult.DacExpired);
            // Every certificate in the chain, not only the DAC's — an expired PAI or PAA fails it too.
            if (!IsChain(dac, pai, paa, dac.NotBefore))
                return Fail(AttestationResult.CertificateChainInvalid);

            // ---- The replay nonce -------------------------------------------------------------
            if (!AttestationElements.TryParse(evidence.AttestationElements, out AttestationElements elements))
                return Fail(AttestationResult.AttestationElementsMalformed);
            // A missing expected nonce fails rather than matching; the comparison is byte by byte.
            if (evidence.AttestationNonce == null
                || !elements.AttestationNonce.SequenceEqual(evidence.AttestationNonce))
                return Fail(AttestationResult.AttestationNonceMismatch);

            // ---- The Certification Declaration ------------------------------------------------
            DeclarationCheck declaration = await VerifyDeclarationAsync(elements.CertificationDeclaration).ConfigureAwait(false);
            // Any envelope, signer or format failure from the declaration is passed through as the
            // verdict's result.
            if (declaration.Result != AttestationResult.Success) return Fail(declaration.Result);
            // The DAC and PAI ids read earlier are reused here, so the declaration is compared
            // against the same values that passed the chain checks.
            AttestationResult payload = CheckDeclarationPayload(declaration.Elements, dacIds,
                                                                paiIds, paa, evidence);
            if (payload != AttestationResult.Success) return Fail(payload);

            // Any one development source is enough: a development PAA, a development declaration
            // signer, or certification type 0.
            bool isDevelopment = paaAnchor.IsDevelopment || declaration.SignerIsDevelopment
                                 || declaration.Elements.CertificationType == DEVELOPMENT_CERTIFICATION_TYPE;
            return new AttestationVerdict(AttestationResult.Success, isDevelopment);
        }

        /// <summary>
        /// Failed verdicts never carry the development flag.
        /// </summary>
        private static AttestationVerdict Fail(AttestationResult result)
            => new AttestationVerdict(result, false);

        // ---------------------------------------------------------------------- certificates

        private static bool TryParse(byte[] der, out X509Certificate certificate)
        {
            // Assigned first so the out value is null on every false return.
            certificate = null;
            if (der == null || der.Length == 0) return false;
            try
            {
                // Any parser exception is reported as false, as are null and empty input, so
                // callers map every parse failure to their own result code.
                certificate = new X509CertificateParser().ReadCertificate(der);
                return certificate != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// X.509 v3, ECDSA P-256, SHA-256, a subject key identifier, and basic constraints / key usage
        /// critical and correct for the role.
        /// </summary>
        private static bool HasValidFormat(X509Certificate certificate, CertificateRole role)
        {
            // The cheap field checks come before the extension checks; a missing subject key
            // identifier fails every role.
            if (certificate.Version != CERTIFICATE_VERSION
                || certificate.SigAlgOid != ECDSA_WITH_SHA256_OID
                || !IsP256(certificate)
                || SubjectKeyId(certificate) == null) return false;

            // Basic constraints and key usage must both be present and marked critical; a
            // non-critical copy does not count.
            ISet<string> critical = certificate.GetCriticalExtensionOids();
            if (critical == null || !critical.Contains(X509Extensions.BasicConstraints.Id)
                || !critical.Contains(X509Extensions.KeyUsage.Id)) return false;

            // GetKeyUsage returns null when the extension is absent, which fails the format.
            bool[] keyUsage = certificate.GetKeyUsage();
            if (keyUsage == null) return false;
            // -1 for a certificate that is not a CA, otherwise the CA's path length constraint.
            int basicConstraints = certificate.GetBasicConstraints();
            switch (role)
            {
                // The DAC needs an authority key identifier as well, and a digitalSignature bit so
                // its key can sign attestation elements.
                case CertificateRole.Dac:
                    // The DAC is an end-entity certificate: not a CA, and it does not sign CRLs.
                    return basicConstraints == NOT_A_CA
                        && AuthorityKeyId(certificate) != null
                        && keyUsage[DIGITAL_SIGNATURE] && !keyUsage[KEY_CERT_SIGN] && !keyUsage[CRL_SIGN];
                // A path length of exactly 0 means the PAI may sign only end-entity certificates
                // such as the DAC.
                case CertificateRole.Pai:
                    // A subordinate CA with a path length of zero and both sign bits.
                    return basicConstraints == 0 && AuthorityKeyId(certificate) != null
                        && keyUsage[KEY_CERT_SIGN] && keyUsage[CRL_SIGN];
                // The PAA needs no authority key identifier and may have any path length, as long
                // as it is a CA.
                default:
                    // A trust anchor: a CA with both sign bits.
                    return basicConstraints != NOT_A_CA && keyUsage[KEY_CERT_SIGN] && keyUsage[CRL_SIGN];
            }
        }

        /// <summary>The certificate's own key is on the P-256 curve (not, say, secp384r1 by mistake).</summary>
        private static bool IsP256(X509Certificate certificate)
        {
            try
            {
                // A non-EC key gives false through the type pattern; a key that cannot be decoded
                // throws and also gives false.
                return certificate.GetPublicKey() is ECPublicKeyParameters key
                       && P256.Curve.Equals(key.Parameters.Curve);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static byte[] SubjectKeyId(X509Certificate certificate)
        {
            // GetExtensionValue returns the extension's DER-encoded octet string, so the inner
            // octets are parsed again to reach the identifier.
            Asn1OctetString extension = certificate.GetExtensionValue(X509Extensions.SubjectKeyIdentifier);
            return extension == null
                ? null
                : SubjectKeyIdentifier.GetInstance(Asn1Object.FromByteArray(extension.GetOctets())).GetKeyIdentifier();
        }

        /// <summary>
        /// Same unwrapping as SubjectKeyId; the key identifier field of the authority key
        /// identifier is returned, or null when the extension is absent.
        /// </summary>
        private static byte[] AuthorityKeyId(X509Certificate certificate)
        {
            Asn1OctetString extension = certificate.GetExtensionValue(X509Extensions.AuthorityKeyIdentifier);
            return extension == null
                ? null
                : AuthorityKeyIdentifier.GetInstance(Asn1Object.FromByteArray(extension.GetOctets())).GetKeyIdentifier();
        }

        // ---------------------------------------------------------------------- the device signature

        /// <summary>
        /// The raw ECDSA signature over the SHA-256 digest of attestation elements ‖ attestation
        /// challenge, under the DAC's own key.
        /// </summary>
        private static bool IsSignedByDac(X509Certificate dac, AttestationEvidence evidence)
        {
            // Only the fixed 64-byte raw form is accepted; a DER-encoded ECDSA signature has a
            // different length and fails here.
            byte[] signature = evidence.AttestationSignature;
            if (signature == null || signature.Length != RAW_SIGNATURE_LENGTH
                || evidence.AttestationElements == null || evidence.AttestationChallenge == null)
                return false;

            try
            {
                // The signed message is the elements followed directly by the challenge, with no
                // separator or length prefix.
                byte[] digest = DigestUtilities.CalculateDigest(
                    "SHA-256", evidence.AttestationElements.Concat(evidence.AttestationChallenge).ToArray());

                // The plain ECDSA signer takes a precomputed digest, which is why the SHA-256 hash
                // is computed separately above.
                var signer = new ECDsaSigner();
                signer.Init(false, dac.GetPublicKey()); // verification, the DAC's public key
                // With 64 bytes, half is 32: bytes 0–31 give R and bytes 32–63 give S, each read
                // as an unsigned big-endian integer.
                int half = signature.Length / 2;
                return signer.VerifySignature(
                    digest,
                    new BigInteger(1, signature, 0, half),
                    new BigInteger(1, signature, half, half));
            }
            catch (Exception)
            {
                return false;
            }
        }

        // ---------------------------------------------------------------------- the X.509 chain

        /// <summary>The signature direction (DAC under PAI under PAA), with the PAI and PAA valid at the given time.</summary>
        private static bool IsChain(X509Certificate dac, X509Certificate pai, X509Certificate paa, DateTime at)
            => IsIssuedBy(dac, pai) && IsIssuedBy(pai, paa) && IsIssuedBy(paa, paa)
               && pai.IsValid(at) && paa.IsValid(at);

        /// <summary>
        /// The names must match before the signature is tried, so a certificate whose key happens
        /// to verify still fails under the wrong issuer name.
        /// </summary>
        private static bool IsIssuedBy(X509Certificate certificate, X509Certificate issuer)
        {
            if (!certificate.IssuerDN.Equivalent(issuer.SubjectDN)) return false;
            try
            {
                // Verify throws rather than returning false when the signature does not match.
                certificate.Verify(issuer.GetPublicKey());
                return true;
            }
            catch (Exception)
            {
                return false; // not the key that signed it
            }
        }

        // ---------------------------------------------------------------------- the Certification Declaration

        /// <summary>
        /// The CD is a CMS SignedData envelope that verifies under a recognised signer key and then
        /// carries the values compared against the device.
        /// </summary>
        private async Task<DeclarationCheck> VerifyDeclarationAsync(byte[] envelope)
        {
            // Declared outside the try so that parsing exceptions map to Malformed while later
            // failures get their own result codes.
            SignerInfo signer;
            byte[] content;
            try
            {
                // Any exception in this block, including a null or truncated envelope, is reported
                // as CertificationDeclarationMalformed.
                ContentInfo outer = ContentInfo.GetInstance(Asn1Object.FromByteArray(envelope));
                if (outer.ContentType.Id != ID_SIGNED_DATA_OID)
                    return Declaration(AttestationResult.CertificationDeclarationMalformed);
                SignedData signedData = SignedData.GetInstance(outer.Content);
                // Exactly one signer, CMS version 3, and plain data as the encapsulated content
                // type.
                if (signedData.SignerInfos.Count != 1 || signedData.Version.IntValueExact != CMS_VERSION
                    || signedData.EncapContentInfo.ContentType.Id != ID_DATA_OID)
                    return Declaration(AttestationResult.CertificationDeclarationMalformed);
                signer = SignerInfo.GetInstance(signedData.SignerInfos[0]);
                // Content that is detached or not an octet string gives null, which is rejected
                // below.
                content = (signedData.EncapContentInfo.Content as Asn1OctetString)?.GetOctets();
            }
            catch (Exception)
            {
                return Declaration(AttestationResult.CertificationDeclarationMalformed);
            }

            // Signed attributes are refused, because IsDeclarationSignedBy checks the signature
            // over the raw content and would not match a signature over signed attributes.
            if (content == null || signer.SignedAttrs != null
                || signer.DigestAlgorithm.Algorithm.Id != SHA256_OID
                || signer.SignatureAlgorithm.Algorithm.Id != ECDSA_WITH_SHA256_OID)
                return Declaration(AttestationResult.CertificationDeclarationMalformed);

            // The signer is found by key identifier only; an issuer-and-serial signer identifier
            // gives null and ends as CertificationDeclarationNoKey.
            byte[] keyId = SignerKeyId(signer);
            AttestationTrustAnchor anchor = keyId == null ? null
                                                          : await _trustStore.FindCertificationDeclarationSignerAsync(keyId).ConfigureAwait(false);
            if (anchor == null || !TryParse(anchor.Certificate, out X509Certificate signerCertificate))
                return Declaration(AttestationResult.CertificationDeclarationNoKey);

            // The signature is checked before the content is parsed, so unsigned content is never
            // read for values.
            if (!IsDeclarationSignedBy(signerCertificate, content, signer.Signature.GetOctets()))
                return Declaration(AttestationResult.CertificationDeclarationSignatureInvalid);

            if (!CertificationElements.TryParse(content, out CertificationElements elements))
                return Declaration(AttestationResult.CertificationDeclarationInvalidFormat);

            // SignerIsDevelopment carries the anchor's flag into the final development decision.
            return new DeclarationCheck { Result = AttestationResult.Success, Elements = elements,
                                          SignerIsDevelopment = anchor.IsDevelopment };
        }

        /// <summary>
        /// Leaves Elements null, so callers read Elements only when Result is Success.
        /// </summary>
        private static DeclarationCheck Declaration(AttestationResult result)
            => new DeclarationCheck { Result = result };

        private static byte[] SignerKeyId(SignerInfo signer)
        {
            SignerIdentifier identifier = signer.SignerID;
            // In CMS, the tagged choice of SignerIdentifier is the subjectKeyIdentifier; the
            // untagged choice is issuer-and-serial.
            return identifier.IsTagged ? Asn1OctetString.GetInstance(identifier.ID).GetOctets() : null;
        }

        /// <summary>
        /// ecdsa-with-SHA256 with plain signed data: the signature is over the encapsulated content itself,
        /// there being no signed attributes.
        /// </summary>
        private static bool IsDeclarationSignedBy(X509Certificate signerCertificate, byte[] content, byte[] signature)
        {
            try
            {
                // Unlike the device signature, this signer hashes the content itself and expects
                // the DER-encoded ECDSA signature found in CMS.
                ISigner verifier = SignerUtilities.GetSigner("SHA-256withECDSA");
                verifier.Init(false, signerCertificate.GetPublicKey());
                verifier.BlockUpdate(content, 0, content.Length);
                return verifier.VerifySignature(signature);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // ---------------------------------------------------------------------- DAC, PAI, PAA and CD values

        private sealed class DeclarationCheck
        {
            /// <summary>
            /// Result is Success only when Elements is set.
            /// </summary>
            public AttestationResult Result { get; set; }
            public CertificationElements Elements { get; set; }
            public bool SignerIsDevelopment { get; set; }
        }

        /// <summary>
        /// The declaration's values against the evidence, the DAC, the PAI and the PAA.
        /// </summary>
        private static AttestationResult CheckDeclarationPayload(
            CertificationElements declaration, VendorProduct dac, VendorProduct pai, X509Certificate paa,
            AttestationEvidence evidence)
        {
            // A supported format and certification type, and the two origin fields either both present
            // or both absent.
            if (declaration.FormatVersion != FORMAT_VERSION
                || declaration.CertificationType >= CERTIFICATION_TYPE_LIMIT
                || declaration.DacOriginVendorId.HasValue != declaration.DacOriginProductId.HasValue)
                return AttestationResult.CertificationDeclarationInvalidFormat;

            // The declaration's vendor id must equal the vendor id in the evidence, and the
            // evidence's product id must be in its product list.
            if (declaration.VendorId != evidence.VendorId)
                return AttestationResult.CertificationDeclarationVendorIdMismatch;
            if (!declaration.ProductIds.Contains(evidence.ProductId))
                return AttestationResult.CertificationDeclarationProductIdMismatch;

            // When both origin fields are present they take the place of the declaration's own ids
            // in the DAC and PAI comparisons.
            if (declaration.DacOriginVendorId.HasValue)
            {
                // The declaration names the DAC's origin: the DAC and PAI must carry those ids.
                if (dac.VendorId != declaration.DacOriginVendorId
                    || pai.VendorId != declaration.DacOriginVendorId)
                    return AttestationResult.CertificationDeclarationVendorIdMismatch;
                // As elsewhere, a PAI without a product id is not compared.
                if (dac.ProductId != declaration.DacOriginProductId
                    || (pai.ProductId != null && pai.ProductId != declaration.DacOriginProductId))
                    return AttestationResult.CertificationDeclarationProductIdMismatch;
            }
            else
            {
                // No origin fields: the DAC and its PAI must carry the declaration's own ids.
                if (!(dac.VendorId == declaration.VendorId && pai.VendorId == declaration.VendorId))
                    return AttestationResult.CertificationDeclarationVendorIdMismatch;
                // The DAC's product id was required non-null in VerifyAsync, so Value cannot throw
                // here.
                if (!(declaration.ProductIds.Contains(dac.ProductId.Value)
                      && (pai.ProductId == null || declaration.ProductIds.Contains(pai.ProductId.Value))))
                    return AttestationResult.CertificationDeclarationProductIdMismatch;
            }

            // Absent means no restriction; when present (even empty) the PAA must be listed.
            if (declaration.AuthorisedPaaList != null)
            {
                // HasValidFormat already required a subject key identifier on the PAA, so this is
                // non-null.
                byte[] paaKeyId = SubjectKeyId(paa); // the PAA's own Subject Key Identifier
                // An empty list therefore rejects every PAA.
                if (!declaration.AuthorisedPaaList.Any(authorised => authorised.SequenceEqual(paaKeyId)))
                    return AttestationResult.CertificationDeclarationPaaNotAuthorised;
            }

            return AttestationResult.Success;
        }

        /// <summary>Vendor and product identifiers read from a certificate subject.</summary>
        private sealed class VendorProduct
        {
            /// <summary>
            /// Null means the subject carries neither the Matter OID nor the legacy CN form.
            /// </summary>
            public ushort? VendorId { get; private set; }
            public ushort? ProductId { get; private set; }

            /// <summary>Reads the Matter identifiers from the subject, each either absent or a four-digit hex value.</summary>
            public static bool TryRead(X509Certificate certificate, out VendorProduct ids)
            {
                // Stays null on failure; a malformed vendor id stops before the product id is
                // read.
                ids = null;
                X509Name subject = certificate.SubjectDN;
                // Read once and shared by both TryReadId calls.
                IList<string> commonNames = subject.GetValueList(X509Name.CN);

                // The Matter OID is used when present; only when it is absent is the legacy CN
                // spelling read.
                if (!TryReadId(subject, VENDOR_ID_OID, commonNames, LEGACY_VENDOR_ID_PREFIX, out ushort? vendorId)
                    || !TryReadId(subject, PRODUCT_ID_OID, commonNames, LEGACY_PRODUCT_ID_PREFIX, out ushort? productId))
                    return false;

                ids = new VendorProduct { VendorId = vendorId, ProductId = productId };
                return true;
            }

            private static bool TryReadId(X509Name subject, string oid, IList<string> commonNames,
                                          string legacyPrefix, out ushort? id)
            {
                // An absent id is a successful read with a null value; false is kept for malformed
                // values.
                id = null;

                // More than one OID value is malformed.
                IList<string> oids = subject.GetValueList(new DerObjectIdentifier(oid));
                // A single OID value must be exactly four hex digits; the CN values are not
                // consulted even if they hold a legacy prefix.
                if (oids.Count > 1) return false;
                if (oids.Count == 1)
                {
                    if (!TryParseHex(oids[0], out ushort parsed)) return false;
                    id = parsed;
                    return true;
                }

                // Without the OID, the first CN value carrying the legacy prefix supplies the id.
                foreach (string commonName in commonNames)
                {
                    // The prefix may appear anywhere in the CN value. For "Device Mvid:FFF1
                    // Mpid:8000" the vendor prefix is found at index 7.
                    int index = commonName.IndexOf(legacyPrefix, StringComparison.Ordinal);
                    if (index < 0) continue;

                    // Continuing the example, index becomes 12 and the four characters from there,
                    // "FFF1", give 65521.
                    index += legacyPrefix.Length;
                    // Fewer than four characters after the prefix, or any non-hex character among
                    // them, makes the subject malformed instead of skipping to the next CN value.
                    if (commonName.Length < index + ID_HEX_DIGITS
                        || !TryParseHex(commonName.Substring(index, ID_HEX_DIGITS), out ushort value))
                        return false;
                    id = value;
                    return true;
                }
                // Neither form found, so the id stays null and the read succeeds.
                return true; // absent
            }

            /// <summary>Parses Matter's hex-in-a-string ids: "FFF1", exactly four digits.</summary>
            private static bool TryParseHex(string value, out ushort parsed)
            {
                // The length and digit checks leave only values from 0000 to FFFF, so TryParse
                // cannot overflow a ushort.
                parsed = 0;
                // Only hex digits: "0xFFF1" and "   FFF1 " are rejected as malformed.
                return value.Length == ID_HEX_DIGITS && value.All(Uri.IsHexDigit)
                       && ushort.TryParse(value, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out parsed);
            }
        }

        /// <summary>
        /// Chooses the basic-constraints and key-usage rules applied by HasValidFormat.
        /// </summary>
        private enum CertificateRole { Dac, Pai, Paa }
    }
}
