/*
 * Occupancy Sensing attribute ids and the sensor-type values reported through OccupancySensorType.
 * The bitmap attribute at 0x02 has its own id.
 */
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;


namespace Zenvatix.Matter.Control.Clusters.OccupancySensing
{
    public enum OccupancyAttribute
    {
        Occupancy = 0x00,
        OccupancySensorType = 0x01,
        OccupancySensorTypeBitmap = 0x02,
        HoldTime = 0x03,
    };

    public enum OccupancySensorType
    {
        Pir = 0x00,
        Ultrasonic = 0x01,
        PirAndUltrasonic = 0x02,
        PhysicalContact = 0x03,
    }
}
