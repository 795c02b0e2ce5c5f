/*
 * Holds what a CASE handshake or resumption produced. The base class takes the responder session
 * ID, keys and node ID, and this class adds the shared secret and resumption ID that a later
 * resumption needs, plus the node ID as a hex string.
 */
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Cryptography;

namespace Zenvatix.Matter.Core.Commissioning.Case.Status
{
    public class CaseResult : AResult
    {
        public byte[] SharedSecret { get; private set; }
        public byte[] ResumptionId { get; private set; }
        public string NodeMdnsIdentifier { get; private set; }

        public CaseResult(byte[] sharedSecret, byte[] resumptionId, string nodeMdnsIdentifier, ushort responderSessionId, EncryptionKeys keys, ulong nodeId) : base(responderSessionId, keys, nodeId)
        {
            SharedSecret = sharedSecret;
            ResumptionId = resumptionId;
            EncryptionKeys = keys;
            NodeMdnsIdentifier = nodeMdnsIdentifier;
        }
    }
}
