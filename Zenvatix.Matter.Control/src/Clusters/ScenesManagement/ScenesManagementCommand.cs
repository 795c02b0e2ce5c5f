/*
 * Command ids of the Scenes Management cluster. CopyScene stands apart at 0x40, while the rest run
 * from 0x00 to 0x06.
 */
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Control.Clusters.ScenesManagement
{
    public enum ScenesManagementCommand
    {
        AddScene = 0x00,
        ViewScene = 0x01,
        RemoveScene = 0x02,
        RemoveAllScenes = 0x03,
        StoreScene = 0x04,
        RecallScene = 0x05,
        GetSceneMembership = 0x06,
        CopyScene = 0x40,
    }
}
