/*
 * Parses the TLV payload of a certification declaration into typed fields. TryParse deserialises
 * the bytes and expects a container at the top level. It reads context tags 0x00 to 0x08 as
 * required fields and tags 0x09 to 0x0b as optional ones, filling a fresh instance. A missing
 * required tag, a wrong container shape, an empty product-ID list or any exception during parsing
 * makes it return false with a null result.
 */
using System;
using System.Linq;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Commissioning.DeviceAttestation
{
    public class CertificationElements
    {
        /// <summary>
        /// Context tag numbers of the declaration's fields inside the top-level container; 0x00 to
        /// 0x08 must be present, while 0x09 to 0x0b may be left out.
        /// </summary>
        private const ulong FORMAT_VERSION_TAG = 0x00;
        private const ulong VENDOR_ID_TAG = 0x01;
        private const ulong PRODUCT_ID_ARRAY_TAG = 0x02;
        private const ulong DEVICE_TYPE_ID_TAG = 0x03;
        private const ulong CERTIFICATE_ID_TAG = 0x04;
        private const ulong SECURITY_LEVEL_TAG = 0x05;
        private const ulong SECURITY_INFORMATION_TAG = 0x06;
        private const ulong VERSION_NUMBER_TAG = 0x07;
        private const ulong CERTIFICATION_TYPE_TAG = 0x08;
        private const ulong DAC_ORIGIN_VENDOR_ID_TAG = 0x09;
        private const ulong DAC_ORIGIN_PRODUCT_ID_TAG = 0x0a;
        private const ulong AUTHORISED_PAA_LIST_TAG = 0x0b;

        public ushort FormatVersion { get; private set; }

        public ushort VendorId { get; private set; }

        /// <summary>
        /// Starts as an empty array so it is never null, although TryParse rejects a declaration
        /// whose list is empty.
        /// </summary>
        public ushort[] ProductIds { get; private set; } = Array.Empty<ushort>();

        public uint DeviceTypeId { get; private set; }

        public string CertificateId { get; private set; }

        public byte SecurityLevel { get; private set; }

        public ushort SecurityInformation { get; private set; }

        public ushort VersionNumber { get; private set; }

        public byte CertificationType { get; private set; }

        /// <summary>
        /// Null when the declaration leaves the field out, which keeps an absent ID apart from an
        /// ID of zero.
        /// </summary>
        public ushort? DacOriginVendorId { get; private set; }

        public ushort? DacOriginProductId { get; private set; }

        /// <summary>
        /// Stays null when tag 0x0b is absent; a list that is present but has no entries gives an
        /// empty array instead.
        /// </summary>
        public byte[][] AuthorisedPaaList { get; private set; }

        public static bool TryParse(byte[] tlv, out CertificationElements elements)
        {
            // Set first so that every early return, and the catch, leaves the out value null.
            elements = null;

            try
            {
                // A null input, and a top-level element that is not a container, both end up as
                // null here and fail the next check.
                var container = tlv == null
                    ? null
                    : TlvSerialiser.Deserialise(tlv) as ATlvContainer;
                if (container == null)
                {
                    return false;
                }

                var parsed = new CertificationElements();
                ATlvElement item;

                if (!container.TryGetTlvElement(FORMAT_VERSION_TAG, out item)) return false;
                parsed.FormatVersion = TlvConverter.ConvertToUshort(item);

                if (!container.TryGetTlvElement(VENDOR_ID_TAG, out item)) return false;
                parsed.VendorId = TlvConverter.ConvertToUshort(item);

                ATlvContainer productIds;
                // The product-ID field must be present and must be a container; a plain value at
                // tag 0x02 makes the parse return false rather than throw.
                if (!container.TryGetTlvElement(PRODUCT_ID_ARRAY_TAG, out item) ||
                    (productIds = item as ATlvContainer) == null)
                {
                    return false;
                }

                // Each child is converted to ushort; a child that cannot be converted throws, and
                // the catch turns that into false.
                parsed.ProductIds = productIds.Children.Select(TlvConverter.ConvertToUshort).ToArray();

                if (!container.TryGetTlvElement(DEVICE_TYPE_ID_TAG, out item)) return false;
                parsed.DeviceTypeId = TlvConverter.ConvertToUint(item);

                if (!container.TryGetTlvElement(CERTIFICATE_ID_TAG, out item)) return false;
                parsed.CertificateId = TlvConverter.ConvertToString(item);

                if (!container.TryGetTlvElement(SECURITY_LEVEL_TAG, out item)) return false;
                // Security level and certification type are read with the uint converter and cast
                // to the byte-sized properties.
                parsed.SecurityLevel = (byte)TlvConverter.ConvertToUint(item);

                if (!container.TryGetTlvElement(SECURITY_INFORMATION_TAG, out item)) return false;
                parsed.SecurityInformation = TlvConverter.ConvertToUshort(item);

                if (!container.TryGetTlvElement(VERSION_NUMBER_TAG, out item)) return false;
                parsed.VersionNumber = TlvConverter.ConvertToUshort(item);

                if (!container.TryGetTlvElement(CERTIFICATION_TYPE_TAG, out item)) return false;
                parsed.CertificationType = (byte)TlvConverter.ConvertToUint(item);

                // The two origin IDs are optional, so a missing tag leaves the property null and
                // the parse carries on.
                if (container.TryGetTlvElement(DAC_ORIGIN_VENDOR_ID_TAG, out item))
                {
                    parsed.DacOriginVendorId = TlvConverter.ConvertToUshort(item);
                }

                if (container.TryGetTlvElement(DAC_ORIGIN_PRODUCT_ID_TAG, out item))
                {
                    parsed.DacOriginProductId = TlvConverter.ConvertToUshort(item);
                }

                if (container.TryGetTlvElement(AUTHORISED_PAA_LIST_TAG, out item))
                {
                    var paaList = item as ATlvContainer;
                    // The PAA list is optional, but when tag 0x0b is present it must be a
                    // container, or the whole parse fails.
                    if (paaList == null)
                    {
                        return false;
                    }

                    parsed.AuthorisedPaaList = paaList.Children.Select(TlvConverter.ConvertToByteArray).ToArray();
                }

                // Checked after every other field has been read, so a declaration that is valid
                // apart from an empty product-ID list is still rejected.
                if (parsed.ProductIds.Length == 0)
                {
                    return false;
                }

                // Assigned only here, after all checks have passed, so a failed parse never hands
                // out a partly filled instance.
                elements = parsed;
                return true;
            }
            catch (Exception)
            {
                // Every exception from deserialising or converting becomes false, so malformed
                // input reaches the caller only as a failed parse.
                return false;
            }
        }
    }
}
