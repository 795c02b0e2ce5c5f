/*
 * Command ids of the Groups cluster, numbered 0x00 to 0x05. This enum keeps the default int base,
 * unlike the byte-typed command enums.
 */
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Control.Clusters
{
    /// <summary>
    /// Groups Cluster (0x0004) commands.
    /// </summary>
    public enum GroupsCommand
    {
        AddGroup = 0x00,
        ViewGroup = 0x01,
        GetGroupMembership = 0x02,
        RemoveGroup = 0x03,
        RemoveAllGroups = 0x04,
        AddGroupIfIdentifying = 0x05
    }
}
