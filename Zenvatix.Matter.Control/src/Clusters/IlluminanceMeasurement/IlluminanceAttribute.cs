/*
 * Attribute ids of the Illuminance Measurement cluster: the measured value, its bounds, its
 * tolerance and the sensor type.
 */
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;


namespace Zenvatix.Matter.Control.Clusters.IlluminanceMeasurement
{
    public enum IlluminanceAttribute
    {
        MeasuredValue = 0x00,
        MinMeasuredValue = 0x01,
        MaxMeasuredValue = 0x02,
        Tolerance = 0x03,
        LightSensorType = 0x04,
    };
}
