/*
 * Reads the device's Pake2 reply: pB and cB are pulled from a decoded message frame and kept along
 * with that frame.
 */
using System;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Commissioning.Pase.Messages
{
    /// <summary>
    /// PASE PAKE2 message - the device's side of the handshake, replying to our Pake1.
    /// 
    /// Field contract:
    ///   PB = context tag 1 = octet string of pB
    ///   CB = context tag 2 = octet string
    /// </summary>
    public class Pake2
    {
        private const string PB_TAG = "0-1";
        private const string CB_TAG = "0-2";
        
        public byte[] PB { get; private set; }
        public byte[] CB { get; private set; }
        public MessageFrame Frame { get; private set; }

        /// <summary>
        /// Leaves both values empty and Frame null.
        /// </summary>
        public Pake2()
        {
            PB = Array.Empty<byte>();
            CB = Array.Empty<byte>();
        }

        /// <summary>
        /// The frame must already be decoded; PaseManager calls DecodePayload before constructing
        /// this.
        /// </summary>
        public Pake2(MessageFrame frame)
        {
            Frame = frame;
            GetValues();
        }

        private void GetValues()
        {
            var payloadData = Frame.Payload.PayloadStructure;

            // Fetched by context tag 1 for pB and 2 for cB; PaseManager puts PB into the
            // transcript and compares CB with the expected value.
            PB = TlvConverter.ConvertToByteArray(payloadData.GetTlvElement(1));
            CB = TlvConverter.ConvertToByteArray(payloadData.GetTlvElement(2));
        }
    }
}
