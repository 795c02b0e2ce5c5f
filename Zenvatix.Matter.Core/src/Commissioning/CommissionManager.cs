/*
 * Commissions a device onto this controller's fabric along two paths: an IP path in
 * CommissionDeviceAsync, which keeps its connection and session results in instance fields, and
 * BLE paths, which keep theirs in a CommissioningContext created and disposed inside each call.
 * Both paths run PASE, read general information and certificates, and pass them through
 * AttestAsync. They then install operational credentials and, once the device is on the network,
 * run CASE, send CommissioningComplete and read the endpoint list. The BLE path also sets the
 * regulatory configuration, checks that the fabric count rose, and configures and joins Wi-Fi or
 * Thread while BLE is still up before finding the device again over IP. The fail-safe is armed,
 * re-armed and reverted at each stage so that an abandoned attempt leaves the device
 * commissionable, and because the IP path keeps its state in shared fields, calls of
 * CommissionDeviceAsync on one instance must not overlap.
 */
using Zenvatix.Matter.Core.Ble;
using Zenvatix.Matter.Core.Commissioning;
using Zenvatix.Matter.Core.Commissioning.Case;
using Zenvatix.Matter.Core.Commissioning.Case.Status;
using Zenvatix.Matter.Core.Commissioning.DeviceAttestation;
using Zenvatix.Matter.Core.Commissioning.DeviceInformation;
using Zenvatix.Matter.Core.Commissioning.GeneralCommissioning;
using Zenvatix.Matter.Core.Commissioning.Identity;
using Zenvatix.Matter.Core.Commissioning.NetworkCommissioning;
using Zenvatix.Matter.Core.Commissioning.OperationalCredentials;
using Zenvatix.Matter.Core.Commissioning.Pase;
using Zenvatix.Matter.Core.Commissioning.Pase.Status;
using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Connection.Protocol;
using Zenvatix.Matter.Core.Connection.Session;
using Zenvatix.Matter.Core.Pase.Connection.Management;
using Zenvatix.Matter.Core.Pase.Connection.Transport;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Zenvatix.Matter.Core.Commissioning
{
    /// <summary>
    /// The IP path's state lives in the private fields below and is released by Dispose. The BLE
    /// methods share only the progress callback, the trust store, the confirmation delegate and
    /// DeviceTypes with it.
    /// </summary>
    public class CommissionManager : ICommissionManager, IDisposable
    {
        /// <summary>
        /// Created once per instance and used for every IP-path exchange, including the ACK resend
        /// registered in SendCommissioningComplete. Dispose disposes it. The BLE paths use the
        /// context's own exchange manager instead.
        /// </summary>
        private readonly ExchangeManager _exchangeManager;
        /// <summary>
        /// Set by CommissionDeviceAsync and reused for PASE, CASE, CommissioningComplete and every
        /// later read on the IP path, so all of them go to the address and port given to that call.
        /// </summary>
        private IConnection _connection;
        /// <summary>
        /// The responder session id taken from the PASE result. It is handed to DeviceCertificates
        /// on the IP path.
        /// </summary>
        private ushort _sessionId;
        /// <summary>
        /// Read by the IP-path helpers in place of a parameter, so it must be set before
        /// TryGetDeviceGeneralInformation, TryGetDeviceCertificates, TrySetOperationalCredentials
        /// or ExtendFailSafe run.
        /// </summary>
        private PaseResult _paseResult;
        /// <summary>
        /// Set once CASE succeeds and read by SendCommissioningComplete, TryGetEndpointInfo and
        /// PreferRoutableAddressAsync, which all run after that point.
        /// </summary>
        private CaseResult _caseResult;

        /// <summary>
        /// Message counter for the next CommissioningComplete attempt. It advances on every
        /// attempt so that a resend over the same CASE session never repeats a counter.
        /// </summary>
        private uint _commissioningCompleteCounter = 213758388;

        // Until a store is set the device's certificates are presented but never checked, which the
        // verdict says plainly rather than pretending.
        public IAttestationTrustStore AttestationTrustStore;

        /// <summary>
        /// Module tag for attestation log lines. BLE_MOD and MOD play the same part for the BLE and
        /// IP paths.
        /// </summary>
        private const string ATTESTATION_MOD = "Matter/CommissionManager.Attestation";
        /// <summary>
        /// Breadcrumb sent with every fail-safe arm around attestation. It shares the value 1 with
        /// SURVEY_BREADCRUMB, and the regulatory, network and operational stages use 2, 3 and 4.
        /// </summary>
        private const ulong ATTESTATION_BREADCRUMB = 1UL;

        // How long an unverified device is held while we wait for the caller to decide.
        private const int UNVERIFIED_DECISION_SECONDS = 120;

        // Re-armed while waiting, so the fail-safe cannot expire mid-decision.
        private const int FAILSAFE_HOLD_INTERVAL_MS = 10000;
        /// <summary>
        /// Each hold arms the fail-safe for 30 s while the loop wakes every 10 s, so at each re-arm
        /// about 20 s of the window remain. After a yes, the window is widened to
        /// FAILSAFE_RESUME_SECONDS.
        /// </summary>
        private const ushort FAILSAFE_HOLD_SECONDS = 30;
        private const ushort FAILSAFE_RESUME_SECONDS = 60;

        // Asked for once commissioning is under way; answering true goes on and is reported
        // as a warning. Leaving it null reverts.
        public Func<AttestationVerdict, Task<bool>> ConfirmUnverifiedDevice;

        /// <summary>
        /// Gets one vendor and product pair per IP-path commission that reads general information.
        /// This class only appends to it, so it grows across calls on one instance.
        /// </summary>
        public List<Product> Products = new List<Product>();
        /// <summary>
        /// Cleared at the start of every GetEndpointInfo and filled by GetDeviceType. It therefore
        /// holds the device types of the most recent endpoint read, with repeats when several
        /// endpoints share a type.
        /// </summary>
        public List<ushort> DeviceTypes = new List<ushort>();

        private const string BLE_MOD = "Matter/CommissionManager.Ble";

        /// <summary>
        /// Timeout passed to BtpConnection.OpenAsync by both BLE entry points that open a link.
        /// </summary>
        private const int BLE_OPEN_TIMEOUT_MS = 30000;

        public CommissionManager()
        {
            _exchangeManager = new ExchangeManager();
        }

        /// <summary>
        /// The null-conditional invoke makes progress reporting a no-op when no handler is
        /// attached.
        /// </summary>
        private void Report(CommissioningStep step, string detail = "")
            => ProgressUpdate?.Invoke(step, detail);

        public CommissioningProgress ProgressUpdate;

        /// <summary>
        /// Endpoint 0 is the root node. The GeneralDiagnostics address read, the
        /// CommissionedFabrics read and the first entry of the endpoint list all go there.
        /// </summary>
        private const int ROOT_ENDPOINT = 0;

        /// <summary>
        /// Fail-safe length used after NOC install over BLE, before network configuration and
        /// before CASE on the IP path. The same value is quoted to the caller in
        /// NonConcurrentRevertException.
        /// </summary>
        private const ushort EXTENDED_FAILSAFE_SECONDS = 180;
        private const ulong REGULATORY_BREADCRUMB = 2UL;

        /// <summary>
        /// Two attempts means one retry of the post-commission endpoint read, against four attempts
        /// on the IP path.
        /// </summary>
        private const int ENDPOINT_READ_ATTEMPTS = 2;

        // GeneralDiagnostics NetworkInterface struct fields.
        private const ulong IS_OPERATIONAL_FIELD = 1UL;
        /// <summary>
        /// Context tags inside each NetworkInterface structure. ReadNetworkInterfaceAddressesAsync
        /// reads the IPv6 field before the IPv4 one.
        /// </summary>
        private const ulong IPV4_ADDRESSES_FIELD = 5UL;
        private const ulong IPV6_ADDRESSES_FIELD = 6UL;
        /// <summary>
        /// Port recorded for a node whose address came from its own GeneralDiagnostics report,
        /// because that report carries addresses but no port.
        /// </summary>
        private const ushort MATTER_OPERATIONAL_PORT = 5540;

        /// <summary>
        /// With a 45000 ms deadline and a 3000 ms pause between reads, ReadOperationalAddressAsync
        /// makes at most about 15 reads before handing over to the resolver.
        /// </summary>
        private const int DEVICE_ADDRESS_TIMEOUT_MS = 45000;
        private const int DEVICE_ADDRESS_POLL_MS = 3000;

        // Network commissioning.
        private const ulong NETWORK_BREADCRUMB = 3UL;
        /// <summary>
        /// Passed to the resolver as its timeout, and shown as 90s in BuildRediscoveryFailure's
        /// message through integer division by 1000.
        /// </summary>
        private const int OPERATIONAL_DISCOVERY_TIMEOUT_MS = 90000;

        private const ulong SURVEY_BREADCRUMB = 1UL;
        private const string MOD = "Matter/CommissionManager";
        private const ulong OPERATIONAL_BREADCRUMB = 4UL;

        /// <summary>
        /// Country code sent by SetRegulatoryConfigAsync on every BLE commission. It is static, so
        /// every instance sends the same value.
        /// </summary>
        private static string RegulatoryCountryCode = "GB";

        /// <summary>
        /// Checks the device's attestation and, where it cannot be verified, asks the caller whether
        /// to carry on.
        /// </summary>
        private async Task<AttestationVerdict> AttestAsync(
            PaseResult paseResult,
            DeviceGeneralInformation generalInformation,
            DeviceCertificates certificates,
            GeneralCommissioningManager generalCommissioning)
        {
            // The certificates are combined with the attestation challenge from the PASE keys and
            // with the vendor and product ids read earlier, so general information must be read
            // before attestation runs.
            var evidence = certificates.ToEvidence(
                paseResult.EncryptionKeys.DeviceAttestationChallenge,
                generalInformation.VendorId,
                generalInformation.ProductId);

            // A new verifier is built on each call from the current AttestationTrustStore, so
            // setting the store between commissions takes effect on the next one.
            var verdict = await new DeviceAttestationVerifier(AttestationTrustStore).VerifyAsync(evidence)
                .ConfigureAwait(false);

            // A verified device returns at once, with no prompt and no fail-safe change.
            if (verdict.Status == DeviceAttestationStatus.Verified)
            {
                Logger.Info(ATTESTATION_MOD, nameof(AttestAsync), "Device attestation verified");
                return verdict;
            }

            // With no store, commissioning carries on without asking, after a warning only. Every
            // other unverified result goes on to the prompt below.
            if (verdict.Result == AttestationResult.NoTrustStore)
            {
                Logger.Warning(ATTESTATION_MOD, nameof(AttestAsync),
                    "No attestation trust store is set; the device's certificates were not checked");
                return verdict;
            }

            Logger.Warning(ATTESTATION_MOD, nameof(AttestAsync),
                $"Device attestation: {verdict.Result}{(verdict.IsDevelopment ? " (development)" : string.Empty)}");

            // The warning step reaches the caller before the prompt, carrying the verdict's
            // message, so a UI can show why it is being asked.
            Report(CommissioningStep.AttestationWarning, verdict.Message);

            // A no, a timeout, a faulted answer or a missing delegate all land here. The fail-safe
            // is reverted before the exception so that the device leaves the fabric.
            if (!await AwaitConfirmationAsync(verdict, generalCommissioning).ConfigureAwait(false))
            {
                // Without a decision the fabric is reverted, so an abandoned prompt goes no further.
                await generalCommissioning.RevertFailSafeAsync().ConfigureAwait(false);
                throw new AttestationDeclinedException(verdict);
            }

            Logger.Warning(ATTESTATION_MOD, nameof(AttestAsync),
                $"Commissioning an unverified device by choice: {verdict.Result}");

            // The hold loop's 30-second arms are replaced by a 60-second window for the steps that
            // follow. Attestation is then reported again so that progress leaves the warning
            // state.
            await generalCommissioning.ArmFailSafeAsync(FAILSAFE_RESUME_SECONDS, ATTESTATION_BREADCRUMB)
                .ConfigureAwait(false);

            Report(CommissioningStep.Attestation);

            return verdict;
        }

        private async Task<bool> AwaitConfirmationAsync(
            AttestationVerdict verdict,
            GeneralCommissioningManager generalCommissioning)
        {
            // The delegate is copied once, so changing ConfirmUnverifiedDevice while a prompt is
            // pending has no effect on it.
            var confirm = ConfirmUnverifiedDevice;

            // With no delegate, the answer counts as no and AttestAsync reverts and throws.
            if (confirm == null)
                return false;

            Task<bool> answer = confirm(verdict);
            // The deadline counts from just after the delegate is invoked, so slow work done
            // synchronously inside the delegate is not included.
            var deadline = DateTime.UtcNow.AddSeconds(UNVERIFIED_DECISION_SECONDS);

            // Example: an answer arriving after 25 s gets arms at about 0, 10 and 20 s. WhenAny
            // wakes on the answer at 25 s and the loop ends after three arms of 30 s each.
            while (!answer.IsCompleted && DateTime.UtcNow < deadline)
            {
                await generalCommissioning.ArmFailSafeAsync(FAILSAFE_HOLD_SECONDS, ATTESTATION_BREADCRUMB)
                    .ConfigureAwait(false);

                await Task.WhenAny(answer, Task.Delay(FAILSAFE_HOLD_INTERVAL_MS)).ConfigureAwait(false);
            }

            // When the deadline passes, the pending task is left running and any later answer is
            // ignored.
            if (!answer.IsCompleted)
            {
                Logger.Warning(ATTESTATION_MOD, nameof(AwaitConfirmationAsync),
                    $"No decision within {UNVERIFIED_DECISION_SECONDS}s");
                return false;
            }

            // Only an answer that finished normally with true continues. A faulted or canceled
            // task counts as no.
            return answer.Status == TaskStatus.RanToCompletion && answer.Result;
        }

        /// <summary>
        /// Takes an unprovisioned device over BLE as far as installing its operational certificate.
        /// </summary>
        public async Task<BleCommissioningResult> InstallNocOverBleAsync(
            IBlePeripheral peripheral,
            string passcode)
        {
            // Only the peripheral is checked here. The passcode goes straight to PASE.
            if (peripheral == null)
                throw new ArgumentNullException(nameof(peripheral));

            using (var context = new CommissioningContext())
            {
                // outcome is assigned only after OpenBleAndInstallNocAsync returns, so the catch
                // sends a revert only for failures from the arm step onward.
                BleNocOutcome outcome = null;

                try
                {
                    outcome = await OpenBleAndInstallNocAsync(context, peripheral, passcode)
                        .ConfigureAwait(false);

                    // When this returns, the device is left under a 180-second fail-safe with
                    // breadcrumb 2. Nothing in this method sends CommissioningComplete.
                    await outcome.GeneralCommissioning.ArmFailSafeAsync(EXTENDED_FAILSAFE_SECONDS, 2UL)
                        .ConfigureAwait(false);

                    Logger.Info(BLE_MOD, nameof(InstallNocOverBleAsync),
                        $"NOC installed over BLE. Node {context.Noc.NodeId:X16}, fabric {context.FabricId}, " +
                        $"fabrics {outcome.FabricsBefore} -> {outcome.FabricsAfter}");

                    Report(CommissioningStep.Complete);

                    return new BleCommissioningResult
                    {
                        Noc = context.Noc,
                        FabricId = context.FabricId,
                        GeneralInformation = context.GeneralInformation,
                        CommissionedFabricsBefore = outcome.FabricsBefore,
                        CommissionedFabricsAfter = outcome.FabricsAfter,
                        SupportsConcurrentConnection = context.GeneralInformation.SupportsConcurrent,
                        CommunicationType = context.GeneralInformation.CommunicationType
                    };
                }
                catch (Exception e)
                {
                    // Failure is reported before the revert, so the caller hears the cause before
                    // any further traffic to the device.
                    Report(CommissioningStep.Failed, e.Message);

                    if (outcome != null)
                        await outcome.GeneralCommissioning.RevertFailSafeAsync().ConfigureAwait(false);

                    throw;
                }
            }
        }

        /// <summary>
        /// Holds the BLE session open and asks the device what it can do, without committing anything.
        /// </summary>
        /// <remarks>
        /// Nothing is provisioned, and the fail-safe is backed off on the way out, so the device is
        /// left as it was.
        /// </remarks>
        public async Task<NetworkCommissioningSurvey> SurveyNetworkOverBleAsync(
            IBlePeripheral peripheral,
            string passcode,
            string ssid)
        {
            if (peripheral == null)
                throw new ArgumentNullException(nameof(peripheral));

            using (var context = new CommissioningContext())
            {
                // Until UseTransport hands the connection to the context, this method owns it,
                // which is why a failed open disposes it here.
                var ble = new BtpConnection(peripheral);
                try
                {
                    await ble.OpenAsync(BLE_OPEN_TIMEOUT_MS).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    ble.Dispose();
                    throw;
                }

                context.UseTransport(ble, CommissioningTransport.Ble);

                // Stays null until PASE succeeds, so the finally block sends a revert only once
                // there is a session to send it over.
                GeneralCommissioningManager generalCommissioning
                    = null;

                try
                {
                    // IPAddress.None and port 0 stand in for the endpoint because the session runs
                    // over BTP, not IP.
                    context.PaseResult = await SessionManager.EstablishPaseSessionAsync(
                        context.ExchangeManager,
                        context.Connection,
                        IPAddress.None,
                        0,
                        passcode).ConfigureAwait(false);

                    // A null PASE result becomes an exception. generalCommissioning is still null
                    // at that point, so the finally block sends nothing.
                    if (context.PaseResult == null)
                        throw new Exception("PASE failed over BLE");

                    generalCommissioning
                        = new GeneralCommissioningManager(
                            context.PaseResult,
                            context.ExchangeManager,
                            context.Connection);

                    // Read with a single attempt, as on every BLE path, against four attempts on
                    // the IP path.
                    context.GeneralInformation
                        = await GetGeneralInformationOverBleAsync(context).ConfigureAwait(false);

                    var survey = new NetworkCommissioningSurvey
                    {
                        InferredCommunicationType = context.GeneralInformation.CommunicationType,
                        SupportsConcurrentConnection = context.GeneralInformation.SupportsConcurrent,
                        PartsList = context.GeneralInformation.PartsList
                    };

                    // LocateAsync fills Endpoint and FeatureMap on the manager it is called on,
                    // which is why both are read from network right after the probe.
                    var network = new NetworkCommissioningManager(
                        context.PaseResult,
                        context.ExchangeManager,
                        context.Connection);

                    survey.WiFiEndpoint = await LocateOrNullAsync(
                        network,
                        context,
                        NetworkCommissioningFeature.WiFiNetworkInterface).ConfigureAwait(false);

                    // When no Wi-Fi interface is found, the feature map is reported as 0 rather
                    // than read from a manager that located nothing.
                    survey.WiFiFeatureMap = survey.WiFiEndpoint.HasValue
                        ? network.FeatureMap
                        : 0;

                    if (survey.WiFiEndpoint.HasValue)
                    {
                        // The network counts and the scan are read only when a Wi-Fi endpoint was
                        // found, so for a Thread-only device they keep their defaults.
                        survey.MaxNetworks = await network.ReadMaxNetworksAsync().ConfigureAwait(false);

                        survey.ConfiguredNetworks
                            = await network.ReadConfiguredNetworksAsync().ConfigureAwait(false);

                        try
                        {
                            // The scan is filtered by the caller's ssid. A failed scan is recorded
                            // in ScanError and the survey is still returned.
                            survey.ScanResults = await network.ScanWiFiNetworksAsync(ssid, SURVEY_BREADCRUMB)
                                .ConfigureAwait(false);
                        }
                        catch (Exception e)
                        {
                            survey.ScanError = e.Message;
                        }
                    }

                    // A second manager probes Thread, so its Endpoint and FeatureMap are read
                    // independently of the Wi-Fi probe.
                    var threadNetwork = new NetworkCommissioningManager(
                        context.PaseResult,
                        context.ExchangeManager,
                        context.Connection);

                    survey.ThreadEndpoint = await LocateOrNullAsync(
                        threadNetwork,
                        context,
                        NetworkCommissioningFeature.ThreadNetworkInterface).ConfigureAwait(false);

                    survey.ThreadFeatureMap = survey.ThreadEndpoint.HasValue
                        ? threadNetwork.FeatureMap
                        : 0;

                    return survey;
                }
                finally
                {
                    // Nothing here is meant to stay on the device, so it is backed off before BLE closes.
                    if (generalCommissioning != null)
                        await generalCommissioning.RevertFailSafeAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Takes an unprovisioned device over BLE the whole way onto the network.
        /// </summary>
        /// <remarks>
        /// Everything that needs a secure session has to happen while BLE is still there, because
        /// a non-concurrent device refuses them once it has been put onto the network. That includes
        /// locating the network commissioning cluster. The session is then let go, the
        /// device is found again over IP and CASE is run on the new fabric.
        /// </remarks>
        public async Task<CommissionedDevice> CommissionOverBleAsync(
            IBlePeripheral peripheral,
            string passcode,
            ANetworkCredentials credentials,
            OperationalNodeResolver resolver)
        {
            // All three inputs are checked before BLE is touched. The passcode is left to PASE.
            if (peripheral == null)
                throw new ArgumentNullException(nameof(peripheral));
            if (credentials == null)
                throw new ArgumentNullException(nameof(credentials));
            if (resolver == null)
                throw new ArgumentNullException(nameof(resolver));

            // Bad credentials have to be caught before anything is committed, while the
            // device can still be aborted, rather than failing inside ConnectNetwork.
            credentials.Validate();

            using (var context = new CommissioningContext())
            {
                GeneralCommissioningManager generalCommissioning = null;
                // True once BLE has been given up. From then on, the catch cannot reach the device
                // to revert its fail-safe.
                bool bleReleased = false;

                try
                {
                    // When this returns, the device holds the new NOC, its fabric count has risen
                    // and attestation has passed or been accepted, all over PASE on BLE.
                    var nocOutcome = await OpenBleAndInstallNocAsync(
                        context,
                        peripheral,
                        passcode).ConfigureAwait(false);

                    // Kept outside the try so that the catch can revert over the same session.
                    generalCommissioning = nocOutcome.GeneralCommissioning;

                    // Everything below needs a secure session, so BLE stays up through the network
                    // commissioning cluster.
                    var network = new NetworkCommissioningManager(
                        context.PaseResult,
                        context.ExchangeManager,
                        context.Connection);

                    // An unsupported type is refused here rather than by the device, which would only
                    // carry a UNKNOWN_NETWORK result back.
                    if (!await network.LocateAsync(context.GeneralInformation, credentials.RequiredFeature)
                        .ConfigureAwait(false))
                    {
                        // The supported set is probed while BLE is still up, so the exception can
                        // list the network types the device does offer.
                        throw new UnsupportedNetworkTypeException(
                            credentials.RequiredFeature,
                            await ReadSupportedNetworkTypesAsync(context).ConfigureAwait(false));
                    }

                    // Re-armed with breadcrumb 3 before network setup. The window covers the join
                    // and rediscovery: up to 45 s of address polling plus a 90-second resolver
                    // wait is 135 s, inside 180.
                    await generalCommissioning.ArmFailSafeAsync(EXTENDED_FAILSAFE_SECONDS, NETWORK_BREADCRUMB)
                        .ConfigureAwait(false);

                    Report(CommissioningStep.OperationalSession, $"Configuring {credentials.Description}");
                    await network.AddOrUpdateNetworkAsync(credentials, NETWORK_BREADCRUMB).ConfigureAwait(false);

                    // This flag decides both how ConnectNetwork failures are treated and whether
                    // BLE stays open long enough to read the device's address.
                    bool concurrent = context.GeneralInformation.SupportsConcurrent;

                    Report(CommissioningStep.OperationalSession, $"Joining {credentials.Description}");
                    await ConnectNetworkAsync(context, network, credentials, concurrent).ConfigureAwait(false);

                    // A non-concurrent device takes itself off BLE while doing this, which has to
                    // happen before it can be found over IP.
                    if (!concurrent)
                    {
                        // A non-concurrent device has already left BLE, so the transports are
                        // released here and no revert can follow.
                        context.ReleaseTransports();
                        bleReleased = true;
                    }

                    Report(CommissioningStep.OperationalSession, "Waiting for the device on the network");

                    // Only an open BLE session can read GeneralDiagnostics, so a non-concurrent
                    // device goes straight to the resolver.
                    var node = bleReleased ? null : await ReadOperationalAddressAsync(context)
                        .ConfigureAwait(false);

                    // The resolver is only needed when the device cannot yet say where it is.
                    if (node == null)
                    {
                        // Also reached when polling returned null, after up to 45 s. The resolver
                        // is given the new node id and a 90-second timeout, and may return null.
                        node = await resolver(context.Noc.NodeId, OPERATIONAL_DISCOVERY_TIMEOUT_MS)
                            .ConfigureAwait(false);
                    }

                    // The failure is thrown, not returned. For a concurrent device, bleReleased is
                    // still false, so the catch reverts over BLE.
                    if (node == null || node.IpAddress == null)
                        throw BuildRediscoveryFailure(concurrent, credentials);

                    Logger.Info(BLE_MOD, nameof(CommissionOverBleAsync),
                        $"Device came up on the network as {node}");

                    if (!bleReleased)
                    {
                        // For a concurrent device, BLE is closed only now that it has been found
                        // over IP, so a failed lookup could still revert over it.
                        var bleConnection = context.Connection;
                        if (bleConnection != null)
                            await bleConnection.DisconnectAsync().ConfigureAwait(false);

                        context.ReleaseTransports();
                        bleReleased = true;
                    }

                    Report(CommissioningStep.OperationalSession);

                    // The address and port are either the device's own report with port 5540, or
                    // whatever the resolver returned.
                    context.UseTransport(
                        ConnectionManager.CreateConnection(node.IpAddress, node.Port),
                        CommissioningTransport.Ip);

                    // CASE authenticates with the NOC installed over BLE, on a new connection and
                    // exchange manager held by the context.
                    context.CaseResult = await SessionManager.EstablishCaseSessionAsync(
                        context.ExchangeManager,
                        context.Connection,
                        node.IpAddress,
                        node.Port,
                        context.Noc).ConfigureAwait(false);

                    if (context.CaseResult == null)
                        throw new Exception("CASE failed over the operational network");

                    Report(CommissioningStep.Finalising);

                    // CommissioningComplete goes out through GeneralCommissioningManager over
                    // CASE. SendCommissioningComplete below serves only the IP path.
                    var operational = new GeneralCommissioningManager(
                        context.CaseResult,
                        context.ExchangeManager,
                        context.Connection);

                    await operational.CommissioningCompleteAsync().ConfigureAwait(false);

                    Report(CommissioningStep.ReadingEndpoints);

                    // Never throws. A failed read gives an empty list, so the device is still
                    // returned.
                    var endpoints = await TryReadEndpointsAsync(context).ConfigureAwait(false);

                    Report(CommissioningStep.Complete);

                    Logger.Info(BLE_MOD, nameof(CommissionOverBleAsync),
                        $"Commissioned {context.Noc.NodeId:X16} onto {credentials.Description} at {node.IpAddress}, " +
                        $"{endpoints.Count} endpoint(s)");

                    return new CommissionedDevice(
                        context.GeneralInformation,
                        context.Certificates,
                        context.Attestation,
                        context.CaseResult,
                        node.IpAddress,
                        endpoints);
                }
                catch (Exception e)
                {
                    // Failure is reported first. The revert is sent only while BLE is still held
                    // and a session exists to carry it.
                    Report(CommissioningStep.Failed, e.Message);

                    // A device that lost BLE cannot be reached to have the fail-safe backed off.
                    if (generalCommissioning != null && !bleReleased)
                        await generalCommissioning.RevertFailSafeAsync().ConfigureAwait(false);

                    throw;
                }
            }
        }

        /// <summary>
        /// Reads the endpoint list, retried once.
        /// </summary>
        /// <remarks>
        /// By this point the device is commissioned, so a failed read is logged and an empty list
        /// returned rather than failing the commission.
        /// </remarks>
        private async Task<List<EndpointInfo>> TryReadEndpointsAsync(CommissioningContext context)
        {
            try
            {
                // Each attempt reruns GetEndpointInfo from the start, and that clears DeviceTypes,
                // so a retry does not leave types from the failed try.
                return await RetryHelper.RetryAsync(
                    () => GetEndpointInfo(
                        context.GeneralInformation,
                        context.CaseResult,
                        context.ExchangeManager,
                        context.Connection),
                    "EI",
                    ENDPOINT_READ_ATTEMPTS,
                    500).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Not rethrown: the device is reachable and provisioned, and the caller needs to be
                // able to record it whatever the endpoint read managed.
                Logger.Warning(BLE_MOD, nameof(TryReadEndpointsAsync),
                    $"Commissioning is complete, but the endpoints could not be read: {e.Message}");
                return new List<EndpointInfo>();
            }
        }

        private async Task ConnectNetworkAsync(
            CommissioningContext context,
            NetworkCommissioningManager network,
            ANetworkCredentials credentials,
            bool concurrent)
        {
            // On a concurrent device the link stays up, so any failure propagates and the caller
            // reverts over BLE.
            if (concurrent)
            {
                await network.ConnectNetworkAsync(credentials, NETWORK_BREADCRUMB)
                    .ConfigureAwait(false);
                return;
            }

            // The device reconfigures its radio to reach the network, so the BLE link is expected to drop.
            if (context.Connection is BtpConnection ble)
                ble.ExpectDisconnect = true;

            // The specific catch must stay ahead of the general one. A
            // NetworkCommissioningException still fails the commission, and every other exception
            // is logged and taken as the expected drop of the link.
            try
            {
                await network.ConnectNetworkAsync(credentials, NETWORK_BREADCRUMB).ConfigureAwait(false);
            }
            catch (NetworkCommissioningException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Expected, and not an error: the device has reconfigured its own stack.
                Logger.Info(BLE_MOD, nameof(ConnectNetworkAsync),
                    $"No ConnectNetwork response, expected on a non-concurrent device: {e.Message}");
            }
        }

        /// <summary>
        /// Returns the exception rather than throwing it, and the caller throws. The reason reads
        /// "within 90s", from 90000 / 1000.
        /// </summary>
        private Exception BuildRediscoveryFailure(bool concurrent, ANetworkCredentials credentials)
        {
            string reason = $"The device did not appear on {credentials.Description} within " +
                            $"{OPERATIONAL_DISCOVERY_TIMEOUT_MS / 1000}s";

            // For a concurrent device a plain Exception is enough, because the caller's catch
            // still reverts over BLE.
            if (concurrent)
            {
                // BLE is still up, so the fail-safe can be backed off from here and the commission
                // retried.
                return new Exception(
                    reason + ". The fail-safe reverts it, so it can be retried straight away.");
            }

            // BLE is closed and the fabric is not registered over IP, so there is no secure session
            // with which to disarm the fail-safe. It lapses on its own, and the device comes back
            // commissionable.
            return new NonConcurrentRevertException(
                EXTENDED_FAILSAFE_SECONDS,
                reason + ". BLE has already gone, so the fail-safe cannot be reverted from here - the device " +
                $"reverts by itself within {EXTENDED_FAILSAFE_SECONDS}s and is then commissionable again.");
        }

        /// <summary>
        /// Reads the operational address the device has reported for itself over GeneralDiagnostics.
        /// </summary>
        /// <remarks>
        /// Used while BLE is still up, so the device can be reached where it says it is. Polling stops
        /// once the device has had enough time to bring its network up, or on the first read that fails.
        /// </remarks>
        private async Task<OperationalNode> ReadOperationalAddressAsync(CommissioningContext context)
        {
            // Example: reads at about 0, 3, 6 s and so on until 45 s, stopping early at the first
            // usable address or the first failed read.
            var deadline = DateTime.UtcNow.AddMilliseconds(DEVICE_ADDRESS_TIMEOUT_MS);

            while (DateTime.UtcNow < deadline)
            {
                try
                {
                    var addresses = await ReadNetworkInterfaceAddressesAsync(
                        context.PaseResult,
                        false,
                        context.ExchangeManager,
                        context.Connection).ConfigureAwait(false);

                    // Unlike PreferRoutableAddressAsync, this accepts a link-local address when it
                    // is the only one reported, since ChooseRoutableAddress falls back to it.
                    var chosen = ChooseRoutableAddress(addresses);

                    if (chosen != null)
                    {
                        Logger.Info(BLE_MOD, nameof(ReadOperationalAddressAsync),
                            $"Device reports {addresses.Count} address(es); using {chosen}");

                        // The port is fixed at 5540 because the diagnostics report has none. The
                        // instance name is derived from the new node id.
                        return new OperationalNode
                        {
                            IpAddress = chosen,
                            Port = MATTER_OPERATIONAL_PORT,
                            InstanceName = OperationalIdentity.ExpectedInstanceName(context.Noc.NodeId)
                        };
                    }

                    Logger.Debug(BLE_MOD, nameof(ReadOperationalAddressAsync),
                        $"No routable address yet ({addresses.Count} reported)");
                }
                catch (Exception e)
                {
                    Logger.Debug(BLE_MOD, nameof(ReadOperationalAddressAsync),
                        $"Could not read the device addresses: {e.Message}");

                    break;
                }

                // The pause runs only after a read that succeeded but gave no usable address. A
                // failed read has already left the loop.
                await Task.Delay(DEVICE_ADDRESS_POLL_MS).ConfigureAwait(false);
            }

            return null;
        }

        private async Task<List<IPAddress>> ReadNetworkInterfaceAddressesAsync(
            AResult session,
            bool commissioned,
            ExchangeManager exchangeManager,
            IConnection connection)
        {
            // The list stays empty for a status response, for data that is not a container, or
            // when no interface is operational.
            var addresses = new List<IPAddress>();

            // commissioned is passed through as given: false here for the PASE session over BLE,
            // true from PreferRoutableAddressAsync over CASE.
            var report = await MessageSender.SendStandardReadRequestAsync(
                session,
                exchangeManager,
                connection,
                ROOT_ENDPOINT,
                Cluster.GeneralDiagnostics,
                (uint)GeneralDiagnosticsClusterAttribute.NetworkInterfaces,
                commissioned)
                .ConfigureAwait(false);

            // A status response carries no data, so it reads as no addresses.
            if (report.IsStatusResponse)
                return addresses;

            if (!(report.Data is ATlvContainer interfaces))
                return addresses;

            // Entries that are not structures are skipped rather than failing the read.
            foreach (var entry in interfaces.Children)
            {
                if (!(entry is ATlvContainer iface))
                    continue;

                if (!IsOperational(iface))
                    continue;

                // IPv6 is added before IPv4 within each interface, so ChooseRoutableAddress
                // prefers an interface's global IPv6 over its IPv4.
                CollectAddresses(iface, IPV6_ADDRESSES_FIELD, addresses);
                CollectAddresses(iface, IPV4_ADDRESSES_FIELD, addresses);
            }

            return addresses;
        }

        private static bool IsOperational(ATlvContainer iface)
        {
            try
            {
                // An element that converts to false leaves out the whole interface, addresses
                // included.
                return TlvConverter.ConvertToBool(iface.GetTlvElement(IS_OPERATIONAL_FIELD));
            }
            catch (Exception)
            {
                // A structure that omits it is treated as operational.
                return true;
            }
        }

        private static void CollectAddresses(ATlvContainer iface, ulong field, List<IPAddress> addresses)
        {
            try
            {
                // A missing field, or one that is not a list, adds nothing.
                if (!(iface.GetTlvElement(field) is ATlvContainer list))
                    return;

                foreach (ATlvElement entry in list.Children)
                {
                    byte[] raw = TlvConverter.ConvertToByteArray(entry);

                    // Only 4-byte (IPv4) and 16-byte (IPv6) values make an IPAddress. Any other
                    // length is skipped.
                    if (raw != null && (raw.Length == 4 || raw.Length == 16))
                        addresses.Add(new IPAddress(raw));
                }
            }
            catch (Exception e)
            {
                // Addresses added before the failing entry stay in the list. Only the rest of this
                // field is lost.
                Logger.Debug(BLE_MOD, nameof(CollectAddresses),
                    $"Could not read address field {field}: {e.Message}");
            }
        }

        private static IPAddress ChooseRoutableAddress(List<IPAddress> addresses)
        {
            // IPv6 link-local is only reachable from the same segment, so it is kept as a last
            // resort rather than handed to a processor that could not use it.
            IPAddress linkLocal = null;

            foreach (var address in addresses)
            {
                if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6
                    && address.IsIPv6LinkLocal)
                {
                    if (linkLocal == null)
                        linkLocal = address;

                    continue;
                }

                return address;
            }

            return linkLocal;
        }

        /// <summary>
        /// Reads the feature map of whichever network-commissioning endpoint each interface type
        /// was declared on, so the valid credentials can be offered rather than guessed at.
        /// </summary>
        /// <remarks>
        /// Used when the requested network type is not supported, so the error can say which ones are.
        /// </remarks>
        private static async Task<NetworkCommissioningFeature> ReadSupportedNetworkTypesAsync(CommissioningContext context)
        {
            // No flags set, so a device where every probe fails reports an empty set.
            NetworkCommissioningFeature supported = 0;

            // One manager serves all three probes in turn, since only the located or not-located
            // outcome is kept.
            var probe = new NetworkCommissioningManager(
                context.PaseResult,
                context.ExchangeManager,
                context.Connection);

            NetworkCommissioningFeature[] candidates =
            {
                NetworkCommissioningFeature.ThreadNetworkInterface,
                NetworkCommissioningFeature.WiFiNetworkInterface,
                NetworkCommissioningFeature.EthernetNetworkInterface
            };

            // Each candidate that can be located is ORed in. A probe that throws leaves its flag
            // unset.
            foreach (var candidate in candidates)
            {
                if (await LocateOrNullAsync(probe, context, candidate).ConfigureAwait(false) != null)
                    supported |= candidate;
            }

            return supported;
        }

        private static async Task<byte?> LocateOrNullAsync(
            NetworkCommissioningManager network,
            CommissioningContext context,
            NetworkCommissioningFeature feature)
        {
            try
            {
                // The endpoint is read only after a successful LocateAsync. A false result gives
                // null, just as an exception does.
                return await network.LocateAsync(context.GeneralInformation, feature)
                    .ConfigureAwait(false)
                    ? network.Endpoint
                    : null;
            }
            catch (Exception)
            {
                // A read that errors - busy on a device still mid-exchange - is not evidence the
                // cluster is absent, so an optional probe falls back to nothing rather than failing
                // the whole survey.
                return null;
            }
        }

        /// <summary>
        /// Everything BLE has to do before network credentials may be sent, as one step.
        /// </summary>
        /// <remarks>
        /// Every input and intermediate step is a named field on the context, so when PASE or
        /// certificate retrieval fails there is something to look at afterwards rather than only
        /// the string the exception carried.
        /// </remarks>
        private async Task<BleNocOutcome> OpenBleAndInstallNocAsync(
            CommissioningContext context,
            IBlePeripheral peripheral,
            string passcode)
        {
            // Scanning and connecting are the caller's; this only opens the BTP session over the peripheral.
            var ble = new BtpConnection(peripheral);

            try
            {
                Report(CommissioningStep.Connecting);
                await ble.OpenAsync(BLE_OPEN_TIMEOUT_MS).ConfigureAwait(false);
            }
            catch (Exception)
            {
                ble.Dispose();
                throw;
            }

            // From here the context holds the BLE transport, so a failure from this point leaves
            // its cleanup to the context's disposal.
            context.UseTransport(ble, CommissioningTransport.Ble);

            Report(CommissioningStep.SecureSession);
            // A single attempt, unlike TryCompletePase's four on the IP path. A failure surfaces
            // at once.
            context.PaseResult = await SessionManager.EstablishPaseSessionAsync(
                context.ExchangeManager,
                context.Connection,
                IPAddress.None,
                0,
                passcode).ConfigureAwait(false);

            if (context.PaseResult == null)
                throw new Exception("PASE failed over BLE");

            // Returned inside the outcome so that callers can re-arm or revert over the same PASE
            // session.
            var generalCommissioning = new GeneralCommissioningManager(
                context.PaseResult,
                context.ExchangeManager,
                context.Connection);

            var outcome = new BleNocOutcome
            {
                GeneralCommissioning = generalCommissioning
            };

            Report(CommissioningStep.DeviceInformation);
            context.GeneralInformation = await GetGeneralInformationOverBleAsync(context)
                .ConfigureAwait(false);

            // Taken from the general-information read. It is compared with the count read after
            // AddNOC.
            outcome.FabricsBefore = context.GeneralInformation.CommissionedFabrics;

            // Before anything that keys off the regulatory domain.
            Report(CommissioningStep.DeviceInformation, "Setting regulatory configuration");
            await generalCommissioning.SetRegulatoryConfigAsync(RegulatoryCountryCode, REGULATORY_BREADCRUMB)
                .ConfigureAwait(false);

            Report(CommissioningStep.Attestation);
            // A single attempt, using the context's session id.
            context.Certificates = await GetCertificatesOverBleAsync(context).ConfigureAwait(false);

            // May revert the fail-safe and throw AttestationDeclinedException. That leaves this
            // method before credentials are sent.
            context.Attestation = await AttestAsync(
                context.PaseResult,
                context.GeneralInformation,
                context.Certificates,
                generalCommissioning).ConfigureAwait(false);

            Report(CommissioningStep.Credentials);
            // Not retried, unlike TrySetOperationalCredentials on the IP path.
            var credentials = await SetCredentialsOverBleAsync(context).ConfigureAwait(false);

            context.Noc = credentials.Noc;
            context.FabricId = credentials.FabricId;

            // Read again over PASE once the credentials are in place.
            outcome.FabricsAfter = await ReadCommissionedFabricsAsync(context).ConfigureAwait(false);

            // If the fabric count did not move, the device has not joined anything.
            if (outcome.FabricsAfter <= outcome.FabricsBefore)
            {
                // Example: 1 before and 1 after throws; 1 before and 2 after returns. A count that
                // fell also throws.
                throw new Exception($"AddNOC did not take: CommissionedFabrics stayed at {outcome.FabricsAfter}");
            }

            return outcome;
        }

        /// <summary>
        /// What OpenBleAndInstallNocAsync hands back beyond the context: the fail-safe manager and
        /// the fabric counts on either side of AddNOC.
        /// </summary>
        private class BleNocOutcome
        {
            public GeneralCommissioningManager GeneralCommissioning { get; set; }
            public uint FabricsBefore { get; set; }
            public uint FabricsAfter { get; set; }
        }

        /// <summary>
        /// The same address and port serve PASE and later CASE, because both run over the one
        /// connection made here.
        /// </summary>
        public async Task<CommissionedDevice> CommissionDeviceAsync(
            IPAddress ipAddress,
            ushort port,
            string passcode)
        {
            try
            {
                Report(CommissioningStep.Connecting);
                _connection = ConnectionManager.CreateConnection(ipAddress, port);

                // A null connection fails straight away, before PASE.
                if (_connection == null)
                {
                    throw new Exception($"Unable to make a connection to : {ipAddress}");
                }

                Report(CommissioningStep.SecureSession);
                // Up to four PASE attempts on the same connection.
                _paseResult = await TryCompletePase(_exchangeManager, _connection, ipAddress, port, passcode);

                if (_paseResult == null)
                {
                    throw new Exception("Unable to Create Pase Result");
                }

                // Must be set before TryGetDeviceCertificates, which reads it.
                _sessionId = _paseResult.ResponderSessionId;

                Report(CommissioningStep.DeviceInformation);
                DeviceGeneralInformation generalInformation = await TryGetDeviceGeneralInformation();
                // Appended before attestation, so devices that are later declined still appear in
                // Products.
                Products.Add(new Product(generalInformation.VendorId, generalInformation.ProductId));

                Report(CommissioningStep.Attestation);
                DeviceCertificates certificates = await TryGetDeviceCertificates();

                // Used only for attestation's hold, resume and revert. ExtendFailSafe builds its
                // own manager over the same session.
                GeneralCommissioningManager generalCommissioning = new GeneralCommissioningManager(
                    _paseResult,
                    _exchangeManager,
                    _connection);

                AttestationVerdict attestation = await AttestAsync(
                    _paseResult,
                    generalInformation,
                    certificates,
                    generalCommissioning);

                Report(CommissioningStep.Credentials);
                // Up to four attempts, each with a new manager that installs credentials afresh.
                OperationalCredentialsManager credentialsManager = await TrySetOperationalCredentials(certificates);

                Report(CommissioningStep.OperationalSession);
                // A failure here only logs a warning, and CASE is still attempted.
                await ExtendFailSafe();

                // CASE uses the NOC just installed and the same connection as PASE.
                _caseResult = await TryCompleteCase(ipAddress, port, credentialsManager.Noc);

                if (_caseResult == null)
                {
                    throw new Exception("Case Result was null");
                }

                Report(CommissioningStep.Finalising);

                // A non-zero CommissioningComplete status skips the endpoint read and falls
                // through to return null.
                if (await TryCompleteCommissioning())
                {
                    Report(CommissioningStep.ReadingEndpoints);
                    List<EndpointInfo> endpointClusters = await TryGetEndpointInfo(generalInformation);

                    // Replaced only when the commission address was IPv6 link-local.
                    IPAddress storedAddress = await PreferRoutableAddressAsync(ipAddress);

                    Report(CommissioningStep.Complete);

                    Logger.Info(MOD, nameof(CommissionDeviceAsync),
                        $"Commissioned {credentialsManager.Noc.NodeId:X16} at {storedAddress}, {endpointClusters.Count} endpoint(s)");

                    return new CommissionedDevice(
                        generalInformation,
                        certificates,
                        attestation,
                        _caseResult,
                        storedAddress,
                        endpointClusters) { Port = port };
                }
            }
            catch (AttestationDeclinedException e)
            {
                // Declined attestation is rethrown unwrapped, so callers can catch it by type and
                // read its verdict.
                Report(CommissioningStep.Failed, e.Verdict.Message);
                throw;
            }
            catch (Exception e)
            {
                Report(CommissioningStep.Failed, e.Message);
                // Every other failure is wrapped, with the original exception's full text, stack
                // included, in the message.
                throw new Exception($"Failed to Commission Device: {e}");
            }

            // Reached only when CommissioningComplete returned a non-zero status.
            return null;
        }

        private async Task<Zenvatix.Matter.Core.Commissioning.Pase.Status.PaseResult> TryCompletePase(
            ExchangeManager exchangeManager,
            IConnection connection,
            IPAddress ipAddress,
            ushort port,
            string passcode)
        {
            // Each attempt calls EstablishPaseSessionAsync afresh, up to four times.
            return await RetryHelper.RetryAsync(
                        () => SessionManager.EstablishPaseSessionAsync(
                            exchangeManager,
                            connection,
                            ipAddress,
                            port,
                            passcode),
                        "PASE",
                        4,
                        500);
        }

        private async Task<DeviceGeneralInformation> TryGetDeviceGeneralInformation()
        {
            // A new DeviceGeneralInformation for each attempt, so no half-filled result carries
            // over into a retry.
            return await RetryHelper.RetryAsync(
                        async () =>
                        {
                            DeviceGeneralInformation generalInformation = new DeviceGeneralInformation(
                                _paseResult,
                                _exchangeManager,
                                _connection);
                            await generalInformation.DeviceGeneralInformationRetriever();
                            return generalInformation;
                        },
                        "DI",
                        4,
                        500);
        }

        private async Task<DeviceGeneralInformation> GetGeneralInformationOverBleAsync(CommissioningContext context)
        {
            // Same as TryGetDeviceGeneralInformation, but with the context's session objects and a
            // single attempt.
            return await RetryHelper.RetryAsync(
                        async () =>
                        {
                            DeviceGeneralInformation generalInformation = new DeviceGeneralInformation(
                                context.PaseResult,
                                context.ExchangeManager,
                                context.Connection);
                            await generalInformation.DeviceGeneralInformationRetriever();
                            return generalInformation;
                        },
                        "BLE-DI",
                        1,
                        500);
        }

        private async Task<DeviceCertificates> GetCertificatesOverBleAsync(CommissioningContext context)
        {
            // Same as TryGetDeviceCertificates, but with the context's session and a single
            // attempt.
            return await RetryHelper.RetryAsync(
                        async () =>
                        {
                            DeviceCertificates deviceCertificates = new DeviceCertificates(
                                context.PaseResult,
                                context.ExchangeManager,
                                context.Connection,
                                context.SessionId);
                            await deviceCertificates.GetDeviceCertificates();
                            return deviceCertificates;
                        },
                        "BLE-DC",
                        1,
                        500);
        }

        private async Task<OperationalCredentialsManager> SetCredentialsOverBleAsync(CommissioningContext context)
        {
            // Built over the context's PASE session with the certificates read earlier, and run
            // exactly once.
            var manager = new OperationalCredentialsManager(
                context.PaseResult,
                context.Certificates,
                context.ExchangeManager,
                context.Connection);

            await manager.SetOperationalCredentials().ConfigureAwait(false);

            return manager;
        }

        private async Task<uint> ReadCommissionedFabricsAsync(CommissioningContext context)
        {
            // Attribute 3 of OperationalCredentials is CommissionedFabrics.
            var report = await MessageSender.SendStandardReadRequestAsync(
                context.PaseResult,
                context.ExchangeManager,
                context.Connection,
                ROOT_ENDPOINT,
                Cluster.OperationalCredentials,
                3,
                false).ConfigureAwait(false);

            // The report's data is converted directly to a count.
            return TlvConverter.ConvertToUint(report.Data);
        }

        private async Task<DeviceCertificates> TryGetDeviceCertificates()
        {
            // Up to four attempts, each a new DeviceCertificates over the shared PASE session and
            // _sessionId.
            return await RetryHelper.RetryAsync(
                        async () =>
                        {
                            DeviceCertificates deviceCertificates =
                                new DeviceCertificates(_paseResult, _exchangeManager, _connection, _sessionId);
                            await deviceCertificates.GetDeviceCertificates();
                            return deviceCertificates;
                        },
                        "DC",
                        4,
                        500);
        }

        private async Task<OperationalCredentialsManager> TrySetOperationalCredentials(DeviceCertificates certificates)
        {
            // Up to four attempts, each with a new manager that installs credentials afresh.
            return await RetryHelper.RetryAsync(
                async () =>
                {
                    OperationalCredentialsManager ocm = new OperationalCredentialsManager(
                        _paseResult,
                        certificates,
                        _exchangeManager,
                        _connection);
                    await ocm.SetOperationalCredentials();
                    return ocm;
                },
                "OC",
                4,
                500);
        }

        private async Task ExtendFailSafe()
        {
            try
            {
                GeneralCommissioningManager generalCommissioning = new GeneralCommissioningManager(
                    _paseResult,
                    _exchangeManager,
                    _connection);

                // Breadcrumb 4 marks the operational stage, and the 180-second window covers the
                // CASE retries that follow.
                await generalCommissioning.ArmFailSafeAsync(EXTENDED_FAILSAFE_SECONDS, OPERATIONAL_BREADCRUMB);
            }
            catch (Exception e)
            {
                Logger.Warning(MOD, nameof(ExtendFailSafe),
                    $"Could not extend the fail-safe before CASE: {e.Message}");
            }
        }

        private async Task<CaseResult> TryCompleteCase(
            IPAddress ipAddress,
            ushort port,
            NodeOperationalCertificate certificate)
        {
            // Reuses the connection that carried PASE, so CASE goes to the same address and port.
            return await RetryHelper.RetryAsync(
                        () => SessionManager.EstablishCaseSessionAsync(
                            _exchangeManager,
                            _connection,
                            ipAddress,
                            port,
                            certificate),
                        "CASE",
                        4,
                        500);
        }

        private async Task<bool> TryCompleteCommissioning()
        {
            // Up to four attempts. A false result, meaning a non-zero status, is passed back to
            // CommissionDeviceAsync.
            return await RetryHelper.RetryAsync(
                        async () => await SendCommissioningComplete(),
                        "CC",
                        4,
                        500);
        }

        private async Task<List<EndpointInfo>> TryGetEndpointInfo(DeviceGeneralInformation generalInformation)
        {
            // Up to four attempts over CASE, each rerunning the whole endpoint read.
            return await RetryHelper.RetryAsync(
                        () => GetEndpointInfo(
                            generalInformation,
                            _caseResult,
                            _exchangeManager,
                            _connection),
                        "EI",
                        4,
                        500);
        }

        /// <summary>
        /// Replaces a link-local address with whatever the device says it is operational on.
        /// </summary>
        /// <remarks>
        /// A link-local address is reachable only from the same network segment. GeneralDiagnostics
        /// is the one cluster that lists every interface a device has.
        /// </remarks>
        private async Task<IPAddress> PreferRoutableAddressAsync(IPAddress commissionedAddress)
        {
            // IPv4 and routable IPv6 addresses are returned unchanged, with no diagnostics read.
            if (!commissionedAddress.IsIPv6LinkLocal)
                return commissionedAddress;

            try
            {
                // Read over CASE with commissioned set to true, since commissioning is already
                // complete.
                var addresses = await ReadNetworkInterfaceAddressesAsync(
                    _caseResult,
                    true,
                    _exchangeManager,
                    _connection);

                var chosen = ChooseRoutableAddress(addresses);

                // When the device reports only link-local addresses, the one that PASE and CASE
                // actually worked on is kept rather than a different link-local one.
                if (chosen == null || chosen.IsIPv6LinkLocal)
                {
                    Logger.Warning(MOD, nameof(PreferRoutableAddressAsync),
                        $"The device reports no routable address, so {commissionedAddress} is stored. A processor can only reach it from the same network segment.");
                    return commissionedAddress;
                }

                Logger.Info(MOD, nameof(PreferRoutableAddressAsync),
                    $"Device reports {addresses.Count} address(es); storing {chosen} in place of link-local {commissionedAddress}");

                return chosen;
            }
            catch (Exception e)
            {
                // Not rethrown: the device is already reachable under this address, and failing the
                // whole commission over a diagnostics read would be the wrong trade.
                Logger.Warning(MOD, nameof(PreferRoutableAddressAsync),
                    $"Could not read the device's addresses, so link-local {commissionedAddress} is stored: {e.Message}");

                return commissionedAddress;
            }
        }

        private async Task<bool> SendCommissioningComplete()
        {
            uint localMessageCounter = _commissioningCompleteCounter++;
            Exchange exchange = _exchangeManager.CreateExchange(_connection);
            exchange.ChangeMessageCounter(localMessageCounter);

            // The command takes no arguments, so the fields are an empty structure with context
            // tag 1.
            TlvStructure commandFields = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1));

            // The invoke goes to GeneralCommissioning over the CASE session, from the controller's
            // node id to the device's, with the R flag so the device acknowledges it.
            byte[] commissionComplete = MessageBuilder.BuildInvokeRequest(
                _caseResult,
                exchange,
                Cluster.GeneralCommissioning,
                (byte)GeneralCommissioningClusterCommand.CommissioningComplete,
                commandFields,
                CoreNodeCertificate.CoreNodeId,
                _caseResult.DestinationNodeId,
                ExchangeFlags.R,
                0,
                0,
                false);

            MessageFrame commissionCompleteResponse = await exchange.SendRequestAsync(commissionComplete);

            // A null response fails this attempt, and TryCompleteCommissioning may then resend it.
            if (commissionCompleteResponse == null)
            {
                throw new Exception("Failed to get Commissioning Complete Response");
            }

            // The counter of the response is what the ACK below acknowledges.
            uint ackedMessageCounter = BitConverter.ToUInt32(commissionCompleteResponse.MessageCounter, 0);

            // The ACK is encrypted with I2rKey, the controller-to-device key, like the request.
            byte[] ack = MessageBuilder.BuildAck(
                exchange,
                _caseResult.SessionId,
                ackedMessageCounter,
                CoreNodeCertificate.CoreNodeId,
                _caseResult.DestinationNodeId,
                _caseResult.EncryptionKeys.I2rKey);

            await exchange.SendRequestAsync(ack, OpCodes.AckNoData);

            // The final ACK can be lost, after which the device holds the exchange open waiting for
            // it and sits on its retransmission, so it is registered to be resent.
            _exchangeManager.RegisterAck(
                _caseResult.SessionId,
                ackedMessageCounter,
                () => MessageSender.ResendAck(
                    _connection,
                    MessageBuilder.BuildAck(
                        exchange,
                        _caseResult.SessionId,
                        ackedMessageCounter,
                        CoreNodeCertificate.CoreNodeId,
                        _caseResult.DestinationNodeId,
                        _caseResult.EncryptionKeys.I2rKey)));

            // The response is decoded with R2iKey because it came from the device.
            InvokeRequestResponse response = new InvokeRequestResponse(
                commissionCompleteResponse, 
                _caseResult.EncryptionKeys.R2iKey,
                true,
                true,
                _caseResult.DestinationNodeId);

            // Status 0 means complete. Any other value returns false rather than throwing.
            bool complete = TlvConverter.ConvertToUshort(response.GetResponseValue()) == 0;

            return complete;
        }

        /// <summary>
        /// Reads each endpoint the device reported in its part list, and reads the simple
        /// name and device type of any BridgedDevice that has one.
        /// </summary>
        /// <remarks>
        /// Retried as a whole by its callers.
        /// </remarks>
        internal async Task<List<EndpointInfo>> GetEndpointInfo(
            DeviceGeneralInformation generalInformation,
            CaseResult caseResult,
            ExchangeManager exchangeManager,
            IConnection connection)
        {
            // The list starts with the root endpoint when its read works, followed by the parts
            // list in order.
            List<EndpointInfo> endpointClusters = new List<EndpointInfo>();
            // Cleared here so that a retry, or a later commission, starts the shared list afresh.
            DeviceTypes.Clear();

            EndpointInfo rootEndpoint = await GetSingleEndpointInfo(
                ROOT_ENDPOINT,
                caseResult,
                exchangeManager,
                connection);

            // A root endpoint whose cluster list cannot be read is left out rather than failing
            // the read.
            if (rootEndpoint != null)
                endpointClusters.Add(rootEndpoint);

            // The root is filtered out because it was read above, even when the parts list also
            // names it.
            foreach (int endpoint in generalInformation.PartsList.Where(e => e != ROOT_ENDPOINT))
            {
                EndpointInfo endpointInfo = await GetSingleEndpointInfo(
                    endpoint,
                    caseResult,
                    exchangeManager,
                    connection);

                if (endpointInfo == null)
                {
                    // A missing cluster list on a non-root endpoint fails the whole read, which
                    // the callers then retry from the start.
                    throw new Exception($"Failed to read the cluster list for endpoint {endpoint}");
                }

                endpointClusters.Add(endpointInfo);
            }

            return endpointClusters;
        }

        public void Dispose()
        {
            // Releases only the IP path's connection and exchange manager. Transports held by a
            // CommissioningContext are not touched.
            SessionManager.ReleaseConnection(_connection);
            _exchangeManager?.Dispose();
            _connection?.Dispose();
        }

        private async Task<EndpointInfo> GetSingleEndpointInfo(
            int endpoint,
            CaseResult caseResult,
            ExchangeManager exchangeManager,
            IConnection connection)
        {
            // A null container means the ServerList read did not return a list, and the endpoint
            // is reported as null.
            ATlvContainer clusterListContainer = await GetClusterList(endpoint, caseResult, exchangeManager, connection);

            if (clusterListContainer == null)
            {
                return null;
            }

            // The name stays "Endpoint N" unless the endpoint has BridgedDeviceBasicInformation.
            EndpointInfo endpointInfo = new EndpointInfo
            {
                EndpointId = endpoint,
                EndpointName = $"Endpoint {endpoint}"
            };

            // Each list element is converted to a uint and cast to Cluster, so ids with no named
            // member keep their numeric value.
            List<Cluster> clusterEnums = clusterListContainer.Children
                .Select(c => (Cluster)TlvConverter.ConvertToUint(c)).ToList();

            endpointInfo.Clusters.AddRange(clusterEnums);

            // Device types are read only from endpoints whose ServerList includes Descriptor.
            // Elsewhere DeviceType is left as it was built.
            if (clusterEnums.Contains(Cluster.Descriptor))
            {
                endpointInfo.DeviceType = await GetDeviceType(endpoint, caseResult, exchangeManager, connection);
            }

            // The node label replaces the default name only on bridged-device endpoints.
            if (clusterEnums.Contains(Cluster.BridgedDeviceBasicInformation))
            {
                endpointInfo.EndpointName = await GetBridgedDeviceName(endpoint, caseResult, exchangeManager, connection);
            }

            // Cluster IDs are logged as hex so the output can be matched against the cluster constants.
            Logger.Info(
                MOD,
                nameof(GetSingleEndpointInfo),
                "Endpoint {0} ({1}): {2} cluster(s) [{3}], device types [{4}]",
                endpoint,
                endpointInfo.EndpointName,
                clusterEnums.Count,
                string.Join(", ", clusterEnums.Select(c => $"0x{(uint)c:X4}")),
                string.Join(", ", endpointInfo.DeviceType ?? new List<ushort>()));

            return endpointInfo;
        }

        private async Task<ATlvContainer> GetClusterList(
            int endpoint,
            CaseResult caseResult,
            ExchangeManager exchangeManager,
            IConnection connection)
        {
            // Reads the Descriptor ServerList over CASE with commissioned set to true.
            ReportDataMessage reportDataMessage = await MessageSender.SendStandardReadRequestAsync(
                            caseResult,
                            exchangeManager,
                            connection,
                            endpoint,
                            Cluster.Descriptor,
                            (uint)DescriptorAttributes.ServerList,
                            true);

            // Logging the raw payload is the only way to tell whether the device sent an empty list
            // or something that cannot be read.
            if (reportDataMessage.Data is ATlvContainer clusterList && clusterList.Children.Count == 0)
            {
                Logger.Warning(
                    MOD,
                    nameof(GetClusterList),
                    "Endpoint {0} reported an empty ServerList. Response:\n{1}",
                    endpoint,
                    reportDataMessage.PrettyPrintPayload());
            }

            // An empty list still returns a non-null container after the warning. Data that is not
            // a container returns null.
            return reportDataMessage.Data as ATlvContainer;
        }

        private async Task<List<ushort>> GetDeviceType(
            int endpoint,
            CaseResult caseResult,
            ExchangeManager exchangeManager,
            IConnection connection)
        {
            List<ushort> deviceTypes = new List<ushort>();

            ReportDataMessage reportDataMessage = await MessageSender.SendStandardReadRequestAsync(
                            caseResult,
                            exchangeManager,
                            connection,
                            endpoint,
                            Cluster.Descriptor,
                            (uint)DescriptorAttributes.DeviceTypeList,
                            true);

            // Each entry is a structure whose tag 0 holds the device type id.
            TlvArray deviceTypeList = reportDataMessage.Data as TlvArray;

            foreach (var deviceType in deviceTypeList.Children)
            {
                TlvStructure deviceTypeStructure = (TlvStructure)deviceType;
                ushort deviceTypeId = TlvConverter.ConvertToUshort(deviceTypeStructure.GetTlvElement(0));
                deviceTypes.Add(deviceTypeId);
                // Each id goes both to the per-endpoint list and to the shared DeviceTypes.
                DeviceTypes.Add(deviceTypeId);
            }

            return deviceTypes;
        }

        private async Task<string> GetBridgedDeviceName(
            int endpoint,
            CaseResult caseResult,
            ExchangeManager exchangeManager,
            IConnection connection)
        {
            // The attribute id is taken as a byte and widened again for the read call.
            byte nodeLabelAttribute = (byte)BasicInformationClusterAttribute.NodeLabel;
            ReportDataMessage reportDataMessage = await MessageSender.SendStandardReadRequestAsync(
                            caseResult,
                            exchangeManager,
                            connection,
                            endpoint,
                            Cluster.BridgedDeviceBasicInformation,
                            nodeLabelAttribute,
                            true);

            // The label is returned as the device reports it and becomes the endpoint's name.
            return TlvConverter.ConvertToString(reportDataMessage.Data);
        }
    }
}
