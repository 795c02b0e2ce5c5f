/*
 * Builds outgoing message frames and parses incoming ones for a session-based messaging protocol.
 * MessageBuilder fetches the next counter from the Exchange once per message and puts it in a
 * PacketHeader. Where encryption is shown here, that same counter, session id and node ids go to
 * Encryption.EncryptPayload over the PayloadHeader-plus-body bytes, and the ciphertext is appended
 * to the plain header bytes. On receipt, MessageFrame splits raw bytes into header fields and an
 * undecoded MessagePayload. ReportDataMessage then decrypts that payload with the R2I key, calls
 * DecodePayload, and walks the resulting TLV tree for attribute data.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Connection.Protocol;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Core.Utilities.Cryptography;
using Zenvatix.Matter.Core.Commissioning.OperationalCredentials;

namespace Zenvatix.Matter.Core.Utilities.MessageFrames;
/// <summary>
/// Stateless helpers; every builder calls exchange.GetNextMessageCounter exactly once per built
/// message, the status-report overload doing so through the overload it delegates to.
/// </summary>
public static class MessageBuilder
{
    /// <summary>
    /// Without i2rKey the acknowledgement goes out unencrypted with only the S flag: 16 header
    /// bytes (8 fixed plus source id) and a 10-byte payload (6 header bytes plus the 4-byte acked
    /// counter). With a key, DSIZ8 adds the destination id for 24 header bytes, and the payload is
    /// encrypted.
    /// </summary>
    public static byte[] BuildAck(
        Exchange exchange,
        ushort sessionId,
        uint ackedMessageId,
        ulong sourceNodeId = 0,
        ulong destinationNodeId = 0,
        byte[]? i2rKey = null)
    {
        // Read once before either header is built so the identical value reaches EncryptPayload
        // and the PacketHeader.
        uint counter = exchange.GetNextMessageCounter();
        MessageFlags flags = MessageFlags.S;
        ExchangeFlags exFlags = ExchangeFlags.I | ExchangeFlags.A;
        OpCodes opcode = OpCodes.AckNoData;
        // A is among the flags, so PayloadHeader writes the 4-byte acked counter; protocolId keeps
        // its default of 0.
        byte[] payload = new PayloadHeader(exFlags, opcode, exchange.ExchangeId, ackedMessageCounter: ackedMessageId).ToBytes();
        if (i2rKey != null)
        {
            // DSIZ8 is set only on the encrypted path, so the destination node id appears in the
            // header only when a key is given.
            flags |= MessageFlags.DSIZ8;
            payload = Encryption.EncryptPayload(payload, i2rKey, counter, sessionId, destinationNodeId, sourceNodeId, 0x05);
        }
        PacketHeader packetHeader = new(flags, sessionId, counter, destinationNodeId, sourceNodeId);

        return packetHeader.ToBytes().Concat(payload).ToArray();
    }

    /// <summary>
    /// The header always carries both node ids (S and DSIZ8); InvokeRequestMessage receives it with
    /// the session's I2R key, the command TLV and any piggybacked acknowledgement, and produces the
    /// final bytes.
    /// </summary>
    public static byte[] BuildInvokeRequest(AResult sessionResult, Exchange exchange, Cluster cluster, byte clusterAttribute, TlvStructure commandFields,
      ulong sourceNodeId = 0, ulong destinationNodeId = 0, ExchangeFlags ack = ExchangeFlags.None,
      ushort endpoint = 0, uint ackCounter = 0, bool timed = false)
    {
        PacketHeader packetHeader = new(MessageFlags.DSIZ8 | MessageFlags.S, sessionResult.SessionId, exchange.GetNextMessageCounter(), destinationNodeId,
          sourceNodeId);
        InvokeRequestMessage invokeRequest = new(packetHeader, sessionResult.EncryptionKeys.I2rKey, cluster, clusterAttribute, exchange.ExchangeId,
          commandFields, endpoint, timed, ack, ackCounter);
        return invokeRequest.GetMessageBytes();
    }

    /// <summary>
    /// A null endpoint makes ReadRequestMessage leave the endpoint field out of the attribute path,
    /// while the default 0 still writes it.
    /// </summary>
    public static byte[] BuildReadRequest(AResult sessionResult, Exchange exchange, Cluster cluster, uint clusterAttribute,
        ushort? endpoint = 0, ulong sourceNodeId = 0, ulong destNodeId = 0)
    {
        PacketHeader packetHeader = new(MessageFlags.DSIZ8 | MessageFlags.S, sessionResult.SessionId, exchange.GetNextMessageCounter(), destNodeId, sourceNodeId);
        ReadRequestMessage readRequest = new(packetHeader, sessionResult.EncryptionKeys.I2rKey, cluster, clusterAttribute, exchange.ExchangeId, endpoint);
        return readRequest.GetMessageBytes();
    }

    /// <summary>
    /// Same header shape as the other requests; every entry in writes goes into one
    /// WriteRequestMessage, together with the timed flag and any piggybacked acknowledgement.
    /// </summary>
    public static byte[] BuildWriteRequest(
        AResult sessionResult,
        Exchange exchange,
        IReadOnlyList<AttributeWrite> writes,
        ulong sourceNodeId,
        ulong destNodeId,
        bool timed = false,
        ExchangeFlags ack = ExchangeFlags.None,
        uint ackCounter = 0)
    {
        PacketHeader packetHeader = new(MessageFlags.DSIZ8 | MessageFlags.S, sessionResult.SessionId, exchange.GetNextMessageCounter(), destNodeId,
            sourceNodeId);
        WriteRequestMessage writeRequest = new(packetHeader, sessionResult.EncryptionKeys.I2rKey, exchange.ExchangeId, writes, timed, ack, ackCounter);
        return writeRequest.GetMessageBytes();
    }

    /// <summary>
    /// The source node id is fixed to CoreNodeCertificate.CoreNodeId instead of coming from the
    /// caller, and TimedRequestMessage is given ExchangeFlags.R.
    /// </summary>
    public static byte[] BuildTimedMessageRequest(AResult sessionResult, Exchange exchange, Cluster cluster, ushort endpoint, ulong destNodeId)
        {

            PacketHeader packetHeader = new(MessageFlags.DSIZ8 | MessageFlags.S, sessionResult.SessionId, exchange.GetNextMessageCounter(), destNodeId, CoreNodeCertificate.CoreNodeId);
            TimedRequestMessage request = new(packetHeader, sessionResult.EncryptionKeys.I2rKey, exchange.ExchangeId, ExchangeFlags.R);
            return request.GetMessageBytes();
        }

    /// <summary>
    /// Fills the source with CoreNodeCertificate.CoreNodeId and the destination with the connected
    /// device's DestinationNodeId.
    /// </summary>
    public static byte[] BuildStatusReport(AResult connectedDevice, Exchange exchange, MessageFrame response, ExchangeFlags flags = ExchangeFlags.None)
    {
        return BuildStatusReport(connectedDevice, exchange, response, CoreNodeCertificate.CoreNodeId, connectedDevice.DestinationNodeId, flags);
    }
    /// <summary>
    /// Acknowledges response by copying its counter into the acked-counter field and sends a fixed
    /// status body; caller flags are OR-ed onto A, which is always present, so the acked counter is
    /// always written.
    /// </summary>
    public static byte[] BuildStatusReport(AResult connectedDevice, Exchange exchange, MessageFrame response, ulong sourceNodeId, ulong destNodeId, ExchangeFlags flags = ExchangeFlags.None)
    {
        byte[] statusPayload;
        // The body is the same for every call; nothing from response enters it.
        TlvStructure statusStructure = new TlvStructure()
        {
            Children = {
        new TlvUnsignedInteger(0, new TlvTag(TagControl.ContextSpecific, 0)),
        new TlvUnsignedInteger(0x0c, new TlvTag(TagControl.ContextSpecific, 0xFF))
      }
        };
        statusPayload = TlvSerialiser.Serialise(statusStructure);

        // MessageCounter holds the four raw bytes from the received frame and is read here in the
        // machine's byte order; protocolId is 1.
        PayloadHeader payloadHeader = new(ExchangeFlags.A | flags, OpCodes.StatusResponseMessage, exchange.ExchangeId, 1, BitConverter.ToUInt32(response.MessageCounter, 0));
        // Fetched after the payload header and before the packet header; this one value feeds both
        // the header and EncryptPayload.
        uint counter = exchange.GetNextMessageCounter();
        PacketHeader packetHeader = new(MessageFlags.DSIZ8 | MessageFlags.S, connectedDevice.SessionId, counter, destNodeId, sourceNodeId);
        byte[] headerBytes = payloadHeader.ToBytes();
        byte[] payloadBytes = headerBytes.Concat(statusPayload).ToArray();
        // The payload header and status body are encrypted together; only the packet header stays
        // in plain form in front.
        byte[] encryptedPayload = Encryption.EncryptPayload(payloadBytes, connectedDevice.EncryptionKeys.I2rKey, counter, connectedDevice.SessionId, destNodeId, sourceNodeId, 0x05);

        return packetHeader.ToBytes().Concat(encryptedPayload).ToArray();
    }
}

/// <summary>
/// Received frame split into header fields kept as raw byte arrays in wire order, optional node ids
/// and extensions only when their flags are set, and the remaining bytes as an undecoded
/// MessagePayload.
/// </summary>
public class MessageFrame
{
    private const string MOD = "Matter/MessageFrame";

    public MessageFlags MessageFlag { get; private set; }
    public byte[] SessionId { get; private set; }
    public SecurityFlags SecurityFlag { get; private set; }
    public byte[] MessageCounter { get; private set; }
    public byte[]? SourceNodeId { get; private set; }
    public byte[]? DestinationNodeId { get; private set; }
    public byte[]? MessageExtensions { get; private set; }
    public MessagePayload Payload { get; private set; }
    public byte[] MessageIntegrityCheck { get; private set; }

    /// <summary>
    /// Fields are read at the running offset eaten: flags (1), session id (2), security flags (1),
    /// counter (4) make 8 fixed bytes, then an 8-byte source id if S and an 8- or 2-byte
    /// destination id per DSIZ8/DSIZ2. There are no length checks, so input shorter than its flags
    /// promise throws from the indexer or Slice.
    /// </summary>
    public MessageFrame(byte[] data)
    {
        int eaten = 0;
        var span = data.AsSpan();

        MessageFlag = (MessageFlags)data[0];
        eaten += 1;
        SessionId = span.Slice(1, 2).ToArray();
        eaten += 2;
        SecurityFlag = (SecurityFlags)data[3];
        eaten += 1;
        MessageCounter = span.Slice(4, 4).ToArray();
        eaten += 4;

        if (MessageFlag.HasFlag(MessageFlags.S))
        {
            SourceNodeId = span.Slice(eaten, 8).ToArray();
            eaten += 8;
        }
        if (MessageFlag.HasFlag(MessageFlags.DSIZ8))
        {
            DestinationNodeId = span.Slice(eaten, 8).ToArray();
            eaten += 8;
        }
        if (MessageFlag.HasFlag(MessageFlags.DSIZ2))
        {
            DestinationNodeId = span.Slice(eaten, 2).ToArray();
            eaten += 2;
        }
        if (SecurityFlag.HasFlag(SecurityFlags.MX))
        {
            // The length bytes are reversed before BitConverter: on a little-endian machine wire
            // bytes 00 05 become 05 00 and read as 5, so the length is taken as big-endian.
            byte[] extLen = span.Slice(eaten, 2).ToArray().Reverse().ToArray();
            eaten += 2;
            MessageExtensions = span.Slice(eaten, BitConverter.ToUInt16(extLen, 0)).ToArray();
            eaten += MessageExtensions.Length;
        }

        // Everything after the header is stored as FullPayloadBytes without decoding;
        // DecodePayload must later be called with the decrypted bytes.
        Payload = new(span.Slice(eaten).ToArray());
    }

    public string PrintMessageFrame()
    {
        var sb = new System.Text.StringBuilder();

        // Build, log, return
        int counter = 0;
        sb.AppendLine($"[{counter++}] ====== RAW MessageFrame Parsed ======");
        sb.AppendLine($"[{counter++}] MessageFlag: {MessageFlag} (0x{(byte)MessageFlag:X2})");
        sb.AppendLine($"[{counter++}] SessionId: {BitConverter.ToString(SessionId)}");
        sb.AppendLine($"[{counter++}] SecurityFlag: {SecurityFlag} (0x{(byte)SecurityFlag:X2})");
        sb.AppendLine($"[{counter++}] MessageCounter: {BitConverter.ToString(MessageCounter)}");
        sb.AppendLine($"[{counter++}] SourceNodeId: {(SourceNodeId == null ? "<none>" : BitConverter.ToString(SourceNodeId))}");
        sb.AppendLine($"[{counter++}] DestinationNodeId: {(DestinationNodeId == null ? "<none>" : BitConverter.ToString(DestinationNodeId))}");
        sb.AppendLine($"[{counter++}] Extensions: {(MessageExtensions == null ? "<none>" : BitConverter.ToString(MessageExtensions))}");
        sb.AppendLine($"[{counter++}] ======================================");
        string content = sb.ToString();
        Shared.Logger.Debug(MOD, nameof(PrintMessageFrame), content);
        return content;
    }
}

/// <summary>
/// Payload in two stages: the constructor only stores the raw bytes, and DecodePayload, given
/// decrypted bytes, fills the header fields and then StatusReport or PayloadStructure.
/// </summary>
public class MessagePayload
{
    private const string MOD = "Matter/MessagePayload";

    private ExchangeFlags _exchangeFlags;
    public byte ProtocolOpcode { get; private set; }
    public byte[] ExchangeId;
    private byte[]? _protocolVendorId;
    private byte[]? _protocolId;
    private byte[]? _acknowledgedMessageCounter;
    private byte[]? _securedExtensions;
    public byte[] PayloadBytes { get; private set; }
    public byte[] FullPayloadBytes { get; private set; }

    // Only one of these should be set per apayload
    public StatusReport? StatusReport { get; private set; }
    public ATlvContainer? PayloadStructure { get; private set; }

    /// <summary>
    /// Fields start as empty arrays so the print methods work before decoding; ProtocolOpcode stays
    /// 0 and both result properties stay null until DecodePayload runs.
    /// </summary>
    public MessagePayload(byte[] payload)
    {
        FullPayloadBytes = payload;
        ExchangeId = [];
        _protocolVendorId = [];
        PayloadBytes = [];
        _protocolId = [];
    }

    /// <summary>
    /// Offsets follow the exchange flags: at least 6 bytes (flags, opcode, exchange id, protocol
    /// id), plus 2 for V, 4 for A, and 2 plus the length for SX. With only A set, application data
    /// starts at byte 10; with V and A, at byte 12.
    /// </summary>
    public void DecodePayload(byte[] payload)
    {
        int eaten = 0;
        PayloadBytes = payload;
        var span = payload.AsSpan();

        _exchangeFlags = (ExchangeFlags)span[0];
        eaten += 1;
        ProtocolOpcode = span[1];
        eaten += 1;
        ExchangeId = span.Slice(2, 2).ToArray();
        eaten += 2;

        if (_exchangeFlags.HasFlag(ExchangeFlags.V))
        {
            // Offset 4 is fixed because exactly four bytes precede the vendor id; the value is
            // stored byte-reversed.
            _protocolVendorId = span.Slice(4, 2).ToArray().Reverse().ToArray();
            eaten += 2;
        }

        // Protocol id is kept in wire order, unlike the vendor id.
        _protocolId = span.Slice(eaten, 2).ToArray();
        eaten += 2;

        if (_exchangeFlags.HasFlag(ExchangeFlags.A)) // Acknowledgement Message Counter
        {
            _acknowledgedMessageCounter = span.Slice(eaten, 4).ToArray();
            eaten += 4;
        }

        if (_exchangeFlags.HasFlag(ExchangeFlags.SX))
        {
            // Same reversed length read as the message extensions in MessageFrame; the extension
            // bytes themselves are also stored reversed.
            byte[] extLen = span.Slice(eaten, 2).ToArray().Reverse().ToArray();
            eaten += 2;
            int secureLen = BitConverter.ToUInt16(extLen, 0);
            _securedExtensions = span.Slice(eaten, secureLen).ToArray().Reverse().ToArray();
            eaten += secureLen;
        }

        // PayloadBytes first held the whole input; here it is narrowed to the bytes after the
        // header.
        PayloadBytes = span.Slice(eaten).ToArray();
        // Status responses get a StatusReport and check-in messages get nothing; only other
        // opcodes reach TLV parsing. An empty body leaves PayloadStructure null, and so does a TLV
        // root that is not a container, through the as cast.
        if (ProtocolOpcode == (byte)OpCodes.StatusResponse)
        {
            StatusReport = new(PayloadBytes);
            return;
        }
        else if (ProtocolOpcode == (byte)OpCodes.IcdCheckIn)
        {
            return;
        }
        if (PayloadBytes.Length > 0)
        {
            PayloadStructure = TlvSerialiser.Deserialise(PayloadBytes) as ATlvContainer;
        }
    }

    /// <summary>
    /// Numbered like PrintMessageFrame; vendor id, acked counter and secured extensions get a line
    /// only when present and non-empty, so later line numbers shift.
    /// </summary>
    public string PrintPayloadInfo()
    {
        var sb = new System.Text.StringBuilder();

        // Build, log, return
        int counter = 0;
        sb.AppendLine($"[{counter++}] ====== MessagePayload Info ======");
        sb.AppendLine($"[{counter++}] ExchangeFlag: {_exchangeFlags}");
        sb.AppendLine($"[{counter++}] ProtocolOpcode: 0x{ProtocolOpcode:X2}");
        sb.AppendLine($"[{counter++}] ExchangeId: {BitConverter.ToString(ExchangeId)}");
        if (_protocolVendorId != null && _protocolVendorId.Length > 0)
            sb.AppendLine($"[{counter++}] ProtocolVendorId: {BitConverter.ToString(_protocolVendorId)}");
        sb.AppendLine($"[{counter++}] ProtocolId: {BitConverter.ToString(_protocolId)}");
        if (_acknowledgedMessageCounter != null && _acknowledgedMessageCounter.Length > 0)
            sb.AppendLine($"[{counter++}] AcknowledgedMessageCounter: {BitConverter.ToString(_acknowledgedMessageCounter)}");
        if (_securedExtensions != null && _securedExtensions.Length > 0)
            sb.AppendLine($"[{counter++}] SecuredExtensions: {BitConverter.ToString(_securedExtensions)}");
        sb.AppendLine($"[{counter++}] =================================");

        string content = sb.ToString();
        Shared.Logger.Debug(MOD, nameof(PrintPayloadInfo), content);
        return content;
    }
}

/// <summary>
/// Plain-text header for outgoing frames, built by MessageBuilder and carried by the request
/// message classes for both serialisation and encryption inputs.
/// </summary>
public class PacketHeader
{
    public MessageFlags MessageFlag { get; private set; }
    public ushort SessionId { get; private set; }
    public uint MessageCounter { get; private set; }
    public ulong SourceNodeId { get; private set; }
    public ulong DestNodeId { get; private set; }
    public byte[] MessageExtensions { get; private set; }
    public byte[] MessageIntegrityCheck { get; private set; }

    public PacketHeader(
        MessageFlags messageFlags,
        ushort sessionId,
        uint messageCounter,
        ulong destNodeId = 0,
        ulong sourceNodeId = 0,
        byte[]? messageExtensions = null,
        byte[]? messageIntegrityCheck = null)
    {
        MessageFlag = messageFlags;
        SessionId = sessionId;
        MessageCounter = messageCounter;
        SourceNodeId = sourceNodeId;
        DestNodeId = destNodeId;
        MessageExtensions = messageExtensions == null ? [] : messageExtensions;
        MessageIntegrityCheck = messageIntegrityCheck == null ? [] : messageIntegrityCheck;
    }

    /// <summary>
    /// Layout: flags, then the 2-byte session id, a zero at index 3 where MessageFrame reads
    /// SecurityFlag, and the 4-byte counter, both multi-byte fields in machine order. Node ids
    /// follow only for S and DSIZ8, as reversed BitConverter output, so their byte order is
    /// opposite to the session id and counter. With S and DSIZ8 the result is 8 + 8 + 8 = 24 bytes.
    /// </summary>
    public byte[] ToBytes()
    {

        List<byte> bytes = new()
        {
            (byte)MessageFlag
        };
        byte[] sessionBytes = BitConverter.GetBytes(SessionId);
        bytes.AddRange(sessionBytes);
        bytes.Add(0);

        byte[] counterBytes = BitConverter.GetBytes(MessageCounter).ToArray();

        bytes.AddRange(counterBytes);
        if (MessageFlag.HasFlag(MessageFlags.S))
        {
            byte[] sourceNodeIdByte = BitConverter.GetBytes(SourceNodeId).Reverse().ToArray();
            bytes.AddRange(sourceNodeIdByte);
        }
        if (MessageFlag.HasFlag(MessageFlags.DSIZ8))
        {
            byte[] destNodeIdByte = BitConverter.GetBytes(DestNodeId).Reverse().ToArray();
            bytes.AddRange(destNodeIdByte);
        }
        return bytes.ToArray();
    }
}

/// <summary>
/// Exchange-layer header placed before each body; it is immutable, so ToBytes returns the same
/// bytes on every call.
/// </summary>
public class PayloadHeader
{
    private readonly ExchangeFlags _exchangeFlag;
    private readonly byte _protocolOpcode;
    private readonly ushort _exchangeId;
    private readonly ushort _protocolId;
    private readonly uint _ackedMessageCounter;
    private readonly byte[] _securedExtensions;

    public PayloadHeader(ExchangeFlags exchangeFlag, OpCodes protocolOpcode, ushort exchangeId,
        ushort protocolId = 0x0, uint ackedMessageCounter = 0, byte[]? securedExtensions = null)
    {
        _exchangeFlag = exchangeFlag;

        _protocolOpcode = (byte)protocolOpcode;
        _exchangeId = exchangeId;
        _protocolId = protocolId;
        _ackedMessageCounter = ackedMessageCounter;
        _securedExtensions = securedExtensions ?? [];
    }

    /// <summary>
    /// Always 6 bytes (flags, opcode, exchange id, protocol id, multi-byte fields in machine
    /// order), plus 4 for the acked counter when A is set. When SX is set the secured-extension
    /// bytes are appended as given, so any length prefix must already be in them; V adds nothing
    /// here.
    /// </summary>
    public byte[] ToBytes()
    {

        List<byte> bytes = new()
        {
            (byte)_exchangeFlag,
            _protocolOpcode,
        };
        byte[] middle = BitConverter.GetBytes(_exchangeId);
        bytes.AddRange(middle);

        byte[] protocolId = BitConverter.GetBytes(_protocolId);
        bytes.AddRange(protocolId);

        if (_exchangeFlag.HasFlag(ExchangeFlags.A))
        {
            byte[] ackedMessageCounterBytes = BitConverter.GetBytes(_ackedMessageCounter);
            bytes.AddRange(ackedMessageCounterBytes);
        }
        if (_exchangeFlag.HasFlag(ExchangeFlags.SX))
        {
            bytes.AddRange(_securedExtensions);
        }
        return bytes.ToArray();
    }
}

/// <summary>
/// Encrypted read for a single attribute path; the constructor copies counter and session id from
/// the header so the encryption inputs match the header bytes sent in front.
/// </summary>
public class ReadRequestMessage
{
    private readonly PacketHeader _packetHeader;
    private readonly byte[] _i2rKey;
    private readonly Cluster _cluster;
    private readonly uint _attribute;
    private readonly uint _messageCounter;
    private readonly ushort _sessionId;
    private readonly ushort _exchangeId;
    private readonly ushort? _endpoint;

    public ReadRequestMessage(PacketHeader header, byte[] i2rKey, Cluster cluster, uint attribute,
        ushort exchangeId, ushort? endpoint = 0)
    {
        _packetHeader = header;
        _i2rKey = i2rKey;
        _cluster = cluster;
        _attribute = attribute;
        _messageCounter = header.MessageCounter;
        _sessionId = header.SessionId;
        _exchangeId = exchangeId;
        _endpoint = endpoint;
    }

    public byte[] GetMessageBytes()
    {
        return GetHeaderBytes().Concat(GetEncryptedPayloadBytes()).ToArray();
    }

    /// <summary>
    /// Path list: endpoint at tag 2 (only when non-null), cluster at tag 3, attribute at tag 4,
    /// wrapped in an array at tag 0. The root also carries a true boolean at tag 3 and 0x0c at tag
    /// 0xFF.
    /// </summary>
    public byte[] GetTlvBytes()
    {
        TlvList list = new();
        if (_endpoint.HasValue)
        {
            list.Add(new TlvUnsignedInteger((ushort)_endpoint, new TlvTag(TagControl.ContextSpecific, 2)));
        }
        list.Add(new TlvUnsignedInteger((ushort)_cluster, new TlvTag(TagControl.ContextSpecific, 3)));
        list.Add(new TlvUnsignedInteger(_attribute, new TlvTag(TagControl.ContextSpecific, 4)));

        TlvStructure root = new()
        {
            Children =
      {
        new TlvArray(new TlvTag(TagControl.ContextSpecific, 0))
        {
          Children =
          {
            list
          }
        },
        new TlvBoolean(true, new TlvTag(TagControl.ContextSpecific, 3)),
        new TlvUnsignedInteger(0x0c, new TlvTag(TagControl.ContextSpecific, 0xFF))
      }
        };
        return TlvSerialiser.Serialise(root);
    }

    private byte[] GetEncryptedPayloadBytes()
    {
        ExchangeFlags exchangeFlag = ExchangeFlags.I | ExchangeFlags.R;
        PayloadHeader payloadHeader = new(exchangeFlag, OpCodes.ReadRequestMessage, _exchangeId,
            protocolId: 1, ackedMessageCounter: 0);
        byte[] payloadHeaderBytes = payloadHeader.ToBytes();
        byte[] tlvFieldsBytes = GetTlvBytes();
        byte[] payloadBytes = payloadHeaderBytes.Concat(tlvFieldsBytes).ToArray();

        byte[] encryptedPayload = Encryption.EncryptPayload(payloadBytes, _i2rKey, _messageCounter, _sessionId,
            _packetHeader.DestNodeId, _packetHeader.SourceNodeId, 0x05);

        return encryptedPayload;
    }

    private byte[] GetHeaderBytes()
    {
        return _packetHeader.ToBytes();
    }
}

// A message from the device to the initiator,
// contains attribute list in general
public class ReportDataMessage
{
    private const string MOD = "Matter/ReportDataMessage";

    public List<AttributeReport> AttributeReports { get; private set; } = [];
    public ATlvElement? Data { get; set; }   // TlvArray
    public bool IsStatusResponse { get; private set; } = false;
    public bool ChunkedMessage { get; set; } = false;

    public MessageFrame? DeserialisedMessageFrame { get; private set; }

    /// <summary>
    /// Decrypts with the R2I key, passing commissioned and the node id as machine-order bytes, then
    /// decodes; errors raised inside TryToDecode are caught there.
    /// </summary>
    public ReportDataMessage(MessageFrame response, byte[] r2iKey, bool commissioned = false, ulong nodeId = 0)
    {
        byte[] nodeIdByte = BitConverter.GetBytes(nodeId);
        byte[] decryptedPayload = Decryption.DecryptPayload(response, r2iKey, commissioned, nodeIdByte);
        TryToDecode(decryptedPayload, response);
    }

    /// <summary>
    /// Properties are set in order: DeserialisedMessageFrame, AttributeReports, ChunkedMessage,
    /// Data. Any exception, including null dereferences when the payload is not a container or an
    /// expected tag is missing, is logged as a warning and swallowed, leaving later properties at
    /// their defaults.
    /// </summary>
    private void TryToDecode(byte[] decryptedPayload, MessageFrame response)
    {
        try
        {
            response.Payload.DecodePayload(decryptedPayload);
            DeserialisedMessageFrame = response;

            // The payload contains a struct with the AttributeReports sub element
            ATlvContainer payloadRoot = response.Payload.PayloadStructure!;
            AttributeReports = AttributeReport.ReadAll(payloadRoot);


            // MoreChunkedMessages
            if (payloadRoot.TryGetTlvElement(3, out ATlvElement? suppress))
                ChunkedMessage = TlvConverter.ConvertToBool(suppress!);

            // Path: root tag 1, its element at tag 0, then tag 1 inside that; when found, Data is
            // that element's tag-2 child.
            if (payloadRoot.TryGetTlvElement(1, out ATlvElement? element) &&
                element is ATlvContainer attributeReportContainer && attributeReportContainer.TryGetTlvElement(0, out ATlvElement? attribList))
            {
                if ((attribList as ATlvContainer)!.TryGetTlvElement(1, out ATlvElement? list))
                {
                    Data = (list as ATlvContainer)!.GetTlvElement(2);
                }
                else
                {
                    // Fallback path 0 then 1 then 0 inside the same element; reaching it marks the
                    // message as a status response.
                    ATlvContainer? l1 = (attribList as ATlvContainer)!.GetTlvElement(1) as ATlvContainer;
                    ATlvContainer l2 = ((attribList as ATlvContainer)!.GetTlvElement(0) as ATlvContainer)!;
                    ATlvContainer l3 = (l2.GetTlvElement(1) as ATlvContainer)!;
                    Data = l3.GetTlvElement(0);
                    IsStatusResponse = true;
                }
            }
        }
        catch (Exception ex)
        {
            Shared.Logger.Warning(MOD, nameof(TryToDecode), $"Failed to Decode Payload: {ex}");
        }
    }

    /// <summary>
    /// Formats the decoded payload tree; when no frame was decoded, null is passed to the printer.
    /// </summary>
    internal string PrettyPrintPayload()
    {
        return TlvPrinter.PrettyPrint(DeserialisedMessageFrame?.Payload?.PayloadStructure, 0);
    }

    // Adds multiple reports together
    internal void MergeReports(IEnumerable<AttributeReport> reports)
    {
        // Replaces AttributeReports with the merged list. Data changes only when the first merged
        // report exists, is not a status, and holds a TlvArray; otherwise the previous Data
        // remains.
        AttributeReports = AttributeReport.Merge(reports);
        var firstReport = AttributeReports.FirstOrDefault();
        if (!(firstReport == null || firstReport.IsStatus) && firstReport.Value is TlvArray)
        {
            Data = firstReport.Value;
        }
    }
}
