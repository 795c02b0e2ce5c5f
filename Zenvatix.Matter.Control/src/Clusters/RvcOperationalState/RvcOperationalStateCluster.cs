/*
 * Handles the robot vacuum operational state cluster for a controlled Matter device. ProcessData
 * decodes each reported attribute by id, stores the value in state held by the operational state
 * base class, and forwards it to the matching callback through BasicStatusReceiver. GoHomeAsync
 * sends command 0x80 and passes the reply frame to GoHomeResponse. GoHomeResponse builds a
 * "messageId:result" string for TriggerCommandResult and reports an MtrControlReturn value through
 * CommandEnumCallback.
 */
using System;
using System.Linq;
using System.Text;
using Zenvatix.Matter.Control.Clusters.ModeBase;
using Zenvatix.Matter.Core;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Control.Clusters.RvcOperationalState
{
    public class RvcOperationalStateCluster : OperationalState.AOperationalStateCluster, IMatterCluster
    {
        /// <summary>
        /// Creates a new instance of the RvcOperationalState cluster class.
        /// </summary>
        public RvcOperationalStateCluster()
        {
            // The base class uses this cluster id, including as the logging source.
            Cluster = Zenvatix.Matter.Core.Utilities.Clusters.Cluster.RobotVacuumOperationalState;
        }

        /// <summary>
        /// Static, so every instance shares it; it is passed as the tracking message id for both
        /// the request and the response.
        /// </summary>
        private static string ReturnText = "";

        /// <summary>
        /// Sends a go to home message to robot vac cleaner.
        /// </summary>
        public async void GoHomeAsync()
        {
            // The response frame can be null, and GoHomeResponse turns that into a failure result.
            var response = await SingleParameterCommandRequest(0x80, null, ReturnText, false);
            this.GoHomeResponse(response, ReturnText);
        }

        public void ProcessData(ushort attribute, ATlvElement data)
        {
            // Only the low byte of the id is kept, so 0x0104 is handled as 0x04.
            var pathId = (OperationalState.OperationalStateAttribute)((byte)attribute);

            // Null data changes no state and fires no callback.
            if (data == null)
            {
                return;
            }

            switch (pathId)
            {
                case OperationalState.OperationalStateAttribute.PhaseList:
                    base.ProcessPhaseListTlv(data);
                    break;
                case OperationalState.OperationalStateAttribute.CurrentPhase:
                    var currentPhase = TlvConverter.ConvertToUshort(data);
                    base.CurrentOperationalPhase = "";
                    // Out-of-range indexes leave the phase empty, for example index 3 against a
                    // three-entry list, but the callback still fires.
                    if (base.OperationalPhaseList.Length > currentPhase)
                    {
                        base.CurrentOperationalPhase = OperationalPhaseList[currentPhase];
                    }
                    this.BasicStatusReceiver(this.CurrentPhaseCallback, this.CurrentOperationalPhase);
                    break;
                case OperationalState.OperationalStateAttribute.CountdownTime:
                    base.CountdownTime = TlvConverter.ConvertToUint(data);
                    this.BasicStatusReceiver(this.CountdownTimeCallback, (int)this.CountdownTime);
                    break;
                case OperationalState.OperationalStateAttribute.OperationalState:

                    // The raw value is cast without a range check, so unknown codes are stored and
                    // reported as they are.
                    this.CurrentOperationalState = (OperationalState.CurrentOperationalState)TlvConverter.ConvertToUshort(data);
                    this.BasicStatusReceiver(this.OperationalStateCallback, (ushort)this.CurrentOperationalState);
                    break;
                case OperationalState.OperationalStateAttribute.OperationalError:
                    this.ProcessOperationalErrorTlv(data);
                    break;
                // The list of states is not stored.
                case OperationalState.OperationalStateAttribute.OperationalStateList:
                    break;
                default:
                    break;
            }
        }
        private void ProcessOperationalErrorTlv(ATlvElement element)
        {
            try
            {
                // The report must be a container whose tag-0 field holds the error state id, which
                // is truncated to a byte. If the report is not a container, the null access is
                // caught and only logged as a warning, with no callback.
                var errorState = ((element as ATlvContainer).GetTlvElement(0ul));
                var errorStateId = (byte)TlvConverter.ConvertToUshort(errorState);

                this.BasicStatusReceiver(this.OperationalErrorCallback, errorStateId);
            }
            catch (Exception ex)
            {
                Logger.Warning(Cluster.ToString(), "OperationalError", $"Failed to set the operational error {ex}");
            }
        }

        /// <summary>
        /// Completes the response back from the go to home request.
        /// </summary>
        /// <param name="messageFrame">The message frame containing the response.</param>
        /// <param name="messageId">The message ID used in the tracking.</param>
        internal override void GoHomeResponse(MessageFrame messageFrame, string messageId)
        {
            // Every result string starts with the message id and a colon.
            var builder = new StringBuilder(messageId + ":");

            // With no reply frame, the result is Failure and UnableToCompleteOperation.
            if (messageFrame == null)
            {
                builder.Append(StatusCode.Failure);
                this.TriggerCommandResult(builder.ToString());
                this.BasicStatusReceiver(this.CommandEnumCallback, (ushort)MtrControlReturn.UnableToCompleteOperation);
                return;
            }
            try
            {
                // The frame is parsed with the device's key and node id.
                var invokeResponse = new Core.Utilities.MessageFrames.InvokeRequestResponse(messageFrame, GetMatterDevice().EncryptionKeys.R2iKey, true, true, GetMatterDevice().GetDevice().NodeId);

                var responseValue = invokeResponse.GetResponseValue();
                var operationalCommandResponse = responseValue as ATlvContainer;
                MtrControlReturn returnValue;

                // A container reply holds the command status in its tag-0 field. Any other reply
                // is treated as a bare status code, giving a result such as
                // "id:<status>:UnableToCompleteOperation".
                if (operationalCommandResponse != null)
                {
                    returnValue = (MtrControlReturn)TlvConverter.ConvertToUshort(operationalCommandResponse.GetTlvElement(0uL));
                    builder.Append(returnValue);
                }
                else
                {
                    returnValue = MtrControlReturn.UnableToCompleteOperation;
                    builder.Append((StatusCode)TlvConverter.ConvertToUshort(responseValue));
                    builder.Append(":");
                    builder.Append(returnValue);
                }
                this.TriggerCommandResult(builder.ToString());
                this.BasicStatusReceiver(this.CommandEnumCallback, (ushort)returnValue);
            }
            catch (Exception ex)
            {
                // When parsing fails, the error is logged and neither the result string nor the
                // callback is raised.
                Logger.Error(this.Cluster.ToString(), "GoHomeResponse", $"failed to process the response for messageId {messageId} with exception {ex}");
            }
        }
    }

    /// <summary>
    /// These are the status values read from the reply container, cast from ushort, and reported to
    /// CommandEnumCallback.
    /// </summary>
    public enum MtrControlReturn : byte
    {
        NoError = 0x00,
        UnableToStartOrResume = 0x01,
        UnableToCompleteOperation = 0x02,
        CommandInvalidInState = 0x03,
    }
}
