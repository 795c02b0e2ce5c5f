/*
 * Fetches a device's DAC and PAI certificates and a signed attestation response over an
 * established PASE session, then packages them as AttestationEvidence. GetDeviceCertificates runs
 * three invoke requests in a fixed order, each on its own exchange, and fills the public
 * properties that ToEvidence later reads. Every request follows the same pattern: send it,
 * acknowledge the response under the I2R key, then decode the response under the R2I key.
 */
using Zenvatix.Matter.Core.Commissioning.Pase.Status;
using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Pase.Connection.Transport;
using System;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Connection.Protocol;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using System.Security.Cryptography.X509Certificates;

namespace Zenvatix.Matter.Core.Commissioning.DeviceAttestation;

/// <summary>
/// Requests are built from paseResult, while the acknowledgements use sessionId exactly as given.
/// </summary>
public class DeviceCertificates(PaseResult paseResult, ExchangeManager exchangeManager, IConnection connection, ushort sessionId)
{
    /// <summary>
    /// DAC and PAI stay null until their step in GetDeviceCertificates succeeds.
    /// </summary>
    public X509Certificate2? DAC { get; private set; }
    public X509Certificate2? PAI { get; private set; }

    public byte[]? AttestationNonce { get; private set; }
    public byte[]? AttestationElements { get; private set; }
    public byte[]? AttestationSignature { get; private set; }

    public async Task GetDeviceCertificates()
    {
        // The order is DAC, then PAI, then attestation. A failure stops the later steps, and
        // properties set by earlier steps stay in place.
        try
        {
            await GetDAC();
            await GetPAI();
            await SendAttestationRequest();
        }
        catch (Exception e)
        {
            // The new exception keeps only the original message text, behind a fixed prefix.
            throw new Exception("Failed to get General Device Information: " + e.Message);
        }
    }

    private async Task GetDAC()
    {
        var exchange = exchangeManager.CreateExchange(connection);
        // The structure holds one unsigned integer at context tag 0. Value 1 here and 2 in GetPAI
        // decide which certificate ends up stored, and both go to command 2 of the Operational
        // Credentials cluster.
        var structure = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1))
        {
            Children = { new TlvUnsignedInteger(1, new TlvTag(TagControl.ContextSpecific, 0)) }
        };


        var request = MessageBuilder.BuildInvokeRequest(paseResult, exchange, Cluster.OperationalCredentials, 2,
            structure);

        var response = await exchange.SendRequestAsync(request, [] );
        // The ack echoes the response's message counter, read from its first four bytes. It goes
        // out before decoding, so the device is acknowledged even if parsing then throws.
        var ack = MessageBuilder.BuildAck(exchange, sessionId, BitConverter.ToUInt32(response.MessageCounter, 0), 0,
            0, paseResult.EncryptionKeys!.I2rKey);
        await exchange.SendRequestAsync(ack, [OpCodes.AckNoData]);
        
        var requestResponse = new InvokeRequestResponse(response, paseResult.EncryptionKeys.R2iKey);

        var dacBytes = TlvConverter.ConvertToByteArray(requestResponse.GetResponseValue());
        // Bytes that X509Certificate2 cannot parse make the constructor throw, and
        // GetDeviceCertificates wraps that exception.
        DAC = new X509Certificate2(dacBytes);
    }

    /// <summary>
    /// Mirrors GetDAC with field value 2 and stores the result in PAI.
    /// </summary>
    private async Task GetPAI()
    {
        var exchange = exchangeManager.CreateExchange(connection);

        var structure = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1))
        {
            Children = { new TlvUnsignedInteger(2, new TlvTag(TagControl.ContextSpecific, 0)) }
        };


        var request = MessageBuilder.BuildInvokeRequest(paseResult, exchange, Cluster.OperationalCredentials, 2,
            structure);

        var response = await exchange.SendRequestAsync(request, [] );
        var ack = MessageBuilder.BuildAck(exchange, sessionId, BitConverter.ToUInt32(response.MessageCounter, 0), 0,
            0, paseResult.EncryptionKeys!.I2rKey);
        await exchange.SendRequestAsync(ack, [OpCodes.AckNoData]);
        
        var requestResponse = new InvokeRequestResponse(response, paseResult.EncryptionKeys.R2iKey);

        var pacBytes = TlvConverter.ConvertToByteArray(requestResponse.GetResponseValue());
        PAI = new X509Certificate2(pacBytes);
    }

    private async Task SendAttestationRequest()
    {
        var exchange = exchangeManager.CreateExchange(connection);
        
        // 32 bytes from the system RNG seed a Drbg, and its 32-byte output is the nonce sent to
        // the device.
        var entropy = new byte[32];
        using (var rng=System.Security.Cryptography.RandomNumberGenerator.Create())
        {
            rng.GetBytes(entropy);
        }

        var drbg = new Drbg(entropy);
        var attestationNonce = drbg.Generate(32);
        
        var structure = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1))
        {
            Children = { new TlvOctetString(attestationNonce, new TlvTag(TagControl.ContextSpecific, 0)) }
        };

        // Command 0 carries the nonce as an octet string at context tag 0.
        var request = MessageBuilder.BuildInvokeRequest(paseResult, exchange, Cluster.OperationalCredentials, 0,
            structure);

        var response = await exchange.SendRequestAsync(request, [] );
        var ack = MessageBuilder.BuildAck(exchange, sessionId, BitConverter.ToUInt32(response.MessageCounter, 0), 0,
            0, paseResult.EncryptionKeys!.I2rKey);
        await exchange.SendRequestAsync(ack, [OpCodes.AckNoData]);
        
        var requestResponse = new InvokeRequestResponse(response, paseResult.EncryptionKeys.R2iKey);
        
        var attestationResponse = requestResponse.GetStructResponse();
        // The nonce is stored only once the response has parsed into a structure. Element 0
        // becomes the attestation elements and element 1 the signature, each turned back into
        // bytes.
        AttestationNonce = attestationNonce;
        AttestationElements = TlvConverter.ConvertToByteArray(attestationResponse.GetTlvElement(0));
        AttestationSignature = TlvConverter.ConvertToByteArray(attestationResponse.GetTlvElement(1));
    }

    /// <summary>
    /// Combines the collected data with the caller's challenge, vendor id and product id.
    /// Properties not yet filled go in as null.
    /// </summary>
    public AttestationEvidence ToEvidence(byte[] attestationChallenge, ushort vendorId, ushort productId) =>
        new()
        {
            Dac = DAC?.RawData,
            Pai = PAI?.RawData,
            AttestationElements = AttestationElements,
            AttestationSignature = AttestationSignature,
            AttestationNonce = AttestationNonce,
            AttestationChallenge = attestationChallenge,
            VendorId = vendorId,
            ProductId = productId
        };
}
