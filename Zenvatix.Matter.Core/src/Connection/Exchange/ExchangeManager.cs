/*
 * Keeps the live exchanges of a connection by exchange id and sits between the transport and them.
 * HandleIncomingFrame records peer activity, filters repeated frames by session and message
 * counter, and hands new frames to an exchange. RetransmitSchedule gives each initiating exchange
 * its retransmission intervals, choosing the active or idle base from how recently the peer was
 * heard. The message counter lives here; exchanges copy it when created and advance it as they
 * send. Exchanges remove themselves through RemoveExchange when they complete, and RegisterAck
 * supplies the callbacks used to re-acknowledge repeated frames.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Pase.Connection.Transport;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Core.Connection.Exchange
{
    /// <summary>
    /// Manages exchanges: allocates exchange IDs (0..65535), creates/joins exchanges,
    /// and routes inbound frames to the owning exchange
    /// </summary>
    public class ExchangeManager : IDisposable
    {
        private const string MOD = "Matter/Exchange";
        /// <summary>
        /// The last exchange id handed out. It starts at a random value, and GetNextExchangeId
        /// pre-increments it, so ushort arithmetic wraps 65535 to 0.
        /// </summary>
        private ushort _exchangeId = 0;
        /// <summary>
        /// Shared counter. Every exchange copies its current value when it is created.
        /// </summary>
        private int _messageCounter = 0;
        private const int MAX_COUNTER = int.MaxValue;
        /// <summary>
        /// Exclusive upper bound for the random starting id, so the first id from GetNextExchangeId
        /// is at most 64535.
        /// </summary>
        private const int MAX_EXCHANGE_ID = 64535;

        /// <summary>
        /// MRP retransmission timers (Matter Core spec, section 4.12).
        ///   IDLE   - 500 ms: used when the peer has been silent (device asleep)
        ///   ACTIVE - 300 ms: used while traffic is flowing
        /// SAI/SAT (peer ICD thresholds) are optional; only the defaults are modelled.
        /// </summary>
        public static readonly TimeSpan DEFAULT_IDLE_RETRANSMIT = TimeSpan.FromMilliseconds(500);
        public static readonly TimeSpan DEFAULT_ACTIVE_RETRANSMIT = TimeSpan.FromMilliseconds(300);
        public static readonly TimeSpan DEFAULT_ACTIVE_THRESHOLD = TimeSpan.FromMilliseconds(4000); // SAT default
                                                                                                    // Runtime-settable so SAI/SAT (and a forced IDLE assumption) can be tuned.

        /// <summary>
        /// When false, a request frame that is not answered promptly is not retransmitted by
        /// the exchange (the owner - e.g. PASE's SendPakeMessageAsync - retransmits with its own
        /// bounded policy). Set false for the commissioning handshake so the device is not flooded
        /// with duplicate PASE frames (which in turn breaks the provisional ACK state).
        /// </summary>
        public bool RetransmitRequests { get; set; } = false;
        /// <summary>
        /// RetransmitSchedule uses ActiveRetransmitInterval when the peer was heard within
        /// ActiveThreshold, and IdleRetransmitInterval otherwise.
        /// </summary>
        public TimeSpan IdleRetransmitInterval { get; set; } = DEFAULT_IDLE_RETRANSMIT;
        public TimeSpan ActiveRetransmitInterval { get; set; } = DEFAULT_ACTIVE_RETRANSMIT;
        public TimeSpan ActiveThreshold { get; set; } = DEFAULT_ACTIVE_THRESHOLD;

        // Tick count of the last frame received on a session (0 = never heard from the peer)
        private long _lastPeerActivityTicks;

        /// <summary>
        /// Raised through CreateExchange's subscription whenever one of those exchanges times out.
        /// Exchanges from RestartExchange and JoinExchange do not raise it.
        /// </summary>
        public event Action OnExchangeTimeout;

        /// <summary>
        /// Record that the peer just spoke, so retransmissions use the active interval
        /// </summary>
        public void NotePeerActivity()
        {
            // Interlocked keeps the 64-bit write whole while RetransmitSchedule reads the value
            // from another thread.
            Interlocked.Exchange(ref _lastPeerActivityTicks, DateTime.UtcNow.Ticks);
        }

        /// <summary>
        /// Keyed by exchange id. TryAdd keeps the first entry for an id, so a second exchange
        /// created under an id already in use is returned but never routed to.
        /// </summary>
        private readonly ConcurrentDictionary<ushort, Exchange> _activeExchanges = new ConcurrentDictionary<ushort, Exchange>();
        private readonly object _lockObject = new object();
        private bool _disposed = false;
        // Frames already handed to an exchange, identified by session + message counter (the
        // reliable-message identity). A retransmitted frame carries the same counter, so a frame
        // whose counter is still in this history is a repeat and is never delivered twice.
        private readonly ConcurrentDictionary<ulong, int> _deliveredFrames = new ConcurrentDictionary<ulong, int>();
        /// <summary>
        /// Keys of _deliveredFrames in insertion order, used to forget the oldest once more than
        /// FRAME_HISTORY are held.
        /// </summary>
        private readonly ConcurrentQueue<ulong> _deliveredFrameOrder = new ConcurrentQueue<ulong>();
        /// <summary>
        /// Re-acknowledgement callbacks from RegisterAck, keyed like _deliveredFrames and forgotten
        /// together with them.
        /// </summary>
        private readonly ConcurrentDictionary<ulong, Action> _ackResends = new ConcurrentDictionary<ulong, Action>();
        private const int FRAME_HISTORY = 64;
        /// <summary>
        /// A repeat arriving sooner than this after the first copy is dropped without
        /// re-acknowledging it.
        /// </summary>
        private const int MIN_RETRANSMIT_MS = 100;

        /// <summary>
        /// Total transmissions of one request, the first one included.
        /// </summary>
        private const int MRP_MAX_TRANSMISSIONS = 5;

        /// <summary>
        /// Base of the exponential back-off (Matter Core spec 4.12.2):
        /// RetransmissionTimeout = base interval * MRP_BACKOFF_MARGIN * 1.6^(count-1),
        /// raised by a random 0 to 25%, with the base interval capped at 30 s.
        /// </summary>
        private const double MRP_BACKOFF_BASE = 1.6;
        private const double MRP_BACKOFF_MARGIN = 1.1;
        private const double MRP_BACKOFF_JITTER = 0.25;

        /// <summary>
        /// Number of retransmissions sent before the exponential back-off starts.
        /// </summary>
        private const int MRP_BACKOFF_THRESHOLD = 1;

        private static readonly TimeSpan MAX_RETRANSMIT_BASE = TimeSpan.FromSeconds(30);
        private static readonly Random _jitter = new Random();

        /// <summary>
        /// The schedule for one request's retransmissions: the spacing between one
        /// transmission and the next.
        /// </summary>
        internal TimeSpan[] RetransmitSchedule()
        {
            long lastActivity = Interlocked.Read(ref _lastPeerActivityTicks);
            // A value of zero means the peer has never been heard, so the idle interval is used.
            // Example: activity 1.5 s ago, against the 4000 ms threshold, counts as active.
            bool peerActive = lastActivity != 0 &&
                (DateTime.UtcNow.Ticks - lastActivity) < ActiveThreshold.Ticks;

            TimeSpan baseInterval = peerActive ? ActiveRetransmitInterval : IdleRetransmitInterval;
            // Caps only the base interval at 30 s. Back-off and jitter can still push individual
            // intervals above it.
            if (baseInterval > MAX_RETRANSMIT_BASE) baseInterval = MAX_RETRANSMIT_BASE;

            // Random.NextDouble is not safe for concurrent use and this is reached
            // from every socket-read thread at once.
            var intervals = new TimeSpan[MRP_MAX_TRANSMISSIONS - 1];
            lock (_jitter)
            {
                for (int retransmission = 0; retransmission < intervals.Length; retransmission++)
                {
                    // With a threshold of 1, the exponent is 0, 0, 1 and 2 for the four
                    // retransmissions, giving multipliers of 1, 1, 1.6 and 2.56. Example: an
                    // active base of 300 ms yields 330, 330, 528 and about 845 ms before jitter.
                    double backoff = Math.Pow(MRP_BACKOFF_BASE, Math.Max(0, retransmission - MRP_BACKOFF_THRESHOLD));
                    // A factor in the range 1.0 up to but not including 1.25, so each interval can
                    // be up to a quarter longer.
                    double jitter = 1.0 + _jitter.NextDouble() * MRP_BACKOFF_JITTER;
                    intervals[retransmission] = TimeSpan.FromMilliseconds(
                        baseInterval.TotalMilliseconds * MRP_BACKOFF_MARGIN * backoff * jitter);
                }
            }
            return intervals;
        }

        public ExchangeManager()
        {
            var random = new Random();
            // Random starting id and counter. The counter can be any value from 0 to int.MaxValue
            // - 1.
            _exchangeId = (ushort)random.Next(MAX_EXCHANGE_ID);
            _messageCounter = random.Next(MAX_COUNTER);
        }


        /// <summary>
        /// Create a new exchange for a connection
        /// </summary>
        /// <param name="connection">The connection to use for this exchange</param>
        /// <returns>New exchange</returns>
        public Exchange CreateExchange(IConnection connection)
        {
            // Each initiating exchange gets a fresh id under the lock, copies the current counter
            // and forwards its timeout to OnExchangeTimeout.
            ushort exchangeId = GetNextExchangeId();
            var exchange = new Exchange(connection, exchangeId, this);
            exchange.OnTimeoutOccurred += () =>
            {
                OnExchangeTimeout?.Invoke();
            };
            exchange.MessageCounter = _messageCounter;
            
            _activeExchanges.TryAdd(exchangeId, exchange);
            return exchange;
        }

        public Exchange RestartExchange(IConnection connection)
        {
            // Reuses the last allocated id without advancing it, and creates a non-initiating
            // exchange, which never retransmits.
            ushort exchangeId = this._exchangeId;

            var exchange = new Exchange(connection, exchangeId, this, false);
            exchange.MessageCounter = _messageCounter;

            // If an exchange with this id is still registered, the new one is returned but not
            // added.
            _activeExchanges.TryAdd(exchangeId, exchange);

            return exchange;
        }

        /// <summary>
        /// Join an existing exchange (responder)
        /// </summary>
        /// <param name="connection">The connection to use for this exchange</param>
        /// <param name="exchangeId">The exchange ID of the peer</param>
        /// <returns>Joined exchange</returns>
        public Exchange JoinExchange(IConnection connection, ushort exchangeId)
        {
            // Takes the peer's id as given. The exchange is non-initiating, so it never
            // retransmits.
            var exchange = new Exchange(connection, exchangeId, this, false);
            exchange.MessageCounter = _messageCounter;

            _activeExchanges.TryAdd(exchangeId, exchange);
            return exchange;
        }

        /// <summary>
        /// Remove a completed exchange
        /// </summary>
        /// <param name="exchangeId">Exchange ID to remove</param>
        public void RemoveExchange(ushort exchangeId)
        {
            // Removing an id that is not present does nothing.
            _activeExchanges.TryRemove(exchangeId, out _);
        }

        /// <summary>
        /// Handle an incoming raw frame for exchange routing
        /// </summary>
        /// <param name="frame">Frame data</param>
        /// <returns>Whether the response was handled</returns>
        public bool HandleIncomingFrame(byte[] frame)
        {
            // Every inbound frame, repeats included, marks the peer active for RetransmitSchedule.
            NotePeerActivity();

            // Routes an unsecured frame by the exchange id carried in its payload. A secured
            // frame's payload is still encrypted here, so it goes to the manager's most recently
            // allocated or restarted id.
            ushort exchangeId = this._exchangeId;
            var parsedFrame = new MessageFrame(frame);
            if (BitConverter.ToUInt16(parsedFrame.SessionId, 0) == 0)
            {
                parsedFrame.Payload.DecodePayload(parsedFrame.Payload.FullPayloadBytes);
                exchangeId = BitConverter.ToUInt16(parsedFrame.Payload.ExchangeId, 0);
            }

            // A frame whose counter has already gone to an exchange is the peer retransmitting,
            // because it never heard our answer. Frames arriving within MIN_RETRANSMIT_MS of
            // the original are the same flight duplicated by the transport (Wi-Fi can deliver the
            // same datagram twice in one go) - drop them silently. One that arrives later means
            // the original answer was lost, so re-send whatever we last sent under that counter.
            ulong frameKey = GetFrameKey(parsedFrame);
            if (!RecordDeliveredFrame(frameKey, out int firstSeenTicks))
            {
                // Example: a copy arriving 40 ms after the first is dropped silently, while one
                // arriving 600 ms after triggers ResendAck. The int subtraction stays correct when
                // Environment.TickCount wraps to negative.
                if (Environment.TickCount - firstSeenTicks < MIN_RETRANSMIT_MS)
                {
                    Logger.Debug(MOD, nameof(HandleIncomingFrame),
                        $"Ignoring repeat delivery of session {frameKey >> 32}, counter {(uint)frameKey}");
                    return true;
                }

                Logger.Info(MOD, nameof(HandleIncomingFrame),
                    $"Dropping duplicate frame (session {frameKey >> 32}, counter {(uint)frameKey}) rather than delivering it to exchange {exchangeId}");
                // Both repeat paths return true, so a repeat never reaches an exchange.
                ResendAck(frameKey);
                return true;
            }

            // Only a frame seen for the first time gets here. The exchange's HandleResponse
            // decides whether it matches the pending request.
            if (_activeExchanges.TryGetValue(exchangeId, out var exchange))
            {
                return exchange.HandleResponse(frame);
            }

            Logger.Debug(MOD, nameof(HandleIncomingFrame), $"ExchangeManager: No exchange found for ExchangeID {exchangeId}");

            return false;
        }

        /// <summary>
        /// Record the Ack a message was transmitted with so that a repeated delivery of that
        /// message, whose own Ack may have been lost, can be answered again without the message
        /// itself being processed a second time.
        /// </summary>
        /// <param name="sessionId">session id of the message that was delivered, as it appears on the wire</param>
        /// <param name="messageCounter">message counter of the message that was delivered</param>
        /// <param name="resendAck">re-sends the Ack the message was transmitted with</param>
        public void RegisterAck(ushort sessionId, uint messageCounter, Action resendAck)
        {
            if (resendAck is null) return;
            // Overwrites any earlier callback for the same session and counter. A null callback is
            // ignored and leaves the earlier one in place.
            _ackResends[GetFrameKey(sessionId, messageCounter)] = resendAck;
        }


        /// <summary>
        /// Key identifying one copy of a message within a connection: its session and its
        /// message counter. Retransmissions of a message reuse the same counter, while a
        /// genuinely new message always carries a higher one.
        /// </summary>
        private static ulong GetFrameKey(MessageFrame frame)
        {
            // Reads the frame's 16-bit session id and 32-bit message counter.
            return GetFrameKey(BitConverter.ToUInt16(frame.SessionId, 0), BitConverter.ToUInt32(frame.MessageCounter, 0));
        }

        /// <summary>
        /// The session id goes in bits 32 to 47 and the counter in the low 32 bits. Example:
        /// session 2 with counter 5 gives 0x0000_0002_0000_0005. The logs recover the two parts
        /// with &gt;&gt; 32 and a uint cast.
        /// </summary>
        private static ulong GetFrameKey(ushort sessionId, uint messageCounter) => ((ulong)sessionId << 32) | messageCounter;

        /// <summary>
        /// Remember that a frame with this key has been handed to an exchange. Frames sent by
        /// different peers on a shared connection are kept apart by including the session.
        /// Returns the time the frame was first delivered when it is a repeat.
        /// </summary>
        private bool RecordDeliveredFrame(ulong frameKey, out int firstSeenTicks)
        {
            firstSeenTicks = Environment.TickCount;
            // TryAdd decides atomically whether this is the first sighting. On a repeat, the
            // stored first-seen tick replaces the current tick in the out value.
            if (!_deliveredFrames.TryAdd(frameKey, firstSeenTicks))
            {
                _deliveredFrames.TryGetValue(frameKey, out firstSeenTicks);
                return false;
            }

            _deliveredFrameOrder.Enqueue(frameKey);
            // Roughly the last 64 keys are kept. When the 65th is added, the oldest key and its
            // re-ack callback are forgotten, so a later repeat of that frame is treated as new.
            while (_deliveredFrameOrder.Count > FRAME_HISTORY
                && _deliveredFrameOrder.TryDequeue(out var forgotten))
            {
                _deliveredFrames.TryRemove(forgotten, out _);
                _ackResends.TryRemove(forgotten, out _);
            }

            return true;
        }

        /// <summary>
        /// Re-send the Ack of a message whose Ack may not have reached the peer, so the peer
        /// stops retransmitting the message it already delivered once.
        /// </summary>
        private void ResendAck(ulong frameKey)
        {
            // Without a registered callback, the repeat is simply dropped.
            if (!_ackResends.TryGetValue(frameKey, out var resendAck))
            {
                Logger.Debug(MOD, nameof(ResendAck), $"No ack registered for session {frameKey >> 32}, counter {(uint)frameKey}");
                return;
            }

            try
            {
                // Exceptions from the callback are logged and not passed on, so a failed re-ack
                // never fails frame handling.
                resendAck();
            }
            catch (Exception ex)
            {
                Logger.Warning(MOD, nameof(ResendAck), $"Failed to re-ack session {frameKey >> 32}, counter {(uint)frameKey}: {ex.Message}");
            }
        }

        /// <summary>
        /// Handle an incoming message frame for exchange routing
        /// </summary>
        /// <param name="frame">Message frame</param>
        /// <returns>Whether the response was handled</returns>
        public bool HandleIncomingFrame(MessageFrame frame)
        {
            NotePeerActivity();

            // Unlike the byte-array overload, this one routes by the exchange id in the payload
            // and does no repeat filtering.
            ushort exchangeId = BitConverter.ToUInt16(frame.Payload.ExchangeId, 0);
            if (_activeExchanges.TryGetValue(exchangeId, out var exchange))
            {
                return exchange.HandleResponse(frame);
            }

            Logger.Debug(MOD, nameof(HandleIncomingFrame), $"ExchangeManager: No exchange found for ExchangeID {exchangeId}");
            return false;
        }

        /// <summary>
        /// Check if an exchange exists
        /// </summary>
        /// <param name="exchangeId">Exchange ID to check</param>
        /// <returns>Whether exchange exists</returns>
        public bool HasExchange(ushort exchangeId)
        {
            return _activeExchanges.ContainsKey(exchangeId);
        }

        /// <summary>
        /// Get number of active exchanges
        /// </summary>
        /// <returns>Number of active exchanges</returns>
        public int GetActiveExchangeCount()
        {
            return _activeExchanges.Count;
        }

        public void Dispose()
        {
            if (_disposed) return;

            // Dispose all active exchanges
            foreach (var exchange in _activeExchanges.Values)
            {
                // Each Dispose completes its exchange, cancelling the pending wait and removing
                // the exchange from the dictionary. Values is a snapshot, so that removal does not
                // disturb this loop.
                exchange.Dispose();
            }
            _activeExchanges.Clear();
            _deliveredFrames.Clear();
            _ackResends.Clear();
            _disposed = true;

        }


        private ushort GetNextExchangeId()
        {
            lock (_lockObject)
            {
                return ++_exchangeId;
            }
        }

        public uint GetNextMessageCounter()
        {
            // Post-increment: returns the value before advancing it.
            return (uint)_messageCounter++;
        }

        public void SetMessageCounter(int counter)
        {
            // Overwrites the shared counter. Exchanges created afterwards start from the new
            // value, while existing ones keep their own.
            this._messageCounter = counter;
        }
    }

    /// <summary>
    /// Exception raised by the exchange layer
    /// </summary>
    public class ExchangeException : Exception
    {
        public ExchangeException(string message) : base(message) { }
        public ExchangeException(string message, Exception innerException) : base(message, innerException) { }
    }
}
