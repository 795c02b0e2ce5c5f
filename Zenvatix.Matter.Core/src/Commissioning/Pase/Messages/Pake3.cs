/*
 * Pake3 message model: holds cA and serialises it as a TLV structure at context tag 1, the same
 * layout as Pake1.
 */
using System;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Commissioning.Pase.Messages
{
    /// <summary>
    /// PASE PAKE3 message - the final message of the SPAKE2+ handshake,
    /// carrying cA (our confirmation tag).
    /// </summary>
    public class Pake3
    {
        public byte[] CA { get; set; }

        public Pake3(byte[] ca)
        {
            // cA must be non-null; PaseManager passes the value from ComputeSecretAndVerifiers.
            CA = ca ?? throw new ArgumentNullException(nameof(ca));
        }

        public byte[] GetTlvBytes()
        {
            var tlvStructure = new TlvStructure
            {
                Children =
                {
                    new TlvOctetString(CA, new TlvTag(TagControl.ContextSpecific, 1)),
                }
            };

            return TlvSerialiser.Serialise(tlvStructure);
        }
    }
}
