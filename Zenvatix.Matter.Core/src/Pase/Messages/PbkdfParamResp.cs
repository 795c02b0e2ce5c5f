/*
 * Reads the responder's PBKDF parameter response from a received message frame as soon as it is
 * constructed. The responder session id comes from top-level tag 3, and the iteration count and
 * salt come from a nested container under tag 4. If that container is missing, construction
 * throws.
 */
using System;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Pase.Messages
{
    public class PbkdfParamResp
    {
        // Original payload bytes for the message
        public byte[] Payload { get; set; }
        
        // 32 byte initiator random value
        public byte[] InitiatorRandom { get; set; }
        
        // 32 byte responder random value
        public byte[] ResponderRandom { get; set; }
        
        // Responders session id. Needed to route ongoing messages between initiator and responder to correct session.
        public ushort ResponderSessionId { get; set; }
        
        // The iterations count for the PBKDF (Password-Based Key Derivation Function)
        public uint Iterations { get; set; }
        
        // The salt for the PBKDF (Password-Based Key Derivation Function)
        public byte[] Salt { get; set; }
        
        // The full message frame.
        public MessageFrame Frame { get; set; }
        
        public PbkdfParamResp(MessageFrame frame)
        {
            Frame = frame;
            // Keeps the raw payload bytes next to the decoded fields taken from the same frame.
            Payload = Frame.Payload.PayloadBytes;

            GetValues();
        }

        public void GetValues()
        {
            var pbp = Frame.Payload.PayloadStructure;
            
            ResponderSessionId = TlvConverter.ConvertToUshort(pbp.GetTlvElement(3));
            
            // A missing tag 4, or one that is not a container, makes the cast yield null, which
            // leads to the throw below.
            var pp = pbp.GetTlvElement(4) as ATlvContainer;
            if (pp == null)
            {
                throw new Exception("No pbkdf Params");
            }
        
            // Inside the parameter container, tag 1 holds the iteration count and tag 2 holds the
            // salt.
            Iterations = TlvConverter.ConvertToUint(pp.GetTlvElement(1));
            Salt = TlvConverter.ConvertToByteArray(pp.GetTlvElement(2));
        }

        /// <summary>
        /// Validates the message contents
        /// </summary>
        public void Validate()
        {
            // GetValues never fills either random value, so both must be assigned before this call
            // or it throws.
            if (InitiatorRandom == null || InitiatorRandom.Length != 32)
                throw new ArgumentException($"InitiatorRandom must be exactly {32} bytes", nameof(InitiatorRandom));

            if (ResponderRandom == null || ResponderRandom.Length != 32)
                throw new ArgumentException($"ResponderRandom must be exactly {32} bytes", nameof(ResponderRandom));

            if (ResponderSessionId == 0)
                throw new ArgumentException("ResponderSessionId cannot be 0", nameof(ResponderSessionId));
        }
    }
}
