/*
 * Reads basic device attributes over a PASE session, one standard read request each, stores them
 * in properties, and then arms the fail-safe. DeviceGeneralInformationRetriever runs the reads in
 * a fixed order. Each getter reads one attribute from the root endpoint and converts the returned
 * TLV data to the property's type. GetServersList also sets CommunicationType from the cluster
 * list. GetTimeConstraints must run before ArmFailSafe, because the arm uses the PerStepTime it
 * reads. Any failure, including a refused arm, surfaces as a single Exception, and properties read
 * before the failure keep their values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Commissioning.GeneralCommissioning;
using Zenvatix.Matter.Core.Commissioning.Pase.Status;
using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Pase.Connection.Transport;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Core.Commissioning.DeviceInformation
{
    /// <summary>
    /// An instance of DeviceGeneralInformation is created off the completion of a PASE session between the client and server.
    /// This class is used to retrieve, store and interact with commonly used information about the device the client is in contact with
    /// over a specific PASE session
    /// 
    /// </summary>
    public class DeviceGeneralInformation
    {
        /// <summary>
        /// Module tag passed first to every Logger call from this class.
        /// </summary>
        private const string MOD = "Matter/DeviceGeneralInformation";

        /// <summary>The Matter root endpoint — the device's fabric-level cluster instances live here.</summary>
        private const int ROOT_NODE_ID = 0;

        /// <summary>
        /// The breadcrumb sent when arming the fail-safe after the device information has been read.
        /// </summary>
        private const ulong ATTESTATION_BREADCRUMB = 1UL;

        /// <summary>
        /// The result created at the end of the PASE session value passed in from the PaseClient class, created by the PaseProcedureOrchesstrator class
        /// This is used so the class can connect to the device being communicated with
        /// </summary>
        private readonly PaseResult _paseResult;

        /// <summary>
        /// Manager that exchange messages of the session the object will represent communication with
        /// </summary>
        private readonly ExchangeManager _exchangeManager;

        /// <summary>
        /// Transport connection object being used to retrieve information from the device
        /// </summary>
        private readonly IConnection _connection;

        
        /// <summary>
        /// The device's human-readable product name, read from BasicInformation — e.g. <c>Extended Colour Light</c>.
        /// </summary>
        public string ProductName { get; private set; }

        /// <summary>
        /// The fail-safe expiry length the device asks for, in seconds; the client arms the fail-safe
        /// for this long. Read from General Commissioning's BasicCommissioningInfo (Matter spec 11.10.6.2).
        /// </summary>
        public ushort PerStepTime { get; private set; }

        /// <summary>
        /// The maximum cumulative time the device allows the fail-safe to stay armed, in seconds
        /// (Matter spec 11.10.6.2).
        /// </summary>
        public ushort CommissionWindowTime { get; private set; }

        /// <summary>
        /// Maximum number of other fabrics this device can be commissioned into
        /// Retrieved data -> UKey 0x0002 (2)
        /// </summary>
        public uint SupportedFabrics { get; private set; }

        /// <summary>
        /// Number of fabrics the device is currently commissioned into
        /// Retrieved data -> UKey 0x0003 (3)
        /// </summary>
        public uint CommissionedFabrics { get; private set; }
        
        /// <summary>
        /// The root node's Parts List -> the IDs of the endpoints contained by Endpoint 0,
        /// and therefore the full set of endpoints to examine.
        /// </summary>
        public List<int> PartsList { get; private set; } = new List<int>();

        /// <summary>
        /// The IDs (Cluster IDs) of clusters that Endpoint 0 (i.e. the device itself) supports.
        /// </summary>
        public List<int> ServersList { get; private set; } = new List<int>();

        /// <summary>
        /// Zigbee vendor id -> this is used to run through multiple checks within the device to determine what information is relevant
        /// Retrieved data -> UKey 0x0002 (2)
        /// </summary>
        public ushort VendorId { get; private set; }

        /// <summary>
        /// The Zigbee product id -> this is used to run through multiple checks within the device to determine what information is relevant
        /// Retrieved data -> UKey 0x0004 (4)
        /// </summary>
        public ushort ProductId { get; private set; }
        
        /// <summary>
        /// The low-level transport the device uses, deduced from the clusters the root endpoint lists.
        /// </summary>
        public CommunicationType CommunicationType { get; private set; } = CommunicationType.WiFi;

        /// <summary>
        /// Whether the device supports concurrent connections — i.e. can be commissioned while keeping
        /// its commissioning channel open. Retrieved from the General Commissioning cluster (Matter spec 11.10.6.2).
        /// </summary>
        public bool SupportsConcurrent { get; private set; }

        /// <summary>
        /// The device's unique identifier (Matter spec 11.1.6.3) — an implementation-chosen string up to
        /// 32 characters that must remain constant across factory resets. Read from BasicInformation UniqueID
        /// (attribute 0x0012); where the device does not support it the value is <c>NOTSUPPORTED</c>.
        /// </summary>
        public string UniqueId { get; private set; }

        /// <summary>
        /// The constructor only stores the session objects. No request is sent until
        /// DeviceGeneralInformationRetriever is awaited, so until then every property holds its
        /// initial value: empty lists, WiFi, zeros and nulls.
        /// </summary>
        public DeviceGeneralInformation(PaseResult paseResult, ExchangeManager exchangeManager, IConnection connection)
        {
            _paseResult = paseResult;
            _exchangeManager = exchangeManager;
            _connection = connection;

            _sessionId = paseResult.ResponderSessionId;

        }

        /// <summary>
        /// Orchestrates the requests to receive diagnostic and general device information from the device upon first connection.
        /// Some of this may be repeated later if the client decides to fully commission with the device, typically to ensure information hasnt changed.
        /// </summary>
        /// <returns></returns>
        public async Task DeviceGeneralInformationRetriever()
        {
            // The try covers the whole sequence, so the first failing read stops all later reads
            // and the fail-safe is not armed.
            try
            {
                //get the supported and commissioned fabric counts
                await GetSupportedFabrics();
                await GetCommissionedFabrics();

                //get the root endpoint's PartsList, the device's list of supported clusters and the product information
                await GetPartsList();
                // CommunicationType keeps its initial WiFi value until this read completes,
                // because GetServersList is what sets it.
                await GetServersList();
                await GetVendorId();
                await GetProductId();
                await GetProductName();
                await GetUniqueId();
                await GetSupportsConcurrent();

                // read the constraints before arming, so the fail-safe can be armed for the device's own
                // per-step budget rather than for a figure guessed in advance
                await GetTimeConstraints();

                // ToString lists every property read so far. Because it runs before arming, the
                // log shows the PerStepTime the arm will use.
                Logger.Info(MOD, nameof(DeviceGeneralInformationRetriever), "Device information:\n{0}", ToString());

                //arm the fail-safe — from here on the device is committed to the commissioning script
                await ArmFailSafe();

            }
            catch (Exception e)
            {
                // Only the message text is kept. Callers catching by type see a plain Exception
                // even when the cause was a GeneralCommissioningException, and the inner exception
                // is not attached.
                throw new Exception("Failed to get General Device Information: " + e.Message);
            }
        }

        /// <summary>
        /// Retrieves the maximum number of fabrics the device can be joined to, and stores the result in the object
        /// </summary>
        /// <returns></returns>
        private async Task GetSupportedFabrics()
        {
            Cluster cluster = Cluster.OperationalCredentials;
            // Attribute 2 of Operational Credentials; its value is converted to uint. A conversion
            // error reaches the retriever's catch.
            byte attribute = 2;

            ReportDataMessage reportDataMessage = await MessageSender.SendStandardReadRequestAsync(_paseResult, _exchangeManager, _connection, ROOT_NODE_ID, cluster, attribute);

            this.SupportedFabrics = TlvConverter.ConvertToUint(reportDataMessage.Data);
        }

        /// <summary>
        /// Retrieves the number of fabrics the device is already joined to, and stores the result in the object
        /// </summary>
        /// <returns></returns>
        private async Task GetCommissionedFabrics()
        {
            Cluster cluster = Cluster.OperationalCredentials;
            // Attribute 3 of Operational Credentials, read and converted to uint the same way as
            // the supported fabric count.
            byte attribute = 3;

            ReportDataMessage reportDataMessage = await MessageSender.SendStandardReadRequestAsync(_paseResult, _exchangeManager, _connection, ROOT_NODE_ID, cluster, attribute);

            this.CommissionedFabrics = TlvConverter.ConvertToUint(reportDataMessage.Data);
        }

        /// <summary>
        /// Retrieves the root endpoint's Parts List attribute (Matter spec 9.8.6.3): the IDs of the
        /// endpoints this node contains. The list holds every endpoint other than the root one, so the
        /// full endpoint set is that list plus the root endpoint itself.
        /// </summary>
        private async Task GetPartsList()
        {
            Cluster cluster = Cluster.Descriptor;
            byte attribute = 3;

            // Attribute 3 of the Descriptor cluster on the root endpoint.
            ReportDataMessage reportDataMessage = await MessageSender.SendStandardReadRequestAsync(_paseResult, _exchangeManager, _connection, ROOT_NODE_ID, cluster, attribute);

            // The Parts List (and the ServerList read below) are both lists of uint32 (Matter spec 9.8.7)
            ATlvContainer partsListElement = reportDataMessage.Data as ATlvContainer;
            // The data is cast with "as", and each child is cast to TlvUnsignedInteger by the
            // foreach. A reply that is not a container, or that holds any other element type,
            // throws and ends the retrieval.
            foreach (TlvUnsignedInteger part in partsListElement.Children)
            {
                // Entries are appended to the list and it is not cleared here, so running the
                // retriever again on one instance lists each endpoint twice.
                PartsList.Add((int)part.Value);
            }

            // An empty list is only logged, not treated as an error. The payload is printed so the
            // reply can be inspected.
            if (PartsList.Count == 0)
            {
                Logger.Warning(MOD, nameof(GetPartsList), "The root endpoint's PartsList is empty, so no other endpoints will be read. Response:\n{0}", reportDataMessage.PrettyPrintPayload());
            }
        }

        /// <summary>
        /// Retrieves the server list from the device -> basically the clusters the device has as attributes of its endpoints
        /// </summary>
        /// <returns></returns>
        private async Task GetServersList()
        {
            Cluster cluster = Cluster.Descriptor;
            byte attribute = 1;

            // Attribute 1 of the Descriptor cluster on the root endpoint, parsed like the Parts
            // List, with the same casts and the same appending.
            ReportDataMessage reportDataMessage = await MessageSender.SendStandardReadRequestAsync(_paseResult, _exchangeManager, _connection, ROOT_NODE_ID, cluster, attribute);

            ATlvContainer serversListElement = reportDataMessage.Data as ATlvContainer;
            foreach (TlvUnsignedInteger server in serversListElement.Children)
            {
                ServersList.Add((int)server.Value);
            }

            // An empty ServerList is logged and then still passed to CheckCommunicationType, which
            // treats it as Wi-Fi.
            if (ServersList.Count == 0)
            {
                Logger.Warning(MOD, nameof(GetServersList), "The root endpoint's ServerList is empty. Response:\n{0}", reportDataMessage.PrettyPrintPayload());
            }

            //now we know the cluster list, we can deduce whether the device uses Wi-Fi or Thread
            CheckCommunicationType();
        }
        /// <summary>
        /// Retrieves the Zigbee vendor id data from the device, and assigns it to the object
        /// </summary>
        /// <returns></returns>
        private async Task GetVendorId()
        {
            Cluster cluster = Cluster.BasicInformation;
            // Attribute 2 of BasicInformation, converted to a 16-bit value.
            byte attribute = 2;

            ReportDataMessage reportDataMessage = await MessageSender.SendStandardReadRequestAsync(_paseResult, _exchangeManager, _connection, ROOT_NODE_ID, cluster, attribute);

            this.VendorId = TlvConverter.ConvertToUshort(reportDataMessage.Data);
        }
        /// <summary>
        /// Retrieves the Zigbee product id data from the device, and assigns it to the object
        /// </summary>
        /// <returns></returns>
        private async Task GetProductId()
        {

            Cluster cluster = Cluster.BasicInformation;
            // Attribute 4 of BasicInformation, converted to a 16-bit value like the vendor id.
            byte attribute = 4;


            ReportDataMessage reportDataMessage = await MessageSender.SendStandardReadRequestAsync(_paseResult, _exchangeManager, _connection, ROOT_NODE_ID, cluster, attribute);

            this.ProductId = TlvConverter.ConvertToUshort(reportDataMessage.Data);


        }

        /// <summary>
        /// Retrieves the device's human-readable product name — BasicInformation's <c>ProductName</c>
        /// (attribute 3), a UTF-8 string.
        /// </summary>
        private async Task GetProductName()
        {
            Cluster cluster = Cluster.BasicInformation;
            // Attribute 3 of BasicInformation, converted from a UTF-8 string element.
            byte attribute = 3;

            ReportDataMessage reportDataMessage = await MessageSender.SendStandardReadRequestAsync(
                _paseResult, _exchangeManager, _connection, ROOT_NODE_ID, cluster, attribute);

            ProductName = TlvConverter.ConvertToString(reportDataMessage.Data);
        }

        /// <summary>
        /// Retrieves the device's BasicInformation UniqueID (attribute 0x0012, Matter spec 11.1.6.3). A
        /// device that does not support it answers with an <i>UnsupportedAttribute</i> status in place of
        /// the value, in which case the field is set to <c>NOTSUPPORTED</c>.
        /// </summary>
        private async Task GetUniqueId()
        {
            Cluster cluster = Cluster.BasicInformation;
            // 18 is the decimal form of attribute 0x0012.
            byte attribute = 18;

            ReportDataMessage reportDataMessage = await MessageSender.SendStandardReadRequestAsync(_paseResult, _exchangeManager, _connection, ROOT_NODE_ID, cluster, attribute);

            // Any reply whose data decodes as an unsigned integer is taken as a status rather than
            // a value and gives NOTSUPPORTED. Any other data is converted to a string as the id.
            string backup = "NOTSUPPORTED";

            // A status response where the attribute value should be is how a device says it lacks the attribute.
            UniqueId = reportDataMessage.Data is TlvUnsignedInteger ? backup : TlvConverter.ConvertToString(reportDataMessage.Data);
        }

        /// <summary>
        /// Retrieves the General Commissioning cluster's <i>SupportsConcurrentConnection</i> attribute
        /// (Matter spec 11.10.6.2).
        /// </summary>
        private async Task GetSupportsConcurrent()
        {
            Cluster cluster = Cluster.GeneralCommissioning;
            // Attribute 4 of General Commissioning, converted to a bool.
            byte attribute = 4;

            ReportDataMessage reportDataMessage = await MessageSender.SendStandardReadRequestAsync(_paseResult, _exchangeManager, _connection, ROOT_NODE_ID, cluster, attribute);

            SupportsConcurrent = TlvConverter.ConvertToBool(reportDataMessage.Data);
        }

        /// <summary>
        /// Retrieves the General Commissioning cluster's BasicCommissioningInfo attribute
        /// (Matter spec 11.10.6.2), which carries the two commissioning timing constraints.
        /// </summary>
        private async Task GetTimeConstraints()
        {
            Cluster cluster = Cluster.GeneralCommissioning;
            // Attribute 1 of General Commissioning, a structure rather than a single value.
            byte attribute = 1;

            ReportDataMessage reportDataMessage = await MessageSender.SendStandardReadRequestAsync(_paseResult, _exchangeManager, _connection, ROOT_NODE_ID, cluster, attribute);

            ATlvContainer timeConstraintsElement = reportDataMessage.Data as ATlvContainer;

            // Field 0 of the structure becomes PerStepTime and field 1 becomes
            // CommissionWindowTime, both as 16-bit values. For example, {0: 60, 1: 900} gives a
            // 60-second per-step time and a 900-second window. A non-structure reply leaves the
            // container null and throws.
            PerStepTime = TlvConverter.ConvertToUshort(timeConstraintsElement.GetTlvElement(0UL));
            CommissionWindowTime = TlvConverter.ConvertToUshort(timeConstraintsElement.GetTlvElement(1UL));
        }

        /// <summary>
        /// Arms the device's fail-safe for the device's own per-step budget (Matter spec 11.10.7.1).
        /// The breadcrumb lets a commissioner that has interrupted the process at any point revoke it.
        /// </summary>
        private async Task ArmFailSafe()
        {
            // A fresh GeneralCommissioningManager is built on the same session, exchange manager
            // and connection, so the arm travels over the PASE session this object reads from.
            GeneralCommissioningManager generalCommissioning = new GeneralCommissioningManager(_paseResult, _exchangeManager, _connection);
            // Arms for PerStepTime seconds. If the device reported 0, this sends a zero expiry,
            // the same value RevertFailSafeAsync uses to expire the fail-safe.
            await generalCommissioning.ArmFailSafeAsync(PerStepTime, ATTESTATION_BREADCRUMB);
        }

        /// <summary>
        /// Deduces the device's low-level transport from the cluster list: a Thread device advertises the
        /// Thread Network Diagnostics cluster; any other device is treated as Wi-Fi.
        /// </summary>
        private void CheckCommunicationType()
        {
            if (ServersList == null)
            {
                return;
            }

            // 53 (0x0035) is the Thread Network Diagnostics cluster
            if (ServersList.Contains(53))
            {
                this.CommunicationType = CommunicationType.Thread;
            }
            else
            {
                // Any list without 53, including an empty one, yields WiFi, the same as the
                // property's initial value.
                this.CommunicationType = CommunicationType.WiFi;
            }
        }

        /// <summary>
        /// Provides a more user-friendly summary of the device and how it was found
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Each property goes on its own line. Before retrieval the lists print as empty text,
            // and ProductName and UniqueId, being null, print as nothing.
            return
                $"SupportedFabrics: {SupportedFabrics}\n" +
                $"CommissionedFabrics: {CommissionedFabrics}\n" +
                $"PartsList: {(PartsList != null ? string.Join(", ", PartsList) : "null")}\n" +
                $"ServersList: {(ServersList != null ? string.Join(", ", ServersList) : "null")}\n" +
                $"VendorId: {VendorId}\n" +
                $"ProductId: {ProductId}\n" +
                $"ProductName: {ProductName}\n" +
                $"UniqueId: {UniqueId}\n" +
                $"SupportsConcurrent: {SupportsConcurrent}\n" +
                $"PerStepTime: {PerStepTime}\n" +
                $"CommissionWindowTime: {CommissionWindowTime}";
        }

        /// <summary>
        /// Session id payload for messages this client sends to the device
        /// </summary>
        private readonly ushort _sessionId;

        
    }
}
