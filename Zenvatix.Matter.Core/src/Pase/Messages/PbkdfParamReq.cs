/*
 * Describes the first PASE message, in which the initiator sends its 32-byte random value, its
 * session id, a passcode id and a PBKDF flag, encoded as a TLV structure. Both constructors set
 * the properties, and the full constructor checks them at once through Validate. GetTlvBytes
 * always encodes from the current property values, so the properties can change between
 * construction and serialisation. Equality and hashing use the same four fields, so two requests
 * that encode the same way compare equal.
 */
using System;
using System.Linq;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Pase.Messages
{
    /// <summary>
    /// Represents the PBKDF Param Request message (PBKDFParamReq) used in PASE
    /// </summary>
    public class PbkdfParamReq
    {
        /// <summary>
        /// Seed and multiplier for the running hash in GetHashCode.
        /// </summary>
        private const int HASH_PRIME_1 = 17;
        private const int HASH_PRIME_2 = 23;

        // Field offsets for PBKDF Param Request
        private const int INITIATOR_RANDOM_OFFSET = 0; // 32 bytes (octet string)
        private const int SESSION_ID_OFFSET = 32;      // Unsigned int (01)
        private const int PASSCODE_ID_OFFSET = 34;     // Unsigned int (00)
        private const int PBKDF_FLAG_OFFSET = 36;      // Boolean (01)

        /// <summary>
        /// Gets or sets the Initiator's session ID
        /// </summary>
        public ushort InitiatorSessionId { get; set; }

        /// <summary>
        /// Gets or sets the passcode ID
        /// Set to 0 for default passcode
        /// </summary>
        public ushort PasscodeId { get; set; }

        /// <summary>
        /// Gets or sets whether the initiator is requesting PBKDF parameters
        /// Typically set to true for initial request
        /// </summary>
        public bool HasPBKDFParameters { get; set; }

        /// <summary>
        /// Gets or sets the initiator's random value (32 bytes)
        /// </summary>
        public byte[] InitiatorRandom { get; set; }

        public byte[] Padding { get; set; }

        public PbkdfParamReq()
        {
            // An empty array keeps ToString, Equals and GetHashCode free of nulls on an instance
            // built this way, but Validate rejects it until a 32-byte value is assigned.
            InitiatorRandom = Array.Empty<byte>();
        }

        /// <summary>
        /// Creates a new PBKDF Param Request with TLV-encoded message
        /// </summary>
        /// <param name="initiatorRandom">The 32-byte initiator random value</param>
        /// <param name="initiatorSessionId">The initiator's session ID</param>
        /// <param name="passcodeId">The passcode ID</param>
        /// <param name="hasPBKDFParameters">Whether PBKDF parameters are requested</param>
        public PbkdfParamReq(byte[] initiatorRandom, ushort initiatorSessionId, ushort passcodeId, bool hasPBKDFParameters)
        {
            // A null random value throws here, before any other property is set.
            InitiatorRandom = initiatorRandom ?? throw new ArgumentNullException(nameof(initiatorRandom));
            // The stored session id is the caller's value as given, so 0x0001 is stored and
            // encoded as 0x0001.
            InitiatorSessionId = initiatorSessionId;
            PasscodeId = passcodeId;
            HasPBKDFParameters = hasPBKDFParameters;

            // The check runs on the stored id, so a zero id is rejected.
            Validate();
        }

        /// <summary>
        /// Validates the message contents
        /// </summary>
        public void Validate()
        {
            if (InitiatorRandom == null || InitiatorRandom.Length != 32)
                throw new ArgumentException("InitiatorRandom must be exactly 32 bytes", nameof(InitiatorRandom));

            if (InitiatorSessionId == 0)
                throw new ArgumentException("InitiatorSessionId cannot be 0", nameof(InitiatorSessionId));
        }

        /// <summary>
        /// Gets the complete message as TLV-encoded bytes
        /// </summary>
        /// <returns>TLV-encoded byte array</returns>
        public byte[] GetTlvBytes()
        {
            // Create TLV structure for PBKDF Param Request
            var tlvStructure = new TlvStructure
            {
                Children =
                {
                    new TlvOctetString(InitiatorRandom, new TlvTag(TagControl.ContextSpecific, 1)),
                    new TlvUnsignedInteger(InitiatorSessionId, new TlvTag(TagControl.ContextSpecific, 2)),
                    new TlvUnsignedInteger(PasscodeId, new TlvTag(TagControl.ContextSpecific, 3)),
                    new TlvBoolean(HasPBKDFParameters, new TlvTag(TagControl.ContextSpecific, 4))
                }
            };

            // The four fields are written under context tags 1 to 4 in this order, inside an
            // anonymous structure.
            return TlvSerialiser.Serialise(tlvStructure);
        }

        /// <summary>
        /// Gets a string representation of the message for debugging
        /// </summary>
        public override string ToString()
        {
            return $"PbkdfParamReq(Random: {InitiatorRandom.Length} bytes, SessionId: {InitiatorSessionId}, PasscodeId: {PasscodeId}, " +
                   $"HasPBKDF: {HasPBKDFParameters})";
        }

        /// <summary>
        /// Equality comparison
        /// </summary>
        public override bool Equals(object obj)
        {
            // Only the four encoded fields are compared, so Padding does not affect equality.
            if (obj is PbkdfParamReq other)
            {
                return InitiatorSessionId == other.InitiatorSessionId &&
                       PasscodeId == other.PasscodeId &&
                       HasPBKDFParameters == other.HasPBKDFParameters &&
                       InitiatorRandom.SequenceEqual(other.InitiatorRandom);
            }
            return false;
        }

        /// <summary>
        /// Gets hash code for the message
        /// </summary>
        public override int GetHashCode()
        {
            int hash = HASH_PRIME_1;
            hash = hash * HASH_PRIME_2 + InitiatorSessionId.GetHashCode();
            hash = hash * HASH_PRIME_2 + PasscodeId.GetHashCode();
            hash = hash * HASH_PRIME_2 + HasPBKDFParameters.GetHashCode();
            // Each random byte is folded in by position, so the same bytes in a different order
            // give a different hash.
            foreach (var b in InitiatorRandom)
                hash = hash * HASH_PRIME_2 + b;
            return hash;
        }
    }
}
