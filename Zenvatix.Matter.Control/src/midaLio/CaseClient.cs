/*
 * Opens a connection to a commissioned device and resumes a CASE session from the device's stored
 * resumption id and shared secret. One ExchangeManager lives for the whole client, while each
 * connect or resume call replaces the connection. During the handshake, ResumeCaseAsync routes
 * incoming frames to the exchange through a temporary handler. ConnectAsync then attaches the new
 * ConnectedDevice's own handler. Failures are logged and reported as a null result, and Close
 * disposes both the exchange and the connection.
 */
using System;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Commissioning;
using Zenvatix.Matter.Core.Commissioning.Case;
using Zenvatix.Matter.Core.Commissioning.Case.Status;
using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Pase.Connection.Events;
using Zenvatix.Matter.Core.Pase.Connection.Management;
using Zenvatix.Matter.Core.Pase.Connection.Transport;
using Zenvatix.Matter.Shared;

namespace midaLio
{
    internal sealed class CaseClient
    {
        /// <summary>
        /// Each ConnectedDevice this client builds receives this exchange, so Close disposes an
        /// exchange those devices still hold.
        /// </summary>
        private readonly ExchangeManager exchange;
        private IConnection connection;
        private CaseResult caseResult;

        internal CaseClient()
        {
            exchange = new ExchangeManager();
        }

        internal IConnection Connection()
        {
            return connection;
        }

        internal ExchangeManager Exchange()
        {
            return exchange;
        }

