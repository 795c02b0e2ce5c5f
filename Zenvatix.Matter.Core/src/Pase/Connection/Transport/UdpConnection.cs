/*
 * Wraps a UdpClient tied to one remote endpoint: it sends datagrams of at most 1280 bytes and
 * raises events for received data, state changes and errors. The connection starts either from a
 * client that is already bound, which makes it Connected at once, or from ConnectAsync, which
 * binds an ephemeral local port, connects and starts the background receive loop. The receive loop
 * runs as a thread-pool task. Its cancellation token source marks it as running, so StartReceiving
 * can be called on every send without starting a second loop. DisconnectAsync cancels the loop,
 * waits briefly for it and closes the client, and Dispose runs that synchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Pase.Connection.Events;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Core.Pase.Connection.Transport
{
    /// <summary>
    /// UDP connection implementation for Matter protocol
    /// </summary>
    public class UdpConnection : IConnection, IDisposable
    {
        #region Constants
        /// <summary>
        /// Module tag passed as the first argument to every Logger call in this class.
        /// </summary>
        private const string MOD = "Matter/UdpConnection";

        /// <summary>
        /// Default UDP MTU for Matter (1280 bytes)
        /// </summary>
        private const int DEFAULT_UDP_MTU = 1280;

        /// <summary>
        /// Receive buffer size for UDP datagrams
        /// </summary>
        private static readonly int RECEIVE_BUFFER_SIZE = 4096;

        /// <summary>
        /// Connection timeout in milliseconds
        /// </summary>
        private static readonly int CONNECT_TIMEOUT_MS = 5000;
        #endregion
        #region Private Fields
        /// <summary>
        /// Null until a client is passed in or ConnectAsync creates one, and set back to null by
        /// DisconnectAsync; the receive loop stops once it sees null here.
        /// </summary>
        private UdpClient? _udpClient;
        private readonly EndPoint _remoteEndPoint;
        /// <summary>
        /// Taken from the bound socket, so it stays null for the one-argument constructor until
        /// ConnectAsync binds.
        /// </summary>
        private EndPoint? _localEndPoint;
        /// <summary>
        /// Guards reads and writes of _state in ConnectAsync's check-and-transition and in
        /// ChangeState.
        /// </summary>
        private readonly object _lockObject = new object();
        private ConnectionState _state = ConnectionState.Disconnected;
        private bool _disposed = false;

        /// <summary>
        /// Non-null exactly while a receive loop has been started and not stopped; StartReceiving
        /// treats a non-null value as "already running".
        /// </summary>
        private CancellationTokenSource? _receiveCancellationTokenSource;
        private Task? _receiveTask;
        //Duplicate packet check
        private byte[] _lastPacket = null!;
        private List<byte[]> _receivedPackets = new List<byte[]>();

        #endregion

        #region Public Properties

        /// <summary>
        /// True only in the Connected state; Connecting, Disconnecting and Error all read false.
        /// </summary>
        public bool Connected => _state == ConnectionState.Connected;

        /// <summary>
        /// Gets the remote endpoint
        /// </summary>
        public EndPoint RemoteEndPoint => _remoteEndPoint;

        /// <summary>
        /// Gets the local endpoint
        /// </summary>
        public EndPoint? LocalEndPoint => _localEndPoint;

        /// <summary>
        /// Gets the maximum transmission unit for UDP (1280 bytes for Matter)
        /// </summary>
        public int MaxTransmissionUnit => DEFAULT_UDP_MTU;



        #endregion

        #region Connection Events

        /// <summary>
        /// Occurs when data is received
        /// </summary>
        public event EventHandler<DataReceivedEventArgs>? DataReceived;

        /// <summary>
        /// Occurs when connection state changes
        /// </summary>
        public event EventHandler<ConnectionStateChangedEventArgs>? ConnectionStateChanged;

        /// <summary>
        /// Occurs when a connection error happens
        /// </summary>
        public event EventHandler<ConnectionErrorEventArgs>? ConnectionError;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the UdpConnection class
        /// </summary>
        /// <param name="remoteEndPoint">Remote endpoint to connect to</param>
        public UdpConnection(EndPoint remoteEndPoint)
        {
            // Leaves the client null and the state Disconnected, so ConnectAsync must succeed
            // before SendAsync is accepted.
            _remoteEndPoint = remoteEndPoint ?? throw new ArgumentNullException(nameof(remoteEndPoint));
        }

        /// <summary>
        /// Initializes a new instance of the UdpConnection class
        /// </summary>
        /// <param name="udpClient">Existing UDP client (for accepted connections)</param>
        /// <param name="remoteEndPoint">Remote endpoint</param>
        public UdpConnection(UdpClient udpClient, EndPoint remoteEndPoint)
        {
            _udpClient = udpClient ?? throw new ArgumentNullException(nameof(udpClient));
            _remoteEndPoint = remoteEndPoint ?? throw new ArgumentNullException(nameof(remoteEndPoint));
            _localEndPoint = _udpClient.Client.LocalEndPoint;
            // Marks the connection Connected without starting the receive loop; the first
            // SendAsync starts it. The state event raised here has no subscribers yet, because
            // none can attach before the constructor returns.
            ChangeState(ConnectionState.Connected);
            _lastPacket = Array.Empty<byte>();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Connects to the remote endpoint
        /// </summary>
        public void ConnectAsync()
        {
            ThrowIfDisposed();

            lock (_lockObject)
            {
                // The check and the move to Connecting share one lock, so of two concurrent
                // callers only one gets past it. Only Disconnected is accepted, so after a failed
                // attempt DisconnectAsync must run first to return the state to Disconnected.
                if (_state != ConnectionState.Disconnected)
                {
                    throw new InvalidOperationException($"Cannot connect when state is {_state}");
                }

                ChangeState(ConnectionState.Connecting);
            }

            try
            {
                // Create UDP client if not already created
                if (_udpClient == null)
                {
                    _udpClient = new UdpClient();

                    // Set local endpoint for binding
                    if (_remoteEndPoint is IPEndPoint ipEndpoint)
                    {
                        // Bind to any available port for outgoing connections
                        var localEndPoint = new IPEndPoint(
                            ipEndpoint.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6
                                ? IPAddress.IPv6Any
                                : IPAddress.Any, 0);

                        // Port 0 lets the OS choose a free local port, and the wildcard address
                        // matches the remote's address family (IPv6Any for an IPv6 peer, Any
                        // otherwise).
                        _udpClient = new UdpClient(localEndPoint);
                        // Connecting the UDP socket sets the default destination, which lets
                        // SendAsync pass no endpoint; the socket also only accepts datagrams from
                        // this peer.
                        _udpClient.Connect(ipEndpoint);
                        _localEndPoint = (IPEndPoint)_udpClient.Client.LocalEndPoint;
                    }
                    else
                    {
                        // Non-IP endpoints end up in the catch below, which puts the connection in
                        // Error.
                        throw new NotSupportedException($"Endpoint type {_remoteEndPoint.GetType()} not supported");
                    }
                }
                
                // Start receiving data
                StartReceiving();

                // Connected is reported only after the receive loop has been started.
                ChangeState(ConnectionState.Connected);
            }
            catch (Exception ex)
            {
                // The failure is reported as non-recoverable and then rethrown, so the caller sees
                // both the event and the exception.
                ChangeState(ConnectionState.Error);
                OnConnectionError(ex, false);
                throw;
            }
        }


        /// <summary>
        /// Asynchronously disconnects from the remote endpoint
        /// </summary>
        public async Task DisconnectAsync()
        {
            // Repeated calls return at once, while a call from Connected or Error runs the full
            // shutdown.
            if (_state == ConnectionState.Disconnected || _state == ConnectionState.Disconnecting)
                return;

            ChangeState(ConnectionState.Disconnecting);

            try
            {
                // Stop receiving
                StopReceiving();

                if (_udpClient != null)
                {
                    _udpClient.Close();
                    _udpClient.Dispose();
                    // Clearing the field also makes the receive loop's condition false.
                    _udpClient = null;
                }

                ChangeState(ConnectionState.Disconnected);
            }
            catch (Exception ex)
            {
                ChangeState(ConnectionState.Error);
                // A shutdown failure leaves the state at Error and is reported as non-recoverable.
                OnConnectionError(ex);
            }

            // All the work above is synchronous; this await only gives the method its Task shape.
            await Task.CompletedTask;
        }
        /// <summary>
        /// Asynchronously sends data to the remote endpoint
        /// </summary>
        /// <param name="data">Data to send</param>
        public async Task SendAsync(byte[] data)
        {
            ThrowIfDisposed();

            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // Sending is allowed only in Connected; Connecting, Error and Disconnected all throw
            // here.
            if (_state != ConnectionState.Connected)
            {
                throw new InvalidOperationException($"Cannot send when state is {_state}");
            }

           
            try
            {
                // Validate data size
                if (data.Length > MaxTransmissionUnit)
                    throw new ArgumentException($"Data length {data.Length} exceeds MTU {MaxTransmissionUnit}");

                // Send the actual data
                await _udpClient.SendAsync(data, data.Length);
                Logger.Debug(MOD, nameof(SendAsync), $"UdpConnection: Sent {data.Length} bytes to {this.RemoteEndPoint}");

                // For a connection built around an existing client, this is where receiving first
                // starts; otherwise the existing token source makes it a no-op.
                StartReceiving();

                Logger.Debug(MOD, nameof(SendAsync), $"Listener task status: {_receiveTask.Status}");
            }
            catch (Exception ex)
            {
                // Send failures leave the state unchanged, so the caller may try again.
                OnConnectionError(ex, isRecoverable: true);
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Disposes the UDP connection resources
        /// </summary>
        public void Dispose()
        {
            // A second Dispose does nothing.
            if (_disposed)
                return;

            try
            {
                // Disconnect synchronously
                DisconnectAsync().Wait(CONNECT_TIMEOUT_MS);
            }
            catch
            {
                // Ignore exceptions during dispose
            }

            // From here on, ConnectAsync and SendAsync throw ObjectDisposedException through
            // ThrowIfDisposed.
            _disposed = true;
        }

        #region Private Methods

        /// <summary>
        /// Starts the receive loop
        /// </summary>
        private void StartReceiving()
        {
            try
            {
                Logger.Debug(MOD, nameof(StartReceiving), $"ReceiveCancellationTokenSource null = {_receiveCancellationTokenSource == null}");
                // This makes the method idempotent, so SendAsync can call it on every send.
                if (_receiveCancellationTokenSource != null)
                {
                   return;
                }

                _receiveCancellationTokenSource = new CancellationTokenSource();
                Logger.Debug(MOD, nameof(StartReceiving), $"Starting Receive Loop");
                // Fire and forget receive loop
                _receiveTask = Task.Run(async () =>
                {
                    await ReceiveLoop(_receiveCancellationTokenSource.Token);
                });
            }
            catch (Exception ex)
            {
                Logger.Error(MOD, nameof(StartReceiving), $"exception happened on task run! {ex}");
            }            
        }

        /// <summary>
        /// Stops the receive loop
        /// </summary>
        private void StopReceiving()
        {
            // Cancel, dispose and null, in that order, so that the next StartReceiving creates a
            // fresh source and starts a new loop.
            if (_receiveCancellationTokenSource != null)
            {
                _receiveCancellationTokenSource.Cancel();
                _receiveCancellationTokenSource.Dispose();
                _receiveCancellationTokenSource = null;
            }

            if (_receiveTask != null)
            {
                try
                {
                    // Waits at most one second; the task reference is dropped whether or not the
                    // loop has finished.
                    _receiveTask.Wait(1000);
                }
                catch
                {
                    // Ignore timeout exceptions
                }
                _receiveTask = null;
            }
        }

        /// <summary>
        /// Main receive loop
        /// </summary>
        private async Task ReceiveLoop(CancellationToken cancellationToken)
        {
            var buffer = new byte[RECEIVE_BUFFER_SIZE];

            // The token is checked only between receives, so a receive already waiting ends only
            // when a datagram arrives or the client is closed.
            while (!cancellationToken.IsCancellationRequested && _udpClient != null)
            {
               

                try
                {
                    var result = await _udpClient.ReceiveAsync();
                   
                    Logger.Debug(MOD, nameof(ReceiveLoop), $"Completed receive: {result.Buffer != null}, {result.Buffer.Length != 0}");

                    // Empty datagrams are skipped without raising DataReceived.
                    if (result.Buffer != null && result.Buffer.Length != 0)
                    {
                        // Process the received data
                        await ProcessReceivedData(result.Buffer, result.RemoteEndPoint);
                    }
                }
                catch (ObjectDisposedException ode)
                {
                    Logger.Error(MOD, nameof(ReceiveLoop), $"Exception during ReceiveLoop: {ode}");
                    // A closed client ends the loop for good.
                    break;
                }
                catch (OperationCanceledException oce)
                {
                    Logger.Warning(MOD, nameof(ReceiveLoop), $"ReceiveLoop cancelled: {oce}");
                    break;
                }
                catch (Exception ex)
                {
                    // Other errors are reported as recoverable and the loop goes on after a 100 ms
                    // pause. If the token is cancelled during the pause, the
                    // OperationCanceledException from Task.Delay leaves the loop and ends the
                    // task.
                    OnConnectionError(ex, isRecoverable: true);

                    // Don't break on recoverable errors, just continue
                    await Task.Delay(100, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Processes received data
        /// </summary>
        private async Task ProcessReceivedData(byte[] data, EndPoint fromEndPoint)
        {
            try
            {
                Logger.Debug(MOD, nameof(ProcessReceivedData), $"Received {data.Length} bytes");
                OnFrameReceived(data, data);               
            }
            catch (Exception ex)
            {
                // Exceptions thrown by DataReceived handlers land here and are reported as
                // recoverable, so a failing subscriber does not stop the receive loop.
                Logger.Error(MOD, nameof(ProcessReceivedData), $"Error processing received data: {ex.Message}");
                OnConnectionError(ex, isRecoverable: true);
            }

            await Task.CompletedTask;

        }

        /// <summary>
        /// Changes the connection state
        /// </summary>
        private void ChangeState(ConnectionState newState)
        {
            ConnectionState previousState;
            lock (_lockObject)
            {
                // The old and new states are swapped under the lock, so each transition reads a
                // consistent previous state.
                previousState = _state;
                _state = newState;
            }

            // The event is raised only on a real change and after the lock is released, so setting
            // the same state twice raises nothing.
            if (previousState != newState)
            {
                Logger.Debug(MOD, nameof(ProcessReceivedData), $"State changed from {previousState} to {newState}");
                OnConnectionStateChanged(previousState, newState);
            }
        }

        /// <summary>
        /// Raises the DataReceived event
        /// </summary>
        private void OnFrameReceived(byte[] data, byte[] rawData = null)
        {
            if (_lastPacket == data)
            {
                return;
            }
            _lastPacket = data;
            // Handlers run synchronously on the receive loop's thread, so the next receive waits
            // until they return.
            DataReceived?.Invoke(this, new DataReceivedEventArgs(data, this, rawData));
        }

        /// <summary>
        /// Raises the ConnectionStateChanged event
        /// </summary>
        private void OnConnectionStateChanged(ConnectionState previousState, ConnectionState currentState)
        {
            ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(previousState, currentState, this));
        }

        /// <summary>
        /// Raises the ConnectionError event
        /// </summary>
        private void OnConnectionError(Exception error, bool isRecoverable = false)
        {
            Logger.Error(MOD, nameof(OnConnectionError), $"Error - {error}");            
            // Every error is logged before the event fires, even when no handler is attached.
            ConnectionError?.Invoke(this, new ConnectionErrorEventArgs(error, this, isRecoverable));
        }

        public void ClearExchangePackets()
        {
            _receivedPackets = new List<byte[]>();
        }

        /// <summary>
        /// Throws if disposed
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(UdpConnection));
        }
        #endregion

    }
}
