namespace midaLio;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Commissioning.OperationalCredentials;
using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Connection.Protocol;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

/// <summary>
///     Reads, writes and invokes on the device, and answers its unsolicited reports.
/// </summary>
internal sealed partial class ConnectedDevice
{
    /// <summary>Reads an attribute; a null endpoint reads it from every endpoint.</summary>
    private async Task<List<AttributeReport>> ReadAttributeReportsAsync(ushort? endpoint, Cluster cluster, uint attribute)
    {
        var report = await MessageSender.SendStandardReadRequestAsync(this, GetExchangeManager(), GetConnection(),
            endpoint, cluster, attribute, true);
        return report.AttributeReports;
    }

    /// <summary>Writes one attribute and returns the write response, or null.</summary>
    private async Task<MessageFrame> SendWriteRequestAsync(AttributeWrite write, Cluster cluster, bool timed)
    {
        var exchange = GetExchangeManager().CreateExchange(GetConnection());
        var ackCounter = timed ? await SendTimedRequestAsync(exchange, cluster, 10000) : 0u;
        if (ackCounter == null)
        {
            return null;
        }

        var request = MessageBuilder.BuildWriteRequest(this, exchange, [write], CoreNodeCertificate.CoreNodeId, NodeId,
            timed, timed ? ExchangeFlags.A : ExchangeFlags.None, ackCounter.Value);
        return await AckAsync(exchange, await exchange.SendRequestAsync(request));
    }

    /// <summary>Invokes a command and returns the invoke response, or null.</summary>
    private async Task<MessageFrame> SendInvokeRequestAsync(ushort endpoint, Cluster cluster, byte command, TlvStructure fields, bool timed)
    {
        var exchange = GetExchangeManager().CreateExchange(GetConnection());
        var ackCounter = timed ? await SendTimedRequestAsync(exchange, cluster, 10000) : 0u;
        if (ackCounter == null)
        {
            return null;
        }

        var request = MessageBuilder.BuildInvokeRequest(this, exchange, cluster, command, fields,
            CoreNodeCertificate.CoreNodeId, NodeId, timed ? ExchangeFlags.A : ExchangeFlags.None, endpoint,
            ackCounter.Value, timed);
        return await AckAsync(exchange, await exchange.SendRequestAsync(request));
    }

    /// <summary>Acknowledges the last frame of an exchange, which ends it; returns the frame.</summary>
    internal async Task<MessageFrame> AckAsync(Exchange exchange, MessageFrame frame)
    {
        if (frame != null)
        {
            await exchange.SendRequestAsync(MessageBuilder.BuildAck(exchange, SessionId,
                BitConverter.ToUInt32(frame.MessageCounter, 0), CoreNodeCertificate.CoreNodeId, NodeId,
                EncryptionKeys.I2rKey), OpCodes.AckNoData);
        }

        return frame;
    }

    /// <summary>
    ///     Handles a frame on no open exchange: a subscription report is answered with a status response,
    ///     then passed to the cluster objects.
    /// </summary>
    private async Task HandleUnsolicitedFrameAsync(MessageFrame messageFrame)
    {
        if (messageFrame.Payload.ProtocolOpcode != (byte)OpCodes.ReportDataMessage)
        {
            return;
        }

        var exchange = GetExchangeManager()
            .JoinExchange(GetConnection(), SafeDataConversions.ConvertToUshort(messageFrame.Payload.ExchangeId));
        var statusResponse = MessageBuilder.BuildStatusReport(this, exchange, messageFrame);
        SetStatusResponsePayload(statusResponse);
        await GetConnection().SendAsync(statusResponse);
        exchange.Complete();
        NoteSubscriptionReport(messageFrame);
        ProcessReportFrames([messageFrame]);
    }

    /// <summary>Whether the cluster's attribute values arrive through the subscription.</summary>
    internal bool IsReportedBySubscription(ushort endpoint, Cluster cluster)
    {
        return IsSubscribed && HasClusterInterface(endpoint, cluster);
    }
}
