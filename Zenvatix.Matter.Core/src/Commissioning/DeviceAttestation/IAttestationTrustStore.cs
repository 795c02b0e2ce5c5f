using System.Threading.Tasks;

namespace Zenvatix.Matter.Core.Commissioning.DeviceAttestation;

/// <summary>
/// Resolves trust anchors used when verifying a Matter device's DAC chain and
/// Certification Declaration (spec §6.2.2.2). Implementations provide the
/// PAA/CD-signer certificates; the host application supplies them.
/// </summary>
public interface IAttestationTrustStore
{
    /// <summary>Locates the PAA with the specified Subject Key Identifier, or returns null if unknown.</summary>
    Task<AttestationTrustAnchor?> FindPaaAsync(byte[] subjectKeyId);

    /// <summary>Locates the CD-signing certificate with the specified Subject Key Identifier, or returns null if unknown.</summary>
    Task<AttestationTrustAnchor?> FindCertificationDeclarationSignerAsync(byte[] subjectKeyId);
}
