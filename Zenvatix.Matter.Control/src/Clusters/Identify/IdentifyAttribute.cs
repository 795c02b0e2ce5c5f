/*
 * Attribute ids of the Identify cluster: identify time and identify type.
 */
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Control.Clusters.Identify
{
    public enum IdentifyAttribute
    {
        IdentifyTime = 0x00,
        IdentifyType = 0x01,
    };
}
