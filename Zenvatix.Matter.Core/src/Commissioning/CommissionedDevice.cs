/*
 * Holds a commissioned device's stored record: session secrets, address, identity, ICD parameters
 * and attestation outcome, read from and written to JSON with Newtonsoft.Json. The detailed
 * constructor fills most fields from the commissioning results, but leaves DeviceId and Port at
 * zero. PortOf then falls back to the default operational port.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Net;
using Zenvatix.Matter.Core.Commissioning.Case.Status;
using Zenvatix.Matter.Core.Commissioning.DeviceAttestation;
using Zenvatix.Matter.Core.Commissioning.DeviceInformation;

namespace Zenvatix.Matter.Core.Commissioning
{
    public class CommissionedDevice
    {
        /// <summary>
        /// Returned by PortOf when no port has been stored.
        /// </summary>
        private const ushort DEFAULT_OPERATIONAL_PORT = 5540;

        public string CommunicationType { get; set; }
        public string FriendlyName { get; set; }

        /// <summary>
        /// The attribute fixes the JSON key, so renaming the C# property will not break records
        /// that are already stored.
        /// </summary>
        [JsonProperty("CrestronDeviceId")]  // Old name Used to retain firmware compatibility
        public ushort CrestronDeviceId { get; set; }

        public ushort DeviceId { get; set; }
        public byte[] SharedSecret { get; set; }
        public byte[] ResumptionId { get; set; }
        public ulong NodeId { get; set; }
        public ushort Port { get; set; }
        [JsonConverter(typeof(IPAddressConverter))]  // Stores as a string in json
        public IPAddress IpAddress { get; set; }

        /// <summary>
        /// These defaults keep the collections and the identifier non-null on a default-constructed
        /// record, though JSON input can still set them to null.
        /// </summary>
        public List<string> JumpsRequired { get; set; } = new List<string>();
        public string NodeMdnsIdentifier { get; set; } = String.Empty;
        public List<EndpointInfo> EndpointClusters { get; set; } = new List<EndpointInfo>();

        // ICD parameters - captured at commissioning time and persisted so reconnect can
        // reuse the symmetric key without re-negotiating ICD shift on every wake.
        public byte[] IcdSymmetricKey { get; set; }
        public uint IcdCheckInCounter { get; set; }
        /// <summary>
        /// Nullable, so a stored record can hold no value for each interval.
        /// </summary>
        public uint? SessionIdleIntervalMs { get; set; }
        public uint? SessionActiveIntervalMs { get; set; }
        public uint? SessionActiveThresholdMs { get; set; }

        public ushort VendorId { get; set; }
        public ushort ProductId { get; set; }

        public bool InfoReported { get; set; }

        // Attestation status persisted for the device dashboard. DacFingerprint is the thumbprint
        // of the peer DAC, we persist it so dashboard restarts keep a stable identity even
        // though the full certificates object isn't kept in NVM.
        public string DacFingerprint { get; set; }
        /// <summary>
        /// The status is written as its enum name instead of a number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public DeviceAttestationStatus? AttestationStatus { get; set; }
        public string AttestationReason { get; set; }

        /// <summary>
        /// Newtonsoft.Json uses this constructor to create the object, then fills its properties
        /// from JSON.
        /// </summary>
        public CommissionedDevice()
        {

        }
        public CommissionedDevice(DeviceGeneralInformation generalInformation, DeviceCertificates certificates, AttestationVerdict attestation, CaseResult result, IPAddress ipAddress, List<EndpointInfo> endpointClusters)
        {
            AttestationStatus = attestation.Status;
            // A reason is kept only when the status is not Trusted; a trusted device stores null.
            AttestationReason = attestation.Status == DeviceAttestationStatus.Verified ? null : attestation.Message;

            // Store the responses in fields
            CommunicationType = generalInformation.CommunicationType == DeviceInformation.CommunicationType.WiFi ? "WiFi" : "Thread";
            FriendlyName = generalInformation.ProductName;
            SharedSecret = result.SharedSecret;
            ResumptionId = result.ResumptionId;
            NodeId = result.DestinationNodeId;
            IpAddress = ipAddress;
            EndpointClusters = endpointClusters;
            NodeMdnsIdentifier = result.NodeMdnsIdentifier;
            VendorId = generalInformation.VendorId;
            ProductId = generalInformation.ProductId;
            // The certificates must include a DAC, or this line throws.
            DacFingerprint = certificates.DAC.Thumbprint;
        }

        public override string ToString()
        {
            // Secrets print as continuous uppercase hex, and a null or empty array prints as
            // "null".
            string sharedSecret = (SharedSecret?.Length ?? 0) > 0 ? BitConverter.ToString(SharedSecret).Replace("-", "") : "null";
            string resumeId = (ResumptionId?.Length ?? 0) > 0 ? BitConverter.ToString(ResumptionId).Replace("-", "") : "null";
            return
                $"FriendlyName: {FriendlyName ?? "null"}, " +
                $"CrestronDeviceId: {CrestronDeviceId}, " +
                $"NodeId: {NodeId}, " +
                $"NodeMdnsIdentifier: {NodeMdnsIdentifier ?? "null"}, " +
                $"IpAddress: {IpAddress?.ToString() ?? "null"}, " +
                $"ResumptionId: {resumeId}, " +
                $"SharedSecret: {sharedSecret}";
        }

        public ushort PortOf()
        {
            // A stored port of 0 gives 5540; a stored 6000 is returned as is.
            return Port == 0 ? DEFAULT_OPERATIONAL_PORT : Port;
        }
    }
}
