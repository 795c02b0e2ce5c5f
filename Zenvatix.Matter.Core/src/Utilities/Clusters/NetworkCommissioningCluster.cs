/*
 * Attribute, command, feature, status and response-field ids for the network commissioning
 * cluster.
 */

namespace Zenvatix.Matter.Core.Utilities.Clusters;

/// <summary>
/// Implicitly numbered from MaxNetworks at 0x00, so ThreadVersion resolves to 0x0A; inserting a
/// member shifts every later id.
/// </summary>
public enum NetworkCommissioningClusterAttribute : byte
{
    MaxNetworks = 0x00,
    Networks,

    ScanMaxTimeSeconds,
    ConnectMaxTimeSeconds,

    InterfaceEnabled,
    LastNetworkingStatus,
    LastNetworkId,
    LastConnectErrorValue,

    SupportedWiFiBands,
    SupportedThreadFeatures,
    ThreadVersion,
}

/// <summary>
/// The three network-editing commands at 2, 3 and 4 share the single NetworkConfigResponse at 5;
/// ConnectNetwork at 6 has its own response at 7.
/// </summary>
public enum NetworkCommissioningClusterCommand : byte
{
    ScanNetworks = 0x00,
    ScanNetworksResponse,

    AddOrUpdateWiFiNetwork,
    AddOrUpdateThreadNetwork,
    RemoveNetwork,

    NetworkConfigResponse,

    ConnectNetwork,
    ConnectNetworkResponse,

    ReorderNetwork
}

/// <summary>
/// Each member is a single bit, so a feature map can be tested with bitwise AND. The enum has no
/// Flags attribute, so ToString of a combined value such as 0x03 prints the number rather than the
/// names.
/// </summary>
public enum NetworkCommissioningFeature : uint
{
    WiFiNetworkInterface = 0x01,
    ThreadNetworkInterface = 0x02,
    EthernetNetworkInterface = 0x04,
    PerDeviceCredentials = 0x08
}

/// <summary>
/// Status codes run contiguously from 0x00 to 0x0C; only Success means the operation succeeded.
/// </summary>
public enum NetworkCommissioningStatus : byte
{
    Success = 0x00,
    OutOfRange = 0x01,
    BoundsExceeded = 0x02,
    NetworkIdNotFound = 0x03,
    DuplicateNetworkId = 0x04,
    NetworkNotFound = 0x05,
    RegulatoryError = 0x06,
    AuthFailure = 0x07,
    UnsupportedSecurity = 0x08,
    OtherConnectionFailure = 0x09,
    Ipv6Failed = 0x0A,
    IpBindFailed = 0x0B,
    UnknownError = 0x0C
}

/// <summary>
/// Field tags inside a connect response. NetworkingStatus and DebugText share tags 0 and 1 with
/// NetworkConfigResponseField; only tag 2 differs.
/// </summary>
public enum ConnectNetworkResponseField : byte
{
    NetworkingStatus = 0x00,

    DebugText = 0x01,

    ErrorValue = 0x02
}

public enum NetworkConfigResponseField : byte
{   
    NetworkingStatus = 0x00,

    DebugText = 0x01,

    NetworkIndex = 0x02
}

public enum NetworkCommissioningNetworkInfoField : byte
{
    NetworkId = 0x00,
    Connected = 0x01
}

/// <summary>
/// 0x07 and 0x08 have no member, so Enum.IsDefined returns false for them.
/// </summary>
public enum NodeOperationalCertStatus : byte
{
    Ok = 0x00,
    InvalidPublicKey = 0x01,
    InvalidNodeOpId = 0x02,
    InvalidNoc = 0x03,
    MissingCsr = 0x04,
    TableFull = 0x05,
    InvalidAdminSubject = 0x06,
    
    FabricConflict = 0x09,
    LabelConflict = 0x0A,

    InvalidFabricIndex = 0x0B
}
