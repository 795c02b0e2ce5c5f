/*
 * Tries to resume an earlier CASE session with a node, then acts on whichever reply arrives. The
 * Sigma1 it sends carries a stored resumption ID and a MIC derived from the stored shared secret.
 * CaseResumption is the single entry point: it stores its arguments in fields and opens one
 * exchange, and every later helper reads that exchange, its ID and the built Sigma1 from those
 * fields, so one instance serves one attempt. A Sigma2Resume reply yields a CaseResult whose keys
 * come from the shared secret, the initiator random and the resumption ID, and a status report
 * then follows on the same exchange. A Sigma2 or StatusReport reply hands over to CaseManager, and
 * null means no session.
 */
using System;
using System.Security.Cryptography;
using System.Linq;
using System.Threading.Tasks;
using Zenvatix.Matter.Shared;
using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Pase.Connection.Transport;
using Zenvatix.Matter.Core.Connection.Protocol;
using Zenvatix.Matter.Core.Cryptography;
using Zenvatix.Matter.Core.Utilities.Cryptography;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Commissioning.Case.Messages;
using Zenvatix.Matter.Core.Commissioning.Case.Status;

namespace Zenvatix.Matter.Core.Commissioning.Case
{
    public class CaseResume
    {
        /// <summary>
        /// Filled in by CaseResumption once the node has answered with Sigma2Resume; its
        /// ResumptionId and ResponderSessionId go into the returned CaseResult.
        /// </summary>
        Sigma2Resume _sigma2Resume;
        /// <summary>
        /// Built by CreateSigma1Resume; its InitiatorRandom is reused in CreateResumptionKeys, and
        /// the object is handed to Sigma2Resume and to CaseManager when the node answers with
        /// Sigma2.
        /// </summary>
        Sigma1 _sigma1;

        /// <summary>
        /// Source node ID written into every packet header this class builds, both for Sigma1 and
        /// for the status report.
        /// </summary>
        ulong _sourceNodeId = 14893586904035559047;
        ushort _sessionId = 0xAA;

        /// <summary>
        /// Copied from the exchange as soon as it exists, because CreateSigma1Resume and
        /// CreateStatusReport both put it into their payload headers.
        /// </summary>
        ushort _exchangeId;
        Exchange _exchange;
        byte[] _resumptionId;
        byte[] _sharedSecret;
        ulong _nodeId;

        private const string MOD = "Matter/CaseResume";

