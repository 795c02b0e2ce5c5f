using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Core.Commissioning.Case.Messages;

/// <summary>
/// Spec 4.13.2.5. Sigma2 Message to the CommissionerNode
///  24      ; structure
///  30 01   ;   1: byte[16] ResponderRandom
///  24 02   ;   2: unsigned int ResponderSessionID
///  30 03   ;   3: byte[65] ResponderEphPubKey
///  30 04   ;   4: byte[32 + Overhead] Encrypted2
///  18      ; end structure
/// </summary>
internal class Sigma2
{
    private const string MOD = "Matter/Sigma2";


    public ushort ResponderSessionId { get; private set; }

    byte[]? _responderRandom;
    public byte[]? ResponderEphPubKey { get; private set; }
    byte[]? _encrypted2Data;

    Dictionary<string, byte[]>? _nocDictionary = null;

    const int S2K_KEY_LENGTH = 16;
    byte[]? _sigma2Key = null;

    const int MAC_LENGTH_BITS = 128;

    /// <summary>
    /// Shared-Secret.
    /// An intermediate payload created via ECDHE between the initiatior keypair and responder keypair.
    /// This is leveraged in the following session establishment procedures.
    /// </summary>
    public byte[]? SharedSecret { get; private set; }

    /// <summary>
    /// Decrypted TLV data from the Encrypted2 structure.
    /// 30 01   ;   1: byte[] NOC
    /// 30 02   ;   2: byte[] ICAC
    /// 30 03   ;   3: byte[64] Signature
    /// 30 04   ;   4: byte[16] ResumptionID
    /// </summary>
    ATlvContainer? _tbeDataDecrypted = null;

    /// <summary>
    /// Device NOC TLV as raw bytes.
    /// </summary>
    ATlvContainer? _nocDecoded = null;
    byte[]? _nocBytes = null;
    byte[]? _ecSignature = null;
    byte[]? _icacBytes = null;

    public byte[]? ResumptionId { get; private set; }
    /// <summary>
    /// Store in Case session abstract.
    /// </summary>
    public byte[]? Msg2 { get; private set; }


    public Sigma2(MessageFrame sigma2Response, Sigma1 sigma1)
    {
        Msg2 = sigma2Response.Payload.PayloadBytes;
        var payload = sigma2Response.Payload.PayloadStructure;

        var respRand = payload.GetTlvElement(1);
        _responderRandom = respRand.ConvertToByteArray();

        var skId = payload.GetTlvElement(2);
        ResponderSessionId = skId.ConvertToUshort();

        var responderEphPubKey = payload.GetTlvElement(3);
        ResponderEphPubKey = responderEphPubKey.ConvertToByteArray();

        var encr2 = payload.GetTlvElement(4);
        _encrypted2Data = encr2.ConvertToByteArray();

        // At this point can generate the shared-secret and Sigma2Key.
        GenerateSharedSecret((sigma1.EphKeyPair.Private as ECPrivateKeyParameters)!);

        GenerateS2kKey(sigma1.TlvBytes, sigma1.OperationalIpk);

        // Can decrypt the encrypted2 data (similar steps to producing in sigma1).
        GenerateDecryptedData();

        // At this point, have all the data needed to produce all elements of the TBS data and perform verificaiton.
        VerifyDecryptedData((sigma1.EphKeyPair.Public as ECPublicKeyParameters)!);

    }


    private void GenerateSharedSecret(ECPrivateKeyParameters privateKey)
    {
        var ecdh = AgreementUtilities.GetBasicAgreement("ECDH");
        ecdh.Init(privateKey);


        var curve = ECNamedCurveTable.GetByName("P-256");
        var publicEcPoint = curve.Curve.DecodePoint(ResponderEphPubKey);
        var bouncyPublic = new ECPublicKeyParameters(publicEcPoint, new ECDomainParameters(curve));


        BigInteger sharedSecret = ecdh.CalculateAgreement(bouncyPublic);
        byte[] sharedSecretBytes = Org.BouncyCastle.Utilities.BigIntegers.AsUnsignedByteArray(32, sharedSecret);
        SharedSecret = sharedSecretBytes;
    }

    private void GenerateS2kKey(byte[] payload, byte[] ipk)
    {
        // Setup Salt and Info fields
        byte[] payloadSHA;
        using (SHA256 sha = SHA256.Create())
        {
            payloadSHA  = sha.ComputeHash(payload);
        }

        byte[] infoPrefix = Encoding.ASCII.GetBytes("Sigma2");

        byte[] salt = ipk.Concat(_responderRandom)
                         .Concat(ResponderEphPubKey)
                         .Concat(payloadSHA).ToArray();

        // Prepare HKDF
        var hkdf = new HkdfBytesGenerator(new Sha256Digest());
        hkdf.Init(new HkdfParameters(SharedSecret, salt, infoPrefix));

        // Extract Key
        var sigma2Key       = new byte[S2K_KEY_LENGTH];
        hkdf.GenerateBytes(sigma2Key, 0, S2K_KEY_LENGTH);
        _sigma2Key = sigma2Key;

    }

