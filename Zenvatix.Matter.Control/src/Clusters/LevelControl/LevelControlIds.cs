/*
 * Attribute and command ids of the Level Control cluster, typed ushort and byte like the other
 * cluster enums.
 */
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Control.Clusters.LevelControl
{
    /// <summary>
    /// Option (0x000F) is listed out of numeric order; only the numeric values matter on the wire.
    /// </summary>
    public enum LevelControlAttribute : ushort
    {
        CurrentLevel = 0x0000,
        RemainingTime = 0x0001,
        MinLevel = 0x0002,
        MaxLevel = 0x0003,
        CurrentFrequency = 0x0004,
        MinFrequency = 0x0005,
        MaxFrequency = 0x0006,
        OnOffTransitionTime = 0x0010,
        OnLevel = 0x0011,
        OnTransitionTime = 0x0012,
        OffTransitionTime = 0x0013,
        DefaultMoveRate = 0x0014,
        Option = 0x000F,
        StartUpCurrentLevel = 0x4000,
    }

    /// <summary>
    /// Each WithOnOff command sits four above its plain form, so 0x00 to 0x03 become 0x04 to 0x07.
    /// </summary>
    public enum LevelControlCommand : byte
    {
        MoveToLevel = 0x00,
        Move = 0x01,
        Step = 0x02,
        Stop = 0x03,
        MoveToLevelWithOnOff = 0x04,
        MoveWithOnOff = 0x05,
        StepWithOnOff = 0x06,
        StopWithOnOff = 0x07,
        MoveToClosestFrequency = 0x08,
    }
}
