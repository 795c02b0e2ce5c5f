/*
 * Decrypts a write response with the r2i key and the node id bytes, then decodes it into the
 * frame's own payload. The per-attribute statuses are read from the first element of the payload
 * structure.
 */
using System;
using System.Collections.Generic;
using Zenvatix.Matter.Core.Utilities.Cryptography;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Utilities.MessageFrames
{
    /// <summary>
    /// Write Response Message.
    /// Reads the AttributeStatuses array through the same AttributeReport reader the
    /// read/subscribe status reports use.
    /// </summary>
    public class WriteResponseMessage
    {
        public WriteResponseMessage(MessageFrame response, byte[] r2iKey, ulong nodeId)
        {
            byte[] decryptedBytes = Decryption.DecryptPayload(response, r2iKey, true, BitConverter.GetBytes(nodeId));
            response.Payload.DecodePayload(decryptedBytes);
            // If the payload structure is null or element 0 is not a container, null is passed on
            // to ReadStatuses.
            Statuses = AttributeReport.ReadStatuses(response.Payload.PayloadStructure?.GetTlvElement(0) as ATlvContainer);
        }

        public List<AttributeReport> Statuses { get; private set; }
    }
}
