/*
 * Routes Power Source attribute reports to per-attribute callbacks. ProcessData casts the
 * attribute id to PowerSourceAttribute, converts the TLV value with TlvConverter, and passes that
 * value with the matching callback to BasicStatusReceiver from AMatterCluster. The constructor
 * tags the instance with the Power Source cluster id.
 */
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Control.Clusters.PowerSource
{
    /// <summary>
    /// Power source cluster: passes the status and the battery attributes to their callbacks.
    /// </summary>
    public class PowerSourceCluster : AMatterCluster, IMatterGenericCluster
    {
        /// <summary>
        /// Each callback receives the value of one PowerSourceAttribute member and is picked only
        /// by the case for that id.
        /// </summary>
        public IntDisplayDelegate StatusCallback { get; set; }
        public IntDisplayDelegate BatPercentRemainingCallback { get; set; }
        public IntDisplayDelegate BatTimeRemainingCallback { get; set; }
        public IntDisplayDelegate BatChargeLevelCallback { get; set; }
        public IntDisplayDelegate BatPresentCallback { get; set; }
        public IntDisplayDelegate BatChargeStateCallback { get; set; }
        public IntDisplayDelegate BatTimeToFullChargeCallback { get; set; }
        public IntDisplayDelegate BatChargingCurrentCallback { get; set; }

        public PowerSourceCluster() : base()
        {
            Cluster = Cluster.PowerSource;
        }

        public void ProcessData(ushort attribute, ATlvElement data)
        {
            // A report without data is dropped here, before the cast, so no callback runs for it.
            if (data == null)
            {
                return;
            }

            // An id outside PowerSourceAttribute, such as 0x0F, matches no case and is ignored
            // without an error.
            switch ((PowerSourceAttribute)attribute)
            {
                case PowerSourceAttribute.Status:
                    BasicStatusReceiver(StatusCallback, TlvConverter.ConvertToUshort(data));
                    break;
                case PowerSourceAttribute.BatPercentRemaining:
                    BasicStatusReceiver(BatPercentRemainingCallback, TlvConverter.ConvertToUshort(data));
                    break;
                case PowerSourceAttribute.BatTimeRemaining:
                    BasicStatusReceiver(BatTimeRemainingCallback, TlvConverter.ConvertToUshort(data));
                    break;
                case PowerSourceAttribute.BatChargeLevel:
                    BasicStatusReceiver(BatChargeLevelCallback, TlvConverter.ConvertToUshort(data));
                    break;
                case PowerSourceAttribute.BatPresent:
                    // BatPresent is the only attribute converted as a boolean; every other case
                    // reads an unsigned 16-bit value.
                    BasicStatusReceiver(BatPresentCallback, TlvConverter.ConvertToBool(data));
                    break;
                case PowerSourceAttribute.BatChargeState:
                    BasicStatusReceiver(BatChargeStateCallback, TlvConverter.ConvertToUshort(data));
                    break;
                case PowerSourceAttribute.BatTimeToFullCharge:
                    BasicStatusReceiver(BatTimeToFullChargeCallback, TlvConverter.ConvertToUshort(data));
                    break;
                case PowerSourceAttribute.BatChargingCurrent:
                    BasicStatusReceiver(BatChargingCurrentCallback, TlvConverter.ConvertToUshort(data));
                    break;
            }
        }
    }

    /// <summary>
    /// These are the attribute ids ProcessData routes. Gaps such as 0x01 to 0x0B have no member, so
    /// reports for them reach no callback.
    /// </summary>
    public enum PowerSourceAttribute : ushort
    {
        Status = 0x00,
        BatPercentRemaining = 0x0C,
        BatTimeRemaining = 0x0D,
        BatChargeLevel = 0x0E,
        BatPresent = 0x11,
        BatChargeState = 0x1A,
        BatTimeToFullCharge = 0x1B,
        BatChargingCurrent = 0x1D,
    }
}
