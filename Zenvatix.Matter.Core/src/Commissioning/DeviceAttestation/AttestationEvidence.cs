/*
 * Holds, as settable properties, what the device returned during attestation, together with the
 * challenge and the expected vendor and product IDs.
 */
namespace Zenvatix.Matter.Core.Commissioning.DeviceAttestation
{
    public sealed class AttestationEvidence
    {
        public byte[] Dac { get; set; }

        public byte[] Pai { get; set; }

        public byte[] AttestationElements { get; set; }

        public byte[] AttestationSignature { get; set; }

        public byte[] AttestationNonce { get; set; }

        public byte[] AttestationChallenge { get; set; }

        public ushort VendorId { get; set; }

        public ushort ProductId { get; set; }
    }
}
