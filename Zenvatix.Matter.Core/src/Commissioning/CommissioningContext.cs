/*
 * Holds the state of one commissioning run and owns its current connection and exchange manager.
 * The phases store their results here, such as the PASE and CASE results, device information,
 * certificates, attestation and NOC. UseTransport is the only way to swap the connection; it first
 * tears down the old connection and then binds a new exchange manager to the new one. Dispose does
 * the same teardown once.
 */
using System;
using Zenvatix.Matter.Core.Commissioning.Case.Status;
using Zenvatix.Matter.Core.Commissioning.DeviceAttestation;
using Zenvatix.Matter.Core.Commissioning.DeviceInformation;
using Zenvatix.Matter.Core.Commissioning.OperationalCredentials;
using Zenvatix.Matter.Core.Commissioning.Pase.Status;
using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Connection.Session;
using Zenvatix.Matter.Core.Pase.Connection.Transport;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Core.Commissioning
{
    /// <summary>
    /// Holds the state of a commissioning flow across PASE → CASE → NOC.
    /// There is exactly one active IConnection + ExchangeManager at any time,
    /// changeable only via UseTransport.
    /// </summary>
    public class CommissioningContext : IDisposable
    {
        /// <summary>
        /// Module name passed to the logger.
        /// </summary>
        private const string MOD = "Matter/CommissioningContext";

        private bool _disposed;

        /// <summary>Which physical transport is currently active</summary>
        public CommissioningTransport Transport { get; private set; }

        /// <summary>The live IConnection for the current phase</summary>
        public IConnection Connection { get; private set; }

        /// <summary>ExchangeManager bound to the current Connection</summary>
        public ExchangeManager ExchangeManager { get; private set; }

        public PaseResult PaseResult { get; set; }
        public CaseResult CaseResult { get; set; }

        public DeviceGeneralInformation GeneralInformation { get; set; }
        public DeviceCertificates Certificates { get; set; }
        public AttestationVerdict Attestation { get; set; }
        public NodeOperationalCertificate Noc { get; set; }
        public ushort FabricId { get; set; }

        /// <summary>
        /// Reads 0 until a PASE result with a responder session id is stored.
        /// </summary>
        public ushort SessionId => PaseResult?.ResponderSessionId ?? 0;

        /// <summary>
        /// Attach a new network connection to this commissioning flow, replacing
        /// the active transport. Creates a fresh ExchangeManager bound to the
        /// new Connection. Releases any previous transport resources.
        /// </summary>
        public void UseTransport(IConnection connection, CommissioningTransport transport)
        {
            // A null argument throws before anything is released, so the current transport stays
            // in place.
            if (connection == null) throw new ArgumentNullException(nameof(connection));

            ReleaseTransports();

            Connection = connection;
            Transport = transport;
            // The previous manager was disposed during release, so each connection gets a manager
            // of its own.
            ExchangeManager = new ExchangeManager();

            Logger.Info(MOD, nameof(UseTransport), $"Commissioning now running over {transport} to {connection.RemoteEndPoint}");
        }

        /// <summary>
        /// Clear the active transport. Used between phases that cannot share a
        /// connection (e.g. after BLE to join WiFi) or when the caller wants
        /// a fresh one.
        /// </summary>
        public void ReleaseTransports()
        {
            if (Connection != null)
            {
                // The session manager drops the connection first, then the exchange manager is
                // disposed, and the connection itself is disposed last.
                SessionManager.ReleaseConnection(Connection);
            }

            if (ExchangeManager != null)
            {
                ExchangeManager.Dispose();
                ExchangeManager = null;
            }

            if (Connection != null)
            {
                // Both references are set to null after disposal, so repeated calls skip the work
                // already done.
                Connection.Dispose();
                Connection = null;
            }
        }

        public void Dispose()
        {
            // A second Dispose call returns at once.
            if (_disposed) return;
            _disposed = true;

            ReleaseTransports();
        }
    }
}
