/*
 * Gives each commissioning phase one shared way to run an Invoke command over the session set up
 * earlier. InvokeAsync opens a new exchange, builds and sends the request, and waits for the
 * reply. It then acknowledges the reply's message counter before decoding the reply with the
 * responder-to-initiator key. The commissioned flag chooses between zero node ids and the
 * negotiated node ids.
 */
using System;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Commissioning.OperationalCredentials;
using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Connection.Protocol;
using Zenvatix.Matter.Core.Pase.Connection.Transport;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Commissioning
{
    /// <summary>
    /// Common base for commissioners. Each has its own per-phase
    /// implementation but they all run the same send-then-ack
    /// pattern for every Invoke transaction. Captures sessionResult,
    /// exchangeManager and connection at construction time so subclasses
    /// stay focused on their phase logic.
    /// </summary>
    public abstract class ACommissioningManager
    {
        protected readonly AResult _sessionResult;
        protected readonly ExchangeManager _exchangeManager;
        protected readonly IConnection _connection;
        /// <summary>
        /// Copied from the session result once, at construction.
        /// </summary>
        protected readonly ushort _sessionId;

        protected ACommissioningManager(AResult sessionResult, ExchangeManager exchangeManager, IConnection connection)
        {
            if (sessionResult == null) throw new ArgumentNullException(nameof(sessionResult));
            if (exchangeManager == null) throw new ArgumentNullException(nameof(exchangeManager));
            if (connection == null) throw new ArgumentNullException(nameof(connection));

            _sessionResult = sessionResult;
            _exchangeManager = exchangeManager;
            _connection = connection;
            _sessionId = sessionResult.SessionId;
        }

        /// <summary>
        /// Sends an Invoke request on a fresh exchange, awaits the response,
        /// sends the ack, and returns the decoded TLV container.
        ///
        /// When not commissioned, zero source/destination node ids are used.
        /// Once the commissioned flag is set the node ids and the ack session
        /// id switch to the negotiated session, and the exchange R flag is set.
        /// </summary>
        protected async Task<ATlvContainer> InvokeAsync(
            Cluster cluster,
            byte command,
            TlvStructure fields,
            string label,
            ushort endpoint = 0,
            bool commissioned = false)
        {
            // Each call uses its own exchange, so concurrent or later invokes do not share
            // exchange state.
            var exchange = _exchangeManager.CreateExchange(_connection);

            // The controller's own node id is used only after commissioning; before that, both
            // ends are addressed as node 0.
            var sourceNodeId = commissioned ? CoreNodeCertificate.CoreNodeId : 0UL;
            var destinationNodeId = commissioned ? _sessionResult.DestinationNodeId : 0UL;

            var exchangeFlags = commissioned ? ExchangeFlags.R : ExchangeFlags.None;
            var request = MessageBuilder.BuildInvokeRequest(
                _sessionResult,
                exchange,
                cluster,
                command,
                fields,
                sourceNodeId,
                destinationNodeId,
                exchangeFlags,
                endpoint);

            var response = await exchange.SendRequestAsync(request);
            // A missing reply fails the whole transaction, and the label names which command got
            // no response.
            if (response == null) throw new Exception($"No response to {label}");

            // The first four bytes of the reply's counter are read in platform byte order; the ack
            // echoes this value back.
            var responseCounter = BitConverter.ToUInt32(response.MessageCounter, 0);
            // Both branches hold the same id unless the result's SessionId changes after this
            // manager was built.
            var ackSessionId = commissioned ? _sessionResult.SessionId : _sessionId;

            var ack = MessageBuilder.BuildAck(
                exchange,
                ackSessionId,
                responseCounter,
                sourceNodeId,
                destinationNodeId,
                _sessionResult.EncryptionKeys.I2rKey);
            // The ack is sent before the reply is decoded, so the device gets it even if decoding
            // later throws.
            await exchange.SendRequestAsync(ack, OpCodes.AckNoData);

            // Decrypt the response with the R2I key
            var requestResponse = new InvokeRequestResponse(
                response,
                _sessionResult.EncryptionKeys.R2iKey,
                hasTlvData: true,
                commissioned: commissioned,
                destinationNodeId: destinationNodeId);
            return requestResponse.GetStructResponse();
        }
    }
}
