/*
 * Runs the passcode-based handshake that opens the first secure session with a new device, over
 * one exchange from the given ExchangeManager. PaseHandshake drives the fixed sequence: PBKDF
 * parameter request, then Pake1, then Pake3, each awaiting the device's reply, then a bare
 * acknowledgement. Every step reads fields left by the one before (the request sent, the parameter
 * response, Pake1, Pake2, the last received counter), so the Create and Send methods only work in
 * that order and one instance should not run two handshakes at once. On success it returns the
 * responder session ID and keys derived from Ke.
 */
using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Connection.Protocol;
using Zenvatix.Matter.Core.Cryptography;
using Zenvatix.Matter.Core.Pase.Connection.Transport;
using Zenvatix.Matter.Core.Pase.Messages;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Cryptography;
using Zenvatix.Matter.Core.Utilities.MessageFrames;

using Zenvatix.Matter.Core.Commissioning.Pase.Messages;
using Zenvatix.Matter.Core.Commissioning.Pase.Status;
using System;
using System.Linq;
using System.Threading.Tasks;


namespace Zenvatix.Matter.Core.Commissioning.Pase
{
    /// <summary>
    /// PASE (Passcode-Authenticated Session Establishment) is the first stage
    /// of commissioning a Matter device - it bootstraps a secure session using
    /// the device's setup passcode.  The exchange runs a PBKDF parameter request
    /// followed by PAKE1/PAKE2/PAKE3 using SPAKE2+.
    /// </summary>
    public class PaseManager
    {
        /// <summary>
        /// Counter of the last message received from the device, echoed in the next payload header
        /// as its acknowledgement.
        /// </summary>
        uint _ackedMessageId;
        /// <summary>
        /// Parsed passcode; feeds the SPAKE2+ initiator value in CreatePake1.
        /// </summary>
        uint _numericPasscode;
        ushort _exchangeId;
        /// <summary>
        /// One exchange shared by every message of a handshake; it also supplies message counters
        /// and is disposed after the final acknowledgement.
        /// </summary>
        Exchange _exchange;

        private PbkdfParamResp _pbkdfResp;
        private Spake2Plus _spake;
        private ushort _sessionId;
        /// <summary>
        /// Responder session ID from the device's parameter response; returned in the PaseResult.
        /// </summary>
        private ushort _nextSessionId;
        /// <summary>
        /// Ke from the SPAKE2+ computation, set in CreatePake3 and consumed by CreateSessionKeys.
        /// </summary>
        byte[] _ke;
        /// <summary>
        /// Kept because CreatePake3 builds the transcript from the exact request that was sent.
        /// </summary>
        private PbkdfParamReq _pbkdfParamReq;

        Pake1 _pake1;
        Pake2 _pake2;
        /// <summary>
        /// Set in CreatePake3; PaseHandshake fails when it is false even if the device reports
        /// success.
        /// </summary>
        private bool _cbVerified;

        /// <summary>
        /// Fixed source node ID placed in every packet header this class builds.
        /// </summary>
        private readonly ulong _sourceNodeId = 14893586904035559047UL;

        private const int SALT_SIZE = 32;

        #region PBKDF Param Request
        private byte[] CreatePbkdfParamRequest(ushort initiatorSessionId,
            ushort passcodeId = 0, bool hasPBKDFParameters = false)
        {
            // A DRBG seeded from the system RNG produces the 32-byte initiator random carried in
            // the request.
            var saltBytes = new byte[SALT_SIZE];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(saltBytes);
            }
            var random = new Drbg(saltBytes);

            var initiatorRandom = random.Generate(SALT_SIZE);

            // Build Tlv Struct
            _pbkdfParamReq = new PbkdfParamReq(initiatorRandom, initiatorSessionId, passcodeId, hasPBKDFParameters);
            var pbkdfReqBytes = _pbkdfParamReq.GetTlvBytes();

            // Initiator flag only: this message opens the exchange, so there is nothing to
            // acknowledge yet.
            var exchangeFlags = ExchangeFlags.I;

            var payloadHeader = new PayloadHeader(
                exchangeFlags,
                OpCodes.PbkdfParamRequest,
                _exchangeId,
                0, // PASE protocol ID
                0, // No acknowledgment
                null);

