/*
 * Switch cluster ids: attributes for position count, current position and multi-press limit, and
 * the event ids for latch and press changes.
 */
namespace Zenvatix.Matter.Control.Clusters.Switch
{
    public enum SwitchAttribute : ushort
    {
        NumberOfPositions = 0x0000,
        CurrentPosition = 0x0001,
        MultiPressMax = 0x0002,
    }

    public enum SwitchEvent : ushort
    {
        SwitchLatched = 0x00,
        InitialPress = 0x01,
        LongPress = 0x02,
        ShortPress = 0x03,
        LongRelease = 0x04,
        MultiPressOngoing = 0x05,
        MultiPressComplete = 0x06,
    }
}
