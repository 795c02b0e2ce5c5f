/*
 * Attribute and command ids for the operational credentials cluster.
 */

namespace Zenvatix.Matter.Core.Utilities.Clusters;

public enum OperationalCredentialsClusterAttribute : byte
{
    Nocs = 0x00,
    Fabrics = 0x01,
    SupportedFabrics = 0x02,
    CommissionedFabrics = 0x03,
    TrustedRootCertificates = 0x04,
    CurrentFabricIndex = 0x05
}

/// <summary>
/// Ids 0x00 to 0x05 alternate between request and response. AddNoc 0x06 and UpdateNoc 0x07 are both
/// requests, and both are answered by NocResponse 0x08, which breaks the even and odd pattern.
/// </summary>
public enum OperationalCredentialsClusterCommand : byte
{
    AttestationRequest = 0x00,
    AttestationResponse = 0x01,
    CertificateChainRequest = 0x02,
    CertificateChainResponse = 0x03,
    CsrRequest = 0x04,
    CsrResponse = 0x05,
    AddNoc = 0x06,
    UpdateNoc = 0x07,
    NocResponse = 0x08,
    UpdateFabricLabel = 0x09,
    RemoveFabric = 0x0a,
    AddTrustedRootCertificate = 0x0b
}
