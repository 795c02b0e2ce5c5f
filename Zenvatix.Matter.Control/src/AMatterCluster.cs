using System;
using System.Threading.Tasks;
using Zenvatix.Matter.Control.Common.Interfaces.DeviceToControl;
using Zenvatix.Matter.Core;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;
using midaLio;

namespace Zenvatix.Matter.Control
{
    /// <summary>
    /// This class is the base for all of the "friendly" wrapper classes around the defined clusters the Matter Controller Stack shall interact with and be a
    /// base for all developers. It aligns with Matters defined Interfaces within the Specification, where each device will only support a cluster within its'
    /// endpoint once. This is true even if there are multiple Client and Server entries.
    /// 
    /// Each cluster class handling the wrapper to the underlying send/receive will be responsible for its own translation of Attributes/Events/Commands that are
    /// related to it's own cluster defintion. There will be a mix of required vs. optional aspects to each "device". A key example would be, you can't remove aspects. If
    /// you decide to abide by FIDO group, then you need to implement the required aspects, in addition to their optional aspects.
    /// </summary>
    public abstract class AMatterCluster
    {
        #region Internal Fields

        internal static readonly TlvStructure OpenCommissionWindowCommandTag = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1));

        #endregion Internal Fields

        #region Private Fields

        private ConnectedDevice _cd;
        private ushort _deviceId;
        private ushort _endpoint;
        private Cluster _cluster;
        private StringDisplayDelegate _commandResultCallback;
        private IntDisplayDelegate _commandEnumCallback;

        #endregion Private Fields

        #region Protected Constructors

        protected AMatterCluster() { }

        #endregion Protected Constructors

        #region Public Properties

        public ushort DeviceId => _deviceId;

        public ushort Endpoint => _endpoint;

        public Cluster Cluster { get => _cluster; set => _cluster = value; }

        public StringDisplayDelegate CommandResultCallback { get => _commandResultCallback; set => _commandResultCallback = value; }
        public IntDisplayDelegate CommandEnumCallback { get => _commandEnumCallback; set => _commandEnumCallback = value; }

        #endregion Public Properties

        #region Internal Properties

        internal ConnectedDevice GetMatterDevice() => _cd;

        internal void SetMatterDevice(ConnectedDevice device) => _cd = device;

        #endregion Internal Properties

        #region Public Event Handlers

        public void Initialise(ushort deviceId, ushort endpoint)
        {
            SetEndpoint(endpoint);
            SetDeviceId(deviceId);

            // Register with MatterHub the cluster
            MatterHub.RegisterCluster(this);
        }

        #endregion Public Event Handlers

        #region Internal Methods

        private bool RequisiteConditions(string methodName)
        {
            if (GetMatterDevice() == null)
            {
                Logger.Error("Control.Cluster.CheckRequisiteConditions",
                "MatterDevice==null",
                $"{methodName}: MatterDevice is null!");
                return false;
            }
            if (!GetMatterDevice().IsLicenced)
            {
                Logger.Error("Control.Cluster.CheckRequisiteConditions",
                "RequisiteConditions()",
                $"{methodName}: MatterDevice is not licenced! Please check licences are applied to controller!");
                return false;
            }
            return true;
        }

        internal void BasicStatusReceiver(IntDisplayDelegate callback, int param)
        {
            if (!RequisiteConditions("BasicAlarmReceiver"))
            {
                return;
            }

            if (callback != null)
            {
                callback((ushort)param);
            }
        }

        internal void BasicStatusReceiver(IntDisplayDelegate callback, ushort param)
        {
            if (!RequisiteConditions("BasicAlarmReceiver"))
            {
                return;
            }
            if (callback != null)
            {
                callback(param);
            }
        }

        internal void BasicStatusReceiver(IntDisplayDelegate callback, bool param)
        {
            if (!RequisiteConditions("BasicAlarmReceiver"))
            {
                return;
            }
            if (callback != null)
            {
                callback((ushort)(param ? 1 : 0));
            }
        }

        internal void BasicStatusReceiver(StringDisplayDelegate callback, string param)
        {
            if (!RequisiteConditions("BasicAlarmReceiver"))
            {
                return;
            }

            callback?.Invoke(param);
        }

        internal StatusCode CheckStatusResponse(string commandName, MessageFrame responseFrame)
        {
            StatusCode retVal = StatusCode.Busy;

            if (responseFrame == null)
            {
                TriggerCommandResult($"Result of command {commandName}: {retVal} . Response Frame returned null from the MatterControl - aborting the operation");
                BasicStatusReceiver(CommandEnumCallback, (ushort)retVal);
                return retVal;
            }

            try
            {
                InvokeRequestResponse response = new InvokeRequestResponse(responseFrame, GetMatterDevice().EncryptionKeys.R2iKey, true, true, GetMatterDevice().GetDevice().NodeId);

                retVal = (StatusCode)TlvConverter.ConvertToUshort(response.GetResponseValue());
            }
            catch (Exception ex)
            {
                Logger.Error("Control.Cluster.CheckOnOffResponse", "CheckStatusResponse()", $"Parsing Response Data for {commandName}... Exception: {ex.Message}");
            }

            TriggerCommandResult($"Result of command {commandName}: {retVal}");
            BasicStatusReceiver(CommandEnumCallback, (ushort)retVal);
            return retVal;
        }

        internal void TriggerCommandResult(string data)
        {
            Logger.Debug("Control.Cluster.TriggerCommandResult()", "TriggerCommandResult", "Command Result. Data:" + data);
            _commandResultCallback?.Invoke(data);
        }

        // The asynchronous command.
        internal async Task<MessageFrame> SingleParameterCommandRequest(byte commandID, TlvStructure commandData, string contextDescription, bool interaction)
        {
            MessageFrame commandRequestResp;

            if (RequisiteConditions("SingleParameterCommandRequest()"))
            {
                commandRequestResp = await GetMatterDevice().InvokeAsync(Endpoint, Cluster, commandID, commandData, interaction);

                if (commandRequestResp == null)
                {
                    Logger.Error("Control.Cluster.BasicColourControlWork",
                                             "this.Cluster=" + Cluster,
                                             $"{contextDescription}: Response Frame returned null from the MatterControl - aborting the operation");
                }
            }
            else
            {
                commandRequestResp = null;
            }

            return commandRequestResp;
        }

        private void SetDeviceId(ushort deviceId) => _deviceId = deviceId;

        private void SetEndpoint(ushort endpoint) => _endpoint = endpoint;

        internal void SetDeviceIdAndEndpoint(ushort deviceId, ushort endpoint)
        {
            SetDeviceId(deviceId);
            SetEndpoint(endpoint);
        }

        #endregion Internal Methods
    }
}
