/*
 * Abstract base for results that carry the session id, the encryption keys and the destination
 * node id of the connection that produced them. The constructor sets all three, and they stay
 * writable afterwards.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Sockets;
using Newtonsoft.Json;
using System;
using Zenvatix.Matter.Core.Utilities;
using System.Diagnostics.Tracing;
using Zenvatix.Matter.Core.Utilities.Cryptography;


namespace Zenvatix.Matter.Core.Utilities
{
    public abstract class AResult
    {
        /// <summary>
        /// Session ID of this connection.
        /// </summary>
        public ushort SessionId { get; set; }

        ///<summary>
        ///Managed Subscription Encryption Keys
        ///</summary>
        public EncryptionKeys EncryptionKeys { get; set; }

        ///<summary>
        ///Destination NodeId from Session Object
        ///</summary>
        public ulong DestinationNodeId { get; set; }
        /// <summary>
        /// Derived classes must pass all three values; encryptionKeys is stored without a null
        /// check.
        /// </summary>
        public AResult(ushort sessionId, EncryptionKeys encryptionKeys, ulong destinationNodeId)
        {
            this.SessionId = sessionId;
            this.EncryptionKeys = encryptionKeys;
            this.DestinationNodeId = destinationNodeId;
        }


    }
}
