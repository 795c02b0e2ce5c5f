/*
 * Establishes PASE sessions (by passcode) and CASE sessions (by operational certificate) over an
 * already open connection. Before either handshake runs, it subscribes the given exchange manager
 * to the connection's `DataReceived` event so that the device's replies reach the handshake that
 * is waiting for them. The subscription is recorded in a `ConditionalWeakTable` keyed by
 * connection, and `ReleaseConnection` removes it. Both handshakes return null on failure instead
 * of throwing, and the connection stays attached until it is released.
 */
using Zenvatix.Matter.Core.Commissioning.Case;
using Zenvatix.Matter.Core.Commissioning.Case.Status;
using Zenvatix.Matter.Core.Commissioning.OperationalCredentials;
using Zenvatix.Matter.Core.Commissioning.Pase;
using Zenvatix.Matter.Core.Commissioning.Pase.Status;
using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Pase.Connection.Events;
using Zenvatix.Matter.Core.Pase.Connection.Session;
using Zenvatix.Matter.Core.Pase.Connection.Transport;
using Zenvatix.Matter.Shared;
using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Zenvatix.Matter.Core.Connection.Session
{
    /// <summary>
    /// Static session manager that coordinates PASE and CASE session management
    /// </summary>
    public static class SessionManager
    {
        private const string MOD = "Matter/SessionManager";
        /// <summary>
        /// Guards both the session ID counter and the subscription table.
        /// </summary>
        private static readonly object _lockObject = new object();
        /// <summary>
        /// Starts at 1; 0 is never handed out.
        /// </summary>
        private static ushort _nextSessionId = 1;
        /// <summary>
        /// Entries do not keep a connection alive; at most one subscription is held per connection.
        /// </summary>
        private static readonly ConditionalWeakTable<IConnection, FrameSubscription> _subscriptions =
            new ConditionalWeakTable<IConnection, FrameSubscription>();
        /// <summary>
        /// Fixed value passed as the source node ID to every `SessionContext` created here.
        /// </summary>
        private const ulong SOURCE_NODE_ID = 0xCEB0A6612E730687;


        /// <summary>
        /// Establish PASE session with device
        /// </summary>
        /// <param name="connection">Transport connection to device</param>
        /// <param name="ipAddress">Device IP address</param>
        /// <param name="port">Device port</param>
        /// <param name="passcode">8-digit commissioning passcode</param>
        /// <returns>PASE session context</returns>
        public static async Task<PaseResult> EstablishPaseSessionAsync(
            ExchangeManager exchangeManager,
            IConnection connection,
            IPAddress ipAddress,
            ushort port,
            string passcode)
        {
            // Every attempt, successful or not, uses up one session ID.
            var sessionId = GetNextSessionId();

            var session = new SessionContext(ipAddress, port, connection, sessionId, SessionType.Pase, SOURCE_NODE_ID);

            // Register this connection with the exchange manager so the PASE manager's
            // awaited receives can be fulfilled when the device's responses arrive.
            AttachConnection(exchangeManager, connection);

            try
            {
                var paseManager = new PaseManager();
                var result = await paseManager.PaseHandshake(exchangeManager, connection, passcode);
                // This log reads nested fields of the result; a null there throws into the catch
                // below and the method returns null.
                Logger.Debug(MOD, nameof(EstablishPaseSessionAsync), $"Finished PASE handshake: {result.EncryptionKeys.DeviceAttestationChallenge.Length}");
                return result;
            }
            catch (Exception ex)
            {
                Logger.Warning(MOD, nameof(EstablishPaseSessionAsync), $"Failed PASE handshake! {ex}");
                // Callers must check for null. The connection is not detached here;
                // `ReleaseConnection` does that.
                return null;
            }
        }

        public static async Task<CaseResult> EstablishCaseSessionAsync(
            ExchangeManager exchangeManager,
            IConnection connection,
            IPAddress ipAddress,
            ushort port,
            NodeOperationalCertificate certificate)
        {
            var sessionId = GetNextSessionId();

            var session = new SessionContext(ipAddress, port, connection, sessionId, SessionType.Case, SOURCE_NODE_ID);

            // Register this connection with the exchange manager so the CASE manager's
            // awaited receives can be fulfilled when the device's responses arrive.
            AttachConnection(exchangeManager, connection);

            try
            {
                // Ephemeral node to node secure channel
                var caseManager = new CaseManager();
                // Any exception from the CASE handshake is logged and turned into a null result.
                return await caseManager.CaseHandshake(certificate, exchangeManager, connection);
            }
            catch (Exception ex)
            {
                Logger.Warning(MOD, nameof(EstablishCaseSessionAsync), $"Failed CASE handshake! {ex}");
                return null;
            }
        }

        /// <summary>
        /// Releases the inbound frame pipeline that was attached to the connection.
        /// </summary>
        public static void ReleaseConnection(IConnection connection)
        {
            // Null connections, and connections that were never attached, are ignored.
            if (connection == null)
            {
                return;
            }

            lock (_lockObject)
            {
                if (!_subscriptions.TryGetValue(connection, out var subscription))
                {
                    return;
                }

                // Unsubscribing and removing the entry happen under the same lock as attaching, so
                // the event and the table stay in step.
                connection.DataReceived -= subscription.Handler;
                _subscriptions.Remove(connection);
            }
            Logger.Debug(MOD, nameof(ReleaseConnection), "Detached inbound frame handler from connection");
        }

        /// <summary>
        /// Attaches the exchange manager so inbound frames are decoded and routed to an awaiting handshake exchange.
        /// </summary>
        internal static void AttachConnection(ExchangeManager exchangeManager, IConnection connection)
        {
            if (exchangeManager == null)
            {
                throw new ArgumentNullException(nameof(exchangeManager));
            }

            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            lock (_lockObject)
            {
                // Attaching the same exchange manager again does nothing. A different manager
                // replaces the old handler, so a connection always feeds one manager.
                if (_subscriptions.TryGetValue(connection, out var existing))
                {
                    if (ReferenceEquals(existing.ExchangeManager, exchangeManager))
                    {
                        return;
                    }

                    connection.DataReceived -= existing.Handler;
                    _subscriptions.Remove(connection);
                }

                var subscription = new FrameSubscription
                {
                    ExchangeManager = exchangeManager
                };
                // The handler captures `exchangeManager` and passes only the frame bytes on.
                subscription.Handler = (sender, args) => HandleIncomingFrame(exchangeManager, args.Data);

                connection.DataReceived += subscription.Handler;
                // The handler is subscribed before it is recorded in the table; both steps happen
                // under the lock.
                _subscriptions.Add(connection, subscription);
            }
        }

        /// <summary>
        /// Hands an inbound frame to the exchange manager, logging any failure.
        /// </summary>
        private static void HandleIncomingFrame(ExchangeManager exchangeManager, byte[] frame)
        {
            try
            {
                // A false result means the frame was not handled; it is dropped without logging.
                // Only exceptions are logged.
                if (exchangeManager.HandleIncomingFrame(frame))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // Swallowing the exception keeps an error in one frame from propagating back into
                // the connection's `DataReceived` event.
                Logger.Error(MOD, nameof(HandleIncomingFrame), $"SessionManager: Error handling incoming frame: {ex}");
            }
        }

        /// <summary>
        /// Generate next available session ID
        /// </summary>
        private static ushort GetNextSessionId()
        {
            lock (_lockObject)
            {
                // Wrap-around trace: a call that returns 65535 leaves the counter at 0 through
                // `ushort` overflow, and the next call resets it to 1 and returns 1.
                if (_nextSessionId == 0)
                {
                    _nextSessionId = 1;
                }
                return _nextSessionId++;
            }
        }

        /// <summary>
        /// Tracks the exchange manager attached to a connection's inbound pipeline.
        /// </summary>
        private class FrameSubscription
        {
            /// <summary>
            /// Compared by reference so that re-attaching the same manager does nothing.
            /// </summary>
            public ExchangeManager ExchangeManager { get; set; }
            /// <summary>
            /// The exact delegate that was subscribed, kept so it can later be unsubscribed.
            /// </summary>
            public EventHandler<DataReceivedEventArgs> Handler { get; set; }
        }
    }
}