        /// <summary>
        /// Returns a ready ConnectedDevice, or null when no connection could be created, resumption
        /// failed or any step threw.
        /// </summary>
        internal async Task<ConnectedDevice> ConnectAsync(CommissionedDevice device)
        {
            try
            {
                connection = ConnectionManager.CreateConnection(device.IpAddress, device.PortOf());
                ConfigureRetransmission(device);
                if (connection == null)
                {
                    return null;
                }
                caseResult = await ResumeCaseAsync(device.ResumptionId, device.SharedSecret, device.NodeId);
                if (caseResult == null)
                {
                    Logger.Warning(StringCipher.Decode("\u0016¡\u009eç\u009fÑ\u0097¡\b\u00a7²Í\u0089±r\u0005\u0000\u009f\u00a4Ü"), StringCipher.Decode("\u001eò®¾¡\u009aú\u0096µÆ÷ÔW\u0019\u0010ý«±ñ"), StringCipher.Decode("Ôó22ÌÏPºa½Ýê±å\u0007\u0000\u00adá¨êÔ6Ì") + device.FriendlyName + StringCipher.Decode("á¶¤®Â½Ø"));
                    return null;
                }
                // Writes the new shared secret back to the commissioned device, so the next
                // resumption starts from it.
                device.SharedSecret = caseResult.SharedSecret;
                // The device receives this client's exchange and connection, so both remain shared
                // with the client afterwards.
                ConnectedDevice result = new ConnectedDevice(caseResult.EncryptionKeys, device, caseResult.SessionId, exchange, connection, caseResult.ResumptionId);
                // This handler is attached only after the handshake has finished, so frames from
                // then on reach the session's handler.
                connection.DataReceived += result.GetDataReceivedHandler();
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error(StringCipher.Decode("\u0016¡\u009eç\u009fÑ\u0097¡\b\u00a7²Í\u0089±r\u0005\u0000\u009f\u00a4Ü"), StringCipher.Decode("\u0016¡\u009eç\u009fÑ\u0097¡\b\u00a7²Í\u0089±r\u0005\u0000\u009f\u00a4Ü"), StringCipher.Decode("Ôó22ÌÏPºa½Ýê±å\u0007\u0000\u00adá¨êÔ6Ì") + device.FriendlyName + StringCipher.Decode("pAk=") + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Works like ConnectAsync but returns the raw CaseResult. It builds no ConnectedDevice and
        /// leaves device.SharedSecret unchanged.
        /// </summary>
        internal async Task<CaseResult> ResumeAsync(CommissionedDevice device)
        {
            try
            {
                connection = ConnectionManager.CreateConnection(device.IpAddress, device.PortOf());
                if (connection == null)
                {
                    return null;
                }
                // Here retransmission is configured after the null check, so a failed connection
                // leaves the exchange settings unchanged.
                ConfigureRetransmission(device);
                return await ResumeCaseAsync(device.ResumptionId, device.SharedSecret, device.NodeId);
            }
            catch (Exception ex)
            {
                Logger.Error(StringCipher.Decode("\u00ad\b\u001cÎ\u009cÖ¨3¹Ô¹ÿ\u0091"), StringCipher.Decode("\u00ad\b\u001cÎ\u009cÖ¨3¹Ô¹ÿ\u0091"), StringCipher.Decode("Ôó22ÌÏPºa½Ýê±å\u0007\u0000\u00adá¨êÔ6Ì") + device.FriendlyName + StringCipher.Decode("pAk=") + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The connection must be set before this is called. Incoming frames go to the exchange
        /// while CaseResume runs, and the handler is removed once the result comes back.
        /// </summary>
        internal async Task<CaseResult> ResumeCaseAsync(byte[] resumptionId, byte[] sharedSecret, ulong nodeId)
        {
            EventHandler<DataReceivedEventArgs> handler = delegate (object obj, DataReceivedEventArgs e)
            {
                this.HandleFrame(e.Data);
            };
            connection.DataReceived += handler;
            try
            {
                CaseResult result = await new CaseResume().CaseResumption(exchange, connection, resumptionId, sharedSecret, nodeId);
                connection.DataReceived -= handler;
                return result;
            }
            catch (Exception ex)
            {
                Logger.Warning(StringCipher.Decode("\u0016ñ®â§öå¥ý¯ö½ö\u00adÅ\u001etÒ\u0016D"), StringCipher.Decode("\u001cú¤¯¡\u001eH\u0001uÂPç×oõð©Ú\u008f¿õgù\u0095ëØ\u0005"), StringCipher.Decode("zki6kKZVviLJepbcq1DwBftBspemEL4=") + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Turns on retransmission and takes the idle interval, active interval and active
        /// threshold from the device's session values in milliseconds. Each falls back to its
        /// ExchangeManager default.
        /// </summary>
        private void ConfigureRetransmission(CommissionedDevice device)
        {
            exchange.RetransmitRequests = true;
            exchange.IdleRetransmitInterval = CaseClient.IntervalOrDefault(device.SessionIdleIntervalMs, ExchangeManager.DEFAULT_IDLE_RETRANSMIT);
            exchange.ActiveRetransmitInterval = CaseClient.IntervalOrDefault(device.SessionActiveIntervalMs, ExchangeManager.DEFAULT_ACTIVE_RETRANSMIT);
            exchange.ActiveThreshold = CaseClient.IntervalOrDefault(device.SessionActiveThresholdMs, ExchangeManager.DEFAULT_ACTIVE_THRESHOLD);
        }

        private static TimeSpan IntervalOrDefault(uint? milliseconds, TimeSpan fallback)
        {
            // The value is a uint, so <= 0 matches only 0. Example: 300 gives 300 ms, while null
            // or 0 gives the fallback.
            if (!milliseconds.HasValue || milliseconds.Value <= 0)
            {
                return fallback;
            }
            return TimeSpan.FromMilliseconds(milliseconds.Value);
        }

        /// <summary>
        /// Catches and logs so that an exception from one frame does not propagate into the
        /// connection's DataReceived raise.
        /// </summary>
        private void HandleFrame(byte[] frame)
        {
            try
            {
                exchange.HandleIncomingFrame(frame);
            }
            catch (Exception ex)
            {
                Logger.Error(StringCipher.Decode("Ôó22ÌÏPºa½Ýê±å\u0007\u0000\u00adá¨êÔ6Ì"), StringCipher.Decode("Ôó22ÌÏPºa½Ýê±å\u0007\u0000\u00adá¨êÔ6Ì"), string.Format(StringCipher.Decode("\u0016ñª¼ Ùð®æ©àÄ¨Ø±Æ\u0001r]Í8\u0004\u0098°\u001d½\u0089\u001aË\u0012^{¿¨x¢¥HÓÁ\u001d¨÷ò\u001e\u0081ÑÆ¾£"), ex));
            }
        }

        /// <summary>
        /// The connection is null until a connect attempt, so the null-conditional calls let Close
        /// run on an unused client.
        /// </summary>
        public void Close()
        {
            exchange?.Dispose();
            connection?.Dispose();
        }
    }
}
