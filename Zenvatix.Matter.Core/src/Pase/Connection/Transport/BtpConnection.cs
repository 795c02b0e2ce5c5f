/*
 * Presents a BtpSession over a BLE peripheral as an IConnection. OpenAsync runs the session
 * handshake, SendAsync hands whole messages to the session, and session events come back as
 * DataReceived, ConnectionStateChanged and ConnectionError. A state field, changed only through
 * ChangeState, drives the state events, while Connected asks the session directly. Failures during
 * open and send are reported as non-recoverable errors and then rethrown; disconnect failures and
 * session errors are only reported. A link drop the session marks as expected, or one announced
 * through ExpectDisconnect, ends in Disconnected with no error event.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Ble;
using Zenvatix.Matter.Core.Pase.Connection.Events;
using Zenvatix.Matter.Core.Pase.Connection.Transport.Btp;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Core.Pase.Connection.Transport
{
    /// <summary>
    /// Matter Bluetooth LE transport connection (BTP - Chapter 5).
    /// <br/>
    /// Wraps a BTP session over a peripheral's CHIPoBLE link in the common
    /// <see cref="IConnection"/> stack, so the message exchange and PASE layers can run
    /// over Bluetooth unchanged. Unlike the Thread connection there is no stack image
    /// and no socket - the link is created by connecting to the peripheral and
    /// performing the BTP handshake.
    /// </summary>
    public class BtpConnection : IConnection
    {
        private const string MOD = "Matter/BtpConnection";

        private readonly BleEndPoint _localEndPoint = new BleEndPoint(0);
        private readonly BleEndPoint _remoteEndPoint;

        private readonly BtpSession _session;
        private readonly object _stateLock = new object();

        private bool _disposed;
        /// <summary>
        /// Written only under _stateLock in ChangeState. Connected does not consult this field.
        /// </summary>
        private ConnectionState _state = ConnectionState.Disconnected;

        /// <summary>
        /// Used by the blocking ConnectAsync.
        /// </summary>
        private const int DEFAULT_CONNECT_TIMEOUT_MS = 30000;

        /// <inheritdoc/>
        public bool Connected => _session.IsOpen;

        /// <inheritdoc/>
        public EndPoint RemoteEndPoint => _remoteEndPoint;

        /// <inheritdoc/>
        public EndPoint LocalEndPoint => _localEndPoint;

        /// <summary>
        /// BTP has no datagram size limit; small enough to be safe with any central stack.
        /// </summary>
        public int MaxTransmissionUnit => 1280;

        /// <summary>
        /// Fragment size negotiated by the BTP session.
        /// </summary>
        public int FragmentSize => _session.FragmentSize;

        /// <summary>
        /// Set when the peer is expected to drop the link, so that its closing is not
        /// reported as an error.
        /// </summary>
        public bool ExpectDisconnect { get; set; }

        /// <summary>
        /// Overrides whether the session subscribes to indications before its first write;
        /// null leaves the choice to the session.
        /// </summary>
        public bool? SubscribeBeforeFirstWriteOverride
        {
            get => _session.SubscribeBeforeFirstWriteOverride;
            set => _session.SubscribeBeforeFirstWriteOverride = value;
        }

        public event EventHandler<Events.DataReceivedEventArgs>? DataReceived;
        public event EventHandler<ConnectionStateChangedEventArgs>? ConnectionStateChanged;
        public event EventHandler<ConnectionErrorEventArgs>? ConnectionError;

        /// <summary>
        /// Create a BTP connection over an already-connected CHIPoBLE peripheral.
        /// The handshake is performed in <see cref="OpenAsync"/> / <see cref="ConnectAsync"/>.
        /// </summary>
        public BtpConnection(IBlePeripheral peripheral)
        {
            if (peripheral == null)
                throw new ArgumentNullException(nameof(peripheral));

            _remoteEndPoint = new BleEndPoint(peripheral.DeviceAddress);
            _session = new BtpSession(peripheral);
            // Subscribed here so that messages and errors reach this connection's events from the
            // moment the session exists. Dispose removes both handlers.
            _session.MessageReceived += OnMessageReceived;
            _session.SessionError += OnSessionError;
        }

        /// <inheritdoc/>
        public async Task OpenAsync(int timeoutMs)
        {
            ThrowIfDisposed();

            // Raises Connecting before the handshake and Connected on success. A failing handshake
            // leaves the state at Error, raises ConnectionError and rethrows.
            ChangeState(ConnectionState.Connecting);

            try
            {
                await _session.OpenAsync(timeoutMs).ConfigureAwait(false);
                ChangeState(ConnectionState.Connected);
                Logger.Info(MOD, nameof(OpenAsync),
                    $"BTP transport ready to {_remoteEndPoint}. Fragment size {_session.FragmentSize}, window {_session.WindowSize}.");
            }
            catch (Exception ex)
            {
                ChangeState(ConnectionState.Error);
                OnConnectionError(ex, false);
                throw;
            }
        }

        /// <inheritdoc/>
        public void ConnectAsync()
        {
            // Blocks the calling thread until the handshake finishes, using a 30 s timeout.
            // GetResult rethrows OpenAsync's exception unwrapped.
            OpenAsync(DEFAULT_CONNECT_TIMEOUT_MS).GetAwaiter().GetResult();
        }

        /// <inheritdoc/>
        public async Task SendAsync(byte[] data)
        {
            ThrowIfDisposed();

            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // Checks the session's open flag, not the state field. The state field only appears in
            // the exception message.
            if (!Connected)
                throw new InvalidOperationException($"Cannot send when state is {_state}");

            // Example: a 1281-byte message is refused before it reaches the session, while 1280
            // bytes pass.
            if (data.Length > MaxTransmissionUnit)
                throw new ArgumentException($"Data length {data.Length} exceeds MTU {MaxTransmissionUnit}");

            try
            {
                await _session.SendMessageAsync(data).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Reports the failure as non-recoverable but leaves the state unchanged, then
                // rethrows for the caller.
                OnConnectionError(ex, false);
                throw;
            }
        }

        /// <inheritdoc/>
        public async Task DisconnectAsync()
        {
            // Calls made once disconnecting has begun, or after it has finished, return at once.
            // This method does not check for disposal.
            if (_state == ConnectionState.Disconnected || _state == ConnectionState.Disconnecting)
                return;

            ChangeState(ConnectionState.Disconnecting);

            try
            {
                await _session.CloseAsync().ConfigureAwait(false);
                ChangeState(ConnectionState.Disconnected);
            }
            catch (Exception ex)
            {
                ChangeState(ConnectionState.Error);
                // Close failures are reported and leave the Error state, but are not rethrown.
                OnConnectionError(ex, false);
            }
        }

        /// <inheritdoc/>
        public void ClearExchangePackets()
        {
            // BTP carries one complete message per write and reassembles it before
            // raising DataReceived, so there are no accumulated partial exchanges to clear.
        }

        private void OnMessageReceived(object? sender, BtpMessageReceivedEventArgs args)
        {
            // Forwards each message the session hands over as one DataReceived event, with this
            // connection as sender.
            DataReceived?.Invoke(this, new Events.DataReceivedEventArgs(args.Message, this, args.Message));
        }

        private void OnSessionError(object? sender, BtpSessionErrorEventArgs args)
        {
            // Either flag turns the failure into a normal Disconnected transition with no
            // ConnectionError.
            if (args.Expected || ExpectDisconnect)
            {
                // The device left CHIPoBLE once its PASE work was done (eg after the fabric is
                // installed by OperationalCredentials.AddNOC). That is the expected end of the
                // commissioning link, not an error.
                Logger.Info(MOD, nameof(OnSessionError),
                    $"BLE link to {_remoteEndPoint} closed as expected: {args.Error.Message}");
                ChangeState(ConnectionState.Disconnected);
                return;
            }

            ChangeState(ConnectionState.Error);
            OnConnectionError(args.Error, false);
        }

        private void ChangeState(ConnectionState newState)
        {
            ConnectionState oldState;
            lock (_stateLock)
            {
                oldState = _state;
                _state = newState;
            }

            // The event is raised outside the lock and only on a real change. Repeated transitions
            // to the same state stay silent, and handlers run without the lock held.
            if (oldState == newState)
                return;

            Logger.Debug(MOD, nameof(ChangeState), $"State changed from {oldState} to {newState}");
            ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(oldState, newState, this));
        }

        private void OnConnectionError(Exception error, bool isRecoverable)
        {
            Logger.Error(MOD, nameof(OnConnectionError), $"Error - {error}");
            ConnectionError?.Invoke(this, new ConnectionErrorEventArgs(error, this, isRecoverable));
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(BtpConnection));
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;

            // Handlers are detached before the session is disposed, so events raised while it
            // shuts down do not reach this connection. Disposal raises no state change.
            _session.MessageReceived -= OnMessageReceived;
            _session.SessionError -= OnSessionError;
            _session.Dispose();
        }
    }
}
