/*
 * Values of the Identify cluster's IdentifyType attribute, sent as a byte.
 */
namespace Zenvatix.Matter.Control.Clusters
{
    public enum IdentifyType : byte
    {
        None = 0x00,
        LightOutput = 0x01,
        VisibleIndicator = 0x02,
        AudibleBeep = 0x03,
        Display = 0x04,
        Actuator = 0x05
    }
}
