/*
 * Result codes for checking a device's attestation. AttestationResult names the one check that
 * passed or failed across the certificate chain, the attestation elements and the certification
 * declaration, while DeviceAttestationStatus gives the overall verdict.
 */
namespace Zenvatix.Matter.Core.Commissioning.DeviceAttestation;

public enum AttestationResult
{
    Success,
    NoTrustStore,
    PaiFormatInvalid,
    DacFormatInvalid,
    PaiVendorIdMismatch,
    DacVendorIdMismatch,
    DacProductIdMismatch,
    AttestationSignatureInvalid,
    PaaNotFound,
    PaaFormatInvalid,
    DacExpired,
    CertificateChainInvalid,
    AttestationElementsMalformed,
    AttestationNonceMismatch,
    CertificationDeclarationMalformed,
    CertificationDeclarationNoKey,
    CertificationDeclarationSignatureInvalid,
    CertificationDeclarationInvalidFormat,
    CertificationDeclarationVendorIdMismatch,
    CertificationDeclarationProductIdMismatch,
    CertificationDeclarationPaaNotAuthorised
}

public enum DeviceAttestationStatus
{
    Verified,
    Development,
    Unverified
}