        /// <summary>
        /// Returns null when nothing comes back or when a fallback handshake throws. The arguments
        /// are stored before the exchange is created because CreateSigma1Resume reads them from the
        /// fields, not from parameters.
        /// </summary>
        public async Task<CaseResult> CaseResumption(ExchangeManager exchangeManager, IConnection connection, byte[] resumptionId, byte[] sharedSecret, ulong nodeId)
        {
            _resumptionId = resumptionId;
            _sharedSecret = sharedSecret;
            _nodeId = nodeId;

            _exchange = exchangeManager.CreateExchange(connection);
            _exchangeId = _exchange.ExchangeId;

            // The peer answers Sigma1 with one of three things:
            //   - Sigma2Resume: the node still remembers our earlier CASE session
            //   - an ordinary Sigma2: the node no longer recognises the resumption record and
            //     offers a new session - the handshake is completed from that Sigma2
            //   - a StatusReport: refusal - a full CASE handshake is tried instead
            // The caller decides what to do when this returns null.
            MessageFrame frameStart = await SendSigma1Resume();
            MessageFrame sigma2ResumeResponse = frameStart;
            if (sigma2ResumeResponse == null)
            {
                // Nothing came back at all - the device is not reachable
                Logger.Warning(MOD, nameof(CaseResumption), $"No Sigma2Resume from node {nodeId:X16} - device unreachable.");
                return null;
            }

            OpCodes opcode = (OpCodes)sigma2ResumeResponse.Payload.ProtocolOpcode;

            if (opcode == OpCodes.CaseSigma2)
            {
                // The node has no record of the resumption ticket we know - the full handshake is
                // completed from its Sigma2
                Logger.Info(MOD, nameof(CaseResumption), $"Node {nodeId:X16} no longer holds our resumption record - completing a full CASE handshake instead.");
                // The lambda reuses this exchange and the Sigma1 already sent, so the node's
                // Sigma2 is answered within the same exchange.
                return await FullHandshake(() => new CaseManager().ContinueAfterSigma2(_exchange, _sigma1, sigma2ResumeResponse, nodeId));
            }

            if (opcode == OpCodes.StatusResponse)
            {
                // The node refused the resumption - this exchange is finished and a full handshake is started
                Logger.Warning(MOD, nameof(CaseResumption), $"Node {nodeId:X16} refused the resumption ({DescribeStatus(sigma2ResumeResponse)}) - trying a full CASE handshake.");
                // Closed before the fallback, because the full handshake is given the exchange
                // manager and connection, not this exchange.
                _exchange.Complete();
                return await FullHandshake(() => new CaseManager().CaseHandshake(nodeId, exchangeManager, connection));
            }

            // Any other opcode is parsed here as a Sigma2Resume, together with the Sigma1 that was
            // sent and the shared secret.
            _sigma2Resume = new Sigma2Resume(sigma2ResumeResponse, _sigma1, sharedSecret);

            // The keys are salted with the resumption ID that was sent in Sigma1, not with the one
            // in the reply.
            EncryptionKeys encryptionKeys = CreateResumptionKeys();

            // The result stores the resumption ID from the reply, so a later resumption uses the
            // node's new ID. The node ID is formatted as 16 uppercase hex digits, e.g. 0x1A
            // becomes 000000000000001A.
            CaseResult caseResult = new CaseResult(_sharedSecret, _sigma2Resume.ResumptionId, _nodeId.ToString("X16"), _sigma2Resume.ResponderSessionId, encryptionKeys, nodeId);

            // SendStatusReport is async void, so the result is returned without waiting for the
            // report or its acknowledgement.
            SendStatusReport(_sigma2Resume.StatusReportPayload, sigma2ResumeResponse, caseResult);

            return caseResult;
        }

        // Runs a fallback handshake - a failure yields no session (null)
        async Task<CaseResult> FullHandshake(System.Func<Task<CaseResult>> handshake)
        {
            // Every exception from the delegate is caught and becomes null, so neither fallback
            // path ever throws out of CaseResumption.
            try
            {
                CaseResult result = await handshake();
                Logger.Info(MOD, nameof(FullHandshake), $"New CASE session with node {_nodeId:X16}.");
                return result;
            }
            catch (System.Exception e)
            {
                Logger.Warning(MOD, nameof(FullHandshake), $"Full CASE handshake with node {_nodeId:X16} failed: {e.Message}");
                return null;
            }
        }

        // Short description of the StatusReport a refused Sigma1Resume carries
        static string DescribeStatus(MessageFrame frame)
        {
            // A frame without a StatusReport gives "no status". Codes print as four hex digits,
            // e.g. protocol 1 shows as 0x0001.
            StatusReport status = frame.Payload.StatusReport;
            return status == null
                ? "no status"
                : $"{status.GeneralCodeEnum}, protocol 0x{status.ProtocolId:X4} code 0x{status.ProtocolCode:X4}";
        }

        /// <summary>
        /// Wraps the Sigma2Resume's status payload in headers, sends it on the same exchange and
        /// waits for an AckNoData reply, which is not inspected.
        /// </summary>
        async void SendStatusReport(byte[] payload, MessageFrame sigma2Response, CaseResult result)
        {
            byte[] statusResponse = CreateStatusReport(sigma2Response, payload, result);

            await _exchange.SendRequestAsync(statusResponse, OpCodes.AckNoData);
        }

