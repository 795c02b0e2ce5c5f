/*
 * Routes Relative Humidity Measurement attribute reports to four callbacks. ProcessData casts the
 * id to HumidityAttribute, reads every value as an unsigned 16-bit number, and hands it with its
 * callback to BasicStatusReceiver. For example, a measured value of 4550 would stand for 45.50 %.
 */
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Control.Clusters.RelativeHumidityMeasurement
{
    /// <summary>
    /// Relative humidity measurement cluster: passes each reported value (in 0.01 %) to its callback.
    /// </summary>
    public class HumidityCluster : AMatterCluster, IMatterGenericCluster
    {
        public IntDisplayDelegate MeasuredCallback { get; set; }
        public IntDisplayDelegate MinMeasuredCallback { get; set; }
        public IntDisplayDelegate MaxMeasuredCallback { get; set; }
        public IntDisplayDelegate ToleranceCallback { get; set; }

        public HumidityCluster() : base()
        {
            // Sets the cluster id inherited from AMatterCluster, as the power source cluster does.
            Cluster = Cluster.RelativeHumidityMeasurement;
        }

        public void ProcessData(ushort attribute, ATlvElement data)
        {
            // Null data and ids outside HumidityAttribute both fall through with no callback
            // called and no error.
            if (data != null)
                switch ((HumidityAttribute)attribute)
                {
                    case HumidityAttribute.MeasuredValue:
                        BasicStatusReceiver(MeasuredCallback, TlvConverter.ConvertToUshort(data));
                        break;
                    case HumidityAttribute.MinMeasuredValue:
                        BasicStatusReceiver(MinMeasuredCallback, TlvConverter.ConvertToUshort(data));
                        break;
                    case HumidityAttribute.MaxMeasuredValue:
                        BasicStatusReceiver(MaxMeasuredCallback, TlvConverter.ConvertToUshort(data));
                        break;
                    case HumidityAttribute.Tolerance:
                        BasicStatusReceiver(ToleranceCallback, TlvConverter.ConvertToUshort(data));
                        break;
                }
        }
    }
}
