/*
 * AES-128-CCM with a 16-byte MIC. For a message, the additional data is the packet header exactly
 * as PacketHeader writes it, and the nonce is its security flags byte, the message counter
 * (little-endian) and the source node id as the header carries it (zero without the S flag).
 */
using System;
using System.Linq;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;

namespace Zenvatix.Matter.Core.Utilities.Cryptography
{
    public static class Encryption
    {
        /// <summary>
        /// flags is the message flags byte of the header, e.g. 0x05 = S | DSIZ8. Returns ciphertext and MIC.
        /// </summary>
        public static byte[] EncryptPayload(byte[] payload, byte[] key, uint messageCounter, ushort sessionId,
            ulong destNodeId, ulong sourceNodeId, byte flags)
        {
            byte[] header = new PacketHeader((MessageFlags)flags, sessionId, messageCounter, destNodeId, sourceNodeId).ToBytes();
            return EncryptMessage(payload, key, header);
        }

        /// <summary>
        /// For the S | DSIZ8 headers of the message classes. P is cleared: the header on the wire carries no privacy flag.
        /// </summary>
        public static byte[] EncryptPayload(byte[] payload, byte[] key, uint messageCounter, ushort sessionId,
            ulong destNodeId, ulong sourceNodeId, SecurityFlags flags)
        {
            byte[] header = new PacketHeader(MessageFlags.S | MessageFlags.DSIZ8, sessionId, messageCounter, destNodeId, sourceNodeId).ToBytes();
            header[3] = (byte)(flags & ~SecurityFlags.P);
            return EncryptMessage(payload, key, header);
        }

        public static byte[] EncryptData(byte[] key, byte[] plainText, byte[] nonce, byte[] associatedData)
        {
            CcmBlockCipher ccm = new CcmBlockCipher(new AesEngine());
            ccm.Init(true, new AeadParameters(new KeyParameter(key), 128, nonce, associatedData));
            byte[] output = new byte[ccm.GetOutputSize(plainText.Length)];
            int length = ccm.ProcessBytes(plainText, 0, plainText.Length, output, 0);
            ccm.DoFinal(output, length);
            return output;
        }

        private static byte[] EncryptMessage(byte[] payload, byte[] key, byte[] header)
        {
            byte[] sourceNodeId = ((MessageFlags)header[0]).HasFlag(MessageFlags.S) ? header.Skip(8).Take(8).ToArray() : new byte[8];
            byte[] nonce = [header[3], .. header.Skip(4).Take(4), .. sourceNodeId];
            return EncryptData(key, payload, nonce, header);
        }
    }
}