    private void GenerateDecryptedData()
    {
        byte[] IV = Array.Empty<byte>();
        byte[] nonce = Encoding.ASCII.GetBytes("NCASE_Sigma2N");


        if (_sigma2Key == null)
            throw new ArgumentNullException(nameof(_sigma2Key));

        AeadParameters parameters = new AeadParameters(
            key:new KeyParameter(_sigma2Key),
            macSize:MAC_LENGTH_BITS,
            nonce:nonce,
            IV);

        CcmBlockCipher ccm = new CcmBlockCipher(new AesEngine());
        ccm.Init(forEncryption: false, parameters); // Decrypt

        if (_encrypted2Data == null)
            throw new ArgumentNullException(nameof(_encrypted2Data));

        // Handle Padding
        int outputSize = ccm.GetOutputSize(_encrypted2Data.Length);
        byte[] decryptedData = new byte[outputSize];

        int output = ccm.ProcessBytes(_encrypted2Data, 0, _encrypted2Data.Length, decryptedData, 0);
        ccm.DoFinal(decryptedData, output);

        // Handle NULL property as this a locally cached element.
        _tbeDataDecrypted = TlvSerialiser.Deserialise(decryptedData) as ATlvContainer;
        if (_tbeDataDecrypted == null)
            throw new ArgumentNullException(nameof(_tbeDataDecrypted));

        var nocElement = _tbeDataDecrypted.GetTlvElement(1);
        _nocBytes = nocElement.ConvertToByteArray();

        if (_nocBytes == null)
            throw new ArgumentNullException(nameof(_nocBytes));

        _nocDecoded = TlvSerialiser.Deserialise(_nocBytes) as ATlvContainer;

        if(_tbeDataDecrypted.TryGetTlvElement(2, out var icacElement))
        {
            _icacBytes = icacElement!.ConvertToByteArray();

        }

        var ecSignature = _tbeDataDecrypted.GetTlvElement(3);
        _ecSignature = ecSignature.ConvertToByteArray();

        var resumeId = _tbeDataDecrypted.GetTlvElement(4);
        ResumptionId = resumeId.ConvertToByteArray();

    }

    private void VerifyDecryptedData(ECPublicKeyParameters pubKey)
    {
        byte[] initiatorEphPubKey = pubKey.Q.GetEncoded(false);

        if (_nocBytes == null)
            throw new ArgumentNullException(nameof(_nocBytes));

        // Build TLV Structure T
        var tlvTbs = new TlvStructure()
        {
            Children =
                {
                    new TlvOctetString(_nocBytes, new TlvTag(TagControl.ContextSpecific, 1)),
                    new TlvOctetString(ResponderEphPubKey!, new TlvTag(TagControl.ContextSpecific, 3)),
                    new TlvOctetString(initiatorEphPubKey, new TlvTag(TagControl.ContextSpecific, 4)),
                }
        };

        // A responder that sent an ICAC signed it too, between its NOC and its key.
        if (_icacBytes != null)
            tlvTbs.Children.Insert(1, new TlvOctetString(_icacBytes, new TlvTag(TagControl.ContextSpecific, 2)));

        byte[] tbsData = TlvSerialiser.Serialise(tlvTbs);

        //Build InitiatorPublicKeyBytes
        var iNoc = _nocDecoded!.GetTlvElement(9);
        var pk = iNoc.ConvertToByteArray();


        // Convert to a C# Format
        var crv = SecNamedCurves.GetByName("secp256r1");
        var eCDomainParameters = new ECDomainParameters(crv); // <== secpr1 "prime256v1"
        var deviceLocalPublicKeyPoint = crv.Curve.DecodePoint(pk);
        var deviceLocalPublicKey = new ECPublicKeyParameters(deviceLocalPublicKeyPoint, eCDomainParameters);

        // Load into the C# Structure
        var ecParams = new ECParameters
        {
            Curve = ECCurve.NamedCurves.nistP256,
            Q =
                {
                    X           = deviceLocalPublicKey.Q.AffineXCoord.GetEncoded(),

                    Y           = deviceLocalPublicKey.Q.AffineYCoord.GetEncoded()

                }
        };

        if (_ecSignature == null)
            throw new ArgumentNullException(nameof(_ecSignature));

        using (var ecdsa = ECDsa.Create(ecParams))
        {
            // Verify
            var verify = ecdsa.VerifyData(tbsData, _ecSignature, HashAlgorithmName.SHA256);
            Logger.Debug(MOD, nameof(VerifyDecryptedData), $"Verification was : {verify}");

            if (!verify)
                throw new CryptographicException("Sigma2 signature verification failed.");
        }
    }

}
