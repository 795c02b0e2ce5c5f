/*
 * Attribute and command ids for the general diagnostics cluster.
 */

namespace Zenvatix.Matter.Core.Utilities.Clusters;

public enum GeneralDiagnosticsClusterAttribute : byte
{
    NetworkInterfaces = 0,
    RebootCount,
    UpTime,
    TotalOperationalHours,
    BootReason,
    ActiveHardwareFaults,
    ActiveRadioFaults,
    ActiveNetworkFaults,
    TestEventTriggersEnabled,
    DoNotUse,
}

/// <summary>
/// Numbering starts at zero, so TimeSnapshot is 1 and PayloadTestResponse is 4.
/// </summary>
public enum GeneralDiagnosticsClusterCommand : byte
{
    TestEventTrigger = 0x00,
    TimeSnapshot,
    TimeSnapshotResponse,
    PayloadTestRequest,
    PayloadTestResponse
}
