/*
 * Holds one attestation root certificate as raw bytes, with a flag that marks it as development or
 * production, both fixed at construction.
 */
using System;

namespace Zenvatix.Matter.Core.Commissioning.DeviceAttestation;

/// <summary>
/// A root certificate to trust for device attestation, and
/// whether it is a development certificate rather than a production one.
/// </summary>
public sealed class AttestationTrustAnchor
{
    public AttestationTrustAnchor(byte[] certificate, bool isDevelopment)
    {
        // A null certificate throws, but an empty array is accepted.
        Certificate = certificate ?? throw new ArgumentNullException(nameof(certificate));
        IsDevelopment = isDevelopment;
    }

    public byte[] Certificate { get; }
    public bool IsDevelopment { get; }
}
