/*
 * Caches the latest temperature measurement attributes from a device and passes each one to a
 * display callback. ProcessData converts an attribute's TLV payload to an integer, stores it in
 * the matching field and then fires the callback bound to that attribute. Null payloads and
 * unrecognised attribute ids leave every field as it was.
 */
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Control.Clusters.TemperatureMeasurement
{
    public class TemperatureCluster : AMatterCluster, IMatterGenericCluster
    {
        /// <summary>
        /// Last reported values; each stays at 0 until its first report arrives.
        /// </summary>
        private int _measured;
        private int _min;
        private int _max;
        private int _tolerance;

        public IntDisplayDelegate MeasuredCallback { get; set; }
        public IntDisplayDelegate MinMeasuredCallback { get; set; }
        public IntDisplayDelegate MaxMeasuredCallback { get; set; }
        public IntDisplayDelegate ToleranceCallback { get; set; }

        public TemperatureCluster() : base()
        {
            // Sets which cluster this handler represents by casting the literal to the Cluster
            // enum, after the base constructor has run.
            Cluster = (Zenvatix.Matter.Core.Utilities.Clusters.Cluster)0x402;
        }
        /// <summary>
        /// Method that handles incoming read attributes for temperature measurement cluster.
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="data"></param>
        public void ProcessData(ushort attribute, ATlvElement data)
        {
            // With no braces, the whole switch is the body of the if, so a null payload skips
            // every case.
            if (data != null)
                switch ((TemperatureAttribute)attribute)
                {
                    case TemperatureAttribute.MeasuredValue:
                        // All four attributes are converted as signed integers. Each value is
                        // stored before its callback fires, so the field already holds the value
                        // the callback is given.
                        _measured = TlvConverter.ConvertToInt(data);
                        this.BasicStatusReceiver(MeasuredCallback, _measured);
                        break;
                    case TemperatureAttribute.MinMeasuredValue:
                        _min = TlvConverter.ConvertToInt(data);
                        this.BasicStatusReceiver(MinMeasuredCallback, _min);
                        break;
                    case TemperatureAttribute.MaxMeasuredValue:
                        _max = TlvConverter.ConvertToInt(data);
                        this.BasicStatusReceiver(MaxMeasuredCallback, _max);
                        break;
                    case TemperatureAttribute.Tolerance:
                        _tolerance = TlvConverter.ConvertToInt(data);
                        this.BasicStatusReceiver(ToleranceCallback, _tolerance);
                        break;
                }
        }
    }

    public enum TemperatureAttribute : ushort { MeasuredValue = 0x0000, MinMeasuredValue = 0x0001, MaxMeasuredValue = 0x0002, Tolerance = 0x0003 }
}
