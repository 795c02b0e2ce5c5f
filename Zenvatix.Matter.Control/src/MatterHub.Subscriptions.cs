/*
 * Sets up device subscriptions for the hub. SubscribeAsync looks the node up in m_devices and
 * sends a subscribe request for the device's interface clusters and bridge paths. It collects the
 * priming ReportData frames, answering each with a status report. On the closing SubscribeResponse
 * it acknowledges it, records the subscription id and max interval, and only then passes the
 * collected reports to the device. OnCheckIn and OnPartsListChanged hand the device to the
 * reconnect paths rather than subscribing here.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Commissioning.OperationalCredentials;
using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Connection.Protocol;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Shared;
using midaLio;

namespace Zenvatix.Matter.Control
{
    public sealed partial class MatterHub
    {
        /// <summary>
        /// Subscribes to the clusters of a connected device and passes the priming reports to its
        /// cluster objects.
        /// </summary>
        private async Task SubscribeAsync(ulong nodeId)
        {
            ConnectedDevice device;
            // The lookup runs under the lock that guards m_devices. An unknown node returns
            // quietly, with nothing logged and no state changed.
            lock (m_devices)
            {
                m_devices.TryGetValue(nodeId, out device);
            }

            if (device == null)
            {
                return;
            }

            try
            {
                Exchange exchange = device.GetExchangeManager().CreateExchange(device.GetConnection());
                // The header goes from the controller's own node id to nodeId on the device's
                // session, with a counter taken from the new exchange.
                PacketHeader header = new PacketHeader(
                    MessageFlags.DSIZ8 | MessageFlags.S,
                    device.SessionId,
                    exchange.GetNextMessageCounter(),
                    nodeId,
                    CoreNodeCertificate.CoreNodeId);
                SubscribeRequestMessage request = new SubscribeRequestMessage(
                    header,
                    device.EncryptionKeys.I2rKey,
                    exchange.ExchangeId,
                    device.GetInterfaceClusters(),
                    extraAttributePaths: device.GetBridgeSubscriptionPaths());
                List<MessageFrame> reports = new List<MessageFrame>();
                MessageFrame response = await exchange.SendRequestAsync(request.GetMessageBytes());
                // Each reply to a status report is read as the next frame. The loop therefore
                // stops at the first frame that is not a report, or at no reply.
                while (response != null
                    && response.Payload.ProtocolOpcode == (byte)OpCodes.ReportDataMessage)
                {
                    reports.Add(response);
                    response = await exchange.SendRequestAsync(
                        MessageBuilder.BuildStatusReport(device, exchange, response, ExchangeFlags.I));
                }

                // Anything but a SubscribeResponse after the reports, including no reply at all,
                // leaves the device unsubscribed and discards the collected reports.
                if (response == null
                    || response.Payload.ProtocolOpcode != (byte)OpCodes.SubscribeResponseMessage)
                {
                    device.SetSubscribed(false);
                    Logger.Warning(
                        nameof(SubscribeAsync),
                        LogSource,
                        "No subscription was made with " + device.FriendlyName + ".");
                    return;
                }

                // DEFAULT_MAX_INTERVAL is passed in alongside the response, and the returned
                // subscription id is nullable.
                ParseSubscribeResponse(
                    response,
                    SubscribeRequestMessage.DEFAULT_MAX_INTERVAL,
                    out uint? subscriptionId,
                    out TimeSpan maxInterval);
                await device.AckAsync(exchange, response);
                device.SetSubscription(subscriptionId, maxInterval);
                device.SetSubscribed(true);
                // The priming reports are processed last, after the response is acknowledged and
                // the subscription and subscribed flag are recorded.
                device.ProcessReportFrames(reports);
            }
            catch (Exception ex)
            {
                // Any exception from sending, parsing or acknowledging marks the device
                // unsubscribed and is logged, not rethrown.
                device.SetSubscribed(false);
                Logger.Error(
                    nameof(SubscribeAsync),
                    LogSource,
                    "Subscribing to " + device.FriendlyName + " failed: " + ex.Message);
            }
        }

        /// <summary>
        /// An ICD checked in, so it holds no subscription: reconnect and resubscribe.
        /// </summary>
        internal void OnCheckIn(ConnectedDevice device)
        {
            ReconnectInBackground(device);
        }

        /// <summary>
        /// The device's parts list changed: re-read its topology shortly.
        /// </summary>
        internal void OnPartsListChanged(ulong nodeId)
        {
            ScheduleReconnect(nodeId, PeriodicRetryDelay);
        }
    }
}
