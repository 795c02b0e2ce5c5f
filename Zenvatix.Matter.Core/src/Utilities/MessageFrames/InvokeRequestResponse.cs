/*
 * Decrypts an invoke response with the r2i key and decodes it into the frame's own payload. The
 * first InvokeResponseIB holds either a command (its CommandFields) or a CommandStatusIB (status
 * and optional cluster status). Another payload, e.g. a StatusResponse, leaves both empty.
 */
using System;
using System.Linq;
using Zenvatix.Matter.Core.Utilities.Cryptography;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Utilities.MessageFrames
{
    /// <summary>
    /// Invoke Response Message.
    /// </summary>
    public class InvokeRequestResponse
    {
        private readonly ATlvContainer? _commandFields;
        /// <summary>
        /// StatusIB of a CommandStatusIB: Status (tag 0), ClusterStatus (tag 1).
        /// </summary>
        private readonly ATlvContainer? _status;

        public InvokeRequestResponse(MessageFrame response, byte[] r2iKey, bool hasTlvData = true, bool commissioned = false,
            ulong destinationNodeId = 0)
        {
            byte[] decryptedBytes = Decryption.DecryptPayload(response, r2iKey, commissioned, BitConverter.GetBytes(destinationNodeId));
            response.Payload.DecodePayload(decryptedBytes);
            if (!hasTlvData || response.Payload.PayloadStructure?.GetTlvElement(1) is not ATlvContainer invokeResponses ||
                invokeResponses.Children.FirstOrDefault() is not ATlvContainer invokeResponse)
            {
                return;
            }
            _commandFields = (invokeResponse.GetTlvElement(0) as ATlvContainer)?.GetTlvElement(1) as ATlvContainer;
            _status = (invokeResponse.GetTlvElement(1) as ATlvContainer)?.GetTlvElement(1) as ATlvContainer;
        }

        /// <summary>
        /// The first command field, or else the status.
        /// </summary>
        public ATlvElement GetResponseValue()
        {
            return _commandFields?.Children.FirstOrDefault() ?? _status?.GetTlvElement(0);
        }

        public ATlvContainer GetStructResponse()
        {
            return _commandFields;
        }

        public bool TryGetCommandFields(out ATlvContainer commandFields)
        {
            commandFields = _commandFields;
            return commandFields != null;
        }

        public bool TryGetClusterStatus(out byte clusterStatus)
        {
            ATlvElement element = _status?.GetTlvElement(1);
            clusterStatus = element is TlvUnsignedInteger value ? (byte)value.Value : (byte)0;
            return element != null;
        }
    }
}
