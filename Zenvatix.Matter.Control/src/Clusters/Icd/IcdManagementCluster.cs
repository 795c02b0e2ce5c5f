/*
 * Ids for ICD management: whether a registered client is permanent or ephemeral, and the command
 * ids, which list the two response ids alongside their requests.
 */
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Control.Clusters.Icd
{
    public enum IcdClientType : byte
    {
        Permanent = 0,
        Ephemeral = 1,
    }

    public enum IcdManagementCommand : byte
    {
        RegisterClient = 0x0,
        RegisterClientResponse = 0x1,
        UnregisterClient = 0x2,
        StayActiveRequest = 0x3,
        StayActiveResponse = 0x4,
    }
}
