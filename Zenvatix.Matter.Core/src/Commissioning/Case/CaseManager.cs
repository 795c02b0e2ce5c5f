/*
 * Runs the initiator side of a CASE handshake with a device node. It sends Sigma1, turns the
 * Sigma2 reply into a Sigma2 object, answers with Sigma3, checks the status report, acknowledges
 * it and derives session keys from the three messages. CaseHandshake starts on a new exchange,
 * while ContinueAfterSigma2 resumes with an exchange and Sigma1 the caller already holds, and both
 * meet in CompleteAfterSigma2. The exchange, node id and sigma messages live in instance fields,
 * so one instance runs one handshake at a time and each step reads what the previous step stored.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Commissioning.Identity;
using Zenvatix.Matter.Core.Commissioning.OperationalCredentials;
using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Pase.Connection.Transport;
using Zenvatix.Matter.Core.Commissioning.Case.Status;
using Zenvatix.Matter.Core.Commissioning.Case.Messages;
using Zenvatix.Matter.Core.Connection.Protocol;
using Zenvatix.Matter.Core.Cryptography;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Cryptography;
using Zenvatix.Matter.Core.Utilities.MessageFrames;

namespace Zenvatix.Matter.Core.Commissioning.Case
{
    internal class CaseManager
    {
        private Exchange _exchange = null!;
        /// <summary>
        /// This fixed source node id goes into every packet header and the final ack, and no method
        /// changes it.
        /// </summary>
        private ulong _sourceNodeId = 0xCEB0A6612E730687;
        private ushort _exchangeId;
        private Sigma1? _sigma1;
        private ulong _nodeId;
        /// <summary>
        /// Exclusive upper bound for the random initiator session id.
        /// </summary>
        private const int MAX_VALUE = 65500;

        /// <summary>
        /// Takes the node id from the operational certificate and delegates to the node-id
        /// overload.
        /// </summary>
        internal Task<CaseResult> CaseHandshake(NodeOperationalCertificate certificate, ExchangeManager exchangeManager,
            IConnection connection)
        {
            return CaseHandshake(certificate.NodeId, exchangeManager, connection);
        }

        internal async Task<CaseResult> CaseHandshake(ulong nodeId, ExchangeManager exchangeManager,
            IConnection connection)
        {
            // A CASE handshake runs Sigma1 -> Sigma2 -> Sigma3 
            // CASE (Certificate Authenticated Session Establishment), a protocol used to establish secure session with a node  
            //
            // Sigma1 (initiator > receiver):
            //    * Message contents:
            //     * initiator ephemeral public key
            //     * initiator random data #32 bytes
            //     * initiator session id
            //     * resumption id #16 bytes (none provided)
            //     * initiate destination id: ID address destination (optional - none provided)
            //
            //
            //Sigma2( receiver > initiator): 
            //     * Message contents:
            //     * receiver ephemeral public key
            //     * receiver random data #32 bytes
            //     * session id
            //     * encrypted data 
            //       * operational certificate with the device
            //       * signed data
            //       * application-specific data
            //     * new resumption id #16 bytes
            //
            //Sigma3( initator > receiver):
            //     * Message contents:
            //       * encrypted data
            //          * operational certificate with the device
            //          * signed data
            //          * application-specific data
            //
            //On Successful handshake, the Session Establishment Message Status Report is sent from receiver to initiator
            //General status code: SUCCESS
            //Protocol as secure channel (id 0x0000)
            //Protocol code: SESSION_ESTABLISHMENT_SUCCESS

            _nodeId = nodeId;

            _exchange = exchangeManager.CreateExchange(connection);
            // The exchange id is cached because both the Sigma1 and Sigma3 payload headers carry
            // it.
            _exchangeId = _exchange.ExchangeId;

            var sigma1Response = await SendSigma1();

            if (_sigma1 == null)
            {
                throw new ArgumentNullException(nameof(_sigma1));
            }

            // A null response means no Sigma2 came back on the exchange, so the handshake ends
            // before any Sigma3 is built.
            if (sigma1Response == null)
            {
                throw new CaseEstablishmentException("No Sigma2 received; the responder did not answer Sigma1");
            }

            return await CompleteAfterSigma2(sigma1Response);
        }

        /// <summary>
        /// Runs the initiator side from Sigma2 onwards on an exchange whose Sigma1
        /// exchange produced a Sigma2, starting Sigma3 on that same exchange.
        /// </summary>
        /// <param name="exchange">The exchange that carried Sigma1 and Sigma2.</param>
        /// <param name="sigma1">The Sigma1 message that was sent.</param>
        /// <param name="sigma2Response">The Sigma2 message frame received in response.</param>
        /// <param name="nodeId">The node id of the remote device.</param>
        internal Task<CaseResult> ContinueAfterSigma2(Exchange exchange, Sigma1 sigma1,
            MessageFrame sigma2Response, ulong nodeId)
        {
            _nodeId = nodeId;
            _exchange = exchange;
            _exchangeId = exchange.ExchangeId;
            // Sigma1 must be the one actually sent, because Sigma2 is parsed against it and the
            // key derivation hashes its TLV bytes.
            _sigma1 = sigma1;
            return CompleteAfterSigma2(sigma2Response);
        }

        private async Task<CaseResult> CompleteAfterSigma2(MessageFrame sigma1Response)
        {
            // The parameter holds the Sigma2 frame. Its message counter is passed on so that
            // Sigma3 can acknowledge it.
            _sigma2 = new Sigma2(sigma1Response, _sigma1!);
            var sigma3Response = await SendSigma3(sigma1Response.MessageCounter);

            if (sigma3Response == null)
            {
                throw new CaseEstablishmentException("No status report received; the responder did not answer Sigma3");
            }

            // The status check must pass before the ack is sent or any keys exist.
            ThrowOnSessionEstablishmentFailure(sigma3Response);

            ushort sessionId = 0;
            // Acknowledges the status report's counter with session id 0 and no key, the same
            // unencrypted session the handshake has used throughout.
            var ack = MessageBuilder.BuildAck(_exchange, sessionId, BitConverter.ToUInt32(sigma3Response.MessageCounter, 0),
                _sourceNodeId, 0, null);

            if (_exchange == null)
            {
                throw new ArgumentNullException(nameof(_exchange));
            }

            await _exchange.SendRequestAsync(ack, [OpCodes.AckNoData]);

            // Keys are derived only after the success report and ack, and the derivation needs all
            // three sigma fields set.
            var keys = CreateSessionKeys();

            if (_sigma2 == null)
            {
                throw new ArgumentNullException(nameof(_sigma2));
            }

            // The mDNS identifier is built from Sigma1's fabric identifier plus the node id.
            string nodeIdMdnsIdentifier = OperationalIdentity.NodeMdnsIdentifier(_sigma1!.FabricIdentifier, _nodeId);
            CaseResult caseResult = new(_sigma2.SharedSecret, _sigma2.ResumptionId, nodeIdMdnsIdentifier,
                _sigma2.ResponderSessionId, keys, _nodeId);

            return caseResult;
        }

        /// <summary>
        /// Ends the handshake on a secure channel failure status report.
        /// </summary>
        private static void ThrowOnSessionEstablishmentFailure(MessageFrame sigma3Response)
        {
            var statusReport = sigma3Response.Payload.StatusReport;
            if (statusReport == null)
            {
                throw new CaseEstablishmentException(
                    $"Expected a status report after Sigma3, got opcode 0x{sigma3Response.Payload.ProtocolOpcode:X2}");
            }

            // Success needs both a general code of Success and SessionEstablishmentSuccess. A
            // general Success paired with any other protocol code still throws, with both codes in
            // hex, so code 0 prints as 0x0000.
            var secureChannelStatus = (SecureChannelStatus)statusReport.ProtocolCode;
            if (statusReport.GeneralCodeEnum == GeneralCode.Success &&
                secureChannelStatus == SecureChannelStatus.SessionEstablishmentSuccess)
            {
                return;
            }

            throw new CaseEstablishmentException(
                $"Sigma3 rejected: {statusReport.GeneralCodeEnum} / {secureChannelStatus} " +
                $"(protocol 0x{statusReport.ProtocolId:X4}, code 0x{statusReport.ProtocolCode:X4})");
        }

        private async Task<MessageFrame> SendSigma1()
        {
            // _sigma1 is assigned through the out parameter before anything is sent, so later
            // steps can read it.
            var sigma1Request = CreateSigma1(out _sigma1);

            if (_exchange == null)
            {
                throw new ArgumentNullException(nameof(_exchange));
            }

            var response = await _exchange.SendRequestAsync(sigma1Request, [OpCodes.CaseSigma2]);
            return response;
        }

        private ushort GenerateRandomUshort()
        {
            var rand = new Random();
            // A value from 1 to 65499; session id 0 is the unsecured session.
            return (ushort)rand.Next(1, MAX_VALUE);
        }

        private byte[] CreateSigma1(out Sigma1 sigma1)
        {
            sigma1 = new Sigma1(_nodeId, GenerateRandomUshort(), null, null);

            ExchangeFlags exchangeFlags = ExchangeFlags.I; //first exchange initiatior flag
            PayloadHeader payloadHeader =
                new PayloadHeader(exchangeFlags, OpCodes.CaseSigma1, _exchangeId, 0, 0, null);

            var protocolMessageHeader = payloadHeader.ToBytes();

            // The counter comes from the exchange, so every message on it gets the next value.
            var messageCounter = _exchange.GetNextMessageCounter();

            // The S flag puts the source node id in the header, and the session id is 0.
            PacketHeader
                packetHeader = new PacketHeader(MessageFlags.S, 0, messageCounter, 0, _sourceNodeId, null, null);

            var packetHeaderBytes = packetHeader.ToBytes();

            // The frame is the packet header, then the payload header, then the Sigma1 TLV. Only
            // the TLV enters the transcript hash later.
            var fullMessage = packetHeaderBytes
                .Concat(protocolMessageHeader)
                .Concat(sigma1.TlvBytes)
                .ToArray();

            return fullMessage;
        }


        private async Task<MessageFrame> SendSigma3(byte[] messageCounter)
        {
            var sigma3Request = CreateSigma3(messageCounter, out _sigma3);

            if (_exchange == null)
            {
                throw new ArgumentNullException(nameof(_exchange));
            }

            var response = await _exchange.SendRequestAsync(sigma3Request, [OpCodes.StatusResponse]);
            return response;
        }

        private Sigma3? _sigma3;
        private Sigma2? _sigma2;



        private byte[] CreateSigma3(byte[] ackedMessageCounter, out Sigma3 sigma3)
        {
            sigma3 = new Sigma3(_sigma1!, _sigma2!);

            // The A flag plus the acked counter piggyback the Sigma2 acknowledgement, so no
            // separate ack is sent for Sigma2.
            var exchangeFlags = ExchangeFlags.I | ExchangeFlags.A;
            // Reads the first four counter bytes as a UInt32. For example, bytes 05 00 00 00 give
            // 5 on a little-endian machine.
            var ackedMessageCounterUint = BitConverter.ToUInt32(ackedMessageCounter, 0);

            PayloadHeader payloadHeader =
                new PayloadHeader(exchangeFlags, OpCodes.CaseSigma3, _exchangeId, 0, ackedMessageCounterUint, null);
            
            var protocolMessageHeader = payloadHeader.ToBytes();

            var messageCounter = _exchange.GetNextMessageCounter();

            PacketHeader
                packetHeader = new PacketHeader(MessageFlags.S, 0, messageCounter, 0, _sourceNodeId, null, null);
                
            var packetHeaderBytes = packetHeader.ToBytes();

            var fullMessage = packetHeaderBytes
                .Concat(protocolMessageHeader)
                .Concat(sigma3.GetTlvBytes())
                .ToArray();

            return fullMessage;
        }

        private EncryptionKeys CreateSessionKeys()
        {
            if (_sigma1 == null)
            {
                throw new Exception("_sigma1 is null");
            }

            if (_sigma2 == null)
            {
                throw new Exception("_sigma2 is null");
            }

            if (_sigma3 == null)
            {
                throw new Exception("_sigma3 is null");
            }

            var h1 = new byte[32];
            using (SHA256 sha256 = SHA256.Create())
            {
                // The transcript hash covers the Sigma1 TLV, Sigma2's Msg2 and the Sigma3 TLV, in
                // that order, and changing any byte or the order gives different keys.
                h1 = sha256.ComputeHash(_sigma1.TlvBytes.Concat(_sigma2.Msg2).Concat(_sigma3.GetTlvBytes()).ToArray());
            }

            // The salt is the operational IPK followed by the 32-byte hash, so a 16-byte IPK gives
            // a 48-byte salt.
            byte[] saltBytes = _sigma1.OperationalIpk.Concat(h1).ToArray();
            // The shared secret held by Sigma2, the salt and the "SessionKeys" label are passed to
            // Crypto.CreateSessionKeys.
            var keys = Crypto.CreateSessionKeys(_sigma2.SharedSecret, saltBytes, "SessionKeys");

            return keys;
        }
    }
}