            var payloadHeaderBytes = payloadHeader.ToBytes();
            // Build Packet Header
            var packetHeader = new PacketHeader(
                MessageFlags.S,
                0,
                _exchange.GetNextMessageCounter(),
                0,
                _sourceNodeId,
                null,
                null
            );

            var packetHeaderBytes = packetHeader.ToBytes();

            // Packet header, then payload header, then TLV body; CreatePake1 and CreatePake3
            // assemble theirs the same way.
            var payloadPacket = packetHeaderBytes
                .Concat(payloadHeaderBytes)
                .Concat(pbkdfReqBytes)
                .ToArray();

            return payloadPacket;
        }
        #endregion

        #region Pake1
        /// <summary>
        /// The new Spake2Plus leaves through the out parameter, which SendPake1 binds to _spake so
        /// CreatePake3 reuses the same state; iterations and salt come from the device's parameter
        /// response, so this must follow it.
        /// </summary>
        private byte[] CreatePake1(out Spake2Plus spake)
        {
            spake = new Spake2Plus();

            byte[] pakeValueEncoded = spake.PakeValueEncodedInitiator(
                _numericPasscode,
                _pbkdfResp.Iterations,
                _pbkdfResp.Salt);

            _pake1 = new Zenvatix.Matter.Core.Commissioning.Pase.Messages.Pake1(pakeValueEncoded);

            var pakeBytes = _pake1.GetTlvBytes();

            // The A flag with _ackedMessageId acknowledges the device's reply inside this request.
            var flags = ExchangeFlags.I | ExchangeFlags.A;
            var ackMessageCounter = _ackedMessageId;

            var payloadHeader = new PayloadHeader(
                flags,
                OpCodes.PasePake1,
                _exchangeId,
                0,
                ackMessageCounter
            );
            var payloadHeaderBytes = payloadHeader.ToBytes();

            var fullPacketHeader = new PacketHeader(
                MessageFlags.S,
                0,
                _exchange.GetNextMessageCounter(),
                0,
                _sourceNodeId,
                null,
                null
            );

            var packetHeaderBytes = fullPacketHeader.ToBytes();

            var payloadPacket = packetHeaderBytes.Concat(payloadHeaderBytes).Concat(pakeBytes).ToArray();

            return payloadPacket;
        }

#endregion

        #region Pake3
        // Builds Pake3 carrying cA.  The device's cB is checked against the
        // expected value first; if they differ, a failure StatusReport is sent
        // instead of Pake3.
        private byte[] CreatePake3()
        {
            // Ke, cA and the expected cB all derive from this transcript of the stored request,
            // the response, pA and pB.
            var tt = _spake.CreateTT(_pbkdfParamReq, _pbkdfResp, _pake1.PA, _pake2.PB);
            var (ke, ca, expectedCb) = _spake.ComputeSecretAndVerifiers(tt, _pake1.PA, _pake2.PB);

            _ke = ke;

            var pake3 = new Pake3(ca);
            var pakeBytes = pake3.GetTlvBytes();

            var flags = ExchangeFlags.I | ExchangeFlags.A;
            var opCode = OpCodes.PasePake3;

            bool proofOk = _spake.ValidateCbValue(_pake2, expectedCb);
            _cbVerified = proofOk;

            if (!proofOk)
            {
                opCode = OpCodes.StatusResponse;
                var statusReport = new StatusReport(GeneralCode.Failure, 0, 1);
                pakeBytes = statusReport.ToBytes();
            }

            var ackMessageCounter = _ackedMessageId;

            var payloadHeader = new PayloadHeader(
                flags,
                opCode,
                _exchangeId,
                0,
                ackMessageCounter
            );
            var payloadHeaderBytes = payloadHeader.ToBytes();

            var fullPacketHeader = new PacketHeader(
                MessageFlags.S,
                0,
                _exchange.GetNextMessageCounter(),
                0,
                _sourceNodeId,
                null,
                null
            );

            var packetHeaderBytes = fullPacketHeader.ToBytes();

            var payloadPacket = packetHeaderBytes.Concat(payloadHeaderBytes).Concat(pakeBytes).ToArray();

            return payloadPacket;
        }
        #endregion

