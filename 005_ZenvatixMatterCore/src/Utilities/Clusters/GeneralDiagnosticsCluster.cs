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
/// Numbering starts at 0x01, not zero, so TimeSnapshot is 2 and PayloadTestResponse is 5.
/// </summary>
public enum GeneralDiagnosticsClusterCommand : byte
{
    TestEventTrigger = 0x01,
    TimeSnapshot,
    TimeSnapshotResponse,
    PayloadTestRequest,
    PayloadTestResponse
}
