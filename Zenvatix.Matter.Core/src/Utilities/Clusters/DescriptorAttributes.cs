/*
 * Attribute ids of the descriptor cluster, explicitly numbered 0x00 to 0x04.
 */

namespace Zenvatix.Matter.Core.Utilities.Clusters;

public enum DescriptorAttributes : byte{
    DeviceTypeList = 0x00,
    ServerList = 0x01,
    ClientList = 0x02,
    PartsList = 0x03,
    TagList = 0x04
}
