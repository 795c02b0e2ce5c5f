/*
 * Sends General Commissioning commands, plus one attribute read, to a device over an established
 * session, using InvokeAsync and the session fields inherited from ACommissioningManager. Each
 * command builds a TLV structure of context-tagged fields, invokes it on the root endpoint, and
 * passes the reply to ThrowOnFailure, which turns a nonzero status into a
 * GeneralCommissioningException. RevertFailSafeAsync alone skips that check and swallows errors.
 * The expected order is: arm the fail-safe, set the regulatory configuration under it, run the
 * rest of commissioning, and finish with CommissioningCompleteAsync, or revert on failure.
 */
using System;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Commissioning;
using Zenvatix.Matter.Core.Commissioning.Pase.Status;
using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Pase.Connection.Transport;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Core.Commissioning.GeneralCommissioning
{
    /// <summary>
    /// Drives the General Commissioning cluster — the device-side fail-safe and regulatory state —
    /// over a secure session. ArmFailSafe, SetRegulatoryConfig and CommissioningComplete are all
    /// addressed to the root endpoint (Matter spec 11.10.7).
    /// </summary>
    public class GeneralCommissioningManager : ACommissioningManager
    {
        /// <summary>
        /// Module tag passed first to every Logger call from this class.
        /// </summary>
        private const string MOD = "Matter/GeneralCommissioningManager";

        /// <summary>General Commissioning is a root-endpoint cluster.</summary>
        private const int ROOT_ENDPOINT = 0;

        /// <summary>
        /// Wraps a secure session in the General Commissioning command surface.
        /// </summary>
        /// <param name="sessionResult">The established secure session.</param>
        /// <param name="exchangeManager">The client's exchange manager.</param>
        /// <param name="connection">The connection on which <paramref name="sessionResult"/> was established.</param>
        public GeneralCommissioningManager(AResult sessionResult, ExchangeManager exchangeManager, IConnection connection)
            : base(sessionResult, exchangeManager, connection)
        {
        }

        /// <summary>
        /// Arms the device's fail-safe for <paramref name="expiryLengthSeconds"/> (Matter spec 11.10.7.1).
        /// While armed the device accepts the commissioning messages it must receive; if the fail-safe
        /// expires (or is re-armed to zero), the device rolls back the state changed during
        /// commissioning. A sender must therefore re-arm it regularly to keep it alive.
        /// </summary>
        /// <param name="expiryLengthSeconds">
        /// How long the fail-safe stays armed, in seconds — must be comfortably longer than any single
        /// commissioning step, which on a Thread device can take some seconds.
        /// </param>
        /// <param name="breadcrumb">
        /// A token identifying the commissioner's place in the script; the device records it so an
        /// interrupted commissioning attempt can be resumed or revoked (Matter spec 11.10.8.11).
        /// </param>
        /// <exception cref="GeneralCommissioningException">The device declined to arm the fail-safe.</exception>
        public async Task ArmFailSafeAsync(ushort expiryLengthSeconds, ulong breadcrumb)
        {
            // The command fields sit in a structure with context tag 1. Inside it, tag 0 carries
            // the expiry and tag 1 the breadcrumb.
            TlvStructure fields = new(new TlvTag(TagControl.ContextSpecific, 1UL))
            {
                Children =
                {
                    new TlvUnsignedInteger(expiryLengthSeconds, new TlvTag(TagControl.ContextSpecific, 0UL)),
                    new TlvUnsignedInteger(breadcrumb, new TlvTag(TagControl.ContextSpecific, 1UL))
                }
            };

            // Command id 0 is ArmFailSafe. ConfigureAwait(false) lets the continuation run without
            // returning to the caller's synchronisation context.
            ATlvContainer response = await InvokeAsync(Cluster.GeneralCommissioning, 0, fields, "ArmFailSafe", ROOT_ENDPOINT).ConfigureAwait(false);
            // A refusal throws here, so the success log below is reached only when the status
            // field was 0.
            ThrowOnFailure(response, "ArmFailSafe");
            Logger.Info(MOD, nameof(ArmFailSafeAsync), $"Fail-safe armed for {expiryLengthSeconds}s, breadcrumb {breadcrumb}");
        }

        /// <summary>
        /// Disarms the fail-safe outright (Matter spec 11.10.7.1), invalidating any fail-safe state
        /// changed during commissioning. Used to recover from a half-run commissioning attempt, which would
        /// otherwise leave the device holding a partial operational configuration.
        /// </summary>
        /// <remarks>
        /// Best-effort: revert failures are logged and swallowed, because the caller is usually already
        /// unwinding from an error and the fail-safe will in any case expire of its own accord.
        /// </remarks>
        public async Task RevertFailSafeAsync()
        {
            // The field construction and the invoke are both inside the try, so no exception
            // leaves this method. The returned task completes normally whether or not the revert
            // reached the device.
            try
            {
                // ExpiryLengthSeconds 0 with Breadcrumb 0 expires the fail-safe immediately.
                TlvStructure fields = new(new TlvTag(TagControl.ContextSpecific, 1UL))
                {
                    Children =
                    {
                        new TlvUnsignedInteger(0UL, new TlvTag(TagControl.ContextSpecific, 0UL)),
                        new TlvUnsignedInteger(0UL, new TlvTag(TagControl.ContextSpecific, 1UL))
                    }
                };

                // This reuses command id 0 with both fields set to zero. The reply status is not
                // inspected, so only errors raised by the invocation itself reach the catch.
                await InvokeAsync(Cluster.GeneralCommissioning, 0, fields, "RevertFailSafe", ROOT_ENDPOINT).ConfigureAwait(false);
                Logger.Info(MOD, nameof(RevertFailSafeAsync), "Fail-safe reverted; the device should be commissionable again");
            }
            catch (Exception ex)
            {
                Logger.Warning(MOD, nameof(RevertFailSafeAsync), $"Could not revert the fail-safe: {ex.Message}");
            }
        }

        /// <summary>
        /// Reads the device's <b>LocationCapability</b> attribute (Matter spec 11.10.6.2): the
        /// location(s) it can be set to. A device may report <see cref="RegulatoryLocationType.IndoorOutdoor"/>,
        /// which means the device is happy either way, so the commissioner picks Indoor.
        /// </summary>
        public async Task<RegulatoryLocationType> ReadLocationCapabilityAsync()
        {
            // Reads attribute 3 of General Commissioning on the root endpoint with a standard read
            // request over the inherited session.
            ReportDataMessage report = await MessageSender.SendStandardReadRequestAsync(_sessionResult, _exchangeManager, _connection,
                ROOT_ENDPOINT, Cluster.GeneralCommissioning, 3).ConfigureAwait(false);
            // The value is converted to uint and narrowed to a byte before the enum cast, so only
            // its low 8 bits count. A C# enum cast does not reject values outside the defined
            // members.
            return (RegulatoryLocationType)(byte)TlvConverter.ConvertToUint(report.Data);
        }

        /// <summary>
        /// Sets the device's regulatory location and country code (Matter spec 11.10.7.2), resolving an
        /// indoor/outdoor-capable device to Indoor. Must follow <see cref="ArmFailSafeAsync"/>.
        /// </summary>
        /// <param name="countryCode">
        /// A two-letter ISO 3166-1 code, or XX for none. The device uses it to band-limit its radios.
        /// </param>
        /// <param name="breadcrumb">
        /// A token identifying the commissioner's place in the script — must accompany every command
        /// sent while the fail-safe is armed.
        /// </param>
        /// <returns>The location the device was set to.</returns>
        /// <exception cref="GeneralCommissioningException">The device declined to set the configuration.</exception>
        public async Task<RegulatoryLocationType> SetRegulatoryConfigAsync(string countryCode, ulong breadcrumb)
        {
            // The capability is read on every call, adding one round trip before the command is
            // sent.
            RegulatoryLocationType capability = await ReadLocationCapabilityAsync().ConfigureAwait(false);
            // Worked case: a device reporting IndoorOutdoor is set to Indoor, while one reporting
            // Indoor or Outdoor is set to exactly that value.
            RegulatoryLocationType location = capability == RegulatoryLocationType.IndoorOutdoor
                ? RegulatoryLocationType.Indoor
                : capability;

            // Delegates to the explicit-location overload. Its GeneralCommissioningException
            // propagates unchanged to the caller.
            await SetRegulatoryConfigAsync(location, countryCode, breadcrumb).ConfigureAwait(false);
            return location;
        }

        /// <summary>
        /// Sets the device's regulatory location and country code to an explicit location, which must not
        /// be the indoor/outdoor combined value (Matter spec 11.10.7.2).
        /// </summary>
        public async Task SetRegulatoryConfigAsync(RegulatoryLocationType location, string countryCode, ulong breadcrumb)
        {
            // Tag 0 carries the location as a byte, tag 1 the country code as a UTF-8 string, and
            // tag 2 the breadcrumb. The country code is passed through exactly as given.
            TlvStructure fields = new(new TlvTag(TagControl.ContextSpecific, 1UL))
            {
                Children =
                {
                    new TlvUnsignedInteger((byte)location, new TlvTag(TagControl.ContextSpecific, 0UL)),
                    new TlvUtf8String(countryCode, new TlvTag(TagControl.ContextSpecific, 1UL)),
                    new TlvUnsignedInteger(breadcrumb, new TlvTag(TagControl.ContextSpecific, 2UL))
                }
            };

            // Command id 2 is SetRegulatoryConfig.
            ATlvContainer response = await InvokeAsync(Cluster.GeneralCommissioning, 2, fields, "SetRegulatoryConfig", ROOT_ENDPOINT).ConfigureAwait(false);
            ThrowOnFailure(response, "SetRegulatoryConfig");
            Logger.Info(MOD, nameof(SetRegulatoryConfigAsync), $"Regulatory config set to {location} / {countryCode}");
        }

        /// <summary>
        /// Commits the commissioning: tells the device the whole fabric script has run, whereupon it
        /// disarms the fail-safe and makes the fabric — and everything written by
        /// AddTrustedRootCertificate / AddNOC and the operational network — permanent (Matter spec
        /// 11.10.7.5). The command carries no fields.
        /// </summary>
        /// <exception cref="GeneralCommissioningException">The device declined to complete.</exception>
        public async Task CommissioningCompleteAsync()
        {
            // An empty structure with context tag 1 represents a command that carries no fields.
            TlvStructure fields = new(new TlvTag(TagControl.ContextSpecific, 1UL));
            // Command id 4 is CommissioningComplete. It runs over CASE, so commissioned is set
            // explicitly, and the returned container is checked like the other commands.
            ATlvContainer response = await InvokeAsync(Cluster.GeneralCommissioning,
                4, fields, "CommissioningComplete", ROOT_ENDPOINT, commissioned: true).ConfigureAwait(false);
            // The success log runs only after a zero status; otherwise the caller receives the
            // device's error code inside the exception.
            ThrowOnFailure(response, "CommissioningComplete");
            Logger.Info(MOD, nameof(CommissioningCompleteAsync), "Commissioning complete; the fail-safe is disarmed and the fabric is committed");
        }

        /// <summary>
        /// Translates a Matter General Commissioning status response into an exception when the device
        /// declines, or returns normally on success.
        /// </summary>
        private static void ThrowOnFailure(ATlvContainer response, string label)
        {
            // Field 0 of the response is the status code, and 0 means success.
            uint error = TlvConverter.ConvertToUint(response.GetTlvElement(0UL));
            if (error == 0u)
            {
                return;
            }

            // Field 1, the debug text, is optional. Any failure while reading it leaves debugText
            // null, and the exception is still raised with the status.
            string debugText = null;
            try
            {
                debugText = TlvConverter.ConvertToString(response.GetTlvElement(1UL));
            }
            catch (Exception)
            {
                // DebugText is optional and absent when empty
            }

            // The status is narrowed to a byte in an unchecked cast, so a value above 255 keeps
            // only its low 8 bits, e.g. 257 becomes 1.
            throw new GeneralCommissioningException((GeneralCommissioningError)(byte)error, label, debugText);
        }
    }
}