        byte[] CreateStatusReport(MessageFrame response, byte[] payload, CaseResult result)
        {
            // I, A and R mark an initiator message that acknowledges the Sigma2Resume and asks to
            // be acknowledged. The acknowledged counter is read from the first four bytes of the
            // reply's MessageCounter.
            PayloadHeader payloadHeader = new PayloadHeader(ExchangeFlags.I | ExchangeFlags.A | ExchangeFlags.R, OpCodes.StatusResponse, _exchangeId, 0, BitConverter.ToUInt32(response.MessageCounter, 0), null);

            _exchange.ChangeMessageCounter(0x00_02_64_75);

            uint messageCounter = _exchange.GetNextMessageCounter();

            // Only the S flag is set, so the header carries the source node ID and no destination
            // ID.
            PacketHeader packetHeader = new PacketHeader(MessageFlags.S, 0, messageCounter, 0, _sourceNodeId, null, null);

            byte[] messageFrameHeader = payloadHeader.ToBytes();

            // The payload header comes first, then the status payload; the packet header is placed
            // in front of both.
            byte[] sigma1 = messageFrameHeader.Concat(payload).ToArray();

            byte[] statusFrame = packetHeader.ToBytes().Concat(sigma1).ToArray();

            return statusFrame;
        }

        byte[] CreateSigma1Resume()
        {
            GetNextSessionId();

            _sessionId = 0x010C;

            // Passing a resumption ID makes Sigma1 compute the resume MIC and write TLV tags 6 and
            // 7.
            _sigma1 = new Sigma1(_nodeId, _sessionId, _resumptionId, _sharedSecret);

            ExchangeFlags exchangeFlags = ExchangeFlags.I;

            PayloadHeader payloadHeader = new PayloadHeader(exchangeFlags, OpCodes.CaseSigma1, _exchangeId, 0, 0, null);

            // Payload
            byte[] messageFrameHeader = payloadHeader.ToBytes();

            // Header
            uint messageCounter = _exchange.GetNextMessageCounter();

            PacketHeader packetHeader = new PacketHeader(MessageFlags.S, 0, messageCounter, 0, _sourceNodeId, null, null);

            byte[] headerBytes = packetHeader.ToBytes();

            // Build outgoing Message
            byte[] sigma1 = headerBytes.Concat(messageFrameHeader).Concat(_sigma1.TlvBytes).ToArray();

            return sigma1;
        }

        void GetNextSessionId()
        {
            _sessionId++;
        }

        /// <summary>
        /// Sigma2Resume, Sigma2 and StatusResponse are all accepted as replies; CaseResumption
        /// branches on the opcode.
        /// </summary>
        async Task<MessageFrame> SendSigma1Resume()
        {
            byte[] sigma1 = CreateSigma1Resume();

            return await _exchange.SendRequestAsync(sigma1, OpCodes.CaseSigma2Resume, OpCodes.CaseSigma2, OpCodes.StatusResponse);
        }

        EncryptionKeys CreateResumptionKeys()
        {
            // The salt is the 32-byte initiator random followed by the resumption ID, e.g. 48
            // bytes for a 16-byte ID; Sigma1 builds its MIC salt the same way.
            byte[] sigma1Response = _sigma1.InitiatorRandom.Concat(_resumptionId).ToArray();

            // The label ties these keys to resumption, so the same secret gives different keys
            // under another label.
            EncryptionKeys keys = Crypto.CreateSessionKeys(_sharedSecret, sigma1Response, "SessionResumptionKeys");

            return keys;
        }
    }

    /// <summary>
    /// Prefixes every message, e.g. "timeout" becomes "CASE session establishment failed: timeout".
    /// </summary>
    public class CaseEstablishmentException : Exception
    {
        public CaseEstablishmentException(string message) : base($"CASE session establishment failed: {message}") { }
    }
}
