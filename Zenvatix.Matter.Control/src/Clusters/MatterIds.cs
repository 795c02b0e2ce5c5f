/*
 * On/Off cluster ids: the attribute and command ids, plus the StartUpOnOff values, which reuse 0,
 * 1 and 2 for off, on and toggle.
 */
namespace Zenvatix.Matter.Control.Clusters
{
    public enum OnOffAttribute : ushort
    {
        OnOff = 0x0000,
        GlobalScenesControl = 0x4000,
        OnTime = 0x4001,
        OffWaitTime = 0x4002,
        StartUpOnOff = 0x4003,
    }

    public enum OnOffCommand : byte
    {
        Off = 0x00,
        On = 0x01,
        Toggle = 0x02,
        OffWithEffect = 0x40,
        OnWithRecallGlobalScene = 0x41,
        OnWithTimedOff = 0x42,
    }

    public enum StartUpOnOff
    {
        Off = 0x00,
        On = 0x01,
        Toggle = 0x02,
    }
}
