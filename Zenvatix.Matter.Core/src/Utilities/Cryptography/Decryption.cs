/*
 * Decrypts a received secured message (AES-128-CCM, 16-byte MIC). The additional data is the
 * frame's header as received; the nonce node id is the sender's: 0 on a PASE session, the
 * device's node id (nodeIdBytes, little-endian) once commissioned.
 */
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;

namespace Zenvatix.Matter.Core.Utilities.Cryptography
{
    public static class Decryption
    {
        /// <summary>
        /// Decrypts the frame's full payload, so a frame can be decrypted more than once.
        /// Returns payload header and application payload; throws when the MIC does not match.
        /// </summary>
        public static byte[] DecryptPayload(MessageFrame frame, byte[] key, bool commissioned, byte[] nodeIdBytes)
        {
            byte[] header = [(byte)frame.MessageFlag, .. frame.SessionId, (byte)frame.SecurityFlag, .. frame.MessageCounter,
                .. frame.SourceNodeId ?? [], .. frame.DestinationNodeId ?? []];
            byte[] nonce = [(byte)frame.SecurityFlag, .. frame.MessageCounter, .. commissioned ? nodeIdBytes : new byte[8]];
            return DecryptData(key, frame.Payload.FullPayloadBytes, nonce, header);
        }

        /// <summary>
        /// The counterpart of Encryption.EncryptData: cipher text and MIC in, plain text out; throws when the MIC does not match.
        /// </summary>
        public static byte[] DecryptData(byte[] key, byte[] cipherText, byte[] nonce, byte[] associatedData)
        {
            CcmBlockCipher ccm = new CcmBlockCipher(new AesEngine());
            ccm.Init(false, new AeadParameters(new KeyParameter(key), 128, nonce, associatedData));
            byte[] output = new byte[ccm.GetOutputSize(cipherText.Length)];
            int length = ccm.ProcessBytes(cipherText, 0, cipherText.Length, output, 0);
            ccm.DoFinal(output, length);
            return output;
        }
    }
}
