/*
 * Sends one attribute read over a fresh exchange and gathers the device's reply, which may come
 * back as a chain of ReportData chunks, into a single message. While a chunk is flagged as
 * chunked, it arms an ack resend for that chunk, answers with a status report built from it, and
 * awaits the next one. A missing reply, or still chunking after MAX_READ_CHUNKS, ends the read
 * with an exception. After the last chunk it sends a standalone ack and arms a resend for it, then
 * merges the reports of every chunk into the first message, which is what the caller gets back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Commissioning;
using Zenvatix.Matter.Core.Commissioning.OperationalCredentials;
using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Connection.Protocol;
using Zenvatix.Matter.Core.Pase.Connection.Transport;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Core.Utilities;

public static class MessageSender
{
    private const string MOD = "Matter/MessageSender";

    // Single upper bound on ReportData chunks within one read. A healthy device
    // sends well under this - it exists only to stop a device which never
    // clears MoreChunkedMessages (whether deliberately or through a firmware
    // bug) from holding an exchange open forever.
    private const int MAX_READ_CHUNKS = 32;

    /// <summary>
    /// Returns the first decoded ReportDataMessage after passing it the reports of every chunk.
    /// Throws TimeoutException when the request or any later status report gets no reply. Only the
    /// chunk-limit failure completes the exchange before throwing.
    /// </summary>
    public static async Task<ReportDataMessage> SendStandardReadRequestAsync(
        AResult result,
        ExchangeManager exchangeManager,
        IConnection connection,
        int? endpoint,
        Cluster cluster,
        uint attribute,
        bool commissioned = false
    )
    {
        // Before commissioning both node IDs are 0. After it, the source is
        // CoreNodeCertificate.CoreNodeId and the destination is the result's DestinationNodeId,
        // and the same pair is used for every message below.
        var sourceNodeId = commissioned ? CoreNodeCertificate.CoreNodeId : 0UL;
        var destNodeId = commissioned ? result.DestinationNodeId : 0UL;

        // One exchange carries the request, every status report and the final ack, so all replies
        // arrive on the same exchange.
        var exchange = exchangeManager.CreateExchange(connection);
        var request = MessageBuilder.BuildReadRequest(
            result,
            exchange,
            cluster,
            attribute,
            (ushort?)endpoint,
            sourceNodeId,
            destNodeId
        );
        var response = await exchange.SendRequestAsync(request);
        if (response == null)
        {
            throw new TimeoutException(
                $"No response to the read of {cluster} attribute 0x{attribute:X4} on endpoint {endpoint} "
                    + $"(exchange {exchange.ExchangeId})"
            );
        }

        // Incoming chunks are decoded with R2iKey, while the acks built below are encrypted with
        // I2rKey.
        var first = new ReportDataMessage(
            response,
            result.EncryptionKeys.R2iKey,
            commissioned,
            destNodeId
        );
        var current = first;
        // The reports are kept in their own list, seeded with the first chunk's reports, because
        // first is the object returned and is only updated at the end.
        var reports = new List<AttributeReport>(first.AttributeReports);
        // A list read comes back as one ReportData per chunk, each flagged
        // MoreChunkedMessages - a StatusResponse (0x01) ack fetches the next one.
        var chunks = 1;
        while (current.ChunkedMessage)
        {
            // chunks counts the chunks already received, so at most 32 are read. For example, if
            // the 32nd chunk is still flagged, the exchange is completed and the read fails
            // instead of asking for a 33rd.
            if (chunks >= MAX_READ_CHUNKS)
            {
                exchange.Complete();
                throw new Exception(
                    $"The read of {cluster} attribute 0x{attribute:X4} on endpoint {endpoint} was still chunking "
                        + $"after {chunks} chunks"
                );
            }

            // Armed for the chunk just received, before the status report goes out, so a repeated
            // copy of that chunk gets its ack sent again.
            RegisterAckResend(result, exchangeManager, connection, exchange, response, sourceNodeId, destNodeId);
            // The status report is built against the received chunk and carries the
            // Acknowledgement flag, so it both acknowledges that chunk and asks for the next one.
            var statusResponse = MessageBuilder.BuildStatusReport(
                result,
                exchange,
                response,
                sourceNodeId,
                destNodeId,
                ExchangeFlags.I | ExchangeFlags.A
            );
            // response is replaced here, so after the loop it holds the last chunk, which the
            // final ack and its resend registration refer to.
            response = await exchange.SendRequestAsync(statusResponse);
            if (response == null)
            {
                throw new TimeoutException(
                    $"No further chunk of the read of {cluster} attribute 0x{attribute:X4} on endpoint {endpoint} "
                        + $"(exchange {exchange.ExchangeId})"
                );
            }

            current = new ReportDataMessage(
                response,
                result.EncryptionKeys.R2iKey,
                commissioned,
                destNodeId
            );
            reports.AddRange(current.AttributeReports);
            chunks++;
        }

        // The counter is read as a uint from the first four bytes of MessageCounter, the same way
        // RegisterAckResend reads it.
        var responseCounter = BitConverter.ToUInt32(response.MessageCounter, 0);
        var ack = MessageBuilder.BuildAck(
            exchange,
            result.SessionId,
            responseCounter,
            sourceNodeId,
            destNodeId,
            result.EncryptionKeys.I2rKey
        );
        // The last chunk is not flagged, so it gets a standalone AckNoData rather than a status
        // report.
        await exchange.SendRequestAsync(ack, OpCodes.AckNoData);

        RegisterAckResend(result, exchangeManager, connection, exchange, response, sourceNodeId, destNodeId);

        // first is the object returned, so the reports gathered from all chunks, including its
        // own, are handed to it here.
        first.MergeReports(reports);

        // Logged only when the read took several chunks or yielded several reports.
        if (chunks > 1 || reports.Count > 1)
        {
            Logger.Info(
                MOD,
                nameof(SendStandardReadRequestAsync),
                $"The read of {cluster} attribute 0x{attribute:X4} on endpoint {endpoint} arrived as {reports.Count} "
                    + $"report(s) over {chunks} chunk(s)"
            );
        }

        // A device may answer the request with a status rather than a data report.
        if (first.IsStatusResponse)
        {
            // If Data is not a TlvUnsignedInteger, the status value prints as empty.
            Logger.Info(
                MOD,
                nameof(SendStandardReadRequestAsync),
                $"The read of {cluster} attribute 0x{attribute:X4} on endpoint {endpoint} was answered with "
                    + $"IM status 0x{(first.Data as TlvUnsignedInteger)?.Value:X2}"
            );
        }

        return first;
    }

    // Arms ack retransmission for the response, so that a repeat of an
    // already acknowledged message gets its ack sent again.
    private static void RegisterAckResend(
        AResult result,
        ExchangeManager exchangeManager,
        IConnection connection,
        Exchange exchange,
        MessageFrame response,
        ulong sourceNodeId,
        ulong destNodeId
    )
    {
        var responseCounter = BitConverter.ToUInt32(response.MessageCounter, 0);
        // The callback rebuilds the ack from captured values each time it fires, so no ack bytes
        // are kept between retransmissions.
        exchangeManager.RegisterAck(
            result.SessionId,
            responseCounter,
            () =>
                ResendAck(
                    connection,
                    MessageBuilder.BuildAck(
                        exchange,
                        result.SessionId,
                        responseCounter,
                        sourceNodeId,
                        destNodeId,
                        result.EncryptionKeys.I2rKey
                    )
                )
        );
    }

    /// <summary>
    /// Fire-and-forget. A failed send is only logged by a continuation that runs solely on fault,
    /// so callers never await it or see the error.
    /// </summary>
    internal static void ResendAck(IConnection connection, byte[] ack)
    {
        connection
            .SendAsync(ack)
            .ContinueWith(
                t => Logger.Warning(MOD, nameof(ResendAck), "Failed to send ack: " + t.Exception?.GetBaseException().Message),
                TaskContinuationOptions.OnlyOnFaulted
            );
    }
}
