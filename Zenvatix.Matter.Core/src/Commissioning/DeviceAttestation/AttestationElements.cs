/*
 * Parses a TLV-encoded attestation elements document into a certification declaration, a nonce, a
 * timestamp and optional firmware information. TryParse deserialises the bytes, requires tags 1, 2
 * and 3, converts each to its property type, and reads tag 4 when present. It returns an instance
 * only when the declaration is non-null and the nonce is exactly 32 bytes. The private setters
 * mean callers can read, but not change, what TryParse filled in.
 */
using System;
using System.Linq;
using Zenvatix.Matter.Core.Utilities.Serialisation;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Commissioning.DeviceAttestation
{
    /// <summary>
    /// An instance of AttestationElements is generated based off of the output of the attestation
    /// elements message received in response to the request sent in the AttestationRequestManager class.
    /// This ultimately is the result of the request sent, with the expected payload in the TLV data container,
    /// for the tags defined below. This object when generated is then used in providing diagnostic information
    /// to the user, as well as to generate the response to be sent post an attestation request.
    /// </summary>

    /// <remarks>
    /// Payload must be able to be converted into the type of payload defined below. To be converted into any of the possible payloads
    /// all lower containers must be at least encoded (i.e. must be a result of the static types deriving from the ATlvElement class).
    /// 
    /// Direct object creation will ultimately result in undefined behaviour, as it will not have been encoded into a TLV element.
    /// </remarks>

    public sealed class AttestationElements
    {
        /// <summary>
        /// The tag of the certification declaration element.
        /// </summary>
        private const ulong CERTIFICATION_DECLARATION_TAG = 1;

        /// <summary>
        /// 32 bytes of random content, put together with the Attestation Challenge to form the input to
        /// the attestation signature (Matter spec 6.2.8).
        /// </summary>
        private const ulong NONCE_TAG = 2;

        /// <summary>
        /// The time at which the device generated the attestation (Matter spec 11.17.8.4).
        /// </summary>
        private const ulong TIMESTAMP_TAG = 3;

        /// <summary>
        /// Optional opaque binary data identifying PIDs, VIDs, and software versions not already
        /// conveyed by the certification declaration.
        /// </summary>
        private const ulong FIRMWARE_INFORMATION_TAG = 4;

        /// <summary>
        /// The length of the nonce the device is required to return (Matter spec 11.17.8.5, matching the
        /// element data model).
        /// </summary>
        private const int NONCE_LENGTH = 32;

        /// <summary>
        /// Opaque binary certification declaration payload within the element.
        /// </summary>
        public byte[] CertificationDeclaration { get; private set; }

        /// <summary>
        /// The 32-byte random nonce the device recorded as the AttestationNonce in this response. It is
        /// bound into the signed AttestationTBS, and echoing the value returned here in AttestationNonce
        /// serves to stop replays.
        /// </summary>
        public byte[] AttestationNonce { get; private set; }

        /// <summary>
        /// Epoch seconds from when the device generated the attestation (Matter spec 11.17.8.4).
        /// </summary>
        public uint Timestamp { get; private set; }

        /// <summary>
        /// Optional, vendor-defined. Absent where the device does not supply it.
        /// </summary>
        public byte[] FirmwareInformation { get; private set; }

        /// <summary>
        /// Reads an AttestationElements document out of a decoded element payload.
        /// </summary>
        /// <param name="tlv">The element payload — a structure carrying the attestation elements.</param>
        /// <param name="elements">The parsed elements, or null where <paramref name="tlv"/> is not a
        /// structure carrying them.</param>
        /// <returns></returns>
        public static bool TryParse(byte[] tlv, out AttestationElements elements)
        {
            // elements is null on every false return, since it is assigned only after all checks
            // pass.
            elements = null;

            // All deserialising and conversion runs inside the try, so any exception becomes a
            // false return rather than propagating.
            try
            {
                // A null input, or a decoded top-level element that is not a container, leaves
                // document null and fails the check below.
                ATlvContainer document = tlv == null ? null : TlvSerialiser.Deserialise(tlv) as ATlvContainer;
                // Tags 1 to 3 are all required. Missing any one returns false before any
                // conversion is attempted.
                if (document == null
                    || !document.TryGetTlvElement(CERTIFICATION_DECLARATION_TAG, out ATlvElement certification)
                    || !document.TryGetTlvElement(NONCE_TAG, out ATlvElement nonce)
                    || !document.TryGetTlvElement(TIMESTAMP_TAG, out ATlvElement timestamp))
                {
                    return false;
                }

                // Conversion happens before the length checks, so an element of the wrong type
                // throws and is caught instead of reaching them.
                AttestationElements parsed = new AttestationElements
                {
                    CertificationDeclaration = TlvConverter.ConvertToByteArray(certification),
                    AttestationNonce = TlvConverter.ConvertToByteArray(nonce),
                    Timestamp = TlvConverter.ConvertToUint(timestamp)
                };

                // Tag 4 is optional. When it is absent, FirmwareInformation stays null and the
                // parse can still succeed.
                if (document.TryGetTlvElement(FIRMWARE_INFORMATION_TAG, out ATlvElement firmwareInformation))
                {
                    parsed.FirmwareInformation = TlvConverter.ConvertToByteArray(firmwareInformation);
                }

                // Worked case: a nonce of 31 or 33 bytes fails, as does a null declaration. The
                // timestamp and firmware information have no checks beyond conversion.
                if (parsed.CertificationDeclaration == null
                    || parsed.AttestationNonce == null
                    || parsed.AttestationNonce.Length != NONCE_LENGTH)
                {
                    return false;
                }

                // The out parameter receives the instance only here, after every required element
                // has converted and passed its checks.
                elements = parsed;
                return true;
            }
            catch (Exception)
            {
                // Undecodable or missing TLV is treated as a failed parse.
                return false;
            }
        }
    }
}
