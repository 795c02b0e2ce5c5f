using System;
using Zenvatix.Matter.Control.Clusters.ModeBase;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Control.Clusters.RvcRunMode
{
    public class RvcRunModeCluster : ModeBaseCluster, IMatterCluster
    {
        /// <summary>
        /// Creates a new instance of the RvcRunMode cluster class.
        /// </summary>
        public RvcRunModeCluster()
        {
            base.Cluster = Core.Utilities.Clusters.Cluster.RobotVacuumRunMode;
        }

        /// <summary>
        /// Processes the data for this clusters attributes.
        /// </summary>
        /// <param name="attribute">The attribute id of the attribute.</param>
        /// <param name="data">The data for the attribute.</param>
        public void ProcessData(ushort attribute, ATlvElement data)
        {
            var pathId = (ModeBaseAttribute)((byte)attribute);
            if (data == null)
            {
                return;
            }

            switch (pathId)
            {
                case ModeBaseAttribute.SupportedModes:
                    this.ProcessSupportedModesTlv(data);
                    break;
                case ModeBaseAttribute.CurrentMode:
                    CurrentMode = (byte)(TlvConverter.ConvertToUint(data) + 1); // We increment the value by 1 as for some reasone this is 1 lower than what is reported.
                    BasicStatusReceiver(this.CurrentModeCallback, this.CurrentMode);
                    break;
                case ModeBaseAttribute.StartUpMode:
                    StartUpMode = (byte)(TlvConverter.ConvertToUint(data) + 1); // We increment the value by 1 as for some reasone this is 1 lower than what is reported.
                    BasicStatusReceiver(this.StartUpModeCallback, this.StartUpMode);

                    break;
                case ModeBaseAttribute.OnMode:
                    OnMode = (byte)(TlvConverter.ConvertToUint(data) + 1); // We increment the value by 1 as for some reasone this is 1 lower than what is reported.
                    BasicStatusReceiver(this.OnModeCallback, this.OnMode);
                    break;
                default:
                    break;
            }

        }

        private void ProcessSupportedModesTlv(ATlvElement element)
        {
            try
            {
                foreach (var child in (element as ATlvContainer).Children)
                {
                    ATlvContainer container = child as ATlvContainer;
                    string modeName = TlvConverter.ConvertToString(container.GetTlvElement(0));
                    byte modeId = (byte)TlvConverter.ConvertToUshort(container.GetTlvElement(1));
                    base.TryAddMode(modeName, modeId);

                }
                this.UpdateModes();
            }
            catch (Exception ex)
            {
                Logger.Error(Cluster.ToString(), "ProcessSupportedModesTlv", $"failed to process the supported modes tlv with exception {ex}");
            }
        }
    }
}