        #region Handle PASE
        internal async Task<PaseResult> PaseHandshake(ExchangeManager exchangeManager, IConnection connection, string passcode)
        {
            // Start exchange
            _cbVerified = false;
            // A fresh exchange per handshake; its ID goes into every payload header below.
            _exchange = exchangeManager.CreateExchange(connection);
            _exchangeId = _exchange.ExchangeId;

            // A passcode that does not parse as an unsigned 32-bit integer throws before any
            // packet is sent.
            if (!uint.TryParse(passcode, out _numericPasscode)) throw new ArgumentException($"Invalid passcode format: {passcode}");

            var response = await SendPbkdfParamReq();
            // Each reply is decoded before its fields are read.
            response.Payload.DecodePayload(response.Payload.FullPayloadBytes);
            
            byte[] bytes = response.MessageCounter;
            // The first four bytes of the reply's counter become the acknowledgement carried by
            // the next message; the two later steps repeat this.
            _ackedMessageId = BitConverter.ToUInt32(bytes, 0);

            _pbkdfResp = new PbkdfParamResp(response);
            _nextSessionId = _pbkdfResp.ResponderSessionId;

            response = await SendPake1();
            response.Payload.DecodePayload(response.Payload.FullPayloadBytes);
            
            byte[] bytes1 = response.MessageCounter;
            _ackedMessageId = BitConverter.ToUInt32(bytes1, 0);

            _pake2 = new Pake2(response);

            response = await SendPake3();
            response.Payload.DecodePayload(response.Payload.FullPayloadBytes);

            byte[] bytes2 = response.MessageCounter;
            _ackedMessageId = BitConverter.ToUInt32(bytes2, 0);

            // Success needs both our own cB check and a Success status from the device; either
            // failing throws.
            if (!_cbVerified || response.Payload.StatusReport.GeneralCodeEnum != GeneralCode.Success) throw new Exception("PASE Failed");

            // Acknowledges the device's final status report, then disposes the exchange.
            await SendAckNoData();

            // Create session keys
            var keys = CreateSessionKeys();

            return new PaseResult(_nextSessionId, keys);
        }
        #endregion

        #region TCP and UDP connections
        private async Task<MessageFrame> SendPbkdfParamReq()
        {
            // A random initiator session ID between 1 and 65534, chosen per request.
            ushort initiatorSessionId = GetNextSessionId();
            var pbkdfReq = CreatePbkdfParamRequest(initiatorSessionId);

            // SendRequestAsync is given the opcode expected in reply: the parameter response here,
            // then Pake2, then a status report.
            return await _exchange.SendRequestAsync(pbkdfReq,
                OpCodes.PbkdfParamResponse);
        }

        private async Task<MessageFrame> SendPake1()
        {
            // Create Pake1 message with PA
            var pake1 = CreatePake1(out _spake);

            return await _exchange.SendRequestAsync(pake1, OpCodes.PasePake2
            );
        }

        private async Task<MessageFrame> SendPake3()
        {
            var pake3 = CreatePake3();

            // A failed proof sends a failure status report, which the device does not answer.
            if (!_cbVerified) { await _exchange.SendRequestAsync(pake3, OpCodes.AckNoData); throw new Exception("PASE Failed"); }

            return await _exchange.SendRequestAsync(pake3, OpCodes.StatusResponse);
        }

        private async Task SendAckNoData()
        {
            // Session ID 0, the unsecured session the handshake packets also use.
            ushort sessionId = 0;
            var ack = MessageBuilder.BuildAck(
                _exchange,
                sessionId,
                _ackedMessageId,
                _sourceNodeId, 0);

            await _exchange.SendRequestAsync(ack, OpCodes.AckNoData);
            _exchange.Dispose();
        }
        #endregion

        #region Session Utility
        private ushort GetNextSessionId()
        {
            var random = new Random();
            return (ushort)random.Next(1, 65535);
        }

        private EncryptionKeys CreateSessionKeys()
        {
            var salt = new byte[32];
            // Derived from Ke with the "SessionKeys" label; the I2R key among them reaches callers
            // through PaseResult.
            var sessionKeys = Crypto.CreateSessionKeys(_ke, salt, "SessionKeys");
            return sessionKeys;
        }
        #endregion
    }
}
