using System;
using Zenvatix.Matter.Control.Clusters.ModeBase;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Control.Clusters.RvcCleanMode
{
    public class RvcCleanModeCluster : ModeBaseCluster, IMatterCluster
    {
        /// <summary>
        /// Creates a new instance of the RvcCleanMode cluster class.
        /// </summary>
        public RvcCleanModeCluster()
        {
            base.Cluster = Core.Utilities.Clusters.Cluster.RobotVacuumCleanMode;
        }

        /// <summary>
        /// Processes the data for this clusters attributes; modes are shown one higher than reported, as in RvcRunModeCluster.
        /// </summary>
        public void ProcessData(ushort attribute, ATlvElement data)
        {
            if (data == null)
            {
                return;
            }

            switch ((ModeBaseAttribute)((byte)attribute))
            {
                case ModeBaseAttribute.SupportedModes:
                    this.ProcessSupportedModesTlv(data);
                    break;
                case ModeBaseAttribute.CurrentMode:
                    CurrentMode = (byte)(TlvConverter.ConvertToUint(data) + OFFSET);
                    BasicStatusReceiver(this.CurrentModeCallback, this.CurrentMode);
                    break;
                case ModeBaseAttribute.StartUpMode:
                    StartUpMode = (byte)(TlvConverter.ConvertToUint(data) + OFFSET);
                    BasicStatusReceiver(this.StartUpModeCallback, this.StartUpMode);
                    break;
                case ModeBaseAttribute.OnMode:
                    OnMode = (byte)(TlvConverter.ConvertToUint(data) + OFFSET);
                    BasicStatusReceiver(this.OnModeCallback, this.OnMode);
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
                    base.TryAddMode(TlvConverter.ConvertToString(container.GetTlvElement(0)), (byte)TlvConverter.ConvertToUshort(container.GetTlvElement(1)));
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
