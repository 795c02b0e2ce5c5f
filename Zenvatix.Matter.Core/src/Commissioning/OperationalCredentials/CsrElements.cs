/*
 * Parses the CSR elements a device sends: a TLV container holding a DER PKCS#10 signing request
 * under tag 1 and its nonce under tag 2. The constructor does all the work, so any built instance
 * already has Csr and CsrNonce assigned.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Pkcs;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Commissioning.OperationalCredentials
{
    /*
        {
            1: 20x1a30, -- Certificate Signing Request   [byte] csr,
            2: b4aa696272732c9b74da111fd35d14c4, -- CSR Nonce   [byte] nonce,
        }
    */
    public class CsrElements
    {
        public Pkcs10CertificationRequest Csr { get; set; }
        public byte[]? CsrNonce { get; set; }

        public CsrElements(byte[] csrElements)
        {
            // deserialize the csr tlv to one structure
            // extract the csr bytes, and the nonce - ignore all other tlv elements
            // it may be an unordered list of depending upon certificate generator, so no assumptions can be made.

            var csr = (ATlvContainer)TlvSerialiser.Deserialise(csrElements);

            var csrBytes = TlvConverter.ConvertToByteArray(csr.GetTlvElement(1));

            // The bytes must decode to an ASN.1 SEQUENCE, or this cast throws
            // InvalidCastException.
            var asn1 = (Asn1Sequence)Asn1Object.FromByteArray(csrBytes);

            var p10 = new Pkcs10CertificationRequest(asn1);

            Csr = p10;
            // The nonce is stored exactly as received, and its length is not checked here.
            CsrNonce = TlvConverter.ConvertToByteArray(csr.GetTlvElement(2));
        }
    }
}
