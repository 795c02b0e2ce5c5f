using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Zenvatix.Matter.Core.Commissioning.OperationalCredentials;
using Zenvatix.Matter.Core.Utilities.Cryptography;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Commissioning.Case.Messages;

/// <summary>
/// Response to Sigma2. Contains the NOC
///  24      ; structure
///  30 01   ;   1: byte[408] Encrypted3 
///  18      ; end structure
/// </summary>
internal class Sigma3 : Certificate
{

    readonly byte[] _encryptedData;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="sigma1"></param>
    /// <param name="sigma2"></param>
    public Sigma3(Sigma1 sigma1, Sigma2 sigma2)
    {
        // Generate the TBS Data
        var tbsBytes = CreateTbsData(
            (sigma1.EphKeyPair.Public as ECPublicKeyParameters)!,
            sigma2.ResponderEphPubKey!);

        // Sign the TBS data.
        var ecSignature = SignTbsData(tbsBytes);

        // Now can create the Encrypted-Data Field
        var tbeData     = CreateTbeData(ecSignature); ;

        // Create the key for encrypting the TBE data.
        var s3Key       = CreateSigma3Key(sigma1, sigma2);

        // Encrypt the TBE data
        _encryptedData = EncryptTbeData(tbeData, s3Key);
    }

    /// <summary>
    /// Create the TBS Data.
    /// </summary>
    /// <param name="initiatorEphPubKey"></param>
    /// <param name="responderEphPubKey"></param>
    /// <returns>Serialised TLV encoded TBS Data.</returns>
    private byte[] CreateTbsData(ECPublicKeyParameters initiatorEphPubKey, byte[] responderEphPubKey)
    {
        var tbsStructure = new TlvStructure()
        {
            Children =
            {
                new TlvOctetString(CoreNodeCertificate.CoreNodeBytes, new TlvTag(TagControl.ContextSpecific, 1)),
                new TlvOctetString(initiatorEphPubKey.Q.GetEncoded(false), new TlvTag(TagControl.ContextSpecific, 3)),
                new TlvOctetString(responderEphPubKey, new TlvTag(TagControl.ContextSpecific, 4))
            }
        };

        return TlvSerialiser.Serialise(tbsStructure);
    }


    // Step 3 - Calculation of Signature
    /// <summary>
    /// Sign the TBS data with P256 keypair.
    /// </summary>
    /// <param name="tbsData"></param>
    /// <returns></returns>
    private byte[] SignTbsData(byte[] tbsData)
    {
        var signer = SignerUtilities.GetSigner("SHA256WITHECDSA");
        signer.Init(true, (CoreNodeCertificate.CoreNodeKeys.Private as ECPrivateKeyParameters)!);
        signer.BlockUpdate(tbsData, 0, tbsData.Length);
        byte[] signature = signer.GenerateSignature();

        // Extract the R and the S from the DER structure
        AsnDecoder.ReadSequence(signature, AsnEncodingRules.DER, out int offset, out int length, out _);

        var rs = signature.AsSpan().Slice(offset, length).ToArray();

        var r = AsnDecoder.ReadInteger(rs, AsnEncodingRules.DER, out int offset2);
        var s = AsnDecoder.ReadInteger(rs.AsSpan().Slice(offset2), AsnEncodingRules.DER, out _);

        IEnumerable<byte> verBytes = Certificate.ToSignatureHalf(r);
        verBytes = verBytes.Concat(Certificate.ToSignatureHalf(s));

        return verBytes.ToArray();
    }


    /// <summary>
    /// Create the Data structure to be encrypted.
    /// Equivalent to TBE Data in Matter spec.
    /// </summary>
    /// <param name="ecSignature"></param>
    /// <returns></returns>
    private byte[] CreateTbeData(byte[] ecSignature)
    {
        var tbeStructure = new TlvStructure()
        {
            Children =
            {
                new TlvOctetString(CoreNodeCertificate.CoreNodeBytes, new TlvTag(TagControl.ContextSpecific, 1)),
                new TlvOctetString(ecSignature, new TlvTag(TagControl.ContextSpecific, 3))
            }
        };

        return TlvSerialiser.Serialise(tbeStructure);
    }

    private byte[] CreateSigma3Key(Sigma1 sigma1, Sigma2 sigma2)
    {
        //Section 4.13.2.7
        byte[] sigma3 = Encoding.ASCII.GetBytes("Sigma3");

        // Calculate TT(S)
        byte[] TranscriptHash;
        using (SHA256 sha = SHA256.Create())
        {
            TranscriptHash = sha.ComputeHash(sigma1.TlvBytes.Concat(sigma2.Msg2!).ToArray());
        }

        // Salt = OpIpkEpoch[16] || ||TranscriptHash[32]
        byte[] salt = sigma1.OperationalIpk.Concat(TranscriptHash).ToArray();

        // **3. HKDF-SHA256 key derivation**
        var hkdf = new HkdfBytesGenerator(new Sha256Digest());
        hkdf.Init(new HkdfParameters(sigma2.SharedSecret!, salt, sigma3));

        // **4. Extract derived key**
        var Sigma3Key = new byte[16];
        hkdf.GenerateBytes(Sigma3Key, 0, 16);

        return Sigma3Key;
    }

    /// <summary>
    /// Encrypt the TBE Data with the sigma3Key.
    /// </summary>
    /// <param name="tbeData"></param>
    /// <param name="sigma3Key"></param>
    /// <returns></returns>
    private byte[] EncryptTbeData(byte[] tbeData, byte[] sigma3Key)
    {
        // B1 (IV) is not used in Matter.
        byte[] associatedData = Array.Empty<byte>();
        byte[] nounce = Encoding.ASCII.GetBytes("NCASE_Sigma3N");

        return Encryption.EncryptData(sigma3Key, tbeData, nounce, associatedData);
    }

    /// <summary>
    /// Structure for putting into byte stream.
    /// </summary>
    /// <returns></returns>
    internal byte[] GetTlvBytes()
    {
        var tlvStructure = new TlvStructure()
        {
            Children =
                {
                    new TlvOctetString(_encryptedData, new TlvTag(TagControl.ContextSpecific, 1))
                }
        };

        return TlvSerialiser.Serialise(tlvStructure);
    }
}
