/*
 * Status codes for cluster interactions. Success is 0x00 and Failure is 0x01; the rest sit between
 * 0x7D and 0xCE with gaps, so a received value may have no member here.
 */
using Zenvatix.Matter.Core.Utilities.Clusters;

namespace Zenvatix.Matter.Core.Utilities;

/// <summary>
/// No underlying type is given, so the enum is int-backed. A status byte read from a message needs
/// an explicit cast before comparison, and Enum.IsDefined tells whether it has a name.
/// </summary>
public enum StatusCode
{
    Success = 0x00,
    Failure = 0x01,
    InvalidSubscription = 0x7d,
    UnsupportedAccess = 0x7e,
    UnsupportedEndpoint = 0x7f,
    InvalidAction = 0x80,
    UnsupportedCommand = 0x81,
    InvalidCommand = 0x85,
    UnsupportedAttribute = 0x86,
    ConstraintError = 0x87,
    UnsupportedWrite = 0x88,
    ResourceExhausted = 0x89,
    NotFound = 0x8b,
    UnreportableAttribute = 0x8c,
    InvalidDataType = 0x8d,
    UnsupportedRead = 0x8f,
    DataVersionMismatch = 0x92,
    Timeout = 0x94,
    UnsupportedNode = 0x9b,
    Busy = 0x9c,
    AccessRestricted = 0x9d,
    UnsupportedCluster = 0xc3,
    NoUpstreamSubscription = 0xc5,
    NeedsTimedInteration = 0xc6,
    UnsupportedEvent = 0xc7,
    PathsExhausted = 0xc8,
    TimedRequestMismatch = 0xc9,
    FailsafeRequired = 0xca,
    InvalidInState = 0xcb,
    NoCommandResponse = 0xcc,
    TermsAndConditionsChanged = 0xcd,
    MaintenanceRequired = 0xce
}
