/*
 * Runs one request/response exchange over an IConnection: SendRequestAsync sends a frame and
 * awaits a TaskCompletionSource that HandleResponse, the timer, Complete or Dispose later resolve.
 * When this side started the exchange and the owning ExchangeManager allows it, RetransmitAsync
 * replays the same bytes on the manager's back-off schedule until an answer arrives, and
 * RestartTimeout stretches the timer to cover that schedule. Complete is the one place that stops
 * the timer, cancels any pending wait and unregisters from the manager. Every failure path ends
 * there, and SendRequestAsync reports it as null. Message counters are kept per exchange but
 * advanced together with the manager's.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Zenvatix.Matter.Core.Connection.Protocol;
using Zenvatix.Matter.Core.Pase.Connection.Transport;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Core.Connection.Exchange
{
    public class Exchange : IDisposable
    {
        private const string MOD = "Matter/Exchange";
        /// <summary>
        /// Initial timer interval in milliseconds. RestartTimeout only ever raises the interval
        /// above this value and never lowers it.
        /// </summary>
        private const int DEFAULT_TIMEOUT_MS = 25000;
        private const int DEFAULT_RETRY_COUNT = 3;

        private readonly IConnection _connection;
        private readonly ushort _exchangeId;
        private readonly ExchangeManager _exchangeManager;
        /// <summary>
        /// Replaced by every SendRequestAsync call, so HandleResponse, OnTimeout and Complete
        /// always act on the most recent request's wait.
        /// </summary>
        private TaskCompletionSource<MessageFrame> _responseCompletion;
        private readonly Timer _timeoutTimer;
        /// <summary>
        /// False for exchanges made by RestartExchange and JoinExchange, and ShouldRetransmit then
        /// turns retransmission off for them.
        /// </summary>
        private readonly bool _isInitiator;
        /// <summary>
        /// Opcodes the byte-array HandleResponse accepts. The array is empty until the first
        /// request, so before then only frames with a non-zero session id are accepted.
        /// </summary>
        private OpCodes[] _opCodes;

        public event Action OnTimeoutOccurred;
        public int MessageCounter { get; set; }
        public ushort ExchangeId => _exchangeId;
        public IConnection Connection => _connection;

        private bool _disposed = false;
        /// <summary>
        /// Set once by Complete and never cleared. A completed exchange refuses new requests and
        /// ignores incoming frames.
        /// </summary>
        private bool _completed = false;

        /// <summary>
        /// Whether the exchange has completed (successfully or with error)
        /// </summary>
        public bool IsCompleted => _completed;

        /// <summary>
        /// Whether the exchange can send a request
        /// </summary>
        public bool CanSendRequest => !_completed && !_disposed;


        /// <summary>
        /// Timeout for exchange operations
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromMilliseconds(DEFAULT_TIMEOUT_MS);

        /// <summary>
        /// Number of automatic retries if a UDP frame gets no response
        /// </summary>
        public int MaxRetries { get; set; } = DEFAULT_RETRY_COUNT;


        /// <summary>
        /// Create a new exchange
        /// </summary>
        /// <param name="connection">The connection to use for this exchange</param>
        /// <param name="exchangeId">Unique ID for this exchange</param>
        /// <param name="exchangeManager">Manager for the exchange</param>
        public Exchange(IConnection connection, ushort exchangeId, ExchangeManager exchangeManager, bool isInitiator = true)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _exchangeId = exchangeId;
            _isInitiator = isInitiator;
            // Created here as well, so Complete or OnTimeout firing before any request still has a
            // task to act on.
            _responseCompletion = new TaskCompletionSource<MessageFrame>();

            _exchangeManager = exchangeManager;
            _timeoutTimer = new Timer(DEFAULT_TIMEOUT_MS);
            _timeoutTimer.Elapsed += OnTimeout;
            _timeoutTimer.AutoReset = false;
            // The timer runs from construction. An exchange that never sends anything still
            // completes after DEFAULT_TIMEOUT_MS and is then removed from the manager.
            _timeoutTimer.Start();

            _opCodes = Array.Empty<OpCodes>();
        }

        /// <summary>
        /// Send a protocol message and wait for response
        /// </summary>
        /// <param name="request">Request to send</param>
        /// <param name="opCodes">Opcodes accepted as the response</param>
        /// <returns>Response message</returns>
        public async Task<MessageFrame?> SendRequestAsync(byte[] request, params OpCodes[] opCodes)
        {
            // This is stored before any check runs, so even a rejected call changes which opcodes
            // HandleResponse accepts.
            _opCodes = opCodes;
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            ThrowIfDisposed();

            if (_completed)
            {
                Logger.Warning(MOD, nameof(SendRequestAsync), $"Exchange {_exchangeId}: Cannot send request - exchange has already completed");
                throw new Exception("Exchange has already completed");
            }

            try
            {
                // A fresh completion source for each request. Its task is captured before sending,
                // so the retransmit loop keeps watching this request even if a later call replaces
                // the field.
                _responseCompletion = new TaskCompletionSource<MessageFrame>();
                Task<MessageFrame> answered = _responseCompletion.Task;

                // An Ack is the peer confirming receipt of one of our frames: it
                // must not be acknowledged in turn and carries no further reply.
                bool isAck = opCodes.Contains(OpCodes.AckNoData);
                // Example: an initiator request with RetransmitRequests true gets four intervals.
                // A responder exchange, or an Ack, gets an empty schedule and no retransmission.
                TimeSpan[] schedule = ShouldRetransmit(isAck) ? _exchangeManager.RetransmitSchedule() : Array.Empty<TimeSpan>();
                // The timer restarts before the first send, so the timeout counts from the first
                // transmission and spans every retransmission.
                RestartTimeout(schedule);

                await _connection.SendAsync(request);

                // An Ack expects no answer, so the exchange ends once it is sent.
                if (isAck)
                {
                    // Cancelling here makes the await below throw OperationCanceledException.
                    // Sending an Ack therefore returns null once the exchange has been completed,
                    // disposed and removed from the manager.
                    _responseCompletion.TrySetCanceled();
                    Dispose();
                }

                // Retransmission runs in the background with nobody observing it. It stops by
                // itself once the answer arrives, the exchange ends or a resend fails.
                if (schedule.Length > 0)
                    _ = RetransmitAsync(request, answered, schedule);

                // Resolves when HandleResponse supplies a matching frame. Throws when OnTimeout
                // sets a TimeoutException or when Complete cancels the wait.
                MessageFrame response = await answered;

                return response;
            }
            catch (OperationCanceledException)
            {
                Complete();
                return null;
            }
            catch (Exception ex)
            {
                Logger.Warning(MOD, nameof(SendRequestAsync), $"Error sending request: {ex}");
                Complete();
                return null;
            }
        }



        /// <summary>
        /// Handle a response for this exchange
        /// </summary>
        /// <param name="response">Response data</param>
        /// <returns>Whether the response was handled</returns>
        public bool HandleResponse(byte[] response)
        {
            Logger.Debug(MOD, nameof(HandleResponse), $"Exchange {_exchangeId}: Handling response");
            // The payload is decoded here only when the frame's session id is 0. A frame with a
            // non-zero session id is accepted without decoding.
            MessageFrame frame = new MessageFrame(response);
            bool isSession = false;

            if (BitConverter.ToUInt16(frame.SessionId, 0) != 0)
                isSession = true;
            else
                frame.Payload.DecodePayload(frame.Payload.FullPayloadBytes);

            OpCodes opCode = (OpCodes)frame.Payload.ProtocolOpcode;

            if (_completed) return false;

            Logger.Debug(MOD, nameof(HandleResponse), $"Exchange {_exchangeId}: Handling response");

            // Accepts the frame if its opcode was one passed to SendRequestAsync, or
            // unconditionally when the session id is non-zero. TrySetResult keeps only the first
            // accepted frame; later ones leave the result unchanged but still return true.
            if (_opCodes.Contains(opCode) || isSession)
            {
                _responseCompletion.TrySetResult(frame);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called by the manager's MessageFrame overload. An Ack opcode returns true without
        /// touching the pending wait. Any other opcode resolves the wait with this frame, whatever
        /// opcodes were expected, and returns false.
        /// </summary>
        public bool HandleResponse(MessageFrame frame)
        {
            if (_completed) return false;

            if (frame.Payload.ProtocolOpcode == (byte)OpCodes.AckNoData)
            {
                return true;
            }
            else
            {
                Logger.Debug(MOD, nameof(HandleResponse), $"Exchange {_exchangeId}: Handle response Frame");
                _responseCompletion.TrySetResult(frame);
                return false;
            }
        }

        /// <summary>
        /// Mark this exchange as completed
        /// </summary>
        public void Complete()
        {
            // The flag makes the work happen only once, even though OnTimeout, both catch blocks
            // and Dispose all call this method.
            if (_completed) return;

            _completed = true;
            _timeoutTimer.Stop();
            // Cancelling the wait is what makes a pending SendRequestAsync return null. If the
            // wait already holds a result or an exception, TrySetCanceled leaves it unchanged.
            _responseCompletion?.TrySetCanceled();
            // Unregisters by id, so the manager routes no further frames to this exchange.
            _exchangeManager.RemoveExchange(ExchangeId);
            Logger.Debug(MOD, nameof(Complete), $"Exchange {_exchangeId}: Completed");
        }

        public void Dispose()
        {
            if (_disposed) return;
            
            _disposed = true;
            // Disposal always implies completion: the exchange is unregistered and its wait
            // cancelled before the timer is torn down.
            Complete();
            _responseCompletion?.TrySetException(new ObjectDisposedException(nameof(Exchange)));
            // Detaching the handler first means an Elapsed event raised after disposal no longer
            // reaches OnTimeout.
            _timeoutTimer.Elapsed -= OnTimeout;
            _timeoutTimer.Dispose();
            Logger.Debug(MOD, nameof(Dispose), $"Exchange {_exchangeId}: Disposed");
        }

        private void OnTimeout(object state, ElapsedEventArgs e)
        {
            if (_completed) return;

            Logger.Warning(MOD, nameof(OnTimeout), $"Exchange {_exchangeId}: Timeout after {_timeoutTimer.Interval}ms");
            // The exception is set before Complete runs, so the waiting SendRequestAsync sees a
            // TimeoutException. Complete's later cancel then has no effect.
            _responseCompletion.TrySetException(new TimeoutException($"Exchange {_exchangeId} timed out"));
            // Exchanges made by CreateExchange forward this event to the manager's
            // OnExchangeTimeout.
            OnTimeoutOccurred?.Invoke();
            Complete();
        }

        /// <summary>
        /// Whether our transaction is covered by the Message Reliability
        /// Protocol. Only requests sent by the initiator are retransmitted,
        /// never an Ack.
        /// </summary>
        private bool ShouldRetransmit(bool isAck)
        {
            return _isInitiator
                && !isAck
                && _exchangeManager != null
                && _exchangeManager.RetransmitRequests;
        }

        /// <summary>
        /// Waits out the transmission schedule, replaying the frame for as long
        /// as no answer arrives.
        /// </summary>
        private async Task RetransmitAsync(byte[] request, Task<MessageFrame> answered, TimeSpan[] schedule)
        {
            // Each interval is the wait after the previous transmission. With the four-interval
            // schedule, a request is sent at most five times.
            for (int retransmission = 0; retransmission < schedule.Length; retransmission++)
            {
                // WhenAny returns the answered task as soon as it finishes in any way (result,
                // cancellation or timeout exception), so every outcome ends the loop.
                Task first = await Task.WhenAny(answered, Task.Delay(schedule[retransmission]));
                if (first == answered || _completed || _disposed)
                    return;

                Logger.Debug(MOD, nameof(RetransmitAsync),
                    $"Exchange {_exchangeId}: no answer after {schedule[retransmission].TotalMilliseconds:F0}ms - retransmission {retransmission + 1} of {schedule.Length}");

                try
                {
                    await _connection.SendAsync(request);
                }
                catch (Exception ex)
                {
                    Logger.Warning(MOD, nameof(RetransmitAsync), $"Exchange {_exchangeId}: retransmission failed: {ex.Message}");
                    // A failed resend stops retransmission. The exchange timer, already sized for
                    // the whole schedule, still ends the exchange if no answer comes.
                    break;
                }
            }
        }

        /// <summary>
        /// Restarts the exchange timeout so that it covers the whole
        /// retransmission schedule.
        /// </summary>
        private void RestartTimeout(TimeSpan[] schedule)
        {
            double exchangeMs = DEFAULT_TIMEOUT_MS;
            if (schedule.Length > 0)
            {
                // Covers every gap plus one more final interval to wait for the last answer.
                // Example: an idle base of 500 ms without jitter gives 550, 550, 880 and 1408 ms.
                // Their sum of 3388 plus 1408 is 4796 ms, so the 25000 ms default is kept.
                double cover = schedule.Sum(interval => interval.TotalMilliseconds)
                    + schedule[schedule.Length - 1].TotalMilliseconds;
                exchangeMs = Math.Max(exchangeMs, cover);
            }

            // Stopping and starting restarts the countdown from now, discarding the time that has
            // already run since construction or the previous request.
            _timeoutTimer.Stop();
            _timeoutTimer.Interval = exchangeMs;
            _timeoutTimer.Start();
        }

        /// <summary>
        /// Get the next message counter for this exchange, advancing the
        /// manager's counter as well.
        /// </summary>
        public uint GetNextMessageCounter()
        {
            // The manager's counter is advanced only to keep it in step. The value returned is
            // this exchange's own counter, which was seeded from the manager at creation. Example:
            // with both at 100, one call returns 100 and leaves both at 101, provided no other
            // exchange advanced the manager meanwhile.
            _exchangeManager.GetNextMessageCounter();
            return (uint)MessageCounter++;
        }

        /// <summary>
        /// Set the device-wide message counter to a specific value (used to align
        /// with the peer's initial unencrypted message counter).
        /// </summary>
        public void ChangeMessageCounter(uint counter)
        {
            // Counters above int.MaxValue become negative ints here. The uint casts in the
            // GetNextMessageCounter methods give the same bits back.
            _exchangeManager.SetMessageCounter((int)counter);
            this.MessageCounter = (int)counter;
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(Exchange));
        }
    }
}
