/*
 * Stands in for a Matter device's BLE side (its CHIPoBLE GATT service, as IBlePeripheral): it answers
 * the BTP handshake, checks and acknowledges the central's segments, reassembles them, relays each
 * Matter message to the matter.js device stand-in over UDP on loopback, and sends each UDP reply back
 * as indications, segmented within the agreed window. The framing is the core's own (BtpPacket,
 * BtpSegmenter, BtpReassembler, BtpHandshake). All BTP state is handled on one work loop; indications
 * and disconnects are handed on from a loop of their own, as a radio's thread does, and a close relays
 * what was written before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Channels;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Ble;
using Zenvatix.Matter.Core.Pase.Connection.Transport.Btp;

namespace Zenvatix.Stubs.Ble
{
    public sealed class StandInBlePeripheral : IBlePeripheral
    {
        /// <summary>Small, so that longer messages span several segments and fill the window.</summary>
        private const int ATT_MTU = 64;
        private const byte MAX_WINDOW = 4;
        private const int ACK_DELAY_MS = 50;

        private readonly int _port;
        private readonly Channel<Action> _work = Channel.CreateUnbounded<Action>(new UnboundedChannelOptions { SingleReader = true });
        private readonly Channel<Action> _radio = Channel.CreateUnbounded<Action>(new UnboundedChannelOptions { SingleReader = true });
        private readonly BtpReassembler _reassembler = new BtpReassembler();
        private readonly Queue<byte[]> _outgoing = new Queue<byte[]>();
        /// <summary>Data segments sent and not yet acknowledged.</summary>
        private readonly List<byte> _inFlight = new List<byte>();
        private UdpClient _udp;
        private BtpSegmenter _segmenter;
        private int _fragmentSize;
        private byte _window;
        private bool _handshaken;
        private byte _nextTx;
        private byte _nextRx;
        private byte? _pendingAck;
        private int _unacknowledged;

        public StandInBlePeripheral(ulong deviceAddress, int port)
        {
            DeviceAddress = deviceAddress;
            _port = port;
        }

        public ulong DeviceAddress { get; }
        public bool Connected { get; private set; }
        public int AttributeMtu => ATT_MTU;
        public bool SubscribeBeforeFirstWrite => true;

        public event EventHandler<BleDataReceivedEventArgs>? IndicationReceived;
        public event EventHandler<BleDisconnectedEventArgs>? Disconnected;

        public Task OpenAsync(int timeoutMs)
        {
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            _udp.Connect(IPAddress.Loopback, _port);
            Connected = true;
            _ = Task.Run(RunAsync);
            _ = Task.Run(HandOnAsync);
            _ = Task.Run(ReceiveUdpAsync);
            return Task.CompletedTask;
        }

        public Task SubscribeAsync(int timeoutMs) => Task.CompletedTask;

        public Task WriteAsync(byte[] data)
        {
            if (!Connected)
                throw new InvalidOperationException("The stand-in peripheral is not connected.");
            _work.Writer.TryWrite(() => OnWrite(data));
            return Task.CompletedTask;
        }

        /// <summary>The work loop relays the writes queued before this, then closes the relay.</summary>
        public Task CloseAsync()
        {
            Connected = false;
            _work.Writer.TryComplete();
            return Task.CompletedTask;
        }

        public void Dispose() => CloseAsync();

        private async Task RunAsync()
        {
            await foreach (Action action in _work.Reader.ReadAllAsync())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    if (Connected)
                        _radio.Writer.TryWrite(() => Disconnected?.Invoke(this, new BleDisconnectedEventArgs(false, e.Message)));
                    await CloseAsync();
                }
            }

            _udp.Dispose();
            _radio.Writer.TryComplete();
        }

        private async Task HandOnAsync()
        {
            await foreach (Action action in _radio.Reader.ReadAllAsync())
                action();
        }

        private async Task ReceiveUdpAsync()
        {
            while (Connected)
            {
                try
                {
                    byte[] reply = (await _udp.ReceiveAsync()).Buffer;
                    _work.Writer.TryWrite(() => { _outgoing.Enqueue(reply); Pump(); });
                }
                catch (Exception)
                {
                    // Closed, or a refusal while the device starts; the loop test decides.
                }
            }
        }

        private void OnWrite(byte[] data)
        {
            if (!_handshaken)
            {
                Handshake(data);
                return;
            }

            BtpPacket packet = BtpPacket.Parse(data);
            if (packet.SequenceNumber != _nextRx++)
                throw new BtpException($"BTP sequence {packet.SequenceNumber}, expected {(byte)(_nextRx - 1)}");
            if (packet.Acknowledgement.HasValue)
                _inFlight.RemoveAll(s => (byte)(packet.Acknowledgement.Value - s) < 128);

            // Owed for standalone acks too: the central counts them as outstanding until acknowledged.
            _pendingAck = packet.SequenceNumber;
            if (!packet.IsStandaloneAcknowledgement)
            {
                _unacknowledged++;
                byte[] message = _reassembler.Accept(packet);
                if (message != null)
                    _udp.Send(message, message.Length);
            }

            Pump();
            if (_unacknowledged >= _window - 1)
                FlushAck();
            else if (_pendingAck.HasValue)
                _ = Task.Delay(ACK_DELAY_MS).ContinueWith(t => _work.Writer.TryWrite(FlushAck));
        }

        /// <summary>Request: flags, opcode, eight 4-bit versions, ATT MTU, window. Response: flags, opcode, version, fragment size, window.</summary>
        private void Handshake(byte[] request)
        {
            byte[] versions = request.Skip(2).Take(BtpHandshake.SUPPORTED_VERSIONS_SIZE).ToArray();
            if (request.Length != BtpHandshake.REQUEST_LENGTH || request[0] != BtpHandshake.HANDSHAKE_FLAGS || request[1] != BtpHandshake.HANDSHAKE_OPCODE
                || !Enumerable.Range(0, BtpHandshake.SUPPORTED_VERSION_SLOTS).Any(i => BtpHandshake.GetSupportedVersion(versions, i) == BtpHandshake.PROTOCOL_VERSION))
                throw new BtpException("Not a BTP v4 handshake request: " + BitConverter.ToString(request));

            int mtu = request[6] | request[7] << 8;
            _fragmentSize = Math.Min(mtu == 0 ? BleConstants.MINIMUM_ATT_MTU : mtu, ATT_MTU) - BleConstants.ATT_WRITE_OVERHEAD;
            _window = Math.Min(request[8], MAX_WINDOW);
            _handshaken = true;
            Indicate(new byte[]
            {
                BtpHandshake.HANDSHAKE_FLAGS, BtpHandshake.HANDSHAKE_OPCODE, BtpHandshake.PROTOCOL_VERSION,
                (byte)_fragmentSize, (byte)(_fragmentSize >> 8), _window,
            });
        }

        /// <summary>Sends queued replies while the window has room; each segment carries any owed ack.</summary>
        private void Pump()
        {
            while (_inFlight.Count < _window && (_segmenter?.HasMoreSegments == true || _outgoing.Count > 0))
            {
                if (_segmenter == null || !_segmenter.HasMoreSegments)
                    _segmenter = new BtpSegmenter(_outgoing.Dequeue(), _fragmentSize);
                _inFlight.Add(_nextTx);
                Indicate(_segmenter.NextSegment(_nextTx++, TakeAck()).ToBytes());
            }
        }

        private void FlushAck()
        {
            if (_pendingAck.HasValue)
                Indicate(new BtpPacket(BtpFlags.Acknowledgement, _nextTx++, TakeAck(), 0, null).ToBytes());
        }

        private byte? TakeAck()
        {
            byte? ack = _pendingAck;
            _pendingAck = null;
            _unacknowledged = 0;
            return ack;
        }

        private void Indicate(byte[] data) => _radio.Writer.TryWrite(() => IndicationReceived?.Invoke(this, new BleDataReceivedEventArgs(data)));
    }
}
