/*
 * Outcome of a successful PASE handshake: responder session ID and encryption keys, with the I2R
 * key also exposed directly.
 */
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Cryptography;

namespace Zenvatix.Matter.Core.Commissioning.Pase.Status
{
    public class PaseResult : AResult
    {
        public ushort ResponderSessionId { get; private set; }

        public byte[] I2rKey { get; private set; }

        /// <summary>
        /// The same session ID goes to both the base class and ResponderSessionId.
        /// </summary>
        public PaseResult(ushort sessionId, EncryptionKeys encryptionKeys) : base(sessionId, encryptionKeys, 0)
        {
            ResponderSessionId = sessionId;
            I2rKey = encryptionKeys.I2rKey;
        }
    }
}
