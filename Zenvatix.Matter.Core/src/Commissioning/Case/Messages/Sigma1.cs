/*
 * Builds the CASE Sigma1 message and keeps the values that later steps need. The constructor runs
 * in a fixed order. First it draws the initiator random and computes the destination identifier,
 * which also derives the operational IPK. Next, only when a resumption ID is given, it derives the
 * resume MIC from the shared secret salted with that random. Then it creates an ephemeral EC key
 * pair on the curve named by PUBLIC_KEY_DER_ID. Last it serialises the TLV, which reads all of
 * these. InitiatorRandom, Salt and FabricIdentifier stay public so callers can derive keys.
 */
using System;
using System.Security.Cryptography;
using System.Numerics;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Zenvatix.Matter.Shared;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Cryptography;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Core.Commissioning.OperationalCredentials;
using Zenvatix.Matter.Core.Commissioning.Identity;

namespace Zenvatix.Matter.Core.Commissioning.Case.Messages
{
    class Sigma1
    {
        private const string MOD = "Matter/Sigma1";

        public AsymmetricCipherKeyPair EphKeyPair { get; private set; }
        public byte[] TlvBytes { get; private set; }
        public byte[] OperationalIpk { get; private set; }
        public byte[] InitiatorResumeMIC { get; private set; }
        public byte[] Salt { get; private set; }
        public byte[] InitiatorRandom { get; private set; }
        public byte[] FabricIdentifier { get; private set; }

        readonly ulong _nodeId;
        readonly ushort _sessionId;
        byte[] _resumptionId;
        byte[] _destinationIdentifier;

        /// <summary>
        /// INITIATOR_RANDOM_LENGTH is 32 bytes; FABRIC_ID_LENGTH also sets the 16-byte output of
        /// both HKDF derivations below.
        /// </summary>
        private const int INITIATOR_RANDOM_LENGTH = 32;
        private const int FABRIC_ID_LENGTH = 16;
        private const string PUBLIC_KEY_DER_ID = "1.2.840.10045.3.1.7";

        /// <summary>
        /// resumptionId decides both whether the MIC is computed and which TLV form is written;
        /// sharedSecret is read only when resumptionId is not null.
        /// </summary>
        public Sigma1(ulong nodeId, ushort sessionId, byte[] resumptionId = null, byte[] sharedSecret = null)
        {
            _nodeId = nodeId;
            _sessionId = sessionId;

            _resumptionId = resumptionId;

            CreateDestinationIdentifier();

            if (resumptionId != null)
                GenerateInitiatorResumeMIC(sharedSecret);

            GenerateEphKey();

            GetTlvBytes(resumptionId != null);
        }

        void CreateDestinationIdentifier()
        {
            // 32 bytes from the system RNG seed a Drbg, whose 32-byte output becomes
            // InitiatorRandom. This must run first, because the destination identifier, the MIC
            // salt and the caller's key derivation all use it.
            byte[] initiatorRandom = new byte[INITIATOR_RANDOM_LENGTH];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(initiatorRandom);

            Drbg drbg = new Drbg(initiatorRandom);
            InitiatorRandom = drbg.Generate(INITIATOR_RANDOM_LENGTH);
            ECPublicKeyParameters publicKey = RootCertificate.RootCertKeyPair.Public as ECPublicKeyParameters;
            // The HMAC input is the random, then the root public key as an uncompressed point,
            // then the fabric ID bytes reversed, then the node ID in BitConverter's machine byte
            // order.
            byte[] message = InitiatorRandom.Concat(publicKey.Q.GetEncoded(false)).Concat(CoreNodeCertificate.FabricIdBytes.Reverse()).Concat(BitConverter.GetBytes(_nodeId)).ToArray();

            // Get IPK
            OperationalIpk = ComputeIpk();

            // Calculate Destination Identifier
            using (HMACSHA256 hmac = new HMACSHA256(OperationalIpk))
                _destinationIdentifier = hmac.ComputeHash(message);
        }

        byte[] ComputeIpk()
        {
            // Obtain the certificates IPK
            byte[] certIpk = CoreNodeCertificate.IPK;
            byte[] info = Encoding.ASCII.GetBytes("GroupKey v1.0");
            byte[] salt = ComputeFabricIdentifier();
            FabricIdentifier = salt;

            // To generate the 16 byte key, use HKDF with the SHA-256 message digest
            HkdfBytesGenerator hkdf = new HkdfBytesGenerator(new Sha256Digest());
            // HKDF-SHA256 uses the certificate IPK as input key material, the compressed fabric
            // identifier as salt and the group key label as info, and yields 16 bytes.
            hkdf.Init(new HkdfParameters(certIpk, salt, info));

            byte[] okm = new byte[FABRIC_ID_LENGTH];
            hkdf.GenerateBytes(okm, 0, FABRIC_ID_LENGTH);
            return okm;
        }

