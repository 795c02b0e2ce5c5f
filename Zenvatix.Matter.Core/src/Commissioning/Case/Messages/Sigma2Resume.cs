/*
 * Handles a Sigma2Resume response from a resumed CASE session. It reads the responder session ID
 * and resumption ID, then uses HKDF-SHA256 over the earlier shared secret to derive a 16-byte S2RK
 * key. With that key it checks the response's MIC through AES-CCM decryption, and turns pass or
 * fail into an 8-byte status report payload. All of this runs in the constructor in a fixed order.
 */
using System;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Core.Commissioning.Case.Messages;

internal class Sigma2Resume
{
    private const string MOD = "Sigma2Resume";

    public ushort ResponderSessionId { get; private set; }

    public byte[] ResumptionId { get; private set; }

    public byte[] StatusReportPayload { get; private set; }



    /// <summary>
    /// Set by GenerateResumeS2KKey and read in DecryptResume2Mic, so key generation must run first.
    /// </summary>
    private byte[]? _s2rkKey = null;


    public Sigma2Resume(MessageFrame sigma2Response, Sigma1 sigma1, byte[] sharedSecret)
    {
        ResponderSessionId = sigma2Response.Payload.PayloadStructure.GetTlvElement(3)!.ConvertToUshort();
        // The resumption ID has to be read before key generation because it forms the second half
        // of the HKDF salt.
        ResumptionId = sigma2Response.Payload.PayloadStructure.GetTlvElement(1)!.ConvertToByteArray();

        GenerateResumeS2KKey(sigma1, sharedSecret);

        byte[] sigma2ResumeMic = sigma2Response.Payload.PayloadStructure!.GetTlvElement(2)!.ConvertToByteArray();
        bool sr2Successful = DecryptResume2Mic(sigma2ResumeMic, sharedSecret);

        CreateStatusReportPayload(sr2Successful);
    }

    /// <summary>
    /// Create S2RK Key.
    /// </summary>
    /// <param name="sigma1"></param>
    /// <param name="sharedSecret"></param>
    private void GenerateResumeS2KKey(Sigma1 sigma1, byte[] sharedSecret)
    {
        //section 4.13.2.9 Sigma 2 Resume Message Processing Steps
        byte[] sigma2Resume = Encoding.UTF8.GetBytes("Sigma2_Resume");

        var hkdf = new HkdfBytesGenerator(new Sha256Digest());
        // Salt is the Sigma1 initiator random followed by the resumption ID from this response.
        byte[] salt = sigma1.InitiatorRandom!.Concat(ResumptionId).ToArray();

        hkdf.Init(new HkdfParameters(sharedSecret, salt, sigma2Resume));

        byte[] resumeKey = new byte[16];
        hkdf.GenerateBytes(resumeKey, 0, 16);
        _s2rkKey = resumeKey;
    }

    private bool DecryptResume2Mic(byte[] sigma2ResumeMic, byte[] sharedSecretBytes)
    {
        try
        {
            //IV (B1) is not used in matter spec
            byte[] nonce = Encoding.UTF8.GetBytes("NCASE_SigmaS2");
            byte[] associatedData = Array.Empty<byte>();

            CcmBlockCipher ccm = new CcmBlockCipher(new AesEngine());
            // The 128-bit tag is checked in DoFinal, so a wrong key or an altered MIC makes
            // DoFinal throw, and the catch turns that into false.
            AeadParameters parameters = new AeadParameters(new KeyParameter(_s2rkKey!), 128, nonce, associatedData);

            ccm.Init(forEncryption: false, parameters);

            // The decrypted bytes are discarded; only whether DoFinal throws decides the result.
            var outputBuffer = new byte[16];
            int output = ccm.ProcessBytes(sigma2ResumeMic, 0, sigma2ResumeMic.Length, outputBuffer, 0);
            ccm.DoFinal(outputBuffer, output);

            return true;
        }
        catch (Exception wx)
        {
            // Any exception, not only a tag mismatch, is logged and reported as failure rather
            // than rethrown.
            Logger.Error(MOD, nameof(DecryptResume2Mic), $"Failed to decrypt: {wx}");
            return false;
        }
    }




    /// <summary>
    /// Fields are concatenated in order general code, protocol ID, protocol code, each
    /// little-endian; success gives eight zero bytes.
    /// </summary>
    private void CreateStatusReportPayload(bool success)
    {
        //Status Report Payload Format

        //GeneralCode (2bytes), ProtocolId (4bytes), ProtocolCode (2bytes)…

        //General Code (16bit uint): Indicates whether the procedure was successful. For session establishment protocols such as Sigma2Resume processing, this MAY be SUCCESS or FAILURE
        //Protocol ID (32bit uint)
        //Protocol Code (16bit uint): SessionEstablishmentSuccess
        byte[] generalCode = new byte[] { 0x00, 0x00 };
        byte[] protocolId = new byte[] { 0x00, 0x00, 0x00, 0x00 };

        byte[] protocolCode = new byte[] { 0x00, 0x00 };

        if (success == false)
        {
            // Failure sets general code 1 and protocol code 2, giving 01 00 00 00 00 00 02 00.
            generalCode = new byte[] { 0x01, 0x00 };
            protocolCode = new byte[] { 0x02, 0x00 };
        }

        StatusReportPayload = generalCode.Concat(protocolId).Concat(protocolCode).ToArray();
    }


    /// <summary>
    /// Reads two hex characters per byte, so "0A1F" gives {0x0A, 0x1F}; an odd-length string makes
    /// Substring throw on the last character.
    /// </summary>
    public byte[] ToByteArray(string hex)
    {
        return Enumerable
            .Range(0, hex.Length).Where(x => x % 2 == 0)
            .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
            .ToArray();
    }


}
