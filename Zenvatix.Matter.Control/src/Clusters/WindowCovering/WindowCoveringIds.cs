/*
 * Holds the numeric ids of the Window Covering cluster: attribute ids typed as ushort and command
 * ids typed as byte.
 */
namespace Zenvatix.Matter.Control.Clusters.WindowCovering
{
    /// <summary>
    /// These two enums declare no members, so any value cast to them has no name.
    /// </summary>
    public enum WindowCoveringType : ushort { }

    public enum EndProductType : ushort { }

    public enum WindowCoveringAttribute : ushort
    {
        Type = 0x0000,
        CurrentPositionLift = 0x0003,
        CurrentPositionTilt = 0x0004,
        CurrentPositionLiftPercentage = 0x0008,
        CurrentPositionTiltPercentage = 0x0009,
        OperationalStatus = 0x000A,
        TargetPositionLiftPercent100ths = 0x000B,
        TargetPositionTiltPercent100ths = 0x000C,
        EndProductType = 0x000D,
        CurrentPositionLiftPercent100ths = 0x000E,
        CurrentPositionTiltPercent100ths = 0x000F,
        Mode = 0x0017,
        SafetyStatus = 0x001A,
    }

    /// <summary>
    /// Command ids are bytes, the type SendInvokeRequestAsync takes for its command argument.
    /// </summary>
    public enum WindowCoveringCommand : byte
    {
        WindowCovering_Open = 0x00,
        WindowCovering_Close = 0x01,
        WindowCovering_Stop = 0x02,
        WindowCovering_GoToLiftValue = 0x04,
        WindowCovering_GoToLiftPercentage = 0x05,
        WindowCovering_GoToTiltValue = 0x07,
        WindowCovering_GoToTiltPercentage = 0x08,
    }
}
