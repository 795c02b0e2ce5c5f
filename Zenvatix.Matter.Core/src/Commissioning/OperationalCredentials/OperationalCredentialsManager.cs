/*
 * Commissions a device over an established PASE session by invoking four Operational Credentials
 * cluster commands, one after another. SetOperationalCredentials runs them in a fixed order: CSR
 * request, trusted root, operational certificate, fabric label. Each step opens its own exchange
 * and sends an encrypted invoke request. It acknowledges the device's reply and then decodes that
 * reply with the responder-to-initiator key. The validated CSR from the first step is kept in a
 * field, and the third step needs it to build the NOC, so the order cannot change.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Commissioning.DeviceAttestation;
using Zenvatix.Matter.Core.Commissioning.Pase.Status;
using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Connection.Protocol;
using Zenvatix.Matter.Core.Pase.Connection.Transport;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Core.Commissioning.OperationalCredentials;

public class OperationalCredentialsManager {
    private const string MOD = "Matter/OperationalCredentialsManager";
    private readonly PaseResult _paseResult;
    private readonly ExchangeManager _exchangeManager;
    private readonly IConnection _connection;
    /// <summary>
    /// Taken from the PASE responder session id and used as the session id for every
    /// acknowledgement this class builds.
    /// </summary>
    private readonly ushort _sessionId;
    private readonly DeviceCertificates _certificates;
    /// <summary>
    /// Set only by SendCsrRequest, and only after the signature, nonce and CSR checks all pass.
    /// AddNoc dereferences it without a null check.
    /// </summary>
    private CsrElements? _csrElements;

    public NodeOperationalCertificate? Noc { get; private set; }
    /// <summary>
    /// Set by AddNoc from field 1 of a successful response. It stays 0 until then.
    /// </summary>
    public ushort FabricId { get; private set; }


    public OperationalCredentialsManager( PaseResult paseResult, DeviceCertificates certificates, ExchangeManager exchangeManager,
        IConnection connection ) {
        _paseResult = paseResult;
        _certificates = certificates;
        _exchangeManager = exchangeManager;
        _connection = connection;
        _sessionId = paseResult.ResponderSessionId;
    }

    /// <summary>
    /// The order matters: AddNoc reads _csrElements from SendCsrRequest. The first step that throws
    /// stops the rest, so a later step never runs after a failed one.
    /// </summary>
    public async Task SetOperationalCredentials() {
        try {
            await SendCsrRequest();
            await AddTrustedRootCertificate();
            await AddNoc();
            await UpdateFabricLabel();
        }
        catch (Exception e) {
            // Whatever the failing stage, the caller receives a plain Exception that carries only
            // the inner message.
            throw new Exception( $"Failed to Set Operational Credentials Information: {e.Message}" );
        }
    }

    private async Task SendCsrRequest() {
        Logger.ClearLog( "Csr Request" );

        var exchange = _exchangeManager.CreateExchange( _connection );

        // 32 fresh random bytes seed the Drbg, which then produces the 32-byte attestation nonce
        // that the device must echo back.
        var entropy = new byte[ 32 ];
        using (var rng = RandomNumberGenerator.Create()) {
            rng.GetBytes(entropy);
        }

        var drbg = new Drbg( entropy );
        var attestationNonce = drbg.Generate( 32 );

        // The nonce goes in as context tag 0 inside a structure with context tag 1, the same shape
        // every request here uses.
        var structure = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1)) {
            Children = {
                new TlvOctetString(attestationNonce, new TlvTag(TagControl.ContextSpecific, 0))
            }
        };

        var request = MessageBuilder.BuildInvokeRequest( _paseResult, exchange, Cluster.OperationalCredentials, 4, structure );
        var response = await exchange.SendRequestAsync( request );

        // Acknowledges the device's reply by reading the first four bytes of its MessageCounter as
        // a UInt32. Outgoing messages use I2rKey, while replies are decoded with R2iKey.
        var ack = MessageBuilder.BuildAck( exchange, _sessionId, BitConverter.ToUInt32( response.MessageCounter, 0 ), 0, 0, _paseResult.EncryptionKeys.I2rKey );
        await exchange.SendRequestAsync( ack, OpCodes.AckNoData );

        //Process Response
        var requestResponse = new InvokeRequestResponse( response, _paseResult.EncryptionKeys.R2iKey );
        var csrResponse = requestResponse.GetStructResponse();
        // Element 0 holds the raw NOCSR elements and element 1 holds the device's signature over
        // them.
        var nocsrElements = TlvConverter.ConvertToByteArray( csrResponse.GetTlvElement( 0 ) );
        var attestaionSignature = TlvConverter.ConvertToByteArray( csrResponse.GetTlvElement( 1 ) );

        //Build CSR
        var csrElements = new CsrElements( nocsrElements );

        // The device attestation certificate's EC public key is the key that must have produced
        // the attestation signature.
        var pubKey = _certificates.DAC.GetECDsaPublicKey();

        // The signed data is the NOCSR bytes followed directly by the session's attestation
        // challenge, hashed with SHA-256.
        var valid = pubKey.VerifyData(nocsrElements.Concat(_paseResult.EncryptionKeys.DeviceAttestationChallenge).ToArray(), attestaionSignature, HashAlgorithmName.SHA256 );
        // A missing CSR nonce counts as not echoed, so a reply without one is rejected.
        var nonceEchoed = csrElements.CsrNonce is not null && csrElements.CsrNonce.SequenceEqual(attestationNonce);
        // All three checks must pass: the device signature, the echoed nonce, and the CSR's own
        // Verify. Otherwise nothing is stored.
        if (!valid || !nonceEchoed || !csrElements.Csr!.Verify()) {
            throw new Exception("CSR Certificate validation error" );
        }

        _csrElements = csrElements;
    }

    private async Task AddTrustedRootCertificate() {
        Logger.ClearLog( "AddTrustedRootCert" );

        var exchange = _exchangeManager.CreateExchange( _connection );

        // The same RootCertBytes are installed on every device.
        var rootCertificateBytes = RootCertificate.RootCertBytes;

        var structure = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1)) {
            Children = {
                new TlvOctetString(rootCertificateBytes, new TlvTag(TagControl.ContextSpecific, 0))
            }
        };

        var request = MessageBuilder.BuildInvokeRequest( _paseResult, exchange, Cluster.OperationalCredentials, 11, structure );
        var response = await exchange.SendRequestAsync( request );

        var ack = MessageBuilder.BuildAck( exchange, _sessionId, BitConverter.ToUInt32( response.MessageCounter, 0 ), 0, 0, _paseResult.EncryptionKeys.I2rKey );
        await exchange.SendRequestAsync( ack, OpCodes.AckNoData );

        var requestResponse = new InvokeRequestResponse( response, _paseResult.EncryptionKeys.R2iKey );

        // Any nonzero status from the response value aborts commissioning, and the message shows
        // the status in hex, for example 0x01.
        var status = TlvConverter.ConvertToUint( requestResponse.GetResponseValue() );
        if (status != 0) {
            throw new Exception( $"AddTrustedRootCertificate failed with status 0x{status:X2}" );
        }
    }

    private async Task AddNoc() {
        Logger.ClearLog( "AddNoc" );

        var exchange = _exchangeManager.CreateExchange( _connection );

        // Builds the operational certificate from the CSR validated in SendCsrRequest. If that
        // step has not run, _csrElements is null and this line throws.
        Noc = new NodeOperationalCertificate( _csrElements!.Csr! );

        var nocCertificateBytes = Noc.NocBytes;
        var ipk = CoreNodeCertificate.IPK;

        // The structure carries the NOC at tag 0, the key bytes at tag 2, the root's Matter id at
        // tag 3 and 6789 at tag 4. No tag 1 is sent.
        var structure = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1)) {
            Children = {
                new TlvOctetString(nocCertificateBytes, new TlvTag(TagControl.ContextSpecific, 0)),
                new TlvOctetString(ipk, new TlvTag(TagControl.ContextSpecific,2)),
                new TlvUnsignedInteger(RootCertificate.RootCertMatterId, new TlvTag(TagControl.ContextSpecific, 3)),
                new TlvUnsignedInteger(6789, new TlvTag(TagControl.ContextSpecific, 4))
            }
        };

        var request = MessageBuilder.BuildInvokeRequest( _paseResult, exchange, Cluster.OperationalCredentials, 6, structure );
        var response = await exchange.SendRequestAsync( request );

        var ack = MessageBuilder.BuildAck( exchange, _sessionId, BitConverter.ToUInt32( response.MessageCounter, 0 ), 0, 0, _paseResult.EncryptionKeys.I2rKey );
        await exchange.SendRequestAsync( ack, OpCodes.AckNoData );

        var requestResponse = new InvokeRequestResponse( response, _paseResult.EncryptionKeys.R2iKey );
        var requestResponseStruct = requestResponse.GetStructResponse();

        // The status is narrowed to a byte before the enum cast, so only its low 8 bits count.
        var status = (NodeOperationalCertStatus)(byte)TlvConverter.ConvertToUint( requestResponseStruct.GetTlvElement( 0 ) );

        if (status != NodeOperationalCertStatus.Ok) {
            // The debug text at tag 2 is optional. When it is empty or absent, the message simply
            // ends after the status.
            var debugText = TlvSafeReader.TryReadString(requestResponseStruct,2); // may be absent
            var debugTextSuffix = string.IsNullOrEmpty(debugText) ? string.Empty : $": {debugText}";

            throw new Exception($"AddNOC failed with {status} (0x{(byte)status:X2}){debugTextSuffix}");
        }

        // Reached only on SUCCESS. Element 1 is read as a ushort and becomes the public FabricId.
        FabricId = TlvConverter.ConvertToUshort( requestResponseStruct.GetTlvElement( 1 ) );
    }
    
    private async Task UpdateFabricLabel() {
        Logger.ClearLog( "Fabric Label" ); 
        
        var exchange = _exchangeManager.CreateExchange( _connection );
        
        // The label text goes at context tag 0.
        var structure = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1)) {
            Children = {
                new TlvUtf8String("Zenvatix Controller",new TlvTag(TagControl.ContextSpecific,0))
            }
        };
        
        var request = MessageBuilder.BuildInvokeRequest( _paseResult, exchange, Cluster.OperationalCredentials, 9, structure );
        var response = await exchange.SendRequestAsync( request );
        
        var ack = MessageBuilder.BuildAck( exchange, _sessionId, BitConverter.ToUInt32( response.MessageCounter, 0 ), 0, 0, _paseResult.EncryptionKeys.I2rKey );
        await exchange.SendRequestAsync( ack, OpCodes.AckNoData );
        
        var requestResponse = new InvokeRequestResponse( response, _paseResult.EncryptionKeys.R2iKey );
        
        var status = TlvConverter.ConvertToUint( requestResponse.GetResponseValue() );
        // Unlike the other steps, a nonzero status here only logs a warning, so a failed label
        // never fails commissioning.
        if (status != 0) {
            Logger.Warning( MOD, nameof(UpdateFabricLabel), "Failed to Update Fabric Label" );
        }
    }
}
