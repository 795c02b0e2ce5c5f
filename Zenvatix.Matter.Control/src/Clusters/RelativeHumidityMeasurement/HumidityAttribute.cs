/*
 * Attribute ids of the Relative Humidity Measurement cluster: the measured value, its minimum and
 * maximum, and its tolerance.
 */
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Control.Clusters.RelativeHumidityMeasurement
{
    public enum HumidityAttribute : ushort
    {
        MeasuredValue = 0x0000,
        MinMeasuredValue = 0x0001,
        MaxMeasuredValue = 0x0002,
        Tolerance = 0x0003,
    }
}