        byte[] ComputeFabricIdentifier()
        {
            return OperationalIdentity.CompressedFabricIdentifier();
        }

        void GenerateEphKey()
        {
            try
            {
                // Generation errors are logged and not rethrown, so the constructor goes on to
                // GetTlvBytes regardless.
                DerObjectIdentifier oid = new DerObjectIdentifier(PUBLIC_KEY_DER_ID);
                SecureRandom secureRandom = new SecureRandom();
                ECKeyGenerationParameters keyGenParams = new ECKeyGenerationParameters(oid, secureRandom);
                ECKeyPairGenerator gen = new ECKeyPairGenerator("ECDSA");
                gen.Init(keyGenParams);
                AsymmetricCipherKeyPair pair = gen.GenerateKeyPair();
                EphKeyPair = pair;
            }
            catch (Exception e) { Logger.Error(MOD, nameof(GenerateEphKey), e.Message); }
        }

        void GenerateInitiatorResumeMIC(byte[] sharedSecret)
        {
            try
            {
                byte[] info = Encoding.UTF8.GetBytes("Sigma1_Resume");
                // The salt is InitiatorRandom followed by the resumption ID, so
                // CreateDestinationIdentifier must already have run.
                Salt = InitiatorRandom.Concat(_resumptionId).ToArray();

                // Use HKDF to derive 16 bytes
                HkdfBytesGenerator hkdf = new HkdfBytesGenerator(new Sha256Digest());
                // The shared secret is the HKDF input key; the 16 bytes it yields are used only as
                // the key for the MIC.
                hkdf.Init(new HkdfParameters(sharedSecret, Salt, info));

                byte[] okm = new byte[FABRIC_ID_LENGTH];
                hkdf.GenerateBytes(okm, 0, FABRIC_ID_LENGTH);

                byte[] aad = Array.Empty<byte>();
                byte[] plainText = Array.Empty<byte>();
                byte[] nonce = Encoding.UTF8.GetBytes("NCASE_SigmaS1");

                // With empty plaintext and empty associated data, the output depends only on this
                // key and the fixed 13-character nonce, so the node can recompute it from its own
                // copy of the secret.
                InitiatorResumeMIC = Encryption.EncryptData(okm, plainText, nonce, aad);
            }
            catch (Exception e) { Logger.Error(MOD, nameof(GenerateInitiatorResumeMIC), e.Message); }
        }

        /// <summary>
        /// Context tags 1 to 4 are written in both forms, with the ephemeral public key as an
        /// uncompressed point. The resumption form adds tag 6 with the resumption ID and tag 7 with
        /// the MIC, and tag 5 is never written here.
        /// </summary>
        public void GetTlvBytes(bool resume)
        {
            ECPublicKeyParameters pair = EphKeyPair.Public as ECPublicKeyParameters;

            if (resume)
            {
                TlvStructure tlvStructure = new TlvStructure()
                {
                    Children =
                    {
                        new TlvOctetString(InitiatorRandom, new TlvTag(TagControl.ContextSpecific, 1)),
                        new TlvUnsignedInteger(_sessionId, new TlvTag(TagControl.ContextSpecific, 2)),
                        new TlvOctetString(_destinationIdentifier, new TlvTag(TagControl.ContextSpecific, 3)),
                        new TlvOctetString(pair.Q.GetEncoded(false), new TlvTag(TagControl.ContextSpecific, 4)),
                        new TlvOctetString(_resumptionId, new TlvTag(TagControl.ContextSpecific, 6)),
                        new TlvOctetString(InitiatorResumeMIC, new TlvTag(TagControl.ContextSpecific, 7))
                    }
                };

                TlvBytes = TlvSerialiser.Serialise(tlvStructure);
            }
            else
            {
                TlvStructure tlvStructure = new TlvStructure()
                {
                    Children =
                    {
                        new TlvOctetString(InitiatorRandom, new TlvTag(TagControl.ContextSpecific, 1)),
                        new TlvUnsignedInteger(_sessionId, new TlvTag(TagControl.ContextSpecific, 2)),
                        new TlvOctetString(_destinationIdentifier, new TlvTag(TagControl.ContextSpecific, 3)),
                        new TlvOctetString(pair.Q.GetEncoded(false), new TlvTag(TagControl.ContextSpecific, 4)),
                    }
                };

                TlvBytes = TlvSerialiser.Serialise(tlvStructure);
            }
        }
    }
}
