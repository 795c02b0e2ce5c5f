/*
 * Turns the result code of an attestation check, plus a flag for development certificates, into a
 * three-way status and a sentence to show the user. Status and Message are worked out on every
 * read from the two values fixed in the constructor, so a verdict never changes once it is built.
 * Describe maps each result code to a sentence and is static, so it can be called without a
 * verdict.
 */
namespace Zenvatix.Matter.Core.Commissioning.DeviceAttestation
{
    public sealed class AttestationVerdict
    {
        /// <summary>
        /// Used instead of Describe's success sentence only when the check succeeded and the device
        /// is flagged as development; a development device that failed gets the failure's own
        /// sentence.
        /// </summary>
        private const string DEVELOPMENT =
            "It carries development certificates, so it is running test firmware rather than a certified product.";

        /// <summary>
        /// isDevelopment defaults to false, so a verdict built from a result alone reports Verified
        /// on success.
        /// </summary>
        public AttestationVerdict(AttestationResult result, bool isDevelopment = false)
        {
            Result = result;
            IsDevelopment = isDevelopment;
        }

        public AttestationResult Result { get; }

        public bool IsDevelopment { get; }

        public DeviceAttestationStatus Status
        {
            get
            {
                // Any failure gives Unverified whatever IsDevelopment says, so the flag only
                // matters after a successful check; for example (CertificateChainInvalid, true) is
                // Unverified, not Development.
                if (Result != AttestationResult.Success)
                    return DeviceAttestationStatus.Unverified;

                return IsDevelopment ? DeviceAttestationStatus.Development : DeviceAttestationStatus.Verified;
            }
        }

        /// <summary>
        /// Follows the same split as Status: (Success, true) gives the development sentence,
        /// (Success, false) gives Describe's verified sentence, and every failure goes to Describe.
        /// </summary>
        public string Message =>
            Result == AttestationResult.Success && IsDevelopment ? DEVELOPMENT : Describe(Result);

        public static string Describe(AttestationResult result)
        {
            switch (result)
            {
                case AttestationResult.Success:
                    return "Its certificates were verified.";
                case AttestationResult.NoTrustStore:
                    return "There is no list of trusted Matter manufacturers to check it against.";
                // Several codes share one sentence, so the user learns what kind of problem it is
                // rather than which certificate or field caused it.
                case AttestationResult.PaiFormatInvalid:
                case AttestationResult.DacFormatInvalid:
                case AttestationResult.PaaFormatInvalid:
                    return "Its attestation certificates are not in the form Matter requires.";
                case AttestationResult.PaiVendorIdMismatch:
                case AttestationResult.DacVendorIdMismatch:
                case AttestationResult.DacProductIdMismatch:
                    return "Its attestation certificates disagree about which vendor or product it is.";
                case AttestationResult.AttestationSignatureInvalid:
                    return "It could not prove that it holds the key for its attestation certificate.";
                case AttestationResult.PaaNotFound:
                    return "Its certificates do not lead back to any manufacturer the Matter ledger lists.";
                case AttestationResult.DacExpired:
                    return "Its attestation certificate has expired.";
                case AttestationResult.CertificateChainInvalid:
                    return "Its attestation certificates are not correctly signed by its manufacturer.";
                case AttestationResult.AttestationElementsMalformed:
                case AttestationResult.CertificationDeclarationMalformed:
                case AttestationResult.CertificationDeclarationInvalidFormat:
                    return "Its attestation response could not be read.";
                case AttestationResult.AttestationNonceMismatch:
                    return "Its attestation response was not made for this request.";
                case AttestationResult.CertificationDeclarationNoKey:
                    return "Its certification declaration is not signed by a key the CSA lists.";
                case AttestationResult.CertificationDeclarationSignatureInvalid:
                    return "The signature on its certification declaration is not valid.";
                case AttestationResult.CertificationDeclarationVendorIdMismatch:
                case AttestationResult.CertificationDeclarationProductIdMismatch:
                    return "Its certification declaration is for a different vendor or product.";
                case AttestationResult.CertificationDeclarationPaaNotAuthorised:
                    return "Its certification declaration does not allow the manufacturer certificate it uses.";
                // Any result not listed above, including an integer cast to the enum that matches
                // no named value, gets this generic sentence.
                default:
                    return "Its certificates could not be verified.";
            }
        }
    }
}
