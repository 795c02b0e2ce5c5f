/*
 * Pake1 message model, serialised as a TLV structure holding pA at context tag 1; PaseManager
 * builds it from the Spake2Plus output.
 */
using System;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Commissioning.Pase.Messages
{
    /// <summary>
    /// PASE PAKE1 message, sent by the initiator (us, the commissioner) -
    /// carries pA, our SPAKE2+ contribution computed from the passcode.
    ///
    /// Field contract:
    ///   PA  = context tag 1 = octet string of pA
    /// </summary>
    public class Pake1
    {
        public byte[] PA { get; set; }

        /// <summary>
        /// Leaves PA empty rather than null.
        /// </summary>
        public Pake1()
        {
            PA = Array.Empty<byte>();
        }

        public Pake1(byte[] pa)
        {
            // A null pA fails here instead of during serialisation.
            PA = pa ?? throw new ArgumentNullException(nameof(pa));
        }

        public byte[] GetTlvBytes()
        {
            var tlvStructure = new TlvStructure
            {
                Children =
                {
                    new TlvOctetString(PA, new TlvTag(TagControl.ContextSpecific, 1)),
                }
            };

            // PaseManager appends these bytes after the headers and keeps the object so PA can
            // enter the transcript.
            return TlvSerialiser.Serialise(tlvStructure);
        }
    }
}
