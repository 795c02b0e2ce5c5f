/*
 * Checks encryption and decryption against fixed vectors. A plaintext built from a payload header
 * and a known application payload must seal to exactly the expected hex, and one received frame
 * must open to exactly the expected payload bytes. Because the expected values are fixed, any
 * change to the header bytes, nonce layout or additional data used by the cipher code changes the
 * output and fails a test.
 */
using System;
using System.Linq;
using Xunit;
using Zenvatix.Matter.Core.Connection.Protocol;
using Zenvatix.Matter.Core.Utilities.Cryptography;
using Zenvatix.Matter.Core.Utilities.MessageFrames;

namespace Zenvatix.Tests.Core
{
    /// <summary>
    /// A secured message of a PASE session (node id 0 in the nonce), as a Matter peer encrypts it.
    /// </summary>
    public class MessageCryptoTests
    {
        private const string APP_PAYLOAD = "1536011535012600799ac60c37012402002403312404031824021418181535012600b771f32f3701240200240328240404182502018018181535012600b771f32f3701240200240328240402182502f1ff18181535012600ddad82d637012402002403302404031824020218181535012600ddad82d637012402002403302404021824020018181535012600ddad82d6370124020024033024040118350224003c1818181535012600ddad82d637012402002403302404001824020018181535012600799ac60c37012402002403312504fcff18240201181818290424ff0118";
        private const string CIPHER_TEXT = "1f9c4e278a2e2a755ebb4fcb9478211efb09aa9518fcafb56d74f135544636037c16fb6b62347794da0c5bde142e1a8b1cc96575e9e55471c08b58f7640b7d7f4173c8ff967c39e9961f30a29cb1f64f68df4b5bc1e742587f778eeb9ec586c162ff384558596792a2c1e43c150cd0e9ec1484c50950f17cd6c084d07caed94ce45c20004210cbde48da44ebcf7d931657f03e07e3ea29ae41868b804bf39e628323cd025507773f07268301aa1e77a82927fce041241839cee4114f6307b6befe3befde87a2d3f13eeef96b27b36e788d907b44bef2d195aa802692f4f12acc015aede3cd29da272d1e4b7f3f59683d25bf08f0e29fba2a8a9b";

        [Fact]
        public void EncryptPayloadUsesTheHeaderAsAdditionalDataAndTheCounterInTheNonce()
        {
            // The header's bytes go in front of the application payload, so the sealed output
            // depends on both.
            byte[] plain = new PayloadHeader(ExchangeFlags.A | ExchangeFlags.R, OpCodes.ReportDataMessage, 0x048d, 1, 0x00531422).ToBytes()
                .Concat(Convert.FromHexString(APP_PAYLOAD)).ToArray();
            byte[] sealedPayload = Encryption.EncryptPayload(plain, Convert.FromHexString("66951379d0a6d151cf5472cccf13f360"), 12519906, 0x8d4b, 0, 0, (byte)0);
            // Convert.ToHexString gives upper case, hence the lower-casing before the comparison
            // with the constant.
            Assert.Equal(CIPHER_TEXT, Convert.ToHexString(sealedPayload).ToLowerInvariant());
        }

        [Fact]
        public void DecryptPayloadRebuildsTheReceivedHeader()
        {
            // The frame is parsed from the raw received bytes, header included, before anything is
            // decrypted.
            MessageFrame frame = new MessageFrame(Convert.FromHexString("001d350022145300ec2b931025dada82ed67521c966d2454d131a271023be699e4e2796650f568e590fd9b65f456c720a60a0da127eaa53974c5d41d3d933ed7b58a9ce5b5cb96ad94a7762611c48774cf75458327e74c34668a45dc9943546f8a6aa1dcd40bd4b8014befb49954a097a60cbdff333ee3f2fd1f49"));
            // BitConverter.GetBytes(0UL) gives eight zero bytes. DecodePayload then parses the
            // decrypted bytes back into frame.Payload, and the test compares its PayloadBytes.
            frame.Payload.DecodePayload(Decryption.DecryptPayload(frame, Convert.FromHexString("bacb178b2588443d5d5b1e4559e7accc"), false, BitConverter.GetBytes(0UL)));
            Assert.Equal("153600172403312504fcff18172402002403302404001817240200240330240401181724020024033024040218172402002403302404031817240200240328240402181724020024032824040418172403312404031818290324ff0118",
                Convert.ToHexString(frame.Payload.PayloadBytes).ToLowerInvariant());
        }
    }
}
