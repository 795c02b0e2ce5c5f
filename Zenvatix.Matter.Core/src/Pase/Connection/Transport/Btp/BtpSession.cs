/*
 * Runs one BTP session over a BLE peripheral. OpenAsync attaches the indication and disconnect
 * handlers, opens the link and writes the handshake request, then fixes the fragment size and
 * window from the response and marks the session open. SendMessageAsync cuts each message into
 * segments while holding a single-sender lock. Every segment takes one credit from a semaphore
 * that incoming acknowledgements refill, and any acknowledgement owed to the peer rides along on
 * the next segment. Incoming indications go either to the pending handshake or to
 * HandleDataPacket, which applies acknowledgements, checks ordering, feeds the reassembler, and
 * either acks at once or arms a delayed ack. Two one-shot timers cover the delayed ack and peer
 * silence, and protocol errors, timeouts and failed ack writes all end in FailSession; the shared
 * cursors and timer fields are guarded by _stateLock.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Ble;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Core.Pase.Connection.Transport.Btp
{
    /// <summary>
    /// An open Matter-over-BTP session over one BLE connection.
    ///
    /// Up to the agreed BTP window of segments may be in flight unacknowledged in each
    /// direction, so a large message can span several segments that the peer
    /// acknowledges cumulatively.
    /// </summary>
    class BtpSession : IDisposable
    {
        private const string MOD = "Matter/BtpSession";

        /// <summary>
        /// Largest Matter message this session is expected to carry.
        /// </summary>
        internal const int MAX_MATTER_MESSAGE_SIZE = 1280;

        /// <summary>
        /// Largest receive window advertised during the handshake, and hence the bound on
        /// unacknowledged segments in each direction.
        /// </summary>
        internal const byte MAX_RECEIVE_WINDOW_SIZE = 6;

        /// <summary>Delay before acknowledging a packet that carried no complete message or an ack, in the hope of piggybacking.</summary>
        internal const int ACK_SEND_TIMEOUT_MS = 2500;
        
        /// <summary>
        /// How long the peer may leave sent segments unacknowledged. Timing out here is
        /// how a dead device's connection is detected.
        /// </summary>
        internal const int ACK_RECEIVE_TIMEOUT_MS = 15000;

        /// <summary>
        /// Local receive window at which an acknowledgement is sent immediately rather
        /// than piggybacked.
        /// </summary>
        private const int IMMEDIATE_ACK_WINDOW_THRESHOLD = 1;

        private readonly Zenvatix.Matter.Core.Ble.IBlePeripheral _peripheral;
        /// <summary>
        /// Guards _open, the sequence and acknowledgement cursors, the pending ack, the local
        /// window and both timer fields; every method ending in Locked expects it already held.
        /// </summary>
        private readonly object _stateLock = new object();
        /// <summary>
        /// Held for the whole of one SendMessageAsync call; standalone acks do not take it.
        /// </summary>
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

        // Sends wait on this for window credit; acknowledgements release it. Initialised
        // to the agreed window size on open, which gives exactly that many immediate
        // sends before the first wait.
        private SemaphoreSlim _sendCredit;

        // Cancelled when the session fails, closes or the link drops, so credit waits end.
        private CancellationTokenSource _closing;

        /// <summary>
        /// One-shot delayed-ack timer; null when not armed, and at most one exists at a time.
        /// </summary>
        private System.Timers.Timer _ackSendTimer;
        /// <summary>
        /// One-shot timer that fails the session if sent segments stay unacknowledged too long;
        /// null while nothing is outstanding.
        /// </summary>
        private System.Timers.Timer _ackReceiveTimer;

        // Set between writing the handshake request and the handshake response arriving.
        // While set, the indication handler completes it and nothing else: no reassembly,
        // no acking.
        private TaskCompletionSource<byte[]> _handshakeCompletion;

        /// <summary>
        /// Next sequence number for any outgoing packet, data or standalone ack; as a byte it wraps
        /// from 255 to 0.
        /// </summary>
        private byte _nextTxSequence;
        /// <summary>
        /// Meaningful only once _anyReceived is true; the first packet after open is accepted with
        /// any sequence number and becomes the baseline.
        /// </summary>
        private byte _lastRxSequence;
        private bool _anyReceived;

        /// <summary>
        /// Highest sequence number we know has been acknowledged. Tracking it as a number
        /// rather than in a list of individual packets is what lets one acknowledgement
        /// retire an entire window of segments at once.
        /// </summary>
        private byte _lastAcknowledgedTx;
        /// <summary>
        /// Until the first acknowledgement, the outstanding count is taken to be _nextTxSequence
        /// itself.
        /// </summary>
        private bool _anyAcknowledged;

        /// <summary>
        /// Highest sequence number received but not yet acknowledged to the peer.
        /// Transmitted by piggyback on the next outgoing packet if one comes soon
        /// enough, otherwise on its own once the local window fills or the ack timer
        /// fires.
        /// </summary>
        private byte? _pendingAck;

        /// <summary>How many received segments may accumulate before an acknowledgement goes out.</summary>
        private int _localReceiveWindow;

        /// <summary>
        /// True only from a completed handshake until close, failure or disconnect; data packets,
        /// timer starts and standalone acks all do nothing once it is false.
        /// </summary>
        private bool _open;
        /// <summary>
        /// Set once by Dispose; OpenAsync and SendMessageAsync check it through ThrowIfDisposed.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Fed every packet that is not a standalone ack; it is reset on failure, close and
        /// dispose.
        /// </summary>
        private readonly BtpReassembler _reassembler = new BtpReassembler();

        /// <summary>A complete Matter message arrived.</summary>
        internal event EventHandler<BtpMessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// The session has failed and is no longer usable. Subscribers must treat the BLE
        /// connection as dead.
        /// </summary>
        internal event EventHandler<BtpSessionErrorEventArgs> SessionError;

        /// <summary>Whether the BTP handshake has completed.</summary>
        internal bool IsOpen { get { lock (_stateLock) { return _open; } } }

        /// <summary>The agreed fragment size -- the largest segment this session may produce.</summary>
        internal int FragmentSize { get; private set; }

        /// <summary>The window size agreed with the peer; both the send and receive bound.</summary>
        internal byte WindowSize { get; private set; }

        /// <summary>
        /// Override of how <see cref="OpenAsync"/> orders the handshake write against the
        /// subscription. Null follows <see cref="IBlePeripheral.SubscribeBeforeFirstWrite"/>.
        /// </summary>
        internal bool? SubscribeBeforeFirstWriteOverride { get; set; }

        internal BtpSession(Zenvatix.Matter.Core.Ble.IBlePeripheral peripheral)
        {
            // Only stores the peripheral; no handlers are attached until OpenAsync.
            _peripheral = peripheral ?? throw new ArgumentNullException(nameof(peripheral));
        }

        // ------------------------------------------------------------------
        // Open
        // ------------------------------------------------------------------

        /// <summary>
        /// Connects, subscribes and performs the BTP handshake.
        ///
        /// Indications are attached before the handshake so none is missed. The
        /// fragment size advertised is derived from the peripheral's ATT MTU once
        /// connected.
        /// </summary>
        internal async Task OpenAsync(int timeoutMs)
        {
            ThrowIfDisposed();

            // Handlers are attached before the peripheral opens, so an early indication or
            // disconnect still reaches this session.
            _peripheral.IndicationReceived += OnIndicationReceived;
            _peripheral.Disconnected += OnPeripheralDisconnected;

            await _peripheral.OpenAsync(timeoutMs).ConfigureAwait(false);

            // Created before any write, so the response cannot arrive while this is null and be
            // taken for a data packet.
            _handshakeCompletion = new TaskCompletionSource<byte[]>();

            // Read only after the peripheral has opened, and narrowed to 16 bits for the request.
            ushort attributeMtu = (ushort)_peripheral.AttributeMtu;
            byte[] request = BtpHandshake.BuildRequest(
                attributeMtu, MAX_RECEIVE_WINDOW_SIZE);

            // Either subscribe before writing the handshake request or after it,
            // depending on the override or the peripheral's preference.
            bool subscribeFirst = SubscribeBeforeFirstWriteOverride
                ?? _peripheral.SubscribeBeforeFirstWrite;

            if (subscribeFirst)
            {
                await _peripheral.SubscribeAsync(timeoutMs).ConfigureAwait(false);
            }

            Logger.Info(MOD, nameof(OpenAsync),
                $"Sending BTP handshake: ATT_MTU {attributeMtu}, window {MAX_RECEIVE_WINDOW_SIZE}, " +
                $"bytes {BitConverter.ToString(request)}, subscribed first {subscribeFirst}");

            await _peripheral.WriteAsync(request).ConfigureAwait(false);

            if (!subscribeFirst)
            {
                await _peripheral.SubscribeAsync(timeoutMs).ConfigureAwait(false);
            }

            // Races the response against a plain delay; the delay task is not cancelled when the
            // response wins.
            Task<byte[]> completion = _handshakeCompletion.Task;
            Task finished = await Task
                .WhenAny(completion, Task.Delay(timeoutMs))
                .ConfigureAwait(false);

            // On timeout _handshakeCompletion stays set and _open stays false, so later
            // indications still go to the abandoned completion and never reach the data path.
            if (finished != completion)
            {
                throw new BtpException(
                    $"BTP handshake timed out after {timeoutMs} ms. The device did not answer on C2.");
            }

            // Whatever bytes the first indication carried after the completion was created are
            // parsed here as the handshake response.
            BtpHandshakeResponse response = BtpHandshake.ParseResponse(await completion.ConfigureAwait(false));

            // The reported MTU includes the three-octet ATT header; the usable
            // indication payload is three less. Clamped rather than rejected, since
            // agreeing to more than the link can carry would only fail later.
            int usablePayload = _peripheral.AttributeMtu - 3;
            // Example: ATT MTU 247 leaves 244 usable bytes, so an offered fragment size of 300
            // becomes 244 while 100 stays 100; an offered window of 8 becomes 6.
            int fragmentSize = Math.Min(response.FragmentSize, usablePayload);
            byte windowSize = Math.Min(response.WindowSize, MAX_RECEIVE_WINDOW_SIZE);

            // Credit, local window and the open flag change together, and clearing
            // _handshakeCompletion is what routes later indications to HandleDataPacket.
            lock (_stateLock)
            {
                FragmentSize = fragmentSize;
                WindowSize = windowSize;
                // Count and maximum both equal the window; with window 4, four segments may be in
                // flight, and releasing past the maximum throws SemaphoreFullException.
                _sendCredit = new SemaphoreSlim(windowSize, windowSize);
                _closing = new CancellationTokenSource();
                _localReceiveWindow = windowSize;
                _handshakeCompletion = null;
                _open = true;
            }

            // Armed only if something sent is still awaiting acknowledgement.
            StartAckReceiveTimer(restart: false);

            Logger.Info(MOD, nameof(OpenAsync),
                $"BTP session open: {response}. Effective fragment size {fragmentSize}, " +
                $"payload {fragmentSize - BtpPacket.HeaderSizeFor(false, false)} bytes per continuing segment.");
        }

        // ------------------------------------------------------------------
        // Send
        // ------------------------------------------------------------------

        /// <summary>
        /// Sends one complete Matter message, segmenting it across as many indications as
        /// the peer's fragment size requires.
        /// </summary>
        internal async Task SendMessageAsync(byte[] matterMessage)
        {
            ThrowIfDisposed();

            if (matterMessage == null) throw new ArgumentNullException(nameof(matterMessage));
            if (!IsOpen) throw new BtpException("Cannot send: the BTP session is not open.");

            // Segments of one message are sent in order and must not interleave with
            // another message's segments, however many threads are sending.
            await _sendLock.WaitAsync().ConfigureAwait(false);

            try
            {
                // FragmentSize is fixed at open, so every message is cut to the same segment size.
                var segmenter = new BtpSegmenter(matterMessage, FragmentSize);
                int segments = 0;

                while (segmenter.HasMoreSegments)
                {
                    // Blocks here once the peer's window of unacknowledged segments is
                    // full, and resumes when an acknowledgement retires one.
                    await _sendCredit.WaitAsync(_closing.Token).ConfigureAwait(false);

                    byte sequenceNumber;
                    byte? acknowledgement;
                    // Sequence assignment and taking the pending ack share one lock, so a
                    // concurrent standalone ack cannot reuse either.
                    lock (_stateLock)
                    {
                        sequenceNumber = _nextTxSequence;
                        _nextTxSequence++;
                        // Taking the ack also restores the full local receive window, since the
                        // peer is about to learn everything up to that sequence arrived.
                        acknowledgement = TakePendingAckLocked();
                    }

                    BtpPacket packet = segmenter.NextSegment(sequenceNumber, acknowledgement);
                    // If the write throws, the sequence number and credit are already spent; the
                    // exception reaches the caller once the send lock is released.
                    await _peripheral.WriteAsync(packet.ToBytes()).ConfigureAwait(false);
                    segments++;

                    // After this, the receive timer restarts from the time of this segment's
                    // write.
                    if (acknowledgement.HasValue)
                    {
                        // Nothing is owed any more, so the dedicated ack timer stops.
                        StopAckSendTimer();
                    }

                    // This segment is itself unacknowledged, so the receive timer
                    // restarts from now.
                    StartAckReceiveTimer(restart: true);
                }

                Logger.Debug(MOD, nameof(SendMessageAsync),
                    $"Sent {matterMessage.Length} bytes as {segments} BTP segment(s)");
            }
            finally
            {
                _sendLock.Release();
            }
        }

        // ------------------------------------------------------------------
        // Receive
        // ------------------------------------------------------------------

        private void OnIndicationReceived(object sender, BleDataReceivedEventArgs args)
        {
            try
            {
                TaskCompletionSource<byte[]> completion;
                // Snapshot under the lock; the completion itself is finished outside it.
                lock (_stateLock) completion = _handshakeCompletion;

                // Only the first indication completes the handshake; TrySetResult ignores later
                // ones, which are then dropped until the session opens.
                if (completion != null)
                {
                    completion.TrySetResult(args.Data);
                    return;
                }

                HandleDataPacket(args.Data);
            }
            catch (Exception ex)
            {
                // Any exception ends the session here: parse errors, ack or sequence violations,
                // and exceptions thrown by a MessageReceived subscriber.
                Logger.Error(MOD, nameof(OnIndicationReceived), $"BTP failure: {ex}");
                FailSession(ex);
            }
        }

        private void HandleDataPacket(byte[] data)
        {
            // Parsed outside the lock; a malformed packet throws back to OnIndicationReceived.
            BtpPacket packet = BtpPacket.Parse(data);

            int creditsToRelease = 0;
            bool acknowledgeSoon = false;

            // The sequence and acknowledgement cursors are shared with the send path,
            // which takes this same lock.
            byte[] completeMessage = null;
            lock (_stateLock)
            {
                // A packet arriving after the session closed is ignored.
                if (!_open) return;

                // A data packet may carry a cumulative acknowledgement of our segments along with
                // its own payload.
                if (packet.HasAcknowledgement)
                {
                    creditsToRelease = ProcessAcknowledgementLocked(packet.Acknowledgement.Value);
                }

                // Example: after 254 the next must be 255, then 0; anything else throws and the
                // session fails.
                ValidateSequenceLocked(packet.SequenceNumber);

                _lastRxSequence = packet.SequenceNumber;
                _anyReceived = true;

                // Standalone acks advance the receive sequence but owe no acknowledgement and do
                // not use the local window.
                if (!packet.IsStandaloneAcknowledgement)
                {
                    _pendingAck = packet.SequenceNumber;
                    // Example with window 6: the fifth unacknowledged data packet in a row brings
                    // this to 1, which forces an immediate standalone ack.
                    _localReceiveWindow--;

                    // Acknowledge now rather than risk the peer exhausting its window
                    // waiting on us.
                    acknowledgeSoon = _localReceiveWindow <= IMMEDIATE_ACK_WINDOW_THRESHOLD;
                }
            }

            if (creditsToRelease > 0)
            {
                // A cumulative ack may free several credits in one call, waking up to that many
                // waiting segment sends.
                _sendCredit.Release(creditsToRelease);
            }

            if (!packet.IsStandaloneAcknowledgement)
            {
                // The reassembler is used outside the state lock; Accept is called only here, and
                // Reset only from failure, close and dispose.
                completeMessage = _reassembler.Accept(packet);
            }

            if (completeMessage != null)
            {
                // Subscribers run synchronously on the indication thread; an exception from one
                // fails the session.
                MessageReceived?.Invoke(this, new BtpMessageReceivedEventArgs(completeMessage));
            }

            if (acknowledgeSoon)
            {
                // Fire-and-forget: this indication handler must not block the BLE
                // event that delivered it.
                SendStandaloneAckFireAndForget();
            }
            else
            {
                // Keeps an already armed timer's original deadline. Standalone acks also arm it;
                // when it fires it finds nothing pending and sends nothing.
                StartAckSendTimer();
            }
        }

        /// <summary>
        /// Applies a cumulative acknowledgement, returning how many sends it retires and
        /// therefore how much credit to release. Called with the state lock held.
        ///
        /// A value outside the in-flight range is a protocol violation, and is treated as
        /// one: the device acknowledging segments that were never sent, or ones already
        /// acknowledged.
        /// </summary>
        private int ProcessAcknowledgementLocked(byte acknowledged)
        {
            // Example of the whole check: last acknowledged 253 and next 2 leave 4 outstanding
            // (254, 255, 0, 1); an ack of 0 gives (byte)(0-253) = 3 and retires three, while 253
            // gives 0 and 5 gives 8, and both are rejected.
            int outstanding = OutstandingSentCountLocked();

            if (outstanding == 0)
            {
                throw new BtpException(
                    $"Received a BTP acknowledgement for sequence {acknowledged} with nothing outstanding.");
            }

            // Before any ack, the baseline is the number just before the first segment ever sent:
            // with three sent, (byte)(3-3-1) = 255.
            byte baseline = _anyAcknowledged
                ? _lastAcknowledgedTx
                : (byte)(_nextTxSequence - outstanding - 1);

            // Unsigned 8-bit arithmetic wraps identically, so this is correct across the
            // 255 -> 0 wrap with no special case.
            int advanced = (byte)(acknowledged - baseline);

            // advanced is a byte value cast to int, so it is never negative; the first test only
            // catches zero.
            if (advanced <= 0 || advanced > outstanding)
            {
                throw new BtpException(
                    $"Received a BTP acknowledgement for sequence {acknowledged}, which is not " +
                    $"outstanding (last acknowledged {baseline}, {outstanding} in flight).");
            }

            _lastAcknowledgedTx = acknowledged;
            _anyAcknowledged = true;

            // Nothing is left to wait for, so the silence timer stops; the lock is already held
            // here, as StopAckReceiveTimer expects.
            if (OutstandingSentCountLocked() == 0)
            {
                StopAckReceiveTimer();
            }

            return advanced;
        }

        /// <summary>
        /// Counts sequence numbers sent after the last acknowledged one: last acknowledged 10 and
        /// next 14 give 3 (11, 12, 13).
        /// </summary>
        private int OutstandingSentCountLocked()
        {
            if (!_anyAcknowledged) return _nextTxSequence;
            return (byte)(_nextTxSequence - _lastAcknowledgedTx - 1);
        }

        private void ValidateSequenceLocked(byte sequenceNumber)
        {
            if (!_anyReceived) return;

            byte expected = (byte)(_lastRxSequence + 1);
            if (sequenceNumber != expected)
            {
                throw new BtpException(
                    $"BTP sequence gap: expected {expected}, received {sequenceNumber}. " +
                    $"BTP guarantees ordered delivery, so this means the session is corrupt.");
            }
        }
        
/// <summary>
/// Hands any owed ack to the packet about to be sent and restores the full local window; if nothing
/// is owed it returns null and leaves the window unchanged.
/// </summary>
private byte? TakePendingAckLocked()
{
    byte? acknowledgement = _pendingAck;

if (acknowledgement.HasValue)
{
    _pendingAck = null;
    _localReceiveWindow = WindowSize;
}

return acknowledgement;
}

// ------------------------------------------------------------------
// Acknowledgement
// ------------------------------------------------------------------

/// <summary>
/// Sends the owed acknowledgement now, carrying no data. Only reached after the ack send timer
/// found nothing else to piggyback on, or the local receive window forced it out early.
/// </summary>
private async Task SendStandaloneAckAsync()
{
    byte sequenceNumber;
    byte? acknowledgement;

    // A standalone ack still carries a sequence number, so it is subject to the
    // same send window.
    await _sendCredit.WaitAsync(_closing.Token).ConfigureAwait(false);

    lock (_stateLock)
    {
        if (!_open) { _sendCredit.Release(); return; }

        // If a data packet went out between the timer firing and now, it took the
        // acknowledgement with it and there is nothing more to send.
        acknowledgement = TakePendingAckLocked();
        // Nothing is owed because a data segment already took the ack, so no packet is sent.
        if (!acknowledgement.HasValue) { _sendCredit.Release(); return; }

        // The sequence number is reserved under the lock after send credit is held.
        sequenceNumber = _nextTxSequence;
        _nextTxSequence++;
    }

    var packet = new BtpPacket(
        BtpFlags.Acknowledgement, sequenceNumber, acknowledgement, 0, null);

    await _peripheral.WriteAsync(packet.ToBytes()).ConfigureAwait(false);

    // The ack just went out, so any delayed-ack timer is redundant.
    StopAckSendTimer();

    // The packet just sent is itself unacknowledged.
    StartAckReceiveTimer(restart: true);

    Logger.Debug(MOD, nameof(SendStandaloneAckAsync),
        $"Sent standalone ack for sequence {acknowledgement.Value}");
}

/// <summary>
/// Runs the send on the thread pool so the indication handler or the timer callback returns at
/// once; any failure, including a broken write, fails the session.
/// </summary>
private void SendStandaloneAckFireAndForget()
{
    _ = Task.Run(async () =>
    {
        try
        {
            await SendStandaloneAckAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // A dead connection must surface as a session failure, not be
            // swallowed.
            Logger.Error(MOD, nameof(SendStandaloneAckFireAndForget),
                $"Failed to send acknowledgement: {ex}");
            FailSession(ex);
        }
    });
}

// ------------------------------------------------------------------
// Timers
// ------------------------------------------------------------------

private void StartAckSendTimer()
{
    lock (_stateLock)
    {
        // At most one delayed-ack timer at a time, so a later packet does not push the deadline
        // back.
        if (!_open || _ackSendTimer != null) return;

        // AutoReset false makes it one-shot; the Elapsed handler clears the field first so a new
        // timer can be armed.
        _ackSendTimer = new System.Timers.Timer(ACK_SEND_TIMEOUT_MS) { AutoReset = false };
        _ackSendTimer.Elapsed += (s, e) =>
        {
            StopAckSendTimer();
            SendStandaloneAckFireAndForget();
        };
        _ackSendTimer.Start();
    }
}

private void StopAckSendTimer()
{
    lock (_stateLock)
    {
        if (_ackSendTimer == null) return;

        _ackSendTimer.Stop();
        _ackSendTimer.Dispose();
        _ackSendTimer = null;
    }
}

/// <summary>
/// Arms the timer only while at least one sent segment remains unacknowledged.
/// A connection with nothing outstanding is not timed out.
/// </summary>
private void StartAckReceiveTimer(bool restart)
{
    // Open and restart decide whether an existing timer is kept or replaced.
    lock (_stateLock)
    {
        if (!_open) return;

        if (_ackReceiveTimer != null)
        {
            // Without restart an armed timer is left alone; with restart it is replaced so the
            // full timeout counts from the latest send.
            if (!restart) return;

            _ackReceiveTimer.Stop();
            _ackReceiveTimer.Dispose();
            _ackReceiveTimer = null;
        }

        // With nothing outstanding no timer is armed; right after the handshake nothing has been
        // sent, so OpenAsync arms none.
        if (OutstandingSentCountLocked() == 0) return;

        _ackReceiveTimer = new System.Timers.Timer(ACK_RECEIVE_TIMEOUT_MS) { AutoReset = false };
        // Fires on a pool thread; FailSession ignores it if the session has already closed.
        _ackReceiveTimer.Elapsed += (s, e) =>
            FailSession(new BtpException(
                $"The device did not acknowledge within {ACK_RECEIVE_TIMEOUT_MS} ms; " +
                $"the BTP session is dead."));
        _ackReceiveTimer.Start();
    }
}

/// <summary>
/// Unlike the other timer methods this does not take the lock; every caller already holds it.
/// </summary>
private void StopAckReceiveTimer()
{
    if (_ackReceiveTimer == null) return;

    _ackReceiveTimer.Stop();
    _ackReceiveTimer.Dispose();
    _ackReceiveTimer = null;
}

// ------------------------------------------------------------------
// Failure and close
// ------------------------------------------------------------------

private void OnPeripheralDisconnected(object sender, BleDisconnectedEventArgs args)
{
    // Unlike FailSession, this raises SessionError even if the session was never open or already
    // closed, and it neither stops timers nor resets reassembly.
    lock (_stateLock) _open = false;
    _closing?.Cancel();

    // Expected is passed through from the peripheral's disconnect event.
    SessionError?.Invoke(this,
        new BtpSessionErrorEventArgs(new BtpException("The BLE link dropped: " + args.Reason), args.Expected));
}

/// <summary>
/// Tears the session down after an unrecoverable error and tells subscribers the BLE
/// connection must be treated as dead.
///
/// Reassembly is reset: a half-reassembled message from before the failure must not be
/// mistaken for the first segment of whatever the device sends next.
/// </summary>
private void FailSession(Exception error)
{
    lock (_stateLock)
    {
        // Only the first failure is reported; later ones, and failures before the handshake
        // completed, return here without raising SessionError.
        if (!_open) return;
        _open = false;
    }

    _closing?.Cancel();
    _reassembler.Reset();

    SessionError?.Invoke(this, new BtpSessionErrorEventArgs(error, expected: false));
}

internal async Task CloseAsync()
{
    // Clearing _open first makes in-flight indications, timer callbacks and standalone acks return
    // without acting.
    lock (_stateLock) _open = false;
    _closing?.Cancel();

    StopAckSendTimer();
    // StopAckReceiveTimer expects the lock to be held, so it is taken explicitly here.
    lock (_stateLock) StopAckReceiveTimer();

    // Detaching means later indications and disconnects no longer reach this session.
    _peripheral.IndicationReceived -= OnIndicationReceived;
    _peripheral.Disconnected -= OnPeripheralDisconnected;

    _reassembler.Reset();
    await _peripheral.CloseAsync().ConfigureAwait(false);
}
private void ThrowIfDisposed()
{
    if (_disposed) throw new ObjectDisposedException(nameof(BtpSession));
}

/// <summary>
/// Marked disposed before closing, so a second call returns at once; close errors are only logged,
/// and the semaphores are still disposed.
/// </summary>
public void Dispose()
{
    if (_disposed) return;
    _disposed = true;

    try
    {
        CloseAsync().GetAwaiter().GetResult();
    }
    catch (Exception ex)
    {
        Logger.Error(MOD, nameof(Dispose), $"Error closing the BTP session: {ex}");
    }

    _sendLock.Dispose();
    // Null when the handshake never completed, since the credit semaphore is created only at open.
    _sendCredit?.Dispose();
    _reassembler.Reset();
}

}
}
