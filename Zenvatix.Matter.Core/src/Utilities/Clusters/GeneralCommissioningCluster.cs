/*
 * Attribute, command, error and location values for the general commissioning cluster.
 */

namespace Zenvatix.Matter.Core.Utilities.Clusters;

/// <summary>
/// Implicitly numbered from Breadcrumb at 0x00, so TcUpdateDeadline resolves to 0x09.
/// </summary>
public enum GeneralCommissioningClusterAttribute : byte
{
    Breadcrumb = 0x00,
    BasicCommissioningInfo,
    RegulatoryConfig,
    LocationCapability,
    SupportsConcurrentConnection,
    TcAcceptedVersion,
    TcMinRequiredVersion,
    TcAcknowledgements,
    TcAcknowledgementsRequired,
    TcUpdateDeadline,
}

/// <summary>
/// Requests take even ids and their responses the next odd id; for example, ArmFailSafe 0x00 pairs
/// with ArmFailSafeResponse 0x01.
/// </summary>
public enum GeneralCommissioningClusterCommand : byte
{
    ArmFailSafe = 0x00, 
    ArmFailSafeResponse = 0x01,
    SetRegulatoryConfig = 0x02, 
    SetRegulatoryConfigResponse = 0x03, 
    CommissioningComplete = 0x04, 
    CommisioningCompleteResponse = 0x05, 
    SetTcAcknowledgements = 0x06, 
    SetTcAckowledgementsResponse = 0x07,
}

/// <summary>
/// Error codes carried in command responses, where only Ok, at zero, means success.
/// </summary>
public enum GeneralCommissioningError : byte
{
    Ok = 0x00,
    ValueOutsideRange = 0x01,
    InvalidAuthentication = 0x02,
    NoFailSafe = 0x03,
    BusyWithOtherAdmin = 0x04,
    RequiredTcNotAccepted = 0x05,
    TcAcknowledgementsNotReceived = 0x06,
    TcMinVersionNotMet = 0x07
}

/// <summary>
/// Implicit values Indoor 0, Outdoor 1 and IndoorOutdoor 2.
/// </summary>
public enum RegulatoryLocationType : byte
{
    Indoor = 0x00,
    Outdoor,
    IndoorOutdoor,
}
